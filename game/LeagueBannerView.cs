/*
 * Fills one league banner from a league name whose first character is its category letter.
 * Category "F" shows only the single F chest and leaves the ribbons and league icon untouched.
 * Every other category shows two side chests, sets both ribbon sprites from the category and sets
 * the league icon by full name.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityPersianSupport;

public class LeagueBannerView : MonoBehaviour
{
    [SerializeField] private TextLocalization _leagueHeader;
    [SerializeField] private Image _leagueIcon;
    [SerializeField] private Image _rightRebon;
    [SerializeField] private Image _leftRebon;
    [SerializeField] private LeagueChestRewardView _FChestView;
    [SerializeField] private LeagueChestRewardView _leftChestView;
    [SerializeField] private LeagueChestRewardView _rightChestView;

    public void SetInfo(string leagueType, int reward)
    {
        // leagueType must be non-empty, because only its first character picks the layout. A name
        // starting with "C", for example, gives category "C".
        var category = leagueType[0].ToString();
        SelectBanner(category);

        _leagueHeader.SetText(true ,leagueType);

        if (category == "F")
            _FChestView.SetCategory(leagueType, category, reward);
        else
        {
            // A and B map to bronze ribbons and C to silver. D, E and any other letter fall
            // through to gold.
            var sprite = category == "A" ? SpriteProvider.instance.bronzRebonSprite:
                              category == "B" ? SpriteProvider.instance.bronzRebonSprite :
                              category == "C" ? SpriteProvider.instance.silverRebonSprite :
                              category == "D" ? SpriteProvider.instance.goldRebonSprite :
                              category == "E" ? SpriteProvider.instance.goldRebonSprite:SpriteProvider.instance.goldRebonSprite;

            _leftChestView.SetCategory(leagueType, category, reward);
            _rightChestView.SetCategory(leagueType, category, reward);
            _leftRebon.sprite = sprite;
            _rightRebon.sprite = sprite;
            _leagueIcon.sprite = SpriteProvider.instance.GetLeagueIconWithName(leagueType);
        }
    }

    /// <summary>
    /// SelectBanner only toggles visibility. The sprites are set afterwards in SetInfo.
    /// </summary>
    private void SelectBanner(string leagueLetter)
    {
        var isFLeague = leagueLetter == "F";
        _FChestView.gameObject.SetActive(isFLeague);
        _leftChestView.gameObject.SetActive(!isFLeague);
        _rightChestView.gameObject.SetActive(!isFLeague);
        _rightRebon.gameObject.SetActive(!isFLeague);
        _leftRebon.gameObject.SetActive(!isFLeague);
    }
}
