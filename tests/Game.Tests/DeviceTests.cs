// The device and the services around the game (jobs J48 to J59 and J62): language, music, share,
// rate, links, credits, the new version alert, local notifications, push, behaviour tracking, the
// Magnet interstitial, rotation and the videos. The stand-ins record what they were asked in
// Engine.DeviceLog.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Host;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class DeviceTests : GameTest
    {
        /// <summary>
        /// Path prefix of the main menu's buttons, joined with a button name such as RateButton.
        /// </summary>
        const string Menu = "Canvas/Windows/MainMenu/";

        /// <summary>
        /// Holds the log's lock while filtering and copies the matching lines to an array, so the
        /// result stays fixed while the game keeps appending; lines keep the order in which they
        /// were logged, which the sequence assertions rely on.
        /// </summary>
        static string[] Log(string part)
        {
            lock (Engine.DeviceLog) return Engine.DeviceLog.Where(l => l.Contains(part)).ToArray();
        }

        /// <summary>
        /// False both when no object has that path and when it or any parent is inactive, so a
        /// window under a hidden parent counts as closed.
        /// </summary>
        static bool Active(string path)
        {
            GameObject go = Engine.FindByPath(path);
            return go != null && go.activeInHierarchy;
        }

        /// <summary>
        /// Resolves through the live LocalizationManager, so the expected text is always in
        /// whatever language the game chose.
        /// </summary>
        static string Say(string key) => LocalizationManager.instance.GetString(key);

        /// <summary>
        /// The half-second step lets the menu open before its buttons are tapped.
        /// </summary>
        void OpenMenu()
        {
            Assert.True(Game.Tap("Canvas/Bottom/MenuButton"));
            Game.Step(0.5f);
        }


        /// <summary>The server's config as content.json in the test's server folder says it.</summary>
        void ServerConfig(string appVersion)
        {
            // Starts from the local server's default content and changes only config.appversion;
            // the file must be written before Start for the game to see that version.
            JObject content = JObject.Parse(Parse.Server.LocalServer.DefaultContent());
            content["config"]["appversion"] = appVersion;
            Directory.CreateDirectory(ServerDir);
            File.WriteAllText(Path.Combine(ServerDir, "content.json"), content.ToString());
        }

        // ---------------------------------------------------------------- J48

        /// <summary>
        /// With the settings window open, every active label with a key and no arguments shows its
        /// key's text from that file.
        /// </summary>
        void LabelsShow(string file)
        {
            // Taps the user button only if the settings window is not already showing, so a second
            // call keeps it open; the step then lets its labels take their text.
            if (!Active("Canvas/Windows/UserSetting")) Assert.True(Game.Tap("Canvas/Header/UserButton"));
            Game.Step(0.5f);
            var doc = new XmlDocument();
            doc.Load(Path.Combine(SceneKit.DataDir, file));
            int checkedLabels = 0;
            foreach (TextLocalization label in UnityEngine.Object.FindObjectsOfType<TextLocalization>())
            {
                string key = SceneKit.Get<string>(label, "localizationKey");
                string[] args = SceneKit.Get<string[]>(label, "arguments");
                // Skips labels that don't localize, have no key, or format arguments into their
                // text, since only plain keys can equal the file's value.
                if (!SceneKit.Get<bool>(label, "localize") || string.IsNullOrEmpty(key) || (args != null && args.Length > 0)) continue;
                // Finds the string element whose key attribute equals the label's key; a missing
                // entry fails the NotNull below.
                var node = (XmlElement)doc.SelectSingleNode("//string[@key='" + key + "']");
                Assert.NotNull(node);
                // File values may hold escape sequences and surrounding spaces, so the expected
                // text is unescaped and trimmed before comparing with the label's Text.
                Assert.Equal(Regex.Unescape(node.GetAttribute("value")).Trim(), label.GetComponent<Text>().text);
                checkedLabels++;
            }
            // Keeps the check from passing when no label qualified at all.
            Assert.True(checkedLabels > 0);
        }

        [Fact]
        public void J48_Language_TheDevicesOnFirstStart_KeptOnLaterStarts()
        {
            try
            {
                // Set before the first Start so the game picks its language from it; the finally
                // block clears it so later tests see no device language.
                Environment.SetEnvironmentVariable("GAME_DEVICE_LANGUAGE", "fa");
                TutorialsDone();
                Start();
                Assert.Equal(LocalizationManager.Languages.fa, LocalizationManager.instance.GetCurrentLanguage());
                // The chosen language is stored under defaultLanguage, which is what later starts
                // read instead of the device.
                Assert.Equal("fa", PlayerPrefs.GetString("defaultLanguage"));
                LabelsShow("fa.xml");

                // The device now says English: the saved choice stays.
                Environment.SetEnvironmentVariable("GAME_DEVICE_LANGUAGE", "en");
                // The restart reads the saved choice, so the device's English is ignored.
                Game.Quit();
                Start();
                Assert.Equal(LocalizationManager.Languages.fa, LocalizationManager.instance.GetCurrentLanguage());
                LabelsShow("fa.xml");
            }
            finally
            {
                Environment.SetEnvironmentVariable("GAME_DEVICE_LANGUAGE", null);
            }
        }

        [Fact]
        public void Language_AnyOtherDeviceLanguage_IsEnglish()
        {
            try
            {
                // A device language other than the two supported ones makes the game fall back to
                // English and save that choice.
                Environment.SetEnvironmentVariable("GAME_DEVICE_LANGUAGE", "de");
                TutorialsDone();
                Start();
                Assert.Equal(LocalizationManager.Languages.en, LocalizationManager.instance.GetCurrentLanguage());
                Assert.Equal("en", PlayerPrefs.GetString("defaultLanguage"));
                LabelsShow("en.xml");
            }
            finally
            {
                Environment.SetEnvironmentVariable("GAME_DEVICE_LANGUAGE", null);
            }
        }

        // ---------------------------------------------------------------- J49

        [Fact]
        public void J49_MuteButton_MutesTheMusic_KeptAcrossStarts()
        {
            TutorialsDone();
            Start();
            // Reads the private _backgroundMusic on every call, so after the restart it inspects
            // the new SoundManager's source rather than the old one.
            AudioSource music() => SceneKit.Get<AudioSource>(SoundManager.instance, "_backgroundMusic");
            Assert.False(music().mute);
            Assert.False(Active("Canvas/Header/MuteButton/MutedSign"));

            // One tap both mutes the source and shows the muted sign.
            Assert.True(Game.Tap("Canvas/Header/MuteButton"));
            Assert.True(music().mute);
            Assert.True(Active("Canvas/Header/MuteButton/MutedSign"));

            // After the restart the music comes back muted, so the state is stored; the second tap
            // then unmutes it.
            Game.Quit();
            Start();
            Assert.True(music().mute);
            Assert.True(Active("Canvas/Header/MuteButton/MutedSign"));
            Assert.True(Game.Tap("Canvas/Header/MuteButton"));
            Assert.False(music().mute);
            Assert.False(Active("Canvas/Header/MuteButton/MutedSign"));
        }

        // ---------------------------------------------------------------- J50

        [Fact]
        public void J50_ShareInvitation_SendsTheCodeThroughAnAndroidIntent()
        {
            // The market is chosen before Start; the referral banner on the ID card is tapped
            // below.
            Environment.SetEnvironmentVariable("GAME_MARKET", "Developer");
            TutorialsDone();
            Start();
            SignUp("mayor");
            Game.Step(1);
            // The referral section, from the signed-in player's ID card (the Developer market's banner).
            Assert.True(Game.Tap("Canvas/Windows/UserSetting/IdCard/ReferralBanner"));
            Text codeLabel = Engine.FindByPath("Canvas/Windows/Referral/_userCode").GetComponent<Text>();
            // Waits until the share button is active and the code label has text, since the code
            // is read from that label next.
            Until(() => Active("Canvas/Windows/Referral/_shareBtn") && codeLabel.text != "", "the referral window");
            string code = codeLabel.text;

            // The share goes out as an Android SEND intent of type text/plain with the message and
            // subject as extras, opened through a chooser; each call must be logged exactly once.
            Assert.True(Game.Tap("Canvas/Windows/Referral/_shareBtn"));
            Assert.Single(Log("AndroidJava android.content.Intent Call setAction android.intent.action.SEND"));
            Assert.Single(Log("AndroidJava android.content.Intent Call setType text/plain"));
            string text = Assert.Single(Log("AndroidJava android.content.Intent Call putExtra android.intent.extra.TEXT "));
            // Takes the localized template's text before its {0} placeholder and expects the extra
            // to end with that prefix followed by the code, cutting the logged line just after the
            // code so any text after the placeholder is ignored.
            Assert.EndsWith("extra.TEXT " + Say("ShareInvitationCode").Split("{0}")[0] + code, text.Substring(0, text.IndexOf(code) + code.Length));
            Assert.Single(Log("AndroidJava android.content.Intent Call putExtra android.intent.extra.SUBJECT " + Say("ReferralViewHeader")));
            Assert.Single(Log("currentActivity Call startActivity android.content.Intent.createChooser()"));
        }

        // ---------------------------------------------------------------- J51 J52 J53

        [Fact]
        public void J51_Rate_OpensTheMarketsRatingPage()
        {
            TutorialsDone();
            Start();
            OpenMenu();
            Assert.True(Game.Tap(Menu + "RateButton"));
            // Exactly one URL is opened, the rating page built from Application.identifier.
            Assert.Equal(new[] { "OpenURL bazaar://details?id=" + Application.identifier }, Log("OpenURL"));
        }

        [Fact]
        public void J52_ContactTelegramInstagram_OpenTheirAddresses()
        {
            TutorialsDone();
            Start();
            OpenMenu();
            Assert.True(Game.Tap(Menu + "ContactUsButton"));
            Assert.True(Game.Tap(Menu + "TelegramButton"));
            Assert.True(Game.Tap(Menu + "InstagramButton"));
            // The three buttons open their addresses in tap order, with no other URL opened in
            // between.
            Assert.Equal(new[]
            {
                "OpenURL mailto:support@studio.example", "OpenURL http://telegram.me/example_city_game",
                "OpenURL http://www.instagram.com/example_city_game",
            }, Log("OpenURL"));
            // A CafeBazaar build shows its own contact button, not the app stores'.
            Assert.DoesNotContain(Menu + "ContactUsAppStoreButton", Game.Show());
        }

        [Fact]
        public void J53_Credits_OpenAndCloseOnTheAppStoresBuilds()
        {
            // The credits button is the app stores' (BlindView hides it on CafeBazaar).
            Environment.SetEnvironmentVariable("GAME_MARKET", "GooglePlay");
            TutorialsDone();
            Start();
            OpenMenu();
            // The credits window opens after the half-second step and closes through the bottom
            // close button.
            Assert.True(Game.Tap(Menu + "CreditsButton"));
            Game.Step(0.5f);
            Assert.True(Active("Canvas/Windows/Credits"));
            Assert.True(Game.Tap("Canvas/Bottom/CloseButton"));
            Game.Step(0.5f);
            Assert.False(Active("Canvas/Windows/Credits"));
        }

        // ---------------------------------------------------------------- J54

        const string NewVersion = "Canvas/Windows/NewVersionAlert";

        [Fact]
        public void J54_NewerMajorVersion_ForcesTheAlert_WhichOpensTheDownload()
        {
            // The server's appversion of 2.0 is set before Start; the alert then appears on its
            // own once the game has read the config.
            ServerConfig("2.0");
            TutorialsDone();
            Start();
            Until(() => Active(NewVersion), "the alert");
            // The alert's label carries the newVersion text in the current language.
            Assert.Equal(Say("newVersion"), Engine.FindByPath(NewVersion + "/_label").GetComponent<Text>().text);

            // Forced: the back button does not close it; its button opens the server's appurl.
            Assert.True(Game.Key("Escape"));
            Game.Step(0.5f);
            Assert.True(Active(NewVersion));
            Assert.True(Game.Tap(NewVersion + "/_button"));
            // The alert's button opens only the download address from the server's config, and the
            // alert is still shown afterwards.
            Assert.Equal(new[] { "OpenURL http://localhost/idlecity/download" }, Log("OpenURL"));
            Assert.True(Active(NewVersion));
        }

        [Fact]
        public void NewVersion_NewerMinorCloses_SameOrOlderShowsNone()
        {
            // With 1.1 on the server the alert still shows, but Escape closes it.
            ServerConfig("1.1");
            TutorialsDone();
            Start();
            Until(() => Active(NewVersion), "the alert");
            Assert.True(Game.Key("Escape"));
            Game.Step(0.5f);
            Assert.False(Active(NewVersion));

            // For each of the two versions the config is rewritten between Quit and Start, and two
            // seconds are stepped so the config has time to arrive before the alert is checked to
            // be absent.
            foreach (string version in new[] { "1.0.0", "0.9" })
            {
                Game.Quit();
                ServerConfig(version);
                Start();
                Game.Step(2);
                Assert.False(Active(NewVersion));
            }
        }

        // ---------------------------------------------------------------- J55

        [Fact]
        public void J55_Pause_SchedulesTheReminder_ResumeCancelsIt()
        {
            TutorialsDone();
            Start();
            // Pausing schedules exactly one notification.
            Game.Pause();
            string set = Assert.Single(Log("UnityNotificationManager CallStatic SetNotification"));
            // The logged call carries the delay in milliseconds, 86400 × 4 × 1000 = 345,600,000,
            // followed by the product name as title and the localized text.
            Assert.Contains(" " + (86400L * 4 * 1000) + " " + Application.productName + " " + Say("Local_Notification_24Hours"), set);
            // Fields are split on spaces: AndroidJava, the class, CallStatic, SetNotification,
            // then the id at index 4, as in the CancelNotification line below.
            string id = set.Split(' ')[4];
            Assert.Contains(id, PlayerPrefs.GetString("notificationIDs"));

            // Resuming cancels the scheduled id and removes it from notificationIDs.
            Game.Resume();
            Assert.Equal(new[] { "AndroidJava net.agasper.unitynotification.UnityNotificationManager CallStatic CancelNotification " + id },
                Log("CancelNotification"));
            Assert.DoesNotContain(id, PlayerPrefs.GetString("notificationIDs"));
        }

        [Fact]
        public void Notifications_ARunningCinema_AlsoRemindsOfItsEnd()
        {
            // Lets the cinema's video be watched, so a film starts running before the pause.
            Ads.AdNetwork.VideoAvailable = true;
            TutorialsDone();
            Start();
            Game.Step(1);
            Assert.True(Game.Tap("CityCanvas/City/Cinema/CinemaButton"));
            Game.Step(0.5f);
            Assert.True(Game.Tap("Canvas/Windows/WatchVideo/_okButton"));
            // Four seconds after the film starts, the pause schedules both the usual reminder and
            // the cinema one.
            Game.Step(4);
            Game.Pause();
            string[] set = Log("UnityNotificationManager CallStatic SetNotification");
            Assert.Equal(2, set.Length);
            string cinema = Assert.Single(set, l => l.Contains(" " + Application.productName + " " + Say("Local_Notification_Cinema")));
            // Due when the film's two hours end (a few seconds of them have passed).
            long delay = long.Parse(cinema.Split(' ')[5]);
            Assert.InRange(delay, 7190 * 1000L, 7199 * 1000L);

            Game.Resume();
            Assert.Equal(2, Log("CancelNotification").Length);
            // Both ids are cancelled on resume, and the saved list is left as an empty ID array.
            Assert.Equal("{\"ID\":[]}", PlayerPrefs.GetString("notificationIDs"));
        }

        // ---------------------------------------------------------------- J56

        [Fact]
        public void J56_Push_AfterTheManagerTutorial_IdsSavedOnTheUser()
        {
            TutorialsDone();
            Start();
            // The push channel subscription happens on the first start, before any account exists.
            Assert.Single(Log("ParsePush.SubscribeAsync: channel CafeBazaar"));
            SignUp("mayor");
            Game.Quit();
            Start();
            // After signing up and restarting, OneSignal is initialised once and its ids callback
            // is logged once.
            Assert.Single(Log("OneSignal Init appId \"YOUR_ONESIGNAL_APP_ID_CAFEBAZAAR\""));
            string ids = Assert.Single(Log("OneSignal GetIdsAvailable"));
            // The ids reach the server's user record asynchronously, so the test waits for
            // pushToken to appear there.
            Until(() => ServerUser("mayor")["pushToken"] != null, "the push ids on the server");
            JObject user = ServerUser("mayor");
            // The logged player ID and push token must match the ones stored on the user, along
            // with the game's appVersion.
            Assert.Equal(ids, "OneSignal GetIdsAvailable playerID " + user["oneSignalID"] + " pushToken " + user["pushToken"]);
            Assert.Equal(Manager.appVersion, (string)user["appVersion"]);
        }

        [Fact]
        public void Push_NotBeforeTheManagerTutorial()
        {
            // Every tutorial but Manager is done, so the start must not touch OneSignal at all.
            TutorialsDone(Tutorials.Where(t => t != "Manager").ToArray());
            Start();
            Assert.Empty(Log("OneSignal"));
        }

        // ---------------------------------------------------------------- J57

        [Fact]
        public void J57_TrackedActions_UploadedWithTheSync_ThenCleared()
        {
            TutorialsDone();
            Start();
            SignUp("mayor");
            // The tracked New_Account action is sent with the sync into the server's store.
            Until(() => ServerStore().ToString().Contains("New_Account"), "the sync");
            Game.Step(1);
            // A second after the sync, the locally kept history is empty.
            Assert.Equal("", CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString("UserBehaviourHistory"));
        }

        // ---------------------------------------------------------------- J58

        [Fact]
        public void J58_MagnetInterstitial_LoadedAtStart_ShownWhenReceived()
        {
            TutorialsDone();
            Start();
            Game.Step(0.5f);
            Assert.Single(Log("MagnetUnityFacade CallStatic Initialize"));
            Assert.Single(Log("MagnetUnityFacade CallStatic setUnityAdListener com.unity3d.player.UnityPlayer.currentActivity MagnetPlugin"));
            Assert.Single(Log("MagnetUnityFacade CallStatic LoadInterstitial com.unity3d.player.UnityPlayer.currentActivity YOUR_ADUNIT_ID"));
            Assert.Single(Log("onMagnetEventReceived FAILED|"));
            Assert.Empty(Log("ShowInterstitial"));

            Game.Quit();
            // With a video available, the next start's load is answered RECEIVED for the ad unit,
            // and the game then shows the interstitial once.
            Ads.AdNetwork.VideoAvailable = true;
            Start();
            Game.Step(0.5f);
            Assert.Single(Log("onMagnetEventReceived RECEIVED|YOUR_ADUNIT_ID"));
            Assert.Single(Log("MagnetUnityFacade CallStatic ShowInterstitial com.unity3d.player.UnityPlayer.currentActivity"));
        }

        // ---------------------------------------------------------------- J59

        [Fact]
        public void J59_Rotation_SwapsTheCanvases()
        {
            TutorialsDone();
            Start();
            // The game starts in portrait: the portrait view is active and the landscape canvas is
            // not.
            Assert.True(Active("CanvasManager/PortraitCanvas/View"));
            Assert.False(Active("CanvasManager/LandscapeCanvas"));

            // Rotate must report success; a 0.2 second step lets the canvases swap before each
            // check.
            Assert.True(ScenesTools.Rotate("landscape", Game.Output));
            Game.Step(0.2f);
            Assert.False(Active("CanvasManager/PortraitCanvas"));
            Assert.True(Active("CanvasManager/LandscapeCanvas/View"));

            Assert.True(ScenesTools.Rotate("portrait", Game.Output));
            Game.Step(0.2f);
            Assert.True(Active("CanvasManager/PortraitCanvas/View"));
            Assert.False(Active("CanvasManager/LandscapeCanvas"));
        }

        // ---------------------------------------------------------------- J62

        [Fact]
        public void J62_SplashAndIntroVideosPlay()
        {
            // A first start with no tutorial done plays the splash, then the intro trailer.
            Start();
            Game.Step(1);
            Assert.Equal(new[] { "PlayFullScreenMovie valratro_splash.m4v", "PlayFullScreenMovie kingofwealth_trailer.mp4" },
                Log("PlayFullScreenMovie"));

            // Once the agreement is done, a start plays only the splash.
            Game.Quit();
            // With only the Agreement tutorial marked done, the restart plays the splash alone.
            TutorialsDone("Agreement");
            Start();
            Game.Step(1);
            Assert.Equal(new[] { "PlayFullScreenMovie valratro_splash.m4v" }, Log("PlayFullScreenMovie"));

            // The Myket build's intro.
            Game.Quit();
            Environment.SetEnvironmentVariable("GAME_MARKET", "Myket");
            // A fresh device folder, where the agreement isn't done, with this market set plays
            // the splash followed by the market's own trailer.
            Start(Path.Combine(Root, "device2"));
            Game.Step(1);
            Assert.Equal(new[] { "PlayFullScreenMovie valratro_splash.m4v", "PlayFullScreenMovie Jiringland_trailer.mp4" }, Log("PlayFullScreenMovie"));
        }
    }
}
