/*
 * Computes a daily calorie goal from the goal weight, height, age and sex set in the UI, and keeps
 * three macronutrient sliders summing to 100 percent. The height, age and unit handlers refresh
 * their labels and then call UpdateCalories, which runs Calculate and shows the rounded result.
 * m_metric sets how the weight field and the height label are read, while the height slider's
 * value is always treated as feet. PercentChanged uses the editing flag to ignore the change
 * callbacks caused by its own slider writes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BMRCalculator : MonoBehaviour
{
    public Toggle MaleToggle;
    public Toggle FemaleToggle;
    public Toggle MetricToggle;
    public InputField GoalWeight;
    public Slider HeightSlider;
    
    public Slider AgeSlider;
    public Slider CarbPercent;
    public Text CarbPercentLabel;

    public Slider FatPercent;
    public Text FatPercentLabel;

    public Slider ProteinPercent;
    public Text ProteinPercentLabel;

    public Text HeightText;
    public Text AgeText;
    public Text WeightText;
    public Text CalorieGoalText;

    /// <summary>
    /// Whole calories, rounded down to a multiple of 100 by Calculate.
    /// </summary>
    public int CalculatedCalories { get; set; }

    /// <summary>
    /// Set only by MetricChanged, so it stays false until that handler runs, whatever MetricToggle
    /// shows at start.
    /// </summary>
    bool m_metric;
    /// <summary>
    /// Reentrancy guard for PercentChanged.
    /// </summary>
    bool editing;

    /// <summary>
    /// Each Update call ends in UpdateCalories, so Calculate runs three times here.
    /// </summary>
    void Start ()
    {
        UpdateHeightVal();
        UpdateAgeVal();
        UpdateCalories();
    }

    public void MetricChanged()
    {
        m_metric = MetricToggle.isOn;
        if (m_metric)
        {
            WeightText.text = "KG";
        }
        else
        {
            WeightText.text = "Lbs";
        }
        // The typed weight is not converted, so switching units only changes how the same number
        // is read: 150 becomes 150 kg instead of 150 lbs.
        UpdateHeightVal();
    }

    public void Calculate()
    {
        // An empty field defaults to 100. The text is read as kilograms in metric mode, else as pounds.
        // Non-numeric text makes float.Parse throw a FormatException.
        float goalValue = GoalWeight.text == string.Empty ? 100.0f : float.Parse(GoalWeight.text);
        float goalInKG = m_metric ? goalValue : PoundsToKG(goalValue);
        float calculation = 2000f;

        // 10 per kg, plus 6.25 per cm, minus 5 per year of age, then plus 5 for male or minus 161
        // otherwise. For example, 70 kg at 5.75 ft (175.26 cm) and age 30, male, gives 700 +
        // 1095.4 - 150 + 5 = 1650.4.
        if (MaleToggle.isOn == true)
        {
            calculation = (10.0f * goalInKG) + (6.25f * (FeetToCM(HeightSlider.value))) - (5 * AgeSlider.value) + 5.0f;
        }
        else
        {
            calculation = (10.0f * goalInKG) + (6.25f * (FeetToCM(HeightSlider.value))) - (5.0f * AgeSlider.value) - 161.0f;
        }

        // This rounds down to the hundred: 1650.4 / 100 = 16.504, floored to 16, gives 1600.
        // Negative results round further down, so -50 becomes -100.
        CalculatedCalories = Mathf.FloorToInt(Mathf.Floor(calculation / 100.0f) * 100.0f);
    }

    private float PoundsToKG(float pounds)
    {
        return pounds * 0.453592f;
    }

    private float FeetToCM(float feet)
    {
        return feet * 30.48f;
    }

    public float CMtoInches(float cm)
    {
        return cm * 0.393701f;
    }

    public void UpdateHeightVal()
    {
        // A slider value of 5.75 gives 69 inches, shown as 5 feet 9 inches. Fractions of an inch
        // are truncated.
        float rawInches = HeightSlider.value * 12.0f;
        int wholeFeet = (int)(rawInches / 12);
        int inches = ((int)rawInches) % 12;

        if (m_metric)
        {
            // The custom format rounds to a whole number, so 175.26 shows as "175 CM".
            HeightText.text = FeetToCM(HeightSlider.value).ToString("#### CM");
        }
        else
        {
            HeightText.text = string.Format("HEIGHT {0}' {1}\"", wholeFeet, inches);
        }

        UpdateCalories();
    }

    public void UpdateAgeVal()
    {
        AgeText.text = AgeSlider.value.ToString("AGE 00");
        UpdateCalories();
    }

    public void UpdateCalories()
    {
        Calculate();
        // The label is hidden for zero or negative goals, but its text is still updated.
        CalorieGoalText.gameObject.SetActive(CalculatedCalories > 0);
        CalorieGoalText.text = CalculatedCalories.ToString("#### CALORIES");
    }

    /// <summary>
    /// Keeps exactly one of the two sex toggles on, because switching one off switches the other
    /// on. Neither handler recalculates calories.
    /// </summary>
    public void MaleToggled()
    {
        if (MaleToggle.isOn)
        {
            FemaleToggle.isOn = false;
        }
        else
        {
            FemaleToggle.isOn = true;
        }
    }

    public void FemaleToggled()
    {
        if (FemaleToggle.isOn)
        {
            MaleToggle.isOn = false;
        }
        else
        {
            MaleToggle.isOn = true;
        }
    }

    /// <summary>
    /// editType names the slider the user moved ("fat", "protein" or "carbs"). The other two absorb
    /// the shortfall in the order fat, protein, carbs, each clamped to its slider range, with diff
    /// recomputed after every adjustment. For example, from carbs 50, protein 30, fat 20, moving
    /// carbs to 60 gives a diff of -10, so fat becomes 10 and diff becomes 0, which leaves protein
    /// alone.
    /// </summary>
    public void PercentChanged(string editType)
    {
        if (editing == true)
        {
            return;
        }
        // Setting a slider's value fires its change event, so if those events call this method,
        // the nested calls return at once.
        editing = true;
        // The sum is truncated to an int before it is subtracted.
        int diff = 100 - ((int)(CarbPercent.value + ProteinPercent.value + FatPercent.value));
        
        if (editType != "fat")
        {
            if (((diff < 0 && FatPercent.value <= 100.0f) ||  (FatPercent.value >= FatPercent.minValue && diff > 0)))
            {
                // Whatever the clamp stops fat from absorbing stays in diff for the next slider.
                FatPercent.value = Mathf.Clamp(FatPercent.value + diff, FatPercent.minValue, FatPercent.maxValue);
                diff = 100 - ((int)(CarbPercent.value + ProteinPercent.value + FatPercent.value));
            }
        }

        if (editType != "protein")
        {
            if (((diff < 0 && ProteinPercent.value <= 100.0f) ||  (ProteinPercent.value >= ProteinPercent.minValue && diff > 0)))
            {
                ProteinPercent.value = Mathf.Clamp(ProteinPercent.value + diff, ProteinPercent.minValue, ProteinPercent.maxValue);
                diff = 100 - ((int)(CarbPercent.value + ProteinPercent.value + FatPercent.value));
            }
        }

        if (editType != "carbs")
        {
            if (((diff < 0 && CarbPercent.value <= 100.0f) ||  (CarbPercent.value >= CarbPercent.minValue && diff > 0)))
            {
                CarbPercent.value = Mathf.Clamp(CarbPercent.value + diff, CarbPercent.minValue, CarbPercent.maxValue);
                diff = 100 - ((int)(CarbPercent.value + ProteinPercent.value + FatPercent.value));
            }
        }

        // "##0" rounds each label to a whole percent.
        CarbPercentLabel.text = "Carbs " + CarbPercent.value.ToString ("##0") + "%";
        FatPercentLabel.text = "Fat " + FatPercent.value.ToString ("##0") + "%";
        ProteinPercentLabel.text = "Protein " + ProteinPercent.value.ToString ("##0") + "%";
        editing = false;
    }
}
