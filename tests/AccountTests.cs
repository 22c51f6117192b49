/*
 * Drives the app's account screens the way a user would, by sending AppRun text commands ("tap",
 * "type"), and checks each outcome twice: in the dialog the app shows, and on the Parse server
 * through ParseUser directly. OpenAccount and GoToAccount reach each product's account screen.
 * Enter, Row, Answer and Message fill string popups, press dialog buttons and read dialog text,
 * each waiting first for the right screen to be on top. Server-side accounts come either from this
 * device's anonymous user (MakeThisAnAccount) or from a sign-up in a separate data folder, made
 * before the device starts (MakeAccountElsewhere). The reminder test reads the android calls that
 * Kept records.
 */
using System;
using System.IO;
using System.Linq;
using Parse;
using StandIn;
using Xunit;

/// <summary>
/// Accounts and reminders. Each product reaches its account through its own screen: Keto
/// through AccountSetupMenu's popups, Paleo through the AccountHandler rows on that same screen,
/// Fasting and Workout through the account rows in their settings.
/// </summary>
public class AccountTests
{
    /// <summary>
    /// The right password for every account these tests make; the tests also use wrong and new
    /// passwords.
    /// </summary>
    const string Password = "secret1";

    static string NewEmail()
    {
        return "a" + Guid.NewGuid().ToString("N").Substring(0, 12) + "@example.com";
    }

    static string Handler(string product)
    {
        // Gives the class name whose methods the taps call: Keto → AccountSetupMenu, Paleo →
        // AccountHandler, Fasting → FastingAccountHandler, Workout → WorkoutAccountHandler.
        return product == "Keto" ? "AccountSetupMenu" : product == "Paleo" ? "AccountHandler" : product + "AccountHandler";
    }

    /// <summary>A fresh device on the product's account screen, its anonymous user signed in.</summary>
    static void OpenAccount(string product)
    {
        AppRun.StartToMainScreen(product);
        GoToAccount(product);
    }

    /// <summary>From the main screen to the account screen, as the menu buttons go.</summary>
    static void GoToAccount(string product)
    {
        // The menu taps are sent only once the user is verified and one of the four products' main
        // screens is current.
        Assert.True(AppRun.Until(() => FitnessUser.Instance.Verified && (Commands.CurrentScreen is SettingsMenu
            || Commands.CurrentScreen is CalculatorWindow || Commands.CurrentScreen is SelectScreen || Commands.CurrentScreen is WorkoutSelectEditor)));
        // Two taps per product: open the main menu, then its settings or account entry.
        string[] taps = product == "Fasting" ? new[] { "SplashManager.PushMainMenu", "FastingMainMenu.TappedSettings" }
            : product == "Workout" ? new[] { "WorkoutToolbar.PushMainMenu", "WorkoutMainMenu.TappedSettings" }
            : new[] { "Toolbar.PushMainMenu", "MainMenu.AccountSettingsClicked" };
        foreach (string tap in taps)
        {
            // A tap that succeeds returns an empty reply, so a non-empty reply fails here and
            // shows its text.
            Assert.Equal(string.Empty, AppRun.Run("tap " + tap));
        }
        Type screen = product == "Fasting" ? typeof(FastingSettings) : product == "Workout" ? typeof(WorkoutSettings) : typeof(AccountSetupMenu);
        // Fasting and Workout keep their account rows in their own settings screens; Keto and
        // Paleo share AccountSetupMenu.
        Assert.True(AppRun.Until(() => screen.IsInstanceOfType(Commands.CurrentScreen)));
    }

    /// <summary>This device's anonymous user becomes an e-mail account, as if made with A4 earlier.</summary>
    static string MakeThisAnAccount()
    {
        string email = NewEmail();
        // Keeps the same ParseUser object, so its ObjectId stays the same after it becomes an
        // e-mail account (A6 relies on this).
        ParseUser user = ParseUser.CurrentUser;
        user.Username = email;
        user.Email = email;
        user.Password = Password;
        // Blocks until the save finishes, so the account exists on the server before any later
        // log-in.
        user.SaveAsync().Wait();
        return email;
    }

    /// <summary>An e-mail account made on another device, before this test's device starts.</summary>
    static string MakeAccountElsewhere()
    {
        string email = NewEmail();
        // A fresh temp data folder holds this sign-up, away from the folder of the device the test
        // starts next.
        Settings.DataFolder = Path.Combine(Path.GetTempPath(), "app-tests", Guid.NewGuid().ToString("N"));
        new ParseUser { Username = email, Email = email, Password = Password }.SignUpAsync().Wait();
        return email;
    }

