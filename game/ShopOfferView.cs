/*
 * Shows a discounted shop offer, either inside the shop with a buy button or elsewhere with a
 * button leading to the gem shop. Init fills item counts, prices, title and timer from the offer
 * data and hides any item whose count is not positive. ShopOfferTimeChange messages keep the timer
 * current, and closing the view announces UpdateChatProcessed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ShopOfferView : BaseWindow
{
    #region Inspector Vars

    [SerializeField]
    TextLocalization _peopleCount;

    [SerializeField]
    TextLocalization _gemCount;

    [SerializeField]
    TextLocalization _shemshCount;

    [SerializeField]
    TextLocalization _realPrice;

    [SerializeField]
    TextLocalization _discountPrice;

    [SerializeField]
    Text _title;

    [SerializeField]
    TextLocalization _timer;

    [SerializeField]
    GameObject _timerSection;

    [SerializeField]
    Button _btn_shop;

    [SerializeField]
    Button _btn_Buy;

    [SerializeField]
    bool _isInShop;

    [SerializeField]
    Image _gemImage, _shemshImage, _populationImage;

    #endregion

    /// <summary>
    /// Key of the current offer, used as the item ID when buying.
    /// </summary>
    string offerID;

    private void Start()
    {
        _btn_shop.onClick.AddListener(() =>
        {
            Close();
            GUIManager.instance._gemShopView.Open();
        });

        _btn_Buy.onClick.AddListener(() =>
        {
            // Buying goes through the Soomla store only when the target market is CafeBazaar; for
            // any other market the button does nothing.
            if (GameManager.instance._targetMarket == GameManager.TargetMarket.CafeBazaar)
            {
                Soomla.Store.StoreInventory.BuyItem(offerID);
            }
        });
    }

    public void Init(ShopOfferDataSecure offerData)
    {
        if (offerData == null)
            return;

        offerID = (string)offerData.key;
        // In the shop the view turns itself on, which also lets UpdateTime below set the timer,
        // since UpdateTime skips inactive objects.
        if (_isInShop)
        {
            _btn_shop.gameObject.SetActive(false);
            _btn_Buy.gameObject.SetActive(true);

            gameObject.SetActive(true);
        }
        else
        {
            _btn_shop.gameObject.SetActive(true);
            _btn_Buy.gameObject.SetActive(false);
        }

        SetGridItem(_gemCount, (int)offerData.gem);
        SetGridItem(_shemshCount, (int)offerData.shemsh);
        // The population reward is shown as a percentage, so 10 becomes "10%".
        SetGridItem(_peopleCount, (int)offerData.population, true);
        _realPrice.SetText(false, offerData.realMoney.ToString());
        _discountPrice.SetText(false, offerData.discountMoney.ToString());

        // Persian titles go through PersianFixer before display; other languages use the title as
        // it is.
        _title.text = GameManager.instance.defualtLanguage == LocalizationManager.Languages.fa ?
                      UnityPersianSupport.PersianFixer.FixText(offerData.title.ToString()) : offerData.title.ToString();

        UpdateTime((float)offerData.time);
    }

    public void Open(ShopOfferDataSecure offerData) {
        Open();
        Init(offerData);
    }

    public override void Close()
    {
        base.Close();
        ChatRoom.Chat(new ChatEventArgs(ChatType.UpdateChatProcessed));
    }

    void UpdateTime(float newTime)
    {
        if(!gameObject.activeSelf)
            return;

        // A time of zero or less hides the timer section; a positive time shows it again if it was
        // hidden.
        if (newTime <= 0)
        {
            _timerSection.SetActive(false);
            return;
        }
        else if (!_timerSection.activeSelf)
            _timerSection.SetActive(true);

        _timer.SetText(false, newTime.ConvertToTimeFormat());
    }

    void SetGridItem(TextLocalization item, int count, bool needPercent = false)
    {
        // The row hidden for a zero count is two levels above its label, so the label must keep
        // that place in the hierarchy.
        GameObject itemGrid = item.transform.parent.parent.gameObject;

        if (count <= 0)
        {
            itemGrid.SetActive(false);
            return;
        }
        else if (!itemGrid.activeSelf)
            itemGrid.SetActive(true);

        item.SetText(false, count.ToString() + (needPercent ? "%" : string.Empty));
    }

    /// <summary>
    /// Returns the transforms of the gem, Shemsh and population icons.
    /// </summary>
    internal ShopOfferViewHelperPos GetHelperPos()
    {
        ShopOfferViewHelperPos pos;
        pos.gemPos = _gemImage.transform;
        pos.shemshPos = _shemshImage.transform;
        pos.populationPos = _populationImage.transform;

        return pos;

    }

    #region chatRoom
    public override void RegisterInChatRoom()
    {
        base.RegisterInChatRoom();
        ChatRoom.Register(this, ChatType.ShopOfferTimeChange);
    }

    public override void ReceivedChat(ChatEventArgs receivedArgs)
    {
        base.ReceivedChat(receivedArgs);
        if (receivedArgs.chatType == ChatType.ShopOfferTimeChange)
        {
            UpdateTime(receivedArgs.floatValue);
        }
    }
    #endregion
}
