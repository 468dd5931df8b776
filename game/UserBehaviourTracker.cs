/*
 * Records user actions sent through the chat room, each with the current city, potential
 * population and shemsh count, in a dictionary keyed by time. The history is loaded from the
 * "UserBehaviourHistory" store on Awake and serialized on each SaveGame message. A save that does
 * not go to disk snapshots the keys it sent, and half a second later removes those entries and
 * deletes the stored copy. Entries tracked during that half second are kept for the next save.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class UserBehaviourTracker : MonoBehaviour, IParticipant {
	public enum ActionType {
		Buy_Shemsh,
		Failed_To_Buy_Shemsh,
		Jump_By_Shemsh,
		Restart_Shemsh,
		Finished_Tutorial,
		Request_To_Buy_Shemsh,
		Restart_Normal,
		New_Account,
		Buy_Avatar,
		SpendInCasino
	}

	public class UserBehaviour {
		public int actionCount;
		public int currentShemsh;
		public string city;
		public string data;
		public string actionType;
		public double potentialPopulation;

		/// <summary>
		/// Enums are stored as their names, so the serialized record holds readable strings.
		/// </summary>
		public UserBehaviour(CityType currentCity, ActionType type, int count, double population, int shemsh, string strData) {
			city = currentCity.ToString();
			actionType = type.ToString();
			actionCount = count;
			data = strData;
			currentShemsh = shemsh;
			potentialPopulation = population;
		}
	}

	/// <summary>
	/// Keyed by DateTime.Now; an action in the same clock tick as another takes the next free tick.
	/// </summary>
	private Dictionary<DateTime, UserBehaviour> userBehaviours;
	private List<DateTime> sentBehaviours;

	private void Awake() {
		Load();
		RegisterInChatRoom();
	}

	private void TrackBehaviour(ActionType type, int actionCount, string strData) {
		// Guards against a load that returned nothing, so the first tracked action starts a new
		// history.
		if (userBehaviours == null) {
			userBehaviours = new Dictionary<DateTime, UserBehaviour>();
		}
		DateTime time = DateTime.Now;
		while (userBehaviours.ContainsKey(time)) time = time.AddTicks(1);
		userBehaviours.Add(time, new UserBehaviour(GameManager.instance.GetCurrentCityType(),
		                                                   type, actionCount, GameManager.instance.GetCurrentCityPotentialPopulation(),
		                                                   GameManager.instance.GetShemshCount(), strData
		                                                   )
		);
	}

	/// <summary>
	/// After a save that does not go to disk, the actions it sent and the stored copy are erased half
	/// a second later.
	/// </summary>
	private void Save(bool saveInDisk) {
		// An empty or missing history saves nothing and schedules no delete.
		if (userBehaviours != null && userBehaviours.Count > 0) {
			DataAccessManager.Serialize(userBehaviours, "UserBehaviourHistory", saveInDisk);
			if (!saveInDisk) {
				// Only the keys present now are removed later, so actions tracked before Delete
				// runs remain.
				sentBehaviours = new List<DateTime>(userBehaviours.Keys);
				Invoke("Delete" , 0.5f);
			}
		}
	}

	private void Delete() {
		foreach (DateTime time in sentBehaviours) userBehaviours.Remove(time);
		DataAccessManager.DeleteStringFromDisk("UserBehaviourHistory");
	}

	private void Load() {
		userBehaviours = DataAccessManager.Deserialize<Dictionary<DateTime, UserBehaviour>>("UserBehaviourHistory");
	}

	public string GetName() {
		return "User Behaviour Tracker";
	}

	public void ReceivedChat(ChatEventArgs receivedArgs) {
		if (receivedArgs.chatType == ChatType.SaveGame) {
			Save(receivedArgs.boolValue);
		} else if (receivedArgs.chatType == ChatType.TrackBehaviour) {
			// Only the first element of stringValue is recorded; a null array records an empty
			// string.
			TrackBehaviour(receivedArgs.behaviourType, receivedArgs.intValue, receivedArgs.stringValue == null ? string.Empty : receivedArgs.stringValue[0]);
		}
	}

	public void RegisterInChatRoom() {
		ChatRoom.Register(this, ChatType.SaveGame);
		ChatRoom.Register(this, ChatType.TrackBehaviour);
	}
}
