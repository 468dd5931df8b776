/*
 * Runs the agreement tutorial as a step machine. It locks the main buttons and shows a dialog,
 * then counts one-second ticks until the reading time has passed. Next it shows an agreement panel
 * whose checkbox toggles the ok button. Clicking ok restores the buttons, hides the frame and
 * marks the tutorial finished. Running is re-entered from Begin, from tick chats and from the ok
 * listener, and each call acts according to the current step.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutStateAgreement : TutorialState
{
    #region procedures
    enum Steps
    {
        DialogAgreement_Init,
        DialogAgreement_Waiting,
        WaitToClickOk,
        Finished
    }
    #endregion

    [SerializeField]
    [Header("Necessary Objects")]
    Button menuButton, cinemaButton, leaderboard;
    [SerializeField]
    GameObject blackPanel;
    [SerializeField]
    Button ok;
    [SerializeField]
    GameObject agreePanel;
    [SerializeField]
    Button agreeCheckBox;
    [SerializeField]
    Image agreeCheckBoxSign;
    [SerializeField]
    Button levelUpButton;

    [SerializeField]
    int timeToReadIt = 7;
    Steps step;
    /// <summary>
    /// Counts seconds, raised by one for each OneSecTick chat while this state is registered.
    /// </summary>
    int timer = 0;

    bool okClicked = false;

    protected override string saveKey
    {
        get
        {
            return "Tutorial_Agreement";
        }
    }
    public override bool Begin()
    {
        // Declines when the base class declines; otherwise it restarts from the first step and
        // runs it at once.
        if (!base.Begin()) return false;

        step = Steps.DialogAgreement_Init;
        Running();
        return true;
    }
    /// <summary>
    /// Each step either waits for a later call, from a tick or a click, or changes step and calls
    /// itself again to continue at once.
    /// </summary>
    protected override void Running()
    {
        base.Running();
        switch (step)
        {
            case Steps.DialogAgreement_Init:
                GUIManager.instance.CloseAllOpenWindows();
                // While registered, ReceivedChat raises the timer and reruns this method every
                // second.
                ChatRoom.Register(this, ChatType.OneSecTick);
                timer = 0;
                clickablePanel.gameObject.SetActive(true);
                ok.interactable = false;
                shopButton.interactable = false;
                boostButton.transform.parent.gameObject.SetActive(false);
                menuButton.interactable = false;
                cinemaButton.interactable = false;
                leaderboard.interactable = false;
                levelUpButton.interactable = false;
                UserManager.instance.ClearCity();
                tutorialFrameView.Appear();
                tutorialFrameView.SetInfo("Tut_Agreement_Dialog");
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Agreement Tutorial Appears");
                blackPanel.SetActive(true);
                // The waiting step first runs on the next tick, not in this call.
                ChangeStep(Steps.DialogAgreement_Waiting);

                break;
            case Steps.DialogAgreement_Waiting:
                levelUpButton.interactable = false;
                // The check is strictly greater, so with timeToReadIt 7 this branch runs on the
                // eighth tick.
                if (timer > timeToReadIt)
                {
                    // Unregistering stops the ticks, so this branch runs only once.
                    ChatRoom.UnRegister(this, ChatType.OneSecTick);
                    clickablePanel.gameObject.SetActive(false);
                    ok.interactable = false;

                    // The listener reruns Running so that the WaitToClickOk step sees okClicked.
                    ok.onClick.AddListener(() => {
                        okClicked = true;
                        Running();
                    });

                    agreePanel.gameObject.SetActive(true);
                    // Each click flips the sign and ok's interactable state together. Ok starts
                    // disabled above, so the two stay paired as long as the sign starts hidden.
                    agreeCheckBox.onClick.AddListener(() => {
                        agreeCheckBoxSign.gameObject.SetActive(!agreeCheckBoxSign.gameObject.activeSelf);
                        ok.interactable = !ok.interactable;
                    });

                    ChangeStep(Steps.WaitToClickOk);
                }
                break;

            case Steps.WaitToClickOk:
                if (okClicked) {
                    blackPanel.SetActive(false);
                    menuButton.interactable = true;
                    shopButton.interactable = true;
                    leaderboard.interactable = true;
                    cinemaButton.interactable = true;
                    levelUpButton.interactable = true;
                    tutorialFrameView.Disappear(() =>
                    {
                        agreePanel.gameObject.SetActive(false);
                        tutorialFrameView.gameObject.SetActive(false);
                    });
                    // Removing the listener stops later clicks from re-entering Running.
                    ok.onClick.RemoveAllListeners();
                    ok.gameObject.SetActive(false);
                    ChangeStep(Steps.Finished);
                    Running();
                }
                break;
            case Steps.Finished:
                _isFinished = true;
                // _isFinished is set either way; the tutorial is ended, logged and
                // AgreementFinished is broadcast only when isBeginning is true.
                if (isBeginning)
                {
                    EndTutorial();
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Agreement Tutorial Finished");
                    ChatRoom.Chat(new ChatEventArgs(ChatType.AgreementFinished));
                }
                break;
        }
    }

    public override void Sleep()
    {
        base.Sleep();
    }

    /// <summary>
    /// Mirrors the step into the inherited _currentStep as its enum ordinal.
    /// </summary>
    void ChangeStep(Steps newStep)
    {
        step = newStep;
        _currentStep = (int)step;
    }

    public override void ReceivedChat(ChatEventArgs receivedArgs)
    {
        base.ReceivedChat(receivedArgs);
        // Other chat types are handled by the base class only.
        if (receivedArgs.chatType == ChatType.OneSecTick)
        {
            timer++;
            Running();
        }
    }
}
