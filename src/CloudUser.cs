/*
 * Unity component that holds the signed-in Parse user and the app's matching PrivateUserData, and
 * publishes an AccountState. Start builds the private data and starts InitializeUserState. After
 * one frame, that coroutine either registers an AnonUser when no session is usable or verifies the
 * existing one. Login and CreateAccount run coroutines that poll Parse tasks once per frame and
 * then call VerifyUser. VerifyUser registers PrivateData against the current user's ObjectId and
 * waits for it and its public data to finish syncing. Subclasses override CreatePrivateData and
 * InstantiatePublicData to supply custom user types.
 */
using Parse;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Unity adds a Server component to the same GameObject if one is missing.
/// </summary>
[RequireComponent(typeof(Server))]
public class CloudUser : MonoBehaviour
{
    #region PROPERTIES
    public enum AccountState
    {
        Unknown,
        NoAccount,
        NeedLogin,
        NotVerified,
        Verified,
    }

    public static CloudUser InstanceSDK
    {
        get;
        set;
    }

    public bool NewUser
    {
        get;
        set;
    }

    public AnonUser Anonymous
    {
        get;
        protected set;
    }

    protected virtual void OnEnable()
    {
        // The most recently enabled instance becomes the static one.
        InstanceSDK = this;
    }

    protected virtual void Start()
    {
        ParseUser.EnableRevocableSessionAsync();
        // Private data must exist before Init, and before InitializeUserState, VerifyUser and
        // Logout, all of which dereference it.
        this.CreatePrivateData();
        PrivateData.Init();

        if (AlwaysRequireLogin && ParseUser.CurrentUser != null)
        {
            // This logout is not awaited here.
            ParseUser.LogOutAsync();
        }

        StartCoroutine(InitializeUserState());
    }

    protected virtual IEnumerator InitializeUserState()
    {
        // Waits one frame, so the Start methods of other components have run before the state is
        // decided.
        yield return null;
        // No curent user, time needs to be spent logging in
        if (ParseUser.CurrentUser == null)
        {
            State = AccountState.NoAccount;
            // A second Init rebuilds public data only if it is missing, so the one created in
            // Start is kept.
            PrivateData.Init();
            CreateAnonUser();
            if (Anonymous != null)
            {
                Anonymous.Register();
            }
        }
        // Server failed to validate the session, need a new login
        else if (!ParseUser.CurrentUser.IsAuthenticated)
        {
            // A cached user whose session is not authenticated is handled like having no account,
            // except that the state records that a login is needed.
            State = AccountState.NeedLogin;
            PrivateData.Init();
            CreateAnonUser();
            if (Anonymous != null)
            {
                Anonymous.Register();
            }
        }
        // user exists, need to update UI for it
        else
        {
            State = AccountState.NotVerified;
            StartCoroutine(VerifyUser());
        }        
    }

    protected virtual void CreateAnonUser()
    {
        Anonymous = new AnonUser();
        Anonymous.Init();
    }

    protected virtual void CreatePrivateData()
    {
        Debug.LogWarning("Private data being created in the base class. You won't have any custom user fields.");
        PrivateData = new PrivateUserData();
    }

    public void Logout()
    {
        // Both IDs are read before PrivateData is cleared, so PrivateData must be non-null on
        // entry.
        Server.Instance.ClearCacheForObject(PrivateData.ServerID);
        Server.Instance.ClearCacheForObject(PrivateData.PublicData.ServerID);
        State = AccountState.NoAccount;
        PrivateData = null;
        // Start builds fresh private data and restarts the init coroutine. DeleteAll then wipes
        // PlayerPrefs, including the PlayerPrefs-backed Username. AnonUser.Init in that coroutine
        // runs a frame later and writes a new install ID.
        Start();
        PlayerPrefs.DeleteAll();
        ParseUser.LogOutAsync();
    }

    public event EventHandler OnUserStatusChanged;

    public void Login(string username, string password, Server.NetworkCallback callback)
    {
        StartCoroutine(DoLogin(username, password, callback));
    }

