/*
 * Moves this object along a path of child points with iTween at a fixed speed, playing a particle
 * effect, a rotation animation and a sound on the way. StartIt activates the object and begins at
 * the end of the frame. On completion it resets the animator, stops the effects, deactivates
 * itself and calls the stored callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class DynamiteJaraghe : MonoBehaviour
{
	[SerializeField]
	private float speed;

	[SerializeField]
	private Transform pointParent;

	[SerializeField] 
    private ParticleSystem jaragheParticle;

	private Image image;
	private Animator animator;
	private Transform[] points;
	private Action onEndAction;

	void Start ()
	{
		// Path points are the children of pointParent in hierarchy order.
		points = new Transform[pointParent.childCount];
		for (int i = 0; i < pointParent.childCount; i++)
		{
			points [i] = pointParent.GetChild (i);
		}

		image = GetComponent<Image> ();
		animator = GetComponent<Animator> ();
	}

	public void StartIt (Action onEnd)
	{
		onEndAction = onEnd;
		gameObject.SetActive (true);
		StartCoroutine (Move ());
	}

	private void StartCurve ()
	{
		transform.position = points [0].position;
        jaragheParticle.Play ();
		// iTween calls OnEnd by name on this object when the path ends.
		iTween.MoveTo (gameObject, iTween.Hash ("path", points, "speed", speed, "easetype", iTween.EaseType.linear, "oncomplete", "OnEnd"));
	}

	private void OnEnd ()
	{
		animator.SetTrigger ("None");
        jaragheParticle.Stop();
		SoundManager.instance.StopSoundEffect(SoundEffectType.JaragheMoving, gameObject);
        gameObject.SetActive (false);

		if (onEndAction != null)
		{
			onEndAction ();
		}
	}

	private IEnumerator Move ()
	{
		yield return new WaitForEndOfFrame ();
		StartCurve ();
		animator.SetTrigger ("Rotation");
		SoundManager.instance.PlaySoundEffect(SoundEffectType.JaragheMoving, gameObject);
    }
}
