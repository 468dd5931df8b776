/*
 * Runs a step-by-step tutorial for a city with zero population. It takes the player through the
 * main menu, the population view and its reset and confirm buttons, then unlocks the UI again.
 * Running is a switch over Steps: each _Initial case shows a dialog, or points the flesh pointer
 * at a button and registers for a ChatRoom message, then moves to its _Waiting case. That _Waiting
 * case moves to the next step and calls Running again once its flag is set. Clicks on the
 * clickable panel and ReceivedChat set those flags and call Running. Buttons disabled along the
 * way are re-enabled only in ShowConfirmResetBtn_Waiting, and the ticket section is restored there
 * only if DisableTicketSection recorded that it was on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameAnalyticsSDK;

public class TutStatePopulation : TutorialState
{
    /// <summary>
    /// Current position in the sequence; ChangeStep keeps it and the inherited integer _currentStep
    /// in sync, so it should only be changed through ChangeStep.
    /// </summary>
    private Steps step;

    /// <summary>
    /// Positions the flesh pointer is moved to, one for each button it points at; each is copied
    /// into flesh.transform.position right after the pointer is reparented.
    /// </summary>
    [Header("Flesh Position")]
    [SerializeField]
    private Transform posForPointingToMenuBtn;
    [SerializeField]
    private Transform posForPointingToPopulationBtn;
    [SerializeField]
    private Transform posForPointingToResetBtn;
    [SerializeField]
    private Transform posForPointingToConfirmResetBtn;

    /// <summary>
    /// Of the buttons here, only populationButton, acceptButton and confirmAcceptButton are never
    /// locked, so they stay usable while the pointer leads the player to them; every other button
    /// that is turned off is turned back on in ShowConfirmResetBtn_Waiting.
    /// </summary>
    [Header("Necessary Objects")]
    [SerializeField]
    private GameObject blackPanel;
    [SerializeField]
    private Button menuButton;
    [SerializeField]
    private Button closeButton;
    [SerializeField]
    private Button populationButton;
    [SerializeField]
    private Button gochaButton;
    [SerializeField]
    private Button rateButton;
    [SerializeField]
    private Button creditsButton;
    [SerializeField]
    private Button contactUsButton;
    [SerializeField]
    private Button contactUsAppStoreButton;
    [SerializeField]
    private Button telegramButton;
    [SerializeField]
    private Button instagramButton;
    [SerializeField]
    private Button userSectionButton;
    [SerializeField]
    private Button leagueButton;
    [SerializeField]
    private Button managerButton;
    [SerializeField]
    private Button upgradeButton;
    [SerializeField]
    private Button acceptButton;
    [SerializeField]
    private Button confirmAcceptButton;
    [SerializeField]
    private Button confirmRejectButton;
    [SerializeField]
    private Button confirmWithGold;
    [SerializeField]
    private Button leaaderBoard;
    [SerializeField]
    private Button ticketSection;
    [SerializeField]
    private Button shopButtonInBlind;

    /// <summary>
    /// Set only by DisableTicketSection and read at the end to decide whether the ticket section is
    /// re-enabled and its animation restarted, so a section that was never on is left untouched.
    /// </summary>
    private bool ticketWasEnable;

    protected override string saveKey { get { return "Tutorial_Population"; } }

    /// <summary>
    /// Starts from the first step only when base.Begin succeeds; on a false result step is not
    /// changed and nothing is shown.
    /// </summary>
    public override bool Begin()
    {
        bool result = base.Begin();
        if (!result) return false;

        step = Steps.DialogIntro01_Initial;
        Running();
        return true;
    }
    protected override void Running()
    {
        base.Running();
        switch (step)
        {
            #region DialogIntro01
            case Steps.DialogIntro01_Initial:
                // A city with any population skips straight to Finished before any panel is shown
                // or any button is locked, so nothing needs restoring on that path.
                if (GameManager.instance.GetCurrentCityPopulation() > 0)
                {
                    ChangeStep(Steps.Finished);
                    Running();
                }
                else
                {
                    clickablePanel.gameObject.SetActive(true);
                    // This one listener serves every dialog step of the tutorial: each click sets
                    // the flag and re-runs the current waiting step, and it stays attached until
                    // RemoveAllListeners at the end.
                    clickablePanel.onClick.AddListener(
                        delegate ()
                        {
                            clickablePanelClicked = true;
                            Running();
                        }
                    );
                    blackPanel.SetActive(true);
                    shopButton.interactable = false;
                    boostButton.interactable = false;
                    leaaderBoard.interactable = false;

                    tutorialFrameView.Appear();
                    tutorialFrameView.SetInfo("Tut_Population_DialogIntro01");
                    // A click is accepted only once shouldWait is false again, so quick taps
                    // cannot skip the text before defaultTimeBetweenSteps passes; a tap during the
                    // delay leaves clickablePanelClicked set for a later Running call.
                    shouldWait = true;
                    Invoke("WaitForStepEnd", defaultTimeBetweenSteps);
                    ChangeStep(Steps.DialogIntro01_Waiting);
                }
                break;
            case Steps.DialogIntro01_Waiting:
                if (clickablePanelClicked && !shouldWait)   
                {
                    clickablePanelClicked = false;
                    ChangeStep(Steps.DialogIntro02_Initial);
                    Running();
                }
                break;
            #endregion

            #region DialogIntro02
            case Steps.DialogIntro02_Initial:
                tutorialFrameView.SetInfo("Tut_Population_DialogIntro02");
                shouldWait = true;
                Invoke("WaitForStepEnd", defaultTimeBetweenSteps);
                ChangeStep(Steps.DialogIntro02_Waiting);
                break;
            case Steps.DialogIntro02_Waiting:
                if (clickablePanelClicked && !shouldWait)
                {
                    clickablePanelClicked = false;

                    // The overlays and frame are hidden here so the real menu button can be
                    // reached in the next step.
                    clickablePanel.gameObject.SetActive(false);
                    tutorialFrameView.Disappear();
                    blackPanel.SetActive(false);
                    ChangeStep(Steps.ShowMenuButton_Initial);
                    Running();
                }
                break;
            #endregion


            #region ShowMenuButton
            case Steps.ShowMenuButton_Initial:
                flesh.gameObject.SetActive(true);
                // The pointer is reparented before its position is set, placing it in the menu
                // button's hierarchy; SetTarget then ties it to the button itself.
                flesh.transform.SetParent(menuButton.transform.parent);
                flesh.transform.position = posForPointingToMenuBtn.position;
                flesh.GetComponent<TutorialFlesh>().SetTarget(menuButton.transform);
                // This registration lasts only for this phase; the waiting case unregisters once
                // ReceivedChat has set isMenuOpened.
                ChatRoom.Register(this, ChatType.MainMenuOpen);
                ChangeStep(Steps.ShowMenuButton_Waiting);
                break;
            case Steps.ShowMenuButton_Waiting:
                if (isMenuOpened)
                {
                    flesh.gameObject.SetActive(false);
                    ChatRoom.UnRegister(this, ChatType.MainMenuOpen);
                    ChangeStep(Steps.ShowPopulationMenuBtn_Initial);
                    Running();
                }
                break;
            #endregion

            #region ShowPopulationMenuBtn
            case Steps.ShowPopulationMenuBtn_Initial:
                // With the menu open, every other button is locked so the population button is the
                // only way forward; the leaderboard was already locked in DialogIntro01_Initial,
                // and the menu button itself is now locked too.
                shopButton.interactable = false;
                boostButton.interactable = false;
                menuButton.interactable = false;
                rateButton.interactable = false;
                gochaButton.interactable = false;
                closeButton.interactable = false;
                leagueButton.interactable = false;
                creditsButton.interactable = false;
                upgradeButton.interactable = false;
                managerButton.interactable = false;
                telegramButton.interactable = false;
                contactUsButton.interactable = false;
                instagramButton.interactable = false;
                userSectionButton.interactable = false;
                shopButtonInBlind.interactable = false;
                contactUsAppStoreButton.interactable = false;

                // IsActive looks at whether the ticket section's object and component are enabled,
                // not at its interactable state; disabling it records ticketWasEnable so the end
                // step knows to restore it.
                if (ticketSection.IsActive())
                    DisableTicketSection();

                flesh.gameObject.SetActive(true);
                // Unlike the menu step, the pointer is parented to the population button itself
                // rather than to its parent.
                flesh.transform.SetParent(populationButton.transform);
                flesh.transform.position = posForPointingToPopulationBtn.position;
                flesh.GetComponent<TutorialFlesh>().SetTarget(populationButton.transform);
                ChatRoom.Register(this, ChatType.ResetViewOpened);
                ChangeStep(Steps.ShowPopulationMenuBtn_Waitnig);

                break;
            case Steps.ShowPopulationMenuBtn_Waitnig:
                if (isResetViewOpened)
                {
                    flesh.gameObject.SetActive(false);
                    // closeButton was already made non-interactable above; the coroutine sets it
                    // off again at the end of the current frame, so a change made to it later in
                    // this frame is overridden.
                    StartCoroutine(DeactiveWithDelay(closeButton));
                    ChatRoom.UnRegister(this, ChatType.ResetViewOpened);
                    ChangeStep(Steps.Dialog01_Initial);
                    Running();
                }
                break;
            #endregion


            #region Dialog01
            case Steps.Dialog01_Initial:
                // The black panel and clickable panel come back over the open reset view for three
                // dialogs; the listener added at the start is still attached, so no new one is
                // added.
                blackPanel.SetActive(true);
                clickablePanel.gameObject.SetActive(true);
                tutorialFrameView.Appear();
                tutorialFrameView.SetInfo("Tut_Population_Dialog01");
                shouldWait = true;
                Invoke("WaitForStepEnd", defaultTimeBetweenSteps);
                ChangeStep(Steps.Dialog01_Waiting);
                break;
            case Steps.Dialog01_Waiting:

                if (clickablePanelClicked && !shouldWait)
                {
                    clickablePanelClicked = false;
                    ChangeStep(Steps.Dialog02_Initial);
                    Running();
                }
                break;
            #endregion

            #region Dialog02
            case Steps.Dialog02_Initial:
                tutorialFrameView.SetInfo("Tut_Population_Dialog02");
                shouldWait = true;
                Invoke("WaitForStepEnd", defaultTimeBetweenSteps);
                ChangeStep(Steps.Dialog02_Waiting);
                break;
            case Steps.Dialog02_Waiting:
                if (clickablePanelClicked && !shouldWait)
                {
                    clickablePanelClicked = false;
                    ChangeStep(Steps.Dialog03_initial);
                    Running();
                }
                break;
            #endregion

            #region Dialog03
            case Steps.Dialog03_initial:
                tutorialFrameView.SetInfo("Tut_Population_Dialog03");
                shouldWait = true;
                Invoke("WaitForStepEnd", defaultTimeBetweenSteps);
                ChangeStep(Steps.Dialog03_Waiting);
                break;
            case Steps.Dialog03_Waiting:

                if (clickablePanelClicked && !shouldWait)
                {
                    clickablePanelClicked = false;
                    // After the third dialog the overlays are cleared so the accept button in the
                    // reset view can be pressed.
                    clickablePanel.gameObject.SetActive(false);
                    blackPanel.SetActive(false);
                    tutorialFrameView.Disappear();
                    ChangeStep(Steps.ShowResetBtn_Initial);
                    Running();
                }
                break;
            #endregion

            #region ShowResetBtn
            case Steps.ShowResetBtn_Initial:
                flesh.gameObject.SetActive(true);
                // The flesh stays active after this phase; the next step only reparents and moves
                // it.
                flesh.transform.SetParent(acceptButton.transform);
                flesh.transform.position = posForPointingToResetBtn.position;
                flesh.GetComponent<TutorialFlesh>().SetTarget(acceptButton.transform);
                ChatRoom.Register(this, ChatType.ResetButtonClicked);
                ChangeStep(Steps.ShowResetBtn_Waiting);
                break;
            case Steps.ShowResetBtn_Waiting:
                if (isResetButtonClicked)
                {
                    ChatRoom.UnRegister(this, ChatType.ResetButtonClicked);
                    ChangeStep(Steps.ShowConfirmResetBtn_Initial);
                    Running();
                }
                break;
            #endregion

            #region ShowConfirmResetBtn
            case Steps.ShowConfirmResetBtn_Initial:
                flesh.gameObject.SetActive(true);
                flesh.transform.SetParent(confirmAcceptButton.transform.parent);
                flesh.transform.position = posForPointingToConfirmResetBtn.position;
                flesh.GetComponent<TutorialFlesh>().SetTarget(confirmAcceptButton.transform);
                // DisableCloseAgain runs 0.1 seconds later and turns off the gold confirm, reject
                // and close buttons, leaving the accept-confirm button as the only choice.
                Invoke("DisableCloseAgain", 0.1f);
                ChatRoom.Register(this, ChatType.ResetButtonConfirmedClicked);
                ChangeStep(Steps.ShowConfirmResetBtn_Waiting);
                break;
            case Steps.ShowConfirmResetBtn_Waiting:
                if (isConfirmResetButtonClicked)
                {
                    ChatRoom.UnRegister(this, ChatType.ResetButtonConfirmedClicked);
                    flesh.gameObject.SetActive(false);
                    // Every button locked during the tutorial, including the leaderboard and those
                    // turned off by DisableCloseAgain, is turned back on here.
                    shopButton.interactable = true;
                    menuButton.interactable = true;
                    rateButton.interactable = true;
                    gochaButton.interactable = true;
                    boostButton.interactable = true;
                    closeButton.interactable = true;
                    leagueButton.interactable = true;
                    leaaderBoard.interactable = true;
                    creditsButton.interactable = true;
                    upgradeButton.interactable = true;
                    managerButton.interactable = true;
                    telegramButton.interactable = true;
                    instagramButton.interactable = true;
                    contactUsButton.interactable = true;
                    userSectionButton.interactable = true;
                    shopButtonInBlind.interactable = true;
                    contactUsAppStoreButton.interactable = true;
                    confirmWithGold.interactable = true;
                    confirmRejectButton.interactable = true;

                    // The ticket section is restored only if DisableTicketSection ran; its
                    // ScaleAnimator is restarted because disabling stopped it.
                    if (ticketWasEnable)
                    {
                        ticketSection.interactable = true;
                        ticketSection.gameObject.GetComponentInChildren<ScaleAnimator>().StartAnimation();
                    }

                    // This drops the dialog listener added in DialogIntro01_Initial so panel
                    // clicks no longer drive Running.
                    clickablePanel.onClick.RemoveAllListeners();
                    clickablePanel.gameObject.SetActive(false);
                    ChangeStep(Steps.Finished);
                    Running();
                }
                break;
            #endregion

            case Steps.Finished:
                _isFinished = true;
                // _isFinished is set in every case, but analytics and EndTutorial run only while
                // isBeginning is true.
                if (isBeginning)
                {
                    GameAnalytics.NewDesignEvent("TutStatePopulation Finished");
                    EndTutorial();
                }
                break;
        }
    }

    public override void Sleep()
    {
        base.Sleep();
    }

    /// <summary>
    /// _currentStep holds the enum's numeric value, which follows the declaration order of Steps;
    /// OnTicketSectionConfigCome compares it with &lt;, so reordering the enum changes that check.
    /// </summary>
    private void ChangeStep(Steps newStep)
    {
        step = newStep;
        _currentStep = (int)step;
    }

    /// <summary>
    /// Waits for WaitForEndOfFrame before setting interactable to false, so the change lands at the
    /// end of the frame in which the coroutine was started.
    /// </summary>
    IEnumerator DeactiveWithDelay(Button buttonToDeactive)
    {
        yield return new WaitForEndOfFrame();
        buttonToDeactive.interactable = false;
    }

    void DisableCloseAgain()
    {
        confirmWithGold.interactable = false;
        confirmRejectButton.interactable = false;
        closeButton.interactable = false;
    }

    /// <summary>
    /// Locks the ticket section, stops its ScaleAnimator and marks it for restoration; a second
    /// call only repeats the same assignments.
    /// </summary>
    void DisableTicketSection()
    {
        ticketSection.interactable = false;
        ticketWasEnable = true;
        ticketSection.gameObject.GetComponentInChildren<ScaleAnimator>().StopAnimation();
    }

    /// <summary>
    /// A false value returns before unregistering, so a later ReceiveShowPrize message is still
    /// handled. A true value locks the section only while isBeginning is true and the step is still
    /// earlier than the final wait. For example, during Dialog02_Waiting _currentStep is 11, below
    /// 17, so the section is locked and later restored. During ShowConfirmResetBtn_Waiting (17) it
    /// is left alone.
    /// </summary>
    void OnTicketSectionConfigCome(bool isEnable)
    {
        if (!isEnable)
            return;

        if (isBeginning && _currentStep < (int)Steps.ShowConfirmResetBtn_Waiting)
        {
            DisableTicketSection();
        }
        ChatRoom.UnRegister(this, ChatType.ReceiveShowPrize);
    }

    /// <summary>
    /// ReceiveShowPrize is registered on top of whatever the base class registers, so the ticket
    /// configuration is caught at whichever step it arrives.
    /// </summary>
    public override void RegisterInChatRoom()
    {
        base.RegisterInChatRoom();
        ChatRoom.Register(this, ChatType.ReceiveShowPrize);
    }

    /// <summary>
    /// Flags set by ReceivedChat and read by the matching _Waiting cases.
    /// </summary>
    bool isMenuOpened;
    bool isResetViewOpened;
    bool isResetButtonClicked;
    bool isConfirmResetButtonClicked;
    /// <summary>
    /// Each _Initial case switches to its _Waiting case before returning, so once Begin has run, a
    /// Running call from here evaluates a waiting step or Finished. A message meant for another
    /// phase therefore only re-checks the current condition.
    /// </summary>
    public override void ReceivedChat(ChatEventArgs receivedArgs)
    {
        base.ReceivedChat(receivedArgs);

        if (receivedArgs.chatType == ChatType.MainMenuOpen)
        {
            isMenuOpened = true;
            Running();
        }
        else if (receivedArgs.chatType == ChatType.ResetButtonClicked)
        {
            isResetButtonClicked = true;
            Running();
        }
        else if (receivedArgs.chatType == ChatType.ResetButtonConfirmedClicked)
        {
            isConfirmResetButtonClicked = true;
            Running();
        }
        // This starts a second if chain, but a message has a single chatType, so at most one
        // branch runs; ReceiveShowPrize is the only type here that does not call Running.
        if (receivedArgs.chatType == ChatType.ResetViewOpened)
        {
            isResetViewOpened = true;
            Running();
        }
        else if (receivedArgs.chatType == ChatType.ReceiveShowPrize)
        {
            OnTicketSectionConfigCome(receivedArgs.boolValue);
        }
    }

    /// <summary>
    /// Values run from 0 to 18 as _Initial/_Waiting pairs, ending with Finished; the &lt;
    /// comparison in OnTicketSectionConfigCome depends on this order.
    /// </summary>
    private enum Steps
    {
        DialogIntro01_Initial, DialogIntro01_Waiting,
        DialogIntro02_Initial, DialogIntro02_Waiting,
        ShowMenuButton_Initial, ShowMenuButton_Waiting,
        ShowPopulationMenuBtn_Initial, ShowPopulationMenuBtn_Waitnig,
        Dialog01_Initial, Dialog01_Waiting,
        Dialog02_Initial, Dialog02_Waiting,
        Dialog03_initial, Dialog03_Waiting,
        ShowResetBtn_Initial, ShowResetBtn_Waiting,
        ShowConfirmResetBtn_Initial, ShowConfirmResetBtn_Waiting,
        Finished
    }
}
