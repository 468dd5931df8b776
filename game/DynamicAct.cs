/*
 * Base step of a scripted routine for a DynamicObject. SetInfo hands it the object, the path nodes
 * and an end callback, and the subclasses shown start from SetInfo and report completion through
 * onEnd. A click goes to a nested touch action that is already running, ends this act, or starts
 * the configured touch action, whose end comes back through OnTouchActionEnd. StartAct, Pause and
 * the chat methods are empty hooks that subclasses override.
 */
using System;
using UnityEngine;

public class DynamicAct : MonoBehaviour, IParticipant
{
    [SerializeField]
    protected bool needInitialPosition;
    [SerializeField]
    protected DynamicAct touchAction;
    [SerializeField]
    protected bool shouldInteruptIfItCallBuyTouching = true;
    [SerializeField]
    protected TouchActionType touchActionType;
    protected bool touchActionBegin;
    protected Action<bool> onEnd;
    protected Transform[] nodes;
    protected DynamicObject dynamicObj;

    public enum TouchActionType
    {
        Nothing,
        EndIt,
        StartNewAct,
    }

    public virtual void SetInfo(DynamicObject dynamicObj, Transform[] nodes, Action<bool> onEnd)
    {
        this.nodes = nodes;
        this.onEnd = onEnd;
        this.dynamicObj = dynamicObj;
    }

    public virtual void StartAct()
    {
    }

    protected virtual void LocateObject(int nodeIndex)
    {
        // Takes x and y from the node and adds offsetY to the height; z is fixed at 1 whatever the
        // node holds.
        dynamicObj.transform.localPosition = new Vector3(nodes[nodeIndex].transform.localPosition.x, nodes[nodeIndex].transform.localPosition.y + dynamicObj.offsetY, 1);
    }

    protected virtual void Pause()
    {
    }

    protected virtual void OnTouchActionEnd(bool forceFinish)
    {
        touchActionBegin = false;
    }

    public virtual void EndAct(bool forceFinish)
    {
        // The nested act is ended first, so it does not keep running after this act has reported
        // its end.
        if (touchAction != null && touchActionBegin)
        {
            touchAction.EndAct(forceFinish);
        }
        if (onEnd != null)
        {
            onEnd(forceFinish);
        }
    }

    public virtual void OnClicked()
    {
        // While a touch action runs, clicks belong to it, and this act's own click type is not
        // used.
        if (touchActionBegin && touchAction != null)
        {
            touchAction.OnClicked();
            return;
        }

        switch (touchActionType)
        {
            case TouchActionType.Nothing:
                break;
            case TouchActionType.EndIt:
                EndAct(false);
                break;
            case TouchActionType.StartNewAct:
                if (touchAction == null)
                {
                    Debug.LogError("We don't have touch action in " + name);
                }
                else
                {
                    // Set before the nested SetInfo, because a nested act could end from within
                    // SetInfo and clear this flag through OnTouchActionEnd.
                    touchActionBegin = true;
                    if (shouldInteruptIfItCallBuyTouching)
                        Pause();
                    // Passing OnTouchActionEnd as the nested act's onEnd is what clears
                    // touchActionBegin when that act finishes.
                    touchAction.SetInfo(dynamicObj, nodes, OnTouchActionEnd);
                }
                break;
            default:
                break;
        }
    }

    public virtual string GetName()
    {
        return name;
    }

    public virtual void RegisterInChatRoom()
    {
    }

    public virtual void ReceivedChat(ChatEventArgs receivedArgs)
    {
    }
}
