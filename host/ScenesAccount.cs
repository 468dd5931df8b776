// MainScene2's account parts (jobs J39 to J46): the settings window's sign-up panel and ID card,
// the register window with its forgotten-password window, the e-mail window, the platform sign-in
// button in the main menu (App Store build), as the scene file carries them.
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    public static class ScenesAccount
    {
        public static void Build(GUIManager gui, MainMenuView menu, GameManager.TargetMarket market)
        {
            GameObject windows = gui._registerView.transform.parent.gameObject;

            // The register window: name, password, OK, "forgot password", and the message line.
            RegisterView register = gui._registerView;
            GameObject rg = register.gameObject;
            Set(register, "_userNameInput", Add<InputField>("UserName", rg));
            Set(register, "_passwordInput", Add<InputField>("Password", rg));
            Set(register, "_okButton", Add<Button>("OkButton", rg));
            Set(register, "_recoverButton", Add<Button>("ForgotPasswordButton", rg));
            Set(register, "_label", PersianLabel("Message", rg));

            ForgetPasswordView forget = Add<ForgetPasswordView>("ForgetPassword", windows, false);
            GameObject fg = forget.gameObject;
            Set(forget, "_emailInput", Add<InputField>("Email", fg));
            Set(forget, "_sendButton", Add<Button>("SendButton", fg));
            Set(forget, "_label", PersianLabel("Message", fg));
            Set(forget, "_placeholder", PersianLabel("Placeholder", Get<InputField>(forget, "_emailInput").gameObject));
            Set(forget, "_desc", PersianLabel("Description", fg));
            Set(register, "_forgetView", forget);

            // The settings window: the sign-up panel (no account) or the player's ID card.
            UserSettingView settings = gui._userSettingView;
            GameObject sg = settings.gameObject;
            GameObject panel = Obj("SignUpPanel", sg);
            Set(settings, "_signUpPanel", panel);
            Set(settings, "_signUpButton", Add<Button>("SignUpButton", panel));
            Set(settings, "_signInButton", Add<Button>("SignInButton", panel));

            PlayerIdCardView card = Add<PlayerIdCardView>("IdCard", sg, false);
            GameObject cg = card.gameObject;
            Set(card, "_playerAvatar", Add<Image>("Avatar", cg));
            Set(card, "_chooseAvatar", Add<Button>("AvatarButton", cg));
            Set(card, "_StampObject", Obj("VerifiedStamp", cg, false));
            Set(card, "_cityName", Add<InputField>("CityName", cg));
            Set(card, "_playerName", Add<InputField>("PlayerName", cg));
            Set(card, "_populationLabel", Add<MoneyView>("Population", cg));
            Set(card, "_acceptChanges", Add<Button>("AcceptButton", cg, false));
            Set(card, "_discardChanges", Add<Button>("DiscardButton", cg, false));
            Set(card, "_emailButton", Add<Button>("EmailButton", cg, false));
            Set(card, "_referralBanner", Add<Button>("ReferralBanner", cg));
            Set(card, "_txtTitles", new Text[0]);
            Set(card, "_inpFields", new InputField[0]);
            Set(card, "_txtFieldsTexts", new Text[0]);
            Set(settings, "_playerIdCardView", card);

            EmailAreaView email = Add<EmailAreaView>("EmailArea", windows, false);
            GameObject eg = email.gameObject;
            Set(email, "_emailInput", Add<InputField>("Email", eg));
            Set(email, "_sendEmail", Add<Button>("SendButton", eg));
            Set(email, "_desc", PersianLabel("Description", eg));
            Set(card, "_emailAreaView", email);

            // The platform (Game Center) sign-in button, in the main menu beside log out. Only the App
            // Store build's scene has it active: it answers every failed sign-in by trying the platform's
            // user, so beside the register window it would take over that window's refusals.
            OpenIDView openId = Add<OpenIDView>("PlatformSignIn", menu.gameObject, market == GameManager.TargetMarket.AppStore);
            Set(openId, "_gameCenterIDButton", Add<Button>("Button", openId.gameObject));
            LoadingObject loading = Add<LoadingObject>("Loading", openId.gameObject, false);
            Set(loading, "firstLayer", Obj("FirstLayer", loading.gameObject));
            Set(loading, "secondLayer", Obj("SecondLayer", loading.gameObject));
            Set(loading, "rotationTime", 1f);
            Set(loading, "secondTime", 1f);
            Set(openId, "_loadingObject", loading);
        }

        /// <summary>A label whose TextLocalization.Clear needs a PersianText (a Text) beside it.</summary>
        static TextLocalization PersianLabel(string name, GameObject parent)
        {
            return Add<PersianText>(name, parent).gameObject.AddComponent<TextLocalization>();
        }
    }
}
