using System.Linq;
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
        Assert.True(AppRun.Until(() => Commands.CurrentScreen != null && mainScreen.IsInstanceOfType(Commands.CurrentScreen) || Commands.CurrentScreen is SettingsMenu));
        Assert.True(Parse.ParseUser.CurrentUser.IsAuthenticated);
        Parse.ParseUser row = Parse.ParseUser.Query.GetAsync(Parse.ParseUser.CurrentUser.ObjectId).Result;
        Assert.Equal(SaveSystem.GetString("DeviceID", ""), row.Get<string>("DeviceID"));
    }

    [Fact]
    public void A1_WithTheServerDownTheStartWorksOffline()
    {
        string server = Settings.ServerUrl;
        try
        {
            Settings.ServerUrl = "http://127.0.0.1:9/parse";
            AppRun.StartToMainScreen("Keto");
            Assert.True(AppRun.Until(() => Commands.CurrentScreen is SettingsMenu));
            AppRun.Run("tap SettingsMenu.PopFromStack");
            Assert.True(AppRun.Until(() => Commands.CurrentScreen is CalculatorWindow));
            Assert.False(ConnectionMonitor.IsOnline);
            Assert.Contains("Sync Not Available", Commands.Texts(Commands.CurrentScreen));
        }
        finally
        {
            Settings.ServerUrl = server;
        }
    }

    [Fact]
    public void A2_ResumingAfterMoreThanTwoSecondsRefreshesTheDay()
    {
        AppRun.StartToMainScreen("Keto");
        Assert.True(AppRun.Until(() => LocalUser.Instance.CurrentLog != null && LocalUser.Instance.CurrentLog.StoredServerID != ""));
        DayLog day = LocalUser.Instance.CurrentLog;
        // Only an e-mail account's data is refreshed; a device account only gets its reminders.
        bool changed = false;
        FitnessUser.Instance.ChangeUsernamePassword(System.Guid.NewGuid().ToString("N") + "@example.com", "secret1", (failed, error) => changed = !failed);
        Assert.True(AppRun.Until(() => changed));

        // Another device writes the day's note on the server.
        Parse.ParseObject row = Parse.ParseObject.GetQuery("DayLog").GetAsync(day.StoredServerID).Result;
        row["Notes"] = "written on the tablet";
        row["LastSavedUTC"] = System.DateTime.UtcNow.AddMinutes(1);
        row.SaveAsync().Wait();

        AppRun.Run("wait 1.5");
        Assert.NotEqual("written on the tablet", day.Notes);
        AppRun.Run("pause");
        AppRun.Run("wait 1");
        AppRun.Run("resume");
        AppRun.Run("wait 0.5");
        Assert.NotEqual("written on the tablet", day.Notes);

        AppRun.Run("pause");
        AppRun.Run("wait 2.2");
        AppRun.Run("resume");
        Assert.True(AppRun.Until(() => day.Notes == "written on the tablet"));
    }
}
