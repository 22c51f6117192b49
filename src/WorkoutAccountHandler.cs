/*
 * Drives the account screen for FitnessUser. Load fills the "username" and "password" fields, and
 * UpdateButtons shows either the no-account or the has-account panel. The create, login, change,
 * reset and delete actions validate the fields, show a loading message on the current UI state,
 * call FitnessUser with a callback, and report the result in popups through WorkoutToolbar. Yes/No
 * dialogs treat a response of 2 as yes. Login, logout and deletion reboot the UI once the user
 * dismisses the result message.
 */
using UnityEngine;
using UnityEngine.UI;

public class WorkoutAccountHandler : MonoBehaviour 
{
	public CanvasGroup NoAccountPanel;
	public CanvasGroup HasAccountPanel;
	UIManager m_UIManager;
	ChangeVariableButton m_UsernameButton;
	ChangeVariableButton m_PassButton;

	void Start ()
	{
		// m_UIManager is set only here, so methods that show messages rely on Start having run
		// first.
		m_UIManager = WorkoutToolbar.Instance;
		Load();
	}

	/// <summary>
	/// Load can run again after the account changes. The button references are cached, and a
	/// handler is attached only when FindVariable returns a different button instance than last
	/// time, so handlers do not pile up on the same field.
	/// </summary>
	public void Load()
	{
		ChangeVariableButton usernameButton = ChangeVariableButton.FindVariable("username");
		if(usernameButton)
		{
			usernameButton.StringResult(FitnessUser.Instance.LoggedIntoAccount ? FitnessUser.Instance.ActiveUsername : "No Account");
			bool addUsernameHandler = usernameButton != m_UsernameButton;
			m_UsernameButton = usernameButton;
			if (addUsernameHandler)
			usernameButton.OnValueChanged += (a, b)=>
			{
				UpdateButtons();
				// An edit sends a change request only when the user is logged in and the entered
				// value differs from the active username; otherwise it just refreshes the panels.
				if (FitnessUser.Instance.LoggedIntoAccount && FitnessUser.Instance.ActiveUsername != usernameButton.GetValue() )
				{
					ChangeUsername(usernameButton.GetValue());
				}
			};
		}

		ChangeVariableButton passButton = ChangeVariableButton.FindVariable("password");
		if(passButton)
		{
			// The field shows six bullet characters instead of the saved password. This handler
			// and the create and login actions compare against that exact text to detect that no
			// new password was typed.
			passButton.StringResult ( FitnessUser.Instance.LoggedIntoAccount ? "••••••" : string.Empty);

			bool addPassHandler = passButton != m_PassButton;
			m_PassButton = passButton;
			if (addPassHandler)
			passButton.OnValueChanged += (a, b)=>
			{
				UpdateButtons();
				if (FitnessUser.Instance.LoggedIntoAccount )
				{
					string str = passButton.GetValue();
					if ( str == "••••••" )
					{
						return;
					}
					// Passwords shorter than 6 characters are refused with a message. The bullet
					// text is already caught above.
					if(str.Length >= 6)
					{
						ChangePassword(str);
					}
					else
					{
						m_UIManager.ShowMessage("Your password must be at least 6 characters", "OK");
					}
				}
			};
		}
		UpdateButtons();
	}

	/// <summary>
	/// Exactly one of the two panels is made active, chosen by LoggedIntoAccount.
	/// </summary>
	private void UpdateButtons()
	{
		// Sometimes this gets destroyed and called later, causing NRE..
		if(FitnessUser.Instance == null)
		{
			return;
		}
		if ( FitnessUser.Instance.LoggedIntoAccount )
		{
			NoAccountPanel.gameObject.SetActive(false);
			HasAccountPanel.gameObject.SetActive(true);
		}
		else
		{
			NoAccountPanel.gameObject.SetActive(true);
			HasAccountPanel.gameObject.SetActive(false);
		}
	}
	
