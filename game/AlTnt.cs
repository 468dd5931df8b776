using UnityEngine;

public class AlTnt : MonoBehaviour {
	[SerializeField]
	private Transform startPoint;

	[SerializeField]
	private Transform dynamitePoint;

	[SerializeField]
	private float speed;

	[SerializeField]
	private Animator animator;

	enum States {
		None, Walk, Run, Idle, BoomReady, Boom
	}

	Vector3 firstPos;
	System.Action onBoom;
	System.Action onReachingTNT;
	/// <summary>
	/// Starts from startPoint each time but remembers the current position so ClearIt can restore
	/// it.
	/// </summary>
	public void GoToTNT(System.Action onReachingTNT) {
		this.onReachingTNT = onReachingTNT;

		//Reset To starting point
		firstPos = transform.position;
		transform.position = startPoint.position;

		//Move Character
		iTween.MoveTo(gameObject, iTween.Hash(
			"position", dynamitePoint.position,
			"speed", speed,
			"easetype", iTween.EaseType.linear,
			"oncomplete", "WalkToTNTEnd"
			));

		animator.SetTrigger(States.Walk.ToString());
	}

	public void Boom(System.Action onBoom) {
		this.onBoom = onBoom;
		animator.SetTrigger(States.Boom.ToString());
		// The update applies the trigger; the boom clip is then the one the transition leads to,
		// or the one playing once the transition has ended.
		animator.Update(0);
		var clipInfo = (animator.IsInTransition(0) ? animator.GetNextAnimatorClipInfo(0) : animator.GetCurrentAnimatorClipInfo(0))[0];
		Invoke("OnBoomDone", clipInfo.clip.length);
	}

	private void WalkToTNTEnd() {
		animator.SetTrigger(States.BoomReady.ToString());
		// The 0.3 s delay gives the BoomReady animation time to start before the caller continues.
		Invoke("OnReachTNT", 0.3f);
	}

	private void OnReachTNT() {
		if (onReachingTNT != null) {
			onReachingTNT();
		}
	}

	private void OnBoomDone() {
		if (onBoom != null) {
			onBoom();
		}
	}

	/// <summary>
	/// Trigger names must match the Animator parameters, because they come from the enum names.
	/// </summary>
	internal void ClearIt() {
		animator.SetTrigger(States.None.ToString());
		transform.position = firstPos;
	}
}
