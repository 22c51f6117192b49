/*
 * Fetches friend cards for the signed-in user from the server and switches on friend sharing. Both
 * fetch methods return at once when the user has no account. Request lookup queries FriendCard
 * objects where the user is the friend and the state is Requested, loads one card per returned ID,
 * and passes each loaded card to the caller. Activation runs a coroutine that creates the friend
 * role if needed, waits until it exists, then reports back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Parse;

public class FriendManager : SaveableManager<FriendCard>
{
    #region Friend Data
    public void LoadAllFromServer()
    {
        if (!FitnessUser.Instance.HasAccount) return;

        // Matches cards where the user is the requester; results go to QueryResults, which is
        // inherited from the SaveableManager base.
        Server.Instance.FindObjectByField("FriendCard", "RequesterEmail", FitnessUser.Instance.Username, QueryResults);
    }

    public delegate void FriendRequestDelegate(FriendCard card); 
    public delegate void FoodRequestDelegate(FriendCard card, List<FriendFood> foodList);
    public void FindRequests(FriendRequestDelegate callback)
    {
        if (!FitnessUser.Instance.HasAccount) return;

        QueryPair[] pairs = new QueryPair[2];
        pairs[0] = new QueryPair("FriendEmail", FitnessUser.Instance.Username);
        pairs[1] = new QueryPair("State", "Requested");

        Server.Instance.FindObjectByField("FriendCard", pairs, delegate (List<string> serverIDs)
         {
             foreach (string s in serverIDs)
             {
                 FriendCard card = new FriendCard();
                 card.ServerID = s;
                 // Each card loads on its own, so the callback fires once per successful card, in
                 // whatever order they finish. A failed load is only logged, and the caller is
                 // never told.
                 card.Register(delegate (SyncObject obj, bool failed)
                 {
                     if (failed)
                     {
                         Debug.LogError("Loading friend req failed");
                         return;
                     }
                     callback(obj as FriendCard);
                 });
             }
         });
    }

    #endregion

    #region Sharing State

    public bool FriendSharingActive { get { return FitnessLibrary.Instance.Get<bool>("FriendSharingActive"); } set { FitnessLibrary.Instance.Set("FriendSharingActive", value); } }

    public void ActivateFriendSharing(Server.NetworkOperationResult callback)
    {
        StartCoroutine(DoActivateFriendSharing(callback));
    }

    private IEnumerator DoActivateFriendSharing(Server.NetworkOperationResult callback)
    {
        if (FitnessUser.Instance.FriendRole == null)
            FitnessUser.Instance.CreateFriendsRole();

        // Waits one frame per loop until the role exists, so the value passed to the callback is
        // true whenever it is reached.
        while (FitnessUser.Instance.FriendRole == null)
            yield return null;

        if (callback != null)
            callback(FitnessUser.Instance.FriendRole != null);
    }
    #endregion
}
