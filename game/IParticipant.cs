/// <summary>
/// A member of the ChatRoom hub: it registers for the ChatTypes it wants and receives them.
/// </summary>
public interface IParticipant
{
	string GetName();
	void RegisterInChatRoom();
	void ReceivedChat(ChatEventArgs receivedArgs);
}
