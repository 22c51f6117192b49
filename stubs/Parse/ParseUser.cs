// Stand-in for Parse.ParseUser of the Parse .NET/Unity SDK: sign-up, log-in and log-out on
// parse-server. The current user and its session token are kept across runs, as the SDK does, in
// parse-user.json in StandIn.Settings.DataFolder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Parse
{
    public class ParseUser : ParseObject
    {
        static ParseUser s_current;
        static string s_currentFolder;

        string m_password;

        public ParseUser() : base("_User")
        {
        }

        internal string SessionToken { get; set; }

        /// <summary>The logged-in user, read from the data folder on first use (and again when the folder changes).</summary>
        public static ParseUser CurrentUser
        {
            get
            {
                if (s_currentFolder != StandIn.Settings.DataFolder)
                {
                    s_currentFolder = StandIn.Settings.DataFolder;
                    s_current = null;
                    if (File.Exists(FilePath))
                    {
                        s_current = new ParseUser();
                        s_current.Apply((Dictionary<string, object>)ParseRest.Decode(JsonDocument.Parse(File.ReadAllText(FilePath)).RootElement), true);
                    }
                }
                return s_current;
            }
            private set
            {
                s_current = value;
                s_currentFolder = StandIn.Settings.DataFolder;
                if (value == null && File.Exists(FilePath))
                    File.Delete(FilePath);
                else
                    value.WriteFile();
            }
        }

        internal static string CurrentSessionToken
        {
            get { return CurrentUser?.SessionToken; }
        }

        static string FilePath
        {
            get { return System.IO.Path.Combine(StandIn.Settings.DataFolder, "parse-user.json"); }
        }

        void WriteFile()
        {
            JsonObject json = ToJson();
            json["sessionToken"] = SessionToken;
            Directory.CreateDirectory(StandIn.Settings.DataFolder);
            File.WriteAllText(FilePath, json.ToJsonString());
        }

        public static ParseQuery<ParseUser> Query
        {
            get { return new ParseQuery<ParseUser>("_User"); }
        }

        public string Username
        {
            get { return ContainsKey("username") ? this["username"] as string : null; }
            set { this["username"] = value; }
        }

        public string Password
        {
            set
            {
                m_password = value;
                m_changes["password"] = SetOp;
            }
        }

        public string Email
        {
            get { return ContainsKey("email") ? this["email"] as string : null; }
            set { this["email"] = value; }
        }

        public bool IsAuthenticated
        {
            get { return SessionToken != null && CurrentUser != null && CurrentUser.ObjectId == ObjectId; }
        }

        internal override string Path
        {
            get { return "/users" + (string.IsNullOrEmpty(ObjectId) ? string.Empty : "/" + ObjectId); }
        }

        internal override JsonNode EncodeChange(string key)
        {
            return key == "password" ? JsonValue.Create(m_password) : base.EncodeChange(key);
        }

        internal override void Fetch()
        {
            if (this != CurrentUser)
            {
                base.Fetch();
                return;
            }
            // The current user is read through its session, so an invalid session answers 209.
            Apply((Dictionary<string, object>)ParseRest.Call("GET", "/users/me", null), true);
            Saved();
        }

        internal override void Saved()
        {
            m_password = null;
            if (this == s_current)
                WriteFile();
        }

        /// <summary>POST /users: the new user becomes the current user.</summary>
        public Task SignUpAsync()
        {
            return ParseRest.Run(() =>
            {
                Save();
                CurrentUser = this;
            });
        }

        public static Task<ParseUser> LogInAsync(string username, string password)
        {
            return ParseRest.Run(() =>
            {
                JsonObject body = new JsonObject { ["username"] = username, ["password"] = password };
                ParseUser user = new ParseUser();
                user.Apply((Dictionary<string, object>)ParseRest.Call("POST", "/login", body, false), true);
                CurrentUser = user;
                return user;
            });
        }

        /// <summary>Ends the session on the server; the current user is forgotten even if that fails.</summary>
        public static Task LogOutAsync()
        {
            if (CurrentUser == null)
                return Task.CompletedTask;
            try
            {
                // The logout request is sent before LogOutAsync returns, and the task it returns
                // has already completed, whereas the SDK's LogOutAsync does its work inside the
                // task it hands back.
                ParseRest.Call("POST", "/logout", null);
            }
            catch (ParseException)
            {
            }
            CurrentUser = null;
            return Task.CompletedTask;
        }

        /// <summary>parse-server sessions are revocable already.</summary>
        public static Task EnableRevocableSessionAsync()
        {
            return Task.CompletedTask;
        }

        public static Task RequestPasswordResetAsync(string email)
        {
            return ParseRest.Run(() => ParseRest.Call("POST", "/requestPasswordReset", new JsonObject { ["email"] = email }, false));
        }
    }
}
