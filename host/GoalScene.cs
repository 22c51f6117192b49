// What the scenes and the screen prefabs hold for goals, reports, pictures, settings and upkeep: only the values the
// code reads from a scene.
using System.Linq;
using UnityEngine;
using static Scenes;
using UnityEngine.UI;

public static class GoalScene
{
    /// <summary>A prefab was made for a serialized field: set what that prefab holds.</summary>
    public static void Prefab(Component template)
    {
        if (template is GoalWindow goals)
        {
            // The macro sliders run in whole percent.
            goals.CarbPercent = Percent(goals, "CarbPercent");
            goals.FatPercent = Percent(goals, "FatPercent");
            goals.ProteinPercent = Percent(goals, "ProteinPercent");
            Wire(goals, made =>
            {
                GoalWindow window = made.GetComponent<GoalWindow>();
                window.CarbPercent.onValueChanged.AddListener(value => window.PercentChanged("carbs"));
                window.FatPercent.onValueChanged.AddListener(value => window.PercentChanged("fat"));
                window.ProteinPercent.onValueChanged.AddListener(value => window.PercentChanged("protein"));
            });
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
        else if (template is SettingsMenu settings)
        {
            // The rows, found by their variable names; profile rows are added after the fixed ones.
            Component rows = Child(settings, "Rows");
            Row(rows, "metric", "Use Metric", SetVariableButton.FieldType.Options, "Yes", "No");
            SetVariableButton nutrition = Row(rows, "nutrition", "Nutrition Goals", SetVariableButton.FieldType.Custom);
            settings.DefaultNutritionButton = nutrition.TitleField;
            Row(rows, "fullname", "Name", SetVariableButton.FieldType.String).PopupMessage = "Enter your name";
            Row(rows, "gender", "Gender", SetVariableButton.FieldType.Options, "Male", "Female");
            Row(rows, "age", "Age", SetVariableButton.FieldType.Int).PopupMessage = "Enter your age";
            Row(rows, "height", "Height", SetVariableButton.FieldType.Float).PopupMessage = "Enter your height";
            Row(rows, "weight", "Current Weight", SetVariableButton.FieldType.Float).PopupMessage = "Enter your current weight";
            Row(rows, "goalweight", "Goal Weight", SetVariableButton.FieldType.Float).PopupMessage = "Enter your goal weight";
            Row(rows, "exercise", "Exercise", SetVariableButton.FieldType.Options, "Never / Rarely", "1 to 3 days a week or physical job", "3 to 5 days a week", "6 or 7 days a week")
                .PopupMessage = "How often do you exercise for at least 30 minutes?";
            foreach (string meal in new[] { "breakfast", "lunch", "dinner", "snack" })
            {
                Row(rows, meal, "Remind Me: " + meal, SetVariableButton.FieldType.Options, "Yes", "No");
            }
            Row(rows, "onetouch", "One Touch Eating", SetVariableButton.FieldType.Options, "Yes", "No");
            settings.AddProfileButton = Child(rows, "AddProfile").gameObject;
            settings.NutritionProfilePrefab = (SetVariableButton)StandIn.Engine.Template(typeof(SetVariableButton));
            settings.NutritionProfilePrefab.PopupType = SetVariableButton.FieldType.Custom;
        }
        else if (template is StatsWindow stats)
        {
            // Format templates the report fills in, and the label under each intake figure.
            stats.DaysField = Text(stats, "Days", "{0} Days Logged, {1} Missing");
            stats.ComplianceField = Text(stats, "Compliance", "{0}%");
            stats.StartingWeightField = Text(stats, "StartingWeight", "<b>{0}</b> {1}");
            stats.CurrentWeightField = Text(stats, "CurrentWeight", "<b>{0}</b> {1}");
            stats.WeightChangeField = Text(stats, "WeightChange", "You've {0} <color=yellow><b>{1}</b> {2}</color>!");
            stats.ViewTypeText = Text(stats, "ViewType", "View Today's Chart");
            stats.CaloriesEatenField = Labelled(stats, "Calories");
            stats.CarbsEatenField = Labelled(stats, "Carbs");
            stats.FatEatenField = Labelled(stats, "Fat");
            stats.ProteinEatenField = Labelled(stats, "Protein");
            stats.Day1Message = Text(stats, "Day1Message", "Come back tomorrow to see your progress report!").gameObject;
        }
        else if (template is BeforeAfter beforeAfter)
        {
            // The two pictures keep their shape.
            beforeAfter.LeftImage = Child(beforeAfter, "LeftImage").gameObject.AddComponent<RawImage>();
            beforeAfter.LeftImage.gameObject.AddComponent<AspectRatioFitter>();
            beforeAfter.RightImage = Child(beforeAfter, "RightImage").gameObject.AddComponent<RawImage>();
            beforeAfter.RightImage.gameObject.AddComponent<AspectRatioFitter>();
        }
        else if (template is GridEditorButton cell)
        {
            // The cell's visibility switch.
            Child(cell, "Visible").gameObject.AddComponent<Toggle>();
        }
    }

    /// <summary>A scene's builder has run: add or set what that scene holds.</summary>
    public static void Scene(int buildIndex)
    {
        Toolbar toolbar = buildIndex == 1 ? Object.FindObjectOfType<Toolbar>() : null;
        if (toolbar != null)
        {
            // The grid tutorial over the calculator, shown once the first food is eaten: its help
            // button opens the day tutorial by itself the first time.
            GameObject panel = new GameObject("GridTutorial");
            panel.SetActive(false);
            panel.transform.SetParent(toolbar.transform);
            GridTutorial grid = panel.AddComponent<GridTutorial>();
            grid.DayTutorial = Text(grid, "DayTutorial", "Each day starts fresh: tap a food each time you eat it.").gameObject;
            grid.DayTutorial.SetActive(false);
            grid.CalorieTutorial = Text(grid, "CalorieTutorial", "The number on top is what you have left to eat today.").gameObject;
            grid.CalorieTutorial.SetActive(false);
            TutorialPanel tutorial = panel.AddComponent<TutorialPanel>();
            tutorial.Panel = panel.AddComponent<RectTransform>();
            tutorial.UniqueID = "GridTutorialCount";
            GameObject help = Child(grid, "Help").gameObject;
            help.AddComponent<Button>().onClick.AddListener(grid.ShowDayTutorial);
            help.AddComponent<HitHelpButtonFirstTime>().UniqueID = "GridTutorialHelp";
            Object.Destroy(toolbar.TutorialPanel.gameObject);
            toolbar.TutorialPanel = tutorial.Panel;
        }
    }

    static Component Child(Component owner, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(owner.transform);
        return child.transform;
    }

    /// <summary>
    /// The prefab's persistent listeners (a slider's On Value Changed calling a handler): each
    /// instance made from the prefab gets them as it wakes.
    /// </summary>
    static void Wire(Component prefab, System.Action<GameObject> listeners)
    {
        prefab.gameObject.AddComponent<PrefabListeners>().Add = listeners;
    }

    /// <summary>The settings row for the variable, unless the screen already holds one.</summary>
    static SetVariableButton Row(Component rows, string variable, string title, SetVariableButton.FieldType type, params string[] options)
    {
        SetVariableButton row = rows.transform.parent.GetComponentsInChildren<SetVariableButton>(true).FirstOrDefault(r => r.VariableName == variable);
        if (row != null)
        {
            return row;
        }
        row = Child(rows, variable).gameObject.AddComponent<SetVariableButton>();
        row.VariableName = variable;
        row.PopupType = type;
        row.OptionLables = options;
        row.TitleField = Text(row, "Title", title);
        row.ValueField = Text(row, "Value", string.Empty);
        return row;
    }

    /// <summary>A figure with its label as its first child.</summary>
    static Text Labelled(Component owner, string name)
    {
        Text figure = Text(owner, name, string.Empty);
        Text(figure, "Label", name);
        return figure;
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

}

/// <summary>Adds a prefab's persistent listeners to each instance as it wakes.</summary>
public class PrefabListeners : MonoBehaviour
{
    public System.Action<GameObject> Add;

    void Awake()
    {
        Add(gameObject);
    }
}
