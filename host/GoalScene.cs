// What the scenes and the screen prefabs hold for goals, reports, pictures, settings and upkeep (issue 7): only the values the
// code reads from a scene.
using UnityEngine;
using UnityEngine.UI;

public static class GoalScene
{
    /// <summary>A prefab was made for a serialized field: set what that prefab holds.</summary>
    public static void Prefab(Component template)
    {
        if (template is Popup popup)
        {
            // Each option label sits on its own button, which Setup shows or hides.
            popup.OptionButton1 = popup.OptionButton1 ?? Text(Child(popup, "Button1"), "Label", string.Empty);
            popup.OptionButton2 = popup.OptionButton2 ?? Text(Child(popup, "Button2"), "Label", string.Empty);
            popup.OptionButton3 = popup.OptionButton3 ?? Text(Child(popup, "Button3"), "Label", string.Empty);
        }
        else if (template is GoalWindow goals)
        {
            // The macro sliders run in whole percent.
            goals.CarbPercent = Percent(goals, "CarbPercent");
            goals.FatPercent = Percent(goals, "FatPercent");
            goals.ProteinPercent = Percent(goals, "ProteinPercent");
        }
        else if (template is IntroTutorial intro)
        {
            // A welcome page, then the quick calorie estimate.
            Component welcome = Child(intro, "Welcome");
            Text(welcome, "Title", "Welcome to Stupid Simple " + Application.productName + "!");
            Component estimate = Child(intro, "Estimate");
            estimate.gameObject.SetActive(false);
            BMRCalculator bmr = estimate.gameObject.AddComponent<BMRCalculator>();
            bmr.MaleToggle = Child(estimate, "Male").gameObject.AddComponent<Toggle>();
            bmr.MaleToggle.isOn = true;
            bmr.HeightSlider = Range(estimate, "Height", 4f, 7f, 5.75f);
            bmr.AgeSlider = Range(estimate, "Age", 13f, 100f, 30f);
            intro.Pages = new[] { welcome.gameObject, estimate.gameObject };
        }
    }

    /// <summary>A scene's builder has run: add or set what that scene holds.</summary>
    public static void Scene(int buildIndex)
    {
    }

    static Component Child(Component owner, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(owner.transform);
        return child.transform;
    }

    static Slider Percent(Component owner, string name)
    {
        return Range(owner, name, 0f, 100f, 0f);
    }

    static Slider Range(Component owner, string name, float min, float max, float value)
    {
        Slider slider = Child(owner, name).gameObject.AddComponent<Slider>();
        slider.maxValue = max;
        slider.minValue = min;
        slider.value = value;
        return slider;
    }

    /// <summary>A Text child of a screen or prefab that holds what the scene holds.</summary>
    static Text Text(Component owner, string name, string text)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(owner.transform);
        Text label = child.AddComponent<Text>();
        label.text = text;
        return label;
    }
}
