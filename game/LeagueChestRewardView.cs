/*
 * Shows a league chest whose body and door sprites are looked up from the category letter. A click
 * opens the reward info window with the league, category and reward count stored by the latest
 * SetCategory.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeagueChestRewardView : MonoBehaviour
{
    [SerializeField] private Image _bodyImage;
    [SerializeField] private Image _doorImage;
    [SerializeField] private Button _button;
    [SerializeField] private LeagueRewardInfoView _rewardInfo;

    private int _rewardCount;
    private string _category;
    private string _leagueType;

    private void Start()
    {
        // The listener reads the fields at click time, so a later SetCategory changes what it
        // opens without adding another listener.
        _button.onClick.AddListener(() =>
        {
            _rewardInfo.Open(_leagueType, _category, _rewardCount);
        });
    }

    public void SetCategory(string leagueType, string category, int rewardCount)
    {
        _category = category;
        _leagueType = leagueType;
        _rewardCount = rewardCount;

        // Sprite names are the category plus a suffix, such as "B_Box" and "B_Door".
        _bodyImage.sprite = SpriteProvider.instance.GetLeagueChestBodyIconWithName(category + "_Box");
        _doorImage.sprite = SpriteProvider.instance.GetLeagueChestDoorIconWithName(category + "_Door");
    }

}
