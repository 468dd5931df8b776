/*
 * Central controller for the game's on-screen UI. It wires menu and link buttons on Awake and
 * keeps a stack of open windows whose size decides which header buttons are usable. It also tracks
 * two flags, level-up mode and factory-menu-open. Back presses go to the top window, then the
 * factory menu, then a quit prompt. It exchanges events with the rest of the game through
 * ChatRoom, listening only for the factory menu opening and announcing level-up, menu,
 * factory-close and quit events.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

// ReSharper disable once CheckNamespace
public class GUIManager : MonoBehaviour, IParticipant
{
    /// <summary>
    /// Holds the open windows, top first. PushViewToStack and PopViewFromStack change it, and every
    /// change runs StackViewChanged.
    /// </summary>
    public Stack<BaseWindow> _windowsStack;

    #region Canvas
    public Canvas cityCanvas;

    public Canvas uiCanvas;

    /// <summary>
    /// The block image
    /// </summary>
    public Image blockImage;

    #endregion

    #region Menu

    public ResetView _resetView;
    public Image _lvlUpImage;
    public Image _closeImage;
    public Button _MenuButton;

    public Button _levelUpMode;
    public Button _closeButton;
    public InboxView _inboxView;
    public AlertView _alertView;
    public IdCardView _idCardView;
    public GameObject _lvlUpModeImage;

    public GameObject _closeButtonImage;
    public CasinoView _casinoView;
    public CreditsView _creditsView;
    public UpgradeView _upgradeView;
    public GemShopView _gemShopView;
    public RankingView _rankingView;
    public MineShopView _mineShopView;
    public MainMenuView _mainMenuView;
    public RegisterView _registerView;
    public ReferralView _referralView;
    public BoostShopView _boostShopView;
    public ShopOfferView _shopOfferView;
    public LevelUpSection _levelUpSection;
    public AvatarShopView _avatarShopView;
    public WatchVideoView _watchVideoConfirmView;
    public HeaderSheetView _headerView;
    public UserSettingView _userSettingView;
    public CityLoadingView _cityLoadingView;
    public ResetResultView _resetResultView;
    public DailyRewardView _dailyRewardView;
    public PrizeSectionView _prizeSectionView;
    public LeagueResultView _leagueResultView;
    public FollowerInfoView _followerInfoView;
    public BoostSectionView _boostSectionView;
    public SelectionMenuView _selectionMenuView;
    public NewVersionAlertView _newVersionView;
    public LimitedBoostOffersView _limitedBoostOffersView;
    public WatchVideoFinishedView _watchVideoFinishedView;
    public OfflineActivityResultView _offlineActivityResultView;

    #endregion Menu

    #region City

    public Canvas _cityCanvas;

    #endregion City

    #region Buttons

    public Button _contactUs;
    public Button _contactAppStoreUs;
    public Button _creditsAppStoreUs;
    public Button _RateButton;
    public Button logOutButton;
    public Button _TelegramButton;
    public Button _InstagramButton;
    public Button _PrizeButton;

    #endregion

    public Button _generatorInfoButton;
    public TextLocalization _versionLabel;
    public GameObject _discountSession;
    public GameObject _discountSessionSiah;
    public Color _sliderBoost, _sliderNormal, _sliderFleshsBoost, _sliderFleshsNormal;
    /// <summary>
    /// Toggled only by SwtichToLevelUpClicked. When set, ChangeButtonsStatus also forwards its
    /// status to the level-up section.
    /// </summary>
    private bool isLevelUpMode;
    /// <summary>
    /// Set when a FactoryMenuOpened chat arrives and cleared by CloseFactoryMenu. While set, the
    /// header buttons stay disabled even when the window stack empties.
    /// </summary>
    private bool factoryMenuOpened;

    [SerializeField]
    private Transform _referenceWindow;

    private static GUIManager _guiManager;

    /// <summary>
    /// Finds the first GUIManager in the scene on first access and caches it. It stays null while
    /// none exists.
    /// </summary>
    public static GUIManager instance
    {
        get
        {
            if (_guiManager == null)
            {
                _guiManager = FindObjectOfType<GUIManager>();
            }
            return _guiManager;
        }
    }

    public int referenceWindowInedex
    {
        // The reference window's sibling index minus one, never below zero: index 3 gives 2, and
        // both 1 and 0 give 0.
        get { return _referenceWindow.GetSiblingIndex() != 0 ? (_referenceWindow.GetSiblingIndex() - 1) : 0; }
    }

    private void Awake()
    {
        _cityLoadingView.gameObject.SetActive(true);
        _upgradeView.Init();
        RegisterInChatRoom();
        // The window stack is created here, so pushes, pops and back presses depend on Awake
        // having run first.
        _windowsStack = new Stack<BaseWindow>(4);
        // Reads the version through GameManager.instance, so a GameManager must be findable in the
        // scene when this Awake runs.
        _versionLabel.SetText(false, GameManager.instance.appVersion);

        _contactUs.onClick.AddListener(() => { ContactUs(); });

        _RateButton.onClick.AddListener(() => { RateGame(); });

        _MenuButton.onClick.AddListener(() => { OpenMainMenu(); });

        _closeButton.onClick.AddListener(() => { BackButtonPressed(); });

        _levelUpMode.onClick.AddListener(() => { SwtichToLevelUpClicked(); });

        logOutButton.onClick.AddListener(() => { UserManager.instance.LogOut(false); });

        _PrizeButton.onClick.AddListener(() => { PrizeButtonClicked(); });

        _TelegramButton.onClick.AddListener(() => { TelegramClicked(); });

        _InstagramButton.onClick.AddListener(() => { InstagramClicked(); });

        _contactAppStoreUs.onClick.AddListener(() => { ContactUs(); });

        _creditsAppStoreUs.onClick.AddListener(() => { CreditsClicked(); });
    }

    public void SetDiscountSession(string status)
    {
        // Both banners are hidden first, so any status other than the three handled cases leaves
        // both hidden.
        _discountSession.SetActive(false);
        _discountSessionSiah.SetActive(false);
        if (string.IsNullOrEmpty(status))
        {
            // A null or empty status shows the normal banner only while the factory menu is open.
            _discountSession.SetActive(factoryMenuOpened);
        }
        else if (status == "normal")
        {
            _discountSession.SetActive(true);
        }
        else if (status == "siah")
        {
            _discountSessionSiah.SetActive(true);
        }
    }

    public void RateGame()
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Try To Rate Game");
        Utilities.RateGame();
    }

    public void PrizeButtonClicked()
    {
        // The prize section opens only after the connectivity callback reports a connection.
        // Otherwise an alert is shown instead.
        InternetConnectionChecker.instance.CkeckInternetConnection(
            delegate(bool connected)
            {
                if (connected)
                {
                    _prizeSectionView.Open();
                }
                else
                {
                    _alertView.Open("NotConnectedToInternet");
                }
            }
        );
    }

    public void InstagramClicked()
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Instagram link clicked");
        Application.OpenURL("http://www.instagram.com/example_city_game");
    }

    public void TelegramClicked()
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Telegram link clicked");
        Application.OpenURL("http://telegram.me/example_city_game");
    }

    public void ContactUs()
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Contact Us Clicked");
        Application.OpenURL("mailto:support@studio.example");
    }

    public void CreditsClicked()
    {
        _creditsView.Open();
    }

    public void CloseAllOpenWindows()
    {
        // The count is read once before the loop, and each pass closes whatever is on top.
        // Distinct windows are closed only if each Close removes its window through
        // PopViewFromStack.
        var windowCount = _windowsStack.Count;
        for (int i = 0; i < windowCount; i++)
        {
            _windowsStack.Peek().Close();
        }

        if (factoryMenuOpened)
            CloseFactoryMenu();
    }

    public float CalculatePaperBahaviourDelay()
    {
        // Delay grows 0.125 per floor: the default index of -1 gives 0, and index 3 gives
        // (3+1)*0.1*1.25 = 0.5.
        return (lastOccupiedFloorIndex + 1) * 0.1f * 1.25f;
    }

    public void NotEnoughShemshDialog(System.Action extraAction = null)
    {
        instance._selectionMenuView.Open("NotEnoughGem", true,
            delegate
            {
                instance._gemShopView.Open();
                // The optional extra action runs only on confirm, after the gem shop opens. Cancel
                // does nothing.
                if (extraAction != null) extraAction();
            },
            delegate { });
    }

    public void BackButtonPressed()
    {
        // Back presses take this priority: close the top window, else close the factory menu, else
        // ask to quit.
        if (_windowsStack.Count > 0)
        {
            _windowsStack.Peek().Close();
        }
        else if (factoryMenuOpened)
        {
            CloseFactoryMenu();
        }
        else
        {
            _selectionMenuView.Open("quitDesc", true, delegate
            {
                // OnQuit is broadcast before quitting. The quit is delayed 0.25 seconds and
                // invoked by method name, so renaming QuitApplication breaks it.
                ChatRoom.Chat(new ChatEventArgs(ChatType.OnQuit));
                Invoke("QuitApplication", 0.25f);
            }, delegate { });
        }
    }

    private void QuitApplication()
    {
        Application.Quit();
    }

    public void BuildSignClicked()
    {
        // Only leaves level-up mode. It never enters it.
        if (isLevelUpMode)
        {
            SwtichToLevelUpClicked();
        }
    }

    #region Menu Interaction

    private void FactoryMenuOpened()
    {
        ChangeButtonsStatus(false);
        factoryMenuOpened = true;
    }

    private void CloseFactoryMenu()
    {
        ChatRoom.Chat(new ChatEventArgs(ChatType.FactoryMenuClosed));
        ChangeButtonsStatus(true);
        factoryMenuOpened = false;
    }

    /// <summary>
    /// True enables the level-up button and disables the close button, false does the opposite. The
    /// raycast targets and images follow the same split, so exactly one of the two is usable at a
    /// time.
    /// </summary>
    public void ChangeButtonsStatus(bool status)
    {
        if (isLevelUpMode)
        {
            _levelUpSection.LevelUpSwitched(status);
        }
        _levelUpMode.interactable = status;
        _closeButton.interactable = !status;

        _closeImage.raycastTarget = !status;
        _lvlUpImage.raycastTarget = status;

        _lvlUpModeImage.SetActive(status);
        _closeButtonImage.SetActive(!status);
    }

    public void PushViewToStack(BaseWindow view)
    {
        _windowsStack.Push(view);
        StackViewChanged();
    }

    /// <summary>
    /// Popping an empty stack is ignored and does not refresh the buttons.
    /// </summary>
    public void PopViewFromStack()
    {
        if (_windowsStack.Count > 0)
        {
            _windowsStack.Pop();
            StackViewChanged();
        }
    }

    private void StackViewChanged()
    {
        // Any open window disables the header buttons and hides the boost section. With none open
        // the boost section returns, and the buttons return too unless the factory menu is open.
        if (_windowsStack.Count > 0)
        {
            ChangeButtonsStatus(false);
            _boostSectionView.ChangeSectionView(false);
        }
        else
        {
            if (factoryMenuOpened)
            {
                ChangeButtonsStatus(false);
            }
            else
            {
                ChangeButtonsStatus(true);
            }
            _boostSectionView.ChangeSectionView(true);
        }
    }

    #endregion Menu Interaction

    private void SwtichToLevelUpClicked()
    {
        isLevelUpMode = !isLevelUpMode;
        // The new mode travels in boolValue. Notifications from the level-up section are
        // suppressed while the mode is on.
        ChatRoom.Chat(new ChatEventArgs() {chatType = ChatType.LevelUpMode, boolValue = isLevelUpMode});
        if (isLevelUpMode)
        {
            _levelUpSection.PreventNotification();
        }
        else
        {
            _levelUpSection.AllowNotification();
        }
    }

    private void OpenMainMenu()
    {
        // The same button toggles the main menu. MainMenuOpen is broadcast only when opening.
        if (_mainMenuView.IsOpen())
        {
            _mainMenuView.Close();
        }
        else
        {
            _mainMenuView.Open();
            ChatRoom.Chat(new ChatEventArgs(ChatType.MainMenuOpen));
        }
    }

    public string GetName()
    {
        return "GUIManager";
    }

    public void RegisterInChatRoom()
    {
        // FactoryMenuOpened is the only chat type registered, so ReceivedChat ignores everything
        // else.
        ChatRoom.Register(this, ChatType.FactoryMenuOpened);
    }

    public void ReceivedChat(ChatEventArgs receivedArgs)
    {
        if (receivedArgs.chatType == ChatType.FactoryMenuOpened)
        {
            FactoryMenuOpened();
        }
    }

    /// <summary>
    /// Starts at -1, which makes CalculatePaperBahaviourDelay return 0 until a floor index is
    /// assigned.
    /// </summary>
    internal int lastOccupiedFloorIndex = -1;
}
