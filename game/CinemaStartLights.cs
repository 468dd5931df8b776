/*
 * Shows a star count on the board image: 0, 1 and 2 select the matching sprite, and any other
 * number leaves the current sprite unchanged.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CinemaStartLights : MonoBehaviour {
    [SerializeField]
    private Image _board;
    [SerializeField]
    private Sprite _noStarSprite;
    [SerializeField]
    private Sprite _oneStarSprite;
    [SerializeField]
    private Sprite _twoStarSprite;

    public void ActivateLights (int number) {

        switch (number)
        {
            case 0:
                _board.sprite = _noStarSprite;
                break;
            case 1:
                _board.sprite = _oneStarSprite;
                break;
            case 2:
                _board.sprite = _twoStarSprite;
                break;
        }
	}


}
