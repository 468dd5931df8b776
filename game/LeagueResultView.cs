/*
 * Steps through a league result as a state machine. Each GoToNextState call adds one to
 * _currentState and runs that state's step. Advances come from clicks on the full-screen panel,
 * from iTween completion of the league image flip, from reward box callbacks and from the prize
 * request result. The order is previous rank, new league, tokens, reward box, prize request, box
 * opening, prize text, end. Both close buttons stay disabled until a branch re-enables them.
 * Closing broadcasts UpdateChatProcessed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityPersianSupport;

public class LeagueResultView : BaseWindow
{
    [SerializeField] private Image _leagueImage;
    [SerializeField] private Button _clickablePanel;
    [SerializeField] private PersianText _infoText;
    [SerializeField] private LeagueRewardBox _rewardBox;
    [SerializeField] private LoadingObject _loadingObject;
    [SerializeField] private GameObject _tokenObject;
    [SerializeField] private TextLocalization _tokenCount;

    /// <summary>
    /// Declaration order is the run order, because GoToNextState increments the value. Branches
    /// that skip steps assign _currentState directly.
    /// </summary>
    private enum States
    {
        None,
        ShowOldLeague,
        WaitForOldLeagueClick,
        ShowNewLeague,
        WaitForNewLeagueClick,
        TokenSection,
        RewardSection,
        WaitToSendingRequestClicked,
        SendingRewardRequest,
        OpenBox,
        OpenBoxDone,
        End
    }

    private States _currentState;
    private LeagueResult _result;
    private LeagueResultData _resultData;

    public void Open(LeagueResultData resultData, LeagueResult result)
    {
        base.Open();
        _result = result;
        _resultData = resultData;
        SoundManager.instance.PlaySoundEffect(SoundEffectType.LeagueResult);
        SetClickablePanel(true);
        // Resetting to None makes the first GoToNextState land on ShowOldLeague. This also
        // restarts cleanly if the window is reopened.
        _currentState = States.None;
        GoToNextState();
        _closeButton.interactable = false;
        GUIManager.instance._closeButton.interactable = false;
    }

    public override void Close()
    {
        base.Close();
        ChatRoom.Chat(new ChatEventArgs(ChatType.UpdateChatProcessed));
    }

    private void GoToNextState()
    {
        // A call after End increments past the last member and falls into default, doing nothing.
        _currentState++;
        switch (_currentState)
        {
            case States.None:
                break;
            // The image flip started here calls GoToNextState on completion, moving on to
            // WaitForOldLeagueClick without a click.
            case States.ShowOldLeague:
                ShowPreviousLeagueRank();
                break;
            case States.WaitForOldLeagueClick:
                _clickablePanel.interactable = true;
                break;
            // This flip also advances by itself when done, to WaitForNewLeagueClick.
            case States.ShowNewLeague:
                _clickablePanel.interactable = false;
                ShowNewLeague();
                break;
            case States.WaitForNewLeagueClick:
                // A Failed or Stay result with no tokens ends here. The panel is hidden, the close
                // buttons are enabled and the state stays at WaitForNewLeagueClick.
                if (_resultData.state == LeagueFailerState.Failed || _resultData.state == LeagueFailerState.Stay)
                {
                    if (_resultData.tokenCount <= 0)
                    {
                        SetClickablePanel(false);
                        _closeButton.interactable = true;
                        GUIManager.instance._closeButton.interactable = true;
                        return;
                    }
                }

                _clickablePanel.interactable = true;

                // With no tokens, setting TokenSection makes the next click's increment land on
                // RewardSection, so the token screen is skipped.
                if (_resultData.tokenCount <= 0)
                    _currentState = States.TokenSection;
                break;

            // Failed or Stay results stop after the tokens. Only other results go on to the reward
            // box.
            case States.TokenSection:
                ShowTickets();
                if (_resultData.state == LeagueFailerState.Failed || _resultData.state == LeagueFailerState.Stay)
                {
                    SetClickablePanel(false);
                    _closeButton.interactable = true;
                    GUIManager.instance._closeButton.interactable = true;
                    return;
                }

                _clickablePanel.interactable = true;
                break;
            case States.RewardSection:
                _clickablePanel.interactable = false;
                _tokenObject.SetActive(false);
                _leagueImage.gameObject.SetActive(false);
                _infoText.text = string.Empty;
                // The box uses the old league's first letter for its sprites. Its appear callback
                // advances to WaitToSendingRequestClicked.
                _rewardBox.Appear(_resultData.oldLeague[0].ToString(),_resultData.shemsh, GoToNextState);
                break;
            case States.WaitToSendingRequestClicked:
                _clickablePanel.interactable = true;
                break;
            case States.SendingRewardRequest:
                _clickablePanel.interactable = false;
                _loadingObject.StartLoading();
                // The next step comes from OnPrizeResultCome, not from a click.
                _result.SendPrizeRequest(OnPrizeResultCome);
                break;
            case States.OpenBox:
                _clickablePanel.interactable = false;
                // The box's open callback advances to OpenBoxDone.
                _rewardBox.Open(GoToNextState);
                break;
            // Shows the prize text, then moves straight on to End.
            case States.OpenBoxDone:
                _infoText.SetText(LocalizationManager.instance.GetString("LeagueResult_Prize",_resultData.shemsh));
                GoToNextState();
                break;
            case States.End:
                // Only the window's own close button is enabled here. The GUIManager close button
                // was already re-enabled in OnPrizeResultCome.
                SetClickablePanel(false);
                _closeButton.interactable = true;
                break;
            default:
                break;
        }
    }

    private void ShowTickets()
    {
        _leagueImage.gameObject.SetActive(false);
        _tokenObject.SetActive(true);
        _tokenCount.SetText(true, "Token_RewardCount", _resultData.tokenCount);
        _infoText.SetText(LocalizationManager.instance.GetString("LeagueResult_Token",_resultData.tokenCount));
        // Unlike the league image, this flip has no completion callback, so leaving the token
        // screen needs a panel click.
        iTween.ScaleFrom(_tokenObject, iTween.Hash("scale", new Vector3(1, -1, 1), "time", 0.5f));
        SoundManager.instance.PlaySoundEffect(SoundEffectType.SpriteRotator);

    }

    private void ShowPreviousLeagueRank()
    {
        _leagueImage.gameObject.SetActive(true);
        SetLeagueImage(_resultData.oldLeague);
        // The text shows the rank number first, then the Persian-fixed label.
        _infoText.text = string.Format("{0} : {1}", _resultData.previousRank, PersianFixer.FixText(LocalizationManager.instance.GetString("LeagueResult_PreviousRank")));
    }

    private void ShowNewLeague()
    {
        SetLeagueImage(_resultData.newLeague);
        // The string key follows the result state. A Failed state, for example, reads
        // "LeagueResult_NewLeague_Failed".
        var localString = "LeagueResult_NewLeague_" + _resultData.state.ToString();
        _infoText.SetText(LocalizationManager.instance.GetString(localString,LocalizationManager.instance.GetString(_resultData.newLeague)));
    }

    /// <summary>
    /// On success SendingRewardRequest + 1 gives OpenBox. On failure, jumping to OpenBoxDone makes
    /// the increment land on End, skipping the box opening and the prize text.
    /// </summary>
    private void OnPrizeResultCome(bool succeeded)
    {
        _loadingObject.StopLoading();
        GUIManager.instance._closeButton.interactable = true;
        if (succeeded)
            GoToNextState();
        else
        {
            _currentState = States.OpenBoxDone;
            GoToNextState();
        }
    }

    private void SetLeagueImage(string leagueName)
    {
        _leagueImage.sprite = SpriteProvider.instance.GetLeagueIconWithName(leagueName);
        // The flip runs from a mirrored x scale over 0.5 s. oncompletetarget makes iTween send
        // GoToNextState to this window rather than to the image object.
        iTween.ScaleFrom(_leagueImage.gameObject, iTween.Hash("scale", new Vector3(-1, 1, 1), "time", 0.5f, "oncomplete", "GoToNextState", "oncompletetarget", gameObject));
        SoundManager.instance.PlaySoundEffect(SoundEffectType.SpriteRotator);
    }

    /// <summary>
    /// True shows the panel with one click listener that advances the state but starts
    /// non-interactive; a listener left by a result closed midway (back key) is removed first.
    /// False resets it and removes all listeners.
    /// </summary>
    private void SetClickablePanel(bool value)
    {
        if (value)
        {
            _clickablePanel.gameObject.SetActive(true);
            _clickablePanel.onClick.RemoveAllListeners();
            _clickablePanel.onClick.AddListener(() => { GoToNextState(); });
            _clickablePanel.interactable = false;
        }
        else
        {
            _clickablePanel.interactable = true;
            _clickablePanel.onClick.RemoveAllListeners();
            _clickablePanel.gameObject.SetActive(false);
        }
    }
}
