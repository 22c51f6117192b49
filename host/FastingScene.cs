// What the scenes and the screen prefabs hold for the fasting part: only the values the
// code reads from a scene.
using UnityEngine;
using static Scenes;
using UnityEngine.UI;

public static class FastingScene
{
    /// <summary>A prefab was made for a serialized field: set what that prefab holds.</summary>
    public static void Prefab(Component template)
    {
        // A dialog's option labels sit on their buttons: Popup.Setup hides a button through the label's parent.
        // The screens whose number popups hand back a value stay shown under them, so that the
        // answer's coroutines (saving, moving on) can run on them.
        if (template is SelectScreen || template is CustomTimeScreen || template is FastScreen || template is LogsScreen)
        {
            ((UIState)template).HideWhenSupressed = false;
        }
        // The favourites row: child 0 is the favourites mark, then ten slots, each a button image
        // (child 0), the "Last Attempted" line (child 1) and the hours (child 2).
        if (template is SelectScreen select)
        {
            select.SavedFastButtons = Rect(Child(select, "SavedFastButtons"));
            Child(select.SavedFastButtons, "Mark").AddComponent<Image>();
            for (int i = 0; i < 10; i++)
            {
                GameObject slot = Child(select.SavedFastButtons, "Slot" + i);
                slot.AddComponent<Image>();
                GameObject star = Child(slot.transform, "Star");
                star.AddComponent<Image>();
                star.AddComponent<Button>().enabled = false;
                Text(slot.transform, "Sub", string.Empty);
                Text(slot.transform, "Hours", string.Empty);
            }
        }
        if (template is FastScreen fast)
        {
            fast.SaveIcon = SaveIcon(fast);
        }
        // The summary: the records panel, the last six fasts' bars and their dates.
        if (template is GoalScreen goal)
        {
            goal.RecordsParent = Child(goal, "Records").AddComponent<DisplayFastConstants>();
            goal.RecordsParent.AverageText = Text(goal.RecordsParent, "Average", string.Empty);
            goal.RecordsParent.TotalText = Text(goal.RecordsParent, "Total", string.Empty);
            goal.BarGraphParent = Grapher(goal, "Bars", 6);
            goal.BarDatesParent = Rect(Child(goal, "BarDates"));
            for (int i = 0; i < 6; i++)
            {
                Text(goal.BarDatesParent, "Date" + i, string.Empty);
            }
        }
        // The before/after pair: each photo keeps its shape through an AspectRatioFitter, each
        // caption starts as "Before"/"After"; the picture saved is the render window's area.
        if (template is ComparisonScreen comparison)
        {
            comparison.LeftImage = Photo(comparison, "LeftImage");
            comparison.RightImage = Photo(comparison, "RightImage");
            comparison.SaveIcon = SaveIcon(comparison);
            comparison.LeftText = Text(comparison, "LeftText", "Before");
            comparison.RightText = Text(comparison, "RightText", "After");
            comparison.RenderWindow = Rect(Child(comparison, "RenderWindow"));
            comparison.RenderWindow.sizeDelta = new Vector2(750f, 1000f);
        }
        // The settings rows, and the account panel with its e-mail and password rows.
        if (template is FastingSettings settings)
        {
            foreach (string row in SettingsRows)
            {
                string[] parts = row.Split(':');
                Row(settings, parts[0], (ChangeVariableButton.FieldType)System.Enum.Parse(typeof(ChangeVariableButton.FieldType), parts[1]), parts.Length > 2 ? parts[2].Split('|') : new string[0]);
            }
            // The nutrition-profile row, which Start hides or shows by product.
            settings.SettingsProfileObjects.Add(Rect(Text(settings, "Profiles", "Nutrition Profiles").gameObject));
            // The account panel, where AccountScene has not put the product's own (scene 2 of a diet app).
            if (template.GetComponentsInChildren<FastingAccountHandler>(true).Length == 0)
            {
                GameObject account = Child(settings, "Account");
                account.AddComponent<FastingAccountHandler>();
                Row(account.transform, "username", ChangeVariableButton.FieldType.String, new string[0]);
                Row(account.transform, "password", ChangeVariableButton.FieldType.String, new string[0]).IsPassword = true;
            }
        }
        // The history: two bars (the average, this fast) in each graph.
        if (template is LogsScreen logs)
        {
            logs.BarsFastTime = Grapher(logs, "BarsFastTime", 2);
            logs.BarsWater = Grapher(logs, "BarsWater", 2);
            logs.BarsSalt = Grapher(logs, "BarsSalt", 2);
        }
    }

    /// <summary>The settings rows: variable name, kind and, for a choice, its options.</summary>
    static readonly string[] SettingsRows =
    {
        "metric:Options:Yes|No", "fullname:String", "gender:Options:Male|Female", "age:Int",
        "minimumweighttime:Int", "remindertime:Int", "daylightsavings:Options:Auto|+1 Hour|-1 Hour",
        "height:Float", "weight:Float", "goalweight:Float", "twelvehourclock:Options:Yes|No",
        "timerformat:Options:Counting Down|Counting Up", "calendarformat:Options:mm/dd/yyyy|dd/mm/yyyy",
    };

    static ChangeVariableButton Row(Component owner, string variable, ChangeVariableButton.FieldType type, string[] options)
    {
        ChangeVariableButton row = Child(owner, variable).AddComponent<ChangeVariableButton>();
        row.VariableName = variable;
        row.PopupType = type;
        row.OptionLables = options;
        return row;
    }

    /// <summary>A scene's builder has run: add or set what that scene holds.</summary>
    public static void Scene(int buildIndex)
    {
    }

    /// <summary>A bar graph: its bars, each with its value label, and the top mark beside them.</summary>
    static MultiBarGrapher Grapher(Component owner, string name, int bars)
    {
        GameObject graph = Child(owner, name);
        for (int i = 0; i < bars; i++)
        {
            Text(Child(graph.transform, "Bar" + i), "Value", string.Empty);
        }
        MultiBarGrapher grapher = graph.AddComponent<MultiBarGrapher>();
        grapher.HighestPoint = Rect(Child(owner, name + "Top"));
        return grapher;
    }

    static RawImage Photo(Component owner, string name)
    {
        GameObject photo = Child(owner, name);
        photo.AddComponent<AspectRatioFitter>();
        return photo.AddComponent<RawImage>();
    }

    static SaveIconBehavior SaveIcon(Component owner)
    {
        GameObject icon = Child(owner, "SaveIcon");
        icon.AddComponent<Image>();
        return icon.AddComponent<SaveIconBehavior>();
    }

    static RectTransform Rect(GameObject go)
    {
        return (RectTransform)go.transform;
    }

}
