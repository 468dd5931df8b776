/*
 * Opens a window that shows a league's reward label and reward count next to a preview of that
 * league's chest.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityPersianSupport;

public class LeagueRewardInfoView : BaseWindow
{
    [SerializeField] private Text _rewardInfo;
    [SerializeField] private Text _label;
    [SerializeField] private LeagueRewardBox _box;

    public void Open(string leagueType, string categrory , int rewardCount)
    {
        base.Open();
        // Format slot {1} comes first, so the league name is shown before the label text.
        _label.text = string.Format("{1} {0}", PersianFixer.FixText(LocalizationManager.instance.GetString("leagueRewardLabel")),
                                                    PersianFixer.FixText(LocalizationManager.instance.GetString(leagueType)));
        _rewardInfo.text = string.Format("{0}  {1}", PersianFixer.FixText(LocalizationManager.instance.GetString("leagueRewardCount")),
                                                    rewardCount);

        // Zero prizes and a null callback make the box a preview only. Its appear end continues
        // nothing.
        _box.Appear(categrory,0,null);
    }
}
