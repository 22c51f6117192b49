/*
 * Drives the account screen: it shows the logged-in or logged-out panel, and chains string popups
 * and yes/no dialogs into flows for login, account creation, password reset and change, email
 * change, logout and deletion. Each flow passes control from one callback to the next, keeping the
 * typed email and password in m_username and m_password between steps. Login reuses the creation
 * flow and differs from it only by m_login, which PasswordDone reads to choose between logging in
 * and confirming a new account. Server calls go through FitnessUser.Instance, and the failed flag
 * they return picks the message shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class AccountSetupMenu : UIState
{
	protected override void OnUnsupressed()
	{
		base.OnUnsupressed ();

		// Exactly one of the two panels is visible, chosen by whether the user is logged into an
		// account.
		NoAccountPanel.gameObject.SetActive( !FitnessUser.Instance.LoggedIntoAccount );
		ExistingAccountPanel.gameObject.SetActive( FitnessUser.Instance.LoggedIntoAccount );
		AccountEmailField.text = FitnessUser.Instance.Username;
	}

	public void TOSClicked()
	{
		Application.OpenURL( "http://www.policyhost.example/privacy" );
	}

	public void ForgotPasswordClicked()
	{
		// The popup is prefilled with the last email typed in any flow, so a retry needs no
		// retyping.
		StringPopup popup = Manager.Push( Toolbar.Instance.StringPopupPrefab ) as StringPopup;
		popup.Message = "Account Email Address";
		(popup.TextField.placeholder as Text).text = "Email Address";
		popup.StartingString = m_username;
		popup.TextField.inputType = InputField.InputType.Standard;
		popup.OnClosedCallback = ForgotDone;
	}

	void ForgotDone( string email )
	{
		// An empty entry ends the reset flow without any message.
		if ( email == string.Empty )
		{
			return;
		}

		if ( !IsEmailValid( email ) )
		{
			Toolbar.Instance.ShowMessage( "Please enter a valid email address.", "OK", string.Empty );
			return;
		}

		// Remembered so the next email prompt starts from this address.
		m_username = email;

		FitnessUser.Instance.PasswordReset( email, ResetComplete );
	}

	void ResetComplete( bool failed, string error )
	{
		// Any failure is reported as an unknown address; the error text is not shown.
		if ( failed )
		{
			Toolbar.Instance.ShowMessage( "There is no account associated with that email.", "OK", string.Empty );
		}
		else
		{
			Toolbar.Instance.ShowMessage( "Thanks! Password reset instructions will be mailed to that address.", "OK", string.Empty );
		}
	}

	public void Login( )
	{
		// The flag makes the shared email and password prompts log in instead of creating an
		// account.
		m_login = true;
		CreateAccount();
	}

	public void Logout()
	{
		Toolbar.Instance.ShowYesNoDialog( "Logging out will reset all data on this device but leaves your data on the cloud.\r\n\r\nAre you sure you want to logout?", DoLogout );
	}

	void DoLogout( int response )
	{
		// Only response 2 from the dialog proceeds; any other value leaves everything untouched.
		if ( response == 2 )
		{
			SaveableManager.ClearLocalDataForAllManagers();

			// Read before PlayerPrefs.DeleteAll wipes the device preferences, so the banner choice
			// uses the status held before logout.
			bool wasPro = LocalUser.Instance.HasPro;

			PlayerPrefs.DeleteAll();
			if ( !wasPro )
			{
				BelmelorNative.Instance.AdsShowBanner();
			}
			// Points the current log at the log for day 1.
			LocalUser.Instance.CurrentLog = FoodLogManager.Instance.GetLog( 1 );

			// During a login flow only the session is dropped; otherwise the menu stack is popped,
			// the account logged out, and dismissing the message resets the app through ResetApp.
			if ( m_login )
			{
				FitnessUser.Instance.SimpleLogout();
			}
			else
			{
				PopToDefault();

				FitnessUser.Instance.Logout();

				Popup popup = Toolbar.Instance.ShowMessage( "You have been logged out.", "OK", string.Empty );
				popup.SelectionCallback = ResetApp;
			}
		}
	}

	public void ChangePassword()
	{
		// The change keeps the current username and replaces only the password.
		m_username = FitnessUser.Instance.Username;

		StringPopup popup = Manager.Push( Toolbar.Instance.StringPopupPrefab ) as StringPopup;
		popup.Message = "New Password for " + m_username;
		(popup.TextField.placeholder as Text).text = "Password";
		popup.TextField.inputType = InputField.InputType.Standard;
		popup.OnClosedCallback = PassChangeDone;
		popup.TextField.Select();
	}

	void PassChangeDone( string password )
	{
		// Passwords under 6 characters are rejected, e.g. "abc12" with length 5.
		if ( password.Length < 6 )
		{
			Toolbar.Instance.ShowMessage( "Your password needs to be at least 6 characters.", "OK", string.Empty );
			return;
		}

		m_password = password;

		FitnessUser.Instance.ChangeUsernamePassword( m_username, m_password, PassChangeCallback );
	}

	void PassChangeCallback( bool failed, string error )
	{
		if ( failed )
		{
			Toolbar.Instance.ShowMessage( "Unable to change your password. Please contact support.", "OK", string.Empty );
		}
		else
		{
			// The menu leaves the stack only on success, so a failure keeps it open for another
			// try.
			PopFromStack();
			Toolbar.Instance.ShowMessage( "Your password has been updated.", "OK", string.Empty );
		}
	}
	
	public void CreateAccount()
	{
		// Set before the popups so the loading text fits account setup; PasswordDone replaces it
		// when logging in.
		LoadingMessage = "Setting up your account.";

		StringPopup popup = Manager.Push( Toolbar.Instance.StringPopupPrefab ) as StringPopup;
		popup.Message = "Email Address";
		(popup.TextField.placeholder as Text).text = "Email Address";
		popup.StartingString = m_username;
		popup.TextField.inputType = InputField.InputType.Standard;
		popup.OnClosedCallback = EmailDone;
		popup.OnCancelledCallback = OnCancel;
	}

	void OnCancel()
	{
		// Clearing the flag keeps a later CreateAccount from being treated as a login.
		m_login = false;
		IsLoading = false;
	}

	void EmailDone( string email )
	{
		// An empty email counts as a cancel.
		if ( email == string.Empty )
		{
			OnCancel();
			return;
		}

		if ( !IsEmailValid( email ) )
		{
			Toolbar.Instance.ShowMessage( "Please enter a valid email address.", "OK", string.Empty );
			OnCancel();
			return;
		}

		m_username = email;

		AskPassword();
	}
	/// <summary>
	/// Set by a failed login so the next password prompt names the account; AskPassword clears it
	/// after one use.
	/// </summary>
	bool m_passwordError = false;
	void AskPassword()
	{
		StringPopup popup = Manager.Push( Toolbar.Instance.StringPopupPrefab ) as StringPopup;
		if ( m_passwordError )
		{
			popup.Message = "Invalid Username or password for " + m_username;
		}
		else
		{
			popup.Message = "Password";
		}
		m_passwordError = false;

		(popup.TextField.placeholder as Text).text = "Password";
		popup.TextField.inputType = InputField.InputType.Standard;
		popup.OnClosedCallback = PasswordDone;
		popup.OnCancelledCallback = OnCancel;
		popup.TextField.Select();
	}

	void PasswordDone( string password )
	{
		// A short password cancels the whole flow rather than asking again.
		if ( password.Length < 6 )
		{
			Toolbar.Instance.ShowMessage( "Your password needs to be at least 6 characters.", "OK", string.Empty );
			OnCancel();
			return;
		}

		m_password = password;

		if ( m_login )
		{
			LoadingMessage = "Logging into your account...";
			IsLoading = true;

			// Local data is cleared and the old session dropped before logging in, so the
			// account's data replaces what was on the device.
			SaveableManager.ClearLocalDataForAllManagers();

			FitnessUser.Instance.SimpleLogout();

			FitnessUser.Instance.Login( m_username, m_password, LoginComplete );

		}
		else
		{
			// The confirmation shows the password in plain text so the user can check it before
			// the account is made.
			Toolbar.Instance.ShowYesNoDialog( "Is this correct?\r\n" +
											  "Email: " + m_username + "\r\n" +
											  "Password: " + m_password, ConfirmDone );
		}
	}

	void ConfirmDone( int value )
	{
		// Value 2 creates the account; any other value restarts at the email prompt, prefilled
		// with m_username.
		if ( value == 2 )
		{
			IsLoading = true;

			// A new account is made by attaching this email and password to the current user.
			FitnessUser.Instance.ChangeUsernamePassword( m_username, m_password, AccountCreated );
		}
		else
		{
			CreateAccount();
		}
	}

	void AccountCreated( bool failed, string error )
	{
		IsLoading = false;

		if ( failed )
		{
			// The failure message points the user to logging in with the same address.
			Toolbar.Instance.ShowMessage( "Unable to create your account. Try logging in with the email address " + m_username, "OK", string.Empty );
		}
		else
		{
			PopFromStack();
			Toolbar.Instance.ShowMessage( "Account Created! Use this account with all Stupid Simple apps for a seamless experience.", "OK", string.Empty );

		}
	}

	void LoginComplete( bool failed, string error )
	{
		IsLoading = false;
		if ( failed )
		{
			// After a failed login the flags are set so AskPassword, called by name a moment
			// later, shows the error and PasswordDone logs in again; Invoke finds the method by
			// its string name.
			m_login = true;
			m_passwordError = true;
			Invoke("AskPassword", 0.01f );
			return;
		}

		m_login = false;

		// Loads the log for LocalUser.DayCount now that the account's data is in place.
		LocalUser.Instance.CurrentLog = FoodLogManager.Instance.GetLog( LocalUser.DayCount );

		if ( m_login && LocalUser.Instance.HasPro )
		{
			Debug.LogError( "Belmelor Accounts: User has pro!" );
			BelmelorNative.Instance.AdsDestroyBanner();
			LocalUser.Instance.HasPro = true;
		}

		PopFromStack();
		m_login = false;

		Popup popup = Toolbar.Instance.ShowMessage( "You are now logged in!", "OK", string.Empty );
		// Dismissing the message reboots the UI through LoggedInConfirm.
		popup.SelectionCallback = LoggedInConfirm;

		// Pro users lose the ad banner once logged in.
		if ( LocalUser.Instance.HasPro )
		{
			BelmelorNative.Instance.AdsDestroyBanner();
			LocalUser.Instance.HasPro = LocalUser.Instance.HasPro;
		}

		if ( LocalUser.Instance != null )
		{
			LocalUser.Instance.Virgin = false;
		}

		Toolbar.Instance.Refresh();
	}

	void LoggedInConfirm( int val )
	{
		UIManager.Reboot();
	}

	protected bool IsEmailValid( string email )
	{
		if ( email.Length == 0 )
		{
			return false;
		}
		else if ( !email.Contains( "@" ) || !email.Contains( "." ) )
		{
			return false;
		}
		else if ( email.IndexOf( '@' ) == 0 )
		{
			return false;
		}
		else if ( email.IndexOf( '.' ) == email.Length - 1 )
		{
			return false;
		}

		return true;
	}
	
	public void DeleteAccount()
	{
		Toolbar.Instance.ShowYesNoDialog( "Are you sure you want to permanently delete your account from our servers?", ConfirmDelete );
	}
	
	void ConfirmDelete( int val )
	{
		if ( val == 2 )
		{
			FitnessUser.Instance.DeleteAccount( Deleted );
		}
	}
	
	void Deleted( bool failed, string error )
	{
		// The stack is popped to default before either message, so the menu closes whether or not
		// deletion worked.
		Manager.PopToDefault();
		if ( failed )
		{
			Toolbar.Instance.ShowMessage( "Unable to delete account, please use the Contact Support button in the menu.", "OK", string.Empty );
			return;
		}
		
		Toolbar.Instance.ShowMessage( "Your information has been removed from our servers. We're sorry to see you go!", "OK", string.Empty );
	}

	public void ChangeUsername()
	{
		var popup = Toolbar.Instance.PushStringPopup( "Enter your new email address" );
		popup.StartingString = FitnessUser.Instance.Username;
		popup.OnClosedCallback = VerifyNewEmail;
	}

	void VerifyNewEmail( string email )
	{
		// An empty entry also fails here, and dismissing the message reopens the prompt through
		// ReenterEmail.
		if ( !IsEmailValid( email ) )
		{
			var popup = Toolbar.Instance.ShowMessage( "Please enter a valid email address.", "OK", string.Empty );
			popup.SelectionCallback = ReenterEmail;
			return;
		}

		// The new email is sent with an empty password.
		FitnessUser.Instance.ChangeUsernamePassword( email, string.Empty, EmailChangeComplete );
	}

	void EmailChangeComplete( bool failed, string error )
	{
		if ( failed )
		{
			Toolbar.Instance.ShowMessage( "Uh oh! Something went wrong. Please try again. If problems persist, contact customer support.", "OK", string.Empty );
			return;
		}

		PopFromStack();
		// Shows the username as FitnessUser holds it after the change; dismissing the message
		// resets the app.
		var popup = Toolbar.Instance.ShowMessage( "Your username has been changed to " + FitnessUser.Instance.Username, "OK", string.Empty );
		popup.SelectionCallback = ResetApp;
	}


	void ResetApp( int val )
	{
		// Set before UIManager.Reboot so the flag is already in place when the UI restarts.
		LocalUser.Instance.ForceDataRefresh = true;
		UIManager.Reboot();
	}
	
	void ReenterEmail( int response )
	{
		ChangeUsername();
	}

/////private

	bool m_login = false;
	
	/// <summary>
	/// Shared by every flow and kept between flows so later prompts can be prefilled.
	/// </summary>
	string m_username = string.Empty;
	string m_password = string.Empty;
	
	
////Inspector
	public RectTransform NoAccountPanel;
	public RectTransform ExistingAccountPanel;
	public Text AccountEmailField;
}
