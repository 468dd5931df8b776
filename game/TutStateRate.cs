/*
 * Shows a rate prompt with ok, not now and never buttons and closes it once any of them is
 * clicked. Begin starts at DialogRate_Init, which closes open windows, hooks the three buttons,
 * locks the main buttons and shows the panel. Each click sets its flag and calls Running, which
 * then runs DialogRate_Waiting to undo that setup. Ok also calls RateGame, and ok or never go on
 * to Finished.
 */
using UnityEngine;
using UnityEngine.UI;
using GameAnalyticsSDK;

public class TutStateRate : TutorialState
{
    private Steps step;

    [Header("Necessary Objects")]
    [SerializeField]
    private Button menuButton;
    [SerializeField]
    private GameObject blackPanel;
    [SerializeField]
    private Button cinemaButton;

    [SerializeField]
    private Button leaderboard;

    [SerializeField]
    private Button ok;
    [SerializeField]
    private Button notNow;
    [SerializeField]
    private Button never;
    [SerializeField]
    private GameObject panelOfButtons;

    /// <summary>
    /// Click flags set by the button listeners; the waiting step reacts to any one of them.
    /// </summary>
    private bool okClicked = false;
    private bool neverClicked = false;
    private bool notNowClicked = false;

    protected override string saveKey { get { return "Tutorial_Rate"; } }

    /// <summary>
    /// Runs the prompt only if base.Begin succeeds; otherwise nothing is shown and false is
    /// returned.
    /// </summary>
    public override bool Begin()
    {
        bool result = base.Begin();
        if (!result) return false;

        step = Steps.DialogRate_Init;

        Running();
        return true;
    }
    protected override void Running()
    {
        base.Running();
        switch (step)
        {
            #region DialogRate

            case Steps.DialogRate_Init:
                GUIManager.instance.CloseAllOpenWindows();
                // Listeners are added on every Init and removed with RemoveAllListeners in the
                // waiting step, so a prompt shown again after "not now" does not stack duplicate
                // handlers.
                ok.onClick.AddListener
                (
                    delegate ()
                    {
                        okClicked = true;
                        Running();
                    }
                );
                notNow.onClick.AddListener
               (
                   delegate ()
                   {
                       notNowClicked = true;
                       Running();
                   }
               );

                never.onClick.AddListener
              (
                  delegate ()
                  {
                      neverClicked = true;
                      Running();
                  }
              );

                
                // The leaderboard is not locked here, yet it is set interactable when the prompt
                // closes.
                shopButton.interactable = false;
                boostButton.interactable = false;
                menuButton.interactable = false;
                cinemaButton.interactable = false;

                panelOfButtons.SetActive(true);
                tutorialFrameView.Appear();
                tutorialFrameView.SetInfo("Tut_Rate_Dialog");
                blackPanel.SetActive(true);
                ChangeStep(Steps.DialogRate_Waiting);
                break;

            case Steps.DialogRate_Waiting:
                if (okClicked || notNowClicked || neverClicked)
                {
                    tutorialFrameView.Disappear();
                    blackPanel.SetActive(false);
                    ok.onClick.RemoveAllListeners();
                    never.onClick.RemoveAllListeners();
                    notNow.onClick.RemoveAllListeners();
                    menuButton.interactable = true;
                    shopButton.interactable = true;
                    boostButton.interactable = true;
                    leaderboard.interactable = true;
                    cinemaButton.interactable = true;
                    panelOfButtons.SetActive(false);
                    // "Not now" restores the UI and ends the tutorial mode without finishing.
                    // _isFinished stays false, so the prompt can appear again after a later Begin.
                    if (notNowClicked)
                    {
                        notNowClicked = false;
                        EndTutorial();
                        return;
                    }
                    // Only ok opens the rating; never reaches Finished without it, so both ok and
                    // never mark the tutorial finished.
                    if (okClicked)
                    {
                        GUIManager.instance.RateGame();
                    }
                   
                    ChangeStep(Steps.Finished);
                    Running();
                }
                break;

            #endregion

            case Steps.Finished:
                _isFinished = true;
                if (isBeginning)
                {
                    // okClicked is appended as True or False, so the event name tells ok apart
                    // from never.
                    GameAnalytics.NewDesignEvent("TutRate Finished And ok pressed = " + okClicked);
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
    /// Keeps _currentStep equal to the numeric Steps value: 0, 1 or 2.
    /// </summary>
    private void ChangeStep(Steps newStep)
    {
        step = newStep;
        _currentStep = (int)step;
    }

    private enum Steps
    {
        DialogRate_Init, DialogRate_Waiting, Finished
    }
}
