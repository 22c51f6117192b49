using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>Store, support, rating, app links, ads, scene switching and photos (jobs A11-A20).</summary>
public class SharedTests
{
    /// <summary>A fresh start of the product, on its main screen stack.</summary>
    static void Start(string product)
    {
        AppRun.StartToMainScreen(product);
        Assert.True(AppRun.Until(() => UIManager.ManagerInstance is Toolbar || UIManager.ManagerInstance is SplashManager || UIManager.ManagerInstance is WorkoutToolbar));
        AppRun.Run("wait 0.5");
    }

    static string LastUrl()
    {
        return Kept.Of("url").LastOrDefault();
    }

    [Fact]
    public void A11_PrivacyPolicyInEveryPart()
    {
        Start("Keto");
        AppRun.Run("tap Toolbar.PushAccountMenu");
        AppRun.Run("tap AccountSetupMenu.TOSClicked");
        Assert.Equal("http://www.policyhost.example/privacy", LastUrl());

        Start("Fasting");
        AppRun.Run("tap SplashManager.PushSettingsMenu");
        AppRun.Run("tap FastingAccountHandler.PrivacyClicked");
        Assert.Equal("http://www.fastingtracker.example/privacy", LastUrl());

        Start("Workout");
        AppRun.Run("tap WorkoutToolbar.PushSettings");
        AppRun.Run("tap WorkoutAccountHandler.PrivacyClicked");
        Assert.Equal("http://www.fitnessapp.example/privacy", LastUrl());
    }
}
