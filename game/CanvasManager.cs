/*
 * Keeps a portrait and a landscape UI canvas in step with the device orientation. On devices,
 * Update polls Screen.orientation every frame. When the orientation no longer matches isPortrait,
 * it flips the flag and broadcasts DeviceRotationHappened through ChatRoom. A later
 * DeviceRotatedTo message carrying a view GameObject makes GoToView show that view on the canvas
 * for the current orientation. In the editor, Awake sets the orientation once from the serialized
 * flag.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CanvasManager : BaseView
{
	[SerializeField]
	private bool isPortrait;
	[SerializeField]
	private GameObject portraitCanvas;
	[SerializeField]
	private GameObject[] portraitViews;
	[SerializeField]
	private GameObject landscapeCanvas;
	[SerializeField]
	private GameObject[] landscapeViews;

	protected override void Awake() { 
		base.Awake ();
		if (Application.isEditor) {
			ChangeDeviceOrientation (isPortrait ? ScreenOrientation.Portrait : ScreenOrientation.LandscapeLeft);
		}
	}

	void Update()
	{
		if (Application.isEditor) {
			return;
		}
		// ChangeDeviceOrientation flips isPortrait, so the broadcast fires once per change instead
		// of every frame.
		if (!isPortrait)
		{
			if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown) {
				ChangeDeviceOrientation (ScreenOrientation.Portrait);
			}
		}
		else if (isPortrait)
		{
			if ((Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight))
			{
				ChangeDeviceOrientation (ScreenOrientation.LandscapeLeft);
			}
		}
	}

	private void ChangeDeviceOrientation(ScreenOrientation newOrientation){
		// Any orientation except Portrait, such as LandscapeLeft, sets the flag to false.
		isPortrait = newOrientation == ScreenOrientation.Portrait ? true : false;
		ChatRoom.Chat (new ChatEventArgs (ChatType.DeviceRotationHappened));
	}

	private void GoToView(GameObject view) {
		GameObject[] views = isPortrait ? portraitViews : landscapeViews;
		GameObject[] wrongViews = !isPortrait ? portraitViews : landscapeViews;
		portraitCanvas.SetActive (isPortrait);
		landscapeCanvas.SetActive (!isPortrait);
		// Only the requested view in the active set is switched on, and the set's other views keep
		// their state, while every view of the other orientation is switched off.
		foreach (GameObject currentView in views) {
			if (currentView.Equals (view)) {
				currentView.gameObject.SetActive (true);
			}
		}
		foreach (GameObject currentView in wrongViews) {
			currentView.gameObject.SetActive (false);
		}
	}

	#region IParticipant

	public override void RegisterInChatRoom ()
	{
		base.RegisterInChatRoom ();
		ChatRoom.Register (this, ChatType.DeviceRotatedTo);
	}

	public override void ReceivedChat (ChatEventArgs receivedArgs)
	{
		base.ReceivedChat (receivedArgs);
		switch (receivedArgs.chatType) {
		case ChatType.DeviceRotatedTo:
			GoToView (receivedArgs.gameObjectValue);
			break;
		}
	}
	#endregion
}
