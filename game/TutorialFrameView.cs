/*
 * Shows a tutorial frame with a mentor avatar and a localized info label, fading it in and out
 * through an optional alpha animation. Appear activates the object, starts the mentor animation
 * and fades to full alpha. Disappear fades down, stops the mentor and then calls the caller's
 * callback.
 */
using System;
using UnityEngine;

public class TutorialFrameView : MonoBehaviour {

    [SerializeField]
    private MentorViw _mentor = null;
    [SerializeField]
    private TextLocalization _infoLabel = null;
    [SerializeField]
    private AlphaAnimation _alphaAnimation = null;
    [SerializeField]
    private bool disappearCompletely = true;
    [SerializeField]
    private float alphaDuration = 0.35f;
    [SerializeField]
    private float almostTransparentAlpha = 0.25f;

    public void AlertAvatar() {
        _mentor.SelectAnimation();
    }

    public void SetInfo(string infoKey, params object[] par) {
        _infoLabel.SetText(true, infoKey, par);
    }

    public void Appear() {
        gameObject.SetActive(true);
        _mentor.StartAnimation();
        // No fail callback is passed, so without an alpha animation the frame is shown but its
        // alpha is left unchanged.
        AnimateToAlpha(1, alphaDuration, null, null);
    }

    /// <summary>
    /// Without an alpha animation, the frame is hidden straight away and the caller's callback is
    /// invoked at once.
    /// </summary>
    public void Disappear(Action disappeared = null) {
        // Fades to the almost-transparent alpha, which is 0.25 by default, unless set to disappear
        // completely.
        AnimateToAlpha(disappearCompletely ? 0 : almostTransparentAlpha, alphaDuration, () => {
            // After a successful fade the frame stays active, so a partial alpha leaves it faintly
            // visible.
            _mentor.StopAnimation();
            if(disappeared != null) {
                disappeared();
            }
        }, () => {
            _mentor.StopAnimation();
            ForceDisappear();
            if(disappeared != null) {
                disappeared();
            }
        });
    }

    public void ForceDisappear() {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// FailCallback runs at once when no animation is assigned; otherwise callback is handed to the
    /// animation.
    /// </summary>
    private void AnimateToAlpha(float alphaRatio, float duration, Action callback, Action FailCallback) {
        if(_alphaAnimation == null) {
            if(FailCallback != null) {
                FailCallback();
            }
            return;
        }

        _alphaAnimation.AnimateToAlpha(alphaRatio, duration, callback);
    }
}
