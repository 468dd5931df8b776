/*
 * Asks the player to confirm a reset after a mentor animation, offering either a normal reset or a
 * forced reset paid for with shemsh. Accepting closes every open window, runs an unforced reset
 * and announces it by chat. The paid path opens a selection menu first and resets only if the
 * balance covers the cost.
 */
using System;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ResetConfirmationView : BaseWindow
{
	#region UI Components
	[SerializeField] Button acceptButton;
	[SerializeField] Button acceptWithShemsh;
	[SerializeField] Button cancleButton;
	[SerializeField] GameObject dialogSection;
	[SerializeField] MentorResetConfirmtion mentor;
	#endregion

	#region members

	private static Action sy;
	#endregion

	#region inherited
	void Start ()
	{
		acceptButton.onClick.AddListener(() =>
			{
				OnAccept();
			});

		acceptWithShemsh.onClick.AddListener(() =>
			{
				OnAcceptWithShemsh();
			});

		cancleButton.onClick.AddListener(() =>
		{
			Close();
		});
	}

	public override void Open()
	{
		base.Open();
		// Cancel stays disabled until the animation finishes, and in tutorial mode it stays
		// disabled for as long as the dialog is open.
		mentor.StartAnim(OnMentorAnimationFinished);
		cancleButton.interactable = false;
	}

	public override void Close()
	{
		// Hiding the dialog here keeps it hidden on the next Open until the mentor animation shows
		// it again.
		dialogSection.SetActive(false);
		base.Close();
	}
	#endregion

	#region events

	private void OnMentorAnimationFinished()
	{
		dialogSection.SetActive(true);

		if(!TutorialManager.instance.IsInTutorialMode())
		{
			cancleButton.interactable = true;
		}
	}
	private void OnAcceptWithShemsh()
	{
		GUIManager.instance._selectionMenuView.Open("resetWithShemsh", true, OnConsumeShemshOkClicked, () => {}, BalanceDataManager.GetShemshCountForReset());
	}

	private void OnConsumeShemshOkClicked()
	{
		// The cost is read again at confirm time; with too little shemsh, the window closes
		// through the not-enough dialog and no reset happens.
		int count = BalanceDataManager.GetShemshCountForReset();
		if (GameManager.instance.GetShemshCount() < count)
		{
			GUIManager.instance.NotEnoughShemshDialog(Close);
			return;
		}

		ChatRoom.Chat(new ChatEventArgs() { chatType = ChatType.ShemshUsed, intValue = count });
		ResetManager.instance.Reset(isForcedReset: true);
		Close();
	}

	private void OnAccept()
	{
	    GUIManager.instance.CloseAllOpenWindows();
        ResetManager.instance.Reset(isForcedReset: false);
		ChatRoom.Chat(new ChatEventArgs(ChatType.ResetButtonConfirmedClicked));
		Close();
	}
	#endregion
}
