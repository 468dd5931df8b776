/*
 * A button that opens the user settings window, and that retitles itself with the UserSettingPanel
 * text when it starts up offline or when any player registration status message arrives.
 */
using UnityEngine;
using UnityEngine.UI;
using Parse;

public class RegisterButton : BaseView {

	#region UI components
	[SerializeField] Button registerButton;
	[SerializeField] TextLocalization _titleLabel;

	#endregion

	#region inherited
	protected override void Awake()
	{
		base.Awake();
		registerButton.onClick.AddListener(() =>
		{
			Register();
		});

		// The check answers through a callback, and only an offline result changes the title; a
		// connected result leaves whatever the label already shows.
		InternetConnectionChecker.instance.CkeckInternetConnection((connected) =>
			{
				if (!connected)
				{
					_titleLabel.SetText(true, "UserSettingPanel");
				}
			});
	}

	#endregion

	private void ShowUserSettingTitle()
	{
		_titleLabel.SetText(true, "UserSettingPanel");
	}

	private void Register()
	{
		GUIManager.instance._userSettingView.Open ();
	}

	#region chat system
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
			ShowUserSettingTitle();
		}
	}
	#endregion
}
