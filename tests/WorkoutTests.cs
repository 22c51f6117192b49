/*
 * Runs each workout job end to end through scripted taps on named handlers, typed text and given
 * values, then checks both the visible texts and the Parse rows the app syncs. Small helpers build
 * the steps: Start opens the workout product on the plan list, Plan creates and saves a plan,
 * Session makes a Bench Press and Running plan and begins it, and Finish records every cell and
 * ends on the history screen. State is read through the ExerciseDatabase, LocalUser and
 * ExerciseLogManager instances. Server checks go through Row, Count and Gone inside Until, since
 * the app syncs only after the local change.
 */
using System.Collections.Generic;
using System.Linq;
using Parse;
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>The workout jobs W1-W20, each run from the start as a user's taps would run it.</summary>
public class WorkoutTests
{
    static ExerciseDatabase Db => ExerciseDatabase.Instance;
    /// <summary>
    /// Tap hands back what AppRun.Run returns for the tap; W11 compares that with an empty string.
    /// </summary>
    static string Tap(string handler) => AppRun.Run("tap " + handler);
    static void Type(string field, string text) => AppRun.Run("type " + field + " " + text);
    static void Until(System.Func<bool> condition) => Assert.True(AppRun.Until(condition));
    static void On<T>() where T : UIState => Until(() => Commands.CurrentScreen is T);
    static string Shown() => string.Join("\n", Commands.Texts(Commands.CurrentScreen));
    /// <summary>
    /// Shows waits up to five seconds for the text to appear in the current screen's joined texts
    /// and names that text in the failure message.
    /// </summary>
    static void Shows(string text) => Assert.True(AppRun.Until(() => Shown().Contains(text), 5f), text);
    static ParseObject Row(string className, string id) => ParseObject.GetQuery(className).GetAsync(id).Result;
    /// <summary>
    /// Count reads the length of a list field on the server row, such as a plan's ExerciseIDs or a
    /// log's InstanceIDs.
    /// </summary>
    static int Count(string className, string id, string key) => Row(className, id).Get<IList<object>>(key).Count;
    /// <summary>
    /// Gone queries by objectId instead of fetching, so a deleted row yields an empty result that
    /// Any turns into true.
    /// </summary>
    static bool Gone(string className, string id) => !ParseObject.GetQuery(className).WhereEqualTo("objectId", id).FindAsync().Result.Any();

    static void Start()
    {
        AppRun.StartToMainScreen("Workout");
        On<WorkoutSelectEditor>();
    }

    static void Plans()
    {
        Tap("WorkoutToolbar.PushWorkoutSelect");
        On<WorkoutSelectEditor>();
    }

    /// <summary>
    /// AddWorkout opens a name prompt, which Name answers.
    /// </summary>
    static void NewPlan(string name)
    {
        Tap("WorkoutSelectEditor.AddWorkout");
        Name(name);
    }

    /// <summary>Answers the dialog on top (1 = OK or No, 2 = Yes); returns its texts.</summary>
    static string Answer(int button)
    {
        On<Popup>();
        // The texts are read before the tap, while the dialog is still the current screen.
        string text = Shown();
        Tap("Popup.ButtonPressed " + button);
        return text;
    }

    static void Name(string name)
    {
        On<StringPopup>();
        Type("StringPopup.TextField", name);
        // Button 1 accepts the typed name.
        Tap("StringPopup.ButtonPressed 1");
    }

    static void Number(string value)
    {
        On<NumericPopup>();
        // The popup is switched to keyboard input, the value is given, and only after a tenth of a
        // second is OK pressed.
        Tap("NumericPopup.AcceptKeyboardInput");
        AppRun.Run("give " + value);
        AppRun.Run("wait 0.1");
        Tap("NumericPopup.ButtonPressed 1");
    }

    static void Pick(params string[] exercises)
    {
        Tap("WorkoutChangeEditor.AddExercise");
        // A dialog may come up before the picker, as W2 shows on a new plan; it is dismissed with
        // button 1 when present.
        if (Commands.CurrentScreen is Popup)
        {
            Answer(1);
        }
        On<ExercisePickerWindow>();
        foreach (string name in exercises)
        {
            // Each name is filtered for before its selector is tapped, so exercises join in the
            // order given: Session's plan has Bench Press at index 0 and Running at 1.
            Type("ExercisePickerWindow.FilterInput", name);
            Tap("ExercisePickerWindow.ChangeFilter");
            Tap("ExerciseSelector.TapExercise");
        }
        Tap("ExercisePickerWindow.SaveAndClose");
        On<WorkoutChangeEditor>();
    }

    static WorkoutBlueprint Plan(string name, params string[] exercises)
    {
        NewPlan(name);
        On<WorkoutChangeEditor>();
        Pick(exercises);
        Tap("WorkoutChangeEditor.SaveChanges");
        Assert.Contains("Your workout has been saved!", Answer(1));
        On<WorkoutSelectEditor>();
        // The saved plan is looked up by name in the local database; Single fails if none or more
        // than one plan has that name.
        return Db.Workouts.Single(w => w.Name == name);
    }

