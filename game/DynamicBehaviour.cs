/*
 * Runs a list of DynamicActs in order on one DynamicObject along a floor's nodes. SetInfo links
 * the object's click to the current act and starts the first act. Each act's end comes back
 * through OnEndAction, which starts the next act, wraps to the first when loopable, or finishes
 * and calls onEndBehaviour. A forced end from any act finishes the whole behaviour. On BezanBesaz
 * floors it listens for factory shop chat and ends itself when a shop opens.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class DynamicBehaviour : BaseView
{
    [SerializeField]
    private bool startAtStart;
    [SerializeField]
    private List<DynamicAct> acts;
    [SerializeField]
    private bool loopable;
    [SerializeField]
    private FloorType floorType;
    [SerializeField]
    private bool _isGift;
    [SerializeField]
    private List<DynamicObject> properObjects;

    bool isRunning;
    /// <summary>
    /// Holds one past the running act, because StartNextAct advances it after starting an act; that
    /// is why EndIt and clicks use currentIndex - 1.
    /// </summary>
    int currentIndex;
    SlotView targetFloor;
    Transform[] nodes;
    DynamicObject dynamicObject;
    Action<DynamicObject, SlotView, DynamicBehaviour> onEndBehaviour;

    public bool isGift
    {
        get
        {
            return _isGift;
        }
    }

    public void SetInfo(DynamicObject dynamicObj, Transform[] nodes, SlotView targetFloor
        , Action<DynamicObject, SlotView, DynamicBehaviour> onEndBehaviour)
    {
        this.nodes = nodes;
        this.targetFloor = targetFloor;
        this.dynamicObject = dynamicObj;
        this.onEndBehaviour = onEndBehaviour;
        isRunning = true;
        dynamicObject.SetInfo(targetFloor.transform, OnDynamicObjClicked);
        if(floorType == FloorType.BezanBesaz)
        {
            ChatRoom.Register(this, ChatType.FactoryShopOpened);
            ChatRoom.Register(this, ChatType.FactoryShopClosed);
        }
        StartActing();
    }

    public void EndIt()
    {
        if (!isRunning)
        {
            return;
        }

        // A forced end goes through OnEndAction into OnEndAll, so this stops the whole behaviour,
        // not only the current act.
        acts[currentIndex - 1].EndAct(true);
    }

    private void OnDynamicObjClicked()
    {
        acts[currentIndex - 1].OnClicked();
    }

    private void StartActing()
    {
        // With no acts nothing is started, so no act end arrives and onEndBehaviour is not called
        // from here.
        if (acts == null || acts.Count == 0)
        {
            return;
        }
        StartNextAct();
    }

    private void OnEndAction(bool forceFinish)
    {
        bool shouldEndAll = false;
        if (forceFinish)
        {
            shouldEndAll = true;
        }

        // With 3 acts, currentIndex is 3 once the third has started; when it ends, the index goes
        // back to 0 if loopable, or else the behaviour ends.
        if (currentIndex >= acts.Count)
        {
            if (loopable)
            {
                currentIndex = 0;
            }
            else
            {
                shouldEndAll = true;
            }
        }

        if (shouldEndAll)
        {
            OnEndAll();
        }
        else
        {
            StartNextAct();
        }
    }

    private void OnEndAll()
    {
        isRunning = false;
        if (onEndBehaviour != null)
        {
            onEndBehaviour(dynamicObject, targetFloor, this);
        }
        currentIndex = 0;
        // Cleared after the call, so a later end of this behaviour cannot repeat the callback
        // until SetInfo supplies a new one.
        onEndBehaviour = null;

        if(floorType == FloorType.BezanBesaz)
        {
            ChatRoom.UnRegister(this, ChatType.FactoryShopOpened);
            ChatRoom.UnRegister(this, ChatType.FactoryShopClosed);
        }
    }

    private void StartNextAct()
    {
        // The act gets OnEndAction as its end callback, and this is what chains the acts one after
        // another.
        acts[currentIndex].SetInfo(dynamicObject, nodes, OnEndAction);
        currentIndex++;
    }

    internal bool ShouldStartAtStart()
    {
        return startAtStart;
    }

    internal FloorType GetFloorType()
    {
        return floorType;
    }

    internal List<DynamicObject> GetProperObjects()
    {
        return properObjects;
    }

    internal bool IsOnThisFloor(SlotView floor)
    {
        return targetFloor == floor;
    }

    private void OnFactoryShopOpened(bool open)
    {
        // Only an opened shop ends the behaviour; a closed shop changes nothing.
        if(open)
        {
            EndIt();
        }
    }

    public override void ReceivedChat(ChatEventArgs receivedArgs)
    {
        base.ReceivedChat(receivedArgs);
        if(receivedArgs.chatType == ChatType.FactoryShopOpened)
        {
            OnFactoryShopOpened(true);
        }
        else if(receivedArgs.chatType == ChatType.FactoryShopClosed)
        {
            OnFactoryShopOpened(false);
        }
    }
}
