/*
 * Fetches the remote Parse configuration, caches it in a static field, and pushes its values into
 * the game: a new-version prompt, the discount banner, the prize button, video ad priority, store
 * pack prices and a minimum reward. GetConfig is the single entry point; callers that arrive while
 * a fetch is running only add their callbacks, and SendResult fires and then clears them. The
 * fetch runs on a Loom worker thread, and UI and manager updates are dispatched back to the main
 * thread. The component starts the fetch itself when the StartToLoadCity chat event arrives.
 */
using UnityEngine;
using System;
using System.Collections;
using Frankfort.Threading;
using Newtonsoft.Json;
using System.Collections.Generic;
using Parse;

/// <summary>
/// Deserialization target for the "prices" config string; packs is keyed by store product id, and
/// SetCurrencyPacksInfo looks packs up by those ids.
/// </summary>
public class WGemPacks {
	public Dictionary<string, WGemPack> packs;
	public WGemPacks(){}
}

public class WGemPack {
	public string  key;
	public int     baseAmount;
	public int     amount;
	public int     discount;
	public double  price;
	public string  label;
	public WGemPack(){}
}

public class AppConfig : MonoBehaviour, IParticipant {

	public static IList videoAds = null; 

	public static string lastAppVersion;
	public static string appURL;
	public static WGemPacks gemPacks;
	public static string TapSell_MinimumPrice;
	private static string prices;
	public static string discountBanner;
	public static double discountTime;
	public static int discountPercentage;
	public static bool showPrize;

	private static ParseConfig _config;

	/// <summary>
	/// Set on the first version check, so the new-version dialog opens at most once per run even if
	/// the config is fetched again.
	/// </summary>
	private static bool AlertNewVersion;
	/// <summary>
	/// True while a fetch is running; a second GetConfig in that window only queues its callbacks
	/// and returns.
	/// </summary>
	private static bool waitingForResult;
	private static Action onFailed;
	private static Action onSucceed;

	private void Awake(){
		RegisterInChatRoom ();
	}

	/// <summary>
	/// Callbacks are appended with +=, so several callers waiting on one fetch are each called
	/// once; null arguments add nothing. With a cached config the success callback runs at once on
	/// the calling thread.
	/// </summary>
	public static void GetConfig(Action onGetConfig, Action onFail){
		onFailed 	+= onFail;
		onSucceed	+= onGetConfig;

		if(_config != null){
			SendResult (true);
			return;
		}
		if(waitingForResult) {
			return;
		}

		waitingForResult = true;
		Loom.StartSingleThread (() => {
			ParseConfig.GetAsync().ContinueWith(t => {
				if(!t.IsCanceled && !t.IsFaulted) {
					_config = t.Result;
				} else {
					Loom.DispatchToMainThread(() => {
						SendResult (false);
					});
				}

				if(_config != null) {
					if(_config.TryGetValue<string>("appversion", out lastAppVersion)){
						Loom.DispatchToMainThread(() => {
							if (!AlertNewVersion){
								AlertNewVersion = true;
								
								if(!lastAppVersion.Equals(GameManager.instance.appVersion)){
									string[] lastVersions = lastAppVersion.Split('.');
									string[] myVersions   = GameManager.instance.appVersion.Split('.');

									int lastRelease  = int.Parse(lastVersions[0]);
									int myRelease    = int.Parse(myVersions[0]);
									int lastVersion  = int.Parse(lastVersions[1]);
									int myVersion    = int.Parse(myVersions[1]);
								
									// Only the major and minor parts are compared: remote "2.3"
									// against local "2.1" opens the dialog with the flag false,
									// and "3.0" against "2.9" opens it with true. Both strings
									// need at least two dot-separated integer parts, or the
									// indexing or int.Parse throws.
									if(lastRelease > myRelease || ((lastRelease == myRelease) && (lastVersion > myVersion)))
										GUIManager.instance._newVersionView.Open ("newVersion", lastRelease > myRelease, () => {
											if(_config.TryGetValue<string>("appurl", out appURL)){
												Application.OpenURL (appURL);
											}
										});
								}
							}
						});
					}

					if(_config.TryGetValue<string> ("discountBanner", out discountBanner)){
						Loom.DispatchToMainThread(() => {
							GUIManager.instance.SetDiscountSession(discountBanner);
						});
					}

					if(_config.TryGetValue<bool> ("showPrize", out showPrize)){
						Loom.DispatchToMainThread(() => {
							GUIManager.instance._PrizeButton.gameObject.SetActive(showPrize);
							ChatRoom.Chat(new ChatEventArgs{chatType = ChatType.ReceiveShowPrize, boolValue = showPrize});
						});
					}

					// These two values are only stored; nothing here acts on them.
					_config.TryGetValue<double> ("discountTime", out discountTime);
					_config.TryGetValue<int> ("discountPercentage", out discountPercentage);

					if(_config.TryGetValue("videoAdList", out videoAds)){
						Loom.DispatchToMainThread(() => {
							VideoAdManager.instance.SetPriority(videoAds);
						});
					}
					if(_config.TryGetValue<string>("prices", out prices)){
						Loom.DispatchToMainThread(() => {
							gemPacks = JsonConvert.DeserializeObject<WGemPacks>(prices);
							CustomIStoreAsset.SetCurrencyPacksInfo(gemPacks);
						});
					}
					if(_config.TryGetValue<string>("TapSell_MinimumPrice", out TapSell_MinimumPrice))
					{
						// A value that doesn't parse, or parses to -1, leaves
						// TapSellHelper.MinimumReward unchanged.
						var price = -1;
						if(int.TryParse(TapSell_MinimumPrice, out price) && price != -1) {
							TapSellHelper.MinimumReward = price;
						}
					}
					// Success is reported only when a config was obtained; the failure branch
					// above has already queued SendResult(false).
					Loom.DispatchToMainThread(() => {
						SendResult (true);
					});
				}
			});
		});
	}

	/// <summary>
	/// Clearing the callbacks and the waiting flag after firing means the next GetConfig starts a
	/// new fetch unless _config was cached.
	/// </summary>
	private static void SendResult(bool status){
		if(status)
		{
			if (onSucceed != null)
				onSucceed ();
		}
		else
		{
			if (onFailed != null)
				onFailed ();
		}
		
		onFailed 		= null;
		onSucceed 		= null;
		waitingForResult 	= false;
	}

	/// <summary>
	/// Linear search by each pack's key, returning null when none matches; gemPacks must already be
	/// set by the prices step of GetConfig.
	/// </summary>
	public static WGemPack GetGemPackWithStoreID(string storeID){
		foreach(KeyValuePair<string, WGemPack> keyValue in gemPacks.packs)
			if (keyValue.Value.key.Equals (storeID))
				return keyValue.Value;
		return null;
	}

	public string GetName(){
		return "AppConfig";
	}
	
	public void RegisterInChatRoom(){
		ChatRoom.Register (this, ChatType.StartToLoadCity);
	}
	
	/// <summary>
	/// Unregisters before fetching, so StartToLoadCity triggers the fetch from this component only
	/// once.
	/// </summary>
	public void ReceivedChat(ChatEventArgs receivedArgs){
		if(receivedArgs.chatType == ChatType.StartToLoadCity){
			ChatRoom.UnRegister (this, ChatType.StartToLoadCity);
			GetConfig(null, null);
		}
	}
}
