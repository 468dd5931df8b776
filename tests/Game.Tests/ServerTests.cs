// Jobs J29 to J38, signed in on the Parse server stand-in: the save synced to the server with its
// time-cheat check, the update queue and what it hands out (daily reward, inbox, league result,
// followers notice), referral, ranking, prize tokens, the leaderboard building.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Host;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class ServerTests : GameTest
    {
        const string W = "Canvas/Windows/";

        string Device2 => Path.Combine(Root, "device2");

        // ---- helpers

        /// <summary>Runs frames until done, giving the server calls (real threads) time to answer.</summary>
        void Wait(Func<bool> done, float seconds = 30)
        {
            for (float t = 0; t < seconds && !done(); t += GameHost.FrameTime)
            {
                Game.Step(GameHost.FrameTime);
                Thread.Sleep(1);
            }
        }

        /// <summary>Steps game time while letting the server calls answer.</summary>
        void Pass(float seconds) { Wait(() => false, seconds); }

        static bool Open(string window) { return Engine.FindByPath(W + window)?.activeInHierarchy == true; }

        string Text(string path) { return Engine.FindByPath(path).GetComponent<Text>().text; }

        /// <summary>A device whose player has done the tutorials.</summary>
        void Device(string dir)
        {
            foreach (string name in Tutorials) Saved("Tutorial_" + name, "True", dir);
            Saved("IsBackStoryFinished", "True", dir);
        }

        /// <summary>The server's content for the test: the shipped one, changed (no shop offer unless a test wants it).</summary>
        void Content(Action<JObject> change = null)
        {
            JObject content = JObject.Parse(Parse.Server.LocalServer.DefaultContent());
            content["shopOffer"]["key"] = "";
            change?.Invoke(content);
            Directory.CreateDirectory(ServerDir);
            File.WriteAllText(Path.Combine(ServerDir, "content.json"), content.ToString());
        }

        void ChangeContent(Action<JObject> change)
        {
            string path = Path.Combine(ServerDir, "content.json");
            JObject content = JObject.Parse(File.ReadAllText(path));
            change(content);
            File.WriteAllText(path, content.ToString());
        }

        /// <summary>Changes the server's store as its own requests do: under its lock file.</summary>
        void ChangeStore(Action<JObject> change)
        {
            string path = Path.Combine(ServerDir, "store.json");
            FileStream fileLock = null;
            for (int i = 0; fileLock == null; i++)
            {
                try { fileLock = new FileStream(Path.Combine(ServerDir, "store.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
                catch (IOException) when (i < 500) { Thread.Sleep(10); }
            }
            using (fileLock)
            {
                JObject store = ServerStore();
                change(store);
                File.WriteAllText(path, store.ToString());
            }
        }

        JObject PlayerData(JObject store, string name) { return (JObject)store["classes"]["PlayerData"][(string)ServerUser(store, name)["DataCode"]]; }

        JObject State(JObject store, string name) { return (JObject)store["state"][(string)ServerUser(store, name)["objectId"]]; }

        /// <summary>The league gems the server holds for a player (bought in the mine).</summary>
        void Gems(string name, int gems) { ChangeStore(s => PlayerData(s, name)["gem"] = gems); }

        /// <summary>The player leaves; the server calls still under way answer before the next start.</summary>
        void Quit()
        {
            Game.Quit();
            Pass(1);
        }

        /// <summary>The game started again on that device; the player signs in silently and syncs.</summary>
        void Restart(string dir = null)
        {
            Start(dir ?? DataDir);
            Wait(() => UserManager.instance.firstSynced);
        }

        void TakeDailyReward()
        {
            Wait(() => Open("DailyReward"));
            Game.Tap(W + "DailyReward/Day1/itemButton");
            Game.Tap(W + "DailyReward/blackPanelBtn");
        }

        /// <summary>Taps the window's clickable panel each time it takes a tap, until the window says it may close.</summary>
        void ClickThrough(string panel, Func<bool> done)
        {
            Wait(() =>
            {
                GameObject go = Engine.FindByPath(panel);
                Button b = go == null ? null : go.GetComponent<Button>();
                if (b != null && go.activeInHierarchy && b.IsInteractable()) Game.Tap(panel);
                return done();
            });
        }

        /// <summary>From the open ID card the player gives his e-mail and follows the mail's link; the game knows it from its next start.</summary>
        void VerifyEmail(string email, string user)
        {
            Game.Tap(W + "UserSetting/IdCard/EmailButton");
            Pass(0.5f);
            Game.Type(W + "EmailArea/Email", email);
            Game.Tap(W + "EmailArea/SendButton");
            Wait(() => (string)ServerUser(user)["email"] == email);
            Assert.True(Game.Verify(email));
        }

        /// <summary>Opens the prize section from the menu; the tokens it lists (a verified player's).</summary>
        List<string> PrizeTokens()
        {
            Game.Tap("Canvas/Bottom/MenuButton");
            Game.Tap(W + "MainMenu/PrizeButton");
            Wait(() => Open("PrizeSection/View/Tokens/TokenRow(Clone)"));
            Transform rows = Engine.FindByPath(W + "PrizeSection/View/Tokens").transform;
            return Enumerable.Range(0, rows.childCount).Select(i => rows.GetChild(i).gameObject).Where(row => row.activeSelf)
                .Select(row => SceneKit.Get<Text>(row.GetComponent<PrizeTokenView>(), "_token").text).ToList();
        }

        /// <summary>Opens the referral section from the ID card's banner (the Developer market's build).</summary>
        void OpenReferral()
        {
            Game.Tap("Canvas/Header/UserButton");
            Pass(0.5f);
            Game.Tap(W + "UserSetting/IdCard/ReferralBanner");
            Wait(() => Open("Referral") && Text(W + "Referral/_userCode") != "");
        }

        // ---- J29 periodic sync

        [Fact]
        public void Sync_UploadsTheSaveAndKeepsItCurrent()
        {
            Content();
            Device(DataDir);
            Start();
            SignUp("mayor");

            JObject store = ServerStore();
            JObject data = PlayerData(store, "mayor");
            Assert.Equal("mayor", (string)data["owner"]);
            Assert.False((bool)data["cheated"]);
            Assert.Equal("0", (string)data["shemsh"]);
            var save = JsonConvert.DeserializeObject<Dictionary<string, string>>(Utilities.DeCompress((string)data["data"]));
            Assert.Equal(data["population"].ToString(), save["population"]);
            Assert.Null(data["second_data"]);

            TakeDailyReward();
            Pass(UserManager.instance.syncInterval - 1);
            Wait(() => (string)PlayerData(ServerStore(), "mayor")["shemsh"] == "5", 2);
            Assert.Equal("5", (string)PlayerData(ServerStore(), "mayor")["shemsh"]);
        }

        [Fact]
        public void Sync_TimeCheatSendsOnlyTheCheatedFlagAndReloadsTheServerSave()
        {
            Content();
            Device(DataDir);
            Start();
            SignUp("mayor");
            TakeDailyReward();
            Quit();
            Assert.Equal(5, Manager.GetShemshCount());
            // The device's clock was a day ahead when the game last cached it.
            double ahead = TimeManager.UnixTimeNow() + 86400;
            Saved("CacheList", JsonConvert.SerializeObject(new GameManager.Cache { caches = new Dictionary<double, string> { { ahead, "1.0.0" } } }));

            Start();
            Wait(() => Open("NewVersionAlert"));
            Assert.StartsWith("The device time was changed", Text(W + "NewVersionAlert/_label"));
            Wait(() => (bool?)PlayerData(ServerStore(), "mayor")["cheated"] == true);
            Assert.True((bool)PlayerData(ServerStore(), "mayor")["cheated"]);
            Assert.Equal("0", (string)PlayerData(ServerStore(), "mayor")["shemsh"]);
            Assert.True(UserManager.instance.isCheated);

            Game.Tap(W + "NewVersionAlert/_button");
            Wait(() => Manager.GetShemshCount() == 0);
            Assert.Equal(0, Manager.GetShemshCount());
        }

        // ---- J30 update queue

        [Fact]
        public void UpdateQueue_HandsOutThePartsOneAtATime()
        {
            Content();
            Device(DataDir);
            Start();
            SignUp("mayor");

            Wait(() => Open("DailyReward"));
            Pass(1);
            Assert.False(Open("Inbox"));
            Game.Tap(W + "DailyReward/_closeButton");
            Wait(() => Open("Inbox"));
            Assert.False(Open("DailyReward"));
            Game.Tap(W + "Inbox/_closeButton");
            Pass(UserManager.instance.syncInterval + 1);
            Assert.False(Open("Inbox") || Open("DailyReward") || Open("FollowerInfo") || Open("LeagueResult"));
        }

        // ---- J31 daily reward

        [Fact]
        public void DailyReward_ShowsFiveDaysAndGrantsToday()
        {
            Content();
            Device(DataDir);
            Start();
            SignUp("mayor");

            Wait(() => Open("DailyReward"));
            for (int day = 1; day <= 5; day++) Assert.True(Engine.FindByPath(W + "DailyReward/Day" + day + "/dayNumber").activeInHierarchy);
            Assert.Equal("5 gold", Text(W + "DailyReward/Day1/countOfReward"));
            Assert.False(Engine.FindByPath(W + "DailyReward/Day2/itemButton").GetComponent<Button>().interactable);
            Game.Tap(W + "DailyReward/Day1/itemButton");
            Assert.Equal(5, Manager.GetShemshCount());
            Game.Tap(W + "DailyReward/blackPanelBtn");
            Assert.False(Open("DailyReward"));
            Assert.Equal(5, Manager.GetShemshCount());
        }

        [Fact]
        public void DailyReward_ClosingGrantsTheStreaksDay()
        {
            Content();
            Device(DataDir);
            Start();
            SignUp("mayor");
            Wait(() => Open("DailyReward"));
            Quit();
            // Yesterday was day two of the streak.
            ChangeStore(s => State(s, "mayor")["dailyReward"] = new JObject { ["lastDay"] = DateTime.UtcNow.Date.AddDays(-1).ToString("yyyy-MM-dd"), ["streak"] = 2 });

            Restart();
            Wait(() => Open("DailyReward"));
            Assert.True(Engine.FindByPath(W + "DailyReward/Day3/itemButton").GetComponent<Button>().interactable);
            Game.Tap(W + "DailyReward/_closeButton");
            Assert.Equal(15, Manager.GetShemshCount());
        }

        // ---- J32 inbox

        [Fact]
        public void Inbox_LetterLinkGivesShemsh()
        {
            Content();
            Device(DataDir);
            Start();
            SignUp("mayor");
            TakeDailyReward();

            Wait(() => Open("Inbox"));
            Assert.Equal("Welcome, mayor!", Engine.FindByPath(W + "Inbox/letter/title").GetComponent<Text>().text);
            Game.Tap(W + "Inbox/letter/linkButton");
            Assert.Equal(25, Manager.GetShemshCount());
            Assert.False(Open("Inbox"));

            // The second letter comes with the next update (on resume); its link pays only its chips.
            int chips = Manager.GetChipCount();
            Game.Pause();
            Game.Resume();
            Wait(() => Open("Inbox"));
            Assert.Equal("Casino chips", Text(W + "Inbox/letter/title"));
            Game.Tap(W + "Inbox/letter/linkButton");
            Assert.Equal(chips + 5, Manager.GetChipCount());
            Assert.Equal(25, Manager.GetShemshCount());
        }

        [Fact]
        public void Inbox_LinksGiveChipsOrOpenTheirUrl()
        {
            Content(c => c["inbox"] = new JArray(new JObject { ["id"] = 1, ["title"] = "News", ["body"] = "Read it.", ["link"] = "http://localhost/news", ["linkTitle"] = "Read" }));
            Device(DataDir);
            Start();
            SignUp("mayor");
            TakeDailyReward();
            Wait(() => Open("Inbox"));
            Game.Tap(W + "Inbox/letter/linkButton");
            Assert.Contains(Engine.DeviceLog, l => l.Contains("http://localhost/news"));
            Assert.True(Open("Inbox"));
            Game.Tap(W + "Inbox/_closeButton");
            Quit();

            // A new letter with casino chips.
            ChangeContent(c => ((JArray)c["inbox"]).Add(new JObject { ["id"] = 2, ["title"] = "Chips", ["body"] = "Play.", ["link"] = "5", ["linkTitle"] = "GiveTicket" }));
            Restart();
            int chips = Manager.GetChipCount();
            Wait(() => Open("Inbox"));
            Assert.Equal("Chips", Text(W + "Inbox/letter/title"));
            Game.Tap(W + "Inbox/letter/linkButton");
            Assert.Equal(chips + 5, Manager.GetChipCount());
        }

        // ---- J33 league result

        /// <summary>The server's league period closes: its start moves a period back.</summary>
        void WeekPasses() { ChangeContent(c => c["league"]["epochUnix"] = (double)c["league"]["epochUnix"] - (double)c["league"]["periodSeconds"]); }

        /// <summary>Two players of league F this week (mayor ahead); then a week passes on the server.</summary>
        void LeagueWeek(int mayorGems, int otherGems, bool weekPasses)
        {
            Content();
            Device(Device2);
            Start(Device2);
            SignUp("rival");
            Quit();
            Device(DataDir);
            Start();
            SignUp("mayor");
            Quit();
            Gems("mayor", 5);
            Gems("rival", 3);
            // Each is seen in league F this week.
            Restart();
            Quit();
            Restart(Device2);
            Quit();
            Gems("mayor", mayorGems);
            Gems("rival", otherGems);
            if (weekPasses) WeekPasses();
        }

        [Fact]
        public void LeagueResult_StepsThroughAndTheChestGrantsShemsh()
        {
            LeagueWeek(25, 3, true);
            Restart();
            Wait(() => Open("LeagueResult"));
            Assert.False(Open("DailyReward"));
            // Up to the chest: a second tap while it appears, or while the prize is asked for, does nothing.
            string panel = W + "LeagueResult/_clickablePanel";
            ClickThrough(panel, () => Text(W + "LeagueResult/_infoText") == "");
            Assert.False(Game.Tap(panel));
            Wait(() => Engine.FindByPath(panel).GetComponent<Button>().interactable);
            Assert.NotNull(State(ServerStore(), "mayor")["leagueResult"]);
            Assert.True(Game.Tap(panel));
            Assert.False(Game.Tap(panel));
            ClickThrough(panel, () => Manager.GetShemshCount() == 20);
            Assert.Equal(20, Manager.GetShemshCount());
            Wait(() => Engine.FindByPath(W + "LeagueResult/_closeButton").GetComponent<Button>().interactable);
            Assert.Null(State(ServerStore(), "mayor")["leagueResult"]);
            Game.Tap(W + "LeagueResult/_closeButton");

            // Another week passes while the game runs: the next result opens on the same window and comes to its end.
            TakeDailyReward();
            Wait(() => Open("Inbox"));
            Game.Tap(W + "Inbox/_closeButton");
            Game.Pause();
            WeekPasses();
            Game.Resume();
            Until(() => Open("LeagueResult"), "the next result");
            // The back key leaves it midway; on the week after's result, a tap still goes one step on.
            Game.Key("Escape");
            Game.Step(0.1f);
            Assert.False(Open("LeagueResult"));
            Game.Pause();
            WeekPasses();
            Game.Resume();
            Until(() => Open("LeagueResult"), "the week after's result");
            Wait(() => Engine.FindByPath(panel).GetComponent<Button>().interactable);
            Assert.True(Game.Tap(panel));
            Assert.False(Game.Tap(panel));
            ClickThrough(panel, () => Engine.FindByPath(W + "LeagueResult/_closeButton").GetComponent<Button>().interactable);
            Assert.True(Engine.FindByPath(W + "LeagueResult/_closeButton").GetComponent<Button>().interactable);
            Quit();

            // The rival stays in league F: no chest, and the result comes once.
            Restart(Device2);
            Wait(() => Open("LeagueResult"));
            ClickThrough(W + "LeagueResult/_clickablePanel", () => Engine.FindByPath(W + "LeagueResult/_closeButton").GetComponent<Button>().interactable);
            Assert.Equal("You stay in the Legend league.", Text(W + "LeagueResult/_infoText"));
            Game.Tap(W + "LeagueResult/_closeButton");
            Quit();
            ChangeContent(c => ((JArray)c["inbox"]).Add(new JObject { ["id"] = 3, ["title"] = "News", ["body"] = "Read it.", ["link"] = "", ["linkTitle"] = "" }));
            Restart(Device2);
            Until(() => Open("LeagueResult") || Open("Inbox"), "the next update");
            Assert.False(Open("LeagueResult"));
        }

        // ---- J36 ranking, J38 leaderboard building

        [Fact]
        public void Ranking_ShowsTheLeagueAndTopsAndAnotherPlayersCard()
        {
            LeagueWeek(8, 12, false);
            Restart();
            Assert.Equal("8", Text("CityCanvas/City/Leaderboard/_gemCounterLabel"));
            Game.Tap("CityCanvas/City/Leaderboard/LeaderboardButton");
            Wait(() => Engine.FindByPath(W + "Ranking/Rows")?.transform.childCount == 2);
            var rows = Engine.FindByPath(W + "Ranking/Rows").transform;
            double Remaining()
            {
                int[] p = Text(Engine.PathOf(SceneKit.Get<TextLocalization>(GUIManager.instance._rankingView, "_timeRemainingLabel").gameObject)).Split(' ')[0].Split(':').Select(int.Parse).Reverse().ToArray();
                return p[0] + 60 * p[1] + 3600 * p.ElementAtOrDefault(2) + 86400 * p.ElementAtOrDefault(3);
            }
            double remaining = Remaining();
            var clock = System.Diagnostics.Stopwatch.StartNew();
            string Row(int i, string label) { return SceneKit.Get<TextLocalization>(rows.GetChild(i).GetComponent<RankingItemView>(), label).GetComponent<Text>().text; }
            Assert.Equal("rival", Row(0, "_usernamelabel"));
            Assert.Equal("12", Row(0, "_gemCountlabel"));
            Assert.False(SceneKit.Get<Image>(rows.GetChild(0).GetComponent<RankingItemView>(), "_statusImage").gameObject.activeSelf);
            Assert.Equal(". 2", Row(1, "_ranklabel"));
            Assert.Equal("mayor", Row(1, "_usernamelabel"));

            // The first row: the other player's ID card.
            Pass(0.5f);
            Game.Tap(W + "Ranking/Rows/RankingRow(Clone)/_button");
            Pass(0.5f);
            Assert.True(GUIManager.instance._idCardView.gameObject.activeInHierarchy);
            Assert.Equal("rival", SceneKit.Get<InputField>(GUIManager.instance._idCardView, "_cityName").text);

            // The top list: both players, best first.
            Game.Tap(Engine.PathOf(SceneKit.Get<Button>(GUIManager.instance._rankingView, "_switchLeaderboards_right").gameObject));
            Assert.Equal("rival", Row(0, "_usernamelabel"));
            Assert.Equal("Most successful mayors", Text(Engine.PathOf(SceneKit.Get<TextLocalization>(GUIManager.instance._rankingView, "_leagueHeader").gameObject)));

            // Closed on the top list half a minute later and opened again: the league with the server's time left, then the switch to the top list.
            Pass(30);
            Game.Tap(W + "Ranking/_closeButton");
            Game.Tap("CityCanvas/City/Leaderboard/LeaderboardButton");
            Until(() => rows.GetChild(0).gameObject.activeSelf, "the league list again");
            Assert.InRange(remaining - Remaining(), 0, clock.Elapsed.TotalSeconds + 2);
            Game.Tap(Engine.PathOf(SceneKit.Get<Button>(GUIManager.instance._rankingView, "_switchLeaderboards_right").gameObject));
            Assert.Equal("Most successful mayors", Text(Engine.PathOf(SceneKit.Get<TextLocalization>(GUIManager.instance._rankingView, "_leagueHeader").gameObject)));

            // The league icon opens the league table: the F league's banner has one chest, the others two with ribbons.
            Assert.True(Game.Tap(W + "Ranking/_iconButton"));
            Assert.Equal("Legend league", Text(W + "LeagueSequence/Banner1/Header"));
            Assert.True(Open("LeagueSequence/Banner1/_FChestView") && !Open("LeagueSequence/Banner1/_leftChestView"));
            Assert.True(Open("LeagueSequence/Banner2/_rightRebon") && !Open("LeagueSequence/Banner2/_FChestView"));
        }

        [Fact]
        public void LeaderboardBuilding_ShowsTheGemsAfterTheFirstSync()
        {
            Content();
            Device(DataDir);
            Start();
            Pass(1);
            Assert.True(Engine.FindByPath("CityCanvas/City/Leaderboard/_disconnectObject").activeInHierarchy);
            SignUp("mayor");
            Quit();
            Gems("mayor", 7);

            Restart();
            Assert.True(Engine.FindByPath("CityCanvas/City/Leaderboard/_gemSectionObject").activeInHierarchy);
            Assert.Equal("7", Text("CityCanvas/City/Leaderboard/_gemCounterLabel"));
        }

        [Fact]
        public void Ranking_AsksToSignInOrForGems()
        {
            Content();
            Device(DataDir);
            Start();
            Pass(1);
            Game.Tap("CityCanvas/City/Leaderboard/LeaderboardButton");
            Pass(2);
            Assert.True(Engine.FindByPath(W + "Ranking/GoToProfile").activeInHierarchy, Game.Show());
            Game.Tap(W + "Ranking/GoToProfile/ProfileButton");
            Assert.True(Open("UserSetting"));

            SignUp("mayor");
            Game.Tap("CityCanvas/City/Leaderboard/LeaderboardButton");
            Pass(1);
            Assert.True(Engine.FindByPath(W + "Ranking/_notEnoughGemSection").activeInHierarchy);
        }

        // ---- J34 followers notice, J35 referral

        [Fact]
        public void Referral_ACodeMakesAFollowerAndBothGetTheirPrize()
        {
            Environment.SetEnvironmentVariable("GAME_MARKET", "Developer");
            Content();
            Device(DataDir);
            Start();
            SignUp("mayor");
            Game.Tap("Canvas/Header/UserButton");
            Pass(0.5f);
            VerifyEmail("mayor@example.com", "mayor");
            OpenReferral();
            string code = Text(W + "Referral/_userCode");
            Assert.Equal("0", Text(W + "Referral/_followersCount"));
            Game.Tap(W + "Referral/_shareBtn");
            Assert.Contains(Engine.DeviceLog, l => l.Contains("putExtra") && l.Contains(code));
            Quit();

            Device(Device2);
            Start(Device2);
            SignUp("rival");
            Game.Tap("Canvas/Header/UserButton");
            Pass(0.5f);
            VerifyEmail("rival@example.com", "rival");
            OpenReferral();
            Game.Tap(W + "Referral/_enterCodeBtn");
            Game.Type(W + "EnterInvitationCode/_userCode", code);
            Game.Tap(W + "EnterInvitationCode/_okBtn");
            Wait(() => Open("ReferralPrize"));
            ClickThrough(W + "ReferralPrize/_clickablePanel", () => !Open("ReferralPrize"));
            Assert.Equal(20, Manager.GetShemshCount());
            Assert.False(Engine.FindByPath(W + "Referral/_enterCodeBtn").activeSelf);
            Quit();

            // The inviter's next start: the followers notice leads to the section and the followers' prize.
            Restart();
            Wait(() => Open("Inbox"));
            Game.Tap(W + "Inbox/_closeButton");
            Wait(() => Open("FollowerInfo"));
            Pass(0.2f);
            Game.Tap(W + "FollowerInfo/_goToReferralViewButton");
            Wait(() => Open("Referral") && Text(W + "Referral/_followersCount") == "1");
            Game.Tap(W + "Referral/_followersPrizeBtn");
            Wait(() => Open("ReferralPrize"));
            ClickThrough(W + "ReferralPrize/_clickablePanel", () => !Open("ReferralPrize"));
            Assert.Equal(10, Manager.GetShemshCount());
            Assert.False(Engine.FindByPath(W + "Referral/_followersPrizeBtn").activeSelf);

            // The tickets the prize window showed are prize tokens: one for the follower, two for the invited player.
            Assert.Single(PrizeTokens());
            Quit();
            Restart(Device2);
            Assert.Equal(2, PrizeTokens().Count);
        }

        [Fact]
        public void Referral_AWrongOrOwnCodeIsRefusedWithTheServersMessage()
        {
            Environment.SetEnvironmentVariable("GAME_MARKET", "Developer");
            Content();
            Device(DataDir);
            Start();
            SignUp("mayor");
            OpenReferral();
            string own = Text(W + "Referral/_userCode");
            Game.Tap(W + "Referral/_enterCodeBtn");
            foreach (var (code, message) in new[] { ("ZZZZZZ", "The invitation code is not valid."), (own, "You can not use your own invitation code.") })
            {
                Game.Type(W + "EnterInvitationCode/_userCode", code);
                Game.Tap(W + "EnterInvitationCode/_okBtn");
                Wait(() => Open("Alert"));
                Assert.StartsWith(message, Text(W + "Alert/_label"));
                Assert.Equal("", Engine.FindByPath(W + "EnterInvitationCode/_userCode").GetComponent<InputField>().text);
                Assert.True(Engine.FindByPath(W + "EnterInvitationCode/_okBtn").activeSelf);
                Game.Tap(W + "Alert/_closeButton");
            }
            Assert.Null(State(ServerStore(), "mayor")["invitedBy"]);
        }

        // ---- J37 prize tokens

        [Fact]
        public void PrizeTokens_ListedOnceTheEmailIsVerified()
        {
            // A market whose ID card takes an e-mail.
            Environment.SetEnvironmentVariable("GAME_MARKET", "GooglePlay");
            LeagueWeek(25, 3, true);
            Restart();
            Wait(() => Open("LeagueResult"));
            ClickThrough(W + "LeagueResult/_clickablePanel", () => Manager.GetShemshCount() == 20);
            string token = (string)State(ServerStore(), "mayor")["tokens"][0];

            Game.Tap("Canvas/Bottom/MenuButton");
            Game.Tap(W + "MainMenu/PrizeButton");
            Wait(() => Open("PrizeSection/View"));
            Assert.True(Engine.FindByPath(W + "PrizeSection/RegisterEmail").activeInHierarchy);
            Assert.Equal(0, Engine.FindByPath(W + "PrizeSection/View/Tokens").transform.childCount);
            Assert.StartsWith("Results in", Text(Engine.PathOf(SceneKit.Get<Text>(GUIManager.instance._prizeSectionView, "_timeRemainingLabel").gameObject)));

            // The section's e-mail button leads to the ID card's; the player follows the mail's link.
            Game.Tap(W + "PrizeSection/RegisterEmail/EmailButton");
            Pass(0.5f);
            VerifyEmail("mayor@example.com", "mayor");
            Quit();
            Restart();
            Assert.Equal(new[] { token }, PrizeTokens());
            Assert.False(Engine.FindByPath(W + "PrizeSection/RegisterEmail").activeInHierarchy);
        }
    }
}
