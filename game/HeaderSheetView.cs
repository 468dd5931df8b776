/*
 * Switches between a money section and a titled header: SetHeader hides the money section and
 * shows the localized title, and CloseHeader reverses this.
 */
using UnityEngine;

public class HeaderSheetView : MonoBehaviour
{
    // UI.
    [SerializeField] private GameObject _moneySection;
    [SerializeField] private GameObject _headerSection;
    [SerializeField] private TextLocalization _headerLabel;

    // Public
    public void SetHeader(string text)
    {
        ChangeObjectActivity(false);
        _headerLabel.SetText(true, text);
    }

    public void CloseHeader()
    {
        ChangeObjectActivity(true);
    }

    // Private methods.
    private void ChangeObjectActivity(bool status)
    {
        // True shows the money section and hides the header; the two are always set opposite to
        // each other.
        _moneySection.gameObject.SetActive(status);
        _headerSection.gameObject.SetActive(!status);
    }
}
