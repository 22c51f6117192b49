using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class FoodTests
{
    /// <summary>A fresh Keto start with Pro bought through the store, on the calculator.</summary>
    static void StartPro()
    {
        AppRun.StartToMainScreen("Keto");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is SettingsMenu));
        Store.Approve("com.example.keto.pro");
        AppRun.Run("tap SettingsMenu.PopFromStack");
        Assert.True(LocalUser.Instance.HasPro);
    }

    static List<string> Screen()
    {
        return Commands.Texts(Commands.CurrentScreen);
    }

    [Fact]
    public void C9_SearchTheGridThenOnline()
    {
        StartPro();
        // Nothing in the grid is called that, so the online database is asked.
        AppRun.Run("type CalculatorWindow.SearchField rolled oats");
        AppRun.Run("tap CalculatorWindow.SearchComplete");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is Popup));
        Assert.Contains("We found 1 extra results. Would you like to view them?", Screen());
        AppRun.Run("tap Popup.ButtonPressed 2");
        Assert.IsType<VerifyNutritionWindow>(Commands.CurrentScreen);
        Assert.Equal(new[] { "Old Fashioned Rolled Oats", "0.5", "cup", "My Foods", "150" }, Screen().Take(5));

        // A search that nothing matches, here or online, leaves the calculator as it was.
        AppRun.Run("tap VerifyNutritionWindow.PopFromStack");
        AppRun.Run("type CalculatorWindow.SearchField zzqx");
        AppRun.Run("tap CalculatorWindow.SearchComplete");
        AppRun.Run("wait 2");
        Assert.IsType<CalculatorWindow>(Commands.CurrentScreen);
    }
}
