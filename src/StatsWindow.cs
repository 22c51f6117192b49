/*
 * Builds a progress report from the user's day logs each time the window is unsuppressed.
 * RefreshWhenReady loads the logs for days 1 to DayCount into m_logs, keyed by day number, and
 * then calls Refresh, which needs both the first and the latest day. Refresh averages intake over
 * the finished days, counts gaps between log dates as missing days for compliance, fills the
 * weight fields and the pie chart, and estimates a goal date. The weight popups and ToggleView
 * change values and call Refresh again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StatsWindow : UIState
{
    public Text DaysField;
    public Text CaloriesEatenField;
    public Text CarbsEatenField;
    public Text FatEatenField;
    public Text ProteinEatenField;
	public Text ViewTypeText;
    public Text ComplianceField;
	public Button EstimatedTimeButton;
    public Text StartingWeightField;
    public Text CurrentWeightField;
    public Text WeightChangeField;
    public WMG_Pie_Graph PieChart;
    public WMG_Axis_Graph WeightChart;
	public GameObject HelpButton;
	public GameObject Day1Message;
	public GameObject KeepGoingMessage;
	public GameObject AdjustGoalsMessage;

	/// <summary>
	/// Refresh sets these in the average view and ShowEstimatedTimePopup reads them; the today view
	/// keeps the values from the last average-view Refresh.
	/// </summary>
	int AverageCalories = 0;
	int CurrentBMR = 0;
	int CurrentDeficit = 0;
	DateTime GoalDateTime;
	bool m_viewToday = false;

	/// <summary>
	/// Lines listing the gaps between consecutive log dates, rebuilt by each Refresh; a non-empty
	/// report shows HelpButton.
	/// </summary>
	private string m_missingDayReport = string.Empty;

	private Dictionary<int, DayLog> m_logs = new Dictionary<int, DayLog>();

	// Each field's format template as the window opened with it, so that every Refresh formats it anew.
	private Dictionary<Text, string> m_templates = new Dictionary<Text, string>();

	/// <summary>
	/// Whatever text a field holds on its first call becomes its template for the life of the
	/// window, so the first Refresh must find the fields still holding their format strings.
	/// </summary>
	string Template(Text field)
	{
		if (!m_templates.ContainsKey(field))
		{
			m_templates.Add(field, field.text);
		}
		return m_templates[field];
	}

	protected override void OnUnsupressed()
	{
		base.OnUnsupressed();

		StartCoroutine(RefreshWhenReady());
	}

	IEnumerator RefreshWhenReady()
	{
		yield return null;

		int count = LocalUser.DayCount;
		
		IsLoading = true;
		LoadingMessage = "Analyzing Day Logs...";
		
		m_logs.Clear();
		
		Debug.LogError("Day count is " + LocalUser.DayCount);
		// count drops by one for each log found, so it ends as the number of days whose log is
		// missing.
		for (int i = 1; i <= LocalUser.DayCount; i++)
		{
			DayLog l = FoodLogManager.Instance.GetLog(i);
			if (l != null)
			{
				count--;
				m_logs.Add(i, l);
			}
		}
		
		// A day whose log is missing waits one frame; Refresh then reports the missing days.
		if (count > 0)
		{
			yield return null;
		}
		
		IsLoading = false;

		// Field texts are format templates such as "{0} {1}"; Refresh formats the templates it kept
		// the first time, so a second Refresh shows the new values.
		PieChart.Init();
		
		Refresh();
	}

	/// <summary>
	/// Plots one point per loaded log, day number against weight converted by
	/// GoalWindow.LbsToLocal, on the first line series, adding one if the graph has none; the x
	/// axis spans DayCount with one tick per day.
	/// </summary>
	void SetupWeightChart()
	{		
		WeightChart.Init();
		
		if (WeightChart.lineSeries.Count == 0)
		{
			WeightChart.addSeries();
		}
		
		WMG_Series s = WeightChart.lineSeries[0].GetComponent<WMG_Series>();
		s.pointValues.Clear();
		
		foreach(DayLog log in m_logs.Values)
		{
			s.pointValues.Add(new Vector2(log.Day, (GoalWindow.LbsToLocal(log.WeightRecord))));
		}
		
		WeightChart.xAxis.AxisMaxValue = LocalUser.DayCount;
		WeightChart.xAxis.AxisNumTicks = LocalUser.DayCount;
		
		// Past 15 days some axis labels are skipped, using the integer division 30 / DayCount;
		// e.g. 20 days gives an interval of 1.
		if (LocalUser.DayCount > 15)
		{
			WeightChart.xAxis.AxisLabelSkipInterval = 30 / LocalUser.DayCount;
		}
	}
	
	/// <summary>
	/// Callback for a registered ErrorReport; it shows the same message whether or not the
	/// registration failed.
	/// </summary>
	void Restart(SyncObject appObj, bool failed) 
	{
		Toolbar.Instance.ShowMessage("There was an error generating your progress report. The error has been sent to our team for investigation.", "OK", string.Empty);		
	}
	
    public void Refresh()
    {
		if (LocalUser.Instance == null)
		{
			ErrorReport report = new ErrorReport();
			report.Message = "StatsWindow";
			report.Error = "Local user was NULL!";			
			report.Register(Restart);
			return;
		}
		
		m_missingDayReport = string.Empty;
		
		// The report needs the logs of day 1 and of the latest day. On day 1, or with either log
		// missing, only Day1Message shows, and after day 1 its text asks for a connection when
		// offline and reports the missing logs when online.
		if (LocalUser.DayCount == 1 || m_logs.ContainsKey(LocalUser.DayCount) == false || m_logs.ContainsKey(1) == false)
		{
			Day1Message.gameObject.SetActive(true);
			if (LocalUser.DayCount != 1)
			{
				Text msg = Day1Message.GetComponentInChildren<Text>();
				if (msg)
				{
					if (ConnectionMonitor.IsOnline)
					{
						msg.text = "There was an error finding all of your logs. Please try again later or contact support.";
					}
					else
					{
						msg.text = "Please connect to the internet so we can retrieve your day logs.";
					}
				}
			}
			return;
		}
		
		Day1Message.gameObject.SetActive(false);

		try {
	        int days = LocalUser.DayCount;
	        int totalCarbs = 0;
	        int totalFat = 0;
	        int totalProtein = 0;
			int totalCalories = 0;
			int missingDays = 0;
			int badDays = 0;
			
			// A zero starting weight falls back below to the first summed log's weight and then to
			// the current weight.
			float weight = LocalUser.Instance.StartWeightInLbs;
			
			DateTime start = m_logs[1].LogDate;
			// Subtracting the hour moves each date into the first hour of its day, and rounding
			// the day difference absorbs the leftover minutes; e.g. day 1 on the 1st and the
			// latest day on the 11th give totalDays 10.
			start = start.AddHours(-start.Hour);
			DateTime end = m_logs[days].LogDate;
			if (end < start)
			{
				end = DateTime.Today;	
			}
			end = end.AddHours(-end.Hour);
			
			//Calculate total number of days between dates!
			int totalDays = Mathf.RoundToInt((float)end.Subtract(start).TotalDays);
			// A zero span is raised to 1 so that the compliance division below has a divisor.
			if (totalDays == 0)
			{
				totalDays = 1;
			}
			 
			// Days 1 to DayCount - 1 are summed, leaving the latest day out to match the divisor
			// days - 1; with DayCount 5, days 1 to 4 are summed and divided by 4.
			for (int i = 1; i < LocalUser.DayCount; i++)
	        {
				DayLog logOlder = null;
				if (m_logs.ContainsKey(i))
				{
					logOlder = m_logs[i];
				}
				
				if (logOlder != null)
				{
					if (i > 1)
					{
						// When the previous day's log is absent, this day is skipped entirely, so
						// its intake is not added either.
						if (m_logs.ContainsKey(i - 1) == false)
						{
							continue;
						}
						
						DateTime olderDate = logOlder.LogDate;
						olderDate = olderDate.AddHours(-olderDate.Hour);
						DateTime newerDate = m_logs[i - 1].LogDate;
						newerDate = newerDate.AddHours(-newerDate.Hour);
						
						// The gap to the previous day's log date, less one, counts as missing;
						// e.g. day 3 logged on the 10th after day 2 on the 7th gives diff 3 and 2
						// missing days.
						int diff = Mathf.RoundToInt((float)olderDate.Subtract(newerDate).TotalDays);
						if (diff > 1)
						{
							missingDays += diff - 1;
							m_missingDayReport += ((diff - 1) + " day(s) between " + newerDate.ToShortDateString() + " and " + olderDate.ToShortDateString() + "\r\n");
						}
					}
					
					if (weight == 0)
			        {
			            weight = logOlder.WeightRecord;
			        }
					
					if (logOlder.BankRecord < 0)
					{
						badDays++;
					}
					
					totalCalories += logOlder.CaloriesEaten;
					totalCarbs += (int)logOlder.CarbsEaten;
			        totalFat += (int)logOlder.FatEaten;
			        totalProtein += (int)logOlder.ProteinEaten;				
				}
	        }
	
	        if (weight == 0)
	        {
	            weight = LocalUser.Instance.CurrentWeightInLbs;
	        }
			
			if (days == 1)
			{
				++days;
			}
	
			int calories = totalCalories / (days - 1);
			AverageCalories = calories;
	        int carbs = totalCarbs / (days - 1);
	        int protein = totalProtein / (days - 1);
	        int fat = totalFat / (days - 1);
			
			// Compliance is the share of the calendar span that has logs; e.g. 10 days with 2
			// missing gives 80.
			float daysDone = (float)(totalDays - missingDays) / (float)totalDays;
			if (daysDone < 0)
			{
				daysDone = 0;
			}
			daysDone *= 100.0f;
	        
	        // A positive change means weight gained since the starting weight; the sign picks the
	        // word and the absolute value is shown, so 180 going to 175 shows Lost 5.
	        float weightChange = LocalUser.Instance.CurrentWeightInLbs - weight;
	        string weightAdjust = weightChange > 0 ? "Gained" : "Lost";
			weightChange = Math.Abs(weightChange);
			string label = "Lbs";
			
			if (LocalUser.Instance.UsesMetric)
			{
				label = "Kg";
				weightChange = GoalWindow.PoundsToKG(weightChange);
				StartingWeightField.text = string.Format(Template(StartingWeightField), GoalWindow.PoundsToKG(weight).ToString("###0.00"), label);
	        	CurrentWeightField.text = string.Format(Template(CurrentWeightField), GoalWindow.PoundsToKG(LocalUser.Instance.CurrentWeightInLbs).ToString("###0.00"), label);
			}
			else
			{
				CurrentWeightField.text = string.Format(Template(CurrentWeightField), LocalUser.Instance.CurrentWeightInLbs.ToString("####0.#"), label);
				StartingWeightField.text = string.Format(Template(StartingWeightField), weight.ToString("####0.#"), label);
			}
	
	        DaysField.text = string.Format(Template(DaysField), (int)(LocalUser.DayCount - 1), missingDays);
			CaloriesEatenField.text = string.Format("{0}", calories);
			// Each value field's first child holds its caption, which is relabelled for each view.
			Text t = CaloriesEatenField.transform.GetChild(0).GetComponent<Text>();
			if (t)
			{
				t.text = "Avg. Calories";
			}
			
	        CarbsEatenField.text = string.Format("{0} g", carbs);
			t = CarbsEatenField.transform.GetChild(0).GetComponent<Text>();
			if (t)
			{
				t.text = "Avg. Carbs";
			}
			
	        FatEatenField.text = string.Format("{0} g", fat);
			t = FatEatenField.transform.GetChild(0).GetComponent<Text>();
			if (t)
			{
				t.text = "Avg. Fat";
			}
			
	        ProteinEatenField.text = string.Format("{0} g", protein);
			t = ProteinEatenField.transform.GetChild(0).GetComponent<Text>();
			if (t)
			{
				t.text = "Avg. Protein";
			}
			
			// Each macro's share of calories uses 4 kcal per gram for carbs and protein and 9 for
			// fat; e.g. 200 g of carbs at 2000 average calories gives 800 / 2000 = 0.4.
			int joules_carbs = Mathf.RoundToInt(carbs * 4.0f);
	        int joules_protein = Mathf.RoundToInt(protein * 4.0f);
	        int joules_fat = Mathf.RoundToInt(fat * 9.0f);
	
	        float percent_carbs = (float)joules_carbs / calories;
	        float percent_protein = (float)joules_protein / calories;
	        float percent_fat = (float)joules_fat / calories;
			
			// The pie needs three slices, filled below in the order carbs, fat, protein.
			while (PieChart.sliceValues.Count < 3)
			{
				PieChart.sliceValues.Add(0.0f);
			}
			
			// The today view swaps in the user's totals for the current day and hides the
			// estimated-time button, leaving the goal-date fields as they were.
			if (m_viewToday)
			{
				CaloriesEatenField.text = string.Format("{0}", LocalUser.Instance.CaloriesEaten);
				t = CaloriesEatenField.transform.GetChild(0).GetComponent<Text>();
				if (t)
				{
					t.text = "Calories Today";
				}
				
				CarbsEatenField.text = string.Format("{0} g", LocalUser.Instance.CarbsEaten);
				t = CarbsEatenField.transform.GetChild(0).GetComponent<Text>();
				if (t)
				{
					t.text = "Carbs Today";
				}
				
				FatEatenField.text = string.Format("{0} g", LocalUser.Instance.FatEaten);
				t = FatEatenField.transform.GetChild(0).GetComponent<Text>();
				if (t)
				{
					t.text = "Fat Today";
				}
				
				ProteinEatenField.text = string.Format("{0} g", LocalUser.Instance.ProteinEaten);
				t = ProteinEatenField.transform.GetChild(0).GetComponent<Text>();
				if (t)
				{
					t.text = "Protein Today";
				}
				
				percent_carbs = (float)(LocalUser.Instance.CarbsEaten * 4.0f) / LocalUser.Instance.CaloriesEaten;
				percent_protein = (float)(LocalUser.Instance.ProteinEaten * 4.0f) / LocalUser.Instance.CaloriesEaten;
				percent_fat = (float)(LocalUser.Instance.FatEaten * 9.0f) / LocalUser.Instance.CaloriesEaten;
				EstimatedTimeButton.gameObject.SetActive(false);
			}
			else
			{
				EstimatedTimeButton.gameObject.SetActive(true);
				// BMR is scaled by the exercise multiplier, and the deficit is its distance from
				// average intake, raised to 1 when zero because it divides below.
				int BMR = GoalWindow.CalculateBMR(LocalUser.Instance.CurrentWeightInLbs, LocalUser.Instance.HeightInInches, LocalUser.Instance.Age, LocalUser.Instance.IsMale);
				BMR = Mathf.RoundToInt((float)BMR * LocalUser.Instance.ExerciseMultiplier);
				CurrentBMR = BMR;
				
				int deficit = Math.Abs(BMR - calories);
				if (deficit == 0)
				{
					deficit = 1;	
				}
				
				CurrentDeficit = deficit;
				
				//Give an estimated date when goal weight is reached.
				float weightLost = LocalUser.Instance.CurrentWeightInLbs - LocalUser.Instance.GoalWeightInLbs;
				weightLost = Mathf.Abs(weightLost);
				// Uses 3500 calories per pound of weight between current and goal; e.g. 10 lb at a
				// deficit of 500 gives 35000 / 500 = 70 days from today.
				int caloriesLost = Mathf.RoundToInt(weightLost * 3500.0f);
	
				int deficitLost = caloriesLost / deficit;
				Debug.LogError("Days to go is " + deficitLost);
				DateTime newGoalDate = DateTime.Today.AddDays(deficitLost);
				
				GoalDateTime = newGoalDate;
			}
			
			PieChart.sliceValues[0] =  percent_carbs;
			PieChart.sliceValues[1] =  percent_fat;
			PieChart.sliceValues[2] =  percent_protein;
			
			//Weight Chart
			SetupWeightChart();
	
	        //Percent Compliance
	        ComplianceField.text = string.Format(Template(ComplianceField), daysDone.ToString("#0.#"));
	        WeightChangeField.text = string.Format(Template(WeightChangeField), weightAdjust, weightChange.ToString("###0.##"), label);
			
			// The flag is true when the current weight is below the starting weight while the goal
			// is below the current weight, or above it otherwise. With the flag set, or with
			// compliance of 80 or more, KeepGoingMessage shows; otherwise AdjustGoalsMessage
			// shows.
			bool isBadRate = true;
			if (LocalUser.Instance.GoalWeightInLbs < LocalUser.Instance.CurrentWeightInLbs)
			{
				isBadRate = LocalUser.Instance.CurrentWeightInLbs < weight;
			}
			else
			{
				isBadRate = LocalUser.Instance.CurrentWeightInLbs > weight;	
			}
			
			if (daysDone >= 80 || isBadRate)
			{
				KeepGoingMessage.SetActive(true);
				AdjustGoalsMessage.SetActive(false);
			}
			else
			{
				KeepGoingMessage.SetActive(false);
				AdjustGoalsMessage.SetActive(true);
			}
	
		}
		catch (Exception err)
		{
			// Any exception while building the report is sent as an ErrorReport with its stack
			// trace, and HelpButton is left as it was.
			Debug.LogError(err.Message);
			ErrorReport report = new ErrorReport();
			report.Message = "StatsWindow: " + err.Message;
			report.Error = err.StackTrace;
			report.Register(Restart);
			return;
		}
		
		HelpButton.SetActive(m_missingDayReport != string.Empty);
    }
	
	public void ShowEstimatedTimePopup()
	{
		string msg = string.Empty;

		// A goal under 10 lb is treated as unset and a deficit under 100 calories as maintenance;
		// otherwise the message gives the BMR, the average intake, and the goal date's full month
		// name and year.
		if (LocalUser.Instance.GoalWeightInLbs < 10)
		{
			msg = "You can set your Goal Weight in Menu -> Settings.";	
		}
		else if (CurrentDeficit < 100)
		{
			msg = "You are eating just the right amount to maintain your weight.";
		}
		else
		{
			msg = "Based on your BMR of " + CurrentBMR;
			msg += " as well as your average daily intake of " + AverageCalories + " calories"; 
			msg += ", you should reach your desired goal weight of " + GoalWindow.LbsToLocalString(LocalUser.Instance.GoalWeightInLbs);
			msg += " in " + GoalDateTime.ToString("MMMMMMMMM") + " of " + GoalDateTime.Year.ToString() + ".";
			msg += "\n\n BMR is calculated based on your current weight, age, height, gender, and exercise frequency. You can adjust these in Settings.";
			msg += "\n\n Remember: This is only an estimate, your results may vary. For faster results, set smaller goals or adjust your calories.";
		}
		
		Toolbar.Instance.ShowMessage(msg, "OK", "Calculating Your Goals");
	}

	public void StartingWeightClicked()
	{
		// Weight can be set from 50 to 1000 lb, converted to kg with a KG label for metric users;
		// StartWeightEntered converts the entry back to pounds.
		NumericPopup popup = Manager.Push(Toolbar.Instance.NumericPopupPrefab) as NumericPopup;
		popup.IncrementAmount = 0.1f;
		popup.Message = "Change Starting Weight";
		
		if (LocalUser.Instance.UsesMetric)
		{
			popup.Min = GoalWindow.PoundsToKG(50.0f);
			popup.Max = GoalWindow.PoundsToKG(1000.0f);
			popup.StartingValue = GoalWindow.PoundsToKG(LocalUser.Instance.StartWeightInLbs);
			popup.Label = "KG";
		}
		else
		{
			popup.Min = 50.0f;
			popup.Max = 1000.0f;
			popup.StartingValue = LocalUser.Instance.StartWeightInLbs;
			popup.Label = "Lbs";
		}
		
		popup.OnClosedCallbackFloat = StartWeightEntered;
	}
	
	void StartWeightEntered(float value)
	{
		if (LocalUser.Instance.UsesMetric)
		{
			LocalUser.Instance.StartWeightInLbs = GoalWindow.KGToPounds(value);
		}
		else
		{
			LocalUser.Instance.StartWeightInLbs = value;
		}
		
		// Refresh formats the templates it kept, so these only put the same templates back.
		StartingWeightField.text = "<b>{0}</b> {1}";
		WeightChangeField.text = "You've {0} <color=yellow><b>{1}</b> {2}</color>!";
		
		Refresh();
	}
	
	public void CurrentWeightClicked()
	{
		NumericPopup popup = Manager.Push(Toolbar.Instance.NumericPopupPrefab) as NumericPopup;
		popup.IncrementAmount = 0.1f;
		popup.Message = "Change Current Weight";
		
		if (LocalUser.Instance.UsesMetric)
		{
			popup.Min = GoalWindow.PoundsToKG(50.0f);
			popup.Max = GoalWindow.PoundsToKG(1000.0f);
			popup.StartingValue = GoalWindow.PoundsToKG(LocalUser.Instance.CurrentWeightInLbs);
			popup.Label = "KG";
		}
		else
		{
			popup.Min = 50.0f;
			popup.Max = 1000.0f;
			popup.StartingValue = LocalUser.Instance.CurrentWeightInLbs;
			popup.Label = "Lbs";
		}
		
		popup.OnClosedCallbackFloat = CurrentWeightEntered;
	}
	
	void CurrentWeightEntered(float value)
	{
		if (LocalUser.Instance.UsesMetric)
		{
			LocalUser.Instance.CurrentWeightInLbs = GoalWindow.KGToPounds(value);
		}
		else
		{
			LocalUser.Instance.CurrentWeightInLbs = value;
		}
		StartingWeightField.text = "<b>{0}</b> {1}";
		CurrentWeightField.text = "<b>{0}</b> {1}";
		WeightChangeField.text = "You've {0} <color=yellow><b>{1}</b> {2}</color>!";

		Refresh();
	}

	public void HelpButtonPressed()
	{
		string report = "Missing Log Dates...\r\n" + m_missingDayReport + "\r\nYou can modify incorrect dates in the Day Log.";
		Toolbar.Instance.ShowMessage(report, "OK", string.Empty);
	}
	
	public void PushBeforeAfter()
	{
		PopFromStack();
		Toolbar.Instance.PushBeforeAfterWindow();
	}
	
	public void ToggleView()
	{
		// The button text names the view that the next press switches to.
		m_viewToday = !m_viewToday;
		
		if (m_viewToday)
		{
			ViewTypeText.text = "View Average Chart";
		}
		else
		{
			ViewTypeText.text = "View Today's Chart";
		}
		
		Refresh();
	}
}
