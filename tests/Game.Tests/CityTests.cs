// J1 to J14: start, save and resume, offline earnings and the idle economy, driven as a player
// drives them (taps by path, game time by Step), and the rules they rest on.
using System;
using System.IO;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using Host;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Checks the city economy end to end, both as played through the host and as computed by the
    /// game's rules. Tests start the game, tap scene paths, advance time with Game.Step, and read
    /// the city through Manager, City, GUIManager, ObscuredPrefs and the screen dump. State is
    /// injected with chat broadcasts (Earn, Chat) or by rewriting the saved city JSON before a
    /// restart. Pause, Resume, Quit and Start exercise saving and reloading. The last tests call
    /// FormulaManager and the gocha and save logic directly, pinning down the numbers the
    /// play-through tests depend on.
    /// </summary>
    public class CityTests : GameTest
    {
        const string Floors = "CityCanvas/City/Floors/";
        const string F1Action = Floors + "Floor1/Factory/F1_View/Building/ActionButton";
        const string Dialog = "Canvas/Windows/SelectionMenu/";
        const string Offline = "Canvas/Windows/OfflineActivityResult/";

        /// <summary>
        /// Posts one chat with either a double or an int payload; the unused one stays 0.
        /// </summary>
        static void Chat(ChatType type, double d = 0, int i = 0)
        {
            ChatRoom.Chat(new ChatEventArgs { chatType = type, doubleValue = d, intValue = i });
        }

        /// <summary>Money the city earned (as a factory's revenue does), counted at the next tick.</summary>
        void Earn(double money)
        {
            Chat(ChatType.RevenueGenerated, money);
            Game.Step(0.2f);
        }

        double Money => Manager.GetCurrentCityMoney();

        /// <summary>
        /// A tap that finds nothing fails the test with the path and the whole screen dump, showing
        /// what was there instead.
        /// </summary>
        void Tap(string path) { Assert.True(Game.Tap(path), "tap " + path + "\n" + Game.Show()); }

        void StartCity()
        {
            TutorialsDone();
            Start();
            Game.Step(1);
        }

        [Fact]
        public void J1_Start_LoadsTheStartCityWithItsStaticFactory()
        {
            Start();
            Game.Step(1);
            Assert.Equal(Scenes.MainName, Engine.ActiveSceneName);
            Assert.Equal(CityType.Iran, City.GetCityType());
            // A new install defaults to English.
            Assert.Equal("en", PlayerPrefs.GetString("defaultLanguage"));
            Assert.False(GUIManager.instance._cityLoadingView.gameObject.activeSelf);
            // F1 exists from the start and stays idle until it is tapped.
            Assert.Equal(Factory.State.idle, City.GetFactoryObjectWithName("F1").GetFactoryState());
            Assert.Contains(F1Action, Game.Show());
            // The start's IP lookup gives this machine's address, which the server keeps as the installation.
            string store = Path.Combine(ServerDir, "store.json");
            Until(() => File.Exists(store) && File.ReadAllText(store).Contains("\"installs\""), "the installation info");
            string ip = (string)JObject.Parse(File.ReadAllText(store))["installs"][0]["ip"];
            // Only checks that the value parses as an IP address; no particular address is
            // expected.
            Assert.True(System.Net.IPAddress.TryParse(ip, out _), ip);

            // Every other market's build starts a new player in Heaven.
            Game.Quit();
            // The market comes from GAME_MARKET, so it is set before the second Start.
            Environment.SetEnvironmentVariable("GAME_MARKET", "GooglePlay");
            // A separate device folder gives a new player with no save.
            Start(System.IO.Path.Combine(Root, "device2"));
            Assert.Equal(CityType.Heaven, City.GetCityType());
        }

        [Fact]
        public void J1_BalanceFileWithWrongChecksum_IsRefused()
        {
            StartCity();
            var data = (SerializeDataObject)UnityEngine.Object.FindObjectOfType(typeof(SerializeDataObject));
            TextAsset[] files = SceneKit.Get<TextAsset[]>(data, "balanceDatas");
            // Raises the BaseRevenue values of 1 to 1000 in the file's escaped text; the original
            // name is kept so the changed asset stands in its place.
            var changed = new TextAsset(files[0].text.Replace("BaseRevenue value=\\\"1\\\"", "BaseRevenue value=\\\"1000\\\""));
            changed.name = files[0].name;
            // Guards that the replacement matched; an unchanged file would make the refusal check
            // meaningless.
            Assert.NotEqual(files[0].text, changed.text);
            files[0] = changed;
            Game.Pause();
            Game.Resume();
            Game.Step(2);
            // After Pause and Resume the altered file keeps the city from loading, and the loading
            // view stays up.
            Assert.False(Game.CityLoaded());
            Assert.True(GUIManager.instance._cityLoadingView.gameObject.activeSelf);
        }

        [Fact]
        public void J2_PauseSaves_ResumeReloadsTheSameCity()
        {
            StartCity();
            Earn(1000);
            HireManager();
            // LevelUpCommand(4) on a level-1 factory gives level 5.
            City.GetFactoryObjectWithName("F1").LevelUpCommand(4);
            double money = Money;
            Game.Pause();
            // Pausing writes the city under the Iran_Data key.
            Assert.False(string.IsNullOrEmpty(ObscuredPrefs.GetString("Iran_Data")));
            Game.Resume();
            Game.Step(1);
            Assert.True(Game.CityLoaded());
            Factory f1 = City.GetFactoryObjectWithName("F1");
            Assert.Equal(5, f1.GetFactoryLevel());
            Assert.True(f1.GetFactoryManager());
            // Up to 20 may be earned by the manager around the reload.
            Assert.InRange(Money, money, money + 20);
        }

        [Fact]
        public void J2_BackKey_ClosesTheTopWindow_ElseAsksToQuit()
        {
            StartCity();
            Tap("Canvas/Bottom/MenuButton");
            Tap("Canvas/Windows/MainMenu/UpgradesButton");
            Assert.True(GUIManager.instance._upgradeView.gameObject.activeSelf);
            // Escape closes the top window first; with none open, the next Escape opens the quit
            // dialog.
            Game.Key("Escape");
            Game.Step(0.1f);
            Assert.False(GUIManager.instance._upgradeView.gameObject.activeSelf);
            Game.Key("Escape");
            Game.Step(0.1f);
            Assert.True(GUIManager.instance._selectionMenuView.gameObject.activeSelf);
            Tap(Dialog + "_okButton");
            Game.Step(0.5f);
            Assert.True(Engine.QuitRequested);
            // The city is saved by the time the quit is requested.
            Assert.False(string.IsNullOrEmpty(ObscuredPrefs.GetString("Iran_Data")));
        }

        [Fact]
        public void J3_OfflineTime_PaysManagedFactories_AndTheVideoDoublesIt()
        {
            StartCity();
            Earn(100);
            HireManager();
            Game.Pause();
            var city = JObject.Parse(ObscuredPrefs.GetString("Iran_Data"));
            // Moving the last appearance back 3600 s fakes an hour away. Zeroing the money makes
            // the offline pay the only money the city has.
            city["lastAppearanceTime"] = city.Value<double>("lastAppearanceTime") - 3600;
            city["money"] = 0;
            Saved("Iran_Data", city.ToString());
            Ads.AdNetwork.VideoAvailable = true;
            Start();
            Game.Step(1);
            double offline = Money;
            // A managed F1 earns 1 a second: 3600, give or take the seconds stepped.
            Assert.InRange(offline, 3590, 3610);
            Assert.Contains(Offline + "_offlineMoneyLabel/onlyMoneyLabel/_label: 3,60", Game.Show());
            Tap(Offline + "_adButton");
            Game.Step(0.5f);
            Tap(Dialog + "_okButton");
            Game.Step(5);
            // The video doubles the offline pay; the upper margin allows for revenue earned during
            // the 5 s step.
            Assert.InRange(Money, 2 * offline - 1, 2 * offline + 10);
            Assert.Contains(Offline + "_offlineMoneyLabel/onlyMoneyLabel/_label: 7,2", Game.Show());
            Tap(Offline + "_closeButton");
            Assert.DoesNotContain(Offline, Game.Show());
        }

        [Fact]
        public void J4_RunningAFactory_AddsItsRevenue()
        {
            StartCity();
            Tap(F1Action);
            Game.Step(1.2f);
            // One run of F1 takes about a second and pays 1.
            Assert.Equal(1, Money);
            Game.Step(2);
            Assert.Contains("Canvas/Header/Money/onlyMoneyLabel/_label: 1\n", Game.Show());
        }

        [Fact]
        public void J5_BuildingAFactoryWithMoney_CostsItsPrice()
        {
            StartCity();
            Earn(50);
            Tap(Floors + "Floor2/LockScreen/BuildSign/BuildButton");
            // The open shop's row follows the money.
            Assert.Contains(Floors + "Floor2/Menus/FactoryShop/Item1/BuyButton (disabled)", Game.Show());
            Earn(50);
            Tap(Floors + "Floor2/Menus/FactoryShop/Item1/BuyButton");
            Game.Step(0.2f);
            // 100 - 40: the first item on floor 2 costs 60.
            Assert.Equal(40, Money);
            Assert.Equal(Factory.State.idle, City.GetFactoryObjectWithName("F2").GetFactoryState());
            Assert.Contains(Floors + "Floor2/Factory/F2_View/Building/ActionButton", Game.Show());
        }

        [Fact]
        public void J6_PopulationLockedFactory_WithShemsh_OrTheNotEnoughGemDialog()
        {
            StartCity();
            Earn(100);
            string buy = Floors + "Floor2/Menus/FactoryShop/Item2/BuyButton";
            Tap(Floors + "Floor2/LockScreen/BuildSign/BuildButton");
            Tap(buy);
            Game.Step(0.1f);
            // Item2 asks for Shemsh; with none, the not-enough dialog shows.
            Assert.Contains("Not enough gold", Game.Show());
            Tap(Dialog + "_cancelButton");
            Chat(ChatType.ShemshCrafted, i: 60);
            Tap(buy);
            Game.Step(0.1f);
            Tap(Dialog + "_okButton");
            Game.Step(0.2f);
            // 60 - 50 = 10 Shemsh remain, and the money stays at 100.
            Assert.Equal(10, Manager.GetShemshCount());
            Assert.Equal(100, Money);
            Assert.Equal(Factory.State.idle, City.GetFactoryObjectWithName("F10").GetFactoryState());
        }

        [Fact]
        public void J7_LevelUp_x1_x10_x100_AndNothingWithoutMoney()
        {
            // A device whose numbers take a decimal comma reads the balance file's dot decimals all the same.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("fa-IR");
            StartCity();
            Factory f1 = City.GetFactoryObjectWithName("F1");
            // Two levels from level 1 at base 4 and rate 1.07: 4 × (1 + 1.07) = 8.28.
            Assert.Equal(4 * (1 + 1.07), f1.GetFactoryLevelUpPrice(2), 4);
            string levelUp = Floors + "Floor1/Factory/F1_View/LevelUp/LevelUpButton";
            Tap("Canvas/Bottom/LevelUpModeButton");
            Game.Step(0.5f);
            // Without money the tap is refused, and the level stays 1.
            Assert.False(Game.Tap(levelUp));
            Assert.Equal(1, f1.GetFactoryLevel());
            Earn(1e9);
            Tap(levelUp);
            Assert.Equal(2, f1.GetFactoryLevel());
            // Each AmountButton press moves to the next step: first ×10 (2 to 12), then ×100 (12
            // to 112).
            Tap("Canvas/Bottom/LevelUpSection/AmountButton");
            Tap(levelUp);
            Assert.Equal(12, f1.GetFactoryLevel());
            Tap("Canvas/Bottom/LevelUpSection/AmountButton");
            double before = Money;
            // The price is read before buying, because it depends on the current level.
            double cost = f1.GetFactoryLevelUpPrice(100);
            Tap(levelUp);
            Assert.Equal(112, f1.GetFactoryLevel());
            Game.Step(0.2f);
            Assert.Equal(before - cost, Money, 3);
        }

        [Fact]
        public void J7_LevelUpIcon_FlashesOnceAFactoryCanAffordItsLevelUp()
        {
            StartCity();
            var icon = SceneKit.Get<UnityEngine.UI.Image>(GUIManager.instance._levelUpSection, "_levelUpImage");
            bool Flashes()
            {
                // Watches 70 steps of 0.05 s (3.5 s) for any colour other than white.
                for (int i = 0; i < 70; i++, Game.Step(0.05f))
                    if (icon.color != Color.white) return true;
                return false;
            }
            Assert.False(Flashes());
            // Exactly one level's price is enough to start the flashing.
            Earn(City.GetFactoryObjectWithName("F1").GetFactoryLevelUpPrice(1));
            Assert.True(Flashes());
        }

        [Fact]
        public void J8_GochaAtTriggerLevel_DoublesSpeed_AndShowsTheBanner()
        {
            StartCity();
            Factory f1 = City.GetFactoryObjectWithName("F1");
            Earn(1000);
            Tap("Canvas/Bottom/LevelUpModeButton");
            Game.Step(0.5f);
            Tap("Canvas/Bottom/LevelUpSection/AmountButton");
            Tap(Floors + "Floor1/Factory/F1_View/LevelUp/LevelUpButton");
            // ×10 from level 1 reaches 11, passing the gocha at 10 that halves the revenue time
            // from 1 to 0.5.
            Assert.Equal(11, f1.GetFactoryLevel());
            Assert.Equal(0.5f, f1.GetFactoryRevenueTime());
            Assert.Contains("2x", Game.Show());
        }

        [Fact]
        public void J9_HiredManager_IsPaid_AndKeepsTheFactoryWorking()
        {
            StartCity();
            Earn(150);
            Tap("Canvas/Bottom/MenuButton");
            Tap("Canvas/Windows/MainMenu/ManagersButton");
            Tap(Floors + "Floor1/Menus/_managerView/_hireButton");
            Game.Step(0.2f);
            // Hiring takes 100 of the 150.
            Assert.InRange(Money, 50, 51);
            Game.Step(5);
            // Five seconds at 1 a second: 50 + 5.
            Assert.InRange(Money, 54, 56);
            // After a restart the row shows the manager working.
            Game.Pause();
            Start();
            Game.Step(1);
            Tap("Canvas/Bottom/MenuButton");
            Tap("Canvas/Windows/MainMenu/ManagersButton");
            string screen = Game.Show();
            Assert.Contains(Floors + "Floor1/Menus/_managerView/_justBoughtLabel: Working\n", screen);
            Assert.Contains(Floors + "Floor1/Menus/_managerView/_hireButton (disabled)\n", screen);
        }

        [Fact]
        public void J10_BoughtUpgrade_AppliesItsMultiplier()
        {
            StartCity();
            Earn(1e12);
            Tap("Canvas/Bottom/MenuButton");
            Tap("Canvas/Windows/MainMenu/UpgradesButton");
            Game.Step(0.1f);
            // The window lists the cheapest upgrades of the city or of built factories first.
            Upgrade first = City.GetUpgradesList().Where(u => u.GetTargetType() == BaseUpgrade.TargetType.ALL || u.GetTargetName() == "F1")
                .OrderBy(u => u.GetPrice()).First();
            double revenue = City.GetFactoryObjectWithName("F1").GetFactoryRevenue();
            // The first clone in the grid is the cheapest of those, the upgrade picked above.
            Tap("Canvas/Windows/Upgrade/Grid/UpgradeItem(Clone)/BuyButton");
            Game.Step(0.2f);
            Assert.True(first.boughtYet);
            Assert.Equal(1e12 - first.GetPrice(), Money);
            // Revenue is multiplied by the upgrade's multiplier.
            Assert.Equal(revenue * first.GetMultiplier(), City.GetFactoryObjectWithName("F1").GetFactoryRevenue());
        }

        [Fact]
        public void J11_LockedFloor_UnlocksWithShemsh()
        {
            StartCity();
            Earn(1e15);
            // Floors 2 to 6 are filled before floor 7's unlock is tried.
            for (int floor = 2; floor <= 6; floor++)
            {
                Tap(Floors + "Floor" + floor + "/LockScreen/BuildSign/BuildButton");
                Tap(Floors + "Floor" + floor + "/Menus/FactoryShop/Item1/BuyButton");
                Game.Step(0.5f);
            }
            string unlock = Floors + "Floor7/LockScreen/LockSign/UnlockButton";
            Tap(unlock);
            // Without Shemsh the unlock tap leaves slot index 6 (floor 7) locked.
            Assert.Equal(Slot.LockState.Locked, City.GetSlots()[6].lockState);
            Chat(ChatType.ShemshCrafted, i: 100);
            int shemsh = Manager.GetShemshCount();
            Tap(unlock);
            Assert.Equal(Slot.LockState.Unlocked, City.GetSlots()[6].lockState);
            // The unlock takes exactly the slot's gem requirement.
            Assert.Equal(shemsh - City.GetSlots()[6].GetGemRequirement(), Manager.GetShemshCount());
            Assert.Contains(Floors + "Floor7/LockScreen/BuildSign/BuildButton", Game.Show());
        }

        [Fact]
        public void J12_MoneyFormatSwitch_RewritesTheMoneyLabel()
        {
            StartCity();
            Earn(1045678);
            Game.Step(5);
            string before = Game.Show();
            // 1,045,678 is shown as 1.045 Million in the unit format and as 1.045 with exponent 6
            // in the other format.
            Assert.Contains("Canvas/Header/Money/onlyMoneyLabel/_label: 1.045\n", before);
            Assert.Contains("Canvas/Header/Money/onlyMoneyUnit/_label: Million\n", before);
            Tap("Canvas/Header/Money/SwitchFormat");
            Game.Step(0.1f);
            string after = Game.Show();
            Assert.Contains("Canvas/Header/Money/moneyNumberLabel/_label: 1.045\n", after);
            Assert.Contains("Canvas/Header/Money/moneyUnitLabel/_label: 6\n", after);

            // Back to the unit format, 100 levels of F1 (about 49,527) take the money below a million: no unit is left.
            Tap("Canvas/Header/Money/SwitchFormat");
            Tap("Canvas/Bottom/LevelUpModeButton");
            Game.Step(0.5f);
            Tap("Canvas/Bottom/LevelUpSection/AmountButton");
            // Two presses select the ×100 step.
            Tap("Canvas/Bottom/LevelUpSection/AmountButton");
            Tap(Floors + "Floor1/Factory/F1_View/LevelUp/LevelUpButton");
            Game.Step(0.2f);
            Assert.InRange(Money, 9e5, 1e6 - 1);
            string below = Game.Show();
            // Below a million the label shows the whole number with comma groups.
            Assert.Contains("Canvas/Header/Money/onlyMoneyLabel/_label: " + Math.Floor(Money).ToString("#,0", System.Globalization.CultureInfo.InvariantCulture) + "\n", below);
            Assert.DoesNotContain("Canvas/Header/Money/onlyMoneyUnit/_label:", below);
        }

        [Fact]
        public void J13_DayAndNight_FollowTheClock()
        {
            StartCity();
            // The clock here is UTC plus 4.5 hours; day means hours 7 to 18.
            int hour = DateTime.UtcNow.AddHours(4.5).Hour;
            bool day = hour > 6 && hour < 19;
            Assert.Equal(day, CityView.isDayTime);
            // The city's sky is the day's or the night's, the other one hidden.
            string screen = Game.Show();
            Assert.Contains("[sprite] CityCanvas/City/Sky/" + (day ? "DaySky" : "NightSky") + ":", screen);
            Assert.DoesNotContain(day ? "NightSky" : "DaySky", screen);
            // The main menu's blind takes the day's or the night's colour.
            Assert.Equal(day ? Color.white : new Color(0.35f, 0.4f, 0.6f),
                Engine.FindByPath("Canvas/Windows/MainMenu/Blind").GetComponent<UnityEngine.UI.Image>().color);
        }

        // ---------------------------------------------------------------- the rules

        [Fact]
        public void Formulas_LevelUpCost_Revenue_Time_Population()
        {
            // Cost = base × the sum of rate^(level-1+k) for k from 0 to count-1: here 10 × (1 + 2)
            // = 30. Below, 10 × 2² = 40, and 4 × (1 + 1.07 + 1.07²).
            Assert.Equal(30, FormulaManager.FactoryLevelUpCost(10, 2, 1, 2), 6);
            Assert.Equal(40, FormulaManager.FactoryLevelUpCost(10, 2, 3, 1), 6);
            Assert.Equal(4 * (1 + 1.07 + 1.07 * 1.07), FormulaManager.FactoryLevelUpCost(4, 1.07f, 1, 3), 4);
            // Time is divided by the factor: 5 / 2.
            Assert.Equal(2.5f, FormulaManager.FactoryTime(5, 2));
            Assert.Equal(150, FormulaManager.PopulationCount(1e15));
            // Quadrupling the money doubles the population: 150 to 300.
            Assert.Equal(300, FormulaManager.PopulationCount(4e15));
            Assert.Equal(Math.Pow(1.05f, 215), FormulaManager.GemPrice(0, 1), 6);
            // The revenue checks follow the start, because they use Iran's population effect.
            StartCity();
            // Iran's population effect is 2 percent per resident: 50 residents double the revenue.
            Assert.Equal(20 * 3 * 2, FormulaManager.FactoryRevenue(20, 0, 3, 2));
            Assert.Equal(2 * 20 * 3 * 2, FormulaManager.FactoryRevenue(20, 50, 3, 2), 6);
        }

        [Fact]
        public void Gocha_TriggersAtItsLevel_OnlyForItsFactory()
        {
            StartCity();
            Factory f1 = City.GetFactoryObjectWithName("F1");
            Assert.Equal(10, City.GetNextGochaForFactoryWithName("F1").GetTriggerLevel());
            f1.LevelUpCommand(0);
            Earn(1e6);
            // Level 9 is still below the trigger, so the time is 1.
            f1.LevelUpCommand(8);
            Assert.Equal(1f, f1.GetFactoryRevenueTime());
            f1.LevelUpCommand(1);
            // Level 10 halves the time, and the next gocha is at 25.
            Assert.Equal(0.5f, f1.GetFactoryRevenueTime());
            Assert.Equal(25, City.GetNextGochaForFactoryWithName("F1").GetTriggerLevel());
            // F2 keeps its own 3 s.
            Assert.Equal(3f, City.GetFactoryObjectWithName("F2").GetFactoryRevenueTime());
            // A jump past several triggers earns each of them.
            f1.LevelUpCommand(90);
            // Going from level 10 to 100 halves the time twice more (0.5 to 0.125), and revenue
            // reaches 3 × 100.
            Assert.Equal(0.125f, f1.GetFactoryRevenueTime());
            Assert.Equal(3 * 100, f1.GetFactoryRevenue(), 6);
        }

        [Fact]
        public void Save_WritesTheGameKeys_OnlyOnceTheTutorialsAllow()
        {
            Start();
            Game.Pause();
            // Before the tutorials are done, a pause saves no city.
            Assert.True(string.IsNullOrEmpty(ObscuredPrefs.GetString("Iran_Data")));
            Game.Resume();
            Game.Quit();

            TutorialsDone();
            Start();
            Game.Step(1);
            Tap(F1Action);
            Game.Step(1.2f);
            Game.Pause();
            // One run of F1 saves money 1 and level 1 under their separate keys, with General_Data
            // also written.
            Assert.Equal(1, JObject.Parse(ObscuredPrefs.GetString("Iran_Data")).Value<double>("money"));
            Assert.Equal(1, JObject.Parse(ObscuredPrefs.GetString("Iran_Factory_F1_Data")).Value<int>("level"));
            Assert.False(string.IsNullOrEmpty(ObscuredPrefs.GetString("General_Data")));
        }
    }
}
