/*
 * Displays one Gocha in a panel: Open shows the object, keeps the Gocha, then fills the trigger
 * level, effect text and both icons from it; Close only hides it.
 */
using UnityEngine;
using UnityEngine.UI;

public class GochaItemView : MonoBehaviour
{


    [SerializeField]
    private Image _iconImage_1;
    [SerializeField]
    private Image _iconImage_2;
    [SerializeField]
    private TextLocalization _triggerLevelLabel;
    [SerializeField]
    private TextLocalization _effectText;

    private Gocha _gocha;

    public void Open(Gocha gocha)
    {
        gameObject.SetActive(true);
        // The three update methods read _gocha, so it is stored before they run.
        _gocha = gocha;

        UpdateTriggerLabel();
        UpdateEffectLabel();
        UpdateFactoryIcon();
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    void UpdateFactoryIcon()
    {
        _iconImage_1.sprite = SpriteProvider.instance.GetFactoriesIconWithName(_gocha.GetTargetName());
        _iconImage_2.sprite = SpriteProvider.instance.GetFactoriesIconWithName(_gocha.GetTargetName());
    }

    void UpdateEffectLabel()
    {
        // The localized effect name and the multiplier are joined by two spaces, so a multiplier
        // of 2 ends the text with "2x".
        _effectText.SetText(false, string.Format("{0}  {1}x", LocalizationManager.instance.GetString(_gocha.GetTargetEffect().ToString()), _gocha.GetMultiplier()));
    }

    void UpdateTriggerLabel()
    {
        _triggerLevelLabel.SetText(false, _gocha.GetTriggerLevel().ToString());
    }
}
