/*
 * Drives one floor slot of a city by showing the lock, the build sign or a factory, building the
 * factory prefab on first use, opening the factory shop on click, and blinking the build sign
 * while the next factory is affordable. Slots coordinate through
 * GUIManager.instance.lastOccupiedFloorIndex. A loaded slot writes its index there, an empty slot
 * stays visible only when its index is exactly one past it, and a reset sets it back to 0. Init
 * must run before the handlers that read _slot.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using GameAnalyticsSDK;

public class SlotView : BaseView {

    public bool isStatic;

    [SerializeField]
    private Transform _factoryParent = null;
    [SerializeField]
    private FactoryView _factoryView = null;
    [SerializeField]
    private GameObject _lockScreen = null;
    [SerializeField]
    private GameObject _decoration = null;
    [SerializeField]
    private GameObject _buildSign = null;
    [SerializeField]
    private GameObject _lockSignView = null;
    [SerializeField]
    private Button _slotButton = null;
    [SerializeField]
    private Button _lockButton = null;
    [SerializeField]
    private Text _lockReqLabel = null;
    [SerializeField]
    private Image _buildSignImage = null;
    [SerializeField]
    private Image _lockImage = null;
    [SerializeField]
    private SlotMenusView _menusView = null;
    [SerializeField]
    private SlotContentsView _contentsView = null;
    [SerializeField]
    private GochaBannerView _gochaBannerView = null;
    [SerializeField]
    private Color _levelUpAmountBadgeColor;

    [SerializeField]
    private BoostTimer _boostTimer = null;
    [SerializeField]
    private ParticleSystem _boostParticle = null;
    [SerializeField]
    private GridLayoutGroup _factoryShopGrid = null;

    private Slot _slot;
    private City _city;
    private Factory[] _categoryFactories;
    /// <summary>
    /// Guards the blink coroutine so it is started at most once and stopped only when running.
    /// </summary>
    private bool isNotificating = false;
    /// <summary>
    /// True while a factory menu is open; the shop's cancel callback checks it so the lock overlay
    /// is not restored over an open menu.
    /// </summary>
    private bool menuOpened = false;

    protected override void Awake() {
        base.Awake();

        _slotButton.onClick.AddListener(() => {
            SlotClicked();
        });
        _lockButton.onClick.AddListener(() => {
            LockClicked();
        });
    }

    void Start() {
        if(_factoryShopGrid != null) {
            _factoryShopGrid.cellSize = new Vector2(GUIManager.instance.cityCanvas.transform.GetComponent<RectTransform>().sizeDelta.x, _factoryShopGrid.cellSize.y);
        }
    }

    public void Init(Slot slot, City city) {
        _slot = slot;
        _city = city;

        // The candidate factories come from the slot index; entry 0 is the one the build-sign
        // notification tracks.
        _categoryFactories = _city.GetFactoryListForIndex(_slot.index);

        if(_slot.lockState == Slot.LockState.Unlocked) {
            _lockSignView.gameObject.SetActive(false);
        } else {
            _buildSign.SetActive(false);
            // A locked slot shows its gem requirement and hides the build sign until LockClicked
            // succeeds.
            _lockReqLabel.text = string.Format("{0}", _slot.GetGemRequirement());
        }

        SetInfo(true);
        CheckForFactoryNotification();
    }

    public bool IsAvailable() {
        if(_slot == null) {
            return false;
        }

        return _slot.slotState == Slot.SlotState.Loaded;
    }

    /// <summary>
    /// True only for the slot right after the last occupied floor, e.g. with lastOccupiedFloorIndex
    /// 3 only index 4 qualifies.
    /// </summary>
    public bool IsBezanBesaz() {
        if(_slot == null) {
            return false;
        }
        return _slot.index == GUIManager.instance.lastOccupiedFloorIndex + 1;
    }

    private void ActivePaperBehaviour(bool loadedWhileCityLoad){
        // Sends Act to this object and its children, with GUIManager's delay during city load and
        // 0.35 seconds otherwise; DontRequireReceiver skips objects without Act.
        this.BroadcastMessage("Act", loadedWhileCityLoad ? GUIManager.instance.CalculatePaperBahaviourDelay() : 0.35f, SendMessageOptions.DontRequireReceiver);
    }

    private void SetInfo(bool loadWhileCityLoad) {
        // An empty slot is hidden unless it is the next buildable floor, which plays its paper
        // animation instead; nothing else is set up for it.
        if(_slot.slotState == Slot.SlotState.Empty) {
            if(_slot.index != GUIManager.instance.lastOccupiedFloorIndex + 1) {
                gameObject.SetActive(false);
            }else{ 
                ActivePaperBehaviour(true);
            }  
            return;
        }

        // Each loaded slot records its index here, which decides which empty slot is shown as
        // buildable.
        GUIManager.instance.lastOccupiedFloorIndex = _slot.index;

        _lockScreen.SetActive(false);
        _decoration.SetActive(false);

        // The factory prefab is created once per slot; ResetView destroys it and clears the field
        // so a new one is built.
        if(_factoryView == null) {
            GameObject factory = PrefabProvider.instance.GetFactoryPrefab(_slot.factoryName);
            factory.transform.SetParent(_factoryParent);
            factory.transform.SetSiblingIndex(1);
            factory.transform.localPosition = Vector3.zero;
            factory.transform.localScale = Vector3.one;
            RectTransform factoryRect = factory.GetComponent<RectTransform>();
            factoryRect.sizeDelta = Vector2.zero;
            _factoryView = factory.GetComponent<FactoryView>();
        }
        Factory slotFactory = _city.GetFactoryObjectWithName(_slot.factoryName);
        _gochaBannerView.Init(slotFactory);
        BoostEffectRequirement boostEffectRequirement = new BoostEffectRequirement();
        boostEffectRequirement.boostTimer = _boostTimer;
        boostEffectRequirement.boostParticleOnFactorySign = _boostParticle;
        _factoryView.SetInfo(slotFactory, _levelUpAmountBadgeColor, loadWhileCityLoad, boostEffectRequirement);
        _menusView.Init(_city.GetFactoryObjectWithName(_slot.factoryName));
        _contentsView.Init();
    }

    private void SetFactoryWithName(string fName) {
        _slot.SetFactory(fName);
        SetInfo(false);
    }

    /// <summary>
    /// Runs on FactoryLoaded: the hidden slot one past the updated last occupied index becomes
    /// visible and animates with the 0.35-second delay.
    /// </summary>
    private void NewFactoryLoaded() {
        if(_slot == null) {
            return;
        }
        if(_slot.index == GUIManager.instance.lastOccupiedFloorIndex + 1) {
            gameObject.SetActive(true);
            ActivePaperBehaviour(false);
        }
    }

    private void SlotClicked() {
        if(AreCategoryFactoriesUnusable()) {
            return;
        }

        _lockScreen.SetActive(false);
        _decoration.SetActive(false);

        // The buy callback logs an analytics design event, notifies GUIManager, records this slot
        // as the last occupied floor and installs the chosen factory.
        _menusView.ShowPossibleFactories(_categoryFactories, (factoryName) => {
            GameAnalytics.NewDesignEvent("Buy Factory : " + factoryName);
            GUIManager.instance.BuildSignClicked();
            GUIManager.instance.lastOccupiedFloorIndex = _slot.index;
            SetFactoryWithName(factoryName);
        }, () => {
            if(!menuOpened) {
                _lockScreen.SetActive(true);
                _decoration.SetActive(true);
                ChatRoom.Chat(new ChatEventArgs(ChatType.FactoryShopClosed));
            }
        });
    }

    private void CheckForFactoryNotification() {
        if (AreCategoryFactoriesUnusable()){
            return;
        }

        // Inactive slots, such as hidden empty floors, are not notified.
        if (!gameObject.activeSelf){
            return;
        }

        // Once the tracked factory is no longer for sale, the slot unsubscribes from MoneyChanged
        // and stops the blink; ResetView can subscribe again.
        if (_categoryFactories[0].GetFactoryState() != Factory.State.forSale) {
            ChatRoom.UnRegister(this, ChatType.MoneyChanged);
            StopNotifingForNewFactory();
            return;
        }

        // With a price of 500, money 500 starts the blink and 499 stops it.
        if (GameManager.instance.GetCurrentCityMoney() >= _categoryFactories[0].GetFactoryRequirementMoney()) {
            StartNotifingForNewFactory();
        } else {
            StopNotifingForNewFactory();
        }
    }

    /// <summary>
    /// Returns true when the list is unusable: null, empty, or its first entry is null.
    /// </summary>
    private bool AreCategoryFactoriesUnusable() {
        return _categoryFactories == null || _categoryFactories.Length <= 0 || _categoryFactories[0] == null;
    }

    private void StartNotifingForNewFactory() {
        if(!isNotificating) {
            isNotificating = true;
            // Started by name so StopCoroutine with the same name can stop it.
            StartCoroutine("FactoryNotification");
        }
    }

    private void StopNotifingForNewFactory() {
        if(isNotificating) {
            isNotificating = false;
            StopCoroutine("FactoryNotification");
            _buildSignImage.color = Color.white;
        }
    }

    /// <summary>
    /// Loops until stopped: two 0.1-second flashes 0.2 seconds apart, then a 3-second pause, about
    /// 3.4 seconds per cycle.
    /// </summary>
    private IEnumerator FactoryNotification() {
        Color color = new Color(1, 0, 0.4f);
        while(true) {
            _buildSignImage.color = color;
            yield return new WaitForSeconds(0.1f);
            _buildSignImage.color = Color.white;
            yield return new WaitForSeconds(0.2f);
            _buildSignImage.color = color;
            yield return new WaitForSeconds(0.1f);
            _buildSignImage.color = Color.white;
            yield return new WaitForSeconds(3);
        }
    }

    private void LockClicked() {
        // With requirement 10, a shemsh count of 10 unlocks the slot and 9 flashes the lock red
        // for 0.05 seconds.
        int shemshCount = GameManager.instance.GetShemshCount();
        int requirement = _slot.GetGemRequirement();
        if(shemshCount < requirement) {
            StartCoroutine(Alert());
        } else {
            _lockSignView.gameObject.SetActive(false);
            _buildSign.SetActive(true);
            _slot.UnlockedSlot();
        }
    }

    private IEnumerator Alert() {
        _lockImage.color = Color.red;
        yield return new WaitForSeconds(0.05f);
        _lockImage.color = Color.white;
    }

    private void ResetView() {
        // Clearing _slot makes IsAvailable and IsBezanBesaz return false and NewFactoryLoaded do
        // nothing until Init runs again.
        _slot = null;
        GUIManager.instance.lastOccupiedFloorIndex = 0;
        _lockScreen.SetActive(true);
        _decoration.SetActive(true);
        _lockSignView.gameObject.SetActive(true);
        if(_factoryView != null) {
            // The boost timer is ended before the factory object is destroyed, and the field is
            // cleared so SetInfo builds a new prefab.
            _factoryView.OnEndBoostTimer();
            Destroy(_factoryView.gameObject);
            _factoryView = null;
        }

        if(AreCategoryFactoriesUnusable()) {
            return;
        }

        // Resubscribes to MoneyChanged, which CheckForFactoryNotification drops once the tracked
        // factory is not for sale.
        if (_categoryFactories[0].GetFactoryState() != Factory.State.forSale) {
            ChatRoom.Register(this, ChatType.MoneyChanged);
        }
    }

    private void FactoryMenuOpened() {
        menuOpened = true;
        _lockScreen.SetActive(false);
        _decoration.SetActive(false);
    }

    private void FactoryMenuClosed() {
        menuOpened = false;
        if(_slot.slotState == Slot.SlotState.Empty) {
            _lockScreen.SetActive(true);
            _decoration.SetActive(true);
        }
    }

    public override void RegisterInChatRoom() {
        base.RegisterInChatRoom();
        ChatRoom.Register(this, ChatType.ResetCity);
        ChatRoom.Register(this, ChatType.MoneyChanged);
        ChatRoom.Register(this, ChatType.FactoryLoaded);
        ChatRoom.Register(this, ChatType.FactoryMenuOpened);
        ChatRoom.Register(this, ChatType.FactoryMenuClosed);
    }

    public override void ReceivedChat(ChatEventArgs receivedArgs) {
        base.ReceivedChat(receivedArgs);
        if (receivedArgs.chatType == ChatType.ResetCity) {
            ResetView();
        } else if(receivedArgs.chatType == ChatType.FactoryLoaded) {
            NewFactoryLoaded();
        } else if(receivedArgs.chatType == ChatType.MoneyChanged) {
            CheckForFactoryNotification();
        } else if(receivedArgs.chatType == ChatType.FactoryMenuClosed) {
            FactoryMenuClosed();
        } else if(receivedArgs.chatType == ChatType.FactoryMenuOpened) {
            FactoryMenuOpened();
        }
    }
}

/// <summary>
/// Carries the slot's boost timer and sign particle into FactoryView.SetInfo.
/// </summary>
public class BoostEffectRequirement {
    public BoostTimer boostTimer;
    public ParticleSystem boostParticleOnFactorySign;
}
