using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Boost timer.
/// </summary>
public class BoostTimer : BaseView
{
    #region Fields

    /// <summary>
    /// The _time text.
    /// </summary>
    [SerializeField]
    private Text _timeText;

    /// <summary>
    /// The _timer object.
    /// </summary>
    [SerializeField]
    private GameObject _timerObject;

    /// <summary>
    /// The factory name.
    /// </summary>
    private string _factoryName = string.Empty;

    /// <summary>
    /// The _in tick mode.
    /// </summary>
    bool _inTickMode;

    /// <summary>
    /// The _remaining time.
    /// </summary>
    private double _remainingTime = 0;

    /// <summary>
    /// The _on end.
    /// </summary>
    System.Action _onEnd;

    #endregion

    #region Internal Methods

    /// <summary>
    /// Sets the info.
    /// </summary>
    /// <param name="factoryName">Factory name.</param>
    public void SetInfo(string factoryName)
    {
        _factoryName = factoryName;
    }

    /// <summary>
    /// Ons the boost loaded.
    /// </summary>
    /// <param name="time">Time.</param>
    public void OnBoostLoaded(int time)
    {
        if (!_timerObject.activeSelf)
            _timerObject.SetActive(true);

        // Registers for ticks only once however many times a boost loads.
        if (!_inTickMode)
        {
            ChatRoom.Register(this, ChatType.OneSecTick);
            _inTickMode = true;
        }

        _remainingTime = time;
        UpdateView();
        // Ticks once straight away, so a load of 10 shows 9 right after this.
        OnTick();
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Updates the view.
    /// </summary>
    private void UpdateView()
    {
        _timeText.text = Utilities.ConvertToTimeFormat(_remainingTime);
    }

    /// <summary>
    /// Ons the tick.
    /// </summary>
    private void OnTick()
    {
        _remainingTime--;
        // At zero or below the timer hides and unregisters before the end action runs.
        if (_remainingTime <= 0)
        {
            Reset();
            if (_onEnd != null)
                _onEnd();
        }
        UpdateView();
    }

    /// <summary>
    /// Sets the end action.
    /// </summary>
    /// <param name="onEndTimer">On end timer.</param>
    internal void SetEndAction(System.Action onEndTimer)
    {
        this._onEnd = onEndTimer;
    }

    /// <summary>
    /// Reset this instance.
    /// </summary>
    internal void Reset()
    {
        _remainingTime = 0;
        ChatRoom.UnRegister(this, ChatType.OneSecTick);
        _inTickMode = false;
        _timerObject.SetActive(false);
    }
    #endregion


    #region IParticipant Implementation


    /// <summary>
    /// Adds nothing, so OneSecTick is registered only while a boost runs and removed in Reset.
    /// </summary>
    public override void RegisterInChatRoom()
    {
        base.RegisterInChatRoom();
    }

    public override void ReceivedChat(ChatEventArgs receivedArgs)
    {
        base.ReceivedChat(receivedArgs);
        if (receivedArgs.chatType == ChatType.OneSecTick)
        {
            OnTick();
        }
    }
    #endregion
}
