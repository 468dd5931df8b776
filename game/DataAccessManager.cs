/*
 * Converts objects to JSON with Newtonsoft.Json and either stores the JSON through ObscuredPrefs
 * under a key or hands it to ChatRoom as a SyncData message; the read methods go back through
 * ObscuredPrefs.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.Text;
using System.Security.Cryptography;

public class DataAccessManager
{
	/// <summary>
	/// Serialize the specified target and key.
	/// </summary>
	/// <param name="target">Target.</param>
	/// <param name="key">Key.</param>
	public static void Serialize (object target, string key, bool saveInDisk)
	{
		// When the object is serialize this method will serialize...
		string json = JsonConvert.SerializeObject (target);

		// When saveInDisk is false nothing is stored here: stringValue carries the key at index 0
		// and the JSON at index 1 for the registered SyncData participants.
		if (saveInDisk) {
			SaveStringToDisk (json, key);
		} else {
			ChatEventArgs chatData = new ChatEventArgs ();
			chatData.chatType = ChatType.SyncData;
			chatData.stringValue = new string[2];
			chatData.stringValue [0] = key;
			chatData.stringValue [1] = json;
			ChatRoom.Chat (chatData);
		}
	}

	/// <summary>
	/// Deserialize the specified key.
	/// </summary>
	/// <param name="key">Key.</param>
	public static T Deserialize<T> (string key)
	{
		string json = LoadStringFromDisk (key);
		// A missing or empty entry yields default(T), which is null for classes and a zero value
		// for structs, instead of a parse error.
		if (string.IsNullOrEmpty (json)) {
			return default(T);
		}
		return JsonConvert.DeserializeObject<T> (json);
	}

	public static string LoadStringFromDisk (string key)
	{
		return CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString (key);
	}

	public static string LoadStringFromDisk (string key, string defaultValue)
	{
		return CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString (key, defaultValue);
	}

	public static void SaveStringToDisk (string data, string key)
	{
		CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetString (key, data);
	}

	public static void DeleteStringFromDisk (string key)
	{
		CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.DeleteKey (key);
	}
}
