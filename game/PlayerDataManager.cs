/*
 * Builds, saves and reloads the player's general data, and switches between cities.
 * PlayerDataBuilder reads the saved General_Data record, or starts a fresh one with a city chosen
 * by target market. It then guarantees a bought-factory list for both Iran and Heaven, restores
 * the chip count and registers the object for chats. Each city load announces StartToLoadCity and
 * loads that city's balance file asynchronously; only the success callback builds, stores and
 * loads the City. Chat messages save the record, add or consume gems, and record factories bought
 * with shemsh.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

public class PlayerDataBuilder
{
	public static PlayerData Instantiate()
	{
		// A null result, such as on a first run, falls through to a new record; a saved record
		// still gets the two list checks below.
		PlayerData data = DataAccessManager.Deserialize<PlayerData>("General_Data");

		if (data == null)
		{
			data = new PlayerData();
            if (GameManager.instance._targetMarket == GameManager.TargetMarket.CafeBazaar)
            {
				data.currentCity = CityType.Iran;
			}
			else
            {
				data.currentCity = CityType.Heaven;
            }
		}

		if (!data.boughtFactories.ContainsKey(CityType.Iran))
		{
			data.boughtFactories.Add(CityType.Iran, new List<string>());
		}
		if (!data.boughtFactories.ContainsKey(CityType.Heaven))
		{
			data.boughtFactories.Add(CityType.Heaven, new List<string>());
		}

		// Must run after deserialization, because it copies the saved chipCount into the obscured
		// realChipCount used at runtime.
		data.SetInfo();
		
		data.RegisterInChatRoom();

		return data;
	}
}

/// <summary>
/// Opt-in means only members marked JsonProperty are saved: playerName, currentCity, chipCount and
/// boughtFactories. cities, realChipCount and recently added factories are not saved.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class PlayerData : IParticipant
{
	/// <summary>
	/// This initializer also runs when the JSON reader constructs the object; a saved name, if
	/// present, then overwrites it.
	/// </summary>
	[JsonProperty]
	public string playerName = (UserManager.instance.currentUser != null) ? UserManager.instance.currentUser.username : string.Empty;
	[JsonProperty]
	public CityType currentCity;
	public Dictionary<CityType, City> cities;
	public ObscuredInt realChipCount;

	/// <summary>
	/// Reads and writes the GEM store asset's balance rather than a field. If resetting the balance
	/// throws, the setter instead takes the whole current balance.
	/// </summary>
	public int shemshCount
	{
		get
		{
			return CustomIStoreAsset.GEM.GetBalance();
		}
		set
		{
			try
			{
				CustomIStoreAsset.GEM.ResetBalance(value, true);
			}
			catch (Exception)
			{
				CustomIStoreAsset.GEM.Take(shemshCount, true);
			}
		}
	}

	[JsonProperty]
	private int chipCount = 100;
	private List<string> recentlyAddedFactories = new List<string>();

	[JsonProperty]
	public Dictionary<CityType, List<string>> boughtFactories = new Dictionary<CityType, List<string>>();

	// Constructor
	public PlayerData()
	{
		cities = new Dictionary<CityType, City>();
	}

	public void SetInfo()
	{
		realChipCount = chipCount;
	}

	#region Interface

	/// <summary>
	/// A shemshCount of -1 leaves the gem balance untouched; any other value sets it once the
	/// balance file has loaded.
	/// </summary>
	public void LoadCity(CityType targetCity, bool resetCity = false, double residentPopulationed = 0, int shemshCount = -1)
	{
		var chatArgs = new ChatEventArgs();
		chatArgs.chatType = ChatType.StartToLoadCity;
		chatArgs.stringValue = new string[1];
		chatArgs.stringValue[0] = targetCity.ToString();
		ChatRoom.Chat(chatArgs);
		// The city is built only if the balance file loads. On failure only an error is logged,
		// and currentCity keeps its old value even though StartToLoadCity was already sent.
		BalanceDataManager.LoadDataFile(targetCity.ToString(), (bool succeed) =>
		{
			if (succeed)
			{
				InternetConnectionChecker.instance.CkeckInternetConnection((bool isConnected) =>
				{
					GameAnalyticsSDK.GameAnalytics.NewDesignEvent((isConnected ? "Online" : "Offline") + " " + "City Loaded" + " " + targetCity.ToString());

				});
				if (shemshCount != -1)
				{
					GameManager.instance.SetShemshCount(shemshCount);
				}
				// initialize 
				City newCity = CityBuilder.Instantiate(targetCity, resetCity, false, residentPopulationed);
				// Replacing an existing entry lets a reload of the same city type overwrite the
				// old City object.
				if (!cities.ContainsKey(targetCity))
				{
					cities.Add(targetCity, newCity);
				}
				else
				{
					cities[targetCity] = newCity;
				}
				currentCity = targetCity;
				// Load city from list
				cities[targetCity].Load();
			}
			else
			{
				Debug.LogErrorFormat("Failed to load {0} balance data file", targetCity);
			}
		});
	}

	public void LoadAnotherCity(CityType targetCity)
	{
		var chatArgs = new ChatEventArgs();
		chatArgs.chatType = ChatType.StartToLoadCity;
		chatArgs.stringValue = new string[1];
		chatArgs.stringValue[0] = targetCity.ToString();
		ChatRoom.Chat(chatArgs);
		// The current city is torn down before the new balance file is requested, whether or not
		// that load later succeeds.
		cities[currentCity].DestroyCity();
		BalanceDataManager.LoadDataFile(targetCity.ToString(), (bool succeed) =>
		{
			if (succeed)
			{
				InternetConnectionChecker.instance.CkeckInternetConnection((bool isConnected) =>
				{
					GameAnalyticsSDK.GameAnalytics.NewDesignEvent((isConnected ? "Online" : "Offline") + " " + "City Loaded" + " " + targetCity.ToString());

				});
				// initialize 
				if (shemshCount != -1)
				{
					// This method has no parameter of that name, so shemshCount here is the
					// property, and the current gem balance is passed back unless it reads as -1.
					GameManager.instance.SetShemshCount(shemshCount);
				}
				City newCity = CityBuilder.Instantiate(targetCity, false, false, 0);
				if (!cities.ContainsKey(targetCity))
				{
					cities.Add(targetCity, newCity);
				}
				else
				{
					cities[targetCity] = newCity;
				}
				currentCity = targetCity;
				// Load city from list
				cities[targetCity].Load();
			}
			else
			{
				Debug.LogErrorFormat("Failed to load {0} balance data file", targetCity);
			}
		});
	}

	private void LoadCityWithData(Dictionary<string, string> data)
	{
		// Always loads the first city in the game's list, whatever city was current.
		CityType targetCity = GameManager.instance.GetCityTypesList()[0];
		var chatArgs = new ChatEventArgs();
		chatArgs.chatType = ChatType.StartToLoadCity;
		chatArgs.stringValue = new string[1];
		chatArgs.stringValue[0] = targetCity.ToString();
		ChatRoom.Chat(chatArgs);
		foreach (var item in data)
		{
			// The shemsh entry sets the gem balance and is not written to disk; every other entry
			// is saved under its own key.
			if (item.Key.Equals("shemsh"))
			{
				GameManager.instance.SetShemshCount(int.Parse(item.Value));
				continue;
			}
			DataAccessManager.SaveStringToDisk(item.Value, item.Key);

			// The restored General_Data is read back so the bought factories and chip count take
			// effect in memory without rebuilding this object.
			if (item.Key.Equals("General_Data"))
			{
				PlayerData saveData = DataAccessManager.Deserialize<PlayerData>("General_Data");
				boughtFactories = new Dictionary<CityType, List<string>>(saveData.boughtFactories);

				realChipCount = saveData.chipCount;
			}
		}

		BalanceDataManager.LoadDataFile(targetCity.ToString(), (bool succeed) =>
		{
			if (succeed)
			{
				InternetConnectionChecker.instance.CkeckInternetConnection((bool isConnected) =>
				{
					GameAnalyticsSDK.GameAnalytics.NewDesignEvent((isConnected ? "Online" : "Offline") + " " + "City Loaded" + " " + targetCity.ToString());

				});
				// initialize 
				City newCity = CityBuilder.Instantiate(targetCity, false, true, double.Parse(data["population"]));
				if (!cities.ContainsKey(targetCity))
				{
					cities.Add(targetCity, newCity);
				}
				else
				{
					cities[targetCity] = newCity;
				}
				currentCity = targetCity;
				// Load city from list
				cities[targetCity].Load();
			}
			else
			{
				Debug.LogErrorFormat("Failed to load {0} balance data file", targetCity);
			}
		});
	}

	internal bool IsFactoryBoughtBefore(string factoryName)
	{
		// Throws for a city that has no list; the builder only guarantees lists for Iran and
		// Heaven.
		return boughtFactories[currentCity].Contains(factoryName);
	}

	internal bool IsFactoryBoughtWithShemshRecently(string factoryName)
	{
		// This list is not saved, so it only covers purchases made since the object was created.
		return recentlyAddedFactories.Contains(factoryName);
	}

	internal void ResetCurrentCityWithShemsh()
	{
		cities[currentCity].ResetCityWithShemsh();
	}

	// used to move to another city
	public void ResetCurrentCity(Dictionary<string, string> data = null)
	{
		// A null data reloads with the current population. A reset entry equal to "true" reloads
		// from scratch with 0 population and 0 shemsh. Any other data restores the city from its
		// entries.
		cities[currentCity].ResetCity(data == null);
		City city = cities[currentCity];
		// The City is read for its population after removal, which works because the local
		// reference outlives the dictionary entry.
		RemoveCity(city);
		if (data == null)
			LoadCity(currentCity, false, city.GetPopulation());
		else if (data.ContainsKey("reset") && data["reset"] == "true")
			LoadCity(currentCity, true, 0, 0);
		else
			LoadCityWithData(data);
		if (GUIManager.instance != null)
		{
			GUIManager.instance.ChangeButtonsStatus(true);
		}
	}
	#endregion

	#region Save/Load ************************************

	private void SaveGame(bool saveInDisk)
	{
		if (saveInDisk)
		{
			// A disk save unregisters from every channel before writing, as GochaManager does.
			ChatRoom.UnRegisterFromAllChannels(this);
		}
		chipCount = realChipCount;
		DataAccessManager.Serialize(this, "General_Data", saveInDisk);
	}
	#endregion

	private void RemoveCity(City cityToRemove)
	{
		CityType cityToRemoveType = cityToRemove.GetCityType();
		// backup city datafile
		DataAccessManager.SaveStringToDisk(DataAccessManager.LoadStringFromDisk(cityToRemoveType.ToString() + "_Data"), cityToRemoveType.ToString() + "_Data_Backup");
		// The city's saved data is first copied to a key with _Data_Backup appended; then the
		// original, such as Iran_Data, is deleted, so the next load of that city starts without
		// it.
		DataAccessManager.DeleteStringFromDisk(cityToRemoveType.ToString() + "_Data");
		cities.Remove(cityToRemoveType);
	}

	private void OnFactoryBought(string factoryName, bool withShesh)
	{
		// Purchases not made with shemsh are ignored, and a repeat purchase is only logged.
		if (!withShesh)
			return;
		if (boughtFactories[currentCity].Contains(factoryName))
		{
			Debug.LogWarning(factoryName + " is bought by shemsh before.");
		}
		else
		{
			boughtFactories[currentCity].Add(factoryName);
			recentlyAddedFactories.Add(factoryName);
		}
	}

	#region Register/Report to ChatRoom ************************************

	public string GetName()
	{
		return this.GetType().ToString();
	}

	public void RegisterInChatRoom()
	{
		ChatRoom.Register(this, ChatType.ShemshUsed);
		ChatRoom.Register(this, ChatType.SaveGame);
		ChatRoom.Register(this, ChatType.ShemshCrafted);
		ChatRoom.Register(this, ChatType.FactoryBought);
	}

	public void ReceivedChat(ChatEventArgs receivedArgs)
	{
		if (receivedArgs.chatType == ChatType.SaveGame)
		{
			SaveGame(receivedArgs.boolValue);
		}
		else if (receivedArgs.chatType == ChatType.ShemshCrafted)
		{
			GameManager.instance.GivePlayerGemForFree(receivedArgs.intValue);
		}
		else if (receivedArgs.chatType == ChatType.ShemshUsed)
		{
			GameManager.instance.ConsumeGem(receivedArgs.intValue);
		}
		else if (receivedArgs.chatType == ChatType.FactoryBought)
		{
			OnFactoryBought(receivedArgs.stringValue[0], receivedArgs.boolValue);
		}
	}
	#endregion
}
