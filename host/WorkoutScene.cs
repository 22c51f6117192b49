// What the scenes and the screen prefabs hold for the workout part: only the values the
// code reads from a scene.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BeliefEngine.HealthKit;
using UnityEngine;
using static Scenes;
using UnityEngine.UI;

public static class WorkoutScene
{
    /// <summary>A prefab was made for a serialized field: set what that prefab holds.</summary>
    public static void Prefab(Component template)
    {
        // A dialog's option labels sit on their own buttons, which Setup shows and hides.
        // The plan list keeps a header and its add button as its first two children; the plan
        // editor's grid keeps a header first.
        if (template is WorkoutSelectEditor select && select.Grid == null)
        {
            select.Grid = Child(select, "Grid").AddComponent<RectTransform>();
            Child(select.Grid, "Header");
            Child(select.Grid, "AddWorkoutButton");
        }
        if (template is WorkoutChangeEditor change && change.GridParent == null)
        {
            change.GridParent = Child(change, "GridParent").transform;
            Child(change.GridParent, "Header");
        }
        // The session's "workout complete" panel shows only once every exercise is done.
        if (template is WorkoutGrid grid && grid.WorkoutCompletePanel == null)
        {
            grid.WorkoutCompletePanel = Child(grid, "WorkoutCompletePanel");
            grid.WorkoutCompletePanel.SetActive(false);
        }
        // A logged exercise's button takes one of four colours in turn.
        if (template is PerformedExerciseButton performed && performed.colorButtons.Count == 0)
        {
            foreach (string colour in new[] { "Blue", "Green", "Orange", "Purple" })
            {
                performed.colorButtons.Add(new Sprite { name = colour });
            }
        }
        // The settings rows, each bound to its setting by name.
        if (template is WorkoutSettings settings && !settings.GetComponentsInChildren<ChangeVariableButton>(true).Any(r => r.VariableName == "currentweight"))
        {
            Row(settings, "fullname", "Your Name", ChangeVariableButton.FieldType.String);
            Row(settings, "currentweight", "Current Weight", ChangeVariableButton.FieldType.Float);
            Row(settings, "calendarformat", "Date Format", ChangeVariableButton.FieldType.Options, "mm/dd/yyyy", "dd/mm/yyyy");
            Row(settings, "barbell", "Barbell", ChangeVariableButton.FieldType.Options, "Standard (45 lbs)", "Small (25 lbs)", "None (0 lbs)");
            Row(settings, "metric", "Metric", ChangeVariableButton.FieldType.Options, "No", "Yes");
            Row(settings, "usehealthkit", "Use iOS Health", ChangeVariableButton.FieldType.Options, "No", "Yes");
        }
        // The routine list holds its routines, each with the plans it sets up.
        if (template is RoutinePicker routines && routines.GetComponentsInChildren<RoutineButton>(true).Length == 0)
        {
            RoutineButton routine = Child(routines, "Strength").AddComponent<RoutineButton>();
            routine.RoutineName = "Strength 5x5";
            routine.RoutineInstructions = "Alternate Workout A and Workout B, three days a week.";
            routine.MyWorkoutTemplates = new List<WorkoutTemplate>
            {
                Plan("Workout A", Lift("Squat", 5, 5, 5, 45), Lift("Bench Press", 5, 5, 5, 45), Lift("Barbell Row", 5, 5, 5, 65)),
                Plan("Workout B", Lift("Squat", 5, 5, 5, 45), Lift("Overhead Press", 5, 5, 5, 45), Lift("Deadlift", 5, 1, 5, 95)),
            };
            routine = Child(routines, "Cardio").AddComponent<RoutineButton>();
            routine.RoutineName = "Run Start";
            routine.RoutineInstructions = "Run three times a week; add time as it gets easier.";
            routine.MyWorkoutTemplates = new List<WorkoutTemplate>
            {
                Plan("Easy Run", new ExerciseTemplate { BaseExerciseName = "Running", Distance = 1.5f, Minutes = 20 }),
            };
        }
        // The goal window's number boxes are parts of it, and each plate row holds six plate kinds.
        if (template is ExerciseGoalWindow goals && goals.WeightIcons == null)
        {
            Parts<InlineNumericUpDown>(goals);
            goals.WeightIcons = Plates(goals, "WeightIcons");
            goals.MetricWeightIcons = Plates(goals, "MetricWeightIcons");
        }
        // A set's count cell starts blank ("?") on its button.
        if (template is SetRecorder recorder && recorder.CountLabel == null)
        {
            Recorder(recorder);
        }
        // An exercise row fades through its CanvasGroup; its cardio panel holds the distance,
        // minutes and intensity cells.
        if (template is ExerciseButton row && row.CardioPanel == null)
        {
            row.gameObject.AddComponent<CanvasGroup>();
            row.DisplayName = Text(row.gameObject, "DisplayName", "");
            row.GoalText = Text(row.gameObject, "GoalText", "");
            row.CardioPanel = Child(row, "CardioPanel").AddComponent<RectTransform>();
            row.CardioPanel.gameObject.SetActive(false);
            Recorder(Child(row.CardioPanel, "Distance").AddComponent<SetRecorder>()).Distance = true;
            Recorder(Child(row.CardioPanel, "Minutes").AddComponent<SetRecorder>()).Minutes = true;
            Recorder(Child(row.CardioPanel, "Intensity").AddComponent<SetRecorder>()).Intensity = true;
        }
    }

