/*
 * Binds the settings screen's named SetVariableButton fields to LocalUser. Load fills each field
 * that FindVariable finds from the user's values and attaches change handlers. Save reads the
 * fields back into LocalUser. Height and weights are stored in inches and pounds, and are shown
 * either in those units or converted to centimetres and kilograms; MetricToggled redraws them when
 * the unit flag changes. The m_canSave flag blocks Save until Start has finished Load, and again
 * while MetricToggled rewrites the fields. In the "Macros" app Load also adds buttons for the
 * nutrition profiles; picking or adding a profile closes this state and opens the goal window
 * through Toolbar.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class SettingsMenu : UIState
{
	public SetVariableButton NutritionProfilePrefab;
	public Text DefaultNutritionButton;
	public GameObject AddProfileButton;
	public GameObject ImportWorkoutButton;

	public SettingsMenu()
	{
	}

	/// <summary>
	/// Load runs while m_canSave is still false, so any Save reached while the fields are filled
	/// returns without overwriting LocalUser. Saving is enabled only after Load returns.
	/// </summary>
	private void Start()
	{
		ImportWorkoutButton.gameObject.SetActive(false);
		Load();
		m_canSave = true;
	}

	/// <summary>
	/// Each field is handled only if FindVariable returns a button for its name, so a layout
	/// without a given field simply skips it.
	/// </summary>
	public void Load()
	{
		if (AddProfileButton != null)
		{
			AddProfileButton.SetActive(false);
		}

		// Profile buttons are built only in the "Macros" app and only when the user has at least
		// one profile. In that case the single default nutrition button is destroyed and profile
		// buttons take its place.
		if (UIManager.AppID == "Macros" && LocalUser.Instance.NutritionProfiles.Length > 0)
		{
			AddProfileButton.SetActive(true);
			if(DefaultNutritionButton != null && DefaultNutritionButton.GetComponentInParent<SetVariableButton>() != null)
			{
				GameObject.Destroy(DefaultNutritionButton.GetComponentInParent<SetVariableButton>().gameObject);
			}

			for(int i=0;i<LocalUser.Instance.NutritionProfiles.Length;i++)
			{
				// A profile whose name already matches a button's variable name is skipped. A
				// button is therefore created at most once per profile name, and two profiles with
				// the same name share one button.
				if(SetVariableButton.FindVariable(LocalUser.Instance.NutritionProfiles[i].Name) != null)
					continue;

				SetVariableButton btn = GameObject.Instantiate(NutritionProfilePrefab);
				btn.transform.SetParent(AddProfileButton.transform.parent);
				// Profile i goes to sibling index 15 + i under the add-profile button's parent.
				// For example, the first three profiles take indexes 15, 16 and 17, which keeps
				// them in list order.
				btn.transform.SetSiblingIndex(15+i);
				btn.transform.localPosition = Vector3.zero;
				btn.transform.localScale = Vector3.one;
				btn.TitleField.text = LocalUser.Instance.NutritionProfiles[i].Name;
				btn.IntResult(LocalUser.Instance.NutritionProfiles[i].CalorieGoal);
				btn.VariableName = LocalUser.Instance.NutritionProfiles[i].Name;
				btn.ReferenceObject = LocalUser.Instance.NutritionProfiles[i];
				// Choosing a profile closes this state, makes the profile held in the button's
				// ReferenceObject the active one, and then opens the goal window.
				btn.OnValueChanged += (sender, e)=>
				{
					PopFromStack();
					if((sender as SetVariableButton).ReferenceObject != null)
						LocalUser.Instance.SetProfile ( (sender as SetVariableButton).ReferenceObject as NutritionProfile);
					Toolbar.Instance.PushGoalWindow();
				};
			}
		}

		SetVariableButton variableButton = null;
		
		variableButton = SetVariableButton.FindVariable("metric");
		if(variableButton)
		{
			variableButton.StringResult(LocalUser.Instance.UsesMetric ? "Yes" : "No");
			// Save runs before MetricToggled, so the new flag is stored first. The height and
			// weight fields are then redrawn in the new unit from the stored inches and pounds.
			variableButton.OnValueChanged += (a, b)=>{ Save(); MetricToggled(); };
		}
		
		variableButton = SetVariableButton.FindVariable("nutrition");
		if(variableButton)
		{
			variableButton.StringResult(LocalUser.Instance.CalorieGoal + " Calories");
			// This handler does not call Save; it leaves this state and opens the goal window.
			variableButton.OnValueChanged += (a, b)=>{
				
				// Dirty hack for default nutrition profile
				if(UIManager.AppID == "Macros")
				{
					// In the "Macros" app a fixed profile of 2000 calories, 200 carbs, 67 fat and
					// 150 protein is made active before the goal window opens.
					NutritionProfile profile = new NutritionProfile();
					profile.Name = "My Nutrition Profile";
					profile.CalorieGoal = 2000;
					profile.CarbGoal = 200;
					profile.FatGoal = 67;
					profile.ProteinGoal = 150;
					LocalUser.Instance.SetProfile(profile);
					LocalUser.Instance.SetProfile(profile);
				}

				PopFromStack();
				Toolbar.Instance.PushGoalWindow();
			};
		}

		variableButton = SetVariableButton.FindVariable("fullname");
		if(variableButton)
		{
			variableButton.StringResult(LocalUser.Instance.FullName);
			variableButton.OnValueChanged += (a, b)=>{ Save(); };
		}
		
		variableButton = SetVariableButton.FindVariable("gender");
		if(variableButton)
		{
			variableButton.StringResult(LocalUser.Instance.IsMale ? "Male" : "Female");
			variableButton.OnValueChanged += (a, b)=>{ Save(); };
		}

		variableButton = SetVariableButton.FindVariable("age");
		if(variableButton)
		{
			variableButton.IntResult(LocalUser.Instance.Age);
			variableButton.OnValueChanged += (a, b)=>{ Save(); };
		}

		variableButton = SetVariableButton.FindVariable("height");	
		if(variableButton)
		{
			// HeightFormatter checks UsesMetric every time it formats, so the same button shows
			// whole centimetres or feet and inches depending on the current flag.
			variableButton.FormatNumberFunction = HeightFormatter;
			if(LocalUser.Instance.UsesMetric)
			{
				variableButton.ResultLabelText = "CM";
				// Height is kept in inches. In metric it is converted with GoalWindow.InchesToCM
				// and labelled "CM". Imperial leaves the label empty because the formatter already
				// writes the feet and inch marks.
				variableButton.FloatResult(GoalWindow.InchesToCM ( LocalUser.Instance.HeightInInches ) );
			}
			else
			{
				variableButton.ResultLabelText = string.Empty;
				variableButton.FloatResult(LocalUser.Instance.HeightInInches);
			}

			variableButton.OnValueChanged += (a, b)=>{ Save(); };
		}

		variableButton = SetVariableButton.FindVariable("weight");
		if(variableButton)
		{	
			if(LocalUser.Instance.UsesMetric)
			{
				variableButton.FloatResult(GoalWindow.PoundsToKG( LocalUser.Instance.CurrentWeightInLbs ) );
				variableButton.ResultLabelText = "KG";
			}
			else
			{
				variableButton.FloatResult( LocalUser.Instance.CurrentWeightInLbs );
				variableButton.ResultLabelText = "Lbs";
			}
			variableButton.OnValueChanged += (a, b)=>{ Save(); };
		}

		variableButton = SetVariableButton.FindVariable("goalweight");
		if(variableButton)
		{
			if(LocalUser.Instance.UsesMetric)
			{
				variableButton.FloatResult(GoalWindow.PoundsToKG( LocalUser.Instance.GoalWeightInLbs ) );
				variableButton.ResultLabelText = "KG";
			}
			else
			{
				variableButton.FloatResult( LocalUser.Instance.GoalWeightInLbs );
				variableButton.ResultLabelText = "Lbs";
			}
			variableButton.OnValueChanged += (a, b)=>{ Save(); };
			MetricToggled();
		}

		variableButton = SetVariableButton.FindVariable("exercise");
		if(variableButton)
		{
			// The stored multiplier is mapped to one of four options by bands: above 1.52 gives 3,
			// above 1.3 gives 2, above 1.1 gives 1, and anything else gives 0.
			if ( LocalUser.Instance.ExerciseMultiplier > 1.52f )
			{
				variableButton.SelectedOption = 3;
				variableButton.SelectionResult ( 3 );
			}
			else if ( LocalUser.Instance.ExerciseMultiplier > 1.3f )
			{
				variableButton.SelectedOption = 2;
				variableButton.SelectionResult( 2 );
			}
			else if ( LocalUser.Instance.ExerciseMultiplier > 1.1f )
			{
				variableButton.SelectedOption = 1;
				variableButton.SelectionResult( 1 );
			}
			else
			{
				variableButton.SelectedOption = 0;
				variableButton.SelectionResult ( 0 );
			}

			variableButton.OnValueChanged += delegate(object sender, EventArgs e) 
			{
				// The chosen index arrives as the sender. Each index writes a value inside its own
				// band above, so it maps back to the same option: 1.525 gives 3, 1.35 gives 2,
				// 1.175 gives 1 and 1.01 gives 0. Any index other than 0, 1 or 2 is treated as 3.
				int selectedIndex = (int)sender;
				Debug.LogError("Exercise changed to index " + selectedIndex);
				if ( selectedIndex == 0 )
				{
					LocalUser.Instance.ExerciseMultiplier = 1.01f;
				}
				else if ( selectedIndex == 1 )
				{
					LocalUser.Instance.ExerciseMultiplier = 1.175f;
				}
				else if ( selectedIndex == 2 )
				{
					LocalUser.Instance.ExerciseMultiplier = 1.35f;
				}
				else
				{
					LocalUser.Instance.ExerciseMultiplier = 1.525f;
				}
				Save();
			};
		}
		
		variableButton = SetVariableButton.FindVariable("breakfast");	
		if(variableButton)
		{
			variableButton.StringResult(LocalUser.Instance.RemindBreakfast ? "Yes" : "No");
			// The reminder flags are flipped in place rather than read from the button, and they
			// do not go through Save. Each change event inverts the stored value once.
			variableButton.OnValueChanged += (a, b)=>{ LocalUser.Instance.RemindBreakfast = !LocalUser.Instance.RemindBreakfast; };
		}
		
		variableButton = SetVariableButton.FindVariable("lunch");	
		if(variableButton)
		{
			variableButton.StringResult(LocalUser.Instance.RemindLunch ? "Yes" : "No");
			variableButton.OnValueChanged += (a, b)=>{ LocalUser.Instance.RemindLunch = !LocalUser.Instance.RemindLunch; };
		}
		
		variableButton = SetVariableButton.FindVariable("dinner");	
		if(variableButton)
		{
			variableButton.StringResult(LocalUser.Instance.RemindDinner ? "Yes" : "No");
			variableButton.OnValueChanged += (a, b)=>{ LocalUser.Instance.RemindDinner = !LocalUser.Instance.RemindDinner; };
		}

		variableButton = SetVariableButton.FindVariable("snack");
		if(variableButton)
		{
			variableButton.StringResult(LocalUser.Instance.RemindSnack ? "Yes" : "No");
			variableButton.OnValueChanged += (a, b)=>{ LocalUser.Instance.RemindSnack = !LocalUser.Instance.RemindSnack; };
		}

		variableButton = SetVariableButton.FindVariable("onetouch");
		if(variableButton)
		{
			variableButton.StringResult(LocalUser.Instance.UsesOneTouchEat ? "Yes" : "No");
			variableButton.OnValueChanged += (a, b)=>
			{ 
				// The explanation message appears only on the first toggle, in either direction,
				// and is tracked by the "HasSeenOneTouchTutorial" flag in SaveSystem.
				LocalUser.Instance.UsesOneTouchEat = !LocalUser.Instance.UsesOneTouchEat; 

				if(!SaveSystem.GetBool("HasSeenOneTouchTutorial", false))
				{
					SaveSystem.SetBool("HasSeenOneTouchTutorial", true);
					Toolbar.Instance.ShowMessage("With this enabled, tap a food once to record a full portion immediately. Hold down to view the nutrition and adjust portions.", "OK");
				}
			};
		}

		variableButton = SetVariableButton.FindVariable("importworkout");
		if(variableButton)
		{
			variableButton.StringResult(LocalUser.Instance.UsesWorkoutImport ? "Yes" : "No");
			variableButton.OnValueChanged += (a, b)=>{ Save(); };
		}
	}

	/// <summary>
	/// Copies the current field values back into LocalUser. Height and weights go through
	/// GoalWindow.LocalToInches and LocalToPounds so they are stored in inches and pounds. IsMale
	/// is true only when the text is "Male", and the Yes/No fields are true only for exactly "Yes".
	/// </summary>
	public void Save()
	{
		if(!m_canSave)
		{
			return;
		}
		SetVariableButton variableButton = null;

		variableButton = SetVariableButton.FindVariable("fullname");
		if(variableButton)
		{
			LocalUser.Instance.FullName = variableButton.GetValue();
		}
		
		variableButton = SetVariableButton.FindVariable("gender");
		if(variableButton)
		{
			LocalUser.Instance.IsMale = variableButton.GetValue() == "Male";
		}

		variableButton = SetVariableButton.FindVariable("healthkit");
		if(variableButton)
		{
			LocalUser.Instance.UseHealthKit = variableButton.GetValue() == "Yes";
		}

		variableButton = SetVariableButton.FindVariable("height");	
		if(variableButton)
		{
			LocalUser.Instance.HeightInInches = GoalWindow.LocalToInches(variableButton.GetFloatValue());
		}

		variableButton = SetVariableButton.FindVariable("weight");
		if(variableButton)
		{
			LocalUser.Instance.CurrentWeightInLbs = GoalWindow.LocalToPounds(variableButton.GetFloatValue());
		}

		variableButton = SetVariableButton.FindVariable("goalweight");
		if(variableButton)
		{	
			LocalUser.Instance.GoalWeightInLbs = GoalWindow.LocalToPounds(variableButton.GetFloatValue());
		}

		variableButton = SetVariableButton.FindVariable("age");
		if(variableButton)
		{
			LocalUser.Instance.Age = variableButton.GetIntValue();
		}

		variableButton = SetVariableButton.FindVariable("gender");
		if(variableButton)
		{
			LocalUser.Instance.IsMale = variableButton.GetValue() == "Male";
		}

		// UsesMetric is written only after height and weights have been read, so those conversions
		// run while the previous unit flag is still set in LocalUser.
		variableButton = SetVariableButton.FindVariable("metric");
		if(variableButton)
		{
			LocalUser.Instance.UsesMetric = (variableButton.GetValue() == "Yes");
		}

		variableButton = SetVariableButton.FindVariable("importworkout");
		if(variableButton)
		{
			LocalUser.Instance.UsesWorkoutImport = (variableButton.GetValue() == "Yes");
		}
	}

	bool m_canSave;
	/// <summary>
	/// Rewrites the height, weight and goal-weight fields from LocalUser in the unit given by
	/// UsesMetric. m_canSave stays false throughout, so nothing triggered by the rewrite can save
	/// half-updated fields. The fields are not read first, so any unsaved edit in them is replaced.
	/// </summary>
	public void MetricToggled()
	{
		m_canSave = false;
		SetVariableButton variableButton = null;

		bool metric = LocalUser.Instance.UsesMetric;

		variableButton = SetVariableButton.FindVariable("height");	
		if(variableButton)
		{
			Debug.LogError("Metric = " + metric);
			if(metric)
			{
				variableButton.ResultLabelText = "CM";
				variableButton.FloatResult(GoalWindow.InchesToCM ( LocalUser.Instance.HeightInInches ) );
			}
			else
			{
				variableButton.ResultLabelText = string.Empty;
				variableButton.FloatResult( LocalUser.Instance.HeightInInches);
			}
		}
		
		variableButton = SetVariableButton.FindVariable("weight");
		if(variableButton)
		{	
			if(metric)
			{
				variableButton.ResultLabelText = "KG";
				variableButton.FloatResult(GoalWindow.PoundsToKG( LocalUser.Instance.CurrentWeightInLbs ) );
				Debug.LogError("Weight converted from " + LocalUser.Instance.CurrentWeightInLbs + " to " + variableButton.GetFloatValue());
			}
			else
			{
				variableButton.ResultLabelText = "Lbs";
				variableButton.FloatResult( LocalUser.Instance.CurrentWeightInLbs );
			}
		}

		variableButton = SetVariableButton.FindVariable("goalweight");
		if(variableButton)
		{
			if(metric)
			{
				variableButton.ResultLabelText = "KG";
				variableButton.FloatResult(GoalWindow.PoundsToKG( LocalUser.Instance.GoalWeightInLbs ) );
			}
			else
			{
				variableButton.ResultLabelText = "Lbs";
				variableButton.FloatResult( LocalUser.Instance.GoalWeightInLbs );
			}
		}
		m_canSave = true;
	}

	/// <summary>
	/// Metric values are truncated to whole centimetres; for example, 175.6 shows "175". Imperial
	/// values are split into feet and remaining inches; for example, 70 gives 5 feet and 70 − 60 =
	/// 10 inches, shown as 5' 10".
	/// </summary>
	private string HeightFormatter(float value)
	{
		bool metric = LocalUser.Instance.UsesMetric;
		Debug.LogError("Metric = " + metric);
		if(metric)
		{
			return ((int)value).ToString();
		}
		else
		{
			 float inches = value;
		     float feet = Mathf.Floor ( inches / 12 );
		     inches -= feet * 12;
			 string str =  string.Format ( "{0}' {1}\"", Mathf.FloorToInt ( feet ), inches.ToString("#0") );
			return str;
		}
	}

	private string WeightFormatter(float value)
	{
		return GoalWindow.LbsToLocalString(value);
	}

	public void AddProfileHelp()
	{
		Toolbar.Instance.ShowMessage("Nutrition Profiles let you have different nutrition goals on different days.", "OK");
	}

	/// <summary>
	/// The new profile is copied from the first profile through its ConvertToString text and then
	/// renamed, so at least one profile must exist; Load shows the add button only in that case.
	/// The copy is added, made active, and the goal window replaces this state.
	/// </summary>
	public void AddProfile()
	{
		StringPopup popup = Toolbar.Instance.PushStringPopup("What would you like to name your new nutrition profile?");
		popup.OnClosedCallback = (value)=>
		{
			NutritionProfile newProfile = new NutritionProfile(LocalUser.Instance.NutritionProfiles[0].ConvertToString());
			newProfile.Name = value;
			LocalUser.Instance.AddProfile(newProfile);
			LocalUser.Instance.SetProfile(newProfile);
			PopFromStack();
			Toolbar.Instance.PushGoalWindow();
		};
	}
}
