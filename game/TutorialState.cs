/*
 * Base class for tutorial states: subclasses override saveKey and Running, call Begin to start,
 * and call EndTutorial to leave tutorial mode. The finished flag is loaded once from disk under
 * saveKey. It is written back when a SaveGame chat message arrives, either to disk or as a
 * SyncData message. Helpers find tagged objects and temporarily disable every other button.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class TutorialState : BaseView 
{ 
	[SerializeField]
	protected TutorialFlesh flesh;

	[SerializeField]
	protected TutorialManager.StateType _type;

	[SerializeField]
	protected CanvasScaler canvasScaler;

	[SerializeField]
	protected Button clickablePanel;

	[SerializeField]
	protected TutorialFrameView tutorialFrameView;

	[SerializeField]
	protected Button shopButton;
	
	[SerializeField]
	protected Button boostButton;

	protected int _currentStep = -1;

	protected bool _isFinished;

	protected GameManager _gameManager;

	protected TutorialManager _tutorialManager;

	protected bool shouldWait;

	protected float defaultTimeBetweenSteps;
	
	protected bool clickablePanelClicked;


	protected float y_scaler;

	protected string backStoryFinishedSavedKey = "IsBackStoryFinished";

	protected bool isBeginning;

	private bool isLoaded = false;
	
	private List<Button> temporaryDisabledButtons;

	protected virtual string saveKey
	{
		get 
		{
			return "TutorialKey";
		}
	}

	protected override void Awake()
	{
		base.Awake();

		_tutorialManager = TutorialManager.instance;

		if (canvasScaler != null) 
		{
			float standardScale = 1;

			// Ratio of screen height to reference height, times the pixel-to-space factor: for
			// example, 1920 over 1280 gives 1.5 times that factor.
			y_scaler = (Screen.height / canvasScaler.referenceResolution.y) * standardScale * UIUtilities.PixelToSpaceCoef();
		}
	}

	public TutorialManager.StateType type 
	{
		get
		{
			return _type;
		}
	}

	public bool isFinished
	{
		get 
		{
			return _isFinished;
		}
	}

	/// <summary>
	/// Only loads the saved flag, so isFinished reflects the stored state without starting the
	/// tutorial.
	/// </summary>
	public virtual void CheckFinished()
	{
		Load();
	}

	protected virtual void Running()
	{
	
	}

	public virtual bool Begin ()
	{
		Load();

		_gameManager = GameManager.instance;
		defaultTimeBetweenSteps = TutorialManager.instance.timeBetweenSteps;

		isBeginning = true;

		// Tutorial mode is entered only for unfinished tutorials, and Begin returns true exactly
		// in that case.
		if(!isFinished)
			_tutorialManager.ChangeInTutorialMode(true);

		return isFinished ? false : true;
	}

	protected void EndTutorial()
	{
		_tutorialManager.ChangeInTutorialMode(false);
		isBeginning = false;
	}

	public virtual void Sleep()
	{
		
	}

	protected virtual void Save(bool saveInDisk)
	{
		// True writes the flag to disk under saveKey; false sends the key and value as a SyncData
		// chat message instead.
		if (saveInDisk) 
		{
			DataAccessManager.SaveStringToDisk (isFinished.ToString(), saveKey);			
		}
		else 
		{
			ChatEventArgs args = new ChatEventArgs ();
			
			args.chatType = ChatType.SyncData;
			args.stringValue = new string[2];
			args.stringValue[0] = saveKey;
			args.stringValue[1] = isFinished.ToString();
			
			ChatRoom.Chat (args);		
		}

	}

	protected void AlertWithAvatar()
	{
		if(tutorialFrameView != null)
			tutorialFrameView.AlertAvatar();
	}
		
	private void Load()
	{
		if(isLoaded)
			return;

		string stringRead = DataAccessManager.LoadStringFromDisk(saveKey);

		// An empty read means not finished; any other text must parse as a bool.
		if(stringRead == string.Empty)
			_isFinished = false;
		else
			_isFinished = bool.Parse(stringRead);

		isLoaded = true;

		LazyLoad();
	}

	/// <summary>
	/// Because registration happens here, a state answers SaveGame only after it has loaded.
	/// </summary>
	private void LazyLoad()
	{
		ChatRoom.Register(this, ChatType.SaveGame);
	}


	#region Custom Methods

	protected void WaitForStepEnd()
	{
		shouldWait = false;
	}



	protected GameObject FindObjectForTutorial(TutorialFinder.Tags tutTag)
	{
		TutorialFinder[] objectsWithTag = GameObject.FindObjectsOfType<TutorialFinder>();

		foreach(TutorialFinder tutFinder in objectsWithTag)
		{
			// Returns the first match; returns null when no object carries the tag.
			if(tutFinder.tutorialTag == tutTag)
				return tutFinder.gameObject;
		}

		Debug.Log(string.Format("Tutorial cant find object with tag {0}", tutTag.ToString()));

		return null;
	}

	protected void DisableAllObjectExceptOne(TutorialFinder.Tags tutTag)
	{
		//all Buttons
		Button[] buttonsInScene = GameObject.FindObjectsOfType<Button>();

		temporaryDisabledButtons = new List<Button>(buttonsInScene.Length);

		foreach(Button button in buttonsInScene)
		{
			//if the button is for tutorial just skip it don't disable it
			TutorialFinder possibleTutFinder = button.GetComponent<TutorialFinder>();

			// The button carrying the requested tag is left as it is.
			if(possibleTutFinder != null && possibleTutFinder.tutorialTag == tutTag)
				continue;
			
			//if the button was interactable then we should save it to enable again later
			if(button.interactable)
			{
				button.interactable = false;

				temporaryDisabledButtons.Add(button);
			}
		}
	}

	protected void EnableAllObject()
	{
		// DisableAllObjectExceptOne must run first, since it creates the list; only the buttons it
		// disabled are re-enabled.
		foreach(Button button in temporaryDisabledButtons)
		{
			button.interactable = true;
		}

		temporaryDisabledButtons.Clear();
	}
	#endregion

	#region IChatListener implementation
	
	public override void RegisterInChatRoom()
	{

	}
	
	public override void ReceivedChat (ChatEventArgs receivedArgs)
	{
		if (receivedArgs.chatType == ChatType.SaveGame) 
		{
			Save(receivedArgs.boolValue);
		}
	}

	#endregion
}
