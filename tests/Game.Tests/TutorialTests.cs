// The tutorials (J47): each state run by a player's taps from its trigger, saved as done, and the
// rules they hold the rest of the game to (saving, the back key).
using CodeStage.AntiCheat.ObscuredTypes;
using Host;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Each test drives the game only by tapping object paths and stepping simulated time. It then
    /// checks three things: the tutorial mode, the "Tutorial_" flags read back after quitting, and
    /// the shown UI. Most tests reach a later state through StartSaved, which marks earlier
    /// tutorials as done and loads a city edited for that state's trigger.
    /// </summary>
    public class TutorialTests : GameTest
    {
        /// <summary>
        /// Path of the dialog panel that Next taps; the same path serves every dialog step, so any
        /// state can be advanced without knowing its text.
        /// </summary>
        const string Panel = "Canvas/Tutorial/ClickablePanel";
        const string Factory1 = "CityCanvas/City/Floors/Floor1/Factory/F1_View/Building/ActionButton";
        const string LevelUpMode = "Canvas/Bottom/LevelUpModeButton";

        /// <summary>
        /// Fails with the path in the message when the tap is refused. Bare Game.Tap calls
        /// elsewhere either assert that a tap is refused or ignore the result.
        /// </summary>
        void Tap(string path) { Assert.True(Game.Tap(path), "tap " + path); }

        /// <summary>A dialog step: it takes a tap once its reading time (0.5 s, 0.9 s in the shop) has passed.</summary>
        void Next() { Game.Step(1); Tap(Panel); }

        /// <summary>
        /// Finds a factory of the current city by name, such as "F1", the first floor's factory in
        /// these tests.
        /// </summary>
        static Factory F(string name) => Manager.GetCurrentCityFactoryObject(name);
        /// <summary>
        /// IsInTutorialMode is an instance method that is not public, so it is invoked by
        /// reflection on the singleton; the cast expects it to return a bool.
        /// </summary>
        static bool InTutorial => (bool)typeof(TutorialManager).GetMethod("IsInTutorialMode",
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(TutorialManager.instance, null);
        /// <summary>
        /// Tutorial states are stored in obscured prefs under "Tutorial_" plus the state's name,
        /// and the tests compare the value with "True" or "False".
        /// </summary>
        static string Flag(string name) => ObscuredPrefs.GetString("Tutorial_" + name);
        /// <summary>
        /// The tests search this text for object paths and for "path: text" entries of labels, as
        /// in the Cinema test.
        /// </summary>
        string Info => Game.Show();

        /// <summary>Taps the first factory, letting each job end, until money passes the amount.</summary>
        void EarnWithFirstFactory(double amount)
        {
            // Stops as soon as money exceeds the amount, or after 200 rounds, so a factory that
            // never pays fails the assert below instead of hanging; each round taps and waits 1.1
            // s.
            for (int i = 0; i < 200 && Manager.GetCurrentCityMoney() <= amount; i++)
            {
                Game.Tap(Factory1);
                Game.Step(1.1f);
            }
            Assert.True(Manager.GetCurrentCityMoney() > amount);
        }

        /// <summary>
        /// A player who finished the named tutorials and then played on: the city saved with that
        /// money (and other saved city values), the game started again.
        /// </summary>
        void StartSaved(double money, string[] done, string field = null, JToken value = null, int shemsh = 0)
        {
            // Order matters: the flags are set first, so the first run skips those tutorials and
            // its Quit writes a city save, which is then edited and loaded by the second Start.
            TutorialsDone(done);
            Start();
            Game.Quit();
            // The saved city is JSON; money is always overwritten, plus one more field when given,
            // e.g. "residentPopulation" set to 10 or "sessionEarning" to 2e14.
            var city = JObject.Parse(ObscuredPrefs.GetString("Iran_Data"));
            city["money"] = money;
            if (field != null) city[field] = value;
            Saved("Iran_Data", city.ToString());
            // The gem balance is kept in plain PlayerPrefs under the soomla currency key, so it is
            // written as text there and flushed with Save before the restart.
            PlayerPrefs.SetString("soomla.currency." + CustomIStoreAsset.GEM_CURRENCY_ITEM_ID + ".balance", shemsh.ToString());
            PlayerPrefs.Save();
            Start();
            Game.Step(1);
        }

        /// <summary>
        /// Takes every name in the Tutorials list up to and including the given one, keeping the
        /// list's order; a name not in the list has index -1, so the result is then empty.
        /// </summary>
        static string[] Upto(string last) => System.Array.FindAll(Tutorials, t => System.Array.IndexOf(Tutorials, t) <= System.Array.IndexOf(Tutorials, last));

        /// <summary>Quits and starts again: the state is saved as done and does not come back.</summary>
        void AssertSavedAsDone(string name)
        {
            // The state must already be over before quitting, and its flag is read only after
            // Quit. The two seconds after the restart give a state that was not saved time to show
            // again.
            Assert.False(InTutorial);
            Game.Quit();
            Assert.Equal("True", Flag(name));
            Start();
            Game.Step(2);
            Assert.False(InTutorial);
        }

        const string Menu = "Canvas/Bottom/MenuButton";
        /// <summary>
        /// Ends with a slash so a button name can be appended directly.
        /// </summary>
        const string MainMenu = "Canvas/Windows/MainMenu/";

        [Fact]
        public void FirstSessionAgreementBackStoryBeginAndNewFactoryAreSavedAsDone()
        {
            // No tutorial flags are set, so a fresh start opens the Agreement.
            Start();
            // Agreement: readable after its eight seconds, OK only once the box is ticked.
            Game.Step(1);
            Assert.Contains("Canvas/Tutorial/Frame/_infoLabel", Info);
            // The box refuses a tap after one second, and OK refuses one after ten seconds while
            // the box is unticked; only then are the taps made that must pass.
            Assert.False(Game.Tap("Canvas/Tutorial/Agreement/Panel/AgreeCheckBox"));
            Game.Step(9);
            Assert.False(Game.Tap("Canvas/Tutorial/Agreement/Panel/OkButton"));
            Tap("Canvas/Tutorial/Agreement/Panel/AgreeCheckBox");
            Tap("Canvas/Tutorial/Agreement/Panel/OkButton");
            // BackStory: four panels.
            for (int i = 0; i < 4; i++) Next();
            // BeginOfTheGame: the first factory works, the player levels it up and earns the next factory's price.
            Next();
            Tap(Factory1);
            Game.Step(2);
            // The first tap and two seconds leave the factory at level 1;
            // GetFactoryLevelUpPrice(1) is the price to leave that level, earned before level-up
            // mode opens.
            Assert.Equal(1, F("F1").GetFactoryLevel());
            EarnWithFirstFactory(F("F1").GetFactoryLevelUpPrice(1));
            Tap(LevelUpMode);
            Game.Step(1);
            Tap("CityCanvas/City/Floors/Floor1/Factory/F1_View/LevelUp/LevelUpButton");
            Game.Step(1);
            // The same button closes level-up mode again before the level is checked.
            Tap(LevelUpMode);
            Game.Step(1);
            Assert.Equal(2, F("F1").GetFactoryLevel());
            // The target is the second factory's required money from the balance data; the
            // NewFactory dialog is expected once it is passed.
            EarnWithFirstFactory(BalanceDataManager.GetFactoryRequirementMoneyWithName("F2"));
            Game.Step(1);
            // NewFactory: open the second floor's shop and build.
            Next();
            Tap("CityCanvas/City/Floors/Floor2/LockScreen/BuildSign/BuildButton");
            Next();
            Tap("CityCanvas/City/Floors/Floor2/Menus/FactoryShop/Item1/BuyButton");
            Next();
            // A bought factory is no longer forSale; the same check after the restart shows the
            // purchase was saved.
            Assert.NotEqual(Factory.State.forSale, F("F2").GetFactoryState());
            Assert.False(InTutorial);
            Assert.True(TutorialManager.instance.CanSave());

            Game.Quit();
            // All four first-session states must read "True" after this one session.
            foreach (string name in new[] { "Agreement", "BackStory", "BeginOfTheGame", "NewFactory" }) Assert.Equal("True", Flag(name));
            Start();
            Game.Step(2);
            Assert.False(InTutorial);
            // After the restart not even the tutorial frame is shown, which is more than tutorial
            // mode being off.
            Assert.DoesNotContain("Canvas/Tutorial/Frame", Info);
            Assert.NotEqual(Factory.State.forSale, F("F2").GetFactoryState());
        }

        /// <summary>Opens the managers list from the main menu and hires the manager of that floor.</summary>
        void HireManager(int floor)
        {
            // Each tap is followed by one second so the opened window is ready for the next tap.
            Tap(Menu);
            Game.Step(1);
            Tap(MainMenu + "ManagersButton");
            Game.Step(1);
            Tap("CityCanvas/City/Floors/Floor" + floor + "/Menus/_managerView/_hireButton");
            Game.Step(1);
        }

        [Fact]
        public void ManagerRunsWhenMoneyPassesTheFirstManagersPrice()
        {
            // With states up to NewFactory done and 150 money, the Manager state must already be
            // running once loading ends.
            StartSaved(150, Upto("NewFactory"));
            Assert.True(InTutorial);
            Next();
            HireManager(1);
            Assert.True(F("F1").GetFactoryManager());
            // Closing the managers window ends the Manager state.
            Tap("Canvas/Bottom/CloseButton");
            Game.Step(1);
            AssertSavedAsDone("Manager");
        }

        [Fact]
        public void ComeBackRunsWhenTheSecondFactorysManagerIsHired()
        {
            StartSaved(3000, Upto("Manager"));
            // The second factory is bought here without any tutorial; only hiring its manager
            // starts ComeBack.
            Tap("CityCanvas/City/Floors/Floor2/LockScreen/BuildSign/BuildButton");
            Game.Step(1);
            Tap("CityCanvas/City/Floors/Floor2/Menus/FactoryShop/Item1/BuyButton");
            Game.Step(1);
            Assert.False(InTutorial);
            HireManager(2);
            Assert.True(InTutorial);
            Next();
            Next();
            AssertSavedAsDone("ComeBack");
        }

        [Fact]
        public void SavingWaitsForBothBeginOfTheGameAndNewFactory()
        {
            // Agreement and BackStory done; then only one of the two; saving (on quit) waits for both.
            TutorialsDone("Agreement", "BackStory");
            // These three pairs are the cases where at least one of the two is not done; in each
            // the game must refuse to save, and Quit must write no city.
            foreach (string[] pair in new[] { new[] { "False", "False" }, new[] { "True", "False" }, new[] { "False", "True" } })
            {
                Saved("Tutorial_BeginOfTheGame", pair[0]);
                Saved("Tutorial_NewFactory", pair[1]);
                Start();
                Assert.False(TutorialManager.instance.CanSave());
                Game.Quit();
                Assert.Equal("", ObscuredPrefs.GetString("Iran_Data"));
            }
            // Once both are marked done, CanSave holds and Quit writes the city data.
            TutorialsDone("BeginOfTheGame", "NewFactory");
            Start();
            Assert.True(TutorialManager.instance.CanSave());
            Game.Quit();
            Assert.NotEqual("", ObscuredPrefs.GetString("Iran_Data"));
        }

        [Fact]
        public void BackKeyIsIgnoredInATutorialAndAsksToQuitOtherwise()
        {
            Start();
            Game.Step(1);
            Assert.True(InTutorial);
            // While the first tutorial shows, Escape must leave the selection menu closed.
            Game.Key("Escape");
            Game.Step(0.5f);
            Assert.False(GUIManager.instance._selectionMenuView.gameObject.activeSelf);
            Game.Quit();

            // Called with no names, after which the test expects Escape to open the selection
            // menu, so no tutorial is in the way.
            TutorialsDone();
            Start();
            Game.Key("Escape");
            Game.Step(0.5f);
            Assert.True(GUIManager.instance._selectionMenuView.gameObject.activeSelf);
        }

        [Fact]
        public void GochaRunsWhenTheGochaListFirstOpens()
        {
            // With zero money and states up to PopulatedFactory done, nothing runs until the list
            // is opened.
            StartSaved(0, Upto("PopulatedFactory"));
            Assert.False(InTutorial);
            Tap(Menu);
            Game.Step(1);
            Tap(MainMenu + "GochasButton");
            Game.Step(1);
            Assert.True(InTutorial);
            Next();
            Next();
            AssertSavedAsDone("Gocha");
        }

        [Fact]
        public void PopulatedFactoryRunsWhenTheShopOpensWithTenPeople()
        {
            // Ten residents are written into the saved city; opening the second floor's shop then
            // starts the state within 0.1 s.
            StartSaved(0, Upto("Population"), "residentPopulation", 10);
            Assert.False(InTutorial);
            Tap("CityCanvas/City/Floors/Floor2/LockScreen/BuildSign/BuildButton");
            Game.Step(0.1f);
            Assert.True(InTutorial);
            Next();
            Next();
            AssertSavedAsDone("PopulatedFactory");
        }

        /// <summary>Builds the first factory of each floor from the second up to that floor (the last two are unlocked with gold first).</summary>
        void BuildFloorsUpTo(int floor)
        {
            for (int i = 2; i <= floor; i++)
            {
                // Floors 7 and up need a gold unlock before their build sign, so tests going that
                // far pass shemsh: 100 to StartSaved.
                if (i >= 7)
                {
                    Tap("CityCanvas/City/Floors/Floor" + i + "/LockScreen/LockSign/UnlockButton");
                    Game.Step(1);
                }
                Tap("CityCanvas/City/Floors/Floor" + i + "/LockScreen/BuildSign/BuildButton");
                Game.Step(1);
                Tap("CityCanvas/City/Floors/Floor" + i + "/Menus/FactoryShop/Item1/BuyButton");
                Game.Step(1);
            }
        }

        void LevelUpFirstFactory()
        {
            // Opens level-up mode and levels the first factory once but leaves the mode open;
            // callers tap LevelUpMode again when they need it closed.
            Tap(LevelUpMode);
            Game.Step(1);
            Tap("CityCanvas/City/Floors/Floor1/Factory/F1_View/LevelUp/LevelUpButton");
            Game.Step(1);
        }

        [Fact]
        public void CinemaRunsWhenTheSixthFactoryIsBought()
        {
            // With 2e6 money, buying the sixth floor's factory is the trigger checked right after.
            StartSaved(2e6, Upto("ComeBack"));
            BuildFloorsUpTo(6);
            Assert.True(InTutorial);
            // The intro text comes from the localization manager, so the check holds in any
            // language.
            Assert.Contains("Frame/_infoLabel: " + LocalizationManager.instance.GetString("Tut_Cinema_DialogIntro"), Info);
            Next();
            Game.Step(2);
            Tap("CityCanvas/City/Cinema/CinemaButton");
            Game.Step(1);
            AssertSavedAsDone("Cinema");
        }

        [Fact]
        public void MineRunsWhenMoneyPassesTheFirstGemsPriceForASyncedPlayer()
        {
            // The mine needs the player's gem count from the server: a registered, synced player.
            StartSaved(FormulaManager.GemPrice(0, 1) + 1000, Upto("Cinema"));
            // Signing up registers the player; Until then waits for the private gemCount field,
            // read by reflection, to equal 0.
            SignUp("mayor");
            Until(() => (int)typeof(GameManager).GetField("gemCount", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(Manager) == 0);
            Tap("Canvas/Windows/UserSetting/_closeButton");
            // Money was set 1000 above the first gem price; a factory tap and two seconds let the
            // Mine state start.
            Tap(Factory1);
            Game.Step(2);
            Assert.True(InTutorial);
            Next();
            Next();
            Tap("CityCanvas/City/Mine/MineButton");
            Game.Step(1);
            for (int i = 0; i < 4; i++) Next();
            AssertSavedAsDone("Mine");
        }

        [Fact]
        public void SignUpRunsOnALevelUpOnceTheCinemaIsOpen()
        {
            // Population done and eleven people to come: a level-up before the cinema opens leaves the sign-up for after it.
            StartSaved(2e6, [.. Upto("ComeBack"), "Population"], "sessionEarning", 2e14);
            // A level-up before the cinema, with the mode closed again, must start nothing yet.
            LevelUpFirstFactory();
            Tap(LevelUpMode);
            Assert.False(InTutorial);
            BuildFloorsUpTo(6);
            Next();
            Game.Step(2);
            Tap("CityCanvas/City/Cinema/CinemaButton");
            Game.Step(1);
            // The same level-up after the cinema has opened now starts SignUp.
            LevelUpFirstFactory();
            Assert.True(InTutorial);
            Next();
            Tap("CityCanvas/City/Leaderboard/LeaderboardButton");
            Game.Step(1);
            Tap("Canvas/Windows/Ranking/GoToProfile/ProfileButton");
            Game.Step(1);
            Tap("Canvas/Windows/UserSetting/SignUpPanel/SignUpButton");
            Game.Step(1);
            Next();
            AssertSavedAsDone("SignUp");
        }

        [Fact]
        public void PopulationRunsOnALevelUpWhenAResetWouldBringElevenPeople()
        {
            // Only SignUp and earlier are done, so the first level-up starts Population at once.
            StartSaved(1000, Upto("SignUp"), "sessionEarning", 2e14);
            LevelUpFirstFactory();
            Assert.True(InTutorial);
            Next();
            Next();
            Tap(Menu);
            // The prize button, held back by the tutorial from here, stops pulsing.
            Vector3 prize = GUIManager.instance._PrizeButton.transform.localScale;
            // Ten steps of 0.1 s with the scale unchanged: a full second without any pulse.
            for (int i = 0; i < 10; i++) { Game.Step(0.1f); Assert.Equal(prize, GUIManager.instance._PrizeButton.transform.localScale); }
            Tap(MainMenu + "PopulationButton");
            Game.Step(1);
            Next();
            Next();
            Next();
            Tap("Canvas/Windows/Reset/resetButton");
            Game.Step(1);
            Tap("Canvas/Windows/ResetConfirmation/acceptButton");
            Game.Step(2);
            AssertSavedAsDone("Population");
        }

        [Fact]
        public void RateNotNowLeavesItForTheNextManagerAndOkOpensTheRatingPage()
        {
            // 3e9 money and 100 gems pay for floors 2 to 8, including the two gold unlocks.
            StartSaved(3e9, Upto("Gocha"), shemsh: 100);
            BuildFloorsUpTo(8);
            // Hiring the sixth floor's manager brings up the rate dialog.
            HireManager(6);
            Assert.Contains("Canvas/Tutorial/Rate/Frame/Panel/NotNowButton", Info);
            Tap("Canvas/Tutorial/Rate/Frame/Panel/NotNowButton");
            Game.Step(1);
            Assert.DoesNotContain("NotNowButton", Info);
            Assert.False(InTutorial);
            Game.Quit();
            // Not now saves Rate as "False", so after the restart the dialog can come back.
            Assert.Equal("False", Flag("Rate"));

            Start();
            Game.Step(1);
            // Not now once more; the next manager in the same session asks again.
            HireManager(7);
            Tap("Canvas/Tutorial/Rate/Frame/Panel/NotNowButton");
            Game.Step(1);
            HireManager(8);
            // OK is shown to work by a new entry in the engine's device log, not only by the flag.
            int logged = Engine.DeviceLog.Count;
            Tap("Canvas/Tutorial/Rate/Frame/Panel/OkButton");
            Game.Step(1);
            Assert.True(Engine.DeviceLog.Count > logged);
            AssertSavedAsDone("Rate");
        }

        [Fact]
        public void ShemshGeneratorRunsWhenTheExtraFloorIsBuilt()
        {
            // The last two floors are unlocked with gold; the extra floor's sign shows once the last floor's factory loads.
            StartSaved(1e9, Upto("Rate"), shemsh: 100);
            BuildFloorsUpTo(8);
            Assert.False(InTutorial);
            // Building the extra floor starts the ShemshGenerator state.
            Tap("CityCanvas/City/ExtraFloor/Sign/BuildButton");
            Game.Step(1);
            Assert.True(InTutorial);
            Next();
            Next();
            Next();
            Tap("CityCanvas/City/ExtraFloor/GemGenerator/TapButton");
            Game.Step(1);
            Next();
            AssertSavedAsDone("ShemshGenerator");
        }
    }
}
