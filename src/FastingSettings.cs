/*
 * Lets the user view and edit profile and display preferences through ChangeVariableButton
 * controls found by variable name, and adds nutrition profiles through the toolbar. Load fills
 * each control it finds from LocalUser and subscribes it, so any change calls Save, which copies
 * every control present back into LocalUser. Height and weights are stored in inches and pounds
 * and shown converted when metric is on. MetricToggled redisplays them after the unit changes.
 * Save does nothing while m_canSave is false: before saving is first enabled, and while
 * MetricToggled rewrites the unit fields.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class FastingSettings : UIState
{
	public GameObject AddProfileButton;
	public List<RectTransform> SettingsProfileObjects = new List<RectTransform>();

	/// <summary>
	/// Starts false; Start sets it after Load, and MetricToggled holds it false while rewriting the
	/// unit fields.
	/// </summary>
	private bool m_canSave;

	void Start()
	{
		// Nutrition profile rows show only where the calorie counter's toolbar, which their buttons
		// use, is live: not in the Fasting app, nor in a diet app's fasting scene.
		if (Toolbar.Instance == null)
		{
			foreach (RectTransform transform in SettingsProfileObjects)
			{
				transform.gameObject.SetActive(false);
			}
		}

		Load();
		m_canSave = true;
	}

	public void Load()
	{
		ChangeVariableButton button = null;

		// Each control is optional: when FindVariable misses, the row is neither filled nor hooked
		// to Save, so a screen without that row still works.
		button = ChangeVariableButton.FindVariable("metric");
		if (button)
		{
			button.StringResult(LocalUser.Instance.UsesMetric ? "Yes" : "No");
			button.OnValueChanged += delegate(object sender, EventArgs e)
			{
				// Save runs first so the new unit choice reaches LocalUser.UsesMetric, which
				// MetricToggled then reads to relabel and refill height and weights.
				Save();
				MetricToggled();
			};
		}
		button = ChangeVariableButton.FindVariable("fullname");
		if (button)
		{
			button.StringResult(LocalUser.Instance.FullName);
			button.OnValueChanged += delegate(object sender, EventArgs e)
			{
				Save();
			};
		}

		button = ChangeVariableButton.FindVariable("gender");
		if (button)
		{
			button.StringResult(LocalUser.Instance.IsMale ? "Male" : "Female");
			button.OnValueChanged += delegate(object sender, EventArgs e)
			{
				Save();
			};
		}

		button = ChangeVariableButton.FindVariable("age");
		if (button)
		{
			button.IntResult(LocalUser.Instance.Age);
			button.OnValueChanged += delegate(object sender, EventArgs e)
			{
				Save();
			};
		}
		
		button = ChangeVariableButton.FindVariable("minimumweighttime");
		if (button)
		{
			button.IntResult(LocalUser.Instance.MinimumWeightTime);
			button.OnValueChanged += delegate(object sender, EventArgs e)
			{
				Save();
			};
		}
		
		button = ChangeVariableButton.FindVariable("remindertime");
		if (button)
		{
			button.IntResult(LocalUser.Instance.ReminderTime);
			button.OnValueChanged += delegate(object sender, EventArgs e)
			{
				Save();
			};
		}

		button = ChangeVariableButton.FindVariable("daylightsavings");
		if (button)
		{
			button.StringResult(LocalUser.Instance.DaylightSavings);
			button.OnValueChanged += delegate(object sender, EventArgs e)
			{
				Save();
			};
		}

		button = ChangeVariableButton.FindVariable("height");
		if (button)
		{
			// Height gets HeightFormatter as its number formatter, so it shows whole centimetres
			// or feet and inches.
			button.FormatNumberFunction = HeightFormatter;
			if (LocalUser.Instance.UsesMetric)
			{
				button.ResultLabelText = "CM";
				// Stored height is in inches; in metric mode the control shows the InchesToCM
				// result instead.
				button.FloatResult(GoalWindow.InchesToCM(LocalUser.Instance.HeightInInches));
			}
			else
			{
				button.ResultLabelText = string.Empty;
				button.FloatResult(LocalUser.Instance.HeightInInches);
			}
			
			button.OnValueChanged += delegate(object sender, EventArgs e)
			{
				Save();
			};
		}

		button = ChangeVariableButton.FindVariable("weight");
		if (button)
		{
			if (LocalUser.Instance.UsesMetric)
			{
				button.FloatResult(GoalWindow.PoundsToKG(LocalUser.Instance.CurrentWeightInLbs));
				button.ResultLabelText = "KG";
			}
			else
			{
				button.FloatResult(LocalUser.Instance.CurrentWeightInLbs);
				button.ResultLabelText = "Lbs";
			}
			button.OnValueChanged += delegate(object sender, EventArgs e)
			{
				Save();
			};
		}

		button = ChangeVariableButton.FindVariable("goalweight");
		if (button)
		{
			if (LocalUser.Instance.UsesMetric)
			{
				button.FloatResult(GoalWindow.PoundsToKG(LocalUser.Instance.GoalWeightInLbs));
				button.ResultLabelText = "KG";
			}
			else
			{
				button.FloatResult(LocalUser.Instance.GoalWeightInLbs);
				button.ResultLabelText = "Lbs";
			}

			button.OnValueChanged += delegate(object sender, EventArgs e)
			{
				Save();
			};

			// When this row exists, MetricToggled runs here after height, weight and goal weight
			// are set up, and because it ends by setting m_canSave to true, saving is enabled
			// before Load returns.
			MetricToggled();
		}

		button = ChangeVariableButton.FindVariable("twelvehourclock");
		if (button)
		{
			button.StringResult(LocalUser.Instance.TwelveHourFormat ? "Yes" : "No");
			button.OnValueChanged += delegate(object sender, EventArgs e)
			{
				Save();
			};
		}

		button = ChangeVariableButton.FindVariable("timerformat");
		if (button)
		{
			button.StringResult(LocalUser.Instance.TimerCountingDown ? "Counting Down" : "Counting Up");
			button.OnValueChanged += delegate(object sender, EventArgs e)
			{
				Save();
			};
		}
		
		button = ChangeVariableButton.FindVariable("notificationfrequency");
		if (button)
		{
			button.StringResult(LocalUser.Instance.NotificationFrequency);
			button.OnValueChanged += delegate(object sender, EventArgs e)
			{
				Save();
			};
		}

		button = ChangeVariableButton.FindVariable("calendarformat");
		if (button)
		{
			button.StringResult(LocalUser.Instance.CalendarFormat);
			button.OnValueChanged += delegate(object sender, EventArgs e)
			{
				Save();
			};
		}
	}

	public void Save()
	{
		if (!m_canSave) return;

		ChangeVariableButton button = null;

		button = ChangeVariableButton.FindVariable("fullname");
		if (button)
		{
			LocalUser.Instance.FullName = button.GetValue();
		}
		button = ChangeVariableButton.FindVariable("gender");
		if (button)
		{
			// These string comparisons are exact and case-sensitive: only "Male", "Counting Down"
			// and "Yes" give true, and any other text, empty included, stores false.
			LocalUser.Instance.IsMale = (button.GetValue() == "Male");
		}
		button = ChangeVariableButton.FindVariable("height");
		if (button)
		{
			LocalUser.Instance.HeightInInches = GoalWindow.LocalToInches(button.GetFloatValue());
		}
		button = ChangeVariableButton.FindVariable("minimumweighttime");
		if (button)
		{
			LocalUser.Instance.MinimumWeightTime = button.GetIntValue();
		}
		button = ChangeVariableButton.FindVariable("remindertime");
		if (button)
		{
			LocalUser.Instance.ReminderTime = button.GetIntValue();
		}
		button = ChangeVariableButton.FindVariable("daylightsavings");
		if (button)
		{
			LocalUser.Instance.DaylightSavings = button.GetValue();
		}
		button = ChangeVariableButton.FindVariable("timerformat");
		if (button)
		{
			LocalUser.Instance.TimerCountingDown = (button.GetValue() == "Counting Down");
		}
		button = ChangeVariableButton.FindVariable("calendarformat");
		if (button)
		{
			LocalUser.Instance.CalendarFormat = button.GetValue();
		}
		button = ChangeVariableButton.FindVariable("twelvehourclock");
		if (button)
		{
			LocalUser.Instance.TwelveHourFormat = (button.GetValue() == "Yes");
		}
		button = ChangeVariableButton.FindVariable("notificationfrequency");
		if (button)
		{
			LocalUser.Instance.NotificationFrequency = button.GetValue(); 
		}
		button = ChangeVariableButton.FindVariable("weight");
		if (button)
		{
			LocalUser.Instance.CurrentWeightInLbs = GoalWindow.LocalToPounds(button.GetFloatValue());
		}
		button = ChangeVariableButton.FindVariable("goalweight");
		if (button)
		{
			LocalUser.Instance.GoalWeightInLbs = GoalWindow.LocalToPounds(button.GetFloatValue());
		}
		button = ChangeVariableButton.FindVariable("age");
		if (button)
		{
			LocalUser.Instance.Age = button.GetIntValue();
		}
		// Written last, so every conversion above runs while UsesMetric still holds the value the
		// unit fields were displayed with.
		button = ChangeVariableButton.FindVariable("metric");
		if (button)
		{
			LocalUser.Instance.UsesMetric = button.GetValue() == "Yes"; 
		}
	}

	public void MetricToggled()
	{
		// Saving is off during the rewrite, so any Save reached before the end does nothing
		// instead of reading fields where some show new units and some old.
		m_canSave = false;
		ChangeVariableButton button = null;

		// Each field is rebuilt from LocalUser's stored inches and pounds rather than from what
		// the control was showing.
		bool useMetric = LocalUser.Instance.UsesMetric;
		button = ChangeVariableButton.FindVariable("height");
		if (button)
		{
			Debug.LogError("Metric = " + useMetric);
			if (useMetric)
			{
				button.ResultLabelText = "CM";
				button.FloatResult(GoalWindow.InchesToCM(LocalUser.Instance.HeightInInches));
			}
			else
			{
				button.ResultLabelText = string.Empty;
				button.FloatResult(LocalUser.Instance.HeightInInches);
			}
		}

		button = ChangeVariableButton.FindVariable("weight");
		if (button)
		{
			if (useMetric)
			{
				button.ResultLabelText = "KG";
				button.FloatResult(GoalWindow.PoundsToKG(LocalUser.Instance.CurrentWeightInLbs));
				Debug.LogError("Weight converted from " + LocalUser.Instance.CurrentWeightInLbs + " to " + button.GetFloatValue());
			}
			else
			{
				button.ResultLabelText = "Lbs";
				button.FloatResult(LocalUser.Instance.CurrentWeightInLbs);
			}
		}

		button = ChangeVariableButton.FindVariable("goalweight");
		if (button)
		{
			if (useMetric)
			{
				button.ResultLabelText = "KG";
				button.FloatResult(GoalWindow.PoundsToKG(LocalUser.Instance.GoalWeightInLbs));
			}
			else
			{
				button.ResultLabelText = "Lbs";
				button.FloatResult(LocalUser.Instance.GoalWeightInLbs);
			}
		}

		m_canSave = true;
	}

	private string HeightFormatter(float value)
	{
		bool useMetric = LocalUser.Instance.UsesMetric;
		Debug.LogError("Metric = " + useMetric);
		if (useMetric)
		{
			// Metric shows whole centimetres; the cast truncates, so 177.8 shows as "177".
			return ((int) value).ToString();
		}

		// inches
		float temp = value;
		// Imperial splits total inches; for 70, feet = floor(70 / 12) = 5 and inches = 70 - 60 =
		// 10, giving 5' 10".
		float feet = Mathf.Floor(temp / 12f);
		float inches = temp - (feet * 12);
		
		// Feet are floored, while the "#0" format rounds the leftover inches to a whole number.
		string output = string.Format("{0}' {1}\"", Mathf.FloorToInt(feet), inches.ToString("#0"));
		
		return output;
	}

	private string WeightFormatter(float value)
	{
		return GoalWindow.LbsToLocalString(value);
	}

	public void AddProfileHelp()
	{
		Toolbar.Instance.ShowMessage("Nutrition Profiles let you have different nutrition goals on different days.", "OK", string.Empty);
	}

	public void AddProfile()
	{
		StringPopup popup = Toolbar.Instance.PushStringPopup("What would you like to name your new nutrition profile?");
		// Runs when the popup closes, with whatever text it returns; the name is used as given,
		// empty included.
		popup.OnClosedCallback = delegate(string value)
		{
			// The new profile is built from the string form of the first existing profile, so
			// NutritionProfiles needs at least one entry; only the name comes from the popup.
			NutritionProfile newProfile = new NutritionProfile(LocalUser.Instance.NutritionProfiles[0].ConvertToString());
			newProfile.Name = value;

			LocalUser.Instance.AddProfile(newProfile);
			LocalUser.Instance.SetProfile(newProfile);

			PopFromStack();
			Toolbar.Instance.PushGoalWindow();
		};
	}
}
