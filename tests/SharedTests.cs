/*
 * Checks features shared by the diet, fasting and workout products by starting each product fresh
 * and driving it through the command runner. Start waits until one of the three scene managers is
 * in charge, so one helper serves every product. Outside effects are read back from Kept by kind:
 * opened links, composed mail, ads and analytics events. Purchases are completed with
 * Store.Approve, and server results are read through Parse queries polled with AppRun.Until.
 */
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
        // Each product has its own top manager: Toolbar for the diet product, SplashManager for
        // fasting and WorkoutToolbar for workouts.
        Assert.True(AppRun.Until(() => UIManager.ManagerInstance is Toolbar || UIManager.ManagerInstance is SplashManager || UIManager.ManagerInstance is WorkoutToolbar));
        // The half-second wait lets the first screens finish appearing before the first tap.
        AppRun.Run("wait 0.5");
    }

    static string LastUrl()
    {
        // LastOrDefault gives null when no link has been opened, so the comparison fails with null
        // instead of throwing.
        return Kept.Of("url").LastOrDefault();
    }

    /// <summary>
    /// Each product opens its own privacy page, from its account screen or settings screen.
    /// </summary>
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

    [Fact]
    public void A12_BuyPro()
    {
        Start("Keto");
        AppRun.Run("tap Toolbar.PushIAPMenu");
        Assert.Contains("Pro $2.99", Commands.Texts(Commands.CurrentScreen));

        // The store declines: the user is told, and Pro stays locked.
        AppRun.Run("tap IAPButton.Purchase");
        Assert.Equal("Something went wrong, please try again.", ((Popup)Commands.CurrentScreen).Message);
        Assert.False(LocalUser.Instance.HasPro);
        AppRun.Run("tap Popup.ButtonPressed 1");

        // The test's own approval of Pro + Fasting: both are granted, kept on the account, and the receipt is filed.
        AppRun.Run("tap IAPButton#2.Purchase");
        Store.Approve("com.example.keto.fastpro");
        Assert.True(LocalUser.Instance.HasPro && LocalUser.Instance.HasFastingPro);
        // The toolbar's store button changes its label once Pro is owned.
        Assert.Equal("Upgraded", Toolbar.Instance.StoreButton.GetComponentInChildren<UnityEngine.UI.Text>().text);
        Assert.True(AppRun.Until(() => Parse.ParseObject.GetQuery("IAPReceipt").FindAsync().Result.Any()));
        // Single checks that exactly one receipt was filed.
        Parse.ParseObject receipt = Parse.ParseObject.GetQuery("IAPReceipt").FindAsync().Result.Single();
        Assert.Equal("com.example.keto.fastpro", receipt.Get<string>("SKU"));
        // HasPro reaches the user row with a later save, so the check polls for it.
        Assert.True(AppRun.Until(() => Parse.ParseUser.Query.GetAsync(Parse.ParseUser.CurrentUser.ObjectId).Result.Get<bool>("HasPro")));

        // The fasting and workout upgrade screens.
        Start("Fasting");
        AppRun.Run("tap SplashManager.PushUpgrade");
        AppRun.Run("tap UpgradeScreen.MakePurchase");
        AppRun.Run("tap IAPButton.Purchase");
        Store.Approve("com.example.fasting.fasting_pro");
        Assert.Equal("Purchase Completed! Welcome to Pro Fasting!", ((Popup)Commands.CurrentScreen).Message);
        Assert.True(LocalUser.Instance.HasFastingPro);

        Start("Workout");
        AppRun.Run("tap WorkoutToolbar.PushUpgradeScreen");
        AppRun.Run("tap WorkoutUpgrade.MakePurchase");
        AppRun.Run("tap IAPButton.Purchase");
        Store.Approve("com.example.workout.pro");
        Assert.Equal("Welcome to Pro Workouts!", ((Popup)Commands.CurrentScreen).Message);
        Assert.True(LocalUser.Instance.HasPro);
    }

    [Fact]
    public void A13_RestorePurchases()
    {
        Start("Keto");
        AppRun.Run("tap Toolbar.PushIAPMenu");
        // The restore button's own listener, as its tap runs it.
        Object.FindObjectsOfType<IAPButton>().Single(b => b.RestoreButton).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        // With no earlier purchases, restore reports that none were found and leaves Pro locked.
        Assert.Equal("We couldn't find any purchases made under this Apple ID.", ((Popup)Commands.CurrentScreen).Message);
        Assert.False(LocalUser.Instance.HasPro);
    }

    [Fact]
    public void A14_EmailSupport()
    {
        Start("Keto");
        AppRun.Run("tap Toolbar.PushTutorial");
        AppRun.Run("tap HelpMenu.ContactSupport");
        // The mail body opens with the product name, its version and the user's ServerID.
        Assert.StartsWith("To: support@helpdesk.example\nSubject: Keto Support Request\n\nKeto 1.0    Support ID: " + FitnessUser.Instance.ServerID, Kept.Of("mail").Single());

        Start("Fasting");
        AppRun.Run("tap SplashManager.PushCustomerSupport");
        AppRun.Run("tap SupportScreen.TappedEmailCustomerSupport");
        Assert.StartsWith("To: support@company.example\nSubject: Fasting Support Request", Kept.Of("mail").Last());

        // Offline, the workout part composes nothing.
        AppRun.WithServerUnreachable(() =>
        {
            Start("Workout");
            AppRun.Run("tap WorkoutToolbar.PushCustomerSupport");
            // While offline, the tap returns an empty reply and composes no mail.
            Assert.Equal(string.Empty, AppRun.Run("tap WorkoutCustomerSupport.TappedEmailCustomerSupport"));
            Assert.False(ConnectionMonitor.IsOnline);
            Assert.Empty(Kept.Of("mail"));
        });
    }

    [Fact]
    public void A15_HelpSiteFaqAndTutorial()
    {
        Start("Keto");
        AppRun.Run("tap Toolbar.PushMainMenu");
        AppRun.Run("tap MainMenu.FAQClicked");
        // Assert.IsType both checks and casts, so the help menu is kept for the later checks.
        HelpMenu help = Assert.IsType<HelpMenu>(Commands.CurrentScreen);
        AppRun.Run("tap HelpMenu.VisitSupportSite");
        Assert.Equal("https://help.example", LastUrl());
        AppRun.Run("tap HelpMenu.ShowDietInfo");
        Assert.True(help.KetoInfo.activeSelf);
        // Tapping a FAQ entry shows its answer in a popup.
        AppRun.Run("tap FaqButton.Clicked");
        Assert.StartsWith("Tap a food when you eat it.", ((Popup)Commands.CurrentScreen).Message);
        AppRun.Run("tap Popup.ButtonPressed 1");
        AppRun.Run("tap HelpMenu.PushAppTutorial");
        Assert.IsType<IntroTutorial>(Commands.CurrentScreen);
        AppRun.Run("tap IntroTutorial.Close");
        AppRun.Run("tap HelpMenu.TutorialOver");
        Assert.StartsWith("That's all for now!", ((Popup)Commands.CurrentScreen).Message);

        Start("Workout");
        AppRun.Run("tap WorkoutToolbar.PushCustomerSupport");
        AppRun.Run("tap WorkoutCustomerSupport.TappedVisitWebsite");
        Assert.Equal("https://help.example", LastUrl());
        AppRun.Run("tap WorkoutCustomerSupport.TappedTutorial");
        Assert.IsType<IntroTutorial>(Commands.CurrentScreen);
    }

    /// <summary>Days have passed since the prompt was put off: coming back to the app asks for a rating.</summary>
    static RatingPopup RatingDue()
    {
        // Setting RateMeDate to yesterday makes the prompt due. Pausing and resuming the app runs
        // the check on return.
        LocalUser.Instance.RateMeDate = System.DateTime.Now.AddDays(-1);
        AppRun.Run("pause");
        AppRun.Run("resume");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is RatingPopup));
        return (RatingPopup)Commands.CurrentScreen;
    }

    [Fact]
    public void A16_RateTheApp()
    {
        Start("Keto");
        AppRun.Run("tap SettingsMenu.PopFromStack");

        // Submitted with no star chosen: asked again in 30 days.
        RatingDue();
        AppRun.Run("tap RatingPopup.Submit");
        Assert.IsType<CalculatorWindow>(Commands.CurrentScreen);
        // The next date is today plus 30 days, with no time of day, so the comparison is exact.
        Assert.Equal(System.DateTime.Today.AddDays(30), LocalUser.Instance.RateMeDate);

        // Three stars and a suggestion.
        RatingPopup popup = RatingDue();
        // Stars are indexed from 0, so index 2 turns stars 0 to 2 yellow and leaves star 3 white:
        // a three-star rating.
        AppRun.Run("tap RatingPopup.StarSelected 2");
        Assert.Equal(Color.yellow, popup.Stars[2].color);
        Assert.Equal(Color.white, popup.Stars[3].color);
        AppRun.Run("tap RatingPopup.Submit");
        Assert.Equal("What can we do to give you a 5 star experience?", ((Popup)Commands.CurrentScreen).Message);
        AppRun.Run("type StringPopup.TextField More recipes please");
        AppRun.Run("tap StringPopup.ButtonPressed 1");
        // The thanks popup comes later than the tap, so the test polls for it.
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is Popup p && p.Message.StartsWith("Thank you for your feedback.")));
        Parse.ParseObject result = Parse.ParseObject.GetQuery("RatingResult").FindAsync().Result.Single();
        // Stars is saved as the count, 3, not as the index 2.
        Assert.Equal(3, result.Get<int>("Stars"));
        Assert.Equal("More recipes please", result.Get<string>("Suggestion"));
        AppRun.Run("tap Popup.ButtonPressed 1");

        // Five stars: the store page.
        RatingDue();
        // Index 4 gives five stars. The follow-up popup's second button opens the store page.
        AppRun.Run("tap RatingPopup.StarSelected 4");
        AppRun.Run("tap RatingPopup.Submit");
        AppRun.Run("tap Popup.ButtonPressed 2");
        Assert.Equal("market://details?id=com.example.ssketo", LastUrl());
        Assert.True(AppRun.Until(() => Parse.ParseObject.GetQuery("RatingResult").WhereEqualTo("Stars", 5).FindAsync().Result.Any()));
    }

    [Fact]
    public void A17_OtherApps()
    {
        Start("Keto");
        AppRun.Run("tap Toolbar.PushMainMenu");
        // The maker's video ad plays as the menu opens; a tap opens its store page.
        AppRun.Run("tap BelmelorCustomAd.Tapped");
        Assert.Equal("https://play.google.com/store/apps/details?id=com.example.videoad", LastUrl());
        Assert.Contains("ShowKKAd_Clicked", Kept.Of("analytics").Last());

        // A button per other app, each with its downloaded icon; a tap opens its App Store page.
        Assert.True(AppRun.Until(() => Object.FindObjectsOfType<LinkButton>().Length == 4));
        LinkButton[] links = Object.FindObjectsOfType<LinkButton>();
        // The IDs are sorted because FindObjectsOfType returns no set order.
        Assert.Equal(new[] { "Fasting", "Macros", "Paleo", "Workout" }, links.Select(l => l.Link.ID).OrderBy(id => id));
        Assert.All(links, l => Assert.Equal(16, l.IconImage.sprite.texture.width));
        LinkButton workout = links.Single(l => l.Link.ID == "Workout");
        Assert.Equal("Workout Tracker", workout.TitleText.text);
        workout.Tapped();
        Assert.Equal("https://apps.example/ios/com.example.ssworkout", LastUrl());

        Start("Workout");
        AppRun.Run("tap WorkoutToolbar.PushMainMenu");
        Assert.True(AppRun.Until(() => Object.FindObjectsOfType<LinkButton>().Length == 4));
        // The workout product leaves itself out of the list and still shows four buttons.
        Assert.DoesNotContain(Object.FindObjectsOfType<LinkButton>(), l => l.Link.ID == "Workout");
    }

    [Fact]
    public void A18_AdsForFreeUsers()
    {
        Start("Keto");
        AppRun.Run("tap SettingsMenu.PopFromStack");
        // Only banner entries are compared: the first request got no fill and the second was
        // shown.
        Assert.Equal(new[] { "banner : no fill", "banner : show" }, Kept.Of("ad").Where(a => a.StartsWith("banner")));

        // The ad window counts down; buying the ads away is declined and the countdown goes on.
        AppRun.Run("tap Toolbar.PushAdWindow");
        AdLoadingWindow window = (AdLoadingWindow)Commands.CurrentScreen;
        // The countdown text starts at 7.
        Assert.Equal("Your ad starts in 7", window.StatusMessage.text);
        AppRun.Run("tap IAPButton.Purchase");
        // Dismissing the declined purchase leaves the ad window and its countdown in place.
        AppRun.Run("tap Popup.ButtonPressed 1");
        AppRun.Run("tap AdLoadingWindow.ShowAd");
        Assert.Equal("interstitial : no fill", Kept.Of("ad").Last());
        // After the interstitial gets no fill, the window closes back to the calculator.
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is CalculatorWindow));

        // Pro: the banner is not shown again.
        Store.Approve("com.example.keto.pro");
        AppRun.Run("tap Toolbar.PushMainMenu");
        AppRun.Run("tap MainMenu.PopFromStack");
        // Opening and closing the main menu refreshes the banner, which is now hidden for a Pro
        // user.
        Assert.Equal("banner : hide", Kept.Of("ad").Last());
    }

    [Fact]
    public void A19_SwitchParts()
    {
        Start("Keto");
        AppRun.Run("tap SettingsMenu.PopFromStack");

        // Without Fasting Pro the fasting part is offered, not opened.
        AppRun.Run("tap Toolbar.PushMainMenu");
        // Without the fasting purchase, the switch offers the separate fasting app instead.
        AppRun.Run("tap MainMenu.SelectedSwitchFasting");
        Assert.Equal("Check out our Fasting app! Fully integrated with all of our diets!", ((Popup)Commands.CurrentScreen).Message);
        AppRun.Run("tap Popup.ButtonPressed 2");
        Assert.Equal("https://play.google.com/store/apps/details?id=com.example.ssfasting", LastUrl());

        // Without Workout Pro the workout app is offered, at its own store page.
        AppRun.Run("tap Toolbar.PushMainMenu");
        AppRun.Run("tap MainMenu.SelectedSwitchWorkout");
        AppRun.Run("tap Popup.ButtonPressed 2");
        Assert.Equal("https://play.google.com/store/apps/details?id=com.example.ssworkout", LastUrl());

        // Bought: the fasting part opens, and its menu leads back.
        AppRun.Run("tap Toolbar.PushMainMenu");
        // The purchase is approved while the main menu is open, so the next switch tap already
        // sees it.
        Store.Approve("com.example.keto.fasting_pro");
        AppRun.Run("tap MainMenu.SelectedSwitchFasting");
        // The fasting part is ready once SplashManager is in charge and a screen is on top.
        Assert.True(AppRun.Until(() => UIManager.ManagerInstance is SplashManager && Commands.CurrentScreen != null));
        AppRun.Run("tap SplashManager.PushMainMenu");
        Assert.Contains("Back to Stupid Simple Keto", Commands.Texts(Commands.CurrentScreen));
        AppRun.Run("tap FastingMainMenu.ChangeScenes");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is CalculatorWindow));

        // Workout Pro comes from the account: the workout part opens, its settings rows work, and it leads back.
        AppRun.GrantWorkoutPro();
        AppRun.Run("tap Toolbar.PushMainMenu");
        AppRun.Run("tap MainMenu.SelectedSwitchWorkout");
        Assert.True(AppRun.Until(() => UIManager.ManagerInstance is WorkoutToolbar && Commands.CurrentScreen != null));
        AppRun.Run("tap WorkoutToolbar.PushSettings");
        // The workout settings row writes the name to the same LocalUser the diet part reads.
        AppRun.Run("tap ChangeVariableButton.Tapped");
        AppRun.Run("type StringPopup.TextField Sam");
        AppRun.Run("tap StringPopup.ButtonPressed 1");
        Assert.Equal("Sam", LocalUser.Instance.FullName);
        AppRun.Run("tap WorkoutToolbar.PushMainMenu");
        Assert.Contains("Back to Stupid Simple Keto", Commands.Texts(Commands.CurrentScreen));
        AppRun.Run("tap WorkoutMainMenu.ChangeScenes");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is CalculatorWindow));
    }

    /// <summary>A picture in the stand-in gallery, 120 x 90.</summary>
    static string GalleryPicture()
    {
        string path = System.IO.Path.Combine(AppRun.DataFolder, "picture.png");
        // CreateDirectory does nothing if the folder already exists, so this helper can run before
        // or after a product has started.
        System.IO.Directory.CreateDirectory(AppRun.DataFolder);
        System.IO.File.WriteAllBytes(path, new Texture2D(120, 90).EncodeToPNG());
        return path;
    }

    /// <summary>The server's copy of a photo does not open as a picture, and opens with its key: 750 wide.</summary>
    static void AssertEncrypted(Parse.ParseFile file, string key)
    {
        byte[] stored = new System.Net.Http.HttpClient().GetByteArrayAsync(file.Url).Result;
        // The raw bytes must fail to load as an image, and a fresh texture then loads them once
        // they are decrypted with the key.
        Assert.False(new Texture2D(2, 2).LoadImage(stored));
        Texture2D picture = new Texture2D(2, 2);
        Assert.True(picture.LoadImage(Belmelor.Crypto.decrypt(stored, key)));
        Assert.Equal(750, picture.width);
    }

    /// <summary>
    /// Checks that a photo is stored encrypted on the server for each part: the diet day's selfie,
    /// a workout log's selfie and a fast's before photo.
    /// </summary>
    [Fact]
    public void A20_EncryptedProgressPhotos()
    {
        // The day's selfie in a diet app. Saving to the device before taking one is refused.
        Start("Keto");
        string picture = GalleryPicture();
        AppRun.Run("tap Toolbar.PushFoodReview");
        AppRun.Run("tap FoodLogWindow.SelfieTapped");
        AppRun.Run("wait 0.1");
        // The first button closes the first-time selfie popup, so SaveToDevice can be tried with
        // nothing taken.
        AppRun.Run("tap Popup.ButtonPressed 1");
        AppRun.Run("tap SelfieWindow.SaveToDevice");
        Assert.Equal("Please take a picture in order to save your selfie.", ((Popup)Commands.CurrentScreen).Message);
        AppRun.Run("tap Popup.ButtonPressed 1");
        // After the refusal is closed, Press(2) takes the gallery route that "give" then answers.
        AppRun.Run("tap Popup.ButtonPressed 2");
        AppRun.Run("give " + picture);
        AppRun.Run("tap SelfieWindow.ApproveImage");
        Assert.True(AppRun.Until(() => !(Commands.CurrentScreen is SelfieWindow)));
        DayLog day = LocalUser.Instance.CurrentLog;
        Parse.ParseObject row = Parse.ParseObject.GetQuery("DayLog").GetAsync(day.ServerID).Result;
        AssertEncrypted(row.Get<Parse.ParseFile>("Selfie"), day.SelfieKey);
        // Opened again, the photo is decrypted for the preview.
        AppRun.Run("tap FoodLogWindow.SelfieTapped");
        // The null checks let the wait go on while the window or its texture is not there yet.
        Assert.True(AppRun.Until(() => AppRun.Find<SelfieWindow>()?.PreviewImage.texture?.width == 750));
        // Reopened, then on a second device logged into the account, the photo is still there.
        string email = "a20-" + System.Guid.NewGuid().ToString("N") + "@example.com";
        Parse.ParseUser user = Parse.ParseUser.CurrentUser;
        user.Username = user.Email = email;
        user.Password = "secret1";
        user.SaveAsync().Wait();
        // The restart waits until the current log is registered and synced, so its selfie is on
        // the server before the second device starts.
        AppRun.Restart("Keto", () => LocalUser.Instance?.CurrentLog is DayLog log && log.Registered && !log.Dirty && !log.Syncing);
        // This fresh start plays the part of the second device.
        Start("Keto");
        AppRun.Run("tap Toolbar.PushAccountMenu");
        AppRun.Run("tap AccountSetupMenu.Login");
        // The login asks through two string popups in turn, first the email and then the password.
        foreach (string answer in new[] { email, "secret1" })
        {
            Assert.True(AppRun.Until(() => Commands.CurrentScreen is StringPopup));
            AppRun.Run("type StringPopup.TextField " + answer);
            AppRun.Run("tap StringPopup.ButtonPressed 1");
        }
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is Popup p && p.Message == "You are now logged in!"));
        AppRun.Run("tap Popup.ButtonPressed 1");
        // The logged-in device is on the same day once its log carries the same StoredServerID.
        Assert.True(AppRun.Until(() => LocalUser.Instance?.CurrentLog?.StoredServerID == day.StoredServerID && Commands.CurrentScreen is CalculatorWindow));
        AppRun.Run("tap Toolbar.PushFoodReview");
        AppRun.Run("tap FoodLogWindow.SelfieTapped");
        Assert.True(AppRun.Until(() => AppRun.Find<SelfieWindow>()?.PreviewImage.texture?.width == 750));

        // A workout log's selfie, once a workout is done.
        Start("Workout");
        picture = GalleryPicture();
        // One saved exercise instance marks the workout as done, which the existing comment gives
        // as the condition for taking a selfie.
        ExerciseLog log = new ExerciseLog(new WorkoutBlueprint()) { OriginalExerciseInstancesSaved = 1 };
        ExerciseLogManager.Instance.AddObject(log);
        AppRun.Run("tap WorkoutToolbar.PushDayLogReview");
        AppRun.Run("tap ExerciseLogsWindow.EditSelfie");
        AppRun.Run("wait 0.1");
        AppRun.Run("tap Popup.ButtonPressed 1");
        AppRun.Run("tap Popup.ButtonPressed 2");
        AppRun.Run("give " + picture);
        AppRun.Run("tap WorkoutSelfieWindow.ApproveImage");
        // The check waits for the log to finish saving and for its server row to hold the Selfie
        // file.
        Assert.True(AppRun.Until(() => !log.Dirty && Parse.ParseObject.GetQuery("ExerciseLog").GetAsync(log.ServerID).Result.ContainsKey("Selfie")));
        AssertEncrypted(Parse.ParseObject.GetQuery("ExerciseLog").GetAsync(log.ServerID).Result.Get<Parse.ParseFile>("Selfie"), log.SelfieKey);

        // The fasting part's before photo, for the current fast.
        Start("Fasting");
        picture = GalleryPicture();
        // EnterFast 16 picks a fast and BeginEndFast true starts it, so there is a current fast
        // for the before photo.
        AppRun.Run("tap SelectScreen.EnterFast 16");
        AppRun.Run("tap FastScreen.BeginEndFast true");
        AppRun.Run("tap SplashManager.PushComparison");
        AppRun.Run("tap ComparisonScreen.PickLeftImage");
        AppRun.Run("tap Popup.ButtonPressed 2");
        AppRun.Run("give " + picture);
        // LatestLog is the fast just started, and its row should gain the BeforeSelfie file.
        FastLog fast = FastLogManager.Instance.LatestLog;
        Assert.True(AppRun.Until(() => !fast.Dirty && Parse.ParseObject.GetQuery("FastLog").GetAsync(fast.ServerID).Result.ContainsKey("BeforeSelfie")));
        AssertEncrypted(Parse.ParseObject.GetQuery("FastLog").GetAsync(fast.ServerID).Result.Get<Parse.ParseFile>("BeforeSelfie"), fast.SelfieKey);
    }
}
