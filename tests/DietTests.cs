using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DietTests
{
    [Fact]
    public void C29_QuickBmrEstimate()
    {
        AppRun.Start("Keto");
        GameObject widget = new GameObject("BMR");
        widget.SetActive(false);
        BMRCalculator bmr = widget.AddComponent<BMRCalculator>();
        widget.SetActive(true);
        // The scene's slider ranges: height in feet, age in years.
        bmr.HeightSlider.minValue = 4f;
        bmr.HeightSlider.maxValue = 7f;
        bmr.AgeSlider.minValue = 18f;
        bmr.AgeSlider.maxValue = 90f;
        bmr.HeightSlider.value = 5.75f;
        bmr.AgeSlider.value = 30f;
        bmr.MaleToggle.isOn = true;
        bmr.GoalWeight.text = "150";

        AppRun.Run("tap BMRCalculator.UpdateHeightVal");
        AppRun.Run("tap BMRCalculator.UpdateAgeVal");
        Assert.Equal("HEIGHT 5' 9\"", bmr.HeightText.text);
        Assert.Equal("AGE 30", bmr.AgeText.text);
        Assert.Equal("1600 CALORIES", bmr.CalorieGoalText.text);

        // The female formula takes 166 more off: 1464.8 rounds down to 1400.
        bmr.FemaleToggle.isOn = true;
        AppRun.Run("tap BMRCalculator.FemaleToggled");
        AppRun.Run("tap BMRCalculator.UpdateCalories");
        Assert.False(bmr.MaleToggle.isOn);
        Assert.Equal("1400 CALORIES", bmr.CalorieGoalText.text);
    }
}
