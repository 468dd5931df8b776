/*
 * A shop card for a limited boost offer. On first use it collects a back image from each child of
 * _cardRootTransform and a front image from that child's first child. SetInfo fills the
 * multiplier, the duration in hours, the price, the card sprites and the stack count. UpdateCount
 * shows one card per remaining item, and shows the sold-out overlay and disables the button when
 * none remain. Activating opens a confirmation menu whose confirm action passes _index to the
 * stored callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LimitedBoostItemView : BaseView
{
    [SerializeField] TextLocalization _txt_Coef;
    [SerializeField] TextLocalization _txt_Time;
    [SerializeField] Button _btn_Activate;
    [SerializeField] TextLocalization _txt_Price;
    [SerializeField] Text _txt_Count;
    [SerializeField] GameObject _img_soldout;
    [SerializeField] Transform _cardRootTransform;

    private int _index;
    private bool _isInitialized;
    private string _targetName;
    private Image[] _img_cardBack;
    private Image[] _img_cardFront;
    private Action<int> _onExecute;
    private BoostCardDataSafe _cachedData;

    public int index
    {
        get
        {
            return _index;
        }
    }

    private void Initialized()
    {
        // The button listener and image arrays are built only once, however often SetInfo is
        // called.
        if (_isInitialized)
            return;
        _btn_Activate.onClick.AddListener(
            () => Execute());

        _img_cardBack = new Image[_cardRootTransform.childCount];
        _img_cardFront = new Image[_cardRootTransform.childCount];

        for (int i = 0; i < _cardRootTransform.childCount; i++)
        {
            _img_cardBack[i] = _cardRootTransform.GetChild(i).GetComponent<Image>();
            _img_cardFront[i] = _img_cardBack[i].transform.GetChild(0).GetComponent<Image>();
        }
        _isInitialized = true;
    }

    public void SetInfo(BoostCardDataSafe data ,Action<int> onExecute)
    {
        Initialized();
        _cachedData = data;
        _targetName = _cachedData.targetNameSafe;
        _txt_Coef.SetText(false,"x" + _cachedData.effectMultiplierSafe.ToString());
        // The duration is converted from seconds to whole hours: 7200 gives "2 h", and 5400
        // truncates to "1 h".
        _txt_Time.SetText(false,((int)_cachedData.durationSafe / 3600).ToString() + " h");
        _txt_Price.SetText(false, _cachedData.shemshSafe.ToString());
        for (int i = 0; i < _img_cardBack.Length; i++)
        {
            // Every card in the stack gets the same back and front sprites.
            _img_cardBack[i].sprite = SpriteProvider.instance.GetBoostOffersBackImageByValue(_cachedData.value);
            _img_cardFront[i].sprite = SpriteProvider.instance.GetFactoriesIconWithName(_targetName);
        }
        // The button is re-enabled here because UpdateCount may disable it again for a zero count.
        _btn_Activate.interactable = true;
        UpdateCount(_cachedData.countSafe);
        _index = _cachedData.index;

        _onExecute = onExecute;
    }

    public void UpdateCount(int count)
    {
        _txt_Count.text = count.ToString();
        var cardNumber = 1;
        // With three card images and a count of 2, the first two are shown and the third hidden. A
        // count of zero or less breaks out at once and leaves the card visibility as it was. A
        // count above the number of images shows them all.
        for (int i = 0; i < _img_cardBack.Length; i++)
        {
            if (count <= 0)
                break;
            _img_cardBack[i].gameObject.SetActive(cardNumber <= count);
            cardNumber++;
        }

        if (count <= 0)
        {
            count = 0;
            _img_soldout.SetActive(true);
            _btn_Activate.interactable = false;
        }
        else
            _img_soldout.SetActive(false);    
    }

    void Execute()
    {
        object count = _txt_Count.text;
        object price = _cachedData.shemshSafe;
        var localString = "boostsOffer_saftycheck";

        // "ALL" targets keep the plural key. Any other target switches to the singular one.
        if (_targetName != "ALL")
            localString = "boostOffer_saftycheck";

        // If the target factory already has a boost offer, the prompt becomes a time extension.
        // The duration in hours and the remaining count then replace the displayed count and the
        // price.
        if (GameManager.instance.GetCurrentCityFactoryObject(_cachedData.targetNameSafe).HasBoostOffer())
        {
            localString = "boostOffer_extendTime";
            count = (int)_cachedData.durationSafe / 3600;
            price = _cachedData.countSafe;
        }

        // Only the confirm action does anything, and it calls back with this card's index. The
        // cancel action is empty.
        GUIManager.instance._selectionMenuView.Open(localString, true, () =>
        {
            if (_onExecute != null)
                _onExecute(_index);
        }, () => { }, count, price);
    }
}
