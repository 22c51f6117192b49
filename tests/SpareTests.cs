/*
 * Tests parts of the app that no regular screen opens. Each is put on screen with "SpareParts.Hold
 * <type>", and the tests cover account and friend flows against the local server. A test may call
 * AppRun.StartToMainScreen more than once; each call is a new device with a new anonymous user,
 * while AppRun.Restart keeps the same device. Native plugin effects such as mail, notifications,
 * ads, gallery saves and error logs are read back from the lists Kept.Of returns for each kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Parse;
using StandIn;
using UnityEngine;
using Xunit;

public class SpareTests
{
    [Fact]
    public void S1_CloudUserLoginAndLogout()
    {
        AppRun.StartToMainScreen("Keto");
        AppRun.Run("tap SpareParts.Hold CloudUser");
        CloudUser cloud = AppRun.Find<CloudUser>();
        // Waits until the install's own account has been verified with the server.
        Assert.True(AppRun.Until(() => cloud.State == CloudUser.AccountState.Verified));

        // Logged out, the install's anonymous record waits for an account to own it.
        AppRun.Run("tap CloudUser.Logout");
        Assert.True(AppRun.Until(() => cloud.Anonymous != null));
        Assert.Null(ParseUser.CurrentUser);
        bool? failed = null;
        // The callback's bool is the failure flag, so a wrong password must set it to true.
        cloud.Login("spare@example.com", "wrong", (obj, f) => failed = f);
        Assert.True(AppRun.Until(() => failed != null));
        Assert.True(failed);
        Assert.Equal(CloudUser.AccountState.NoAccount, cloud.State);

        // The seeded account: its private record is the _User row, its public one PublicUserData.
        AppRun.Run("tap CloudUser.Login spare@example.com spare-pass -");
        // Waits both for the login and for the anonymous record to be registered under the
        // account.
        Assert.True(AppRun.Until(() => cloud.State == CloudUser.AccountState.Verified && cloud.Anonymous.Registered));
        Assert.Equal("spare@example.com", cloud.PrivateData.Email);
        Assert.Equal("Spare Tester", cloud.PublicData.DisplayName);
        ParseObject anon = ParseObject.GetQuery("AnonUser").GetAsync(cloud.Anonymous.ServerID).Result;
        // The anonymous row is tied to this install through the InstallID kept in PlayerPrefs.
        Assert.Equal(PlayerPrefs.GetString("InstallID", ""), anon.Get<string>("DeviceID"));
        // "SpareUser1" is the seeded account's user id, which now owns the anonymous row.
        Assert.Equal("SpareUser1", anon.Get<ParseObject>("Owner").ObjectId);

        AppRun.Run("tap CloudUser.Logout");
        Assert.Null(ParseUser.CurrentUser);
        Assert.Equal(CloudUser.AccountState.NoAccount, cloud.State);
    }

    /// <summary>Turns the device's account into an e-mail account, as the account screen does.</summary>
    static void CreateAccount(string email)
    {
        bool? failed = null;
        // The callback's first argument is the failure flag; the error is not checked.
        FitnessUser.Instance.ChangeUsernamePassword(email, "friend-pass", (f, error) => failed = f);
        Assert.True(AppRun.Until(() => failed != null));
        Assert.False(failed);
    }

    [Fact]
    public void S2_FriendRequestAndSharing()
    {
        // Fresh addresses on each run, so the shared server holds no earlier account with these.
        string a = "a-" + Guid.NewGuid().ToString("N") + "@example.com";
        string b = "b-" + Guid.NewGuid().ToString("N") + "@example.com";

        // The friends role comes with the device account; A asks B to be friends, as a request screen would.
        AppRun.StartToMainScreen("Keto");
        // The friend role exists only once the library and the device account are ready.
        Assert.True(AppRun.Until(() => FitnessLibrary.Instance != null && FitnessUser.Instance.FriendRole != null));
        CreateAccount(a);
        AppRun.Run("tap SpareParts.Hold FriendManager");
        FriendManager friends = AppRun.Find<FriendManager>();
        // The card is built the way a request screen would fill it, with A as requester.
        FriendCard card = new FriendCard { FriendEmail = b, FriendName = "B", RequesterEmail = a, RequesterID = FitnessUser.Instance.ServerID };
        card.State = FriendCard.FriendState.Requested;
        friends.AddObject(card);
        // Registered means the server has accepted the card.
        Assert.True(AppRun.Until(() => card.Registered));
        // Kept before the restart, to check the role's name after it.
        string userId = FitnessUser.Instance.ServerID;

        // Another day: sharing finds the role made with the account, and the sent card comes back.
        AppRun.Restart("Keto", () => FitnessLibrary.Instance != null && FitnessUser.Instance.Verified);
        AppRun.Run("tap SpareParts.Hold FriendManager");
        friends = AppRun.Find<FriendManager>();
        bool? active = null;
        friends.ActivateFriendSharing(ok => active = ok);
        Assert.True(AppRun.Until(() => active != null));
        // The role's name is the user's id followed by "-friends".
        Assert.Equal(userId + "-friends", FitnessUser.Instance.FriendRole.Get<string>("name"));
        AppRun.Run("tap FriendManager.LoadAllFromServer");
        Assert.True(AppRun.Until(() => friends.GetAll().Count == 1));
        Assert.Equal(b, friends.GetAll()[0].FriendEmail);

        // B finds the request.
        AppRun.StartToMainScreen("Keto");
        CreateAccount(b);
        AppRun.Run("tap SpareParts.Hold FriendManager");
        List<FriendCard> requests = new List<FriendCard>();
        // FindRequests calls back once per request found.
        AppRun.Find<FriendManager>().FindRequests(requests.Add);
        Assert.True(AppRun.Until(() => requests.Count == 1));
        Assert.Equal(a, requests[0].RequesterEmail);
        Assert.Equal(FriendCard.FriendState.Requested, requests[0].State);
    }

    [Fact]
    public void S3_PluginTestPanel()
    {
        AppRun.StartToMainScreen("Keto");
        // After the tutorial, the Keto app lands on either of these two screens.
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is CalculatorWindow || Commands.CurrentScreen is SettingsMenu));
        AppRun.Run("tap SpareParts.Hold BelmelorNativeManager");
        BelmelorNativeManager panel = AppRun.Find<BelmelorNativeManager>();

        // Pickers and the list popup.
        AppRun.Run("tap BelmelorNativeManager.PickDateAndTime DateResult");
        AppRun.Run("give 2026-12-14 08:30");
        DateTime picked = new DateTime(2026, 12, 14, 8, 30, 0);
        // Date and time use the current culture's short formats, joined by " @ ".
        Assert.Equal(picked.ToShortDateString() + " @ " + picked.ToShortTimeString(), panel.DateResult.text);
        AppRun.Run("tap BelmelorNativeManager.PickDate DateResult");
        AppRun.Run("give 2026-12-15");
        AppRun.Run("tap BelmelorNativeManager.PickTime TimeResult");
        AppRun.Run("give 21:05");
        AppRun.Run("tap BelmelorNativeManager.PickCustomList CustomResult");
        AppRun.Run("give item 2");
        AppRun.Run("tap BelmelorNativeManager.PushListPopup");
        Assert.Contains("Pick an item", Commands.Texts(Commands.CurrentScreen));
        AppRun.Run("give item 3");
        Assert.True(AppRun.Until(() => !(Commands.CurrentScreen is ListSelectionPopup)));
        // The date-only, time-only and list pickers show the given value as it was given.
        Assert.Equal(new[] { "2026-12-15", "21:05", "item 2", "item 3" }, new[] { panel.DateResult.text, panel.TimeResult.text, panel.CustomResult.text, panel.ListResultText.text });

        // Mail, notifications, ads.
        AppRun.Run("type BelmelorNativeManager.To friend@example.com");
        AppRun.Run("type BelmelorNativeManager.Subject Hi");
        AppRun.Run("tap BelmelorNativeManager.MailSend");
        Assert.StartsWith("To: friend@example.com\nSubject: Hi", Kept.Of("mail").Single());
        AppRun.Run("tap BelmelorNativeManager.LocalNotificationSend");
        AppRun.Run("tap BelmelorNativeManager.LocalNotificationsCancelAll");
        Assert.Contains(Kept.Of("android"), c => c.Contains("SetNotification") && c.Contains("Notification with app icon"));
        Assert.Contains(Kept.Of("android"), c => c.Contains("CancelAllScheduledNotifications"));
        foreach (string tap in new[] { "AdsRequestInterstitial", "AdsShowReward", "AdsRequestBanner", "AdsDestroyBanner" })
        {
            AppRun.Run("tap BelmelorNativeManager." + tap);
        }
        // Only the last four ad entries are compared, so earlier ad entries from the start do not
        // matter.
        Assert.Equal(new[] { "interstitial : no fill", "reward : no fill", "banner : show", "banner : destroy" }, Kept.Of("ad").Skip(Kept.Of("ad").Count - 4));

        // A picture from the gallery is shown, then saved back to it.
        string picture = System.IO.Path.Combine(AppRun.DataFolder, "picked.png");
        System.IO.File.WriteAllBytes(picture, new Texture2D(4, 3).EncodeToPNG());
        AppRun.Run("tap BelmelorNativeManager.ImagePickerFromGallery");
        AppRun.Run("give " + picture);
        // The picked 4×3 PNG is shown; its height of 3 identifies it.
        Assert.Equal(3, panel.ImagePicked.sprite.texture.height);
        AppRun.Run("tap BelmelorNativeManager.ImageSaveToGallery");
        Assert.Single(Kept.Of("gallery"));

        // The network checks: this device already has its account; a saved object reads back from
        // whichever copy is newer.
        AppRun.Run("tap BelmelorNativeManager.NetworkCreateUser AdRewardText");
        Assert.Equal("FAIL: Already Logged In", panel.AdRewardText.text);
        AppRun.Run("tap BelmelorNativeManager.NetworkReadNewestObject DateResult");
        // Nothing has been saved yet, so there is nothing to read.
        Assert.Equal("No OBJ: Save First", panel.DateResult.text);
        AppRun.Run("tap BelmelorNativeManager.NetworkSaveObject DateResult");
        Assert.True(AppRun.Until(() => panel.DateResult.text.StartsWith("Saved: ")));
        // Substring(7) drops "Saved: ", which is 7 characters, leaving the object id.
        ParseObject row = ParseObject.GetQuery("SaveableSyncObject").GetAsync(panel.DateResult.text.Substring(7)).Result;
        Assert.StartsWith("Success! ", row.Get<string>("TestString"));
        foreach ((string tap, string read) in new[] { ("NetworkMakeLocalNewest", "Read Local"), ("NetworkMakeServerNewest", "Read Network") })
        {
            AppRun.Run("tap BelmelorNativeManager." + tap + " TimeResult");
            // The text is cleared so that Until waits for the new answer and not the previous one.
            panel.TimeResult.text = "";
            AppRun.Run("tap BelmelorNativeManager.NetworkReadNewestObject TimeResult");
            Assert.True(AppRun.Until(() => panel.TimeResult.text != ""));
            Assert.Equal(read, panel.TimeResult.text);
        }

        // The saveable round trip script, and the load time screen.
        AppRun.Run("tap SpareParts.Hold SaveableTestScript");
        Assert.True(AppRun.Until(() => Kept.Of("error").Contains("Date Test Passed!")));
        // Matching "assed" counts both "Passed" and "passed" entries; six are expected.
        Assert.Equal(6, Kept.Of("error").Count(e => e.Contains("assed")));
        Assert.DoesNotContain(Kept.Of("error"), e => e.Contains("Test Failed"));
        AppRun.Run("tap SpareParts.Hold DebugStartupTime");
        // The load time screen has a single text, which begins with "Done Loading" and a time.
        Assert.StartsWith("Done Loading\r\nTime = ", Commands.Texts(Commands.CurrentScreen).Single());
    }

    [Fact]
    public void S4_SpareScreens()
    {
        // The workout list shows the user's workouts below its instructions row.
        AppRun.StartToMainScreen("Workout");
        // The Workout product lands on the workout editor list.
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is WorkoutSelectEditor));
        AppRun.Run("tap WorkoutSelectEditor.CreateWorkout Legs");
        AppRun.Run("tap WorkoutChangeEditor.PopFromStack");
        AppRun.Run("tap SpareParts.Hold WorkoutSelector");
        WorkoutSelector selector = Assert.IsType<WorkoutSelector>(Commands.CurrentScreen);
        Assert.Equal(new[] { "Legs" }, Commands.Texts(selector));
        // The grid's first child is the instructions row. It adds no text, since the texts hold
        // only "Legs".
        Assert.Equal("Instructions", selector.Grid.GetChild(0).name);
        AppRun.Run("tap WorkoutSelector.PopFromStack");

        // The placeholders open and show what they hold: nothing.
        foreach (string screen in new[] { "SharingWindow", "CustomFoodPickerWindow" })
        {
            AppRun.Run("tap SpareParts.Hold " + screen);
            Assert.Equal(screen, Commands.CurrentScreen.GetType().Name);
            Assert.Empty(Commands.Texts(Commands.CurrentScreen));
            AppRun.Run("tap " + screen + ".PopFromStack");
        }
        AppRun.Run("tap SpareParts.Hold UserProfileWindow");
        // Only checks that the profile window exists.
        Assert.NotNull(AppRun.Find<UserProfileWindow>());

        // The fasting splash screen goes on to the fast selection when no fast runs.
        AppRun.StartToMainScreen("Fasting");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is SelectScreen));
        AppRun.Run("tap SpareParts.Hold SplashScreen");
        Assert.IsType<SplashScreen>(Commands.CurrentScreen);
        // With no fast running, the splash goes straight on to fast selection.
        AppRun.Run("tap SplashScreen.ActivateSelection");
        Assert.IsType<SelectScreen>(Commands.CurrentScreen);
    }
}
