/*
 * Runs the gem shop window. Open fetches the app config and, when a user is logged in, the store
 * prices and discount from the server. StartStore then starts the in-app billing service, fills
 * the pack views once, hides the mentor objects when a shop offer exists, and sends analytics and
 * a shop-opened message. Either request failing stops the loading spinner and shows a timeout
 * alert whose button reopens the shop. While a discount banner is set, one-second ticks count the
 * discount down, and the window stops listening once it ends.
 */
using UnityEngine;
using UnityEngine.UI;

using UnityPersianSupport;
using Newtonsoft.Json;

using Soomla.Store;
using GameAnalyticsSDK;

public class GemShopView : BaseWindow
{
    // UI...
    [SerializeField] private GemPackView[] _gemPacks;
    [SerializeField] private LoadingObject _loading;

    [Header("... Discount Section ...")]
    [SerializeField] private Text _discountLabel;
    [SerializeField] private Text _discountCount;
    [SerializeField] private GameObject _discountSection;

    [SerializeField] private GameObject[] _mentorObjs;
    [SerializeField] RectTransform _discountPosHelper;
    [SerializeField] RectTransform _shopOfferPosHelper;
    [SerializeField] RectTransform _shopOfferRectPosHelper;
    [SerializeField] RectTransform _shopOfferAndDiscountPosHelper;
    [SerializeField] RectTransform _view;
    [SerializeField] ShopOfferView _shopOffer;

    // Others.
    private bool isInitiated = false;

    #region Initialization
    /// <summary>
    /// Empty override, so the base Awake does not run for this window.
    /// </summary>
    protected override void Awake() { }

    public override void Open()
    {
        // An already active window returns at once, so a repeated Open does not start a second
        // config request.
        if (gameObject.activeSelf)
        {
            return;
        }
        base.Open();

        _loading.StartLoading();

        GUIManager.instance._headerView.SetHeader("gemShop_Header");

        AppConfig.GetConfig(() =>
        {
            if (UserManager.instance.currentUser != null)
            {
                UserManager.instance.GetStoreInfo((info) =>
                {
                    // The reply carries the pack prices as a JSON string inside the outer JSON, so
                    // they are deserialized a second time.
                    StoreInfoWrapper wrapper = JsonConvert.DeserializeObject<StoreInfoWrapper>(info);

                    CustomIStoreAsset.SetCurrencyPacksInfo(JsonConvert.DeserializeObject<WGemPacks>(wrapper.prices));
                    AppConfig.discountPercentage = wrapper.discountPercentage;

                    StartStore();
                }, (string error) => {

                    _loading.StopLoading();
                    GUIManager.instance._alertView.Open("Operation timed out", () =>
                    {
                        Open();
                    });

                });
            }
            else
            {

                // With no user logged in, the store starts without fetching server prices or a
                // discount percentage.
                StartStore();

            }
        }, () => 
        {
            _loading.StopLoading();
            GUIManager.instance._alertView.Open("Operation timed out", () =>
            {
                Open();
            });
        });
        
    }


    private void StartStore()
    {
        SoomlaStore.StartIabServiceInBg();

        UpdateUI();

        _loading.StopLoading();

        bool discountMode = !string.IsNullOrEmpty(AppConfig.discountBanner);
        bool shopOfferMode = ShopOffer.instance.isShopOfferAvailable;
        ConfigViewPosition(discountMode, shopOfferMode);

        // Analytics.
        SendOpenEvent();
        ChatRoom.Chat(new ChatEventArgs(ChatType.ShemshShopOpened));
    }
    #endregion

    #region Utilities

    public override void Close()
    {
        SoomlaStore.StopIabServiceInBg();
        GUIManager.instance._headerView.CloseHeader();
        _loading.StopLoading();
        base.Close();
    }

    internal Vector3 GetGemPackPosition(int count)
    {
        // Packs are searched in array order. A pack with no store ID yet ends the search with
        // Vector3.zero, as does finding no match; otherwise the first pack whose amount equals
        // count gives its buy button position.
        foreach (GemPackView packView in _gemPacks)
        {
            if (packView.packAmount == -1)
            {
                return Vector3.zero;
            }
            if (packView.packAmount == count)
            {
                return packView.shemshPosition;
            }
        }
        return Vector3.zero;
    }

