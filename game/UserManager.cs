/*
 * Runs the player's Parse account session and keeps the local city in step with the server, using
 * ChatRoom messages to reach the rest of the game. Login, sign-up and silent login fill
 * currentUser, then either start periodic syncing or download the saved city. Each sync round
 * first checks the device clock after launch, a reconnect, a resume or a failed check, then
 * gathers values and sends them half a second later. The first DataSynced reply fetches update
 * info, whose five chats go out one at a time. A disk-stored flag marks an unfinished city
 * download, so a later pause, quit or silent login resets the city.
 */
using UnityEngine;
using System.Net.NetworkInformation;
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Parse;

public class UserManager : MonoBehaviour, IParticipant {

	/// <summary>
	/// Seconds between sync rounds, used as the InvokeRepeating period in BeginToSyncData.
	/// </summary>
	public int syncInterval = 20;
	public AvatarsManager avatarsManager;

	[SerializeField] bool isMainScene = true;

    /// <summary>
    /// Deserialized from the update JSON; each field is forwarded as the only string of its own
    /// chat.
    /// </summary>
    public class PlayerUpdateInfo
    {
        public string inbox;
        public string dailyReward;
        public string leagueResult;
        public string followerPrize;
        public string shopOffer;
    }

	[HideInInspector]public UserInfo currentUser;

	[HideInInspector]public bool tryingToSilentLogin;
	[HideInInspector]public bool isCheated;
	[HideInInspector]public bool isBusyTimeChecking;
	[HideInInspector]public bool isSynced;
    [HideInInspector]public bool firstSynced;

	/// <summary>
	/// Key-value pairs for the next upload; rebuilt on every sync round and filled by
	/// AddDataForSync.
	/// </summary>
	Dictionary<string,string> syncData;
    /// <summary>
    /// Holds update chats still to be sent; ProcessUpdateChatQueue sends one per call.
    /// </summary>
    Queue<ChatEventArgs> updateChatQueue;

	/// <summary>
	/// True until a clock check succeeds; set again on reconnect, on resume or after a failed
	/// check.
	/// </summary>
	bool shouldCheckTime = true;
    /// <summary>
    /// Stored on disk as the text of a bool, so an unfinished city download stays flagged after the
    /// app restarts. A missing entry reads as false.
    /// </summary>
    bool tryToLoadCity{
        get{
            return bool.Parse( DataAccessManager.LoadStringFromDisk("TryToLoadCity" , "false"));
        }

        set{
            DataAccessManager.SaveStringToDisk(value.ToString() , "TryToLoadCity");
        }
    }

	static UserManager _userManager;
    /// <summary>
    /// Finds the scene's UserManager on first use and caches it.
    /// </summary>
    public static UserManager instance{
        get{
            if(_userManager == null)
                _userManager = FindObjectOfType<UserManager>();
            return _userManager;
        }
    }

	/// <summary>
	/// Only the main-scene instance listens to chats and connection changes.
	/// </summary>
	void Start(){
        if(!this.isMainScene) return;
   		RegisterInChatRoom();
   		InternetConnectionChecker.instance.OnInternetConnectionChanged += Instance_OnInternetConnectionChanged;
	}

	/// <summary>
	/// Regaining the connection forces a new clock check, then restarts syncing if there is a user
	/// or tries a silent login if not. Losing it only marks the state unsynced.
	/// </summary>
	void Instance_OnInternetConnectionChanged (bool connectedToInternet)
	{
		if(connectedToInternet){
			shouldCheckTime = true;
            if(currentUser != null) {
                BeginToSyncData();
            }else{
                SilentLogin( true , null , null );
            }
		}else{
			ChangeSyncState(false);
		}
	}

	/// <summary>
	/// On resume, firstSynced is cleared so the next sync fetches update info again, and the user
	/// record is refreshed. On pause, syncing is marked off and a pending city download is
	/// abandoned, which logs out and resets the city.
	/// </summary>
	void OnApplicationPause (bool pause){
		if(!pause){
            firstSynced = false;
            shouldCheckTime = true;
			UpdateUser();
            if(currentUser != null)
                BeginToSyncData();
		}else{
			ChangeSyncState(false);
			if(tryToLoadCity){
                CantGetPlayerDataToLoadCity(string.Empty);
			}
		}
	}

