using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base window.
/// </summary>
public class BaseWindow : BaseView
{
    #region Internal Fields

    /// <summary>
    /// The _close button.
    /// </summary>
    [SerializeField]
    protected Button _closeButton;

    /// <summary>
    /// When set, the window is moved to the reference sibling index while open and put back on
    /// close.
    /// </summary>
    [SerializeField]
    protected bool _autoIndex;

    private int lastIndex;

    #endregion

    #region Internal Methods

    /// <summary>
    /// Awake this instance.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        // Runs after base.Awake, so chat registration happens before the close listener is added.
        Initialize();
    }

    /// <summary>
    /// Initialize this instance.
    /// </summary>
    protected virtual void Initialize()
    {
        if (_closeButton != null)
            _closeButton.onClick.AddListener(() => Close());
    }

    /// <summary>
    /// Open this instance.
    /// Show the Window.
    /// </summary>
    public virtual void Open()
    {
        gameObject.SetActive(true);
        PushToStack();
    }

    /// <summary>
    /// Sends the open event.
    /// </summary>
    protected void SendOpenEvent()
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("View Opened  :  " + GetName());
    }

    /// <summary>
    /// Pushs to stack.
    /// </summary>
    protected void PushToStack()
    {
        if (_autoIndex)
        {
            // Remembered so PopFromStack can restore the original drawing order.
            lastIndex = transform.GetSiblingIndex();
            transform.SetSiblingIndex(GUIManager.instance.referenceWindowInedex);
        }
        GUIManager.instance.PushViewToStack(this);
    }

    /// <summary>
    /// Close this instance.
    /// Hide the Window.
    /// </summary>
    public virtual void Close()
    {
        // Pops before hiding; every Close assumes a matching Open pushed this window.
        PopFromStack();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Pops from stack.
    /// </summary>
    protected void PopFromStack()
    {
        if (_autoIndex)
            transform.SetSiblingIndex(lastIndex);

        GUIManager.instance.PopViewFromStack();
    }
    #endregion
}
