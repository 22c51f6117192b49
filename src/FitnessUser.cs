/*
 * Manages the player's server account through Parse as one Unity component: it signs up an
 * anonymous account keyed by a persistent device ID, logs in, refreshes and saves the current
 * ParseUser, and changes credentials. Each server call runs in a coroutine that polls its Task
 * every frame and reports through a TaskCompleteCallback. A username containing "@" marks a real
 * account whose password comes from a popup; any other name is the device ID with a derived
 * password. Busy flags stop overlapping runs of a coroutine. Failures chain on: a failed sign-up
 * logs in or retries, and a failed login falls back to the device login.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Parse;
using System.Threading.Tasks;

public class FitnessUser : MonoBehaviour
{
	/// <summary>
	/// failed is true when the operation did not succeed; error carries a short reason such as
	/// "OFFLINE" or "Invalid Session", and some callers pass "Faulted" even on success, so only
	/// failed carries the outcome.
	/// </summary>
	public delegate void TaskCompleteCallback (bool failed, string error);
	/// <summary>
	/// Backing field of Verified; true once a login, sign-up or refresh has succeeded for the
	/// current session.
	/// </summary>
	private bool m_verified = false;
	private bool m_hadRefreshError = false;
	
	/// <summary>
	/// Raised when Verified turns true, and also by each successful refresh while already verified.
	/// </summary>
	public event EventHandler OnAccountVerified;
	
	/// <summary>
	/// Each busy flag is set while its coroutine runs and makes a second start of it return at
	/// once; each return path of that coroutine clears it again.
	/// </summary>
	private bool m_creatingAccount = false;
	private bool m_loggingIn = false;
	private bool m_saving = false;
	/// <summary>
	/// Credentials for the next sign-up or login; m_password stays empty while the password popup
	/// is open, and DoLogin and DoCreateAccount poll it until it is filled.
	/// </summary>
	private string m_username = string.Empty;
	private string m_password = string.Empty;
	
	/// <summary>
	/// When both are filled in, Awake drops any cached session and Start copies them into the
	/// credentials; neither starts a login, so a caller must still run Login().
	/// </summary>
	public string AdminUsername = string.Empty;
	public string AdminPassword = String.Empty;
	
	/// <summary>
	/// One of three conditions behind IsOnline; cleared by ErrorCallback and set again whenever
	/// Verified is assigned true.
	/// </summary>
	private bool m_online = true;
	/// <summary>
	/// In-memory account log read through DebugLog; nothing clears it, so it grows for the
	/// component's lifetime.
	/// </summary>
	private StringBuilder m_logger = new StringBuilder();

	/// <summary>
	/// Set in Awake to the most recently awakened component.
	/// </summary>
	public static FitnessUser Instance {get; private set;}
	
	// Use this for initialization
	protected virtual void Awake ()
	{
		Instance = this;
		// The returned task is not awaited, so the request runs while startup continues.
		ParseUser.EnableRevocableSessionAsync();
		// m_verified is already false here, so the setter neither logs nor raises the event.
		Verified = false;
		
		// Reading DeviceID creates and stores a GUID on the first launch.
		m_logger.AppendLine("User Startup. Device ID is " + DeviceID);
		
		// Drops a session left over from an earlier run so it does not stay active in place of the
		// admin credentials.
		if(AdminUsername != string.Empty && AdminPassword != string.Empty)
		{
			FriendRole = null;
			ParseUser.LogOutAsync();
		}
	}

	private void Start()
	{
		if(AdminUsername != string.Empty && AdminPassword != string.Empty)
		{
			m_username = AdminUsername;
			m_password = AdminPassword;

		}
	}
	
	/// <summary>
	/// Fails at once through the callback when no session exists; otherwise adopts a real account
	/// name if needed and re-validates the session in DoRefresh.
	/// </summary>
	public void Refresh(TaskCompleteCallback callback, float timeout = 10.0f)
	{
		if(ParseUser.CurrentUser == null)
		{
			if(callback != null)
				callback(true, "Null User");
			return;
		}
		
		// If the remembered name is a device ID but the session belongs to a real account, adopt
		// the account name; the setter also stores it under RealUsername because it contains "@".
		if(!Username.Contains("@") && ParseUser.CurrentUser.Username.Contains("@"))
			Username = ParseUser.CurrentUser.Username;
		
		StartCoroutine(DoRefresh(callback, timeout));
	}
	
	// The retry that a failed save starts with Invoke, which calls only a method without parameters.
	private void Refresh()
	{
		Refresh(null);
	}
	
	/// <summary>
	/// Fetches the current user from the server and classifies any failure by Parse error code; on
	/// success it marks the user verified, counts the login, stamps the app ID and version, and
	/// saves.
	/// </summary>
	private IEnumerator DoRefresh(TaskCompleteCallback callback, float timeout)
	{	
		if(ParseUser.CurrentUser != null)
			Debug.LogError("Username is " + Username + " ID = " + ParseUser.CurrentUser.ObjectId);
		Debug.LogError("Datapath is " + Application.persistentDataPath);
		
		
		m_logger.AppendLine(m_username + "Refresh()");
		// ConnectionMonitor reports offline: "OFFLINE" goes back without touching Verified.
		if(!ConnectionMonitor.IsOnline)
		{
			if(callback != null)
				callback(true, "OFFLINE");

			yield break;
		}

		if(ParseUser.CurrentUser == null)
		{
			Debug.LogError("REFRESH SHOULD NOT HAVE BEEN CALLED. NO PARSE USER");
			//Refresh was called with no user logged in. Create a new account.
			//Creates an anonymous user
			CreateAnonUser(callback);
			yield break;
		}
		
		// FetchAsync replaces the local fields with the server's; the loop yields one frame at a
		// time until the task ends.
		Task refreshTask = ParseUser.CurrentUser.FetchAsync();
		
		while(!refreshTask.IsCompleted)
			yield return null;
		
		if(refreshTask.IsFaulted || refreshTask.IsCanceled)
		{
			// Starts as OtherCause so a failure with no ParseException lands in the transient
			// branch; with several inner exceptions the last ParseException's code and the last
			// message win.
			ParseException.ErrorCode errorCode = ParseException.ErrorCode.OtherCause;
			string message = string.Empty;
			
			foreach(Exception e in refreshTask.Exception.InnerExceptions)
			{
				if(e is ParseException)
				{
					
					errorCode = (e as ParseException).Code;
					message = e.Message;
					Debug.LogError((errorCode) + " trying to refresh user " + m_username);
					
				}
				else if (e != null)
				{
					Debug.LogError(e.Message + " refreshing user " + m_username);
					message = e.Message;
				}
			}
			
			m_logger.AppendLine(m_username + errorCode + " trying to refresh user. Msg = " + message);
			// Every refresh failure is registered as an ErrorReport before its code is acted on.
			ErrorReport report = new ErrorReport(errorCode);
			report.Message = "DoRefresh:   " + message;
			report.DeviceID = DeviceID;
			report.Username = Username;
			report.Register();
			
			// A dead session reports "Invalid Session" and leaves Verified as it was, so the
			// caller decides whether to log in again.
			if(errorCode == ParseException.ErrorCode.InvalidSessionToken ||
				errorCode == ParseException.ErrorCode.ObjectNotFound)
			{
				if(callback != null)
					callback(true, "Invalid Session");
				yield break; 
			}
			else if(errorCode == ParseException.ErrorCode.ConnectionFailed
			        || errorCode == ParseException.ErrorCode.OtherCause || errorCode == ParseException.ErrorCode.InternalServerError)
			{
				// Transient failures clear Verified but leave the online flag as it is.
				Verified = false;
				if(callback != null)
					callback(true, errorCode.ToString());
			}
			else
			{//The status code isn't something we know how to handle
				// Any other code sets the local online flag while clearing Verified; the callback
				// gets the code's name.
				IsOnline = true;
				Verified = false;
				if(callback != null)
					callback(true, errorCode.ToString());
			}
			yield break;
		}
		
		IsOnline = true;
		m_hadRefreshError = false;
		// The first success raises OnAccountVerified through the setter; when already verified it
		// is raised here directly, so listeners hear of every successful refresh exactly once.
		if(!Verified)
			Verified = true;
		else if(OnAccountVerified != null)
			OnAccountVerified(this, EventArgs.Empty);
			
		m_username = ParseUser.CurrentUser.Username;
		
		// Only accounts that already have a Logins field get it incremented.
		if(ParseUser.CurrentUser.ContainsKey("Logins"))
		ParseUser.CurrentUser.Increment("Logins");
		
		ParseUser.CurrentUser["LastLoginUsing"] = UIManager.AppID + " " + UIManager.Version;
		
		m_logger.AppendLine(m_username + " Refresh complete.");
		// Save proceeds because Verified is now true, pushing the increment and LastLoginUsing.
		Save();
		if(callback != null)
			callback(false, string.Empty);
	}
	
	/// <summary>
	/// A result of 2 reboots the UI; any other value marks the client offline.
	/// </summary>
	private void ErrorCallback(int val)
	{
		Debug.LogError("Result = " + val);
		if(val == 2)
		{
			UIManager.Reboot();
		}
		else
			IsOnline = false;
	}
	
	/// <summary>
	/// Drops the session, friend role and library but keeps Verified and the remembered username,
	/// so a later login can still use Username.
	/// </summary>
	public void SimpleLogout()
	{
		FriendRole = null;
		ParseUser.LogOutAsync();
		FitnessLibrary.Instance = null;
		
	}
	
	/// <summary>
	/// Full logout: clears Verified and the username, including the stored RealUsername since the
	/// setter persists an empty value, then starts a device account through CreateAnonUser.
	/// </summary>
	public void Logout()
	{
		Verified = false;
		FriendRole = null;
		ParseUser.LogOutAsync();
		FitnessLibrary.Instance = null;
		Username = string.Empty;

		Debug.LogError("LOGOUT");
		m_logger.AppendLine(m_username + "LOGOUT");
		Username = string.Empty;
		CreateAnonUser();
	}
	
	/// <summary>
	/// Resets the credentials to the device ID and its derived password, then starts
	/// DoCreateAccount.
	/// </summary>
	public void CreateAnonUser(TaskCompleteCallback callback = null)
	{
		Debug.LogError("CREATING ANON USER");
		m_logger.AppendLine(m_username + "CREATE ANON USER");
		
		m_username = DeviceID;
		m_password = CreatePassword(m_username);

		StartCoroutine(DoCreateAccount(callback));
	}
	
	/// <summary>
	/// Signs up a new ParseUser for the current credentials unless a session exists or the user is
	/// verified; a remembered real account is turned into a password prompt and a login instead.
	/// </summary>
	private IEnumerator DoCreateAccount(TaskCompleteCallback callback)
	{
		if(m_creatingAccount)
			yield break;
		
		m_creatingAccount = true;
		
		//First we check to see if the user is already logged in
		if(ParseUser.CurrentUser != null)
		{
			// An existing session counts as verified, yet the callback still reports failed with
			// "Already Logged In".
			Debug.LogError("User is still logged into account " + ParseUser.CurrentUser.Username);
			m_logger.AppendLine("User is still logged into account" + ParseUser.CurrentUser.Username);
			Verified = true;
			m_creatingAccount = false;
			if(callback != null)
				callback(true, "Already Logged In");
			yield break;
		}
		
		if(Verified)
		{
			m_creatingAccount = false;
			yield break;
		}
		
		// If the user cancels the prompt, PasswordCancelled switches Username to the device ID,
		// the check below fails and sign-up continues with the device account.
		if(Username.Contains("@"))
		{
			//Try to login with logged in account
			SimpleLogout();
			yield return null;
			PromptForPassword();
			while(m_password == string.Empty)
				yield return null;
			
			if(Username.Contains("@"))
			{
				Debug.LogError("Login from CreateAccount!");
				// LoginGenericCallback empties the password on failure, so the next DoLogin
				// prompts for it again.
				Login(Username, m_password, LoginGenericCallback);
				m_creatingAccount = false;
				yield break;
			}
		}
		
		yield return null;
		// Checks once a second until the device reports some network reachability.
		while(Application.internetReachability == NetworkReachability.NotReachable)
			yield return new WaitForSeconds(1.0f);
		
		// Only device-ID names get a derived password; CreatePassword would reload the scene for a
		// name with "@".
		if(!m_username.Contains("@"))
			m_password = CreatePassword(m_username);
			
		ParseUser user = new ParseUser()
		{
			Username = m_username,
			Password = m_password,
			Email = m_username + "@accounts.example"
		};
		// Initial fields of every new account; the app ID is added as a flag and as CreatedWith
		// unless it is "SS SDK".
		user.Add("Logins", 1);
		user.Add("DayCount", 1);
		user.Add("HasPro", false);
		user.Add("WorkoutPro", false);
		user.Add("FirstDay", DateTime.Today);
		if(UIManager.AppID != "SS SDK")
		{
			user.Add(UIManager.AppID, true);
			user.Add("CreatedWith", UIManager.AppID);
		}
		user.Add("DeviceID", DeviceID);
		
		Task createTask = user.SignUpAsync();
		
		while(!createTask.IsCompleted)
			yield return null;
		
		if(createTask.IsCanceled || createTask.IsFaulted)
		{
			ParseException.ErrorCode errorCode = ParseException.ErrorCode.OtherCause;
			
			if(createTask.Exception != null)
			foreach(Exception e in createTask.Exception.InnerExceptions)
			{
				if(e is ParseException)
				{
					errorCode = (e as ParseException).Code;
					Debug.LogError(e.Message);
					m_logger.AppendLine(errorCode + " trying to create user " + m_username);
					Debug.LogError(errorCode + " trying to create user " + m_username);
			
				}
				else if (e != null)
				{
					Debug.LogError(e.Message + " creating user " + m_username);
				}
			}
			
			Verified = false;
			
			// The name is taken, so log in with the same derived password; any other failure
			// retries sign-up after half a second through Invoke by method name.
			if(errorCode == ParseException.ErrorCode.UsernameTaken)
			{
				Login();
			}
			else
			{
				Invoke("CreateAnonUser", 0.5f);
			}
			m_creatingAccount = false;
			yield break; 
		}
		
		m_logger.AppendLine(m_username + " account created.");
		Debug.LogError("Account Creation Successful!");
		Verified = true;
		m_creatingAccount = false;
		if(callback != null)
			callback(false, string.Empty);
		
		// The friend role is set up only after a successful sign-up, once the callback has run.
		CreateFriendsRole();
	}
	
	public void CreateFriendsRole()
	{
		StartCoroutine(DoCreateFriendRole());
	}
	
	/// <summary>
	/// Makes FriendRole hold a role named after the user's object ID, e.g. "abc123" gives
	/// "abc123-friends", with an ACL for that user. Without a stored "FriendRole" key in
	/// FitnessLibrary it creates and saves the role and stores its object ID; otherwise it fetches
	/// the role by that ID. On either failure FriendRole stays null and only an error is logged.
	/// </summary>
	private IEnumerator DoCreateFriendRole()
	{
		while(FitnessLibrary.Instance == null)//A login clears the library until it reloads
			yield return null;
		if(FriendRole == null && string.IsNullOrEmpty( FitnessLibrary.Instance.GetKey("FriendRole") ) )
		{
			ParseRole shareRole = new ParseRole(ParseUser.CurrentUser.ObjectId + "-friends", 
			                                    new ParseACL(ParseUser.CurrentUser));
			
			
			Task roleSave = shareRole.SaveAsync();
			while(!roleSave.IsCompleted)
				yield return null;
			
			if(!roleSave.IsFaulted)
			{
				FitnessLibrary.Instance.SetKey("FriendRole", shareRole.ObjectId);
				FriendRole = shareRole;
			}
			else
			{
				Debug.LogError("Error creating role: " + roleSave.Exception.InnerExceptions[0].Message);
			}
		}
		else if(FriendRole == null)
		{
			string roleID = FitnessLibrary.Instance.GetKey("FriendRole");
			ParseRole role = ParseObject.CreateWithoutData<ParseRole>(roleID);
			System.Threading.Tasks.Task<ParseRole> fetchTask = role.FetchAsync();
			
	        while (!fetchTask.IsCompleted)
	            yield return null;
			
            if (fetchTask.IsFaulted)
			{
                Debug.LogError("Error creating role: " + fetchTask.Exception.InnerExceptions[0].Message);
            }
        	else
			{
				FriendRole = fetchTask.Result;
			}
        }
    }
	
	/// <summary>
	/// Set to null before each logout call in this class, so the next session loads its own role.
	/// </summary>
	public ParseRole FriendRole {get; set;}
	
	public void AddFriendToRole(string serverID)
	{
		if(serverID != string.Empty)//This is important b/c some times the role is added before we can get the serverID of the second person.
			StartCoroutine(DoAddFriendToRole(serverID));
	}
	
	/// <summary>
	/// Waits until FriendRole is loaded, creating it if needed, then adds the friend as a
	/// pointer-only ParseUser and saves the role.
	/// </summary>
	private IEnumerator DoAddFriendToRole(string serverID)
	{
		if(FriendRole == null)
			CreateFriendsRole();
		
		while(FriendRole == null)
			yield return null;
		
		ParseUser friend = ParseUser.CreateWithoutData<ParseUser>(serverID);
		FriendRole.Users.Add(friend);
		
		Task saveTask = FriendRole.SaveAsync();
		while(!saveTask.IsCompleted)
			yield return null;

		Debug.Log("Role Updated");
	}
	
	/// <summary>
	/// Lower-cases and trims the name, e.g. " Name " becomes "name", clears the library so
	/// DoCreateFriendRole waits for it to reload, and runs DoLogin directly or through WaitForLogin
	/// when a callback is given.
	/// </summary>
	public void Login(string username, string password, TaskCompleteCallback callback)
	{
		FitnessLibrary.Instance = null;
		m_username = username.ToLower().Trim();
		m_password = password;
		if(callback == null)
			StartCoroutine( DoLogin() );
		else
			StartCoroutine( WaitForLogin(callback) );
	}
	
	private IEnumerator WaitForLogin(TaskCompleteCallback callback)
	{
		// StartCoroutine runs DoLogin up to its first yield, so m_loggingIn is already set when
		// the loop below checks it.
		StartCoroutine(DoLogin());
		
		while(m_loggingIn)
		{
			yield return null;
		}
		
		Debug.LogError("FitnessUser WaitForLogin() is complete. Verified = " + Verified);
		m_logger.AppendLine(m_username + " WaitForLogin() is complete. Verified = " + Verified);
		if(callback != null)
		{
			// Fails unless verified and the session's username equals the requested one; "Verify
			// Failed" only matters when failed is true.
			callback(!Verified || ActiveUsername != m_username, "Verify Failed");
		}
	}

	/// <summary>
	/// On failure, empties the password and logs in again, which makes DoLogin prompt for it when
	/// Username is a real account.
	/// </summary>
	private void LoginGenericCallback(bool failed, string error)
	{
		if(failed)
		{
			m_password = string.Empty;
			Login(Username, m_password, LoginGenericCallback);
		}
	}
	
	public void Login()
	{
		StartCoroutine( DoLogin() );
	}
	
	/// <summary>
	/// Logs in with the device ID and its derived password only when no session exists; LoginDone
	/// handles the result.
	/// </summary>
	public void DefaultLogin()
	{
		if(ParseUser.CurrentUser == null)
		{
			Task<ParseUser> task = ParseUser.LogInAsync(DeviceID, CreatePassword(DeviceID));
			StartCoroutine(WaitAndCallback(task, LoginDone));
		}
		else
		{
			Debug.LogError("Did not need to login with default info. Already logged in with " + ParseUser.CurrentUser.Username);
			m_logger.AppendLine("Did not need to login with default info. Already logged in with " + ParseUser.CurrentUser.Username);
		}
	}
	
	/// <summary>
	/// On failure with no session, signs up a device account unless a real account is remembered;
	/// any other outcome, including a failure that still left a session, marks the user verified.
	/// </summary>
	private void LoginDone(bool failed, string error)
	{
		if(failed && ParseUser.CurrentUser == null)
		{
			if(!HasAccount)
				CreateAnonUser();
		}
		else
			Verified = true;
	}
	
	/// <summary>
	/// Logs out any session, prompts for a real account's password if none is held, then logs in
	/// with Username and m_password; failure falls back to DefaultLogin, success verifies, counts
	/// the login and sets up the friend role.
	/// </summary>
	private IEnumerator DoLogin()
	{
		if(m_loggingIn)
			yield break;
		
		m_loggingIn = true;
		
		while(Application.internetReachability == NetworkReachability.NotReachable)
			yield return new WaitForSeconds(1.0f);
		
		if(ParseUser.CurrentUser != null)
		{
			FriendRole = null;
			Task logoutTask = ParseUser.LogOutAsync();
			while(!logoutTask.IsCompleted)
				yield return null;
			
		}
		
		if(Username.Contains("@") && m_password == string.Empty)
		{
			//Try to login with logged in account
			SimpleLogout ();
			yield return null;
			PromptForPassword();
			while(m_password == string.Empty)
				yield return null;
		}
		
		// Username is read through its getter, which may substitute the stored RealUsername.
		Task<ParseUser> task = ParseUser.LogInAsync(Username, m_password);
		
		while(!task.IsCompleted)
			yield return null;
		
		if(task.IsCanceled || task.IsFaulted)
		{
			m_loggingIn = false;
			ParseException.ErrorCode errorCode = ParseException.ErrorCode.OtherCause;
			
			if(task.Exception != null)
			foreach(Exception e in task.Exception.InnerExceptions)
			{
				if(e is ParseException)
				{
			
					errorCode = (e as ParseException).Code;
					Debug.LogError("FITNESSUSER: " + errorCode + " trying to login for user " + m_username);
					m_logger.AppendLine(m_username + "DoLogin() Error " + errorCode + ": " + e.Message);
			
				}
				else if (e != null)
				{
					Debug.LogError("FITNESSUSER: " + e.Message + " logging in user " + m_username);
					m_logger.AppendLine(m_username + "DoLogin() Error " + e.Message);
				}
			}
			Debug.LogError("FitnessUser DoLoging() : Login failed not verified");
			m_logger.AppendLine(m_username + "DoLogin() Failed");
			Verified = false;
			DefaultLogin();
			yield break; 
		}
		
		Debug.LogError("FitnessUser DoLoging() : Login successful");
		m_logger.AppendLine(m_username + "DoLogin() Success!");
		Username = m_username;
		Verified = true;
		// The increment stays on the local object until the next Save.
		ParseUser.CurrentUser.Increment("Logins");
		m_loggingIn = false;
		
		CreateFriendsRole();
	}
	
	/// <summary>
	/// Returns if a string popup is already showing, so prompts don't stack; the waiting loops
	/// finish when that popup fills m_password.
	/// </summary>
	private void PromptForPassword()
	{
		if(UIManager.ManagerInstance.CurrentState is StringPopup)
			return;
		
		Debug.LogError("PROMPTING");
		m_password = string.Empty;
		StringPopup popup = UIManager.ManagerInstance.PushStringPopup("Please enter the password for " + Username);
		popup.StartingString = string.Empty;
		popup.OnClosedCallback = PasswordSet;
		popup.OnCancelledCallback = PasswordCancelled;
	}
	
	private void PasswordCancelled()
	{
		Debug.LogError("password cancelled");
		//Will recursivly login with a different username/passowrd
		//NOTE: This function should only be called in limited situations
		Username = string.Empty;
		// The empty assignment above clears the stored RealUsername; the device ID has no "@", so
		// this one changes only m_username.
		Username = DeviceID;
		m_password = CreatePassword(DeviceID);
	}
	
	/// <summary>
	/// An empty entry counts as a cancel, which fills m_password with the derived one so the
	/// waiting loops can end.
	/// </summary>
	private void PasswordSet(string val)
	{
		m_password = val;
		if(val == string.Empty)
			PasswordCancelled();
	}
	
	/// <summary>
	/// Derives a repeatable password for a device-ID name: starting from a fixed seed, each
	/// character's code is added and the sum multiplied by a fixed factor in 64-bit unsigned
	/// arithmetic, and the decimal digits are returned. The same device ID thus always yields the
	/// same password, which lets DefaultLogin and the UsernameTaken path log back in. A name
	/// containing "@" reloads the active scene and returns an empty string.
	/// </summary>
	protected string CreatePassword (string username)
	{
		if(username.Contains("@"))
		{
			UnityEngine.SceneManagement.SceneManager.LoadScene( UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex );
			return string.Empty;
		}
		
		ulong hash = 3074457345618258791;
		for(int i = 0; i < username.Length; i++)
		{
			hash += username[i];
			hash *= 3074457345618258799;
		}
		return hash.ToString();
	}

	
	/// <summary>
	/// Writes a field on the session user and does nothing without a session; with save false the
	/// change stays local until a later Save.
	/// </summary>
	public void Set(string key, object value, bool save = true)
	{
		if(ParseUser.CurrentUser == null)
			return;
		
		ParseUser.CurrentUser[key] = value;
		if(save)
			Save();
	}

	/// <summary>
	/// Returns fallback when there is no session or the field is missing.
	/// </summary>
	public T Get<T>(string key, T fallback)
	{
		if(ParseUser.CurrentUser == null)
		{
			Debug.LogError("User isn't logged in!");
			return fallback;
		}
		
		if(!ParseUser.CurrentUser.ContainsKey(key))
			return fallback;
		
		return ParseUser.CurrentUser.Get<T>(key);
	}
	
	/// <summary>
	/// Saves only for a verified session; otherwise it returns, logging an error only while
	/// IsOnline is true.
	/// </summary>
	public void Save()
	{
		if(!Verified || ParseUser.CurrentUser == null)
		{
			if(IsOnline)//Error in save if we're online but not verified.
				Debug.LogError("User isn't logged in!");
			return;
		}
		
		StartCoroutine(DoSave());
	}
	
	/// <summary>
	/// A call while a save is running returns at once; the one-frame wait lets fields set later in
	/// the same frame join this save.
	/// </summary>
	private IEnumerator DoSave()
	{
		if(m_saving)
			yield break;
		
		m_saving = true;
		
		yield return null;
		if(ParseUser.CurrentUser == null)
		{
			m_saving = false;
			yield break;
		}
		
		while(Application.internetReachability == NetworkReachability.NotReachable)
			yield return null;
		
		Task task = ParseUser.CurrentUser.SaveAsync();
		
		while(!task.IsCompleted)
			yield return null;
		
		if(task.IsFaulted || task.IsCanceled)
		{
			foreach(Exception e in task.Exception.InnerExceptions)
			{
				ParseException.ErrorCode errorCode = ParseException.ErrorCode.OtherCause;
			
				if(e is ParseException)
				{
			
					errorCode = (e as ParseException).Code;
					Debug.LogError((errorCode) + " trying to save user " + m_username);
					m_logger.AppendLine(m_username + " DoSave Error = " + errorCode + ": msg = " + e.Message);
			
				}
				else if (e != null)
				{
					Debug.LogError(e.Message + " creating user " + m_username);
				}
				
				// Session errors clear Verified and log in again, real accounts with the
				// remembered password and device accounts through Login(); other errors are
				// reported and a Refresh is retried after half a second. This runs per inner
				// exception, so several errors can start several retries.
				if(errorCode == ParseException.ErrorCode.SessionMissing || errorCode == ParseException.ErrorCode.InvalidSessionToken || errorCode == ParseException.ErrorCode.InvalidLinkedSession)
				{
					Verified = false;
					if(HasAccount)
					{
						Login (Username, m_password, LoginGenericCallback);
					}
					else
					{
						Login();
					}
				}
				else
				{
					ErrorReport report = new ErrorReport(errorCode);
					report.Message = "Save(): " + e.Message;
					report.Register();
					//retry refresh/login
					Invoke("Refresh", 0.5f);
				}
			}
			m_saving = false;
			yield break; 
		}
		
		m_saving = false;
		Debug.Log("User data saved");
	}
	
	/// <summary>
	/// Stores the lower-cased, trimmed name through Username, which persists it under RealUsername
	/// when it contains "@"; an empty password keeps the current m_password.
	/// </summary>
	public void ChangeUsernamePassword(string username, string password, TaskCompleteCallback callback)
	{
		Username = username.ToLower().Trim();
		if(password != string.Empty)
			m_password = password;
		StartCoroutine(DoChangeUsernamePassword(callback));
	}
	
	/// <summary>
	/// Without a session, signs up a new account with these credentials and reports whether it
	/// faulted. Otherwise renames the user and email, sets the password if one is held, saves, then
	/// logs out and back in with the new credentials.
	/// </summary>
	private IEnumerator DoChangeUsernamePassword(TaskCompleteCallback callback)
	{
		if(ParseUser.CurrentUser == null)
		{
			Debug.LogError("User was null, creating new account");
			m_logger.AppendLine(m_username + " User was null creating new account.");
			ParseUser user = new ParseUser()
			{
				Username = m_username,
				Password = m_password,
				Email = m_username
			};
			user.Add("Logins", 1);
			user.Add("DayCount", 1);
			user.Add("FirstDay", DateTime.Today);
			user.Add(UIManager.AppID, true);
			user.Add("CreatedWith", UIManager.AppID);
			user.Add("DeviceID", DeviceID);
		
			Task createTask = user.SignUpAsync();
		
			while(!createTask.IsCompleted)
				yield return null;
			
			if(callback != null)
			callback(createTask.IsFaulted, "Faulted");
			yield break;
		}

		Debug.LogError("Changing password");
		m_logger.AppendLine(m_username + " Changing password");
		// Kept so a failed save can restore the name on the user and in RealUsername.
		string oldUsername = ParseUser.CurrentUser.Username;
		ParseUser.CurrentUser.Username = m_username;
		ParseUser.CurrentUser.Email = m_username;
		if(m_password != string.Empty)
			ParseUser.CurrentUser.Password = m_password;
		
		Task task = ParseUser.CurrentUser.SaveAsync();
		
		while(!task.IsCompleted)
			yield return null;

		if(task.IsCanceled || task.IsFaulted)
		{
			Username = string.Empty;
			// As in PasswordCancelled, the empty assignment clears RealUsername first, and the old
			// name is then stored again only if it contains "@".
			Username = ParseUser.CurrentUser.Username = oldUsername;
			callback(true, "Faulted");
			CreateAnonUser();
			yield break; 
		}
		// Only the e-mail changed: the session goes on, as there is no new password to log back in with.
		if(m_password == string.Empty)
		{
			callback(false, string.Empty);
			yield break;
		}
		
		Debug.LogError("User account updated");
		FriendRole = null;
		Task logout = ParseUser.LogOutAsync();
		
		while(!logout.IsCompleted)
			yield return null;

        if (logout.IsFaulted)
		{
			Debug.LogError("Failed logging out of account!");
		}
		
		// Logging in again proves the new password works; a failure is reported as "Invalid
		// Password".
		Task<ParseUser> loginTask = ParseUser.LogInAsync(m_username, m_password);
		
		while(!loginTask.IsCompleted)
			yield return null;
		
		if(loginTask.IsCanceled || loginTask.IsFaulted)
		{
			if(loginTask.Exception != null)
			{
				foreach(Exception e in loginTask.Exception.InnerExceptions)
				{
					if(e is ParseException)
					{
						Debug.LogError((e as ParseException).Code + " trying to change password for " + m_username);
						m_logger.AppendLine(m_username + " error trying to change password: " + e.Message);
					}
				}
			}
			
			Debug.LogError("Failed logging back in with new password.");
			callback(true, "Invalid Password");
			yield break; 
		}
		
		Debug.LogError("Password change successful");
		// failed is false here; the text carries no meaning on success.
		callback(false, "Faulted");
	}
	
	/// <summary>
	/// Deletes the server user and clears RealUsername immediately, before the deletion result
	/// reaches cb.
	/// </summary>
	public void DeleteAccount(TaskCompleteCallback cb)
	{
		if(ParseUser.CurrentUser == null)
		{
			cb(true, "User is NULL");
			return;
		}
		
		Task task = ParseUser.CurrentUser.DeleteAsync();
		StartCoroutine(WaitAndCallback(task, cb));
		
		SaveSystem.SetString("RealUsername", string.Empty);
	}
	
	/// <summary>
	/// Requests a reset for the lower-cased address; cb hears only whether the request faulted.
	/// </summary>
	public void PasswordReset(string email, TaskCompleteCallback cb)
	{
		Task task = ParseUser.RequestPasswordResetAsync(email.ToLower());
		StartCoroutine(WaitAndCallback(task, cb));
	}
	
	/// <summary>
	/// Polls the task each frame, logs each inner exception, then calls cb with failed set when the
	/// task faulted or was cancelled, always with the text "Faulted".
	/// </summary>
	private IEnumerator WaitAndCallback(Task task, TaskCompleteCallback cb)
	{
		while(!task.IsCompleted)
			yield return null;
		
		if(task.IsFaulted || task.IsCanceled)
		{
			foreach(Exception e in task.Exception.InnerExceptions)
			{
				if(e is ParseException)
				{
					ParseException.ErrorCode errorCode = (e as ParseException).Code;
					m_logger.AppendLine (m_username + " error in WaitAndCallback: " + e.Message);
					Debug.LogError(e.Message);
				}
				else if (e != null)
				{
					Debug.LogError(e.Message + " creating user " + m_username);
				}
			}
		}
		
		cb(task.IsFaulted || task.IsCanceled, "Faulted");
	}
	
	/// <summary>
	/// Full text of the account log gathered since this component was created.
	/// </summary>
	public string DebugLog { get{ return m_logger.ToString(); } }
	
	//Returns the string we set as the device ID w/ uuid as a backup
	public static string DeviceID
	{
		get
		{
			// Generated once as a GUID and kept in SaveSystem, so it stays the same across
			// launches while that stored value does.
			string deviceId = SaveSystem.GetString("DeviceID", string.Empty);
			if(deviceId == string.Empty)
			{
				deviceId = Guid.NewGuid().ToString();
				SaveSystem.SetString("DeviceID", deviceId);
			}
			
			return deviceId;
		}
	}
	
	/// <summary>
	/// True only when the local flag, ConnectionMonitor and Unity's reachability all agree; the
	/// setter changes only the local flag, so setting true cannot override the other two.
	/// </summary>
	public bool IsOnline {
		get{ return m_online && ConnectionMonitor.IsOnline && !(Application.internetReachability == NetworkReachability.NotReachable); }
		set{ m_online = value; }
	}
	
	
	/// <summary>
	/// Logs every change, raises OnAccountVerified only on a false-to-true change, and sets the
	/// local online flag whenever true is assigned, even without a change.
	/// </summary>
	public bool Verified {
		get{return m_verified;}
		private set
		{
			bool changed = m_verified != value;
			m_verified = value;
			if(changed && m_verified && OnAccountVerified != null)
			{
				OnAccountVerified(this, EventArgs.Empty);
			}
			if(changed)
			{
				m_logger.AppendLine(m_username + ": Verified changed to " + m_verified);
			}
			if(value == true)
				IsOnline = true;
		}
	}
	
	public bool HasParseUser
	{
		get{ return ParseUser.CurrentUser != null; }
	}
	
	public bool UsernameSet {get{ return m_username != string.Empty; } }
	/// <summary>
	/// Reads the remembered name, so it can be true while the session is still a device account.
	/// </summary>
	public bool HasAccount {get { return Username.Contains("@"); } }
	/// <summary>
	/// Checks the live session's name rather than the remembered one.
	/// </summary>
	public bool LoggedIntoAccount {get { return ParseUser.CurrentUser != null && ParseUser.CurrentUser.Username.Contains("@"); }}
	
	public string ServerID
	{
		get
		{
			if(ParseUser.CurrentUser == null)
				return string.Empty;
			return ParseUser.CurrentUser.ObjectId;
		}
	}
	/// <summary>
	/// The getter prefers an m_username containing "@"; otherwise it takes the session's name and
	/// then any non-empty RealUsername, caching the result. For example, with a device session
	/// "a1b2" and RealUsername "x@y", it returns "x@y". The setter writes only "@" names or empty
	/// values to RealUsername.
	/// </summary>
	public string Username
	{
		get
		{
			if(m_username.Contains("@"))
				return m_username;
			if(ParseUser.CurrentUser != null)
				m_username = ParseUser.CurrentUser.Username;
			
			string actual = SaveSystem.GetString("RealUsername", string.Empty);
			if(actual != string.Empty)
			{
				m_username = actual;
			}
			
			return m_username;
		}
		set
		{
			if(value.Contains("@") || value == string.Empty)
				SaveSystem.SetString("RealUsername", value);
			
			m_username = value;
		}
	}
	
	/// <summary>
	/// The session's name, or empty without a session; unlike Username it ignores RealUsername.
	/// </summary>
	public string ActiveUsername
	{
		get{ return ParseUser.CurrentUser == null ? string.Empty : ParseUser.CurrentUser.Username; }
	}
	
	/// <summary>
	/// Reads the session user directly, so callers need HasParseUser to be true first.
	/// </summary>
	public string Email
	{
		get{ return ParseUser.CurrentUser.Email;}
	}
	
}
