/*
 * Drives the account screen: it reads the "username" and "password" SetVariableButton values,
 * validates them, and asks FitnessUser to create, log into, change, reset or delete the account.
 * Each outcome is reported through Toolbar messages and the loading state. Load fills both buttons
 * from the current login state, hooks their change events so that edits by a logged-in user become
 * email or password changes, and toggles the two panels through UpdateButtons. A successful create
 * or email change calls Load again, while login, logout and delete end in UIManager.Reboot. Server
 * calls answer through callbacks that clear IsLoading.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class AccountHandler : MonoBehaviour {

	/// <summary>
	/// Shown while no user is logged in; UpdateButtons keeps exactly one of the two panels active.
	/// </summary>
	public CanvasGroup NoAccountPanel;
	public CanvasGroup HasAccountPanel;

	/// <summary>
	/// The last buttons that were given a handler, compared in Load to decide whether a newly found
	/// button still needs one.
	/// </summary>
	private SetVariableButton subscribedUsernameButton;
	private SetVariableButton subscribedPassButton;

	// Use this for initialization
	void Start () {
		Load();
	}

	/// <summary>
	/// Subscribes OnValueChanged handlers once per button; it runs again after create and
	/// after an email change.
	/// </summary>
	public void Load() {
		SetVariableButton usernameButton = SetVariableButton.FindVariable("username");
		if (usernameButton) {
			// A logged-out user sees the text No Account instead of an email.
			usernameButton.StringResult(FitnessUser.Instance.LoggedIntoAccount ? FitnessUser.Instance.ActiveUsername : "No Account");
			bool newUsernameButton = usernameButton != subscribedUsernameButton;
			subscribedUsernameButton = usernameButton;
			// On every edit the handler refreshes the panels, and it starts the ChangeUsername
			// flow only when a user is logged in and the new value differs from ActiveUsername.
			if (newUsernameButton) usernameButton.OnValueChanged += (object a, EventArgs b) => {
				UpdateButtons();
				if (FitnessUser.Instance.LoggedIntoAccount && FitnessUser.Instance.ActiveUsername != usernameButton.GetValue()) {
					ChangeUsername(usernameButton.GetValue());
				}
			};
		}
		
		SetVariableButton passButton = SetVariableButton.FindVariable("password");
		if (passButton) {
			// A logged-in user sees a fixed bullet mask instead of the real password, and the
			// handlers below treat that exact mask as meaning no change.
			passButton.StringResult( FitnessUser.Instance.LoggedIntoAccount ? "••••••" : string.Empty );
			bool newPassButton = passButton != subscribedPassButton;
			subscribedPassButton = passButton;
			if (newPassButton) passButton.OnValueChanged += (object a, EventArgs b) => {
				UpdateButtons();
				if (FitnessUser.Instance.LoggedIntoAccount) {
					string newPass = passButton.GetValue();
					// The mask comes back when the field was left untouched, so no password change
					// is attempted.
					if ( newPass == "••••••") {
						return;
					} else {
						// Anything shorter is rejected with a message, so a 5-character entry
						// never reaches ChangePassword.
						if (newPass.Length >= 6) {
							ChangePassword(newPass);
						} else {
							Toolbar.Instance.ShowMessage("Your password must be at least 6 characters", "OK");
						}
					}
				}
			};
		}
		
		UpdateButtons();
	}
	
	/// <summary>
	/// Does nothing while FitnessUser has no instance, which leaves the panels as they are.
	/// </summary>
	void UpdateButtons() {
		if (FitnessUser.Instance == null) return;

		if (FitnessUser.Instance.LoggedIntoAccount) {
			NoAccountPanel.gameObject.SetActive(false);
			HasAccountPanel.gameObject.SetActive(true);
			
		} else {
			NoAccountPanel.gameObject.SetActive(true);
			HasAccountPanel.gameObject.SetActive(false);
		}
	}
	/// <summary>
	/// Validates the entered email and password, then asks for the password a second time in a
	/// popup, and only a matching retype sends ChangeUsernamePassword to create the account.
	/// </summary>
	public void CreateAccount() {
		string username = string.Empty;
		string password = string.Empty;
		SetVariableButton emailButton = SetVariableButton.FindVariable("username");
		if (emailButton) {
			// Spaces are stripped and letters lowered before validation, so the value sent has no
			// spaces and no capitals.
			username = emailButton.GetValue().Replace(" ", string.Empty).ToLower();
			if (!IsEmailValid(username)) {
				Toolbar.Instance.ShowMessage("Please enter a valid email address first.", "OK");
				return;
			} else {
				Debug.LogError(username + " is a valid email.");
			}
		}
		
		SetVariableButton passButton = SetVariableButton.FindVariable("password");
		if (passButton) {
			password = passButton.GetValue();
			// The mask counts as no password, so the masked text can't be submitted as a real
			// password.
			if (password == "••••••" || password.Length < 6) {
				Toolbar.Instance.ShowMessage("Passwords must be 6 characters or more.", "OK");
				return;
			} else if (password == string.Empty) {
				Toolbar.Instance.ShowMessage("Please create a password first.", "OK");
				return;
			}
		}
		
		// Nothing is created until the popup closes; the remaining work happens in
		// OnClosedCallback.
		StringPopup passwordCheck = Toolbar.Instance.PushStringPopup("Please verify your password:");
		passwordCheck.TextField.contentType = InputField.ContentType.Password;
		passwordCheck.OnClosedCallback = (string value) => {
			// Loading is switched on before the comparison, so the mismatch branch has to switch
			// it off again.
			Toolbar.Instance.CurrentState.IsLoading = true;
			Toolbar.Instance.CurrentState.LoadingMessage = "Creating your account..";
			if (value == password) {
				FitnessUser.Instance.ChangeUsernamePassword(username, password, (bool failed, string error) => {
					Toolbar.Instance.CurrentState.IsLoading = false;
					if (failed) {
						// An error text of Faulted is reported as an existing account with that
						// email; any other text is shown as it is.
						if (error == "Faulted") {
							Toolbar.Instance.ShowMessage("An account already exists with that email. Please try logging in.", "OK");
						} else {
							Toolbar.Instance.ShowMessage("There was an error creating your account: " + error, "OK");
						}
					} else {
						Toolbar.Instance.ShowMessage("Your account was created successfully!", "OK");
						// Reloading switches the panels and shows the new account in the username
						// field.
						Load();
					}
				});
			} else {
				Toolbar.Instance.CurrentState.IsLoading = false;
				Toolbar.Instance.ShowMessage("Your passwords do not match, passwords are case sensitive.", "OK");
			}
		};	
	}
	
	/// <summary>
	/// Validates the inputs the same way as CreateAccount, but sends them straight to
	/// FitnessUser.Login without a confirmation popup.
	/// </summary>
	public void LoginToAccount() {
		string username = string.Empty;
		string password = string.Empty;
		SetVariableButton emailButton = SetVariableButton.FindVariable("username");
		if (emailButton) {
			username = emailButton.GetValue();
			username = username.Replace(" ", string.Empty).ToLower();
			if (!IsEmailValid(username)) {
				Toolbar.Instance.ShowMessage("Please enter your email address and a password first.", "OK");
				return;
			}
		}
		
		SetVariableButton passButton = SetVariableButton.FindVariable("password");
		if (passButton) {
			password = passButton.GetValue();
			if (password == "••••••" || password.Length < 6) {
				Toolbar.Instance.ShowMessage("Passwords must be 6 characters or more.", "OK");
				return;
			} else if (password == string.Empty) {
				Toolbar.Instance.ShowMessage("Please enter your password first.", "OK");
				return;
			}
		}
		
		Toolbar.Instance.CurrentState.IsLoading = true;
		Toolbar.Instance.CurrentState.LoadingMessage = "Logging you in...";
		// The local data of every SaveableManager is cleared before the login request is sent,
		// whatever its outcome.
		SaveableManager.ClearLocalDataForAllManagers();
		FitnessUser.Instance.Login(username, password, (bool failed, string error) => {
			Toolbar.Instance.CurrentState.IsLoading = false;
			if (failed) {
				Toolbar.Instance.CurrentState.LoadingMessage = "Reconnecting...";
				// Verify Failed is the error text treated as wrong credentials.
				if (error == "Verify Failed") {
					Toolbar.Instance.ShowMessage("Invalid Username/Password. Passwords are case sensitive.", "OK");
				} else {
					Toolbar.Instance.ShowMessage("There was an error creating your account: " + error, "OK");
				}
				// After a failed login, the parameterless Login is called while the Reconnecting
				// message is set.
				FitnessUser.Instance.Login();
			} else {
				// The reboot waits until the user dismisses the success message.
				Toolbar.Instance.ShowMessage("You are now logged in!", "OK").SelectionCallback = (int value) => { UIManager.Reboot(); };
			}
			Toolbar.Instance.CurrentState.IsLoading = false;
		});
	}
	
	/// <summary>
	/// Normalises the email as the other flows do, confirms it in a yes/no dialog, and sends it to
	/// ChangeUsernamePassword with an empty password.
	/// </summary>
	public void ChangeUsername(string newEmail) {
		newEmail = newEmail.Replace(" ", string.Empty).ToLower();
		if (!IsEmailValid(newEmail)) {
			Toolbar.Instance.ShowMessage("Please enter a valid email address.", "OK");
			return;
		}
		Toolbar.Instance.ShowYesNoDialog("Change your email address to " + newEmail + "?", (int value) => {
			if (value == (int)Popup.DesiredButton.Yes) {
				Toolbar.Instance.CurrentState.IsLoading = true;
				Toolbar.Instance.CurrentState.LoadingMessage = "Processing Change...";
				FitnessUser.Instance.ChangeUsernamePassword(newEmail, string.Empty, (bool failed, string error) => {
					Toolbar.Instance.CurrentState.IsLoading = false;
					if (failed) {
						Toolbar.Instance.ShowMessage("Unable to change your email address. Error was " + error, "OK");
					} else {
						//Show Message
						Toolbar.Instance.ShowMessage("Your username has been changed.", "OK");
						Load();
					}
				});
			} else {
				// On No, the field is reset to the stored username, so the rejected edit
				// disappears.
				SetVariableButton emailButton = SetVariableButton.FindVariable("username");
				if (emailButton) {
					emailButton.StringResult( FitnessUser.Instance.Username);
				}
			}
		});
	}
	
	/// <summary>
	/// The new password must be typed again in a popup, and only an exact match is sent, paired
	/// with the current username.
	/// </summary>
	public void ChangePassword(string newPassword) {
		StringPopup passwordCheck = Toolbar.Instance.PushStringPopup("Please verify your password change");
		passwordCheck.TextField.contentType = InputField.ContentType.Password;
		passwordCheck.OnClosedCallback = (string value) => {
			if (value == newPassword) {
				Toolbar.Instance.CurrentState.IsLoading = true;
				Toolbar.Instance.CurrentState.LoadingMessage = "Processing Change...";
				FitnessUser.Instance.ChangeUsernamePassword( FitnessUser.Instance.Username, newPassword, (bool failed, string error) => {
					Toolbar.Instance.CurrentState.IsLoading = false;
					if (failed) {
						Toolbar.Instance.ShowMessage("Unable to change your password. Error was " + error, "OK");
					} else {
						//Show Message
						Toolbar.Instance.ShowMessage("Your password has been changed.", "OK");
					}
				});
			} else {
				Toolbar.Instance.ShowMessage("Passwords do not match. Please try again.", "OK");
			}
		};
	}

	public void Logout() {
		Toolbar.Instance.ShowYesNoDialog("Are you sure you want to logout?", DoLogout);
	}

	/// <summary>
	/// The Pro flags are read before PlayerPrefs.DeleteAll and are written back only in the message
	/// callback, just before the reboot.
	/// </summary>
	void DoLogout(int response) {
		if (response == (int)Popup.DesiredButton.Yes) {
			SaveableManager.ClearLocalDataForAllManagers();

			//Backup Pro Status
			bool hasPro = LocalUser.Instance.HasPro;
			bool hasFastPro = LocalUser.Instance.HasFastingPro;

			// Wipe everything to simulate fresh install
			PlayerPrefs.DeleteAll();

			// Users without Pro get the banner ad shown at once.
			if (!hasPro) {
				BelmelorNative.Instance.AdsShowBanner();
			}

			//Log the user out
			FitnessUser.Instance.Logout();
			
			//Show Message
			Popup message = Toolbar.Instance.ShowMessage("You have been logged out.", "OK");
			message.SelectionCallback = (int value) => {
				LocalUser.Instance.HasPro = hasPro;
				LocalUser.Instance.HasFastingPro = hasFastPro;
				UIManager.Reboot();
			};
		}
	}
	
	public void DeleteAccount() {
		Toolbar.Instance.ShowYesNoDialog("Are you sure you want to permanently delete your account from our servers?", ConfirmDelete);
	}

	/// <summary>
	/// Deleted receives the result, and in both of its branches the app reboots once the message is
	/// dismissed.
	/// </summary>
	void ConfirmDelete(int val) {
		if (val == (int)Popup.DesiredButton.Yes) {
			Toolbar.Instance.CurrentState.IsLoading = true;
			Toolbar.Instance.CurrentState.LoadingMessage = "Deleting Account...";
			FitnessUser.Instance.DeleteAccount( new FitnessUser.TaskCompleteCallback(Deleted));
		}
	}
	
	void Deleted(bool failed, string error) {
		Toolbar.Instance.CurrentState.IsLoading = false;
		// The Toolbar returns to its default state before either message is shown.
		Toolbar.Instance.PopToDefault();
		if (failed) {
			Toolbar.Instance.ShowMessage("Unable to delete account, please use the Contact Support button in the menu.", "OK").SelectionCallback = (int value) => {
				UIManager.Reboot();
			};
		} else {
			Toolbar.Instance.ShowMessage("Your information has been removed from our servers. We're sorry to see you go!", "OK").SelectionCallback = (int value) => {
				UIManager.Reboot();
			};
		}
	}
	
	protected bool IsEmailValid(string email)
	{
		// Accepts a non-empty value that has both @ and ., does not start with @, and whose first
		// . is not the last character; for example "a@b." fails, "@b.c" fails and "a.b@c" passes.
		if (email.Length == 0) return false;
		if (!email.Contains("@") || !email.Contains(".")) return false;
		if (email.IndexOf('@') == 0) return false;
		if (email.IndexOf('.') == email.Length-1) return false;
		return true;
	}

	/// <summary>
	/// Opens a string popup prefilled from the username field. An empty answer does nothing and an
	/// invalid one shows a message. A valid one is written back to the username field before
	/// PasswordReset is requested.
	/// </summary>
	public void ForgotPasswordClicked() {
		StringPopup passwordReset = Toolbar.Instance.Push(Toolbar.Instance.StringPopupPrefab) as StringPopup;
		passwordReset.Message = "Account Email Address";
		(passwordReset.TextField.placeholder as Text).text = "Email Address";
		passwordReset.StartingString = SetVariableButton.FindVariable("username").GetValue();
		passwordReset.TextField.inputType = InputField.InputType.Standard;
		passwordReset.OnClosedCallback = (string value) => {
			if (value == string.Empty) return;
			if (!IsEmailValid(value)) {
				Toolbar.Instance.ShowMessage("Please enter a valid email address.", "OK");
			} else {
				Toolbar.Instance.CurrentState.IsLoading = true;
				Toolbar.Instance.CurrentState.LoadingMessage = "Finding Account...";
				SetVariableButton.FindVariable("username").StringResult(value);
				FitnessUser.Instance.PasswordReset(value, (bool failed, string error) => {
					Toolbar.Instance.CurrentState.IsLoading = false;
					if (failed) {
						Toolbar.Instance.ShowMessage("There is no account associated with that email.", "OK");
					} else {
						Toolbar.Instance.ShowMessage("Thanks! Password reset instructions will be mailed to that address.", "OK");
					}
				});
			}
		};
	}

	public void PrivacyClicked() {
		Application.OpenURL("http://www.fitnessapp.example/privacy");
	}
}
