/*
 * Plays the result sequence after a city reset. A reset chat message starts a chain of steps: the
 * panel slides in, the population benefit appears, newly unlocked factories may be shown one at a
 * time, then the balloons burst and the panel drops away. Each step is started by an Invoke delay,
 * an iTween oncomplete message or a click on the shared _clickablePanel, whose listeners are added
 * and removed as the chain moves on. The close, menu and shop buttons stay locked until the last
 * step restores them, announces ResetEffectFinished and closes the window. Close then resets every
 * element for the next run.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ResetResultView : BaseWindow
{
    #region INSPECTOR VARS
    [SerializeField]
    TextLocalization _title;

    [SerializeField]
    MoneyView _efficencyResultLabel;

    [SerializeField]
    TextLocalization _effectInformation;

    [SerializeField]
    GameObject _mainPanel;

    [SerializeField]
    Transform _startPoint;

    [SerializeField]
    Transform _endPoint;

    [SerializeField]
    float _timeOfPanelAnimation;

    [SerializeField]
    iTween.EaseType _easeType;

    [SerializeField]
    Image _unlockedFactoryImage;

    [SerializeField]
    TextLocalization _unlockedFactoryInfo;

    [SerializeField]
    Button _clickablePanel;

    [SerializeField]
    GameObject[] _balloons;

    [SerializeField]
    GameObject[] _damagedBalloons;

    [SerializeField]
    GameObject _boomLeft, _boomRight;

    [SerializeField]
    Button _menu;

    [SerializeField]
    Button _shop;
    #endregion

    /// <summary>
    /// Copy of the reset's unlocked factories, or null when there were none; null, like a Shemsh
    /// reset, skips the factory step.
    /// </summary>
    Factory[] unlockedFactories;
    private readonly float _punchDuration = 1f;
    bool _isWithShemsh;
    double _population;
    /// <summary>
    /// Index of the next factory to show; SetUnlockedFactoryImage advances it after each display.
    /// </summary>
    int _unlockedFactoryPointer;
    /// <summary>
    /// State of the close button before the sequence locked it, restored exactly as it was when the
    /// panel has fallen.
    /// </summary>
    bool isInteractableAlready;

    /// <summary>
    /// Must run before any reset so the view hears both reset chat types; ResetView's Start calls
    /// it through GUIManager.
    /// </summary>
    public void Init(){
        ChatRoom.Register(this, ChatType.ResetCity);
        ChatRoom.Register(this, ChatType.ResetCityWithShemsh);
        Initialize();
    }

    /// <summary>
    /// Hides the benefit, factory and burst elements and brings back the intact balloons, so the
    /// next reset starts from the first look.
    /// </summary>
    public override void Close(){
        base.Close();
        _effectInformation.gameObject.SetActive(false);
        _unlockedFactoryInfo.gameObject.SetActive(false);
        _efficencyResultLabel.gameObject.SetActive(false);
        _unlockedFactoryImage.gameObject.SetActive(false);
        _boomLeft.SetActive(false);
        _boomRight.SetActive(false);
        ChangeBalloonsToDamaged(false);
    }

    void CityReseted(double population, List<Factory> unlockedFactoriesList, bool isWithShemsh)
    {
        _population = population;
        _isWithShemsh = isWithShemsh;
        // An empty list leaves null, which OnBenefitValueAnimDone treats as no factories to show.
        if(unlockedFactoriesList.Count > 0){
            unlockedFactories = new Factory[unlockedFactoriesList.Count];
            for(int i = 0; i < unlockedFactoriesList.Count; i++)
                unlockedFactories[i] = unlockedFactoriesList[i];
        }else
            unlockedFactories = null;
        
        // The panel appears 1.3 seconds after the reset message; Invoke finds the method by its
        // name string, so renaming StartMainPanelAnimation breaks this call.
        Invoke("StartMainPanelAnimation", 1.3f);
    }

    void StartMainPanelAnimation(){
        Open();

        isInteractableAlready = GUIManager.instance._closeButton.interactable;
        GUIManager.instance._closeButton.interactable = false;
        _menu.interactable = false;
        _shop.interactable = false;

        _title.gameObject.SetActive(true);

        SoundManager.instance.PlaySoundEffect(SoundEffectType.ResetDoneDialog);

        // Snaps the panel to the start point so every run slides the same path;
        // OnMainPanelMovedCompleted runs on this object when it arrives.
        _mainPanel.transform.position = _startPoint.position;
        iTween.MoveTo(_mainPanel, iTween.Hash("position", _endPoint.position, "time", _timeOfPanelAnimation, 
                      "easetype", _easeType, "oncomplete", "OnMainPanelMovedCompleted", "oncompletetarget", gameObject));
    }

    void OnMainPanelMovedCompleted(){
        Invoke("StartBenefitInfoAnim", 1f);
    }

    void StartBenefitInfoAnim(){
        _title.gameObject.SetActive(false);
        _effectInformation.gameObject.SetActive(true);
        _effectInformation.transform.localScale = new Vector3(0, 0, 0);
        iTween.ScaleTo(_effectInformation.gameObject, iTween.Hash("delay", .3f, "scale", Vector3.one, "time", .75f,
                           "easetype", iTween.EaseType.easeOutElastic, "oncomplete", "OnBenefitInfoAnimDone", "oncompletetarget", gameObject));
    }

    void OnBenefitInfoAnimDone(){
        StartBenefitValueAnim();
    }
        
    void StartBenefitValueAnim(){
        _efficencyResultLabel.gameObject.SetActive(true);
        UpdateEfficencyResultLabel(_population);
        iTween.PunchScale(_efficencyResultLabel.gameObject, iTween.Hash("amount", Vector3.one, "time", _punchDuration,
                              "oncomplete", "OnBenefitValueAnimDone", "oncompletetarget", gameObject));
    }

    void OnBenefitValueAnimDone(){
        
        // With no unlocked factories, or on a Shemsh reset, the next click goes straight to the
        // balloon burst; otherwise it starts the factory reveal.
        if (unlockedFactories == null || _isWithShemsh)
        {
            ReadyToFall();
        }
        else
        {
            _clickablePanel.gameObject.SetActive(true);
            _clickablePanel.onClick.AddListener(() =>
            {
                // The listener removes itself first, so a second tap cannot start the reveal
                // twice; the reveal's own listener is added later by ShowUnlockedFactories.
                _clickablePanel.onClick.RemoveAllListeners();
                ShowUnlockedFactoryInfo();
                _clickablePanel.gameObject.SetActive(false);
            });
        }
    }

    void ShowUnlockedFactoryInfo(){
        string unlockedFactorySentenceKey = string.Empty;
        // Picks the plural sentence key when more than one factory was unlocked.
        if(unlockedFactories.Length > 1)
            unlockedFactorySentenceKey = "ResetResultUnlockedFactories";
        else
            unlockedFactorySentenceKey = "ResetResultUnlockedFactory";
        
        _effectInformation.gameObject.SetActive(false);
        _efficencyResultLabel.gameObject.SetActive(false);

        _unlockedFactoryInfo.gameObject.SetActive(true);

        _unlockedFactoryInfo.SetText(true, unlockedFactorySentenceKey);
        Invoke("ShowUnlockedFactories", 2f);
    }

    void ShowUnlockedFactories(){
        _unlockedFactoryInfo.gameObject.SetActive(false);
        _unlockedFactoryPointer = 0;
        _unlockedFactoryImage.gameObject.SetActive(true);
        _clickablePanel.gameObject.SetActive(true);
        _clickablePanel.onClick.AddListener(() => 
        {
            OnUnlockedFactoryClicked();
        });
        SetUnlockedFactoryImage(unlockedFactories[_unlockedFactoryPointer].GetName());
    }

    /// <summary>
    /// Shows one factory per click and bursts the balloons on the click after the last. With two
    /// factories, ShowUnlockedFactories shows index 0 and sets the pointer to 1. The first click
    /// shows index 1 and sets it to 2. The next click finds 2 &gt; 2 false and starts
    /// BoomAnimation.
    /// </summary>
    void OnUnlockedFactoryClicked(){
        if(unlockedFactories.Length > _unlockedFactoryPointer){
            SetUnlockedFactoryImage(unlockedFactories[_unlockedFactoryPointer].GetName());
        }else{
            _clickablePanel.onClick.RemoveAllListeners();
            _clickablePanel.gameObject.SetActive(false);
            BoomAnimation();
        }
    }

    void SetUnlockedFactoryImage(string factoryName){
        _unlockedFactoryImage.sprite = SpriteProvider.instance.GetFactoriesAvatarWithName(factoryName);
        // ScaleFrom runs from a mirrored X scale back to the current one, a half-second flip;
        // clicks stay blocked until UnlockedFactoryShown enables the panel again.
        iTween.ScaleFrom(_unlockedFactoryImage.gameObject, iTween.Hash("scale", new Vector3(-1f, 1f, 1f), "time", .5f,
                             "oncomplete", "UnlockedFactoryShown", "oncompletetarget", gameObject));
        _unlockedFactoryPointer++;
        _clickablePanel.interactable = false;
        SoundManager.instance.PlaySoundEffect(SoundEffectType.SpriteRotator);
    }

    void UnlockedFactoryShown(){
        _clickablePanel.interactable = true;
    }

    void ReadyToFall(){
        _clickablePanel.gameObject.SetActive(true);
        _clickablePanel.onClick.AddListener(() => 
        {
            BoomAnimation();
            _clickablePanel.onClick.RemoveAllListeners();
            _clickablePanel.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Both bursts grow from zero to 1.6 times their size; the right one starts 0.05 s later, and
    /// its completion starts the fall.
    /// </summary>
    void BoomAnimation(){
        _boomLeft.SetActive(true);
        _boomRight.SetActive(true);
        _boomLeft.transform.localScale = Vector3.zero;
        _boomRight.transform.localScale = Vector3.zero;

        float boomTargetSize = 1.6f, boomAnimationTime = .45f;
        iTween.ScaleTo(_boomLeft, iTween.Hash("scale", Vector3.one * boomTargetSize, "time", boomAnimationTime, 
                           "easetype", iTween.EaseType.easeOutElastic));
        iTween.ScaleTo(_boomRight, iTween.Hash("delay", .05f, "scale", Vector3.one * boomTargetSize, "time", boomAnimationTime,
                           "easetype", iTween.EaseType.easeOutElastic, "oncomplete", "StartFalling", "oncompletetarget", gameObject));
    
        ChangeBalloonsToDamaged(true);
    }

    /// <summary>
    /// Pairs each intact balloon with the damaged one at the same index, so _damagedBalloons needs
    /// at least as many entries as _balloons; the burst sound plays once per balloon.
    /// </summary>
    void ChangeBalloonsToDamaged(bool damaged){
        for(int i = 0; i < _balloons.Length; i++){
            _balloons[i].gameObject.SetActive(!damaged);
            _damagedBalloons[i].gameObject.SetActive(damaged);
            if(damaged){
                SoundManager.instance.PlaySoundEffect(SoundEffectType.BlowingBalloons);
            }
        }
    }

    void StartFalling() {
        iTween.ScaleTo(_boomLeft, iTween.Hash("scale", Vector3.zero, "time", .3f, "easetype", iTween.EaseType.easeOutCubic));
        iTween.ScaleTo(_boomRight, iTween.Hash("scale", Vector3.zero, "time", .3f, "easetype", iTween.EaseType.easeOutCubic));

        // The panel drops back in a third of the slide-in time.
        iTween.MoveTo(_mainPanel, iTween.Hash("position", _startPoint.position, "time", _timeOfPanelAnimation / 3f, 
                           "easetype", iTween.EaseType.easeInCubic, "oncomplete", "OnMainPanelFall", "oncompletetarget", gameObject));
    }

    void OnMainPanelFall(){
        ChatRoom.Chat(new ChatEventArgs(ChatType.ResetEffectFinished));
        GUIManager.instance._closeButton.interactable = isInteractableAlready;
        _menu.interactable = true;
        _shop.interactable = true;
        Close();
    }

    void UpdateEfficencyResultLabel(double population)
    {
        double effectNumber;
        // The benefit compares the reset's population with the city population read at this
        // moment.
        effectNumber = FormulaManager.NewPopulationBenefit(population, GameManager.instance.GetCurrentCityPopulation());
        _efficencyResultLabel.SetValue( effectNumber);
    }

    public override void ReceivedChat(ChatEventArgs receivedArgs)
    {
        base.ReceivedChat(receivedArgs);
        // A ResetCity message starts the sequence only when its boolValue is true;
        // ResetCityWithShemsh always starts it, marked as a Shemsh reset.
        if (receivedArgs.chatType == ChatType.ResetCity)
        {
            if (receivedArgs.boolValue)
                CityReseted(receivedArgs.doubleValue, receivedArgs.unlockedFactories, false);
        }else if (receivedArgs.chatType == ChatType.ResetCityWithShemsh)
        {
            CityReseted(receivedArgs.doubleValue, receivedArgs.unlockedFactories, true );
        }
    }
}
