/*
 * Locks the menu, shop, boost and beband buttons, waits 0.75 s, then shows two click-through
 * dialogs and unlocks the same buttons before finishing. Running is the only step driver. The Init
 * case schedules its own next call by name; after that, panel clicks and the delayed
 * WaitForStepEnd call gate each Waiting case.
 */
using static TutorialView;
using UnityEngine;
using UnityEngine.UI;

public class TutStateGocha : TutorialState
{
    private enum Steps
    {
        Init,
        Dialog01_Initial,
        Dialog01_Waiting,
        Dialog02_Initial,
        Dialog02_Waiting,
        Finished
    }

    [SerializeField] [Header("Necessary Objects")]
    private Button menuButton;
    [SerializeField] private Button bebandButton;
    private Steps step;

    protected override string saveKey
    {
        get { return "Tutorial_Gocha"; }
    }

    public override bool Begin()
    {
        if (!base.Begin())
            return false;
        
        step = Steps.Init;
        Running();
        return true;
    }

    protected override void Running()
    {
        base.Running();

        switch (step)
        {
            // Init sets the next step before scheduling Running, so the delayed call performs
            // Dialog01_Initial.
            case Steps.Init:
                menuButton.interactable = false;
                shopButton.interactable = false;
                boostButton.interactable = false;
                bebandButton.interactable = false;
                ChangeStep(Steps.Dialog01_Initial);
                Invoke("Running", 0.75f);
                break;
            
            case Steps.Dialog01_Initial:
                clickablePanel.gameObject.SetActive(true);
                // The listener serves both dialogs and is removed when the second one is
                // dismissed.
                clickablePanel.onClick.AddListener(() =>
                {
                    clickablePanelClicked = true;
                    Running();
                });

                tutorialFrameView.Appear();
                tutorialFrameView.SetInfo("Tut_Gocha_Dialog01");

                shouldWait = true;
                Invoke("WaitForStepEnd", defaultTimeBetweenSteps);

                ChangeStep(Steps.Dialog01_Waiting);
                break;

            case Steps.Dialog01_Waiting:
                if (clickablePanelClicked && !shouldWait)
                {
                    // Resetting the flag keeps the first click from also closing the second
                    // dialog.
                    clickablePanelClicked = false;
                    ChangeStep(Steps.Dialog02_Initial);
                    Running();
                }

                break;

            case Steps.Dialog02_Initial:
                tutorialFrameView.SetInfo("Tut_Gocha_Dialog02");

                // The second dialog ignores clicks until shouldWait is cleared after
                // defaultTimeBetweenSteps.
                shouldWait = true;
                Invoke("WaitForStepEnd", defaultTimeBetweenSteps);

                ChangeStep(Steps.Dialog02_Waiting);
                break;

            case Steps.Dialog02_Waiting:
                if (clickablePanelClicked && !shouldWait)
                {
                    // Unlocks exactly the four buttons locked in Init.
                    shopButton.interactable = true;
                    boostButton.interactable = true;
                    menuButton.interactable = true;
                    bebandButton.interactable = true;

                    clickablePanelClicked = false;
                    clickablePanel.onClick.RemoveAllListeners();
                    clickablePanel.gameObject.SetActive(false);
                    tutorialFrameView.Disappear();
                    ChangeStep(Steps.Finished);
                    Running();
                }

                break;

            case Steps.Finished:
                _isFinished = true;
                // Analytics and EndTutorial run only when isBeginning is set.
                if (isBeginning)
                {
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("TutStateGocha Finished");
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
    /// Every transition updates both the step and the base's integer _currentStep.
    /// </summary>
    private void ChangeStep(Steps newStep)
    {
        step = newStep;
        _currentStep = (int) step;
    }
}