    static ExerciseLog Session()
    {
        Start();
        Plan("Push Day", "Bench Press", "Running");
        return Begin();
    }

    static ExerciseLog Begin()
    {
        Tap("WorkoutSelectionButton.TapWorkout");
        // Button 2 is Yes, which starts the session on the workout grid.
        Assert.Contains("begin exercising with Push Day?", Answer(2));
        On<WorkoutGrid>();
        // Six SetRecorder cells are expected: three bench press sets plus running's three values.
        Until(() => LocalUser.Instance.CurrentExerciseLog != null && Commands.Find("SetRecorder").Count == 6);
        return LocalUser.Instance.CurrentExerciseLog;
    }

    /// <summary>Taps each cell once: bench press's three sets, running's distance, minutes, intensity.</summary>
    static void RecordAll()
    {
        for (int i = 1; i <= 6; i++)
        {
            // Handler numbers count from 1, so cells 1 to 3 are bench press and 4 to 6 running.
            Tap("SetRecorder#" + i + ".Tap");
        }
    }

    static ExerciseLogsWindow Finish()
    {
        // Recording every cell meets all goals, so ending goes straight to the history; W11 shows
        // a partly recorded session asks first.
        RecordAll();
        Tap("WorkoutGrid.EndWorkout");
        On<ExerciseLogsWindow>();
        Shows("EST. CALORIES BURNED");
        return AppRun.Find<ExerciseLogsWindow>();
    }

    /// <summary>Two sessions of the same plan, the second with the goals moved up; on the history screen.</summary>
    static ExerciseLogsWindow TwoSessions()
    {
        Session();
        Finish();
        Plans();
        // The first Finish met bench press's goals, so this second session starts from the raised
        // goal (45 to 50 lbs, as W12 shows).
        Begin();
        return Finish();
    }

    /// <summary>
    /// Index 0 is bench press and 1 running for a Session plan.
    /// </summary>
    static ExerciseInstance Instance(ExerciseLog log, int i) => Db.GetInstance(log.ExerciseInstanceIDs[i]);

    static void Taps(string handler, int times)
    {
        for (int i = 0; i < times; i++)
        {
            Tap(handler);
        }
    }

    static void TapRow(string variable)
    {
        // FindIndex is zero-based and handler numbers one-based, hence the +1; a variable no
        // button has gives -1 and so "#0".
        int n = Commands.Find("ChangeVariableButton").FindIndex(c => ((ChangeVariableButton)c).VariableName == variable) + 1;
        Tap("ChangeVariableButton#" + n + ".Tapped");
    }

    [Fact]
    public void W1_CreateAPlan()
    {
        Start();
        NewPlan("Push Day");
        On<WorkoutChangeEditor>();
        // CurrentWorkout is the plan just named; its server ID stays empty until the first sync.
        WorkoutBlueprint plan = LocalUser.Instance.CurrentWorkout;
        Until(() => plan.StoredServerID != "");
        Assert.Equal("Push Day", Row("WorkoutBlueprint", plan.StoredServerID).Get<string>("Name"));
        // A free user keeps to one plan.
        Tap("WorkoutChangeEditor.BackToSelection");
        Assert.Contains("at least one Exercise", Answer(1));
        Plans();
        Tap("WorkoutSelectEditor.AddWorkout");
        // The one plan already made uses up a free user's allowance, so a second is refused.
        Assert.Contains("only available with Workout Pro", Answer(1));
        Assert.Single(Db.Workouts);
    }

    [Fact]
    public void W2_AddExercisesFromTheCatalogue()
    {
        Start();
        NewPlan("Push Day");
        Tap("WorkoutChangeEditor.AddExercise");
        Answer(1);
        On<ExercisePickerWindow>();
        // The picker opens on the basics; a filter finds the rest.
        Assert.Contains("The Basics\nAll\nBarbell\nBench Press", Shown());
        Assert.DoesNotContain("Overhead Press", Shown());
        Type("ExercisePickerWindow.FilterInput", "press");
        Tap("ExercisePickerWindow.ChangeFilter");
        // Saving with nothing picked keeps the picker open.
        Tap("ExercisePickerWindow.SaveAndClose");
        AppRun.Run("wait 1");
        Assert.IsType<ExercisePickerWindow>(Commands.CurrentScreen);
        // After the "press" filter the first two selectors are Bench Press and Overhead Press,
        // listed in that order in the editor afterwards.
        Tap("ExerciseSelector#1.TapExercise");
        Tap("ExerciseSelector#2.TapExercise");
        Tap("ExercisePickerWindow.SaveAndClose");
        On<WorkoutChangeEditor>();
        Shows("Bench Press\nOverhead Press");
    }

