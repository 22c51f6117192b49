/*
 * Drives the app end to end through AppRun for several products and checks its start. It covers a
 * first start that makes a device account, an offline start, the day refresh on resume after a
 * long enough pause, and the password prompt after a session is ended on the server. Each test
 * starts the app and polls with AppRun.Until for a screen or state. It then edits server rows
 * through Parse queries or raw requests, as another device would. All tests read shared static
 * state such as Commands.CurrentScreen, LocalUser.Instance and Parse.ParseUser.CurrentUser.
 */
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartTests
{
    [Theory]
    [InlineData("Keto", typeof(CalculatorWindow))]
    [InlineData("Paleo", typeof(CalculatorWindow))]
    [InlineData("Macros", typeof(CalculatorWindow))]
    [InlineData("Fasting", typeof(SelectScreen))]
    [InlineData("Workout", typeof(WorkoutSelectEditor))]
    public void A1_FirstStartCreatesTheDeviceAccountAndLandsOnTheMainScreen(string product, System.Type mainScreen)
    {
        AppRun.StartToMainScreen(product);
        // SettingsMenu is also accepted because the offline test shows a Keto start opening it
        // above CalculatorWindow.
        Assert.True(AppRun.Until(() => Commands.CurrentScreen != null && mainScreen.IsInstanceOfType(Commands.CurrentScreen) || Commands.CurrentScreen is SettingsMenu));
        Assert.True(Parse.ParseUser.CurrentUser.IsAuthenticated);
        Parse.ParseUser row = Parse.ParseUser.Query.GetAsync(Parse.ParseUser.CurrentUser.ObjectId).Result;
        // The server's user row must carry the DeviceID the app saved locally, which ties the
        // account to this install.
        Assert.Equal(SaveSystem.GetString("DeviceID", ""), row.Get<string>("DeviceID"));
    }

    [Fact]
    public void A1_WithTheServerDownTheStartWorksOffline()
    {
        AppRun.WithServerUnreachable(() =>
        {
            AppRun.StartToMainScreen("Keto");
            Assert.True(AppRun.Until(() => Commands.CurrentScreen is SettingsMenu));
            // Popping the settings menu off the stack brings up the calculator beneath it.
            AppRun.Run("tap SettingsMenu.PopFromStack");
            Assert.True(AppRun.Until(() => Commands.CurrentScreen is CalculatorWindow));
            Assert.False(ConnectionMonitor.IsOnline);
            Assert.Contains("Sync Not Available", Commands.Texts(Commands.CurrentScreen));
        });
    }

    [Theory]
    [InlineData("Keto")]
    [InlineData("Fasting")]
    [InlineData("Workout")]
    public void A2_ResumingAfterMoreThanTwoSecondsRefreshesTheDay(string product)
    {
        AppRun.StartToMainScreen(product);
        // Waits until the day has a server id, so its server row can be fetched and edited below.
        Assert.True(AppRun.Until(() => LocalUser.Instance.CurrentLog != null && LocalUser.Instance.CurrentLog.StoredServerID != ""));
        DayLog day = LocalUser.Instance.CurrentLog;
        // Only an e-mail account's data is refreshed; a device account only gets its reminders.
        bool changed = false;
        // A fresh random address each run keeps the username from clashing with accounts from
        // earlier runs.
        FitnessUser.Instance.ChangeUsernamePassword(System.Guid.NewGuid().ToString("N") + "@example.com", "secret1", (failed, error) => changed = !failed);
        Assert.True(AppRun.Until(() => changed));

        // Another device writes the day's note on the server.
        Parse.ParseObject row = Parse.ParseObject.GetQuery("DayLog").GetAsync(day.StoredServerID).Result;
        row["Notes"] = "written on the tablet";
        // The save time is set a minute ahead of now, so the server copy is the later save.
        row["LastSavedUTC"] = System.DateTime.UtcNow.AddMinutes(1);
        row.SaveAsync().Wait();

        // With no pause at all, 1.5 s of waiting must not bring in the note.
        AppRun.Run("wait 1.5");
        Assert.NotEqual("written on the tablet", day.Notes);
        // A pause of 1 s is under the two-second threshold, so the resume must not refresh the
        // day.
        AppRun.Run("pause");
        AppRun.Run("wait 1");
        AppRun.Run("resume");
        AppRun.Run("wait 0.5");
        Assert.NotEqual("written on the tablet", day.Notes);

        AppRun.Run("pause");
        // A pause of 2.2 s exceeds two seconds, so this resume refreshes the day and the note
        // arrives.
        AppRun.Run("wait 2.2");
        AppRun.Run("resume");
        Assert.True(AppRun.Until(() => day.Notes == "written on the tablet"));

        // The day erased on another device: the refresh of it fails, and the app does not stay loading.
        Parse.ParseObject.CreateWithoutData("DayLog", day.StoredServerID).DeleteAsync().Wait();
        AppRun.Run("pause");
        AppRun.Run("wait 2.2");
        AppRun.Run("resume");
        // The loading flag and the day's Syncing flag must both clear, even though the refresh
        // fails on the deleted row.
        Assert.True(AppRun.Until(() => !UIManager.ManagerInstance.IsLoading && !day.Syncing));
    }

    [Theory]
    [InlineData("Keto")]
    [InlineData("Fasting")]
    [InlineData("Workout")]
    public void A3_AnInvalidSessionAsksForThePassword(string product)
    {
        AppRun.StartToMainScreen(product);
        Assert.True(AppRun.Until(() => LocalUser.Instance.CurrentLog != null && LocalUser.Instance.CurrentLog.StoredServerID != ""));
        string email = System.Guid.NewGuid().ToString("N") + "@example.com";
        bool changed = false;
        if (product == "Keto")
        {
            // An account made on another device, logged into on this one (A5).
            AppRun.Send(HttpMethod.Post, "/users", "{\"username\": \"" + email + "\", \"password\": \"secret1\"}");
            // Login signs into the account made above rather than turning the device account into
            // an e-mail one.
            FitnessUser.Instance.Login(email, "secret1", (failed, error) => changed = !failed);
        }
        else
        {
            FitnessUser.Instance.ChangeUsernamePassword(email, "secret1", (failed, error) => changed = !failed);
        }
        Assert.True(AppRun.Until(() => changed));
        // The object id is kept to check at the end that the same account is logged back in.
        string account = Parse.ParseUser.CurrentUser.ObjectId;

        // The session ends on the server, as a log-out on another device would end it.
        string saved = System.IO.File.ReadAllText(System.IO.Path.Combine(AppRun.DataFolder, "parse-user.json"));
        // The session token is read from the app's saved user file and sent to /logout, so the
        // server drops it while the app still holds it.
        AppRun.Send(HttpMethod.Post, "/logout", "{}", "X-Parse-Session-Token", JsonDocument.Parse(saved).RootElement.GetProperty("sessionToken").GetString());

        // Each answer comes more than a second after its prompt.
        AppRun.Restart(product);
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is StringPopup));
        Assert.Contains("Please enter your password for " + email, Commands.Texts(Commands.CurrentScreen));
        // Waiting 1.5 s makes the answer arrive more than a second after its prompt.
        AppRun.Run("wait 1.5");
        AppRun.Run("type StringPopup.TextField wrong-password");
        AppRun.Run("tap StringPopup.ButtonPressed 1");
        // A wrong password asks again, with one prompt.
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is StringPopup));
        AppRun.Run("wait 1.5");
        Assert.Contains("Please enter your password for " + email, Commands.Texts(Commands.CurrentScreen));
        // So do a second and a third; a fourth sends a reset mail and asks again 5 s later.
        for (int wrong = 2; wrong <= 4; wrong++)
        {
            AppRun.Run("type StringPopup.TextField wrong-password");
            AppRun.Run("tap StringPopup.ButtonPressed 1");
            Assert.True(AppRun.Until(() => Commands.CurrentScreen is StringPopup, 8), "no prompt after wrong password " + wrong);
            AppRun.Run("wait 1.5");
        }
        // The reset notice is read from the StartupDirector, not from the popup that is now
        // showing.
        Assert.Contains("Password Reset Email Sent", Commands.Texts(AppRun.Find<StartupDirector>()));

        AppRun.Run("type StringPopup.TextField secret1");
        AppRun.Run("tap StringPopup.ButtonPressed 1");
        // The log-out cleared the device's settings, so the start goes on as a first one.
        Assert.True(AppRun.Until(() => FitnessUser.Instance.Verified && Commands.CurrentScreen is IntroTutorial));
        AppRun.Run("tap IntroTutorial.Close");
        // Closing the tutorial must reach a screen whose manager is outside the StartupScreens
        // group.
        Assert.True(AppRun.Until(() => Commands.CurrentScreen != null && Commands.CurrentScreen.Manager != null && Commands.CurrentScreen.Manager.name != "StartupScreens"));
        Assert.Equal(email, Parse.ParseUser.CurrentUser.Username);
        // The same object id shows that the right password restored the original account rather
        // than creating a new one.
        Assert.Equal(account, Parse.ParseUser.CurrentUser.ObjectId);
    }
}