    IEnumerator DoLogin(string username, string password, Server.NetworkCallback callback)
    {
        NewUser = false;
        // Polled once per frame below, so the main thread is not blocked.
        Task<ParseUser> logoutTask = ParseUser.LogInAsync(username, password);
        while (!logoutTask.IsCompleted)
        {
            yield return null;
        }
        // A cancelled or faulted login reports (null, true) to the callback; true signals failure,
        // as it does in the success branch.
        if (logoutTask.IsCanceled || logoutTask.IsFaulted)
        {
            // The loop is skipped when Exception is null, as for a task that was only cancelled.
            if (logoutTask.Exception != null)
            foreach (Exception exn in logoutTask.Exception.InnerExceptions)
            {
                if (exn is ParseException)
                {
                    Debug.LogError((exn as ParseException).Code.ToString());
                }
                // A logout is requested once per inner exception.
                ParseUser.LogOutAsync();
            }
            if (callback != null)
            {
                callback(null, true);
            }
             
        }
        else
        {
            yield return StartCoroutine(VerifyUser());
            if (callback != null)
            {
                // The second argument is true unless VerifyUser reached Verified.
                callback(PrivateData, (State != AccountState.Verified));
            }            
        }
    }

    public virtual void CreateAccount(string password, Server.NetworkCallback callback)
    {
        StartCoroutine(DoCreateAccount(password, callback));
    }

    IEnumerator DoCreateAccount(string password, Server.NetworkCallback callback)
    {
        // Set first so VerifyUser starts LoginCount at 1 instead of incrementing it.
        NewUser = true;
        // Username comes from PlayerPrefs, so it must have been set on this device before
        // CreateAccount is called.
        if (PrivateData == null || string.IsNullOrEmpty(PrivateData.Username))
        {
            Debug.LogError("Programming error! Empty username/password isn't allowed!");
            if (callback != null)
            {
                callback(null, true);
            }
            yield break;
        }

        //register with parse
        ParseUser user = new ParseUser()
        {
            Username = PrivateData.Username,
            Password = password,
            Email = PrivateData.Email,
        };
        // The sign-up ACL denies all public read and write access.
        ParseACL acl = new ParseACL();
        acl.PublicReadAccess = false;
        acl.PublicWriteAccess = false;
        user.ACL = acl;

        Task task = user.SignUpAsync();
        while (!task.IsCompleted)
        {
            yield return null;
        }
        if (task.IsCanceled || task.IsFaulted)
        {
            // Handle exception!
            if (task.Exception != null)
            foreach (Exception exn in task.Exception.InnerExceptions)
            {
                if (exn is ParseException)
                {
                    Server.Instance.ReportNetworkError(exn as ParseException);
                    Debug.LogError((exn as ParseException).Code.ToString() + " trying to create user " + PrivateData.Username);
                }
                else if (exn != null)
                {
                    Debug.LogError(exn.Message + " creating user " + PrivateData.Username);
                }
            }
            if (callback != null)
            {
                callback(null, true);
            }
            yield break;
        }
        Debug.LogError("Account created");
        
        // Setup user and root object ACLs
        acl = new ParseACL(ParseUser.CurrentUser);
        // After sign-up, the ACL is rebuilt to grant read and write access only to the new user,
        // then saved.
        acl.PublicReadAccess = false;
        acl.PublicWriteAccess = false;
        acl.SetWriteAccess(ParseUser.CurrentUser, true);
        acl.SetReadAccess(ParseUser.CurrentUser, true);
        ParseUser.CurrentUser.ACL = acl;

        // Polled until complete before verification starts.
        Task saveTask = ParseUser.CurrentUser.SaveAsync();
        while (!saveTask.IsCompleted)
        {
            yield return null;
        }

        yield return StartCoroutine(VerifyUser());

        // The loop ends only once Dirty is cleared elsewhere; if it never clears, the callback
        // never fires.
        PrivateData.Dirty = true;
        while (PrivateData.Dirty)
        {
            yield return null;
        }

        if (Anonymous != null)
        {
            // The anonymous record is flagged as converted and marked dirty; its sync is not
            // waited for.
            Anonymous.ConvertedToUser = true;
            Anonymous.Dirty = true;
        }

        // Waits for the public data to settle; PublicData.AppObject must be non-null here.
        while (PrivateData.PublicData.AppObject.Dirty || PrivateData.PublicData.AppObject.Syncing)
        {
            yield return null;
        }
        
        if (callback != null)
        {
            callback(PrivateData, (State != AccountState.Verified));
        }
    }

