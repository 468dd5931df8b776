/*
 * Shows two click-through dialogs and then finishes. Each Initial case sets the text and a delay,
 * and each Waiting case advances on a panel click once shouldWait is clear. The single listener
 * added in Dialog01_Initial is removed in Dialog02_Waiting.
 */
using static TutorialView;
using UnityEngine;

public class TutStateComeBack : TutorialState
{
    private enum Steps
    {
        Dialog01_Initial,
        Dialog01_Waiting,
        Dialog02_Initial,
        Dialog02_Waiting,
        Finished
    }

    private Steps step;

    public override bool Begin()
    {
        if (!base.Begin())
            return false;
        
        step = Steps.Dialog01_Initial;
        Running();
        return true;
    }

    protected override string saveKey
    {
        get { return "Tutorial_ComeBack"; }
    }

    protected override void Running()
    {
        base.Running();

        switch (step)
        {
            case Steps.Dialog01_Initial:
                clickablePanel.gameObject.SetActive(true);
                // The listener sets the click flag and re-runs the current step, so it serves both
                // dialogs.
                clickablePanel.onClick.AddListener(() =>
                {
                    clickablePanelClicked = true;
                    Running();
                });

                tutorialFrameView.Appear();
                tutorialFrameView.SetInfo("Tut_ComeBack_Dialog01");

                shouldWait = true;
                Invoke("WaitForStepEnd", defaultTimeBetweenSteps);

                ChangeStep(Steps.Dialog01_Waiting);
                break;

            case Steps.Dialog01_Waiting:
                if (clickablePanelClicked && !shouldWait)
                {
                    // The flag is reset so the click that closed the first dialog does not also
                    // close the second.
                    clickablePanelClicked = false;
                    ChangeStep(Steps.Dialog02_Initial);
                    Running();
                }

                break;

            case Steps.Dialog02_Initial:
                tutorialFrameView.SetInfo("Tut_ComeBack_Dialog02");

                // A click before the delay ends is held in the flag but ignored until shouldWait
                // is cleared.
                shouldWait = true;
                Invoke("WaitForStepEnd", defaultTimeBetweenSteps);

                ChangeStep(Steps.Dialog02_Waiting);
                break;

            case Steps.Dialog02_Waiting:
                if (clickablePanelClicked && !shouldWait)
                {
                    clickablePanel.onClick.RemoveAllListeners();
                    clickablePanel.gameObject.SetActive(false);
                    clickablePanelClicked = false;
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
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("TutStateComeBack Finished");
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
    /// Keeps the step and the base's _currentStep together, so enum order decides the stored
    /// number.
    /// </summary>
    private void ChangeStep(Steps newStep)
    {
        step = newStep;
        _currentStep = (int) step;
    }
}