	/// <summary>
	/// Quit handling applies only in the editor or on non-mobile platforms.
	/// </summary>
	void OnApplicationQuit(){
		if(Application.isEditor || (!Application.isMobilePlatform)){
			ChangeSyncState(false);
			if(tryToLoadCity){
                CantGetPlayerDataToLoadCity(string.Empty);
			}
		}
	}

	public bool IsCachedUserExists( out string username ){
		if(ParseUser.CurrentUser != null){
			username = ParseUser.CurrentUser.Username;
			return true;
		}else{
			username = string.Empty;
			return false;
		}
	}


    /// <summary>
    /// A pending city download makes silent login give up and reset the city. The callbacks are
    /// multicast: OnGetUserFailed and SilenceLoginSucceed run first, then the caller's actions.
    /// </summary>
    public void SilentLogin(bool notifyOthers , Action<ParseUser> onSucceedAction , Action<bool> onFailedAction){
        if(this.tryToLoadCity){
            this.CantGetPlayerDataToLoadCity(string.Empty);
            return;
        }
		Action<bool> failActionToAdd = OnGetUserFailed;
		Action<ParseUser> succeedActionToAdd = SilenceLoginSucceed;
		if(onFailedAction != null)
			failActionToAdd += onFailedAction;
		if(onSucceedAction != null)
			succeedActionToAdd += onSucceedAction;

        tryingToSilentLogin = true;
		ParseHelper.IsUserRegistered( notifyOthers , succeedActionToAdd , failActionToAdd );
    }


	/// <summary>
	/// A failed sign-up logs out without an alert; success starts syncing.
	/// </summary>
	public void SignUp( string username , string password){
		ParseHelper.TryToSignUp(username , password , OnSignUpSucceed , LogOutCallBack );
	}

	/// <summary>
	/// A successful login replaces the local city with the account's saved one instead of syncing
	/// it.
	/// </summary>
	public void LogIn(string username , string password){
		ParseHelper.TryToLogIn(username , password , OnLoginSucceed , LogOutCallBack );
	}

    void LogOutCallBack(){
        LogOut(false);
    }

	public void SendEmail(string emailAddress , Action onSucceed , Action<string> onFailed){
		ParseHelper.SetEmail( emailAddress , onSucceed , onFailed );
	}

	public void ForgetPassword(string email , Action onSucceed , Action<string> onFailed){
		ParseHelper.ForgetPasswordInstructions(email , onSucceed , onFailed);
	}

	/// <summary>
	/// Clears the session and broadcasts playerRegisterStatus. With showAlert, a selection menu
	/// opens whose action opens the user settings view.
	/// </summary>
	public void LogOut(bool showAlert){
		currentUser = null;
		ParseHelper.LogOut();

		if(showAlert){
			GUIManager.instance._selectionMenuView.Open("LogOutTryToLogin" , false , delegate{
				GUIManager.instance._userSettingView.Open();
			});
		}

		ChatRoom.Chat(new ChatEventArgs( ChatType.playerRegisterStatus ));
	}

	/// <summary>
	/// Adding onFailed to a null delegate just yields onFailed, so failActionToAdd stays null when
	/// none is given. On success, currentUser is rebuilt before the caller's action runs.
	/// </summary>
	public void ChangeUserInfo( string username , string realname , string avatar , Action< ParseUser > onSucceed , Action<string> onFailed ){
		Action<string> failActionToAdd = null;
		Action< ParseUser > succeedActionToAdd = OnSucceed;
		if(onFailed != null)
			failActionToAdd += onFailed;
		if(onSucceed != null)
			succeedActionToAdd += onSucceed;
		ParseHelper.ChangeUserInfo( username , realname , avatar , succeedActionToAdd , failActionToAdd );
	}

