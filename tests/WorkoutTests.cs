using System.Collections.Generic;
using System.Linq;
using Parse;
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>The workout jobs W1-W20, each from the Workout product's start as a user's taps run it.</summary>
public class WorkoutTests
{
    static void Start()
    {
        AppRun.StartToMainScreen("Workout");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is WorkoutSelectEditor));
    }

    static void On<T>() where T : UIState
    {
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is T), "expected " + typeof(T).Name + ", on " + Commands.CurrentScreen?.GetType().Name);
    }

    /// <summary>The texts of the screen on top, joined.</summary>
    static string Shown()
    {
        return string.Join("\n", Commands.Texts(Commands.CurrentScreen));
    }

    /// <summary>Runs frames until the screen on top shows the text.</summary>
    static bool Shows(string text)
    {
        return AppRun.Until(() => Shown().Contains(text), 5f);
    }

    /// <summary>Answers the dialog on top with its button (1 = OK or No, 2 = Yes).</summary>
    static string Answer(int button)
    {
        On<Popup>();
        string text = Shown();
        AppRun.Run("tap Popup.ButtonPressed " + button);
        return text;
    }

    static void Name(string name)
    {
        On<StringPopup>();
        AppRun.Run("type StringPopup.TextField " + name);
        AppRun.Run("tap StringPopup.ButtonPressed 1");
    }

    /// <summary>On the plan editor: picks each exercise from the catalogue by its name.</summary>
    static void Pick(params string[] exercises)
    {
        AppRun.Run("tap WorkoutChangeEditor.AddExercise");
        if (Commands.CurrentScreen is Popup)
        {
            Assert.Contains("Selecting exercises here", Answer(1));
        }
        On<ExercisePickerWindow>();
        foreach (string name in exercises)
        {
            AppRun.Run("type ExercisePickerWindow.FilterInput " + name);
            AppRun.Run("tap ExercisePickerWindow.ChangeFilter");
            AppRun.Run("tap ExerciseSelector.TapExercise");
        }
        AppRun.Run("tap ExercisePickerWindow.SaveAndClose");
        On<WorkoutChangeEditor>();
    }

    /// <summary>Creates and saves a plan with these exercises, back on the plan list.</summary>
    static WorkoutBlueprint Plan(string name, params string[] exercises)
    {
        AppRun.Run("tap WorkoutSelectEditor.AddWorkout");
        Name(name);
        On<WorkoutChangeEditor>();
        Pick(exercises);
        AppRun.Run("tap WorkoutChangeEditor.SaveChanges");
        Assert.Contains("Your workout has been saved!", Answer(1));
        On<WorkoutSelectEditor>();
        return ExerciseDatabase.Instance.Workouts.Single(w => w.Name == name);
    }

    /// <summary>Starts a session of a bench press and running plan, on the workout grid.</summary>
    static ExerciseLog Session()
    {
        Start();
        Plan("Push Day", "Bench Press", "Running");
        return Begin();
    }

    static ExerciseLog Begin()
    {
        AppRun.Run("tap WorkoutSelectionButton.TapWorkout");
        Assert.Contains("Do you want to begin exercising with Push Day?", Answer(2));
        On<WorkoutGrid>();
        Assert.True(AppRun.Until(() => LocalUser.Instance.CurrentExerciseLog != null && Commands.Find("SetRecorder").Count == 6));
        return LocalUser.Instance.CurrentExerciseLog;
    }

    /// <summary>Taps each set cell once: the bench press's three sets, then running's three values.</summary>
    static void RecordAll()
    {
        for (int i = 1; i <= 6; i++)
        {
            AppRun.Run("tap SetRecorder#" + i + ".Tap");
        }
    }

    /// <summary>Records every set as its goal and ends the session, on the history screen.</summary>
    static ExerciseLogsWindow Finish()
    {
        RecordAll();
        AppRun.Run("tap WorkoutGrid.EndWorkout");
        On<ExerciseLogsWindow>();
        Assert.True(Shows("EST. CALORIES BURNED"));
        return AppRun.Find<ExerciseLogsWindow>();
    }

    /// <summary>Taps the settings row bound to that setting.</summary>
    static void TapRow(string variable)
    {
        int n = Commands.Find("ChangeVariableButton").FindIndex(c => ((ChangeVariableButton)c).VariableName == variable) + 1;
        Assert.True(n > 0, "no row " + variable);
        AppRun.Run("tap ChangeVariableButton#" + n + ".Tapped");
    }

    static ParseObject Account()
    {
        return ParseUser.Query.GetAsync(ParseUser.CurrentUser.ObjectId).Result;
    }

    static bool Gone(string className, string objectId)
    {
        return !ParseObject.GetQuery(className).WhereEqualTo("objectId", objectId).FindAsync().Result.Any();
    }

    static ParseObject Row(string className, string objectId)
    {
        return ParseObject.GetQuery(className).GetAsync(objectId).Result;
    }

    [Fact]
    public void W1_CreateAPlan()
    {
        Start();
        AppRun.Run("tap WorkoutSelectEditor.AddWorkout");
        Name("Push Day");
        On<WorkoutChangeEditor>();
        Assert.Contains("Push Day", Shown());
        WorkoutBlueprint plan = LocalUser.Instance.CurrentWorkout;
        Assert.True(AppRun.Until(() => plan.StoredServerID != ""));
        Assert.Equal("Push Day", Row("WorkoutBlueprint", plan.StoredServerID).Get<string>("Name"));

        // A free user keeps to one plan.
        AppRun.Run("tap WorkoutChangeEditor.BackToSelection");
        Assert.Contains("at least one Exercise", Answer(1));
        AppRun.Run("tap WorkoutToolbar.PushWorkoutSelect");
        On<WorkoutSelectEditor>();
        AppRun.Run("tap WorkoutSelectEditor.AddWorkout");
        Assert.Contains("only available with Workout Pro", Answer(1));
        Assert.Single(ExerciseDatabase.Instance.Workouts);
    }

    [Fact]
    public void W2_AddExercisesFromTheCatalogue()
    {
        Start();
        AppRun.Run("tap WorkoutSelectEditor.AddWorkout");
        Name("Push Day");
        On<WorkoutChangeEditor>();
        AppRun.Run("tap WorkoutChangeEditor.AddExercise");
        Answer(1);
        On<ExercisePickerWindow>();
        // The picker opens on the basics; a filter finds the rest.
        Assert.Contains("The Basics", Shown());
        Assert.Contains("Bench Press", Shown());
        Assert.DoesNotContain("Overhead Press", Shown());
        AppRun.Run("type ExercisePickerWindow.FilterInput press");
        AppRun.Run("tap ExercisePickerWindow.ChangeFilter");
        Assert.Equal(2, Commands.Find("ExerciseSelector").Count);
        // Saving with nothing picked keeps the picker open.
        AppRun.Run("tap ExercisePickerWindow.SaveAndClose");
        AppRun.Run("wait 1");
        Assert.IsType<ExercisePickerWindow>(Commands.CurrentScreen);
        AppRun.Run("tap ExerciseSelector#1.TapExercise");
        AppRun.Run("tap ExerciseSelector#2.TapExercise");
        AppRun.Run("tap ExercisePickerWindow.SaveAndClose");
        On<WorkoutChangeEditor>();
        Assert.True(Shows("Bench Press"));
        Assert.Contains("Overhead Press", Shown());
        Assert.Null(LocalUser.Instance.CurrentExerciseLog);
    }

    [Fact]
    public void W3_RenameAndSaveAPlan()
    {
        Start();
        AppRun.Run("tap WorkoutSelectEditor.AddWorkout");
        Name("Push Day");
        On<WorkoutChangeEditor>();
        // A plan with no exercise is not saved.
        AppRun.Run("tap WorkoutChangeEditor.SaveChanges");
        Assert.Contains("add at least one Exercise", Answer(1));
        Pick("Squat", "Deadlift");
        AppRun.Run("tap WorkoutChangeEditor.ChangeName");
        Name("Leg Day");
        AppRun.Run("tap WorkoutChangeEditor.SaveChanges");
        Assert.Contains("Your workout has been saved!", Answer(1));
        On<WorkoutSelectEditor>();
        Assert.True(Shows("Leg Day"));
        WorkoutBlueprint plan = ExerciseDatabase.Instance.Workouts.Single();
        Assert.True(AppRun.Until(() => Row("WorkoutBlueprint", plan.StoredServerID).Get<IList<object>>("ExerciseIDs").Count == 2));
        Assert.Equal("Leg Day", Row("WorkoutBlueprint", plan.StoredServerID).Get<string>("Name"));
    }

    [Fact]
    public void W4_GoalsAndAutoProgression()
    {
        Start();
        WorkoutBlueprint plan = Plan("Push Day", "Bench Press");
        AppRun.Run("tap WorkoutSelectionButton.EditWorkout");
        On<WorkoutChangeEditor>();
        Assert.True(Shows("Bench Press"));
        AppRun.Run("tap WorkoutExerciseButton.EditGoals");
        On<ExerciseGoalWindow>();
        Assert.Contains("Standard Barbell\r\n45 Lbs", Shown());
        // Plates on the bar: a pair of 45s, then a pair of 10s taken off again.
        AppRun.Run("tap ExerciseGoalWindow.OpenCalcWindow");
        AppRun.Run("tap ExerciseGoalWindow.AddWeight 90");
        AppRun.Run("tap ExerciseGoalWindow.AddWeight 20");
        Assert.Equal("155", AppRun.Find<ExerciseGoalWindow>().CalculatorWeightText.text);
        AppRun.Run("tap ExerciseGoalWindow.UndoWeight");
        Assert.Equal("135", AppRun.Find<ExerciseGoalWindow>().CalculatorWeightText.text);
        AppRun.Run("tap ExerciseGoalWindow.CloseCalcWindow");
        // Progress by reps instead of weight.
        AppRun.Run("tap ExerciseGoalWindow.ChangeIncrementType");
        Assert.Contains("more Reps per Set", Shown());
        AppRun.Run("tap ExerciseGoalWindow.RecordExercise");
        On<WorkoutChangeEditor>();
        ExerciseBlueprint bench = plan.Exercises.Single();
        Assert.True(AppRun.Until(() => Row("ExerciseBlueprint", bench.StoredServerID).Get<float>("GoalWeight") == 135f));
        ParseObject row = Row("ExerciseBlueprint", bench.StoredServerID);
        Assert.Equal("Reps", row.Get<string>("IncrementType"));
        Assert.Equal(5f, row.Get<float>("IncrementAmount"));
    }

    [Fact]
    public void W5_AddARoutine()
    {
        Start();
        AppRun.Run("tap WorkoutSelectEditor.AddRoutine");
        // Routines are for Pro members.
        Assert.Contains("only available to Pro members", Answer(1));
        On<RoutinePicker>();
        AppRun.Run("tap RoutineButton.TappedRoutine");
        Assert.Contains("only available to our pro members", Answer(1));
        Store.Approve("com.example.workout.pro");
        Assert.True(LocalUser.Instance.HasPro);
        AppRun.Run("tap RoutineButton.TappedRoutine");
        Assert.Contains("Would you like to set up this routine?", Answer(2));
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is Popup && Shown().Contains("Alternate Workout A and Workout B")));
        Answer(1);
        On<WorkoutSelectEditor>();
        Assert.True(Shows("Workout B"));
        WorkoutBlueprint b = ExerciseDatabase.Instance.Workouts.Single(w => w.Name == "Workout B");
        Assert.Equal(new[] { "Squat", "Overhead Press", "Deadlift" }, b.Exercises.Select(e => e.DisplayName));
        Assert.Equal(95f, b.Exercises[2].GoalWeight);
        Assert.True(AppRun.Until(() => b.StoredServerID != "" && Row("WorkoutBlueprint", b.StoredServerID).Get<IList<object>>("ExerciseIDs").Count == 3));
    }

    [Fact]
    public void W6_StartASession()
    {
        Start();
        AppRun.Run("tap WorkoutSelectEditor.AddWorkout");
        Name("Push Day");
        On<WorkoutChangeEditor>();
        AppRun.Run("tap WorkoutToolbar.PushWorkoutSelect");
        On<WorkoutSelectEditor>();
        // A plan with no exercise cannot start.
        AppRun.Run("tap WorkoutSelectionButton.TapWorkout");
        Assert.Contains("at least 1 Exercise before you can start", Answer(1));
        AppRun.Run("tap WorkoutSelectionButton.EditWorkout");
        On<WorkoutChangeEditor>();
        Pick("Bench Press", "Running");
        AppRun.Run("tap WorkoutChangeEditor.SaveChanges");
        Answer(1);
        On<WorkoutSelectEditor>();
        AppRun.Run("tap WorkoutSelectionButton.TapWorkout");
        Assert.Contains("Do you want to begin exercising with Push Day?", Answer(2));
        On<WorkoutGrid>();
        Assert.True(Shows("Goal: 3 Sets of 5 Reps at 45 lbs"));
        Assert.True(Shows("Goal: 1 Miles in 10 Minutes at 1 Intensity"));
        Assert.Equal(6, Shown().Split('\n').Count(t => t == "?"));
        ExerciseLog log = null;
        Assert.True(AppRun.Until(() => (log = LocalUser.Instance.CurrentExerciseLog) != null && log.StoredServerID != ""));
        Assert.True(AppRun.Until(() => Row("ExerciseLog", log.StoredServerID).Get<bool>("ExerciseLogActive")));
        Assert.Equal(2, Row("ExerciseLog", log.StoredServerID).Get<IList<object>>("InstanceIDs").Count);
    }

    [Fact]
    public void W7_RecordSetsAndCardio()
    {
        ExerciseLog log = Session();
        RecordAll();
        // One rep short on the last set: it counts down from the goal.
        AppRun.Run("tap SetRecorder#3.Tap");
        Assert.True(Shows("Running"));
        Assert.Equal(new[] { "5", "5", "4", "1", "10", "1" }, Commands.Find("SetRecorder").Select(c => ((SetRecorder)c).CountLabel.text));
        Assert.True(AppRun.Until(() => AppRun.Find<WorkoutGrid>().WorkoutCompletePanel.activeSelf));
        ExerciseButton bench = AppRun.Find<ExerciseButton>();
        Assert.Equal(bench.GoalsNotMetCheckmarkColor, bench.CheckMarkImage.color);
        ExerciseInstance benchSets = ExerciseDatabase.Instance.GetInstance(log.ExerciseInstanceIDs[0]);
        Assert.True(AppRun.Until(() => Row("ExerciseInstance", benchSets.StoredServerID).Get<IList<object>>("Reps").Count == 3));
        Assert.Equal(new object[] { "5", "5", "4" }, Row("ExerciseInstance", benchSets.StoredServerID).Get<IList<object>>("Reps"));
        ExerciseInstance running = ExerciseDatabase.Instance.GetInstance(log.ExerciseInstanceIDs[1]);
        Assert.True(AppRun.Until(() => Row("ExerciseInstance", running.StoredServerID).Get<float>("Time") == 10f));
    }

    [Fact]
    public void W8_SkipAnExercise()
    {
        ExerciseLog log = Session();
        // Skipping the wrong row, then taking it back.
        AppRun.Run("tap ExerciseButton#1.ToggleSkip");
        AppRun.Run("tap ExerciseButton#1.ToggleSkip");
        AppRun.Run("tap ExerciseButton#2.ToggleSkip");
        ExerciseButton running = (ExerciseButton)Commands.Find("ExerciseButton")[1];
        Assert.Equal(0.5f, running.GetComponent<CanvasGroup>().alpha);
        Assert.Equal(1f, AppRun.Find<ExerciseButton>().GetComponent<CanvasGroup>().alpha);
        ExerciseInstance skipped = ExerciseDatabase.Instance.GetInstance(log.ExerciseInstanceIDs[1]);
        Assert.True(AppRun.Until(() => Row("ExerciseInstance", skipped.StoredServerID).Get<bool>("Skipped")));
        Assert.False(Row("ExerciseInstance", log.ExerciseInstanceIDs.Select(ExerciseDatabase.Instance.GetInstance).First().StoredServerID).Get<bool>("Skipped"));
    }

    [Fact]
    public void W11_FinishTheWorkout()
    {
        ExerciseLog log = Session();
        // Ending early asks first.
        AppRun.Run("tap WorkoutGrid.EndWorkout");
        Assert.Contains("Are you ready to end your current workout?", Answer(1));
        On<WorkoutGrid>();
        RecordAll();
        AppRun.Run("tap WorkoutGrid.EndWorkout");
        On<ExerciseLogsWindow>();
        Assert.True(Shows("EST. CALORIES BURNED"));
        Assert.Contains("5 Reps each", Shown());
        Assert.False(log.ExerciseLogActive);
        Assert.True(AppRun.Until(() => !Row("ExerciseLog", log.StoredServerID).Get<bool>("ExerciseLogActive")));
        Assert.Equal(log.SavedCaloriesBurned, Row("ExerciseLog", log.StoredServerID).Get<int>("SavedCaloriesBurned"));
        Assert.Contains(log.SavedCaloriesBurned.ToString(), Shown());
        // Both goals were met, so both move up by their step.
        List<ExerciseBlueprint> goals = ExerciseDatabase.Instance.Workouts.Single().Exercises;
        Assert.Equal(50f, goals[0].GoalWeight);
        Assert.Equal(1.5f, goals[1].GoalDistance);
        Assert.True(AppRun.Until(() => Row("ExerciseBlueprint", goals[0].StoredServerID).Get<float>("GoalWeight") == 50f));
        Assert.Contains(Kept.Of("android"), c => c.Contains("SetNotification(") && c.Contains(", Workout Time!, Are you ready to get pumped up?,"));
    }

    [Fact]
    public void W9_AddAnExerciseMidWorkout()
    {
        ExerciseLog log = Session();
        // Nothing new to keep in the plan yet.
        AppRun.Run("tap WorkoutGrid.SaveWorkoutBlueprint");
        Assert.Contains("If you add new Exercises to this Exercise Log", Answer(1));
        AppRun.Run("tap WorkoutGrid.AddExercise");
        On<ExercisePickerWindow>();
        AppRun.Run("type ExercisePickerWindow.FilterInput squat");
        AppRun.Run("tap ExercisePickerWindow.ChangeFilter");
        AppRun.Run("tap ExerciseSelector.TapExercise");
        AppRun.Run("tap ExercisePickerWindow.SaveAndClose");
        On<WorkoutGrid>();
        Assert.True(Shows("Squat"));
        Assert.Equal(3, log.ExerciseInstanceIDs.Length);
        Assert.True(AppRun.Until(() => Row("ExerciseLog", log.StoredServerID).Get<IList<object>>("InstanceIDs").Count == 3));
        AppRun.Run("tap WorkoutGrid.SaveWorkoutBlueprint");
        Assert.Contains("Would you like to save your new Exercises to this Workout Plan?", Answer(2));
        WorkoutBlueprint plan = ExerciseDatabase.Instance.Workouts.Single();
        Assert.Contains("Squat", plan.Exercises.Select(e => e.DisplayName));
        Assert.True(AppRun.Until(() => Row("WorkoutBlueprint", plan.StoredServerID).Get<IList<object>>("ExerciseIDs").Count == 3));
    }

    [Fact]
    public void W10_ReadAnExercisesDescription()
    {
        Start();
        AppRun.Run("tap WorkoutSelectEditor.AddWorkout");
        Name("Push Day");
        AppRun.Run("tap WorkoutChangeEditor.AddExercise");
        Answer(1);
        On<ExercisePickerWindow>();
        // A short press picks the exercise rather than showing how to do it.
        AppRun.Run("tap ExerciseSelector.DisplayDescription");
        AppRun.Run("tap ExerciseSelector.VoidDescription");
        Assert.True(AppRun.Find<ExerciseSelector>().Selected);
        Assert.IsType<ExercisePickerWindow>(Commands.CurrentScreen);
        AppRun.Run("tap ExerciseSelector.DisplayDescription");
        On<ExerciseDescriptionPopup>();
        Assert.Contains("Lie on a flat bench, lower the bar to your mid chest", Shown());
        AppRun.Run("tap ExerciseSelector.VoidDescription");
        AppRun.Run("tap ExerciseDescriptionPopup.PopFromStack");
        On<ExercisePickerWindow>();
        Assert.True(AppRun.Find<ExerciseSelector>().Selected);
        // And from a session's row.
        AppRun.Run("tap ExercisePickerWindow.SaveAndClose");
        On<WorkoutChangeEditor>();
        AppRun.Run("tap WorkoutChangeEditor.SaveChanges");
        Answer(1);
        On<WorkoutSelectEditor>();
        AppRun.Run("tap WorkoutSelectionButton.TapWorkout");
        Answer(2);
        On<WorkoutGrid>();
        Assert.True(Shows("Bench Press"));
        AppRun.Run("tap ExerciseButton.ShowDescription");
        On<ExerciseDescriptionPopup>();
        Assert.Equal(new[] { "Bench Press", "Lie on a flat bench, lower the bar to your mid chest, then press it straight back up." }, Commands.Texts(Commands.CurrentScreen).Take(2));
    }

    [Fact]
    public void W12_ReviewTheHistory()
    {
        Start();
        AppRun.Run("tap WorkoutToolbar.PushDayLogReview");
        Assert.Contains("When you complete Workouts, you'll see them recorded here!", Answer(1));
        AppRun.Run("tap WorkoutToolbar.PushWorkoutSelect");
        On<WorkoutSelectEditor>();
        Plan("Push Day", "Bench Press", "Running");
        Begin();
        Finish();
        AppRun.Run("tap WorkoutToolbar.PushWorkoutSelect");
        On<WorkoutSelectEditor>();
        Begin();
        ExerciseLogsWindow history = Finish();
        Assert.Equal("Exercise Log 2", history.CurrentDayText.text);
        Assert.Contains("3 Sets", Shown());
        Assert.Contains("Weight: 50 Lbs", Shown());
        Assert.Contains("1.5 Miles", Shown());
        // Paging stops at the first log.
        AppRun.Run("tap ExerciseLogsWindow.PreviousLog");
        AppRun.Run("tap ExerciseLogsWindow.PreviousLog");
        Assert.Equal("Exercise Log 1", history.CurrentDayText.text);
        Assert.True(Shows("Weight: 45 Lbs"));
        AppRun.Run("tap ExerciseLogsWindow.NextLog");
        Assert.Equal("Exercise Log 2", history.CurrentDayText.text);
    }

    [Fact]
    public void W13_FixALoggedResult()
    {
        ExerciseLog log = Session();
        Finish();
        AppRun.Run("tap PerformedExerciseButton.EditMyExerciseInstance");
        On<EditExerciseInstancePopup>();
        EditExerciseInstancePopup edit = AppRun.Find<EditExerciseInstancePopup>();
        Assert.Equal("Bench Press", edit.DisplayName.text);
        for (int i = 0; i < 5; i++)
        {
            AppRun.Run("tap EditExerciseInstancePopup.Increase Weight");
        }
        // Sets go down to one and no further.
        for (int i = 0; i < 3; i++)
        {
            AppRun.Run("tap EditExerciseInstancePopup.Decrease TotalSets");
        }
        Assert.Equal("1", edit.Reps_SetsText.text);
        AppRun.Run("tap EditExerciseInstancePopup.Increase TotalSets");
        AppRun.Run("tap EditExerciseInstancePopup.Decrease BaseRep");
        Assert.Equal(new[] { "4", "4" }, Commands.Find("RepButton").Select(c => ((RepButton)c).RepText.text));
        Assert.Equal("50.0", edit.Reps_WeightText.text);
        AppRun.Run("tap EditExerciseInstancePopup.Save");
        On<ExerciseLogsWindow>();
        Assert.True(Shows("Weight: 50 Lbs"));
        Assert.Contains("4 Reps each", Shown());
        ExerciseInstance bench = ExerciseDatabase.Instance.GetInstance(log.ExerciseInstanceIDs[0]);
        Assert.True(AppRun.Until(() => Row("ExerciseInstance", bench.StoredServerID).Get<float>("Weight") == 50f));
        Assert.Equal(new object[] { "4", "4" }, Row("ExerciseInstance", bench.StoredServerID).Get<IList<object>>("Reps"));
    }

    [Fact]
    public void W14_DeleteFromALogOrAWholeLog()
    {
        ExerciseLog log = Session();
        Finish();
        ExerciseInstance running = ExerciseDatabase.Instance.GetInstance(log.ExerciseInstanceIDs[1]);
        string runningRow = running.StoredServerID;
        AppRun.Run("tap PerformedExerciseButton#2.Delete");
        Assert.True(AppRun.Until(() => !Shown().Contains("Running")));
        Assert.Single(log.ExerciseInstanceIDs);
        Assert.True(AppRun.Until(() => Gone("ExerciseInstance", runningRow)));
        Assert.True(AppRun.Until(() => Row("ExerciseLog", log.StoredServerID).Get<IList<object>>("InstanceIDs").Count == 1));
        string benchRow = ExerciseDatabase.Instance.GetInstance(log.ExerciseInstanceIDs[0]).StoredServerID;
        string logRow = log.StoredServerID;
        AppRun.Run("tap ExerciseLogsWindow.DeleteExerciseLog");
        Assert.Contains("When you complete Workouts", Answer(1));
        On<ExerciseLogsWindow>();
        Assert.True(AppRun.Until(() => Gone("ExerciseLog", logRow) && Gone("ExerciseInstance", benchRow)));
        Assert.Equal(0, ExerciseLogManager.Instance.GetLogCount());
        // With nothing left, deleting again does nothing.
        AppRun.Run("tap ExerciseLogsWindow.DeleteExerciseLog");
        Assert.IsType<ExerciseLogsWindow>(Commands.CurrentScreen);
        Assert.False(AppRun.Find<ExerciseLogsWindow>().EditLogButton.interactable);
    }

    [Fact]
    public void W15_EditALogsDateWeightNoteAndSelfie()
    {
        ExerciseLog log = Session();
        ExerciseLogsWindow history = Finish();
        AppRun.Run("tap ExerciseLogsWindow.EditDate");
        AppRun.Run("give 2026-12-10 08:30");
        Assert.Equal(new System.DateTime(2026, 12, 10), log.StartExerciseDate.Date);
        Assert.Equal(DisplayDateTime.DateToCalendarFormat(log.StartExerciseDate, true, true), history.CurrentDateText.text);
        // A cancelled weight changes nothing; a typed one is kept for the log and the user.
        AppRun.Run("tap ExerciseLogsWindow.EditWeight");
        On<NumericPopup>();
        AppRun.Run("tap NumericPopup.Cancel");
        Assert.Equal(0f, log.CurrentWeight);
        AppRun.Run("tap ExerciseLogsWindow.EditWeight");
        On<NumericPopup>();
        Assert.Contains("Record your weight", Shown());
        AppRun.Run("tap NumericPopup.AcceptKeyboardInput");
        AppRun.Run("give 182.5");
        AppRun.Run("wait 0.1");
        AppRun.Run("tap NumericPopup.ButtonPressed 1");
        Assert.Equal(182.5f, log.CurrentWeight);
        Assert.Equal(182.5f, LocalUser.Instance.CurrentWeightInLbs);
        AppRun.Run("tap ExerciseLogsWindow.EditNote");
        On<NotesPopup>();
        AppRun.Run("type NotesPopup.NotesField Felt strong today");
        AppRun.Run("tap NotesPopup.Save");
        On<ExerciseLogsWindow>();
        Assert.True(AppRun.Until(() => Row("ExerciseLog", log.StoredServerID).Get<string>("Notes") == "Felt strong today"));
        ParseObject row = Row("ExerciseLog", log.StoredServerID);
        Assert.Equal(182.5f, row.Get<float>("CurrentWeight"));
        Assert.Equal(new System.DateTime(2026, 12, 10), row.Get<System.DateTime>("StartExerciseDate").ToLocalTime().Date);

        // The selfie: nothing to save before a picture is taken; then one from the gallery.
        string picture = System.IO.Path.Combine(AppRun.DataFolder, "me.png");
        System.IO.File.WriteAllBytes(picture, new Texture2D(1500, 2000).EncodeToPNG());
        AppRun.Run("tap ExerciseLogsWindow.EditSelfie");
        On<Popup>();
        Assert.Contains("Welcome to the selfie window!", Answer(1));
        Assert.Contains("How would you like to take your selfie?", Answer(1));
        AppRun.Run("tap WorkoutSelfieWindow.SaveToDevice");
        Assert.Contains("Please take a picture in order to save your selfie.", Answer(1));
        AppRun.Run("tap WorkoutSelfieWindow.RetakeImage");
        Assert.Contains("Load from Gallery", Answer(2));
        Assert.True(AppRun.Until(() => Kept.Of("ask").Contains("picture file")));
        AppRun.Run("give " + picture);
        Assert.True(AppRun.Until(() => log.HasSelfie && !log.Dirty));
        AppRun.Run("tap WorkoutSelfieWindow.ApproveImage");
        On<ExerciseLogsWindow>();
        Assert.Equal(750, log.SelfieImage.width);
        Assert.True(AppRun.Until(() => Row("ExerciseLog", log.StoredServerID).Get<ParseFile>("Selfie") != null));
    }

    [Fact]
    public void W16_UseHealthCalories()
    {
        Session();
        ExerciseLogsWindow history = Finish();
        string estimate = history.CalorieTotalText.text;
        // The first read asks for access only.
        AppRun.Run("tap ExerciseLogsWindow.ReadHealthKitCalorieData");
        Assert.Empty(Kept.Of("ask").Where(a => a.StartsWith("health samples")));
        // A day with no Health samples keeps the estimate.
        AppRun.Run("tap ExerciseLogsWindow.ReadHealthKitCalorieData");
        Assert.Contains(Kept.Of("ask"), a => a.StartsWith("health samples HKQuantityTypeIdentifierActiveEnergyBurned " + System.DateTime.Today.ToString("yyyy-MM-dd") + " 00:00"));
        AppRun.Run("give");
        Assert.Equal("EST. CALORIES BURNED", history.CalorieSummaryText.text);
        Assert.Equal(estimate, history.CalorieTotalText.text);
        AppRun.Run("tap ExerciseLogsWindow.ReadHealthKitCalorieData");
        AppRun.Run("give 250.7 310.5");
        Assert.Equal("CALORIES BURNED TODAY", history.CalorieSummaryText.text);
        Assert.Equal("(using iOS Health)", history.CalorieHealthKitText.text);
        Assert.Equal("560", history.CalorieTotalText.text);
    }

    [Fact]
    public void W17_ProgressReports()
    {
        Start();
        Plan("Push Day", "Bench Press", "Running");
        Begin();
        Finish();
        // One session is not yet progress.
        AppRun.Run("tap WorkoutToolbar.PushProgressReport");
        On<ExerciseStats>();
        Assert.True(AppRun.Until(() => AppRun.Find<ExerciseStats>().NoDataPanel.activeSelf));
        AppRun.Run("tap WorkoutToolbar.PushWorkoutSelect");
        On<WorkoutSelectEditor>();
        Begin();
        Finish();
        Kept.Reset();
        AppRun.Run("tap WorkoutToolbar.PushProgressReport");
        On<ExerciseStats>();
        Assert.True(Shows("BEST WEIGHT"));
        Assert.False(AppRun.Find<ExerciseStats>().NoDataPanel.activeSelf);
        List<ExerciseReport> reports = Commands.Find("ExerciseReport").Cast<ExerciseReport>().ToList();
        Assert.Equal(new[] { "Bench Press", "Running" }, reports.Select(r => r.TitleText.text));
        Assert.Equal(new[] { "BEST WEIGHT", "50.0", "LATEST WEIGHT", "50.0", "3 Sets x 5 Reps" },
            new[] { reports[0].StartPointTitle.text, reports[0].StartPointGraph.text, reports[0].EndPointTitle.text, reports[0].EndPointGraph.text, reports[0].EndPointSets.text });
        Assert.Equal("BEST DISTANCE", reports[1].EndPointTitle.text);
        Assert.Equal("1.5", reports[1].EndPointGraph.text);
        Assert.True(AppRun.Until(() => Kept.Of("graph").Any(g => g.Contains("series 1: (1,45) (2,50);"))));
        Assert.Contains(Kept.Of("graph"), g => g.Contains("series 1: (1,1) (2,1.5);") && g.Contains("y axis \"Distance\""));
    }

    [Fact]
    public void W18_DeleteAPlanAllLogsOrAllPlans()
    {
        ExerciseLog log = Session();
        Finish();
        AppRun.Run("tap WorkoutToolbar.PushWorkoutSelect");
        On<WorkoutSelectEditor>();
        WorkoutBlueprint plan = ExerciseDatabase.Instance.Workouts.Single();
        string planRow = plan.StoredServerID;
        string benchRow = plan.Exercises[0].StoredServerID;
        // "No" keeps the plan.
        AppRun.Run("tap WorkoutSelectionButton.Delete");
        Assert.Contains("Delete Push Day?", Answer(1));
        Assert.Single(ExerciseDatabase.Instance.Workouts);
        AppRun.Run("tap WorkoutSelectionButton.Delete");
        Answer(2);
        Assert.Empty(ExerciseDatabase.Instance.Workouts);
        Assert.True(AppRun.Until(() => !Shown().Contains("Push Day")));
        Assert.True(AppRun.Until(() => Gone("WorkoutBlueprint", planRow) && Gone("ExerciseBlueprint", benchRow)));

        // All logs.
        string logRow = log.StoredServerID;
        AppRun.Run("tap WorkoutToolbar.PushMainMenu");
        On<WorkoutMainMenu>();
        AppRun.Run("tap WorkoutMainMenu.TappedDeleteAllLogs");
        Assert.Contains("Once deleted, these exercise records cannot be recovered.", Answer(2));
        Assert.Equal(0, ExerciseLogManager.Instance.GetLogCount());
        Assert.Empty(ExerciseDatabase.Instance.ExerciseInstances);
        Assert.True(AppRun.Until(() => Gone("ExerciseLog", logRow)));
        Assert.False(System.IO.Directory.EnumerateFiles(System.IO.Path.Combine(Application.persistentDataPath, "ExerciseLog")).Any());

        // All plans.
        AppRun.Run("tap WorkoutToolbar.PushWorkoutSelect");
        On<WorkoutSelectEditor>();
        plan = Plan("Leg Day", "Squat");
        planRow = plan.StoredServerID;
        AppRun.Run("tap WorkoutToolbar.PushMainMenu");
        On<WorkoutMainMenu>();
        AppRun.Run("tap WorkoutMainMenu.TappedDeleteAllWorkoutsAndBlueprints");
        Assert.Contains("Once deleted, these Workouts cannot be recovered.", Answer(2));
        Assert.Empty(ExerciseDatabase.Instance.Workouts);
        Assert.True(AppRun.Until(() => Gone("WorkoutBlueprint", planRow)));
    }

    [Fact]
    public void W19_Settings()
    {
        Start();
        AppRun.Run("tap WorkoutToolbar.PushMainMenu");
        AppRun.Run("tap WorkoutMainMenu.TappedSettings");
        On<WorkoutSettings>();
        TapRow("fullname");
        Name("Sam Lee");
        TapRow("currentweight");
        On<NumericPopup>();
        AppRun.Run("tap NumericPopup.AcceptKeyboardInput");
        AppRun.Run("give 180");
        AppRun.Run("wait 0.1");
        AppRun.Run("tap NumericPopup.ButtonPressed 1");
        TapRow("barbell");
        Assert.Contains("Small (25 lbs)", Answer(2));
        TapRow("calendarformat");
        On<WorkoutSettings>();
        Assert.Equal("Sam Lee", LocalUser.Instance.FullName);
        Assert.Equal(180f, LocalUser.Instance.CurrentWeightInLbs);
        Assert.Equal("Small (25 lbs)", LocalUser.Instance.BarbellType);
        Assert.Equal("dd/mm/yyyy", LocalUser.Instance.CalendarFormat);
        // Metric shows the weight in kilograms.
        TapRow("metric");
        Assert.True(LocalUser.Instance.UsesMetric);
        Assert.Contains("81.65 KG", Shown());
        Assert.Equal("Small (10 KG)", LocalUser.Instance.BarbellType);
        // iOS Health is for Pro users.
        TapRow("usehealthkit");
        Assert.Contains("only available to Pro users", Answer(1));
        Assert.False(LocalUser.Instance.UseHealthKit);
        Assert.True(AppRun.Until(() => Account().Get<string>("FullName") == "Sam Lee" && Account().Get<bool>("UsesMetric")));
        Assert.Equal(180f, Account().Get<float>("CurrentWeightInLbs"));
    }

    [Fact]
    public void W20_MenuSupportTutorialAndUpgrade()
    {
        Start();
        AppRun.Run("tap WorkoutToolbar.PushMainMenu");
        On<WorkoutMainMenu>();
        Assert.Equal(UIManager.Version, AppRun.Find<WorkoutMainMenu>().VersionText.text);
        Assert.False(AppRun.Find<WorkoutMainMenu>().SwitchAppsButton.gameObject.activeSelf);
        AppRun.Run("tap WorkoutMainMenu.TappedCustomerSupport");
        On<WorkoutCustomerSupport>();
        // Back closes the description before it leaves the screen.
        AppRun.Run("tap WorkoutCustomerSupport.TappedLearnWorkouts");
        WorkoutCustomerSupport support = AppRun.Find<WorkoutCustomerSupport>();
        Assert.True(support.WorkoutDescription.gameObject.activeSelf);
        AppRun.Run("tap WorkoutCustomerSupport.TappedBack");
        Assert.False(support.WorkoutDescription.gameObject.activeSelf);
        Assert.IsType<WorkoutCustomerSupport>(Commands.CurrentScreen);
        AppRun.Run("tap WorkoutCustomerSupport.TappedTutorial");
        On<IntroTutorial>();
        Assert.Equal(1100, Commands.CurrentScreen.GetComponent<Canvas>().sortingOrder);
        AppRun.Run("tap IntroTutorial.Close");
        On<WorkoutCustomerSupport>();
        AppRun.Run("tap WorkoutCustomerSupport.TappedBack");
        On<WorkoutMainMenu>();

        AppRun.Run("tap WorkoutToolbar.PushUpgradeScreen");
        On<WorkoutUpgrade>();
        WorkoutToolbar toolbar = WorkoutToolbar.Instance;
        Assert.True(toolbar.NoProToolbarParent.gameObject.activeSelf);
        AppRun.Run("tap WorkoutUpgrade.MakePurchase");
        Assert.Equal("Making purchase...", Commands.CurrentScreen.LoadingMessage);
        Store.Approve("com.example.workout.pro");
        Assert.Contains("Welcome to Pro Workouts!", Answer(1));
        On<WorkoutSelectEditor>();
        Assert.True(toolbar.ProToolbarParent.gameObject.activeSelf);
        Assert.False(toolbar.NoProToolbarParent.gameObject.activeSelf);
    }

    [Fact]
    public void W6_StartASessionInsideADietApp()
    {
        AppRun.StartToMainScreen("Keto");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is CalculatorWindow || Commands.CurrentScreen is SettingsMenu));
        // Workout Pro comes with the account; the diet app's menu then opens scene 3 as MainMenu does.
        LocalUser.Instance.HasWorkoutPro = true;
        UnityEngine.SceneManagement.SceneManager.LoadScene(3);
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is WorkoutSelectEditor));
        Plan("Push Day", "Bench Press", "Running");
        Begin();
        Assert.True(Shows("Goal: 3 Sets of 5 Reps at 45 lbs"));
        ExerciseLogsWindow history = Finish();
        Assert.Equal("Exercise Log 1", history.CurrentDayText.text);
    }
}
