// Starts the game through the host's own scenes, each test as a fresh process on its own
// temporary device and server folders.
using System;
using System.IO;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using Host;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public abstract class GameTest : IDisposable
    {
        public static readonly string[] Tutorials =
        {
            "Agreement", "BackStory", "BeginOfTheGame", "NewFactory", "Manager", "ComeBack", "Cinema", "Mine",
            "SignUp", "Population", "PopulatedFactory", "Gocha", "Rate", "ShemshGenerator"
        };

        protected readonly string Root = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        protected string DataDir => Path.Combine(Root, "device");
        protected string ServerDir => Path.Combine(Root, "server");
        protected GameHost Game;

        protected GameTest()
        {
            System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            // No video is ready unless a test says so.
            Ads.AdNetwork.VideoAvailable = false;
            // The start settings as the program has them unset; a test sets its own before it starts the game.
            Environment.SetEnvironmentVariable("GAME_MARKET", null);
            Environment.SetEnvironmentVariable("GAME_PLATFORM_USER", null);
        }

        /// <summary>Writes saved values on the device before the game starts, as an earlier run would have.</summary>
        protected void Saved(string key, string value, string dataDir = null)
        {
            Application.SetPersistentDataPath(dataDir ?? DataDir);
            Directory.CreateDirectory(dataDir ?? DataDir);
            Engine.Reset();
            ObscuredPrefs.SetString(key, value);
        }

        /// <summary>Marks tutorials as done on the device (all of them when none is named).</summary>
        protected void TutorialsDone(params string[] names)
        {
            foreach (string name in names.Length == 0 ? Tutorials : names) Saved("Tutorial_" + name, "True");
            Saved("IsBackStoryFinished", "True");
        }

        protected GameHost Start(string dataDir = null)
        {
            Game = GameHost.Start(dataDir ?? DataDir, ServerDir);
            Game.Output = TextWriter.Null;
            return Game;
        }

        /// <summary>Frames run while the server (other threads) answers, until the condition holds (at most 30 s).</summary>
        protected void Until(Func<bool> condition, string what = "the condition")
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > 30)
                    Assert.Fail("timed out waiting for " + what + "\n" + string.Join("\n", Engine.Errors) + "\n" + Game.Show());
                Game.Step(GameHost.FrameTime);
                System.Threading.Thread.Sleep(2);
            }
        }

        /// <summary>The settings window's button to the register window, to sign in or to sign up.</summary>
        protected void OpenRegister(bool signIn)
        {
            Assert.True(Game.Tap("Canvas/Header/UserButton"));
            Game.Step(0.5f);
            Assert.True(Game.Tap("Canvas/Windows/UserSetting/SignUpPanel/" + (signIn ? "SignInButton" : "SignUpButton")));
            Game.Step(0.5f);
        }

        /// <summary>Name and password typed into the open register window, then OK.</summary>
        protected void Submit(string name, string password)
        {
            if (name != null) Assert.True(Game.Type("Canvas/Windows/Register/UserName", name));
            if (password != null) Assert.True(Game.Type("Canvas/Windows/Register/Password", password));
            Assert.True(Game.Tap("Canvas/Windows/Register/OkButton"));
        }

        /// <summary>The player signs up by taps; then signed in, synced, and the user's DataCode on the server.</summary>
        protected void SignUp(string name)
        {
            OpenRegister(false);
            Submit(name, "secret");
            Until(() => UserManager.instance.currentUser != null && UserManager.instance.isSynced && UserManager.instance.firstSynced
                && ServerUser(name)?["DataCode"] != null, "the sign-up and the first sync");
        }

        /// <summary>The server's store as its file holds it now.</summary>
        protected JObject ServerStore() => JObject.Parse(File.ReadAllText(Path.Combine(ServerDir, "store.json")));

        protected static JObject ServerUser(JObject store, string name) =>
            store["users"].Children<JProperty>().Select(p => (JObject)p.Value).FirstOrDefault(u => (string)u["username"] == name);

        protected JObject ServerUser(string name) => ServerUser(ServerStore(), name);

        /// <summary>The player hires F1's manager in the main menu's managers list, then goes back.</summary>
        protected void HireManager()
        {
            Game.Step(0.2f);
            Assert.True(Game.Tap("Canvas/Bottom/MenuButton"));
            Assert.True(Game.Tap("Canvas/Windows/MainMenu/ManagersButton"));
            Assert.True(Game.Tap("CityCanvas/City/Floors/Floor1/Menus/_managerView/_hireButton"));
            Assert.True(Game.Tap("Canvas/Bottom/CloseButton"));
        }

        /// <summary>Where a test class takes xunit's output, Screen() writes the screen there too.</summary>
        protected ITestOutputHelper Out;

        /// <summary>The screen as Show() prints it.</summary>
        protected string Screen()
        {
            string screen = Game.Show();
            Out?.WriteLine(screen);
            return screen;
        }

        protected static GameManager Manager => GameManager.instance;
        protected static City City => GameManager.instance.GetCurrentCityOnlyForBotTest();

        public void Dispose()
        {
            // Server calls answer on other threads: let those of this run end before the next starts.
            System.Threading.Thread.Sleep(150);
            Ads.AdNetwork.VideoAvailable = true;
            try { Directory.Delete(Root, true); } catch (Exception) { }
        }
    }
}
