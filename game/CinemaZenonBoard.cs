/*
 * Sets the cinema sign sprite for a requested status. The play sprites are shared by all markets,
 * while the multiple sprites depend on the market.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Cinema sign sprites; the multiple sprites have a second version for markets other than
/// TargetMarket.CafeBazaar.
/// </summary>
public class CinemaZenonBoard : MonoBehaviour {
    [SerializeField]
    private Image _board;
    [SerializeField]
    private Sprite _playOnSprite;
    [SerializeField]
    private Sprite _playOffSprite;
    [SerializeField]
    private Sprite _multipleOnSprite;
    [SerializeField]
    private Sprite _multipleOffSprite;
    [SerializeField]
    private Sprite _multipleOnSprite_En;
    [SerializeField]
    private Sprite _multipleOffSprite_En;

    public enum BOARD_STATUS
    {
        PLAY_ON,
        PLAY_OFF,
        MULTIPLE_ON,
        MULTIPLE_OFF
    }

    /// <summary>
    /// The market is read from GameManager on every call, so a market change takes effect at the
    /// next status change. A value outside the enum leaves the sprite as it is.
    /// </summary>
    public void ChangeBoardStatus (BOARD_STATUS status) {
		
        switch (status)
        {
            case BOARD_STATUS.PLAY_ON:
                _board.sprite = _playOnSprite;
                break;
            case BOARD_STATUS.PLAY_OFF:
                _board.sprite = _playOffSprite;
                break;
            case BOARD_STATUS.MULTIPLE_ON:
                _board.sprite = GameManager.instance._targetMarket == GameManager.TargetMarket.CafeBazaar ?
                    _multipleOnSprite : _multipleOnSprite_En;
                break;
            case BOARD_STATUS.MULTIPLE_OFF:
                _board.sprite = GameManager.instance._targetMarket == GameManager.TargetMarket.CafeBazaar ?
                    _multipleOffSprite : _multipleOffSprite_En ;
                break;
        }
	}


}
