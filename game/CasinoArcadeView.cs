/*
 * Runs one casino arcade slot: a count of play sessions saved on disk, and a cooldown timer that
 * starts once the sessions run out. Play spends a session and starts the minigame a second later
 * through the IMiniGame on minigameParent; GameFinished turns the score into a chip reward. While
 * sessions are exhausted, the once-a-second Tick counts timeRemaining down, and the gold and video
 * buttons offer ways past the wait; TimeUpOpenArcade refills the sessions. Save writes the timer
 * to disk, and CountOfflineTime subtracts time spent away. An arcade with no minigameParent is
 * inactive, and most entry points return early for it.
 */
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class CasinoArcadeView : MonoBehaviour
{
    [SerializeField]
    private GameObject minigameParent;
    [SerializeField]
    private Image[] colorList;
    [SerializeField]
    private Button infoButton;
    [SerializeField]
    private Button goldButton;
    [SerializeField]
    private Button playButton;
    [SerializeField]
    private Button videoButton;
    [SerializeField]
    private GameObject timerObject;
    [SerializeField]
    private GameObject sessionCounterObject;
    [SerializeField]
    private string infoTextKey;
    [SerializeField]
    private TextLocalization sessionCounterText;
    [SerializeField]
    private TextLocalization timerText;
    [SerializeField]
    private TextLocalization titleText;
    [SerializeField]
    private Color fadeColor;
    [SerializeField] 
    private Color normalColor;

    /// <summary>
    /// Cooldown seconds left while sessions are exhausted; CheckForTimer loads it from disk, Tick
    /// and CountOfflineTime lower it, and Save writes it back.
    /// </summary>
    private ObscuredDouble timeRemaining;
    /// <summary>
    /// Remembers the highlight state so TimeUpOpenArcade and CityReset can reapply the same look
    /// after changing the session count.
    /// </summary>
    private ObscuredBool isSelected;
    
	/// <summary>
	/// Every public entry point except DeselectArcade checks this and returns early when it is
	/// false.
	/// </summary>
	private bool isActive
    {
        get 
        {
            return minigameParent != null;
        }
    }
	
    /// <summary>
    /// Each read parses the value from disk, defaulting to the maximum session count, and refreshes
    /// the counter text as a side effect; each write saves and refreshes. For example, with nothing
    /// saved and a maximum of 3, a read returns 3 and shows "3". int.Parse throws if the stored
    /// string is not a number.
    /// </summary>
    private ObscuredInt sessionCount
    {
        get
        {
            int count = int.Parse(DataAccessManager.LoadStringFromDisk(infoTextKey + "sessionCount", BalanceDataManager.GetMaxSessionForAnArcade().ToString()));
            sessionCounterText.SetText(false, count.ToString());
            return count;
        }
        set
        {
            DataAccessManager.SaveStringToDisk(value.ToString(), infoTextKey + "sessionCount");
            sessionCounterText.SetText(false, value.ToString());
        }
    }

    /// <summary>
    /// Each evaluation reads sessionCount from disk again, so a count of zero or below means the
    /// arcade is in its cooldown.
    /// </summary>
    private ObscuredBool isWaiting
    {
        get
        {
            return sessionCount <= 0;
        }
    }

    /// <summary>
    /// Applies the faded, non-interactive look before any selection happens.
    /// </summary>
    protected void Awake()
    {
        DeselectArcade();
    }
    
    /// <summary>
    /// Button listeners are only wired for active arcades.
    /// </summary>
    void Start()
    {
        if (!isActive)
            return;

        infoButton.onClick.AddListener(() => { InfoButtonClicked(); });
        playButton.onClick.AddListener(() =>{ PlayButtonClicked(); });
        goldButton.onClick.AddListener(() =>{ GoldButtonClicked(); });
        videoButton.onClick.AddListener(() =>{ VideoButtonClicked(); });
    }
    
    /// <summary>
    /// Loads the cooldown only when waiting, defaulting to the full arcade time when no timer is
    /// saved, so a newly exhausted arcade starts at the maximum.
    /// </summary>
    private void CheckForTimer()
    {
        if (isWaiting)
        {
            timeRemaining = double.Parse(DataAccessManager.LoadStringFromDisk(infoTextKey + "timeRemaining", BalanceDataManager.GetMaxTimeForAnArcade().ToString()));
        }
    }

    /// <summary>
    /// Disabling play blocks repeat taps until GameFinished or GameCancel calls SelectArcade, which
    /// sets interactable back to !isWaiting. The minigame is started by the method name string, so
    /// renaming StartMiniGame breaks the call. CheckForTimer runs after the decrement: a count
    /// going from 1 to 0 makes isWaiting true and loads the cooldown.
    /// </summary>
    private void PlayButtonClicked()
    {
        playButton.interactable = false;
        sessionCount--;
        Balabaran.instance.GenerateInfo(Balabaran.Type.casinoChip, sessionCounterText.transform.position, -1);
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Casino : Play " + infoTextKey + "Mini game");
        Invoke("StartMiniGame", 1f);
        
        CheckForTimer();
    }
    
    void StartMiniGame()
    {
        // Both callbacks reselect the arcade; only GameFinished can grant chips.
        minigameParent.GetComponent<IMiniGame>().Play(GameFinished, GameCancel);
    }
    
    /// <summary>
    /// The gold price is cast to int, so a fractional balance value is truncated.
    /// </summary>
    int JustAGameGold
    {
        get
        {
            return (int)BalanceDataManager.GetJustAGameGoldForAnArcade();
        }
    }
    
    int SkipTimeGold
    {
        get
        {
            return (int)BalanceDataManager.GetSkipTimeGoldForAnArcade();
        }
    }
    
    /// <summary>
    /// Offers two paid options. The large price (SkipTimeGold) ends the cooldown and refills the
    /// sessions. The small price (JustAGameGold) plays once without touching the session count or
    /// the timer. Each option first checks the current shemsh balance and otherwise opens the
    /// not-enough dialog, which can lead to the shop.
    /// </summary>
    private void GoldButtonClicked()
    {
        GUIManager.instance._selectionMenuView.Open("SpendGoldToPlay",
            "SpendLotsOfGolds",
            "SpendFewGolds",
            true,
            () => {
                // Spend lots of golds and play
                if(GameManager.instance.GetShemshCount() >= SkipTimeGold)
                {
                    if(SkipTimeGold > 0)
                    {
                        TakeShemsh(SkipTimeGold);
                    }
                    // A zero-count ShemshUsed chat is sent after any deduction; when the price is
                    // zero, it is the only one sent.
                    TakeShemsh(0);
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Casino : Spent lots of golds to play Mini game");
                    TimeUpOpenArcade();
                }
                else
                {
                    GUIManager.instance.NotEnoughShemshDialog(CloseAllThenShop);
                }
            },
            () => {
                // Spend few golds and play
                if(GameManager.instance.GetShemshCount() >= JustAGameGold)
                {
                    if(JustAGameGold > 0)
                    {
                        TakeShemsh(JustAGameGold);
                    }
                    // A zero-count ShemshUsed chat is sent here as well, after any deduction.
                    TakeShemsh(0);
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Casino : Spent few golds to play Mini game");
                    StartMiniGame();
                }
                else
                {
                    GUIManager.instance.NotEnoughShemshDialog(CloseAllThenShop);
                }
            },
            JustAGameGold, 
            SkipTimeGold
            );
	}
    
    private void CloseAllThenShop()
    {
        GUIManager.instance.CloseAllOpenWindows();
        GUIManager.instance._gemShopView.Open();
    }
    
    /// <summary>
    /// Spends by broadcasting a ShemshUsed chat rather than changing the balance directly; only
    /// positive amounts are tracked as casino spending.
    /// </summary>
    private void TakeShemsh(int count)
    {
        ChatEventArgs args = new ChatEventArgs();
        args.chatType = ChatType.ShemshUsed;
        args.intValue = count;
        if(count > 0)
        {
            TrackTransaction(UserBehaviourTracker.ActionType.SpendInCasino, count);
        }
        ChatRoom.Chat(args);
    }

    /// <summary>
    /// Refills sessions to the maximum, so isWaiting turns false, then reapplies the current
    /// selection look with the play controls. It clears the in-memory timer and deletes the saved
    /// one. The ready chat, which makes the casino building flash, is only sent while the casino
    /// window is closed.
    /// </summary>
    private void TimeUpOpenArcade()
    {
        if (!isActive)
            return;
        
        sessionCount = BalanceDataManager.GetMaxSessionForAnArcade();
        
        if (isSelected)
            SelectArcade();
        else
            DeselectArcade();
        
        timeRemaining = 0;
        DataAccessManager.DeleteStringFromDisk(infoTextKey + "timeRemaining");
        
        if (!GUIManager.instance._casinoView.gameObject.activeSelf)
            ChatRoom.Chat(new ChatEventArgs(ChatType.CasinoArcadeReady));
    }

    /// <summary>
    /// Plays the minigame without spending a session; when no video is available, the NoVideo alert
    /// opens instead.
    /// </summary>
    private void VideoButtonClicked()
    {
        GUIManager.instance._selectionMenuView.Open("WatchVideoToPlay", true, () => {
            VideoAdManager.instance.Play((bool isAvailable) =>
            {
                if(isAvailable)
                {
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Casino : Watch video to play Mini game");
                    StartMiniGame();
                }
                else
                {
                    GUIManager.instance._alertView.Open("NoVideo");
                }
            });
        });
    }

    private void InfoButtonClicked()
    {
        GUIManager.instance._alertView.Open(infoTextKey);
    }

    /// <summary>
    /// Maps the score to chips linearly between the min and max scores. For example, with scores
    /// 10..110 and chips 5..25, a score of 60 gives ceil(5 + 50/100 × 20) = 15. Below 10 gives no
    /// reward, and 110 or more gives 25. The float operands keep the division fractional.
    /// </summary>
    private void GameFinished(int score)
    {
        SelectArcade();
        float minChip = BalanceDataManager.GetCasinoTowerMinChip();
        float maxChip = BalanceDataManager.GetCasinoTowerMaxChip();
        float minScore = BalanceDataManager.GetCasinoTowerMinScore();
        float maxScore = BalanceDataManager.GetCasinoTowerMaxScore();
        int reward = score;
        if (score < minScore)
        {
            return;
        }
        else if (score >= minScore && score < maxScore)
        {
            reward = Mathf.CeilToInt(minChip + ((score - minScore) / (maxScore - minScore) * (maxChip - minChip)));
        }
        else
        {
            reward = (int)maxChip;
        }
        // The generated chips are announced through the chat room before the reward animation
        // plays from the play button.
        ChatRoom.Chat(new ChatEventArgs { chatType = ChatType.CasinoChipGenerated, intValue = reward});
        Balabaran.instance.BoroBala(Balabaran.Type.casinoChip, playButton.transform.position, reward);
    }

    private void GameCancel()
    {
        SelectArcade();
    }
    
    /// <summary>
    /// Broadcasts a behaviour-tracking chat that carries the amount and the action type.
    /// </summary>
    private void TrackTransaction(UserBehaviourTracker.ActionType type, int count)
    {
        ChatRoom.Chat(new ChatEventArgs{ chatType = ChatType.TrackBehaviour, intValue = count, behaviourType = type });
    }

    /// <summary>
    /// When the arcade has sessions left, the play button and session counter are shown; when it is
    /// waiting, the gold and video buttons and the timer are shown. The info button always shows,
    /// and the colour images return to normal.
    /// </summary>
    public void SelectArcade()
    {
        if (!isActive)
            return;
        isSelected = true;
        playButton.interactable = !isWaiting;
        sessionCounterObject.SetActive(!isWaiting);
        playButton.gameObject.SetActive(!isWaiting);
        sessionCounterText.gameObject.SetActive(!isWaiting);
        goldButton.gameObject.SetActive(isWaiting);
        timerObject.gameObject.SetActive(isWaiting);
        videoButton.gameObject.SetActive(isWaiting);
        infoButton.gameObject.SetActive(true);
        
        foreach (var item in colorList)
        {
            item.color = normalColor;
        }
    }
    
    /// <summary>
    /// Hides every action except the play button or the timer (depending on isWaiting), keeps play
    /// non-interactive and fades the colours. There is no isActive check, so Awake runs this on
    /// inactive arcades too.
    /// </summary>
    public void DeselectArcade()
    {
        isSelected = false;
        playButton.interactable = false;
        playButton.gameObject.SetActive(!isWaiting);
        timerObject.gameObject.SetActive(isWaiting);
        sessionCounterObject.SetActive(false);
        goldButton.gameObject.SetActive(false);
        videoButton.gameObject.SetActive(false);
        infoButton.gameObject.SetActive(false);
        sessionCounterText.gameObject.SetActive(false);

        foreach (var item in colorList)
        {
            item.color = fadeColor;
        }
    }
    
    /// <summary>
    /// Forcing the count to zero puts the arcade into waiting before CheckForTimer, which only
    /// loads a timer while waiting. The saved time, or the full maximum, then applies.
    /// </summary>
    public void CityReset()
    {
        if (!isActive)
            return;
        
        sessionCount = 0;

        CheckForTimer();

        if(isSelected)
            SelectArcade();
        else
            DeselectArcade();
    }

    /// <summary>
    /// it calls every second
    /// </summary>
    public void Tick() 
    {
        // Called once a second. For example, with 2 seconds left, the first tick shows 1, the
        // second shows 0, and the third reopens the arcade instead of decrementing.
        if (!isActive)
            return;

        if (!isWaiting)
            return;

        if (timeRemaining <= 0)
        {
            TimeUpOpenArcade();
            return;
        }

        timeRemaining = timeRemaining - 1;
        timerText.SetText(false, Utilities.ConvertToTimeFormat(timeRemaining));
    }

    /// <summary>
    /// A positive timer is saved as text, and a local notification is scheduled with the seconds
    /// truncated to int. Otherwise the key is deleted, so the next cooldown starts from the
    /// maximum.
    /// </summary>
    public void Save()
    {
        if (!isActive)
            return;

        if (timeRemaining > 0)
        {
            DataAccessManager.SaveStringToDisk(timeRemaining.ToString(), infoTextKey + "timeRemaining");
            LocalNotificationManager.ScheduleLocalNotification(LocalizationManager.instance.GetString("Local_Notification_Casino"), (int)timeRemaining);
        }
        else
        {
            DataAccessManager.DeleteStringFromDisk(infoTextKey + "timeRemaining");
        }
    }

    /// <summary>
    /// When sessions remain, this only announces readiness. Otherwise the timer is first reloaded
    /// from disk, replacing the in-memory value. For example, 300 saved seconds minus 120 offline
    /// seconds leaves 180; 300 or more offline seconds zeroes the timer and reopens the arcade.
    /// </summary>
    public void CountOfflineTime(double offlineTime)
    {
        if (!isActive)
            return;

        if (!isWaiting)
        {
            ChatRoom.Chat(new ChatEventArgs(ChatType.CasinoArcadeReady));
            return;
        }

        CheckForTimer();

        if (offlineTime < timeRemaining)
        {
            timeRemaining = timeRemaining - offlineTime;
            return;
        }

        timeRemaining = 0;
        TimeUpOpenArcade();
    }
}
