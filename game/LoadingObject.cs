/*
 * Runs a two-layer loading spinner with iTween, turning one layer clockwise and the other
 * counter-clockwise. The isRunning flag guards StartLoading against repeat calls and stops
 * AnimationFinished from rescheduling StartAnimating after StopLoading.
 */
using UnityEngine;

public class LoadingObject : MonoBehaviour
{
	[SerializeField] private float interval;
	[SerializeField] private float rotationTime;
	[SerializeField] private float secondTime;
	[SerializeField] private GameObject firstLayer;
	[SerializeField] private GameObject secondLayer;

	private bool isRunning;

	private void Start()
	{
		StartLoading();
	}

	public void StartLoading()
	{
		// Only the first call of a run starts tweens; repeat calls are ignored until StopLoading
		// clears the flag.
		if (isRunning) return;

		isRunning = true;
		StartAnimating();
		if (!gameObject.activeSelf)
		{
			gameObject.SetActive(true);
		}
	}

	public void StopLoading()
	{
		isRunning = false;
		// Tweens are stopped and the object is deactivated only if it is active. The flag is
		// cleared either way.
		if (gameObject.activeSelf)
		{
			iTween.Stop(firstLayer);
			iTween.Stop(secondLayer);
			gameObject.SetActive(false);
		}
	}

	private void StartAnimating()
	{
		if (!isRunning) return;

		iTween.RotateAdd(firstLayer, iTween.Hash("z", 360, "time", rotationTime, "looptype", iTween.LoopType.loop, "easetype", iTween.EaseType.linear));
		iTween.RotateAdd(secondLayer, iTween.Hash("z", -360, "time", secondTime, "looptype", iTween.LoopType.loop, "easetype", iTween.EaseType.linear, "oncomplete", "AnimationFinished"));
	}

	private void AnimationFinished()
	{
		// Restarts the rotations after interval seconds, but only while still running.
		if (isRunning) Invoke("StartAnimating", interval);
	}
}
