/*
 * Tests of the Keto product's food features. Each test starts the app fresh with its own anonymous
 * user, buys Pro, then drives the screens with text commands ("tap", "type", "give", "wait")
 * through AppRun.Run, which runs one command and then one engine frame. Server answers, online
 * lookups and popups arrive frames later, so the tests wait for them with AppRun.Until, which
 * keeps running frames until a condition holds or the timeout passes. Results are checked in three
 * places: the current screen's texts, the in-memory FoodDatabase and the server rows read back
 * through Row. Scan, Name, Enter and NewFood combine steps that several tests repeat.
 */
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
        // The settings menu must be current before the purchase is approved, because the following
        // tap pops that screen to reach the calculator.
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is SettingsMenu));
        Store.Approve("com.example.keto.pro");
        AppRun.Run("tap SettingsMenu.PopFromStack");
        // The Pro flag is checked straight after the pop, so approving the purchase must already
        // have set it on the local user.
        Assert.True(LocalUser.Instance.HasPro);
    }

    /// <summary>
    /// The current screen's texts, in the order the tests rely on when they compare the first few
    /// with Take.
    /// </summary>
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
        // The grid has no match, so the online database is asked. Its result is offered in a
        // popup, whose second button opens the verify window.
        Assert.Contains("We found 1 extra results. Would you like to view them?", Screen());
        AppRun.Run("tap Popup.ButtonPressed 2");
        Assert.IsType<VerifyNutritionWindow>(Commands.CurrentScreen);
        // The first five texts read as name, serving amount, unit, category and calories.
        Assert.Equal(new[] { "Old Fashioned Rolled Oats", "0.5", "cup", "My Foods", "150" }, Screen().Take(5));

        // A search that nothing matches, here or online, leaves the calculator as it was.
        AppRun.Run("tap VerifyNutritionWindow.PopFromStack");
        AppRun.Run("type CalculatorWindow.SearchField zzqx");
        AppRun.Run("tap CalculatorWindow.SearchComplete");
        // Two seconds of game time give the online lookup time to answer. Without this wait, the
        // check below could pass before a popup had a chance to appear.
        AppRun.Run("wait 2");
        Assert.IsType<CalculatorWindow>(Commands.CurrentScreen);
    }

    /// <summary>
    /// The barcode screen opened last. Scan waits until this reference compares equal to null,
    /// which means that screen has been destroyed, before it opens the next one.
    /// </summary>
    static ScannerWindow s_scanner;

    /// <summary>Opens the barcode screen from the calculator and holds the code up to the camera.</summary>
    static void Scan(string code)
    {
        // The last barcode screen is gone (it stops the shared decoder when destroyed).
        Assert.True(AppRun.Until(() => s_scanner == null));
        // Opens the scanner from the calculator.
        AppRun.Run("tap CalculatorWindow.ScanBarcode");
        s_scanner = Assert.IsType<ScannerWindow>(Commands.CurrentScreen);
        // "give" hands the code to the waiting decoder as if the camera had read it.
        AppRun.Run("give " + code);
        // Waits for whatever replaces the scanner: a verify window, a popup or the editor.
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
        // The second button accepts adding the unknown food and opens the editor for a branded
        // food.
        AppRun.Run("tap Popup.ButtonPressed 2");
        NutritionEditorWindow editor = AppRun.Find<NutritionEditorWindow>();
        // The kept code is the 12 scanned digits with a leading "0", giving 13 digits.
        Assert.Equal("0" + code, ((CustomFood)editor.EditedFood).UPC);
        Assert.True(editor.CreateNewBrandedFood);
    }

    [Fact]
    public void C11_CheckAScannedLabelAndKeepIt()
    {
        StartPro();
        Scan("081234500016");
        // The first screen text is the name on the scanned label.
        Assert.Equal("Creamy Peanut Butter", Screen()[0]);
        AppRun.Run("tap NutritionCardButton.Tapped");
        Assert.IsType<NutritionEditorWindow>(Commands.CurrentScreen);
        AppRun.Run("tap NutritionEditorWindow.Save");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is Popup));
        Assert.Contains("Creamy Peanut Butter has been added to the My Foods category.", Screen());
        CustomFood kept = FoodDatabase.Instance.CustomFoods.Single();
        // The 12-digit scan is stored with a leading zero, as "0081234500016".
        Assert.Equal("0081234500016", kept.UPC);
        // The saved food is also written locally as data/CustomFood/<UniqueID>.json under the
        // test's data folder.
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(AppRun.DataFolder, "data", "CustomFood", kept.UniqueID + ".json")));
        AppRun.Run("tap Popup.ButtonPressed 1");

        // The next scan of that code finds the user's own food.
        Scan("081234500016");
        // Because this code is now on one of the user's own foods, the scan offers that food
        // instead of the server's label.
        Assert.Contains("You already have Creamy Peanut Butter in your Food Grid. What would you like to do?", Screen());
        AppRun.Run("tap Popup.ButtonPressed 1");

        // None of the labels fits: the "new food" card starts a food that keeps the code.
        Scan("099887766554");
        // "#2" is 1-based, so this taps the second card, the one that starts a new food.
        AppRun.Run("tap NutritionCardButton#2.Tapped");
        Assert.Equal("0099887766554", ((CustomFood)AppRun.Find<NutritionEditorWindow>().EditedFood).UPC);
    }

    /// <summary>Types into the name popup that is up and closes it.</summary>
    static void Name(string name)
    {
        // Name serves any StringPopup: food names, meal names, search terms and report reasons.
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is StringPopup));
        AppRun.Run("wait 0.2");
        // With an empty name, the command ends after the field name, so nothing is typed.
        AppRun.Run("type StringPopup.TextField " + name);
        AppRun.Run("tap StringPopup.ButtonPressed 1");
    }

    /// <summary>Opens a number of the open editor's label, sets it and closes the popup.</summary>
    static void Enter(string field, float value)
    {
        AppRun.Run("tap NutritionEditorWindow.SetValue " + field);
        // The value is set directly on the popup component instead of being typed. The first
        // button then confirms it.
        AppRun.Find<NumericPopup>().Value = value;
        AppRun.Run("tap NumericPopup.ButtonPressed 1");
    }

    /// <summary>From the calculator: My Foods, add a food, name it, fill it in and save it.</summary>
    static CustomFood NewFood(string name, int calories, float carbs)
    {
        AppRun.Run("tap CalculatorWindow.PushCustomFoods");
        AppRun.Run("tap CustomFoodWindow.AddFood");
        Name(name);
        Enter("Calories", calories);
        Enter("Carbs", carbs);
        AppRun.Run("tap NutritionEditorWindow.Save");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is Popup));
        Assert.Contains(name + " has been added to the My Foods category.", Screen());
        AppRun.Run("tap Popup.ButtonPressed 1");
        // Single throws when no food, or more than one food, has this name. Each name used must
        // therefore be unique within a test.
        return FoodDatabase.Instance.CustomFoods.Single(f => f.DisplayName == name);
    }

    static Parse.ParseObject Row(BaseFood food)
    {
        // Blocks on the query's Result, so every call is a fresh request to the server for this
        // food's stored row.
        return Parse.ParseObject.GetQuery(food.ServerClassName).GetAsync(food.StoredServerID).Result;
    }

    [Fact]
    public void C12_CreateACustomFood()
    {
        StartPro();
        AppRun.Run("tap CalculatorWindow.PushCustomFoods");
        AppRun.Run("tap CustomFoodWindow.AddFood");
        // No name: the editor says so, and the name can be given later.
        Name("");
        NutritionEditorWindow editor = AppRun.Find<NutritionEditorWindow>();
        // A popup closed with no name leaves the editor showing "Missing Name". The name can still
        // be set later through SetValue DisplayName.
        Assert.Equal("Missing Name", editor.FoodName.text);
        AppRun.Run("tap NutritionEditorWindow.SetValue DisplayName");
        Name("Seed Crackers");
        Enter("Calories", 150);
        Enter("Carbs", 12);
        Enter("Fiber", 20);
        Assert.Equal(new[] { "Seed Crackers", "1", "My Foods", "150", "8%" }, Screen().Take(5));

        // More fiber than carbs is refused.
        AppRun.Run("tap NutritionEditorWindow.Save");
        // 20 g fiber against 12 g carbs is refused, and nothing is saved.
        Assert.Contains("Fiber needs to be equal to or less than the number of carbs. Net carbs will automatically be calculated, please enter the total carbs.", Screen());
        AppRun.Run("tap Popup.ButtonPressed 1");
        Enter("Fiber", 8);
        AppRun.Run("tap NutritionEditorWindow.Save");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is Popup));
        Assert.Contains("Seed Crackers has been added to the My Foods category.", Screen());
        AppRun.Run("tap Popup.ButtonPressed 1");
        // The list shows net carbs: 12 g carbs minus 8 g fiber gives "4 g".
        Assert.Equal(new[] { "-", "Seed Crackers", "150", "4 g" }, Screen().Take(4));

        CustomFood food = FoodDatabase.Instance.CustomFoods.Single();
        Parse.ParseObject row = Row(food);
        Assert.Equal("Seed Crackers", row.Get<string>("DisplayName"));
        Assert.Equal(8.0, System.Convert.ToDouble(row["Fiber"]));
    }

    [Fact]
    public void C13_EditACustomFood()
    {
        StartPro();
        CustomFood food = NewFood("Seed Crackers", 150, 12);
        AppRun.Run("tap CustomFoodEntry.Clicked");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is NutritionEditorWindow));
        // An empty name keeps the old one.
        AppRun.Run("tap NutritionEditorWindow.SetValue DisplayName");
        // Closing the name popup empty keeps "Seed Crackers". Only the calories change, to 170.
        Name("");
        Enter("Calories", 170);
        AppRun.Run("tap NutritionEditorWindow.Save");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is CustomFoodWindow));
        Assert.Equal(new[] { "-", "Seed Crackers", "170" }, Screen().Take(3));
        // The new calories must reach the server row as well as the list.
        Assert.Equal(170L, System.Convert.ToInt64(Row(food)["Calories"]));
        Assert.Equal("Seed Crackers", Row(food).Get<string>("DisplayName"));
    }

    [Fact]
    public void C14_DeleteACustomFood()
    {
        StartPro();
        CustomFood food = NewFood("Seed Crackers", 150, 12);
        // Deleting takes effect locally at once, so the checks right after it need no wait.
        AppRun.Run("tap CustomFoodEntry.DeleteFood");
        Assert.Empty(FoodDatabase.Instance.CustomFoods);
        Assert.True(AppRun.Find<CustomFoodWindow>().NoFoodMessage.activeSelf);
        // On the server the row stays and is marked IsDeleted. Until polls it, making one blocking
        // query per frame, until the flag arrives.
        Assert.True(AppRun.Until(() => Row(food).Get<bool>("IsDeleted")));
        // Its cell leaves the calculator's grid at once.
        Assert.DoesNotContain(Commands.Find("FoodButton"), c => ((FoodButton)c).ID == food.ID);
    }

    [Fact]
    public void C15_FillACustomFoodFromTheOnlineDatabase()
    {
        StartPro();
        AppRun.Run("tap CalculatorWindow.PushCustomFoods");
        AppRun.Run("tap CustomFoodWindow.AddFood");
        Name("");
        // Without a name the editor asks what to look for; nothing online is called that.
        AppRun.Run("tap NutritionEditorWindow.SearchDatabase");
        Assert.Contains("Enter the food name to search for...", Screen());
        Name("chocolate cake deluxe");
        // Checked right after the name is given: the lookup has started but not yet answered.
        Assert.True(Commands.CurrentScreen.IsLoading);
        Assert.True(AppRun.Until(() => !Commands.CurrentScreen.IsLoading));
        // A search with no match leaves the editor open, with nothing filled in.
        Assert.IsType<NutritionEditorWindow>(Commands.CurrentScreen);

        AppRun.Run("tap NutritionEditorWindow.SearchDatabase");
        Name("greek yogurt");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is VerifyNutritionWindow));
        AppRun.Run("tap NutritionCardButton.Tapped");
        Assert.IsType<NutritionEditorWindow>(Commands.CurrentScreen);
        // The card's values fill the editor: name, 0.75 cup, My Foods and 150 calories.
        Assert.Equal(new[] { "Plain Greek Yogurt, Whole Milk", "0.75", "cup", "My Foods", "150" }, Screen().Take(5));
        AppRun.Run("tap NutritionEditorWindow.Save");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is Popup));
        Assert.Contains("Plain Greek Yogurt, Whole Milk has been added to the My Foods category.", Screen());
        // Protein also comes from the online record, though the screen does not show it.
        Assert.Equal(15f, FoodDatabase.Instance.CustomFoods.Single().Protein);
    }

    [Fact]
    public void C16_GiveAFoodAnIcon()
    {
        StartPro();
        AppRun.Run("tap CalculatorWindow.PushCustomFoods");
        AppRun.Run("tap CustomFoodWindow.AddFood");
        Name("Seed Crackers");
        NutritionEditorWindow editor = AppRun.Find<NutritionEditorWindow>();

        // A library icon is kept by its name.
        AppRun.Run("tap NutritionLabel.TakePic");
        // A library icon is picked by sprite name through TapLibraryIcon.
        TapLibraryIcon("muffin");
        Assert.IsType<NutritionEditorWindow>(Commands.CurrentScreen);
        Assert.Equal("muffin", editor.EditedFood.IconName);
        Assert.Equal("muffin", editor.Label.Icon.sprite.name);

        // An own picture from the gallery; picking none leaves the picker open.
        AppRun.Run("tap NutritionLabel.TakePic");
        AppRun.Run("tap IconPickerButton.TakePicture");
        // The second popup button picks from the gallery.
        AppRun.Run("tap Popup.ButtonPressed 2");
        // Giving an empty path is picking nothing, so the picker stays open.
        AppRun.Run("give ");
        Assert.IsType<IconPickerWindow>(Commands.CurrentScreen);
        string picture = System.IO.Path.Combine(AppRun.DataFolder, "photo.png");
        // A 40×30 texture written as PNG into the data folder. Its width of 40 later shows that
        // this picture was the one loaded.
        Texture2D photo = new Texture2D(40, 30);
        System.IO.File.WriteAllBytes(picture, photo.EncodeToPNG());
        AppRun.Run("tap IconPickerButton.TakePicture");
        AppRun.Run("tap Popup.ButtonPressed 2");
        AppRun.Run("give " + picture);
        Assert.IsType<NutritionEditorWindow>(Commands.CurrentScreen);
        // Taking an own picture clears the library icon name.
        Assert.Equal("", editor.EditedFood.IconName);
        Assert.Equal(40, editor.Label.Icon.sprite.texture.width);

        AppRun.Run("tap NutritionEditorWindow.Save");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is Popup));
        // The picture is uploaded as a file on the row, which then has a URL.
        Assert.NotNull(Row(FoodDatabase.Instance.CustomFoods.Single()).Get<Parse.ParseFile>("Icon").Url);

        // A meal's icon.
        AppRun.Run("tap Popup.ButtonPressed 1");
        AppRun.Run("tap CustomFoodWindow.AddMeal");
        // Lets the meal creator build its cells, which arrive 0.1 s after the window, and its food
        // list, 0.2 s after.
        AppRun.Run("wait 0.3");
        AppRun.Run("tap MealCreatorWindow.ChangeIcon");
        TapLibraryIcon("muffin");
        AppRun.Run("tap MealCreatorWindow.Save");
        Name("Cracker Plate");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is CustomFoodWindow));
        // A meal keeps a library icon by name on its row.
        Assert.Equal("muffin", Row(FoodDatabase.Instance.Meals.Single()).Get<string>("IconName"));

        // Reopened, the server keeps the food's own picture.
        AppRun.Restart("Keto", () => FoodDatabase.Instance?.CustomFoods.SingleOrDefault() is CustomFood f && f.Registered && !f.Dirty && !f.Syncing);
        Assert.True(Row(FoodDatabase.Instance.CustomFoods.Single()).ContainsKey("Icon"));
    }

    static void TapLibraryIcon(string name)
    {
        // Finds the first cell whose sprite has this name; ?. skips cells with no sprite. The
        // index is 0-based, while the "#n" command index is 1-based.
        int cell = Commands.Find("IconPickerButton").FindIndex(c => ((IconPickerButton)c).IconUI.sprite?.name == name);
        AppRun.Run("tap IconPickerButton#" + (cell + 1) + ".Tapped");
    }

    [Fact]
    public void C17_ReportABrandedFoodPicture()
    {
        // One user adds a food nobody knew, with a picture of it, under its barcode.
        StartPro();
        // Padding with '8' keeps these codes apart from those made with '9' in C10.
        string code = (System.Guid.NewGuid().GetHashCode() & 0x7fffffff).ToString().PadLeft(12, '8');
        Scan(code);
        AppRun.Run("tap Popup.ButtonPressed 2");
        Name("Fig Bar");
        AppRun.Run("tap NutritionLabel.TakePic");
        AppRun.Run("tap IconPickerButton.TakePicture");
        AppRun.Run("tap Popup.ButtonPressed 2");
        string picture = System.IO.Path.Combine(AppRun.DataFolder, "photo.png");
        System.IO.File.WriteAllBytes(picture, new Texture2D(40, 30).EncodeToPNG());
        AppRun.Run("give " + picture);
        AppRun.Run("tap NutritionEditorWindow.Save");
        // Waits until the shared BrandedFood row for "0"+code exists, so a second user can find
        // it.
        Assert.True(AppRun.Until(() => Parse.ParseObject.GetQuery("BrandedFood").WhereEqualTo("UniqueID", "0" + code).FindAsync().Result.Any()));

        // Another user scans it and reports the picture.
        StartPro();
        Scan(code);
        Assert.Equal("Fig Bar", Screen()[0]);
        NutritionLabel card = AppRun.Find<NutritionLabel>();
        // The picture loads after the card is already shown.
        Assert.True(AppRun.Until(() => card.Icon.sprite.texture.width == 40));
        // The report button is only offered once the picture was loaded before the card is shown.
        Assert.False(card.ReportButton.gameObject.activeSelf);
        AppRun.Run("tap VerifyNutritionWindow.PopFromStack");
        // Scanned again, the picture is already loaded when the card appears, so the report button
        // is offered.
        Scan(code);
        card = AppRun.Find<NutritionLabel>();
        Assert.True(card.ReportButton.gameObject.activeSelf);
        AppRun.Run("tap NutritionLabel.ReportImage");
        Assert.Contains("Why are you reporting this image?", Screen());
        // The reason is typed into the same kind of string popup that Name fills.
        Name("That is not a fig bar");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is Popup && Screen().Contains("Thank you for the report, we will investigate immediately.")));
        Parse.ParseObject report = Parse.ParseObject.GetQuery("ReportedImage").WhereEqualTo("UserNote", "That is not a fig bar").FindAsync().Result.Single();
        // The report's extra note begins with the food's name followed by " [".
        Assert.StartsWith("Fig Bar [", report.Get<string>("ExtraNote"));
    }

    [Fact]
    public void C18_BuildAMealFromSeveralFoods()
    {
        StartPro();
        NewFood("Seed Crackers", 150, 12);
        NewFood("Goat Cheese", 100, 1);
        AppRun.Run("tap CustomFoodWindow.AddMeal");
        // The cells come 0.1 s after the window, the (empty) list of the meal's foods 0.2 s after.
        AppRun.Run("wait 0.3");
        // Seed Crackers is tapped twice, so the meal holds three foods with one repeated.
        foreach (string food in new[] { "Seed Crackers", "Seed Crackers", "Goat Cheese" })
        {
            // Finds the cell by its texts; +1 makes the index 1-based for the command.
            int cell = Commands.Find("FoodButton").FindIndex(c => Commands.Texts(c).Contains(food));
            AppRun.Run("tap FoodButton#" + (cell + 1) + ".EatFood");
        }
        AppRun.Run("tap MealCreatorWindow.ChangePortion");
        AppRun.Find<NumericPopup>().Value = 2.5f;
        AppRun.Run("tap NumericPopup.ButtonPressed 1");
        MealCreatorWindow creator = AppRun.Find<MealCreatorWindow>();
        Assert.Equal("Makes 2.5 Servings", creator.PortionText.text);
        // 150 + 150 + 100 = 400 calories, divided by 2.5 servings, gives 160 per serving.
        Assert.StartsWith("160 Calories", creator.NutritionSummary.text);

        // Saving without a name asks for one; an empty one saves nothing.
        AppRun.Run("tap MealCreatorWindow.Save");
        Assert.Contains("Name Your Meal", Screen());
        Name("");
        // An empty name saves nothing and leaves the creator as the current screen.
        Assert.Same(creator, Commands.CurrentScreen);
        Assert.Equal("Missing Name - Tap to change", creator.MealName.text);
        AppRun.Run("tap MealCreatorWindow.Save");
        Name("Cracker Lunch");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is CustomFoodWindow));
        Assert.Contains("Cracker Lunch", Screen());
        Meal meal = FoodDatabase.Instance.Meals.Single();
        // The meal's Calories is the per-serving figure, 160.
        Assert.Equal(160, meal.Calories);
        Parse.ParseObject row = Row(meal);
        Assert.Equal("Cracker Lunch", row.Get<string>("DisplayName"));
        // FoodList has one entry per tap, the repeated cracker included.
        Assert.Equal(3, ((System.Collections.IList)row["FoodList"]).Count);
    }
}
