/*
 * Dims and locks the slot contents while a factory menu is open and restores them when it closes.
 * After a disk save or at the start of a city load it unregisters from every channel, so Init must
 * be called again before it hears any more messages.
 */
using UnityEngine;

public class SlotContentsView : BaseView {

	#region INSPECTOR 
    [SerializeField]
    CanvasGroup _canvasGroup;
	#endregion

    /// <summary>
    /// The empty override keeps the base Awake from running; registration happens only through
    /// Init.
    /// </summary>
    protected override void Awake(){
    }

    public void Init(){
        RegisterInChatRoom();
    }

    void HideContents()
    {
        _canvasGroup.alpha = 0.3f;
        _canvasGroup.interactable = false;
    }

    void ShowContents()
    {
        if (!_canvasGroup.interactable)
        {
            _canvasGroup.alpha = 1f;
            _canvasGroup.interactable = true;
        }
    }

    void SaveGame(bool saveInDisk)
    {
        if(saveInDisk)
            ChatRoom.UnRegisterFromAllChannels(this);
    }

    public override void RegisterInChatRoom()
    {
        base.RegisterInChatRoom();
        ChatRoom.Register(this, ChatType.SaveGame);
        ChatRoom.Register(this, ChatType.StartToLoadCity);
        ChatRoom.Register(this, ChatType.FactoryMenuOpened);
        ChatRoom.Register(this, ChatType.FactoryMenuClosed);
    }

    public override void ReceivedChat(ChatEventArgs receivedArgs)
    {
        base.ReceivedChat(receivedArgs);
        if (receivedArgs.chatType == ChatType.FactoryMenuOpened)
        {
            HideContents();
        }else if (receivedArgs.chatType == ChatType.FactoryMenuClosed)
        {
            ShowContents();
        }else if (receivedArgs.chatType == ChatType.SaveGame)
        {
            SaveGame(receivedArgs.boolValue);
        }
        else if (receivedArgs.chatType == ChatType.StartToLoadCity) {
            SaveGame(true);
        }
    }
}
