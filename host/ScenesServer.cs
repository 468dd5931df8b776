// MainScene2's windows for the server-driven jobs (daily reward, ranking and its league table, prize tokens): the parts
// their scene file carries that the engine's fill cannot make (array sizes, row prefabs kept out
// of the hierarchy, the visible lists the rows go into).
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    public static class ScenesServer
    {
        /// <summary>Called by Scenes.BuildMain once the windows exist, before their sub-views are made.</summary>
        public static void Build(GUIManager gui, GameObject prefabs)
        {
            // The daily reward window: one tile per day.
            var days = new DailyRewardItem[DailyReward.itemCount];
            for (int i = 0; i < days.Length; i++) days[i] = Add<DailyRewardItem>("Day" + (i + 1), gui._dailyRewardView.gameObject);
            Set(gui._dailyRewardView, "items", days);

            // The ranking: its rows are clones of a row prefab, put into the (visible) list.
            RankingView ranking = gui._rankingView;
            Set(ranking, "_rankingItem", Add<RankingItemView>("RankingRow", prefabs));
            Set(ranking, "_view", Obj("Rows", ranking.gameObject).transform);
            Set(ranking, "_descLabel", PersianLabel("Description", ranking.gameObject));
            GameObject profile = Obj("GoToProfile", ranking.gameObject, false);
            Set(ranking, "_goToPlayerProfile", profile);
            Set(ranking, "_goToPlayerProfileButton", Add<Button>("ProfileButton", profile));

            // The league table behind the ranking's league icon: a banner a league of the server's.
            LeagueSequenceView leagues = Add<LeagueSequenceView>("LeagueSequence", ranking.transform.parent.gameObject, false);
            var banners = new LeagueBannerView[6];
            for (int i = 0; i < banners.Length; i++)
            {
                banners[i] = Add<LeagueBannerView>("Banner" + (i + 1), leagues.gameObject);
                Set(banners[i], "_leagueHeader", PersianLabel("Header", banners[i].gameObject));
            }
            Set(leagues, "_banners", banners);
            Set(ranking, "_leagueSequenceView", leagues);

            // The prize section: token rows go into the list inside its view object.
            PrizeSectionView prize = gui._prizeSectionView;
            GameObject view = Obj("View", prize.gameObject, false);
            Set(prize, "_viewObject", view);
            Set(prize, "_view", Obj("Tokens", view).transform);
            Set(prize, "_tokenItem", Add<PrizeTokenView>("TokenRow", prefabs));
            Set(prize, "_descLabel", PersianLabel("Description", prize.gameObject));
            profile = Obj("GoToProfile", prize.gameObject, false);
            Set(prize, "_goToPlayerProfile", profile);
            Set(prize, "_goToPlayerProfileButton", Add<Button>("ProfileButton", profile));
            GameObject email = Obj("RegisterEmail", prize.gameObject, false);
            Set(prize, "_registerEmailSection", email);
            Set(prize, "_registerEmailButton", Add<Button>("EmailButton", email));
            Set(prize, "_getToken", Add<Text>("Info", email).gameObject.AddComponent<TextLocalization>());

            // The referral section's two windows (one prize window for both); the prize window clears its prize text.
            GameObject windows = gui._referralView.transform.parent.gameObject;
            ReferralPrizeView referralPrize = Add<ReferralPrizeView>("ReferralPrize", windows, false);
            Set(referralPrize, "_prizeInfoTxt", PersianLabel("PrizeInfo", referralPrize.gameObject));
            EnterInvitationCodeView enterCode = Add<EnterInvitationCodeView>("EnterInvitationCode", windows, false);
            Set(enterCode, "_prizeView", referralPrize);
            Set(gui._referralView, "_prizeView", referralPrize);
            Set(gui._referralView, "_enterCodeView", enterCode);
        }

        /// <summary>A label whose TextLocalization.Clear needs a PersianText (a Text) beside it.</summary>
        static TextLocalization PersianLabel(string name, GameObject parent)
        {
            return Add<PersianText>(name, parent).gameObject.AddComponent<TextLocalization>();
        }
    }
}
