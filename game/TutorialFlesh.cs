/*
 * Points a tutorial arrow at a target and bobs it toward it. SetTarget stores the target and runs
 * Init, which places a helper object near the target's center, rotates the arrow so its origin
 * direction faces the helper, and starts a looping iTween move part of the way there.
 */
using System;
using UnityEngine;

public class TutorialFlesh : MonoBehaviour {

    [SerializeField]
    private Transform origin;
    [SerializeField]
    private Transform target;
    [Header("Animation setting")]
    [SerializeField]
    private iTween.EaseType easeType;
    [SerializeField]
    private float speedOfAnimation;
    [SerializeField]
    [Range(0, 100)]
    private float percentForGoingToTarget;

    private GameObject centerOfTarget;

    private void Start() {
    }

    private void Init() {
        if(centerOfTarget != null) {
            Destroy(centerOfTarget);
        }
        centerOfTarget = new GameObject();
        centerOfTarget.transform.SetParent(transform.parent);
        centerOfTarget.transform.position = target.position;
        RectTransform targetRect = target.GetComponent<RectTransform>();
        // A 200-unit-wide target with pivot x 1 gives 200 × 0.5 × coef, and the helper then moves
        // by minus half of that, 50 × coef.
        float xOffsetAccordingToSybChildPivot = targetRect.sizeDelta.x * (targetRect.pivot.x - 0.5f) * UIUtilities.PixelToSpaceCoef();
        float yOffsetAccordingToSybChildPivot = targetRect.sizeDelta.y * (targetRect.pivot.y - 0.5f) * UIUtilities.PixelToSpaceCoef();
        centerOfTarget.transform.position += new Vector3(-xOffsetAccordingToSybChildPivot / 2, -yOffsetAccordingToSybChildPivot / 2);

        Vector3 pole = origin.position - transform.position;
        Vector3 toTarget = centerOfTarget.transform.position - transform.position;
        float angle = Vector3.Angle(pole, toTarget);

        // Vector3.Angle is unsigned, so the sign of the cross product's z picks the turn
        // direction.
        if(Vector3.Cross(pole, toTarget).z < 0) {
            angle = -angle;
        }

        transform.Rotate(0, 0, angle);

        // The helper shares the arrow's parent, so local positions compare directly; at 40 percent
        // the arrow ping-pongs between its spot and 40 percent of the way to the helper.
        float percent = percentForGoingToTarget / 100;
        Vector3 finalTarget = ((centerOfTarget.transform.localPosition - transform.localPosition) * percent + transform.localPosition);

        iTween anim = GetComponent<iTween>();
        if(anim != null && anim.isRunning) {
            iTween.Stop(gameObject);
        }
        iTween.MoveTo(gameObject, iTween.Hash("position", finalTarget, "speed", speedOfAnimation, "looptype", iTween.LoopType.pingPong, "easetype", easeType, "islocal", true));
    }

    /// <summary>
    /// Each call rotates the arrow further from its current angle and replaces the helper
    /// GameObject.
    /// </summary>
    internal void SetTarget(Transform target) {
        this.target = target;
        Init();
    }
}
