/*
 * Waits for the chat room's city-loaded message and then calls "Act" with argument 0 on this
 * object and all of its children.
 */
using UnityEngine;

public class AdditionalFactoryView : MonoBehaviour, IParticipant {
	// Use this for initialization
	void Awake () {
		RegisterInChatRoom();
	}

	private void CityLoaded() {
		// DontRequireReceiver means an object with no Act method is skipped instead of logging an
		// error.
		BroadcastMessage("Act", 0, SendMessageOptions.DontRequireReceiver);
	}
	public string GetName() {
		return name;
	}

	public void RegisterInChatRoom() {
		ChatRoom.Register(this, ChatType.CityLoaded);
	}

	public void ReceivedChat(ChatEventArgs receivedArgs) {
		if (receivedArgs.chatType == ChatType.CityLoaded) {
			CityLoaded();
		}
	}
}
