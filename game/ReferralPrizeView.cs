/*
 * Reveals referral rewards step by step as a linear state machine. Open computes ticket and shemsh
 * totals and starts the sequence, and each GoToNextState call advances exactly one state. Calls
 * come from the clickable panel during wait states, from iTween and reward-box completion
 * callbacks during animations, and from a ShemshSectionUpdate chat after a grant. The main prize
 * and then the bonus each show an intro, optional tickets and a shemsh box; End restores the close
 * buttons and closes the window.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;

public class ReferralPrizeView : BaseWindow
{
	[SerializeField]
	private Button _clickablePanel;
	[SerializeField]
	private GameObject _tokenObject;
	[SerializeField]
	private LoadingObject _loadingObject ;
	[SerializeField]
	private LeagueRewardBox _rewardBox;
	[SerializeField]
	private TextLocalization _introInfoTxt;
	[SerializeField]
	private TextLocalization _tokenCount;
	[SerializeField]
	private TextLocalization _prizeInfoTxt;

	[SerializeField]
	private GameObject _bonusInfo;
	
	private int _bonusTicketCount;
	private int _bonusShemshCount;
	private ObscuredInt _sumOfTicket = 0;
	private ObscuredInt _sumOfShemsh = 0;

	private ObscuredInt _numberOfNewFollowers;
	private string _prizeInfo;
	private ReferralReward _refReward;
	private States _currentState;

	public void Open(string prizeInfo, int numberOfNewFollowers , ReferralReward refReward,ReferralReward bonusReward,int numberOfBonusReached = 0)
	{
        base.Open();
		
		_prizeInfo = prizeInfo;
		_refReward = refReward;
		_numberOfNewFollowers = numberOfNewFollowers;
		// With followers above zero, each reward is multiplied by the count; otherwise the single
		// reward is used. For example, 3 followers at 5 tickets each gives 15, and zero followers
		// gives 5. Bonus totals are the bonus reward times numberOfBonusReached, so the default of
		// 0 gives 0.
		_sumOfTicket = _numberOfNewFollowers > 0 ? _refReward.ticket * _numberOfNewFollowers : _refReward.ticket;
		_sumOfShemsh = _numberOfNewFollowers > 0 ? _refReward.shemsh * _numberOfNewFollowers : _refReward.shemsh;
		_bonusShemshCount = bonusReward.shemsh * numberOfBonusReached;
		_bonusTicketCount = bonusReward.ticket * numberOfBonusReached;

        SoundManager.instance.PlaySoundEffect(SoundEffectType.LeagueResult);
		SetClickablePanel(true);
		_prizeInfoTxt.Clear();
		_bonusInfo.SetActive(false);
		// Starting from None, the increment in GoToNextState lands on ShowPrizeInfo.
		_currentState = States.None;
		GoToNextState();
		_closeButton.interactable = false;
		GUIManager.instance._closeButton.interactable = false;
    }

	/// <summary>
	/// Advances by incrementing the enum, so the declaration order of States is the sequence. Wait
	/// states only re-enable the panel, whose click calls back here; other states start an
	/// animation or action whose callback does.
	/// </summary>
	void GoToNextState()
	{
		_currentState += 1;
		switch (_currentState)
		{
			case States.None:
				break;
			case States.ShowPrizeInfo:
				ShowPrizeInfo();
				break;
			case States.WaitForPrizeInfoShown:
				_clickablePanel.interactable = true;
				break;
			case States.ShowToken:
				_introInfoTxt.gameObject.SetActive(false);
				if (_sumOfTicket > 0)
				{
					ShowTickets(true, _sumOfTicket);
				}
				else
				{
					// With no tickets, this jumps to the wait state and recurses once, landing on
					// PrizeBoxCome without a click.
					_currentState = States.WaitForShowTicket;
					GoToNextState();
				}
				break;
			case States.WaitForShowTicket:
				_clickablePanel.interactable = true;
				break;
			case States.PrizeBoxCome:
				ShowTickets(false,0);
				_rewardBox.Appear("A",_sumOfShemsh, GoToNextState);
				break;
			case States.WaitToClickOnBox:
				_clickablePanel.interactable = true;
				break;
			case States.OpenBox:
				_rewardBox.Open( GoToNextState);
				break;
			case States.GivePrizeInbox:
				// Grants the shemsh through chat, then registers for the ShemshSectionUpdate that
				// ReceivedChat turns into the next step.
				OnBoxOpened(_sumOfShemsh);
				_prizeInfoTxt.SetText(true, "LeagueResult_Prize", _sumOfShemsh);
				ChatRoom.Register(this, ChatType.ShemshSectionUpdate);
				break;
			case States.ShemshUpdated:
				_clickablePanel.interactable = true;
				// Unregistering here stops later section updates from advancing the machine.
				ChatRoom.UnRegister(this, ChatType.ShemshSectionUpdate);
				break;
			case States.BonusRewardInfo:
				_rewardBox.Disapear();
				_prizeInfoTxt.Clear();
				_bonusInfo.SetActive(true);
				ShowBonusRewardInfo();
				break;
			case States.WaitForBonusRewardInfo:
				_clickablePanel.interactable = true;
				break;
			case States.ShowBonusTicket:
				_bonusInfo.SetActive(false);
				if (_bonusTicketCount > 0)
				{
					ShowTickets(true, _bonusTicketCount);
				}
				else
				{
					// The same skip as for the main tickets; it lands on PrizeBonusBoxCome.
					_currentState = States.WaitForShowBonusTicket;
					GoToNextState();
				}
				break;
			case States.WaitForShowBonusTicket:
				_clickablePanel.interactable = true;
				break;
			case States.PrizeBonusBoxCome:
				ShowTickets(false,0);
				_rewardBox.Appear("D",_bonusShemshCount, GoToNextState);
				break;
			case States.WaitToClickOnBonusBox:
				_clickablePanel.interactable = true;
				break;
			case States.OpenBonusBox:
				_rewardBox.Open( GoToNextState);
				break;
			case States.GivePrizeInBonusbox:
                OnBoxOpened(_bonusShemshCount);
				_prizeInfoTxt.SetText(true, "LeagueResult_Prize", _bonusShemshCount);
				ChatRoom.Register(this, ChatType.ShemshSectionUpdate);
				break;
			case States.ShemshUpdatedForBonus:
				_clickablePanel.interactable = true;
				ChatRoom.UnRegister(this, ChatType.ShemshSectionUpdate);
				break;
			case States.End:
				SetClickablePanel(false);
				_closeButton.interactable = true;
				GUIManager.instance._closeButton.interactable = true;
				_rewardBox.Disapear();
				_prizeInfoTxt.Clear();
				Close();
				break;
			
			default:
			break;
		}
	}

	void ShowPrizeInfo()
	{
		_introInfoTxt.gameObject.SetActive(true);
		if (_numberOfNewFollowers > 0)
		{
			_introInfoTxt.SetText(true, _prizeInfo, _numberOfNewFollowers);
		}
		else
		{
			_introInfoTxt.SetText(true, _prizeInfo);
		}

		// When the spring scale-in finishes, iTween sends GoToNextState to this object, moving on
		// to WaitForPrizeInfoShown.
		iTween.ScaleFrom(_introInfoTxt.gameObject, iTween.Hash("easetype", iTween.EaseType.spring, "scale", new Vector3(0, 0, 0), "time", 0.4f, "oncomplete", "GoToNextState", "oncompletetarget", gameObject));
    }

	void ShowTickets(bool show, int numberOfTickets)
	{
		if (show)
		{
			_tokenObject.SetActive(true);
			_tokenCount.SetText(true, "Token_RewardCount", numberOfTickets);
			_prizeInfoTxt.SetText(true, "LeagueResult_Token", numberOfTickets);
			// Scaling from a y of -1 flips the token in; on completion it advances to the matching
			// wait state.
			iTween.ScaleFrom(_tokenObject, iTween.Hash("scale", new Vector3(1, -1, 1), "time", 0.5f, "oncomplete", "GoToNextState", "oncompletetarget", gameObject));
        }
        else
        {
			_prizeInfoTxt.Clear();
			_tokenObject.SetActive(false);
		}
	}

	/// <summary>
	/// Two ShemshCrafted chats go out: first with the amount, then with zero.
	/// </summary>
	void OnBoxOpened(int shemshCount)
    {
		GiveShemsh(shemshCount);
		GiveShemsh(0);
	}
	
	void ShowBonusRewardInfo()
	{
		iTween.ScaleFrom(_bonusInfo, iTween.Hash("easetype", iTween.EaseType.spring, "scale", new Vector3(0, 0, 0), "time", 0.5f, "oncomplete", "GoToNextState", "oncompletetarget", gameObject));
	}

	void GiveShemsh(int count)
	{
		ChatRoom.Chat(new ChatEventArgs
		{
			chatType = ChatType.ShemshCrafted,
			intValue = count,
		});
    }

    void SetClickablePanel(bool value)
    {
        if (value)
        {
            _clickablePanel.gameObject.SetActive(true);
            // One listener: one left by a prize closed midway (back key) is removed; End removes it.
            _clickablePanel.onClick.RemoveAllListeners();
            // Clicks only arrive in Wait states, whose successors start animations, so disabling
            // after the call keeps the panel off until the next Wait state turns it back on.
            _clickablePanel.onClick.AddListener(() =>
            {
                GoToNextState();
                _clickablePanel.interactable = false;
            });
            _clickablePanel.interactable = false;
        }
        else
        {
            _clickablePanel.interactable = true;
            _clickablePanel.onClick.RemoveAllListeners();
            _clickablePanel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Only ShemshSectionUpdate advances the machine, and this view is registered for it only
    /// between the GivePrize states and the ShemshUpdated states.
    /// </summary>
    public override void ReceivedChat(ChatEventArgs receivedArgs) {
        base.ReceivedChat(receivedArgs);
		if (receivedArgs.chatType == ChatType.ShemshSectionUpdate)
		{
			GoToNextState();
        }
    }
	/// <summary>
	/// GoToNextState walks these values in order, so inserting or reordering them changes the flow;
	/// each Wait state must sit directly before the state its click should start.
	/// </summary>
	private enum States {
		None,
        ShowPrizeInfo,
		WaitForPrizeInfoShown,
		ShowToken,
		WaitForShowTicket,
		PrizeBoxCome,
		WaitToClickOnBox,
		OpenBox,
		GivePrizeInbox,
		ShemshUpdated,
		BonusRewardInfo,
		WaitForBonusRewardInfo,
		ShowBonusTicket,
		WaitForShowBonusTicket,
		PrizeBonusBoxCome,
		WaitToClickOnBonusBox,
		OpenBonusBox,
		GivePrizeInBonusbox,
		ShemshUpdatedForBonus,
		End
	}
}
