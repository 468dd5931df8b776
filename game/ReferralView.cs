/*
 * Shows the player's invitation code, follower counts and referral rewards, and lets them enter a
 * friend's code, claim follower prizes or share their own code. Loading opens the window behind a
 * spinner overlay, and Open(ReferralData) later hides the overlay and fills every field from the
 * data. Open keeps that data in _refData, which the button handlers wired in Awake read when
 * clicked. Claiming a prize goes through UserManager with success and error callbacks, and
 * UpdateBonusPrizeSection then re-syncs the bonus display with the changed data.
 */
using GameAnalyticsSDK;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using Parse;


public class ReferralView : BaseWindow
{
	#region UI components
	[SerializeField] Text _userCode;
	[SerializeField] PersianText _followersCount;
	[SerializeField] PersianText _followersToBonusCount;
	[SerializeField] PersianText _shemshCount;
	[SerializeField] PersianText _ticketCount;
	[SerializeField] Button _enterCodeBtn;
	[SerializeField] Button _followersPrizeBtn;
	[SerializeField] Button _shareBtn;
	[SerializeField] GameObject _countToBonusPrizeSection;
	[SerializeField] GameObject _reachBonusRewardText;
	[SerializeField] GameObject _ticketObject;
	[SerializeField] GameObject _recordSection;
	[SerializeField] GameObject _noRecordTextObj;
	[SerializeField] GameObject _loadingBack;
	[SerializeField] LoadingObject _loadingObject;
	[SerializeField] TextLocalization _enterCodeSectionText;
	[SerializeField] ReferralPrizeView _prizeView;
	[SerializeField] EnterInvitationCodeView _enterCodeView;
	#endregion

	#region members

	/// <summary>
	/// Set by Open and read by each of the three button handlers, so Open must have run before any
	/// of those buttons is clicked.
	/// </summary>
	private ReferralData _refData;

	#endregion

	#region inherited
	protected override void Awake()
	{
		base.Awake();
		_enterCodeBtn.onClick.AddListener(() =>
			{
				_enterCodeView.Open(_refData.getInvitedReward, OnEnterCodeSuccessful);
			});

		_followersPrizeBtn.onClick.AddListener(() =>
			{
				// The button stays disabled until the server answers, so a second click cannot
				// send a second prize request; both callbacks turn it back on.
				_followersPrizeBtn.interactable = false;
				UserManager.instance.GetFollowersPrize(() =>
					{
						_prizeView.Open("ReferralPrizeForInvitingInfo", _refData.newFollowers, _refData.invitationReward,
							_refData.bonusReward, _refData.numberOfBonusReached);
						// Once the prize view has shown the bonus it counts as claimed, so
						// clearing it here makes UpdateBonusPrizeSection switch back to the
						// count-to-bonus display.
						_refData.numberOfBonusReached = 0;
						UpdateBonusPrizeSection();
						_followersPrizeBtn.gameObject.SetActive(false);
						_followersPrizeBtn.interactable = true;
					},
					(error) =>
					{
						_followersPrizeBtn.interactable = true;
						GUIManager.instance._alertView.Open(error, null);
					});
			});

		_shareBtn.onClick.AddListener(() =>
		 {
			 GameAnalytics.NewDesignEvent("Invitation Code --- Try To Share");
			 Utilities.ShareInvitationCode(_refData.invitationCode, _refData.getInvitedReward.shemsh, _refData.getInvitedReward.ticket);
		 });
	}
	#endregion

	#region public methods

	/// <summary>
	/// Opens the window in its waiting state; the spinner keeps running until Open(ReferralData)
	/// stops it.
	/// </summary>
	internal void Loading()
	{
		base.Open();
		SetEnableForLoading(true);
	}
	
	public void Open(ReferralData data)
	{
		SetEnableForLoading(false);

		GUIManager.instance._headerView.SetHeader("ReferralViewHeader");

		_refData = data;

		_userCode.text = data.invitationCode;

		_followersCount.SetText(data.followersCount.ToString());
		_followersToBonusCount.SetText(data.bonusReqFollowers.ToString());
		UpdateBonusPrizeSection();
		_shemshCount.SetText(_refData.invitationReward.shemsh.ToString());
		// The ticket row is hidden first and shown only for a positive ticket reward, so a reward
		// of 0 tickets leaves no stale count from an earlier opening.
		_ticketObject.SetActive(false);
		if (_refData.invitationReward.ticket > 0) {
			_ticketObject.SetActive(true);
			_ticketCount.SetText(_refData.invitationReward.ticket.ToString());
		}

		// With no followers, the records list gives way to a no-record text.
		if (_refData.followersCount == 0)
		{
			_recordSection.SetActive(false);
			_noRecordTextObj.SetActive(true);
		}
		else
		{
			_recordSection.gameObject.SetActive(true);
			_noRecordTextObj.SetActive(false);
		}

		_enterCodeBtn.gameObject.SetActive(!data.invitationGiftUsed);

		if(data.invitationGiftUsed)
		{
			_enterCodeSectionText.SetText(true, "InvitationCodeUsed");
		}

		// The claim button needs both new followers and a non-zero total: newFollowers 2 with
		// followersCount 5 shows it, while newFollowers 2 with followersCount 0 hides it.
		_followersPrizeBtn.gameObject.SetActive(_refData.newFollowers > 0 && _refData.followersCount > 0);
		SendOpenEvent();
	}

	public override void Close()
	{
		base.Close();
		GUIManager.instance._headerView.CloseHeader();
	}

	#endregion

	#region private

	/// <summary>
	/// Toggles the overlay and its spinner together, so the spinner runs only while the overlay is
	/// visible.
	/// </summary>
	private void SetEnableForLoading(bool value)
	{
		_loadingBack.SetActive(value);
		if (value)
		{
			_loadingObject.StartLoading();
		}
		else
		{
			_loadingObject.StopLoading();
		}
	}


	/// <summary>
	/// Passed to the enter-code view as its success callback; it leaves the section looking as Open
	/// shows it when invitationGiftUsed is already set.
	/// </summary>
	private void OnEnterCodeSuccessful()
	{
		_enterCodeBtn.gameObject.SetActive(false);
		_enterCodeSectionText.SetText(true, "InvitationCodeUsed");
	}

	/// <summary>
	/// Any number of reached bonuses above zero replaces the countdown to the next bonus with the
	/// reached-bonus text.
	/// </summary>
	private void UpdateBonusPrizeSection()
	{
		if (_refData.numberOfBonusReached > 0)
		{
			_countToBonusPrizeSection.SetActive(false);
			_reachBonusRewardText.SetActive(true);
		}
		else
		{
			_countToBonusPrizeSection.SetActive(true);
			_reachBonusRewardText.SetActive(false);
		}
	}
	#endregion
}
