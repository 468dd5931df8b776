/*
 * Base for chat-room views: Awake calls the virtual RegisterInChatRoom, so subclasses overriding
 * it subscribe as they wake.
 */
using UnityEngine;

/// <summary>
/// Base view.
/// </summary>
public class BaseView : MonoBehaviour, IParticipant
{
    #region Internal Methods

    protected virtual void Awake()
    {
        RegisterInChatRoom();
    }
    #endregion


    #region IParticipant Implementation

    public virtual string GetName()
    {
        return name;
    }

    public virtual void ReceivedChat(ChatEventArgs receivedArgs)
    {
    }

    public virtual void RegisterInChatRoom()
    {
    }
    #endregion
}