    [Fact]
    public void W3_RenameAndSaveAPlan()
    {
        Start();
        NewPlan("Push Day");
        // A plan with no exercise is not saved.
        Tap("WorkoutChangeEditor.SaveChanges");
        Assert.Contains("add at least one Exercise", Answer(1));
        Pick("Squat", "Deadlift");
        Tap("WorkoutChangeEditor.ChangeName");
        Name("Leg Day");
        Tap("WorkoutChangeEditor.SaveChanges");
        Assert.Contains("Your workout has been saved!", Answer(1));
        On<WorkoutSelectEditor>();
        Shows("Leg Day");
        string row = Db.Workouts.Single().StoredServerID;
        // The new exercise list reaches the server after the local save, so the sync of both IDs
        // is awaited before reading the name.
        Until(() => Count("WorkoutBlueprint", row, "ExerciseIDs") == 2);
        Assert.Equal("Leg Day", Row("WorkoutBlueprint", row).Get<string>("Name"));
    }

    [Fact]
    public void W4_GoalsAndAutoProgression()
    {
        Start();
        ExerciseBlueprint bench = Plan("Push Day", "Bench Press").Exercises.Single();
        Tap("WorkoutSelectionButton.EditWorkout");
        Shows("Bench Press");
        Tap("WorkoutExerciseButton.EditGoals");
        On<ExerciseGoalWindow>();
        ExerciseGoalWindow goals = AppRun.Find<ExerciseGoalWindow>();
        // Plates on a 45 lbs bar: a pair of 45s, then a pair of 10s taken off again.
        Tap("ExerciseGoalWindow.OpenCalcWindow");
        // Starting from the 45 lbs bar, 45 + 90 + 20 = 155; undo removes the last addition, giving
        // 135.
        Tap("ExerciseGoalWindow.AddWeight 90");
        Tap("ExerciseGoalWindow.AddWeight 20");
        Assert.Equal("155", goals.CalculatorWeightText.text);
        Tap("ExerciseGoalWindow.UndoWeight");
        Assert.Equal("135", goals.CalculatorWeightText.text);
        Tap("ExerciseGoalWindow.CloseCalcWindow");
        // Progress by reps instead of weight.
        Tap("ExerciseGoalWindow.ChangeIncrementType");
        Assert.Equal("more Reps per Set", goals.IncrementLabel.text);
        Tap("ExerciseGoalWindow.RecordExercise");
        On<WorkoutChangeEditor>();
        // Recording the goals writes 135 and the Reps increment type to the exercise's server row.
        Until(() => Row("ExerciseBlueprint", bench.StoredServerID).Get<float>("GoalWeight") == 135f);
        Assert.Equal("Reps", Row("ExerciseBlueprint", bench.StoredServerID).Get<string>("IncrementType"));
    }

    [Fact]
    public void W5_AddARoutine()
    {
        Start();
        Tap("WorkoutSelectEditor.AddRoutine");
        // Routines are for Pro members.
        Assert.Contains("only available to Pro members", Answer(1));
        Tap("RoutineButton.TappedRoutine");
        Assert.Contains("only available to our pro members", Answer(1));
        // Store.Approve grants Pro, so the same routine tap that was refused now offers setup.
        Store.Approve("com.example.workout.pro");
        Tap("RoutineButton.TappedRoutine");
        Assert.Contains("set up this routine?", Answer(2));
        Until(() => Commands.CurrentScreen is Popup && Shown().Contains("Alternate Workout A and Workout B"));
        Answer(1);
        On<WorkoutSelectEditor>();
        Shows("Workout B");
        WorkoutBlueprint b = Db.Workouts.Single(w => w.Name == "Workout B");
        // The routine adds Workout B with these three exercises in this order.
        Assert.Equal(new[] { "Squat", "Overhead Press", "Deadlift" }, b.Exercises.Select(e => e.DisplayName));
        Until(() => b.StoredServerID != "" && Count("WorkoutBlueprint", b.StoredServerID, "ExerciseIDs") == 3);
    }

    [Fact]
    public void W6_StartASession()
    {
        Start();
        NewPlan("Push Day");
        Plans();
        // A plan with no exercise cannot start.
        Tap("WorkoutSelectionButton.TapWorkout");
        Assert.Contains("at least 1 Exercise", Answer(1));
        Tap("WorkoutSelectionButton.EditWorkout");
        Pick("Bench Press", "Running");
        Tap("WorkoutChangeEditor.SaveChanges");
        Answer(1);
        On<WorkoutSelectEditor>();
        ExerciseLog log = Begin();
        // A fresh plan shows default goals: running 1 mile in 10 minutes at intensity 1, bench
        // press 3 × 5 at 45 lbs.
        Shows("Running\nGoal: 1 Miles in 10 Minutes at 1 Intensity");
        Assert.Contains("Goal: 3 Sets of 5 Reps at 45 lbs", Shown());
        // While the session runs its server row has ExerciseLogActive set and one instance ID per
        // exercise.
        Until(() => log.StoredServerID != "" && Row("ExerciseLog", log.StoredServerID).Get<bool>("ExerciseLogActive"));
        Assert.Equal(2, Count("ExerciseLog", log.StoredServerID, "InstanceIDs"));
    }

