// MainScene2's parts for the idle economy, as the scene file carries them: each floor's factory
// shop with its rows (one per factory a floor can hold: price or population lock, build button),
// the upgrade window's grid and item template, the money format switch on the header, and what
// follows day and night: the sky, the backdrop, the night lights and the menu's blind.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    public static class ScenesCity
    {
        public static void Build(IEnumerable<SlotView> floors, int rowsPerShop)
        {
            foreach (SlotView floor in floors)
            {
                SlotMenusView menus = Get<SlotMenusView>(floor, "_menusView");
                FactoryShopView shop = Add<FactoryShopView>("FactoryShop", menus.gameObject, false);
                Set(menus, "_factoryShopView", shop);
                Set(shop, "_closeButton", Add<Button>("CloseButton", shop.gameObject));
                // The manager row and its "working" label start hidden, as Close leaves them; Open shows the row.
                ManagerListItemView manager = Add<ManagerListItemView>("_managerView", menus.gameObject, false);
                Set(menus, "_managerView", manager);
                TextLocalization working = Label("_justBoughtLabel", manager.gameObject);
                working.gameObject.SetActive(false);
                Set(manager, "_justBoughtLabel", working);
                // The boost timer's text sits under the timer object it shows and hides.
                BoostTimer boost = Add<BoostTimer>("_boostTimer", floor.gameObject);
                Set(floor, "_boostTimer", boost);
                Set(boost, "_timerObject", Obj("_timerObject", boost.gameObject, false));
                Set(boost, "_timeText", Add<Text>("_timeText", Get<GameObject>(boost, "_timerObject")));
                var rows = new FactoryShopItemView[rowsPerShop];
                for (int i = 0; i < rows.Length; i++)
                {
                    FactoryShopItemView row = Add<FactoryShopItemView>("Item" + (i + 1), shop.gameObject);
                    GameObject go = row.gameObject;
                    Set(row, "_buildingAvatar", Add<Image>("Avatar", go));
                    Set(row, "_factoryNameLabel", Label("Name", go));
                    Set(row, "_lockImage", Obj("Lock", go));
                    GameObject money = Obj("MoneyRequirement", go);
                    Set(row, "_moneyReqObject", money);
                    Set(row, "_moneyLabel", Add<MoneyView>("Price", money));
                    GameObject population = Obj("PopulationRequirement", go);
                    Set(row, "_populationReqObject", population);
                    Set(row, "_populationLabel", Add<MoneyView>("Population", population));
                    Button buy = Add<Button>("BuyButton", go);
                    Set(row, "_buyButton", buy);
                    Set(row, "_buyButtonLabel", Label("Label", buy.gameObject));
                    rows[i] = row;
                }
                Set(shop, "_factoryShopItem", rows);
            }
        }

        public static void BuildWindows(GUIManager gui, GameObject prefabs, MoneyView headerMoney)
        {
            UpgradeView upgrades = gui._upgradeView;
            Set(upgrades, "grid", Add<GridLayoutGroup>("Grid", upgrades.gameObject));
            Set(upgrades, "upgradeCounts", Label("Count", upgrades.gameObject));
            Set(upgrades, "numberOfItemsInGrid", 5);
            UpgradeItemTemplate item = Add<UpgradeItemTemplate>("UpgradeItem", prefabs);
            Set(item, "pic", Add<Image>("Picture", item.gameObject));
            Set(item, "price", Add<MoneyView>("Price", item.gameObject));
            Set(item, "target", Label("Target", item.gameObject));
            Set(item, "buyButton", Add<Button>("BuyButton", item.gameObject));
            Set(upgrades, "itemTemplate", item.gameObject);

            SwitchMoneyFormat format = Add<SwitchMoneyFormat>("SwitchFormat", headerMoney.gameObject);
            Set(format, "switchBtn", format.gameObject.AddComponent<Button>());
        }

        /// <summary>
        /// The views CityView's DayTime message reaches: the sky (a day and a night sky object) and
        /// the backdrop image under the city, the night lights, and the menu's blind, whose icons are
        /// the menu's contact, Telegram and app store buttons.
        /// </summary>
        public static void DayAndNight(CityView city, GUIManager gui, MainMenuView menu)
        {
            SkyView sky = Add<SkyView>("Sky", city.gameObject);
            Set(sky, "daySky", Add<SpriteRenderer>("DaySky", sky.gameObject));
            Set(sky, "nightSky", Add<SpriteRenderer>("NightSky", sky.gameObject));
            foreach (SpriteRenderer s in sky.GetComponentsInChildren<SpriteRenderer>()) s.sprite = Sprite(s.name);
            BackgroundView background = Add<BackgroundView>("Background", city.gameObject);
            Set(background, "backgroundImage", background.gameObject.AddComponent<Image>());
            Set(background, "dayBackground", Sprite("DayBackground"));
            Set(background, "nightBackground", Sprite("NightBackground"));
            Add<NightLightView>("NightLights", city.gameObject);

            BlindView blind = Add<BlindView>("Blind", menu.gameObject);
            Set(blind, "image", blind.gameObject.AddComponent<Image>());
            Set(blind, "dayColor", Color.white);
            Set(blind, "nightColor", new Color(0.35f, 0.4f, 0.6f));
            Set(blind, "_telegramIcon", gui._TelegramButton);
            Set(blind, "_contactIcon", gui._contactUs);
            Set(blind, "_contactAppStoreIcon", gui._contactAppStoreUs);
            Set(blind, "_creditsAppStoreIcon", gui._creditsAppStoreUs);
        }

        static TextLocalization Label(string name, GameObject parent)
        {
            return Add<Text>(name, parent).gameObject.AddComponent<TextLocalization>();
        }
    }
}
