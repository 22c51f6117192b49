/*
 * Shows finished fasts one at a time from the list FastLogManager returns, with their dates, times
 * and weights, and bar graphs that set each fast's hours, water and salt against averages. Start
 * loads and trims the list, recounts favorites on LocalUser, and then RecalculateDisplay computes
 * the averages and points CurrentLog at the newest finished entry before ChosenFastDisplay fills
 * the UI. Button handlers move through the list, delete or favorite the shown fast, or open
 * pickers and numeric popups. The popup callbacks edit the current entry, start SaveLog and
 * redraw. AllFasts, CurrentLog and ShownLogs are shared by every method. The delete, favorite and
 * edit entry points check CurrentLog before indexing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class LogsScreen : UIState
{
	#region Variables
	public Text FastNumberText;
	public Text LogDateText;

	public Text FastTimeText;
	public Text StartTimeText;
	public Text EndTimeText;

	public Text StartWeightText;
	public Text EndWeightText;

	public Text NextDateText;
	public Text BackDateText;

	public MultiBarGrapher BarsFastTime;
	public MultiBarGrapher BarsWater;
	public MultiBarGrapher BarsSalt;

	public Image FavoriteStar;
	public Color Favorite_Gold;
	public Color Favorite_Gray;

	/// <summary>
	/// Kept in the order GetAll returns; the code treats the last entry as the most recent fast.
	/// </summary>
	private List<FastLog> AllFasts;
	/// <summary>
	/// Index into AllFasts of the fast on screen; it becomes -1 when the list is empty after
	/// RecalculateDisplay.
	/// </summary>
	private int CurrentLog = 0;
	/// <summary>
	/// Number of entries reachable by navigation, set to CurrentLog + 1 in RecalculateDisplay, so
	/// an unfinished last entry is left out of the "of N" count and of forward movement.
	/// </summary>
	private int ShownLogs = 0;

	/// <summary>
	/// Means over every entry in AllFasts, recomputed by RecalculateDisplay and drawn as the first
	/// bar of each graph.
	/// </summary>
	private float AverageTime = 0f;
    private float AverageWater = 0f;
    private float AverageSalt = 0f;
    #endregion

    #region Overridden and Built-In Functions
    /// <summary>
    /// Order matters: the other two calls read AllFasts, which SetUpAllFasts fills.
    /// </summary>
    void Start ()
	{
		SetUpAllFasts();
		CheckForFavoriteForLocal();
        RecalculateDisplay();
    }
	#endregion

	#region Fast Log Functions
	private void SetUpAllFasts()
	{
		// Get all of our Fasts, and drop any that are still active at the end.
		AllFasts = FastLogManager.Instance.GetAll();

		// Repeats, so several active fasts at the end are all dropped, not just one.
		while((AllFasts.Count > 0) && (AllFasts[AllFasts.Count - 1].FastActive))
		{ AllFasts.RemoveAt(AllFasts.Count - 1); }

		if(AllFasts.Count >= 2)
		{
			// Remove identical entries, if they share the same ID and Date.

			int lastIndex = AllFasts.Count - 1;
			int previousIndex = AllFasts.Count - 2;

			// Only the final adjacent pair is compared; when both ServerID and StartDate match,
			// the earlier of the two is removed and the later copy kept.
			if((AllFasts[lastIndex].ServerID == AllFasts[previousIndex].ServerID) && (AllFasts[lastIndex].StartDate == AllFasts[previousIndex].StartDate))
			{
				AllFasts.RemoveAt(previousIndex);
			}
		}
	}

	void RecalculateDisplay()
	{
		CurrentLog = AllFasts.Count - 1;

		// Skip the last entry, if it hasn't ended yet.

        if((CurrentLog > -1) && (DateTime.UtcNow < AllFasts[CurrentLog].EndDate))
        { CurrentLog--; }

        // Example: five entries where the last ends after now gives CurrentLog 3 and ShownLogs 4,
        // so the label reads "Fast #4 of 4".
        ShownLogs = CurrentLog + 1;

		// Perform calculations based on averages and display

		if(CurrentLog >= 0)
		{
            float averageTimes = 0;
            float averageWater = 0;
            float averageSalt = 0;
            int fastAmount = AllFasts.Count;

            for(int i = 0; i < AllFasts.Count; i++)
			{
				TimeSpan TimeDifference = AllFasts[i].EndDate - AllFasts[i].StartDate;
				// Seconds are dropped: a span of 1 day, 2 hours, 30 minutes adds 24 + 2 + 0.5 =
				// 26.5 hours.
				averageTimes += (float)(TimeDifference.Days * 24) + (float)(TimeDifference.Hours) + ((float)TimeDifference.Minutes / 60f);
			}

            for(int i = 0; i < AllFasts.Count; i++)
            {
                // Values are read through Get with a default of 0 and parsed from their string
                // form, so whatever numeric type is stored works.
                float loggedWater = float.Parse(AllFasts[i].Get("WaterGlasses", 0f).ToString());
                float loggedSalt = float.Parse(AllFasts[i].Get("SaltGrams", 0f).ToString());

                averageWater += loggedWater;
                averageSalt += loggedSalt;
            }

            if(fastAmount > 0)
            {
                // The divisor is the full list count, including an entry skipped above as
                // unfinished.
                AverageTime = averageTimes / fastAmount;
                AverageSalt = averageSalt / fastAmount;
                AverageWater = averageWater / fastAmount;
            }
            else
            {
                AverageTime = 0;
                AverageSalt = 0;
                AverageWater = 0;
            }

			ChosenFastDisplay();
		}
	}

	void ChosenFastDisplay()
	{
		FastLog CurrentFast = AllFasts[CurrentLog];
		FastNumberText.text = "Fast #" + (CurrentLog+1) + " of " + ShownLogs;

		// Dates
		DateTime StartingDate = CurrentFast.StartDate.ToLocalTime();
		DateTime EndingDate = CurrentFast.EndDate.ToLocalTime();

		TimeSpan FastSpan = CurrentFast.EndDate - CurrentFast.StartDate;

		// A span of at most one day shows only the start date; a longer one shows a range, passing
		// true for the second argument only when the two dates fall in different years.
		if(FastSpan.TotalDays <= 1f)
		{ LogDateText.text = DisplayDateTime.DateToCalendarFormat(StartingDate, false, false); }
		else
		{
			if(StartingDate.Year == EndingDate.Year) { LogDateText.text = DisplayDateTime.DateToCalendarFormat(StartingDate, false, false) + " to " + DisplayDateTime.DateToCalendarFormat(EndingDate, false, false); }
			else { LogDateText.text = DisplayDateTime.DateToCalendarFormat(StartingDate, true, false) + " to " + DisplayDateTime.DateToCalendarFormat(EndingDate, true, false); }
		}

		// Times

		FastTimeText.text = DisplayDateTime.TimeSpanToClockFormat(FastSpan, "  ", true, true);
		StartTimeText.text = DisplayDateTime.DateTimeToClockFormat(StartingDate, ":", false);
		EndTimeText.text = DisplayDateTime.DateTimeToClockFormat(EndingDate, ":", false);

		// The AM/PM suffix is added only in twelve-hour mode; the clock text itself comes from
		// DateTimeToClockFormat.
		if(LocalUser.Instance.TwelveHourFormat)
		{
			StartTimeText.text += " " + DisplayDateTime.CheckAMPM(StartingDate.Hour);
			EndTimeText.text += " " + DisplayDateTime.CheckAMPM(EndingDate.Hour);
		}

		// Weights
		if(float.Parse(CurrentFast.Get("StartWeight", -1).ToString()) > -1)
		{
			StartWeightText.text = GoalWindow.LbsToLocalString(float.Parse(CurrentFast.Get("StartWeight", 0.0d).ToString()));
			EndWeightText.text = GoalWindow.LbsToLocalString(float.Parse(CurrentFast.Get("EndWeight", 0.0d).ToString()));
		}
		else
		{
			if(LocalUser.Instance.UsesMetric)
			{
				StartWeightText.text = "--- KG";
				EndWeightText.text = "--- KG";
			}
			else
			{
				StartWeightText.text = "--- lbs.";
				EndWeightText.text = "--- lbs.";
			}
		}

		// Dates between fasts
		if(CurrentLog < ShownLogs - 1)
		{
			FastLog NextFast = AllFasts[CurrentLog + 1];
			NextDateText.text = DisplayDateTime.DateToCalendarFormat(NextFast.StartDate.ToLocalTime(), true, true);
		}
		else
		{
			NextDateText.text = DisplayDateTime.DateToCalendarFormat(DateTime.MinValue, true, true);
		}

		if(CurrentLog > 0)
		{
			FastLog LastFast = AllFasts[CurrentLog - 1];
			BackDateText.text = DisplayDateTime.DateToCalendarFormat(LastFast.StartDate.ToLocalTime(), true, true);
		}
		else
		{
			BackDateText.text = DisplayDateTime.DateToCalendarFormat(DateTime.MinValue, true, true);
		}

		// Graphs
		float[] TempArray = new float[2];
		// Each graph gets [average, this fast]; the same array is reused because ChangeGraphValues
		// copies its elements into its own BarSizes.
		TempArray[0] = AverageTime; TempArray[1] = (float)FastSpan.TotalHours;
		BarsFastTime.ChangeGraphValues(TempArray);

		float TempWater = float.Parse(CurrentFast.Get("WaterGlasses", 0.0d).ToString());

		TempArray[0] = AverageWater; TempArray[1] = TempWater;
		BarsWater.ChangeGraphValues(TempArray);

		float TempSalt = float.Parse(CurrentFast.Get("SaltGrams", 0f).ToString());
		TempArray[0] = AverageSalt; TempArray[1] = (float)TempSalt;
		BarsSalt.ChangeGraphValues(TempArray);
		// The star colour mirrors the saved favorite flag each time a fast is shown.
		if(AllFasts[CurrentLog].FastFavorite) { FavoriteStar.color = Favorite_Gold; }
		else { FavoriteStar.color = Favorite_Gray; }
	}

	/// <summary>
	/// Moves one step within 0 to ShownLogs - 1 and redraws only when the index actually changed.
	/// </summary>
	public void MoveThroughLogs(bool moveBack_)
	{
		int OldLogValue = CurrentLog;

		if(moveBack_)
		{
			if(CurrentLog > 0) { CurrentLog--; }
		}
		else
		{
			if(CurrentLog < ShownLogs - 1) { CurrentLog++; }
		}

		if(OldLogValue != CurrentLog)
		{
			// Check to see if this user is allowed to view past the limit.

			if(!LocalUser.Instance.HasFastingPro)
			{
				// Non-Pro users see only the last seven entries: with 10 fasts, indices 0 to 2
				// satisfy CurrentLog <= 2 and are refused, restoring the old index.
				if((AllFasts.Count > 7) && 
				   (CurrentLog <= AllFasts.Count - 8))
				{
					CurrentLog = OldLogValue;

					SplashManager.Instance.ShowMessage("Sorry, only Pro users can see Fasts past this point. Go to Upgrade to access your full fasting history and other great features!", "OK");
				}
				else
				{
					ChosenFastDisplay();
				}
			}
			else { ChosenFastDisplay(); }
		}
	}

	public void ActivateFastLogDeleteDialogue()
	{
		// Is the user allowed to add or delete Fasts?

		if(CurrentLog > -1)
		{
			if(LocalUser.Instance.HasFastingPro)
			{
				string NewMessage = "Are you sure you want to delete Fast #" + (CurrentLog + 1) + "?";
				string NewTitle = "Delete this Recorded Fast?";

				// DeleteDisplayedFast runs as the dialog callback with the user's response.
				SplashManager.Instance.ShowYesNoDialog(NewMessage, DeleteDisplayedFast, NewTitle);
			}
			else
			{ SplashManager.Instance.ShowMessage("Sorry, only Pro users can individually delete Fasts. Go to Upgrade to access this and other great features!", "OK"); }
		}
		else { SplashManager.Instance.ShowMessage("Sorry, it looks like you don't have any Fasts finished yet. When you finish a fast, you can come back here to view it!", "OK"); }
	}

	void DeleteDisplayedFast(int response_)
	{
		// Only a response of 2 deletes; any other value leaves everything unchanged.
		if(response_ == 2)
		{
			// Check to see if this was the Favorite Fast.

			if(AllFasts[CurrentLog].FastFavorite)
			{
				// Keeps the favorite counter from going below zero when a favorite is deleted.
				if(LocalUser.Instance.TotalFavoriteFasts > 0) { LocalUser.Instance.TotalFavoriteFasts--; }
			}

			FastLogManager.Instance.DeleteObject(AllFasts[CurrentLog]);
			// The list is reloaded from the manager and the view recalculated from the newest
			// entry; an empty list hands off to PushLogs instead.
			AllFasts = FastLogManager.Instance.GetAll();

			if(AllFasts.Count >= 1)
			{
				RecalculateDisplay();
			}
			else
			{ SplashManager.Instance.PushLogs(); }
		}
	}

	/// <summary>
	/// Toggles the favorite flag on the shown fast for Pro users, keeping
	/// LocalUser.TotalFavoriteFasts at a cap of 10.
	/// </summary>
	public void SetFastAsFavorite()
	{
		if(CurrentLog >= 0)
		{
			// The Fast Pro user can have 10 favorites, so we need to sort through past Fasts to see if they've reached that maximum.

			if(LocalUser.Instance.HasFastingPro)
			{
				if(!AllFasts[CurrentLog].FastFavorite)
				{
					if(LocalUser.Instance.TotalFavoriteFasts < 10)
					{
						LocalUser.Instance.TotalFavoriteFasts++;
						SplashManager.Instance.ShowMessage("We've set this Fast as a new Favorite!", "OK");
					}
					else
					{
						// We're at 10, pluck the earliest one out of the running.

						for(int i = 0; i < AllFasts.Count; i++)
						{
							// At the cap, the first favorite in list order is cleared and marked
							// Dirty; the counter is not incremented, so it stays at 10 after the
							// new favorite is added.
							if(AllFasts[i].FastFavorite)
							{
								AllFasts[i].FastFavorite = false;
								AllFasts[i].Dirty = true;
								break;
							}
						}

						SplashManager.Instance.ShowMessage("You already had 10 Favorite Fasts, so we removed your oldest to make room for this new Favorite!", "OK");
					}

					AllFasts[CurrentLog].FastFavorite = true;
					FavoriteStar.color = Favorite_Gold;
				}
				else
				{
					AllFasts[CurrentLog].FastFavorite = false;

					LocalUser.Instance.TotalFavoriteFasts --;

					FavoriteStar.color = Favorite_Gray;
					SplashManager.Instance.ShowMessage("We've removed this Fast from your Favorites.", "OK");
				}

				// Persists only the shown entry; an entry cleared by the cap logic relies on its
				// own Dirty flag.
				StartCoroutine(SaveLog(CurrentLog));
			}
			else { SplashManager.Instance.ShowMessage("Sorry, only Pro users can access Favorite Fasts. Choose Upgrade to access this and other exclusive features!", "OK"); }
		}
	}
    #endregion

    #region User Editing
    public void ChangeFastDateTime(bool usingStart_)
	{
		if(CurrentLog >= 0)
		{
			if(usingStart_)
			{
				DateTime startDateTime = AllFasts[CurrentLog].StartDate.ToLocalTime();

				// The picker opens on the stored time shifted by the user's daylight-saving
				// setting; for example, "+1 Hour" shows a stored local 08:00 as 09:00.
				if(LocalUser.Instance.DaylightSavings == "+1 Hour") { startDateTime = startDateTime.AddHours(1); }
				else if(LocalUser.Instance.DaylightSavings == "-1 Hour") { startDateTime = startDateTime.AddHours(-1); }

				BelmelorNative.Instance.PickDateAndTime(startDateTime, ChangeStartDateTime, ()=> {});
			}
			else
			{
				DateTime endDateTime = AllFasts[CurrentLog].EndDate.ToLocalTime();

				if(LocalUser.Instance.DaylightSavings == "+1 Hour") { endDateTime = endDateTime.AddHours(1); }
				else if(LocalUser.Instance.DaylightSavings == "-1 Hour") { endDateTime = endDateTime.AddHours(-1); }

				BelmelorNative.Instance.PickDateAndTime(endDateTime, ChangeEndDateTime, ()=> {});
			}
		}
	}

	void ChangeStartDateTime(DateTime newStart_)
	{
		// Reverses the picker's daylight-saving shift, then requires the new start to be before
		// the fast's end and before now, both compared in local time; it is saved as UTC.
		if(LocalUser.Instance.DaylightSavings == "+1 Hour") { newStart_ = newStart_.AddHours(-1); }
		else if(LocalUser.Instance.DaylightSavings == "-1 Hour") { newStart_ = newStart_.AddHours(1); }

		if(newStart_ < AllFasts[CurrentLog].EndDate.ToLocalTime())
		{
			if(newStart_ < DateTime.UtcNow.ToLocalTime())
			{
				AllFasts[CurrentLog].StartDate = newStart_.ToUniversalTime();

				StartCoroutine(SaveLog(CurrentLog));
				RecalculateDisplay();
			}
			else
			{ SplashManager.Instance.ShowMessage("Sorry, the new Start Time you selected was invalid.\n\n Make sure your new Start Time is before your current End Time, and before your current local time.", "OK"); }
		}
		else
		{ SplashManager.Instance.ShowMessage("Sorry, the new Start Time you selected was invalid.\n\n Make sure your new Start Time is before your current End Time, and before your current local time.", "OK"); }
	}

	void ChangeEndDateTime(DateTime newEnd_)
	{
		// Same reversal and checks as for the start, but the new end must be after the start.
		if(LocalUser.Instance.DaylightSavings == "+1 Hour") { newEnd_ = newEnd_.AddHours(-1); }
		else if(LocalUser.Instance.DaylightSavings == "-1 Hour") { newEnd_ = newEnd_.AddHours(1); }

		if(newEnd_ > AllFasts[CurrentLog].StartDate.ToLocalTime())
        {
            if (newEnd_ < DateTime.UtcNow.ToLocalTime())
            {
                AllFasts[CurrentLog].EndDate = newEnd_.ToUniversalTime();

                StartCoroutine(SaveLog(CurrentLog));
                RecalculateDisplay();
            }
            else { SplashManager.Instance.ShowMessage("Sorry, the new End Time you selected was invalid.\n\n Make sure your new End Time is after your current Start Time, and before your current local time.", "OK"); }
        }
        else
		{ SplashManager.Instance.ShowMessage("Sorry, the new End Time you selected was invalid.\n\n Make sure your new End Time is after your current Start Time, and before your current local time.", "OK"); }
	}

	public void ChangeFastWeight(bool usingStart_)
	{
		if(CurrentLog >= 0)
		{
			if(usingStart_)
			{
				// The popup starts at the stored weight in local units, or 85 kg / 180 lbs when
				// none is positive, and allows 1 to 999.
				NumericPopup startNPop = SplashManager.Instance.PushNumericPopup("Start Weight", ChangeStartWeightChecker);

				if(float.Parse(AllFasts[CurrentLog].Get("StartWeight", 150).ToString()) > 0f)
				{
					startNPop.StartingValue = GoalWindow.LbsToLocal(float.Parse(AllFasts[CurrentLog].Get("StartWeight", 150).ToString()));
				}
				else
				{
					if(LocalUser.Instance.UsesMetric) { startNPop.StartingValue = 85f; }
					else { startNPop.StartingValue = 180f; }
				}

				startNPop.Min = 1f;
				startNPop.Max = 999f;
			}
			else
			{
				NumericPopup endNPop = SplashManager.Instance.PushNumericPopup("End Weight", ChangeEndWeightChecker);

				if(float.Parse(AllFasts[CurrentLog].Get("EndWeight", 150).ToString()) > 0f)
				{
					endNPop.StartingValue = GoalWindow.LbsToLocal(float.Parse(AllFasts[CurrentLog].Get("EndWeight", 150).ToString()));
				}
				else
				{
					if(LocalUser.Instance.UsesMetric) { endNPop.StartingValue = 85f; }
					else { endNPop.StartingValue = 180f; }
				}

				endNPop.Min = 1f;
				endNPop.Max = 999f;
			}
		}
	}

	/// <summary>
	/// The popup returns a whole number in the user's units; metric input is converted with
	/// KGToPounds before storing.
	/// </summary>
	void ChangeStartWeightChecker(int startWeight_)
	{
        // We always save weights as pounds.

        if (LocalUser.Instance.UsesMetric) { AllFasts[CurrentLog].StartWeight = GoalWindow.KGToPounds(startWeight_); }
		else { AllFasts[CurrentLog].StartWeight = startWeight_; }

		// Catch an odd entry that probably shouldn't exist.

		if(AllFasts[CurrentLog].EndWeight < 0f) { AllFasts[CurrentLog].EndWeight = AllFasts[CurrentLog].StartWeight; }

		StartCoroutine(SaveLog(CurrentLog));
		RecalculateDisplay();
	}

	void ChangeEndWeightChecker(int endWeight_)
	{
		// We always save weights as pounds.

		if(LocalUser.Instance.UsesMetric) { AllFasts[CurrentLog].EndWeight = GoalWindow.KGToPounds(endWeight_); }
		else { AllFasts[CurrentLog].EndWeight = endWeight_; }

		// Catch an odd entry that probably shouldn't exist.

		if(AllFasts[CurrentLog].StartWeight < 0f) { AllFasts[CurrentLog].StartWeight = AllFasts[CurrentLog].EndWeight; }

		StartCoroutine(SaveLog(CurrentLog));
		RecalculateDisplay();
	}

	public void ChangeFastWater()
	{
		if(CurrentLog >= 0)
		{
			// The float callback is assigned after creation, so the value can use the 0.5 steps
			// set below.
			NumericPopup fastNPop = SplashManager.Instance.PushNumericPopup("Fast Water", null);
			fastNPop.OnClosedCallbackFloat = FastWaterUpdate;

			if(float.Parse(AllFasts[CurrentLog].WaterGlasses.ToString()) > 0f)
			{
				fastNPop.StartingValue = float.Parse(AllFasts[CurrentLog].WaterGlasses.ToString());
			}
			else
			{ fastNPop.StartingValue = 0f; }

			fastNPop.Min = 0f;
			fastNPop.Max = 999f;
			fastNPop.IncrementAmount = .5f;
		}
	}

	void FastWaterUpdate(float waterVal_)
	{
		AllFasts[CurrentLog].WaterGlasses = waterVal_;
		StartCoroutine(SaveLog(CurrentLog));
		RecalculateDisplay();
	}

	public void ChangeSaltWater()
	{
		if(CurrentLog >= 0)
		{
			NumericPopup fastNPop = SplashManager.Instance.PushNumericPopup("Fast Salt", null);
			fastNPop.OnClosedCallbackFloat = FastSaltUpdate;

			if(float.Parse(AllFasts[CurrentLog].SaltGrams.ToString()) > 0f)
			{
				fastNPop.StartingValue = float.Parse(AllFasts[CurrentLog].SaltGrams.ToString());
			}
			else
			{ fastNPop.StartingValue = 0f; }

			fastNPop.Min = 0f;
			fastNPop.Max = 999f;
			fastNPop.IncrementAmount = .5f;
		}
	}

	void FastSaltUpdate(float saltVal_)
	{
		AllFasts[CurrentLog].SaltGrams = saltVal_;
		StartCoroutine(SaveLog(CurrentLog));
		RecalculateDisplay();
	}

	/// <summary>
	/// Shows the loading overlay, waits half a second, then marks the entry Dirty. When online, it
	/// waits frame by frame until that flag is cleared; offline it skips the wait. It pauses half a
	/// second more before hiding the overlay.
	/// </summary>
	private IEnumerator SaveLog(int logToSave_)
	{
		LoadingMessage = "Please wait...";
		IsLoading = true;

		yield return new WaitForSeconds(.5f);

        AllFasts[logToSave_].Dirty = true;

        if (ConnectionMonitor.IsOnline)
        {
            while (AllFasts[logToSave_].Dirty)
            {
                yield return null;
            }
        }

		yield return new WaitForSeconds(.5f);

		IsLoading = false;
		LoadingMessage = string.Empty;
	}
	#endregion

	public void ActivateSelect()
	{
		(Manager as SplashManager).PushSelect();
	}

	/// <summary>
	/// Recounts favorites from the loaded list, stopping once the count passes 9 so it never
	/// exceeds 10.
	/// </summary>
	void CheckForFavoriteForLocal()
	{
		LocalUser.Instance.TotalFavoriteFasts = 0;

		for(int i = 0; i < AllFasts.Count; i++)
		{
			if(AllFasts[i].FastFavorite)
			{
				LocalUser.Instance.TotalFavoriteFasts++;
				if(LocalUser.Instance.TotalFavoriteFasts > 9) { break; }
			}
		}
	}
}
