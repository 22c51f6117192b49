/*
 * Drives the calorie-counting product end to end through the app's command runner. Each test
 * starts a fresh device, taps handlers by name and answers popups and pickers, then checks
 * screens, LocalUser fields and the rows stored on the Parse server. The helpers wrap the common
 * moves: Tap sends a named handler, Screen and Gone run frames until a screen appears or a
 * component is destroyed, and StartDiet clears the first-run settings so a test begins on the
 * calculator. The order of taps matters because each tap acts on whatever popup is on top, so a
 * skipped Press leaves the wrong popup to answer the next step. Server checks poll with
 * AppRun.Until because saves reach the server asynchronously.
 */
using System.IO;
using System.Linq;
using Parse;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Goals, the progress report, pictures, settings and upkeep in the calorie counter.</summary>
public class GoalTests
{
    /// <summary>
    /// Every tap goes to the command runner as text in the form "Class.Method" with any arguments
    /// after a space, and the runner's reply string is returned unchanged.
    /// </summary>
    static string Tap(string handler)
    {
        return AppRun.Run("tap " + handler);
    }

    /// <summary>Runs frames until the screen on top is a T, and returns it.</summary>
    static T Screen<T>() where T : UIState
    {
        // The failure message includes the runner's "show" output, so a wrong screen on top is
        // named in the failed assertion instead of only reported as false.
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is T), "no " + typeof(T).Name + " on top but " + Commands.Run("show"));
        // The cast cannot fail at this point, because the assertion above passed on this same
        // condition.
        return (T)Commands.CurrentScreen;
    }

    /// <summary>Runs frames until no T is left, as when a closed screen has faded out.</summary>
    static void Gone<T>() where T : Component
    {
        // The next step starts only after every instance has been destroyed, not just hidden.
        Assert.True(AppRun.Until(() => Object.FindObjectsOfType<T>().Length == 0));
    }

    static void Press(int button)
    {
        // The number picks a button of the popup on top, and what it does depends on that popup.
        Tap("Popup.ButtonPressed " + button);
    }

    /// <summary>The last text of the popup on top.</summary>
    static string Message()
    {
        // Texts lists the popup's text fields in order, and the message body is taken to be the
        // last of them, after any title.
        return Commands.Texts(Screen<Popup>()).Last();
    }

    /// <summary>The first built-in food.</summary>
    static BaseFood Food()
    {
        // Custom foods are skipped. The same food comes back on each call while the database order
        // is unchanged, and the tests rely on that when they read its calories and name after
        // eating it.
        return FoodDatabase.Instance.GetAll().First(f => !(f is CustomFood));
    }

    /// <summary>A fresh device past the first-run settings, on the calculator.</summary>
    static void StartDiet(string product = "Keto")
    {
        // A fresh start puts the first-run settings on top, so that screen is awaited and popped
        // before the calculator can be used.
        AppRun.StartToMainScreen(product);
        Screen<SettingsMenu>();
        Tap("SettingsMenu.PopFromStack");
        // Waiting until the settings menu is destroyed keeps the next tap from reaching it while
        // it closes.
        Gone<SettingsMenu>();
    }

    static void Restart(string product)
    {
        // Restart returns only once the calculator is on top, so a test can tap toolbar items
        // straight after it.
        AppRun.Restart(product, () => Commands.CurrentScreen is CalculatorWindow);
    }

    /// <summary>A tap on the settings row that edits the named variable.</summary>
    static void TapRow(string variable)
    {
        // FindVariable finds the row by its variable key. Tapped is called directly and one frame
        // is run, so the popup or toggle the row opens is in place for the next step.
        SetVariableButton.FindVariable(variable).Tapped();
        Engine.Frame();
    }

    static ParseUser UserRow()
    {
        // The row is read fresh from the server, not from the cached CurrentUser, so assertions
        // see the saved values. Result blocks until the query finishes.
        return ParseUser.Query.GetAsync(ParseUser.CurrentUser.ObjectId).Result;
    }

    /// <summary>
    /// Walks the guided goal calculator through its chain of numeric popups and the exercise
    /// picker, then checks the calorie goal, the macro split and the saved user row, and finally
    /// reruns it in kilograms.
    /// </summary>
    [Fact]
    public void C28_SetGoalsWithTheGuidedCalculator()
    {
        StartDiet();
        Tap("Toolbar.PushMainMenu");
        Tap("MainMenu.GoalsClicked");
        Assert.Contains("Based on your settings we recommend", Message());
        Press(1);
        GoalWindow goals = Screen<GoalWindow>();

        Tap("GoalWindow.StartCalculator");
        Press(1);
        // Each NumericPopup.ButtonPressed 1 confirms the value on screen and moves on to the next
        // question. The first one is accepted at its default.
        Tap("NumericPopup.ButtonPressed 1");
        // An age under 13 is raised to the popup's minimum, which is also the number shown.
        Screen<NumericPopup>().Value = 5;
        Assert.Equal("13", Commands.Texts(Screen<NumericPopup>()).First());
        Tap("NumericPopup.ButtonPressed 1");
        // Entering 180 here leads to the recommendation of 160 shown in the next popup's text.
        Screen<NumericPopup>().Value = 180;
        Tap("NumericPopup.ButtonPressed 1");
        Assert.Contains("We recommend 160 for you.", Commands.Texts(Screen<NumericPopup>()).Last());
        Tap("NumericPopup.ButtonPressed 1");
        // "give 1" answers the open list picker, and the row check below shows this choice is
        // stored as the exercise multiplier 1.175.
        AppRun.Run("give 1");
        // The figure in this popup becomes the calorie goal shown in the window once the popup is
        // closed.
        Assert.Equal("If you average no more than 1881 calories each day you'll reach your goal in 99 days!", Message());
        Press(1);
        Assert.Equal("1881", goals.CalorieGoalText.text);

        // The user moves the carb slider (the sliders follow only after the window has settled).
        AppRun.Run("wait 0.2");
        // Setting a Unity Slider's value raises its change event as a drag would, and the window
        // rebalances the other two percentages from it.
        goals.CarbPercent.value = 10;
        // With 1881 calories, carbs at 10% are 188.1 calories, and at 4 per gram that is 47g. Fat
        // at 65% is 1222.65 calories, and at 9 per gram that is 135.85, shown as 136g. The three
        // percentages still add up to 100.
        Assert.Equal(new[] { "10%", "65%", "25%", "47g", "136g" }, new[] { goals.CarbPercentLabel.text, goals.FatPercentLabel.text, goals.ProteinPercentLabel.text, goals.CarbGoalLabel.text, goals.FatGoalLabel.text });
        Tap("GoalWindow.Save");
        Screen<CalculatorWindow>();

        // Save copies the window's figures into LocalUser, and the carb goal keeps the rounded 47
        // from the label.
        Assert.Equal(1881, LocalUser.Instance.CalorieGoal);
        Assert.Equal(47, LocalUser.Instance.CarbGoal);
        ParseUser row = UserRow();
        // The stored age is the raised 13 from the earlier popup, not the 5 that was entered.
        Assert.Equal(13, row.Get<int>("Age"));
        Assert.True(row.Get<bool>("IsMale"));
        Assert.Equal(160f, row.Get<float>("GoalWeight"));
        // The exercise level chosen in the calculator is what the next recommendation reads.
        Assert.Equal(1.175f, row.Get<float>("ExerciseMultiplier"));

        // In kilograms the calculator offers the goal of 160 lbs as 73 kg; height, age, weight and
        // goal are kept as offered.
        Tap("Toolbar.PushMainMenu");
        Tap("MainMenu.SettingsMenuTapped");
        // The metric row is toggled before the calculator runs again, so its popups work in
        // kilograms.
        TapRow("metric");
        Tap("SettingsMenu.PopFromStack");
        Tap("Toolbar.PushMainMenu");
        Tap("MainMenu.GoalsClicked");
        Press(1);
        Tap("GoalWindow.StartCalculator");
        // Four confirmations accept each offered value unchanged.
        for (int popup = 0; popup < 4; popup++)
        {
            Tap("NumericPopup.ButtonPressed 1");
        }
        AppRun.Run("give 1");
        Press(1);
        Tap("GoalWindow.Save");
        Screen<CalculatorWindow>();
        // The goal is stored in pounds: 73 kg × 2.20462 ≈ 160.94. The round trip through kilograms
        // therefore moves the goal from 160 to 160.94.
        Assert.Equal(160.94f, LocalUser.Instance.GoalWeightInLbs, 0.01f);
    }

    [Fact]
    public void C29_QuickBmrEstimateOnTheIntro()
    {
        // Starting without the main-screen shortcut leaves the intro tutorial on top.
        AppRun.Start("Keto", () => Commands.CurrentScreen is IntroTutorial);
        Assert.Contains("Welcome to Stupid Simple Keto!", Commands.Texts(Commands.CurrentScreen));
        AppRun.Run("wait 0.1");
        Tap("IntroTutorial.Next");
        // The second intro page holds the BMR calculator, which starts at a height of 5' 9" and
        // age 30.
        BMRCalculator bmr = AppRun.Find<BMRCalculator>();
        Assert.Equal("HEIGHT 5' 9\"", bmr.HeightText.text);
        Assert.Equal("AGE 30", bmr.AgeText.text);
        // An empty goal weight counts as 100 lbs.
        Assert.Equal("1400 CALORIES", bmr.CalorieGoalText.text);

        AppRun.Run("type BMRCalculator.GoalWeight 150");
        bmr.AgeSlider.value = 40;
        // The slider is set directly, so its update handler is tapped separately to refresh the
        // age label and the estimate.
        Tap("BMRCalculator.UpdateAgeVal");
        Assert.Equal("AGE 40", bmr.AgeText.text);
        // Going from age 30 with an empty goal (100 lbs) to age 40 with a goal of 150 lbs raises
        // the estimate from 1400 to 1500.
        Assert.Equal("1500 CALORIES", bmr.CalorieGoalText.text);
        // In metric the goal weight is in kilograms.
        AppRun.Run("type BMRCalculator.GoalWeight 70");
        // The toggle is set and MetricChanged is tapped, so 70 is read as kilograms (about 154
        // lbs) and the estimate becomes 1600.
        bmr.MetricToggle.isOn = true;
        Tap("BMRCalculator.MetricChanged");
        Assert.Equal("1600 CALORIES", bmr.CalorieGoalText.text);
        Tap("IntroTutorial.Next");
        // Leaving the intro lands on the first-run settings.
        Screen<SettingsMenu>();
    }

    /// <summary>
    /// Creates a second nutrition profile with its own calorie goal, then switches between the
    /// profiles from the calculator. The profile list is saved to the user row as one string.
    /// </summary>
    [Fact]
    public void C30_SeveralNutritionProfiles()
    {
        StartDiet("Macros");
        Tap("Toolbar.PushMainMenu");
        Tap("MainMenu.SettingsMenuTapped");
        Screen<SettingsMenu>();
        // The nutrition row opens a popup before the goal window appears, and Press(1) takes its
        // first button.
        TapRow("nutrition");
        Press(1);
        Assert.Equal("My Nutrition Profile", Screen<GoalWindow>().ProfileName.text);
        Tap("GoalWindow.Save");
        // Saving the default profile closes the goal window and also the settings menu beneath it.
        Gone<SettingsMenu>();
        Tap("Toolbar.PushSettingsMenu");
        Assert.Contains("My Nutrition Profile", Commands.Texts(Screen<SettingsMenu>()));
        Tap("SettingsMenu.AddProfile");
        // "type" fills the string popup's text field with everything after the field name, here
        // "Rest Day".
        AppRun.Run("type StringPopup.TextField Rest Day");
        Tap("StringPopup.ButtonPressed 1");
        Press(1);
        GoalWindow goals = Screen<GoalWindow>();
        Assert.Equal("Rest Day", goals.ProfileName.text);
        Tap("GoalWindow.ManuallyChangeCalories");
        // The calorie goal is entered directly, without the calculator.
        Screen<NumericPopup>().Value = 1500;
        Tap("NumericPopup.ButtonPressed 1");
        // An empty new name keeps the old one.
        Tap("GoalWindow.ChangeProfile");
        // Press(3) picks the option that opens the name field, and the "type" with no text leaves
        // that field empty.
        Press(3);
        AppRun.Run("type StringPopup.TextField");
        Tap("StringPopup.ButtonPressed 1");
        Assert.Equal("Rest Day", goals.ProfileName.text);
        Tap("GoalWindow.Save");
        Screen<CalculatorWindow>();

        Tap("CalculatorWindow.PromptForProfile");
        // "give 0" picks the first profile in the list and "give 1" picks the second, in the order
        // the profiles were created.
        AppRun.Run("give 0");
        Assert.Equal("My Nutrition Profile", CalculatorWindow.Instance.ProfileText.text);
        Tap("CalculatorWindow.PromptForProfile");
        AppRun.Run("give 1");
        Assert.Equal("Rest Day", CalculatorWindow.Instance.ProfileText.text);
        // Switching the profile also switches the active calorie goal and writes the profile name
        // onto today's log.
        Assert.Equal(1500, LocalUser.Instance.CalorieGoal);
        Assert.Equal("Rest Day", LocalUser.Instance.CurrentLog.NutritionProfileName);
        // The profiles are joined into NutritionProfileData with ▶ between fields. The check waits
        // for "Rest Day" followed by its goal of 1500.
        Assert.True(AppRun.Until(() => UserRow().Get<string>("NutritionProfileData").Contains("Rest Day▶1500▶")));
    }

    /// <summary>Eats the first food, as its button's tap does, then starts the next day.</summary>
    static void EatAndStartNextDay()
    {
        CalculatorWindow.Instance.EatFood(Food(), 1f);
        // ForceNewDay asks for confirmation and Press(2) accepts it. Day 1 then holds one serving
        // of the first food, and day 2 becomes current.
        Tap("CalculatorWindow.ForceNewDay");
        Press(2);
    }

    /// <summary>
    /// Checks the stats window on day 1, after one finished day, and after a day begun while the
    /// window is open.
    /// </summary>
    [Fact]
    public void C31_ProgressReport()
    {
        StartDiet();
        // On day 1 there is nothing to report yet.
        Tap("Toolbar.PushStatsWindow");
        StatsWindow stats = Screen<StatsWindow>();
        // IsLoading turns false once the report has gathered the logs, and on day 1 the report
        // shows only the day-1 message.
        Assert.True(AppRun.Until(() => !stats.IsLoading && stats.Day1Message.activeSelf));
        // The same toolbar button closes the report again.
        Tap("Toolbar.PushStatsWindow");
        Screen<CalculatorWindow>();

        float eaten = Food().Calories;
        EatAndStartNextDay();
        Assert.Equal(2, LocalUser.DayCount);
        Tap("Toolbar.PushStatsWindow");
        stats = Screen<StatsWindow>();
        // Only finished days count as logged, so on day 2 the finished day 1 is the one logged
        // day.
        Assert.True(AppRun.Until(() => stats.DaysField.text == "1 Days Logged, 0 Missing"));
        // The average over one day equals the food's calories, cut to an int.
        Assert.Equal(((int)eaten).ToString(), stats.CaloriesEatenField.text);
        Assert.Equal("Avg. Calories", Commands.Texts(stats.CaloriesEatenField)[1]);
        Assert.Equal("100%", stats.ComplianceField.text);
        // Kept records what the app hands to outside services. The weight chart's series has both
        // days at the default 150.
        Assert.Contains(Kept.Items, k => k.Kind == "graph" && k.Text.StartsWith("graph WeightChart: series 1: (1,150) (2,150)"));
        // A day begun while the report is open shows once the report is back on top.
        CalculatorWindow.Instance.ForceNewDay();
        Press(2);
        Assert.True(AppRun.Until(() => stats.DaysField.text == "2 Days Logged, 0 Missing"));
        // ToggleView swaps the averaged figure for today's figure in the same field.
        Tap("StatsWindow.ToggleView");
        Assert.Equal("Calories Today", Commands.Texts(stats.CaloriesEatenField)[1]);
        Tap("StatsWindow.ShowEstimatedTimePopup");
        // With no goal weight set, the estimated-time popup explains where to set one.
        Assert.Contains("You can set your Goal Weight", Message());
    }

    /// <summary>
    /// Deletes day 1's local JSON after the day has synced, then restarts with the server
    /// unreachable, so the report has no source left for that day.
    /// </summary>
    [Fact]
    public void C31_ReportWithADayLogMissingOffline()
    {
        StartDiet();
        EatAndStartNextDay();
        DayLog first = FoodLogManager.Instance.GetLog(1);
        // Waiting for the sync first means the server holds day 1 before its local file is
        // removed.
        Assert.True(AppRun.Until(() => !first.Dirty && !first.Syncing));
        // Day logs are kept locally as DayLog/<UniqueID>.json under Unity's persistent data path.
        File.Delete(Path.Combine(Application.persistentDataPath, "DayLog", first.UniqueID + ".json"));
        AppRun.WithServerUnreachable(() =>
        {
            Restart("Keto");
            Tap("Toolbar.PushStatsWindow");
            StatsWindow stats = Screen<StatsWindow>();
            Assert.True(AppRun.Until(() => !stats.IsLoading));
            // The first text under the day-1 message object carries the notice asking for a
            // connection.
            Assert.Equal("Please connect to the internet so we can retrieve your day logs.", Commands.Texts(stats.Day1Message.transform)[0]);
        });
    }

    /// <summary>A small picture file for the gallery to hand back.</summary>
    static string Picture(string name)
    {
        string path = Path.Combine(AppRun.DataFolder, name);
        // EncodeToPNG gives a 30 x 40 file. The assertions show the app scales this 3:4 shape to
        // 750 x 1000.
        File.WriteAllBytes(path, new Texture2D(30, 40).EncodeToPNG());
        return path;
    }

    /// <summary>
    /// Builds a before-and-after picture from two gallery files, refuses to save it while one side
    /// is empty, adds a caption and saves the result to the gallery.
    /// </summary>
    [Fact]
    public void C32_BeforeAfterPicture()
    {
        StartDiet();
        Tap("Toolbar.PushMainMenu");
        Tap("MainMenu.CreateBeforeAfter");
        // With no selfies on record, the window opens empty after this notice.
        Assert.Contains("It looks like we don't have any selfies of you.", Message());
        Press(1);
        BeforeAfter picture = Screen<BeforeAfter>();
        Assert.Equal("No Selfie", picture.LeftText.text);

        Tap("BeforeAfter.PickLeftImage");
        // "give" answers the open picker with the file path.
        AppRun.Run("give " + Picture("before.png"));
        Assert.Equal(750, picture.LeftImage.texture.width);
        // Both pictures are needed before saving.
        Tap("BeforeAfter.SaveImage");
        Assert.Contains("You need to set both images", Message());
        Press(1);
        Tap("BeforeAfter.PickRightImage");
        AppRun.Run("give " + Picture("after.png"));
        Assert.Equal(1000, picture.RightImage.texture.height);
        // Once a picture has been placed, the button to pick it is hidden.
        Assert.False(picture.RightPicButton.gameObject.activeSelf);

        Tap("BeforeAfter.ChangeUserText");
        AppRun.Run("type StringPopup.TextField Ten pounds down!");
        Tap("StringPopup.ButtonPressed 1");
        Assert.Equal("Ten pounds down!", picture.UserText.text);
        Tap("BeforeAfter.SaveImage");
        Assert.True(AppRun.Until(() => Kept.Of("gallery").Count == 1));
        // Each gallery entry is "saved " followed by the file path. The prefix is cut off here so
        // the file itself can be checked.
        Assert.True(File.Exists(Kept.Of("gallery")[0].Substring("saved ".Length)));
    }

    /// <summary>From the day log: the selfie window, its first-time message closed.</summary>
    static void OpenSelfie()
    {
        Tap("Toolbar.PushFoodReview");
        // SelfieTutorial defaults to true when the setting is absent. It is read before the tap,
        // so the check reflects the state before this opening.
        bool first = SaveSystem.GetBool("SelfieTutorial", true);
        Tap("FoodLogWindow.SelfieTapped");
        if (first)
        {
            Assert.Contains("Your pictures are safely encrypted on our servers.", Message());
            Press(1);
        }
    }

    /// <summary>Answers the selfie window's question with a picture from the gallery.</summary>
    static SelfieWindow PickSelfie(string picture)
    {
        Assert.Contains("How would you like to take your selfie?", Commands.Texts(Screen<Popup>()));
        // Press(2) takes the gallery route, which the device then serves through "give".
        Press(2);
        // Device.Waiting holds pending device requests, and "give" can only answer once the picker
        // has opened.
        Assert.True(AppRun.Until(() => Device.Waiting.Any()));
        AppRun.Run("give " + picture);
        // The first time, the gallery opens a second time: the user closes it.
        AppRun.Run("wait 0.1");
        // A request still open after the wait is closed by a "give" with no path.
        if (Device.Waiting.Any())
        {
            AppRun.Run("give");
        }
        return Screen<SelfieWindow>();
    }

    static SelfieWindow TakeSelfie(string picture)
    {
        OpenSelfie();
        return PickSelfie(picture);
    }

    /// <summary>
    /// Takes an encrypted daily selfie and checks the local file and the server copy. It then
    /// deletes the selfie, and finally uploads one taken offline with the day's next change.
    /// </summary>
    [Fact]
    public void C34_DailySelfieEncrypted()
    {
        StartDiet();
        OpenSelfie();
        // Press(1) closes the question about how to take the selfie, so SaveToDevice can be tried
        // with nothing taken.
        Press(1);
        // Nothing to save before a picture is taken.
        Tap("SelfieWindow.SaveToDevice");
        Assert.Equal("Please take a picture in order to save your selfie.", Message());
        Press(1);
        Tap("SelfieWindow.RetakeImage");
        SelfieWindow selfie = PickSelfie(Picture("selfie.png"));
        Assert.Equal(750, selfie.PreviewImage.texture.width);
        Tap("SelfieWindow.RotateLeft");
        // RotateLeft turns 750 x 1000 into 1000 x 750, so the width becomes 1000.
        Assert.Equal(1000, selfie.PreviewImage.texture.width);
        Tap("SelfieWindow.SaveToDevice");
        Assert.Equal("Saved!", Message());
        Press(1);
        Tap("SelfieWindow.ApproveImage");
        Screen<FoodLogWindow>();

        DayLog day = LocalUser.Instance.CurrentLog;
        // The local copy for day 1 is 1.jpg in the persistent data path.
        byte[] local = File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "1.jpg"));
        Texture2D decrypted = new Texture2D(2, 2);
        // The stored bytes do not load as an image until they are decrypted with the day's
        // SelfieKey. Decrypted, the picture has the rotated width of 1000.
        Assert.False(decrypted.LoadImage(local));
        Assert.True(decrypted.LoadImage(Belmelor.Crypto.decrypt(local, day.SelfieKey)));
        Assert.Equal(1000, decrypted.width);
        ParseFile file = ParseObject.GetQuery("DayLog").GetAsync(day.ServerID).Result.Get<ParseFile>("Selfie");
        // The server file and the local encrypted file match byte for byte.
        Assert.Equal(local, new System.Net.Http.HttpClient().GetByteArrayAsync(file.Url).Result);

        // Reopened, the server keeps the picture; once deleted, it stays gone.
        Restart("Keto");
        // Waiting until the reloaded log is registered and synced means the server check that
        // follows reflects the restarted app.
        Assert.True(AppRun.Until(() => LocalUser.Instance.CurrentLog.Registered && !LocalUser.Instance.CurrentLog.Dirty && !LocalUser.Instance.CurrentLog.Syncing));
        Assert.True(ParseObject.GetQuery("DayLog").GetAsync(day.ServerID).Result.ContainsKey("Selfie"));
        OpenSelfie();
        Tap("SelfieWindow.RetakeImage");
        Assert.Equal("Permanently delete this image?", Message());
        // Press(2) confirms the deletion. After another restart, the window asks for a new picture
        // again.
        Press(2);
        Restart("Keto");
        OpenSelfie();
        Assert.Contains("How would you like to take your selfie?", Commands.Texts(Screen<Popup>()));

        // Taken while the server cannot be reached, the picture goes up with the day's next change.
        DayLog today = LocalUser.Instance.CurrentLog;
        AppRun.WithServerUnreachable(() =>
        {
            PickSelfie(Picture("offline.png"));
            Tap("SelfieWindow.ApproveImage");
            // Dirty and Syncing clear here even without a server. The check after the next change
            // shows the picture still goes up later.
            Assert.True(AppRun.Until(() => !today.Dirty && !today.Syncing));
        });
        // Adding food marks the day as changed, and the save that follows carries the pending
        // picture.
        today.AddFood(new EatenFood(Food()));
        Assert.True(AppRun.Until(() => !today.Dirty && !today.Syncing));
        Assert.True(ParseObject.GetQuery("DayLog").GetAsync(today.ServerID).Result.ContainsKey("Selfie"));
    }

    /// <summary>
    /// Takes selfies on day 1 and day 15, builds the before-and-after from them, and agrees to
    /// share it for promotion. The shared copy is checked as a FairUseImage row.
    /// </summary>
    [Fact]
    public void C33_FairUseOfTheBeforeAfterPicture()
    {
        StartDiet();
        TakeSelfie(Picture("day1.png"));
        Tap("SelfieWindow.ApproveImage");
        Screen<FoodLogWindow>();
        Tap("Toolbar.PushFoodReview");
        Screen<CalculatorWindow>();
        // Free users take a selfie once every 14 days.
        for (int day = 1; day < 15; day++)
        {
            Tap("CalculatorWindow.ForceNewDay");
            Press(2);
        }
        TakeSelfie(Picture("day15.png"));
        Tap("SelfieWindow.ApproveImage");
        Screen<FoodLogWindow>();
        Tap("Toolbar.PushFoodReview");

        Tap("Toolbar.PushMainMenu");
        Tap("MainMenu.CreateBeforeAfter");
        BeforeAfter picture = Screen<BeforeAfter>();
        // The window loads both selfies by itself. The right side is the latest one, labelled with
        // day 15 and the default 150 Lb.
        Assert.True(AppRun.Until(() => picture.LeftImage.texture != null && picture.RightImage.texture != null));
        Assert.Equal("Day 15: 150 Lb", picture.RightText.text);
        Tap("BeforeAfter.SaveImage");
        Assert.Contains("Is it okay if we use this photo for promotional purposes?", Message());
        // Press(2) agrees to share the picture, and the app then asks for a display name.
        Press(2);
        // The name is trimmed.
        AppRun.Run("type StringPopup.TextField   Jo @jo  ");
        Tap("StringPopup.ButtonPressed 1");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is Popup p && p.Message == "Image has been sent to our admins. Thank you for sharing!"));
        // Single fails if the name was stored untrimmed or if more than one row was stored.
        ParseObject row = ParseObject.GetQuery("FairUseImage").WhereEqualTo("DisplayName", "Jo @jo").FindAsync().Result.Single();
        Assert.EndsWith("_fairuse.png", row.Get<ParseFile>("Image").Url.ToString());
    }

    /// <summary>The grid editor's cells, opened from the main menu.</summary>
    static GridEditorButton[] OpenGridEditor()
    {
        Tap("Toolbar.PushMainMenu");
        Tap("MainMenu.EditFoodGrid");
        Screen<FoodGridEditorWindow>();
        // The short wait lets the editor create its cells. Unity gives no set order for
        // FindObjectsOfType, so cells are only indexed within one call's result.
        AppRun.Run("wait 0.1");
        return Object.FindObjectsOfType<GridEditorButton>();
    }

    static string LibraryRowHiddenFoods()
    {
        // Expects exactly one FitnessLibrary row. Its HiddenFoods field holds the hidden food IDs
        // as one string.
        return ParseObject.GetQuery("FitnessLibrary").FindAsync().Result.Single().Get<string>("HiddenFoods");
    }

    [Fact]
    public void C35_ChooseTheGridFoods()
    {
        StartDiet("Macros");
        GridEditorButton[] cells = OpenGridEditor();
        // A new user starts with every cell visible.
        Assert.All(cells, cell => Assert.True(cell.IsVisible));
        // The food is looked up before it is hidden, so its name can be checked on the grid
        // afterwards.
        BaseFood hidden = FoodDatabase.Instance.GetObject(cells[0].ID);
        cells[0].IsVisible = false;
        Tap("FoodGridEditorWindow.Save");
        Tap("Toolbar.PushMainMenu");
        Screen<CalculatorWindow>();
        Assert.DoesNotContain(hidden.DisplayName, Commands.Texts(CalculatorWindow.Instance));
        Assert.Contains(FoodDatabase.Instance.GetObject(cells[1].ID).DisplayName, Commands.Texts(CalculatorWindow.Instance));
        // With one food hidden, HiddenFoods is just that food's UniqueID, which is also the cell's
        // ID.
        Assert.True(AppRun.Until(() => LibraryRowHiddenFoods() == hidden.UniqueID));
    }

    [Fact]
    public void C35_HiddenFoodsComeBack()
    {
        StartDiet("Macros");
        GridEditorButton[] cells = OpenGridEditor();
        string a = cells[0].ID, c = cells[2].ID;
        cells[0].IsVisible = false;
        Tap("FoodGridEditorWindow.Save");
        Assert.True(AppRun.Until(() => LibraryRowHiddenFoods() == a));

        // What another device chose later comes back from the server.
        ParseObject row = ParseObject.GetQuery("FitnessLibrary").FindAsync().Result.Single();
        // The hidden list is replaced with c and stamped with the current time, as a later save
        // from another device would be.
        row["HiddenFoods"] = c;
        row["LastSavedUTC"] = System.DateTime.UtcNow;
        row.SaveAsync().Wait();
        Restart("Macros");
        // After the restart the local list holds only c, and a, hidden earlier on this device, is
        // visible again.
        Assert.True(AppRun.Until(() => LocalUser.Instance.HiddenFoods.SequenceEqual(new[] { c })));
        cells = OpenGridEditor();
        Assert.Equal(new[] { c }, cells.Where(cell => !cell.IsVisible).Select(cell => cell.ID));
    }

    /// <summary>
    /// Mails the day logs from a chosen first day, and brings a first day past the end back to the
    /// last day.
    /// </summary>
    [Fact]
    public void C36_MailMyFoodLogs()
    {
        StartDiet();
        BaseFood food = Food();
        EatAndStartNextDay();
        Tap("Toolbar.PushMainMenu");
        Tap("MainMenu.ExportDayLogs");
        // The numeric popup asks for the first day to export. Its default starts the export at day
        // 1.
        Tap("NumericPopup.ButtonPressed 1");
        Assert.True(AppRun.Until(() => Kept.Of("mail").Count == 1));
        string mail = Kept.Of("mail")[0];
        Assert.StartsWith("To: \nSubject: My Food Logs", mail);
        // Each day's header is "DAY n: date |calories Calories", with the calories as an int.
        Assert.Contains("DAY 1: " + System.DateTime.Today.ToShortDateString() + " |" + (int)food.Calories + " Calories", mail);
        // Each food is listed by name, followed by an HTML em space.
        Assert.Contains(food.DisplayName + "&emsp;", mail);

        // A start day past the last day is brought back to the last day.
        Tap("MainMenu.ExportDayLogs");
        // Day 9 is past the last day, 2, so the export starts at day 2.
        Screen<NumericPopup>().Value = 9;
        Tap("NumericPopup.ButtonPressed 1");
        Assert.True(AppRun.Until(() => Kept.Of("mail").Count == 2));
        Assert.DoesNotContain("DAY 1: ", Kept.Of("mail")[1]);
        Assert.Contains("DAY 2: ", Kept.Of("mail")[1]);
    }

    /// <summary>
    /// Erasing progress reports the day count and keeps everything on cancel. On confirm it
    /// restarts the app on day 1 with the old day rows gone from the server.
    /// </summary>
    [Fact]
    public void C37_EraseAllProgress()
    {
        StartDiet();
        EatAndStartNextDay();
        // The server IDs are read before the reset, because the local logs go away with it.
        string[] days = { FoodLogManager.Instance.GetLog(1).ServerID, FoodLogManager.Instance.GetLog(2).ServerID };
        Tap("Toolbar.PushMainMenu");
        Tap("MainMenu.PromptReset");
        Assert.Contains("Are you sure you want to erase 2 days of progress?", Message());
        // Cancel keeps everything.
        Press(1);
        Assert.Equal(2, LocalUser.DayCount);

        // A new Toolbar instance shows that the app has rebuilt itself.
        Toolbar before = Toolbar.Instance;
        Tap("MainMenu.PromptReset");
        Press(2);
        // The app starts again.
        Assert.True(AppRun.Until(() => Toolbar.Instance != before && Commands.CurrentScreen is CalculatorWindow && LocalUser.Instance.CurrentLog != null));
        Assert.Equal(1, LocalUser.DayCount);
        System.Collections.Generic.List<string> left = ParseObject.GetQuery("DayLog").FindAsync().Result.Select(r => r.ObjectId).ToList();
        Assert.DoesNotContain(days[0], left);
        Assert.DoesNotContain(days[1], left);
    }

    /// <summary>
    /// Suggesting an icon requires Pro. With Pro, a name already in the database is answered at
    /// once, and a new name is saved as a Suggestion row owned by the user.
    /// </summary>
    [Fact]
    public void C38_SuggestAFoodIcon()
    {
        StartDiet();
        Tap("Toolbar.PushMainMenu");
        Tap("MainMenu.SuggestIcon");
        // A Pro feature: the store opens.
        Screen<IAPMenu>();
        // Approving the Pro SKU sets HasPro straight away.
        Store.Approve("com.example.keto.pro");
        Assert.True(LocalUser.Instance.HasPro);
        // Tapping the store button again closes the store before the main menu is opened.
        Tap("Toolbar.PushIAPMenu");
        Tap("Toolbar.PushMainMenu");

        BaseFood known = Food();
        Tap("MainMenu.SuggestIcon");
        AppRun.Run("type StringPopup.TextField " + known.DisplayName);
        Tap("StringPopup.ButtonPressed 1");
        Assert.StartsWith("Good news! " + known.DisplayName + " is available already!", Message());
        Press(1);

        Tap("MainMenu.SuggestIcon");
        AppRun.Run("type StringPopup.TextField Kombucha");
        Tap("StringPopup.ButtonPressed 1");
        Assert.Equal("Thanks for the suggestion, it has been submitted.", Message());
        // The Owner pointer is compared with the current user, so rows with the same text from
        // other users do not count.
        Assert.True(AppRun.Until(() => ParseObject.GetQuery("Suggestion").WhereEqualTo("IconSuggestion", "Kombucha").FindAsync().Result
            .Any(row => row.Get<ParseObject>("Owner").ObjectId == ParseUser.CurrentUser.ObjectId)));
    }

    /// <summary>
    /// Each first-run settings row saves to LocalUser and to the user row. An age changed while
    /// offline reaches the server on a later retry.
    /// </summary>
    [Fact]
    public void C39_PersonalSettings()
    {
        AppRun.StartToMainScreen("Keto");
        // The first start opens the settings.
        Screen<SettingsMenu>();
        TapRow("fullname");
        AppRun.Run("type StringPopup.TextField Sam");
        Tap("StringPopup.ButtonPressed 1");
        TapRow("gender");
        // The gender row toggles on each tap, and after one tap it reads Male.
        Assert.Equal("Male", SetVariableButton.FindVariable("gender").GetValue());
        TapRow("age");
        Screen<NumericPopup>().Value = 41;
        Tap("NumericPopup.ButtonPressed 1");
        TapRow("metric");
        // Switching to metric converts the default 150 lbs: 150 / 2.20462 ≈ 68.04 KG.
        Assert.Equal("68.04 KG", SetVariableButton.FindVariable("weight").ValueField.text);
        TapRow("weight");
        Screen<NumericPopup>().Value = 80;
        // The 80 is entered in kilograms and stored in pounds: 80 × 2.20462 ≈ 176.37.
        Tap("NumericPopup.ButtonPressed 1");
        TapRow("exercise");
        // "give 2" picks the third level, "3 to 5 days a week", which is stored as the multiplier
        // 1.35.
        AppRun.Run("give 2");
        // Closing the list without a pick keeps the level.
        TapRow("exercise");
        AppRun.Run("give");
        Assert.Equal("3 to 5 days a week", SetVariableButton.FindVariable("exercise").ValueField.text);
        // One tap on the breakfast row turns its reminder off.
        TapRow("breakfast");
        TapRow("onetouch");
        Assert.StartsWith("With this enabled, tap a food once", Message());
        Press(1);

        Assert.Equal("Sam", LocalUser.Instance.FullName);
        Assert.True(LocalUser.Instance.IsMale);
        Assert.False(LocalUser.Instance.RemindBreakfast);
        ParseUser row = UserRow();
        Assert.Equal(41, row.Get<int>("Age"));
        Assert.True(row.Get<bool>("UsesMetric"));
        Assert.Equal(176.37f, row.Get<float>("CurrentWeightInLbs"), 0.01f);
        Assert.Equal(1.35f, row.Get<float>("ExerciseMultiplier"));
        Assert.True(row.Get<bool>("UsesOneTouchEat"));

        // Changed while the server cannot be reached, the age goes up when the app retries.
        AppRun.Run("wait 1");
        AppRun.WithServerUnreachable(() =>
        {
            TapRow("age");
            Screen<NumericPopup>().Value = 42;
            Tap("NumericPopup.ButtonPressed 1");
            AppRun.Run("wait 0.2");
        });
        // Age 42 appears on the server only once it can be reached again.
        Assert.True(AppRun.Until(() => UserRow().Get<int>("Age") == 42));
    }

    /// <summary>
    /// The grid tutorial shows after the first food and not after the second. The intro tutorial,
    /// replayed from help, draws above the rest of the UI and returns to help.
    /// </summary>
    [Fact]
    public void C42_GridAndIntroTutorials()
    {
        StartDiet();
        BaseFood food = Food();
        CalculatorWindow.Instance.EatFood(food, 1f);
        // One frame lets the tutorial appear after EatFood.
        Engine.Frame();
        GridTutorial grid = AppRun.Find<GridTutorial>();
        Assert.True(grid.DayTutorial.activeSelf);
        Tap("GridTutorial.ShowCalorieTutorial");
        Assert.True(grid.CalorieTutorial.activeSelf);
        Tap("TutorialPanel.CloseTutorial");
        Assert.False(grid.gameObject.activeSelf);
        // The grid tutorial shows only after the first food.
        CalculatorWindow.Instance.EatFood(food, 1f);
        Assert.False(grid.gameObject.activeSelf);

        Tap("Toolbar.PushMainMenu");
        Tap("MainMenu.FAQClicked");
        Screen<HelpMenu>();
        Tap("HelpMenu.PushAppTutorial");
        IntroTutorial intro = Screen<IntroTutorial>();
        // A Canvas with sorting order 120 draws above canvases with a lower order.
        Assert.Equal(120, intro.GetComponent<Canvas>().sortingOrder);
        AppRun.Run("wait 0.1");
        Tap("IntroTutorial.Next");
        // Pages[1] is the second page, and a second Next ends the tutorial and returns to the help
        // menu.
        Assert.True(intro.Pages[1].activeSelf);
        Tap("IntroTutorial.Next");
        Screen<HelpMenu>();
        Tap("HelpMenu.TutorialOver");
        Assert.StartsWith("That's all for now!", Message());
    }

    /// <summary>
    /// Adds a second day-1 row on the server, as another device would, then runs the help menu's
    /// error check. The check keeps the day 1 that holds the food, reboots the app, and on a second
    /// run offers the support mail.
    /// </summary>
    [Fact]
    public void C43_RepairDuplicateDayLogs()
    {
        StartDiet();
        EatAndStartNextDay();
        DayLog mine = FoodLogManager.Instance.GetLog(1);
        // The server IDs are read only once both logs are registered.
        Assert.True(AppRun.Until(() => !mine.Dirty && !mine.Syncing && LocalUser.Instance.CurrentLog.Registered));
        string[] kept = { mine.ServerID, LocalUser.Instance.CurrentLog.ServerID };
        // Another device made its own day 1.
        ParseObject duplicate = new ParseObject("DayLog");
        duplicate["Day"] = 1;
        duplicate["Owner"] = ParseUser.CurrentUser;
        // The copy has the same owner and an ACL limited to that user, so the user's own queries
        // find it. It has no foods.
        duplicate.ACL = new ParseACL(ParseUser.CurrentUser);
        duplicate.SaveAsync().Wait();

        Tap("Toolbar.PushMainMenu");
        Tap("MainMenu.FAQClicked");
        Tap("HelpMenu.MonitorErrorCheck");
        // The check finds two day-1 rows, removes one, and asks to reboot.
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is Popup p && p.Message == "We fixed some errors checking your account, the app will now reboot."));
        Toolbar before = Toolbar.Instance;
        Press(1);
        Assert.True(AppRun.Until(() => Toolbar.Instance != before && Commands.CurrentScreen is CalculatorWindow));
        // The day 1 log with the food is kept, and the user points at the latest day.
        Assert.Equal(kept.OrderBy(id => id), ParseObject.GetQuery("DayLog").FindAsync().Result.Select(r => r.ObjectId).OrderBy(id => id));
        Assert.Equal(kept[1], UserRow().Get<string>("CurrentDayID"));

        // With nothing to fix, the check offers the support mail.
        Tap("Toolbar.PushMainMenu");
        Tap("MainMenu.FAQClicked");
        Tap("HelpMenu.MonitorErrorCheck");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is Popup p && p.Message == "No common errors found. Press Okay to contact support."));
        Press(1);
        // Single also checks that this test recorded no earlier mail.
        Assert.Contains("Subject: Keto Support Request", Kept.Of("mail").Single());
    }
}
