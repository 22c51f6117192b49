/*
 * Drives the standalone fasting app end to end through the AppRun harness: each test starts a
 * fresh device on the fast picker, sends "tap", "give", "type" and "wait" commands, and checks the
 * screens, LocalUser state, the device notices recorded by Kept, and the FastLog and user rows on
 * the Parse server. The helpers build on one another: Tap fails the test as soon as a command
 * prints anything, On waits for an exact screen type that has finished loading, and Dialog, Enter,
 * Type, StartFast and EndFast are fixed sequences of those two. Saved waits until the log has been
 * registered and sent before reading the server, so row checks never see a half-written fast. The
 * helpers expect a set screen on top, for example EndFast must be called from the fast screen.
 */
using System;
using System.Globalization;
using System.Linq;
using Parse;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The fasting tracker: starting, watching, ending, reviewing and editing fasts.</summary>
public class FastingTests
{
    /// <summary>
    /// Read from LocalUser on every access, so after a new fast starts this is the new fast; tests
    /// that must keep one log across several fasts copy it into a local first.
    /// </summary>
    static FastLog Fast => LocalUser.Instance.CurrentFast;

    /// <summary>A fresh device on the fast picker.</summary>
    static void Start()
    {
        // The picker must be on top and started before any SelectScreen handler is tapped.
        AppRun.StartToMainScreen("Fasting");
        On<SelectScreen>();
    }

    static void Tap(string handler)
    {
        // Any text the command prints counts as a failure here, so an unknown handler or a refused
        // tap stops the test at the tap itself instead of at a later assert.
        Assert.Equal(string.Empty, AppRun.Run("tap " + handler));
    }

    /// <summary>
    /// Runs frames until that screen is on top (an exact type, as popups derive from each other),
    /// then one more, so that it has started.
    /// </summary>
    static T On<T>() where T : UIState
    {
        // Comparing with GetType() rather than "is" keeps a derived popup from being taken for its
        // base; IsLoading must also be false so handlers are not tapped mid-load.
        Assert.True(AppRun.Until(() => Commands.CurrentScreen != null && Commands.CurrentScreen.GetType() == typeof(T) && !Commands.CurrentScreen.IsLoading), "no " + typeof(T).Name + " on top");
        T screen = (T)Commands.CurrentScreen;
        Engine.Frame();
        return screen;
    }

    /// <summary>The message of the dialog on top; its first button closes it.</summary>
    static string Dialog()
    {
        // The message is read before the button is tapped, because the tap closes the popup and
        // CurrentScreen moves to whatever lies beneath it.
        string message = On<Popup>().Message;
        Tap("Popup.ButtonPressed 1");
        return message;
    }

    /// <summary>Types the number on the number popup's keyboard and taps its button.</summary>
    static void Enter(string number)
    {
        On<NumericPopup>();
        // Switches the popup to keyboard entry before the number is given; F1 relies on the same
        // order to see the typed value in NumberValue.
        Tap("NumericPopup.AcceptKeyboardInput");
        AppRun.Run("give " + number);
        // The short wait lets the popup take in the given number before button 1 confirms it.
        AppRun.Run("wait 0.1");
        Tap("NumericPopup.ButtonPressed 1");
    }

    /// <summary>Types the text into the string popup and taps its button.</summary>
    static void Type(string text)
    {
        On<StringPopup>();
        AppRun.Run("type StringPopup.TextField " + text);
        Tap("StringPopup.ButtonPressed 1");
    }

    /// <summary>A preset fast with no weight, on its fast screen.</summary>
    static FastScreen StartFast(int hours = 16)
    {
        // The hours go straight into the handler name, so StartFast(16) taps
        // "SelectScreen.EnterFast 16"; tests that want a weight answer the popup themselves, as F1
        // and F8 do.
        Tap("SelectScreen.EnterFast " + hours);
        return On<FastScreen>();
    }

    /// <summary>Ends the fast, skips the summary's count and goes back to the picker.</summary>
    static void EndFast()
    {
        Tap("FastScreen.ActivateEndGoal");
        On<GoalScreen>();
        // Skips the growing elapsed count so the summary's final values are shown at once.
        Tap("GoalScreen.EndElapsedGrow");
        // A rating popup may come up after a fast ends; it is dismissed only when present so the
        // next tap reaches the goal screen either way.
        if (Commands.CurrentScreen is RatingPopup)
        {
            Tap("RatingPopup.AskMeLater");
        }
        Tap("GoalScreen.ActivateNewSelect");
        On<SelectScreen>();
    }

