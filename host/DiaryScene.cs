// What the scenes and the screen prefabs hold for the food diary: only the values the
// code reads from a scene.
using System.Linq;
using UnityEngine;
using static Scenes;
using UnityEngine.UI;

public static class DiaryScene
{
    /// <summary>A prefab was made for a serialized field: set what that prefab holds.</summary>
    public static void Prefab(Component template)
    {
        if (template is CalculatorWindow calculator)
        {
            Calculator(calculator);
        }
        else if (template is FoodButton button)
        {
            // A grid cell can be held as well as tapped.
            button.gameObject.AddComponent<HoldButton>();
            Preview(button);
        }
        else if (template is SettingsMenu settings)
        {
            YesNoRow(settings, "onetouch", "One-Touch Eating");
            YesNoRow(settings, "healthkit", "Use iOS Health");
            YesNoRow(settings, "importworkout", "Import Workout Calories");
        }
        else if (template is MainMenu menu && menu.SwitchToFastButton == null)
        {
            // The labels of the buttons that switch to the fasting and workout parts.
            menu.SwitchToFastButton = Text(Add<Button>(menu, "SwitchToFastButton"), "Label", "Fasting").transform.parent as RectTransform;
            menu.SwitchToWorkoutButton = Text(Add<Button>(menu, "SwitchToWorkoutButton"), "Label", "Workout").transform.parent as RectTransform;
        }
        else if (template is FoodLogWindow log)
        {
            // The summary line is a format string; the grid's first child is the create-meal
            // button, followed by the four meal sections, which start expanded.
            log.SummaryText = Text(log, "SummaryText", "{0} Calories  •  {1} Net Carbs  •  {2} Fat  •  {3} Protein");
            log.FoodGrid = Add<RectTransform>(log, "FoodGrid");
            Add<Button>(log.FoodGrid, "CreateMealButton");
            log.BreakfastInfoText = Header(log.FoodGrid, "Breakfast");
            log.LunchInfoText = Header(log.FoodGrid, "Lunch");
            log.SnackInfoText = Header(log.FoodGrid, "Snack");
            log.DinnerInfoText = Header(log.FoodGrid, "Dinner");
            log.BreakfastHeader = log.BreakfastInfoText.transform.parent.gameObject;
            log.LunchHeader = log.LunchInfoText.transform.parent.gameObject;
            log.SnackHeader = log.SnackInfoText.transform.parent.gameObject;
            log.DinnerHeader = log.DinnerInfoText.transform.parent.gameObject;
            log.FastedMessage = Text(log, "FastedMessage", string.Empty).gameObject;
        }
    }

    /// <summary>A scene's builder has run: add or set what that scene holds.</summary>
    public static void Scene(int buildIndex)
    {
        if (buildIndex == 0)
        {
            // The built-in foods bundled under Resources/Foods, read while the disk holds none.
            FoodDatabase.Instance.DefaultResourcesFolder = "Foods";
            // The Health app plug-in, read for the day's active energy.
            FoodDatabase.Instance.gameObject.AddComponent<BeliefEngine.HealthKit.HealthStore>();
        }
    }

    /// <summary>
    /// The calculator's food grid in its scroll view, with the quick-add cells first; the portion
    /// picker under the grid; and the category filter buttons.
    /// </summary>
    static void Calculator(CalculatorWindow calculator)
    {
        calculator.GridScrollRect = Add<ScrollRect>(calculator, "GridScrollRect");
        calculator.GridScrollRect.gameObject.AddComponent<ScrollRectEnsureVisible>();
        calculator.FoodGrid = Add<GridLayoutGroup>(calculator.GridScrollRect, "FoodGrid");
        calculator.GridScrollRect.content = (RectTransform)calculator.FoodGrid.transform;
        // A quick cell's calories are per unit: 4 a gram of carbs or protein, 9 a gram of fat.
        QuickCell(calculator, "quickwater", "Water", "cup", 0, 0f, 0f, 0f);
        QuickCell(calculator, "quickcarbs", "Quick Add Carbs", "g", 4, 1f, 0f, 0f);
        QuickCell(calculator, "quickfat", "Quick Add Fat", "g", 9, 0f, 1f, 0f);
        QuickCell(calculator, "quickprotein", "Quick Add Protein", "g", 4, 0f, 0f, 1f);

        calculator.PortionPanel = Add<PortionPanel>(calculator, "PortionPanel");
        calculator.PortionPanel.PortionTracker = Add<InlineNumericUpDown>(calculator.PortionPanel, "PortionTracker");

        calculator.CategoryPanel = Add<RectTransform>(calculator, "CategoryPanel");
        foreach (string category in new[] { "Protein", "Dairy", "Vegetables", "Fruit", "Nuts", "Drinks", "Grains", "custom", "favorites" })
        {
            FilterButton filter = Add<FilterButton>(calculator.CategoryPanel, "Filter" + category);
            filter.m_filter = category;
            Text(filter, "Label", category == "custom" ? "My Foods" : category);
        }
    }

    static void QuickCell(CalculatorWindow calculator, string id, string name, string unit, int calories, float carbs, float fat, float protein)
    {
        FoodButton cell = Add<FoodButton>(calculator.FoodGrid, name);
        cell.ID = id;
        cell.DisplayName = Text(cell, "DisplayName", name);
        cell.PortionSize = 1f;
        cell.PortionInfo = unit;
        cell.Calories = calories;
        cell.Carbs = carbs;
        cell.Fat = fat;
        cell.Protein = protein;
        Preview(cell);
    }

    /// <summary>A grid cell's preview, closed until the cell is tapped: texts, meal button and star.</summary>
    static void Preview(FoodButton button)
    {
        button.PreviewPanel = Add<RectTransform>(button, "PreviewPanel");
        button.PreviewPanel.gameObject.SetActive(false);
        button.PreviewTitle = Text(button.PreviewPanel, "PreviewTitle", string.Empty);
        button.NutritionText = Text(button.PreviewPanel, "NutritionText", string.Empty);
        button.AmountText = Text(button.PreviewPanel, "AmountText", string.Empty);
        button.MealButtonText = Text(Add<Button>(button.PreviewPanel, "MealButton"), "Label", string.Empty);
        button.FavoriteStar = Add<Image>(button.PreviewPanel, "FavoriteStar");
    }

    /// <summary>A meal section's header: its title, totals and expand sign. Returns the totals text.</summary>
    static Text Header(Component grid, string meal)
    {
        Expandable header = Add<Expandable>(grid, meal + "Header");
        header.StartExpanded = true;
        Text(header, "Title", meal);
        return Text(header, "InfoText", string.Empty);
    }

    /// <summary>A settings row that toggles Yes and No, unless the menu holds one for the variable.</summary>
    static void YesNoRow(SettingsMenu settings, string variable, string title)
    {
        if (settings.GetComponentsInChildren<SetVariableButton>(true).Any(row => row.VariableName == variable))
        {
            return;
        }
        SetVariableButton row = Add<SetVariableButton>(settings, variable + "Row");
        row.VariableName = variable;
        row.TitleField = Text(row, "Title", title);
        row.PopupType = SetVariableButton.FieldType.Options;
        row.OptionLables = new[] { "Yes", "No" };
    }

    /// <summary>A child of a screen or prefab with one component.</summary>
    static T Add<T>(Component owner, string name) where T : Component
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(owner.transform);
        return child.AddComponent<T>();
    }

}
