// MainScene2's shop parts: the gem shop's pack cards (one per store pack, each with its labels and
// buy button), as the scene file carries them.
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    public static class ScenesShop
    {
        public static void Build(GUIManager gui, Button userButton)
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
        }

        static TextLocalization Label(string name, GameObject parent)
        {
            return Add<Text>(name, parent).gameObject.AddComponent<TextLocalization>();
        }
    }
}
