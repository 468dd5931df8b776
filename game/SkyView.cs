/*
 * Switches between the day and night skies on each DayTime message: true shows only the day sky,
 * false shows only the night sky.
 */
using UnityEngine;

public class SkyView : BaseView {

    [SerializeField]
    GameObject daySky;

    [SerializeField]
    GameObject nightSky;

    void IsDayTime(bool dayTime)
    {
        daySky.SetActive(dayTime);
        nightSky.SetActive(!dayTime);
    }

    public override void RegisterInChatRoom()
    {
        base.RegisterInChatRoom();
        ChatRoom.Register(this, ChatType.DayTime);
    }

    public override void ReceivedChat(ChatEventArgs receivedArgs)
    {
        base.ReceivedChat(receivedArgs);
        if (receivedArgs.chatType == ChatType.DayTime)
        {
            IsDayTime(receivedArgs.boolValue);
        }
    }
}