    /// <summary>A scene's builder has run: add or set what that scene holds.</summary>
    public static void Scene(int buildIndex)
    {
        // The workout scene holds the Health plug-in and the data types it asks for, on the toolbar.
        WorkoutToolbar toolbar = Object.FindObjectOfType<WorkoutToolbar>();
        if (toolbar != null && toolbar.GetComponent<HealthKitDataTypes>() == null)
        {
            toolbar.gameObject.AddComponent<HealthKitDataTypes>();
            toolbar.gameObject.AddComponent<HealthStore>();
        }
    }

    /// <summary>Each null field of type T holds a part of the prefab, not a prefab of its own.</summary>
    static void Parts<T>(Component owner) where T : Component
    {
        foreach (FieldInfo field in owner.GetType().GetFields())
        {
            if (field.FieldType == typeof(T) && field.GetValue(owner) == null)
            {
                field.SetValue(owner, Child(owner, field.Name).AddComponent<T>());
            }
        }
    }

    static void Row(Component owner, string variable, string title, ChangeVariableButton.FieldType type, params string[] options)
    {
        GameObject child = Child(owner, variable);
        ChangeVariableButton row = child.AddComponent<ChangeVariableButton>();
        row.VariableName = variable;
        row.PopupMessage = title;
        row.PopupType = type;
        row.OptionLables = options;
        row.TitleField = Text(child, "Title", title);
    }

    static WorkoutTemplate Plan(string name, params ExerciseTemplate[] exercises)
    {
        return new WorkoutTemplate { WorkoutName = name, ExerciseTemplates = new List<ExerciseTemplate>(exercises) };
    }

    static ExerciseTemplate Lift(string name, int increment, int sets, int reps, float weight)
    {
        return new ExerciseTemplate { BaseExerciseName = name, Increments = increment, Sets = sets, Reps = reps, Weight = weight };
    }

    static GameObject Plates(Component owner, string name)
    {
        GameObject row = Child(owner, name);
        for (int i = 0; i < 6; i++)
        {
            GameObject plate = Child(row.transform, "Plate" + i);
            for (int kind = 0; kind < 6; kind++)
            {
                Child(plate.transform, "Kind" + kind);
            }
        }
        return row;
    }

    static SetRecorder Recorder(SetRecorder recorder)
    {
        recorder.gameObject.AddComponent<Image>();
        recorder.gameObject.AddComponent<Button>();
        recorder.CountLabel = Text(recorder.gameObject, "CountLabel", "?");
        return recorder;
    }

}
