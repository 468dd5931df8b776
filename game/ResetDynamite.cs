/*
 * One dynamite sprite in the reset explosion: Appear schedules a scale-in from zero with an
 * optional callback, Explode schedules the blast, and CleanIt restores and hides the sprite. Both
 * public calls store their callback, then use Unity's Invoke by name to reach the parameterless
 * overloads after a delay. A dynamite on floor 2 is skipped entirely while no floor above the
 * first is occupied.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ResetDynamite : BaseView {

	[SerializeField] float _scaleTime = 0.2f;
	[SerializeField] int _floorIndex = 1;
	[SerializeField] Animator _animator;
	[SerializeField] Image _LED;
	[SerializeField] Image _hole;
	[SerializeField] DynamiteType _type;
	[SerializeField] iTween.EaseType _easeType;
	[SerializeField] ParticleSystem _explodeParticle;
	[SerializeField] Image _slefImg;

	enum DynamiteType {
		WithLED,
		ForFactory,
		Normal,
		Forghun
	}

	private bool _cantAppearInSecondFloor = false;
	private Action _onAppearDone;
	private Action _onExplodeDone;

	public void Appear (float delay, Action onAppearDone = null)
	{
		_onAppearDone = onAppearDone;
		_cantAppearInSecondFloor = false;
		// With lastOccupiedFloorIndex 0 and _floorIndex 2, the flag is set and nothing is
		// scheduled, and the later Explode call returns early too; onAppearDone is not called in
		// this case.
		if (GUIManager.instance.lastOccupiedFloorIndex < 1 && _floorIndex == 2)
		{
			_cantAppearInSecondFloor = true;
			return;
		}
		if (_type != DynamiteType.Forghun)
		{
			_animator.enabled = true;
			_hole.enabled = false;
			_slefImg.enabled = true;
		}
		Invoke ("Appear", delay);
	}
	
	void Appear ()
	{
		gameObject.SetActive (true);
		// The inspector scale is saved before zeroing so the tween grows back to it; iTween calls
		// OnAppearDone on this object when the tween completes.
		var scale = transform.localScale;
		transform.localScale = Vector3.zero;
		
		iTween.ScaleTo (gameObject, iTween.Hash ("scale", scale, "time", _scaleTime, "easetype", _easeType, "oncomplete", "OnAppearDone", "oncompleteTarget", gameObject));

		if (_type == DynamiteType.WithLED)
		{
			SwitchLED (true);
		}
		
		SoundManager.instance.PlaySoundEffect (SoundEffectType.DynamiteAppear);
	}

	void OnAppearDone ()
	{
		if (_onAppearDone != null)
			_onAppearDone ();
	}
	
	void SwitchLED (bool value)
	{
		if (value) {
			_animator.SetTrigger ("LED");
		} else {
			_animator.SetTrigger ("None");
		}
	}

	internal void Explode(float delay, Action onExplodeDone = null)
	{
		_onExplodeDone = onExplodeDone;
		if (_cantAppearInSecondFloor)
			return;
		Invoke ("Explode", delay);
	}

	void Explode()
	{
		switch (_type) {
		case DynamiteType.WithLED:
			SwitchLED(false);
			break;
		case DynamiteType.ForFactory:
			break;
		case DynamiteType.Normal:
			break;
		}

		if (_explodeParticle != null)
		{
			_explodeParticle.Play();
		}

		// The callback fires as soon as the blast starts, before the hole is drawn.
		if (this._onExplodeDone != null)
		{
			this._onExplodeDone();
		}

		if (_type != DynamiteType.Forghun)
		{
			_hole.enabled = true;
			_slefImg.enabled = false;
			// Hole scale is uniform between 1.5 and 2.8; the integer Range gives -60 to 59
			// degrees, which is added to the hole's current rotation rather than replacing it.
			var holeSize = UnityEngine.Random.Range(1.5f, 2.8f);
			_hole.transform.localScale = new Vector3(holeSize, holeSize, holeSize);
			_hole.transform.Rotate(Vector3.forward, UnityEngine.Random.Range(-60, 60));
		}


		SoundManager.instance.PlaySoundEffect(SoundEffectType.SmallExplosion);
	}

	/// <summary>
	/// Forghun dynamites never touch the hole or sprite images, so only the deactivation applies to
	/// them.
	/// </summary>
	internal void CleanIt()
	{
		if (_type != DynamiteType.Forghun)
		{
			_hole.enabled = false;
			_slefImg.enabled = true;
		}
		gameObject.SetActive(false);
	}
}
