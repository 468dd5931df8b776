/*
 * Moves the object from node moveFrom to node moveTo with an iTween move named after the object.
 * OnEndMove ends the act and forces the whole routine to finish when the target is the last node.
 * Pause stops the tween when a touch action interrupts. OnTouchActionEnd restarts the move toward
 * the endpoint unless it already finished or the nested act was forced. With shouldBeterek, a
 * click hides the object, and the end of its touch action shows it again and ends this act as
 * forced.
 */
using UnityEngine;
using System;

public class DynamicActSimpleMove : DynamicAct
{
    [SerializeField]
    private float speed = 160;
    [SerializeField]
    private DynamicObject.State moveState = DynamicObject.State.Walk;
    [SerializeField]
    private int moveFrom;
    [SerializeField]
    private int moveTo;
    [SerializeField]
    private iTween.EaseType easeType;
    [SerializeField]
    private bool shouldBeterek;
    bool isMoving;
    bool movingFinished;
    float originalXScale;
    Vector3 endpoint;

    void Init()
    {
        isMoving = false;
        movingFinished = false;
        // Both fields at 0 mean the whole path; with 5 nodes, moveTo becomes 4. The field itself
        // is rewritten, so later runs keep that value.
        if (moveFrom == 0 && moveTo == 0)
        {
            moveTo = nodes.Length - 1;
        }

        // The absolute value keeps facing right even if the object is mirrored at this moment, so
        // TryToMove can flip the sign either way.
        originalXScale = Mathf.Abs(dynamicObj.transform.localScale.x);
    }

    /// <summary>
    /// Faces the character toward the endpoint by mirroring x scale; equal x keeps its facing.
    /// </summary>
    void TryToMove()
    {
        if (needInitialPosition)
        {
            LocateObject(moveFrom);
        }
        // Only x comes from the node; the current y is kept, so the move is flat along the floor.
        endpoint = new Vector3(nodes[moveTo].transform.localPosition.x, dynamicObj.transform.localPosition.y);
        float newXScale = dynamicObj.transform.localScale.x;
        if (endpoint.x > dynamicObj.transform.localPosition.x)
        {
            newXScale = originalXScale;
        }
        else if (endpoint.x < dynamicObj.transform.localPosition.x)
        {
            newXScale = -originalXScale;
        }
        dynamicObj.transform.localScale = new Vector3(newXScale, dynamicObj.transform.localScale.y, 1);
        Move();
    }

    void Move()
    {
        // The guard stops a second tween from starting while one runs, yet the move state is
        // applied either way.
        if (!isMoving)
        {
            isMoving = true;
            iTween.MoveTo(dynamicObj.gameObject, iTween.Hash("name", "SimpleMove" + dynamicObj.name,
            "position", endpoint, "speed", speed, "easetype", easeType, "islocal",
            true, "oncomplete", "OnEndMove", "oncompletetarget", this.gameObject));
        }
        ChangeObjectState();
    }

    void ChangeObjectState()
    {
        dynamicObj.currentState = moveState;
    }

    void OnEndMove()
    {
        isMoving = false;
        movingFinished = true;
        // Reaching the last node passes forceFinish true, which makes DynamicBehaviour end the
        // whole routine instead of going to its next act.
        if (moveTo == nodes.Length - 1)
        {
            EndAct(true);
        }
        else
        {
            EndAct(false);
        }
    }

    void StopMove()
    {
        // The name has to match the one built in Move, so only this object's SimpleMove tween is
        // stopped.
        iTween.StopByName(dynamicObj.gameObject, "SimpleMove" + dynamicObj.name);
        isMoving = false;
    }

    public override void SetInfo(DynamicObject dynamicObj, Transform[] nodes, Action<bool> onEnd)
    {
        base.SetInfo(dynamicObj, nodes, onEnd);
        Init();
        StartAct();
    }

    public override void StartAct()
    {
        base.StartAct();
        TryToMove();
    }

    public override void EndAct(bool forceFinish)
    {
        if (isMoving)
            StopMove();
        base.EndAct(forceFinish);
    }

    protected override void Pause()
    {
        base.Pause();
        StopMove();
    }

    public override void OnClicked()
    {
        // The base click may start a touch action, which calls Pause, before the object is hidden
        // here.
        base.OnClicked();
        if (shouldBeterek)
        {
            dynamicObj.Appear(false);
            dynamicObj.currentState = DynamicObject.State.None;
        }
    }

    protected override void OnTouchActionEnd(bool forceFinish)
    {
        base.OnTouchActionEnd(forceFinish);
        if (shouldBeterek)
        {
            dynamicObj.Appear(true);
            EndAct(true);
        }
        else if (!forceFinish && !movingFinished)
        {
            // Resumes toward the stored endpoint from where Pause stopped the object.
            Move();
        }
    }
}
