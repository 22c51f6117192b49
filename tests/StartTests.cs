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
}
