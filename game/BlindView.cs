using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The blind view.
/// </summary>
public class BlindView : BaseView
{
    #region Internal Fields

    /// <summary>
    /// The image.
    /// </summary>
    [SerializeField]
    private Image image;

    /// <summary>
    /// The day color.
    /// </summary>
    [SerializeField]
    private Color dayColor;

    /// <summary>
    /// The night color.
    /// </summary>
    [SerializeField]
    private Color nightColor;

    /// <summary>
    /// The telegram icon.
    /// </summary>
    [SerializeField]
    private GameObject _telegramIcon;

    /// <summary>
    /// The contact icon.
    /// </summary>
    [SerializeField]
    private GameObject _contactIcon;

    /// <summary>
    /// The contact app store icon.
    /// </summary>
    [SerializeField]
    private GameObject _contactAppStoreIcon;
       
    /// <summary>
    /// The credits app store icon.
    /// </summary>
    [SerializeField]
    private GameObject _creditsAppStoreIcon;

    #endregion

    #region Internal Methods

    /// <summary>
    /// Awake this instance.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        var isCafeBazaar = GameManager.instance._targetMarket == GameManager.TargetMarket.CafeBazaar;
        
        // CafeBazaar builds show Telegram and contact icons; every other market shows the app
        // store contact and credits icons instead.
        _telegramIcon.SetActive(isCafeBazaar);
        _contactIcon.SetActive(isCafeBazaar);
        _contactAppStoreIcon.SetActive(!isCafeBazaar);
        _creditsAppStoreIcon.SetActive(!isCafeBazaar);
    }

    #endregion

    #region Private Methods

    void IsDayTime(bool dayTime)
    {
        image.color = dayTime ? dayColor : nightColor;
    }

    #endregion

    #region IParticipant

    public override void RegisterInChatRoom()
    {
        base.RegisterInChatRoom();
        ChatRoom.Register(this, ChatType.DayTime);
    }

    public override void ReceivedChat(ChatEventArgs receivedArgs)
    {
        base.ReceivedChat(receivedArgs);
        if (receivedArgs.chatType == ChatType.DayTime)
            IsDayTime(receivedArgs.boolValue);
    }

    #endregion
}