    [Fact]
    public void W6_StartASessionInsideADietApp()
    {
        AppRun.StartToMainScreen("Keto");
        Until(() => Commands.CurrentScreen is CalculatorWindow || Commands.CurrentScreen is SettingsMenu);
        // Workout Pro comes with the account; the diet app then opens scene 3 as MainMenu does.
        AppRun.GrantWorkoutPro();
        // After Pro is granted, scene 3 is loaded directly, the way the diet app's menu opens it.
        UnityEngine.SceneManagement.SceneManager.LoadScene(3);
        On<WorkoutSelectEditor>();
        Plan("Push Day", "Bench Press", "Running");
        Begin();
        // The first finished session in this account is numbered 1.
        Assert.Equal("Exercise Log 1", Finish().CurrentDayText.text);
    }

    [Fact]
    public void W7_RecordSetsAndCardio()
    {
        ExerciseLog log = Session();
        RecordAll();
        // One rep short on the last set: a second tap counts down from the goal.
        Tap("SetRecorder#3.Tap");
        Assert.Equal(new[] { "5", "5", "4", "1", "10", "1" }, Commands.Find("SetRecorder").Select(c => ((SetRecorder)c).CountLabel.text));
        Until(() => AppRun.Find<WorkoutGrid>().WorkoutCompletePanel.activeSelf);
        ExerciseButton bench = AppRun.Find<ExerciseButton>();
        // 4 reps on a 5-rep goal, so bench press's check mark takes the goals-not-met colour.
        Assert.Equal(bench.GoalsNotMetCheckmarkColor, bench.CheckMarkImage.color);
        string row = Instance(log, 0).StoredServerID;
        Until(() => Count("ExerciseInstance", row, "Reps") == 3);
        Assert.Equal(new object[] { "5", "5", "4" }, Row("ExerciseInstance", row).Get<IList<object>>("Reps"));
        // The set count is the number of sets, not the reps of the last one.
        Assert.Equal(3, Row("ExerciseInstance", row).Get<int>("Sets"));
        Until(() => Row("ExerciseInstance", Instance(log, 1).StoredServerID).Get<float>("Time") == 10f);
        // Typed values outlast closing the app; the popup rebuilds the rows, running first.
        Taps("SetRecorder#3.Tap", 2);
        Number("0");
        Tap("SetRecorder#3.Tap");
        Number("3");
        AppRun.Restart("Workout");
        Until(() => Commands.Find("SetRecorder").Count == 6);
        Assert.Equal(new[] { "5", "5", "0", "1", "10", "3" }, Commands.Find("SetRecorder").Select(c => ((SetRecorder)c).CountLabel.text));
    }

    [Fact]
    public void W8_SkipAnExercise()
    {
        ExerciseLog log = Session();
        // Skipping the wrong row, then taking it back.
        Tap("ExerciseButton#1.ToggleSkip");
        // A second ToggleSkip on row 1 undoes the first, so only row 2 ends skipped and faded to
        // alpha 0.5.
        Tap("ExerciseButton#1.ToggleSkip");
        Tap("ExerciseButton#2.ToggleSkip");
        Assert.Equal(new[] { 1f, 0.5f }, Commands.Find("ExerciseButton").Select(c => c.GetComponent<CanvasGroup>().alpha));
        Until(() => Row("ExerciseInstance", Instance(log, 1).StoredServerID).Get<bool>("Skipped"));
        Assert.False(Row("ExerciseInstance", Instance(log, 0).StoredServerID).Get<bool>("Skipped"));
    }

    [Fact]
    public void W9_AddAnExerciseMidWorkout()
    {
        ExerciseLog log = Session();
        // Nothing new to keep in the plan yet.
        Tap("WorkoutGrid.SaveWorkoutBlueprint");
        Assert.Contains("If you add new Exercises", Answer(1));
        Tap("WorkoutGrid.AddExercise");
        On<ExercisePickerWindow>();
        Type("ExercisePickerWindow.FilterInput", "squat");
        Tap("ExercisePickerWindow.ChangeFilter");
        Tap("ExerciseSelector.TapExercise");
        Tap("ExercisePickerWindow.SaveAndClose");
        On<WorkoutGrid>();
        Shows("Squat");
        // The picked squat joins the session first: the log gets a third instance while the plan
        // still has two exercises.
        Until(() => Count("ExerciseLog", log.StoredServerID, "InstanceIDs") == 3);
        Tap("WorkoutGrid.SaveWorkoutBlueprint");
        // Yes copies the session's new exercise into the plan, giving the plan three exercise IDs.
        Assert.Contains("save your new Exercises to this Workout Plan?", Answer(2));
        WorkoutBlueprint plan = Db.Workouts.Single();
        Until(() => Count("WorkoutBlueprint", plan.StoredServerID, "ExerciseIDs") == 3);
        // Editing the plan meanwhile adds to the plan, not to the session.
        Plans();
        Tap("WorkoutSelectionButton.EditWorkout");
        Pick("Deadlift");
        Shows("Deadlift");
        // Adding Deadlift in the plan editor leaves the running session at three instances.
        Assert.Equal(3, log.ExerciseInstanceIDs.Length);
    }

