/*
 * Fetches and shows referral data when the referral section is clicked. A connectivity check gates
 * the request: once connected, the referral view shows loading and the user manager is asked for
 * the data, with OnGetData or OnFail as callbacks. OnGetData parses the JSON reply, derives the
 * bonus figures from the reply's formula string, and opens the referral view with the result. A
 * separate follower-info chat either opens the follower info view or reports the chat as
 * processed.
 */
using Newtonsoft.Json;
using UnityEngine;

public class Referral : BaseView
{
	private void OnReferralSectionClicked()
	{
		InternetConnectionChecker.instance.CkeckInternetConnection((bool connected) => {
			if (connected)
			{
				TryToGetData();
			}
			else
			{
				GUIManager.instance._alertView.Open("NotConnectedToInternet");
			}
		});
	}
	
	private void TryToGetData()
	{
		GUIManager.instance._referralView.Loading();
		UserManager.instance.GetReferralSectionData(OnGetData,OnFail);
	}

	private void OnGetData(string dataString)
	{
		// Both counts are computed locally and overwrite whatever the JSON held.
		ReferralData data = JsonConvert.DeserializeObject<ReferralData>(dataString);
		data.bonusReqFollowers = CalculateNextBonusReq(data);
		data.numberOfBonusReached = CalculateNumberOfBonusReached(data);
		GUIManager.instance._referralView.Open(data);
	}

	// this value is the diffrent from followers count remaining for next bonus
	private int CalculateNextBonusReq(ReferralData refData)
	{
		// Indices start at 1, so formula index 0 is never evaluated. The loop ends only once the
		// formula value exceeds followers: for "{0}*5" and 12 followers it stops at index 3 (15)
		// and returns 3.
		CodeStage.AntiCheat.ObscuredTypes.ObscuredInt exponenet = 1;
		int followers = refData.followersCount;
		string formula = refData.bonusRewardFormula;

		while (followers >= CalculateFormula(formula, exponenet))
		{
			exponenet++;
		}
		return CalculateFormula(formula, exponenet) - followers;
	}

	/// <summary>
	/// string.Format puts number in place of {0}, so "{0}*5" with 3 is evaluated as "3*5", giving
	/// 15.
	/// </summary>
	private int CalculateFormula(string formula, int number)
	{
		// The cast truncates any fractional result.
		return (int)Utilities.EvaluateExpression(string.Format(formula, number));
	}

	/// <summary>
	/// Counts thresholds crossed by the new followers. For "{0}*5", 12 followers and 4 new: before
	/// (8) the index stops at 2, after (12) at 3, so it returns 1.
	/// </summary>
	private int CalculateNumberOfBonusReached(ReferralData refData)
	{
		CodeStage.AntiCheat.ObscuredTypes.ObscuredInt exponentBefore = 1;
		int followers = refData.followersCount;
		int newFollowers = refData.newFollowers;
		string formula = refData.bonusRewardFormula;

		while (followers-newFollowers >= CalculateFormula(formula, exponentBefore))
		{
			exponentBefore++;
		}

		// This is the same search as the count before the new followers, but it runs on the full
		// follower count.
		CodeStage.AntiCheat.ObscuredTypes.ObscuredInt exponentAfter = 1;
		while (followers >= CalculateFormula(formula, exponentAfter))
		{
			exponentAfter++;
		}
		return (int)exponentAfter - (int)exponentBefore;


	}  

	private void OnFail(string errorString)
	{
		GUIManager.instance._alertView.Open(errorString);
	}

	private void NewFollowersInfoReceived(string followerString)
	{
		// Only emptiness matters. The text itself is not shown.
		if (!string.IsNullOrEmpty(followerString))
			GUIManager.instance._followerInfoView.Open("NewFollowerText");
		else
			ChatRoom.Chat(new ChatEventArgs(ChatType.UpdateChatProcessed));

	}

	#region Overrides of BaseView ************************************

	public override string GetName()
	{
		return "Referral";
	}

	public override void ReceivedChat(ChatEventArgs receivedArgs)
	{
		base.ReceivedChat(receivedArgs);
		if (receivedArgs.chatType == ChatType.ReferralSectionClicked)
		{
			OnReferralSectionClicked();
		}
		else if (receivedArgs.chatType == ChatType.GetFollowersInfo)
		{
			// Expects at least one entry in stringValue. An empty array throws here.
			NewFollowersInfoReceived(receivedArgs.stringValue[0]);
		}
	}

	public override void RegisterInChatRoom()
	{
		base.RegisterInChatRoom();

		ChatRoom.Register(this, ChatType.GetFollowersInfo);
		ChatRoom.Register(this, ChatType.ReferralSectionClicked);
	}
	#endregion
}

/// <summary>
/// JsonConvert fills these fields from the referral reply, and each of the three reward fields is
/// read as a nested ReferralReward object.
/// </summary>
public class ReferralData
{
	public int newFollowers;
	public int followersCount;
	public int bonusReqFollowers;
	public int numberOfBonusReached;
	public bool invitationGiftUsed;
	public string invitationCode;
	public string bonusRewardFormula;
	public ReferralReward bonusReward;
	public ReferralReward invitationReward;
	public ReferralReward getInvitedReward;
}

public class ReferralReward
{
	public int shemsh;
	public int ticket;
}
