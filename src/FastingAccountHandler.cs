/*
 * Drives an account settings screen. Two ChangeVariableButton entries, found by the names
 * "username" and "password", hold the typed email and password, and the public methods create, log
 * into, change, reset, log out of or delete an account through FitnessUser. Load fills those
 * buttons from the current login state, hooks their change events once and switches between the
 * no-account and has-account panels. Server calls set the current state's loading overlay first,
 * clear it in the callback, and report the result through SplashManager messages. Logout, deletion
 * and a successful login end in UIManager.Reboot once the message is dismissed, and yes/no dialogs
 * are acted on only for an answer of 2.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FastingAccountHandler : MonoBehaviour
{
    public CanvasGroup NoAccountPanel;
    public CanvasGroup HasAccountPanel;

    ChangeVariableButton usernameHandlerTarget;
    ChangeVariableButton passHandlerTarget;

    /// <summary>
    /// Load runs automatically only when the product name is "Fasting"; otherwise it has to be
    /// called from outside.
    /// </summary>
    void Start()
    {
        if (Application.productName == "Fasting")
        {
            Load();
        }
    }

    /// <summary>
    /// Also called after account creation and after a username change to refresh the displayed
    /// values.
    /// </summary>
    public void Load()
    {
        ChangeVariableButton usernameButton = ChangeVariableButton.FindVariable("username");

        if (usernameButton)
        {
            usernameButton.StringResult(FitnessUser.Instance.LoggedIntoAccount ? FitnessUser.Instance.ActiveUsername : "No Account");
            // The handler is attached once per button, so calling Load again after create or change
            // does not attach duplicates.
            if (usernameHandlerTarget != usernameButton)
            {
                usernameHandlerTarget = usernameButton;
                // Editing the username refreshes the panels and, when logged in with a value that
                // differs from ActiveUsername, goes through the confirmation in ChangeUsername.
                usernameButton.OnValueChanged += (a, b) =>
                {
                    UpdateButtons();
                    if (FitnessUser.Instance.LoggedIntoAccount && FitnessUser.Instance.ActiveUsername != usernameButton.GetValue())
                        ChangeUsername(usernameButton.GetValue());
                };
            }
        }

        ChangeVariableButton passButton = ChangeVariableButton.FindVariable("password");

        if (passButton)
        {
            // A logged-in password is shown as six bullet characters, and the handler below and
            // the create and login checks treat that exact string as no new password.
            passButton.StringResult(FitnessUser.Instance.LoggedIntoAccount ? "••••••" : string.Empty);
            if (passHandlerTarget != passButton)
            {
                passHandlerTarget = passButton;
                passButton.OnValueChanged += (a, b) =>
                {
                    UpdateButtons();

                    if (FitnessUser.Instance.LoggedIntoAccount)
                    {
                        string newPass = passButton.GetValue();

                        if (newPass != "••••••")
                        {
                            // A new password shorter than 6 characters is refused with a message
                            // and nothing is sent.
                            if (newPass.Length >= 6)
                            {
                                ChangePassword(newPass);
                            }
                            else
                                SplashManager.Instance.ShowMessage("Your password must be at least 6 characters");
                        }
                    }
                };
            }
        }

        UpdateButtons();
    }

    void UpdateButtons()
    {
        // Returns early when FitnessUser has no instance yet.
        if (FitnessUser.Instance == null)
            return;

        if (FitnessUser.Instance.LoggedIntoAccount)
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

    /// <summary>
    /// Removes spaces from the email and lowercases it, checks the email and the password, then
    /// asks for the password again before calling ChangeUsernamePassword.
    /// </summary>
    public void CreateAccount()
    {
        string username = string.Empty;
        string password = string.Empty;

        ChangeVariableButton ub = ChangeVariableButton.FindVariable("username");

        if (ub)
        {
            username = ub.GetValue().Replace(" ", string.Empty).ToLower();

            if (!IsEmailValid(username))
            {
                SplashManager.Instance.ShowMessage("Please enter a valid email address first.");
                return;
            }
            else
            {
                Debug.LogError(username + " is a valid email.");
            }
        }

        ChangeVariableButton bub = ChangeVariableButton.FindVariable("password");

        if (bub)
        {
            password = bub.GetValue();

            // The bullet placeholder counts as no password, so the user must type a real one of 6
            // or more characters.
            if (password == "••••••" || password.Length < 6)
            {
                SplashManager.Instance.ShowMessage("Passwords must be 6 characters or more.");
                return;
            }
            else
            {
                if (password == string.Empty)
                {
                    SplashManager.Instance.ShowMessage("Please create a password first.");
                    return;
                }
            }
        }

        // The verification popup's callback does the work, so this method returns before anything
        // is sent.
        StringPopup asdasd = SplashManager.Instance.PushStringPopup("Please verify your password:");
        asdasd.TextField.contentType = InputField.ContentType.Password;
        asdasd.OnClosedCallback = (value) =>
        {
            SplashManager.Instance.CurrentState.IsLoading = true;
            SplashManager.Instance.CurrentState.LoadingMessage = "Creating your account..";

            if (value == password)
            {
                FitnessUser.Instance.ChangeUsernamePassword(username, password, (failed, error) =>
                {
                    SplashManager.Instance.CurrentState.IsLoading = false;

                    if (failed)
                    {
                        // The error text "Faulted" is reported as an existing account with that
                        // email.
                        if (error == "Faulted")
                        {
                            SplashManager.Instance.ShowMessage("An account already exists with that email. Please try logging in.");
                        }
                        else
                        {
                            SplashManager.Instance.ShowMessage("There was an error creating your account: " + error);
                        }
                    }
                    else
                    {
                        SplashManager.Instance.ShowMessage("Your account was created successfully!");

                        Load();
                    }
                });
            }
            else
            {
                SplashManager.Instance.CurrentState.IsLoading = false;
                SplashManager.Instance.ShowMessage("Your passwords do not match, passwords are case sensitive.");
            }
        };
    }

    public void LoginToAccount()
    {
        string username = string.Empty;
        string password = string.Empty;

        ChangeVariableButton ub = ChangeVariableButton.FindVariable("username");

        if (ub)
        {
            username = ub.GetValue();
            username = username.Replace(" ", string.Empty).ToLower();

            if (!IsEmailValid(username))
            {
                SplashManager.Instance.ShowMessage("Please enter your email address and a password first.");
                return;
            }
        }

        ChangeVariableButton bub = ChangeVariableButton.FindVariable("password");

        if (bub)
        {
            password = bub.GetValue();

            if (password == "••••••" || password.Length < 6)
            {
                SplashManager.Instance.ShowMessage("Passwords must be 6 characters or more.");
                return;
            }
            else
            {
                if (password == string.Empty)
                {
                    SplashManager.Instance.ShowMessage("Please enter your password first.");
                    return;
                }
            }
        }

        // Local data for all managers is cleared and the current user logged out before the
        // attempt, whether or not the login then succeeds.
        SaveableManager.ClearLocalDataForAllManagers();
        FitnessUser.Instance.SimpleLogout();

        SplashManager.Instance.CurrentState.IsLoading = true;
        SplashManager.Instance.CurrentState.LoadingMessage = "Logging you in...";
        FitnessUser.Instance.Login(username, password, (failed, error) =>
        {
            SplashManager.Instance.CurrentState.IsLoading = false;

            if (failed)
            {
                SplashManager.Instance.CurrentState.LoadingMessage = "Reconnecting...";
                // "Verify Failed" is reported as a bad username or password; every failure then
                // calls the parameterless Login to reconnect, under the "Reconnecting..." message.
                if (error == "Verify Failed")
                {
                    SplashManager.Instance.ShowMessage("Invalid Username/Password. Passwords are case sensitive.");
                }
                else
                {
                    SplashManager.Instance.ShowMessage("There was an error creating your account: " + error);
                }
                FitnessUser.Instance.Login();
            }
            else
            {
                // On success, the app reboots when the message is dismissed.
                SplashManager.Instance.ShowMessage("You are now logged in!").SelectionCallback = (value) =>
                {
                    UIManager.Reboot();
                };
            }

            SplashManager.Instance.CurrentState.IsLoading = false;
        });
    }

    /// <summary>
    /// Uses the same normalization and check as account creation, and sends the change only after a
    /// yes, passing an empty password with the new email.
    /// </summary>
    public void ChangeUsername(string newEmail)
    {
        newEmail = newEmail.Replace(" ", string.Empty).ToLower();

        if (!IsEmailValid(newEmail))
        {
            SplashManager.Instance.ShowMessage("Please enter a valid email address.");
            return;
        }

        SplashManager.Instance.ShowYesNoDialog("Change your email address to " + newEmail + "?", (value) =>
        {
            if (value == 2)
            {
                SplashManager.Instance.CurrentState.IsLoading = true;
                SplashManager.Instance.CurrentState.LoadingMessage = "Processing Change...";

                FitnessUser.Instance.ChangeUsernamePassword(newEmail, string.Empty, (failed, error) =>
                {
                    SplashManager.Instance.CurrentState.IsLoading = false;

                    if (failed)
                    {
                        SplashManager.Instance.ShowMessage("Unable to change your email address. Error was " + error);
                    }
                    else
                    {
                        SplashManager.Instance.ShowMessage("Your username has been changed.");
                        Load();
                    }
                });
            }
            else
            {
                // Any answer other than yes puts the stored Username back into the button.
                ChangeVariableButton ub = ChangeVariableButton.FindVariable("username");

                if (ub)
                {
                    ub.StringResult(FitnessUser.Instance.Username);
                }
            }
        });
    }

    /// <summary>
    /// The value from the password button is compared with a second entry in a password popup; only
    /// a match sends the change, which keeps the current Username.
    /// </summary>
    public void ChangePassword(string newPassword)
    {
        StringPopup asdasd = SplashManager.Instance.PushStringPopup("Please verify your password change");
        asdasd.TextField.contentType = InputField.ContentType.Password;
        asdasd.OnClosedCallback = (value) =>
        {
            if (value == newPassword)
            {
                SplashManager.Instance.CurrentState.IsLoading = true;
                SplashManager.Instance.CurrentState.LoadingMessage = "Processing Change...";

                FitnessUser.Instance.ChangeUsernamePassword(FitnessUser.Instance.Username, newPassword, (failed, error) =>
                {
                    SplashManager.Instance.CurrentState.IsLoading = false;

                    if (failed)
                    {
                        SplashManager.Instance.ShowMessage("Unable to change your password. Error was " + error);
                    }
                    else
                    {
                        SplashManager.Instance.ShowMessage("Your password has been changed.");
                    }
                });
            }
            else
            {
                SplashManager.Instance.ShowMessage("Passwords do not match. Please try again.");
            }
        };
    }

    public void Logout()
    {
        SplashManager.Instance.ShowYesNoDialog("Are you sure you want to logout?", DoLogout);
    }

    void DoLogout(int response)
    {
        // Only a response of 2 logs out; local data is cleared first, and the banner ad is shown
        // again for users without Pro.
        if (response == 2)
        {
            SaveableManager.ClearLocalDataForAllManagers();

            bool hasPro_ = LocalUser.Instance.HasFastingPro;

            if (hasPro_)
            {
            }
            else if (!hasPro_)
            {
                BelmelorNative.Instance.AdsShowBanner();
            }

            FitnessUser.Instance.Logout();
            Popup newPopup = SplashManager.Instance.ShowMessage("Logged out.");
            newPopup.SelectionCallback = (value) =>
            {
                UIManager.Reboot();
            };
        }
    }

    public void DeleteAccount()
    {
        SplashManager.Instance.ShowYesNoDialog("Are you sure you want to permanently delete your account from our servers?", ConfirmDelete);
    }

    void ConfirmDelete(int val)
    {
        if (val == 2)
        {
            SplashManager.Instance.CurrentState.IsLoading = true;
            SplashManager.Instance.CurrentState.LoadingMessage = "Deleting Account...";
            FitnessUser.Instance.DeleteAccount(Deleted);
        }
    }

    /// <summary>
    /// On success and on failure alike, the screen stack returns to its default and the app reboots
    /// after the message.
    /// </summary>
    void Deleted(bool failed, string error)
    {
        SplashManager.Instance.CurrentState.IsLoading = false;
        SplashManager.Instance.PopToDefault();

        if (failed)
        {
            SplashManager.Instance.ShowMessage("Unable to delete account, please use the Contact Support button in the menu.").SelectionCallback = (value) =>
            {
                UIManager.Reboot();
            };
        }
        else
        {
            SplashManager.Instance.ShowMessage("Your information has been removed from our servers. We're sorry to see you go!").SelectionCallback = (value) =>
            {
                UIManager.Reboot();
            };
        }
    }

    protected bool IsEmailValid(string email)
    {
        if (email.Length == 0)
            return false;

        if (!email.Contains("@") || !email.Contains("."))
            return false;

        if (email.IndexOf('@') == 0)
            return false;

        if (email.IndexOf('.') == email.Length - 1)
            return false;

        return true;
    }

    /// <summary>
    /// Prefills the popup from the username button. An empty entry closes it silently, and a valid
    /// one is written back to the username button before the reset request is sent.
    /// </summary>
    public void ForgotPasswordClicked()
    {
        StringPopup popup = (StringPopup)SplashManager.Instance.Push(SplashManager.Instance.StringPopupPrefab);
        popup.Message = "Account Email Address";
        (popup.TextField.placeholder as Text).text = "Email Address";
        popup.StartingString = ChangeVariableButton.FindVariable("username").GetValue();
        popup.TextField.inputType = InputField.InputType.Standard;

        popup.OnClosedCallback = (value) =>
        {
            if (value == string.Empty)
                return;

            if (!IsEmailValid(value))
            {
                SplashManager.Instance.ShowMessage("Please enter a valid email address.");
                return;
            }

            SplashManager.Instance.CurrentState.IsLoading = true;
            SplashManager.Instance.CurrentState.LoadingMessage = "Finding Account...";

            ChangeVariableButton.FindVariable("username").StringResult(value);

            FitnessUser.Instance.PasswordReset(value, (failed, error) =>
            {
                SplashManager.Instance.CurrentState.IsLoading = false;

                if (failed)
                {
                    SplashManager.Instance.ShowMessage("There is no account associated with that email.");
                }
                else
                {
                    SplashManager.Instance.ShowMessage("Thanks! Password reset instructions will be mailed to that address.");
                }
            });
        };
    }

    public void PrivacyClicked()
    {
        Application.OpenURL("http://www.fastingtracker.example/privacy");
    }
}
