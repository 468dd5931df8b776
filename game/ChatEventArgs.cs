/*
 * Message payload for ChatRoom.Chat: chatType picks the receiving channel, and the sender fills
 * only the fields that type uses, such as stringValue for SyncData or gameObjectValue for
 * DeviceRotatedTo.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class ChatEventArgs : EventArgs
{
	public ChatType chatType;
	public int intValue;
	public City cityValue;
	public bool boolValue;
	public float floatValue;
	public Boost boostValue;
	public Gocha gochaValue;
	public Upgrade upgradeValue;
	public double doubleValue;
	public Action actionValue;
	public Vector3 sourcePosition;
	public string[] stringValue;
	public GameObject gameObjectValue;
	public FactorMenu selectedMenu;
	public List<Factory> unlockedFactories;
	public TutorialManager.StateType tutorialValue;
	public UserBehaviourTracker.ActionType behaviourType;

	public ChatEventArgs ()
	{
	}

	public ChatEventArgs (ChatType type)
	{
		chatType = type;
	}
}