    /// <summary>Types into the string popup on top and taps OK.</summary>
    static void Enter(string text)
    {
        // Typing before the popup is on top would miss its text field.
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is StringPopup));
        AppRun.Run("type StringPopup.TextField " + text);
        // Button 1 of a StringPopup is its OK.
        AppRun.Run("tap StringPopup.ButtonPressed 1");
    }

    /// <summary>Taps an account row (1: username, 2: password) and enters its new value.</summary>
    static void Row(string product, int row, string text)
    {
        // Paleo's rows are SetVariableButton and the others' are ChangeVariableButton; for
        // example, Fasting row 2 sends "tap ChangeVariableButton#2.Tapped".
        Assert.Equal(string.Empty, AppRun.Run("tap " + (product == "Paleo" ? "SetVariableButton#" : "ChangeVariableButton#") + row + ".Tapped"));
        Enter(text);
    }

    /// <summary>The message of the dialog on top, once one is up.</summary>
    static string Message()
    {
        // StringPopup is itself a Popup, so it is excluded; otherwise the wait would end on an
        // input popup.
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is Popup popup && !(popup is StringPopup)));
        return ((Popup)Commands.CurrentScreen).Message;
    }

    static void Answer(int button)
    {
        // Waits for a dialog before pressing its numbered button.
        Message();
        AppRun.Run("tap Popup.ButtonPressed " + button);
    }

    [Theory]
    [InlineData("Keto")]
    [InlineData("Paleo")]
    [InlineData("Fasting")]
    [InlineData("Workout")]
    public void A4_CreateAccount(string product)
    {
        OpenAccount(product);
        string email = NewEmail();
        if (product == "Keto")
        {
            // A log-in given up at a short password leaves Create Account making an account.
            AppRun.Run("tap AccountSetupMenu.Login");
            Enter(email);
            Enter("abc");
            Answer(1);
            AppRun.Run("tap AccountSetupMenu.CreateAccount");
            Enter(email);
            Enter(Password);
            // Button 2 confirms the creation.
            Answer(2);
            Assert.StartsWith("Account Created!", Message());
        }
        else
        {
            Row(product, 1, email);
            Row(product, 2, Password);
            AppRun.Run("tap " + Handler(product) + ".CreateAccount");
            // A second string popup asks for the password again.
            Enter(Password);
            Assert.Equal("Your account was created successfully!", Message());
        }
        Assert.Equal(email, ParseUser.CurrentUser.Username);
        // A separate log-in shows that the account exists on the server, not just on the device.
        Assert.Equal(email, ParseUser.LogInAsync(email, Password).Result.Email);
    }

    [Fact]
    public void A4_TakenEmailIsReported()
    {
        // Made before OpenAccount, so the e-mail belongs to another device's account.
        string taken = MakeAccountElsewhere();
        OpenAccount("Keto");
        AppRun.Run("tap AccountSetupMenu.CreateAccount");
        Enter(taken);
        Enter(Password);
        Answer(2);
        Assert.Equal("Unable to create your account. Try logging in with the email address " + taken, Message());
        AppRun.Run("tap Popup.ButtonPressed 1");

        // After a restart the device still has only its own account, not the other person's e-mail.
        AppRun.Restart("Keto");
        GoToAccount("Keto");
        // Texts gives the strings the screen shows; the taken e-mail must not appear among them.
        Assert.DoesNotContain(taken, Commands.Texts(Commands.CurrentScreen));
        Assert.False(FitnessUser.Instance.HasAccount);
    }

    [Theory]
    [InlineData("Keto")]
    [InlineData("Paleo")]
    [InlineData("Fasting")]
    [InlineData("Workout")]
    public void A5_LogInWithAWrongThenTheRightPassword(string product)
    {
        // The account's day log, made on its first device.
        AppRun.StartToMainScreen("Keto");
        // Waits until the day log has a server id, so it is stored on the server before the user
        // becomes an account.
        Assert.True(AppRun.Until(() => LocalUser.Instance.CurrentLog != null && LocalUser.Instance.CurrentLog.StoredServerID != string.Empty));
        string email = MakeThisAnAccount();
        string dayLog = LocalUser.Instance.CurrentLog.StoredServerID;

        OpenAccount(product);
        // The anonymous user of the second device; a failed log-in must leave it signed in.
        string anonymous = ParseUser.CurrentUser.ObjectId;
        if (product == "Keto")
        {
            AppRun.Run("tap AccountSetupMenu.Login");
            Enter(email);
            Enter("wrong-password");
            // After a wrong password Keto reopens the string popup with an error, and the right
            // password goes into that same popup.
            Assert.True(AppRun.Until(() => Commands.CurrentScreen is StringPopup popup && popup.Message == "Invalid Username or password for " + email));
            Enter(Password);
        }
        else
        {
            Row(product, 1, email);
            Row(product, 2, "wrong-password");
            AppRun.Run("tap " + Handler(product) + ".LoginToAccount");
            Assert.Equal("Invalid Username/Password. Passwords are case sensitive.", Message());
            AppRun.Run("tap Popup.ButtonPressed 1");
            Assert.Equal(anonymous, ParseUser.CurrentUser.ObjectId);
            Row(product, 2, Password);
            AppRun.Run("tap " + Handler(product) + ".LoginToAccount");
        }
        Assert.Equal("You are now logged in!", Message());
        AppRun.Run("tap Popup.ButtonPressed 1");

        // The app starts again on the account: this device's data gives way to the account's.
        Assert.True(AppRun.Until(() => LocalUser.Instance != null && LocalUser.Instance.CurrentLog != null && Commands.CurrentScreen != null && Commands.CurrentScreen.GetType() != typeof(UIState)));
        Assert.Equal(email, ParseUser.CurrentUser.Username);
        // The account's day log from the first device replaces this device's own log, both in
        // memory and in data/DayLog/1.json.
        Assert.Equal(dayLog, LocalUser.Instance.CurrentLog.StoredServerID);
        Assert.Contains(dayLog, File.ReadAllText(Path.Combine(AppRun.DataFolder, "data", "DayLog", "1.json")));
    }

    [Theory]
    [InlineData("Keto")]
    [InlineData("Paleo")]
    [InlineData("Fasting")]
    [InlineData("Workout")]
    public void A6_LogOut(string product)
    {
        OpenAccount(product);
        // Taken before MakeThisAnAccount; the object id does not change there, so it identifies
        // the account that is logged out.
        string account = ParseUser.CurrentUser.ObjectId;
        MakeThisAnAccount();
        AppRun.Run("tap " + Handler(product) + ".Logout");
        // Button 2 confirms the log-out.
        Answer(2);
        // The products word the confirmation differently, so either message is accepted.
        Assert.Contains(Message(), new[] { "You have been logged out.", "Logged out." });
        AppRun.Run("tap Popup.ButtonPressed 1");

        // A new anonymous account takes over after the restart.
        Assert.True(AppRun.Until(() => FitnessUser.Instance != null && FitnessUser.Instance.Verified && Commands.CurrentScreen != null && Commands.CurrentScreen.GetType() != typeof(UIState)));
        Assert.NotEqual(account, ParseUser.CurrentUser.ObjectId);
        Assert.False(FitnessUser.Instance.LoggedIntoAccount);
    }

    [Theory]
    [InlineData("Keto")]
    [InlineData("Paleo")]
    [InlineData("Fasting")]
    [InlineData("Workout")]
    public void A7_ChangeEmailAfterARestart(string product)
    {
        OpenAccount(product);
        MakeThisAnAccount();
        // The restart makes the change run on an account that the app loads at start.
        AppRun.Restart(product);
        GoToAccount(product);
        string email = NewEmail();
        if (product == "Keto")
        {
            AppRun.Run("tap AccountSetupMenu.ChangeUsername");
            Enter(email);
            Assert.Equal("Your username has been changed to " + email, Message());
        }
        else
        {
            Row(product, 1, email);
            Answer(2);
            Assert.Equal("Your username has been changed.", Message());
        }
        Assert.True(ParseUser.CurrentUser.IsAuthenticated);
        // Read back from the server, since the device's own copy would show the new name even if
        // the save had failed.
        Assert.Equal(email, ParseUser.Query.GetAsync(ParseUser.CurrentUser.ObjectId).Result.Username);
    }

    [Theory]
    [InlineData("Keto")]
    [InlineData("Paleo")]
    [InlineData("Fasting")]
    [InlineData("Workout")]
    public void A8_ChangePassword(string product)
    {
        OpenAccount(product);
        string email = MakeThisAnAccount();
        if (product == "Keto")
        {
            AppRun.Run("tap AccountSetupMenu.ChangePassword");
            Enter("new-secret");
            Assert.Equal("Your password has been updated.", Message());
        }
        else
        {
            Row(product, 2, "new-secret");
            // The new password is entered a second time in a following popup.
            Enter("new-secret");
            Assert.Equal("Your password has been changed.", Message());
        }
        // Logging in with the new password proves the server has it.
        Assert.Equal(email, ParseUser.LogInAsync(email, "new-secret").Result.Username);
    }

    [Theory]
    [InlineData("Keto")]
    [InlineData("Paleo")]
    [InlineData("Fasting")]
    [InlineData("Workout")]
    public void A9_PasswordResetMail(string product)
    {
        string email = MakeAccountElsewhere();
        OpenAccount(product);
        AppRun.Run("tap " + Handler(product) + ".ForgotPasswordClicked");
        // An address with no account comes first, to check its message.
        Enter("nobody-" + email);
        Assert.Equal("There is no account associated with that email.", Message());
        AppRun.Run("tap Popup.ButtonPressed 1");

        AppRun.Run("tap " + Handler(product) + ".ForgotPasswordClicked");
        Enter(email);
        Assert.Equal("Thanks! Password reset instructions will be mailed to that address.", Message());
        // The server's mail stand-in keeps the mail as a file (README: APP_MAIL_DIR), here when this
        // checkout's server/start started the server.
        string mails = Environment.GetEnvironmentVariable("APP_MAIL_DIR") ?? Path.Combine(Settings.ResourcesFolder, "..", "..", "server", "data", "mail");
        // The mail check runs only where the mail folder exists.
        if (Directory.Exists(mails))
        {
            // The mail is found by its JSON "to" field naming the account's e-mail.
            Assert.True(AppRun.Until(() => Directory.GetFiles(mails).Any(f => File.ReadAllText(f).Contains("\"to\": \"" + email + "\"")), 5), "no mail to " + email + " in " + mails);
        }
    }

    [Theory]
    [InlineData("Keto")]
    [InlineData("Paleo")]
    [InlineData("Fasting")]
    [InlineData("Workout")]
    public void A10_DeleteAccount(string product)
    {
        OpenAccount(product);
        string email = MakeThisAnAccount();
        AppRun.Run("tap " + Handler(product) + ".DeleteAccount");
        Answer(2);
        Assert.Equal("Your information has been removed from our servers. We're sorry to see you go!", Message());
        // Once the account is deleted, logging in with it throws.
        Assert.ThrowsAny<Exception>(() => ParseUser.LogInAsync(email, Password).Wait());
    }

    [Fact]
    public void A21_MealReminders()
    {
        // The first start schedules nothing; the next one schedules the day's reminders.
        AppRun.StartToMainScreen("Keto");
        Assert.True(AppRun.Until(() => Commands.CurrentScreen is SettingsMenu));
        // Kept.Of("android") lists the recorded android calls; the first start must schedule no
        // notifications.
        Assert.DoesNotContain(Kept.Of("android"), call => call.Contains("SetNotification"));
        // Restart returns once six SetNotification calls are recorded.
        AppRun.Restart("Keto", () => Kept.Of("android").Count(call => call.Contains("SetNotification")) == 6);

        string[] calls = Kept.Of("android").Where(call => call.Contains("SetNotification")).ToArray();
        string breakfast = calls.Single(call => call.Contains("Start your day right and remember to track what you eat!"));
        // Milliseconds until 10:00 tomorrow; at 15:00 today this is 19 h = 68,400,000.
        double due = (DateTime.Today.AddDays(1).AddHours(10) - DateTime.Now).TotalMilliseconds;
        // The second comma-separated field is the delay. The window allows 1 s early and 60 s
        // late, because the delay was computed when scheduled, before this line ran.
        Assert.InRange(double.Parse(breakfast.Split(", ")[1]), due - 1000, due + 60000);
        foreach (string reminder in new[] { "lunchtime reminder", "Did you have any snacks today?", "We miss you!", "Haven't seen you in a week!" })
        {
            Assert.Contains(calls, call => call.Contains(reminder));
        }

        // Seen today: the next start's dinner reminder asks about today's food.
        AppRun.Restart("Keto", () => Kept.Of("android").Count(call => call.Contains("SetNotification")) == 6);
        // The dinner reminder's wording changes once the user has been seen today.
        Assert.Contains(Kept.Of("android"), call => call.Contains("Did you enter all of your food today?"));
    }
}
