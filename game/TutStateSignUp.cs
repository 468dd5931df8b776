/*
 * Runs a guided sign-up tutorial as a step machine: Running is re-entered on every event, and each
 * _Init step prepares the screen and then moves to its _Waiting step, which returns until its
 * condition is met. Clicks on the full-screen panel arrive through its listener. Clicks on the
 * leaderboard and sign-up buttons arrive as ChatRoom messages, registered only while their step
 * waits. The path runs through the intro dialog, the leaderboard, the go-to-sign-up button,
 * optionally the sign-up button, and then the password dialog, after which the buttons it touched
 * are re-enabled and the tutorial ends.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutStateSignUp : TutorialState 
{
	[Header("Flesh Position")]
	
	[SerializeField]
	private Transform posForPointingToLeaderboard;
	
	[SerializeField]
	private Transform posForPointingToSignUpButton;
	
	[SerializeField]
	private Transform posForPointingToGoToSignButton;

	[Header("Necessary Objects")]

	[SerializeField]
	private Button menuButton;

	[SerializeField]
	private GameObject blackPanel;

	[SerializeField]
	private Button cinemaButton;

	[SerializeField]
	private Button levelupButton;

	[SerializeField]
	private ScrollRect floorsRect;

	[SerializeField]
	private TutorialFrameView inMenuFrame;

	[SerializeField]
	private Button leaderboard;

	[SerializeField]
	private Button GoToSignUpButton;

	[SerializeField]
	private Button signUpButton;

	[SerializeField]
	private Button loginButton;

	[SerializeField]
	private Button closeForSignUpPanelButton;

	[SerializeField]
	private Button closeButton;

	/// <summary>
	/// Changed only through ChangeStep, so the base class's integer step stays in sync.
	/// </summary>
	private Steps step = Steps.DialogIntro_Init;

	private bool leaderBoardClicked = false;

	private bool signUpButtonClicked = false;

	private bool goToSignUpButtonClicked = false;

	protected override string saveKey
	{
		get 
		{
			return "Tutorial_SignUp";
		}
	}

	public override bool Begin()
	{
		// The base returns false when the tutorial was already finished, so nothing is shown.
		if(!base.Begin())
			return false;
		
		step = Steps.DialogIntro_Init;

		Running();

		return true;
	}

	protected override void Running()
	{
		base.Running();

		switch (step) 
		{
			case Steps.DialogIntro_Init:
				GUIManager.instance.CloseAllOpenWindows();

				clickablePanel.gameObject.SetActive(true);
		
				// This listener stays attached through both dialogs and is only removed in
				// DialogPassword_Waiting.
				clickablePanel.onClick.AddListener(delegate 
					{
						clickablePanelClicked = true;
						
						Running();
					}
				);

				shopButton.interactable = false;
				boostButton.interactable = false;
				menuButton.interactable = false;
				cinemaButton.interactable = false;
				levelupButton.interactable = false;

				tutorialFrameView.Appear();
				tutorialFrameView.SetInfo("Tut_SignUp_DialogIntro");

				blackPanel.SetActive(true);
				shouldWait = true;

				// WaitForStepEnd clears shouldWait after the delay but does not call Running, so
				// an earlier click leaves clickablePanelClicked set and the next click advances.
				Invoke("WaitForStepEnd", defaultTimeBetweenSteps);
			
				ChangeStep(Steps.DialogIntro_Waiting);
			break;


			case Steps.DialogIntro_Waiting:
				if(!clickablePanelClicked || shouldWait)
					break;

				clickablePanelClicked = false;

				ChangeStep(Steps.ShowLeaderboardSign_Init);
				Running();
			break;


			case Steps.ShowLeaderboardSign_Init:
				blackPanel.SetActive(false);
				clickablePanel.gameObject.SetActive(false);

				tutorialFrameView.Disappear();

				levelupButton.interactable = false;
				// Scrolls the floor list to its bottom end.
				floorsRect.verticalNormalizedPosition = 0;

				flesh.gameObject.SetActive(true);

				// The pointer is reparented beside its target so it sits in the same UI hierarchy.
				flesh.transform.SetParent(leaderboard.transform.parent);
				flesh.transform.position = posForPointingToLeaderboard.position;
				flesh.GetComponent<TutorialFlesh>().SetTarget(leaderboard.transform);

				ChatRoom.Register(this, ChatType.LeaderBoardClicked);

				ChangeStep(Steps.ShowLeaderboardSign_Waiting);
			break;


			case Steps.ShowLeaderboardSign_Waiting:
				if(!leaderBoardClicked)
					break;

				flesh.gameObject.SetActive(false);

				ChatRoom.UnRegister(this, ChatType.LeaderBoardClicked);

				ChangeStep(Steps.ShowGoToSignUpButton_Init);
				Running();
			break;


			case Steps.ShowGoToSignUpButton_Init:

				closeButton.interactable = false;

				flesh.gameObject.SetActive(true);

				flesh.transform.SetParent(GoToSignUpButton.transform.parent);
				flesh.transform.position = posForPointingToGoToSignButton.position;
				flesh.GetComponent<TutorialFlesh>().SetTarget(GoToSignUpButton.transform);

				ChatRoom.Register(this, ChatType.GoToSignUpButtonClicked);
				
				ChangeStep(Steps.ShowGoToSignUpButton_Waiting);
				break;


			case Steps.ShowGoToSignUpButton_Waiting:
				if(!goToSignUpButtonClicked)
					break;

				flesh.gameObject.SetActive(false);
			
				ChatRoom.UnRegister(this, ChatType.GoToSignUpButtonClicked);

				// Only the CafeBazaar and GooglePlay targets show the separate sign-up button;
				// other markets go straight to the password dialog.
				if(GameManager.instance._targetMarket == GameManager.TargetMarket.CafeBazaar || GameManager.instance._targetMarket == GameManager.TargetMarket.GooglePlay)
					ChangeStep(Steps.ShowSignUpButton_Init);
				else
					ChangeStep(Steps.DialogPassword_Init);

				Running();
				break;


			case Steps.ShowSignUpButton_Init:
				closeButton.interactable = false;
				loginButton.interactable = false;
				closeForSignUpPanelButton.interactable = false;

				flesh.gameObject.SetActive(true);

				flesh.transform.SetParent(signUpButton.transform.parent);
				flesh.transform.position = posForPointingToSignUpButton.position;
				flesh.GetComponent<TutorialFlesh>().SetTarget(signUpButton.transform);

				ChatRoom.Register(this, ChatType.SignUpButtonClicked);
				
				ChangeStep(Steps.ShowSignUpButton_Waiting);
				break;


			case Steps.ShowSignUpButton_Waiting:
				if(!signUpButtonClicked)
					break;

				flesh.gameObject.SetActive(false);

				// Login was disabled for this step only, so it is restored here; the other buttons
				// stay disabled until the final dialog.
				loginButton.interactable = true;
				
				ChatRoom.UnRegister(this, ChatType.SignUpButtonClicked);

				ChangeStep(Steps.DialogPassword_Init);
				Running();
				break;


			case Steps.DialogPassword_Init:
				closeButton.interactable = false;

				clickablePanel.gameObject.SetActive(true);

				inMenuFrame.Appear();
				inMenuFrame.SetInfo("Tut_SignUp_PassDialog");

				shouldWait = true;
				Invoke("WaitForStepEnd", defaultTimeBetweenSteps);

				ChangeStep(Steps.DialogPassword_Waiting);
			break;


			case Steps.DialogPassword_Waiting:
				if(!clickablePanelClicked || shouldWait)
					break;

				clickablePanelClicked = false;

				// Drops the intro listener, so later panel clicks no longer drive this tutorial.
				clickablePanel.onClick.RemoveAllListeners();
				clickablePanel.gameObject.SetActive(false);
				flesh.gameObject.SetActive(false);

				inMenuFrame.Disappear();

				//try to enable the buttons which may be disabled
				menuButton.interactable = true;
				shopButton.interactable = true;
				boostButton.interactable = true;
				leaderboard.interactable = true;
				closeButton.interactable = true;

				cinemaButton.interactable = true;
				levelupButton.interactable = true;
				closeForSignUpPanelButton.interactable = true;

				ChangeStep(Steps.Finished);
				Running();
			break;


			case Steps.Finished:

				// The flag reaches storage only when the base class handles a SaveGame message.
				_isFinished = true;

				// isBeginning is set only by Begin, so EndTutorial runs only when the tutorial was
				// started through it.
				if(isBeginning)
				{
					GameAnalyticsSDK.GameAnalytics.NewDesignEvent("TutSignUp Finished");
					
					EndTutorial();
				}
			break;

		}
	}

	/// <summary>
	/// Marks the tutorial finished without leaving tutorial mode or changing the step.
	/// </summary>
	internal void FinishIt()
	{
		_isFinished = true;
	}

	public override void Sleep()
	{
		base.Sleep ();
	}

	private void ChangeStep(Steps newStep)
	{
		step = newStep;
		_currentStep = (int)step;
	}

	public override void ReceivedChat(ChatEventArgs receivedArgs)
	{
		// Calls the base first so that SaveGame messages still reach Save.
		base.ReceivedChat(receivedArgs);

		if(receivedArgs.chatType == ChatType.LeaderBoardClicked)
		{
			leaderBoardClicked = true;
			Running();
		}

		if(receivedArgs.chatType == ChatType.GoToSignUpButtonClicked)
		{
			goToSignUpButtonClicked = true;
			Running();
		}

		if(receivedArgs.chatType == ChatType.SignUpButtonClicked)
		{
			signUpButtonClicked = true;
			Running();
		}
	}

	/// <summary>
	/// Values are mirrored into the base class's _currentStep, so their order defines those
	/// integers.
	/// </summary>
	private enum Steps
	{
		DialogIntro_Init,
		DialogIntro_Waiting,

		ShowLeaderboardSign_Init,
		ShowLeaderboardSign_Waiting,

		ShowGoToSignUpButton_Init,
		ShowGoToSignUpButton_Waiting,

		ShowSignUpButton_Init,
		ShowSignUpButton_Waiting,

		DialogPassword_Init,
		DialogPassword_Waiting,

		Finished
	}
}
