/*
 * Shows the reset screen. Each time it is enabled, it animates two sliders and counters that
 * compare the city's current and potential population, then reveals a text about the reset's
 * effect and slides in the reset button. The chain runs through iTween callbacks: the residential
 * slider tween ends in PunchThePopulationValues, whose punch ends in OnChartAnimCompleted, whose
 * text scale ends in OnResetInfoAnimDone. Every tween carries the name resetView, so Close can
 * stop the chain at any step. The reset button checks the population before it closes this screen
 * and opens the confirmation panel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ResetView : BaseWindow
{
    [SerializeField]
    Button resetButton;

    [SerializeField]
    ResetConfirmationView confirmationPanel;

    [SerializeField]
    Slider residentalPopSlider;

    [SerializeField]
    Slider potentialPopSlider;

    [SerializeField]
    MoneyView residentalPopulation;

    [SerializeField]
    MoneyView potentialPopulation;

    [SerializeField]
    TextLocalization resetViewInformation;

    [SerializeField]
    Transform startPoint_ResetBtn;

    [SerializeField]
    Transform endPoint_ResetBtn;

    GameManager _gameManager;
    [SerializeField]
    float chartsAnimationTime = 1.5f;

    void Start(){
        // Sets up the reset result view here so it is registered for reset messages before any
        // reset can be confirmed.
        _gameManager = GameManager.instance;
        GUIManager.instance._resetResultView.Init();
        
        resetButton.onClick.AddListener(() =>
        {
            // A reset needs potential population. With none, or with no current population and
            // less than 50 potential (for example 0 and 30), an alert opens instead of the
            // confirmation.
            if (_gameManager.GetCurrentCityPotentialPopulation() > 0)
            {
                if (_gameManager.GetCurrentCityPopulation() == 0d 
                    && _gameManager.GetCurrentCityPotentialPopulation() < 50d)
                {
                    GUIManager.instance._alertView.Open("NotEnoughImigrant");
                    return;
                }   
                
                // This screen closes before ResetButtonClicked is announced and the confirmation
                // panel opens.
                Close();
                ChatRoom.Chat(new ChatEventArgs(ChatType.ResetButtonClicked));
                confirmationPanel.Open();
            }else
                GUIManager.instance._alertView.Open("NoImigrant");
            
        });
    }

    void StartCharts(){
        double currentPop = _gameManager.GetCurrentCityPopulation();
        double potentialPop = _gameManager.GetCurrentCityPotentialPopulation();

        // Sliders run from 0 to 100: the larger population fills its slider and the smaller gets
        // its share, but a nonzero share under 5% is raised to 5. Current 1000 and potential 20
        // give 100 and 5; potential 300 gives 100 and 30.
        float resSliderVal = 0;
        float potenSliderVal = 0;
        float maxValue = 100f;
        float popRatioMax = .05f;

        potentialPopSlider.maxValue = maxValue;
        residentalPopSlider.maxValue = maxValue;
        
        potentialPopulation.gameObject.transform.localScale = Vector3.one;
        residentalPopulation.gameObject.transform.localScale = Vector3.one;

        if (currentPop > potentialPop)
        {
            resSliderVal = maxValue;
            if(potentialPop < currentPop * popRatioMax && potentialPop != 0)
            {
                potenSliderVal = popRatioMax * 100f;
            }else
                potenSliderVal = (float)(maxValue * potentialPop / currentPop);

        }
        else {
            // Equal populations land here, so both sliders reach 100.
            potenSliderVal = maxValue;

            if (currentPop < potentialPop * popRatioMax && currentPop != 0)
                resSliderVal = popRatioMax * 100f;
            else 
            resSliderVal = (float)(maxValue * currentPop / potentialPop);
        }

        if (currentPop > 0 || potentialPop > 0)
            SoundManager.instance.PlaySoundEffect(SoundEffectType.ChartGrowing);

        potentialPopulation.SetValue(0);
        residentalPopulation.SetValue(0);
        // With both populations zero the sliders are not animated, and the chain goes straight to
        // the punch step.
        if (currentPop == 0 && potentialPop == 0)
            PunchThePopulationValues();
        else
        {
            RunResidentalChartAnim(resSliderVal);
            RunPotentialChartAnim(potenSliderVal);
        }
    }

    void RunResidentalChartAnim(float resPopSliderVal)
    {

        // Only this tween has an oncomplete, so the punch step follows the residential slider; all
        // four tweens share chartsAnimationTime and end together.
        iTween.ValueTo(gameObject, iTween.Hash("name", "resetView", "from", 0, "to", resPopSliderVal, "time",
                           chartsAnimationTime, "easetype", iTween.EaseType.linear, "onupdate", "ResPopSliderUpdate", "oncomplete", "PunchThePopulationValues"));

        // The counters tween from zero to the real population, while the sliders tween to their 0
        // to 100 display values.
        iTween.ValueTo(gameObject, iTween.Hash("name", "resetView", "from", 0, "to", _gameManager.GetCurrentCityPopulation(), "time",
                           chartsAnimationTime, "easetype", iTween.EaseType.linear, "onupdate", "ResPopulationUpdate"));
    }

    void RunPotentialChartAnim(float potenPopSliderVal)
    {
        iTween.ValueTo(gameObject, iTween.Hash("name", "resetView", "from", 0, "to", potenPopSliderVal, "time",
                           chartsAnimationTime, "easetype", iTween.EaseType.linear, "onupdate", "PotentialPopSliderUpdate"));

        iTween.ValueTo(gameObject, iTween.Hash("name", "resetView", "from", 0, "to", _gameManager.GetCurrentCityPotentialPopulation(), "time",
                           chartsAnimationTime, "easetype", iTween.EaseType.linear, "onupdate", "PotentialPopulationUpdate"));
    }

    void ResPopulationUpdate(float resPopValue)
    {
        residentalPopulation.SetValue(resPopValue);
    }    

    void PotentialPopulationUpdate(float potenPopValue)
    {
        potentialPopulation.SetValue(potenPopValue);
    }

    void ResPopSliderUpdate(float value){
        residentalPopSlider.value = value;
    }

    void PotentialPopSliderUpdate(float value){
        potentialPopSlider.value = value;
    }

    void OnChartAnimCompleted(){
        double effectNumber;
        // The benefit is for the potential population against the sum of current and potential
        // population, printed with two decimals.
        effectNumber = FormulaManager.NewPopulationBenefit(_gameManager.GetCurrentCityPotentialPopulation(),
                                                           _gameManager.GetCurrentCityPopulation() + _gameManager.GetCurrentCityPotentialPopulation());
        // Without potential population, the zero variant of the text shows only the current effect
        // percentage.
        if(_gameManager.GetCurrentCityPotentialPopulation() > 0)
        resetViewInformation.SetText(true, "ResetViewInformation", string.Format(" {0}% ", _gameManager.GetCurrentCityPopulationEffect()),
                                     string.Format(" {0:0.00} ", effectNumber));
        else
            resetViewInformation.SetText(true, "ResetViewInformationOnZero", string.Format(" {0}% ", _gameManager.GetCurrentCityPopulationEffect()));                          
        
        resetViewInformation.gameObject.SetActive(true);
        resetViewInformation.transform.localScale = Vector3.zero;
        iTween.ScaleTo(resetViewInformation.gameObject, iTween.Hash("name", "resetView", "scale", Vector3.one, "time", .75f, 
                           "easetype", iTween.EaseType.easeOutElastic, "oncomplete", "OnResetInfoAnimDone", "oncompletetarget", gameObject));
    }

    void PunchThePopulationValues(){
        // Only the residential punch carries the chain on; the potential punch runs alongside it.
        iTween.PunchScale(residentalPopulation.gameObject, iTween.Hash("name", "resetView", "amount", Vector3.one / 2, "time", .5f, 
                              "oncomplete", "OnChartAnimCompleted", "oncompletetarget", gameObject));
        iTween.PunchScale(potentialPopulation.gameObject, iTween.Hash("name", "resetView", "amount", Vector3.one / 2, "time", .5f));
    }

    void OnResetInfoAnimDone(){
        resetButton.gameObject.SetActive(true);
        resetButton.transform.position = startPoint_ResetBtn.position;
        iTween.MoveTo(resetButton.gameObject, iTween.Hash("name", "resetView", "position", endPoint_ResetBtn.position, "time", .6f,
                          "easetype", iTween.EaseType.easeInOutBack));
    }

    void OnEnable(){
        // On first activation OnEnable runs before Start, so the manager is fetched here too
        // before StartCharts uses it.
        if (_gameManager == null)
            _gameManager = GameManager.instance;
        StartCharts();

        ChatRoom.Register(this, ChatType.OneSecTick);
    }

    void OnDisable(){
        ChatRoom.UnRegister(this, ChatType.OneSecTick);
    }

    void Tick(){
    }

    public override void Open(){
        base.Open();
        ChatRoom.Chat(new ChatEventArgs(ChatType.ResetViewOpened));
        GUIManager.instance._headerView.SetHeader("ResetViewHeader");
        SendOpenEvent();
    }

    public override void Close()
    {
        resetButton.gameObject.SetActive(false);
        resetViewInformation.gameObject.SetActive(false);
        GUIManager.instance._headerView.CloseHeader();
        potentialPopSlider.value = 0f;
        residentalPopSlider.value = 0f;
        // Stopping by the shared name, with true to include child objects, cancels any unfinished
        // step, so a later OnEnable starts a fresh chain; the sliders are zeroed for the same
        // reason.
        iTween.StopByName(gameObject, "resetView", true);
        base.Close();
    }

    public override void ReceivedChat(ChatEventArgs receivedArgs)
    {
        base.ReceivedChat(receivedArgs);
        if(receivedArgs.chatType == ChatType.OneSecTick){
            Tick();
        }
    }
}
