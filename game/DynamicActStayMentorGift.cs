/*
 * A stay act whose animation throws a gift in one of two directions, chosen by whether the object
 * lies to the right of node 3 in world space; it needs at least four nodes.
 */
using UnityEngine;

public class DynamicActStayMentorGift : DynamicActStay
{
    protected override void SetAnimation()
    {
        if (dynamicObj.transform.position.x > nodes[3].position.x)
        {
            dynamicObj.currentState = DynamicObject.State.ThrowGiftAghab;
        }
        else
        {
            dynamicObj.currentState = DynamicObject.State.ThrowGiftJolo;
        }
    }
}
