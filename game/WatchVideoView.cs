using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// "Watch a video?" confirm window. OK runs the caller's action and stays open, with OK locked,
/// while the video is asked for; the caller closes the window on every outcome.
/// </summary>
public class WatchVideoView : BaseWindow {

    [SerializeField]
    Button _okButton;

    Action _okAction;

    protected override void Initialize()
    {
        base.Initialize();
        _okButton.onClick.AddListener(() =>
        {
            OkClicked();
        });
    }

    public void Open(Action okAction)
    {
        base.Open();
        _okAction = okAction;
        _okButton.interactable = true;
        SendOpenEvent();
    }

    void OkClicked()
    {
        _okButton.interactable = false;
        if (_okAction != null)
            _okAction();
    }

    /// <summary>
    /// The cinema closes this window after every video, also when the video was asked for from
    /// WatchVideoFinishedView and this one never opened; only an open window leaves the stack.
    /// </summary>
    public override void Close()
    {
        if (!gameObject.activeSelf)
            return;
        base.Close();
    }
}
