/*
 * Tracks owned avatar names and buys new ones through a confirmation dialog, a currency deduction
 * sent as ChatRoom events, and a Parse call. The avatar name is written to disk before the server
 * call and deleted when it ends, so a purchase of the same avatar that never finished is retried
 * directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class AvatarsManager {
	private HashSet<string> ownedAvatars;

	/// <summary>
	/// Each element is stored through ToString, so ownership checks compare string forms.
	/// </summary>
	public AvatarsManager(ICollection avatars){
		ownedAvatars = new HashSet<string>();
		foreach(var item in avatars){
			ownedAvatars.Add (item.ToString ());
		}
	}
	
	public bool OwnAvatar(string name){
		return ownedAvatars.Contains (name);
	}
	
	public void BuyAvatar(string avatarName, int price, Action onSucceed){
		InternetConnectionChecker.instance.CkeckInternetConnection(isConnected=>{
			if(isConnected){
				var lastAvatar = DataAccessManager.LoadStringFromDisk("BoughtAvatarName", string.Empty);
				// A pending name on disk equal to this avatar means the deduction was already
				// made, so the dialog and charge are skipped and only the server call is repeated.
				if(lastAvatar == avatarName)
				{
					BuyAvatarCommand (avatarName, price, onSucceed);		
				}else
				{
					var parameters = new object[] {
						price
					};

					GUIManager.instance._selectionMenuView.Open("BuyAvatar_SaftyCheck", true, () =>{
						if(GameManager.instance.GetShemshCount() >= price){
							// With price 0 only the zero-count ShemshUsed event is sent.
							if(price > 0) TakeShemsh(price);
							TakeShemsh(0);
							
							BuyAvatarCommand(avatarName, price, onSucceed);
						}
						else{
							GUIManager.instance.NotEnoughShemshDialog(null);
						}
					}, ()=>{}, parameters);
				}
			}
			else{
				GUIManager.instance._alertView.Open("NotConnectedToInternet", null);
			}
		});
	}

	private void BuyAvatarCommand(string avatarName, int price, Action onSucceed){
		SaveData (avatarName);
		
		ParseHelper.BuyAvatar(avatarName, () => {
			ClearData();
			ownedAvatars.Add(avatarName);
			ChatRoom.Chat(new ChatEventArgs{chatType = ChatType.TrackBehaviour, intValue = price, behaviourType = UserBehaviourTracker.ActionType.Buy_Avatar});
			GameAnalyticsSDK.GameAnalytics.NewDesignEvent("AvatarPurchased_" + avatarName);
			
			if(onSucceed != null)
				onSucceed();
		}, exception => {
			// On failure the price is handed back through ShemshCrafted events, mirroring the
			// deduction made before the call.
			ClearData();
			GUIManager.instance._alertView.Open(exception, null);
			
			GiveShemsh(price);
			GiveShemsh(0);
		});
	}	
	
	private void SaveData(string name){
		DataAccessManager.SaveStringToDisk (name, "BoughtAvatarName");
	}
	
	private void ClearData(){
		DataAccessManager.DeleteStringFromDisk ("BoughtAvatarName");
	}
	
	private void TakeShemsh(int count){
		ChatRoom.Chat (new ChatEventArgs {chatType = ChatType.ShemshUsed, intValue = count});
	}
	
	private void GiveShemsh(int count){
		ChatRoom.Chat (new ChatEventArgs {chatType = ChatType.ShemshCrafted, intValue = count});
	}
}
