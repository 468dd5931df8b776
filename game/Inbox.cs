/*
 * Waits for inbox data on the GetInboxInfo channel, parses it as a JSON array of messages and
 * opens the inbox view with them. An empty payload instead reports UpdateChatProcessed and shows
 * nothing.
 */
using UnityEngine;
using Newtonsoft.Json;

public class Inbox : MonoBehaviour, IParticipant
{
	private InboxItem[] items;

	private void Awake()
	{
		RegisterInChatRoom();
	}

	private void OnGetInboxInfo(string info)
	{
		if (string.IsNullOrEmpty(info))
		{
			ChatRoom.Chat(new ChatEventArgs(ChatType.UpdateChatProcessed));
			return;
		}
		// Keys map onto InboxItem's public properties by name, so a JSON object with id, read,
		// body, link, title and linkTitle fills one item.
		items = JsonConvert.DeserializeObject<InboxItem[]>(info);

		GUIManager.instance._inboxView.Open(items, true);
	}

	public string GetName()
	{
		return "Inbox";
	}

	#region Register/Report to ChatRoom ************************************

	public void ReceivedChat(ChatEventArgs receivedArgs)
	{
		if (receivedArgs.chatType == ChatType.GetInboxInfo)
		{
			OnGetInboxInfo(receivedArgs.stringValue[0]);
		}
	}

	public void RegisterInChatRoom()
	{
		ChatRoom.Register(this, ChatType.GetInboxInfo);
	}
	#endregion
}

public class InboxItem
{
	private int _id;
	public int id { get => _id; set => _id = value; }

	private bool _read;
	public bool read { get => _read; set => _read = value; }

	private string _body;
	public string body { get => _body; set => _body = value; }

	private string _link;
	public string link { get => _link; set => _link = value; }

	private string _title;
	public string title { get => _title; set => _title = value; }

	private string _linkTitle;
	public string linkTitle { get => _linkTitle; set => _linkTitle = value; }
}
