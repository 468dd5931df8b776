// The game's two scenes, as the host builds them: the splash scene (build index 0) and MainScene2
// (build index 1). Only what a scene file carries that the jobs need is set here; the engine's fill
// leaves the rest as blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    /// <summary>
    /// Registers the splash and main scene builders with the engine and assembles MainScene2 from
    /// its managers, canvases, windows, tutorial states and prefabs. The Scenes* helper classes add
    /// their own parts during BuildMain.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// These names, together with the indexes 0 and 1 given to the engine, identify the two
        /// scenes.
        /// </summary>
        public const string SplashName = "Splash";
        public const string MainName = "MainScene2";

        public static void Register()
        {
            // The builders are passed, not called; the engine runs BuildSplash or BuildMain when
            // that scene loads.
            Engine.RegisterScene(SplashName, 0, BuildSplash);
            Engine.RegisterScene(MainName, 1, BuildMain);
            // Adds the extra tool scenes, the bot and runner ones Program can start.
            ScenesTools.Register();
        }

        // ------------------------------------------------------------------ splash (index 0)

        public static void BuildSplash()
        {
            // The splash component sits at the root. Its loading page is created as an inactive
            // child, so it stays hidden until the splash shows it.
            Splash splash = Add<Splash>("Splash");
            GameObject page = Obj("LoadingPage", splash.gameObject, false);
            LoadingObject loading = Add<LoadingObject>("Loading", page);
            // The loading indicator's two layers are its own children, wired through the named
            // fields.
            Set(loading, "firstLayer", Obj("FirstLayer", loading.gameObject));
            Set(loading, "secondLayer", Obj("SecondLayer", loading.gameObject));
            // Both loading timings are fixed at 1.
            Set(loading, "rotationTime", 1f);
            Set(loading, "secondTime", 1f);
            // The splash gets both the page and the indicator inside it.
            Set(splash, "_loadingPage", page);
            Set(splash, "_loadingObject", loading);
        }

        // ------------------------------------------------------------------ MainScene2 (index 1)

        static readonly Type[] ManagerTypes =
        {
            typeof(GameManager), typeof(AppController), typeof(GUIManager), typeof(TimeManager), typeof(AppConfig),
            typeof(SoundManager), typeof(LocalizationManager), typeof(SerializeDataObject), typeof(UserManager),
            typeof(SpriteProvider), typeof(ParticleManager), typeof(DailyReward), typeof(Inbox), typeof(LeagueResult),
            typeof(ShopOffer), typeof(Referral), typeof(BoostOffers), typeof(UserBehaviourTracker), typeof(SlotManager),
            typeof(Balabaran), typeof(InternetConnectionChecker), typeof(VideoAdManager), typeof(ResetManager),
            typeof(PrefabProvider), typeof(MagnetPlugin), typeof(NativeShare), typeof(CanvasManager),
        };

        // Windows that each object holds its own of (the floor's factory shop, an arcade's game).
        static readonly Type[] OwnWindowTypes = { typeof(FactoryShopView), typeof(CasinoTower), typeof(CasinoGun), typeof(WheelOfFortuneLogic) };

        /// <summary>
        /// One tutorial state type per StateType value. BuildMain makes one object per entry, named
        /// after the enum value (for example "Agreement"), and sets the state's _type from the key.
        /// </summary>
        static readonly Dictionary<TutorialManager.StateType, Type> StateTypes = new Dictionary<TutorialManager.StateType, Type>
        {
            { TutorialManager.StateType.Agreement, typeof(TutStateAgreement) },
            { TutorialManager.StateType.BackStory, typeof(TutStateBackStory) },
            { TutorialManager.StateType.BeginOfTheGame, typeof(TutStateBeginOfTheGame) },
            { TutorialManager.StateType.NewFactory, typeof(TutStateNewFactory) },
            { TutorialManager.StateType.ManagersMenu, typeof(TutStateManager) },
            { TutorialManager.StateType.ComeBack, typeof(TutStateComeBack) },
            { TutorialManager.StateType.Cinema, typeof(TutStateCinema) },
            { TutorialManager.StateType.Mine, typeof(TutStateMine) },
            { TutorialManager.StateType.SignUp, typeof(TutStateSignUp) },
            { TutorialManager.StateType.PopulationMenu, typeof(TutStatePopulation) },
            { TutorialManager.StateType.PopulatedFactory, typeof(TutStatePopulatedFactory) },
            { TutorialManager.StateType.Gocha, typeof(TutStateGocha) },
            { TutorialManager.StateType.Rate, typeof(TutStateRate) },
            { TutorialManager.StateType.ShemshGenerator, typeof(TutStateShemshGenerator) },
        };

        /// <summary>What the balance files tell the scene: floors, factory, avatar and day-jumper names.</summary>
        class CityInfo
        {
            /// <summary>
            /// The city name, used as the prefix of prefab and sprite names ("Iran_..." or
            /// "Heaven_...").
            /// </summary>
            public string city;
            /// <summary>
            /// Stays 10 when the balance file cannot be read.
            /// </summary>
            public int slots = 10;
            /// <summary>
            /// Filled in document order, so a list index matches the factory's place in the balance
            /// file.
            /// </summary>
            public List<string> factories = new List<string>();
            public List<string> avatars = new List<string>();
            /// <summary>
            /// Day jumpers are taken from their type attribute, not a name.
            /// </summary>
            public List<string> dayJumpers = new List<string>();
        }

        static CityInfo ReadCity(TextAsset asset, string city)
        {
            // Never returns null. On any failure it logs and returns what was filled before the
            // failure, so callers still get a CityInfo with the default slot count or partial
            // lists.
            var info = new CityInfo { city = city };
            try
            {
                // The balance asset's text is a serialized SerializableObject whose dataString
                // carries the XML.
                string xml = Utilities.DeserializeFromString<SerializableObject>(asset.text).dataString;
                // No resolver, so external references in the XML are not fetched while loading.
                var doc = new XmlDocument { XmlResolver = null };
                doc.LoadXml(xml);
                XmlElement slots = (XmlElement)doc.SelectSingleNode("City/Slots");
                // Floors are free plus locked slots; for example, freeSlotsCount 4 and
                // lockedSlotsCount 6 give 10. A missing City/Slots or a non-numeric count throws
                // here, leaving 10 slots and empty lists.
                info.slots = int.Parse(slots.GetAttribute("freeSlotsCount")) + int.Parse(slots.GetAttribute("lockedSlotsCount"));
                foreach (XmlElement e in doc.SelectNodes("City/Factories/Factory")) info.factories.Add(e.GetAttribute("name"));
                foreach (XmlElement e in doc.SelectNodes("City/ShopItems/Avatars/Avatar")) info.avatars.Add(e.GetAttribute("name"));
                foreach (XmlElement e in doc.SelectNodes("City/DayJumpers/DayJumper")) info.dayJumpers.Add(e.GetAttribute("type"));
            }
            catch (Exception e)
            {
                // Logged to stderr and not rethrown, so one bad balance file does not stop the
                // scene from building.
                Console.Error.WriteLine("host: cannot read balance " + asset.name + ": " + e.Message);
            }
            return info;
        }

        /// <summary>The market the build is made for (the inspector's value on GameManager): the start
        /// setting GAME_MARKET, a TargetMarket name; CafeBazaar when it is not set.</summary>
        public static GameManager.TargetMarket Market()
        {
            string name = Environment.GetEnvironmentVariable("GAME_MARKET");
            GameManager.TargetMarket market;
            // An unset or empty GAME_MARKET selects the default market without a message.
            if (string.IsNullOrEmpty(name)) return GameManager.TargetMarket.CafeBazaar;
            // Parsing ignores case. IsDefined also rejects numeric text such as "99", which
            // Enum.TryParse accepts even when no member has that value.
            if (Enum.TryParse(name, true, out market) && Enum.IsDefined(typeof(GameManager.TargetMarket), market)) return market;
            // Any other value is reported on stderr with the valid names before falling back.
            Console.Error.WriteLine("host: GAME_MARKET " + name + " is none of " + string.Join(", ", Enum.GetNames(typeof(GameManager.TargetMarket))) + "; the build is CafeBazaar's");
            return GameManager.TargetMarket.CafeBazaar;
        }

        /// <summary>
        /// Builds top-down: managers, the city canvas, the UI canvas and its windows, the tutorial,
        /// then prefabs and sprites. The closing passes wire sub-views, money labels and animation
        /// events across everything, so they must stay last to see every object.
        /// </summary>
        public static void BuildMain()
        {
            // SharedTypes collects types across this build and is emptied first, so a rebuild
            // starts from an empty set.
            SharedTypes.Clear();
            // Its afterFill actions run after the engine fills the scene's blank placeholders, for
            // work that must see or undo that fill.
            var links = Add<SceneLinks>("SceneLinks");

            // ---- managers: one root object each, named after its behaviour
            var m = new Dictionary<Type, Component>();
            // Each manager becomes a root object named after its type (for example "GameManager")
            // and is recorded in m and in SharedTypes.
            foreach (Type t in ManagerTypes)
            {
                m[t] = Add(t, t.Name);
                SharedTypes.Add(t);
            }
            // Typed lookup into m; asking for a type not in ManagerTypes throws
            // KeyNotFoundException.
            T M<T>() where T : Component { return (T)m[typeof(T)]; }

            GameManager gm = M<GameManager>();
            gm.appVersion = "1.0.0";
            Set(gm, "_ServerAddress", "http://localhost/parse");
            Set(gm, "_ApplicationID", "idlecity-local");
            Set(gm, "_DotNetKey", "idlecity-local-key");
            // Release build mode, and the market comes from GAME_MARKET; the version and
            // connection fields above are fixed local values.
            gm._buildMode = GameManager.BuildMode.Release;
            gm._targetMarket = Market();
            gm.defualtLanguage = LocalizationManager.Languages.none;

            // Prefabs: kept under an inactive holder, so they do not run; the game clones them.
            GameObject prefabs = Obj("Prefabs", null, false);
            // adjustObject is a prefab under the inactive holder, not a live object.
            gm.adjustObject = Add<com.adjust.sdk.Adjust>("Adjust", prefabs);

            // Order matters: index 0 is Iran and index 1 is Heaven in balanceDatas, in cities and
            // in every per-city array below.
            TextAsset iran = ReadAsset("BinIran.txt", "BinIran");
            TextAsset heaven = ReadAsset("BinHeaven.txt", "BinHeaven");
            Set(M<SerializeDataObject>(), "balanceDatas", new[] { iran, heaven });
            string sums = Path.Combine(DataDir, "checksums.txt");
            // One checksum per non-blank line, trimmed. A missing checksums file gives an empty
            // array, not null.
            Set(M<SerializeDataObject>(), "_CheckSums", File.Exists(sums)
                ? File.ReadAllLines(sums).Select(l => l.Trim()).Where(l => l.Length > 0).ToArray()
                : new string[0]);
            // The English and Farsi localization files.
            Set(M<LocalizationManager>(), "localizations", new[] { ReadAsset("en.xml", "en"), ReadAsset("fa.xml", "fa") });
            CityInfo[] cities = { ReadCity(iran, "Iran"), ReadCity(heaven, "Heaven") };

            // ---- the city (world-space canvas)
            Canvas cityCanvas = Add<Canvas>("CityCanvas");
            ((RectTransform)cityCanvas.transform).sizeDelta = new Vector2(720, 1280);
            CityView city = Add<CityView>("City", cityCanvas.gameObject);
            GridLayoutGroup floors = Add<GridLayoutGroup>("Floors", city.gameObject);
            Set(city, "_floorsGridLayoutGroup", floors);
            Set(city, "speed", 5f); // the header's money eases toward the city's money at this rate
            // One set of floor views serves both cities, so its length follows the larger city;
            // for example, 10 and 12 slots give Floor1 to Floor12, with slotViews[i] being
            // Floor(i+1).
            int slotCount = Math.Max(cities[0].slots, cities[1].slots);
            var slotViews = new SlotView[slotCount];
            for (int i = 0; i < slotCount; i++)
            {
                SlotView slot = Add<SlotView>("Floor" + (i + 1), floors.gameObject);
                // Only the first floor is static.
                slot.isStatic = i == 0;
                // An empty floor: the lock screen with the build sign (unlocked) or the lock sign (locked).
                GameObject lockScreen = Obj("LockScreen", slot.gameObject);
                GameObject buildSign = Obj("BuildSign", lockScreen);
                GameObject lockSign = Obj("LockSign", lockScreen);
                Set(slot, "_lockScreen", lockScreen);
                Set(slot, "_buildSign", buildSign);
                Set(slot, "_lockSignView", lockSign);
                Set(slot, "_slotButton", Add<Button>("BuildButton", buildSign));
                Set(slot, "_lockButton", Add<Button>("UnlockButton", lockSign));
                Set(slot, "_factoryParent", Obj("Factory", slot.gameObject).transform);
                // The floor's menus start inactive.
                Set(slot, "_menusView", Add<SlotMenusView>("Menus", slot.gameObject, false));
                slotViews[i] = slot;
                // Built floors get their factory from PrefabProvider: the scene leaves this empty.
                links.afterFill.Add(() =>
                {
                    var placeholder = Get<FactoryView>(slot, "_factoryView");
                    // Only a placeholder parented directly to the slot is removed, so a factory
                    // view placed elsewhere is left alone.
                    if (placeholder != null && placeholder.transform.parent == slot.transform)
                    {
                        // Deactivated first because Destroy takes effect at the end of the frame,
                        // and the placeholder must not act until then.
                        placeholder.gameObject.SetActive(false);
                        UnityEngine.Object.Destroy(placeholder.gameObject);
                    }
                    // Cleared whether or not a placeholder was found, so every floor starts with
                    // no factory view.
                    Set(slot, "_factoryView", null);
                });
            }
            Set(M<SlotManager>(), "_slotViews", slotViews);
            ScenesCity.Build(slotViews, 2);

            // The extra floor's main view is the gem generator, and it also holds a sign with a
            // build button.
            ExtraSlot extra = Add<ExtraSlot>("ExtraFloor", city.gameObject);
            GameObject sign = Obj("Sign", extra.gameObject);
            Set(extra, "signView", sign);
            Set(extra, "signButton", Add<Button>("BuildButton", sign));
            GemGeneratorView gemGen = Add<GemGeneratorView>("GemGenerator", extra.gameObject);
            Set(extra, "mainView", gemGen.gameObject);
            // The generator's tap and prize buttons belong to the view; its info button is kept
            // aside for GUIManager.
            Set(gemGen, "actionButton", Add<Button>("TapButton", gemGen.gameObject));
            Set(gemGen, "pickPrizeButton", Add<Button>("PrizeButton", gemGen.gameObject));
            Button generatorInfo = Add<Button>("InfoButton", gemGen.gameObject);
            ShemshGenAnimationController box = Add<ShemshGenAnimationController>("Box", gemGen.gameObject);
            Set(box, "gemGenView", gemGen);
            // The Tap state sends EndAnimation_Tap to the box's scripts.
            box.gameObject.AddComponent<Animator>().AddEvent("Tap", "EndAnimation_Tap");
            Set(gemGen, "shemshGenBox", box.gameObject);

            CinemaBuildingView cinema = Add<CinemaBuildingView>("Cinema", city.gameObject);
            Set(cinema, "cinemaButton", Add<Button>("CinemaButton", cinema.gameObject));
            CasinoBuildingView casinoBuilding = Add<CasinoBuildingView>("Casino", city.gameObject);
            Set(casinoBuilding, "buildingButton", Add<Button>("CasinoButton", casinoBuilding.gameObject));
            MineBuilding mine = Add<MineBuilding>("Mine", city.gameObject);
            Set(mine, "_mineButton", Add<Button>("MineButton", mine.gameObject));
            LeaderboardBuilding board = Add<LeaderboardBuilding>("Leaderboard", city.gameObject);
            Set(board, "_buildingButton", Add<Button>("LeaderboardButton", board.gameObject));
            DynamicLogic dynamic = Add<DynamicLogic>("Dynamic", city.gameObject);
            dynamic.gameObject.AddComponent<DynamicObjectDensityInfo>();
            // ScenesDynamic fills the dynamic objects, using the inactive prefab holder.
            ScenesDynamic.Build(dynamic, prefabs);
            // These city view types are added to SharedTypes, as the managers were.
            foreach (Type t in new[] { typeof(CityView), typeof(ExtraSlot), typeof(GemGeneratorView), typeof(CinemaBuildingView),
                                       typeof(CasinoBuildingView), typeof(MineBuilding), typeof(LeaderboardBuilding), typeof(DynamicLogic) })
                SharedTypes.Add(t);

            // ---- the UI canvas
            Canvas ui = Add<Canvas>("Canvas");
            ((RectTransform)ui.transform).sizeDelta = new Vector2(720, 1280);
            // Kept in a local so the tutorial can point at it as canvasscaler.
            CanvasScaler scaler = ui.gameObject.AddComponent<CanvasScaler>();
            GUIManager gui = M<GUIManager>();
            // GUIManager has two fields for the city canvas, and both get the same one.
            gui.cityCanvas = cityCanvas;
            gui._cityCanvas = cityCanvas;
            gui.uiCanvas = ui;
            gui._generatorInfoButton = generatorInfo;

            HeaderSheetView header = Add<HeaderSheetView>("Header", ui.gameObject);
            gui._headerView = header;
            // The header's money view is the label CityView eases toward the city's money.
            MoneyView money = Add<MoneyView>("Money", header.gameObject);
            Set(city, "_moneyLabel", money);
            GemSectionView gems = Add<GemSectionView>("Gems", header.gameObject);
            Button gemShop = Add<Button>("ShopButton", gems.gameObject);
            Set(gems, "_button", gemShop);
            Button userButton = Add<Button>("UserButton", header.gameObject);
            // The RegisterButton sits on the user button's own object and is given that button.
            Set(userButton.gameObject.AddComponent<RegisterButton>(), "registerButton", userButton);
            Button mute = Add<Button>("MuteButton", header.gameObject);
            Set(M<SoundManager>(), "_muteButton", mute);
            // The muted sign is a child of the mute button.
            Set(M<SoundManager>(), "_muteSprite", Obj("MutedSign", mute.gameObject));
            var effects = new SoundEffect[4];
            // Four effect players, Effect1 to Effect4, under SoundManager's object.
            for (int i = 0; i < effects.Length; i++) effects[i] = Add<SoundEffect>("Effect" + (i + 1), M<SoundManager>().gameObject);
            Set(M<SoundManager>(), "_soundEffects", effects);

            GameObject bottom = Obj("Bottom", ui.gameObject);
            gui._MenuButton = Add<Button>("MenuButton", bottom);
            gui._levelUpMode = Add<Button>("LevelUpModeButton", bottom);
            // Each mode button gets an Image on itself plus a separate child Icon object.
            gui._lvlUpImage = gui._levelUpMode.gameObject.AddComponent<Image>();
            gui._lvlUpModeImage = Obj("Icon", gui._levelUpMode.gameObject);
            gui._closeButton = Add<Button>("CloseButton", bottom);
            gui._closeImage = gui._closeButton.gameObject.AddComponent<Image>();
            gui._closeButtonImage = Obj("Icon", gui._closeButton.gameObject);
            LevelUpSection levelUp = Add<LevelUpSection>("LevelUpSection", bottom);
            Set(levelUp, "_levelUpAmountBtn", Add<Button>("AmountButton", levelUp.gameObject));
            gui._levelUpSection = levelUp;
            BoostSectionView boost = Add<BoostSectionView>("Boost", bottom);
            Set(boost, "_boostShopBtn", Add<Button>("BoostShopButton", boost.gameObject));
            gui._boostSectionView = boost;

            GameObject windows = Obj("Windows", ui.gameObject);
            // The loading view sits directly on the canvas, not under Windows.
            gui._cityLoadingView = Add<CityLoadingView>("Loading", ui.gameObject);
            Set(gui, "_referenceWindow", Obj("Reference", windows).transform);
            // These UI view types join SharedTypes too.
            foreach (Type t in new[] { typeof(HeaderSheetView), typeof(GemSectionView), typeof(LevelUpSection),
                                       typeof(BoostSectionView), typeof(CityLoadingView) })
                SharedTypes.Add(t);

            // One object per window type, under Canvas/Windows, named after the type ("GemShopView" -> "GemShop").
            var windowOf = new Dictionary<Type, Component>();
            // Returns null for types that do not derive from BaseWindow, and for the own-window
            // types and their subclasses. Otherwise it creates the window inactive under Windows
            // on first request and returns that same object every later time; for example,
            // CasinoView becomes "Casino".
            Component Window(Type t)
            {
                if (!DerivesFrom(t, "BaseWindow") || OwnWindowTypes.Any(o => o.IsAssignableFrom(t))) return null;
                Component w;
                if (!windowOf.TryGetValue(t, out w))
                {
                    string name = t.Name.EndsWith("View") ? t.Name.Substring(0, t.Name.Length - 4) : t.Name;
                    w = Add(t, name, windows, false);
                    windowOf[t] = w;
                }
                return w;
            }
            // Fills every public GUIManager field that is still null and whose type derives from
            // BaseWindow. Fields set above are kept, and two fields of one type share one window.
            foreach (var f in typeof(GUIManager).GetFields())
                if (f.GetValue(gui) == null && DerivesFrom(f.FieldType, "BaseWindow")) f.SetValue(gui, Window(f.FieldType));
            // The two views GUIManager holds that are not windows: the ID card (shown by Open) and the
            // boost offers panel inside the boost shop.
            gui._idCardView = Add<IdCardView>("IdCard", windows, false);
            // Created under the boost shop window's object, so it must follow the window fill.
            gui._limitedBoostOffersView = Add<LimitedBoostOffersView>("LimitedBoostOffers", gui._boostShopView.gameObject);
            SharedTypes.Add(typeof(IdCardView));
            SharedTypes.Add(typeof(LimitedBoostOffersView));
            // Union keeps each day jumper name once, in first-seen order, with Iran's first.
            ScenesBoost.Build(gui, cities[0].dayJumpers.Union(cities[1].dayJumpers).ToList());
            ScenesReset.Build(gui, M<ResetManager>(), city.gameObject, links);
            ScenesCity.BuildWindows(gui, prefabs, money);
            // The mine shop's count, price and buttons sit in its UI section, hidden while the gems are unsynced.
            GameObject mineUi = Obj("_uiSection", gui._mineShopView.gameObject);
            Set(gui._mineShopView, "_uiSection", mineUi);
            Set(gui._mineShopView, "_gemCounter", Label("_gemCounter", mineUi, null));
            Set(gui._mineShopView, "_cost", Add<MoneyView>("_cost", mineUi));
            // Each button object is named after its own field name.
            foreach (string button in new[] { "_buyButton", "_addButton", "_subtractButton" })
                Set(gui._mineShopView, button, Add<Button>(button, mineUi));

            // The main menu (slides up from MenuButton) with its buttons and the settings/contact buttons.
            var menu = (MainMenuView)Window(typeof(MainMenuView));
            GameObject mg = menu.gameObject;
            Set(menu, "_managerButton", Add<Button>("ManagersButton", mg));
            Set(menu, "_gochaButton", Add<Button>("GochasButton", mg));
            Set(menu, "_upgradeButton", Add<Button>("UpgradesButton", mg));
            Set(menu, "_populationButton", Add<Button>("PopulationButton", mg));
            Set(menu, "_leagueButton", Add<Button>("LeagueButton", mg));
            Set(menu, "_shopButton", Add<Button>("ShopButton", mg));
            // The menu panel is always there, slid in by its animator's "open" bool.
            mg.SetActive(true);
            Animator menuAnim = mg.AddComponent<Animator>();
            // The "open" bool switches between the Open state (true) and Idle (false).
            menuAnim.AddState("open", true, "Open");
            menuAnim.AddState("open", false, "Idle");
            Set(menu, "_anim", menuAnim);
            // These menu buttons are held by GUIManager, not by the menu.
            gui._contactUs = Add<Button>("ContactUsButton", mg);
            gui._contactAppStoreUs = Add<Button>("ContactUsAppStoreButton", mg);
            gui._creditsAppStoreUs = Add<Button>("CreditsButton", mg);
            gui._RateButton = Add<Button>("RateButton", mg);
            gui.logOutButton = Add<Button>("LogOutButton", mg);
            gui._TelegramButton = Add<Button>("TelegramButton", mg);
            gui._InstagramButton = Add<Button>("InstagramButton", mg);
            gui._PrizeButton = Add<Button>("PrizeButton", mg);
            // The version label is not localized; its text is set by code.
            gui._versionLabel = Label("Version", mg, null);

            // BuildCasino and ScenesCasino get the same cached casino window, and BuildCasino runs
            // first.
            BuildCasino((CasinoView)Window(typeof(CasinoView)));
            // The shop gets the avatar sprites of both cities, each name once.
            ScenesShop.Build(gui, userButton, cities[0].avatars.Union(cities[1].avatars).Select(n => Sprite(n)).ToArray());
            ScenesCasino.Build((CasinoView)Window(typeof(CasinoView)), casinoBuilding);
            ScenesAccount.Build(gui, menu, gm._targetMarket);
            ScenesTools.Rotation(M<CanvasManager>());
            ScenesCity.DayAndNight(city, gui, menu);

            // ---- tutorial
            TutorialManager tm = Add<TutorialManager>("Tutorial", ui.gameObject);
            SharedTypes.Add(typeof(TutorialManager));
            GameObject tg = tm.gameObject;
            // The clickable panel, frame and black panel start inactive; the arrow starts active.
            Button clickable = Add<Button>("ClickablePanel", tg, false);
            TutorialFrameView frame = Add<TutorialFrameView>("Frame", tg, false);
            TutorialFlesh arrow = Add<TutorialFlesh>("Arrow", tg);
            GameObject blackPanel = Obj("BlackPanel", tg, false);
            Set(tm, "_blackScreen", Obj("BlackScreen", tg, false));
            Set(tm, "userSectionButton", userButton);
            // The league button is read from the menu's non-public field; known gives the same
            // button as leaguebutton.
            Set(tm, "leagueButton", menu.GetType().GetField("_leagueButton", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(menu));
            Set(tm, "mine", mine);

            // Buttons and objects the states point at, by the field names the states use.
            var known = new Dictionary<string, object>
            {
                { "menubutton", gui._MenuButton }, { "cinemabutton", Get<Button>(cinema, "cinemaButton") },
                { "leaderboard", Get<Button>(board, "_buildingButton") }, { "leaaderboard", Get<Button>(board, "_buildingButton") },
                { "levelupbutton", gui._levelUpMode }, { "lvlupbutton", gui._levelUpMode },
                { "levelupamount", Get<Button>(levelUp, "_levelUpAmountBtn") }, { "shopbutton", gemShop },
                { "boostbutton", Get<Button>(boost, "_boostShopBtn") }, { "usersectionbutton", userButton },
                { "leaguebutton", Get<Button>(menu, "_leagueButton") }, { "mine", Get<Button>(mine, "_mineButton") },
                { "gochabutton", Get<Button>(menu, "_gochaButton") }, { "upgradebutton", Get<Button>(menu, "_upgradeButton") },
                { "managerbutton", Get<Button>(menu, "_managerButton") }, { "populationbutton", Get<Button>(menu, "_populationButton") },
                { "shopbuttoninblind", Get<Button>(menu, "_shopButton") }, { "ratebutton", gui._RateButton },
                { "creditsbutton", gui._creditsAppStoreUs }, { "contactusbutton", gui._contactUs },
                { "contactusappstorebutton", gui._contactAppStoreUs }, { "telegrambutton", gui._TelegramButton },
                { "instagrambutton", gui._InstagramButton }, { "closebutton", gui._closeButton },
                { "casinobutton", Get<Button>(casinoBuilding, "buildingButton") }, { "casinobuilding", casinoBuilding.gameObject },
                { "cinemafloorobject", cinema.gameObject }, { "headerobj", header.gameObject }, { "floorsobj", floors.gameObject },
                { "firstfloorindicatorobj", floors }, { "gemsection", gems.gameObject }, { "moneysection", money.gameObject },
                { "minecenter", mine.gameObject }, { "shemshgeneratorcenter", gemGen.gameObject }, { "casinocenter", casinoBuilding.transform },
                { "clickablepanel", clickable }, { "tutorialframeview", frame }, { "flesh", arrow }, { "blackpanel", blackPanel },
                { "canvasscaler", scaler },
            };
            // A state field is matched to an entry in known by its name with underscores removed
            // and lowercased; for example, _menuButton gives menubutton. Entries that share one
            // target cover field names spelled differently in different states.
            var states = new List<TutorialState>();
            foreach (var st in StateTypes)
            {
                // Each state object is a child of the tutorial, named after its StateType value.
                var state = (TutorialState)Add(st.Value, st.Key.ToString(), tg);
                Set(state, "_type", st.Key);
                foreach (var f in SerializedFields(st.Value))
                {
                    object v;
                    // Only fields that are still null and have a key in known are set; every other
                    // field keeps its value.
                    if (f.GetValue(state) == null && known.TryGetValue(f.Name.Replace("_", "").ToLowerInvariant(), out v)) Set(state, f.Name, v);
                }
                states.Add(state);
            }
            // The manager receives the states in the order StateTypes enumerates.
            Set(tm, "states", states);
            // The agreement dialog: tick the box, then OK.
            var agreement = (TutStateAgreement)states.First(s => s is TutStateAgreement);
            // The agreement panel starts hidden, and so does the tick image under its checkbox.
            GameObject agreePanel = Obj("Panel", agreement.gameObject, false);
            Set(agreement, "agreePanel", agreePanel);
            Button check = Add<Button>("AgreeCheckBox", agreePanel);
            Set(agreement, "agreeCheckBox", check);
            Set(agreement, "agreeCheckBoxSign", Add<Image>("Tick", check.gameObject, false));
            Set(agreement, "ok", Add<Button>("OkButton", agreePanel));
            // The rate dialog's three answers.
            var rate = states.First(s => s is TutStateRate);
            // The rate panel starts hidden and holds all three answer buttons.
            GameObject ratePanel = Obj("Panel", rate.gameObject, false);
            Set(rate, "panelOfButtons", ratePanel);
            Set(rate, "ok", Add<Button>("OkButton", ratePanel));
            Set(rate, "notNow", Add<Button>("NotNowButton", ratePanel));
            Set(rate, "never", Add<Button>("NeverButton", ratePanel));

            // ---- factory prefabs for PrefabProvider, named "<City>_<Factory>"
            var byCity = new List<GameObject>[] { new List<GameObject>(), new List<GameObject>() };
            // Prefabs keep the balance file's order, so index i in iranFactories is the i-th
            // Factory of BinIran. For example, city Iran and factory name X give "Iran_X".
            for (int c = 0; c < cities.Length; c++)
                foreach (string f in cities[c].factories)
                    byCity[c].Add(FactoryPrefab(cities[c].city + "_" + f, prefabs));
            Set(M<PrefabProvider>(), "iranFactories", byCity[0].ToArray());
            Set(M<PrefabProvider>(), "heavenFactories", byCity[1].ToArray());

            // ---- sprites named as SpriteProvider's lookup keys need
            SpriteProvider sp = M<SpriteProvider>();
            // Manager avatars, factory avatars and factory icons all use the same sprite name for
            // each factory.
            Set(sp, "iranManagerAvatars", cities[0].factories.Select(f => Sprite("Iran_" + f)).ToArray());
            Set(sp, "heavenManagerAvatars", cities[1].factories.Select(f => Sprite("Heaven_" + f)).ToArray());
            Set(sp, "iranFactoriesAvatars", cities[0].factories.Select(f => Sprite("Iran_" + f)).ToArray());
            Set(sp, "heavenFactoriesAvatars", cities[1].factories.Select(f => Sprite("Heaven_" + f)).ToArray());
            Set(sp, "iranFactoriesIcons", cities[0].factories.Select(f => Sprite("Iran_" + f)).ToArray());
            Set(sp, "heavenFactoriesIcons", cities[1].factories.Select(f => Sprite("Heaven_" + f)).ToArray());
            // Day jumper and avatar sprites follow the same union order as the boost and shop
            // builders.
            Set(sp, "dayJumpers", cities[0].dayJumpers.Union(cities[1].dayJumpers).Select(n => Sprite(n)).ToArray());
            Set(sp, "avatars", cities[0].avatars.Union(cities[1].avatars).Select(n => Sprite(n)).ToArray());
            // Six chest styles: A_Box to F_Box and A_Door to F_Door.
            Set(sp, "chestBody", "ABCDEF".Select(ch => Sprite(ch + "_Box")).ToArray());
            Set(sp, "chestDoor", "ABCDEF".Select(ch => Sprite(ch + "_Door")).ToArray());
            // Emoji1 to Emoji4.
            Set(sp, "cinemaEmojies", Enumerable.Range(1, 4).Select(i => Sprite("Emoji" + i)).ToArray());
            // One sprite per BoostOffersValue name in Enum.GetNames order, then the default ID
            // card avatar as the last element.
            Set(sp, "boostOffersValues", Enum.GetNames(typeof(BoostOffersValue)).Select(n => Sprite("BoostOffers_" + n))
                .Concat(new[] { Sprite("ID_Card_Avatar_Default") }).ToArray());

            // Runs after the states, the floors and the prefab provider are all set.
            ScenesTutorial.Build(slotViews, states, cinema, mine, M<PrefabProvider>(), gui._PrizeButton);
            // Queued on afterFill, so the tutorial's window buttons are wired only after the
            // engine's fill.
            links.afterFill.Add(() => ScenesTutorial.WindowButtons(gui, menu, states));
            ScenesServer.Build(gui, prefabs);

            // ---- every other sub-view a scene object holds: its own (windows: the one under Canvas/Windows)
            OwnViews(m.Values.Select(c => c.gameObject).Concat(new[] { cityCanvas.gameObject, ui.gameObject, prefabs }).ToList(), Window);
            // A money view's labels: the number, its unit word, or (in the other format) the power of ten.
            foreach (MoneyView view in new[] { cityCanvas.gameObject, ui.gameObject, prefabs }.SelectMany(r => r.GetComponentsInChildren<MoneyView>(true)))
            {
                Set(Get<CurrencyConverter>(view, "onlyMoneyLabel"), "_type", CurrencyConverter.showType.Number);
                Set(Get<CurrencyConverter>(view, "onlyMoneyUnit"), "_type", CurrencyConverter.showType.Unit);
                Set(Get<CurrencyConverter>(view, "moneyNumberLabel"), "_type", CurrencyConverter.showType.Number);
                Set(Get<CurrencyConverter>(view, "moneyUnitLabel"), "_type", CurrencyConverter.showType.Zeros);
            }

            // Runs last so it reaches the components that every builder above created.
            AnimationEvents(new[] { ui.gameObject, cityCanvas.gameObject, prefabs });
        }

        /// <summary>
        /// A Text with a TextLocalization on the same object. A null key leaves the localize
        /// settings untouched, for labels whose text code sets.
        /// </summary>
        static TextLocalization Label(string name, GameObject parent, string key)
        {
            Text text = Add<Text>(name, parent);
            TextLocalization label = text.gameObject.AddComponent<TextLocalization>();
            if (key != null)
            {
                Set(label, "localize", true);
                Set(label, "localizationKey", key);
            }
            return label;
        }

        /// <summary>A factory prefab: the building with its action button, the level-up panel (hidden) with its button.</summary>
        static GameObject FactoryPrefab(string name, GameObject holder)
        {
            // Created as a child of the given holder, so it stays inactive with it until cloned.
            FactoryView view = Add<FactoryView>(name, holder);
            GameObject building = Obj("Building", view.gameObject);
            // The level-up panel starts inactive while the building panel is shown.
            GameObject levelUp = Obj("LevelUp", view.gameObject, false);
            Set(view, "_buildingOBJ", building);
            Set(view, "_levelUpOBJ", levelUp);
            Button action = Add<Button>("ActionButton", building);
            action.gameObject.AddComponent<Image>();
            Set(view, "_actionButton", action);
            Set(view, "_levelupButton", Add<Button>("LevelUpButton", levelUp));
            Set(view, "_levelLabel", Label("Level", view.gameObject, null));
            Set(view, "_timeLabel", Label("Time", building, null));
            Set(view, "_revenueLabel", Add<MoneyView>("Revenue", building));
            Set(view, "_levelUpPriceLabel", Add<MoneyView>("Price", levelUp));
            Set(view, "_levelUpAmountText", Label("Amount", levelUp, null));
            Slider progress = Add<Slider>("Progress", building);
            // The fill image is the slider's own child.
            progress.fillRect = (RectTransform)Add<Image>("Fill", progress.gameObject).transform;
            Set(view, "_progressBar", progress);
            // The bar's moving stripes (a boost colours them): one segment under the root.
            ProgressBarAnimation stripes = Add<ProgressBarAnimation>("Stripes", building);
            stripes.gameObject.AddComponent<Image>();
            GameObject segments = Obj("Segments", stripes.gameObject);
            // A single Segment item, with an Image, under Segments.
            Add<ProgressBarAnimatedItem>("Segment", segments).gameObject.AddComponent<Image>();
            Set(stripes, "_animatedItemsRoot", segments.transform);
            Set(view, "_progressAnimation", stripes);
            // The switch clip: both directions swap the panels and end the switch by animation events.
            Animator animator = view.gameObject.AddComponent<Animator>();
            // The SwitchToLevelUp bool selects SwitchToLevelUpPanel when true and
            // SwitchFromLevelUpPanel when false.
            animator.AddState("SwitchToLevelUp", true, "SwitchToLevelUpPanel");
            animator.AddState("SwitchToLevelUp", false, "SwitchFromLevelUpPanel");
            foreach (string state in new[] { "SwitchToLevelUpPanel", "SwitchFromLevelUpPanel" })
            {
                // Each direction sends both OnSwitchLevelUp and SwithLevelUpFinished.
                animator.AddEvent(state, "OnSwitchLevelUp");
                animator.AddEvent(state, "SwithLevelUpFinished");
            }
            // SwitchFromLevelUpPanel exits to Idle.
            animator.AddExit("SwitchFromLevelUpPanel", "Idle");
            Set(view, "_animator", animator);
            return view.gameObject;
        }

        /// <summary>The casino window: the tower and gun arcades and the wheel of fortune.</summary>
        static void BuildCasino(CasinoView casino)
        {
            GameObject cg = casino.gameObject;
            Set(casino, "chipCounter", Label("Chips", cg, null));
            // Builds one arcade: four buttons, a timer object with its text, and the game
            // component on an inactive Game child that becomes minigameParent.
            CasinoArcadeView Arcade(string name, Type game, string key)
            {
                CasinoArcadeView arcade = Add<CasinoArcadeView>(name, cg);
                Set(arcade, "infoTextKey", key);
                Set(arcade, "playButton", Add<Button>("PlayButton", arcade.gameObject));
                Set(arcade, "goldButton", Add<Button>("GoldButton", arcade.gameObject));
                Set(arcade, "videoButton", Add<Button>("VideoButton", arcade.gameObject));
                Set(arcade, "infoButton", Add<Button>("InfoButton", arcade.gameObject));
                Set(arcade, "timerObject", Obj("timerObject", arcade.gameObject));
                // The timer text goes inside the timer object set just above.
                Set(arcade, "timerText", Label("timerText", Get<GameObject>(arcade, "timerObject"), null));
                Set(arcade, "minigameParent", Add(game, "Game", arcade.gameObject, false).gameObject);
                return arcade;
            }
            CasinoArcadeView tower = Arcade("Tower", typeof(CasinoTower), "CasinoTower_Info");
            CasinoArcadeView gun = Arcade("Gun", typeof(CasinoGun), "CasinoGun_Info");
            // Tower first, then gun.
            Set(casino, "arcades", new[] { tower, gun });

            // The tower game is found again through minigameParent.
            CasinoTower towerGame = Get<GameObject>(tower, "minigameParent").GetComponent<CasinoTower>();
            var blocks = new List<CasinoTowerBlock>();
            // Eight blocks, Block1 to Block8, make up the tower's pool.
            for (int i = 0; i < 8; i++) blocks.Add(Add<CasinoTowerBlock>("Block" + (i + 1), towerGame.gameObject));
            Set(towerGame, "bloxPool", blocks);

            WheelOfFortunePanelView wheel = Add<WheelOfFortunePanelView>("Wheel", cg);
            Set(wheel, "startButton", Add<Button>("PlayButton", wheel.gameObject));
            // The wheel's game component also starts inactive.
            Set(wheel, "minigameParent", Add<WheelOfFortuneLogic>("Game", wheel.gameObject, false).gameObject);
        }

        /// <summary>
        /// The animation events flows wait for (clips are not here): each Animator/Animation a script
        /// drives sits on the script's own object and sends the script's event by name.
        /// </summary>
        static void AnimationEvents(IEnumerable<GameObject> roots)
        {
            // Each root is searched with inactive objects included, so hidden windows and prefabs
            // get their events.
            foreach (GameObject root in roots)
            {
                foreach (MentorResetConfirmtion mentor in root.GetComponentsInChildren<MentorResetConfirmtion>(true))
                {
                    Animation anim = mentor.gameObject.AddComponent<Animation>();
                    // The mentor's Animation sends AnimationFinished.
                    anim.AddEvent("", "AnimationFinished");
                    Set(mentor, "anim", anim);
                }
                foreach (IdCardView card in root.GetComponentsInChildren<IdCardView>(true))
                {
                    Animation anim = card.gameObject.AddComponent<Animation>();
                    // The ID card's dismiss clip sends DisappearFinished.
                    anim.AddEvent("ID_Card_Dismiss", "DisappearFinished");
                    Set(card, "_anim", anim);
                }
                foreach (LeagueRewardBox chest in root.GetComponentsInChildren<LeagueRewardBox>(true))
                {
                    Animator animator = chest.gameObject.AddComponent<Animator>();
                    // The chest's Appear and Open states send OnAppearEnd and OnOpenEnd.
                    animator.AddEvent("Appear", "OnAppearEnd");
                    animator.AddEvent("Open", "OnOpenEnd");
                    Set(chest, "_animator", animator);
                }
            }
        }
    }
}
