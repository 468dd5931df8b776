/*
 * Passes the GetDailyRewardInfo chat on to the daily reward view. A non-empty JSON string in the
 * first stringValue is parsed into item data and opens the view. An empty or null string only
 * sends UpdateChatProcessed.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using Newtonsoft.Json;
using UnityEngine;

public class DailyReward : MonoBehaviour, IParticipant // just gate to dailyReward view
{
	public static int itemCount = 5;
	/// <summary>
	/// The preset length is replaced by whatever length the parsed JSON array has.
	/// </summary>
	private DailyRewardItemData[] itemsData = new DailyRewardItemData[itemCount];

	void Awake()
	{
		RegisterInChatRoom ();
	}

	private void Init(string dataString)
	{
		itemsData = JsonConvert.DeserializeObject<DailyRewardItemData[]>(dataString);
		GUIManager.instance._dailyRewardView.Open(itemsData);
	}

	private void OnGetDailyInfo(string info)
	{
		if(!string.IsNullOrEmpty(info))
		{
			Init(info);
		}
		else
		{
			ChatRoom.Chat(new ChatEventArgs(ChatType.UpdateChatProcessed));
		}	
	}

	#region IParticipant implementation

	public string GetName ()
	{
		return "DailyReward";
	}

	public void ReceivedChat (ChatEventArgs receivedArgs)
	{
		if(receivedArgs.chatType == ChatType.GetDailyRewardInfo)
		{
			OnGetDailyInfo(receivedArgs.stringValue[0]);
		}
	}

	public void RegisterInChatRoom ()
	{
		ChatRoom.Register(this, ChatType.GetDailyRewardInfo);
	}

	#endregion
}

public class DailyRewardItemData
{
	public int day;
	public int count;
	public bool isDone;
}