	public void CreateAccount()
	{
		string username = string.Empty;
		string password = string.Empty;

		ChangeVariableButton variableButton = ChangeVariableButton.FindVariable("username");
		if(variableButton)
		{
			username = variableButton.GetValue().Replace(" ", string.Empty).ToLower();
			if ( !IsEmailValid ( username ) )
			{
				m_UIManager.ShowMessage("Please enter a valid email address first.", "OK");
				return;
			}
			else
			{
				Debug.LogError(username + " is a valid email.");
			}
		}
		variableButton = ChangeVariableButton.FindVariable("password");
		if(variableButton)
		{	
			password = variableButton.GetValue();
			if ( password == "••••••" || password.Length < 6)
			{
				m_UIManager.ShowMessage("Passwords must be 6 characters or more.", "OK");
				return;
			}
			if ( password == string.Empty )
			{
				m_UIManager.ShowMessage("Please create a password first.", "OK");
				return;
			}
		}
		StringPopup passwordVerifyPopup = m_UIManager.PushStringPopup("Please verify your password:");
		passwordVerifyPopup.TextField.contentType = InputField.ContentType.Password;
		// The verification must match the first password exactly, including case. The account is
		// created through ChangeUsernamePassword. An error text of "Faulted" is reported as an
		// existing account, any other error is shown as is, and success reloads the fields.
		passwordVerifyPopup.OnClosedCallback = (value)=>
		{
			m_UIManager.CurrentState.IsLoading = true;
			m_UIManager.CurrentState.LoadingMessage = "Creating your account..";
			if ( value == password )
			{
				FitnessUser.Instance.ChangeUsernamePassword ( username, password, (failed, error)=>
				{
					m_UIManager.CurrentState.IsLoading = false;
					if ( failed )
					{ 
						if ( error == "Faulted" )
						{
							m_UIManager.ShowMessage("An account already exists with that email. Please try logging in.", "OK");
						}
						else
						{
							m_UIManager.ShowMessage("There was an error creating your account: " + error, "OK");
						}
					}
					else
					{
						m_UIManager.ShowMessage("Your account was created successfully!", "OK");
						Load();
					}
				});
			}
			else
			{
				m_UIManager.CurrentState.IsLoading = false;
				m_UIManager.ShowMessage("Your passwords do not match, passwords are case sensitive.", "OK");
			}
		};
	}

	public void LoginToAccount()
	{
		string username = string.Empty;
		string password = string.Empty;
		
		ChangeVariableButton variableButton = ChangeVariableButton.FindVariable("username");
		if(variableButton)
		{
			username = variableButton.GetValue();
			username = username.Replace(" ", string.Empty).ToLower();
			if ( !IsEmailValid ( username ) )
			{
				m_UIManager.ShowMessage("Please enter your email address and a password first.", "OK");
				return;
			}
		}
		variableButton = ChangeVariableButton.FindVariable("password");
		if(variableButton)
		{	
			password = variableButton.GetValue();
			if ( password == "••••••" || password.Length < 6)
			{
				m_UIManager.ShowMessage("Passwords must be 6 characters or more.", "OK");
				return;
			}
			if ( password == string.Empty )
			{
				m_UIManager.ShowMessage("Please enter your password first.", "OK");
				return;
			}
		}
		m_UIManager.CurrentState.IsLoading = true;
		m_UIManager.CurrentState.LoadingMessage = "Logging you in...";
		// All local saved data is cleared before the login request is sent, whatever the outcome.
		SaveableManager.ClearLocalDataForAllManagers();
		FitnessUser.Instance.Login ( username, password, (failed,error)=>
		{
			m_UIManager.CurrentState.IsLoading = false;
			if ( failed )
			{
				m_UIManager.CurrentState.LoadingMessage = "Reconnecting...";
				if ( error == "Verify Failed" )
				{
					m_UIManager.ShowMessage("Invalid Username/Password. Passwords are case sensitive.", "OK");
				}
				else
				{
					m_UIManager.ShowMessage("There was an error creating your account: " + error, "OK");
				}

				// After a failed login, Login is called again with no arguments.
				FitnessUser.Instance.Login();
			}
			else
			{
				// On success the UI reboots only when the user closes the message.
				m_UIManager.ShowMessage("You are now logged in!", "OK").SelectionCallback = (value)=>
				{
					UIManager.Reboot();
				};
			}
			m_UIManager.CurrentState.IsLoading = false;
		});
	}

	public void ChangeUsername(string newEmail)
	{
		newEmail = newEmail.Replace(" ", string.Empty).ToLower();
		if ( !IsEmailValid ( newEmail ) )
		{
			m_UIManager.ShowMessage("Please enter a valid email address.", "OK");
			return;
		}
		
		// The email change is sent with an empty password string. Any answer other than 2 puts
		// FitnessUser's current username back into the field, discarding the edit.
		m_UIManager.ShowYesNoDialog("Change your email address to " + newEmail + "?", (value)=>
		{
			if ( value == 2 )
			{
				m_UIManager.CurrentState.IsLoading = true;
				m_UIManager.CurrentState.LoadingMessage = "Processing Change...";
				FitnessUser.Instance.ChangeUsernamePassword ( newEmail, string.Empty, (failed,error)=>
				{
					m_UIManager.CurrentState.IsLoading = false;
					if ( failed )
					{
						m_UIManager.ShowMessage("Unable to change your email address. Error was " + error, "OK");
					}
					else
					{
						m_UIManager.ShowMessage("Your username has been changed.", "OK");
						Load();
					}
				});
			}
			else
			{
				ChangeVariableButton variableButton = ChangeVariableButton.FindVariable("username");
				if(variableButton)
				{
					variableButton.StringResult(FitnessUser.Instance.Username);
				}
			}
		});
	}

