/*
 * Displays one prize token string with its 1-based position number, set through SetInfo.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrizeTokenView : MonoBehaviour
{
    [SerializeField]
    private Text _token;
    [SerializeField]
    private Text _counterLabel;

    public void SetInfo(string token, int index)
    {
        _token.text = token;
        _counterLabel.text = index.ToString();
    }
}
