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

    /// <summary>Opens the barcode screen from the calculator and holds the code up to the camera.</summary>
    static void Scan(string code)
    {
        AppRun.Run("tap CalculatorWindow.ScanBarcode");
        Assert.IsType<ScannerWindow>(Commands.CurrentScreen);
        AppRun.Run("give " + code);
        Assert.True(AppRun.Until(() => !(Commands.CurrentScreen is ScannerWindow)));
    }

    [Fact]
    public void C10_ScanABarcode()
    {
        StartPro();
        // A barcode scanned before is on the server.
        Scan("099887766554");
        Assert.IsType<VerifyNutritionWindow>(Commands.CurrentScreen);
        Assert.Equal(new[] { "Almond Butter Protein Bar", "1", "bar", "My Foods", "210" }, Screen().Take(5));
        AppRun.Run("tap VerifyNutritionWindow.PopFromStack");

        // A barcode nobody knows: the user may enter the food, which keeps the code.
        string code = (System.Guid.NewGuid().GetHashCode() & 0x7fffffff).ToString().PadLeft(12, '9');
        Scan(code);
        Assert.Contains("This is a food we've never seen before, would you like to add it?", Screen());
        AppRun.Run("tap Popup.ButtonPressed 2");
        NutritionEditorWindow editor = AppRun.Find<NutritionEditorWindow>();
        Assert.Equal("0" + code, ((CustomFood)editor.EditedFood).UPC);
        Assert.True(editor.CreateNewBrandedFood);
    }

    [Fact]
    public void C11_CheckAScannedLabelAndKeepIt()
    {
        StartPro();
        Scan("081234500016");
        Assert.Equal("Creamy Peanut Butter", Screen()[0]);
        AppRun.Run("tap NutritionCardButton.Tapped");
        Assert.IsType<NutritionEditorWindow>(Commands.CurrentScreen);
        AppRun.Run("tap NutritionEditorWindow.Save");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is Popup));
        Assert.Contains("Creamy Peanut Butter has been added to the My Foods category.", Screen());
        CustomFood kept = FoodDatabase.Instance.CustomFoods.Single();
        Assert.Equal("0081234500016", kept.UPC);
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(AppRun.DataFolder, "data", "CustomFood", kept.UniqueID + ".json")));
        AppRun.Run("tap Popup.ButtonPressed 1");

        // The next scan of that code finds the user's own food.
        Scan("081234500016");
        Assert.Contains("You already have Creamy Peanut Butter in your Food Grid. What would you like to do?", Screen());
        AppRun.Run("tap Popup.ButtonPressed 1");

        // None of the labels fits: the "new food" card starts a food that keeps the code.
        Scan("099887766554");
        AppRun.Run("tap NutritionCardButton#2.Tapped");
        Assert.Equal("0099887766554", ((CustomFood)AppRun.Find<NutritionEditorWindow>().EditedFood).UPC);
    }
}
