/*
 * Gives the mentor object a looping idle bob and a scale pulse, plus a punch effect on selection.
 * The idle tweens are named so they can be stopped without affecting other tweens.
 */
using UnityEngine;

public class MentorViw : MonoBehaviour
{
	private void Awake()
	{
		iTween.Init(gameObject);
		// Seeds Unity's global Random with the current second, so only 60 seeds are possible.
		Random.seed = System.DateTime.Now.Second;
	}

	public void StartAnimation()
	{
		// Ping-pong looping moves the object up by 0.1 and back every 3.5 seconds, until stopped
		// by name.
		iTween.MoveAdd(gameObject, iTween.Hash("y", 0.1f, "name", "idleMoveAnim", "time", 3.5f, "looptype", iTween.LoopType.pingPong, "easetype", iTween.EaseType.easeInOutQuad));
		iTween.ScaleAdd(gameObject, iTween.Hash("y", 0.03f, "x", 0.03f, "name", "idleScaleAnim", "time", 3.5f, "looptype", iTween.LoopType.pingPong, "easetype", iTween.EaseType.easeInOutQuad));
	}

	public void StopAnimation()
	{
		iTween.StopByName(gameObject, "idleMoveAnim");
		iTween.StopByName(gameObject, "idleScaleAnim");
	}

	public void SelectAnimation()
	{
		iTween.PunchScale(gameObject, Vector3.one / 2, 0.7f);
	}
}