    [Fact]
    public void W10_ReadAnExercisesDescription()
    {
        Session();
        Tap("ExerciseButton.ShowDescription");
        On<ExerciseDescriptionPopup>();
        Assert.StartsWith("Bench Press\nLie on a flat bench, lower the bar to your mid chest", Shown());
        Tap("ExerciseDescriptionPopup.PopFromStack");
        // In the picker a short press picks the exercise; a hold shows how to do it.
        Tap("WorkoutGrid.AddExercise");
        On<ExercisePickerWindow>();
        // DisplayDescription followed by VoidDescription is a short press: the exercise becomes
        // selected and no description opens.
        Tap("ExerciseSelector.DisplayDescription");
        Tap("ExerciseSelector.VoidDescription");
        Assert.True(AppRun.Find<ExerciseSelector>().Selected);
        Assert.IsType<ExercisePickerWindow>(Commands.CurrentScreen);
        // DisplayDescription alone is a hold and opens the description popup.
        Tap("ExerciseSelector.DisplayDescription");
        On<ExerciseDescriptionPopup>();
        Assert.StartsWith("Bench Press\nLie on a flat bench", Shown());
    }

    [Fact]
    public void W11_FinishTheWorkout()
    {
        ExerciseLog log = Session();
        // Bench press done, running not: ending early asks first.
        Tap("SetRecorder#1.Tap");
        Tap("SetRecorder#2.Tap");
        Tap("SetRecorder#3.Tap");
        Tap("WorkoutGrid.EndWorkout");
        // Button 1 declines, so the grid stays open with the session still running.
        Assert.Contains("ready to end your current workout?", Answer(1));
        On<WorkoutGrid>();
        Tap("WorkoutGrid.EndWorkout");
        Answer(2);
        On<ExerciseLogsWindow>();
        // The session's buttons, on their way out: saving the plan finds nothing new, and ending
        // again raises no goal, as the bench press was lifted below its new goal.
        Assert.Equal(string.Empty, Tap("WorkoutGrid.SaveWorkoutBlueprint"));
        Assert.Contains("If you add new Exercises", Answer(1));
        Tap("WorkoutGrid.EndWorkout");
        Answer(2);
        AppRun.Run("wait 0.2");
        Shows("EST. CALORIES BURNED");
        // The total shown on the history screen is the log's saved calorie value, which is also
        // what reaches the server.
        Assert.Contains(log.SavedCaloriesBurned.ToString(), Shown());
        Until(() => !Row("ExerciseLog", log.StoredServerID).Get<bool>("ExerciseLogActive"));
        Assert.Equal(log.SavedCaloriesBurned, Row("ExerciseLog", log.StoredServerID).Get<int>("SavedCaloriesBurned"));
        // Only bench press met its goals, so only it moves up by its step.
        List<ExerciseBlueprint> goals = Db.Workouts.Single().Exercises;
        Assert.Equal(1f, goals[1].GoalDistance);
        // Running's distance goal stays at 1, while bench press's weight goal rises from 45 to 50.
        Assert.Equal(50f, goals[0].GoalWeight);
        Until(() => Row("ExerciseBlueprint", goals[0].StoredServerID).Get<float>("GoalWeight") == 50f);
        // Among the kept android records one carries the workout reminder text.
        Assert.Contains(Kept.Of("android"), c => c.Contains(", Workout Time!, Are you ready to get pumped up?,"));
    }

    [Fact]
    public void W12_ReviewTheHistory()
    {
        ExerciseLogsWindow history = TwoSessions();
        // The history opens on the latest log, number 2, whose bench press was done at the raised
        // 50 lbs.
        Assert.Equal("Exercise Log 2", history.CurrentDayText.text);
        Assert.Contains("Bench Press\n3 Sets\n5 Reps each\nWeight: 50 Lbs\nRunning\n1.5 Miles", Shown());
        // Paging stops at the first log.
        Tap("ExerciseLogsWindow.PreviousLog");
        // Two PreviousLog taps from log 2 stop at log 1; the extra tap does nothing.
        Tap("ExerciseLogsWindow.PreviousLog");
        Assert.Equal("Exercise Log 1", history.CurrentDayText.text);
        Shows("Weight: 45 Lbs");
        Tap("ExerciseLogsWindow.NextLog");
        Assert.Equal("Exercise Log 2", history.CurrentDayText.text);
        // Two logs moved to the same time are both still listed.
        Tap("ExerciseLogsWindow.EditDate");
        AppRun.Run("give 2026-12-10 08:30");
        Tap("ExerciseLogsWindow.PreviousLog");
        Tap("ExerciseLogsWindow.EditDate");
        // The same date and time is given to both logs.
        AppRun.Run("give 2026-12-10 08:30");
        Tap("WorkoutToolbar.PushDayLogReview");
        On<ExerciseLogsWindow>();
        // Reopened, the history still lists log 2 as its latest, so logs sharing a time are not
        // merged or dropped.
        Assert.Equal("Exercise Log 2", AppRun.Find<ExerciseLogsWindow>().CurrentDayText.text);
    }

