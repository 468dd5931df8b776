/*
 * Walks the player through the opening of the game as a step machine: Begin sets the first step
 * and Running performs it. Each *_Initial case sets up the dialog, pointer and button states and
 * moves to its *_Waiting case. That Waiting case advances only once its condition holds, then
 * calls Running again to perform the next setup. Panel clicks, delayed Invoke calls and chat
 * messages handled in ReceivedChat all just re-run Running for the current step. The flow covers
 * starting the first factory, leveling it up, returning to the city and saving money for the
 * second factory, then it asks for the NewFactory tutorial.
 */
using static TutorialView;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TutStateBeginOfTheGame : TutorialState
{
    /// <summary>
    /// ChangeStep copies a member's integer value into _currentStep, so inserting or reordering
    /// members changes those stored numbers. NotStartedYet is never set here; Begin starts at
    /// ShowStartInfo_Initial.
    /// </summary>
    private enum Steps
    {
        NotStartedYet,
        ShowStartInfo_Initial,
        ShowStartInfo_Waiting,
        AskPlayerToClickFirstFactory_Initial,
        AskPlayerToClickFirstFactory_Waiting,
        ShowWorkResult_Initial,
        ShowWorkResult_Waiting,
        AskPlayerToGoToLevelUp_Initial,
        AskPlayerToGoToLevelUp_Waiting,
        NeedLevelUp_Initial,
        NeedLevelUp_Waiting,
        AskToBackToCity_Initial,
        AskToBackToCity_Waiting,
        MoneyToNextFactoryDialog_Initial,
        MoneyToNextFactoryDialog_Waiting,
        Finished
    }

    /// <summary>
    /// Where the flesh object is placed when it points at the level-up button, used in both steps
    /// that aim at that button.
    /// </summary>
    [SerializeField] [Header("Flesh Position")] private Transform posForPointingToLvlUpBtn;

    /// <summary>
    /// Where the flesh object is placed before it is parented to the first factory in
    /// NeedLevelUp_Initial.
    /// </summary>
    [SerializeField] private Transform posForPointingToLaboo;

    [SerializeField] [Header("Necessary Objects")]
    GameObject blackPanel;

    [SerializeField] private RectTransform headerOBJ;
    [SerializeField] private RectTransform panelOBJ;
    [SerializeField] private GridLayoutGroup firstFloorIndicatorOBJ;
    [SerializeField] private Button levelupButton;
    [SerializeField] private Button levelUpAmount;
    [SerializeField] private Button firstLockButton;
    [SerializeField] private Button cinemaButton;

    private Steps step;
    private Button lvlUp;

    /// <summary>
    /// Name returned by GetStaticFactoryForCity; FactoryLevelUp messages only count when their
    /// first string matches it.
    /// </summary>
    private string firstFactory;
    private string secondFactory;

    /// <summary>
    /// View whose factory name matches firstFactory, found by scanning every FactoryView in the
    /// scene; its factory supplies the level and level-up price checks.
    /// </summary>
    private FactoryView firstFactoryView;

    /// <summary>
    /// Set by a FactoryStartWorking message for the city's static factory and never cleared here,
    /// so later checks of it pass once the factory has started.
    /// </summary>
    private bool labooClicked;
    /// <summary>
    /// Mirrors the last LevelUpMode message; true is awaited when entering level-up mode and false
    /// when returning to the city.
    /// </summary>
    private bool isInLvlUpMode;

    /// <summary>
    /// Returns false without touching the step when the base refuses to begin; otherwise starts at
    /// the first dialog and performs it at once.
    /// </summary>
    public override bool Begin()
    {
        if (!base.Begin())
            return false;
        
        step = Steps.ShowStartInfo_Initial;
        Running();
        return true;
    }

    protected override string saveKey
    {
        get { return "Tutorial_BeginOfTheGame"; }
    }

    protected override void Running()
    {
        base.Running();

        switch (step)
        {
            case Steps.ShowStartInfo_Initial:
                clickablePanel.gameObject.SetActive(true);
                // This listener stays attached until the final step removes it, so every later
                // panel click re-runs whatever step is current.
                clickablePanel.onClick.AddListener(() =>
                {
                    clickablePanelClicked = true;
                    Running();
                });

                // The header and panel are pushed down by one header plus one floor cell, both
                // scaled; with a header 100 high, a cell 150 high and y_scaler 1.2 the offset is
                // 120 + 180 = 300, added over 0.5 s.
                float headerHeight = headerOBJ.sizeDelta.y * y_scaler;
                float cellHeight = firstFloorIndicatorOBJ.cellSize.y * y_scaler;

                tutorialFrameView.Appear();
                Hashtable hash = iTween.Hash("y", cellHeight + headerHeight
                    , "time", 0.5f, "easetype", iTween.EaseType.easeOutCubic, "looptype", iTween.LoopType.none);

                iTween.MoveAdd(headerOBJ.gameObject, hash);
                iTween.MoveAdd(panelOBJ.gameObject, hash);
                tutorialFrameView.SetInfo("Tut_BeginOfTheGame_StartInfoText");
                
                // Every button that could lead away is locked and the black panel covers the
                // screen until the player is asked to act.
                cinemaButton.interactable = false;
                shopButton.interactable = false;
                boostButton.interactable = false;
                levelupButton.interactable = false;
                firstLockButton.interactable = false;
                levelUpAmount.interactable = false;
                blackPanel.SetActive(true);
                
                AlertWithAvatar();
                BalabaranEvent(true);
                
                // shouldWait blocks the Waiting case until it is cleared, so an early click does
                // not skip the text; the click flag stays set, so the click still counts once
                // waiting ends.
                shouldWait = true;
                Invoke("WaitForStepEnd", defaultTimeBetweenSteps);

                ChangeStep(Steps.ShowStartInfo_Waiting);
                break;

            case Steps.ShowStartInfo_Waiting:
                if (clickablePanelClicked && !shouldWait)
                {
                    clickablePanelClicked = false;
                    ChangeStep(Steps.AskPlayerToClickFirstFactory_Initial);
                    Running();
                }
                break;


            case Steps.AskPlayerToClickFirstFactory_Initial:
                tutorialFrameView.SetInfo("Tut_BeginOfTheGame_AskToClickOnLaboo");
                // The loop keeps the last FactoryView whose factory name matches, so the pointer
                // follows that view.
                firstFactory = BalanceDataManager.GetStaticFactoryForCity();
                blackPanel.SetActive(false);
                boostButton.interactable = false;
                shopButton.interactable = false;
                firstFactoryView = null;
                foreach (FactoryView fView in FindObjectsOfType<FactoryView>())
                {
                    if (fView.GetFactory().GetName() == firstFactory)
                        firstFactoryView = fView;
                }

                AlertWithAvatar();
                // MoneyChanged messages re-run the Waiting check below, which needs both the start
                // message and some money in the city.
                ChatRoom.Register(this, ChatType.MoneyChanged);
                
                flesh.gameObject.SetActive(true);
                flesh.transform.SetParent(firstFactoryView.transform);
                flesh.GetComponent<TutorialFlesh>().SetTarget(firstFactoryView.GetFactoryObject().transform);
                // The panel is hidden so the tap can reach the factory itself.
                clickablePanel.gameObject.SetActive(false);
                ChatRoom.Register(this, ChatType.FactoryStartWorking);
                
                

                ChangeStep(Steps.AskPlayerToClickFirstFactory_Waiting);
                break;

            case Steps.AskPlayerToClickFirstFactory_Waiting:
                // Both conditions are needed: the start message sets labooClicked, and later
                // MoneyChanged messages re-check until city money is above zero.
                if (labooClicked && GameManager.instance.GetCurrentCityMoney() > 0)
                {
                    flesh.gameObject.SetActive(false);
                    ChatRoom.UnRegister(this, ChatType.MoneyChanged);

                    ChangeStep(Steps.ShowWorkResult_Initial);
                    Running();
                }

                break;

            case Steps.ShowWorkResult_Initial:
                clickablePanel.gameObject.SetActive(true);
                
                AlertWithAvatar();
                blackPanel.SetActive(true);
                tutorialFrameView.SetInfo("Tut_BeginOfTheGame_WorkResult");
                shouldWait = true;
                Invoke("WaitForStepEnd", defaultTimeBetweenSteps);

                ChangeStep(Steps.ShowWorkResult_Waiting);
                break;

            case Steps.ShowWorkResult_Waiting:
                // labooClicked is still true from the previous step, so this case does not wait
                // for a click; it advances once city money reaches the level-up price for level 1,
                // re-checked whenever a panel click or a FactoryStartWorking message calls
                // Running. When the money is already enough, the flesh is shown and hidden again
                // in the same call.
                if (labooClicked)
                {
                    clickablePanel.gameObject.SetActive(false);
                    blackPanel.SetActive(false);
                    flesh.gameObject.SetActive(true);
                    if (_gameManager.GetCurrentCityMoney() >= firstFactoryView.GetFactory().GetFactoryLevelUpPrice(1))
                    {
                        flesh.gameObject.SetActive(false);
                        ChangeStep(Steps.AskPlayerToGoToLevelUp_Initial);
                        Running();
                    }
                }

                break;

            case Steps.AskPlayerToGoToLevelUp_Initial:
                flesh.gameObject.SetActive(true);
                // The pointer is reparented to the button's parent and moved to the fixed mark
                // before being aimed at the level-up button.
                flesh.transform.SetParent(levelupButton.transform.parent);
                flesh.transform.position = posForPointingToLvlUpBtn.position;
                flesh.GetComponent<TutorialFlesh>().SetTarget(levelupButton.transform);

                tutorialFrameView.SetInfo("Tut_BeginOfTheGame_AskPlayerToGoToLevelUp");

                levelupButton.interactable = true;
                AlertWithAvatar();
                
                // ReceivedChat stores the LevelUpMode flag and re-runs this step.
                ChatRoom.Register(this, ChatType.LevelUpMode);

                ChangeStep(Steps.AskPlayerToGoToLevelUp_Waiting);
                break;

            case Steps.AskPlayerToGoToLevelUp_Waiting:
                if (isInLvlUpMode)
                {
                    flesh.gameObject.SetActive(false);
                    // Level-up mode messages are swapped for factory level-up messages, and the
                    // next setup runs only from the delayed WaitForLevelUpAnimation call, not at
                    // once.
                    ChatRoom.UnRegister(this, ChatType.LevelUpMode);
                    ChatRoom.Register(this, ChatType.FactoryLevelUp);

                    levelupButton.interactable = false;
                    Invoke("WaitForLevelUpAnimation", defaultTimeBetweenSteps);

                    ChangeStep(Steps.NeedLevelUp_Initial);
                }

                break;

            case Steps.NeedLevelUp_Initial:
                tutorialFrameView.SetInfo("Tut_BeginOfTheGame_NeedLevelUp");

                flesh.gameObject.SetActive(true);
                // Here the position is set before reparenting, the reverse of the order in the
                // other pointer steps.
                flesh.transform.position = posForPointingToLaboo.position;
                flesh.transform.SetParent(firstFactoryView.transform);
                flesh.GetComponent<TutorialFlesh>().SetTarget(firstFactoryView.GetFactoryObject().transform);

                AlertWithAvatar();

                ChangeStep(Steps.NeedLevelUp_Waiting);
                break;

            case Steps.NeedLevelUp_Waiting:
                // Re-checked on each FactoryLevelUp message for firstFactory; any level above 1
                // advances.
                if (firstFactoryView.GetFactory().GetFactoryLevel() > 1)
                {
                    flesh.gameObject.SetActive(false);
                    ChatRoom.UnRegister(this, ChatType.FactoryLevelUp);

                    ChangeStep(Steps.AskToBackToCity_Initial);
                    Running();
                }

                break;

            case Steps.AskToBackToCity_Initial:
                tutorialFrameView.SetInfo("Tut_BeginOfTheGame_BackToCity");
                flesh.gameObject.SetActive(true);
                flesh.transform.SetParent(levelupButton.transform.parent);
                flesh.transform.position = posForPointingToLvlUpBtn.position;
                flesh.GetComponent<TutorialFlesh>().SetTarget(levelupButton.transform);

                levelupButton.interactable = true;
                // Registered again so that leaving level-up mode sets isInLvlUpMode back to false
                // and advances the next case.
                ChatRoom.Register(this, ChatType.LevelUpMode);

                ChangeStep(Steps.AskToBackToCity_Waiting);
                break;

            case Steps.AskToBackToCity_Waiting:
                if (!isInLvlUpMode)
                {
                    flesh.gameObject.SetActive(false);
                    ChatRoom.UnRegister(this, ChatType.LevelUpMode);

                    ChangeStep(Steps.MoneyToNextFactoryDialog_Initial);
                    Running();
                }

                break;

            case Steps.MoneyToNextFactoryDialog_Initial:
                AlertWithAvatar();
                // The second entry of GetFactoriesName is taken as the next factory; its money
                // requirement is passed as the text's only argument.
                secondFactory = BalanceDataManager.GetFactoriesName()[1];
                tutorialFrameView.SetInfo("Tut_BeginOfTheGame_MoneyForNextFactory",
                    new string[]
                    {
                        BalanceDataManager.GetFactoryRequirementMoneyWithName(secondFactory).ToString()
                    });
                
                
                ChatRoom.Register(this, ChatType.MoneyChanged);
                shouldWait = true;
                Invoke("WaitForStepEnd", defaultTimeBetweenSteps);
                
                ChangeStep(Steps.MoneyToNextFactoryDialog_Waiting);
                break;

            case Steps.MoneyToNextFactoryDialog_Waiting:
                // The comparison is strict: with a requirement of 500, money of 500 still waits
                // and 501 advances. shouldWait must also be cleared.
                if (_gameManager.GetCurrentCityMoney() >
                    BalanceDataManager.GetFactoryRequirementMoneyWithName(secondFactory) && !shouldWait)
                {
                    // Removes the click listener added in the first step; the cinema, level-up,
                    // amount and shop buttons are re-enabled while firstLockButton stays locked.
                    clickablePanel.onClick.RemoveAllListeners();
                    clickablePanel.gameObject.SetActive(false);

                    cinemaButton.interactable = true;
                    levelupButton.interactable = true;
                    levelUpAmount.interactable = true;
                    shopButton.interactable = true;
                    firstLockButton.interactable = false;

                    tutorialFrameView.ForceDisappear();
                    ChangeStep(Steps.Finished);
                    // Both remaining subscriptions are dropped before the final step runs.
                    ChatRoom.UnRegister(this, ChatType.FactoryStartWorking);
                    ChatRoom.UnRegister(this, ChatType.MoneyChanged);
                    Running();
                }

                break;

            case Steps.Finished:
                _isFinished = true;
                // Analytics, EndTutorial and the NewFactory request happen only when isBeginning
                // is set; otherwise the state is only marked finished.
                if (isBeginning)
                {
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("TutStateBeginOfTheGame Finished");
                    EndTutorial();
                    ChatRoom.Chat(new ChatEventArgs()
                    {
                        chatType = ChatType.NeedTutorial,
                        tutorialValue = TutorialManager.StateType.NewFactory
                    });
                }
                break;
        }
    }

    public override void Sleep()
    {
        base.Sleep();
    }

    /// <summary>
    /// Every transition goes through here, keeping the typed step and the base's integer
    /// _currentStep together.
    /// </summary>
    private void ChangeStep(Steps newStep)
    {
        step = newStep;
        _currentStep = (int) step;
    }

    /// <summary>
    /// Called by name from Invoke after level-up mode is entered, so renaming it would stop
    /// NeedLevelUp_Initial from running.
    /// </summary>
    void WaitForLevelUpAnimation()
    {
        Running();
    }

    /// <summary>
    /// Broadcasts MoneyNeedBalabaran with the given flag; only true is sent in this code.
    /// </summary>
    void BalabaranEvent(bool activeIt)
    {
        ChatRoom.Chat(new ChatEventArgs()
        {
            chatType = ChatType.MoneyNeedBalabaran,
            boolValue = activeIt
        });
    }

    public override void RegisterInChatRoom()
    {
        base.RegisterInChatRoom();
    }

    public override void ReceivedChat(ChatEventArgs receivedArgs)
    {
        base.ReceivedChat(receivedArgs);
        // Start messages are matched against a fresh GetStaticFactoryForCity call rather than
        // firstFactory.
        if (receivedArgs.chatType == ChatType.FactoryStartWorking)
        {
            if (receivedArgs.stringValue[0] == BalanceDataManager.GetStaticFactoryForCity())
            {
                labooClicked = true;
                Running();
            }
        }
        else if (receivedArgs.chatType == ChatType.LevelUpMode)
        {
            // Running is called for both true and false; each waiting case checks the value it
            // needs.
            isInLvlUpMode = receivedArgs.boolValue;
            Running();
        }
        else if (receivedArgs.chatType == ChatType.FactoryLevelUp)
        {
            if (receivedArgs.stringValue[0] == firstFactory)
                Running();
        }
        else if (receivedArgs.chatType == ChatType.MoneyChanged)
        {
            // Money changes only re-run the step; the Waiting cases read the money themselves.
            Running();
        }
    }
}
