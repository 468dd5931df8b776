/*
 * Runs a generator tutorial: tapped dialog lines, an arrow over the casino, an arrow over the
 * generator that waits for a ShemshGenClicked chat, then a closing dialog that unlocks the
 * buttons. Begin resets the step and calls Running, and every click delegate and chat re-enters
 * Running, which acts only on the current step. When a waiting step's condition holds, it calls
 * ChangeStep and then Running again, so the next _Init case runs in the same call. Each dialog
 * step sets shouldWait and schedules WaitForStepEnd after defaultTimeBetweenSteps, and a tap is
 * acted on only while shouldWait is false.
 */
using UnityEngine;
using UnityEngine.UI;
using GameAnalyticsSDK;

/// <summary>
/// Tutorial that points at the casino, then at the generator building, and waits for the generator
/// to be clicked through a ShemshGenClicked chat.
/// </summary>
public class TutStateShemshGenerator : TutorialState
{
    /// <summary>
    /// Selects the case Running executes. It is changed through ChangeStep everywhere except Begin.
    /// </summary>
    private Steps step;

    [Header("Flesh Position")]
    [SerializeField]
    private Transform posForPointingToShemshGen;
    [SerializeField]
    private Transform posForPointingToCasino;

    [Header("Necessary Objects")]
    [SerializeField]
    private Button mine;
    [SerializeField]
    private GameObject shemshGeneratorCenter;
    [SerializeField]
    private Transform casinoCenter;
    [SerializeField]
    private GameObject casinoBuilding;

    [SerializeField]
    private Button casinoButton;
    [SerializeField]
    private Button menuButton;
    [SerializeField]
    private GameObject blackPanel;
    [SerializeField]
    private Button cinemaButton;
    [SerializeField]
    private Button levelupButton;
    [SerializeField]
    private ScrollRect floorsRect;

    [SerializeField]
    private Button leaderboard;

    protected override string saveKey { get { return "Tutorial_ShemshGenerator"; } }