    [Fact]
    public void W13_FixALoggedResult()
    {
        ExerciseLog log = Session();
        Finish();
        Tap("PerformedExerciseButton.EditMyExerciseInstance");
        On<EditExerciseInstancePopup>();
        EditExerciseInstancePopup edit = AppRun.Find<EditExerciseInstancePopup>();
        // Five weight increases take 45 to 50, one pound per tap.
        Taps("EditExerciseInstancePopup.Increase Weight", 5);
        // Sets go down to one and no further.
        Taps("EditExerciseInstancePopup.Decrease TotalSets", 3);
        Assert.Equal("1", edit.Reps_SetsText.text);
        Tap("EditExerciseInstancePopup.Increase TotalSets");
        Tap("EditExerciseInstancePopup.Decrease BaseRep");
        Assert.Equal(new[] { "4", "4" }, Commands.Find("RepButton").Select(c => ((RepButton)c).RepText.text));
        Tap("EditExerciseInstancePopup.Save");
        On<ExerciseLogsWindow>();
        Shows("2 Sets\n4 Reps each\nWeight: 50 Lbs");
        string row = Instance(log, 0).StoredServerID;
        Until(() => Row("ExerciseInstance", row).Get<float>("Weight") == 50f);
        Assert.Equal(new object[] { "4", "4" }, Row("ExerciseInstance", row).Get<IList<object>>("Reps"));
    }

    [Fact]
    public void W14_DeleteFromALogOrAWholeLog()
    {
        ExerciseLog log = Session();
        Finish();
        string running = Instance(log, 1).StoredServerID, bench = Instance(log, 0).StoredServerID, logRow = log.StoredServerID;
        Tap("PerformedExerciseButton#2.Delete");
        Until(() => !Shown().Contains("Running"));
        // Deleting running's row removes its instance row and shrinks the log's InstanceIDs to 1.
        Until(() => Gone("ExerciseInstance", running) && Count("ExerciseLog", logRow, "InstanceIDs") == 1);
        Tap("ExerciseLogsWindow.DeleteExerciseLog");
        Assert.Contains("When you complete Workouts", Answer(1));
        Until(() => Gone("ExerciseLog", logRow) && Gone("ExerciseInstance", bench));
        // Deleting the log also deletes its remaining bench press instance and leaves no local
        // logs.
        Assert.Equal(0, ExerciseLogManager.Instance.GetLogCount());
        // With nothing left, deleting again does nothing.
        Tap("ExerciseLogsWindow.DeleteExerciseLog");
        Assert.IsType<ExerciseLogsWindow>(Commands.CurrentScreen);
        // With no log left the delete tap keeps the screen as it is and the edit button is
        // disabled.
        Assert.False(AppRun.Find<ExerciseLogsWindow>().EditLogButton.interactable);
    }

    [Fact]
    public void W15_EditALogsDateWeightNoteAndSelfie()
    {
        ExerciseLog log = Session();
        ExerciseLogsWindow history = Finish();
        Tap("ExerciseLogsWindow.EditDate");
        AppRun.Run("give 2026-12-10 08:30");
        // The date is shown month first under the default calendar format; W19 switches it.
        Assert.Equal("12/10/2026", history.CurrentDateText.text);
        // A cancelled weight changes nothing; a typed one is kept for the log and the user.
        Tap("ExerciseLogsWindow.EditWeight");
        Assert.Contains("Record your weight", Shown());
        Tap("NumericPopup.Cancel");
        // Cancelling the weight popup leaves the log's weight at 0.
        Assert.Equal(0f, log.CurrentWeight);
        Tap("ExerciseLogsWindow.EditWeight");
        Number("182.5");
        // The typed weight also becomes the user's current weight.
        Assert.Equal(182.5f, LocalUser.Instance.CurrentWeightInLbs);
        Tap("ExerciseLogsWindow.EditNote");
        On<NotesPopup>();
        Type("NotesPopup.NotesField", "Felt strong today");
        Tap("NotesPopup.Save");
        Until(() => Row("ExerciseLog", log.StoredServerID).Get<string>("Notes") == "Felt strong today");
        ParseObject row = Row("ExerciseLog", log.StoredServerID);
        Assert.Equal(182.5f, row.Get<float>("CurrentWeight"));
        // The start date is compared in local time, so the day given is the day stored.
        Assert.Equal(10, row.Get<System.DateTime>("StartExerciseDate").ToLocalTime().Day);

        // The selfie: nothing to save before a picture is taken; then one from the gallery.
        string picture = AppRun.DataFolder + "/me.png";
        // A 1500 × 2000 PNG is written for the gallery to return.
        System.IO.File.WriteAllBytes(picture, new Texture2D(1500, 2000).EncodeToPNG());
        Tap("ExerciseLogsWindow.EditSelfie");
        Assert.Contains("Welcome to the selfie window!", Answer(1));
        Answer(1);
        Tap("WorkoutSelfieWindow.SaveToDevice");
        Assert.Contains("Please take a picture", Answer(1));
        Tap("WorkoutSelfieWindow.RetakeImage");
        Assert.Contains("Load from Gallery", Answer(2));
        Until(() => Kept.Of("ask").Contains("picture file"));
        AppRun.Run("give " + picture);
        // The selfie must be loaded and saved locally before it is approved.
        Until(() => log.HasSelfie && !log.Dirty);
        Tap("WorkoutSelfieWindow.ApproveImage");
        // The approved image is 750 wide, half the 1500-wide source.
        Assert.Equal(750, log.SelfieImage.width);
        Until(() => Row("ExerciseLog", log.StoredServerID).Get<ParseFile>("Selfie") != null);
        // Reopened, the server keeps it.
        AppRun.Restart("Workout", () => ExerciseLogManager.Instance?.GetAll().SingleOrDefault() is ExerciseLog l && l.Registered && !l.Dirty && !l.Syncing);
        Assert.True(Row("ExerciseLog", log.StoredServerID).ContainsKey("Selfie"));
    }

