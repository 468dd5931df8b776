/*
 * Holds the object at a node in a set animation state for timeToStay seconds, where 0 means until
 * it is ended from outside. It can first pop a surprise mark at the mouth for about 0.9 s. Timing
 * runs on ChatRoom GlobalTick, which is registered only while the stay timer or the mark needs it.
 * Clicks are ignored while the mark shows, and a touch action that ends normally puts the stay
 * animation back.
 */
using UnityEngine;

public class DynamicActStay : DynamicAct
{
    [SerializeField]
    private int nodePosition;
    [SerializeField]
    private float timeToStay;
    [SerializeField]
    private SpriteRenderer supriseMark;
    [SerializeField]
    private bool shouldSuprise;
    [SerializeField]
    private DynamicObject.State stayState = DynamicObject.State.Idle;

    bool showingSuprise;
    bool isStaying;

    float timer;
    float supriseTimer;
    Vector3 firstScale;
    float scaleTime = 0.1f;

    #region Immediate Methods

    void OnGlobalTick()
    {
        if (showingSuprise)
        {
            supriseTimer += TimeManager.GlobalTickInterval;
            if (supriseTimer > 0.9f)
            {
                SupriseSetActive(false);
            }
        }
        // With no stay time there is no timer, so the ticks only serve to hide the mark.
        if (timeToStay == 0)
        {
            return;
        }
        timer += TimeManager.GlobalTickInterval;
        // With a 0.5 s tick and timeToStay 2, the fifth tick brings the sum to 2.5 and ends the
        // act; at exactly 2.0 it keeps waiting.
        if (timer > timeToStay)
        {
            timer = 0;
            EndAct(false);
        }
    }

    private void SupriseSetActive(bool makeActive)
    {
        if (makeActive)
        {
            supriseTimer = 0;
            showingSuprise = true;
            supriseMark.enabled = true;
            supriseMark.transform.SetParent(dynamicObj.transform);
            // The mark is placed at dynamicObj.mouth, so shouldSuprise needs an object that has a
            // mouth.
            supriseMark.transform.localPosition = dynamicObj.mouth.localPosition;
            // Stored before the scale is set to zero, because it is both the pop target and the
            // size put back when the mark hides.
            firstScale = supriseMark.transform.localScale;
            supriseMark.transform.localScale = Vector3.zero;
            iTween.ScaleTo(supriseMark.gameObject, iTween.Hash("scale", firstScale, "time", scaleTime
                , "easetype", iTween.EaseType.easeInQuad));
            SoundManager.instance.PlaySoundEffect(SoundEffectType.Suprise);
        }
        else
        {
            supriseTimer = 0;
            showingSuprise = false;
            // If the stay is timed, the tick is still needed after the mark hides, so the listener
            // is only removed when there is no stay timer.
            if (timeToStay == 0)
            {
                ChatRoom.UnRegister(this, ChatType.GlobalTick);
            }
            supriseMark.transform.localScale = firstScale;
            supriseMark.transform.SetParent(transform);
            supriseMark.enabled = false;
        }
    }

    #endregion

    #region Polimorph Methods

    protected virtual void SetAnimation()
    {
        dynamicObj.currentState = stayState;
    }

    #endregion

    #region Overrided Methods

    public override void SetInfo(DynamicObject dynamicObj, Transform[] nodes, System.Action<bool> onEnd)
    {
        base.SetInfo(dynamicObj, nodes, onEnd);
        // Reset in SetInfo and before the mark is shown, so StartAct already sees showingSuprise
        // and registers for ticks.
        timer = 0;
        if (shouldSuprise)
        {
            SupriseSetActive(true);
        }
        StartAct();
    }

    public override void StartAct()
    {
        base.StartAct();
        if (needInitialPosition)
        {
            LocateObject(nodePosition);
        }

        SetAnimation();

        isStaying = true;
        // Registration happens only if a timer or the mark needs ticks; an untimed stay with no
        // mark listens to nothing.
        if (timeToStay != 0 || showingSuprise)
        {
            ChatRoom.Register(this, ChatType.GlobalTick);
        }
    }

    public override void EndAct(bool forceFinish)
    {
        if (showingSuprise)
        {
            SupriseSetActive(false);
        }
        isStaying = false;
        base.EndAct(forceFinish);
        // A looping behaviour starts this act again from onEnd; the new stay keeps its tick.
        if (!isStaying)
        {
            ChatRoom.UnRegister(this, ChatType.GlobalTick);
        }
    }

    public override void OnClicked()
    {
        if (showingSuprise)
        {
            return;
        }
        base.OnClicked();
    }

    protected override void OnTouchActionEnd(bool forceFinish)
    {
        base.OnTouchActionEnd(forceFinish);
        // After a forced end the animation is left as it is, because the act is about to finish.
        if (!forceFinish)
        {
            SetAnimation();
        }
    }

    public override void RegisterInChatRoom()
    {
        base.RegisterInChatRoom();
    }

    public override void ReceivedChat(ChatEventArgs receivedArgs)
    {
        base.ReceivedChat(receivedArgs);
        if (receivedArgs.chatType == ChatType.GlobalTick)
        {
            OnGlobalTick();
        }
    }

    #endregion
}
