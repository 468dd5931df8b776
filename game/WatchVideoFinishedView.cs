using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Cinema result window. Open(remainingTime, onOk) shows the time left on the cinema boost and an
/// OK that closes the window and runs onOk (watch another video to extend it); Open() alone says
/// there is no video to watch.
/// </summary>
public class WatchVideoFinishedView : BaseWindow {

    [SerializeField]
    TextLocalization _noVideoLabel;

    [SerializeField]
    TextLocalization _remainingTimeLabel;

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

    public override void Open()
    {
        base.Open();
        _okAction = null;
        _noVideoLabel.gameObject.SetActive(true);
        _noVideoLabel.SetText(true, "NoVideo");
        _remainingTimeLabel.gameObject.SetActive(false);
        _okButton.gameObject.SetActive(false);
        SendOpenEvent();
    }

    public void Open(int remainingTime, Action okAction)
    {
        base.Open();
        _okAction = okAction;
        _noVideoLabel.gameObject.SetActive(false);
        _remainingTimeLabel.gameObject.SetActive(true);
        ShowTime(remainingTime);
        _okButton.gameObject.SetActive(true);
        SendOpenEvent();
    }

    void ShowTime(int remainingTime)
    {
        _remainingTimeLabel.SetText(false, Utilities.ConvertToTimeFormat(remainingTime));
    }

    void OkClicked()
    {
        // Closed before the action runs, as SelectionMenuView does, so the action may open windows.
        Close();
        if (_okAction != null)
            _okAction();
    }

    public override void RegisterInChatRoom()
    {
        base.RegisterInChatRoom();
        ChatRoom.Register(this, ChatType.CinemaTimeChanged);
    }

    public override void ReceivedChat(ChatEventArgs receivedArgs)
    {
        base.ReceivedChat(receivedArgs);
        // The shown time counts down while the window is open.
        if (receivedArgs.chatType == ChatType.CinemaTimeChanged && gameObject.activeSelf && _okAction != null)
        {
            ShowTime(receivedArgs.intValue);
        }
    }
}
