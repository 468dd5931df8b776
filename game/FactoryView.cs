/*
 * Drives the on-screen view of one city factory: level, revenue, work timer and progress bar,
 * level-up panel and price, and the boost effect. SetInfo binds the factory, registers for chats
 * and draws the first state. After that, almost all updates come through ReceivedChat. Chats that
 * carry a factory name are applied only when it matches this factory. Work progress is shown
 * either as an iTween tween on a slider, or, for factories with a manager whose cycle is under one
 * second, as a separate looping animation. The level-up button reports affordability changes
 * through a reused chat argument, and a boost tints the slider and pulses the action button until
 * the boost ends.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.UI;

public class FactoryView : BaseView {
    [SerializeField]
    private TextLocalization _levelLabel;
    [SerializeField]
    private TextLocalization _timeLabel;
    [SerializeField]
    private Slider _progressBar;
    [SerializeField]
    private Slider _gochaBar;
    [SerializeField]
    private Button _actionButton;
    [SerializeField]
    private Button _levelupButton;
    [SerializeField]
    private Animator _animator;
    [SerializeField]
    private MoneyView _revenueLabel;
    [SerializeField]
    private GameObject _buildingOBJ;
    [SerializeField]
    private GameObject _levelUpOBJ;
    [SerializeField]
    private MoneyView _levelUpPriceLabel;
    [SerializeField]
    private TextLocalization _levelUpAmountText;
    [SerializeField]
    private Image _icon;
    [SerializeField]
    private Image _levelUpAmountBadge;
    [SerializeField]
    private ProgressBarAnimation _progressAnimation;
    private bool isAnimating;
    /// <summary>
    /// Number of levels bought per click. It is set by LevelUpAmountChanged and used for the price,
    /// the affordability check and the click feedback.
    /// </summary>
    private ObscuredInt levelUpAmount = 1;
    private bool hasBoostEffect;
    /// <summary>
    /// Set by MoneyNeedBalabaran chats and read when a work cycle's tween finishes.
    /// </summary>
    private bool moneyNeedBalabaran;

    /// <summary>
    /// Cycles shorter than this, in seconds, switch to the looping progress animation when the
    /// factory has a manager.
    /// </summary>
    private float _minTimeForAnimationProgress = 1f;

    /// <summary>
    /// Once true, the slider stays at 0 and the looping animation shows progress. Only ResetView
    /// clears it.
    /// </summary>
    private bool _animatingProgressBar;
    private bool isPunchingForLevelUp;

    private Image _animationSliderImage;
    private Image _normalSliderImage;
    private Image[] _animatedFleshsInSlider;

    private Factory _factory;
    private GameManager _gameManager;
    private ChatEventArgs _levelUpAffordChatArg;
    private BoostEffectRequirement _boostRequirementEffect;

    protected override void Awake() {

        _levelupButton.onClick.AddListener(() =>
        {  
            LevelUpClicked();
        });

        _actionButton.onClick.AddListener(() =>
        {
            ActionButtonClicked(); 
        });

        _gameManager = GameManager.instance;

        // Seeds Unity's random generator with the current second, a value from 0 to 59. The
        // generator is used for the level-up punch.
        UnityEngine.Random.seed = System.DateTime.Now.Second;

        _animationSliderImage = _progressAnimation.gameObject.GetComponent<Image>();
        _normalSliderImage = _progressBar.fillRect.GetComponent<Image>();
        // Caches an Image for each child of the animation's item root so ChangeSliderColor can
        // tint them all. Each child is expected to carry an Image.
        _animatedFleshsInSlider = new Image[_progressAnimation.GetItemsRootTrans().childCount];
        int i = 0;
        foreach (Transform child in _progressAnimation.GetItemsRootTrans())
        {
            _animatedFleshsInSlider[i] = child.GetComponent<Image>();
            i++;
        }

    }

    public void SetInfo(Factory factory, Color levelUpAmountBadgeColor, bool loadWhileCityLoad, BoostEffectRequirement boostEffect) {
        _factory = factory;
        // Sends "Act" to this object and its children, with a delay only when the view is created
        // during a city load.
        BroadcastMessage("Act", loadWhileCityLoad ? GUIManager.instance.CalculatePaperBahaviourDelay() : 0f, SendMessageOptions.DontRequireReceiver);

        _icon.sprite = SpriteProvider.instance.GetFactoriesIconWithName(factory.GetName());
        // Built once and reused for every affordability chat; only boolValue changes.
        _levelUpAffordChatArg = new ChatEventArgs();
        _levelUpAffordChatArg.chatType = ChatType.FactoryAfordLevelUp;
        _levelUpAffordChatArg.stringValue = new string[1];
        _levelUpAffordChatArg.stringValue[0] = _factory.GetName();

        // The looping animation starts hidden unless the cycle is under one second and the factory
        // has a manager. CheckForProgressBarAnimation turns it on later.
        if (_factory.GetFactoryRevenueTime() >= _minTimeForAnimationProgress || !_factory.GetFactoryManager()) {
            _progressAnimation.gameObject.SetActive(false);
        }

        RegisterInChatRoom();
        UpdateView();
        // Sends the starting affordability once. UpdateLevelUpButton only chats when the state
        // changes.
        SendLevelUpStatusChat();
        SetFactoryLevelUpAmountBadgeColor(levelUpAmountBadgeColor);

        _boostRequirementEffect = boostEffect;
        // Lets the boost timer end the boost effect through OnEndBoostTimer.
        _boostRequirementEffect.boostTimer.SetEndAction(OnEndBoostTimer);
    }

   

    private void SetFactoryLevelUpAmountBadgeColor(Color color) {
        _levelUpAmountBadge.color = color;
    }

    public GameObject GetFactoryObject() {
        return _buildingOBJ;
    }


    public Factory GetFactory() {
        return _factory;
    }

    private void UpdateView() {
        UpdateFactoryNameLabel();
        UpdateFactorylevelLabel();
        UpdateRevenueLabel();
        UpdateFactoryRevenueTimeLabel();
        UpdateFactorylevelUpPriceLabel();
        UpdateLevelUpButton();
        UpdateFactoryGochaProgressBar();
        UpdateFactoryGochaProgressBarValue();
        // The progress bar is only set from the factory while work is in progress; otherwise it
        // keeps its value.
        if (_factory.GetFactoryWorkRemainingTime() > 0) {
            UpdateProgressBar();
        }
    }

    private void UpdateFactoryNameLabel() {
        // Renames the GameObject, not a label. Factory "X" becomes "X_View".
        name = _factory.GetName() + "_View";
    }

    private void UpdateFactorylevelLabel() {
        _levelLabel.SetText(false, _factory.GetFactoryLevel().ToString());
    }

    private void UpdateFactorylevelUpPriceLabel() {
        _levelUpPriceLabel.SetValue(_factory.GetFactoryLevelUpPrice(levelUpAmount));
    }

    private void UpdateFactoryGochaProgressBarValue() {
        _gochaBar.value = _factory.GetFactoryLevel();
    }

    private void UpdateFactoryGochaProgressBar() {
        // The bar spans from the previous gocha's trigger level to the next one's. With no next
        // gocha, maxValue keeps its earlier value.
        _gochaBar.minValue = _gameManager.GetCurrentCityPreviousGochaForFactory(_factory.GetName()).GetTriggerLevel();
        Gocha gocha = _gameManager.GetCurrentCityNextGochaForFactory(_factory.GetName());
        if (gocha != null) {
            _gochaBar.maxValue = gocha.GetTriggerLevel();
        }
    }

    private void UpdateRevenueLabel() {
        _revenueLabel.SetValue(_factory.GetFactoryRevenue());
    }

    private void UpdateFactoryRevenueTimeLabel() {
        SetTimeLabel(_factory.GetFactoryRevenueTime());
        // The slider's range becomes the cycle length in seconds, so its value is the elapsed
        // time.
        _progressBar.maxValue = _factory.GetFactoryRevenueTime();
    }

    private void SetTimeLabel(double value)
    {
        if (_timeLabel != null)
            _timeLabel.SetText(false, Utilities.ConvertToTimeFormat(value));
    }

    private void UpdateProgressBar() {
        // Elapsed time is cycle length minus remaining time. A 10 s cycle with 4 s left gives 6.
        // An idle factory shows the minimum, and the bar is held at 0 while the looping animation
        // is in use.
        float value = _progressBar.maxValue - (float)_factory.GetFactoryWorkRemainingTime();
        if (_factory.GetFactoryState() == Factory.State.idle) {
            value = _progressBar.minValue;
        }
        _progressBar.value = _animatingProgressBar ? 0 : value;
    }

    private void UpdateLevelUpAmountText() {
        _levelUpAmountText.SetText(false, string.Format("{0}", levelUpAmount));
    }

    private void ResetView() {
        // Stops all tweens on this object and ends any active boost effect.
        iTween.Stop(gameObject);
        _progressBar.value = 0;
        _animatingProgressBar = false;
        _progressAnimation.gameObject.SetActive(false);
        if (hasBoostEffect)
        {
            OnEndBoostTimer();
        }
    }

    private void FactoryTimeChanged() {
        double remainingTime = _factory.GetFactoryWorkRemainingTime();
        UpdateFactoryRevenueTimeLabel();
        if (remainingTime > 0) {
            // Only the tween named "Slider" is stopped, then the bar restarts with the new
            // remaining time.
            iTween.StopByName(gameObject, "Slider", false);
            AnimateProgressBarWithDuration(remainingTime);
        }
    }

    private void AnimateProgressBarWithDuration(double time) {
        // Unity's overloaded null test is true once the object is destroyed, so a late call does
        // nothing.
        if (this == null) {
            return;
        }
        CheckForProgressBarAnimation();
        if (_animatingProgressBar) {
            _progressAnimation.StartAnimating(time);
        } else {
            // Tweens linearly from the elapsed time to the full cycle over the remaining time,
            // calling AnimationUpdate each frame and WorkAnimationFinished at the end.
            iTween.ValueTo(gameObject, iTween.Hash("name", "Slider", "from", _factory.GetFactoryRevenueTime() - _factory.GetFactoryWorkRemainingTime(),
               "to", _progressBar.maxValue,
               "time", time,
               "easetype", iTween.EaseType.linear,
               "onupdate", "AnimationUpdate",
               "oncomplete", "WorkAnimationFinished"
            ));
        }
       
    }

    private void WorkAnimationFinished(){
        _progressBar.value = 0;
        SetTimeLabel(_factory.GetFactoryRevenueTime());
        if (moneyNeedBalabaran) {
            // Revenue is cast to int for this call.
            Balabaran.instance.BoroBala(Balabaran.Type.Money, _progressBar.transform.position, (int)_factory.GetFactoryRevenue());
        }
    }

    private void AnimationUpdate(float value) {
        _progressBar.value = value;
        // The label counts down: a 10 s cycle at value 6 shows 4 s.
        SetTimeLabel(_factory.GetFactoryRevenueTime() - value);
    }

    private void CheckForProgressBarAnimation()
    {
        // The switch to the looping animation is one-way until ResetView.
        if (_animatingProgressBar)
            return;
        if (_factory.GetFactoryRevenueTime() < _minTimeForAnimationProgress && _factory.GetFactoryManager())
        {
            _progressAnimation.gameObject.SetActive(true);
            _animatingProgressBar = true;
        }
    }

    private void UpdateLevelUpButton() {
        // The button and chat change only on a transition between affordable and unaffordable, so
        // repeated MoneyChanged chats do not resend the same state.
        if (_factory.GetFactoryLevelUpPrice(levelUpAmount) > _gameManager.GetCurrentCityMoney()) {
            if (_levelupButton.interactable) {
                _levelupButton.interactable = false;
                SendLevelUpStatusChat();
            }
        }
        else {
            if (!_levelupButton.interactable) {
                _levelupButton.interactable = true;
                SendLevelUpStatusChat();
            }
        }
    }

    private void SendLevelUpStatusChat() {
        // Affordability is read back from the button, so the button state must be set before this
        // call.
        _levelUpAffordChatArg.boolValue = _levelupButton.interactable;
        ChatRoom.Chat(_levelUpAffordChatArg);
    }

    

    private IEnumerator Alert() {
        _actionButton.GetComponent<Image>().color = Color.red;
        yield return new WaitForSeconds(0.1f);
        _actionButton.GetComponent<Image>().color = Color.white;
    }

    /// <summary>
    /// Saving to disk, or starting a city load, unregisters this view from every channel. After
    /// that it receives no chats.
    /// </summary>
    private void SaveGame(bool saveInDisk) {
        if (saveInDisk) {
            ChatRoom.UnRegisterFromAllChannels(this);
        }
    }

    private void OnLevelUpPanelChanged() {

        // Ignores the request while a switch is running. isAnimating is cleared only by
        // SwithLevelUpFinished.
        if (isAnimating) {
            return;
        }
        else {
            // The animator bool is not set while the state "SwitchFromLevelUpPanel" is playing.
            // The bool targets the opposite of the current panel.
            if (!_animator.GetCurrentAnimatorStateInfo(0).IsName("SwitchFromLevelUpPanel")) {
                _animator.SetBool("SwitchToLevelUp", !_levelUpOBJ.activeSelf);
            }
            UpdateFactorylevelUpPriceLabel();
            isAnimating = true;
        }

    }

    private void SwithLevelUpFinished() {
        isAnimating = false;
    }

    private void OnSwitchLevelUp() {
        // This swaps the building view and the level-up view. wasLevelUpShown is the level-up state
        // before the swap.
        var wasLevelUpShown = _levelUpOBJ.activeSelf;
        _levelUpOBJ.SetActive(!wasLevelUpShown);
        _buildingOBJ.SetActive(wasLevelUpShown);
        // The level-up section is told about the switch, and the price and button refreshed, only
        // when TutorialManager allows saving.
        if (TutorialManager.instance.CanSave()) {
            GUIManager.instance._levelUpSection.LevelUpSwitched(!wasLevelUpShown);
            UpdateFactorylevelUpPriceLabel();
            UpdateLevelUpButton();
        }
        if (!wasLevelUpShown) {
            UpdateFactorylevelLabel();
            UpdateFactorylevelUpPriceLabel();
        }
    }

    private void LevelUpClicked() {
        // The level-up itself runs on the factory. Everything below is visual and sound feedback.
        _factory.LevelUpCommand(levelUpAmount);
        Vector3 punch = new Vector3();
        punch.x = UnityEngine.Random.Range(0.1f, 1f);
        punch.y = UnityEngine.Random.Range(0.1f, 1f);
        // Only one punch at a time. LevelUpPunchCompleted clears the flag when the punch finishes.
        if (!isPunchingForLevelUp)
        {
            isPunchingForLevelUp = true;
            iTween.PunchScale(_levelUpOBJ, iTween.Hash("amount", punch, "time", 0.25f, "oncomplete", "LevelUpPunchCompleted", "oncompletetarget", gameObject));
        }
        // Feedback scales with the amount: 100 or more is big, 10 to 99 is medium, and anything
        // lower is small at the price label. An amount of 25 gives medium.
        if (levelUpAmount >= 100){
            ParticleManager.instance.PlayParticle(ParticleManager.Type.MoneyFall_Big, _gochaBar.transform);
            SoundManager.instance.PlaySoundEffect(SoundEffectType.LevelUpX100);
        }
        else if (levelUpAmount >= 10){
            ParticleManager.instance.PlayParticle(ParticleManager.Type.MoneyFall_Medium, _gochaBar.transform);
            SoundManager.instance.PlaySoundEffect(SoundEffectType.LevelUpX10);
        }
        else{
            ParticleManager.instance.PlayParticle(ParticleManager.Type.MoneyFall_Small, _levelUpPriceLabel.transform);
            SoundManager.instance.PlaySoundEffect(SoundEffectType.LevelUpX1);
        }
    }

    private void LevelUpPunchCompleted()
    {
        isPunchingForLevelUp = false;
    }

    private void ActionButtonClicked() {

        // The punch and sound happen only if the factory reports that work started.
        bool startedWork = _factory.GetToWork();
        float  amount = 0.3f ;
        if (startedWork) {
            iTween.PunchScale(_buildingOBJ, new Vector3(amount, amount ,amount), 0.3f);
            SoundManager.instance.PlaySoundEffect(SoundEffectType.FactoryClicked);
        }

    }



    private void CheckBalabaran(bool needBalabaran) {
        moneyNeedBalabaran = needBalabaran;
    }

    private void OnBoostLoaded(int time, string factoryName) {
        // Boost chats are broadcast to every view; others ignore them.
        if (_factory.GetName() != factoryName)
        {
            return;
        }
        _boostRequirementEffect.boostTimer.OnBoostLoaded(time);
        _boostRequirementEffect.boostParticleOnFactorySign.Play();

        // The action button pulses in a looping ping-pong tween named "FactoryBoost".
        iTween.ScaleTo(_actionButton.gameObject, iTween.Hash(
                "name", "FactoryBoost",
                "time", 0.18f, 
                "scale", new Vector3(1.017f,1.017f,1.017f),
                "looptype", iTween.LoopType.pingPong,
                "easetype", iTween.EaseType.easeOutQuad
        ));

        ChangeSliderColor(true);
        hasBoostEffect = true;
    }

    public void OnEndBoostTimer()
    {
        // Guards against running twice, since both ResetView and the boost timer's end action can
        // call this.
        if (!hasBoostEffect)
            return;
        ChangeSliderColor(false); 
        _boostRequirementEffect.boostParticleOnFactorySign.Stop();
        _boostRequirementEffect.boostTimer.Reset();
        iTween.Stop(_buildingOBJ);
        // Scales the action button back to 1 over 0.05 s.
        iTween.ScaleTo(_actionButton.gameObject, iTween.Hash(
                "time", 0.05f,
                "scale", new Vector3(1, 1 ,1),
                "easetype", iTween.EaseType.easeInQuad
        ));
        hasBoostEffect = false;
    }

    private void ChangeSliderColor(bool isBoost)
    {
        // Tints the normal fill, the animation image and each cached child image with the boost or
        // normal colors from GUIManager.
        if (isBoost){
            _normalSliderImage.color = GUIManager.instance._sliderBoost;
            _animationSliderImage.color = GUIManager.instance._sliderBoost;
            foreach (var flesh in _animatedFleshsInSlider)
            {
                flesh.color = GUIManager.instance._sliderFleshsBoost;
            }
        }else{
            _normalSliderImage.color = GUIManager.instance._sliderNormal;
            _animationSliderImage.color = GUIManager.instance._sliderNormal;
            foreach (var flesh in _animatedFleshsInSlider)
            {
                flesh.color = GUIManager.instance._sliderFleshsNormal;
            }
        }
    }


    /// <summary>
    /// Registers for 16 chat types. It is called from SetInfo, and after SaveGame unregisters,
    /// chats stop until it is called again.
    /// </summary>
    public override void RegisterInChatRoom() {
        base.RegisterInChatRoom();
        ChatRoom.Register(this, ChatType.SaveGame);
        ChatRoom.Register(this, ChatType.ResetCity);
        ChatRoom.Register(this, ChatType.LevelUpMode);
        ChatRoom.Register(this, ChatType.MoneyChanged);
        ChatRoom.Register(this, ChatType.FactoryLevelUp);
        ChatRoom.Register(this, ChatType.StartToLoadCity);
        ChatRoom.Register(this, ChatType.BoostListChanged);
        ChatRoom.Register(this, ChatType.FactoryDataChanged);
        ChatRoom.Register(this, ChatType.FactoryTimeChanged);
        ChatRoom.Register(this, ChatType.MoneyNeedBalabaran);
        ChatRoom.Register(this, ChatType.FactoryStartWorking);
        ChatRoom.Register(this, ChatType.LevelUpAmountChanged);
        ChatRoom.Register(this, ChatType.AllFactoriesUpgraded);
        ChatRoom.Register(this, ChatType.BoostLoadedInFactory);
        ChatRoom.Register(this, ChatType.SingleFactoryUpgraded);
        ChatRoom.Register(this, ChatType.BoostInFactoryFinished);
    }

    public override void ReceivedChat(ChatEventArgs receivedArgs) {

        base.ReceivedChat(receivedArgs);

        switch (receivedArgs.chatType) {
            case ChatType.FactoryStartWorking:
                // Events that name a factory in stringValue[0] are applied only when that name
                // matches this factory.
                if (receivedArgs.stringValue[0].Equals(_factory.GetName())){
                    AnimateProgressBarWithDuration(receivedArgs.doubleValue);
                }
                break;
            case ChatType.MoneyChanged:
                UpdateLevelUpButton();
                break;
            case ChatType.FactoryTimeChanged:
                FactoryTimeChanged();
                break;
            case ChatType.FactoryLevelUp:
                if (receivedArgs.stringValue[0].Equals(_factory.GetName())) {
                    UpdateView();
                }
                break;
            // An upgrade for all factories needs no name check.
            case ChatType.AllFactoriesUpgraded:
                UpdateRevenueLabel();
                UpdateFactoryRevenueTimeLabel();
                break;
            case ChatType.SingleFactoryUpgraded:
                if (receivedArgs.stringValue[0].Equals(_factory.GetName()))
                {
                    UpdateRevenueLabel();
                    UpdateFactoryRevenueTimeLabel();
                }
                break;
            case ChatType.SaveGame:
                SaveGame(receivedArgs.boolValue);
                break;
            case ChatType.LevelUpMode:
                OnLevelUpPanelChanged();
                break;
            case ChatType.StartToLoadCity:
                SaveGame(true);
                break;
            case ChatType.ResetCity:
                ResetView();
                break;
            case ChatType.BoostListChanged:
                // Applied if the boost targets this factory or all factories.
                if (receivedArgs.boostValue.GetTargetName().Equals(_factory.GetName()) || receivedArgs.boostValue.isForAll) {
                    UpdateRevenueLabel();
                    UpdateFactoryRevenueTimeLabel();
                }
                break;
            case ChatType.FactoryDataChanged:
                UpdateView();
                break;
            case ChatType.LevelUpAmountChanged:
                // A new amount changes the text, the price and whether the price is affordable.
                levelUpAmount = receivedArgs.intValue;
                UpdateLevelUpAmountText();
                UpdateFactorylevelUpPriceLabel();
                UpdateLevelUpButton();
                break;
            case ChatType.MoneyNeedBalabaran:
                CheckBalabaran(receivedArgs.boolValue);
                break;
            case ChatType.BoostLoadedInFactory:
                OnBoostLoaded(receivedArgs.intValue, receivedArgs.stringValue[0]);
                break;
            case ChatType.BoostInFactoryFinished:
                if (receivedArgs.stringValue[0] == _factory.GetName())
                {
                    OnEndBoostTimer();
                }
                break;
        }
    }


}