	/// <summary>
	/// New accounts start syncing the current city and report its population as a New_Account
	/// behaviour event.
	/// </summary>
	void OnSignUpSucceed(ParseUser user){
		OnSucceed(user);
		BeginToSyncData();
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Player Signed Up");
		
		ChatEventArgs newAccountChat = new ChatEventArgs();
		newAccountChat.chatType = ChatType.TrackBehaviour;
		newAccountChat.stringValue = new string[]{GameManager.instance.GetCurrentCityPopulation().ToString()};
		newAccountChat.behaviourType = UserBehaviourTracker.ActionType.New_Account;
		ChatRoom.Chat(newAccountChat);
	}

	void SilenceLoginSucceed(ParseUser user){
		OnSucceed(user);
		BeginToSyncData();
	}

	void OnLoginSucceed(ParseUser user){
		OnSucceed(user);
		LoadLastSave(false);
	}

	/// <summary>
	/// Rebuilds currentUser from the Parse user, reading the optional fields with TryGetValue, and
	/// recreates the avatars manager from the avatars collection.
	/// </summary>
	void OnSucceed(ParseUser user){
		tryingToSilentLogin = false;

		currentUser = new UserInfo();
		currentUser.email = user.Email;
		currentUser.username = user.Username;
		user.TryGetValue( "realName" , out currentUser.realName);
		user.TryGetValue( "emailVerified" , out currentUser.isVerified);
		user.TryGetValue( "avatar_name" , out currentUser.avatar_name);
		user.TryGetValue( "isUsernameChanged" , out currentUser.isUsernameChanged);
		user.TryGetValue( "AvatarsCollection" , out currentUser.AvatarsCollection);

		avatarsManager = new AvatarsManager(currentUser.AvatarsCollection);
	}

	/// <summary>
	/// Refreshes from the server only when a user is signed in; the failure callback is
	/// OnGetUserFailed.
	/// </summary>
	void UpdateUser(){
		if( currentUser != null ){
			ParseHelper.UpdateUser( OnSucceed , OnGetUserFailed );
		}
	}

	/// <summary>
	/// Cancelling first keeps a single repeating sync; the first round runs after 0.5 s, then every
	/// syncInterval seconds.
	/// </summary>
	void BeginToSyncData(){
		CancelInvoke("SyncDataWithServer");
		InvokeRepeating("SyncDataWithServer" , 0.5f , syncInterval);
	}

	/// <summary>
	/// The flag is set before the request so a pause, quit or silent login during the download can
	/// detect and abandon it.
	/// </summary>
	void LoadLastSave(bool isCheateded){
		GUIManager.instance.CloseAllOpenWindows();
		ChatRoom.Chat(new ChatEventArgs(ChatType.DownloadCityData));
		tryToLoadCity = true;
        ParseHelper.GetPlayerData( LoadLastCity , (string exception) => {
            CantGetPlayerDataToLoadCity(exception);
        });
	}

    /// <summary>
    /// Falls back to a fresh city: it logs out with an alert, clears the flag, loads empty data as
    /// a reset and reports DownloadCityFailed. An error text is shown only when it is not empty.
    /// </summary>
    void CantGetPlayerDataToLoadCity(string exc){
        LogOut(true);
        tryToLoadCity = false;
        LoadOldCity(string.Empty , string.Empty , 0 , 0);
		ChatRoom.Chat(new ChatEventArgs(ChatType.DownloadCityFailed));
        if(!string.IsNullOrEmpty(exc))
            GUIManager.instance._alertView.Open( exc , null); 
    }

	void LoadLastCity(string data, string second_data , double population, int shemsh){
		LoadOldCity( data , second_data , population , shemsh);
		GUIManager.instance._newVersionView.ForceClose();
	}

	/// <summary>
	/// After a server download finishes, the flag is cleared, syncing starts and the cache is
	/// removed. Otherwise syncing restarts only if the current city type differs from the loaded
	/// one.
	/// </summary>
	void CityLoaded(CityType targetType){
		if(tryToLoadCity){
			tryToLoadCity = false;
			BeginToSyncData();
            GameManager.instance.RemoveCache();
		}else{
			if(GameManager.instance.GetCurrentCityType() != targetType)
				BeginToSyncData();
		}
	}

