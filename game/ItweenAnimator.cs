/*
 * Spins firstLayer a full turn about its z axis while this component is enabled. Enabling starts a
 * linear 360-degree RotateAdd tween, and its "AnimationFinished" completion message schedules the
 * next spin after interval seconds. Disabling clears isRunning, cancels any pending StartAnimating
 * invoke and stops the tweens on firstLayer, so a late callback does nothing.
 */
using UnityEngine;

public class ItweenAnimator : MonoBehaviour
{
    [SerializeField] private float interval;
    [SerializeField] private float rotationTime;
    [SerializeField] private GameObject firstLayer;

    private bool isRunning;

    private void OnEnable()
    {
        StartLoading();
    }

    private void OnDisable()
    {
        StopLoading();
    }

    void StartLoading()
    {
        // A second enable while a spin chain is already running must not start another tween on
        // the same object.
        if (isRunning)
            return;
        isRunning = true;
        StartAnimating();
    }

    void StopLoading()
    {
        isRunning = false;
        CancelInvoke("StartAnimating");
        iTween.Stop(firstLayer);
    }

    private void StartAnimating()
    {
        if (!isRunning)
            return;
        iTween.RotateAdd(firstLayer, iTween.Hash("z", 360, "time", rotationTime, "looptype", iTween.LoopType.loop, "easetype", iTween.EaseType.linear, "oncomplete", "AnimationFinished"));
    }

    private void AnimationFinished()
    {
        if (isRunning)
            Invoke("StartAnimating", interval);
    }
}