    [Fact]
    public void W16_UseHealthCalories()
    {
        Session();
        ExerciseLogsWindow history = Finish();
        string estimate = history.CalorieTotalText.text;
        // The first read asks for access only; then a day with no Health samples keeps the estimate.
        Taps("ExerciseLogsWindow.ReadHealthKitCalorieData", 2);
        Assert.Contains("health samples HKQuantityTypeIdentifierActiveEnergyBurned " + System.DateTime.Today.ToString("yyyy-MM-dd") + " 00:00", Kept.Of("ask").Last());
        // Giving nothing stands for a day without samples, which keeps the estimate and its label.
        AppRun.Run("give");
        Assert.Equal("EST. CALORIES BURNED", history.CalorieSummaryText.text);
        Assert.Equal(estimate, history.CalorieTotalText.text);
        Tap("ExerciseLogsWindow.ReadHealthKitCalorieData");
        // Two samples replace the estimate with a Health total and change all three labels.
        AppRun.Run("give 250.7 310.5");
        Assert.Equal(new[] { "560", "CALORIES BURNED TODAY", "(using iOS Health)" },
            new[] { history.CalorieTotalText.text, history.CalorieSummaryText.text, history.CalorieHealthKitText.text });
    }

    [Fact]
    public void W17_ProgressReports()
    {
        // No progress to show before any session.
        Start();
        Tap("WorkoutToolbar.PushProgressReport");
        On<ExerciseStats>();
        // Before any session the report shows only its no-data panel.
        Until(() => AppRun.Find<ExerciseStats>().NoDataPanel.activeSelf);
        TwoSessions();
        Tap("WorkoutToolbar.PushProgressReport");
        On<ExerciseStats>();
        Shows("Bench Press");
        List<ExerciseReport> reports = Commands.Find("ExerciseReport").Cast<ExerciseReport>().ToList();
        Assert.Equal(new[] { "Bench Press", "Running" }, reports.Select(r => r.TitleText.text));
        // After two sessions bench press's best weight is 50 with 3 × 5 latest, and running's best
        // distance is 1.5.
        Assert.Equal(new[] { "BEST WEIGHT", "50.0", "LATEST WEIGHT", "3 Sets x 5 Reps", "BEST DISTANCE", "1.5" },
            new[] { reports[0].StartPointTitle.text, reports[0].StartPointGraph.text, reports[0].EndPointTitle.text, reports[0].EndPointSets.text, reports[1].EndPointTitle.text, reports[1].EndPointGraph.text });
        // Bench press is graphed as session number against weight: 45 in session 1, 50 in session
        // 2.
        Until(() => Kept.Of("graph").Any(g => g.Contains("series 1: (1,45) (2,50);")));
    }