	/// <summary>
	/// Only a differentUDID failure wipes the city and cache and shows an alert; other failures
	/// just end the silent login attempt.
	/// </summary>
	void OnGetUserFailed(bool differentUDID){
		tryingToSilentLogin = false;
		if(differentUDID){
			ClearCity();
			GUIManager.instance._alertView.Open("differentUDID" , null);
			GameManager.instance.RemoveCache();
		}
	}

	public void ClearCity(){
		LogOut(false);
		LoadOldCity(string.Empty , string.Empty , 0 , 0);
	}

    /// <summary>
    /// Empty data builds a reset request and removes the cache. Otherwise both JSON texts must be
    /// string-to-string maps; second_data overrides duplicate keys, and population and shemsh
    /// always come from the parameters. Example: data {a:1}, second_data {a:2,b:3} and population
    /// 40 give a=2, b=3, population=40, plus shemsh.
    /// </summary>
    void LoadOldCity(string data , string second_data , double population , int shemsh){
		GUIManager.instance.CloseAllOpenWindows();
		Dictionary< string , string> loadDict = new Dictionary<string, string>();
		if(string.IsNullOrEmpty( data )){
			loadDict = new Dictionary<string, string> {{"reset" , "true"}};
            GameManager.instance.RemoveCache();
        }else{
			Dictionary<string, string> dataEntries = JsonConvert.DeserializeObject<Dictionary<string, string>>(data);

			foreach (KeyValuePair<string, string> pair in dataEntries) {
				loadDict.Add (pair.Key, pair.Value);
			}

            if(!string.IsNullOrEmpty(second_data)){
                Dictionary<string, string> secondDataEntries = JsonConvert.DeserializeObject<Dictionary<string, string>>(second_data);
                foreach (KeyValuePair<string, string> pair in secondDataEntries) {
                    if(loadDict.ContainsKey(pair.Key)){
                        print(pair.Key + "    " + pair.Value);
                        loadDict[pair.Key] = pair.Value;
                    }else
                        loadDict.Add (pair.Key, pair.Value);
                }
            }

			if(!loadDict.ContainsKey("population"))
				loadDict.Add( "population" , population.ToString());
			else
				loadDict["population"] = population.ToString();
			if(!loadDict.ContainsKey("shemsh"))
				loadDict.Add( "shemsh" , shemsh.ToString());
			else
				loadDict["shemsh"] = shemsh.ToString();
		}
		GameManager.instance.ResetCurrentCityWithData( loadDict );
	}

	/// <summary>
	/// Does nothing without a user. The clock check clears shouldCheckTime before its request.
	/// Success marks the state synced and uploads normally. The other callback restores the flag so
	/// the next round checks again; on a detected cheat it shows an alert that reloads the server
	/// save and uploads only cheated=true. When no check is pending, the last isCheated value
	/// decides what is uploaded.
	/// </summary>
	public void SyncDataWithServer(){
		if(currentUser == null)
			return;
		if(shouldCheckTime){
			ChangeSyncState(false);
			SendBusyTimeCheckingEvent(true);
			shouldCheckTime = false;
			ParseHelper.CheckForTimeDifference(GameManager.instance.GetCachedCache() , delegate{
                ChangeSyncState(true);
                SendIsCheatedEvent(false);
                SendBusyTimeCheckingEvent(false);
                GetSyncingData(false);
			},
			delegate(bool cheated){
				ChangeSyncState(false);
				SendBusyTimeCheckingEvent(false);
				SendIsCheatedEvent(cheated);
				shouldCheckTime = true;
				if(cheated){
					GameAnalyticsSDK.GameAnalytics.NewDesignEvent("User try to cheat by changing time");
					GUIManager.instance._newVersionView.Open("cheaterAlert" , true, delegate{
						LoadLastSave(true);
					});
					GetSyncingData(true);
				}
			});
		}else{
			GetSyncingData(isCheated);
		}
	}

	void SendBusyTimeCheckingEvent(bool status){
		isBusyTimeChecking = status;
		ChatRoom.Chat(new ChatEventArgs( ChatType.BusyTimeCheacking ));
	}

	void SendIsCheatedEvent(bool status){
		isCheated = status;
		ChatRoom.Chat(new ChatEventArgs( ChatType.IsCheated ));
	}

