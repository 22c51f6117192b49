/*
 * Screen for setting a daily calorie goal and splitting it between carbs, fat and protein. Start
 * copies the user's stored values into fields and sliders, then offers a recalculated goal if it
 * differs from the stored one. A chain of popups (gender, height, age, current weight, goal
 * weight, exercise level) fills the body fields, each close callback opening the next, and ends in
 * FinishCalculation, which estimates calories from a Mifflin-St Jeor BMR. PercentChanged keeps the
 * three sliders summing to 100, and Save parses the displayed gram and calorie texts back into the
 * user record.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GoalWindow : UIState 
{
    [SerializeField]
    public Text ProfileName;

    [SerializeField]
    public Text CalorieGoalText;

    [SerializeField]
    public Slider FatPercent;
    [SerializeField]
    public Slider CarbPercent;
    [SerializeField]
    public Slider ProteinPercent;

    [SerializeField]
    public Text CarbPercentLabel;
    [SerializeField]
    public Text FatPercentLabel;
    [SerializeField]
    public Text ProteinPercentLabel;

    [SerializeField]
    public Text CarbGoalLabel;
    [SerializeField]
    public Text FatGoalLabel;
    [SerializeField]
    public Text ProteinGoalLabel;

    /// <summary>
    /// PercentChanged returns at once while this is set. Code that writes sliders and labels itself
    /// sets it around those writes so the balancing logic does not run.
    /// </summary>
    private bool m_editing = false;

    /// <summary>
    /// Working copies of body data, kept in pounds and inches whatever m_metric says. Refresh
    /// overwrites these initial values from LocalUser.
    /// </summary>
    private NutritionProfile m_profile;
    private bool m_male = true;
    private int m_age = 30;
    private int m_height = 68;
    private float m_currentWeight = 150;
    private float m_goalWeight = 140;
    private bool m_metric = false;
    /// <summary>
    /// Activity factor applied to BMR. ExerciseSet may shift it after storing the raw value, so it
    /// can differ from the stored ExerciseMultiplier until GetCalculatedCalories reloads it.
    /// </summary>
    private float m_multiplier = 1f;

    private void Start ()
    {
        // Only the Macros app ties the window to a nutrition profile; otherwise m_profile stays
        // null and the name label is hidden.
        if (UIManager.AppID == "Macros")
        {
            m_profile = LocalUser.Instance.CurrentProfile;
        }

        Refresh();
        // Compares the stored goal with one recomputed from the just-refreshed fields; any
        // mismatch pushes the change-goal popup.
        if (LocalUser.Instance.CalorieGoal != GetCalculatedCalories())
        {
            ChangeCalorieGoal();
        }
    }

    private void Refresh()
    {
        if (m_profile != null)
        {
            ProfileName.gameObject.SetActive(true);
            ProfileName.text = m_profile.Name;
        }
        else
        {
            ProfileName.gameObject.SetActive(false);
        }

        m_male = LocalUser.Instance.IsMale;
        m_age = LocalUser.Instance.Age;
        m_height = (int)LocalUser.Instance.HeightInInches;
        m_currentWeight = LocalUser.Instance.CurrentWeightInLbs;
        m_goalWeight = LocalUser.Instance.GoalWeightInLbs;
        m_metric = LocalUser.Instance.UsesMetric;

        CalorieGoalText.text = LocalUser.Instance.CalorieGoal.ToString();

        // Writing the sliders one after another leaves sums away from 100 in between. With this
        // set, PercentChanged only relabels instead of moving the other sliders; AllowUpdates
        // clears it after 0.1 seconds.
        m_blockSliderUpdate = true;

        // Stored percentages are fractions; for example, 0.3 becomes slider value 30.
        ProteinPercent.value = Mathf.RoundToInt(100.0f * LocalUser.Instance.ProteinGoalPercent);
        FatPercent.value = Mathf.RoundToInt(100.0f * LocalUser.Instance.FatGoalPercent);
        CarbPercent.value = Mathf.RoundToInt(100.0f * LocalUser.Instance.CarbGoalPercent);        

        Invoke("AllowUpdates", 0.1f);

        // ResetSliders runs after the stored values are applied, so a pending reset replaces them.
        if (ResetOnStart)
        {
            ResetSliders();
            ResetOnStart = false;
        }
    }

    public void ChangeProfile()
    {
        if (m_profile != null)
        {
            Popup popup = Toolbar.Instance.PushPopup("What would you like to do with " + m_profile.Name + "?", "Question");
            popup.Setup("Cancel", "Delete", "Change Name", ChangeProfileCallback);
        }
    }

    private void ChangeProfileCallback(int result)
    {
        // Results follow the button order passed to Setup: 1 Cancel, 2 Delete, 3 Change Name.
        if (result == 2)
        {
            LocalUser.Instance.DeleteProfile(m_profile);
            PopToDefault();
        }
        else if (result == 3)
        {
            StringPopup popup = Toolbar.Instance.PushStringPopup("Enter the new name for this profile.");
            popup.OnClosedCallback = ProfileNameChange;
            popup.StartingString = m_profile.Name;
        }
    }

    /// <summary>
    /// Only updates the label. The profile itself is renamed when Save copies ProfileName.text into
    /// it and passes the old name to UpdateProfile.
    /// </summary>
    void ProfileNameChange(string newName)
    {
        // An empty entry keeps the current name.
        if (newName == string.Empty)
            return;

        ProfileName.text = newName;
    }

    public void PromptForProfile()
    {
    }

    /// <summary>
    /// Null data means a new profile was asked for. Otherwise the chosen profile becomes the user's
    /// current profile, and Refresh rereads the fields from LocalUser.
    /// </summary>
    private void ProfileSelected(object data)
    {
        if (data == null)
        {
            CreateNewProfile();
        }
        else
        {
            m_profile = data as NutritionProfile;
            LocalUser.Instance.SetProfile(m_profile);
            Refresh();
        }
    }

    void CreateNewProfile()
    {
        Toolbar.Instance.PushStringPopup("Enter Profile Name").OnClosedCallback = NewProfileSet;
    }

    void NewProfileSet(string name)
    {
        NutritionProfile[] profiles = LocalUser.Instance.NutritionProfiles;

        // Uses an exact, case-sensitive match. A duplicate reopens the name prompt with this same
        // callback, which repeats until the name is unique.
        foreach (NutritionProfile p in profiles)
        {
            if (name == p.Name)
            {
                Toolbar.Instance.PushStringPopup("That name already exists. Please pick a new one.").OnClosedCallback = NewProfileSet;
                return;
            }
        }

        // The new profile starts as a copy of the user's current goals.
        NutritionProfile profile = new NutritionProfile();
        profile.Name = name;
        profile.CalorieGoal = LocalUser.Instance.CalorieGoal;
        profile.CarbGoal = LocalUser.Instance.CarbGoal;
        profile.FatGoal = LocalUser.Instance.FatGoal;
        profile.ProteinGoal = LocalUser.Instance.ProteinGoal;

        LocalUser.Instance.AddProfile(profile);

        m_profile = profile;
        Refresh();
    }

    public bool ResetOnStart { get; set; }

    /// <summary>
    /// Fixed splits per app, each totalling 100; any other app ID leaves the sliders unchanged. For
    /// Macros, gaining weight uses 40/30/30 carbs/fat/protein, while losing or keeping weight uses
    /// 20/50/30.
    /// </summary>
    public void ResetSliders()
    {
        if (UIManager.AppID == "Keto")
        {
            CarbPercent.value = Mathf.RoundToInt(5);
            FatPercent.value = Mathf.RoundToInt(70);
            ProteinPercent.value = Mathf.RoundToInt(25);
        }
        else if (UIManager.AppID == "Paleo")
        {
            CarbPercent.value = Mathf.RoundToInt(20);
            FatPercent.value = Mathf.RoundToInt(60);
            ProteinPercent.value = Mathf.RoundToInt(20);
        }
        else if (UIManager.AppID == "Macros")
        {
            if (m_goalWeight > m_currentWeight) // weight gain
            {
                CarbPercent.value = Mathf.RoundToInt(40);
                FatPercent.value = Mathf.RoundToInt(30);
                ProteinPercent.value = Mathf.RoundToInt(30);
            }
            else  //weight loss
            {
                CarbPercent.value = Mathf.RoundToInt(20);
                FatPercent.value = Mathf.RoundToInt(50); ;
                ProteinPercent.value = Mathf.RoundToInt(30);
            }
        }
    }

    bool m_blockSliderUpdate = false;
    /// <summary>
    /// Invoked by name from Refresh after a delay, so renaming it breaks that Invoke call.
    /// </summary>
    private void AllowUpdates()
    {
        m_blockSliderUpdate = false;
    }

    /// <summary>
    /// Hides the banner ad whenever this screen is unsuppressed.
    /// </summary>
    protected override void OnUnsupressed()
    {
        base.OnUnsupressed();

        BelmelorNative.Instance.AdsHideBanner();
    }

    /// <summary>
    /// Recomputes the goal from the current fields. Example: BMRs of 1600 (current) and 1500 (goal)
    /// at multiplier 1.2 give 1920 and 1800. 80% of 1920 is 1536, rounded to 1550, so the larger
    /// value, 1800, is returned.
    /// </summary>
    public int GetCalculatedCalories()
    {

        // Reloads the raw stored multiplier, dropping any adjustment ExerciseSet made, so the
        // result can differ from FinishCalculation's.
        m_multiplier = LocalUser.Instance.ExerciseMultiplier;

        int currentCalories = Mathf.RoundToInt(CalculateBMR(m_currentWeight, m_height, m_age, m_male) * m_multiplier);

        int goalCalories = Mathf.RoundToInt(CalculateBMR(m_goalWeight, m_height, m_age, m_male) * m_multiplier);

        float lbsToChange = Mathf.Abs(m_goalWeight - m_currentWeight);

        Debug.LogError("Goal cals is " + goalCalories + " weight = " + m_goalWeight + " height = " + m_height + " age = " + m_age);

        float twentyPercent = Mathf.Round(currentCalories * 0.8f);

        int nearest50 = Mathf.RoundToInt(twentyPercent / 50.0f) * 50;


        // When the goal is lower and more than 5 lbs away, the deficit is capped at 20% below
        // current calories by raising the goal to the rounded floor.
        if (goalCalories < currentCalories && lbsToChange > 5 /*greater than 5 lbs*/)
        {          
            goalCalories = Math.Max(nearest50, goalCalories);

            Debug.LogError("20% is " + nearest50 + ". Goal Cals is " + goalCalories);
        }
            
        float calorieDifference = Mathf.Abs(currentCalories * 1.3f - goalCalories);
        
        Debug.LogError("lbs to lose is " + lbsToChange.ToString() + ". diff is " + calorieDifference.ToString());

        return goalCalories;
    }

    public void ChangeCalorieGoal()
    {
        int calories = GetCalculatedCalories();

        Popup popup = Toolbar.Instance.PushPopup("Based on your settings we recommend a daily goal of " + calories + " calories.", "Change Calorie Goal");
        popup.Setup("No Changes", "Enter Manually", "Use Recommended", CalorieChangeResult);
    }

    private void CalorieChangeResult(int val)
    {
        if (val == 1) // dont change
            return;

        // Any result other than 1 or 2 (here the third button) applies the recalculated goal.
        if (val == 2) //change
        {
            ManuallyChangeCalories();
        }
        else // use recommendeds
        {
            CaloriesChanged(GetCalculatedCalories());
        }
    }

    public void ManuallyChangeCalories()
    {
        // Manual entry starts at the recommended value rather than the current goal text, and
        // steps by 1.
        NumericPopup np = Manager.Push(Toolbar.Instance.NumericPopupPrefab as UIState) as NumericPopup;
        np.IncrementAmount = 1;
        np.StartingValue = GetCalculatedCalories();
        np.Message = "Daily Calorie Goal";
        np.OnClosedCallback = CaloriesChanged;
    }

    /// <summary>
    /// Sets the goal text, then reruns PercentChanged as if carbs were edited. Fat and protein
    /// absorb any slider imbalance, and all gram labels are recomputed from the new calories.
    /// </summary>
    private void CaloriesChanged(int value)
    {
        Debug.LogError("calories changed to " + value);
        CalorieGoalText.text = value.ToString();

        PercentChanged("carbs");
    }

    /// <summary>
    /// Reads the goals back from the displayed texts, so each must be a plain integer with an
    /// optional g suffix; int.Parse throws otherwise.
    /// </summary>
    public void Save()
    {
        Debug.LogError("Saving");
        LocalUser.Instance.CalorieGoal = int.Parse(CalorieGoalText.text);
        LocalUser.Instance.CarbGoal = int.Parse(CarbGoalLabel.text.Replace("g", string.Empty));
        LocalUser.Instance.FatGoal = int.Parse(FatGoalLabel.text.Replace("g", string.Empty));
        LocalUser.Instance.ProteinGoal = int.Parse(ProteinGoalLabel.text.Replace("g", string.Empty));

        if (m_profile != null)
        {
            // The old name is captured before renaming so UpdateProfile can find the stored entry.
            string oldName = m_profile.Name;
            m_profile.Name = ProfileName.text;
            m_profile.CalorieGoal = LocalUser.Instance.CalorieGoal;
            m_profile.CarbGoal = LocalUser.Instance.CarbGoal;
            m_profile.FatGoal = LocalUser.Instance.FatGoal;
            m_profile.ProteinGoal = LocalUser.Instance.ProteinGoal;
            LocalUser.Instance.UpdateProfile(oldName, m_profile);
        }

        LocalUser.Instance.HeightInInches = m_height;
        LocalUser.Instance.Age = m_age;
        LocalUser.Instance.IsMale = m_male;

        // The starting weight is written only once, while it is still 0.
        if (LocalUser.Instance.StartWeightInLbs == 0)
            LocalUser.Instance.StartWeightInLbs = m_currentWeight;

        LocalUser.Instance.CurrentWeightInLbs = m_currentWeight;
        LocalUser.Instance.GoalWeightInLbs = m_goalWeight;

        if (m_profile != null)
        {
            LocalUser.Instance.SaveProfile(m_profile);
            LocalUser.Instance.SetProfile(m_profile);
        }

        // Notifies the calculator window before this screen is popped.
        CalculatorWindow.Instance.AppOpened(LocalUser.Instance.TimeSinceLastUse);

        PopFromStack();
    }

    /// <summary>
    /// Rebalances the sliders to total 100 without touching the one named by editType. The
    /// difference goes to fat, then protein, then carbs, each clamped to its slider range. Example:
    /// carbs raised so the total is 110, with fat at 50; fat becomes 40, diff reaches 0, and
    /// protein and carbs stay. Labels and grams are then rewritten from the calorie text at 4
    /// kcal/g for carbs and protein and 9 for fat.
    /// </summary>
    public void PercentChanged(string editType)
    {
        if (m_editing)
            return;

        m_editing = true;
        int diff = 100 - (int)(CarbPercent.value + ProteinPercent.value + FatPercent.value);

        // While blocked, only the labels and gram values update.
        if (!m_blockSliderUpdate)
        {

            if (editType != "fat")
            {
                if ((diff < 0 && FatPercent.value <= 100) ||
                   (FatPercent.value >= FatPercent.minValue && diff > 0))
                {
                    FatPercent.value = Mathf.Clamp(FatPercent.value + diff, FatPercent.minValue, FatPercent.maxValue);
                    diff = 100 - (int)(CarbPercent.value + ProteinPercent.value + FatPercent.value);
                }
            }

            if (editType != "protein")
            {
                if ((diff < 0 && ProteinPercent.value <= 100) ||
                   (ProteinPercent.value >= ProteinPercent.minValue && diff > 0))
                {
                    ProteinPercent.value = Mathf.Clamp(ProteinPercent.value + diff, ProteinPercent.minValue, ProteinPercent.maxValue);
                    diff = 100 - (int)(CarbPercent.value + ProteinPercent.value + FatPercent.value);
                }
            }

            if (editType != "carbs")
            {
                if ((diff < 0 && CarbPercent.value <= 100) ||
                   (CarbPercent.value >= CarbPercent.minValue && diff > 0))
                {
                    CarbPercent.value = Mathf.Clamp(CarbPercent.value + diff, CarbPercent.minValue, CarbPercent.maxValue);
                    diff = 100 - (int)(CarbPercent.value + ProteinPercent.value + FatPercent.value);
                }
            }
        }

        CarbPercentLabel.text = CarbPercent.value.ToString("##0") + "%";
        FatPercentLabel.text = FatPercent.value.ToString("##0") + "%";
        ProteinPercentLabel.text = ProteinPercent.value.ToString("##0") + "%";

        // float.Parse throws if the calorie text is not numeric.
        float calories = float.Parse(CalorieGoalText.text);

        float carbs = CarbPercent.value / 100.0f;
        float fat = FatPercent.value / 100.0f;
        float protein = (float)ProteinPercent.value / 100.0f;

        // For example, 2000 kcal at 30% fat is 600 / 9 = 66.7, shown as 67g.
        CarbGoalLabel.text = (carbs * calories / 4.0f).ToString("##0") + "g";
        FatGoalLabel.text = (fat * calories / 9.0f).ToString("##0") + "g";
        ProteinGoalLabel.text = (protein * calories / 4.0f).ToString("##0") + "g";

        m_editing = false;
    }


    #region Helpers

    /// <summary>
    /// Skips the gender question when data was entered before, and starts the same popup chain
    /// using the stored gender (1 male, 2 female).
    /// </summary>
    public void StartCalculator()
    {
        if (LocalUser.Instance.DataEntered)
        {
            GenderEntered(LocalUser.Instance.IsMale ? 1 : 2);
            return;
        }

        Popup popup = Manager.Push(Toolbar.Instance.PopupPrefab as UIState) as Popup;
        popup.Message = "Select your gender...";
        popup.Setup("Male", "Female", GenderEntered);
    }

    private void GenderEntered(int gender)
    {
        // Any result other than 1 counts as female.
        m_male = (gender == 1);

        NumericPopup np = Manager.Push(Toolbar.Instance.NumericPopupPrefab as UIState) as NumericPopup;
        np.Message = "Enter your height...";
        // Metric users enter centimetres within the same 36 to 120 inch range converted by
        // InchesToCM. Imperial users get no keyboard and see feet-and-inches labels from
        // HeightFormatter.
        if (m_metric)
        {
            np.Min = InchesToCM(36);
            np.Max = InchesToCM(120);
            np.Label = "CM";
            np.StartingValue = InchesToCM(m_height);
        }
        else
        {
            np.AllowKeyboard = false;
            np.Min = 36;
            np.Max = 120;
            np.Label = string.Empty;
            np.StartingValue = m_height;
        }
        np.IncrementAmount = 1;
        np.FormatNumberFunction = HeightFormatter;
        np.OnClosedCallback = HeightEntered;
    }

    /// <summary>
    /// Imperial values are total inches, so 70 shows as 5' 10".
    /// </summary>
    private string HeightFormatter(int value)
    {
        if (m_metric)
        {
            return value.ToString();
        }

        float totalInches = value;
        float feet = Mathf.Floor(totalInches / 12);
        float inches = totalInches - feet * 12;

        string correctFormat = string.Format("{0}' {1}\"", Mathf.FloorToInt(feet), inches.ToString("#0"));

        return correctFormat;
    }

    private void HeightEntered(int height)
    {
        if (m_metric)
        {
            // Converted back to whole inches by truncation; for example, 178 cm is 70.08 inches,
            // stored as 70.
            m_height = (int)CMtoInches(height);
        }
        else
        {
            m_height = height;
        }

        NumericPopup np = Manager.Push(Toolbar.Instance.NumericPopupPrefab as UIState) as NumericPopup;
        np.Message = "Enter your age...";
        np.Min = 13;
        np.Max = 100;
        np.IncrementAmount = 1;
        np.StartingValue = m_age;
        np.OnClosedCallback = AgeEntered;
    }

    void AgeEntered(int value)
    {
        m_age = value;

        NumericPopup np = Manager.Push(Toolbar.Instance.NumericPopupPrefab as UIState) as NumericPopup;
        np.Message = "Approximate current weight...";

        if (m_metric)
        {
            // Bounds are 50 to 1000 lbs in either unit, and both branches start from the stored
            // weight rather than m_currentWeight.
            np.Min = (int)PoundsToKG(50.0f);
            np.Max = (int)PoundsToKG(1000.0f);
            np.StartingValue = Mathf.RoundToInt(PoundsToKG(LocalUser.Instance.CurrentWeightInLbs));
            np.Label = "KG";
        }
        else
        {
            np.Min = 50;
            np.Max = 1000;
            np.Label = "Lbs";
            np.IncrementAmount = 1;
            np.StartingValue = LocalUser.Instance.CurrentWeightInLbs;
        }
        np.IncrementAmount = 1;
        np.OnClosedCallback = CurrentWeightEntered;
    }

    void CurrentWeightEntered(int value)
    {
        if (m_metric)
        {
            m_currentWeight = KGToPounds(value);
        }
        else
        {
            m_currentWeight = value;
        }

        // On the first day, the entered weight is also written to the current log.
        if (LocalUser.DayCount == 1)
        {
            LocalUser.Instance.CurrentLog.WeightRecord = m_currentWeight;
        }

        // Suggests 90% of the current weight, rounded to the nearest 5 lbs: 163 gives 146.7, shown
        // as 145.
        int suggestedGoal = (int)(Mathf.Round(m_currentWeight * 0.9f / 5) * 5);
        if (m_metric)
        {
            suggestedGoal = Mathf.RoundToInt(PoundsToKG(suggestedGoal));
        }

        NumericPopup np = Manager.Push(Toolbar.Instance.NumericPopupPrefab as UIState) as NumericPopup;
        np.Message = "Enter a modest goal weight (you can update it later). We recommend " + suggestedGoal + " for you.";

        if (m_metric)
        {
            np.Min = (int)PoundsToKG(50.0f);
            np.Max = (int)PoundsToKG(1000.0f);
            np.Label = "KG";
        }
        else
        {
            np.Min = 50;
            np.Max = 1000;
            np.Label = "Lbs";
            np.IncrementAmount = 1;
        }
        np.IncrementAmount = 1;

        // A goal of 0 means none has been set, so the suggestion is prefilled.
        if (m_goalWeight == 0)
        {
            np.StartingValue = suggestedGoal;
        }
        else
        {
            np.StartingValue = Mathf.RoundToInt(m_metric ? PoundsToKG(m_goalWeight) : m_goalWeight);
        }
        np.OnClosedCallback = GoalWeightEntered;

    }

    void GoalWeightEntered(int value)
    {
        if (m_metric)
        {
            m_goalWeight = KGToPounds(value);
        }
        else
        {
            m_goalWeight = value;
        }

        ListSelectionPopup popup = Toolbar.Instance.PushSelectionPopup("How often do you exercise for at least 30 minutes?");
        popup.AddData("Never / Rarely", 1.0f, true);
        popup.AddData("1 to 3 days a week or physical job", 1.175f, false);
        popup.AddData("3 to 5 days a week", 1.35f, false);
        popup.AddData("6 or 7 days a week", 1.525f, false);
        popup.ItemSelectedCallback = ExerciseSet;
    }

    void ExerciseSet(object result)
    {
        // The raw factor is stored for GetCalculatedCalories. The local copy is then raised by 0.2
        // for weight gain, or otherwise lowered by 0.1 in Keto when above 1, before
        // FinishCalculation uses it.
        m_multiplier = (float)result;
        LocalUser.Instance.ExerciseMultiplier = m_multiplier;

        if (m_goalWeight > m_currentWeight)
        {
            m_multiplier += 0.2f;
        }
        else
        {
            if (UIManager.AppID == "Keto" && m_multiplier > 1)
            {
                m_multiplier = m_multiplier - 0.1f;
            }
        }

        FinishCalculation();
    }

    /// <summary>
    /// Uses the same estimate as GetCalculatedCalories, but with the adjusted multiplier and a 10
    /// lb threshold for the 20% floor. Days to goal are 3500 kcal per pound divided by the gap
    /// between 130% of current calories and the goal. Example: 10 lbs is 35000 kcal; with current
    /// 2000 and goal 1800 the gap is 800, giving 44 days.
    /// </summary>
    void FinishCalculation()
    {
        string message = string.Empty;
        int currentCalories = Mathf.RoundToInt(CalculateBMR(m_currentWeight, m_height, m_age, m_male) * m_multiplier);

        int goalCalories = Mathf.RoundToInt(CalculateBMR(m_goalWeight, m_height, m_age, m_male) * m_multiplier);

        float lbsToChange = Mathf.Abs(m_goalWeight - m_currentWeight);

        Debug.LogError("Goal cals is " + goalCalories + " weight = " + m_goalWeight + " height = " + m_height + " age = " + m_age);

        float twentyPercent = Mathf.Round(currentCalories * 0.8f);

        int nearest50 = Mathf.RoundToInt(twentyPercent / 50.0f) * 50;


        if (goalCalories < currentCalories && lbsToChange > 10)
        {        
            goalCalories = Mathf.Max(nearest50, goalCalories);

            Debug.LogError("20% is " + nearest50 + ". Goal Cals is " + goalCalories);
        }

        float calorieDifference = Mathf.Abs(currentCalories*1.3f - goalCalories);
        Debug.LogError("lbs to lose is " + lbsToChange.ToString() + ". diff is " + calorieDifference.ToString());

        float calsNeeded = lbsToChange * 3500.0f;
        Debug.LogError("Calories needed is " + calsNeeded);

        int days = 0;
        // Avoids dividing by zero; days stays 0, which selects the maintenance message unless the
        // weights are equal.
        if (calorieDifference != 0)
        {
            days = Mathf.RoundToInt( calsNeeded / calorieDifference);
        }

        if (m_goalWeight == m_currentWeight)
        {
            message = "If you average no more than " + goalCalories + " calories you should be able to maintain your weight easily.";
        }
        else if (days == 0)
        {
            message = goalCalories + " is the ideal maintenance weight for your goal. Just average that each day and you will quickly reach and maintain your goal.";
        }
        else
        {
            message = "If you average no more than " + goalCalories + " calories each day you'll reach your goal in " + days + " days!";
        }

        // Applies the goal and recomputes the grams; ResetSliders at the end then sets the per-app
        // split.
        CaloriesChanged(goalCalories);

        if (UIManager.AppID == "Keto")
        {
            float lowCarb =  (8.0f / (float)goalCalories)*1000.0f;
            CarbPercent.value = Mathf.Max(lowCarb, 5);
        }
        Toolbar.Instance.ShowMessage(message, "OK", string.Empty);

        ResetSliders();
    }


   

    /// <summary>
    /// Mifflin-St Jeor resting energy from pounds and inches, rounded to the nearest 50. Example: a
    /// male of 150 lbs, 68 in and 30 years gives 680.4 + 1079.5 - 150 + 5 = 1614.9, returned as
    /// 1600.
    /// </summary>
    static public int CalculateBMR(float weight, float height, float age, bool isMale)
    {
        float weightInKg = PoundsToKG(weight);
        float heightInCm = InchesToCM(height);

        float total = 2000;

        if (isMale)
        {
            total =  ( 10.0f * weightInKg) + ( 6.25f*heightInCm) - (5.0f*age) + 5;
        }
        else
        {
            total = (10.0f * weightInKg) + (6.25f * heightInCm) - (5.0f * age) - 161;
        }
        int nearestTen = Mathf.RoundToInt(total / 50) * 50;

        return nearestTen;
    }
