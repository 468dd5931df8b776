/*
 * Shows an item sprite and text on a panel that can fly to a target or to the centre helper while
 * a light spins behind it. Awake records the rest pose; each Init activates the object, restarts
 * the single rotation coroutine and restores the rest pose. The move methods then place the panel,
 * tween it with iTween and call the caller's callback when the move completes. EndQuick stops the
 * spin and hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ItemShower : BaseView
{
    [SerializeField]
    private Image _image;
    [SerializeField]
    private Transform _helper_center;
    [SerializeField]
    private Transform _tada_noor;
    [SerializeField]
    private TextLocalization _text;
    [SerializeField]
    private float _rotateSpeed = 10;
    [SerializeField]
    private iTween.EaseType _easeTypeScale;
    [SerializeField]
    private iTween.EaseType _easeTypeMovement;

    private bool _shouldRotate;

    private System.Action _onMoveEnd;

    private Vector3 _defaultScale;
    private Vector3 _defaultPosition;
    private Quaternion _defaultRotation;

    /// <summary>
    /// The transform at Awake becomes the rest pose that every Reset returns to.
    /// </summary>
    void Awake()
    {
        _defaultScale = transform.localScale;
        _defaultPosition = transform.position;
        _defaultRotation = transform.rotation;
    }

    private void Init()
    {
        gameObject.SetActive(true);
        _shouldRotate = true;
        // MoveTowards runs Init again after the public Init: the light keeps one rotation.
        StopAllCoroutines();
        StartCoroutine(RotateIt());
        Reset();
    }
    
    public void Init(Sprite relatedSprite, string relatedText)
    {
        _image.sprite = relatedSprite;
        _text.SetText(false, relatedText);
        Init();
    }
    

    public void MoveTowardsCenter(Vector3 firstPos, float time, System.Action onMoveEnd, float scaleAmount = 0)
    {
        MoveTowards(firstPos, _helper_center.position, time, onMoveEnd, scaleAmount);
    }

    /// <summary>
    /// Because Init resets the transform first, the panel starts from the rest pose and then jumps
    /// to firstPos.
    /// </summary>
    public void MoveTowards(Vector3 firstPos, Vector3 lastPos, float time, System.Action onMoveEnd, float scaleAmount = 0)
    {
        Init();
        _onMoveEnd = onMoveEnd;
        transform.position = firstPos;
        // The tween calls OnMoveEnd by name on this object when it completes.
        iTween.MoveTo(gameObject, iTween.Hash("time", time,
                                              "position", lastPos,
                                              "easetype", _easeTypeMovement,
                                              "oncomplete", "OnMoveEnd",
                                              "oncompletetarget", gameObject));
        if(scaleAmount > 0)
        {
            // The target scale is relative to the rest scale that Init just restored, so 2 doubles
            // the panel; 0 or less skips scaling.
            iTween.ScaleTo(gameObject, iTween.Hash("scale", transform.localScale * scaleAmount,
                                                   "easetype", _easeTypeScale,
                                                   "time", time));
        }
    }

    IEnumerator RotateIt()
    {
        while (_shouldRotate)
        {
            _tada_noor.Rotate(0f, 0f, Time.deltaTime * _rotateSpeed);
            yield return null;
        }
    }

    /// <summary>
    /// Clearing the flag ends the RotateIt loop, and deactivating the object stops its coroutines.
    /// </summary>
    public void EndQuick()
    {
        _shouldRotate = false;
        StopCoroutine(RotateIt());
        gameObject.SetActive(false);
    }

    private void Reset()
    {
        _text.SetText(false, string.Empty);
        transform.rotation = _defaultRotation;
        transform.position = _defaultPosition;
        transform.localScale = _defaultScale;
    }

    private void OnMoveEnd()
    {
        // A null callback is allowed, and then nothing runs.
        if (_onMoveEnd != null)
            _onMoveEnd();
    }
}
