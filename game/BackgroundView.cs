/*
 * Swaps the background sprite between day and night art. BaseView.Awake calls RegisterInChatRoom,
 * which subscribes this view to DayTime chats. Each such chat's boolValue picks the sprite.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The background view.
/// </summary>
public class BackgroundView : BaseView
{
    #region Internal Fields

    /// <summary>
    /// The background image.
    /// </summary>
    [SerializeField]
    private Image backgroundImage;

    /// <summary>
    /// The _background day.
    /// </summary>
    [SerializeField]
    private Sprite dayBackground;

    /// <summary>
    /// The _background night.
    /// </summary>
    [SerializeField]
    private Sprite nightBackground;

    #endregion

    #region Private Methods

    void IsDayTime(bool dayTime)
    {
        // true selects dayBackground and false selects nightBackground.
        backgroundImage.sprite = dayTime ? dayBackground : nightBackground;
    }

    #endregion


    #region IParticipant Implementation


    public override void RegisterInChatRoom()
    {
        base.RegisterInChatRoom();
        ChatRoom.Register(this, ChatType.DayTime);
    }

    public override void ReceivedChat(ChatEventArgs receivedArgs)
    {
        base.ReceivedChat(receivedArgs);
        if (receivedArgs.chatType == ChatType.DayTime)
            IsDayTime(receivedArgs.boolValue);
    }
    #endregion
}