#endregion

#region Conversions
    static public float PoundsToKG(float pounds)
    {
        return (pounds * 0.453592f);
    }
    /// <summary>
    /// The Local helpers convert between storage units (pounds, inches, miles) and the user's
    /// display units; for imperial users, values pass through unchanged.
    /// </summary>
    static public float KGToLocal(float kg)
    {
        if (LocalUser.Instance.UsesMetric)
            return kg;
        
        return KGToPounds(kg);
    }
    static public float LocalToPounds(float val)
    {
        if (LocalUser.Instance.UsesMetric)
            return KGToPounds(val);

        return  val;
    }

    static public float KGToPounds(float kg)
    {
        return (kg * 2.20462f);
    }


    static public float FeetToCM(float feet)
    {
        return feet * 30.48f;
    }
    static public float CMtoInches(float cm)
    {
        return cm * 0.393701f;
    }
    static public float InchesToCM(float inches)
    {
        return inches * 2.54f;
    }
    static public float LocalToInches(float value)
    {
        if (LocalUser.Instance.UsesMetric)
            return CMtoInches(value);

        return value;
    }

    // Distance
    static public float MilesToLocal(float miles)
    {
        if (LocalUser.Instance.UsesMetric)
            return (miles * 1.60934f);

        return miles;
    }
    /// <summary>
    /// Trailing zeros are dropped; in metric, 3.1 miles shows as 4.99 KM.
    /// </summary>
    static public string MilesToLocalString(float miles)
    {
        if (LocalUser.Instance.UsesMetric)
            return (miles * 1.60934f).ToString("######0.## KM");

        return miles.ToString("######0.# Miles");
    }
    static public float LocalToMiles(float val)
    {
        if (LocalUser.Instance.UsesMetric)
            return KMToMiles(val);

        return val;
    }

    static public float KMToMiles(float km)
    {
        return km * 0.621371f;
    }

    static public float LbsToLocal(float pounds)
    {
        if (LocalUser.Instance.UsesMetric)
            return PoundsToKG(pounds);

        return pounds;
    }
    /// <summary>
    /// Shows at most one decimal; in metric, 150 lbs shows as 68 KG.
    /// </summary>
    static public string LbsToLocalString(float pounds)
    {
        if (LocalUser.Instance.UsesMetric)
            return PoundsToKG(pounds).ToString("#####0.#") + " KG";

        return pounds.ToString("#####0.#") + " Lbs";
    }

    #endregion

    /// <summary>
    /// Each gram editor prefills from its current label and sends the result to the matching Set
    /// handler.
    /// </summary>
    public void SetCarbGoal()
    {
        NumericPopup popup = Toolbar.Instance.PushNumericPopup("Enter Carb Goal", CarbsSet);
        popup.FormatNumberFunction = GramFormatter;
        popup.StartingValue = int.Parse(CarbGoalLabel.text.Replace("g", string.Empty));
    }
    public void SetFatGoal()
    {
        NumericPopup popup = Toolbar.Instance.PushNumericPopup("Enter Fat Goal", FatSet);
        popup.FormatNumberFunction = GramFormatter;
        popup.StartingValue = int.Parse(FatGoalLabel.text.Replace("g", string.Empty));
    }
    public void SetProteinGoal()
    {
        NumericPopup popup = Toolbar.Instance.PushNumericPopup("Enter Protein Goal", ProteinSet);
        popup.FormatNumberFunction = GramFormatter;
        popup.StartingValue = int.Parse(ProteinGoalLabel.text.Replace("g", string.Empty));
    }

    private string GramFormatter(int val)
    {
        return val + "g";
    }

    /// <summary>
    /// Writes the new grams, recomputes the calories and all percentages from the three gram
    /// labels, then sets this slider from its grams under the m_editing guard. Example: 150 g of
    /// carbs at 2000 kcal is 600 kcal, or 30%.
    /// </summary>
    void CarbsSet(int val)
    {
        CarbGoalLabel.text = val.ToString() + "g";

        UpdateCalorieGoal();

        m_editing = true;
        float percent = (float)(val * 4) / float.Parse(CalorieGoalText.text);
        CarbPercent.value =100.0f * percent;

        CarbGoalLabel.text = val.ToString() + "g";
        m_editing = false;
    }
    public void FatSet(int val)
    {
        FatGoalLabel.text = val.ToString() + "g";

        UpdateCalorieGoal();

        m_editing = true;
        float percent = (float)(val * 9) / float.Parse(CalorieGoalText.text);
        FatPercent.value = 100.0f * percent;

        FatGoalLabel.text = val.ToString() + "g";
        m_editing = false;
    }
    public void ProteinSet(int val)
    {
        ProteinGoalLabel.text = val.ToString() + "g";

        UpdateCalorieGoal();

        m_editing = true;
        float percent = (float)(val * 4) / float.Parse(CalorieGoalText.text);
        ProteinPercent.value = 100.0f * percent;

        ProteinGoalLabel.text = val.ToString() + "g";
        m_editing = false;
    }
       
    /// <summary>
    /// Treats the grams as the source of truth: calories become their energy sum, and each slider
    /// gets its share. Example: 150 g carbs, 67 g fat and 150 g protein give 600 + 603 + 600 = 1803
    /// kcal, about 33% each.
    /// </summary>
    void UpdateCalorieGoal()
    {
        m_editing = true;
        
        int carbGram = int.Parse(CarbGoalLabel.text.Replace("g", string.Empty));
        int fatGram = int.Parse(FatGoalLabel.text.Replace("g", string.Empty));
        int proteinGram = int.Parse(ProteinGoalLabel.text.Replace("g", string.Empty));

        int carbs = carbGram * 4;
        int fat = fatGram * 9;
        int protein = proteinGram * 4;

        int cals = carbs + fat + protein;



        CalorieGoalText.text = cals.ToString();

        float carbPercent = (float)carbs / (float)cals;
        CarbPercent.value = carbPercent * 100.0f;

        float fatPercent = (float)fat / (float)cals;
        FatPercent.value = fatPercent * 100.0f;

        float proteinPercent = (float)protein / (float)cals;
        ProteinPercent.value =  proteinPercent * 100.0f; ;



        CarbPercentLabel.text = (carbPercent * 100.0f).ToString("##0") + "%";
        FatPercentLabel.text = (fatPercent * 100.0f).ToString("##0") + "%";
        ProteinPercentLabel.text = (proteinPercent * 100.0f).ToString("##0") + "%";

        m_editing = false;
          
    }
}
