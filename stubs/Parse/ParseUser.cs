// Stand-in for the Parse SDK (Parse.Unity, namespace Parse): ParseUser, the account. The signed-in
// user (CurrentUser) is the device's: it is kept in a file in Application.persistentDataPath, so it
// survives a restart, and LogOutAsync removes it. Accounts themselves live on the server stand-in.
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Parse.Server;
using UnityEngine;

namespace Parse
{
    /// <summary>
    /// The signed-in user is cached in memory under a static lock and reread from its file whenever
    /// Application.persistentDataPath differs from the path it was last loaded from; an engine
    /// reset empties the cache so the next read reloads it, and a file that fails to parse gives no
    /// current user. Sign-up, log-in and log-out replace the current user and rewrite or delete the
    /// file, while saves, fetches and cloud answers rewrite it only if that object is still the
    /// current user. The password is cleared once it goes into a save body or after a sign-up
    /// succeeds.
    /// </summary>
    public class ParseUser : ParseObject
    {
        private const string CurrentUserFileName = "ParseCurrentUser.json";

        private static readonly object currentMutex = new object();
        private static ParseUser currentUser;
        private static string currentUserLoadedFrom;

        private string password;

        static ParseUser()
        {
            Engine.ResetHook += () =>
            {
                lock (currentMutex)
                {
                    currentUser = null;
                    currentUserLoadedFrom = null;
                }
            };
        }

        public ParseUser() : base("_User")
        {
        }

        public string Username
        {
            get { string name; TryGetValue("username", out name); return name; }
            set { this["username"] = value; }
        }

        public string Email
        {
            get { string email; TryGetValue("email", out email); return email; }
            set { this["email"] = value; }
        }

        public string Password
        {
            set { lock (mutex) password = value; }
        }

        public string SessionToken { get; private set; }

        public bool IsAuthenticated
        {
            get
            {
                ParseUser current = CurrentUser;
                return SessionToken != null && current != null && current.ObjectId == ObjectId;
            }
        }

        public static ParseUser CurrentUser
        {
            get
            {
                lock (currentMutex)
                {
                    LoadCurrentUser();
                    return currentUser;
                }
            }
        }

        internal static string CurrentSessionToken
        {
            get
            {
                ParseUser user = CurrentUser;
                return user == null ? null : user.SessionToken;
            }
        }

        public Task SignUpAsync()
        {
            return ParseClient.Run(token =>
            {
                JObject body;
                lock (mutex)
                {
                    if (string.IsNullOrEmpty(Username))
                        throw new InvalidOperationException("Cannot sign up user with an empty name.");
                    if (string.IsNullOrEmpty(password))
                        throw new InvalidOperationException("Cannot sign up user with an empty password.");
                    if (ObjectId != null)
                        throw new InvalidOperationException("Cannot sign up a user that already exists.");
                    body = EncodePendingOperations();
                    body["password"] = password;
                }
                JObject answer = LocalServer.SignUp(body);
                ClearOperations();
                lock (mutex)
                    password = null;
                MergeFromServer(answer);
                SetCurrentUser(this);
            });
        }

        public static Task<ParseUser> LogInAsync(string username, string password)
        {
            return ParseClient.Run(token =>
            {
                var user = (ParseUser)ParseCodec.Decode(LocalServer.LogIn(username, password));
                SetCurrentUser(user);
                return user;
            });
        }

        public static Task LogOutAsync()
        {
            string sessionToken = CurrentSessionToken;
            SetCurrentUser(null);
            return ParseClient.Run(token =>
            {
                if (sessionToken != null)
                    LocalServer.LogOut(sessionToken);
            });
        }

        public static Task RequestPasswordResetAsync(string email)
        {
            return ParseClient.Run(token => LocalServer.RequestPasswordReset(email));
        }

        public static Task EnableRevocableSessionAsync()
        {
            // Every session of the server stand-in is already revocable.
            return ParseClient.Run(token => { });
        }

        internal override void AddToSaveBody(JObject body)
        {
            lock (mutex)
            {
                if (password != null)
                {
                    body["password"] = password;
                    password = null;
                }
            }
        }

        internal override void OnSaved()
        {
            SaveIfCurrent(this);
        }

        internal override void OnFetched()
        {
            SaveIfCurrent(this);
        }

        internal override bool MergeSpecialKey(string key, JToken value)
        {
            if (key == "sessionToken")
            {
                SessionToken = (string)value;
                return true;
            }
            return key == "password";
        }

        internal override void AddSpecialKeys(JObject o)
        {
            if (SessionToken != null)
                o["sessionToken"] = SessionToken;
        }

        /// <summary>
        /// A user the server returned (a cloud function's answer) for the signed-in account
        /// refreshes the signed-in user, so the session keeps the account's current name and fields.
        /// </summary>
        internal static void RefreshCurrentFrom(ParseUser user)
        {
            ParseUser current = CurrentUser;
            if (current == null || user == null || current == user || current.ObjectId != user.ObjectId)
                return;
            current.MergeFromServer(user.ToDiskJson());
            SaveIfCurrent(current);
        }

        private static string CurrentUserPath
        {
            get
            {
                string folder = Application.persistentDataPath;
                return string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, CurrentUserFileName);
            }
        }

        private static void LoadCurrentUser()
        {
            string path = CurrentUserPath;
            if (currentUserLoadedFrom != null && currentUserLoadedFrom == (path ?? string.Empty))
                return;
            currentUserLoadedFrom = path ?? string.Empty;
            currentUser = null;
            if (path != null && File.Exists(path))
            {
                try
                {
                    currentUser = ParseCodec.Decode(JObject.Parse(File.ReadAllText(path))) as ParseUser;
                }
                catch (Exception)
                {
                    currentUser = null;
                }
            }
        }

        private static void SetCurrentUser(ParseUser user)
        {
            lock (currentMutex)
            {
                LoadCurrentUser();
                currentUser = user;
                WriteCurrentUser();
            }
        }

        private static void SaveIfCurrent(ParseUser user)
        {
            lock (currentMutex)
            {
                LoadCurrentUser();
                if (currentUser == user)
                    WriteCurrentUser();
            }
        }

        private static void WriteCurrentUser()
        {
            string path = CurrentUserPath;
            if (path == null)
                return;
            if (currentUser == null)
            {
                if (File.Exists(path))
                    File.Delete(path);
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, currentUser.ToDiskJson().ToString());
        }
    }
}
