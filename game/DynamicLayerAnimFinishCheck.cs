/*
 * Forwards animation-finished calls from an animated child to its owning DynamicObject.
 */
using UnityEngine;

public class DynamicLayerAnimFinishCheck : MonoBehaviour
{
    [SerializeField] private DynamicObject owner;

    public void AnimationFinished(DynamicObject.State state)
    {
        owner.AnimationFinished(state);
    }
}
