/*
 * Shows an intro dialog, then slides the cinema floor into view, locks everything except the
 * cinema building and points at it until a CinemaBuildingClicked message arrives. Running handles
 * the dialog and the final restore. The move to the waiting step happens in ReleaseCinema after a
 * 0.75 s delay, and the pointer appears in ReleaseCompleted once the slide ends. MakeReady hides
 * the cinema floor beforehand, and DoneBefore marks the tutorial finished without running it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static TutorialView;

public class TutStateCinema : TutorialState
{
    private enum Steps
    {
        DialogIntro_Initial,
        DialogIntro_Waiting,
        ShowCinemaBuilding_Intro,
        ShowCinemaBuilding_Waiting,
        Finished
    }

    [SerializeField] [Header("Flesh Position")]
    private Transform posForPointingToCinema;

    [SerializeField] [Header("Necessary Objects")]
    private RectTransform floorsOBJ;
    [SerializeField] private RectTransform headerOBJ;
    [SerializeField] private RectTransform panelOBJ;
    [SerializeField] private GridLayoutGroup firstFloorIndicatorOBJ;
    [SerializeField] private GameObject cinemaFloorObject;
    [SerializeField] private Button cinemaButton;
    [SerializeField] private Button userSectionButton;
    [SerializeField] private Button leagueButton;
    [SerializeField] private Button avatarShopButton;

    private Steps step;
    private bool cinemaClicked;
    private GameObject cinemaBuildingCenter;

    protected override string saveKey
    {
        get { return "Tutorial_Cinema"; }
    }

    public override bool Begin()
    {
        if (!base.Begin())
            return false;
        
        step = Steps.DialogIntro_Initial;
        Running();
        return true;
    }

    protected override void Running()
    {
        base.Running();

        switch (step)
        {
            case Steps.DialogIntro_Initial:
                clickablePanel.gameObject.SetActive(true);
                // This listener is removed in DialogIntro_Waiting once the dialog is dismissed.
                clickablePanel.onClick.AddListener(() =>
                {
                    clickablePanelClicked = true;
                    Running();
                });

                tutorialFrameView.Appear();
                tutorialFrameView.SetInfo("Tut_Cinema_DialogIntro");
                shopButton.interactable = false;
                boostButton.interactable = false;

                // Clicks are ignored by the Waiting case until shouldWait is cleared after the
                // delayed WaitForStepEnd call.
                shouldWait = true;
                Invoke("WaitForStepEnd", defaultTimeBetweenSteps);

                ChangeStep(Steps.DialogIntro_Waiting);
                break;

            case Steps.DialogIntro_Waiting:
                if (clickablePanelClicked && !shouldWait)
                {
                    clickablePanel.onClick.RemoveAllListeners();
                    clickablePanel.gameObject.SetActive(false);
                    clickablePanelClicked = false;
                    ChangeStep(Steps.ShowCinemaBuilding_Intro);
                    Running();
                }

                break;

            // This case does not change the step; ReleaseCinema does that 0.75 s later, after the
            // frame has started to disappear.
            case Steps.ShowCinemaBuilding_Intro:
                tutorialFrameView.Disappear();
                Invoke("ReleaseCinema", 0.75f);

                break;

            case Steps.ShowCinemaBuilding_Waiting:
                // Set by a CinemaBuildingClicked message, which is only received after
                // ReleaseCinema registers for it.
                if (cinemaClicked)
                {
                    flesh.gameObject.SetActive(false);
                    tutorialFrameView.Disappear();
                    ChatRoom.UnRegister(this, ChatType.CinemaBuildingClicked);
                    // Undoes the DisableAllObjectExceptOne call from ReleaseCinema before the
                    // buttons are unlocked.
                    EnableAllObject();

                    shopButton.interactable = true;
                    boostButton.interactable = true;
                    leagueButton.interactable = true;
                    avatarShopButton.interactable = true;
                    userSectionButton.interactable = true;
                    
                    ChangeStep(Steps.Finished);
                    Running();
                }

                break;

            case Steps.Finished:
                _isFinished = true;
                // The finish message and EndTutorial happen only when isBeginning is set.
                if (isBeginning)
                {
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("TutStateCinema Finished");
                    ChatRoom.Chat(new ChatEventArgs(ChatType.TutorialCinemaFinished));
                    EndTutorial();
                }
                break;
        }
    }

    /// <summary>
    /// Turns on the cinema floor, then jumps the floors down by one cell and animates them back up
    /// by the same amount, so they end where they started but appear to slide into place; with a
    /// cell height of 200 and y_scaler 1.5, the jump and the animation are both 300.
    /// </summary>
    void ReleaseCinema()
    {
        cinemaFloorObject.SetActive(true);
        cinemaBuildingCenter = FindObjectForTutorial(TutorialFinder.Tags.CinemaBuildingCenter);
        float cellHeight = firstFloorIndicatorOBJ.cellSize.y * y_scaler;

        floorsOBJ.position = new Vector3(floorsOBJ.position.x, floorsOBJ.position.y - cellHeight, floorsOBJ.position.z);
        Hashtable moveBackHash = iTween.Hash("y", firstFloorIndicatorOBJ.cellSize.y * y_scaler
            , "time", 0.5f, "easetype", iTween.EaseType.easeOutCubic, "looptype", iTween.LoopType.none,
            "oncomplete", "ReleaseCompleted", "oncompletetarget", gameObject);

        iTween.MoveAdd(floorsOBJ.gameObject, moveBackHash);
        // Registration and the step change happen before the animation ends, so the click message
        // is accepted before the pointer appears.
        DisableAllObjectExceptOne(TutorialFinder.Tags.CinemaBuilding);
        ChatRoom.Register(this, ChatType.CinemaBuildingClicked);
        ChangeStep(Steps.ShowCinemaBuilding_Waiting);
    }

    /// <summary>
    /// Marks the tutorial finished without showing any step.
    /// </summary>
    internal void DoneBefore()
    {
        _isFinished = true;
    }

    /// <summary>
    /// Named as the oncomplete of the slide; after a further 0.2 s it unlocks the cinema button and
    /// points the flesh at the building center found in ReleaseCinema.
    /// </summary>
    IEnumerator ReleaseCompleted()
    {
        yield return new WaitForSeconds(0.2f);
        cinemaButton.interactable = true;
        flesh.gameObject.SetActive(true);
        flesh.transform.SetParent(cinemaBuildingCenter.transform.parent);
        flesh.transform.position = posForPointingToCinema.position;
        flesh.GetComponent<TutorialFlesh>().SetTarget(cinemaBuildingCenter.transform);
    }

    /// <summary>
    /// Hides the cinema floor so that ReleaseCinema can reveal it.
    /// </summary>
    internal void MakeReady()
    {
        cinemaFloorObject.SetActive(false);
    }

    public override void Sleep()
    {
        base.Sleep();
    }

    private void ChangeStep(Steps newStep)
    {
        step = newStep;
        _currentStep = (int) step;
    }

    public override void ReceivedChat(ChatEventArgs receivedArgs)
    {
        base.ReceivedChat(receivedArgs);
        if (receivedArgs.chatType == ChatType.CinemaBuildingClicked)
        {
            cinemaClicked = true;
            Running();
        }
    }
}