	void ChangeSyncState(bool status){
		isSynced = status;
		ChatRoom.Chat(new ChatEventArgs( ChatType.SyncStateChanged ));
	}

	/// <summary>
	/// Broadcasts SaveGame, then collects shemsh and population unless cheated, plus the cheated
	/// flag. Values arriving in SyncData chats before StartSyncing runs half a second later also go
	/// into this upload.
	/// </summary>
	void GetSyncingData(bool cheated){
		syncData = new Dictionary<string, string>();
		if(!cheated){
			ChatEventArgs t_chat = new ChatEventArgs();
			t_chat.chatType = ChatType.SaveGame;
			t_chat.boolValue = false;
			ChatRoom.Chat(t_chat);
			AddDataForSync( "shemsh" , GameManager.instance.GetShemshCount().ToString() );
			AddDataForSync( "population" , GameManager.instance.GetCurrentCityPopulation().ToString() );
		}
		AddDataForSync( "cheated"  , cheated.ToString() );
		Invoke("StartSyncing" , 0.5f);
	}

	/// <summary>
	/// Existing keys are overwritten, so the latest value for a key wins.
	/// </summary>
	void AddDataForSync(string key , string value){
		if(!syncData.ContainsKey(key))
			syncData.Add( key , value );
		syncData[key] = value;
	}

	void StartSyncing(){
		ParseHelper.SyncData(syncData);
	}

	/// <summary>
	/// Only the first DataSynced after startup or resume fetches update info.
	/// </summary>
	void DataSynced(){
        if(firstSynced) return;
        firstSynced = true;
        ParseHelper.GetUpdate(OnUpdateSucceed , OnUpdateFailed);
	}

    /// <summary>
    /// Update chats are queued in a fixed order: league result, daily reward, inbox, followers,
    /// shop offer. Only the first is sent here.
    /// </summary>
    void OnUpdateSucceed(string info)
    {
        PlayerUpdateInfo playerUpdateInfo = JsonConvert.DeserializeObject<PlayerUpdateInfo>(info);

        this.updateChatQueue = new Queue<ChatEventArgs>(5);
       
        ChatEventArgs updateChat = new ChatEventArgs();
        updateChat.chatType = ChatType.GetLeagueResultInfo;
        updateChat.stringValue = new string[]{playerUpdateInfo.leagueResult};
        this.updateChatQueue.Enqueue(updateChat);

        updateChat = new ChatEventArgs();
        updateChat.chatType = ChatType.GetDailyRewardInfo;
        updateChat.stringValue = new string[]{playerUpdateInfo.dailyReward};
        this.updateChatQueue.Enqueue(updateChat);

        updateChat = new ChatEventArgs();
        updateChat.chatType = ChatType.GetInboxInfo;
        updateChat.stringValue = new string[]{playerUpdateInfo.inbox};
        this.updateChatQueue.Enqueue(updateChat);

        updateChat = new ChatEventArgs();
        updateChat.chatType = ChatType.GetFollowersInfo;
        updateChat.stringValue = new string[]{playerUpdateInfo.followerPrize};
        this.updateChatQueue.Enqueue(updateChat);

        updateChat = new ChatEventArgs();
        updateChat.chatType = ChatType.GetShopOfferInfo;
        updateChat.stringValue = new string[]{playerUpdateInfo.shopOffer};
        this.updateChatQueue.Enqueue(updateChat);

        ProcessUpdateChatQueue();
    }


    /// <summary>
    /// Sends one queued chat per call. The next goes out when an UpdateChatProcessed chat arrives,
    /// and an empty queue ends the chain.
    /// </summary>
    void ProcessUpdateChatQueue(){
        if(this.updateChatQueue.Count <= 0) return;
        
        ChatRoom.Chat(this.updateChatQueue.Dequeue());

    }

    void OnUpdateFailed(string exception)
    {
        GUIManager.instance._alertView.Open(exception , null);
    }

    public void PlayerReceivedLeagueResult(Action result , Action<string> failed){
		ParseHelper.PlayerReceivedLeagueResult(result,failed);
	}

