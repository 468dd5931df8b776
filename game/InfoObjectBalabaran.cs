/*
 * Floats a text popup up from a source position while it grows and fades, then restores itself.
 * StartIt saves the current position and scale, moves to the source, starts iTween move and scale
 * tweens and marks the object in use. InfoFadeComplete restores the position, scale and full alpha
 * and frees the object. inUse lets callers pick a free one.
 */
using UnityEngine;

public class InfoObjectBalabaran : MonoBehaviour
{
    // General.
    [SerializeField] private TextLocalization _text;

    [SerializeField] private float _timeToShow = 1.7f;
    [SerializeField] private float _speed = 1f;
    [SerializeField] private RandomHorizontalMove randomMove;

    private bool _inUse = false;
    private bool _fading = false;
    private float _minusColor;

    private Vector3 mainSource;
    private Vector3 mainScale = new Vector3();

    
    public bool inUse
    {
        get
        {
            return _inUse;
        }
    }

    internal void StartIt(Sprite sprite, string infoTxt, Vector3 sourcePos)
    {
        mainSource = transform.position;
        mainScale = transform.localScale;

        transform.position = sourcePos;
        _text.SetText(false, infoTxt);

        randomMove.StartIt();

        // The move lasts 10% longer than the scale, e.g. 1.87 s against 1.7 s with the default
        // time. The upward distance is _speed times the deltaTime of the frame that calls StartIt.
        iTween.MoveAdd(gameObject, iTween.Hash("amount", new Vector3(0, _speed * Time.deltaTime, 0), "time", _timeToShow + _timeToShow / 10, "oncomplete", "InfoFadeComplete", "oncompletetarger", gameObject));
        StartFading();
        _inUse = true;
    }

    private void StartFading()
    {
        iTween.ScaleTo(gameObject, transform.localScale * 1.5f, _timeToShow);
        _fading = true;
    }

    private void InfoFadeComplete()
    {
        _inUse = false;
        randomMove.StopIt();
        transform.position = mainSource;
        transform.localScale = mainScale;
        _text.color = new Color(_text.color.r, _text.color.g, _text.color.b, 1f);
        _minusColor = 0;
        _fading = false;
    }

    void Update()
    {
        if (_fading)
        {
            // _minusColor grows every frame and is subtracted from the alpha already lowered, so
            // the fade speeds up. With the default time it gains about 1.7/255 per second.
            _minusColor += ((1 / 255f) * _timeToShow) * Time.deltaTime;
            _text.color = new Color(_text.color.r, _text.color.g, _text.color.b, _text.color.a - _minusColor);
        }
    }
}
