// MainScene2's shop parts: the gem shop's pack cards (one per store pack, each with its labels and
// buy button) and the avatar shop's cells, as the scene file carries them.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    public static class ScenesShop
    {
        public static void Build(GUIManager gui, Button userButton, Sprite[] avatars)
        {
            GameObject shop = gui._gemShopView.gameObject;
            var packs = new GemPackView[5];
            for (int i = 0; i < packs.Length; i++)
            {
                GemPackView pack = Add<GemPackView>("Pack" + (i + 1), shop, false);
                GameObject go = pack.gameObject;
                Set(pack, "_discountLabel", Add<Text>("Label", Obj("Discount", go)));
                Set(pack, "_pricLabel", Label("Price", go));
                Set(pack, "_gemBaseCountLabel", Label("BaseCount", go));
                Set(pack, "_gemCountLabel", Label("Count", go));
                Set(pack, "_buyButton", Add<Button>("BuyButton", go));
                GameObject header = Obj("Header", go);
                Set(pack, "_headerObject", header);
                Set(pack, "_headerLabel", Label("Label", header));
                Set(pack, "_userSettingButton", userButton);
                packs[i] = pack;
            }
            Set(gui._gemShopView, "_gemPacks", packs);
            // Its Awake adds no close listener: the scene wires the close button.
            Button close = Add<Button>("_closeButton", shop);
            Set(gui._gemShopView, "_closeButton", close);
            close.onClick.AddListener(gui._gemShopView.Close);

            // The special offer: the window over the city and the gem shop's own panel (bought there). Each
            // count label sits two levels below its grid cell, which the view hides for a zero count.
            ShopOfferView inShop = Add<ShopOfferView>("ShopOffer", shop, false);
            Set(inShop, "_isInShop", true);
            Set(gui._gemShopView, "_shopOffer", inShop);
            foreach (ShopOfferView offer in new[] { gui._shopOfferView, inShop })
                foreach (string item in new[] { "Gem", "Shemsh", "People" })
                    Set(offer, "_" + item.ToLower() + "Count", Label("Count", Obj("Frame", Obj(item, offer.gameObject))));

            // The avatar shop: one cell per avatar sprite (its name is the avatar's), locked until owned.
            GameObject avatarShop = gui._avatarShopView.gameObject;
            GridLayoutGroup grid = Add<GridLayoutGroup>("Avatars", avatarShop);
            Set(gui._avatarShopView, "_grid", grid);
            var cells = new List<AvatarCellView>();
            foreach (Sprite sprite in avatars)
            {
                AvatarCellView cell = Add<AvatarCellView>(sprite.name, grid.gameObject);
                cell._image = cell.gameObject.AddComponent<Image>();
                cell._image.sprite = sprite;
                Set(cell, "_selectButton", Add<Button>("SelectButton", cell.gameObject));
                Set(cell, "_lockView", Obj("Lock", cell.gameObject));
                cells.Add(cell);
            }
            Set(gui._avatarShopView, "_avatars", cells.ToArray());
        }

        static TextLocalization Label(string name, GameObject parent)
        {
            return Add<Text>(name, parent).gameObject.AddComponent<TextLocalization>();
        }
    }
}
