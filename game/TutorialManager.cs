/*
 * Runs the game's tutorial by reacting to chat-room messages and starting tutorial states from a
 * serialized list. Awake registers for the message types unless the tutorial is disabled, and
 * ReceivedChat routes each message to a handler. A CityLoaded message runs Init, then either shows
 * an intro video and the Agreement state or goes straight to StartTutorialManager, which the
 * AgreementFinished message also triggers. Later money, factory, manager and menu messages start
 * further states once their conditions hold, and each handler unregisters its message type once
 * the states it drives are finished. The boolean guard fields keep the manager, sign-up,
 * population and mine steps from starting twice.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;


public class TutorialManager : MonoBehaviour, IParticipant {
	[SerializeField]
	private bool disableTutorial;
	/// <summary>
	/// Set in Init from the finished flag of the ShemshGenerator state. Outside code can read it
	/// but cannot set it.
	/// </summary>
	public bool IsShemshGenPlayBefore {get; internal set;}

	/// <summary>
	/// Searched linearly by type. FindState returns the first match, while ProccessRequest begins
	/// every state of the matching type.
	/// </summary>
	[SerializeField]
	private List<TutorialState> states;
	[SerializeField]
	private Button userSectionButton;
	[SerializeField]
	private Button leagueButton;

	[SerializeField]
	private MineBuilding mine;
	[SerializeField]
	private GameObject _blackScreen;


	[SerializeField]
	private float _timeBetweenSteps = 0.5f;
	public float timeBetweenSteps
	{
		get{
			return _timeBetweenSteps;
		}
	}
	[SerializeField]
	private int numberOfPopulation = 10;
	internal float headerFirstPosition_Y;

	private bool isMineOpen;
	private bool doingSignUp;
	private bool doingPopulation;
	private bool doingManager;
	private bool agreementDone;
	private bool ticketWasEnable;
	private bool inTutorialMode;

	/// <summary>
	/// Init fills these prices, so they stay zero until the first CityLoaded message.
	/// </summary>
	private double valueToOpenMine;
	private double moneyOfFirstManager;
	private double moneyOfSecondFactory;
	/// <summary>
	/// The first of these four names also gates the Cinema step. Hiring a manager for any of the
	/// four starts the Rate step.
	/// </summary>
	private string thirdFactoryName = "F6";
	private string thirdFactoryName2 = "F7";
	private string thirdFactoryName3 = "F8";
	private string thirdFactoryName4 = "F9";
	private string secondFactoryName = "F2";

	public enum StateType {
		Cinema,
		ComeBack,
		BackStory,
		UnlockMenu,
		NewFactory,
		ManagersMenu,
		PopulationMenu,
		BeginOfTheGame,
		Gocha,
		PopulatedFactory,
		Mine,
		SignUp,
		Rate,
		Agreement,
		ShemshGenerator
	}

	#region Singleton
	private static TutorialManager _instance;
	/// <summary>
	/// Finds the scene instance on first access and caches it. The result stays null if no instance
	/// exists.
	/// </summary>
	public static TutorialManager instance {
		get {
			if (_instance == null) {
				_instance = GameObject.FindObjectOfType<TutorialManager> ();
			}
			return _instance;
		}
	}
	#endregion Singleton

	/// <summary>
	/// Registers in Awake, so the handlers are in place before any Start method runs.
	/// </summary>
	void Awake(){
		RegisterInChatRoom ();
	}
	/// <summary>
	/// A disabled tutorial registers for nothing, so the mine and both buttons are unlocked here
	/// instead of by the tutorial steps.
	/// </summary>
	void Start () {
		if(disableTutorial) {
			FindObjectOfType<MineBuilding>().OpenIt();
			leagueButton.interactable = true;
			userSectionButton.interactable = true;
		}
	}

	/// <summary>
	/// Saving is allowed only once both the NewFactory and BeginOfTheGame states report finished.
	/// CheckFinished runs before each flag is read, so the answer reflects the current check.
	/// </summary>
	public bool CanSave(){
		if (disableTutorial) {
			return true;
		}
		FindState(StateType.NewFactory).CheckFinished();
		FindState(StateType.BeginOfTheGame).CheckFinished();
		bool newFactoryFinished = FindState(StateType.NewFactory).isFinished;
		bool beginOfTheGameFinished = FindState(StateType.BeginOfTheGame).isFinished;
		return newFactoryFinished && beginOfTheGameFinished;
	}

	/// <summary>
	/// Re-checks the Cinema state on every call instead of relying on a cached flag.
	/// </summary>
	public bool IsCinemaOpen(){
		FindState (StateType.Cinema).CheckFinished ();
		return FindState (StateType.Cinema).isFinished;
	}

	private void ProccessRequest(StateType tutorialValue){
		for(int i = 0; i < states.Count; i++){
			if(states[i].type == tutorialValue){
				states[i].Begin();
			}
		}
	}

	internal void ChangeInTutorialMode(bool inTutMode){
		inTutorialMode = inTutMode;
	}
	internal bool IsInTutorialMode(){
		return inTutorialMode;
	}
	/// <summary>
	/// Returns null when no state has the type. Callers dereference the result directly, so every
	/// type they ask for must be in the list.
	/// </summary>
	private TutorialState FindState(StateType tutorialValue){
		for(int i = 0; i < states.Count; i++){
			if(states[i].type == tutorialValue){
				return states[i];
			}
		}
		return null;
	}
	/// <summary>
	/// CheckFinished runs on every state before any isFinished flag is read below. The prices are
	/// also computed here, after the city has loaded.
	/// </summary>
	private void Init(){
		foreach (var item in states) {
			item.CheckFinished();
		}
		if (FindState(StateType.Mine).isFinished){
			FindObjectOfType<MineBuilding>().OpenIt();
		}

		agreementDone = FindState(StateType.Agreement).isFinished;
		valueToOpenMine = FormulaManager.GemPrice(0, 1);
		moneyOfFirstManager = BalanceDataManager.GetFactoryManagerPrice(BalanceDataManager.GetStaticFactoryForCity());
		moneyOfSecondFactory = BalanceDataManager.GetFactoryRequirementMoneyWithName(secondFactoryName);
		IsShemshGenPlayBefore = FindState(StateType.ShemshGenerator).isFinished;

		if (FindState(StateType.ManagersMenu).isFinished){
			GameManager.instance.InitPushNotification();
		}
	}
	/// <summary>
	/// Starts ManagersMenu only if the city's static factory has no manager yet. Otherwise it tells
	/// the state the hire already happened. Either way doingManager is set, so later money messages
	/// skip this method.
	/// </summary>
	private void RunManagerTutorial(){
		if (!doingManager) {
			if(!GameManager.instance.GetCurrentCityFactoryObject(BalanceDataManager.GetStaticFactoryForCity()).GetFactoryManager()){
				ProccessRequest(StateType.ManagersMenu);
			}
			else{
				(FindState(StateType.ManagersMenu) as TutStateManager).HiredBefore();
			}
			doingManager = true;
		}
	}

	/// <summary>
	/// Unregisters CityLoaded, so Init and the intro run only for the first loaded city.
	/// </summary>
	private void OnCityLoaded(){
		Init ();
		ChatRoom.UnRegister (this, ChatType.CityLoaded);
		if (!agreementDone) {
			// The black screen covers the view until ShowAgreement hides it 0.2 seconds later.
			_blackScreen.SetActive(true);
			if (GameManager.instance._targetMarket == GameManager.TargetMarket.Myket) {
					PlayingVideo.PlayVideo (VideoType.Intro_Jiringland, FullScreenMovieScalingMode.AspectFit);
			}
			else {
				PlayingVideo.PlayVideo (VideoType.Intro_KingOfWealth, FullScreenMovieScalingMode.AspectFit);
			}
			StartCoroutine (ShowAgreement ());
		}
		else{
			StartTutorialManager ();
		}
	}
	private IEnumerator ShowAgreement(){
		yield return new WaitForSeconds (0.2f);
		_blackScreen.SetActive (false);
		ProccessRequest (StateType.Agreement);
	}
	/// <summary>
	/// BackStory always begins. The prize-ticket handling runs only while the Cinema state is
	/// unfinished; once it is finished, the league and user-section buttons are simply unlocked.
	/// </summary>
	void StartTutorialManager(){
		ProccessRequest (StateType.BackStory);
		if(!IsCinemaOpen()){
			ChatRoom.Register (this, ChatType.ReceiveShowPrize);
			if(GUIManager.instance._PrizeButton.IsActive()) {
				DisableTicketSection();
			}
			// These two checks are complementary on the state of the third factory. When saving is
			// allowed, the Cinema state is either made ready, if that factory is still for sale,
			// or marked done before.
			if(CanSave() && GameManager.instance.GetCurrentCityFactoryObject(thirdFactoryName).GetFactoryState() == Factory.State.forSale){
				TutStateCinema cinemaState = FindState(StateType.Cinema) as TutStateCinema;
				cinemaState.MakeReady();
			} 
			if(CanSave() && GameManager.instance.GetCurrentCityFactoryObject(thirdFactoryName).GetFactoryState() != Factory.State.forSale){
				(FindState(StateType.Cinema) as TutStateCinema).DoneBefore();
			} 
		}
		else {
			leagueButton.interactable = true;
			userSectionButton.interactable = true;
		}
		// The manager step also starts here, because the player may already have enough money at
		// load time without any MoneyChanged message arriving.
		if (GameManager.instance.GetCurrentCityMoney () > moneyOfFirstManager && FindState(StateType.NewFactory).isFinished) {
			RunManagerTutorial ();
		}
	}

	/// <summary>
	/// Example: with valueToOpenMine at 50, a value of 60 and Cinema finished, a gem count of 0
	/// starts the Mine state. A count of 3 opens the mine, finishes the state and returns before
	/// the unregister check, which then runs on the next message. Either way isMineOpen prevents a
	/// repeat.
	/// </summary>
	private void OnMoneyChanged(double value){
		if (value > moneyOfFirstManager && FindState(StateType.NewFactory).isFinished) {
			RunManagerTutorial ();
		}
		if (!isMineOpen && value > valueToOpenMine && FindState(StateType.Cinema).isFinished && GameManager.instance.gemCount >= 0) {
			isMineOpen = true;
			if(GameManager.instance.gemCount > 0){
				mine.OpenIt();
				(FindState(StateType.Mine) as TutStateMine).FinishIt();
				return;
			}
			else{
				ProccessRequest (StateType.Mine);
			}
		}
		if (FindState (StateType.ManagersMenu).isFinished && isMineOpen) {
			ChatRoom.UnRegister (this, ChatType.MoneyChanged);
		}
	}
	/// <summary>
	/// The Cinema step starts only when the third factory is bought after ManagersMenu is finished.
	/// Its completion message is then listened for.
	/// </summary>
	private void OnFactoryBought(string factoryName){
		if (factoryName == thirdFactoryName && FindState(StateType.ManagersMenu).isFinished) {
			ProccessRequest (StateType.Cinema);
			ChatRoom.Register (this, ChatType.TutorialCinemaFinished);
		}
	}
	/// <summary>
	/// ManagerHired is unregistered only after both ManagersMenu and Rate are finished.
	/// </summary>
	private void OnManagerHired(string factoryName){
		if (factoryName == secondFactoryName) {
			ProccessRequest (StateType.ComeBack);
		}
		if(factoryName == thirdFactoryName || 
			factoryName == thirdFactoryName2 || 
			factoryName == thirdFactoryName3 || 
			factoryName == thirdFactoryName4){

			ProccessRequest (StateType.Rate);
		}
		if (FindState (StateType.ManagersMenu).isFinished && FindState(StateType.Rate).isFinished) {
			ChatRoom.UnRegister (this, ChatType.ManagerHired);
		}
	}
	/// <summary>
	/// Sign-up is offered only after the Cinema state is finished. A cached user finishes the
	/// SignUp state directly instead of starting it.
	/// </summary>
	private void OnFactoryLevelUp(string factoryName){
		if (!doingSignUp && IsCinemaOpen()) {
			string cachedName = string.Empty;

			if (UserManager.instance.IsCachedUserExists (out cachedName)) {
				(FindState (StateType.SignUp) as TutStateSignUp).FinishIt ();
			}
			if (!FindState (StateType.SignUp).isFinished) {
				ProccessRequest (StateType.SignUp);
				doingSignUp = true;
			}
		}
		// Once both steps this handler drives are finished, level-up messages are no longer
		// needed.
		if (FindState (StateType.PopulationMenu).isFinished && FindState(StateType.SignUp).isFinished) {
			ChatRoom.UnRegister (this, ChatType.FactoryLevelUp);
			return;
		}
		
		// Strictly more than numberOfPopulation; with the default 10, a potential population of 11
		// triggers the step, once; FactoryLevelUp stays registered for the sign-up step.
		if (!doingPopulation && GameManager.instance.GetCurrentCityPotentialPopulation () > numberOfPopulation) {
			ProccessRequest (StateType.PopulationMenu);
			doingPopulation = true;
		}
	}
	/// <summary>
	/// Only the GochasList menu counts. Any other menu leaves the registration in place.
	/// </summary>
	private void OnGochaOpen(FactorMenu menuType){
		if(menuType == FactorMenu.GochasList){
			ProccessRequest(StateType.Gocha);
			ChatRoom.UnRegister (this, ChatType.FactoryMenuOpened);
		}
	}

	/// <summary>
	/// Starts PopulatedFactory only while the second factory is still for sale and the population
	/// has reached the threshold; for example, 10 qualifies with the default. It then unregisters
	/// so the step runs once.
	/// </summary>
	private void OnFactoryShopOpened(){
		Factory GochaFactory = GameManager.instance.GetCurrentCityFactoryObject (secondFactoryName);
		if (GochaFactory.GetFactoryState () == Factory.State.forSale && GameManager.instance.GetCurrentCityPopulation () >= numberOfPopulation && !FindState(StateType.PopulatedFactory).isFinished) {
			ProccessRequest (StateType.PopulatedFactory);
			ChatRoom.UnRegister (this, ChatType.FactoryShopOpened);
		}
	}

	/// <summary>
	/// A false flag is ignored. A true flag starts the ShemshGenerator state on every such message.
	/// </summary>
	private void OnExtraSlotLoaded(bool isLoaded){
		if(!isLoaded){
			return;
		}
		ProccessRequest(StateType.ShemshGenerator);
	}

	/// <summary>
	/// Records that the prize button was switched off, so OnTutCinemaFinished knows to restore it.
	/// </summary>
	private void DisableTicketSection(){
		GUIManager.instance._PrizeButton.interactable = false;
		ticketWasEnable = true;
		GUIManager.instance._PrizeButton.gameObject.GetComponentInChildren<ScaleAnimator>().StopAnimation();
	}
	/// <summary>
	/// Only an enabled config disables the ticket section, and that stops listening for further
	/// configs.
	/// </summary>
	private void OnTicketSectionConfigCome(bool isEnable){
		if(!isEnable){
			return;
		}
		DisableTicketSection();
		ChatRoom.UnRegister(this, ChatType.ReceiveShowPrize);
	}

	/// <summary>
	/// Restores the prize button and its animation only if this class switched it off.
	/// </summary>
	void OnTutCinemaFinished(){
		if (ticketWasEnable) {
			GUIManager.instance._PrizeButton.interactable = true;
			GUIManager.instance._PrizeButton.gameObject.GetComponentInChildren<ScaleAnimator>().StartAnimation();
		}
		ChatRoom.UnRegister (this, ChatType.TutorialCinemaFinished);
	}
	public string GetName(){
		return "TutorialManager";
	}
	public void RegisterInChatRoom() {
		if (!disableTutorial) {
			ChatRoom.Register (this, ChatType.CityLoaded);
			ChatRoom.Register (this, ChatType.NeedTutorial);
			ChatRoom.Register (this, ChatType.MoneyChanged);
			ChatRoom.Register (this, ChatType.ManagerHired);
			ChatRoom.Register (this, ChatType.FactoryBought);
			ChatRoom.Register (this, ChatType.FactoryLevelUp);
			ChatRoom.Register (this, ChatType.ExtraSlotLoaded);
			ChatRoom.Register (this, ChatType.FactoryMenuOpened);
			ChatRoom.Register (this, ChatType.FactoryShopOpened);
			ChatRoom.Register (this, ChatType.AgreementFinished);
		}
	}
	/// <summary>
	/// For the message types that carry a name, only the first element of stringValue is passed to
	/// the handler.
	/// </summary>
	public void ReceivedChat(ChatEventArgs receivedArgs){
		if (receivedArgs.chatType == ChatType.NeedTutorial) {
			ProccessRequest (receivedArgs.tutorialValue);
		} else if (receivedArgs.chatType == ChatType.CityLoaded) {
			OnCityLoaded ();
		} else if (receivedArgs.chatType == ChatType.MoneyChanged) {
			OnMoneyChanged (receivedArgs.doubleValue);
		} else if (receivedArgs.chatType == ChatType.FactoryBought) {
			OnFactoryBought (receivedArgs.stringValue [0]);
		} else if (receivedArgs.chatType == ChatType.ManagerHired) {
			OnManagerHired (receivedArgs.stringValue [0]);
		} else if(receivedArgs.chatType == ChatType.FactoryMenuOpened){
			OnGochaOpen(receivedArgs.selectedMenu);
		} else if(receivedArgs.chatType == ChatType.FactoryLevelUp){
			OnFactoryLevelUp(receivedArgs.stringValue[0]);
		} else if(receivedArgs.chatType == ChatType.FactoryShopOpened){
			OnFactoryShopOpened();
		} else if(receivedArgs.chatType == ChatType.AgreementFinished){
			StartTutorialManager();
		} else if(receivedArgs.chatType == ChatType.ExtraSlotLoaded){
			OnExtraSlotLoaded(receivedArgs.boolValue);
		} else if(receivedArgs.chatType == ChatType.ReceiveShowPrize){
			OnTicketSectionConfigCome(receivedArgs.boolValue);
		} else if(receivedArgs.chatType == ChatType.TutorialCinemaFinished){
			OnTutCinemaFinished();
		}
	}
}
