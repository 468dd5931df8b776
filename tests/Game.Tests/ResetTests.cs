// Reset for population (prestige): free or with shemsh, and the refusals.
using System;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    public class ResetTests : GameTest
    {
        const string Confirm = "Canvas/Windows/ResetConfirmation/";
        const string Result = "Canvas/Windows/ResetResult/";

        public ResetTests(ITestOutputHelper o) { Out = o; }

        /// <summary>Menu, then the population window, then its reset button; gives the population window as shown.</summary>
        string TapReset()
        {
            Assert.True(Game.Tap("Canvas/Bottom/MenuButton"));
            Game.Step(1);
            Assert.True(Game.Tap("Canvas/Windows/MainMenu/PopulationButton"));
            Game.Step(3);
            string window = Screen();
            Assert.True(Game.Tap("Canvas/Windows/Reset/resetButton"));
            Game.Step(2);
            return window;
        }

        void Earn(double money)
        {
            ChatRoom.Chat(new ChatEventArgs(ChatType.RevenueGenerated) { doubleValue = money });
            Game.Step(1);
        }

        static Factory F1 => Manager.GetCurrentCityFactoryObject("F1");

        /// <summary>The explosion: Al TNT walks to the dynamites and waits for the player's tap to blow them.</summary>
        void Explode()
        {
            Game.Step(3);
            Assert.True(Game.Tap("CityCanvas/City/ResetEffect/ClickablePanel"));
            Game.Step(4);
        }

        [Fact]
        public void FreeResetAddsThePotentialPopulationAndStartsOver()
        {
            TutorialsDone();
            Start();
            Game.Step(1);
            // Two earnings within one tick (two factories' revenues) count once each.
            ChatRoom.Chat(new ChatEventArgs(ChatType.RevenueGenerated) { doubleValue = 5e14 });
            Earn(5e14);
            // 150 * sqrt(1e15 / 1e15)
            Assert.Equal(150, Manager.GetCurrentCityPotentialPopulation());
            string window = TapReset();
            Assert.Contains("Start over now to multiply it by  4.00", window);
            // The window counts the new residents up to them.
            Assert.Contains("Canvas/Windows/Reset/Potential/onlyMoneyLabel/_label: 150\n", window);
            Assert.True(Game.Tap(Confirm + "acceptButton"));
            Explode();

            Assert.Equal(150, Manager.GetCurrentCityPopulation());
            Assert.Equal(0, Manager.GetCurrentCityPotentialPopulation());
            Assert.InRange(Manager.GetCurrentCityMoney(), 0, 10);
            // Each resident adds PopulationEffect % to revenue: F1 earns 1 * (1 + 150 * 2 / 100).
            Assert.Equal(4, F1.GetFactoryRevenue());
            // The result window shows that bonus.
            Game.Step(5);
            Assert.Contains(Result + "_efficencyResultLabel/onlyMoneyLabel/_label: 4\n", Screen());
        }

        [Fact]
        public void ResetWithShemshKeepsLevelsAndMoney()
        {
            TutorialsDone();
            Start();
            Game.Step(1);
            ChatRoom.Chat(new ChatEventArgs(ChatType.ShemshCrafted) { intValue = 60 });
            Earn(1e15);
            F1.LevelUpCommand(5);
            Game.Step(1);
            double money = Manager.GetCurrentCityMoney();
            TapReset();
            Assert.True(Game.Tap(Confirm + "acceptWithShemsh"));
            Game.Step(0.5f);
            Assert.Contains("Canvas/Windows/SelectionMenu/_okButton", Screen());
            Assert.True(Game.Tap("Canvas/Windows/SelectionMenu/_okButton"));
            Explode();

            Assert.Equal(150, Manager.GetCurrentCityPopulation());
            Assert.Equal(10, Manager.GetShemshCount());
            Assert.Equal(6, F1.GetFactoryLevel());
            Assert.True(Manager.GetCurrentCityMoney() >= money);
            // The result window, with no close button of its own: a tap pops its balloons and it falls
            // away, giving the city back.
            Game.Step(5);
            Assert.DoesNotContain(Result + "_closeButton", Screen());
            Assert.True(Game.Tap(Result + "_clickablePanel"));
            Game.Step(2);
            string screen = Screen();
            Assert.DoesNotContain(Result, screen);
            Assert.Contains("[button] Canvas/Bottom/LevelUpModeButton\n", screen);
        }

        [Fact]
        public void ResetIsRefusedWithTooFewResidentsOrShemsh()
        {
            TutorialsDone();
            Start();
            Game.Step(1);
            TapReset();
            Assert.Contains("No new residents yet", Screen());
            Assert.True(Game.Tap("Canvas/Windows/Alert/_closeButton"));
            Game.Step(1);

            // 1e13 gives 150 * sqrt(0.01) = 15 residents: an empty city needs 50.
            Earn(1e13);
            Assert.Equal(15, Manager.GetCurrentCityPotentialPopulation());
            Assert.True(Game.Tap("Canvas/Windows/Reset/resetButton"));
            Game.Step(1);
            Assert.Contains("Too few new residents", Screen());
            Assert.True(Game.Tap("Canvas/Windows/Alert/_closeButton"));
            Game.Step(1);

            Earn(1e15);
            Assert.True(Game.Tap("Canvas/Windows/Reset/resetButton"));
            Game.Step(2);
            Assert.True(Game.Tap(Confirm + "acceptWithShemsh"));
            Game.Step(0.5f);
            Assert.True(Game.Tap("Canvas/Windows/SelectionMenu/_okButton"));
            Game.Step(1);
            Assert.Contains("Not enough gold", Screen());
            Assert.Equal(0, Manager.GetCurrentCityPopulation());
        }
    }
}
