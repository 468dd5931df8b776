// The boost shop's contents as the scene carries them: one item per day jumper and the three
// limited offer cards, each card with its stacked card images.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    public static class ScenesBoost
    {
        const int OfferCards = 3;
        const int CardImages = 3;

        /// <summary>
        /// Each child is created under its parent and passed to Set with the view's field name, so
        /// those names must match the views' fields. A null dayJumpers throws at Count; an empty
        /// one leaves _jumperBoosters an empty array.
        /// </summary>
        public static void Build(GUIManager gui, IList<string> dayJumpers)
        {
            GameObject shop = gui._boostShopView.gameObject;
            var jumpers = new BoostItemView[dayJumpers.Count];
            for (int i = 0; i < jumpers.Length; i++)
            {
                // One view per day jumper, in list order and named by its string, each with a
                // BuyButton child as its _button.
                jumpers[i] = Add<BoostItemView>(dayJumpers[i], shop);
                Set(jumpers[i], "_button", Add<Button>("BuyButton", jumpers[i].gameObject));
            }
            Set(gui._boostShopView, "_jumperBoosters", jumpers);

            LimitedBoostOffersView offers = gui._limitedBoostOffersView;
            GameObject grid = Obj("Offers", offers.gameObject);
            Set(offers, "_OffersGrid", grid);
            Set(offers, "_header", Obj("Header", offers.gameObject));
            // Error and Dialog alone take false as Obj's third argument; their texts and buttons
            // are attached the same way as the others.
            GameObject error = Obj("Error", offers.gameObject, false);
            Set(offers, "_errorDialog", error);
            Set(offers, "_txt_error", Add<TextLocalization>("Text", error));
            GameObject dialog = Obj("Dialog", offers.gameObject, false);
            Set(offers, "_dialogPanel", dialog);
            Set(offers, "_btn_exitExtraPanel", Add<Button>("OkButton", dialog));
            Set(offers, "_txt_connectingToServer", Add<TextLocalization>("Connecting", dialog));
            Set(offers, "_txt_boostActivated", Add<TextLocalization>("Activated", dialog));
            var items = new LimitedBoostItemView[OfferCards];
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = Add<LimitedBoostItemView>("Card" + (i + 1), grid);
                Set(items[i], "_btn_Activate", Add<Button>("BuyButton", items[i].gameObject));
                Set(items[i], "_txt_Count", Add<Text>("Count", items[i].gameObject));
                GameObject cards = Obj("Cards", items[i].gameObject);
                // Three BackN images, each with a Front image child, so Cards holds Back1, Back2
                // and Back3.
                for (int c = 0; c < CardImages; c++)
                    Add<Image>("Front", Add<Image>("Back" + (c + 1), cards).gameObject);
                // _cardRootTransform is the Cards container, not the card, so the stacked images
                // are its children.
                Set(items[i], "_cardRootTransform", cards.transform);
            }
            Set(offers, "_items", items);
        }
    }
}
