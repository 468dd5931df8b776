// The account (jobs J39 to J46): silent login and the device binding, register, sign in on a second
// device, forgotten password, e-mail, the platform's user, the ID card, log out. Two devices are two
// data folders sharing the test's server folder.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Host;
using Newtonsoft.Json.Linq;
using Parse;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class AccountTests : GameTest
    {
        /// <summary>
        /// These are hierarchy paths for Engine.FindByPath and Game.Tap. Card sits under Settings
        /// because the ID card is found inside the user settings window. Alert is the shared window
        /// where refusals and e-mail checks show their text in _label.
        /// </summary>
        const string Settings = "Canvas/Windows/UserSetting/";
        const string Register = "Canvas/Windows/Register/";
        const string Card = Settings + "IdCard/";
        const string Alert = "Canvas/Windows/Alert/";

        /// <summary>
        /// Root holds one data folder per device, while ServerDir is shared. A second game started
        /// on this folder is therefore a second device talking to the same store.json.
        /// </summary>
        string OtherDevice => Path.Combine(Root, "device2");

        /// <summary>
        /// This is read afresh on every call, so the lambdas given to Until see each new value.
        /// Null means nobody is signed in.
        /// </summary>
        static UserInfo User => UserManager.instance.currentUser;

        /// <summary>The player reads the screen a second (the game's sign-out after a refusal runs on its own thread).</summary>
        void Read()
        {
            // The loop runs 30 game frames of GameHost.FrameTime each. The 2 ms sleep between
            // frames gives at least 60 ms of real time to work done off the game's thread.
            for (int i = 0; i < 30; i++)
            {
                Game.Step(GameHost.FrameTime);
                Thread.Sleep(2);
            }
        }

        static string TextAt(string path)
        {
            GameObject go = Engine.FindByPath(path);
            // Null covers both a missing object and a hidden one. An empty string means the text
            // is shown but blank, which is why the tests wait on != "" for a server's answer.
            return go == null || !go.activeInHierarchy ? null : go.GetComponent<Text>().text;
        }

        /// <summary>The text the game shows for a localization key.</summary>
        static string Say(string key)
        {
            string text = LocalizationManager.instance.GetString(key);
            // A key with no text fails here, so two empty strings can never make a later equality
            // check pass.
            Assert.False(string.IsNullOrEmpty(text), "no text for " + key);
            return text;
        }

        static bool Active(string path)
        {
            GameObject go = Engine.FindByPath(path);
            return go != null && go.activeInHierarchy;
        }

        /// <summary>The second device starts for the first time, its tutorials done.</summary>
        void StartOtherDevice()
        {
            // The flags are written into the other folder before Start so the second device skips
            // the tutorials and back story, as TutorialsDone does for the first.
            foreach (string name in Tutorials) Saved("Tutorial_" + name, "True", OtherDevice);
            Saved("IsBackStoryFinished", "True", OtherDevice);
            Start(OtherDevice);
        }

        /// <summary>The player taps the first floor's factory and waits for its work: money to lose.</summary>
        void Earn()
        {
            // The tap must land (Tap returns false otherwise). Stepping 3 gives the factory time
            // to finish, and the money must be positive so a later loss, reset or restore can be
            // seen.
            Assert.True(Game.Tap("CityCanvas/City/Floors/Floor1/Factory/F1_View/Building/ActionButton"));
            Game.Step(3);
            Assert.True(City.GetMoney() > 0);
        }

        /// <summary>The account's save reached the server (its PlayerData holds the city).</summary>
        bool ServerHasSave(string name)
        {
            JObject user = ServerUser(name);
            // A user without a DataCode has no save linked. Each ?. turns a missing classes,
            // PlayerData or record into null, so the check gives false instead of throwing while
            // the first sync is still on its way.
            if (user == null || user["DataCode"] == null) return false;
            JObject store = JObject.Parse(File.ReadAllText(Path.Combine(ServerDir, "store.json")));
            return store["classes"]?["PlayerData"]?[(string)user["DataCode"]]?["data"] != null;
        }

        /// <summary>Another device signs in to that account meanwhile: the server's UDID is no longer this device's.</summary>
        void AccountTakenElsewhere(string name)
        {
            string path = Path.Combine(ServerDir, "store.json");
            JObject store = JObject.Parse(File.ReadAllText(path));
            // Users are matched by their username field rather than by property key. First throws
            // if no such user exists, so the account must be on the server already. Only UDID is
            // rewritten, and the rest of the store is written back as it was.
            store["users"].Children<JProperty>().Select(p => (JObject)p.Value).First(u => (string)u["username"] == name)["UDID"] = "another-device";
            File.WriteAllText(path, store.ToString());
        }

        /// <summary>An account made on some other device, with an e-mail: the server already holds it.</summary>
        void AccountMadeElsewhere(string name, string password, string email)
        {
            Saved("device-made", "elsewhere", Path.Combine(Root, "elsewhere"));
            Parse.Server.LocalServer.Folder = ServerDir;
            // The Parse client is pointed at the same server folder the game uses. Wait blocks
            // until the sign-up finishes, so the account exists before the game starts; a null
            // email leaves the account without an address.
            ParseClient.Initialize(new ParseClient.Configuration { Server = "http://localhost/parse", ApplicationId = "idlecity-local", WindowsKey = "idlecity-local-key" });
            var user = new ParseUser { Username = name, Password = password, Email = email };
            user.SignUpAsync().Wait();
        }

        // ---------------------------------------------------------------- J40

        [Fact]
        public void J40_Register_MakesTheUserWithThisDevice_AndStartsTheSync()
        {
            // The device binding is checked against the server's record, not the client's state.
            // The register button is gone, and the card's city name field shows the new username.
            TutorialsDone();
            Start();
            SignUp("mayor");

            Assert.Equal("mayor", User.username);
            Assert.Equal(SystemInfo.deviceUniqueIdentifier, (string)ServerUser("mayor")["UDID"]);
            Assert.False(Active(Register + "OkButton"));
            Assert.Equal("mayor", Engine.FindByPath(Card + "CityName").GetComponent<InputField>().text);
        }

        [Fact]
        public void Register_InputChecks_AndTakenName()
        {
            TutorialsDone();
            Start();
            OpenRegister(false);
            // Both fields empty give the name prompt. With a name but no password the password
            // prompt follows, and the third call relies on the name still in its field from the
            // previous call.
            Submit(null, null);
            Assert.Equal(Say("ENTER_USERNAME"), TextAt(Register + "Message"));
            Submit("mayor", null);
            Assert.Equal(Say("ENTER_PASSWORD"), TextAt(Register + "Message"));
            Submit(null, "secret");
            Until(() => User != null, "the sign-up");

            // The same name from another device: the server's refusal is shown, nobody is signed in.
            StartOtherDevice();
            OpenRegister(false);
            Submit("mayor", "other");
            // The message starts as "" rather than null, so this waits for any text from the
            // server.
            Until(() => TextAt(Register + "Message") != "", "the server's answer");
            Assert.Contains("Account already exists for this username.", TextAt(Register + "Message"));
            Assert.Null(User);
            // After the refusal the OK button is enabled again, so the player can retry.
            Assert.True(Engine.FindByPath(Register + "OkButton").GetComponent<Button>().interactable);
        }
    
        // ---------------------------------------------------------------- J39

        [Fact]
        public void J39_SilentLogin_OnStartAndOnResume()
        {
            TutorialsDone();
            Start();
            SignUp("mayor");
            // A quit and a start on the same folder is a restart. The kept session must sign in
            // without any form, and sync too.
            Game.Quit();

            Start();
            Until(() => User != null && UserManager.instance.isSynced, "the silent login and the sync");
            Assert.Equal("mayor", User.username);

            // The old UserInfo object is captured. Requiring a different non-null instance proves
            // the resume fetched the user again rather than keeping the old one.
            UserInfo before = User;
            Game.Pause();
            Game.Resume();
            Until(() => User != before && User != null && UserManager.instance.isSynced, "the user fetched again on resume");
            Assert.Equal("mayor", User.username);
        }

        [Fact]
        public void DeviceBinding_AnotherDevicesAccount_IsRefused_OnStartAndOnResume()
        {
            TutorialsDone();
            Start();
            // Money is earned before signing up so the first sync uploads a city worth restoring.
            Earn();
            SignUp("mayor");
            Until(() => ServerHasSave("mayor"), "the first sync");
            Game.Quit();
            StartOtherDevice();
            OpenRegister(true);
            Submit("mayor", "secret");
            // The server's UDID turns into the second device's, which proves that signing in
            // rebinds the account.
            Until(() => (string)ServerUser("mayor")["UDID"] == SystemInfo.deviceUniqueIdentifier, "the second device's sign-in");
            Game.Quit();

            // The first device starts: its kept session is another device's account now.
            Start();
            Until(() => TextAt(Alert + "_label") == Say("differentUDID"), "the refusal");
            Assert.Null(User);
            Assert.Null(ParseUser.CurrentUser);
            Assert.Equal(0, City.GetMoney());

            // Signed in again here; meanwhile the other device takes the account; the app comes back.
            Read();
            Game.Tap(Alert + "_closeButton");
            OpenRegister(true);
            Submit("mayor", "secret");
            Until(() => User != null && UserManager.instance.isSynced, "the sign-in");
            // The UDID is rewritten while this device is running. Only the pause and resume make
            // the game check the binding again, and that check signs the player out.
            AccountTakenElsewhere("mayor");
            Game.Pause();
            Game.Resume();
            Until(() => User == null && TextAt(Alert + "_label") == Say("differentUDID"), "the refusal on resume");
            Assert.Null(ParseUser.CurrentUser);
        }

        // ---------------------------------------------------------------- J41

        [Fact]
        public void J41_SignInOnASecondDevice_RestoresTheServersSave()
        {
            TutorialsDone();
            Start();
            Earn();
            SignUp("mayor");
            Until(() => ServerHasSave("mayor"), "the first sync");
            // The amount is kept for comparison after a restore. Assert.Equal with precision 3
            // compares the doubles rounded to three decimals.
            double money = City.GetMoney();
            Game.Quit();

            StartOtherDevice();
            // Before signing in, the second device runs a fresh city with no money. Money above 0
            // after the sign-in can only come from the server's save.
            Assert.Equal(0, City.GetMoney());
            OpenRegister(true);
            Submit("mayor", "secret");
            Until(() => User != null && City.GetMoney() > 0, "the server's save");
            Assert.Equal(money, City.GetMoney(), 3);
            Assert.Equal(SystemInfo.deviceUniqueIdentifier, (string)ServerUser("mayor")["UDID"]);
            Game.Quit();

            // The server's operator keeps the record without its population; the first device signs in to it again.
            JObject store = ServerStore();
            ((JObject)store["classes"]["PlayerData"][(string)ServerUser(store, "mayor")["DataCode"]]).Remove("population");
            File.WriteAllText(Path.Combine(ServerDir, "store.json"), store.ToString());
            Start();
            // The first device's kept session is refused again, since the server's UDID now
            // belongs to the second device.
            Until(() => TextAt(Alert + "_label") == Say("differentUDID"), "the refusal");
            Read();
            Game.Tap(Alert + "_closeButton");
            OpenRegister(true);
            Submit("mayor", "secret");
            Until(() => User != null && City.GetMoney() > 0, "the server's save without its population");
            Assert.Equal(money, City.GetMoney(), 3);
        }

        [Fact]
        public void ServerRefusals_WrongPassword_NoSaveOnTheServer()
        {
            AccountMadeElsewhere("mayor", "secret", null);
            TutorialsDone();
            Start();
            Earn();
            double money = City.GetMoney();
            OpenRegister(true);
            // The wrong password is refused. The local city keeps its money, so a refused sign-in
            // never touches the save.
            Submit("mayor", "wrong");
            Until(() => TextAt(Register + "Message") != "", "the server's answer");
            Read();
            Assert.Contains("Invalid username/password.", TextAt(Register + "Message"));
            Assert.Null(User);
            Assert.Equal(money, City.GetMoney(), 3);

            // The right password, but the account never synced a city: signed out again, a fresh city.
            Submit(null, "secret");
            Until(() => City.GetMoney() == 0, "the failed download");
            Assert.Null(User);
            Assert.Null(ParseUser.CurrentUser);
        }

        // ---------------------------------------------------------------- J42

        [Fact]
        public void J42_ForgottenPassword_SendsTheMail()
        {
            // The account has an e-mail, so the reset request is recorded in the server's mails
            // list, which the last assertion reads.
            AccountMadeElsewhere("mayor", "secret", "mayor@example.org");
            TutorialsDone();
            Start();
            OpenRegister(true);
            Assert.True(Game.Tap(Register + "ForgotPasswordButton"));
            Game.Step(0.5f);
            Assert.True(Game.Type("Canvas/Windows/ForgetPassword/Email", "mayor@example.org"));
            Assert.True(Game.Tap("Canvas/Windows/ForgetPassword/SendButton"));
            Until(() => TextAt("Canvas/Windows/ForgetPassword/Message") == Say("checkEmail"), "the server's answer");
            JObject store = JObject.Parse(File.ReadAllText(Path.Combine(ServerDir, "store.json")));
            Assert.Contains(store["mails"], m => (string)m["to"] == "mayor@example.org" && (string)m["subject"] == "Password reset");
        }

        [Fact]
        public void EmailChecks_ForgottenPasswordAndIdCard()
        {
            // A market whose ID card takes an e-mail.
            Environment.SetEnvironmentVariable("GAME_MARKET", "GooglePlay");
            TutorialsDone();
            Start();
            OpenRegister(true);
            Game.Tap(Register + "ForgotPasswordButton");
            Game.Step(0.5f);
            // There are three levels of check: an empty field gives enterEmail, text without @
            // gives invalidEmail, and a well-formed unknown address reaches the server, whose
            // answer replaces the message.
            Game.Tap("Canvas/Windows/ForgetPassword/SendButton");
            Assert.Equal(Say("enterEmail"), TextAt("Canvas/Windows/ForgetPassword/Message"));
            Game.Type("Canvas/Windows/ForgetPassword/Email", "mayor.example.org");
            Game.Tap("Canvas/Windows/ForgetPassword/SendButton");
            Assert.Equal(Say("invalidEmail"), TextAt("Canvas/Windows/ForgetPassword/Message"));
            Game.Type("Canvas/Windows/ForgetPassword/Email", "nobody@example.org");
            Game.Tap("Canvas/Windows/ForgetPassword/SendButton");
            Until(() => TextAt("Canvas/Windows/ForgetPassword/Message") != Say("invalidEmail"), "the server's answer");
            Assert.Contains("No user found with email nobody@example.org.", TextAt("Canvas/Windows/ForgetPassword/Message"));
            // The two Escapes back out of the windows opened above, so the settings window's close
            // button can be tapped.
            Game.Key("Escape");
            Game.Key("Escape");
            Game.Step(0.5f);
            Game.Tap("Canvas/Windows/UserSetting/_closeButton");

            // The ID card's e-mail window.
            SignUp("mayor");
            Assert.True(Game.Tap(Card + "EmailButton"));
            Game.Step(0.5f);
            Game.Tap("Canvas/Windows/EmailArea/SendButton");
            Assert.Equal(Say("enterEmail"), TextAt(Alert + "_label"));
            // An address with @ but no dot in its domain is also refused. The server's email stays
            // null, which shows the client stopped the request.
            Game.Type("Canvas/Windows/EmailArea/Email", "mayor@example");
            Game.Tap("Canvas/Windows/EmailArea/SendButton");
            Assert.Equal(Say("invalidEmail"), TextAt(Alert + "_label"));
            Assert.Null(ServerUser("mayor")["email"]);
        }

        // ---------------------------------------------------------------- J43

        [Fact]
        public void J43_SetAndVerifyAnEmail()
        {
            Environment.SetEnvironmentVariable("GAME_MARKET", "GooglePlay");
            TutorialsDone();
            Start();
            SignUp("mayor");
            Assert.True(Game.Tap(Card + "EmailButton"));
            Game.Step(0.5f);
            Assert.True(Game.Type("Canvas/Windows/EmailArea/Email", "mayor@example.org"));
            Assert.True(Game.Tap("Canvas/Windows/EmailArea/SendButton"));
            Until(() => TextAt(Alert + "_label") == Say("validateEmail"), "the server's answer");
            Assert.Equal("mayor@example.org", (string)ServerUser("mayor")["email"]);

            // Next start the window shows the address on file, and Send sends it as it stands.
            Game.Quit();
            Start();
            Until(() => User != null, "the silent login");
            Assert.True(Game.Tap("Canvas/Header/UserButton"));
            Game.Step(0.5f);
            Assert.True(Game.Tap(Card + "EmailButton"));
            Game.Step(0.5f);
            Assert.True(Game.Tap("Canvas/Windows/EmailArea/SendButton"));
            Assert.NotEqual(Say("enterEmail"), TextAt(Alert + "_label"));
            Until(() => TextAt(Alert + "_label") == Say("validateEmail"), "the server's answer");

            // The player follows the mail's link; the app comes back and the ID card drops the button.
            Assert.True(Game.Verify("mayor@example.org"));
            UserInfo before = User;
            Game.Pause();
            Game.Resume();
            Until(() => User != before && User != null, "the user fetched again");
            Assert.True(User.isVerified);
            Assert.True(Game.Tap("Canvas/Header/UserButton"));
            Game.Step(0.5f);
            Assert.False(Active(Card + "EmailButton"));
        }

        // ---------------------------------------------------------------- J44

        const string Platform = "Canvas/Windows/MainMenu/PlatformSignIn/Button";

        [Fact]
        public void J44_PlatformUser_SignsUp_ThenLogsIn()
        {
            // The market shows the platform sign-in button, and GAME_PLATFORM_USER supplies the
            // platform's user name, which becomes the account's username.
            Environment.SetEnvironmentVariable("GAME_MARKET", "AppStore");
            Environment.SetEnvironmentVariable("GAME_PLATFORM_USER", "kian");
            TutorialsDone();
            Start();
            Game.Step(0.5f);
            Assert.True(Game.Tap(Platform));
            Until(() => User != null, "the platform sign-up");
            Assert.Equal("kian", User.username);
            Until(() => ServerHasSave(User.username), "the first sync");
            Game.Quit();

            // Another device: that user exists now, so the sign-up is refused and it logs in.
            StartOtherDevice();
            Game.Step(0.5f);
            Assert.Null(User);
            Assert.True(Game.Tap(Platform));
            Until(() => User != null && UserManager.instance.isSynced, "the platform log-in");
            Assert.Equal("kian", User.username);
        }

        [Fact]
        public void PlatformSignIn_WithoutThePlatformsUser_ShowsTheError()
        {
            // An account made elsewhere already holds the name the platform user gets later. With
            // no platform user set yet, the tap shows the connection error and leaves the button
            // enabled.
            AccountMadeElsewhere("kian", "secret", null);
            Environment.SetEnvironmentVariable("GAME_MARKET", "AppStore");
            TutorialsDone();
            Start();
            Game.Step(0.5f);
            Assert.True(Game.Tap(Platform));
            Game.Step(0.5f);
            Assert.Equal(Say("errorConnectingGameCenter"), TextAt(Alert + "_label"));
            Assert.True(Engine.FindByPath(Platform).GetComponent<Button>().interactable);
            Assert.Null(User);

            // The platform's user has a name that another account holds: sign-up and log-in refused, the button back for a retry.
            Environment.SetEnvironmentVariable("GAME_PLATFORM_USER", "kian");
            // Two attempts show that the button and the loading indicator are reset after every
            // refusal, not only the first.
            for (int attempt = 0; attempt < 2; attempt++)
            {
                Game.Tap(Alert + "_closeButton");
                Assert.True(Game.Tap(Platform));
                Until(() => TextAt(Alert + "_label") != null, "the refusal");
                Read();
                Assert.Contains("Invalid username/password.", TextAt(Alert + "_label"));
                Assert.True(Engine.FindByPath(Platform).GetComponent<Button>().interactable);
                Assert.False(Active("Canvas/Windows/MainMenu/PlatformSignIn/Loading"));
                Assert.Null(User);
            }
        }

        // ---------------------------------------------------------------- J45

        [Fact]
        public void J45_IdCard_ChangesNameCityNameAndAvatar()
        {
            const string Shop = "Canvas/Windows/AvatarShop/";
            TutorialsDone();
            Start();
            // Twenty shemsh are set before the avatar purchase below so it can be paid for.
            Manager.SetShemshCount(20);
            SignUp("mayor");
            Assert.True(Active(Card + "CityName"));
            // The Accept button stays hidden until something on the card changes.
            Assert.False(Active(Card + "AcceptButton"));

            Assert.True(Game.Type(Card + "CityName", "Tehranopolis"));
            Assert.True(Game.Type(Card + "PlayerName", "Ali"));
            // The avatar: bought with 20 shemsh in the avatar shop, then chosen.
            Assert.True(Game.Tap(Card + "AvatarButton"));
            Game.Step(0.5f);
            Assert.True(Game.Tap(Shop + "Avatars/ID_Card_Avatar_1/SelectButton"));
            Assert.True(Game.Tap(Shop + "_buyAvatar"));
            Game.Step(0.5f);
            Assert.True(Game.Tap("Canvas/Windows/SelectionMenu/_okButton"));
            Until(() => Active(Shop + "_selectButton"), "the avatar bought");
            Assert.True(Game.Tap(Shop + "_selectButton"));
            Game.Step(0.5f);

            Assert.True(Game.Tap(Card + "AcceptButton"));
            Game.Step(0.5f);
            Assert.True(Game.Tap("Canvas/Windows/SelectionMenu/_okButton"));
            // The username on the server becomes the typed city name, so this waits until the
            // user's name equals it.
            Until(() => User.username == "Tehranopolis", "the server's answer");

            JObject user = ServerUser("Tehranopolis");
            Assert.Equal("Ali", (string)user["realName"]);
            Assert.Equal("ID_Card_Avatar_1", (string)user["avatar_name"]);
            Assert.True((bool)user["isUsernameChanged"]);
            Game.Step(0.5f);
            // The city name is changed once only: its field no longer takes typing.
            Assert.Contains("[input] " + Card + "CityName (disabled): ", Game.Show());
            Assert.False(Game.Type(Card + "CityName", "Again"));
            Assert.False(Active(Card + "AcceptButton"));
        }

        // ---------------------------------------------------------------- J46

        [Fact]
        public void J46_LogOut_EndsTheSession_GameGoesOnAsGuest()
        {
            TutorialsDone();
            Start();
            SignUp("mayor");
            // The DataCode is kept so the check below can show the first account's save survives
            // another player's sign-up.
            string code = (string)ServerUser("mayor")["DataCode"];
            Game.Tap(Settings + "_closeButton");
            Assert.True(Game.Tap("Canvas/Windows/MainMenu/LogOutButton"));
            // An empty _sessions list proves the log-out ended the session on the server too, not
            // just the local ParseUser.
            Until(() => ParseUser.CurrentUser == null && !ServerUser("mayor")["_sessions"].Any(), "the session's end");

            Assert.Null(User);
            Assert.True(Game.Tap("Canvas/Header/UserButton"));
            Game.Step(0.5f);
            Assert.True(Active(Settings + "SignUpPanel/SignUpButton"));

            // Another player signs up here: a record of their own, the first player's kept.
            Game.Tap(Settings + "_closeButton");
            SignUp("deputy");
            // The second account gets a DataCode of its own. The first record's owner is
            // unchanged, so signing up as guest after a log-out never takes over the old save.
            Assert.NotEqual(code, (string)ServerUser("deputy")["DataCode"]);
            Assert.Equal("mayor", (string)ServerStore()["classes"]["PlayerData"][code]["owner"]);
        }
    }
}
