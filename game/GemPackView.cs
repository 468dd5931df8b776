/*
 * Displays one purchasable gem pack and starts its purchase. SetInfo fills the price, count,
 * discount and header labels from the values passed in, then activates the object. The store ID it
 * keeps is later used by packAmount and BuyAction. In BuyAction, a tap with no logged-in user
 * first opens a prompt that can close the shops and open user settings. The next tap buys through
 * the Soomla store after posting a tracking message.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using Soomla.Store;

public class GemPackView : MonoBehaviour
{
    [SerializeField] private Text _discountLabel;
    [SerializeField] private TextLocalization _pricLabel;
    [SerializeField] private TextLocalization _gemBaseCountLabel;
    [SerializeField] private TextLocalization _gemCountLabel;
    [SerializeField] private Button _buyButton;
    [SerializeField] private GameObject _headerObject;
    [SerializeField] private TextLocalization _headerLabel;
    [SerializeField] private Button _userSettingButton;

    private int gemCount;
    private string storeID;
    /// <summary>
    /// Remembers that the account prompt has been shown, so the following tap goes through to the
    /// purchase; it is reset with each purchase request.
    /// </summary>
    private bool isWarned;

    #region Initiation
    private void Start()
    {
        _buyButton.onClick.AddListener(() => BuyAction());
    }

    public void SetInfo(double price, int count, int baseCount, int discount, string ID, string label)
    {
        storeID = ID;
        gemCount = count;
        ///////////
        bool showBaseCount = baseCount != count;
        if (showBaseCount)
        {
            _gemBaseCountLabel.SetText(false, baseCount.ToString());
        }
        _gemBaseCountLabel.gameObject.SetActive(showBaseCount);

        // A zero or negative discount hides the whole badge through the label's parent object; a
        // discount of 15 shows "+15 %".
        if (discount <= 0)
        {
            _discountLabel.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            _discountLabel.text = string.Format("+{0} %", discount);
        }
        ///////////
        if (GameManager.instance._targetMarket == GameManager.TargetMarket.CafeBazaar)
        {
            // For CafeBazaar, the "{0:0,0}" format groups thousands, e.g. 25000 shows as 25,000.
            // Other markets show the plain ToString of the double.
            _pricLabel.SetText(false, string.Format("{0:0,0}", price));
            _gemCountLabel.SetText(false, count.ToString());
        }
        else
        {
            _pricLabel.SetText(false, price.ToString());
            _gemCountLabel.SetText(false, count.ToString());
        }
        ///////////
        _headerObject.SetActive(!string.IsNullOrEmpty(label));
        if (!string.IsNullOrEmpty(label))
        {
            _headerLabel.SetText(true, label);
        }
        ///////////
        gameObject.SetActive(true);
    }
    #endregion
    #region Buying

    public int packAmount
    {
        get
        {
            // -1 marks a pack that SetInfo has not filled yet; GemShopView.GetGemPackPosition ends
            // its search when it meets this value.
            if (storeID == null)
            {
                return -1;
            }
            return AppConfig.GetGemPackWithStoreID(storeID).amount;
        }
    }
    public Vector3 shemshPosition
    {
        get
        {
            return _buyButton.transform.position;
        }
    }

    private void BuyAction()
    {
        SoundManager.instance.PlaySoundEffect(SoundEffectType.BuyShemsh);
        // A non-interactable user settings button counts as already warned, so the account prompt
        // is skipped.
        if (!_userSettingButton.interactable)
        {
            isWarned = true;
        }
        if (UserManager.instance.currentUser == null && !isWarned)
        {
            isWarned = true;
            GUIManager.instance._selectionMenuView.Open("TellUserToCreateAccount", false, () =>
            {
                GUIManager.instance._gemShopView.Close();
                GUIManager.instance._boostShopView.Close();
                GUIManager.instance._userSettingView.Open();
            });
        }
        else
        {
            isWarned = false;
            TrackBuyRequest(UserBehaviourTracker.ActionType.Request_To_Buy_Shemsh, AppConfig.GetGemPackWithStoreID(storeID).amount);
            StoreInventory.BuyItem(storeID);
            SoundManager.instance.PlaySoundEffect(SoundEffectType.BuyShemsh);
        }
    }

    /// <summary>
    /// Posts ShemshCrafted with the count. For a positive count, it also calls Balabaran.BoroBala
    /// from the position the gem shop finds for that amount.
    /// </summary>
    private void GiveShemsh(int count)
    {
        ChatRoom.Chat(new ChatEventArgs() { chatType = ChatType.ShemshCrafted, intValue = count });
        if (count > 0)
        {
            Balabaran.instance.BoroBala(Balabaran.Type.Shemsh, GUIManager.instance._gemShopView.GetGemPackPosition(count), count);
        }
    }
    #endregion

    #region Analytics
    private void TrackBuyRequest(UserBehaviourTracker.ActionType type, int count)
    {
        ChatRoom.Chat(new ChatEventArgs() { chatType = ChatType.TrackBehaviour, intValue = count, behaviourType = type });
    }
    #endregion
}
