/*
 * Shows the back story as four dialogs in separate frames, each advanced by a click on a shared
 * full-screen panel. Begin first reads a saved flag and declines if the story ran before. The
 * first step hides the header below the screen, logs the user out and disables the cinema floor
 * and avatar shop. Each dialog has an Initial step that shows its frame, sets shouldWait and
 * schedules WaitForStepEnd. A matching Waiting step moves on only when a click has been recorded
 * and shouldWait is false. After the last dialog it removes the listener, force-hides every frame
 * and, at the beginning of the game, requests the next tutorial.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutStateBackStory : TutorialState
{
    #region procedures
    enum Steps
    {
        Dialog01_Initial,
        Dialog01_Waiting,
        Dialog02_Initial,
        Dialog02_Waiting,
        Dialog03_Initial,
        Dialog03_Waiting,
        Dialog04_Initial,
        Dialog04_Waiting,

        EndTheTutorial,
        Finished
    }
    #endregion

    [SerializeField]
    protected TutorialFrameView tutorialFrameView_2;
    [SerializeField]
    protected TutorialFrameView tutorialFrameView_3;
    [SerializeField]
    protected TutorialFrameView tutorialFrameView_4;

    [SerializeField]
    [Header("Necessary Objects")]
    GameObject panelOBJ;
    [SerializeField]
    RectTransform floorsOBJ, headerOBJ;
    [SerializeField]
    GridLayoutGroup firstFloorIndicatorOBJ;
    [SerializeField]
    GameObject cinemaFloorObject;
    [SerializeField]
    Button avatarShopButton;

    /// <summary>
    /// Read from disk in Begin; true makes Begin decline so the story is not shown twice.
    /// </summary>
    bool isItRunBefore = false;

    Steps step;

    protected override string saveKey
    {
        get
        {
            return "Tutorial_BackStory";
        }
    }

    public override bool Begin()
    {
        if (!base.Begin()) return false;

        // The step is reset before the flag check, so even a declined Begin leaves step at the
        // first dialog.
        step = Steps.Dialog01_Initial;
        LoadBackStoryFlag();

        if (isItRunBefore)
        {
            // Logs the inherited isFinished value to help tell a repeat run apart from a finished
            // one.
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("BackStory Runs before And isFinished = " + isFinished);
            return false;
        }

        Running();
        
        return true;
    }

    protected override void Running()
    {
        // Steps advance in declared order; each Waiting case jumps to the next Initial case and
        // calls Running again so that dialog opens in the same call.
        base.Running();
        switch (step)
        {
            case Steps.Dialog01_Initial:
                clickablePanel.gameObject.SetActive(true);
                // One listener serves all four dialogs. Each click sets the flag and reruns
                // Running, which then acts on whatever step is current.
                clickablePanel.onClick.AddListener(() =>
                {
                    clickablePanelClicked = true;
                    Running();
                });
                panelOBJ.SetActive(true);
                // The header height is scaled by y_scaler so it matches the world-space position
                // set below.
                var headerSizeDeltaY = headerOBJ.sizeDelta.y * y_scaler;
                // The original header y is stored on the manager before the move below overwrites
                // it.
                TutorialManager.instance.headerFirstPosition_Y = headerOBJ.position.y;
                tutorialFrameView.Appear();
                cinemaFloorObject.SetActive(false);
                avatarShopButton.interactable = false;
                // Places the header at minus half the screen height, converted to space units,
                // less half its scaled height.
                headerOBJ.position = new Vector3(headerOBJ.position.x, -UIUtilities.PixelToSpace(Screen.height / 2) - headerSizeDeltaY / 2, headerOBJ.position.z);
                UserManager.instance.LogOut(false);
                tutorialFrameView.Appear();
                tutorialFrameView.SetInfo("Tut_BackStory_Dialog01");
                shouldWait = true;
                // Invoke looks WaitForStepEnd up by name, so renaming that method breaks the call
                // without a compile error.
                Invoke("WaitForStepEnd", defaultTimeBetweenSteps);
                ChangeStep(Steps.Dialog01_Waiting);
                break;

            case Steps.Dialog01_Waiting:
                // A click that arrives while shouldWait is still true leaves the flag set, so it
                // still counts on a later Running call.
                if (clickablePanelClicked && !shouldWait)
                {
                    // Clearing the flag means the next dialog needs its own click.
                    clickablePanelClicked = false;
                    ChangeStep(Steps.Dialog02_Initial);
                    Running();
                }
                break;

            case Steps.Dialog02_Initial:
                // Each Initial step hides the previous frame and shows the next one, so only one
                // dialog is visible at a time.
                tutorialFrameView.Disappear();
                tutorialFrameView_2.Appear();
                tutorialFrameView_2.SetInfo("Tut_BackStory_Dialog02");
                tutorialFrameView_2.AlertAvatar();
                shouldWait = true;
                Invoke("WaitForStepEnd", defaultTimeBetweenSteps);
                ChangeStep(Steps.Dialog02_Waiting);
                break;

            case Steps.Dialog02_Waiting:
                if (clickablePanelClicked && !shouldWait)
                {
                    clickablePanelClicked = false;
                    ChangeStep(Steps.Dialog03_Initial);
                    Running();
                }
                break;

            case Steps.Dialog03_Initial:
                tutorialFrameView_2.Disappear();
                tutorialFrameView_3.Appear();
                tutorialFrameView_3.SetInfo("Tut_BackStory_Dialog03");
                tutorialFrameView_3.AlertAvatar();
                shouldWait = true;
                Invoke("WaitForStepEnd", defaultTimeBetweenSteps);
                ChangeStep(Steps.Dialog03_Waiting);
                break;

            case Steps.Dialog03_Waiting:
                if (clickablePanelClicked && !shouldWait)
                {
                    clickablePanelClicked = false;
                    ChangeStep(Steps.Dialog04_Initial);
                    Running();
                }
                break;

            case Steps.Dialog04_Initial:
                tutorialFrameView_3.Disappear();
                tutorialFrameView_4.Appear();
                tutorialFrameView_4.SetInfo("Tut_BackStory_Dialog04");
                tutorialFrameView_4.AlertAvatar();
                shouldWait = true;
                Invoke("WaitForStepEnd", defaultTimeBetweenSteps);
                ChangeStep(Steps.Dialog04_Waiting);
                break;

            case Steps.Dialog04_Waiting:
                if (clickablePanelClicked && !shouldWait)
                {
                    // The last dialog removes the shared listener before hiding the panel, so
                    // stray clicks cannot rerun Running. It then calls ForceDisappear on all four
                    // frames.
                    clickablePanel.onClick.RemoveAllListeners();
                    clickablePanel.gameObject.SetActive(false);
                    clickablePanelClicked = false;
                    tutorialFrameView.ForceDisappear();
                    tutorialFrameView_2.ForceDisappear();
                    tutorialFrameView_3.ForceDisappear();
                    tutorialFrameView_4.ForceDisappear();
                    ChangeStep(Steps.Finished);
                    Running();
                }
                break;
            case Steps.Finished:
                _isFinished = true;
                // When isBeginning is true, it ends this tutorial, requests the BeginOfTheGame
                // tutorial and records a finished-tutorial behaviour.
                if (isBeginning)
                {
                    EndTutorial();
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("TutStateBackStory Finished");
                    ChatRoom.Chat(new ChatEventArgs() { chatType = ChatType.NeedTutorial, tutorialValue = TutorialManager.StateType.BeginOfTheGame });
                    ChatRoom.Chat(new ChatEventArgs() { chatType = ChatType.TrackBehaviour, behaviourType = UserBehaviourTracker.ActionType.Finished_Tutorial });
                }
                break;
        }
    }

    public override void Sleep()
    {
        base.Sleep();
    }

    void ChangeStep(Steps newStep)
    {
        step = newStep;
        _currentStep = (int)step;
    }

    void LoadBackStoryFlag()
    {
        var flag = DataAccessManager.LoadStringFromDisk(backStoryFinishedSavedKey);
        // An empty string means no flag was saved, so the story counts as not run.
        if (flag == string.Empty)
        {
            isItRunBefore = false;
        }
        else
        {
            // bool.Parse accepts only true or false, ignoring case and surrounding whitespace, and
            // throws on any other text.
            isItRunBefore = bool.Parse(flag);
        }
    }
}
