/*
 * Invitation code window. The OK button hides itself, starts a loading spinner and submits the
 * code through UserManager. On success it opens the prize view with the stored reward, restores
 * the button, runs the caller's callback and closes. On failure it shows the error, restores the
 * button and clears the input, and Open stores the reward and callback for that flow.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class EnterInvitationCodeView : BaseWindow
{
    [SerializeField] private Button _okBtn;
    [SerializeField] private LoadingObject _loadingObject;
    [SerializeField] private InputField _userCode;
    [SerializeField] private ReferralPrizeView _prizeView;

    /// <summary>
    /// True between submitting and the reply; OK and Close check it before stopping the spinner.
    /// </summary>
    private bool _loadingStarted = false;
    private Action _onEnterCodeSuccessful;
    private ReferralReward _reward;

    protected override void Awake()
    {
        base.Awake();

        _okBtn.onClick.AddListener(() =>
        {
            _loadingStarted = true;
            _loadingObject.StartLoading();
            _okBtn.gameObject.SetActive(false);
            UserManager.instance.SubmitInvitationCode(_userCode.text, OK, Failed);
        });
    }

    private void OK()
    {
        _prizeView.Open("ReferralPrizeForBeingInvitedInfo", 0, _reward, _reward);

        if(_loadingStarted)
        {
            _loadingObject.StopLoading();
            _loadingStarted = false;
            _okBtn.gameObject.SetActive(true);
        }

        if(_onEnterCodeSuccessful != null)
        {
            _onEnterCodeSuccessful();
        }

        Close();
    }

    private void Failed(string error)
    {
        GUIManager.instance._alertView.Open(error);

        _loadingStarted = false;
        _loadingObject.StopLoading();
        _okBtn.gameObject.SetActive(true);
        _userCode.text = string.Empty;
    }

    public void Open(ReferralReward reward, Action onEnterCodeSuccessful)
    {
        base.Open();
        _reward = reward;
        _onEnterCodeSuccessful = onEnterCodeSuccessful;

        _loadingStarted = false;
        _okBtn.gameObject.SetActive(true);
        _loadingObject.gameObject.SetActive(false);
    }
    
    public override void Close ()
    {
        // Closing mid-request only stops the spinner here; OK or Failed can still run when the
        // reply arrives.
        if(_loadingStarted)
        {
            _loadingObject.StopLoading();
            _loadingStarted = false;
        }

        base.Close ();
    }
}
