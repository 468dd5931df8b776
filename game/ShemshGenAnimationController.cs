/*
 * Passes EndAnimation_Tap calls straight to the linked view's OnCompleteLockAnim.
 */
using UnityEngine;

public class ShemshGenAnimationController : MonoBehaviour {

    [SerializeField]
    GemGeneratorView gemGenView;

    public void EndAnimation_Tap()
    {
        gemGenView.OnCompleteLockAnim();
    }
}
