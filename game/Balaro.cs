/*
 * Moves an image along a path after a delay, then reports back. The public MoveUp hides the image
 * and starts the coroutine. After the delay, the coroutine shows the image and starts an iTween
 * move using speed and ease type from Balabaran.instance. A random tilt is added partway through.
 * When iTween finishes, it calls OnCompleteMovement by name, which hands this object to the stored
 * callback.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;

/// <summary>
/// Balaro.
/// </summary>
public class Balaro : MonoBehaviour
{
    #region Internal Methods

    private Image image;
    private Action<Balaro> onComplete;

    public void MoveUp(Vector3 moveTo, Vector3[] path, float delay, Action<Balaro> onComplete)
    {
        this.onComplete = onComplete;
        image = transform.GetComponent<Image>();
        image.enabled = false;
        StartCoroutine(MoveUp(moveTo, path, delay));
    }

    private IEnumerator MoveUp(Vector3 moveTo, Vector3[] path, float delay)
    {
        yield return new WaitForSeconds(delay);
        image.enabled = true;
        Balabaran _balabaran = Balabaran.instance;
        // "OnCompleteMovement" is looked up by name on this gameObject, so renaming that method
        // breaks the completion callback.
        iTween.MoveTo(gameObject, iTween.Hash("movetopath", false, "position", moveTo, "path", path, "speed", _balabaran.movingSpeed, "easetype", _balabaran.easeType, "oncomplete", "OnCompleteMovement", "oncompletetarget", this.gameObject));
        // The tilt starts 0.3 to 1.3 seconds after the move begins. It is also invoked by name.
        Invoke("AddRotation", UnityEngine.Random.Range(0.3f, 1.3f));
    }

    private void OnCompleteMovement()
    {
        if (onComplete != null)
        {
            onComplete(this);
        }
    }

    private void AddRotation()
    {
        // The integer Range excludes its upper bound, so the target z angle is -60 to 59 degrees,
        // reached over 1.5 seconds.
        iTween.RotateTo(gameObject, new Vector3(0, 0, UnityEngine.Random.Range(-60, 60)), 1.5f);
    }

    #endregion
}
