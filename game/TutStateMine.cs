/*
 * Runs the mine tutorial. After two intro dialogs, it scrolls the floors list down, opens the mine
 * and waits for the MineClicked chat. It then shows three dialogs in the mine menu frame while the
 * flesh points at the gem section, the money section and the buy button. Running is a switch over
 * the private step: each _Init case sets up a dialog or pointer and moves to its _Waiting case,
 * and each _Waiting case advances only when its condition holds, by changing step and calling
 * Running again. Controls locked at the start are unlocked in the last _Waiting case before
 * Finished.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TutStateMine : TutorialState {

	#region Attributes

	[Header("Flesh Position")]
	[SerializeField]
	private Transform posForPointingToMine, posForPointingToGem, posForPointingToMoney, posForPointingToBuy;

	[SerializeField]
	[Header("Necessary Objects")]
	private Button mine, buyButton, menuButton;
	[SerializeField]
	private GameObject mineCenter, blackPanel;
	[SerializeField]
	private GameObject gemSection, moneySection;
	[SerializeField]
	private Button cinemaButton, levelupButton, mineCancleButton;
	[SerializeField]
	private ScrollRect floorsRect;
	[SerializeField]
	private TutorialFrameView inMenuFrame;
	[SerializeField]
	private Button leaderboard;

	private Steps step;
	/// <summary>
	/// Set only by ReceivedChat on MineClicked and never cleared here.
	/// </summary>
	private bool mineClicked;

	#endregion Attributes

	protected override string saveKey { get { return "Tutorial_Mine"; } }

	public override bool Begin()
	{
		if (!base.Begin())
			return false;

		step = Steps.DialogIntro_Init;
		Running();
		return true;
	}

	protected override void Running() {
		base.Running();

		switch (step) 
		{
			case Steps.DialogIntro_Init:
                GUIManager.instance.BuildSignClicked();
                GUIManager.instance.CloseAllOpenWindows();

                clickablePanel.gameObject.SetActive(true);
				// One listener serves every click-through dialog in this tutorial. The panel is
				// hidden at ShowMine_Init and shown again at DialogMineIntro_Init without
				// re-adding the listener, which is removed only in ShowBuy_Waiting.
				clickablePanel.onClick.AddListener(delegate {
					clickablePanelClicked = true;
					Running();
				});
				shopButton.interactable = false;
				boostButton.interactable = false;
				menuButton.interactable = false;
				cinemaButton.interactable = false;
				levelupButton.interactable = false;
				leaderboard.interactable = false;
				tutorialFrameView.Appear();
				tutorialFrameView.SetInfo("Tut_Mine_DialogIntro");
				blackPanel.SetActive(true);
				// The _Waiting cases need both a stored click and shouldWait being false, so a tap
				// made before the scheduled WaitForStepEnd call is held in clickablePanelClicked
				// instead of advancing.
				shouldWait = true;
				Invoke("WaitForStepEnd", defaultTimeBetweenSteps);
				ChangeStep(Steps.DialogIntro_Waiting);
				break;
			case Steps.DialogIntro_Waiting:
				if (clickablePanelClicked && !shouldWait) {
					clickablePanelClicked = false;
					ChangeStep(Steps.DialogShowMine_Init);
					Running();
				}
				break;
			case Steps.DialogShowMine_Init:
				// The frame opened in DialogIntro_Init is still visible, so only its text changes.
				tutorialFrameView.SetInfo("Tut_Mine_ShowMine");
				shouldWait = true;
				Invoke("WaitForStepEnd", defaultTimeBetweenSteps);
				ChangeStep(Steps.DialogShowMine_Waiting);
				break;
			case Steps.DialogShowMine_Waiting:
				if (clickablePanelClicked && !shouldWait) {
					clickablePanelClicked = false;
					ChangeStep(Steps.ShowMine_Init);
					Running();
				}
				break;
			case Steps.ShowMine_Init:
				blackPanel.SetActive(false);
				clickablePanel.gameObject.SetActive(false);
				tutorialFrameView.Disappear();
				levelupButton.interactable = false;
				// In a ScrollRect, a vertical normalized position of 0 is the bottom of the
				// content, so the floors list is scrolled fully down before the flesh points at
				// the mine.
				floorsRect.verticalNormalizedPosition = 0f;
				mine.gameObject.GetComponent<MineBuilding>().OpenIt();
				flesh.gameObject.SetActive(true);
				flesh.transform.SetParent(mineCenter.transform.parent);
				flesh.transform.position = posForPointingToMine.position;
				flesh.GetComponent<TutorialFlesh>().SetTarget(mineCenter.transform);
				ChatRoom.Register(this, ChatType.MineClicked);
				ChangeStep(Steps.ShowMine_Waiting);
				break;
			case Steps.ShowMine_Waiting:
				if (mineClicked) {
					flesh.gameObject.SetActive(false);
					// The mine's cancel button stays locked through the in-menu dialogs and is
					// unlocked again in ShowBuy_Waiting.
					mineCancleButton.interactable = false;
					ChatRoom.UnRegister(this, ChatType.MineClicked);
					ChangeStep(Steps.DialogMineIntro_Init);
					Running();
				}
				break;
			case Steps.DialogMineIntro_Init:
				clickablePanel.gameObject.SetActive(true);
				// From here on, dialogs use inMenuFrame instead of tutorialFrameView, which was
				// hidden at ShowMine_Init.
				inMenuFrame.Appear();
				inMenuFrame.SetInfo("Tut_Mine_MineIntro");
				shouldWait = true;
				Invoke("WaitForStepEnd", defaultTimeBetweenSteps);
				ChangeStep(Steps.DialogMineIntro_Waiting);
				break;
			case Steps.DialogMineIntro_Waiting:
				if (clickablePanelClicked && !shouldWait) {
					clickablePanelClicked = false;
					ChangeStep(Steps.ShowGem_Init);
					Running();
				}
				break;
			case Steps.ShowGem_Init:
				inMenuFrame.SetInfo("Tut_Mine_ShowGem");
				flesh.gameObject.SetActive(true);
				flesh.transform.SetParent(gemSection.transform.parent);
				flesh.transform.position = posForPointingToGem.position;
				flesh.GetComponent<TutorialFlesh>().SetTarget(gemSection.transform);
				shouldWait = true;
				Invoke("WaitForStepEnd", defaultTimeBetweenSteps);
				ChangeStep(Steps.ShowGem_Waiting);
				break;
			case Steps.ShowGem_Waiting:
				if (clickablePanelClicked && !shouldWait) {
					clickablePanelClicked = false;
					ChangeStep(Steps.ShowMoney_Init);
					Running();
				}
				break;
			case Steps.ShowMoney_Init:
				inMenuFrame.SetInfo("Tut_Mine_ShowMoney");
				flesh.gameObject.SetActive(true);
				flesh.transform.SetParent(moneySection.transform.parent);
				flesh.transform.position = posForPointingToMoney.position;
				flesh.GetComponent<TutorialFlesh>().SetTarget(moneySection.transform);
				shouldWait = true;
				Invoke("WaitForStepEnd", defaultTimeBetweenSteps);
				ChangeStep(Steps.ShowMoney_Waiting);
				break;
			case Steps.ShowMoney_Waiting:
				if (clickablePanelClicked && !shouldWait) {
					clickablePanelClicked = false;
					ChangeStep(Steps.ShowBuy_Init);
					Running();
				}
				break;
			case Steps.ShowBuy_Init:
				inMenuFrame.SetInfo("Tut_Mine_ShowBuy");
				flesh.gameObject.SetActive(true);
				flesh.transform.SetParent(buyButton.transform.parent);
				flesh.transform.position = posForPointingToBuy.position;
				flesh.GetComponent<TutorialFlesh>().SetTarget(buyButton.transform);
				shouldWait = true;
				Invoke("WaitForStepEnd", defaultTimeBetweenSteps);
				ChangeStep(Steps.ShowBuy_Waiting);
				break;
			case Steps.ShowBuy_Waiting:
				if (clickablePanelClicked && !shouldWait) {
					clickablePanelClicked = false;
					clickablePanel.onClick.RemoveAllListeners();
					clickablePanel.gameObject.SetActive(false);
					flesh.gameObject.SetActive(false);
					inMenuFrame.Disappear();
					// Restores all seven controls locked earlier: the six from DialogIntro_Init
					// plus mineCancleButton. A control added to those locks must also be unlocked
					// here.
					menuButton.interactable = true;
					shopButton.interactable = true;
					boostButton.interactable = true;
					leaderboard.interactable = true;
					cinemaButton.interactable = true;
					levelupButton.interactable = true;
					mineCancleButton.interactable = true;
					ChangeStep(Steps.Finished);
					Running();
				}
				break;
			// _isFinished is set on every entry, but the analytics event and EndTutorial run only
			// when isBeginning is true.
			case Steps.Finished:
				_isFinished = true;
				if (isBeginning) {
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("TutMine Finished");
					EndTutorial();
				}
				break;
		}
	}

	/// <summary>
	/// Marks the tutorial finished without changing step, sending the analytics event or calling
	/// EndTutorial, unlike reaching the Finished case.
	/// </summary>
	internal void FinishIt() {
		_isFinished = true;
	}

	public override void Sleep() {
		base.Sleep();
	}

	/// <summary>
	/// _currentStep takes the enum's declaration index, for example ShowMine_Waiting is 5 and
	/// Finished is 14.
	/// </summary>
	private void ChangeStep(Steps newStep) {
		step = newStep;
		_currentStep = (int)step;
	}

	public override void ReceivedChat(ChatEventArgs receivedArgs) {
		base.ReceivedChat(receivedArgs);

		// MineClicked is the only chat type handled here, and it is registered only from
		// ShowMine_Init until ShowMine_Waiting passes.
		if (receivedArgs.chatType == ChatType.MineClicked) {
			mineClicked = true;
			Running();
		} 
	}

	enum Steps {
		DialogIntro_Init, DialogIntro_Waiting, DialogShowMine_Init, DialogShowMine_Waiting, ShowMine_Init, ShowMine_Waiting, DialogMineIntro_Init, DialogMineIntro_Waiting, ShowGem_Init, ShowGem_Waiting, ShowMoney_Init, ShowMoney_Waiting, ShowBuy_Init, ShowBuy_Waiting, Finished
	}
}
