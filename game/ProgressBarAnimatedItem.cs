/*
 * One tile of a looping progress-bar animation. Each RunIt moves the tile toward the end transform
 * by its data's speed times the frame delta. Once it is within 5 units of the end on x, it reports
 * itself through the callback so the owner can move it to the back of the row.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ProgressBarAnimatedItem : BaseView
{
    [SerializeField]
    private Image _image;

    private Transform _endPos;
    private Transform _startPos;

    private ProgressBarItemData _itemData;

    private Action<ProgressBarAnimatedItem> _onEndItem;

    private float _endDistanceOffset = 5;

    public void Init(Transform startPos, Transform endPos, ProgressBarItemData itemData, Action<ProgressBarAnimatedItem> onEndItem)
    {
        _endPos = endPos;
        _itemData = itemData;
        _onEndItem = onEndItem;
    }
    public void RunIt(float deltaTime)
    {
        transform.localPosition = Vector3.MoveTowards(transform.localPosition, _endPos.localPosition, deltaTime * _itemData.speed);

        // Only x is compared, so the end must lie to the right. Example: end x 500, tile at 496
        // gives 4 <= 5 and ends.
        if (_endPos.localPosition.x - transform.localPosition.x <= _endDistanceOffset)
            OnEnd();
    }

    public void ChangeData(ProgressBarItemData itemData)
    {
        _itemData = itemData;
    }

    private void OnEnd()
    {
        if (_onEndItem != null)
        {
            _onEndItem(this);
        }
    }

}
