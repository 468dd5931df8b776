/*
 * Fetches time-limited boost offers for the current city's available factories, copies them into
 * obscured-type holders and hands them to the limited boost offers view while the boost shop is
 * open. ReceivedChat drives everything, sending shop-opened, player-registration, offline-time and
 * one-second tick chats to their handlers. A successful fetch marks the data valid and subscribes
 * to the one-second tick, which counts the offer time down. At zero the data is marked invalid,
 * the tick is dropped and a new fetch starts. Purchases come back through the onExecute callback
 * given to the view, which checks time, stock, factory ownership and shemsh balance before asking
 * the server.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class BoostOffers : BaseView
{
	private const int BOOST_CARDS_COUNT = 3;
	private const string NAME = "BoostOffers";

	/// <summary>
	/// True while this object is registered for OneSecTick, so Register and Unregister never add
	/// the channel twice or remove it when absent.
	/// </summary>
	private bool _hasTick;
	/// <summary>
	/// True from RequestBoostOffers until either the success or the failure callback runs.
	/// </summary>
	private bool _isSendingRequest/* = false*/;
	/// <summary>
	/// Set only after MakeData has built the obscured copy, and cleared when the offer time runs
	/// out.
	/// </summary>
	private bool _isReceivedDataValid/* = false*/;
	private GUIManager _guiManager;
	private BoostOffersData _boostOffersData = new BoostOffersData();
	/// <summary>
	/// Every check, the countdown and the view read this copy. Before the first result it is an
	/// empty instance whose remaining time is 0 and whose card array is null.
	/// </summary>
	private BoostOffersDataSafe _boostOffersDataSafe = new BoostOffersDataSafe();

	void Start()
	{
		_guiManager = GUIManager.instance;
	}

	/// <summary>
	/// The valid flag is cleared first so a shop opened during the refetch shows the fetching
	/// dialog, and the tick is dropped so the expired time stops counting down.
	/// </summary>
	private void RestartGetBoostsProcess()
	{
		_isReceivedDataValid = false;
		UnregisterTickForChatroom();
		RequestBoostOffers();
	}

	private void RequestBoostOffers()
	{
		_isSendingRequest = true;
		// The names of the current city's available factories form the request sent to the server.
		Factory[] factoryList = GameManager.instance.GetCurrentCityAvailableFactories();
		string[] factoryNames = new string[factoryList.Length];
		for(int i = 0; i < factoryList.Length; i++)
		{
			factoryNames[i] = factoryList[i].GetName();
		}
		UserManager.instance.GetBoostOffers(factoryNames, OnBoostOffersResult, OnBoostOffersFailed);
	}

	private void OnBoostOffersResult(string dataResult)
	{
		_isSendingRequest = false;
		// Data is built before the valid flag is set and before the view is filled. The tick is
		// registered last, so the countdown starts from the server's value.
		MakeData(dataResult);
		_isReceivedDataValid = true;
		TryToPassCardsDataToView();
		RegisterTickForChatroom();
	}

	/// <summary>
	/// The valid flag stays false, so the next shop opening starts another fetch.
	/// </summary>
	private void OnBoostOffersFailed(string error)
	{
		_isSendingRequest = false;
	}

	/// <summary>
	/// Parses the server JSON, copies every card field into its obscured counterpart and announces
	/// BoostOffersCome. The JSON must contain a boostCardDatas array, because its Length is read
	/// directly.
	/// </summary>
	private void MakeData(string data)
	{
		_boostOffersData = Newtonsoft.Json.JsonConvert.DeserializeObject<BoostOffersData> (data);

		// make safe data
		_boostOffersDataSafe = new BoostOffersDataSafe();
		_boostOffersDataSafe.offersRemainingTimeSafe = _boostOffersData.offersRemainingTime;
		_boostOffersDataSafe.boostCardDatasSafe = new BoostCardDataSafe[_boostOffersData.boostCardDatas.Length];
		for(int i = 0; i < _boostOffersData.boostCardDatas.Length; i++)
		{
			_boostOffersDataSafe.boostCardDatasSafe[i] = new BoostCardDataSafe();
			_boostOffersDataSafe.boostCardDatasSafe[i].value = _boostOffersData.boostCardDatas[i].value;
			_boostOffersDataSafe.boostCardDatasSafe[i].countSafe = _boostOffersData.boostCardDatas[i].count;
			_boostOffersDataSafe.boostCardDatasSafe[i].shemshSafe = _boostOffersData.boostCardDatas[i].shemsh;
			_boostOffersDataSafe.boostCardDatasSafe[i].targetType = _boostOffersData.boostCardDatas[i].targetType;
			_boostOffersDataSafe.boostCardDatasSafe[i].maxTimeSafe = _boostOffersData.boostCardDatas[i].maxTime;
			_boostOffersDataSafe.boostCardDatasSafe[i].durationSafe = _boostOffersData.boostCardDatas[i].duration;
			_boostOffersDataSafe.boostCardDatasSafe[i].targetNameSafe = _boostOffersData.boostCardDatas[i].targetName;
			_boostOffersDataSafe.boostCardDatasSafe[i].isTemporarySafe = _boostOffersData.boostCardDatas[i].isTemporary;
			_boostOffersDataSafe.boostCardDatasSafe[i].effectPropertySafe = _boostOffersData.boostCardDatas[i].effectProperty;
			_boostOffersDataSafe.boostCardDatasSafe[i].effectMultiplierSafe = _boostOffersData.boostCardDatas[i].effectMultiplier;
		}

		// Each card's index is its position in the array, and Execute and the purchase request
		// refer to cards by that position.
		for(int i = 0; i < _boostOffersDataSafe.boostCardDatasSafe.Length; i++)
		{
			_boostOffersDataSafe.boostCardDatasSafe[i].index = i;
		}

		// The view gets purchases back through this callback, which runs Execute with the chosen
		// card index.
		_boostOffersDataSafe.onExecute = Execute;

		// isNew defaults to true when the JSON leaves it out.
		ChatRoom.Chat(new ChatEventArgs(ChatType.BoostOffersCome) { boolValue = _boostOffersData.isNew } );

		// The plain copy is dropped once its values are copied, so afterwards only the obscured
		// copy holds the offer.
		_boostOffersData = null;
	}

	/// <summary>
	/// Returns true only when the shop is open, there is a connection, a user exists and the data
	/// is valid, checked in that order. When data is missing, it starts a fetch unless one is
	/// pending and shows the fetching dialog. OnBoostOffersResult calls this again, so the view is
	/// filled once the data arrives if the shop is still open.
	/// </summary>
	private bool TryToPassCardsDataToView()
	{
		if(_guiManager._boostShopView.IsOpen())
		{
			if(!InternetConnectionChecker.instance.isConnected)
			{
				_guiManager._limitedBoostOffersView.ShowErrorDialog("NotConnectedToInternet");
				return false;
			}

			if(UserManager.instance.currentUser == null)
			{
				_guiManager._limitedBoostOffersView.ShowErrorDialog("BoostOffersNoAccountError");
				return false;
			}

			if(!_isReceivedDataValid)
			{
				if(!_isSendingRequest)
				{
					RequestBoostOffers();
				}

				_guiManager._limitedBoostOffersView.ShowErrorDialog("fetchingInformation");
				return false;
			}

			_guiManager._limitedBoostOffersView.Init(_boostOffersDataSafe);
			return true;
		}

		return false;
	}

	private void OnBoostShopOpened()
	{
		TryToPassCardsDataToView();
	}

	private void RegisterTickForChatroom()
	{
		if(_hasTick)
			return;

		_hasTick = true;
		ChatRoom.Register(this, ChatType.OneSecTick);
	}

	private void UnregisterTickForChatroom()
	{
		if(!_hasTick)
			return;

		_hasTick = false;
		ChatRoom.UnRegister(this, ChatType.OneSecTick);
	}

	/// <summary>
	/// Each tick removes one second. For example, remaining 1 becomes 0, IsTimeFinished restarts
	/// the fetch, and the view is then shown 0.
	/// </summary>
	private void OnTick()
	{
		_boostOffersDataSafe.offersRemainingTimeSafe--;
		IsTimeFinished();
		_guiManager._limitedBoostOffersView.UpdateTime(_boostOffersDataSafe.offersRemainingTimeSafe);
	}

	/// <summary>
	/// Returns silently when the offer has expired or the card is sold out. Cards whose targetType
	/// is ALL skip the factory ownership check.
	/// </summary>
	private void Execute(int index)
	{
		if(_boostOffersDataSafe.offersRemainingTimeSafe <= 0) // the purchase time has passed
			return;

		if(_boostOffersDataSafe.boostCardDatasSafe[index].countSafe <= 0)
			return;

		if(_boostOffersDataSafe.boostCardDatasSafe[index].targetType != BaseUpgrade.TargetType.ALL)
		{
			if(!GameManager.instance.HasPlayerThisFactory(_boostOffersDataSafe.boostCardDatasSafe[index].targetNameSafe))
			{
				GUIManager.instance._alertView.Open("DontHaveFactoryToBoost");
				return;
			}
		}

		if(_boostOffersDataSafe.boostCardDatasSafe[index].shemshSafe > GameManager.instance.GetShemshCount())
		{
			GUIManager.instance.NotEnoughShemshDialog();
			return;
		}

		RequestForBuyingOffer(index);
	}

	/// <summary>
	/// Clamps an overshoot to zero before restarting. For example, 30 seconds left minus 100
	/// offline seconds gives -70, which is stored as 0.
	/// </summary>
	private bool IsTimeFinished()
	{
		if(_boostOffersDataSafe.offersRemainingTimeSafe <= 0)
		{
			_boostOffersDataSafe.offersRemainingTimeSafe = 0;
			RestartGetBoostsProcess();
			return true;
		}

		return false;
	}

	private void RequestForBuyingOffer(int index)
	{
		// The view is told a purchase check has started, and the failure callback reports it again
		// with false and the error.
		_guiManager._limitedBoostOffersView.TryToCheckBuyBoost(true);
		UserManager.instance.TryToBuyBoostOffer(index, OnBoostBuySuccessfulResultCome, OnBoostBuyFailed);
	}

	/// <summary>
	/// The card is looked up by the index the server returns. Its count is lowered only locally
	/// after the boost and the shemsh cost are announced.
	/// </summary>
	private void OnBoostBuySuccessfulResultCome(string resultData)
	{
		BuyBoostResult boostResult = Newtonsoft.Json.JsonConvert.DeserializeObject<BuyBoostResult>(resultData);
		BoostCardDataSafe boostCardDataSafe = _boostOffersDataSafe.boostCardDatasSafe[boostResult.index];
		Boost newBoost = BoostBuilder.Instantiate(boostCardDataSafe);
		ChatRoom.Chat(new ChatEventArgs(ChatType.BoostHappened) { boostValue = newBoost } );
		ChatRoom.Chat(new ChatEventArgs(ChatType.ShemshUsed) { intValue = boostCardDataSafe.shemshSafe } );
		// A second ShemshUsed chat with 0 follows the one carrying the cost.
		ChatRoom.Chat(new ChatEventArgs(ChatType.ShemshUsed) { intValue = 0 } );
		boostCardDataSafe.countSafe--;
		_guiManager._limitedBoostOffersView.OnBoostBuySuccessfuly(boostCardDataSafe, boostCardDataSafe.countSafe);
	}

	private void OnBoostBuyFailed(string error)
	{
		_guiManager._limitedBoostOffersView.TryToCheckBuyBoost(false, error);
	}

	private void OnRegisterPlayerChanged()
	{
		// A fetch starts whenever a user is present, without checking _isSendingRequest.
		if(UserManager.instance.currentUser != null)
		{
			RequestBoostOffers();
		}
	}

	private void OnOfflineTimeCalculate(double offlineTime)
	{
		if(_boostOffersDataSafe == null) // we hadn't received any result from server yet
			return;

		if(_boostOffersDataSafe.offersRemainingTimeSafe <= 0)
			return;

		// Offline seconds are truncated before subtracting. For example, 45.8 removes 45.
		_boostOffersDataSafe.offersRemainingTimeSafe -= (int)offlineTime;

		if(!IsTimeFinished())
		{
			TryToPassCardsDataToView();
		}
	}

	/// <summary>
	/// OneSecTick is not registered here; it is added only once offer data has arrived.
	/// </summary>
	public override void RegisterInChatRoom()
	{
		base.RegisterInChatRoom();
		ChatRoom.Register(this, ChatType.OfflineTime);
		ChatRoom.Register(this, ChatType.BoostShopOpened);
		ChatRoom.Register(this, ChatType.playerRegisterStatus);
	}

	public override void ReceivedChat(ChatEventArgs receivedArgs)
	{
		base.ReceivedChat(receivedArgs);
		if(receivedArgs.chatType == ChatType.BoostShopOpened)
		{
			OnBoostShopOpened();
		}
		else if(receivedArgs.chatType == ChatType.OneSecTick)
		{
			OnTick();
		}
		else if(receivedArgs.chatType == ChatType.playerRegisterStatus)
		{
			OnRegisterPlayerChanged();
		}
		else if(receivedArgs.chatType == ChatType.OfflineTime)
		{
			OnOfflineTimeCalculate(receivedArgs.doubleValue);
		}
	}
}
