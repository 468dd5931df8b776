/*
 * Walks the player through opening the factory shop and buying a second factory, as a step machine
 * in Running. Running is re-entered from Begin, from the clickable panel's click listener and from
 * ReceivedChat when FactoryShopOpened or FactoryBought arrives, and each call handles only the
 * current step. Init steps set up the UI and switch to a waiting step. Waiting steps advance once
 * their flag is set and, for the dialogs, once shouldWait is false. Most controls locked at the
 * start are unlocked together in endDialog_Waiting.
 */
using UnityEngine;
using UnityEngine.UI;
using GameAnalyticsSDK;

public class TutStateNewFactory : TutorialState
{
	[Header("Flesh Position")]
	[SerializeField] private Transform posForPointingToNewFacSign;
	[SerializeField] private Transform posForPointingToAcceptInFacShop;

	[Header("Necessary Objects")]
	[SerializeField] private GameObject blackPanel;
	[SerializeField] private RectTransform headerOBJ;
	[SerializeField] private RectTransform panelOBJ;
	[SerializeField] private GridLayoutGroup firstFloorIndicatorOBJ;
	[SerializeField] private Button levelupButton;
	[SerializeField] private Button secondLockButton;
	[SerializeField] private Button cinemaButton;
	[SerializeField] private Button firstLockButton;
	[SerializeField] private Button buySecondFactoryButton;
	[SerializeField] private Button closeFactoryShop;
	[SerializeField] private Button menuButton;
	[SerializeField] private TutorialFrameView endDialogFrame;
	[SerializeField] private GameObject signObject;
	[SerializeField] private Transform signObjectCenter;

	//variables
	private enum Steps
	{
		// Intro Dialog
		DialogIntro_Init,
		DialogIntro_Waiting,

		/// <summary>
		/// Finished sits between the intro and sign steps, so its integer value, which ChangeStep
		/// copies into _currentStep, is 2; reordering members changes every stored number.
		/// </summary>
		Finished,

		//Show New Factory Sign
		ShowNewFactorySign_Init,
		ShowNewFactorySign_Waiting,

		//ShowAcceptInFacShop
		ShowAcceptInFacShop_Init,
		ShowAcceptInFacShop_Finished,

		// End Phase
		endDialog_Init,
		endDialog_Waiting
    }
	private Steps step;

	/// <summary>
	/// Set by ReceivedChat and never cleared here, so once the shop opens, any later Running call
	/// in ShowNewFactorySign_Waiting advances.
	/// </summary>
	private bool factoryShopOpened;
	private bool factoryBought;

	/// <summary>
	/// Button on the object tagged LabooSign, or null when no such object is found, so every use
	/// checks it first.
	/// </summary>
	private Button levelUpSignForLaboo;

	protected override string saveKey
	{
		get
		{
			return "Tutorial_NewFactory";
		}
	}

	/// <summary>
	/// Returns false without starting when the base refuses; otherwise resets to the first step and
	/// runs it at once.
	/// </summary>
	public override bool Begin()
	{
		if (base.Begin() == false)
		{
			return false;
		}

		step = Steps.DialogIntro_Init;
		Running ();

		return true;
	}


