// Gem shop, shop offer, mine and avatars (jobs J20 to J23), driven as a player does.
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Soomla.Store;
using UnityEngine;
using Xunit;
using static Game.Tests.CasinoTests;

namespace Game.Tests
{
    /// <summary>
    /// Plays the gem shop, the shop offer, the mine and the avatar shop through taps, then checks
    /// counters, labels and the server's store. Billing answers unpaid unless
    /// SoomlaStore.MarkNextPurchasePaid is called first, and paid purchases add gems only after the
    /// server validates them. The server is changed in two ways: by writing content.json before
    /// Start, or, while the game runs, under the store's lock file through ChangeServerStore. Money
    /// and shemsh are added through ChatRoom events instead of by play, and Until waits for the
    /// server's asynchronous answers before values are asserted.
    /// </summary>
    public class ShopTests : GameTest
    {
        const string Shop = "Canvas/Windows/GemShop/";
        const string Selection = "Canvas/Windows/SelectionMenu/";
        const string Alert = "Canvas/Windows/Alert/_label";

        void OpenShop()
        {
            TutorialsDone();
            Start();
            // The server's config (with its prices) arrives after the start.
            Until(() => CustomIStoreAsset.first_PACK.Description != "description");
            Assert.True(Game.Tap("Canvas/Header/Gems/ShopButton"));
            Game.Step(1);
        }

        /// <summary>Taps a pack's buy button as a guest: the first tap only warns to create an account.</summary>
        void BuyAsGuest(string pack)
        {
            // After cancelling the warning, the second tap on the same pack goes straight to
            // billing.
            Assert.True(Game.Tap(Shop + pack + "/BuyButton"));
            Game.Step(0.2f);
            Assert.Equal("Create an account first to keep your purchases safe.", TextAt(Game, Selection + "_label"));
            Assert.True(Game.Tap(Selection + "_cancelButton"));
            Assert.True(Game.Tap(Shop + pack + "/BuyButton"));
            Game.Step(0.5f);
        }

        [Fact]
        public void GemShop_ShowsServerPacks_UnpaidPurchaseGrantsNothing()
        {
            OpenShop();
            Assert.Equal("5,000", TextAt(Game, Shop + "Pack1/Price"));
            // Pack2 shows its base 250 and a +10 % discount, so its count is 250 × 1.10 = 275.
            Assert.Equal("275", TextAt(Game, Shop + "Pack2/Count"));
            Assert.Equal("250", TextAt(Game, Shop + "Pack2/BaseCount"));
            Assert.Equal("+10 %", TextAt(Game, Shop + "Pack2/Discount/Label"));
            // Billing answers unpaid here, so neither the shemsh count nor the header's counter
            // changes.
            BuyAsGuest("Pack2");
            Assert.Equal(0, Manager.GetShemshCount());
            Assert.Equal("0", TextAt(Game, "Canvas/Header/Gems/_gemCounter"));
            // The close button hides the shop, and the header's shop button still responds
            // afterwards.
            Assert.True(Game.Tap(Shop + "_closeButton"));
            Assert.DoesNotContain(Shop, Game.Show());
            Assert.True(Game.Tap("Canvas/Header/Gems/ShopButton"));
        }

        [Fact]
        public void GemShop_PaidPurchase_GrantsPackAfterServerValidation()
        {
            OpenShop();
            // Only the next purchase is marked paid, and the 275 arrive once the server has
            // validated it.
            SoomlaStore.MarkNextPurchasePaid();
            BuyAsGuest("Pack2");
            Until(() => Manager.GetShemshCount() > 0);
            Assert.Equal(275, Manager.GetShemshCount());
            Assert.Equal("Purchase verified. Thank you!", TextAt(Game, Alert));
            Game.Step(1);
            // No new-version alert appears after the purchase.
            Assert.Null(TextAt(Game, "Canvas/Windows/NewVersionAlert/_label"));
        }

        const string Offer = "Canvas/Windows/ShopOffer/";