    /// <summary>
    /// Returns false without changing step when base.Begin refuses. Otherwise it always restarts at
    /// DialogIntro_Init, whatever _currentStep held before.
    /// </summary>
    public override bool Begin()
    {
        bool result = base.Begin();
        if (!result) return false;

        // Set directly, so _currentStep keeps its previous value until DialogIntro_Init calls
        // ChangeStep during this same Running call.
        step = Steps.DialogIntro_Init;
        Running();
        return true;
    }
    protected override void Running()
    {
        base.Running();
        switch (step)
        {
            #region DialogIntro
            case Steps.DialogIntro_Init:
                // BuildSignClicked is called before CloseAllOpenWindows, so any window it opens is
                // closed again before the dialog shows.
                GUIManager.instance.BuildSignClicked();
                GUIManager.instance.CloseAllOpenWindows();

                clickablePanel.gameObject.SetActive(true);
                // The listener added here stays through every later tap-driven step and is removed
                // only in DialogShemshGenClick_Waiting. A second Begin before that point would
                // stack another delegate, and each tap would then call Running twice.
                clickablePanel.onClick.AddListener(
                    delegate ()
                    {
                        clickablePanelClicked = true;
                        Running();
                    }
                );
                // These seven buttons are re-enabled together in DialogShemshGenClick_Waiting, so
                // adding a lock here needs a matching unlock there.
                shopButton.interactable = false;
                boostButton.interactable = false;
                menuButton.interactable = false;
                cinemaButton.interactable = false;
                levelupButton.interactable = false;
                leaderboard.interactable = false;
                casinoButton.interactable = false;

                tutorialFrameView.Appear();
                tutorialFrameView.SetInfo("Tut_ShemshGenerator_DialogIntro");
                blackPanel.SetActive(true);
                shouldWait = true;
                Invoke("WaitForStepEnd", defaultTimeBetweenSteps);
                ChangeStep(Steps.DialogIntro_Waiting);
                break;
            case Steps.DialogIntro_Waiting:
                if (clickablePanelClicked && !shouldWait)
                {
                    clickablePanelClicked = false;
                    ChangeStep(Steps.DialogCasinoFlesh_Init);
                    Running();
                }
                break;
            #endregion


            #region DialogCasinoFlesh
            // Nothing here calls SetInfo, so the intro text stays in the frame while the arrow
            // shows the casino. The clickable panel also stays active, so the next tap after the
            // delay advances the step.
            case Steps.DialogCasinoFlesh_Init:
                // Scrolls the floors list to the top (1 is top for verticalNormalizedPosition) so
                // the casino the arrow points at is on screen.
                floorsRect.verticalNormalizedPosition = 1;
                flesh.gameObject.SetActive(true);
                flesh.transform.SetParent(casinoBuilding.transform.parent);
                flesh.transform.position = posForPointingToCasino.position;
                // The arrow targets casinoCenter but is parented under casinoBuilding's parent, so
                // both must share a hierarchy the arrow can track.
                flesh.GetComponent<TutorialFlesh>().SetTarget(casinoCenter.transform);
                shouldWait = true;
                Invoke("WaitForStepEnd", defaultTimeBetweenSteps);
                ChangeStep(Steps.DialogCasinoFlesh_Waiting);
                break;
            case Steps.DialogCasinoFlesh_Waiting:
                if (clickablePanelClicked && !shouldWait)
                {
                    // Only the arrow is hidden. The frame and black panel stay up, and the next
                    // step replaces the text.
                    flesh.gameObject.SetActive(false);
                    clickablePanelClicked = false;
                    ChangeStep(Steps.DialogShowShemshGen_Init);
                    Running();
                }
                break;
            #endregion


            #region DialogShowShemshGen
            case Steps.DialogShowShemshGen_Init:
                tutorialFrameView.SetInfo("Tut_ShemshGenerator_ShowShemshGen");
                shouldWait = true;
                Invoke("WaitForStepEnd", defaultTimeBetweenSteps);
                ChangeStep(Steps.DialogShowShemshGen_Waiting);
                break;
            case Steps.DialogShowShemshGen_Waiting:
                if (clickablePanelClicked && !shouldWait)
                {
                    clickablePanelClicked = false;
                    ChangeStep(Steps.ShowShemshGen_Init);
                    Running();
                }
                break;
            #endregion


            #region ShowShemshGen
            case Steps.ShowShemshGen_Init:
                // The overlay and click catcher are hidden so that the generator building itself
                // can receive the tap. Its click chat is the only way forward.
                blackPanel.SetActive(false);
                clickablePanel.gameObject.SetActive(false);
                tutorialFrameView.Disappear();
                // This stays locked while pointing even though the other buttons are already
                // disabled since DialogIntro.
                levelupButton.interactable = false;
                flesh.gameObject.SetActive(true);
                flesh.transform.SetParent(shemshGeneratorCenter.transform.parent);
                flesh.transform.position = posForPointingToShemshGen.position;
                flesh.GetComponent<TutorialFlesh>().SetTarget(shemshGeneratorCenter.transform);
                // This registration covers only this wait and is undone in ShowShemshGen_Waiting.
                // Because of that, generator clicks outside this step never set shemshGenClicked.
                ChatRoom.Register(this, ChatType.ShemshGenClicked);
                ChangeStep(Steps.ShowShemshGen_Waiting);
                break;
            case Steps.ShowShemshGen_Waiting:
                // This runs only on a later Running call, in practice from ReceivedChat, because
                // the _Init case above does not call Running after ChangeStep.
                if (shemshGenClicked)
                {
                    flesh.gameObject.SetActive(false);
                    ChatRoom.UnRegister(this, ChatType.ShemshGenClicked);
                    ChangeStep(Steps.DialogShemshGenClick_Init);
                    Running();
                }
                break;
            #endregion


            #region DialogShemshGenClick
            case Steps.DialogShemshGenClick_Init:
                // The panel comes back for the closing dialog. Its original listener is still
                // attached, so no new one is added.
                clickablePanel.gameObject.SetActive(true);
                tutorialFrameView.Appear();
                tutorialFrameView.SetInfo("Tut_ShemshGenerator_Clicking");
                shouldWait = true;
                Invoke("WaitForStepEnd", defaultTimeBetweenSteps);
                ChangeStep(Steps.DialogShemshGenClick_Waiting);
                break;
            case Steps.DialogShemshGenClick_Waiting:
                if (clickablePanelClicked && !shouldWait)
                {
                    clickablePanelClicked = false;
                    // The clickable-panel listener from DialogIntro is dropped here, so it does
                    // not fire for later tutorials that reuse clickablePanel.
                    clickablePanel.onClick.RemoveAllListeners();
                    clickablePanel.gameObject.SetActive(false);
                    flesh.gameObject.SetActive(false);
                    tutorialFrameView.Disappear();
                    menuButton.interactable = true;
                    shopButton.interactable = true;
                    boostButton.interactable = true;
                    leaderboard.interactable = true;
                    cinemaButton.interactable = true;
                    levelupButton.interactable = true;
                    casinoButton.interactable = true;

                    ChangeStep(Steps.Finished);
                    Running();
                }
                break;
            #endregion

            // _isFinished is set on every path through this case. The analytics event and
            // EndTutorial are skipped when isBeginning is false.
            case Steps.Finished:
                _isFinished = true;
                if (isBeginning)
                {
                    GameAnalytics.NewDesignEvent("TutShemshGenerator Finished");
                    EndTutorial();
                }
                break;
        }
    }
    /// <summary>
    /// Written only by ReceivedChat and read only in ShowShemshGen_Waiting.
    /// </summary>
    bool shemshGenClicked;
    public override void ReceivedChat(ChatEventArgs receivedArgs)
    {
        base.ReceivedChat(receivedArgs);

        // Any other chat type reaches only base.ReceivedChat and does not re-enter Running.
        if (receivedArgs.chatType == ChatType.ShemshGenClicked)
        {
            shemshGenClicked = true;
            Running();
        }
    }

    /// <summary>
    /// Marks the tutorial done without running Finished, so no analytics event is sent and
    /// EndTutorial is not called, and any locked buttons stay as they are.
    /// </summary>
    internal void FinishIt()
    {
        _isFinished = true;
    }

    /// <summary>
    /// Keeps _currentStep equal to the enum ordinal. For example, ShowShemshGen_Waiting stores 7
    /// and Finished stores 10.
    /// </summary>
    private void ChangeStep(Steps newStep)
    {
        step = newStep;
        _currentStep = (int)step;
    }

    /// <summary>
    /// The declaration order is the play order, so _currentStep grows as the tutorial advances.
    /// Reordering the members changes the values stored through ChangeStep.
    /// </summary>
    private enum Steps
    {
        DialogIntro_Init, DialogIntro_Waiting,
        DialogCasinoFlesh_Init, DialogCasinoFlesh_Waiting,
        DialogShowShemshGen_Init, DialogShowShemshGen_Waiting,
        ShowShemshGen_Init, ShowShemshGen_Waiting,
        DialogShemshGenClick_Init, DialogShemshGenClick_Waiting,
        Finished
    }
}