    protected override void Running ()
	{
		base.Running ();

		switch (step)
		{
		// Intro Dialog
		case Steps.DialogIntro_Init:
			GUIManager.instance.BuildSignClicked ();

			firstLockButton.interactable = true;

			GameObject labooSign = FindObjectForTutorial (TutorialFinder.Tags.LabooSign);
			if (labooSign) {
				levelUpSignForLaboo = labooSign.GetComponent<Button> ();
			} else {
				levelUpSignForLaboo = null;
			}

			clickablePanel.gameObject.SetActive (true);
			// The listener only sets the flag and re-enters Running; the waiting case decides
			// whether the click counts.
			clickablePanel.onClick.AddListener (delegate(){clickablePanelClicked = true;Running();});

			cinemaButton.interactable = false;
			shopButton.interactable = false;

			levelupButton.interactable = false;
			secondLockButton.interactable = false;

			if (levelUpSignForLaboo) {
				levelUpSignForLaboo.interactable = false;
			}

			GUIManager.instance._levelUpSection.PreventNotification ();

			tutorialFrameView.Appear ();
			tutorialFrameView.SetInfo ("Tut_NewFactory_Dialog01");

			// MoveAdd is relative, so header and panel both shift by one floor-cell height scaled
			// by y_scaler, e.g. cellSize.y 120 and y_scaler 0.5 move both by 60.
			float floorOffsetAdjust = firstFloorIndicatorOBJ.cellSize.y * y_scaler;
			var floorTween = iTween.Hash ("y", floorOffsetAdjust,
				"time", 0.5f, "easetype", iTween.EaseType.easeOutCubic, "looptype", iTween.LoopType.none);

			iTween.MoveAdd (headerOBJ.gameObject, floorTween);
			iTween.MoveAdd (panelOBJ.gameObject, floorTween);

			blackPanel.SetActive (true);

			// Broadcasts MoneyNeedBalabaran with boolValue false through ChatRoom.
			BalabaranEvent (false);

			// The waiting case ignores clicks while shouldWait is true; WaitForStepEnd is invoked
			// after defaultTimeBetweenSteps.
			shouldWait = true;
			Invoke ("WaitForStepEnd", defaultTimeBetweenSteps);
			// No Running call here, so the step waits for the next click.
			ChangeStep (Steps.DialogIntro_Waiting);
			break;
		case Steps.DialogIntro_Waiting:
			// Change to next step
			if (clickablePanelClicked == true && shouldWait == false)
			{
				// Listeners are removed before later steps add their own, so one click never
				// triggers Running twice.
				clickablePanel.onClick.RemoveAllListeners ();
				clickablePanel.gameObject.SetActive (false);
				clickablePanelClicked = false;

				ChangeStep(Steps.ShowNewFactorySign_Init);
				Running ();
			}
			break;
			

		case Steps.ShowNewFactorySign_Init:
			blackPanel.SetActive (false);

			// Repeats the intro lookup so the lock holds for whatever object now carries the
			// LabooSign tag.
			labooSign = FindObjectForTutorial (TutorialFinder.Tags.LabooSign);
			if (labooSign) {
				levelUpSignForLaboo = labooSign.GetComponent<Button> ();
			} else {
				levelUpSignForLaboo = null;
			}
			if (levelUpSignForLaboo) {
				levelUpSignForLaboo.interactable = false;
			}

			flesh.gameObject.SetActive (true);
			// The pointer is reparented beside the sign object before being placed, then aimed at
			// signObjectCenter.
			flesh.transform.SetParent (signObject.transform.parent);
			flesh.transform.position = posForPointingToNewFacSign.position;
			flesh.GetComponent<TutorialFlesh>().SetTarget(signObjectCenter.transform);

			// Registers for FactoryShopOpened only now; ReceivedChat then sets factoryShopOpened
			// and re-enters Running.
			ChatRoom.Register (this, ChatType.FactoryShopOpened);

			ChangeStep(Steps.ShowNewFactorySign_Waiting);
			break;
		case Steps.ShowNewFactorySign_Waiting:
			if (factoryShopOpened == true)
			{
				flesh.gameObject.SetActive (false);

				tutorialFrameView.Disappear ();

				menuButton.interactable = false;

				// Moves header and panel so the header's y returns to headerFirstPosition_Y; e.g.
				// a header at 650 with 600 stored moves both by -50.
				float verticalOffsetAdjust = TutorialManager.instance.headerFirstPosition_Y - headerOBJ.position.y;
				var tween = iTween.Hash ("y", verticalOffsetAdjust,
					"time", 0.5f, "easetype", iTween.EaseType.easeOutCubic, "looptype", iTween.LoopType.none);

				iTween.MoveAdd (headerOBJ.gameObject, tween);
				iTween.MoveAdd (panelOBJ.gameObject, tween);

				clickablePanel.gameObject.SetActive (true);
				clickablePanel.onClick.AddListener (delegate() {
					clickablePanelClicked = true;
					Running ();
				});
			
				shouldWait = true;
				Invoke ("WaitForStepEnd", 0.9f);
				// Changes step without calling Running, so ShowAcceptInFacShop_Init runs on a
				// later Running call and only once shouldWait is false.
				ChangeStep(Steps.ShowAcceptInFacShop_Init);
			}
			break;


		case Steps.ShowAcceptInFacShop_Init:
			// An early click leaves clickablePanelClicked true, so a later Running call can pass
			// this check without another click.
			if (shouldWait == false && clickablePanelClicked == true) {
				clickablePanel.onClick.RemoveAllListeners ();
				clickablePanel.gameObject.SetActive (false);
				clickablePanelClicked = false;

				flesh.gameObject.SetActive (true);
				flesh.transform.SetParent (buySecondFactoryButton.transform.parent.parent.transform);
				flesh.GetComponent<Transform>().position = posForPointingToAcceptInFacShop.position;
				flesh.GetComponent<TutorialFlesh> ().SetTarget (buySecondFactoryButton.transform);

				// Closing the shop stays locked until endDialog_Waiting.
				closeFactoryShop.interactable = false;
			
				ChatRoom.Register (this, ChatType.FactoryBought);

				ChangeStep (Steps.ShowAcceptInFacShop_Finished);
			}
			break;
		case Steps.ShowAcceptInFacShop_Finished:
			if (factoryBought == true) {
				flesh.gameObject.SetActive (false);

				if (levelUpSignForLaboo) {
					levelUpSignForLaboo.interactable = true;
				}
				GUIManager.instance._levelUpSection.AllowNotification ();

				// Same header reset as above, computed from the header's current y.
				float verticalOffsetAdjust = TutorialManager.instance.headerFirstPosition_Y - headerOBJ.position.y;
				var tween = iTween.Hash ("y", verticalOffsetAdjust,
					"time", 0.5f, "easetype", iTween.EaseType.easeOutCubic, "looptype", iTween.LoopType.none);

				iTween.MoveAdd (headerOBJ.gameObject, tween);
				iTween.MoveAdd (panelOBJ.gameObject, tween);
			
				ChangeStep (Steps.endDialog_Init);
				Running ();
			}
			break;
			
		case Steps.endDialog_Init:
			endDialogFrame.Appear ();
			endDialogFrame.SetInfo ("Tut_NewFactory_endDialog");

			clickablePanel.gameObject.SetActive (true);
			// A fresh listener; the earlier one was removed in ShowAcceptInFacShop_Init.
			clickablePanel.onClick.AddListener (delegate() {
				clickablePanelClicked = true;
				Running ();
			});

			blackPanel.SetActive (true);

			shouldWait = true;
			Invoke ("WaitForStepEnd", defaultTimeBetweenSteps);
			ChangeStep (Steps.endDialog_Waiting);
			break;
		case Steps.endDialog_Waiting:
			// Change to next step
			if (clickablePanelClicked == true && shouldWait == false)
			{
				clickablePanelClicked = false;
				clickablePanel.onClick.RemoveAllListeners ();
				clickablePanel.gameObject.SetActive (false);

				blackPanel.SetActive (false);

				endDialogFrame.Disappear ();

				shopButton.interactable = true;
				menuButton.interactable = true;
				boostButton.interactable = true;
				cinemaButton.interactable = true;
				levelupButton.interactable = true;
				secondLockButton.interactable = true;
				closeFactoryShop.interactable = true;

				// Reactivates the boost button's parent object as well as the button.
				boostButton.transform.parent.gameObject.SetActive (true);
				boostButton.interactable = true;

				ChangeStep(Steps.Finished);
				Running ();
			}
			break;
			
		case Steps.Finished:
			_isFinished = true;
			// Stores the string True under backStoryFinishedSavedKey, not under saveKey.
			DataAccessManager.SaveStringToDisk (true.ToString (), backStoryFinishedSavedKey);

			// Analytics and EndTutorial run only when isBeginning is true; _isFinished and the
			// save happen either way.
			if (isBeginning == true)
			{
				GameAnalytics.NewDesignEvent("TutStateNewFactory Finished");
				EndTutorial();
			}
			break;
		}
	}

	public override void Sleep ()
	{
		base.Sleep ();
	}


	void ChangeStep (Steps newStep)
	{
		step = newStep;
		// Mirrors the step's enum index into _currentStep, so every step change goes through here.
		_currentStep = (int)step;
	}


	void BalabaranEvent(bool activeIt)
	{
		ChatEventArgs args = new ChatEventArgs { chatType = ChatType.MoneyNeedBalabaran };
		args.boolValue = activeIt;
		ChatRoom.Chat (args);
	}


	public override void ReceivedChat (ChatEventArgs receivedArgs)
	{
		base.ReceivedChat (receivedArgs);

		// Only these two chat types set flags; each re-runs Running, which advances only if the
		// current step is waiting on that flag.
		if (receivedArgs.chatType == ChatType.FactoryShopOpened) {
			factoryShopOpened = true;
			Running ();
		} else if (receivedArgs.chatType == ChatType.FactoryBought) {
			factoryBought = true;
			Running ();
		}
	}

}