        [Fact]
        public void ShopOffer_OpensFromUpdateQueueWithCountdown_UnpaidPurchaseGrantsNothing()
        {
            TutorialsDone();
            Start();
            Game.Step(1);
            SignUp("mayor");
            // The update queue hands out the daily reward and the letters first, then the server's offer.
            Until(() => Game.Tap("Canvas/Windows/DailyReward/_closeButton"));
            Until(() => Game.Tap("Canvas/Windows/Inbox/_closeButton"));
            Until(() => TextAt(Game, Offer + "_title") != null);
            Assert.Equal("Mayor's special offer", TextAt(Game, Offer + "_title"));
            Assert.Equal("500", TextAt(Game, Offer + "Gem/Frame/Count"));
            Assert.Equal("100", TextAt(Game, Offer + "Shemsh/Frame/Count"));
            // The offer gives gems and shemsh but no people, so that count has no label.
            Assert.Null(TextAt(Game, Offer + "People/Frame/Count"));
            // Two days from its first delivery, counting down each second.
            string time = TextAt(Game, Offer + "_timer");
            Game.Step(3);
            // The offer lasts two days; a few seconds in, the timer reads one day, 23 hours, 59
            // minutes and some fifty seconds, and it has changed since the first reading.
            Assert.StartsWith("1:23:59:5", TextAt(Game, Offer + "_timer"));
            Assert.NotEqual(time, TextAt(Game, Offer + "_timer"));
            // The offer links to the gem shop, whose own offer panel buys it: billing answers unpaid.
            int shemsh = Manager.GetShemshCount();
            Assert.True(Game.Tap(Offer + "_btn_shop"));
            Until(() => TextAt(Game, Shop + "ShopOffer/_title") != null);
            Assert.Equal("Mayor's special offer", TextAt(Game, Shop + "ShopOffer/_title"));
            Assert.True(Game.Tap(Shop + "ShopOffer/_btn_Buy"));
            Game.Step(1);
            // The unpaid buy leaves both the shemsh count and the league gems at zero.
            Assert.Equal(shemsh, Manager.GetShemshCount());
            Assert.Equal(0, Field<int>(Manager, "gemCount"));
        }
    
        const string Mine = "Canvas/Windows/MineShop/_uiSection/";

        /// <summary>The first save reached the server: the game then knows its league gems (till then the mine shows its spinner).</summary>
        void UntilSaveOnServer() => Until(() => Field<int>(Manager, "gemCount") >= 0);

        /// <summary>Signed up and synced, with money, the mine shop open.</summary>
        void OpenMineSignedInWithMoney()
        {
            TutorialsDone();
            Start();
            Game.Step(1);
            SignUp("mayor");
            UntilSaveOnServer();
            // Adds a billion in revenue, then steps a second so the city's money includes it
            // before the mine opens.
            EarnMoney(1e9);
            Game.Step(1);
            Assert.True(Game.Tap("CityCanvas/City/Mine/MineButton"));
            Game.Step(0.5f);
        }

        static void EarnMoney(double money)
        {
            // Raises a RevenueGenerated event carrying the amount, as the city's income would.
            ChatRoom.Chat(new ChatEventArgs { chatType = ChatType.RevenueGenerated, doubleValue = money });
        }

        [Fact]
        public void Mine_BuysLeagueGemsWithCityMoney()
        {
            OpenMineSignedInWithMoney();
            Assert.True(Game.Tap(Mine + "_addButton"));
            Assert.True(Game.Tap(Mine + "_addButton"));
            // Each add tap raises the gem count by one, so two taps ask for 2.
            Assert.Equal("2", TextAt(Game, Mine + "_gemCounter"));
            // The expected charge comes from the game's own formula, called with 0 and 2.
            double price = FormulaManager.GemPrice(0, 2);
            // The city earns meanwhile: the same two seconds without buying show by how much.
            double m0 = Manager.GetCurrentCityMoney();
            Game.Step(2);
            double m1 = Manager.GetCurrentCityMoney();
            Assert.True(Game.Tap(Mine + "_buyButton"));
            Game.Step(2);
            Until(() => Field<int>(Manager, "gemCount") == 2);
            Assert.Equal(2, Field<int>(Manager, "gemCount"));
            // After buying, the city has m1, plus the same two seconds of income (m1 − m0), minus
            // the price, compared to zero decimal places.
            Assert.Equal(m1 + (m1 - m0) - price, Manager.GetCurrentCityMoney(), 0);
        }
    
