/*
 * Window listing the player's league prize tokens with a countdown to the prize result. Open shows
 * only a loader while a silent log-in or fetch is pending; otherwise UpdateView runs. There,
 * logged-out players see a link to the profile, and logged-in ones pass a connectivity check
 * before GetPrizeToken is called. DataIsReady parses the JSON into PlayerTokenResult, shows the
 * sections and subscribes to one-second ticks that refresh the countdown. It then either lists the
 * tokens for verified players or asks them to verify their email. Token rows are pooled in
 * tokenViews and hidden, not destroyed, on Close.
 */
using GameAnalyticsSDK;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PrizeSectionView : BaseWindow
{
    [SerializeField]
    private Text _timeRemainingLabel;

    [SerializeField]
    private LoadingObject _loadingObject;

    [SerializeField]
    private TextLocalization _descLabel;

    [SerializeField]
    private Transform _view;

    [SerializeField]
    private PrizeTokenView _tokenItem;

    [SerializeField]
    private Button _goToPlayerProfileButton;

    [SerializeField]
    private GameObject _goToPlayerProfile;

    [SerializeField]
    private GameObject _registerEmailSection;

    [SerializeField]
    private GameObject _headerObject;
    [SerializeField]
    private GameObject _prizeObject;
    [SerializeField]
    private GameObject _viewObject;
    [SerializeField]
    private Button _moreInfoButton;
    [SerializeField]
    private Button _registerEmailButton;

    [SerializeField]
    private TextLocalization _getToken;

    /// <summary>
    /// Lets a late DataIsReady be dropped when the window was closed while the request was in
    /// flight.
    /// </summary>
    private bool isOpend;

    /// <summary>
    /// Blocks a second request while one is in flight; each result callback clears it.
    /// </summary>
    private bool fetchingResult;

    private List<PrizeTokenView> tokenViews;

    private PlayerTokenResult tokensInfo;

    protected override void Awake()
    {
        // 16 is only the starting capacity; the list grows as more token rows are created.
        tokenViews = new List<PrizeTokenView>(16);

        // Besides opening the profile, this button announces the click through the chat room.
        _goToPlayerProfileButton.onClick.AddListener(delegate()
        {
            Close();
            GUIManager.instance._userSettingView.Open();
            ChatRoom.Chat(new ChatEventArgs(ChatType.GoToSignUpButtonClicked));
        });

        _registerEmailButton.onClick.AddListener(delegate {
            Close();
            GUIManager.instance._userSettingView.Open();
        });
    }

    public override void Open()
    {
        base.Open();

        isOpend = true;

        GUIManager.instance._headerView.SetHeader("PrizeSection_Header");
        GameAnalytics.NewDesignEvent("League Reward Section Opend");
        // While a silent log-in or an earlier fetch is pending, only the loader is shown and no
        // new request starts.
        if (UserManager.instance.tryingToSilentLogin || fetchingResult)
        {
            _loadingObject.StartLoading();
        }
        else
        {
            UpdateView();
        }
    }

    private void UpdateView()
    {
        bool isLogged = (UserManager.instance.currentUser == null) ? false : true;

        if (!isLogged)
        {
            _goToPlayerProfile.SetActive(true);
            _loadingObject.StopLoading();
        }
        else
        {
            _goToPlayerProfile.SetActive(false);
            InternetConnectionChecker.instance.CkeckInternetConnection(
                delegate (bool connected)
                {
                    if (connected)
                    {
                        TryToGetData();
                    }
                    else
                    {
                        // Offline, the reason appears in the description label and no request is
                        // made.
                        ErrorExcuse("NotConnectedToInternet");
                    }
                });
        }
    }

    private void TryToGetData()
    {
        if (fetchingResult)
        {
            return;
        }
        _loadingObject.StartLoading();
        fetchingResult = true;
        UserManager.instance.GetPrizeToken(DataIsReady, FailedToGetData);
    }

    private void ErrorExcuse(string textKey)
    {
        _descLabel.SetText(true, textKey);
    }

    private void FailedToGetData(string exceptionStr)
    {
        _loadingObject.StopLoading();
        fetchingResult = false;
        GUIManager.instance._alertView.Open(exceptionStr, null);
    }

    private void DataIsReady(string dataString)
    {
        // Cleared before the open check, so a reply dropped for a closed window still lets the
        // next Open fetch again.
        fetchingResult = false;
        if (!isOpend)
        {
            return;
        }
        tokensInfo = JsonConvert.DeserializeObject<PlayerTokenResult>(dataString);
        GameAnalytics.NewDesignEvent("Token list shown ...");
        _headerObject.SetActive(true);
        _prizeObject.SetActive(true);
        _viewObject.SetActive(true);
        _loadingObject.StopLoading();
        // Ticks are subscribed only once the data exists, because Tick reads tokensInfo. The
        // direct Tick call fills the label without waiting a second.
        RegisterInChatRoom();
        Tick();
        // Removing old listeners stops one URL handler from stacking up per fetch; the URL comes
        // from the reply.
        _moreInfoButton.onClick.RemoveAllListeners();
        _moreInfoButton.onClick.AddListener(() => Application.OpenURL(tokensInfo.prizeDescInfo));

        bool isVerified = UserManager.instance.currentUser.isVerified;
        _registerEmailSection.SetActive(!isVerified);
        if (isVerified)
        {
            if (tokensInfo.tokens.Length > 0)
            {
                for (int i = 0; i < tokensInfo.tokens.Length; i++)
                {
                    CreateAnItem(tokensInfo.tokens[i], i);
                }
            }
            else
            {
                // A verified player without tokens sees the email section reused for the
                // "tokenReq" message, with the register button hidden.
                _registerEmailSection.SetActive(true);
                _registerEmailButton.gameObject.SetActive(false);
                _getToken.SetText(true, "tokenReq");
            }
        }
    }

    private void SetTime(double timeStamp)
    {
        // Example: prizeTime 90 seconds ahead shows the label followed by the formatted 90
        // seconds. At zero or below, the "soon" text is shown and all chat subscriptions are
        // dropped, so ticks stop.
        if (timeStamp > 0)
        {
            string label = UnityPersianSupport.PersianFixer.FixText(LocalizationManager.instance.GetString("TimeRemaningToResult"));
            _timeRemainingLabel.text = string.Format("{1} {0}", Utilities.ConvertToTimeFormat(timeStamp), label);
        }
        else
        {
            ChatRoom.UnRegisterFromAllChannels(this);
            _timeRemainingLabel.text = UnityPersianSupport.PersianFixer.FixText(LocalizationManager.instance.GetString("LeaguePriceSoon"));
        }
    }

    private void Tick()
    {
        SetTime(tokensInfo.prizeTime - TimeManager.UnixTimeNow());
    }

    public override void Close()
    {
        base.Close();
        isOpend = false;
        _headerObject.SetActive(false);
        _prizeObject.SetActive(false);
        _viewObject.SetActive(false);
        GUIManager.instance._headerView.CloseHeader();
        _descLabel.Clear();
        // Rows are only hidden so CreateAnItem can reuse them on the next fetch.
        foreach (PrizeTokenView tokenItem in tokenViews)
        {
            tokenItem.gameObject.SetActive(false);
        }
        ChatRoom.UnRegisterFromAllChannels(this);
    }

    private PrizeTokenView CreateAnItem(string info, int index)
    {
        PrizeTokenView tokenView;
        // Example: with 3 pooled rows, index 3 gives 3 < 4, so a fourth row is instantiated; index
        // 1 reuses and reactivates an existing row.
        if (tokenViews.Count < index + 1)
        {
            tokenView = Instantiate(_tokenItem);
            tokenView.transform.SetParent(_view);
            tokenView.transform.localScale = Vector3.one;
            tokenViews.Add(tokenView);
        }
        else
        {
            tokenView = tokenViews[index];
            tokenView.gameObject.SetActive(true);
        }
        // The counter shown to the player is 1-based.
        tokenView.SetInfo(info, index + 1);
        return tokenView;
    }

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
            return;
        }
    }
}
