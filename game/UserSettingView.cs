using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The settings / account window. Without an account it shows the sign-up panel: sign up and sign
/// in, both through RegisterView. With an account it shows the player's ID card (PlayerIdCardView,
/// a child of this window, which has no close of its own). It follows playerRegisterStatus while
/// open, so a finished sign-up or sign-in turns the panel into the ID card.
/// </summary>
public class UserSettingView : BaseWindow {

    [SerializeField]
    GameObject _signUpPanel;

    [SerializeField]
    Button _signUpButton;

    [SerializeField]
    Button _signInButton;

    [SerializeField]
    PlayerIdCardView _playerIdCardView;

    bool idCardShown;

    protected override void Initialize()
    {
        base.Initialize();
        _signUpButton.onClick.AddListener(() =>
        {
            SignUpClicked();
        });
        _signInButton.onClick.AddListener(() =>
        {
            SignInClicked();
        });
    }

    public override void Open()
    {
        base.Open();
        UpdateView();
        SendOpenEvent();
    }

    public override void Close()
    {
        HideIdCard();
        base.Close();
    }

    void UpdateView()
    {
        bool hasAccount = UserManager.instance.currentUser != null;
        _signUpPanel.SetActive(!hasAccount);
        if (hasAccount)
        {
            idCardShown = true;
            _playerIdCardView.Open();
        }
        else
        {
            HideIdCard();
            _playerIdCardView.gameObject.SetActive(false);
        }
    }

    void HideIdCard()
    {
        if (idCardShown)
        {
            idCardShown = false;
            _playerIdCardView.Close();
        }
    }

    void SignUpClicked()
    {
        // TutStateSignUp waits for this click.
        ChatRoom.Chat(new ChatEventArgs(ChatType.SignUpButtonClicked));
        GUIManager.instance._registerView.Open(false);
    }

    void SignInClicked()
    {
        GUIManager.instance._registerView.Open(true);
    }

    public override void RegisterInChatRoom()
    {
        base.RegisterInChatRoom();
        ChatRoom.Register(this, ChatType.playerRegisterStatus);
    }

    public override void ReceivedChat(ChatEventArgs receivedArgs)
    {
        base.ReceivedChat(receivedArgs);
        if (receivedArgs.chatType == ChatType.playerRegisterStatus && gameObject.activeSelf)
        {
            UpdateView();
        }
    }
}
