/*
 * Drives the application lifecycle: on wake it caps the frame rate, starts Parse and local
 * notifications, and either sends the device IP with the installation (CafeBazaar market) or
 * spawns the adjust object. Loading level 1 or resuming broadcasts InitGame through ChatRoom,
 * while pausing, a desktop or editor quit, or an OnQuit event broadcasts the save events.
 */
using UnityEngine;
using System.Collections;
using Soomla.Store;
using Newtonsoft.Json;
using com.adjust.sdk;

public class AppController : MonoBehaviour, IParticipant {

	public struct WIP {
		public string ip;
	}

	/// <summary>
	/// Guards UpdateGameData, so InitGame is broadcast once until a SaveGameData that passes
	/// CanSave clears it again.
	/// </summary>
	private bool isUpdated;

	private void Awake(){
		Application.targetFrameRate = 30;

		RegisterInChatRoom ();
		InitApplication ();
	}

	private void Start(){
		new CustomEventHandler();
		SoomlaStore.Initialize(new CustomIStoreAsset());
	}

	public void OnLevelWasLoaded(int level){
		if(level == 1){
			UpdateGameData();
		}
	}

	private void OnApplicationPause(bool pause){
		if(pause){
			LocalNotificationManager.ScheduleLocalNotification (LocalizationManager.instance.GetString("Local_Notification_24Hours"), 86400*4);
			SaveGameData();
		}
		else
		{
			UpdateGameData();
		}
	}

	private void OnApplicationQuit(){
		// On mobile builds saving happens in OnApplicationPause instead.
		if(Application.isEditor || !Application.isMobilePlatform){
			SaveGameData();
		}
	}

	private void InitApplication(){
		ParseHelper.Init ();
		LocalNotificationManager.Init ();

		if (GameManager.instance._targetMarket == GameManager.TargetMarket.CafeBazaar) {
			StartCoroutine (GetIPAddress ());
		} else {		
			Instantiate(GameManager.instance.adjustObject);
		}
	}

	private IEnumerator GetIPAddress(){
		WWW request = new WWW("https://api.ipify.org/?format=json");
		yield return request;
		if (!string.IsNullOrEmpty(request.error))
			yield break;

		// The JSON response carries an "ip" field that maps onto WIP.ip; a request error ends the
		// coroutine without sending anything.
		WIP ipInfo = JsonConvert.DeserializeObject<WIP>(request.text);	
		ParseHelper.SendInstallationInfo(ipInfo.ip);
	}

	private void UpdateGameData(){
		if(isUpdated)
		{
			return;
		}
		isUpdated = true;
		LocalNotificationManager.CancelAllLocalNotifications ();

		ChatRoom.Chat(new ChatEventArgs(ChatType.InitGame));
	}

	private void SaveGameData(){
		// When CanSave is false nothing is broadcast and isUpdated stays set, so a later resume
		// won't broadcast InitGame again.
		if(TutorialManager.instance.CanSave()){
			isUpdated = false;
			ChatRoom.Chat(new ChatEventArgs{chatType = ChatType.StartSaving});
			ChatRoom.Chat(new ChatEventArgs{chatType = ChatType.SaveGame, boolValue = true});
		}
	}

	public string GetName(){
		return "Application Controller";
	}
	
	public void RegisterInChatRoom(){
		ChatRoom.Register (this, ChatType.OnQuit);
	}
	
	public void ReceivedChat(ChatEventArgs receivedArgs){
		if(receivedArgs.chatType == ChatType.OnQuit){
			SaveGameData();
		}
	}
}