        /// <summary>Changes the server's store as its own requests do: under its lock file.</summary>
        void ChangeServerStore(System.Action<JObject> change)
        {
            string path = Path.Combine(ServerDir, "store.json");
            FileStream fileLock = null;
            // Opens the lock file with FileShare.None, so only one process holds it; each failure
            // waits 10 ms, and after 500 tries the exception filter lets the IOException through.
            for (int i = 0; fileLock == null; i++)
            {
                try { fileLock = new FileStream(Path.Combine(ServerDir, "store.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
                catch (IOException) when (i < 500) { System.Threading.Thread.Sleep(10); }
            }
            // Disposing the stream releases the lock only after the store has been read, changed
            // and written back.
            using (fileLock)
            {
                JObject store = JObject.Parse(File.ReadAllText(path));
                change(store);
                File.WriteAllText(path, store.ToString());
            }
        }

        [Fact]
        public void Mine_ServerRefusesTheBuy_RefundsAllTheHeldMoney()
        {
            // The server's price for league gems is raised above what the game holds for them.
            JObject content = JObject.Parse(Parse.Server.LocalServer.DefaultContent());
            // The server's starting gem price is set before Start, so the server refuses the buy.
            content["gemPrice"]["start"] = 1000;
            Directory.CreateDirectory(ServerDir);
            File.WriteAllText(Path.Combine(ServerDir, "content.json"), content.ToString());
            OpenMineSignedInWithMoney();
            Assert.True(Game.Tap(Mine + "_addButton"));
            double before = Manager.GetCurrentCityMoney();
            Assert.True(Game.Tap(Mine + "_buyButton"));
            Until(() => TextAt(Game, Alert) != null);
            // The alert shows the server's reason.
            Assert.Contains("Not enough money.", TextAt(Game, Alert));
            Assert.Equal(0, Field<int>(Manager, "gemCount"));
            // Neither gems nor money change: the money held for the buy is all given back.
            Assert.Equal(before, Manager.GetCurrentCityMoney());

            // At a price below the held money the buy goes through, and the rest of the held money comes back.
            content["gemPrice"]["start"] = 180;
            // The new content.json is written while the store's lock is held; the store itself is
            // written back unchanged.
            ChangeServerStore(_ => File.WriteAllText(Path.Combine(ServerDir, "content.json"), content.ToString()));
            Assert.True(Game.Tap("Canvas/Windows/Alert/_closeButton"));
            Assert.True(Game.Tap(Mine + "_buyButton"));
            Until(() => Field<int>(Manager, "gemCount") == 1);
            // The money is charged by the server's price for one gem, 1.05 to the power (180 +
            // 25), and the rest of the held money comes back.
            Assert.Equal(before - System.Math.Pow(1.05f, 180f + 25), Manager.GetCurrentCityMoney(), 0);
        }

        [Fact]
        public void Mine_LockedOpensLater_GuestMustSignIn()
        {
            // Every tutorial but Mine is done, so tapping the mine only shows the alert.
            TutorialsDone(Tutorials.Where(t => t != "Mine").ToArray());
            Start();
            Game.Step(1);
            Assert.True(Game.Tap("CityCanvas/City/Mine/MineButton"));
            Assert.Equal("The mine opens later.", TextAt(Game, Alert));

            // Signed out after a sync: the mine asks to sign in and keeps the money.
            TutorialsDone("Mine");
            Start();
            Game.Step(1);
            SignUp("mayor");
            UntilSaveOnServer();
            Assert.True(Game.Tap("Canvas/Windows/UserSetting/_closeButton"));
            Assert.True(Game.Tap("Canvas/Bottom/MenuButton"));
            // Logs out after the save reached the server, so the mine is used as a guest.
            Assert.True(Game.Tap("Canvas/Windows/MainMenu/LogOutButton"));
            Game.Step(1);
            EarnMoney(1e9);
            Game.Step(1);
            double before = Manager.GetCurrentCityMoney();
            Assert.True(Game.Tap("CityCanvas/City/Mine/MineButton"));
            Game.Step(0.5f);
            Assert.True(Game.Tap(Mine + "_addButton"));
            Assert.True(Game.Tap(Mine + "_buyButton"));
            Game.Step(1);
            // A guest's buy is stopped with a sign-in alert, and the city's money is left as it
            // was.
            Assert.Equal("You must sign in first.", TextAt(Game, Alert));
            Assert.Equal(before, Manager.GetCurrentCityMoney());
        }
    
        [Fact]
        public void Avatars_BuyWithShemsh_ThenSelect()
        {
            TutorialsDone();
            Start();
            Game.Step(1);
            SignUp("mayor");
            Assert.True(Game.Tap("Canvas/Header/UserButton"));
            Game.Step(1);
            Assert.True(Game.Tap("Canvas/Windows/UserSetting/IdCard/AvatarButton"));
            Game.Step(0.5f);
            Assert.True(Game.Tap("Canvas/Windows/AvatarShop/Avatars/ID_Card_Avatar_1/SelectButton"));
            Game.Step(0.2f);
            // The first avatar costs 20 gold.
            Assert.Equal("20 gold", TextAt(Game, "Canvas/Windows/AvatarShop/_priceLabel"));
            // Too little gold: the not-enough-gold dialog.
            Assert.True(Game.Tap("Canvas/Windows/AvatarShop/_buyAvatar"));
            Game.Step(0.2f);
            // With no shemsh, confirming the buy leads to the not-enough-gold question instead.
            Assert.True(Game.Tap(Selection + "_okButton"));
            Game.Step(0.2f);
            Assert.Equal("Not enough gold. Go to the shop?", TextAt(Game, Selection + "_label"));
            Assert.True(Game.Tap(Selection + "_cancelButton"));
            // Crafting 25 shemsh pays for the avatar; after the buy 25 − 20 = 5 remain.
            ChatRoom.Chat(new ChatEventArgs { chatType = ChatType.ShemshCrafted, intValue = 25 });
            Assert.True(Game.Tap("Canvas/Windows/AvatarShop/_buyAvatar"));
            Game.Step(0.2f);
            Assert.True(Game.Tap(Selection + "_okButton"));
            Until(() => UserManager.instance.avatarsManager.OwnAvatar("ID_Card_Avatar_1"));
            Assert.Equal(5, Manager.GetShemshCount());
            Assert.True(UserManager.instance.avatarsManager.OwnAvatar("ID_Card_Avatar_1"));
            Assert.True(Game.Tap("Canvas/Windows/AvatarShop/_selectButton"));
            Game.Step(0.5f);
            // Once selected, the shop shows no price, and the ID card's avatar image uses the
            // avatar's sprite.
            Assert.Null(TextAt(Game, "Canvas/Windows/AvatarShop/_priceLabel"));
            Assert.Equal("ID_Card_Avatar_1", Field<UnityEngine.UI.Image>(Object.FindObjectOfType<PlayerIdCardView>(), "_playerAvatar").sprite.name);
        }

        [Fact]
        public void Avatars_ServerRefusesTheBuy_RefundsTheShemsh()
        {
            TutorialsDone();
            Start();
            Game.Step(1);
            SignUp("mayor");
            UntilSaveOnServer();
            ChatRoom.Chat(new ChatEventArgs { chatType = ChatType.ShemshCrafted, intValue = 25 });
            Assert.True(Game.Tap("Canvas/Header/UserButton"));
            Game.Step(1);
            Assert.True(Game.Tap("Canvas/Windows/UserSetting/IdCard/AvatarButton"));
            Game.Step(0.5f);
            Assert.True(Game.Tap("Canvas/Windows/AvatarShop/Avatars/ID_Card_Avatar_1/SelectButton"));
            // The city was renamed from another device meanwhile: the server knows no "mayor".
            ChangeServerStore(s => s["users"].Children<JProperty>().Select(p => p.Value).First(u => (string)u["username"] == "mayor")["username"] = "renamed");
            Assert.True(Game.Tap("Canvas/Windows/AvatarShop/_buyAvatar"));
            Game.Step(0.2f);
            Assert.True(Game.Tap(Selection + "_okButton"));
            // The refused buy gives all 25 shemsh back, and the avatar stays unowned.
            Until(() => Manager.GetShemshCount() == 25);
            Assert.Equal(25, Manager.GetShemshCount());
            Assert.Contains("User not found.", TextAt(Game, Alert));
            Assert.False(UserManager.instance.avatarsManager.OwnAvatar("ID_Card_Avatar_1"));
        }
    }
}
