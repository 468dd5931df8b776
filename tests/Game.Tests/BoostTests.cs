// Boosts: days jump, limited boost offers from the server, cinema, gem generator.
using System;
using System.IO;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    /// <summary>
    /// Drives the boost features end to end through the game host: tests tap scene paths, advance
    /// game time with Game.Step, and check money, Shemsh, factory state and the screen dump. Each
    /// test marks the tutorials done and starts the game. It then injects state through ChatRoom
    /// broadcasts, such as revenue and crafted Shemsh, rather than playing it in. Heard subscribes
    /// to one chat type and records how many arrived and the last arguments, so a test can wait on
    /// a game broadcast or read it. Server-backed steps sign up and poll with Until, because offers
    /// and stored flags arrive asynchronously.
    /// </summary>
    public class BoostTests : GameTest
    {
        const string BoostShop = "Canvas/Windows/BoostShop/";
        /// <summary>
        /// Offers sits under the boost shop path, so tap paths and screen asserts share one prefix.
        /// </summary>
        const string Offers = BoostShop + "LimitedBoostOffers/";
        const string Ok = "Canvas/Windows/SelectionMenu/_okButton";
        /// <summary>
        /// Ends with the ": " separator of the screen dump. Timer + "00:09\n" therefore matches the
        /// exact shown text, and DoesNotContain(Timer) proves the timer label is gone.
        /// </summary>
        const string Timer = "CityCanvas/City/Floors/Floor1/_boostTimer/_timerObject/_timeText: ";

        /// <summary>Counts the chats of one type (the game's message bus).</summary>
        class Heard : IParticipant
        {
            readonly ChatType _type;
            public int count;
            public ChatEventArgs last;
            /// <summary>
            /// Registration happens in the constructor, so chats sent before new Heard(...) are
            /// never counted; each test creates one just before the action it watches.
            /// </summary>
            public Heard(ChatType type) { _type = type; RegisterInChatRoom(); }
            public string GetName() { return "Test"; }
            public void RegisterInChatRoom() { ChatRoom.Register(this, _type); }
            /// <summary>
            /// Only the latest arguments are kept; each chat overwrites the previous one, so
            /// asserts on last read the most recent broadcast.
            /// </summary>
            public void ReceivedChat(ChatEventArgs args) { count++; last = args; }
        }

        public BoostTests(ITestOutputHelper o) { Out = o; }

        /// <summary>
        /// Adds count Shemsh by posting a ShemshCrafted chat with the amount in intValue.
        /// </summary>
        void Shemsh(int count)
        {
            ChatRoom.Chat(new ChatEventArgs(ChatType.ShemshCrafted) { intValue = count });
        }

        /// <summary>
        /// Looked up again on every read, so asserts see the current city's F1 after any step.
        /// </summary>
        static Factory F1 => Manager.GetCurrentCityFactoryObject("F1");

        [Fact]
        public void DaysJumpSpendsShemshForTheManagedFactoriesRevenue()
        {
            TutorialsDone();
            Start();
            // Gives the city 100 in revenue so that HireManager can pay; a hire costs 100 in
            // CityTests' J9.
            ChatRoom.Chat(new ChatEventArgs(ChatType.RevenueGenerated) { doubleValue = 100 });
            HireManager();
            Shemsh(25);
            Game.Step(1);
            // Read after the step, so only the jump's gain is measured against it.
            double before = Manager.GetCurrentCityMoney();

            Assert.True(Game.Tap("Canvas/Bottom/Boost/BoostShopButton"));
            Game.Step(0.5f);
            Assert.True(Game.Tap(BoostShop + "OneDay/BuyButton"));
            Game.Step(0.5f);
            Assert.Contains("Spend 20 gold to jump 1 days ahead?", Screen());
            Assert.True(Game.Tap(Ok));
            Game.Step(0.5f);

            // 25 - 20 = 5: the one-day jump takes the 20 that the dialog quotes as gold.
            Assert.Equal(5, Manager.GetShemshCount());
            // F1 earns 1 a second with its manager: one day is 86400.
            Assert.InRange(Manager.GetCurrentCityMoney() - before, 86400, 86400 + 5);
            string screen = Screen();
            // The offline result window reports the jump as one day, and its money label begins
            // with 86,4, the first digits of the 86,400 earned.
            Assert.Contains("OfflineActivityResult/_offlineTime: 1:00:00:00", screen);
            Assert.Contains("OfflineActivityResult/_offlineMoneyLabel/onlyMoneyLabel/_label: 86,4", screen);
        }

        [Fact]
        public void DaysJumpRefusesWithoutManagerOrShemsh()
        {
            TutorialsDone();
            Start();
            Shemsh(25);
            Game.Step(1);
            Game.Tap("Canvas/Bottom/Boost/BoostShopButton");
            Game.Step(0.5f);
            Game.Tap(BoostShop + "OneDay/BuyButton");
            Game.Step(0.5f);
            Game.Tap(Ok);
            Game.Step(0.5f);
            // Without a manager the jump is refused before anything is spent, so the count stays
            // at 25.
            Assert.Contains("Hire a manager first", Screen());
            Assert.Equal(25, Manager.GetShemshCount());

            Game.Tap("Canvas/Windows/Alert/_closeButton");
            ChatRoom.Chat(new ChatEventArgs(ChatType.RevenueGenerated) { doubleValue = 100 });
            HireManager();
            double money = Manager.GetCurrentCityMoney();
            // The week jump costs more than the 25 held, so it is refused with the count
            // unchanged.
            Game.Tap(BoostShop + "OneWeek/BuyButton");
            Game.Step(0.5f);
            Game.Tap(Ok);
            Game.Step(0.5f);
            Assert.Contains("Not enough gold", Screen());
            Assert.Equal(25, Manager.GetShemshCount());
            // Money may only rise by the manager's own revenue during the steps, hence the 0 to 5
            // range.
            Assert.InRange(Manager.GetCurrentCityMoney() - money, 0, 5);
        }

        [Fact]
        public void BoughtBoostOfferReachesTheFactoryAndRunsOut()
        {
            TutorialsDone();
            Start();
            Shemsh(25);
            Game.Step(1);
            Assert.True(Game.Tap("Canvas/Bottom/Boost/BoostShopButton"));
            Game.Step(0.5f);
            // When signed out, the offer area shows only the sign-in error.
            Assert.Contains(Offers + "Error/Text: Sign in to get special boosts.", Screen());

            // Signed in, the open shop gets the server's cards.
            SignUp("mayor");
            // Polled because the server's cards arrive asynchronously after sign-up; Card1 starts
            // with 3 left.
            Until(() => Screen().Contains(Offers + "Offers/Card1/Count: 3"));
            Assert.True(Game.Tap(Offers + "Offers/Card1/BuyButton"));
            Game.Step(0.5f);
            Assert.Contains("Buy boost 3 for 10 gold?", Screen());
            Assert.True(Game.Tap(Ok));
            // Buying lowers the card's count from 3 to 2 once the server answers.
            Until(() => Screen().Contains(Offers + "Offers/Card1/Count: 2"));
            string bought = Screen();
            Assert.Contains("Boost activated!", bought);
            // The card's 10 gold are spent.
            Assert.Equal(15, Manager.GetShemshCount());
            // The header gem counter shows the same 15 as the Shemsh count.
            Assert.Contains("Canvas/Header/Gems/_gemCounter: 15\n", bought);
            Assert.True(F1.HasBoostOffer());
            // The first card: speed x2 for 1800 s.
            Game.Step(1790);
            Assert.True(F1.HasBoostOffer());
            // After 1790 of the 1800 s the floor timer reads 00:09, because the buy and the Until
            // polls had already used up about a second.
            Assert.Contains(Timer + "00:09\n", Screen());
            Game.Step(20);
            // Twenty more seconds pass the end: the offer is gone and the floor timer is hidden.
            Assert.False(F1.HasBoostOffer());
            Assert.DoesNotContain(Timer, Screen());
        }

        /// <summary>
        /// Returns false when the object is absent as well as when it is inactive.
        /// </summary>
        static bool Badge() { return Engine.FindByPath("Canvas/Bottom/Boost/_notification")?.activeInHierarchy == true; }

        [Fact]
        public void BoostOfferBadgeShowsNewOffersAndClearsWhenSeen()
        {
            // The server hands out no daily reward, letters or shop offer whose windows would come at varying times.
            JObject content = JObject.Parse(Parse.Server.LocalServer.DefaultContent());
            content["dailyReward"] = new JArray();
            content["inbox"] = new JArray();
            content["shopOffer"]["key"] = "";
            // The trimmed content is written before Start, so the game's first session already
            // gets it.
            Directory.CreateDirectory(ServerDir);
            File.WriteAllText(Path.Combine(ServerDir, "content.json"), content.ToString());
            TutorialsDone();
            Start();
            Game.Step(1);
            Assert.False(Badge());
            SignUp("mayor");
            Assert.True(Game.Tap("Canvas/Windows/UserSetting/_closeButton"));
            // The badge appears once the offers arrive after sign-in.
            Until(Badge);
            Assert.True(Game.Tap("Canvas/Bottom/Boost/BoostShopButton"));
            Game.Step(0.5f);
            // Opening the shop clears the badge at once.
            Assert.False(Badge());
            // The server marks them seen: the next start brings the same offers without the badge.
            Until(() => File.ReadAllText(Path.Combine(ServerDir, "store.json")).Contains("\"isNew\": false"));
            // Quit and Start run a new session against the same server store.
            Game.Quit();
            Start();
            var offers = new Heard(ChatType.BoostOffersCome);
            Until(() => offers.count > 0);
            // Registered before the offers arrive, so the first BoostOffersCome is counted; its
            // boolValue is false, matching the store's "isNew": false.
            Assert.False(offers.last.boolValue);
            Assert.False(Badge());
        }

        [Fact]
        public void CinemaVideoRunsTheCinemaBoostAndCountsDown()
        {
            TutorialsDone();
            Start();
            Game.Step(1);
            // Makes the ad network report a video, so the watch dialog's OK can play one.
            Ads.AdNetwork.VideoAvailable = true;
            var time = new Heard(ChatType.CinemaTimeChanged);
            Assert.True(Game.Tap("CityCanvas/City/Cinema/CinemaButton"));
            Game.Step(0.5f);
            Assert.True(Game.Tap("Canvas/Windows/WatchVideo/_okButton"));
            Until(() => time.count > 0);
            // The cinema boost doubles every factory's revenue for 7200 s.
            Assert.Equal(2, F1.GetFactoryRevenue());
            int left = time.last.intValue;
            // Some seconds may pass before the first tick is seen, hence 7190 to 7200.
            Assert.InRange(left, 7190, 7200);
            Game.Step(10);
            // Ten seconds of game time lower the broadcast time by exactly 10.
            Assert.Equal(left - 10, time.last.intValue);

            // While it runs, the cinema shows the time left instead of offering a video.
            Game.Tap("Canvas/Windows/WatchVideoFinished/_closeButton");
            Game.Step(0.5f);
            Assert.True(Game.Tap("CityCanvas/City/Cinema/CinemaButton"));
            Game.Step(0.5f);
            // About a minute into the 7200 s, the remaining label reads 1 h 59 min and some
            // seconds.
            Assert.Contains("WatchVideoFinished/_remainingTimeLabel: 01:59:", Screen());
            Assert.DoesNotContain("Canvas/Windows/WatchVideo/", Screen());
        }

        [Fact]
        public void GemGeneratorOnTheExtraFloorGivesCasinoChips()
        {
            TutorialsDone();
            Start();
            Game.Step(1);
            Shemsh(100);
            // The 100 Shemsh pay for the floor unlocks, and 1e15 in revenue pays for every first
            // factory.
            ChatRoom.Chat(new ChatEventArgs(ChatType.RevenueGenerated) { doubleValue = 1e15 });
            Game.Step(1);
            // The extra floor stays hidden until floors 2 to 8 all have a factory.
            Assert.DoesNotContain("ExtraFloor", Screen());
            // A factory on each floor up to the last category (floors 7 and 8 are unlocked first).
            for (int n = 2; n <= 8; n++)
            {
                string floor = "CityCanvas/City/Floors/Floor" + n + "/";
                // Floors 7 and 8 start locked and need the unlock tap first; floors 2 to 6 go
                // straight to the build sign.
                if (n >= 7) Assert.True(Game.Tap(floor + "LockScreen/LockSign/UnlockButton"));
                Game.Step(0.5f);
                Assert.True(Game.Tap(floor + "LockScreen/BuildSign/BuildButton"));
                Game.Step(0.5f);
                Assert.True(Game.Tap(floor + "Menus/FactoryShop/Item1/BuyButton"));
                Game.Step(0.5f);
            }
            Assert.True(Game.Tap("CityCanvas/City/ExtraFloor/Sign/BuildButton"));
            Game.Step(1);
            GemGenerator generator = Manager.GetCurrentCityGemGenerator();
            int before = generator.remainingTime;
            // A fresh generator runs 3600 s, less the step taken after building.
            Assert.InRange(before, 3590, 3600);
            // Each tap takes 5 s off, up to 20 taps.
            for (int k = 0; k < 25; k++)
            {
                Assert.True(Game.Tap("CityCanvas/City/ExtraFloor/GemGenerator/TapButton"));
                Game.Step(0.1f);
            }
            // Only 20 of the 25 taps count: 20 × 5 = 100 s off, plus up to 3 s for the 2.5 s of
            // game time stepped between taps.
            Assert.InRange(before - generator.remainingTime, 100, 100 + 3);

            int chips = Manager.GetChipCount();
            // Stepping one second past the remaining time completes the cycle so the prize can be
            // taken.
            Game.Step(generator.remainingTime + 1);
            Assert.True(Game.Tap("CityCanvas/City/ExtraFloor/GemGenerator/PrizeButton"));
            Game.Step(0.5f);
            Assert.InRange(Manager.GetChipCount() - chips, 1, 5);
            // Collecting gives 1 to 5 chips and restarts the generator at an hour.
            Assert.InRange(generator.remainingTime, 3590, 3600);
        }
    }
}
