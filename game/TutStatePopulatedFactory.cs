/*
 * Shows two dialogs over a black panel as a step machine in Running, which the clickable panel's
 * listener re-enters on each click. The first step locks the shop, boost, cinema, level-up and
 * leaderboard buttons and the LabooSign button. Each dialog waits for a click once shouldWait is
 * false. Finish_Init then unlocks them and hides the panel and frame, and Finished marks the
 * tutorial done.
 */
using UnityEngine;
using UnityEngine.UI;
using GameAnalyticsSDK;

public class TutStatePopulatedFactory : TutorialState
{
	[Header("Flesh Position")]
	[SerializeField] private Transform posForPointingToNextButton;

	[Header("Necessary Objects")]
	[SerializeField] private GameObject blackPanel;
	[SerializeField] private Button levelupButton;
	[SerializeField] private Button cinemaButton;
	[SerializeField] private Button closeFactoryShop;
	[SerializeField] private Button nextButton;
	[SerializeField] private Button leaderBoard;
	
	//variables
	private enum Steps
	{
		// Dialogs
		Dialog01_Init,
		Dialog01_Waiting,

		Dialog02_Init,
		Dialog02_Waiting,

		Finish_Init,
		/// <summary>
		/// Enum order sets the integers that ChangeStep copies into _currentStep.
		/// </summary>
		Finished
	}
	private Steps step;

	private bool nextButtonClicked;

	private Button levelUpSignForLaboo;

	//methods
	protected override string saveKey
	{
		get
		{
			return "Tutorial_PopulatedFactory";
		}
	}

	/// <summary>
	/// Returns false without starting when the base refuses; otherwise starts at Dialog01_Init at
	/// once.
	/// </summary>
	public override bool Begin()
	{
		if (base.Begin() == false)
		{
			return false;
		}

		step = Steps.Dialog01_Init;
		Running ();

		return true;
	}

	protected override void Running ()
	{
		base.Running ();

		switch (step)
		{
		// Dialogs
		case Steps.Dialog01_Init:
			GUIManager.instance.BuildSignClicked ();


			GameObject labooSign = FindObjectForTutorial (TutorialFinder.Tags.LabooSign);
			if (labooSign) {
				levelUpSignForLaboo = labooSign.GetComponent<Button> ();
			} else {
				levelUpSignForLaboo = null;
			}


			clickablePanel.gameObject.SetActive (true);
			// Added once and kept across both dialogs; Finish_Init removes it.
			clickablePanel.onClick.AddListener (delegate(){clickablePanelClicked = true;Running();});

			cinemaButton.interactable = false;
			shopButton.interactable = false;
			boostButton.interactable = false;

			levelupButton.interactable = false;
			leaderBoard.interactable = false;

			if (levelUpSignForLaboo) {
				levelUpSignForLaboo.interactable = false;
			}

			GUIManager.instance._levelUpSection.PreventNotification ();


			tutorialFrameView.Appear ();
			tutorialFrameView.SetInfo ("Tut_PopulatedFactory_Dialog01");

			blackPanel.SetActive (true);

			// The waiting case ignores clicks while shouldWait is true; WaitForStepEnd is invoked
			// after defaultTimeBetweenSteps.
			shouldWait = true;
			Invoke ("WaitForStepEnd", defaultTimeBetweenSteps);
			ChangeStep (Steps.Dialog01_Waiting);
			break;
		case Steps.Dialog01_Waiting:
			// Change to next step
			if (clickablePanelClicked == true && shouldWait == false)
			{
				// The listener stays attached, so the panel's next click drives Dialog02.
				clickablePanelClicked = false;

				ChangeStep(Steps.Dialog02_Init);
				Running ();
			}
			break;
			
		case Steps.Dialog02_Init:
			// Swaps the text on the frame already shown; no Appear call is needed.
			tutorialFrameView.SetInfo ("Tut_PopulatedFactory_Dialog02");

			shouldWait = true;
			Invoke ("WaitForStepEnd", defaultTimeBetweenSteps);
			ChangeStep (Steps.Dialog02_Waiting);
			break;
		case Steps.Dialog02_Waiting:
			// Change to next step
			if (clickablePanelClicked == true && shouldWait == false)
			{
				clickablePanelClicked = false;

				ChangeStep(Steps.Finish_Init);
				Running ();
			}
			break;

		// Reached right away from Dialog02_Waiting's Running call, not from a click.
		case Steps.Finish_Init:
			{
				clickablePanelClicked = false;

				clickablePanel.onClick.RemoveAllListeners ();
				clickablePanel.gameObject.SetActive (false);

				blackPanel.SetActive (false);

				tutorialFrameView.Disappear ();

				shopButton.interactable = true;
				boostButton.interactable = true;
				leaderBoard.interactable = true;
				cinemaButton.interactable = true;
				levelupButton.interactable = true;
				closeFactoryShop.interactable = true;

				// Null when no LabooSign object was found in Dialog01_Init.
				if (levelUpSignForLaboo) {
					levelUpSignForLaboo.interactable = true;
				}

				GUIManager.instance._levelUpSection.AllowNotification ();

				ChangeStep(Steps.Finished);
				Running ();
			}
			break;
		case Steps.Finished:
			_isFinished = true;
			// Analytics and EndTutorial run only when isBeginning is true; _isFinished is set
			// either way.
			if (isBeginning == true)
			{
				GameAnalytics.NewDesignEvent("TutStatePopulatedFactory Finished");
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
		_currentStep = (int)step;
	}


	public override void ReceivedChat (ChatEventArgs receivedArgs)
	{
		base.ReceivedChat (receivedArgs);

		// Sets nextButtonClicked and re-runs Running; the current step's case decides the outcome.
		if (receivedArgs.chatType == ChatType.NextInFactoryShopClicked) {
			nextButtonClicked = true;
			Running ();
		}
	}
}
