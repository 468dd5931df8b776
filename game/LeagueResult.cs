/*
 * Receives league result JSON and opens the result view with it, then later claims the prize. The
 * claim goes to the server through UserManager, and the outcome reaches the caller's callback as
 * true or false.
 */
using UnityEngine;
using Newtonsoft.Json;
using System;

public class LeagueResult : MonoBehaviour, IParticipant
{

	private Action<bool> onPrizeResultCome;
	/// <summary>
	/// Starts empty, so a prize claimed before any result arrives grants 0 shemsh.
	/// </summary>
	private LeagueResultData resultData = new LeagueResultData();
	private void Awake()
	{
		RegisterInChatRoom();
	}

	private void OnGetLeaugeResultInfo(string info)
	{
		if (string.IsNullOrEmpty(info))
		{
			ChatRoom.Chat(new ChatEventArgs(ChatType.UpdateChatProcessed));
			return;
		}
		resultData = JsonConvert.DeserializeObject<LeagueResultData>(info);

		GUIManager.instance._leagueResultView.Open(resultData,this);
	}

	internal void SendPrizeRequest(Action<bool> prizeResult)
	{
		// Only the latest callback is kept; a second request made before the first answers
		// replaces it.
		onPrizeResultCome = prizeResult;
		UserManager.instance.PlayerReceivedLeagueResult(OnResultSend, OnResultSendFailed);
	}

	private void OnResultSend()
	{
		// The amount goes out on ShemshCrafted before the callback runs, and a 0 follows it.
		// PlayerData passes each ShemshCrafted value to its free-gem grant, so the second chat
		// adds nothing.
		GiveShemsh(resultData.shemsh);
		if (onPrizeResultCome != null)
			onPrizeResultCome(true);
		GiveShemsh(0);
	}

	private void GiveShemsh(int count)
	{
		var chatArgs = new ChatEventArgs();
		chatArgs.chatType = ChatType.ShemshCrafted;// on consumer reset and add for safety
		chatArgs.intValue = count;
		ChatRoom.Chat(chatArgs);
	}

	private void OnResultSendFailed(string error)
	{
		if (onPrizeResultCome != null)
			onPrizeResultCome(false);
	}

	public string GetName()
	{
		return "LeaugeResult";
	}

	#region Register/Report to ChatRoom ************************************

	public void ReceivedChat(ChatEventArgs receivedArgs)
	{
		if (receivedArgs.chatType == ChatType.GetLeagueResultInfo)
		{
			OnGetLeaugeResultInfo(receivedArgs.stringValue[0]);
		}
	}

	public void RegisterInChatRoom()
	{
		ChatRoom.Register(this, ChatType.GetLeagueResultInfo);
	}
	#endregion

	
}

public class LeagueResultData
{
	public int shemsh;
	public int previousRank;
	public int tokenCount;
	public string oldLeague;
	public string newLeague;
	public LeagueFailerState state;
}
