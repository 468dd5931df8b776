using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sign-in screen. It authenticates with the platform's game service, then signs up with the user
/// manager, and falls back to log in.
/// </summary>
public class OpenIDView : BaseView
{
    [SerializeField]
    private Button _gameCenterIDButton;

    [SerializeField]
    private LoadingObject _loadingObject;

    private bool tryToLogin;

    private void Start()
    {
        _gameCenterIDButton.onClick.AddListener(() => { GameCenter_Authentication(); });
    }

    private void GameCenter_Authentication()
    {
        _gameCenterIDButton.interactable = false;
        _loadingObject.StartLoading();
        // The button stays disabled and loading continues until either this callback fails or the
        // player register status message of a success or of the failed log-in arrives.
        Social.localUser.Authenticate((bool succeed) =>
        {
            if (succeed)
            {
                UserManager.instance.SignUp(Social.localUser.userName, Social.localUser.id);
            }
            else
            {
                _loadingObject.StopLoading();
                _gameCenterIDButton.interactable = true;
                AlertError("errorConnectingGameCenter");
            }
        });
    }

    private void AlertError(string exception)
    {
        GUIManager.instance._alertView.Open(exception, null);
    }

    /// <summary>
    /// A reply without a current user but with an error means sign-up failed, likely because the
    /// account exists. The first such failure retries as a log-in. Only a second failure is shown
    /// to the player, and the button is given back for a fresh attempt.
    /// </summary>
    private void ReceivedResponse(ChatEventArgs receivedArgs)
    {
        if (UserManager.instance.currentUser != null)
        {
            _loadingObject.StopLoading();
            gameObject.SetActive(false);
            if (tryToLogin)
            {
                // The main menu is closed only on the log-in path, not after a fresh sign-up.
                GUIManager.instance._mainMenuView.Close();
            }
        }
        else if (receivedArgs.stringValue != null)
        {
            if (!tryToLogin)
            {
                tryToLogin = true;
                UserManager.instance.LogIn(Social.localUser.userName, Social.localUser.id);
            }
            else
            {
                _loadingObject.StopLoading();
                _gameCenterIDButton.interactable = true;
                tryToLogin = false;
                GUIManager.instance._alertView.Open(receivedArgs.stringValue[0], null);
            }
        }
    }

    public override void RegisterInChatRoom()
    {
        base.RegisterInChatRoom();
        ChatRoom.Register(this, ChatType.playerRegisterStatus);
    }

    public override void ReceivedChat(ChatEventArgs receivedArgs)
    {
        base.ReceivedChat(receivedArgs);
        if (receivedArgs.chatType == ChatType.playerRegisterStatus)
        {
            ReceivedResponse(receivedArgs);
        }
    }
}
