/*
 * Shows what the player earned while away and lets them watch a video ad to double it. Open stores
 * the revenue and fills the labels through SetInfo. For absences of at most 36000 seconds it
 * subscribes to video-availability chat messages and asks the ad manager whether a video exists,
 * and ReceivedChat routes the answer to OnGetVideoStatus. A successful ad locks both buttons and
 * reports the revenue through the chat room. It then plays a punch-scale animation whose
 * completion callback writes the doubled amount and re-enables closing. Close unsubscribes, logs
 * an unused offer and restores the button layout.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using GameAnalyticsSDK;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class OfflineActivityResultView : BaseWindow
{
    [SerializeField]
    private TextLocalization _offlineTime;
    [SerializeField]
    private MentorViw _mentorView;
    [SerializeField]
    private MoneyView _offlineMoneyLabel;
    [SerializeField]
    private TextLocalization _offlineTimeInfoLabel;
    [SerializeField]
    private TextLocalization _offlineMoneyInfoLabel;
    [SerializeField]
    private Button _adButton;
    [SerializeField]
    private Transform _endPlaceForOkBtn;
    [SerializeField]
    private Transform _startPlaceForOkBtn;

    /// <summary>
    /// Length in seconds of the punch-scale in AnimateDoubledRevenue; the animation also waits a
    /// fixed 1 second before it starts.
    /// </summary>
    private float _duration = 1;

    /// <summary>
    /// The undoubled revenue from the latest Open. The chat message and the final doubled label are
    /// both computed from it, so it stays the base value even after doubling.
    /// </summary>
    private ObscuredDouble _firstRevenue;
    /// <summary>
    /// Set when the player accepts the ad prompt, so the pause that comes while the ad plays does
    /// not close the window. It is cleared on resume and on every Open.
    /// </summary>
    private bool _requestToPlayVideo;
    /// <summary>
    /// Keeps the ad button hidden if another availability message arrives after a successful video,
    /// so the reward cannot be offered twice.
    /// </summary>
    private bool _revenueDoubled;

    protected override void Awake()
    {
        if (_closeButton != null)
        {
            _closeButton.onClick.AddListener(delegate ()
            {
                Close();
            });
        }
    }

    /// <summary>
    /// Going to the background closes the window unless a video was just requested. Resuming clears
    /// the request flag, so the next pause closes normally.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            if (!_requestToPlayVideo)
            {
                Close();
            }
        }
        else
        {
            _requestToPlayVideo = false;
        }
    }

    private void Start()
    {
        // The chain is a connection check, then a confirmation dialog, then the video. The second
        // dialog delegate is empty, so declining leaves the window unchanged.
        _adButton.onClick.AddListener(
            delegate
            {
                InternetConnectionChecker.instance.CkeckInternetConnection(
                    delegate (bool isConnected)
                    {
                        if (isConnected)
                        {
                            GUIManager.instance._selectionMenuView.Open("watchADToDoubleOffline", true,
                                delegate ()
                                {
                                    _requestToPlayVideo = true;
                                    GameAnalytics.NewDesignEvent("Double Offline Money Requested");
                                    VideoAdManager.instance.Play(
                                        delegate (bool successful)
                                        {
                                            if (successful)
                                            {
                                                _revenueDoubled = true;
                                                // Both buttons stay disabled while the doubled
                                                // amount animates. Close is re-enabled only in
                                                // RevenueUpdatedFinished, so the window cannot be
                                                // closed mid-animation.
                                                _adButton.interactable = false;
                                                _closeButton.interactable = false;
                                                // The message carries _firstRevenue, the undoubled
                                                // amount, not the doubled total shown afterwards.
                                                ChatRoom.Chat(new ChatEventArgs(ChatType.RevenueGenerated)
                                                {
                                                    doubleValue = _firstRevenue,
                                                });
                                                AnimateDoubledRevenue();
                                                GameAnalytics.NewDesignEvent("Double Offline Money Succeed");
                                            }
                                            else
                                            {
                                                GameAnalytics.NewDesignEvent("Double Offline Money Failed");
                                            }
                                        });
                                }, delegate ()
                                 {

                                 });
                        }
                        else
                        {
                            GUIManager.instance._alertView.Open("NotConnectedToInternet", null);
                        }
                    });
            });
    }

    private void AnimateDoubledRevenue()
    {
        // iTween calls RevenueUpdatedFinished by name on this game object after delay plus time, 1
        // + 1 = 2 seconds by default. Renaming that method breaks the callback without a compile
        // error.
        iTween.PunchScale(_offlineMoneyLabel.gameObject, iTween.Hash(
            "amount", Vector3.one / 2,
            "time", _duration,
            "delay", 1,
            "oncomplete", "RevenueUpdatedFinished",
            "oncompletetarget", gameObject));
    }

    private void RevenueUpdated(double value)
    {
        _offlineMoneyLabel.SetValue(value);
    }

    private void RevenueUpdatedFinished()
    {
        // Example: 1500 earned offline ends with the label showing 3000.
        _offlineMoneyLabel.SetValue(_firstRevenue * 2);
        _closeButton.interactable = true;
    }

    public void Open(double offlineRevenue, double offlineTime, CityType city)
    {
        // The window instance is reused, so the flags and close button state are reset on every
        // open before the new values are shown.
        Open();

        _revenueDoubled = false;
        _requestToPlayVideo = false;
        _closeButton.interactable = true;
        SetInfo(offlineRevenue, offlineTime, city);
        _mentorView.StartAnimation();
        // Absences over 36000 seconds (ten hours) never get the double offer. The button is hidden
        // and no availability query is made.
        if (offlineTime > 36000)
        {//10 hours
            ResetADButton();
        }
        else
        {
            // Registering before asking means even an immediate reply reaches ReceivedChat; Close
            // unregisters.
            ChatRoom.Register(this, ChatType.VideoAvailablityStatus);
            VideoAdManager.instance.CheckIfVideoAvailable();
            SendOpenEvent();
        }
    }

    private void OnGetVideoStatus(bool isAvailable)
    {
        // The button is shown only when a video exists and the revenue has not been doubled yet;
        // any other reply hides it.
        if (isAvailable && !_revenueDoubled)
        {
            _adButton.gameObject.SetActive(true);
            _adButton.interactable = true;
            // The close button moves aside to make room for the ad button; ResetADButton moves it
            // back.
            _closeButton.transform.position = _endPlaceForOkBtn.position;
            GameAnalytics.NewDesignEvent("Double Offline Money Button Shown");
        }
        else
        {
            ResetADButton();
        }
    }

    public override void Close()
    {
        _mentorView.StopAnimation();
        ChatRoom.UnRegister(this, ChatType.VideoAvailablityStatus);

        // This runs before ResetADButton deactivates the button, so it sees an offer left unused.
        if (_adButton.interactable && _adButton.gameObject.activeSelf)
        {
            GameAnalytics.NewDesignEvent("Double Offline Money Canceled");
        }
        ResetADButton();
        base.Close();
    }

    /// <summary>
    /// Used for long absences, for unavailable videos and on every Close, so the next Open starts
    /// with the single-button layout.
    /// </summary>
    private void ResetADButton()
    {
        _adButton.gameObject.SetActive(false);
        _closeButton.transform.position = _startPlaceForOkBtn.position;
    }

    private void SetInfo(double offlineRevenue, double offlineTime, CityType city)
    {
        _firstRevenue = offlineRevenue;
        // The time goes in as a formatted string with false, while the two labels below pass true
        // with lookup keys.
        _offlineTime.SetText(false, Utilities.ConvertToTimeFormat(offlineTime));
        _offlineTimeInfoLabel.SetText(true, "OfflineRevenueViewTime");
        _offlineMoneyInfoLabel.SetText(true, "OfflineRevenueViewRevenueInfo");
        _offlineMoneyLabel.SetValue(offlineRevenue);
    }

    public override void ReceivedChat(ChatEventArgs receivedArgs)
    {
        base.ReceivedChat(receivedArgs);
        if (receivedArgs.chatType == ChatType.VideoAvailablityStatus)
        {
            OnGetVideoStatus(receivedArgs.boolValue);
        }
    }
}
