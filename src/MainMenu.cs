/*
 * Runs the main menu state. It loads links to other apps from the server into a static list and
 * shows one button per link. It also starts or ends a 16-hour quick fast, routes to other menus,
 * takes icon suggestions, erases all day logs, exports logs as an HTML mail, and switches to the
 * fasting or workout scene or offers them for purchase. Because s_apps is static it outlives each
 * menu instance, so later instances only build buttons from it. Server queries and popup choices
 * call back into private methods, while the fast save and the export run as coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using System.Text;
using Parse;

public class MainMenu : UIState
{
	/// <summary>
	/// A link is added to this list only once its icon file is ready.
	/// </summary>
	static List<AppLink> s_apps = new List<AppLink>();
	public RectTransform ParentGrid;
	public LinkButton LinkButtonPrefab;

	/// <summary>
	/// Holds the buttons this instance created, checked by link ID so RefreshApps can run
	/// repeatedly without duplicates.
	/// </summary>
	List<LinkButton> m_buttons = new List<LinkButton>();

	public Text VersionText;

	public RectTransform SwitchToFastButton;
	public RectTransform SwitchToWorkoutButton;

    public RectTransform QuickFastButton;

	protected override void OnUnsupressed()
	{
		base.OnUnsupressed();
		BelmelorNative.Instance.AdsHideBanner();
	}

	void Start()
	{
		// An empty list triggers a server query, so if no links ever load, each new Start queries
		// again.
		if(s_apps.Count == 0)
		{
			RefreshDatabase();
		}
		else
		{
			RefreshApps();
		}

		VersionText.text = UIManager.Version;
		if(!LocalUser.Instance.HasFastingPro)
		{
			SwitchToFastButton.GetComponentInChildren<Text>().text = "Stupid Simple Fasting";
		}
		if(!LocalUser.Instance.HasWorkoutPro)
		{
			SwitchToWorkoutButton.GetComponentInChildren<Text>().text = "Stupid Simple Workout";
		}
	}

	IEnumerator SaveCheck(bool starting_)
	{
        // The one-second wait comes first; setting Dirty queues the fast for saving, and the loop
        // spins until the save clears the flag.
        yield return new WaitForSeconds(1.0f);
        LocalUser.Instance.CurrentFast.Dirty = true;
        while (LocalUser.Instance.CurrentFast.Dirty)
        {//wait for save on bg thread to finish		
            yield return null;
        }


        IsLoading = false;
        PopToDefault();

        if (starting_)
        {
            // EndDate is stored in UTC and converted to local time only for display.
            System.DateTime end = LocalUser.Instance.CurrentFast.EndDate.ToLocalTime();
            Toolbar.Instance.ShowMessage("Your Quick Fast has been set!\n\nIt will end at: \n\n" + DisplayDateTime.DateTimeToClockFormat(end, ":", false) + " " + DisplayDateTime.CheckAMPM(end.Hour) + "\n\nGood luck!!!", "OK", string.Empty);
        }
        else
        {
            Toolbar.Instance.ShowMessage("Your Fast has ended, we hope it was a productive one!", "OK", string.Empty);
        }
        CalculatorWindow.Instance.EndOfFastCheck();

    }

    public void QuickFast()
    {
        // This toggles: an active fast ends now with its EndDate set to the current UTC time, and
        // otherwise a new fast starts.
        if(LocalUser.Instance.CurrentFast != null && LocalUser.Instance.CurrentFast.FastActive)
        {
            FastLog fast = LocalUser.Instance.CurrentFast;
            fast.Set("EndDate", System.DateTime.UtcNow);
            fast.FastActive = false;
            StartCoroutine(SaveCheck(false));
            IsLoading = true;
            LoadingMessage = "Saving fast...";
        }
        else
        {

            LocalUser.Instance.CurrentFast = new FastLog();
            FastLog log = LocalUser.Instance.CurrentFast;
            FastLogManager.Instance.AddObject(log);
            log.Register();
            log.StartDate = System.DateTime.UtcNow;
            // A quick fast lasts 16 hours, so a 20:00 UTC start ends at 12:00 UTC the next day,
            // and the goal equals the end.
            log.EndDate = log.StartDate.AddHours(16);
            log.GoalTime = log.EndDate;

            LocalUser.Instance.LastMidnightSalt = 0;
            LocalUser.Instance.LastMidnightWater = 0;

            // Adding 25 hours and truncating to 00:00 gives the midnight 1 to 25 hours after the
            // start; a 22:30 start gives 23:30 the next day, truncated to 00:00 of that day.
            System.DateTime nextMidnight = log.StartDate.AddHours(24 + 1);
            nextMidnight = new System.DateTime(nextMidnight.Year, nextMidnight.Month, nextMidnight.Day, 0, 0, 0);
            LocalUser.Instance.NextMidnight = nextMidnight;

            log.FastActive = true;
            StartCoroutine(SaveCheck(true));
            IsLoading = true;
            LoadingMessage = "Saving fast...";
        }  
    }

	void RefreshDatabase()
	{
		// Queries every AppLink whose ID differs from this app's AppID, so the current app is
		// never listed.
		QueryPair q = new QueryPair("ID", UIManager.AppID, QueryPair.QueryType.NotEqual);
		Server.Instance.FindObjectByField("AppLink", q, QueryComplete);
	}

	void QueryComplete(List<string> results)
	{
		foreach (string s in results)
		{
			AppLink newApp = new AppLink();
			newApp.ServerID = s;
			newApp.Register(LinkLoaded);
		}
	}

	void LinkLoaded(SyncObject obj, bool failed)
	{
		// Failed loads are dropped without notice.
		if (failed == true) { return; }
		AppLink link = obj as AppLink;
		link.Icon.OnFileReady += (object a, System.EventArgs b) => 
		{
			s_apps.Add(link);
			RefreshApps();
		};
		link.Icon.Request();
	}

	void RefreshApps()
	{
		foreach (AppLink link in s_apps)
		{
			if(!HasLinkButton(link.ID))
			{
				// SetParent keeps the world transform by default, so local scale and position are
				// reset to fit the grid.
				LinkButton newButton = GameObject.Instantiate(LinkButtonPrefab);
				newButton.transform.SetParent(ParentGrid);
				newButton.transform.localScale = Vector3.one;
				newButton.transform.localPosition = Vector3.zero;
				newButton.Link = link;

				m_buttons.Add(newButton);
			}
		}
	}

	bool HasLinkButton(string id)
	{
		foreach (LinkButton b in m_buttons){ if(b.Link.ID == id) { return true;} }
		return false;
	}

	public void GoalsClicked()
	{
		// Popping first lets the next window replace this menu rather than stack on it.
		PopFromStack();
		if (Toolbar.Instance != null)
		{
			Toolbar.Instance.PushGoalWindow();
		}
	}

	public void AccountSettingsClicked()
	{
		PopFromStack();
		if (Toolbar.Instance != null)
		{
            Toolbar.Instance.PushAccountMenu();
        }
	}

	public void SettingsMenuTapped()
	{
		PopFromStack();
		Toolbar.Instance.PushSettingsMenu();
	}

	public void FAQClicked()
	{
		PopFromStack();
		if (Toolbar.Instance != null)
		{
			Toolbar.Instance.PushTutorial();
		}
	}

	public void SuggestIcon()
	{
		// Without Pro, the purchase menu opens instead of the suggestion prompt.
		if (!LocalUser.Instance.HasPro)
		{
			if (Toolbar.Instance != null)
			{
				Toolbar.Instance.PushIAPMenu();
			}
			return;
		}

		StringPopup popup = Toolbar.Instance.PushStringPopup("Let us know what icon we should add..");
		popup.OnClosedCallback = SuggestionComplete;
	}
	public void CreateBeforeAfter()
	{
		Toolbar.Instance.PushBeforeAfterWindow();
	}

	void SuggestionComplete(string value)
	{
		// Empty input is ignored.
		if (value == string.Empty)
		{
			return;
		}

		// The lowercased text is looked up first by name and then as an object key; a match tells
		// the user where to find it, and otherwise a Suggestion is registered, with an owner only
		// if someone is logged in.
		BaseFood check = FoodDatabase.Instance.FindByName(value.ToLower());
		if(check == null)
		{
			check = FoodDatabase.Instance.GetObject(value.ToLower());
		}

		if (check != null) 
		{
			if (Toolbar.Instance != null)
			{
				Toolbar.Instance.ShowMessage("Good news! " + check.DisplayName + " is available already! You can find it in the " + check.Category + " category.", "OK", string.Empty);
			}
		} 
		else
		{
			Suggestion s = new Suggestion();

			if(ParseUser.CurrentUser != null) 
			{
				s.Owner = new CloudObjectReference(ParseUser.CurrentUser.ObjectId, ParseUser.CurrentUser);
			}

			s.IconSuggestion = value;
			s.Register();
			if (Toolbar.Instance != null)
			{
				Toolbar.Instance.ShowMessage("Thanks for the suggestion, it has been submitted.", "OK", string.Empty);
			}
		}
	}

	public void EditFoodGrid()
	{
		Toolbar.Instance.PushFoodGridEditor();
	}

	public void PromptReset()
	{
		if (Toolbar.Instance != null)
		{
			Toolbar.Instance.ShowTwoChoiceDialog("Are you sure you want to erase " + LocalUser.DayCount + " days of progress? This will PERMANENTLY erase all of your day logs.", ResetResult, "Cancel", "DELETE", string.Empty);
		}
	}

	void ResetResult(int val)
	{
		// Choice 2 is the "DELETE" button.
		if(val == 2)
		{
			IsLoading = true;
			LoadingMessage = "Deleting Data From Servers";
			FoodLogManager.Instance.DeleteAllData(DeletionComplete);
		}
	}

	void DeletionComplete(bool success)
	{		
		// Local progress is reset whether or not the server deletion succeeded.
		LocalUser.DayCount = 1;
		LocalUser.Instance.LastTouchedBy = string.Empty;
		LocalUser.Instance.CurrentDayID = string.Empty;
		LocalUser.Instance.CaloriesInBank = 0;
		LocalUser.Instance.ForceDataRefresh = true;

		// Invoke finds the method by its name string, so renaming Reboot would silently stop the
		// reboot.
		Invoke("Reboot",0.5f);
	}

	public void OpenRecipeBlog()
	{
		Application.OpenURL("https://www.recipes.example");
	}

	void Reboot()
	{
		IsLoading = false;
		UIManager.Reboot();
	}

	public void ExportDayLogs()
	{
		NumericPopup np = null;
		if (Toolbar.Instance != null)
		{
			np = Toolbar.Instance.PushNumericPopup("Export logs starting with day...",RunExport);
		}
		// The allowed range is day 1 through the current DayCount, starting at 1.
		np.Min = 1;
		np.Max = LocalUser.DayCount;
		np.IncrementAmount = 1;
		np.StartingValue = 1;
	}

	void RunExport(int startDay)
	{
		StartCoroutine(DoExport(startDay));
	}



	IEnumerator DoExport(int val)
	{
		// Building starts one frame after the popup's callback.
		yield return null;

		StringBuilder builder = new StringBuilder();

		builder.AppendLine("Stupid Simple " + UIManager.AppID + " Exercise Records");
	
		// This covers logs from the chosen day through the current day, and null entries are
		// skipped.
		List<DayLog> logs = FoodLogManager.Instance.GetLogsInRange(val, LocalUser.DayCount);

		foreach (DayLog l in logs)
		{
			if (l == null)
			{
				continue;
			}

			string note = string.Empty;
			if (l.Notes != string.Empty)
			{
				note = " | " + l.Notes;
			}

			string weight = string.Empty;
			// Weights are stored in pounds and converted only for metric users.
			if (LocalUser.Instance.UsesMetric)
			{
				weight = GoalWindow.PoundsToKG(l.WeightRecord).ToString() + " KG";
			}
			else
			{
				weight = l.WeightRecord.ToString() + " LBS";
			}

			// Each day gets a summary line and a separator, then one line per eaten food and blank
			// lines; the mail has no recipient set.
			builder.AppendLine("DAY " + l.Day + ": " + l.LogDate.ToShortDateString()
			 + " |" + l.CaloriesEaten + " Calories |  " + l.CarbsEaten + "g Carbs |  "
			 + l.FatEaten + "g Fat |  " + l.ProteinEaten + "g Protein | " + weight + note + "<br>");
			builder.AppendLine("------------------------------------------------------------------------------------------<br>");
			foreach (EatenFood f in l.FoodToday)
			{
				// The body is sent as HTML, so spacing uses &emsp; entities. Names under 8
				// characters get a fourth one.
				string spacer = "&emsp;&emsp;&emsp;";
				if (f.DisplayName.Length < 8)
				{
					spacer = "&emsp;&emsp;&emsp;&emsp;";
				}

				builder.AppendLine(f.DisplayName + spacer + " | " + f.Calories + " Calories  |  " + f.Carbs + "g Carbs  |  " + f.Fat + "g Fat  |  " + f.Protein + "g Protein<br>");
			}

			builder.AppendLine("<br><br>");
			builder.AppendLine();
		}

		BelmelorNative.Instance.MailSend(string.Empty,"My Food Logs", builder.ToString(), true);
	}
    #region Homewokss
    public void SelectedSwitchFasting()
	{
		// Owners go straight to scene index 2, and everyone else gets a three-choice offer; the
		// workout path below uses scene 3 in the same way.
		if(LocalUser.Instance.HasFastingPro)
		{
			SceneManager.LoadScene(2);
		}
		else
		{
			Toolbar.Instance.ShowThreeChoiceDialog("Check out our Fasting app! Fully integrated with all of our diets!", SwitchFastChoices, 
			"Cancel", "View on App Store", "Integrate Into " + UIManager.AppID, string.Empty);
		}
	}

	void SwitchFastChoices(int response_)
	{
		// Choice 3 opens the purchase menu, choice 2 opens the store page and returns to the
		// default state, and choice 1 (Cancel) pushes the main menu again.
		if(response_ == 3)
		{
			Toolbar.Instance.PushIAPMenu();
		}
		else if(response_ == 2)
		{
			string appLink = "https://play.google.com/store/apps/details?id=com.example.ssfasting";
			Application.OpenURL(appLink);
			Debug.LogError("Go to app store");
			Toolbar.Instance.PopToDefault();
		}
		else if(response_ == 1)
		{
			Toolbar.Instance.PushMainMenu();
		}
	}


	public void SelectedSwitchWorkout()
	{
		if(LocalUser.Instance.HasWorkoutPro)
		{
			SceneManager.LoadScene(3);
		}
		else
		{
			Toolbar.Instance.ShowThreeChoiceDialog("Check out our Workout app! Fully integrated with all of our diets!", SwitchWorkoutChoices, 
			"Cancel", "View on App Store", "Integrate Into " + UIManager.AppID, string.Empty);
		}
	}

	void SwitchWorkoutChoices(int response_)
	{
		if(response_ == 3)
		{
			Toolbar.Instance.PushIAPMenu();
		}
		else if(response_ == 2)
		{
			string appLink = "https://play.google.com/store/apps/details?id=com.example.ssworkout";
			Application.OpenURL(appLink);
			Debug.LogError("Go to app store");
			Toolbar.Instance.PopToDefault();
		}
		else if(response_ == 1)
		{
			Toolbar.Instance.PushMainMenu();
		}
	}
    #endregion

    public void DownloadKetoKrash()
    {
		// An analytics event is recorded before the store page opens.
		UnityEngine.Analytics.Analytics.CustomEvent("KK_MenuAd_Clicked");
		string link = "https://play.google.com/store/apps/details?id=com.example.ketokrash";
		Application.OpenURL(link);
    }

}
