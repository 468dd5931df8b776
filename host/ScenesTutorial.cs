// MainScene2's tutorial parts: the floor buttons and signs the tutorial states point at, and the objects
// tagged for TutorialFinder (the static factory's sign, the cinema and its center).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    public static class ScenesTutorial
    {
        public static void Build(SlotView[] slots, List<TutorialState> states, CinemaBuildingView cinema, MineBuilding mine, PrefabProvider prefabs, Button prizeButton)
        {
            // The prize button pulses; the tutorial stops it until the cinema tutorial is done.
            ScaleAnimator pulse = prizeButton.gameObject.AddComponent<ScaleAnimator>();
            Set(pulse, "amount", 1.1f);
            Set(pulse, "scaleTime", 1f);
            Set(pulse, "delayTime", 2f);

            var shops = new FactoryShopView[slots.Length];
            for (int i = 0; i < slots.Length; i++)
            {
                SlotMenusView menus = Get<SlotMenusView>(slots[i], "_menusView");
                shops[i] = Get<FactoryShopView>(menus, "_factoryShopView");
            }

            Button firstLock = Get<Button>(slots[1], "_slotButton");
            Button secondLock = Get<Button>(slots[2], "_slotButton");
            var shop = Get<FactoryShopItemView[]>(shops[1], "_factoryShopItem");
            foreach (TutorialState state in states)
            {
                SetIf(state, "firstLockButton", firstLock);
                SetIf(state, "secondLockButton", secondLock);
                SetIf(state, "signOfThirdFloor", secondLock);
                SetIf(state, "buySecondFactoryButton", Get<Button>(shop[0], "_buyButton"));
                SetIf(state, "closeFactoryShop", Get<Button>(shops[1], "_closeButton"));
                SetIf(state, "signObject", firstLock.transform.parent.gameObject);
                SetIf(state, "signObjectCenter", firstLock.transform.parent);
                SetIf(state, "cinemaFloorObject", cinema.gameObject);
                SetIf(state, "ticketSection", prizeButton);
            }

            // The rate dialog's answers sit in its own frame, shown with it.
            TutorialState rate = states.Find(st => st is TutStateRate);
            TutorialFrameView rateFrame = Add<TutorialFrameView>("Frame", rate.gameObject, false);
            Set(rate, "tutorialFrameView", rateFrame);
            GameObject answers = Get<GameObject>(rate, "panelOfButtons");
            answers.transform.SetParent(rateFrame.transform, false);
            answers.SetActive(true);

            // The mine tutorial's mine button is the building itself (it opens the building through it).
            Button mineSelf = mine.gameObject.AddComponent<Button>();
            mineSelf.onClick.AddListener(() => Get<Button>(mine, "_mineButton").onClick.Invoke());
            Set(states.Find(st => st is TutStateMine), "mine", mineSelf);

            // The cinema's button is what its tutorial leaves tappable; the center is where the arrow points.
            Tag(Get<Button>(cinema, "cinemaButton").gameObject, TutorialFinder.Tags.CinemaBuilding);
            Tag(Obj("Center", cinema.gameObject), TutorialFinder.Tags.CinemaBuildingCenter);
            // The static (first) factory's sign (its action button) is what the new-factory tutorial locks while the shop is open.
            foreach (string field in new[] { "iranFactories", "heavenFactories" })
            {
                GameObject[] list = Get<GameObject[]>(prefabs, field);
                if (list != null && list.Length > 0)
                    Tag(Get<Button>(list[0].GetComponent<FactoryView>(), "_actionButton").gameObject, TutorialFinder.Tags.LabooSign);
            }
        }

        /// <summary>
        /// The window buttons the states lock or point at (some are the windows' own, which the engine's fill
        /// makes, so this runs after it): each replaces the blank placeholder the fill gave the state.
        /// </summary>
        public static void WindowButtons(GUIManager gui, MainMenuView menu, List<TutorialState> states)
        {
            var buttons = new Dictionary<string, Button>
            {
                { "buyButton", Get<Button>(gui._mineShopView, "_buyButton") }, { "mineCancleButton", Get<Button>(gui._mineShopView, "_closeButton") },
                { "GoToSignUpButton", Get<Button>(gui._rankingView, "_goToPlayerProfileButton") },
                { "signUpButton", Get<Button>(gui._userSettingView, "_signUpButton") }, { "loginButton", Get<Button>(gui._userSettingView, "_signInButton") },
                { "closeForSignUpPanelButton", Get<Button>(gui._userSettingView, "_closeButton") },
                { "acceptButton", Get<Button>(gui._resetView, "resetButton") },
                { "confirmAcceptButton", Get<Button>(Get<ResetConfirmationView>(gui._resetView, "confirmationPanel"), "acceptButton") },
                { "confirmRejectButton", Get<Button>(Get<ResetConfirmationView>(gui._resetView, "confirmationPanel"), "cancleButton") },
                { "confirmWithGold", Get<Button>(Get<ResetConfirmationView>(gui._resetView, "confirmationPanel"), "acceptWithShemsh") },
                { "resetButton", Get<Button>(menu, "_populationButton") }, { "bebandButton", gui._closeButton },
                { "avatarShopButton", Get<Button>(Get<PlayerIdCardView>(gui._userSettingView, "_playerIdCardView"), "_chooseAvatar") },
            };
            foreach (TutorialState state in states)
                foreach (var b in buttons)
                {
                    var field = state.GetType().GetField(b.Key, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                    if (field == null) continue;
                    var placeholder = field.GetValue(state) as Button;
                    if (placeholder != null && placeholder.transform.parent == state.transform)
                        Object.Destroy(placeholder.gameObject);
                    Set(state, b.Key, b.Value);
                }
        }

        static void SetIf(object target, string field, object value)
        {
            if (target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic) != null)
                Set(target, field, value);
        }

        static void Tag(GameObject go, TutorialFinder.Tags tag)
        {
            Set(go.AddComponent<TutorialFinder>(), "_tutorialTag", tag);
        }
    }
}
