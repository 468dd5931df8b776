using UnityEngine;
using System;

[RequireComponent(typeof(CanvasGroup))]
public class AlphaAnimation : MonoBehaviour {
	[SerializeField]
	private CanvasGroup _canvasGroup;

	private float alphaTarget;
	private Action finishAction;

	/// <summary>
	/// Animates to alpha.
	/// </summary>
	/// <param name="alphaRatio">Alpha ratio.</param>
	/// <param name="duration">Duration in seconds</param>
	/// <param name="callback">Callback.</param>
	public void AnimateToAlpha(float alphaRatio, float duration, Action callback) {
		if (_canvasGroup == null) {
			return;
		}
		alphaTarget = alphaRatio;
		finishAction = callback;
		// A fade still running is stopped, so its completion does not end this one early.
		iTween.StopByName(gameObject, "alphaAnim");
		iTween.ValueTo(gameObject, iTween.Hash(
			"name", "alphaAnim",
			"from", _canvasGroup.alpha,
			"to", alphaTarget,
			"time", duration,
			"easetype", iTween.EaseType.linear,
			"onupdate", "AnimationUpdate",
			"oncomplete", "WorkAnimationFinished"
			));
	}

	private void WorkAnimationFinished() {
		// The target value is set exactly at the end, in case the last update stopped short of it.
		_canvasGroup.alpha = alphaTarget;
		if (finishAction != null) {
			finishAction();
		}
	}

	private void AnimationUpdate(float value) {
		_canvasGroup.alpha = value;
	}
}