	public void ChangePassword(string newPassword)
	{
		// The new password must be typed again in a masked popup and match exactly before
		// ChangeUsernamePassword is called with the unchanged username.
		StringPopup passwordVerifyPopup = m_UIManager.PushStringPopup("Please verify your password change");
		passwordVerifyPopup.TextField.contentType = InputField.ContentType.Password;
		passwordVerifyPopup.OnClosedCallback = (value)=>
		{
			if ( value == newPassword )
			{
				m_UIManager.CurrentState.IsLoading = true;
				m_UIManager.CurrentState.LoadingMessage = "Processing Change...";
				FitnessUser.Instance.ChangeUsernamePassword ( FitnessUser.Instance.Username, newPassword, (failed,error)=>
				{
					m_UIManager.CurrentState.IsLoading = false;
					if ( failed )
					{
						m_UIManager.ShowMessage("Unable to change your password. Error was " + error, "OK");
					}
					else
					{
						m_UIManager.ShowMessage("Your password has been changed.", "OK");
					}
				});
			}
			else
			{
				m_UIManager.ShowMessage("Passwords do not match. Please try again.", "OK");
			}
		};
	}

	public void Logout()
	{
		m_UIManager.ShowYesNoDialog("Are you sure you want to logout?", DoLogout);
	}

	private void DoLogout ( int response )
	{
		if(response == 2)
		{
			// HasPro is read before local data is cleared and written back just before the reboot,
			// so logging out keeps it. The banner ad call is made only when it was false.
			bool hasPro = LocalUser.Instance.HasPro;
			
			SaveableManager.ClearLocalDataForAllManagers();
			if(!hasPro) BelmelorNative.Instance.AdsShowBanner();
			FitnessUser.Instance.Logout();
			
			Popup newPop = m_UIManager.ShowMessage("You have been logged out.", "OK");
			newPop.SelectionCallback = (value)=>
			{
				LocalUser.Instance.HasPro = hasPro;
				UIManager.Reboot();
			};
		}
	}

	public void DeleteAccount()
	{
		m_UIManager.ShowYesNoDialog("Are you sure you want to permanently delete your account from our servers?", ConfirmDelete);
	}

	private void ConfirmDelete ( int val )
	{
		if ( val == 2 )
		{
			m_UIManager.CurrentState.IsLoading = true;
			m_UIManager.CurrentState.LoadingMessage = "Deleting Account...";
			FitnessUser.Instance.DeleteAccount( Deleted );
		}
	}

	/// <summary>
	/// Callback for FitnessUser.DeleteAccount. Both outcomes pop to the default state and reboot
	/// the UI after the message is closed.
	/// </summary>
	private void Deleted(bool failed, string error)
	{
		m_UIManager.CurrentState.IsLoading = false;
		m_UIManager.PopToDefault();
		if ( failed )
		{
			m_UIManager.ShowMessage("Unable to delete account, please use the Contact Support button in the menu.", "OK").SelectionCallback = (value)=>
			{
				UIManager.Reboot();
			};
		}
		else
		{
			m_UIManager.ShowMessage("Your information has been removed from our servers. We're sorry to see you go!", "OK").SelectionCallback = (value)=>
			{
				UIManager.Reboot();
			};
		}
	}

	protected bool IsEmailValid(string email)
	{
		//check for empty
		if(email.Length == 0)
		{
			return false;
		}

		//check for @
		if(!email.Contains("@") || !email.Contains(".") )
		{
			return false;
		}
		
		//make sure "@" isn't the first character
		if(email.IndexOf('@') == 0)
		{
			return false;
		}
		
		//make sure "." isn't the last character
		if(email.IndexOf('.') == email.Length-1)
		{
			return false;
		}
		
		return true;
	}

	public void ForgotPasswordClicked()
	{
		// The popup starts with the username field's text. An empty answer closes it silently, and
		// an invalid address shows a message. A valid address is written into the username field
		// before PasswordReset is requested.
		StringPopup passwordPopup = (m_UIManager.Push(m_UIManager.StringPopupPrefab)) as StringPopup;
		passwordPopup.Message = "Account Email Address";
		(passwordPopup.TextField.placeholder as Text).text = "Email Address";
		passwordPopup.StartingString = ChangeVariableButton.FindVariable("username").GetValue();
		passwordPopup.TextField.inputType = InputField.InputType.Standard;
		passwordPopup.OnClosedCallback = (value)=>
		{
			if ( value == string.Empty )
			{
				return;
			}
			else if ( !IsEmailValid ( value ) )
			{
				m_UIManager.ShowMessage("Please enter a valid email address.", "OK");
				return;
			}
			
			m_UIManager.CurrentState.IsLoading = true;
			m_UIManager.CurrentState.LoadingMessage = "Finding Account...";
			(ChangeVariableButton.FindVariable("username")).StringResult ( value );
			FitnessUser.Instance.PasswordReset(value, ( failed,  error)=>
			{
				m_UIManager.CurrentState.IsLoading = false;
				if ( failed )
				{
					m_UIManager.ShowMessage("There is no account associated with that email.", "OK");
				}
				else
				{
					m_UIManager.ShowMessage("Thanks! Password reset instructions will be mailed to that address.", "OK");
				}
			});
		};
	}

	public void PrivacyClicked()
	{
		// Opens the privacy page through Application.OpenURL.
		Application.OpenURL("http://www.fitnessapp.example/privacy");
	}
}
