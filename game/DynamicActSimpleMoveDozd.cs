/*
 * A moving act that counts clicks. After each of the first two clicks, further clicks are blocked
 * until GlobalTick intervals add up to more than 0.7 s, and then tick listening stops. The third
 * click gives the object's gift and blocks clicks until StartAct runs again, which resets the
 * count, the timer and the block.
 */
using UnityEngine;

public class DynamicActSimpleMoveDozd : DynamicActSimpleMove
{
    int clickedCount;
    float timer;

    int maxNumOfClicked = 3;
    bool canClick = true;
    float timeBetweenClicks = 0.7f;

    public override void StartAct()
    {
        base.StartAct();
        clickedCount = 0;
        canClick = true;
        timer = 0;
    }

    public override void OnClicked()
    {
        if (!canClick)
        {
            return;
        }
        base.OnClicked();
        ++clickedCount;
        // With maxNumOfClicked at 3, the third click gives the gift and does not register for
        // ticks, so canClick stays false for the rest of the act.
        if (clickedCount >= maxNumOfClicked)
        {
            canClick = false;
            dynamicObj.GiveGift();
        }
        else
        {
            canClick = false;
            //enable timer by send signal to register chat
            ChatRoom.Register(this, ChatType.GlobalTick);
        }
    }

    void OnGlobalTick()
    {
        timer += TimeManager.GlobalTickInterval;
        // The test is strictly greater than, so a sum of exactly 0.7 still waits one more tick.
        if (timer > timeBetweenClicks)
        {
            timer = 0;
            canClick = true;
            //disable timer by send signal to unregister chat
            ChatRoom.UnRegister(this, ChatType.GlobalTick);
        }
    }

    public override void ReceivedChat(ChatEventArgs receivedArgs)
    {
        base.ReceivedChat(receivedArgs);
        if (receivedArgs.chatType == ChatType.GlobalTick)
        {
            OnGlobalTick();
        }
    }
}