    internal ShopOfferView GetShopOfferView()
    {
        return _shopOffer;
    }
    #endregion

    #region UI

    /// <summary>
    /// On the first call only, pack view i gets the i-th currency pack. That pack's Description
    /// must hold four '/'-separated parts: price, discount, base count and header label. For
    /// example, "25000/20/100/best" gives price 25000, discount 20, base count 100 and label
    /// "best". There must be at least as many currency packs as pack views.
    /// </summary>
    private void UpdateUI()
    {
        if (isInitiated)
        {
            return;
        }
        isInitiated = true;


        VirtualCurrencyPack[] gemPacks = CustomIStoreAsset.GetAllCurrencyPacks();

        // Registering inside the one-time guard subscribes to one-second ticks only once.
        RegisterInChatRoom();

        // Giving info to gem-packs.
        for (int i = 0; i < _gemPacks.Length; i++)
        {
            string[] descriptionParts = gemPacks[i].Description.Split(new char[] { '/' });
            double price = double.Parse(descriptionParts[0]);
            int discount = int.Parse(descriptionParts[1]);
            int baseCount = int.Parse(descriptionParts[2]);
            string label = descriptionParts[3];

            _gemPacks[i].SetInfo(price, gemPacks[i].CurrencyAmount, baseCount, discount, gemPacks[i].ItemId, label);
        }

        // Discount Details...
        bool isDisCount = !string.IsNullOrEmpty(AppConfig.discountBanner);
        _discountSection.SetActive(isDisCount);
        if (isDisCount)
        {
            _discountCount.text = string.Format("{0}%", AppConfig.discountPercentage);
            // This immediate tick fills the countdown label before the first tick message arrives.
            Tick();
        }
    }


    /// <summary>
    /// isDiscount is not used; only the shop offer flag decides, and every mentor object is hidden
    /// when an offer is available.
    /// </summary>
    private void ConfigViewPosition(bool isDiscount, bool isShopOffer)
    {
        for (int i = 0; i < _mentorObjs.Length; i++)
        {
            _mentorObjs[i].SetActive(!isShopOffer);
        }
    }
    #endregion

    #region Time
    private void SetTime(double secondsLeft)
    {
        // "{1} {0}" puts the localized prefix before the formatted time. At zero or below, the
        // window leaves all chat channels so ticks stop, shows the ended text and clears the
        // discount session.
        if (secondsLeft > 0)
        {
            string timeLeftToEndDiscount = PersianFixer.FixText(LocalizationManager.instance.GetString("TimeRemaningToEndDiscount"));
            _discountLabel.text = string.Format("{1} {0}", Utilities.ConvertToTimeFormat(secondsLeft), timeLeftToEndDiscount);
        }
        else
        {
            ChatRoom.UnRegisterFromAllChannels(this);
            _discountLabel.text = PersianFixer.FixText(LocalizationManager.instance.GetString("DiscountEnds"));
            GUIManager.instance.SetDiscountSession(string.Empty);
        }
    }

    private void Tick()
    {
        // Seconds left is the discount end time minus the current Unix time, e.g. an end of 1000
        // and a current time of 940 leave 60.
        SetTime(AppConfig.discountTime - TimeManager.UnixTimeNow());
    }
    #endregion

    #region ChatRoom

    public override void RegisterInChatRoom()
    {
        base.RegisterInChatRoom();
        ChatRoom.Register(this, ChatType.OneSecTick);
    }

    public override void ReceivedChat(ChatEventArgs receivedArgs)
    {
        base.ReceivedChat(receivedArgs);

        if (receivedArgs.chatType == ChatType.OneSecTick)
        {
            Tick();
        }
    }
    #endregion

    /// <summary>
    /// Shape of the store-info reply: a discount percentage and the pack prices as a nested JSON
    /// string.
    /// </summary>
    public class StoreInfoWrapper
    {
        public int discountPercentage;
        public string prices;
    }
}
