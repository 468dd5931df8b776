// Gem shop, shop offer, mine and avatars (jobs J20 to J23), driven as a player does.
using System.IO;
using System.Linq;
using Soomla.Store;
using UnityEngine;
using Xunit;
using static Game.Tests.CasinoTests;

namespace Game.Tests
{
    public class ShopTests : GameTest
    {
        const string Shop = "Canvas/Windows/GemShop/";
        const string Selection = "Canvas/Windows/SelectionMenu/";
        const string Alert = "Canvas/Windows/Alert/_label";

        void Dump(string file)
        {
            File.WriteAllText("/tmp/j10/" + file, Game.Show() + "\n" + string.Join("\n", Engine.DeviceLog) + "\n" + string.Join("\n", Engine.Errors.Where(e => !e.Contains("Flash"))));
        }

        void OpenShop()
        {
            TutorialsDone();
            Start();
            Game.Step(1);
            Assert.True(Game.Tap("Canvas/Header/Gems/ShopButton"));
            Game.Step(1);
        }

        /// <summary>Taps a pack's buy button as a guest: the first tap only warns to create an account.</summary>
        void BuyAsGuest(string pack)
        {
            Assert.True(Game.Tap(Shop + pack + "/BuyButton"));
            Game.Step(0.2f);
            Assert.Equal("Create an account first to keep your purchases safe.", TextAt(Game, Selection + "_label"));
            Assert.True(Game.Tap(Selection + "_cancelButton"));
            Assert.True(Game.Tap(Shop + pack + "/BuyButton"));
            Game.Step(2);
        }

        [Fact]
        public void GemShop_ShowsServerPacks_UnpaidPurchaseGrantsNothing()
        {
            OpenShop();
            Assert.Equal("5,000", TextAt(Game, Shop + "Pack1/Price"));
            Assert.Equal("275", TextAt(Game, Shop + "Pack2/Count"));
            Assert.Equal("250", TextAt(Game, Shop + "Pack2/BaseCount"));
            Assert.Equal("+10 %", TextAt(Game, Shop + "Pack2/Discount/Label"));
            BuyAsGuest("Pack2");
            Assert.Equal(0, Manager.GetShemshCount());
            Assert.Equal("0", TextAt(Game, "Canvas/Header/Gems/_gemCounter"));
            Assert.True(Game.Tap(Shop + "_closeButton"));
            Assert.True(Game.Tap("Canvas/Header/Gems/ShopButton"));
        }

        [Fact]
        public void GemShop_PaidPurchase_GrantsPackAfterServerValidation()
        {
            OpenShop();
            SoomlaStore.MarkNextPurchasePaid();
            BuyAsGuest("Pack2");
            Assert.Equal(275, Manager.GetShemshCount());
            Assert.Equal("Purchase verified. Thank you!", TextAt(Game, Alert));
            Game.Step(1);
            Assert.Null(TextAt(Game, "Canvas/Windows/NewVersionAlert/_label"));
        }
    
        const string Mine = "Canvas/Windows/MineShop/";

        static void EarnMoney(double money)
        {
            ChatRoom.Chat(new ChatEventArgs { chatType = ChatType.RevenueGenerated, doubleValue = money });
        }

        [Fact]
        public void Mine_BuysLeagueGemsWithCityMoney()
        {
            TutorialsDone();
            Start();
            Game.Step(1);
            SignUp(Game);
            EarnMoney(1e9);
            Game.Step(1);
            double before = Manager.GetCurrentCityMoney();
            Assert.True(Game.Tap("CityCanvas/City/Mine/MineButton"));
            Game.Step(0.5f);
            Assert.True(Game.Tap(Mine + "_addButton"));
            Assert.True(Game.Tap(Mine + "_addButton"));
            Assert.Equal("2", TextAt(Game, Mine + "_gemCounter"));
            double price = FormulaManager.GemPrice(0, 2);
            Assert.True(Game.Tap(Mine + "_buyButton"));
            Game.Step(2);
            Dump("m1.txt");
            Assert.Equal(2, Manager.gemCount);
            Assert.Equal(before - price, Manager.GetCurrentCityMoney(), 3);
        }
    }
}
