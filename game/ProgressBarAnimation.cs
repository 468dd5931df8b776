/*
 * Conveyor-style progress animation built from the children of _animatedItemsRoot. Awake lines
 * them up leftwards from the start point, one item width apart. StartAnimating picks speed data,
 * either directly or from a duration, and hands it to every item; Update then moves each item
 * every frame. When an item reaches the end, OnEndItem places it behind the current last child and
 * makes it the last sibling, so the row loops without end.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressBarAnimation : BaseView
{
    public enum AnimationSpeed { Slow, Normal, Fast, VeryFast }

    [SerializeField]
    private Transform _startPoint;
    [SerializeField]
    private Transform _endPoint;
    [SerializeField]
    private Transform _animatedItemsRoot;
    [SerializeField]
    private Image _background;

    private bool _isStarting;
    /// <summary>
    /// Update sets this before each item runs, so OnEndItem knows whether the ended item was at
    /// index 0 of the array; only that item moves again in the same frame.
    /// </summary>
    private bool _isFirstIndex;
    private float _itemWidth;

    /// <summary>
    /// Extra gap between items in the layout math; it starts at 0, so items sit edge to edge unless
    /// it is set.
    /// </summary>
    private float _distance;

    private AnimationSpeed _currentSpeed;
    private ProgressBarAnimatedItem[] _animatedItems;

    /// <summary>
    /// Speeds are local units per second: 320, 380, 480 and 550 from Slow to VeryFast.
    /// </summary>
    private ProgressBarItemData _item_slow = new ProgressBarItemData(AnimationSpeed.Slow, 320, 100);
    private ProgressBarItemData _item_normal = new ProgressBarItemData(AnimationSpeed.Normal, 380, 100);
    private ProgressBarItemData _item_fast = new ProgressBarItemData(AnimationSpeed.Fast, 480, 100);
    private ProgressBarItemData _item_veryFast = new ProgressBarItemData(AnimationSpeed.VeryFast, 550, 100);
    private ProgressBarItemData _currentItemStruct;

    void Update()
    {
        if (_isStarting == true)
        {
            for (int i = 0; i < _animatedItems.Length; i++)
            {
                _isFirstIndex = (i == 0) ? true : false;
                _animatedItems[i].RunIt(Time.deltaTime);
            }
        }
    }

    protected override void Awake()
    {
        _animatedItems = new ProgressBarAnimatedItem[_animatedItemsRoot.childCount];
        // Needs at least one child; every item is assumed to be as wide as the first.
        _itemWidth = _animatedItemsRoot.GetChild(0).GetComponent<RectTransform>().rect.width;
        for (int i = 0; i < _animatedItemsRoot.childCount; i++)
        {
            Transform item = _animatedItemsRoot.GetChild(i);
            if (i == 0)
            {
                item.localPosition = _startPoint.localPosition;
            }
            else
            {
                // Example: start x 0 and width 100 put child 2 at x -200.
                item.localPosition = new Vector3(_startPoint.localPosition.x - _itemWidth * i - (_distance * i),
                _startPoint.localPosition.y, _startPoint.localPosition.z);
            }
            _animatedItems[i] = item.GetComponent<ProgressBarAnimatedItem>();
        }
    }

    public void StartAnimating(AnimationSpeed speed)
    {
        // Repeating the current speed while running is ignored, so calling this every frame does
        // not re-initialise the items.
        if (_isStarting == true && speed == _currentSpeed)
            return;

        _currentSpeed = speed;

        switch (_currentSpeed)
        {
            case AnimationSpeed.VeryFast:
                _currentItemStruct = _item_veryFast;
                break;
            case AnimationSpeed.Fast:
                _currentItemStruct = _item_fast;
                break;
            case AnimationSpeed.Normal:
                _currentItemStruct = _item_normal;
                break;
            case AnimationSpeed.Slow:
                _currentItemStruct = _item_slow;
                break;
            default:
                break;
        }
        AnimateNextItem();
    }

    public void StartAnimating(double time)
    {
        AnimationSpeed speed;
        // The thresholds halve at each step. Example: time 0.3 gives Normal and 0.1 gives
        // VeryFast.
        if (time >= 0.5)
            speed = AnimationSpeed.Slow;
        else if (time >= 0.25)
            speed = AnimationSpeed.Normal;
        else if (time >= 0.125)
            speed = AnimationSpeed.Fast;
        else
            speed = AnimationSpeed.VeryFast;

        StartAnimating(speed);
    }

    private void AnimateNextItem()
    {
        for (int i = 0; i < _animatedItems.Length; i++)
        {
            // Init only swaps the end target, speed data and callback; positions are kept, so a
            // speed change mid-run keeps the layout.
            _animatedItems[i].Init(_startPoint, _endPoint, _currentItemStruct, OnEndItem);
        }

        _isStarting = true;
    }

    private void OnEndItem(ProgressBarAnimatedItem item)
    {
        // The last child is taken by sibling order, not array order. Example: last at x -300 and
        // width 100 put the ended item at -400.
        Transform lastItem = _animatedItemsRoot.GetChild(_animatedItemsRoot.childCount - 1);
        item.transform.localPosition = new Vector3(lastItem.localPosition.x - (_itemWidth + _distance), lastItem.localPosition.y, lastItem.localPosition.z);
        // Keeping sibling order equal to position order means the next recycled item is placed
        // behind this one.
        item.transform.SetAsLastSibling();
        if (_isFirstIndex)
        {
            item.RunIt(Time.deltaTime);
        }
    }

    public Transform GetItemsRootTrans()
    {
        return _animatedItemsRoot;
    }
}
