/*
 * Relays device rotation: on DeviceRotationHappened it broadcasts DeviceRotatedTo, carrying
 * nextView. It listens only while enabled, registering in OnEnable and unregistering in OnDisable.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Canvas rotation handler.
/// </summary>
public class CanvasRotationHandler : BaseView
{
    #region Fields
    [SerializeField]
    private GameObject nextView;
    #endregion

    #region Internal Methods

    /// <summary>
    /// Base Awake is skipped, so registration is left to OnEnable.
    /// </summary>
    protected override void Awake()
    {
        //Don't Call Base   
    }

    void OnEnable()
    {
        RegisterInChatRoom();
    }

    void CanvasManager_OnCanvasRotated()
    {
        // nextView travels in gameObjectValue for whatever handles DeviceRotatedTo.
        ChatRoom.Chat(new ChatEventArgs() { chatType = ChatType.DeviceRotatedTo, gameObjectValue = nextView });
    }

    void OnDisable()
    {
        ChatRoom.UnRegister(this, ChatType.DeviceRotationHappened);        
    }
    #endregion

    #region IParticipant Implementation

    public override void RegisterInChatRoom()
    {
        base.RegisterInChatRoom();
        ChatRoom.Register(this, ChatType.DeviceRotationHappened);
    }
    public override void ReceivedChat(ChatEventArgs receivedArgs)
    {
        base.ReceivedChat(receivedArgs);
        if (receivedArgs.chatType == ChatType.DeviceRotationHappened)
            CanvasManager_OnCanvasRotated();
    }
    #endregion
}
