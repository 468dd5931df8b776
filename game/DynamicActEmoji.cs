/*
 * Pops a speech bubble with an emoji at the object's mouth. SetInfo moves the bubble under the
 * object, and StartAct tweens it from zero to its stored scale; OnScaleDone marks the growth as
 * finished. A click while the bubble grows swaps the emoji, and a click after that replays the
 * pop. EndAct hands the bubble back to this act's own transform. An object without a mouth gets no
 * bubble at all.
 */
using UnityEngine;

public class DynamicActEmoji : DynamicAct
{
    [SerializeField]
    private GameObject _bubbleObject;
    [SerializeField]
    private SpriteRenderer _emoji;
    [SerializeField]
    private float _scaleTime = 0.75f;
    [SerializeField]
    private iTween.EaseType _easeType;

    int currentIndex;
    bool isShowing;
    Vector3 firstScale;
    SpriteRenderer[] emojies;

    public override void SetInfo(DynamicObject dynamicObj, Transform[] nodes, System.Action<bool> onEnd)
    {
        base.SetInfo(dynamicObj, nodes, onEnd);
        // Without a mouth nothing is shown or started; the act only ends when EndAct is called
        // from outside.
        if (dynamicObj.mouth == null)
        {
            return;
        }
        _bubbleObject.SetActive(true);
        _bubbleObject.transform.SetParent(dynamicObj.transform);
        _bubbleObject.transform.localPosition = dynamicObj.mouth.localPosition;
        // Read before MakeBubbleReady sets the scale to zero, because it is both the tween target
        // and the value put back on end.
        firstScale = _bubbleObject.transform.localScale;

        emojies = dynamicObj.emojies;

        MakeBubbleReady();
        StartAct();
    }

    public override void StartAct()
    {
        base.StartAct();
        iTween.ScaleTo(_bubbleObject, iTween.Hash("scale", firstScale, "time", _scaleTime, "easetype", _easeType
            , "oncomplete", "OnScaleDone", "oncompletetarget", this.gameObject));
        isShowing = true;
    }

    public override void OnClicked()
    {
        if (dynamicObj.mouth == null)
        {
            return;
        }
        if (isShowing)
        {
            LoadEmoji();
        }
        else
        {
            MakeBubbleReady();
            StartAct();
        }
    }

    public override void EndAct(bool forceFinish)
    {
        base.EndAct(forceFinish);
        if (dynamicObj.mouth == null)
        {
            return;
        }
        // Restoring the scale means a later SetInfo reads the full size again, not a size left
        // partway through a tween.
        _bubbleObject.transform.localScale = firstScale;
        _bubbleObject.transform.SetParent(transform);
        _bubbleObject.SetActive(false);
    }

    void OnScaleDone()
    {
        isShowing = false;
    }

    void MakeBubbleReady()
    {
        LoadEmoji();
        _bubbleObject.transform.localScale = Vector3.zero;
    }

    void LoadEmoji()
    {
        // During cinema a sprite comes from SpriteProvider and the scale is left alone; otherwise
        // both are copied from one of the object's own emoji renderers.
        if (GameManager.instance.cinemaPlaying)
        {
            _emoji.sprite = SpriteProvider.instance.GetRandomEmojiForCinema();
        }
        else
        {
            // The int overload of Random.Range leaves out its maximum, so the index runs from 0 to
            // Length - 1.
            currentIndex = Random.Range(0, emojies.Length);
            _emoji.transform.localScale = emojies[currentIndex].transform.localScale;
            _emoji.sprite = emojies[currentIndex].sprite;
        }
    }
}
