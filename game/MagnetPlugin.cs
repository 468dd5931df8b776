using UnityEngine;
using System;


/// <summary>
/// Receives ad events from the facade as strings and reacts to them.
/// </summary>
public class MagnetPlugin : MonoBehaviour {
    private const char Delimeter = '|';
    
	// Use this for initialization
	void Start () {
		//initialize plugin
		Magnet.GetDefaultPlugin().Initialize();
		// This name must match the GameObject hosting this component for events to arrive here.
		Magnet.GetDefaultPlugin().SetAdListener("MagnetPlugin");
		//preload adunit
		Magnet.GetDefaultPlugin().LoadInterstitial("YOUR_ADUNIT_ID");
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	 public void onMagnetEventReceived(string strEvent)
    {

		// The branches are not exclusive. A single event string can contain several tags; for
		// example, REWARDFAILED also contains FAILED, so the load-failure branch leaves it out.
		if (strEvent.Contains(Magnet.ReceivedEvent))
        {
            //do some thing when adunit load successfully and ready to show
			Magnet.GetDefaultPlugin().ShowInterstitial();
        }
        if (strEvent.Contains(Magnet.RewardSuccessfulEvent))
        {
			// The payload is "TAG|first|second". Fewer than three fields throws
			// IndexOutOfRangeException.
			string[] result = strEvent.Split(Delimeter);
			string key = result[1];
			string value = result[2];
			//Do some thing when call retrieveData and this Event occured
        }
		if (strEvent.Contains(Magnet.RewardFailedEvent))
        {
			string[] result = strEvent.Split(Delimeter);
			string key = result[1];
			string error = result[2];
			//Do some thing when call retrieveData and this Event occured
        }
		if (strEvent.Contains(Magnet.Preloaded))
        {
            //Do some thing when Preload occured 
        }
		if (strEvent.Contains(Magnet.LoadFailed) && !strEvent.Contains(Magnet.RewardFailedEvent))
        {
			string[] result = strEvent.Split(Delimeter);
			string adUnitId = result[1];
			string errorMessage = result[2];

			//Do some thing when call LoadInterstitial and this Event occured
        }
    }
}
