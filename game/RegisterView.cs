/*
 * Login and sign-up window sharing one form: Open(bool) picks the mode and clears the inputs. The
 * OK button checks connectivity, then sends the cached credentials to UserManager and locks the
 * form until a playerRegisterStatus chat message reports the outcome. Credentials are cached from
 * the inputs' end-edit events rather than read at click time. The recover button opens the
 * forgot-password view when online.
 */
using UnityEngine;
using UnityEngine.UI;
using Parse;

public class RegisterView : BaseWindow {
	const string ENTER_USERNAME = "ENTER_USERNAME";
	const string ENTER_PASSWORD = "ENTER_PASSWORD";

	[SerializeField] TextLocalization _label;
	[SerializeField] Button _okButton;
	[SerializeField] Button _recoverButton;
	[SerializeField] InputField _userNameInput;
	[SerializeField] InputField _passwordInput;
	[SerializeField] ForgetPasswordView _forgetView;

	/// <summary>
	/// True for login and false for sign-up; Open sets it and Clicked reads it.
	/// </summary>
	private bool loginAct;
	private string username;
	private string password;
	
	void Start()
	{
		_okButton.onClick.AddListener(() =>
		{
			Clicked();
		});
		
		_recoverButton.onClick.AddListener(() =>
		{
			RecoverPasswordClicked();
		});
		
		// Values are copied only when editing ends, so username and password hold the last
		// finished edit rather than the live text.
		_userNameInput.onEndEdit.AddListener((username) =>
		{
			EnterUserNameFinished(username);
		});
		
		_passwordInput.onEndEdit.AddListener((password) =>
		{
			EnterPasswordFinished(password);
		});
	}

	public void Open (bool login)
	{
		base.Open();
		this.loginAct = login;
		_label.Clear();
		// The fields are cleared here, and username and password with them.
		_userNameInput.text = username = string.Empty;
		_passwordInput.text = password = string.Empty;
		SendOpenEvent();
	}

	void Clicked()
	{
		InternetConnectionChecker.instance.CkeckInternetConnection((connected) =>
			{
				if (connected)
				{
					if (loginAct)
					{
						LoginClicked();
					}
					else
					{
						SignUpClicked();
					}
				}
				else
				{
					GUIManager.instance._alertView.Open("NotConnectedToInternet", null);
				}
			});
	}

	void SignUpClicked()
	{
		if (!CheckInputs())
		{
			return;
		}

		// The form stays locked until ReceivedResponse re-enables it; the recover button is not
		// part of the lock.
		ChangeUIInteractivity(false);
		UserManager.instance.SignUp (username, password);
	}

	void RecoverPasswordClicked()
	{
		InternetConnectionChecker.instance.CkeckInternetConnection((connected) =>
			{
				if (connected)
				{
					_forgetView.Open();
				}
				else
				{
					GUIManager.instance._alertView.Open("NotConnectedToInternet", null);
				}
			});
	}

	void LoginClicked()
	{
		if (!CheckInputs())
		{
			return;
		}
		ChangeUIInteractivity(false);
		UserManager.instance.LogIn (username, password);
	}

	/// <summary>
	/// Checks the username before the password, so with both empty only the ENTER_USERNAME prompt
	/// is shown; a false result leaves the UI interactive and sends nothing.
	/// </summary>
	bool CheckInputs ()
	{
		if (string.IsNullOrEmpty (username)) {
			_label.SetText (true, ENTER_USERNAME);
			return false;
		}

		if (string.IsNullOrEmpty (password)) {
			_label.SetText (true, ENTER_PASSWORD);
			return false;
		}

		return true;
	}

	void EnterUserNameFinished (string newUserName)
	{
		username = newUserName;
	}

	void EnterPasswordFinished (string newPassword)
	{
		password = newPassword;
	}

	void ChangeUIInteractivity (bool newStatus)
	{
		_okButton.interactable = newStatus;
		_userNameInput.interactable = newStatus;
		_passwordInput.interactable = newStatus;
	}
	
	#region chat system
	/// <summary>
	/// A non-null current user means the request succeeded and closes the window; otherwise the
	/// first string of stringValue is shown as the message key, and a null array leaves the label
	/// as it was.
	/// </summary>
	void ReceivedResponse (ChatEventArgs receivedArgs)
	{
		ChangeUIInteractivity (true);

		if (UserManager.instance.currentUser != null) {
			Close ();
		} else if (receivedArgs.stringValue != null) {
			_label.SetText (true, receivedArgs.stringValue [0]);
		}
	}
	
	public override void ReceivedChat (ChatEventArgs receivedArgs)
	{
		base.ReceivedChat (receivedArgs);
		
		if (receivedArgs.chatType == ChatType.playerRegisterStatus) {
			ReceivedResponse (receivedArgs);
		}
	}
	
	public override void RegisterInChatRoom ()
	{
		base.RegisterInChatRoom ();
		ChatRoom.Register (this, ChatType.playerRegisterStatus);
	}
	#endregion
}
