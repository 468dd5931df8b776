/*
 * Runs a tutorial that leads the player from an intro dialog to opening the main menu, opening the
 * managers list, hiring a manager and closing that view. Running is a switch over the private
 * step. Each _Intro or _Init case locks controls, points the flesh object at the next target,
 * registers for one chat type and moves to its _Waiting case. A _Waiting case does nothing until
 * ReceivedChat or the panel click listener sets its flag and calls Running again. When its flag is
 * set, it unregisters, changes step and calls Running, so the next setup runs within the same
 * call.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class TutStateManager : TutorialState {

	#region Attributes

	[Header("Flesh Position")]
	[SerializeField]
	private Transform posForPointingToMenu, posForPointingToManagerButton, posForPointingToManagerTag, posForPointingToBebandButton;
	[Header("Necessary Objects")]
	[SerializeField]
	private GameObject menuButton, managerButton, managerTagPoint;
	[SerializeField]
	private Button gochaButton, upgradeButton, leagueButton, rateButton, creditsButton, contactUsButton, contactUsAppStoreButton, telegramButton, instagramButton, resetButton, bebandButton, lvlUpButton, signOfThirdFloor, shopButtonInBlind;

	/// <summary>
	/// Current position in the sequence; it is changed only through ChangeStep so that _currentStep
	/// stays in line with it.
	/// </summary>
	private Steps step;
	private bool ticketWasEnable;
	/// <summary>
	/// Flags set by ReceivedChat, each read by one _Waiting case; none of them is ever cleared in
	/// this class.
	/// </summary>
	private bool mainMenuOpened, managerViewOpened;
	private bool managerHired;
	private bool managerViewClosed;

	#endregion Attributes

	protected override string saveKey { get { return "Tutorial_Manager"; } }

	/// <summary>
	/// Does nothing more when the base Begin refuses; otherwise it starts at the first step and
	/// runs its setup at once.
	/// </summary>
	public override bool Begin() {
		if (!base.Begin())
			return false;

		step = Steps.DialogIntro_Initial;
		Running();
		return true;
	}

	protected override void Running() {
		base.Running();

		switch (step) {
			case Steps.DialogIntro_Initial:
				GUIManager.instance.BuildSignClicked();
				GUIManager.instance.CloseAllOpenWindows();

				clickablePanel.gameObject.SetActive(true);
				// The listener only records the click and re-enters Running, and the current
				// _Waiting case decides whether the click counts. It stays attached until
				// DialogIntro_Waiting removes all listeners.
				clickablePanel.onClick.AddListener(delegate {
					clickablePanelClicked = true;
					Running();
				});
				tutorialFrameView.Appear();
				tutorialFrameView.SetInfo("Tut_Manager_Dialog01");
				lvlUpButton.interactable = false;
				shopButton.interactable = false;
				boostButton.interactable = false;
				// The _Waiting case needs both a stored click and shouldWait being false, so an
				// early tap is kept in clickablePanelClicked without advancing; the delayed
				// WaitForStepEnd call is scheduled here.
				shouldWait = true;
				Invoke("WaitForStepEnd", defaultTimeBetweenSteps);
				ChangeStep(Steps.DialogIntro_Waiting);
				break;
			case Steps.DialogIntro_Waiting:
				if (clickablePanelClicked && !shouldWait) {
					GUIManager.instance.BuildSignClicked();
					lvlUpButton.interactable = false;
					clickablePanel.onClick.RemoveAllListeners();
					clickablePanel.gameObject.SetActive(false);
					clickablePanelClicked = false;
					ChangeStep(Steps.ShowMenuButton_Intro);
					Running();
				}
				break;
			case Steps.ShowMenuButton_Intro:
				flesh.gameObject.SetActive(true);
				// The flesh is parented beside its target and moved to the configured point before
				// SetTarget; ShowManagerButton_Intro instead parents it to the manager button
				// itself.
				flesh.transform.SetParent(menuButton.transform.parent);
				flesh.transform.position = posForPointingToMenu.position;
				flesh.GetComponent<TutorialFlesh>().SetTarget(menuButton.transform);
				signOfThirdFloor.interactable = false;
				// Level-up notifications are held back from here until AllowNotification in
				// CloseManagerView_Waiting.
				GUIManager.instance._levelUpSection.PreventNotification();
				ChatRoom.Register(this, ChatType.MainMenuOpen);
				ChangeStep(Steps.ShowMenuButton_Waiting);
				break;
			case Steps.ShowMenuButton_Waiting:
				if (mainMenuOpened) {
					ChatRoom.UnRegister(this, ChatType.MainMenuOpen);
					ChangeStep(Steps.ShowManagerButton_Intro);
					Running();
				}
				break;
			case Steps.ShowManagerButton_Intro:
				flesh.gameObject.SetActive(true);
				flesh.transform.SetParent(managerButton.transform);
				flesh.transform.position = posForPointingToManagerButton.position;
				flesh.GetComponent<TutorialFlesh>().SetTarget(managerButton.transform);
				tutorialFrameView.Disappear();
				rateButton.interactable = false;
				gochaButton.interactable = false;
				resetButton.interactable = false;
				bebandButton.interactable = false;
				leagueButton.interactable = false;
				creditsButton.interactable = false;
				upgradeButton.interactable = false;
				telegramButton.interactable = false;
				contactUsButton.interactable = false;
				instagramButton.interactable = false;
				shopButtonInBlind.interactable = false;
				contactUsAppStoreButton.interactable = false;
				menuButton.GetComponent<Button>().interactable = false;
				ChatRoom.Register(this, ChatType.FactoryMenuOpened);
				ChangeStep(Steps.ShowManagerButton_Waiting);
				break;
			case Steps.ShowManagerButton_Waiting:
				if (managerViewOpened) {
					ChatRoom.UnRegister(this, ChatType.FactoryMenuOpened);
					ChangeStep(Steps.HireManager_Init);
					Running();
				}
				break;
			case Steps.HireManager_Init:
                tutorialFrameView.SetInfo("Tut_Manager_Dialog02");
                tutorialFrameView.Appear();

				flesh.gameObject.SetActive(true);
				flesh.transform.SetParent(managerTagPoint.transform.parent);
				flesh.transform.position = posForPointingToManagerTag.position;
				flesh.GetComponent<TutorialFlesh>().SetTarget(managerTagPoint.transform);
				// bebandButton is locked again for the hiring step and unlocked only in
				// HireManager_Waiting, after ManagerHired arrives, because the next step points at
				// it.
				bebandButton.interactable = false;
				ChatRoom.Register(this, ChatType.ManagerHired);
				ChangeStep(Steps.HireManager_Waiting);
				break;
			case Steps.HireManager_Waiting:
				if (managerHired) {
					bebandButton.interactable = true;
					tutorialFrameView.Disappear();
					ChatRoom.UnRegister(this, ChatType.ManagerHired);
					ChangeStep(Steps.CloseManagerView_Init);
					Running();
				}
				break;
			case Steps.CloseManagerView_Init:
				flesh.gameObject.SetActive(true);
				flesh.transform.SetParent(bebandButton.transform.parent);
				flesh.transform.position = posForPointingToBebandButton.position;
				flesh.GetComponent<TutorialFlesh>().SetTarget(bebandButton.transform);
				ChatRoom.Register(this, ChatType.FactoryMenuClosed);
				ChangeStep(Steps.CloseManagerView_Waiting);
				// Unlike the other setup cases, this one calls Running at once, so the _Waiting
				// check runs in the same call and finishes immediately if managerViewClosed is
				// already true.
				Running();
				break;
			case Steps.CloseManagerView_Waiting:
				if (managerViewClosed) {
					flesh.gameObject.SetActive(false);
					// Re-enables every control locked in the earlier steps, including
					// signOfThirdFloor, which was locked at ShowMenuButton_Intro, but not
					// leagueButton, which stays locked until the cinema tutorial gives it back. A
					// control added to those locks must also be added here.
					rateButton.interactable = true;
					shopButton.interactable = true;
					boostButton.interactable = true;
					gochaButton.interactable = true;
					resetButton.interactable = true;
					lvlUpButton.interactable = true;
					upgradeButton.interactable = true;
					creditsButton.interactable = true;
					telegramButton.interactable = true;
					instagramButton.interactable = true;
					contactUsButton.interactable = true;
					signOfThirdFloor.interactable = true;
					shopButtonInBlind.interactable = true;
					contactUsAppStoreButton.interactable = true;
					menuButton.GetComponent<Button>().interactable = true;
					GUIManager.instance._levelUpSection.AllowNotification();

					ChatRoom.UnRegister(this, ChatType.FactoryMenuClosed);
					ChangeStep(Steps.Finished);
					Running();
				}
				break;
			// _isFinished is set on every entry; the analytics event, push notification setup and
			// EndTutorial happen only when isBeginning is true.
			case Steps.Finished:
				_isFinished = true;
				if (isBeginning) {
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("TutStateManager Finished");
                    GameManager.instance.InitPushNotification();
					EndTutorial();
				}
				break;
		}
	}

	public override void Sleep() {
		base.Sleep();
	}

	/// <summary>
	/// _currentStep takes the enum's declaration index, for example CloseManagerView_Waiting gives
	/// 9 and Finished gives 10, so inserting or reordering Steps members changes those numbers.
	/// </summary>
	private void ChangeStep(Steps newStep) {
		step = newStep;
		_currentStep = (int) step;
	}

	/// <summary>
	/// When not already finished, this jumps straight to Finished, so no later step, including the
	/// unlock block in CloseManagerView_Waiting, runs here. The Finished case then applies its
	/// isBeginning check.
	/// </summary>
	internal void HiredBefore() {
		if (!isFinished) {
			ChangeStep(Steps.Finished);
			Running();
		}
	}

	public override void RegisterInChatRoom() {
		base.RegisterInChatRoom();
	}

	/// <summary>
	/// Each handled chat type sets its flag and reruns Running, and the current step decides
	/// whether that flag is acted on yet.
	/// </summary>
	public override void ReceivedChat(ChatEventArgs receivedArgs) {
		base.ReceivedChat(receivedArgs);

		if (receivedArgs.chatType == ChatType.MainMenuOpen) {
			mainMenuOpened = true;
			Running();
		} else if (receivedArgs.chatType == ChatType.FactoryMenuOpened) {
			// Opening any other factory menu is ignored; only the managers list sets
			// managerViewOpened.
			if (receivedArgs.selectedMenu == FactorMenu.ManagersList) {
				managerViewOpened = true;
				Running();
			}
		} else if (receivedArgs.chatType == ChatType.ManagerHired) {
			managerHired = true;
			Running();
		} else if (receivedArgs.chatType == ChatType.FactoryMenuClosed) {
			managerViewClosed = true;
			Running();
		}
	}

	enum Steps {
		DialogIntro_Initial, 
		DialogIntro_Waiting, 
		ShowMenuButton_Intro, 
		ShowMenuButton_Waiting, 
		ShowManagerButton_Intro, 
		ShowManagerButton_Waiting, 
		HireManager_Init, 
		HireManager_Waiting, 
		CloseManagerView_Init, 
		CloseManagerView_Waiting, 
		Finished
	}
}
