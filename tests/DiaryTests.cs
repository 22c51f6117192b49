/*
 * Drives the calorie counter's food diary through the host's named tap handlers, as a user would.
 * Each test starts a fresh device with the local `Start` helper, which gets past the tutorial and
 * the first settings menu before anything else runs. Foods are logged with the `Cell`, `Eat`,
 * `Enter` and `ChooseMeal` helpers. The tests then check up to three places: the text on screen,
 * the day's row fetched from the server once syncing has settled, and the day's JSON file in the
 * test's data folder. The helpers all go through `LocalUser.Instance`, so the current log, meal
 * and goals carry over from one step to the next.
 */
using System.Collections.Generic;
using System.Linq;
using Parse;
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>The calorie counter's food diary: logging foods and keeping the days.</summary>
public class DiaryTests
{
    /// <summary>
    /// Read again on each use, so after a new day starts or a day is deleted it gives whatever log
    /// the user now holds, not the one that was current when the test began.
    /// </summary>
    static DayLog Log => LocalUser.Instance.CurrentLog;

    /// <summary>A fresh device on the calculator, past the first start's settings menu, its grid loaded.</summary>
    static void Start(string product = "Keto")
    {
        // Starts a fresh product and closes its intro tutorial, which is why a settings menu is
        // waited for next.
        AppRun.StartToMainScreen(product);
        // On a first start the settings menu opens on its own after the tutorial, so it must be
        // popped before the calculator can be reached.
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is SettingsMenu));
        Tap("SettingsMenu.PopFromStack");
        // Waits until four things hold: the calculator is on top, the user has a day log, the food
        // grid has been built (the bacon cell exists as a marker), and no settings menu is left on
        // the stack.
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is CalculatorWindow && LocalUser.Instance.LogSet && Cell("bacon") != null && Commands.Find("SettingsMenu").Count == 0));
    }

    static void Tap(string handler)
    {
        // The host's reply to a tap has to be empty, so an unknown handler name or any refused tap
        // fails the test on that step.
        Assert.Equal(string.Empty, AppRun.Run("tap " + handler));
    }

    /// <summary>The grid cell that shows the food, as the host names it: FoodButton#N.</summary>
    static string Cell(string foodId)
    {
        // `FindIndex` gives -1 when no cell shows the food, and that becomes null. Otherwise the
        // zero-based index becomes the host's one-based name: index 0 gives `FoodButton#1`.
        int index = Commands.Find("FoodButton").FindIndex(c => ((FoodButton)c).ID == foodId);
        return index < 0 ? null : "FoodButton#" + (index + 1);
    }

    /// <summary>Opens the cell's preview, picks the portion and taps its eat button.</summary>
    static void Eat(string foodId, float portion = 1f)
    {
        // The cell name is looked up once, so all four taps below reach the same cell.
        string cell = Cell(foodId);
        Tap(cell + ".Tapped");
        // The invariant culture keeps a portion such as 0.5 written as "0.5" in cultures that use
        // a decimal comma.
        Tap("PortionPanel.SetPortion " + portion.ToString(System.Globalization.CultureInfo.InvariantCulture));
        Tap(cell + ".ClosePreviewWindow");
        // The portion set in the preview is still in effect when the eat button is tapped after
        // the preview closes, as C1 checks.
        Tap(cell + ".EatFood");
    }

    /// <summary>Types the number on the popup's keyboard and taps its button.</summary>
    static void Enter(string number, int button = 1)
    {
        // Opens the popup's keyboard, so that the number given next goes into its field.
        Tap("NumericPopup.AcceptKeyboardInput");
        AppRun.Run("give " + number);
        AppRun.Run("wait 0.1");
        // Button 1 is the default and accepts the number. Callers can pass another button number.
        Tap("NumericPopup.ButtonPressed " + button);
    }

    /// <summary>The current day's row on the server, once what the device holds has been sent.</summary>
    static ParseObject SavedLog()
    {
        // Waits until the log has a server id and has no unsent or in-flight changes. Without this
        // wait the fetch could return an older row or fail for lack of an id.
        Assert.True(AppRun.Until(() => Log.Registered && !Log.Dirty && !Log.Syncing));
        // Blocks on the task's `Result`. If no row matches the id, the task faults and the test
        // fails here.
        return ParseObject.GetQuery("DayLog").GetAsync(Log.ServerID).Result;
    }

    static List<EatenFood> SavedFoods()
    {
        // The row holds the foods as a list of strings, each one serialized `EatenFood`. They are
        // parsed back so that id, portion, meal and group can be compared.
        return SavedLog().Get<IList<object>>("SerializedFood").Select(s => EatenFood.DeSerialize((string)s)).ToList();
    }

    /// <summary>The day's log as the local file holds it.</summary>
    static DayLog LocalFile(int day)
    {
        // Reads `data/DayLog/<day>.json` under the test's data folder, so day 1 maps to `1.json`.
        return SaveableSyncObject.CreateFromFile<DayLog>(System.IO.Path.Combine(AppRun.DataFolder, "data", "DayLog", day + ".json"));
    }

    [Fact]
    public void C1_LogAFoodWithAPortion()
    {
        Start();
        string bacon = Cell("bacon");
        Tap(bacon + ".Tapped");
        Tap("PortionPanel.SetPortion 2");
        // Two portions of bacon preview at 86 calories. Against the 2000-calorie start seen in
        // C26, eating them leaves 1914.
        Assert.Contains("86 Calories", AppRun.Run("show"));
        Tap(bacon + ".ClosePreviewWindow");
        Tap(bacon + ".EatFood");

        Assert.True(AppRun.Until(() => CalculatorWindow.Instance.CalorieText.text == "1914"));
        EatenFood eaten = Assert.Single(SavedFoods());
        // No meal was chosen, so the logged food carries whatever meal the calculator currently
        // holds.
        Assert.Equal(("bacon", 2f, CalculatorWindow.Instance.CurrentMeal), (eaten.FoodID, eaten.Portion, eaten.MealLabel));
        // Checks that the same portion reached the day-1 file on disk, not only the server.
        Assert.Equal(2f, Assert.Single(LocalFile(1).FoodToday).Portion);
    }

    [Fact]
    public void C2_OneTouchLogging()
    {
        Start();
        Tap("Toolbar.PushSettingsMenu");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is SettingsMenu));
        // Tapping the one-touch row brings up a confirmation. Button 1 accepts it, and popping the
        // menu returns to the grid.
        Tap(Row("onetouch") + ".Tapped");
        Tap("Popup.ButtonPressed 1");
        Tap("SettingsMenu.PopFromStack");
        Assert.True(LocalUser.Instance.UsesOneTouchEat);

        // A tap logs one serving at once, with no meal; a hold opens the preview instead.
        Tap(Cell("eggs") + ".Tapped");
        // One-touch logs at once with portion 1 and an empty meal label; no preview, portion or
        // eat step is involved.
        Assert.Equal(("eggs", 1f, ""), SavedFoods().Select(f => (f.FoodID, f.Portion, f.MealLabel)).Single());
        FoodButton almonds = (FoodButton)Commands.Find("FoodButton").First(c => ((FoodButton)c).ID == "almonds");
        // Calls the hold button's pointer-down handler directly with no event data. This stands in
        // for a press held past the hold time.
        almonds.GetComponent<HoldButton>().OnPointerDown(null);
        Assert.True(AppRun.Until(() => almonds.PreviewPanel.gameObject.activeSelf));
        // The hold only opened the preview, so the eggs are still the day's only food.
        Assert.Single(Log.FoodToday);
    }

    /// <summary>The settings row for the variable, as the host names it: SetVariableButton#N.</summary>
    static string Row(string variable)
    {
        // The one-based name of the settings row whose variable matches. A variable with no row
        // gives `SetVariableButton#0`.
        return "SetVariableButton#" + (Commands.Find("SetVariableButton").FindIndex(c => ((SetVariableButton)c).VariableName == variable) + 1);
    }

    [Fact]
    public void C3_ChooseTheMeal()
    {
        Start();
        string cheddar = Cell("cheddar");
        Tap(cheddar + ".Tapped");
        FoodButton cell = (FoodButton)Commands.Find("FoodButton").First(c => ((FoodButton)c).ID == "cheddar");
        // The meal button steps through the meals one tap at a time. The loop stops once the label
        // reads Snack, or after five taps so that it cannot spin forever; the assertion below then
        // catches a missed label.
        for (int i = 0; i < 5 && cell.MealButtonText.text != "Snack"; i++)
        {
            Tap(cheddar + ".SetMeal");
        }
        // The meal chosen on the cell is held by the calculator, so foods eaten afterwards take
        // it.
        Assert.Equal("Snack", CalculatorWindow.Instance.CurrentMeal);
        Tap(cheddar + ".ClosePreviewWindow");
        Tap(cheddar + ".EatFood");
        Assert.Equal("Snack", Assert.Single(SavedFoods()).MealLabel);
    }

    [Fact]
    public void C4_QuickAddGrams()
    {
        Start();
        // A quick-fat cell opens a number prompt rather than a portion preview.
        Tap(Cell("quickfat") + ".Tapped");
        Assert.Contains("Grams of fat to add...", AppRun.Run("show"));
        Enter("12");
        Assert.True(AppRun.Until(() => Log.FoodToday.Count == 1));
        // Fat left falls by exactly the 12 grams entered.
        Assert.True(AppRun.Until(() => CalculatorWindow.Instance.FatText.text == (LocalUser.Instance.FatGoal - 12).ToString()));
        // 12 g of fat at 9 calories a gram is 108 calories, leaving 1892 of the 2000.
        Assert.Equal(2000 - 108, LocalUser.Instance.CaloriesLeft);
        EatenFood fat = Assert.Single(SavedFoods());
        // For quick items the grams entered are stored as the portion, with no meal label.
        Assert.Equal(("quickfat", 12f, ""), (fat.FoodID, fat.Portion, fat.MealLabel));

        // Quick items in the food database get no grid cell of their own, whatever the case of their id.
        FoodDatabase.Instance.AddObjectLocal(new BaseFood { UniqueID = "QuickSoup", DisplayName = "Soup", Category = "Dairy" });
        FoodDatabase.Instance.AddObjectLocal(new BaseFood { UniqueID = "quicktea", DisplayName = "Tea", Category = "Dairy" });
        Assert.Null(Cell("QuickSoup"));
        // Rebuilds the grid. The new items must still lack cells after this, which the two null
        // checks confirm once bacon reappears.
        CalculatorWindow.Instance.ReloadFood();
        Assert.True(AppRun.Until(() => Cell("bacon") != null));
        Assert.Null(Cell("QuickSoup"));
        Assert.Null(Cell("quicktea"));
    }

    [Fact]
    public void C5_LogWater()
    {
        Start();
        Eat("quickwater", 3);
        // The 3 cups go to the log's water count. The server field `WaterDrankOz` holds the same
        // 3.
        Assert.Equal(3f, Log.WaterDrankCups);
        Assert.Equal(3f, System.Convert.ToSingle(SavedLog()["WaterDrankOz"]));
        Tap("Toolbar.PushFoodReview");
        // Three cups show as .7 liters (3 × about 0.237 L ≈ 0.71 L).
        Assert.Contains("3 Cups  (.7 Liters)", AppRun.Run("show"));

        // A day kept by an older version holds water as food rows: each counts once, then as stored cups.
        Log.Set("SerializedFood", new[] { new EatenFood("quickwater", 2f).Serialize() });
        Log.AddFood(new EatenFood("quickwater", 1f));
        // The 3 stored cups, plus the old row's 2, plus the new row's 1, give 6.
        Assert.Equal(6f, Log.WaterDrankCups);
        Assert.Equal(6f, System.Convert.ToSingle(SavedLog()["WaterDrankOz"]));

        // East of UTC a fast's water counts on the local day the fast was on.
        Store.Approve("com.example.keto.fasting_pro");
        // Fasting Pro is approved first, and the app must pick it up before fasts are added.
        Assert.True(AppRun.Until(() => LocalUser.Instance.HasFastingPro));
        string zone = System.Environment.GetEnvironmentVariable("TZ");
        try
        {
            // Setting `TZ` and clearing the cache makes `TimeZoneInfo.Local` read Tokyo, UTC+9.
            // The `finally` restores both, so later tests keep the machine's own zone.
            System.Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            System.TimeZoneInfo.ClearCachedData();
            // The log's date at UTC midnight, used as the base for both fasts' times.
            System.DateTime day = System.DateTime.SpecifyKind(Log.LogDate.Date, System.DateTimeKind.Utc);
            // From 19:00 the evening before, and from 09:30 that morning, Tokyo time.
            FastLogManager.Instance.AddObjectLocal(new FastLog { StartDate = day.AddHours(-14), EndDate = day.AddHours(-13), WaterGlasses = 4f, FastActive = false });
            FastLogManager.Instance.AddObjectLocal(new FastLog { StartDate = day.AddHours(0.5), EndDate = day.AddHours(1), WaterGlasses = 2f, FastActive = false });
            // The first fast runs 10:00–11:00 UTC the day before, which is 19:00–20:00 Tokyo the
            // previous evening, so its 4 glasses do not count. The second runs 09:30–10:00 Tokyo
            // on the log's day, so 2 is added to the 6, giving 8.
            Assert.Equal(8f, Log.WaterDrankCups);
            // Only the second fast's half hour falls on the log's local day.
            Assert.Equal(0.5f, FastLogManager.Instance.CalculateFastedHoursForDay(Log.LogDate));
        }
        finally
        {
            System.Environment.SetEnvironmentVariable("TZ", zone);
            System.TimeZoneInfo.ClearCachedData();
        }
    }

    [Fact]
    public void C6_EatASavedMeal()
    {
        Start();
        // A saved meal of two eggs and a slice of bacon, as the meal creator (C18) leaves one.
        Meal meal = new Meal { DisplayName = "Egg Plate" };
        meal.SetFoods(new List<EatenFood> { new EatenFood("eggs", 2f), new EatenFood("bacon", 1f) });
        // `AddObject` registers the meal with the database and the grid. Its id is only read after
        // this, and its cell is waited for below.
        FoodDatabase.Instance.AddObject(meal);
        Assert.True(AppRun.Until(() => Cell(meal.ID) != null));

        Eat(meal.ID);
        List<EatenFood> saved = SavedFoods();
        // Eating a meal logs each of its foods as a separate row, keeping the meal's portions and
        // order.
        Assert.Equal(new[] { ("eggs", 2f), ("bacon", 1f) }, saved.Select(f => (f.FoodID, f.Portion)));
        // Each row shares the group `1:` followed by the meal id, which ties the rows back to one
        // eaten meal.
        Assert.All(saved, f => Assert.Equal("1:" + meal.ID, f.Group));
        // Two eggs at 144 plus one bacon at 43 is 187 calories.
        Assert.Equal(2000 - 187, LocalUser.Instance.CaloriesLeft);
    }

    [Fact]
    public void C7_FilterTheGrid()
    {
        Start();
        Tap(Filter("Dairy") + ".Clicked");
        List<string> shown = Shown();
        // Quick items show whatever the filter. Leaving them out leaves exactly the dairy foods,
        // in grid order.
        Assert.Equal(new[] { "Butter", "Cheddar Cheese", "Heavy Cream" }, shown.Where(n => !n.StartsWith("Quick")));
        // Tapping the active filter again clears it, so non-dairy foods such as bacon return.
        Tap(Filter("Dairy") + ".Clicked");
        Assert.Contains("Bacon", Shown());
        // Foods off the diet stay hidden whatever the filter: Keto hides the grains.
        Tap(Filter("Grains") + ".Clicked");
        Assert.DoesNotContain(Shown(), n => !n.StartsWith("Quick"));
    }

    /// <summary>The category's filter button, as the host names it: FilterButton#N.</summary>
    static string Filter(string category)
    {
        // One-based name of the filter button for the category. `favorites` is one such category,
        // as C8 uses.
        return "FilterButton#" + (Commands.Find("FilterButton").FindIndex(c => ((FilterButton)c).Filter == category) + 1);
    }

    /// <summary>The names of the food cells the grid shows.</summary>
    static List<string> Shown()
    {
        return Commands.Find("FoodButton").Select(c => ((FoodButton)c).DisplayName.text).ToList();
    }

    [Fact]
    public void C8_MarkAFavourite()
    {
        Start();
        string almonds = Cell("almonds");
        Tap(almonds + ".Tapped");
        Tap(almonds + ".ToggleFavorite");
        Tap(almonds + ".ClosePreviewWindow");
        // Toggling in the preview marks the favourite at once, before anything is synced.
        Assert.True(LocalUser.Instance.IsFavorite("almonds"));
        Tap(Filter("favorites") + ".Clicked");
        Assert.Equal(new[] { "Almonds" }, Shown().Where(n => !n.StartsWith("Quick")));

        Library library = FitnessLibrary.Instance;
        // Favourites are kept on the fitness library object. Its row is fetched only once it is
        // registered and fully sent.
        Assert.True(AppRun.Until(() => library.Registered && !library.Dirty && !library.Syncing));
        ParseObject row = ParseObject.GetQuery("FitnessLibrary").GetAsync(library.ServerID).Result;
        Assert.Equal(new object[] { "almonds" }, row.Get<IList<object>>("Favorites"));
    }

    /// <summary>Picks the meal for the next foods with the cell's meal button.</summary>
    static void ChooseMeal(string meal)
    {
        // The eggs cell is only used for its meal button. Closing the preview afterwards leaves
        // nothing eaten.
        string cell = Cell("eggs");
        Tap(cell + ".Tapped");
        // The meal cycles one step per tap. Five taps bound the loop if the name never comes up.
        for (int i = 0; i < 5 && CalculatorWindow.Instance.CurrentMeal != meal; i++)
        {
            Tap(cell + ".SetMeal");
        }
        Tap(cell + ".ClosePreviewWindow");
    }

    [Fact]
    public void C19_ReviewTheDiaryByMeal()
    {
        Start();
        ChooseMeal("Breakfast");
        Eat("eggs", 2);
        ChooseMeal("Dinner");
        Eat("salmon");
        Tap("Toolbar.PushFoodReview");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is FoodLogWindow));
        FoodLogWindow diary = (FoodLogWindow)Commands.CurrentScreen;

        Assert.Equal("Day 1 Log", diary.CurrentDayText.text);
        Assert.Equal(System.DateTime.Today.ToShortDateString() + " (Latest)", diary.CurrentDateText.text);
        // Two eggs for breakfast: 144 calories, 0.8 carbs, 9.6 fat, 12.6 protein.
        Assert.Equal("144 Calories  •  0.8 Carbs  •  9.6 Fat  •  12.6 Protein", diary.BreakfastInfoText.text);
        // One salmon serving for dinner: 234 calories, 0 carbs, 14 fat, 25 protein.
        Assert.Equal("234 Calories  •  0 Carbs  •  14 Fat  •  25 Protein", diary.DinnerInfoText.text);
        // With no lunch foods, the lunch header is hidden.
        Assert.False(diary.LunchHeader.activeSelf);
        // The summary sums both meals: 144 + 234 = 378 calories, 9.6 + 14 = 23.6 fat, 12.6 + 25 =
        // 37.6 protein.
        Assert.Equal("378 Calories  •  0.8 Net Carbs  •  23.6 Fat  •  37.6 Protein", diary.SummaryText.text);
        // Each eaten row shows the portion with one decimal, then the unit and the name with no
        // space between, in the order eaten.
        Assert.Equal(new[] { "2.0 largeEggs", "4.0 oz (113g)Salmon" }, Commands.Find("EatenFoodButton").Select(b => ((EatenFoodButton)b).DisplayName.text));
        Assert.False(diary.NoFoodMessage.activeSelf);
    }

    [Fact]
    public void C20_ChangeOrRemoveALoggedEntry()
    {
        Start();
        ChooseMeal("Breakfast");
        Eat("eggs");
        Eat("bacon");
        Tap("Toolbar.PushFoodReview");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is FoodLogWindow));

        // The portion steps a tenth of a serving a tap; below nothing it stays at nothing.
        Tap("EatenFoodButton#1.EditPortion");
        // Five up-taps from one serving, at a tenth each, reach 1.5.
        for (int i = 0; i < 5; i++)
        {
            Tap("NumericPopup.TapUp");
            AppRun.Run("wait 0.2");
        }
        Assert.Contains("1.5 large", AppRun.Run("show"));
        // Button 1 keeps the new portion.
        Tap("NumericPopup.ButtonPressed 1");
        Tap("EatenFoodButton#2.ChangeMealLabel");
        // Changing a row's meal takes the meal name as given text, then returns to the diary.
        AppRun.Run("give Lunch");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is FoodLogWindow));
        Assert.Equal(new[] { ("eggs", 1.5f, "Breakfast"), ("bacon", 1f, "Lunch") }, SavedFoods().Select(f => (f.FoodID, f.Portion, f.MealLabel)));

        Tap("EatenFoodButton#1.PromptDeletion");
        // Button 2 confirms the deletion. Only bacon is left, and the summary drops to its 43
        // calories.
        Tap("Popup.ButtonPressed 2");
        Assert.Equal("bacon", Assert.Single(SavedFoods()).FoodID);
        Assert.Equal("43 Calories  •  0.1 Net Carbs  •  3.3 Fat  •  3 Protein", ((FoodLogWindow)Commands.CurrentScreen).SummaryText.text);
    }

    [Fact]
    public void C20_ChangeOrRemoveALoggedMeal()
    {
        Start();
        Meal meal = new Meal { DisplayName = "Egg Plate" };
        meal.SetFoods(new List<EatenFood> { new EatenFood("eggs", 2f), new EatenFood("bacon", 1f) });
        FoodDatabase.Instance.AddObject(meal);
        Assert.True(AppRun.Until(() => Cell(meal.ID) != null));
        ChooseMeal("Breakfast");
        Eat(meal.ID);
        Tap("Toolbar.PushFoodReview");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is FoodLogWindow));
        // The meal's button title is its name, a line break, then its total: 144 + 43 = 187
        // calories.
        Assert.StartsWith("Egg Plate\r\n187 Calories", AppRun.Find<MealButton>().TitleField.text);

        Tap("MealButton.ChangeMealLabel");
        AppRun.Run("give Dinner");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is FoodLogWindow));
        // A new meal label for the eaten meal is applied to every one of its rows.
        Assert.All(SavedFoods(), f => Assert.Equal("Dinner", f.MealLabel));

        Tap("MealButton.SetName");
        AppRun.Run("type StringPopup.TextField Big Breakfast");
        Tap("StringPopup.ButtonPressed 1");
        Assert.StartsWith("Big Breakfast\r\n", AppRun.Find<MealButton>().TitleField.text);
        // Renaming changes the saved meal itself. The server row is read once the meal has synced.
        Assert.True(AppRun.Until(() => meal.Registered && !meal.Dirty && !meal.Syncing));
        Assert.Equal("Big Breakfast", ParseObject.GetQuery("Meal").GetAsync(meal.ServerID).Result.Get<string>("DisplayName"));
        // The rename updated the meal in place and added no second meal.
        Assert.Single(FoodDatabase.Instance.Meals);

        Tap("MealButton.Delete");
        // Deleting the eaten meal removes all of its rows from the day.
        Assert.Empty(SavedFoods());
    }

    [Fact]
    public void C21_MoveBetweenDaysAndStartANewDay()
    {
        Start();
        Eat("salmon", 5);
        // Five salmon servings at 234 each come to 1170 calories, leaving 830 of 2000.
        Assert.True(AppRun.Until(() => CalculatorWindow.Instance.CalorieText.text == "830"));
        DayLog day1 = Log;
        Tap("CalculatorWindow.ForceNewDay");
        // Starting a new day banks what is left of the current one, here 830.
        Assert.Equal("Are you ready to start day 2?\r\n\r\nYou'll bank 830 calories.", ((Popup)Commands.CurrentScreen).Message);
        Tap("Popup.ButtonPressed 2");

        Assert.Equal(2, Log.Day);
        // Day 2 opens with the full 2000 again, and the 830 is shown in the bank.
        Assert.True(AppRun.Until(() => CalculatorWindow.Instance.CalorieText.text == "2000"));
        Assert.Equal(("Day 2", "830"), (CalculatorWindow.Instance.DayText.text, CalculatorWindow.Instance.BankText.text));
        // The new day's date is the day after the old one's, not today's date.
        Assert.Equal(day1.LogDate.AddDays(1), Log.LogDate);
        Assert.Equal(830, ParseUser.Query.GetAsync(ParseUser.CurrentUser.ObjectId).Result.Get<int>("CaloriesInBank"));
        Assert.Equal(2, SavedLog().Get<int>("Day"));

        Tap("Toolbar.PushFoodReview");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is FoodLogWindow));
        FoodLogWindow diary = (FoodLogWindow)Commands.CurrentScreen;
        Tap("FoodLogWindow.DateBackward");
        Assert.Equal(("Day 1 Log", day1.LogDate.ToShortDateString()), (diary.CurrentDayText.text, diary.CurrentDateText.text));
        // Going back shows day 1's totals: 5 × 234 = 1170 calories, 5 × 14 = 70 fat, 5 × 25 = 125
        // protein.
        Assert.Equal("1170 Calories  •  0 Net Carbs  •  70 Fat  •  125 Protein", diary.SummaryText.text);
        Tap("FoodLogWindow.DateForward");
        Assert.Equal("Day 2 Log", diary.CurrentDayText.text);
        Tap("FoodLogWindow.DateForward");
        // Going forward from the latest day offers to complete it and start day 3.
        Assert.Equal("Complete today and move to day 3?", ((Popup)Commands.CurrentScreen).Message);
    }

    [Fact]
    public void C22_ChangeADaysDate()
    {
        Start();
        Tap("Toolbar.PushFoodReview");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is FoodLogWindow));
        System.DateTime date = System.DateTime.Today.AddDays(-3);
        Tap("FoodLogWindow.ChangeDate");
        // The date is given in year-month-day form and becomes the day's date.
        AppRun.Run("give " + date.ToString("yyyy-MM-dd"));
        Assert.Equal(date.ToShortDateString() + " (Latest)", ((FoodLogWindow)Commands.CurrentScreen).CurrentDateText.text);
        // The server stores the date in UTC, so it is turned back to local time before comparing
        // with the local date.
        Assert.Equal(date, SavedLog().Get<System.DateTime>("LogDate").ToLocalTime());
        Assert.Equal(date, LocalFile(1).LogDate);
    }

    [Fact]
    public void C23_DeleteTheLatestDay()
    {
        Start();
        Eat("bacon");
        Tap("CalculatorWindow.ForceNewDay");
        Tap("Popup.ButtonPressed 2");
        DayLog day2 = Log;
        Eat("eggs");
        Assert.Single(SavedFoods());
        string deletedId = day2.ServerID;

        Tap("Toolbar.PushFoodReview");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is FoodLogWindow));
        FoodLogWindow diary = (FoodLogWindow)Commands.CurrentScreen;
        // The delete button is shown on the latest day.
        Assert.True(diary.DeleteButton.gameObject.activeSelf);
        Tap("FoodLogWindow.DeleteDay");
        // Deleting day 2 falls back to day 1 in both the diary and the user's log, and the day
        // count drops to 1.
        Assert.Equal(("Day 1 Log", 1, 1), (diary.CurrentDayText.text, Log.Day, LocalUser.DayCount));
        Assert.Null(FoodLogManager.Instance.GetLog(2));
        Assert.False(System.IO.File.Exists(System.IO.Path.Combine(AppRun.DataFolder, "data", "DayLog", "2.json")));
        // The server row is removed asynchronously, so this waits until fetching its old id fails.
        Assert.True(AppRun.Until(() => ParseObject.GetQuery("DayLog").GetAsync(deletedId).IsFaulted));

        // The next day starts empty, as a new row.
        Tap("FoodLogWindow.DateForward");
        Tap("Popup.ButtonPressed 2");
        // The new day 2 is a different object from the deleted one and has no foods.
        Assert.Equal((2, 0), (Log.Day, Log.FoodCount));
        Assert.NotSame(day2, Log);
        Assert.Empty(SavedFoods());
        // The new day gets a fresh server row instead of reusing the deleted id.
        Assert.NotEqual(deletedId, Log.ServerID);
    }

    static FoodLogWindow OpenDiary()
    {
        Tap("Toolbar.PushFoodReview");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is FoodLogWindow));
        return (FoodLogWindow)Commands.CurrentScreen;
    }

    [Fact]
    public void C24_RecordBodyWeight()
    {
        Start();
        OpenDiary();
        Tap("FoodLogWindow.EditWeight");
        Assert.Contains("Approximate current weight...", AppRun.Run("show"));
        Enter("182.5");
        // On a fresh user the first weight entered also becomes the start weight, as well as the
        // day's and the current weight.
        Assert.Equal((182.5f, 182.5f, 182.5f), (Log.WeightRecord, LocalUser.Instance.CurrentWeightInLbs, LocalUser.Instance.StartWeightInLbs));
        Assert.Equal(182.5f, System.Convert.ToSingle(SavedLog()["WeightRecord"]));
        // The user's row keeps the current weight too, read back as a double.
        Assert.Equal(182.5, ParseUser.Query.GetAsync(ParseUser.CurrentUser.ObjectId).Result.Get<double>("CurrentWeightInLbs"));
    }

    [Fact]
    public void C25_AddANoteToADay()
    {
        Start();
        OpenDiary();
        Tap("FoodLogWindow.EditNote");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is NotesPopup));
        AppRun.Run("type NotesPopup.NotesField Skipped lunch, long walk");
        Tap("NotesPopup.Save");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is FoodLogWindow));
        Assert.Equal("Skipped lunch, long walk", SavedLog().Get<string>("Notes"));
        // The note is kept on the server row and in day 1's local file.
        Assert.Equal("Skipped lunch, long walk", LocalFile(1).Notes);

        Tap("FoodLogWindow.EditNote");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is NotesPopup));
        // Reopening the notes shows the saved text.
        Assert.Equal("Skipped lunch, long walk", AppRun.Find<NotesPopup>().NotesField.text);
    }

    [Fact]
    public void C26_TheDashboardOfWhatIsLeft()
    {
        Start();
        CalculatorWindow calculator = CalculatorWindow.Instance;
        // A fresh day shows 2000 calories and 20 carbs left, day 1, and today's date.
        Assert.Equal(("2000", "20", "Day 1", System.DateTime.Today.ToShortDateString()), (calculator.CalorieText.text, calculator.CarbText.text, calculator.DayText.text, calculator.DateField.text));
        Eat("strawberries", 2);
        // Two portions of strawberries use 98 calories and 17 carbs, leaving 1902 and 3.
        Assert.True(AppRun.Until(() => calculator.CalorieText.text == "1902" && calculator.CarbText.text == "3"));
        // They also use 1 g of fat and 2 g of protein.
        Assert.Equal((LocalUser.Instance.FatGoal - 1).ToString(), calculator.FatText.text);
        Assert.Equal((LocalUser.Instance.ProteinGoal - 2).ToString(), calculator.ProteinText.text);

        // A cell whose serving would pass what is left of a macro turns its colour.
        FoodButton Button(string id) => (FoodButton)Commands.Find("FoodButton").First(c => ((FoodButton)c).ID == id);
        // A broccoli serving would use more than the 3 carbs left, so its cell takes the
        // too-many-carbs colour. The spinach cell does not.
        Assert.Equal(Button("broccoli").TooMuchCarbsColor, Button("broccoli").Background.color);
        Assert.NotEqual(Button("spinach").TooMuchCarbsColor, Button("spinach").Background.color);
    }

    [Fact]
    public void C27_AdjustBankedCalories()
    {
        Start();
        Tap("CalculatorWindow.ModifyBank");
        Assert.Contains("Modify Banked Calories", AppRun.Run("show"));
        Enter("350");
        // The amount entered replaces the bank, which shows on the calculator and on the user.
        Assert.Equal(("350", 350), (CalculatorWindow.Instance.BankText.text, LocalUser.Instance.CaloriesInBank));
        // The user's server row holds the new bank.
        Assert.Equal(350, ParseUser.Query.GetAsync(ParseUser.CurrentUser.ObjectId).Result.Get<int>("CaloriesInBank"));
    }

    [Fact]
    public void C40_AQuickFastFromTheDietApp()
    {
        Start();
        Store.Approve("com.example.keto.fasting_pro");
        Tap("Toolbar.PushMainMenu");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is MainMenu));
        Tap("MainMenu.QuickFast");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is Popup));
        Assert.StartsWith("Your Quick Fast has been set!", ((Popup)Commands.CurrentScreen).Message);
        FastLog fast = LocalUser.Instance.CurrentFast;
        ParseObject row = ParseObject.GetQuery("FastLog").GetAsync(fast.ServerID).Result;
        Assert.True(row.Get<bool>("FastActive"));
        // A quick fast spans 16 hours between its start and end, checked to three decimal places.
        Assert.Equal(16, (row.Get<System.DateTime>("EndDate") - row.Get<System.DateTime>("StartDate")).TotalHours, 3);
        Tap("Popup.ButtonPressed 1");
        Assert.True(CalculatorWindow.Instance.FastInProgressParent.gameObject.activeSelf);

        // Tapping a food while fasting offers to end the fast, then goes on to the food.
        string eggs = Cell("eggs");
        Tap(eggs + ".Tapped");
        Assert.Equal("It looks like you have a fast currently going!\n\nDo you want to end your Fast now?", ((Popup)Commands.CurrentScreen).Message);
        // Button 2 ends the fast, both locally and on the server once it syncs.
        Tap("Popup.ButtonPressed 2");
        Assert.False(fast.FastActive);
        Assert.False(CalculatorWindow.Instance.FastInProgressParent.gameObject.activeSelf);
        Assert.True(AppRun.Until(() => !fast.Dirty && !fast.Syncing));
        Assert.False(ParseObject.GetQuery("FastLog").GetAsync(fast.ServerID).Result.Get<bool>("FastActive"));
        // The tap then goes on to the eggs' preview, where one egg shows 72 calories.
        Assert.Contains("72 Calories", AppRun.Run("show"));
    }

    [Fact]
    public void C41_ExerciseCaloriesRaiseTheBudget()
    {
        Start();
        // Pro bought, Workout Pro from the account, and a workout logged today.
        Store.Approve("com.example.keto.pro");
        AppRun.GrantWorkoutPro();
        // A 300-calorie workout logged now counts on today's log.
        ExerciseLogManager.Instance.AddObject(new ExerciseLog { StartExerciseDate = System.DateTime.Now, SavedCaloriesBurned = 300 });

        Tap("Toolbar.PushSettingsMenu");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is SettingsMenu));
        Tap(Row("importworkout") + ".Tapped");
        Tap(Row("healthkit") + ".Tapped");
        Tap("SettingsMenu.Save");
        // Both rows are toggled, then saved, before the menu is popped. Both settings must be on
        // for the budget to change.
        Assert.True(LocalUser.Instance.UsesWorkoutImport && LocalUser.Instance.UseHealthKit);
        Tap("SettingsMenu.PopFromStack");
        // The workout's 300 calories raise the budget from 2000 to 2300.
        Assert.True(AppRun.Until(() => CalculatorWindow.Instance.CalorieText.text == "2300"));
        Assert.True(CalculatorWindow.Instance.ExerciseIcon.gameObject.activeSelf);

        // On the next start the day reads its active energy from Health, which wins over the workout.
        AppRun.Restart("Keto", () => Device.Waiting.Any(w => w.StartsWith("health samples")));
        AppRun.Run("give 250 120.5");
        // From the health replies of 250 and 120.5, the day keeps 370 burned, which replaces the
        // workout's 300.
        Assert.Equal(370, Log.CaloriesBurned);
        // The budget is 2000 + 370 = 2370.
        Assert.Equal(2370, LocalUser.Instance.CaloriesLeft);
    }
}
