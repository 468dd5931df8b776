/*
 * Plays the object's particle effect as soon as SetInfo runs, and reports a normal, unforced end
 * when the particle callback fires.
 */
using System;
using UnityEngine;

public class DynamicActParticle : DynamicAct
{
    public override void SetInfo(DynamicObject dynamicObj, Transform[] nodes, Action<bool> onEnd)
    {
        base.SetInfo(dynamicObj, nodes, onEnd);
        StartAct();
    }

    public override void StartAct()
    {
        dynamicObj.PlayParticle(OnParticleEnd);
    }

    void OnParticleEnd()
    {
        if (onEnd != null)
            onEnd(false);
    }
}
