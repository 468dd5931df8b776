/*
 * Shows one chest reward choice. SetInfo resets the item to its choose state with a gem label and
 * wires the button. A click switches to the reward view, tints the image, broadcasts the gems as
 * ShemshCrafted through ChatRoom, and then runs the caller's callback. Calling Clicked(false)
 * reveals the reward without tinting, broadcasting or calling back.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChestItemView : MonoBehaviour {

    [SerializeField]
    private Text _rewardLabel;
    [SerializeField]
    private Image _image;
    [SerializeField]
    private Color _selectColor;

    [SerializeField]
    private Button _button;

    [SerializeField]
    private GameObject _chooseView;
    [SerializeField]
    private GameObject _rewardView;

    private int gemCounter;
    private Color _primaryColor;
    private System.Action _clickAction;

    private void Awake()
    {
        // The inspector color is kept here so SetInfo can restore it after a selection tinted the
        // image.
        _primaryColor = _image.color;
    }
    public void SetInfo(int rewardedGems, System.Action clicked)
    {
        // The listener of an earlier SetInfo is removed, so a reused item awards the gems once.
        _button.onClick.RemoveAllListeners();
        _button.onClick.AddListener(()=> { Clicked(true); });
        gemCounter = rewardedGems;
        _clickAction = clicked;
        _image.color = _primaryColor;
        // For example, 25 rewarded gems gives the label "25 gems".
        _rewardLabel.text = string.Format("{0} gems",gemCounter);
        _chooseView.SetActive(true);
        _rewardView.SetActive(false);
    }

    public void Clicked(bool clicked)
    {

        _chooseView.SetActive(false);
        _rewardView.SetActive(true);
        if (!clicked)
        {
            return;
        }
        // Only a real click reaches this point, so only the chosen item is tinted and awarded.
        _image.color = _selectColor;

        ChatRoom.Chat(new ChatEventArgs() { chatType = ChatType.ShemshCrafted,intValue = gemCounter});

        if(_clickAction != null)
        {
            _clickAction();
        }
    }
}