    private IEnumerator VerifyUser()
    {
        // User isn't synced, so the best we can know is if they are logged in

        // Synchronize these two objects:
        PrivateData.ServerID = ParseUser.CurrentUser.ObjectId;
        // ServerID was just set to the user's ObjectId, tying PrivateData (server class _User) to
        // the logged-in user before Register. CurrentUser must be non-null.
        State = AccountState.NotVerified;
        // Private data is now the root, so register it
        PrivateData.Register();
        while (PrivateData.Syncing)
        {
            yield return null;
        }
        // If registration did not succeed, the state becomes NeedLogin.
        if (PrivateData.Registered)
        {
            if (!PrivateData.PublicData.AppObject.Registered)
            {
                Debug.Log("PUBLIC DATA ISN'T REGISTERED!!");
                // Only one frame is yielded here; this does not wait until registration finishes.
                yield return null;
            }
            while (PrivateData.PublicData.AppObject.Syncing)
            {
                yield return null;
            }
            State = AccountState.Verified;
            if (NewUser)
            {
                // A new account starts the server-side count at 1, while existing ones use Parse's
                // increment. Neither save is awaited.
                ParseUser.CurrentUser["LoginCount"] = 1;
                ParseUser.CurrentUser.SaveAsync();
            }
            else
            {
                ParseUser.CurrentUser.Increment("LoginCount");
                ParseUser.CurrentUser.SaveAsync();
            }
        }
        else
        {
            State = AccountState.NeedLogin;
        }
    }

    public PublicUserData PublicData
    {
        get
        {
            // Returns null at the first missing link, or when AppObject is not a PublicUserData.
            if (PrivateData == null)
            {
                return null;
            }
            if (PrivateData.PublicData == null)
            {
                return null;
            }
            if (PrivateData.PublicData.AppObject == null)
            {
                return null;
            }
            return PrivateData.PublicData.AppObject as PublicUserData;
        }
    }

    public PrivateUserData PrivateData
    {
        get;
        set;
    }

    AccountState m_state = AccountState.Unknown;
    public AccountState State
    {
        get
        {
            return m_state;
        }
        set
        {
            // Listeners are notified only on an actual change.
            if (m_state == value)
            {
                return;
            }
            m_state = value;
            if (OnUserStatusChanged != null)
            {
                // The sender is the new AccountState value, not this component.
                OnUserStatusChanged(m_state, System.EventArgs.Empty);
            }
        }
    }
    /// <summary>
    /// Subclasses override this factory to return a derived type; init decides whether its Init
    /// runs.
    /// </summary>
    public virtual PublicUserData InstantiatePublicData(bool init)
    {
        PublicUserData data = new PublicUserData();
        if (init)
        {
            data.Init();
        }
        return data;
    }
    #endregion PROPERTIES
    #region HELPERS
    public bool LoggedIn
    {
        get
        {
            // NotVerified counts as logged in, since a session exists even though verification has
            // not finished.
            return ((m_state == CloudUser.AccountState.NotVerified) || (m_state == CloudUser.AccountState.Verified));
        }
    }
    public bool Verified
    {
        get
        {
            return (m_state == CloudUser.AccountState.Verified);
        }
    }
    #endregion HELPERS

    #region INSPECTOR
    public bool AlwaysRequireLogin = false;
    public bool RegisterForPush = true;
    #endregion INSPECTOR
}
