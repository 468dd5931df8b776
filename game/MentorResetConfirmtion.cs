/*
 * Plays a one-shot animation with a sound and calls back the caller when AnimationFinished is
 * invoked.
 */
using System;
using UnityEngine;

public class MentorResetConfirmtion : MonoBehaviour
{
	[SerializeField] private Animation anim;
	private Action onFinishAnimation;

	public void StartAnim(Action callBack)
	{
		onFinishAnimation = callBack;
		anim.Play();
		SoundManager.instance.PlaySoundEffect(SoundEffectType.MentorOutofPaper);
	}

	/// <summary>
	/// The callback stays stored, so each further call runs it again.
	/// </summary>
	public void AnimationFinished()
	{
		if (onFinishAnimation != null)
			onFinishAnimation();
	}
}
