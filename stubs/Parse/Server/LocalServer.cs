// Stand-in for the game's Parse server (parse-server with the game's cloud code), run in-process.
// Users, sessions, objects by class and id, and each player's server-side game state are kept in
// one JSON file (store.json) in the server's folder: LocalServer.Folder if a test sets it, else
// the GAME_SERVER_DIR environment variable, else ~/.idlecity/server. The server's own content
// (offers, prices, letters, league and referral rewards, config values) is content.json beside it,
// written there from the default shipped with this stand-in when it is missing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Parse.Server
{
    public static partial class LocalServer
    {
        public const string StoreFileName = "store.json";
        public const string ContentFileName = "content.json";

        private static readonly object mutex = new object();

        /// <summary>Stand-in only: the server's folder; null means GAME_SERVER_DIR or ~/.idlecity/server.</summary>
        public static string Folder { get; set; }

        public static string CurrentFolder
        {
            get
            {
                if (!string.IsNullOrEmpty(Folder))
                    return Folder;
                string fromEnvironment = Environment.GetEnvironmentVariable("GAME_SERVER_DIR");
                if (!string.IsNullOrEmpty(fromEnvironment))
                    return fromEnvironment;
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".idlecity", "server");
            }
        }

        /// <summary>The server answers only this machine: "localhost" or the machine's name.</summary>
        internal static bool Serves(string host)
        {
            return string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase)
                || string.Equals(host, Environment.MachineName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Stand-in only: what following the link of the verification mail does, marks the
        /// account's e-mail verified. Returns false when no account has that e-mail.
        /// </summary>
        public static bool VerifyEmail(string email)
        {
            return Use(store =>
            {
                JObject user = FindUserBy(store, "email", email);
                if (user == null)
                    return false;
                user["emailVerified"] = true;
                Touch(user);
                return true;
            });
        }

        #region Store

        private class Store
        {
            public JObject root;
            public JObject content;

            public JObject Users { get { return Section(root, "users"); } }
            public JObject Classes { get { return Section(root, "classes"); } }
            public JObject States { get { return Section(root, "state"); } }
        }

        private static JObject Section(JObject parent, string name)
        {
            var section = parent[name] as JObject;
            if (section == null)
            {
                section = new JObject();
                parent[name] = section;
            }
            return section;
        }

        private static JArray List(JObject parent, string name)
        {
            var list = parent[name] as JArray;
            if (list == null)
            {
                list = new JArray();
                parent[name] = list;
            }
            return list;
        }

        /// <summary>
        /// One request: the store is read, changed and written back under a lock held in this
        /// process and, through a lock file, against other processes sharing the folder.
        /// </summary>
        private static T Use<T>(Func<Store, T> request)
        {
            lock (mutex)
            {
                string folder = CurrentFolder;
                Directory.CreateDirectory(folder);
                using (FileStream fileLock = OpenLock(Path.Combine(folder, "store.lock")))
                {
                    string storePath = Path.Combine(folder, StoreFileName);
                    var store = new Store
                    {
                        root = File.Exists(storePath) ? JObject.Parse(File.ReadAllText(storePath)) : new JObject(),
                        content = LoadContent(folder),
                    };
                    string before = store.root.ToString();
                    T result = request(store);
                    string after = store.root.ToString();
                    if (after != before)
                    {
                        string temporary = storePath + ".tmp";
                        File.WriteAllText(temporary, after);
                        File.Move(temporary, storePath, true);
                    }
                    return result;
                }
            }
        }

        private static FileStream OpenLock(string path)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException)
                {
                    // The lock is retried every 10 ms. After 500 failures (about five seconds of
                    // waiting), the request fails with ConnectionFailed, as a network timeout
                    // would.
                    if (attempt >= 500)
                        throw new ParseException(ParseException.ErrorCode.ConnectionFailed, "The request timed out.");
                    Thread.Sleep(10);
                }
            }
        }

        private static JObject LoadContent(string folder)
        {
            string path = Path.Combine(folder, ContentFileName);
            if (!File.Exists(path))
                File.WriteAllText(path, DefaultContent());
            return JObject.Parse(File.ReadAllText(path));
        }

        /// <summary>The content.json shipped with the stand-in (an embedded resource).</summary>
        public static string DefaultContent()
        {
            var assembly = typeof(LocalServer).Assembly;
            string name = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("Parse.Server.content.json", StringComparison.Ordinal));
            if (name == null)
                throw new InvalidOperationException("The default server content (Parse/Server/content.json) is not embedded in " + assembly.GetName().Name + ".");
            using (var reader = new StreamReader(assembly.GetManifestResourceStream(name), Encoding.UTF8))
                return reader.ReadToEnd();
        }

        private static string NewId()
        {
            const string letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            var id = new StringBuilder();
            for (int i = 0; i < 10; i++)
                id.Append(letters[RandomNumberGenerator.GetInt32(letters.Length)]);
            return id.ToString();
        }

        private static string Now()
        {
            return DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
        }

        private static JObject Date(string iso)
        {
            return new JObject { ["__type"] = "Date", ["iso"] = iso };
        }

        private static void Touch(JObject row)
        {
            row["updatedAt"] = Now();
        }

        private static ParseException Error(ParseException.ErrorCode code, string message)
        {
            return new ParseException(code, message);
        }

        /// <summary>A row as the client receives it: no private ("_") keys, dates typed.</summary>
        private static JObject ToClient(JObject row, string className)
        {
            var o = new JObject { ["__type"] = "Object", ["className"] = className };
            foreach (var property in row.Properties())
            {
                if (property.Name.StartsWith("_", StringComparison.Ordinal))
                    continue;
                if (property.Name == "createdAt" || property.Name == "updatedAt")
                    o[property.Name] = Date((string)property.Value);
                else
                    o[property.Name] = property.Value.DeepClone();
            }
            return o;
        }

        #endregion

        #region Users and sessions

        private static JObject FindUserBy(Store store, string key, string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;
            foreach (var property in store.Users.Properties())
            {
                var user = (JObject)property.Value;
                if ((string)user[key] == value)
                    return user;
            }
            return null;
        }

        private static JObject UserOfSession(Store store, string sessionToken)
        {
            if (string.IsNullOrEmpty(sessionToken))
                return null;
            foreach (var property in store.Users.Properties())
            {
                var user = (JObject)property.Value;
                var sessions = user["_sessions"] as JArray;
                if (sessions != null && sessions.Any(s => (string)s == sessionToken))
                    return user;
            }
            return null;
        }

        private static string NewSession(JObject user)
        {
            // Session tokens are kept in each user's private "_sessions" array, whereas
            // parse-server stores sessions as rows of its _Session class.
            string token = "r:" + Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            List(user, "_sessions").Add(token);
            return token;
        }

        private static void SetPassword(JObject user, string password)
        {
            string salt = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            user["_salt"] = salt;
            user["_hashed_password"] = Hash(salt, password);
        }

        private static string Hash(string salt, string password)
        {
            // The password is hashed with a single salted SHA-256, whereas parse-server stores a
            // bcrypt hash in _hashed_password.
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(salt + ":" + password))).ToLowerInvariant();
        }

        private static bool IsEmail(string email)
        {
            int at = email.IndexOf('@');
            return at > 0 && at == email.LastIndexOf('@') && email.IndexOf('.', at) > at + 1 && !email.EndsWith(".", StringComparison.Ordinal) && !email.Contains(' ');
        }

        private static void SendMail(Store store, string to, string subject, string body)
        {
            // No mail leaves the machine: it is appended to the store's "mails" list and logged.
            // Parse-server hands verification and reset mails to its configured email adapter.
            List(store.root, "mails").Add(new JObject { ["to"] = to, ["subject"] = subject, ["body"] = body, ["time"] = Now() });
            Engine.Log("Parse server mail to " + to + ": " + subject);
        }

        /// <summary>Applies the fields a client sends for a user (sign-up or save).</summary>
        private static void ApplyUserFields(Store store, JObject user, JObject body)
        {
            foreach (var property in body.Properties())
            {
                string key = property.Name;
                if (key == "password")
                {
                    if (string.IsNullOrEmpty((string)property.Value))
                        throw Error(ParseException.ErrorCode.PasswordMissing, "password is required.");
                    SetPassword(user, (string)property.Value);
                }
                else if (key == "username")
                {
                    string username = (string)property.Value;
                    if (string.IsNullOrEmpty(username))
                        throw Error(ParseException.ErrorCode.UsernameMissing, "bad or missing username");
                    JObject other = FindUserBy(store, "username", username);
                    if (other != null && other != user)
                        throw Error(ParseException.ErrorCode.UsernameTaken, "Account already exists for this username.");
                    user["username"] = username;
                }
                else if (key == "email")
                {
                    string email = (string)property.Value;
                    if (string.IsNullOrEmpty(email))
                    {
                        user.Remove("email");
                        continue;
                    }
                    if (!IsEmail(email))
                        throw Error(ParseException.ErrorCode.InvalidEmailAddress, "Email address format is invalid.");
                    JObject other = FindUserBy(store, "email", email);
                    if (other != null && other != user)
                        throw Error(ParseException.ErrorCode.EmailTaken, "Account already exists for this email address.");
                    if ((string)user["email"] != email)
                    {
                        user["email"] = email;
                        user["emailVerified"] = false;
                        SendMail(store, email, "Please verify your e-mail", "Verify the e-mail of the account " + (string)user["username"] + ".");
                    }
                }
                else if (key == "emailVerified" || key == "sessionToken" || key == "objectId" || key == "createdAt" || key == "updatedAt" || key.StartsWith("_", StringComparison.Ordinal))
                {
                    throw Error(ParseException.ErrorCode.OtherCause, "Clients aren't allowed to change " + key + ".");
                }
                else
                {
                    ApplyField(user, key, property.Value);
                }
            }
        }

        private static void ApplyField(JObject row, string key, JToken value)
        {
            // Only the Add and Delete operations are applied. Any other "__op" object, such as
            // Increment, AddUnique or Remove (which parse-server applies), is stored as the
            // literal JSON object in the field.
            var operation = value as JObject;
            if (operation != null && (string)operation["__op"] == "Add")
            {
                var list = row[key] as JArray ?? new JArray();
                foreach (JToken item in (JArray)operation["objects"])
                    list.Add(item.DeepClone());
                row[key] = list;
            }
            else if (operation != null && (string)operation["__op"] == "Delete")
            {
                row.Remove(key);
            }
            else
            {
                row[key] = value.DeepClone();
            }
        }

        internal static JObject SignUp(JObject body)
        {
            return Use(store =>
            {
                string username = (string)body["username"];
                if (string.IsNullOrEmpty(username))
                    throw Error(ParseException.ErrorCode.UsernameMissing, "bad or missing username");
                if (string.IsNullOrEmpty((string)body["password"]))
                    throw Error(ParseException.ErrorCode.PasswordMissing, "password is required.");

                var user = new JObject { ["objectId"] = NewId(), ["createdAt"] = Now() };
                user["updatedAt"] = user["createdAt"];
                ApplyUserFields(store, user, body);
                // The cloud code's beforeSave gives a new account its default fields.
                var defaults = store.content["newUser"] as JObject;
                if (defaults != null)
                    foreach (var property in defaults.Properties())
                        if (user[property.Name] == null)
                            user[property.Name] = property.Value.DeepClone();
                store.Users[(string)user["objectId"]] = user;

                JObject answer = ToClient(user, "_User");
                answer["sessionToken"] = NewSession(user);
                return answer;
            });
        }

        internal static JObject LogIn(string username, string password)
        {
            return Use(store =>
            {
                if (string.IsNullOrEmpty(username))
                    throw Error(ParseException.ErrorCode.UsernameMissing, "username/email is required.");
                if (string.IsNullOrEmpty(password))
                    throw Error(ParseException.ErrorCode.PasswordMissing, "password is required.");
                JObject user = FindUserBy(store, "username", username);
                if (user == null || Hash((string)user["_salt"], password) != (string)user["_hashed_password"])
                    throw Error(ParseException.ErrorCode.ObjectNotFound, "Invalid username/password.");
                JObject answer = ToClient(user, "_User");
                answer["sessionToken"] = NewSession(user);
                return answer;
            });
        }

        internal static void LogOut(string sessionToken)
        {
            Use(store =>
            {
                JObject user = UserOfSession(store, sessionToken);
                if (user != null)
                    ((JArray)user["_sessions"]).Where(s => (string)s == sessionToken).ToList().ForEach(s => s.Remove());
                return true;
            });
        }

        internal static void RequestPasswordReset(string email)
        {
            Use(store =>
            {
                if (string.IsNullOrEmpty(email))
                    throw Error(ParseException.ErrorCode.EmailMissing, "you must provide an email");
                JObject user = FindUserBy(store, "email", email);
                if (user == null)
                    throw Error(ParseException.ErrorCode.EmailNotFound, "No user found with email " + email + ".");
                SendMail(store, email, "Password reset", "Reset the password of the account " + (string)user["username"] + ".");
                return true;
            });
        }

        #endregion

        #region Objects

        internal static JObject GetObject(string className, string objectId, string sessionToken)
        {
            return Use(store =>
            {
                if (className == "_User")
                {
                    JObject user = objectId == null ? null : store.Users[objectId] as JObject;
                    if (user == null)
                        throw Error(ParseException.ErrorCode.ObjectNotFound, "Object not found.");
                    if (!string.IsNullOrEmpty(sessionToken) && UserOfSession(store, sessionToken) == null)
                        throw Error(ParseException.ErrorCode.InvalidSessionToken, "Invalid session token");
                    return ToClient(user, "_User");
                }
                var table = store.Classes[className] as JObject;
                JObject row = table == null || objectId == null ? null : table[objectId] as JObject;
                if (row == null)
                    throw Error(ParseException.ErrorCode.ObjectNotFound, "Object not found.");
                return ToClient(row, className);
            });
        }

        /// <summary>Creates (no id) or updates a row; answers the id, the dates and the fields the server sets.</summary>
        internal static JObject SaveObject(string className, string objectId, JObject body, string sessionToken)
        {
            return Use(store =>
            {
                if (className == "_User")
                {
                    if (objectId == null)
                        throw Error(ParseException.ErrorCode.MustCreateUserThroughSignup, "Users must be created through sign up.");
                    JObject user = store.Users[objectId] as JObject;
                    if (user == null)
                        throw Error(ParseException.ErrorCode.ObjectNotFound, "Object not found.");
                    if (UserOfSession(store, sessionToken) != user)
                        throw Error(ParseException.ErrorCode.SessionMissing, "Cannot modify user " + objectId + ".");
                    ApplyUserFields(store, user, body);
                    Touch(user);
                    var userAnswer = new JObject { ["objectId"] = objectId, ["updatedAt"] = Date((string)user["updatedAt"]) };
                    if (body["email"] != null && user["emailVerified"] != null)
                        userAnswer["emailVerified"] = user["emailVerified"].DeepClone();
                    return userAnswer;
                }

                JObject table = Section(store.Classes, className);
                JObject row;
                if (objectId == null)
                {
                    row = new JObject { ["objectId"] = NewId(), ["createdAt"] = Now() };
                    table[(string)row["objectId"]] = row;
                }
                else
                {
                    row = table[objectId] as JObject;
                    if (row == null)
                        throw Error(ParseException.ErrorCode.ObjectNotFound, "Object not found.");
                }
                foreach (var property in body.Properties())
                {
                    if (property.Name == "objectId" || property.Name == "createdAt" || property.Name == "updatedAt")
                        continue;
                    // beforeSave of the cloud code: the league gems of a PlayerData are the server's.
                    if (className == PlayerDataClass && property.Name == "gem")
                        continue;
                    ApplyField(row, property.Name, property.Value);
                }
                Touch(row);

                var answer = new JObject { ["objectId"] = row["objectId"], ["createdAt"] = Date((string)row["createdAt"]), ["updatedAt"] = Date((string)row["updatedAt"]) };
                if (className == PlayerDataClass)
                {
                    if (row["gem"] == null)
                        row["gem"] = 0L;
                    answer["gem"] = row["gem"].DeepClone();
                }
                return answer;
            });
        }

        #endregion

        #region Config and push

        internal static JObject GetConfig()
        {
            return Use(store =>
            {
                var values = (store.content["config"] as JObject ?? new JObject()).DeepClone() as JObject;
                // The store's pack list is one source: the config's "prices" is its JSON text.
                if (values["prices"] == null && store.content["prices"] != null)
                    values["prices"] = store.content["prices"].ToString(Newtonsoft.Json.Formatting.None);
                return new JObject { ["params"] = values };
            });
        }

        internal static void Subscribe(string installationId, string channel)
        {
            Use(store =>
            {
                JObject installation = Section(Section(store.root, "installations"), installationId);
                JArray channels = List(installation, "channels");
                if (!channels.Any(c => (string)c == channel))
                    channels.Add(channel);
                return true;
            });
        }

        #endregion
    }
}
