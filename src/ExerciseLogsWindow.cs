/*
 * Shows saved exercise logs one at a time, rebuilding a grid of performed-exercise buttons and a
 * calorie total for the log on screen. It also lets the user change that log's date, weight,
 * selfie and notes, or delete the log or one of its exercises. Start loads the logs, prunes active
 * and empty ones, and points currentExLog at the last entry. Every page change or edit then goes
 * through Refresh, which reads the log at currentExLog. Edits are written onto the ExerciseLog
 * object and flagged Dirty rather than saved here, and an optional HealthKit read can replace the
 * estimated calorie figure with the day's active energy.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections.Generic;
using System.Linq;

using Parse;

using BeliefEngine.HealthKit;

/// <summary>
/// Displays the recorded exercise logs one at a time, with their exercises and calories burned,
/// and lets the user edit the log's date, weight, selfie and notes.
/// </summary>
public class ExerciseLogsWindow : UIState
{
	/// <summary>
	/// The exercise button prefab.
	/// </summary>
	public PerformedExerciseButton ExerciseButtonPrefab;

	/// <summary>
	/// The exercise grid.
	/// </summary>
	public RectTransform ExerciseGrid;

	/// <summary>
	/// The text showing the number of the current log.
	/// </summary>
	public Text CurrentDayText;

	/// <summary>
	/// The text showing the date of the current log.
	/// </summary>
	public Text CurrentDateText;

	/// <summary>
	/// The calorie total of the current log.
	/// </summary>
	public Text CalorieTotalText;

	/// <summary>
	/// Summary label and source note under the calorie total; DisplayCalories and the HealthKit
	/// read both overwrite them.
	/// </summary>
	public Text CalorieSummaryText;
	public Text CalorieHealthKitText;

	/// <summary>
	/// These four are made non-interactable by NoLogsToShow when no log is left to display.
	/// </summary>
	public Button EditLogButton;
	public Button WeightButton;
	public Button SelfieButton;
	public Button NotesButton;

	/// <summary>
	/// Shown only when the current log has no exercise left after skipped and missing instances are
	/// filtered out.
	/// </summary>
	public GameObject NoExercisesObject;

	/// <summary>
	/// The data types come from a component on the WorkoutToolbar and are passed to Authorize when
	/// permission is not yet determined.
	/// </summary>
	private HealthKitDataTypes types;
	private HealthStore healthStore;

	#region Public variables
	#endregion

	#region Private variables
	/// <summary>
	/// Index into m_allExerciseLogs of the log on screen; it is -1 after Start when the list is
	/// empty.
	/// </summary>
	int currentExLog = 0;

	List<ExerciseLog> m_allExerciseLogs = new List<ExerciseLog>();
	/// <summary>
	/// Buttons made by the last Refresh, kept so the next Refresh can destroy them before building
	/// the grid again.
	/// </summary>
	List<PerformedExerciseButton> m_exerciseGridChildren = new List<PerformedExerciseButton>();


	/// <summary>
	/// TotalCalories is summed from the shown exercises; TemporaryCalories holds the log's saved
	/// figure so DisplayCalories can tell whether to write the new sum back.
	/// </summary>
	private int TotalCalories;
	private int TemporaryCalories;
	#endregion

	#region Unity methods
	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start()
	{
		healthStore = HealthStore.Instance;
		types = WorkoutToolbar.Instance.GetComponent<HealthKitDataTypes>();

		m_allExerciseLogs = ExerciseLogManager.Instance.GetAllExerciseLogsByDate();

		currentExLog = m_allExerciseLogs.Count - 1;

		// An empty list, or a list holding only the one active log, leaves nothing to page
		// through.
		if (m_allExerciseLogs.Count < 1 || (m_allExerciseLogs.Count == 1 && m_allExerciseLogs[0].ExerciseLogActive))
		{
			NoLogsToShow();
		}		
		else
		{
			RemoveAllActiveLogs();
		}
	}

	private void NoLogsToShow()
	{
		EditLogButton.interactable = false;
		WeightButton.interactable = false;
		SelfieButton.interactable = false;
		NotesButton.interactable = false;

		if (!SaveSystem.GetBool("NoExerciseLogsTutorial", false))
		{
			WorkoutToolbar.Instance.ShowMessage("This is your Exercise Log History. When you complete Workouts, you'll see them recorded here!",
				"OK", "No Exercises Logged");
			SaveSystem.SetBool("NoExerciseLogsTutorial", true);
		}
	}

	/// <summary>
	/// Removes one log per pass, either the first active one or the first with no saved exercise
	/// instances, which is also deleted from storage. It then calls itself again, because RemoveAt
	/// shifts the indices the loop is walking. Only a pass that removes nothing sets currentExLog
	/// and shows the last log or the empty state.
	/// </summary>
	private void RemoveAllActiveLogs()
	{
		bool removedLog = false;
		for (int i = 0; i < m_allExerciseLogs.Count; i++)
		{
			if (m_allExerciseLogs[i].ExerciseLogActive)
			{
				m_allExerciseLogs.RemoveAt(i);
				removedLog = true;
				break;
			}

			if (m_allExerciseLogs[i].OriginalExerciseInstancesSaved == 0)
			{
				m_allExerciseLogs[i].Delete();
				m_allExerciseLogs.RemoveAt(i);
				removedLog = true;

				break;
			}
		}


		if (removedLog)
		{
			RemoveAllActiveLogs();
		}
		else
		{
			currentExLog = m_allExerciseLogs.Count - 1;

			if (currentExLog >= 0)
			{
				Refresh();
			}
			else
			{
				NoLogsToShow();
			}
		}
	}
		#endregion

		#region Public methods
	/// <summary>
	/// Set while a HealthKit query is pending so ReadHealthKitCalorieData does not start a second
	/// one.
	/// </summary>
	bool readingData = false;

	public void Refresh()
	{
		readingData = false;

		if (currentExLog < 0 && currentExLog >= m_allExerciseLogs.Count)
		{
			currentExLog = m_allExerciseLogs.Count - 1;
		}

		ExerciseLog data = m_allExerciseLogs[currentExLog];

		CurrentDayText.text = "Exercise Log " + (currentExLog + 1);
		CurrentDateText.text = DisplayDateTime.DateToCalendarFormat(data.StartExerciseDate, true, true);

		// Old buttons are destroyed and dropped from the front of the list until it is empty.
		while (m_exerciseGridChildren.Count >= 1)
		{
			Destroy(m_exerciseGridChildren[0].gameObject);
			m_exerciseGridChildren.RemoveAt(0);
		}

		TemporaryCalories = m_allExerciseLogs[currentExLog].SavedCaloriesBurned;
		TotalCalories = 0;

		// Missing or skipped instances are left out of both the grid and the calorie sum.
		List<ExerciseInstance> filteredExs = new List<ExerciseInstance>();
		foreach (string exInstID in data.ExerciseInstanceIDs)
		{
			ExerciseInstance ex = ExerciseDatabase.Instance.GetInstance(exInstID);

			if (ex == null || ex.Skipped)
			{
				continue;
			}
			else
			{
				filteredExs.Add(ex);
			}
		}

		// Sorted by display name, so the grid does not follow the order of IDs stored in the log.
		filteredExs.Sort((ex1, ex2) => string.Compare(ex1.DisplayName, ex2.DisplayName));

		// Starting at 3 makes the first button get 0; the value then cycles, so five exercises get
		// 0, 1, 2, 3, 0 and each is passed to UpdateDisplay.
		int exNumber = 3;

		foreach (ExerciseInstance ext in filteredExs)
		{
			if (exNumber == 3)
			{
				exNumber = 0;
			}
			else
			{
				exNumber++;
			}

			PerformedExerciseButton button = GameObject.Instantiate(ExerciseButtonPrefab);
			button.MyExercise = ext;

			button.transform.SetParent(ExerciseGrid);
			button.transform.localScale = Vector3.one;
			button.transform.localPosition = Vector3.zero;
			button.UpdateDisplay(exNumber);

			m_exerciseGridChildren.Add(button);

			TotalCalories += ext.CaloriesBurned;
		}

		NoExercisesObject.SetActive((m_exerciseGridChildren.Count == 0));

		if (LocalUser.Instance.UseHealthKit)
		{
		}


		if (!readingData)
		{
			DisplayCalories();
		}
	}

	/// <summary>
	/// Shows the estimated total, or dashes when it is zero or less, then syncs the log: if the
	/// saved figure was 250 and the shown exercises now sum to 300, SavedCaloriesBurned becomes 300
	/// and the log is marked Dirty.
	/// </summary>
	private void DisplayCalories()
	{
		CalorieSummaryText.text = "EST. CALORIES BURNED";
		CalorieHealthKitText.text = string.Empty;

		if (TotalCalories <= 0)
		{
			CalorieTotalText.text = "-----";
		}
		else
		{
			CalorieTotalText.text = TotalCalories.ToString();
		}

		if (TemporaryCalories != TotalCalories)
		{
			m_allExerciseLogs[currentExLog].SavedCaloriesBurned = TotalCalories;
			m_allExerciseLogs[currentExLog].Dirty = true;
		}
	}

	/// <summary>
	/// Nexts the log.
	/// </summary>
	public void NextLog()
	{
		// Paging stops at either end rather than wrapping, and with fewer than two logs nothing
		// happens.
		if (m_allExerciseLogs.Count >= 2)
		{
			if (currentExLog < m_allExerciseLogs.Count - 1)
			{
				currentExLog++;
				Refresh();
			}
		}
	}

	/// <summary>
	/// Previouses the log.
	/// </summary>
	public void PreviousLog()
	{
		if (m_allExerciseLogs.Count >= 2)
		{
			if (currentExLog > 0)
			{
				currentExLog--;
				Refresh();
			}
		}
	}

	/// <summary>
	/// Deletes the exercise log.
	/// </summary>
	public void DeleteExerciseLog()
	{
		// Deletes each exercise instance the log lists and then the log itself, then moves to the
		// day log review instead of refreshing, so m_allExerciseLogs here is not changed.
		if (m_allExerciseLogs.Count < 1)
		{
			return;
		}

		ExerciseLog exLog = m_allExerciseLogs[currentExLog];

		foreach (string exInstanceID in exLog.ExerciseInstanceIDs)
		{
			ExerciseDatabase.Instance.DeleteObject(exInstanceID);
		}

		ExerciseLogManager.Instance.DeleteObject(exLog);

		WorkoutToolbar.Instance.PushDayLogReview();
	}

	public void DeleteExerciseInstanceInLog(string exInstID_)
	{
		// Rebuilds the ID array without exInstID_; an ID whose instance is already missing from
		// the database is kept.
		List<string> tempAry = new List<string>();

		foreach (string id in m_allExerciseLogs[currentExLog].ExerciseInstanceIDs)
		{
			if (id == exInstID_ && ExerciseDatabase.Instance.GetInstance(id) != null)
			{
				ExerciseDatabase.Instance.DeleteObject(id);
				continue;
			}

			tempAry.Add(id);
		}

		m_allExerciseLogs[currentExLog].ExerciseInstanceIDs = tempAry.ToArray();
		m_allExerciseLogs[currentExLog].Dirty = true;

		Refresh();
	}

	public void EditSelfie()
	{
		WorkoutToolbar.Instance.PushSelfieWindow(m_allExerciseLogs[currentExLog].UniqueID);
	}

	public void EditNote()
	{
		WorkoutToolbar.Instance.PushNotesPopup(m_allExerciseLogs[currentExLog].UniqueID);
	}

	public void EditDate()
	{
		// ChangeDate receives the picked date; null is passed as the other callback.
		BelmelorNative.Instance.PickDate(m_allExerciseLogs[currentExLog].StartExerciseDate, ChangeDate, null);
	}

	private void ChangeDate(DateTime newDate_)
	{
		// The new date marks the log Dirty, and Refresh redraws the date label.
		m_allExerciseLogs[currentExLog].StartExerciseDate = newDate_;
		m_allExerciseLogs[currentExLog].Dirty = true;
		Refresh();
	}

	/// <summary>
	/// Edits the weight.
	/// </summary>
	public void EditWeight()
	{
		// Stored weights are in pounds. Metric users see and enter kilograms from 10 to 999,
		// others pounds from 20 to 999, in 0.1 steps. A log with no weight (zero or less) starts
		// from the user's current weight.
		NumericPopup popup = Manager.Push(WorkoutToolbar.Instance.NumericPopupPrefab) as NumericPopup;
		popup.IncrementAmount = .1f;
		popup.Message = "Record your weight";

		if (LocalUser.Instance.UsesMetric)
		{
			popup.Min = 10;
			popup.Max = 999;
			popup.Label = "KG";

			if (m_allExerciseLogs[currentExLog].CurrentWeight <= 0)
			{
				popup.StartingValue = float.Parse(GoalWindow.PoundsToKG(LocalUser.Instance.CurrentWeightInLbs).ToString());
			}
			else
			{
				popup.StartingValue = float.Parse(GoalWindow.PoundsToKG(m_allExerciseLogs[currentExLog].CurrentWeight).ToString());
			}

			popup.Label = "KG";
		}
		else
		{
			popup.Min = 20;
			popup.Max = 999;
			popup.Label = "Lbs";

			if (m_allExerciseLogs[currentExLog].CurrentWeight <= 0)
			{
				popup.StartingValue = LocalUser.Instance.CurrentWeightInLbs;
			}
			else
			{
				popup.StartingValue = float.Parse(m_allExerciseLogs[currentExLog].CurrentWeight.ToString());
			}
		}

		// The entered value is handed to CurrentWeightEntered.
		popup.OnClosedCallbackFloat = CurrentWeightEntered;
	}

	/// <summary>
	/// Currents the weight entered.
	/// </summary>
	/// <param name="value">Value.</param>
	private void CurrentWeightEntered(float value)
	{
		if (LocalUser.Instance.UsesMetric)
		{
			// Kilograms are converted back, so both branches store pounds on the log.
			m_allExerciseLogs[currentExLog].CurrentWeight = GoalWindow.KGToPounds(value);

			// Only the last log in the list also updates the user's current weight.
			if (currentExLog == m_allExerciseLogs.Count - 1)
			{
				LocalUser.Instance.CurrentWeightInLbs = GoalWindow.KGToPounds(value);
			}
		}

		else
		{
			m_allExerciseLogs[currentExLog].CurrentWeight = value;

			if (currentExLog == m_allExerciseLogs.Count - 1)
			{
				LocalUser.Instance.CurrentWeightInLbs = value;
			}
		}

		m_allExerciseLogs[currentExLog].Dirty = true;
	}

		/// <summary>
		/// Reads the active energy burned on the day of the current log.
		/// </summary>
	public void ReadHealthKitCalorieData()
	{
		if (!readingData)
		{
			readingData = true;

			// The query covers the log's whole calendar day, from its midnight to 24 hours later.
			DateTimeOffset startTime = (DateTimeOffset)m_allExerciseLogs[currentExLog].StartExerciseDate.Date;
			DateTimeOffset endTime = startTime.AddHours(24); //midnight next day

			//check that the app can read active energy burned
			HKAuthorizationStatus status = healthStore.AuthorizationStatusForType(HKDataType.HKQuantityTypeIdentifierActiveEnergyBurned);

			// When permission is undecided this only asks for it and refreshes, which also clears
			// readingData; no samples are read until the method is called again.
			if (status == HKAuthorizationStatus.NotDetermined)
			{
				//if you can't, then request permission
				healthStore.Authorize(types, delegate(bool allowed) {
					Refresh();
				});
			}
			else
			{
				healthStore.ReadQuantitySamples(HKDataType.HKQuantityTypeIdentifierActiveEnergyBurned, startTime, endTime, delegate(List<QuantitySample> samples) {
					// With no samples the labels stay as they were, and readingData is still
					// cleared below.
					if (samples.Count > 0)
					{
						int calories = 0;

						//get calories from all samples
						foreach (QuantitySample sample in samples)
						{
							// Each sample is truncated before summing, so 120.7 and 80.9 give 200,
							// not 201.
							calories += (int)sample.quantity.doubleValue;
						}

						if (calories > 0)
						{
							CalorieSummaryText.text = "CALORIES BURNED TODAY";
							CalorieHealthKitText.text = "(using iOS Health)";
							CalorieTotalText.text = calories.ToString();
						}
						else
						{
							DisplayCalories();
						}						
					}

					readingData = false;
				});
			}
		}
	}
		#endregion

	protected override void OnSupression()
	{
		base.OnSupression();
	}

	#region Delegate methods
	protected override void OnUnsupressed()
	{
		base.OnUnsupressed();

		// Refresh indexes the current log, so it runs only when the list is not empty.
		if (m_allExerciseLogs.Count > 0)
		{
			Refresh();
		}
	}
		#endregion
}