    [Fact]
    public void W18_DeleteAPlanAllLogsOrAllPlans()
    {
        ExerciseLog log = Session();
        Finish();
        int calories = log.SavedCaloriesBurned;
        Plans();
        WorkoutBlueprint plan = Db.Workouts.Single();
        string planRow = plan.StoredServerID, benchRow = plan.Exercises[0].StoredServerID, logRow = log.StoredServerID;
        // "No" keeps the plan.
        Tap("WorkoutSelectionButton.Delete");
        // Button 1 is No, so the plan survives.
        Assert.Contains("Delete Push Day?", Answer(1));
        Assert.Single(Db.Workouts);
        Tap("WorkoutSelectionButton.Delete");
        Answer(2);
        // Deleting the plan also deletes its exercise blueprint rows on the server.
        Until(() => !Shown().Contains("Push Day") && Gone("WorkoutBlueprint", planRow) && Gone("ExerciseBlueprint", benchRow));
        // Its logged running still counts as cardio in the history.
        Tap("WorkoutToolbar.PushDayLogReview");
        // The logged session still counts its calories after its plan is gone.
        Shows(calories + "\nEST. CALORIES BURNED");
        Assert.Equal(calories, log.SavedCaloriesBurned);

        Tap("WorkoutToolbar.PushMainMenu");
        Tap("WorkoutMainMenu.TappedDeleteAllLogs");
        // Deleting all logs empties the local manager before the server rows go.
        Assert.Contains("these exercise records cannot be recovered", Answer(2));
        Assert.Equal(0, ExerciseLogManager.Instance.GetLogCount());
        Until(() => Gone("ExerciseLog", logRow));

        Plans();
        planRow = Plan("Leg Day", "Squat").StoredServerID;
        Tap("WorkoutToolbar.PushMainMenu");
        Tap("WorkoutMainMenu.TappedDeleteAllWorkoutsAndBlueprints");
        Assert.Contains("these Workouts cannot be recovered", Answer(2));
        // Deleting all workouts empties the local plan list before the server row goes.
        Assert.Empty(Db.Workouts);
        Until(() => Gone("WorkoutBlueprint", planRow));
    }

    [Fact]
    public void W19_Settings()
    {
        Start();
        Tap("WorkoutToolbar.PushMainMenu");
        Tap("WorkoutMainMenu.TappedSettings");
        On<WorkoutSettings>();
        TapRow("fullname");
        Name("Sam Lee");
        TapRow("currentweight");
        Number("180");
        // The barbell row's dialog offers the small barbell, which Yes selects.
        TapRow("barbell");
        Assert.Contains("Small (25 lbs)", Answer(2));
        TapRow("calendarformat");
        LocalUser user = LocalUser.Instance;
        // The calendar row switches the format to day first with a single tap.
        Assert.Equal(new object[] { "Sam Lee", 180f, "Small (25 lbs)", "dd/mm/yyyy" }, new object[] { user.FullName, user.CurrentWeightInLbs, user.BarbellType, user.CalendarFormat });
        // Metric shows the weight in kilograms.
        TapRow("metric");
        Assert.True(user.UsesMetric);
        // 180 lbs shows as 81.65 KG under metric, and the barbell label switches to its kilogram
        // form.
        Assert.Contains("81.65 KG", Shown());
        Assert.Equal("Small (10 KG)", user.BarbellType);
        // iOS Health is for Pro users.
        TapRow("usehealthkit");
        Assert.Contains("only available to Pro users", Answer(1));
        // A free user is refused Health and the setting stays off.
        Assert.False(user.UseHealthKit);
        ParseUser account = ParseUser.Query.GetAsync(ParseUser.CurrentUser.ObjectId).Result;
        // The server's user row holds the same name, weight and metric flag as the local user.
        Assert.Equal(new object[] { "Sam Lee", 180f, true }, new object[] { account.Get<string>("FullName"), account.Get<float>("CurrentWeightInLbs"), account.Get<bool>("UsesMetric") });
    }

    [Fact]
    public void W20_MenuSupportTutorialAndUpgrade()
    {
        Start();
        Tap("WorkoutToolbar.PushMainMenu");
        On<WorkoutMainMenu>();
        Assert.Equal(UIManager.Version, AppRun.Find<WorkoutMainMenu>().VersionText.text);
        Tap("WorkoutMainMenu.TappedCustomerSupport");
        On<WorkoutCustomerSupport>();
        // Back closes the description before it leaves the screen.
        Tap("WorkoutCustomerSupport.TappedLearnWorkouts");
        RectTransform description = AppRun.Find<WorkoutCustomerSupport>().WorkoutDescription;
        Assert.True(description.gameObject.activeSelf);
        Tap("WorkoutCustomerSupport.TappedBack");
        // Back first hides the open description; a second Back, later, leaves the screen.
        Assert.False(description.gameObject.activeSelf);
        Tap("WorkoutCustomerSupport.TappedTutorial");
        On<IntroTutorial>();
        Tap("IntroTutorial.Close");
        Tap("WorkoutCustomerSupport.TappedBack");
        On<WorkoutMainMenu>();
        // Upgrade: the store approves, and the Pro toolbar takes over.
        Tap("WorkoutToolbar.PushUpgradeScreen");
        Tap("WorkoutUpgrade.MakePurchase");
        // While the purchase waits on the store, the screen shows this loading message.
        Assert.Equal("Making purchase...", Commands.CurrentScreen.LoadingMessage);
        Store.Approve("com.example.workout.pro");
        Assert.Contains("Welcome to Pro Workouts!", Answer(1));
        On<WorkoutSelectEditor>();
        // Once approved, the Pro toolbar is active.
        Assert.True(WorkoutToolbar.Instance.ProToolbarParent.gameObject.activeSelf);
    }
}
