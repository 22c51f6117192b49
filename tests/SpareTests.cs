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
        Assert.True(AppRun.Until(() => cloud.State == CloudUser.AccountState.Verified));

        // Logged out, the install's anonymous record waits for an account to own it.
        AppRun.Run("tap CloudUser.Logout");
        Assert.True(AppRun.Until(() => cloud.Anonymous != null));
        Assert.Null(ParseUser.CurrentUser);
        bool? failed = null;
        cloud.Login("spare@example.com", "wrong", (obj, f) => failed = f);
        Assert.True(AppRun.Until(() => failed != null));
        Assert.True(failed);
        Assert.Equal(CloudUser.AccountState.NoAccount, cloud.State);

        // The seeded account: its private record is the _User row, its public one PublicUserData.
        AppRun.Run("tap CloudUser.Login spare@example.com spare-pass -");
        Assert.True(AppRun.Until(() => cloud.State == CloudUser.AccountState.Verified && cloud.Anonymous.Registered));
        Assert.Equal("spare@example.com", cloud.PrivateData.Email);
        Assert.Equal("Spare Tester", cloud.PublicData.DisplayName);
        ParseObject anon = ParseObject.GetQuery("AnonUser").GetAsync(cloud.Anonymous.ServerID).Result;
        Assert.Equal(PlayerPrefs.GetString("InstallID", ""), anon.Get<string>("DeviceID"));
        Assert.Equal("SpareUser1", anon.Get<ParseObject>("Owner").ObjectId);

        AppRun.Run("tap CloudUser.Logout");
        Assert.Null(ParseUser.CurrentUser);
        Assert.Equal(CloudUser.AccountState.NoAccount, cloud.State);
    }

    /// <summary>Turns the device's account into an e-mail account, as the account screen does.</summary>
    static void CreateAccount(string email)
    {
        bool? failed = null;
        FitnessUser.Instance.ChangeUsernamePassword(email, "friend-pass", (f, error) => failed = f);
        Assert.True(AppRun.Until(() => failed != null));
        Assert.False(failed);
    }

    [Fact]
    public void S2_FriendRequestAndSharing()
    {
        string a = "a-" + Guid.NewGuid().ToString("N") + "@example.com";
        string b = "b-" + Guid.NewGuid().ToString("N") + "@example.com";

        // A asks B to be friends, as a friend-request screen would, and turns sharing on.
        AppRun.StartToMainScreen("Keto");
        Assert.True(AppRun.Until(() => FitnessLibrary.Instance != null && FitnessUser.Instance.FriendRole != null));
        CreateAccount(a);
        AppRun.Run("tap SpareParts.Hold FriendManager");
        FriendManager friends = AppRun.Find<FriendManager>();
        FriendCard card = new FriendCard { FriendEmail = b, FriendName = "B", RequesterEmail = a, RequesterID = FitnessUser.Instance.ServerID };
        card.State = FriendCard.FriendState.Requested;
        friends.AddObject(card);
        Assert.True(AppRun.Until(() => card.Registered));
        string userId = FitnessUser.Instance.ServerID;

        // Another day: sharing finds the role made with the account, and the sent card comes back.
        AppRun.Restart("Keto", () => FitnessLibrary.Instance != null && FitnessUser.Instance.Verified);
        AppRun.Run("tap SpareParts.Hold FriendManager");
        friends = AppRun.Find<FriendManager>();
        bool? active = null;
        friends.ActivateFriendSharing(ok => active = ok);
        Assert.True(AppRun.Until(() => active != null));
        Assert.Equal(userId + "-friends", FitnessUser.Instance.FriendRole.Get<string>("name"));
        AppRun.Run("tap FriendManager.LoadAllFromServer");
        Assert.True(AppRun.Until(() => friends.GetAll().Count == 1));
        Assert.Equal(b, friends.GetAll()[0].FriendEmail);

        // B finds the request.
        AppRun.StartToMainScreen("Keto");
        CreateAccount(b);
        AppRun.Run("tap SpareParts.Hold FriendManager");
        List<FriendCard> requests = new List<FriendCard>();
        AppRun.Find<FriendManager>().FindRequests(requests.Add);
        Assert.True(AppRun.Until(() => requests.Count == 1));
        Assert.Equal(a, requests[0].RequesterEmail);
        Assert.Equal(FriendCard.FriendState.Requested, requests[0].State);
    }
}
