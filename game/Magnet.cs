using UnityEngine;

/// <summary>
/// Wraps the Java MagnetUnityFacade. Every call is a static Java call, and most pass the bound
/// activity as the first argument.
/// </summary>
public class Magnet
{
	//magnet const
	public static readonly string ReceivedEvent = "RECEIVED";
	/// <summary>
	/// Event tags that are matched by substring inside the event strings the facade sends back.
	/// </summary>
	public static readonly string RewardSuccessfulEvent = "REWARDSUCCESSFUL";
	public static readonly string RewardFailedEvent = "REWARDFAILED";
	public static readonly string Preloaded = "PRELOADED";
	public static readonly string LoadFailed = "FAILED";
	
	// AndroidJavaObject for the Activity this plugin is associated with
	public AndroidJavaObject CurrentActivity;
	
	// The default plugin for convenient so that the activity doesn't
	// need to be passed in each time
	public static Magnet DefaultPlugin;
	public AndroidJavaClass MagnetFacade = new AndroidJavaClass("ir.magnet.facade.MagnetUnityFacade");
	// Initializes a new Magnet for the specified activity
	public Magnet(AndroidJavaObject activity)
	{
		// Rejected here so that later facade calls never receive a null activity.
		if(activity == null)
			throw new MissingReferenceException("No activity specified");
		
		CurrentActivity = activity;
	}
	
	// Returns a default Magnet for convenience
	public static Magnet GetDefaultPlugin()
	{
		// Created once on first use and bound to the activity currently running the Unity player.
		if(DefaultPlugin == null)
		{
			AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			DefaultPlugin = new Magnet(unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"));
		}
		
		return DefaultPlugin;
	}
		public void Initialize()
	{
		 MagnetFacade.CallStatic("Initialize", CurrentActivity);
	}
		public void ShowInterstitial()
	{
		 MagnetFacade.CallStatic("ShowInterstitial", CurrentActivity);
	}
			public void LoadInterstitial(string adUnitId)
	{
		 MagnetFacade.CallStatic("LoadInterstitial", CurrentActivity,adUnitId);
	}
		public bool IsAdReady()
	{
		string result = MagnetFacade.CallStatic<string>("IsAdReady", CurrentActivity);
		// The facade returns the flag as text. bool.Parse accepts only "true" or "false", ignoring
		// case, and throws on anything else or on null.
		return bool.Parse(result);

	}
	
		public void SetAdListener(string gameObjectToNotify)
	{
		 MagnetFacade.CallStatic("setUnityAdListener", CurrentActivity,gameObjectToNotify);
	}
		public void SetTestMode(bool testMode)
	{
		 // No activity is passed; test mode is a global setting.
		 MagnetFacade.CallStatic("SetTestMode", testMode);
	}
		public void SetSound(bool enabled)
	{
		 MagnetFacade.CallStatic("SetSound", enabled);
	}
		public void EnableManualLoading()
	{
		 MagnetFacade.CallStatic("EnableManualLoading", CurrentActivity);
	}
		public void RetrieveData()
	{
		 MagnetFacade.CallStatic("RetrieveData", CurrentActivity);
	}
}
