// The casino and its games (jobs J24 to J28), driven as a player does.
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Plays the casino and its games through the game host as a player would, tapping scene paths
    /// and stepping game time. Tests check the chip balance, session counters, screen text and the
    /// server's store.json. TextAt reads what the screen dump shows at a path, and Field reads a
    /// component's private members, so tests can time their taps on live game state such as the
    /// tower's moving row or the gun's cans. StartSignedInCasino leaves every test signed in with
    /// the casino open. Scores sent to the server are awaited by polling the store file. Two tests
    /// call private methods through reflection to pin down the chip formula and the wheel's
    /// weighted pick.
    /// </summary>
    public class CasinoTests : GameTest
    {
        const string Casino = "Canvas/Windows/Casino/";
        const string Alert = "Canvas/Windows/Alert/_label";

        /// <summary>The text shown at that path, or null when nothing shows there.</summary>
        internal static string TextAt(Host.GameHost game, string path)
        {
            // Show dumps the scene one element per line. The exact path followed by ": " is
            // required, so a longer path that merely starts the same way is never matched.
            string line = game.Show().Split('\n').FirstOrDefault(l => l.StartsWith("[text] " + path + ": "));
            // Returns null when no such line exists; tests use this to assert that a window or
            // label is gone.
            return line?.Substring(("[text] " + path + ": ").Length);
        }

        /// <summary>
        /// Reads a member by name through SceneKit, so private state such as _wormPos or
        /// _selectedItem can be checked.
        /// </summary>
        internal static T Field<T>(object target, string name) => Host.SceneKit.Get<T>(target, name);

        /// <summary>
        /// Signs up before the casino tap, because a signed-out player only gets the sign-in alert.
        /// </summary>
        void StartSignedInCasino()
        {
            TutorialsDone();
            Start();
            Game.Step(1);
            SignUp("mayor");
            Assert.True(Game.Tap("CityCanvas/City/Casino/CasinoButton"));
            Game.Step(1);
        }

        [Fact]
        public void EnterCasino_NeedsSignIn_ThenOpensWithChipsAndReturns()
        {
            TutorialsDone();
            Start();
            Game.Step(1);
            Assert.True(Game.Tap("CityCanvas/City/Casino/CasinoButton"));
            // The tap still succeeds, but it only raises the alert and no casino opens.
            Assert.Equal("You must sign in first.", TextAt(Game, Alert));
            Assert.True(Game.Tap("Canvas/Windows/Alert/_button"));
            SignUp("mayor");
            Assert.True(Game.Tap("CityCanvas/City/Casino/CasinoButton"));
            Game.Step(1);
            // A newly signed-in player starts with 100 chips.
            Assert.Equal("100", TextAt(Game, Casino + "Chips"));
            // The city canvas is disabled while the casino is open and enabled again after close.
            Assert.False(GUIManager.instance._cityCanvas.enabled);
            Assert.True(Game.Tap(Casino + "_closeButton"));
            Game.Step(1);
            Assert.Null(TextAt(Game, Casino + "Chips"));
            Assert.True(GUIManager.instance._cityCanvas.enabled);
        }
    
        /// <summary>Drops rows on the tower as a careful player does: each when it is right above the first one.</summary>
        void StackTower(int rows)
        {
            CasinoTower tower = Object.FindObjectOfType<CasinoTower>();
            // Holds the row position at the first drop; -1 means no drop yet, so the first drop
            // happens wherever the row is.
            int first = -1;
            // Steps at 30 frames a second with a cap of 1800 frames (60 s), so a row that never
            // lines up ends the loop instead of hanging.
            for (int frames = 0; rows > 0 && frames < 30 * 60; frames++)
            {
                string state = Field<object>(tower, "_curGameState").ToString();
                int pos = Field<int>(tower, "_wormPos");
                // Taps only while the row moves and nothing loads, and only at the first drop's
                // position, which keeps every row stacked on the first.
                if (state == "MovingWorm" && !Field<bool>(tower, "_isLoading") && (first < 0 || pos == first))
                {
                    if (first < 0) first = pos;
                    Assert.True(Game.Tap(Casino + "Tower/Game/btnNext"));
                    rows--;
                }
                Game.Step(1 / 30f);
            }
        }

        [Fact]
        public void TowerArcade_PlaySpendsSession_ScoreBecomesChips()
        {
            StartSignedInCasino();
            Assert.True(Game.Tap(Casino + "Tower/PlayButton"));
            // Play uses one of the three sessions: 3 down to 2.
            Assert.Equal("2", TextAt(Game, Casino + "Tower/sessionCounterText"));
            Game.Step(1.5f);
            StackTower(10);
            Game.Step(1);
            // Ten aligned drops score 10.
            Assert.Equal("10", TextAt(Game, Casino + "Tower/Game/txtlScore"));
            // Stops the row wherever it is until every block overhangs: game over.
            for (int i = 0; i < 12 && !Game.Show().Contains("Tower/Game/btnFinish"); i++) { Game.Tap(Casino + "Tower/Game/btnNext"); Game.Step(1); }
            int score = int.Parse(TextAt(Game, Casino + "Tower/Game/txtlGameOverScore"));
            // Drops made before game over may still add to the score, hence a range starting at
            // 10.
            Assert.InRange(score, 10, 20);
            // On a first game the score is also the best.
            Assert.Equal(score.ToString(), TextAt(Game, Casino + "Tower/Game/txtlGameOverBestScore"));
            Assert.True(Game.Tap(Casino + "Tower/Game/btnFinish"));
            Game.Step(1);
            // Matches the Tower score in store.json as a whole number: \b keeps a score of 1 from
            // matching 12.
            bool Sent() => System.Text.RegularExpressions.Regex.IsMatch(File.ReadAllText(Path.Combine(ServerDir, "store.json")), "\"Tower\":\\s*" + score + "\\b");
            Until(Sent);
            // Balance: score 3 gives 1 chip, score 20 gives 10, rounded up between.
            Assert.Equal((100 + Mathf.CeilToInt(1 + (score - 3) / 17f * 9)).ToString(), TextAt(Game, Casino + "Chips"));
            Assert.True(Sent());
        }
    
        [Fact]
        public void Wheel_TakesPrice_TurnsToWeightedItem_GivesPrize()
        {
            StartSignedInCasino();
            int shemsh = Manager.GetShemshCount();
            Assert.True(Game.Tap(Casino + "Wheel/PlayButton"));
            Game.Step(1.5f);
            // Entering the wheel costs 10 chips: 100 to 90.
            Assert.Equal("90", TextAt(Game, Casino + "Chips"));
            Assert.True(Game.Tap(Casino + "Wheel/Game/SpinButton"));
            // Eight seconds cover the whole spin.
            Game.Step(8);
            var wheel = Object.FindObjectOfType<WheelOfFortuneLogic>();
            var item = Field<WheelOfFortuneItem>(wheel, "_selectedItem");
            // The rotator has left the identity rotation, so the wheel turned.
            Assert.NotEqual(Quaternion.identity, Field<WheelOfFortuneRotation>(wheel, "_rotator").transform.rotation);
            bool shemshPrize = item.state == WheelOfFortuneItemState.Shemsh_Little || item.state == WheelOfFortuneItemState.Shemsh_Medium
                || item.state == WheelOfFortuneItemState.Shemsh_Alot;
            // Only the three Shemsh items add to the Shemsh count, by the item's count; any other
            // prize leaves it unchanged.
            Assert.Equal(shemsh + (shemshPrize ? item.count : 0), Manager.GetShemshCount());
            Assert.NotNull(TextAt(Game, Casino + "Wheel/Game/_resultText"));
            Assert.True(Game.Tap(Casino + "Wheel/Game/ClickablePanel"));
            Game.Step(1);
            // A second spin takes 10 more, leaving 80 before the 75 below, and 80 - 75 = 5.
            Assert.True(Game.Tap(Casino + "Wheel/PlayButton"));
            Game.Step(1.5f);
            Assert.True(Game.Tap(Casino + "Wheel/Game/SpinButton"));
            Game.Step(8);
            Assert.True(Game.Tap(Casino + "Wheel/Game/ClickablePanel"));
            Game.Step(1);
            // Spent down to 5 chips the way the wheel spends them: too few for a spin.
            ChatRoom.Chat(new ChatEventArgs { chatType = ChatType.CasinoChipUsed, intValue = 75 });
            Assert.True(Game.Tap(Casino + "Wheel/PlayButton"));
            Assert.Equal("Not enough chips.", TextAt(Game, Alert));
            // The refused play takes nothing.
            Assert.Equal("5", TextAt(Game, Casino + "Chips"));
        }

        [Fact]
        public void GunArcade_ShotsHitCans_ScoreAndBestKept_HighScoreSent()
        {
            StartSignedInCasino();
            Assert.True(Game.Tap(Casino + "Gun/PlayButton"));
            Game.Step(1.5f);
            var gun = Object.FindObjectOfType<CasinoGun>();
            // Input is ignored while the gun loads (2 s).
            Assert.True(Game.Tap(Casino + "Gun/Game/btnNext"));
            // The early tap is ignored: all 5 bullets remain.
            Assert.Equal(5, gun.bulletIcons.Count(b => b.activeSelf));
            Game.Step(2);
            // left is the number of bullets expected after each shot, from 4 down to 0.
            for (int left = 4; left >= 0; left--)
            {
                // Shoots when a standing big can is right above the gun.
                Until(() => gun.bigCans.Any(c => !c.IsDead && Mathf.Abs(c.RectTr.anchoredPosition.x) < 10));
                Assert.True(Game.Tap(Casino + "Gun/Game/btnNext"));
                Game.Step(1.5f);
                // Each shot uses exactly one bullet.
                Assert.Equal(left, gun.bulletIcons.Count(b => b.activeSelf));
            }
            Assert.All(gun.bigCans, c => Assert.True(c.IsDead));
            // Counts fallen cans of all three sizes, so any medium or small can that is down adds
            // its Score too.
            int score = gun.bigCans.Concat(gun.mediumCans).Concat(gun.smallCans).Where(c => c.IsDead).Sum(c => (int)c.Score);
            Assert.Equal(score.ToString(), TextAt(Game, Casino + "Gun/Game/txtlScore"));
            Assert.Equal(score.ToString(), TextAt(Game, Casino + "Gun/Game/txtlGameOverScore"));
            // A first game's best equals its score.
            Assert.Equal(score.ToString(), TextAt(Game, Casino + "Gun/Game/txtlGameOverBestScore"));
            Assert.True(Game.Tap(Casino + "Gun/Game/btnFinish"));
            // The server keeps the high score in its store (written whole by a file move).
            bool Sent() => System.Text.RegularExpressions.Regex.IsMatch(File.ReadAllText(Path.Combine(ServerDir, "store.json")), "\"Gun\":\\s*" + score + "\\b");
            Until(Sent);
            Assert.True(Sent());
            // The next game starts from 0 and shows the kept best.
            Assert.True(Game.Tap(Casino + "Gun/PlayButton"));
            Game.Step(1.5f);
            Assert.Equal("0", TextAt(Game, Casino + "Gun/Game/txtlScore"));
            // The next game starts from 0, and the best score is kept.
            Assert.Equal(score.ToString(), TextAt(Game, Casino + "Gun/Game/txtlBestScore"));
        }
    
        const string Selection = "Canvas/Windows/SelectionMenu/";

        [Fact]
        public void ArcadeSessions_RunOut_CountdownThenGoldAndVideoOptions()
        {
            StartSignedInCasino();
            // Opens and closes the tower three times, which uses every session.
            void PlayAll()
            {
                for (int i = 0; i < 3; i++)
                {
                    Assert.True(Game.Tap(Casino + "Tower/PlayButton"));
                    Game.Step(1.5f);
                    Assert.True(Game.Tap(Casino + "Tower/Game/_closeButton"));
                    Game.Step(0.5f);
                }
            }
            PlayAll();
            // No session left: the refill countdown (3600 s) runs; gold and video are offered.
            Assert.Null(TextAt(Game, Casino + "Tower/sessionCounterText"));
            Game.Step(2);
            // Two seconds into the 3600 s countdown the timer reads 59:5x.
            Assert.StartsWith("59:5", TextAt(Game, Casino + "Tower/timerObject/timerText"));
            Assert.True(Game.Tap(Casino + "Tower/VideoButton"));
            Game.Step(0.2f);
            Assert.True(Game.Tap(Selection + "_okButton"));
            Game.Step(1);
            // With no video available, an alert shows and no game starts.
            Assert.Equal("No video is available right now.", TextAt(Game, Alert));
            Game.Tap("Canvas/Windows/Alert/_button");
            Ads.AdNetwork.VideoAvailable = true;
            Assert.True(Game.Tap(Casino + "Tower/VideoButton"));
            Game.Step(0.2f);
            Assert.True(Game.Tap(Selection + "_okButton"));
            // A watched video grants one game, which opens right away.
            Game.Step(3);
            Assert.NotNull(TextAt(Game, Casino + "Tower/Game/txtlScore"));
            Assert.True(Game.Tap(Casino + "Tower/Game/_closeButton"));
            Game.Step(0.5f);
            Assert.True(Game.Tap(Casino + "Tower/GoldButton"));
            Game.Step(0.2f);
            Assert.True(Game.Tap(Selection + "_okButton"));
            // OK asks for the 10-gold refill; with no gold it is refused with the shop prompt.
            Assert.Equal("Not enough gold. Go to the shop?", TextAt(Game, Selection + "_label"));
            Assert.True(Game.Tap(Selection + "_cancelButton"));
            // With 12 gold: one game costs 2 and keeps the countdown; a refill costs 10.
            ChatRoom.Chat(new ChatEventArgs { chatType = ChatType.ShemshCrafted, intValue = 12 });
            Assert.True(Game.Tap(Casino + "Tower/GoldButton"));
            Game.Step(0.2f);
            // In this dialog, cancel buys a single game for 2: 12 to 10.
            Assert.True(Game.Tap(Selection + "_cancelButton"));
            Game.Step(1);
            Assert.Equal(10, Manager.GetShemshCount());
            Assert.NotNull(TextAt(Game, Casino + "Tower/Game/txtlScore"));
            Assert.True(Game.Tap(Casino + "Tower/Game/_closeButton"));
            Game.Step(0.5f);
            Assert.True(Game.Tap(Casino + "Tower/GoldButton"));
            Game.Step(0.2f);
            // OK buys the refill with the remaining 10: the count is back at 3 and the timer is
            // gone.
            Assert.True(Game.Tap(Selection + "_okButton"));
            Game.Step(1);
            Assert.Equal(0, Manager.GetShemshCount());
            Assert.Equal("3", TextAt(Game, Casino + "Tower/sessionCounterText"));
            Assert.Null(TextAt(Game, Casino + "Tower/timerObject/timerText"));
            // The refill ends the wait: a save schedules no casino notice, and the next wait is the full hour.
            Game.Pause();
            Game.Resume();
            // The log is read under its lock so it cannot change during the search.
            lock (Engine.DeviceLog) Assert.DoesNotContain(Engine.DeviceLog, l => l.Contains(LocalizationManager.instance.GetString("Local_Notification_Casino")));
            PlayAll();
            Game.Step(2);
            // The next countdown again starts from the full hour.
            Assert.StartsWith("59:5", TextAt(Game, Casino + "Tower/timerObject/timerText"));
        }

        [Fact]
        public void ChipReward_IsNoneBelowMin_InterpolatedRoundedUp_CappedAtMax()
        {
            StartSignedInCasino();
            // Picks the Tower view by name among the arcade views.
            var arcade = Object.FindObjectsOfType<CasinoArcadeView>().First(a => a.name == "Tower");
            // GameFinished is private, so it is called through reflection with a score instead of
            // playing a game.
            MethodInfo finished = typeof(CasinoArcadeView).GetMethod("GameFinished", BindingFlags.Instance | BindingFlags.NonPublic);
            int chips = 100;
            // Balance: min score 3 gives 1 chip, max score 20 gives 10.
            foreach (var (score, reward) in new[] { (2, 0), (3, 1), (10, 5), (19, 10), (20, 10), (50, 10) })
            {
                // For 10: 1 + (7 / 17) × 9 ≈ 4.71, rounded up to 5; for 19: ≈ 9.47, rounded up to
                // 10; 50 is capped at 10; 2 is below the minimum and gives nothing.
                finished.Invoke(arcade, new object[] { score });
                Game.Step(0.1f);
                // A running total, since each call adds to the balance left by the one before.
                chips += reward;
                Assert.Equal(chips, Manager.GetChipCount());
            }
        }

        [Fact]
        public void WheelPick_FollowsTheItemsChances()
        {
            StartSignedInCasino();
            Assert.True(Game.Tap(Casino + "Wheel/PlayButton"));
            Game.Step(1.5f);
            var wheel = Object.FindObjectOfType<WheelOfFortuneLogic>();
            var items = Field<WheelOfFortuneItem[]>(wheel, "_items");
            // The chances are percentages that sum to 100, so each item's expected share equals
            // its luckChance.
            Assert.Equal(100, items.Sum(i => i.luckChance));
            MethodInfo choose = typeof(WheelOfFortuneLogic).GetMethod("ChooseRandomItem", BindingFlags.Instance | BindingFlags.NonPublic);
            // The fixed seed makes the 20000 draws repeat from run to run.
            Random.seed = 7;
            var counts = new int[items.Length];
            const int spins = 20000;
            // ChooseRandomItem returns the index of the picked item, which is tallied here.
            for (int i = 0; i < spins; i++) counts[(int)choose.Invoke(wheel, null)]++;
            for (int i = 0; i < items.Length; i++)
                Assert.InRange(counts[i] * 100.0 / spins, items[i].luckChance - 1.5, items[i].luckChance + 1.5);
        }
    }
}
