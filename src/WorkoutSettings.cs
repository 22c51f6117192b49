/*
 * Binds the settings screen's named ChangeVariableButton controls to LocalUser fields. Load copies
 * each value into its control and subscribes a change handler, and Save copies every control it
 * finds back. Weight is stored in pounds but shown in the local unit, so toggling metric converts
 * the displayed number while m_canSave blocks saving. A change to the usehealthkit control is
 * saved only for pro users; others get an upgrade prompt.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WorkoutSettings : UIState
{
    public GameObject AddProfileButton;
    public List<RectTransform> SettingsProfileObjects = new List<RectTransform>();
	public GameObject HealthKitButton;
    bool m_canSave;

    // Use this for initialization
    void Start()
    {
        if (Application.productName != "Workout")
        {
            foreach (RectTransform rect in SettingsProfileObjects)
            {
            }
        }
        Load();
        // Saving is enabled only after Load has filled and wired every control, so values set
        // during loading are not written back by Save.
        m_canSave=true;
    }

    public void Load()
    {
        // Each control is looked up by name and skipped if absent, so a layout may leave any of
        // them out.
        ChangeVariableButton var = null;

		var = ChangeVariableButton.FindVariable("currentweight");
        if (var)
        {
			if(LocalUser.Instance.UsesMetric)
			{
				var.ResultLabelText = "KG";
			}
			else
			{
				var.ResultLabelText = "Lbs";
			}
            // Weight is held in pounds and converted with LbsToLocal for display.
            var.FloatResult(GoalWindow.LbsToLocal(LocalUser.Instance.CurrentWeightInLbs));
            var.OnValueChanged += (object a, EventArgs b) =>
            {
                Save();
            };
        }

        var = ChangeVariableButton.FindVariable("fullname");
        if (var)
        {
            var.StringResult(LocalUser.Instance.FullName);
            var.OnValueChanged += (object a, EventArgs b) =>
            {
                Save();
            };
        }
        
        var = ChangeVariableButton.FindVariable("calendarformat");
        if (var)
        {
            var.StringResult(LocalUser.Instance.CalendarFormat);
            var.OnValueChanged += (object a, EventArgs b) =>
            {
                Save();
            };
        }

        var = ChangeVariableButton.FindVariable("barbell");
        if (var)
        {
            var.StringResult(LocalUser.Instance.BarbellType);
            var.OnValueChanged += (object a, EventArgs b) =>
            {
                Save();
            };
        }

        var = ChangeVariableButton.FindVariable("metric");
        if (var)
        {
      		var.StringResult(LocalUser.Instance.UsesMetric ? "Yes" : "No");
            var.OnValueChanged += (object a, EventArgs b) =>
            {
                // Save runs first so UsesMetric already holds the new choice when MetricToggled
                // converts the weight.
                Save();
				MetricToggled();
            };
        }

        var = ChangeVariableButton.FindVariable("usehealthkit");
        if (var)
        {
            var.StringResult(LocalUser.Instance.UseHealthKit ? "Yes" : "No");
            var.OnValueChanged += (object a, EventArgs b) =>
            {
				// A non-pro change is not saved. A dialog result of 2 then opens the upgrade
				// screen through GoToUpgrade.
				if(LocalUser.Instance.HasPro)
				{
	                Save();
				}
				else
				{
					WorkoutToolbar.Instance.ShowYesNoDialog("HealthKit integration with Workout is only available to Pro users. Would you like to upgrade now?", GoToUpgrade, "HealthKit");
				}
            };
        }
    }

	void GoToUpgrade(int response_)
	{
		if(response_ == 2)
		{
			WorkoutToolbar.Instance.PushUpgradeScreen();
		}
	}

    public void Save()
    {
        if(!m_canSave)
        {
            return;
        }
        ChangeVariableButton var = null;
        var = ChangeVariableButton.FindVariable("calendarformat");
        if (var)
        {
            LocalUser.Instance.CalendarFormat = var.GetValue();
        }

        var = ChangeVariableButton.FindVariable("fullname");
        if (var)
        {
            LocalUser.Instance.FullName = var.GetValue();
        }

        var = ChangeVariableButton.FindVariable("currentweight");
		if(var)
		{
			// The displayed number is in the local unit and is converted back to pounds before
			// storing.
			LocalUser.Instance.CurrentWeightInLbs = GoalWindow.LocalToPounds(var.GetFloatValue());
		}

		var = ChangeVariableButton.FindVariable("metric");
		if(var)
		{
			LocalUser.Instance.UsesMetric = var.GetValue() == "Yes";
		}

        var = ChangeVariableButton.FindVariable("barbell");
        if (var)
        {
            LocalUser.Instance.BarbellType = var.GetValue();
            // The stored barbell type is written back into the visible field after saving.
            var.ValueField.text = LocalUser.Instance.BarbellType;
		}

	
        var = ChangeVariableButton.FindVariable("usehealthkit");
        if (var)
        {
			LocalUser.Instance.UseHealthKit = var.GetValue() == "Yes";
		}
    }

	void MetricToggled()
	{
        // Saving is switched off while the weight and barbell fields are rewritten, so any Save
        // reached during the conversion returns early. It is switched back on at the end.
        m_canSave=false;
        ChangeVariableButton var = null;
		
		bool usingmetric = LocalUser.Instance.UsesMetric;
		var = ChangeVariableButton.FindVariable("currentweight");
		if(var)
		{
			// The number currently shown is converted in place: after metric is turned on it goes
			// through PoundsToKG, and after it is turned off through KGToPounds.
			if(usingmetric)
			{
				var.ResultLabelText = "KG";
				var.FloatResult(GoalWindow.PoundsToKG(var.GetFloatValue()));
			}
			else
			{
				var.ResultLabelText = "lbs";
				var.FloatResult(GoalWindow.KGToPounds(var.GetFloatValue()));
			}
		}

		var = ChangeVariableButton.FindVariable("barbell");
		if(var)
		{
			var.StringResult(LocalUser.Instance.BarbellType);
		}
        m_canSave=true;
	}
}