    /// <summary>The fast's row on the server, once what the device holds has been sent.</summary>
    static ParseObject Saved(FastLog log)
    {
        // ServerID is only filled in once the log is Registered, and Dirty or Syncing would mean
        // the server row is still behind the device; the server is queried only after all three
        // conditions hold.
        Assert.True(AppRun.Until(() => log.Registered && !log.Dirty && !log.Syncing));
        return ParseObject.GetQuery("FastLog").GetAsync(log.ServerID).Result;
    }

    /// <summary>A time as the fast screens show it on a 12-hour clock: "06:05 pm".</summary>
    static string Clock(DateTime local)
    {
        // "hh" gives 12 for both midnight and noon hours, so 00:30 becomes "12:30 am", 12:10
        // becomes "12:10 pm" and 18:05 becomes "06:05 pm"; the invariant culture keeps the digits
        // and separator the same on every machine.
        return local.ToString("hh:mm ", CultureInfo.InvariantCulture) + (local.Hour < 12 ? "am" : "pm");
    }

    /// <summary>A local time as the date-time picker is answered, to the minute.</summary>
    static DateTime Pick(DateTime local)
    {
        // Seconds are dropped because the picker answer is given to the minute: 14:37:52 is sent
        // as 14:37 and 14:37:00 is returned, so callers can compare it exactly with the stored
        // start date.
        DateTime minute = new DateTime(local.Year, local.Month, local.Day, local.Hour, local.Minute, 0);
        AppRun.Run("give " + minute.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
        return minute;
    }

    static string Row(string variable)
    {
        // FindIndex is zero-based and the selector adds 1, so a metric row at index 2 gives
        // "ChangeVariableButton#3"; a variable with no row gives -1 and so "#0".
        return "ChangeVariableButton#" + (Commands.Find("ChangeVariableButton").FindIndex(c => ((ChangeVariableButton)c).VariableName == variable) + 1);
    }

    static void GrantFastingPro()
    {
        // The product id is built from the running product's name in lower case, so the same call
        // grants Fasting Pro both in the fasting app and in a diet app that hosts the fasting
        // part.
        Store.Approve("com.example." + Settings.ProductName.ToLowerInvariant() + ".fasting_pro");
    }

    [Fact]
    public void F1_StartPresetFast()
    {
        Start();
        Tap("SelectScreen.EnterFast 36");
        // A 36-hour preset asks about weight first; button 2 answers yes and opens the weight
        // popup.
        Assert.Equal("Would you like to record your weight at the start and end of this fast?", On<Popup>().Message);
        Tap("Popup.ButtonPressed 2");
        // A weight past the popup's range is held at 999; cancelling starts no fast.
        NumericPopup weight = On<NumericPopup>();
        Tap("NumericPopup.AcceptKeyboardInput");
        AppRun.Run("give 2000");
        AppRun.Run("wait 0.1");
        // 2000 is typed but the field shows the popup's ceiling.
        Assert.Equal("999.0", weight.NumberValue.text);
        Tap("NumericPopup.Cancel");
        On<SelectScreen>();
        // Cancelling the weight must leave no log behind, not even an inactive one.
        Assert.Empty(FastLogManager.Instance.GetAll());

        Tap("SelectScreen.EnterFast 36");
        Tap("Popup.ButtonPressed 2");
        Enter("170");
        FastScreen screen = On<FastScreen>();
        // 36 hours is shown as whole days, so it reads "1 Day".
        Assert.Equal("1 Day", screen.DayTimeText.text);
        ParseObject row = Saved(Fast);
        Assert.Equal(170f, Convert.ToSingle(row["StartWeight"]));
        Assert.True(row.Get<bool>("FastActive"));
        // The goal lies exactly 36 hours after the start on the server row.
        Assert.Equal(TimeSpan.FromHours(36), row.Get<DateTime>("GoalTime") - row.Get<DateTime>("StartDate"));
        // The start weight is also copied to the user's own start weight.
        Assert.Equal(170f, LocalUser.Instance.StartWeightInLbs);

        // Inside a diet app, a Fasting Pro user's fasting part is scene 2.
        AppRun.StartToMainScreen("Keto");
        // A fresh diet app may land on its first-run settings or on the calculator; either one
        // means it has started.
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is SettingsMenu || Commands.CurrentScreen is CalculatorWindow));
        GrantFastingPro();
        SceneManager.LoadScene(2);
        On<SelectScreen>();
        Assert.IsType<FastScreen>(StartFast());
        Assert.True(Saved(Fast).Get<bool>("FastActive"));
    }

    [Fact]
    public void F2_StartCustomFast()
    {
        Start();
        Tap("SelectScreen.ActivateCustom");
        CustomTimeScreen custom = On<CustomTimeScreen>();
        // A new custom fast offers one hour and no days by default.
        Assert.Equal("01", custom.HourText.text);
        // No time at all starts nothing.
        Tap("CustomTimeScreen.SetHours -1");
        // With days and hours both at zero, the tap is expected to change nothing.
        Tap("CustomTimeScreen.EnterFastTime");
        AppRun.Run("wait 0.2");
        // Same screen object after the wait: nothing was pushed over it.
        Assert.Same(custom, Commands.CurrentScreen);

        Tap("CustomTimeScreen.SetDays 1");
        Tap("CustomTimeScreen.SetHours 2");
        // After the day step and the hour step the fields read one day and two hours; started,
        // that is 26 hours, shown as "1 Day" and checked on the row as EndDate minus StartDate.
        Assert.Equal("01", custom.DayText.text);
        Assert.Equal("02", custom.HourText.text);
        Tap("CustomTimeScreen.EnterFastTime");
        Assert.Equal("1 Day", On<FastScreen>().DayTimeText.text);
        ParseObject row = Saved(Fast);
        Assert.Equal(TimeSpan.FromHours(26), row.Get<DateTime>("EndDate") - row.Get<DateTime>("StartDate"));
    }

    [Fact]
    public void F3_FavouriteFasts()
    {
        Start();
        Tap("SelectScreen.ActivateCustom");
        // The default one-hour custom fast, ended at once, gives the single log the favourite
        // tests work on.
        Tap("CustomTimeScreen.EnterFastTime");
        On<FastScreen>();
        EndFast();
        Tap("SelectScreen.ActivateSaved 0");
        // Free users are stopped at the favourite slot itself.
        Assert.StartsWith("Sorry, Favorite Fasts are only available to Pro users.", Dialog());

        GrantFastingPro();
        Tap("SelectScreen.ActivateLogsWindow");
        On<LogsScreen>();
        Tap("LogsScreen.SetFastAsFavorite");
        Assert.Equal("We've set this Fast as a new Favorite!", Dialog());
        // Setting the favourite saves in the background; the wait keeps the next tap from landing
        // on a loading screen.
        Assert.True(AppRun.Until(() => !Commands.CurrentScreen.IsLoading));
        Assert.True(Saved(FastLogManager.Instance.LatestLog).Get<bool>("FastFavorite"));
        Tap("LogsScreen.ActivateSelect");
        SelectScreen select = On<SelectScreen>();
        // The favourite's button is looked up by its child position; child 2 holds its hour count
        // and child 1 its last-attempted line.
        Transform slot = select.SavedFastButtons.GetChild(1);
        Assert.Equal("01", slot.GetChild(2).GetComponent<UnityEngine.UI.Text>().text);
        Assert.StartsWith("Last Attempted ", slot.GetChild(1).GetComponent<UnityEngine.UI.Text>().text);

        // The favourite opens the custom screen with its length, and runs again.
        Tap("SelectScreen.ActivateSaved 0");
        CustomTimeScreen custom = On<CustomTimeScreen>();
        Assert.Equal("01", custom.HourText.text);
        // The star is drawn gold because this length is a saved favourite.
        Assert.Equal(custom.FavoriteGold, custom.FaveStar.color);
        Tap("CustomTimeScreen.ActivateFast");
        On<FastScreen>();
        // Running the favourite adds a second log rather than reopening the first.
        Assert.Equal(2, FastLogManager.Instance.GetAll().Count);
    }

    [Fact]
    public void F4_FastTimer()
    {
        Start();
        FastScreen screen = StartFast();
        // Counting down a 16-hour fast a moment after the start leaves just under 16 hours, shown
        // as 15 hours 59 minutes.
        Assert.Equal("15  59", screen.TimerText.text);
        Assert.Equal("Fast Time", screen.DayTimeText.text);
        Assert.Equal(Clock(Fast.StartDate.ToLocalTime()), screen.StartTimeText.text);
        // The end time is the local start plus the 16 preset hours.
        Assert.Equal(Clock(Fast.StartDate.ToLocalTime().AddHours(16)), screen.EndTimeText.text);
        // Exactly one end notice is scheduled for the fast.
        Assert.Single(Kept.Of("android"), t => t.Contains("You've reached the end of your 16 hour fast!"));

        Tap("FastScreen.ChangeCountdownType");
        AppRun.Run("wait 0.1");
        // Counting up from a fresh start shows zero hours and zero minutes, and the choice is
        // stored on LocalUser.
        Assert.Equal("00  00", screen.TimerText.text);
        Assert.False(LocalUser.Instance.TimerCountingDown);

        // Back after a restart: the fast and the count-up stay, and no second end notice is set.
        AppRun.Restart("Fasting");
        // The restart goes straight back to the running fast, not to the picker.
        screen = On<FastScreen>();
        AppRun.Run("wait 0.1");
        Assert.Equal("00  00", screen.TimerText.text);
        Assert.DoesNotContain(Kept.Of("android"), t => t.Contains("You've reached the end"));
    }

    [Fact]
    public void F5_WaterAndSalt()
    {
        Start();
        FastScreen screen = StartFast();
        Tap("FastScreen.TapWaterOrSalt true");
        Tap("FastScreen.TapWaterOrSalt true");
        Tap("FastScreen.TapWaterOrSalt false");
        // Two water taps and one salt tap: water counts half a glass a tap (2 × 0.5 = 1.0) and
        // salt one gram.
        Assert.Equal("1.0", screen.WaterLevelText.text);
        Assert.Equal("1", screen.SaltLevelText.text);

        // With the +/- buttons open, water cannot go below none.
        Tap("FastScreen.RevealOrHideWaterAndSalt");
        Assert.True(screen.WaterButtons.gameObject.activeSelf);
        // Three decrements from 1.0 would reach -0.5; the level stops at 0.0 instead.
        for (int i = 0; i < 3; i++)
        {
            Tap("FastScreen.AdjustWaterLevel false");
        }
        Assert.Equal("0.0", screen.WaterLevelText.text);
        Tap("FastScreen.AdjustWaterLevel true");
        Tap("FastScreen.RevealOrHideWaterAndSalt");
        // One increment from zero gives 0.5, which is what the row must hold.
        Assert.Equal("0.5", screen.WaterLevelText.text);
        AppRun.Run("wait 0.6");
        ParseObject row = Saved(Fast);
        // Water and salt are stored on the fast's row as WaterGlasses and SaltGrams.
        Assert.Equal(0.5f, Convert.ToSingle(row["WaterGlasses"]));
        Assert.Equal(1f, Convert.ToSingle(row["SaltGrams"]));
    }

    [Fact]
    public void F6_CorrectRunningFastTimes()
    {
        Start();
        FastScreen screen = StartFast();
        // True edits the start time; false, below, edits the end time.
        Tap("FastScreen.ActivateDateTimeChange true");
        DateTime start = Pick(DateTime.Now.AddHours(-2));
        Assert.Equal(Clock(start), screen.StartTimeText.text);
        // Saved as the UTC form of the picked local minute.
        Assert.Equal(start.ToUniversalTime(), Saved(Fast).Get<DateTime>("StartDate"));
        // Moving a 16-hour fast's start two hours earlier, with its end kept, makes it 18 hours,
        // and the end notice is rescheduled with that length.
        Assert.Contains(Kept.Of("android"), t => t.Contains("You've reached the end of your 18 hour fast!"));

        // An end in the past is not taken.
        DateTime end = Fast.EndDate;
        string shown = screen.EndTimeText.text;
        Tap("FastScreen.ActivateDateTimeChange false");
        // A picked end one hour ago must leave both the shown end and the stored EndDate as they
        // were.
        Pick(DateTime.Now.AddHours(-1));
        Assert.Equal(shown, screen.EndTimeText.text);
        Assert.Equal(end, Fast.EndDate);
        // A later end moves the end notice with it.
        Tap("FastScreen.ActivateDateTimeChange false");
        end = Pick(DateTime.Now.AddHours(3));
        string notice = Kept.Of("android").Last(t => t.Contains("Fast Completed!"));
        // The notice's second comma-separated field is its delay in milliseconds; for an end three
        // hours away that is about 10,800,000, and it must match the time left within a minute
        // either way.
        Assert.InRange((end - DateTime.Now).TotalMilliseconds - long.Parse(notice.Split(", ")[1]), -60000, 60000);

        // The time popup keeps the time it shows when confirmed.
        ChangeFastPopup popup = (ChangeFastPopup)Engine.Template(typeof(ChangeFastPopup));
        popup.ChangeStart = true;
        SplashManager.Instance.Push(popup);
        AppRun.Run("wait 0.1");
        Tap("ChangeFastPopup.ActivateNewTime");
        Assert.True(DateTime.UtcNow - SaveSystem.GetDate("StartTime_UTC", DateTime.MinValue) < TimeSpan.FromMinutes(1));
    }

    [Fact]
    public void F7_HungryEncouragement()
    {
        Start();
        // With the goal under an hour away there is only a word of support.
        Tap("SelectScreen.ActivateCustom");
        // The default custom fast lasts one hour, so its goal is less than an hour away from the
        // start.
        Tap("CustomTimeScreen.EnterFastTime");
        On<FastScreen>();
        Tap("FastScreen.DisplayEncouragement");
        Assert.Equal("You can do this!\n\nYour goal is within reach, just a little longer!!!", Dialog());
        // In that case no "Keep Going!" notices are scheduled.
        Assert.DoesNotContain(Kept.Of("android"), t => t.Contains("Keep Going!"));
        EndFast();

        StartFast();
        Tap("FastScreen.DisplayEncouragement");
        Assert.StartsWith("That's ok! We'll send you some encouragement over the next hour", Dialog());
        // The encouragement texts come from the server config as one string split on ';'; each of
        // the four scheduled notices must carry one of them.
        string[] messages = ParseConfig.CurrentConfig.Get<string>("FastEncouragement").Split(';');
        Assert.Equal(4, Kept.Of("android").Count(t => t.Contains("Keep Going!") && messages.Any(t.Contains)));
        // A single congratulation notice is scheduled alongside them.
        Assert.Single(Kept.Of("android"), t => t.Contains("Congratulations!"));
        // The hungry tap time is set about an hour ahead, so it must be later than 59 minutes from
        // now.
        Assert.True(LocalUser.Instance.LastHungryTapTime > DateTime.UtcNow.AddMinutes(59));
    }

    [Fact]
    public void F8_EndFastAndSummary()
    {
        Start();
        Tap("SelectScreen.EnterFast 36");
        Tap("Popup.ButtonPressed 2");
        Enter("170");
        On<FastScreen>();
        // Closing the end-weight popup without its button leaves the fast running.
        Tap("FastScreen.ActivateEndGoal");
        Assert.Equal("End Weight", On<NumericPopup>().Message);
        Tap("NumericPopup.Cancel");
        On<FastScreen>();
        Assert.True(Fast.FastActive);

        Tap("FastScreen.ActivateEndGoal");
        // Ending now asks for the end weight first; 168 is entered against the start weight of
        // 170.
        Enter("168");
        GoalScreen goal = On<GoalScreen>();
        // The zero hours and minutes draw empty bars (-500 empty, 20 full).
        Assert.InRange(goal.ElapsedBar_01.offsetMax.x, -500f, -490f);
        Assert.InRange(goal.ElapsedBar_02.offsetMax.x, -500f, -490f);
        Tap("GoalScreen.EndElapsedGrow");
        // The fast lasted under a minute, so the counts read zero hours and zero minutes.
        Assert.Equal("00 Hours", goal.ElapsedText_01.text);
        Assert.Equal("00 Minutes", goal.ElapsedText_02.text);
        // No records total yet for this first fast.
        Assert.Equal("0", goal.RecordsParent.TotalText.text);
        // The fast's start date is among the dates under the summary bars.
        Assert.Contains(DisplayDateTime.DateToCalendarFormat(Fast.StartDate, false, false), Commands.Texts(goal.BarDatesParent));
        // Ending the fast schedules a notice inviting the next one.
        Assert.Contains(Kept.Of("android"), t => t.Contains("Ready to Fast?"));
        ParseObject row = Saved(Fast);
        // The row is marked inactive and holds the end weight.
        Assert.False(row.Get<bool>("FastActive"));
        Assert.Equal(168f, Convert.ToSingle(row["EndWeight"]));
    }

    [Fact]
    public void F9_BrowseHistory()
    {
        Start();
        // Eight finished 16-hour fasts, one a day, handed over newest first.
        for (int i = 1; i <= 8; i++)
        {
            // A weight of -1f is shown as "--- lbs."; i runs from 1 to 8 so the logs start one to
            // eight days ago, newest added first.
            FastLog log = new FastLog(DateTime.UtcNow.AddDays(-i), 16, -1f);
            log.FastActive = false;
            FastLogManager.Instance.AddObject(log);
        }
        Tap("SelectScreen.ActivateLogsWindow");
        LogsScreen logs = On<LogsScreen>();
        // The logs open on the newest fast, counted as the last of eight.
        Assert.Equal("Fast #8 of 8", logs.FastNumberText.text);
        Assert.Equal(DisplayDateTime.DateToCalendarFormat(DateTime.Now.AddDays(-1), false, false), logs.LogDateText.text);
        Assert.Equal("00  16  00", logs.FastTimeText.text);
        Assert.Equal("--- lbs.", logs.StartWeightText.text);
        // Stepping back from the newest fast leaves it where it is.
        Tap("LogsScreen.MoveThroughLogs false");
        Assert.Equal("Fast #8 of 8", logs.FastNumberText.text);
        // Six steps from #8 reach #2.
        for (int i = 0; i < 6; i++)
        {
            Tap("LogsScreen.MoveThroughLogs true");
        }
        Assert.Equal("Fast #2 of 8", logs.FastNumberText.text);
        // #2 matches GetAll()[1], so the list runs oldest first with #1 at index 0.
        Assert.Equal(DisplayDateTime.DateToCalendarFormat(FastLogManager.Instance.GetAll()[1].StartDate.ToLocalTime(), false, false), logs.LogDateText.text);
        // Free users see only the newest seven.
        Tap("LogsScreen.MoveThroughLogs true");
        Assert.StartsWith("Sorry, only Pro users can see Fasts past this point.", Dialog());
        Assert.Equal("Fast #2 of 8", logs.FastNumberText.text);
    }

    [Fact]
    public void F10_EditPastFast()
    {
        Start();
        StartFast();
        EndFast();
        // Kept in a local because the server row of this exact log is read after the edits.
        FastLog log = FastLogManager.Instance.LatestLog;
        Tap("SelectScreen.ActivateLogsWindow");
        LogsScreen logs = On<LogsScreen>();
        // A start after now is refused.
        Tap("LogsScreen.ChangeFastDateTime true");
        Pick(DateTime.Now.AddHours(1));
        Assert.StartsWith("Sorry, the new Start Time you selected was invalid.", Dialog());

        Tap("LogsScreen.ChangeFastDateTime true");
        // Three hours before now is accepted and shown at once.
        DateTime start = Pick(DateTime.Now.AddHours(-3));
        Assert.Equal(Clock(start), logs.StartTimeText.text);
        // Each edit saves in the background; waiting between edits keeps the next popup from
        // opening on a loading screen.
        Assert.True(AppRun.Until(() => !logs.IsLoading));
        Tap("LogsScreen.ChangeFastWeight true");
        Enter("175");
        Assert.Equal("175 Lbs", logs.StartWeightText.text);
        Assert.True(AppRun.Until(() => !logs.IsLoading));
        Tap("LogsScreen.ChangeFastWater");
        Enter("2.5");
        Assert.True(AppRun.Until(() => !logs.IsLoading));
        // All three edits must reach the same server row.
        ParseObject row = Saved(log);
        Assert.Equal(start.ToUniversalTime(), row.Get<DateTime>("StartDate"));
        Assert.Equal(175f, Convert.ToSingle(row["StartWeight"]));
        Assert.Equal(2.5f, Convert.ToSingle(row["WaterGlasses"]));

        // In metric the popup starts at the weight in kilograms: accepting it keeps the weight.
        Tap("SplashManager.PushSettingsMenu");
        On<FastingSettings>();
        // Switching to metric changes how weights are shown and what the popup offers.
        Tap(Row("metric") + ".Tapped");
        Tap("SplashManager.PushFastOrSelect");
        On<SelectScreen>();
        Tap("SelectScreen.ActivateLogsWindow");
        logs = On<LogsScreen>();
        Tap("LogsScreen.ChangeFastWeight true");
        On<NumericPopup>();
        Tap("NumericPopup.ButtonPressed 1");
        // 175 lbs is about 79.4 kg and is offered as 79; accepting that leaves the weight shown as
        // "79 KG".
        Assert.Equal("79 KG", logs.StartWeightText.text);
    }

    [Fact]
    public void F11_DeleteFasts()
    {
        Start();
        // Two finished fasts, so a delete leaves one behind.
        StartFast();
        EndFast();
        StartFast();
        EndFast();
        Tap("SelectScreen.ActivateLogsWindow");
        LogsScreen logs = On<LogsScreen>();
        Tap("LogsScreen.ActivateFastLogDeleteDialogue");
        // Deleting one fast is refused for free users.
        Assert.StartsWith("Sorry, only Pro users can individually delete Fasts.", Dialog());

        GrantFastingPro();
        FastLog second = FastLogManager.Instance.LatestLog;
        // The server id is taken before the delete, while the log still exists.
        string id = Saved(second).ObjectId;
        Tap("LogsScreen.ActivateFastLogDeleteDialogue");
        Assert.Equal("Are you sure you want to delete Fast #2?", On<Popup>().Message);
        // Button 2 confirms the delete.
        Tap("Popup.ButtonPressed 2");
        // The remaining fast is renumbered as #1 of 1.
        Assert.Equal("Fast #1 of 1", logs.FastNumberText.text);
        // The deleted row is gone from the server as well.
        Assert.DoesNotContain(ParseObject.GetQuery("FastLog").FindAsync().Result, r => r.ObjectId == id);

        Tap("SplashManager.PushMainMenu");
        FastingMainMenu menu = On<FastingMainMenu>();
        for (int i = 0; i < 2; i++)
        {
            // The second time there is nothing left to delete.
            Tap("FastingMainMenu.TappedDeleteAllFasts");
            Assert.Equal("Delete all fasts?", On<Popup>().Title);
            Tap("Popup.ButtonPressed 2");
            // Delete-all runs in the background; local and server checks wait for the menu to stop
            // loading.
            Assert.True(AppRun.Until(() => !menu.IsLoading));
            Assert.Empty(FastLogManager.Instance.GetAll());
            Assert.Empty(ParseObject.GetQuery("FastLog").FindAsync().Result);
        }
    }

    [Fact]
    public void F12_CompareBeforeAndAfter()
    {
        // A picture shipped with the resources stands for the gallery's answer.
        string picture = System.IO.Path.Combine(Settings.ResourcesFolder, "Icons", "default.png");
        Start();
        StartFast();
        // Reopened, a fast with no photos shows none.
        AppRun.Restart("Fasting");
        On<FastScreen>();
        Tap("SplashManager.PushComparison");
        ComparisonScreen comparison = On<ComparisonScreen>();
        AppRun.Run("wait 0.2");
        // Opening the screen must not record any exception.
        Assert.Empty(Kept.Of("exception"));
        // With no photos both pick buttons stay visible.
        Assert.True(comparison.LeftPicButton.gameObject.activeSelf && comparison.RightPicButton.gameObject.activeSelf);
        Tap("ComparisonScreen.SaveImage");
        Assert.StartsWith("You need to set both images before you can save.", Dialog());

        string today = DisplayDateTime.DateToCalendarFormat(DateTime.Now, false, false);
        foreach (string side in new[] { "Left", "Right" })
        {
            Tap("ComparisonScreen.Pick" + side + "Image");
            // Button 2 chooses the gallery; the device then waits for a picture file, which is
            // given as the path.
            Tap("Popup.ButtonPressed 2");
            Assert.True(AppRun.Until(() => Device.Waiting.Contains("picture file")));
            AppRun.Run("give " + picture);
        }
        Assert.NotNull(comparison.LeftImage.texture);
        Assert.NotNull(comparison.RightImage.texture);
        // Each caption pairs its side with the day the photo was set.
        Assert.Equal("Before, " + today, comparison.LeftText.text);
        Assert.Equal("After, " + today, comparison.RightText.text);
        Tap("ComparisonScreen.SaveImage");
        // Saving reports success and then stores one combined image in the gallery.
        Assert.StartsWith("Image Created!", On<Popup>().Message);
        Tap("Popup.ButtonPressed 1");
        Assert.Single(Kept.Of("gallery"));
        ParseObject row = Saved(Fast);
        // The before photo is stored on the fast's row as a file.
        Assert.NotNull(row.Get<ParseFile>("BeforeSelfie"));

        // The photos are found again on the next start, with their captions.
        AppRun.Restart("Fasting");
        On<FastScreen>();
        Tap("SplashManager.PushComparison");
        comparison = On<ComparisonScreen>();
        // After the restart the photos load back in the background, so the test waits for both
        // textures.
        Assert.True(AppRun.Until(() => comparison.LeftImage.texture != null && comparison.RightImage.texture != null));
        Assert.Equal("Before, " + today, comparison.LeftText.text);
        Assert.NotNull(Saved(Fast).Get<ParseFile>("BeforeSelfie"));

        // A removed photo stays removed when the screen opens again.
        Tap("ComparisonScreen.RemoveImageActivate true");
        // Button 2 confirms the removal, and the caption loses its date.
        Tap("Popup.ButtonPressed 2");
        Assert.Equal("Before", comparison.LeftText.text);
        Tap("SplashManager.PushFastOrSelect");
        On<FastScreen>();
        Tap("SplashManager.PushComparison");
        comparison = On<ComparisonScreen>();
        // The right photo is still loaded; the extra wait gives any left load time to show before
        // the left is checked as empty.
        Assert.True(AppRun.Until(() => comparison.RightImage.texture != null));
        AppRun.Run("wait 0.2");
        Assert.Null(comparison.LeftImage.texture);
    }

    [Fact]
    public void F13_Settings()
    {
        Start();
        Tap("SplashManager.PushMainMenu");
        Tap("FastingMainMenu.TappedSettings");
        // The fasting app keeps no nutrition profiles: their rows stay hidden.
        Assert.False(On<FastingSettings>().SettingsProfileObjects.Single().gameObject.activeSelf);
        ChangeVariableButton weight = ChangeVariableButton.FindVariable("weight");
        // A new user's weight is 150 lbs.
        Assert.Equal("150 Lbs", weight.ValueField.text);
        // Metric on and off again: the weight comes back as it was.
        Tap(Row("metric") + ".Tapped");
        // 150 lbs × 0.45359 = 68.04 kg; switching back shows 150 again, with no rounding loss.
        Assert.Equal("68.04 KG", weight.ValueField.text);
        Tap(Row("metric") + ".Tapped");
        Assert.Equal("150 Lbs", weight.ValueField.text);
        Assert.False(LocalUser.Instance.UsesMetric);

        Tap(Row("timerformat") + ".Tapped");
        // One tap on the timer row switches it to counting up.
        Assert.Equal("Counting Up", ChangeVariableButton.FindVariable("timerformat").ValueField.text);
        Tap(Row("age") + ".Tapped");
        Enter("41");
        Assert.Equal("41", ChangeVariableButton.FindVariable("age").ValueField.text);
        // The user row is fetched fresh from the server instead of read from the cached current
        // user.
        ParseUser user = ParseUser.Query.GetAsync(ParseUser.CurrentUser.ObjectId).Result;
        Assert.False(user.Get<bool>("TimerCountingDown"));
        // Timer direction and age are both stored on the user row.
        Assert.Equal(41, user.Get<int>("Age"));

        // Nor in a diet app's fasting part, where the calorie toolbar is gone.
        AppRun.StartToMainScreen("Macros");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is SettingsMenu || Commands.CurrentScreen is CalculatorWindow));
        GrantFastingPro();
        SceneManager.LoadScene(2);
        On<SelectScreen>();
        Tap("SplashManager.PushMainMenu");
        Tap("FastingMainMenu.TappedSettings");
        Assert.False(On<FastingSettings>().SettingsProfileObjects.Single().gameObject.activeSelf);
    }

    [Fact]
    public void F14_OptionsMenuAndSupport()
    {
        Start();
        Tap("SplashManager.PushMainMenu");
        FastingMainMenu menu = On<FastingMainMenu>();
        // The menu shows the running version.
        Assert.Equal(UIManager.Version, menu.VersionText.text);
        // The standalone fasting app hides the switch-apps button.
        Assert.False(menu.SwitchAppsButton.gameObject.activeSelf);
        Tap("FastingMainMenu.TappedCustomerSupport");
        SupportScreen support = On<SupportScreen>();
        Tap("SupportScreen.TappedLearnDiet");
        // Learning about the diet opens a description over the support screen.
        Assert.True(support.dietDescription.gameObject.activeSelf);
        // Back first closes the description, then leaves for the menu.
        Tap("SupportScreen.TappedBack");
        Assert.False(support.dietDescription.gameObject.activeSelf);
        Assert.Same(support, Commands.CurrentScreen);
        Tap("SupportScreen.TappedBack");
        On<FastingMainMenu>();
    }

    [Fact]
    public void F15_UpgradeAndAccount()
    {
        Start();
        Tap("SplashManager.PushUpgrade");
        On<UpgradeScreen>();
        Tap("IAPButton.Purchase");
        // With no approval waiting, the first purchase fails and no Pro is granted.
        Assert.StartsWith("It looks like something went wrong", Dialog());
        Assert.False(LocalUser.Instance.HasFastingPro);
        // The store approves the next try.
        Tap("IAPButton.Purchase");
        On<Popup>();
        // The store approves while the purchase popup is up, and the popup then reports the
        // completed purchase.
        Store.Approve("com.example.fasting.fasting_pro");
        Assert.Equal("Purchase Completed! Welcome to Pro Fasting!", Dialog());
        Assert.True(LocalUser.Instance.HasFastingPro);
        On<SelectScreen>();

        Tap("SplashManager.PushSettingsMenu");
        On<FastingSettings>();
        Tap(Row("username") + ".Tapped");
        // A text with no email form is stored as the username first, and is refused only when the
        // account is created.
        Type("not-an-email");
        Tap("FastingAccountHandler.CreateAccount");
        Assert.Equal("Please enter a valid email address first.", Dialog());
        // Twelve hex digits of a new Guid make the address unique on every run, so no earlier
        // account clashes with it.
        string email = "f15-" + Guid.NewGuid().ToString("N").Substring(0, 12) + "@example.com";
        Tap(Row("username") + ".Tapped");
        Type(email);
        Tap(Row("password") + ".Tapped");
        Type("secret15");
        Tap("FastingAccountHandler.CreateAccount");
        // Creating the account asks for the password again; the same one is typed.
        Type("secret15");
        Assert.Equal("Your account was created successfully!", Dialog());
        Assert.Equal(email, ParseUser.CurrentUser.Username);
        // The settings row shows the new username as soon as the account exists.
        Assert.Equal(email, ChangeVariableButton.FindVariable("username").ValueField.text);
    }
}