	public void TryToBuyBoostOffer(int boostIndex , Action<string> result , Action<string> onFailed){
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Request for trying to buy boost");
		ParseHelper.TryToBuyBoostOffer(boostIndex ,result, onFailed);
	}

	public void SeeBoostOffers( Action<bool> result = null , Action<string> onFailed = null){
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Boost Offer seen");
		ParseHelper.SeeBoostOffers(result , onFailed);
	}

	/// <summary>
	/// The success callback is optional; onFailed goes to ParseHelper as given.
	/// </summary>
	public void GetPrizeToken(Action<string> onSucceed , Action<string> onFailed){
		ParseHelper.GetPrizeTokenData( (string dataString) => {
			if(onSucceed != null)
				onSucceed(dataString);
		} , onFailed );
	}

	public void GetLeagueRankData(Action<string> onSucceed , Action<string> onFailed){
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Request For Leaderboard");
		ParseHelper.GetLeagueData((string dataString)=>{
			if(onSucceed != null)
				onSucceed(dataString);
		} , onFailed);
	}

	/// <summary>
	/// Returns whether the key was found in the player data object, with value holding what was
	/// read.
	/// </summary>
	public bool GetValueFromPlayer< T >(string key , out T value){
		return ParseHelper.GetPlayerData().TryGetValue< T >(key , out value);
	}

	internal void GetBoostOffers(string[] facsNames, Action<string> onBoostOffersResult, Action<string> onBoostOffersFailed)
	{
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Request For Boost offers");
		ParseHelper.GetBoostOffers( facsNames , onBoostOffersResult , onBoostOffersFailed);
	}

	public void GetReferralSectionData(Action<string> onSucceed, Action<string> onFailed){
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Request For Referral section");
		ParseHelper.GetReferralSectionData( (string dataString) => {
			if(onSucceed != null)
				onSucceed(dataString);
		} , onFailed );
	}

	public void GetFollowersPrize(Action onSucceed, Action<string> onFailed){
		ParseHelper.GetFollowersPrize( () => {
			if( onSucceed != null )
				onSucceed();
		} , onFailed);
	}

	public void GetStoreInfo(Action<string> onSucceed, Action<string> onFailed){
		ParseHelper.GetStoreInfo((string info) => {
			if(onSucceed != null)
				onSucceed(info);
		} , onFailed);
	}
    
    /// <summary>
    /// Sends the code with this device's unique identifier and logs an analytics event on success.
    /// </summary>
    public void SubmitInvitationCode( string invitationCode , Action onSucceed , Action<string> onFailed ){
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Invitation Code --- Submit Request");
        ParseHelper.SubmitInvitationCode( invitationCode , UnityEngine.SystemInfo.deviceUniqueIdentifier , () => {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Invitation Code --- Submit Succeed");
            if(onSucceed != null)
                onSucceed();
        } , onFailed );
    }

    public void SendTowerHighScore(string gameName, int highScore)
    {
        ParseHelper.SendTowerScore(highScore, gameName);
    }

    #region IParticipant implementation

    public string GetName ()
    {
        return "User Manager";
    }

    public void RegisterInChatRoom ()
    {
		ChatRoom.Register(this , ChatType.SyncData);
		ChatRoom.Register(this , ChatType.DataSynced);
		ChatRoom.Register(this , ChatType.CityLoaded);
        ChatRoom.Register(this , ChatType.UpdateChatProcessed);
    }

    /// <summary>
    /// SyncData chats must carry the key and value as their first two strings.
    /// </summary>
    public void ReceivedChat (ChatEventArgs receivedArgs)
    {
		if(receivedArgs.chatType == ChatType.SyncData){
			AddDataForSync(receivedArgs.stringValue[0] , receivedArgs.stringValue[1]);
		}else if(receivedArgs.chatType == ChatType.DataSynced){
			DataSynced();
		}else if(receivedArgs.chatType == ChatType.CityLoaded){
			CityLoaded(receivedArgs.cityValue.GetCityType());
        }else if(receivedArgs.chatType == ChatType.UpdateChatProcessed){
            ProcessUpdateChatQueue();
        }
    }

    #endregion
}
