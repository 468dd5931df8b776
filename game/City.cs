/*
 * Holds one city's money, slots, upgrades, population and earnings, saved through opt-in Json
 * fields, while the live values sit in obscured fields. SetInfo copies the saved money and
 * population into realMoney and realResidentPopulation after loading, and SaveObject copies them
 * back before serializing, so the saved fields are current only at save time. Load builds
 * factories, fills slots, loads upgrades and starts the cinema, then announces CityLoaded and
 * OfflineTime. Revenue chats add money, and each GlobalTick publishes MoneyChanged if money moved
 * in that tick. Resets add potentialPopulation, which is derived from sessionEarning, to the
 * resident population.
 */
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

[JsonObject(MemberSerialization.OptIn)]
public class City : IParticipant
{
	[JsonProperty]
	private double money;
	
	[JsonProperty]
	private Slot[] slots;
	
	[JsonProperty]
	private CityType cityType;
	
	[JsonProperty]
	private Upgrade[] upgrades;
	
	[JsonProperty]
	private GemGenerator gemGenerator;

	[JsonProperty]
	private CinemaBuilding cinemaBuilding;

	[JsonProperty]
	private double sessionEarning;

	[JsonProperty]
	private double lifetimeEarning;

	[JsonProperty]
	private double lastAppearanceTime;

	[JsonProperty]
	private double residentPopulation;

	[JsonProperty]
	private bool extraSlotLoaded;

	private ObscuredDouble realMoney;
	/// <summary>
	/// Running sum of money changes since the last GlobalTick.
	/// </summary>
	private ObscuredDouble addedMoney;
	private GochaManager _gochaManager;
	private ObscuredDouble realResidentPopulation;
	/// <summary>
	/// Null until BuildFactories runs in Load, so the factory getters need Load first.
	/// </summary>
	private Dictionary<string, Factory> factories;
	private bool isCityLoaded = false;

	//effects
	private int populationEffect = BalanceDataManager.GetPopulationEffect();

	/// <summary>
	/// Initializes a new instance of the <see cref="City"/> class.
	/// </summary>
	/// <remarks>Consturctor for Json</remarks>
	public City ()
	{
		// Used by Json deserialization; slots and the other saved fields come from the JSON, and
		// SetInfo must follow to move money into the live field.
		ShareInit ();
	}

	public City (CityType type, double residentPopulationed = 0)
	{
		cityType = type;
		// Stamped now, so the first Load reports almost no offline time.
		lastAppearanceTime = TimeManager.UnixTimeNow();
		realResidentPopulation = residentPopulationed;
		InitiateCity (type);
	}

	private ObscuredDouble potentialPopulation
	{
		get
		{
			// Recomputed from sessionEarning on every read.
			return (ObscuredDouble)FormulaManager.PopulationCount (sessionEarning);
		}
	}

	public void SetInfo (double population)
	{
		realMoney = money;
		money = 0;
		// -1 means keep the saved population. For example, SetInfo(-1) uses residentPopulation and
		// SetInfo(500) uses 500.
		realResidentPopulation = (population == -1) ? residentPopulation : population;
	}

	private void ShareInit ()
	{
		_gochaManager = new GochaManager ();
	}

	private void InitiateCity (CityType type)
	{
		realMoney = 0;
		sessionEarning = 0;
		int lockedSlotCount = BalanceDataManager.GetLockedSlotsCountForCity ();
		int totalSlotCount = BalanceDataManager.GetTotalSlotsCountForCity ();
		
		slots = new Slot[totalSlotCount];
		
		for (int i = 0; i < slots.Length; i++)
		{
			slots [i] = new Slot ();
			if (i == 0)
				slots [i].factoryName = BalanceDataManager.GetStaticFactoryForCity ();

			// The last lockedSlotCount slots are locked and numbered from 1. For example, with 8
			// total and 3 locked, slots 5, 6 and 7 get lockIndex 1, 2 and 3, and slot 0 gets the
			// static factory.
			if (i >= totalSlotCount - lockedSlotCount)
			{
				slots [i].lockState = Slot.LockState.Locked;
				slots [i].lockIndex = i - (totalSlotCount - lockedSlotCount) + 1;
			}
		}
		
		upgrades = new Upgrade[BalanceDataManager.GetUpgradesForCity ()];
		
		for (int i = 0; i < upgrades.Length; i++)
		{
			upgrades [i] = new Upgrade ();
		}
		
		gemGenerator = new GemGenerator ();
		cinemaBuilding = new CinemaBuilding ();
		ShareInit ();
	}

	public double GetMoney ()
	{
		return (double)realMoney;
	}

	public Slot[] GetSlots ()
	{
		return slots;
	}

	public bool IsCityLoaded ()
	{
		return isCityLoaded;
	}

	public double GetPopulation ()
	{
		return realResidentPopulation;
	}

	public CityType GetCityType ()
	{
		return cityType;
	}

	public bool IsExtraSlotLoaded ()
	{
		return extraSlotLoaded;
	}

	public int GetPopulationEffect()
	{
		return populationEffect;
	}

	public double GetLastAppearanceTime()
	{
		return lastAppearanceTime;
	}

	public GemGenerator GetGemGenerator ()
	{
		return gemGenerator;
	}

	public double GetPotentialPopulation ()
	{
		return potentialPopulation;
	}

	public CinemaBuilding GetCinemaBuilding()
	{
		return cinemaBuilding;
	}

	public Factory GetFactoryObjectWithName (string factoryName)
	{
		return factories [factoryName];
	}

	public Gocha GetNextGochaForFactoryWithName (string factoryName)
	{
		return _gochaManager.GetNextGochaForFactoryWithName (factoryName);
	}

	public Gocha GetPreviousGochaForFactoryWithName(string factoryName)
	{
		return _gochaManager.GetPreviousGochaForFactoryWithName (factoryName);
	}

	public Factory[] GetFactoryList ()
	{
		List<Factory> retList = new List<Factory> (factories.Values);
		
		return retList.ToArray ();
	}

	public Factory[] GetAvailableFactoryList ()
	{
		List<Factory> retList = new List<Factory> ();

		foreach (Factory factory in factories.Values)
		{
			if (factory.GetFactoryState () != Factory.State.forSale)
			{
				retList.Add(factory);	
			}
		}
		
		return retList.ToArray ();
	}
	
	public bool HasPlayerThisFactory (string factoryName)
	{
		bool retValue = false;
		Factory[] availableFactoryList = GetAvailableFactoryList();
		for (int i = 0; i < availableFactoryList.Length; i++)
		{
			if (availableFactoryList [i].GetName () == factoryName)
				retValue = true;
		}
		return retValue;
	}

	public Factory GetUnlockedFactoryByCategoryIndex(int index)
	{
		Factory[] availableFactories = GetAvailableFactoryList();
		for (int i = 0; i < availableFactories.Length; i++)
		{	
			if (availableFactories [i].GetFactoryCategory () == index)
			{
				return availableFactories [i];
			}
		}
		return null;
	}
	
	public Factory[] GetFactoryListForIndex (int index)
	{
		List<Factory> retList = new List<Factory> ();	
		foreach (Factory factory in factories.Values) {
			if (factory.GetFactoryCategory () == index) {
				retList.Add (factory);			
			}		
		}
		
		return retList.ToArray ();
	}
	
	public Upgrade[] GetUpgradesList ()
	{
		return upgrades;
	}

	/// <summary>
	/// addedMoney adds up within one global tick; only positive amounts count as earnings.
	/// </summary>
	private void AddMoney (double value)
	{
		realMoney += value;
		// Spending arrives as a negative value, lowering realMoney and addedMoney only.
		addedMoney += value;

		if (Mathf.Sign((float)value) == 1)
		{		
			sessionEarning += value;
			lifetimeEarning += value;
		}
	}

	private void IncreaseMoney ()
	{
		// Money that nets to zero within a tick publishes nothing. For example, +50 then -50
		// leaves addedMoney at 0.
		if (addedMoney == 0)
			return;
		addedMoney = 0;
		
		ChatRoom.Chat (new ChatEventArgs () {chatType = ChatType.MoneyChanged, doubleValue = realMoney});
	}
	
	public void Load ()
	{
		// BuildFactories comes first so the factories dictionary exists for the later steps.
		// Offline time is measured from the saved lastAppearanceTime and announced after
		// CityLoaded.
		BuildFactories ();
		LoadFactoriesIntoSlots ();
		LoadUpgrades ();
		cinemaBuilding.SetInfo();
		isCityLoaded = true;
		ChatRoom.Chat (new ChatEventArgs () { chatType = ChatType.CityLoaded, cityValue = this });
		double offlineTime = TimeManager.CalculatApsentTimeFrom(lastAppearanceTime);
		ChatRoom.Chat (new ChatEventArgs () { chatType = ChatType.OfflineTime, doubleValue = offlineTime });
	}

	private void LoadGemGenerator ()
	{
		if (gemGenerator == null)
		{
			gemGenerator = new GemGenerator ();		
		}
		// Creates the generator if it is missing, then configures it from balance data.
		gemGenerator.SetInfo (BalanceDataManager.GetGemGeneratorName (),
		                      BalanceDataManager.GetGemGeneratorGenerateTime (),
		                      BalanceDataManager.GetGemGeneratorPrizeAmount_Min (),
		                      BalanceDataManager.GetGemGeneratorPrizeAmount_Max (),
		                      BalanceDataManager.GetGemGeneratorLimitNumOfClick ());
	}

	private void LoadUpgrades ()
	{	
		XmlNodeList upgList = BalanceDataManager.GetUpgradesList();

		// The array length was fixed at creation, and each entry is initialized from the XML list
		// entry at the same position.
		for (int i = 0; i < upgrades.Length; i++)
		{
			upgrades[i].Init(BalanceDataManager.GetUpgradePriceWithIndex(upgList, i),
			                 BalanceDataManager.GetUpgradeTitleWithIndex(upgList, i),
			                 BalanceDataManager.GetUpgradeTargetNameWithIndex(upgList, i),
			                 BalanceDataManager.GetUpgradeTargetTypeWithIndex(upgList, i),
			                 BalanceDataManager.GetUpgradeMultiplierWithIndex(upgList, i),
			                 BalanceDataManager.GetUpgradePropertyWithIndex(upgList, i));
		}
	}

	public void DestroyCity ()
	{
		ChatRoom.UnRegisterFromAllChannels (this);
		ChatEventArgs args = new ChatEventArgs ();
		args.chatType = ChatType.ResetCity;
		args.cityValue = this;
		// Unlike ResetCity, this carries false and no population or unlocked factories.
		args.boolValue = false;
		ChatRoom.Chat (args);
	}

	public void ResetCity (bool playerReset)
	{
		ChatRoom.UnRegisterFromAllChannels (this);
		// Unlocked factories are found before the population is added, because the search compares
		// against the old total.
		List<Factory> unlocked = FindNewUnlockedFactory();

		ChatEventArgs args = new ChatEventArgs ();
		args.chatType = ChatType.ResetCity;
		args.cityValue = this;
		args.boolValue = playerReset;
		args.doubleValue = (double)potentialPopulation;
		args.unlockedFactories = unlocked;
		realResidentPopulation += potentialPopulation;
		ChatRoom.Chat (args);
	}
	
	/// <summary>
	/// Lists for-sale factories with a nonzero requirement strictly between the current population
	/// and the current plus potential. For example, with 1000 resident and 500 potential, a
	/// requirement of 1200 is listed but 1000 or 1500 is not.
	/// </summary>
	private List<Factory> FindNewUnlockedFactory()
	{
		List<Factory> retList = new List<Factory>();
		
		foreach (Factory theFactory in factories.Values)
		{
			
			if(theFactory.GetFactoryState() == Factory.State.forSale)
			{
				double FactoryRequirementPopulation = theFactory.GetFactoryRequirementPopulation();
				
				if(FactoryRequirementPopulation == 0)
				{
					continue;
				}
				
				if(FactoryRequirementPopulation >  realResidentPopulation && FactoryRequirementPopulation < realResidentPopulation + potentialPopulation)
				{
					retList.Add(theFactory);
				}
			}
		}
		
		return retList;
	}

	/// <summary>
	/// used to reset city and if there is need unlock factory due to new population
	/// a chat even will be thrown
	/// </summary>
	internal void ResetCityWithShemsh()
	{
		List<Factory> unlockedFactoryList = FindNewUnlockedFactory();

		ChatEventArgs args = new ChatEventArgs(ChatType.ResetCityWithShemsh);
		args.doubleValue = potentialPopulation;
		args.unlockedFactories = unlockedFactoryList;
		realResidentPopulation += potentialPopulation;
		// Earnings are cleared after use, so potentialPopulation starts again from zero.
		sessionEarning = 0;
		ChatRoom.Chat (args);
	}

	private void LoadFactoriesIntoSlots ()
	{
		for (int i = 0; i < slots.Length; i++)
		{
			slots[i].Init (this, i);
		}
	}

	private void BuildFactories ()
	{
		factories = new Dictionary<string, Factory> ();
		string[] allFactoryNames = BalanceDataManager.GetFactoriesName ();

		for (int i = 0; i < allFactoryNames.Length; i++)
		{
			Factory factory = FactoryBuilder.Instantiate (cityType, allFactoryNames [i]);
			// With duplicate names, the later instance replaces the earlier one.
			if(!factories.ContainsKey(allFactoryNames [i]))
			{
				factories.Add (allFactoryNames [i], factory);
			}
			factories[allFactoryNames [i]] = factory;
		}
	}

	private void OnExtraSlotLoaded(bool isLoaded)
	{
		extraSlotLoaded = isLoaded;
		if (isLoaded)
			LoadGemGenerator ();
	}

	/// <summary>
	/// Copies the live values into the saved fields and stamps the time before serializing. Only a
	/// disk save also leaves all channels.
	/// </summary>
	private void SaveObject (bool saveInDisk)
	{
		if (saveInDisk)
		{
			ChatRoom.UnRegisterFromAllChannels (this);
		}

		money = realMoney;
		residentPopulation = realResidentPopulation;
		lastAppearanceTime = TimeManager.UnixTimeNow();
		// The same key CityBuilder reads back.
		DataAccessManager.Serialize (this, cityType.ToString () + "_Data", saveInDisk);
	}

	private void OnPopulationAdded(int percent)
	{
		// Floors the added share. For example, 1234 at 10 percent adds floor(123.4) = 123, giving
		// 1357.
		double addedPopulation = System.Math.Floor(realResidentPopulation * (percent / 100f));
		realResidentPopulation += addedPopulation;
	}

	#region IParticipant implementation

	public string GetName()
	{
		return cityType.ToString ();
	}

	public void RegisterInChatRoom ()
	{
		ChatRoom.Register (this, ChatType.SaveGame);
		ChatRoom.Register (this, ChatType.GlobalTick);
		ChatRoom.Register (this, ChatType.OfflineRevenue);
		ChatRoom.Register (this, ChatType.StartToLoadCity);
		ChatRoom.Register (this, ChatType.ExtraSlotLoaded);
		ChatRoom.Register (this, ChatType.GetPopulationReward);
		ChatRoom.Register (this, ChatType.RevenueGenerated);
	}
	
	public void ReceivedChat (ChatEventArgs receivedArgs)
	{
		if (receivedArgs.chatType == ChatType.SaveGame)
		{
			SaveObject (receivedArgs.boolValue);
		}
		else if (receivedArgs.chatType == ChatType.GlobalTick)
		{
			IncreaseMoney ();
		}
		else if (receivedArgs.chatType == ChatType.RevenueGenerated)
		{
			AddMoney (receivedArgs.doubleValue);
		}
		else if (receivedArgs.chatType == ChatType.OfflineRevenue)
		{
			AddMoney (receivedArgs.doubleValue);
		}
		else if (receivedArgs.chatType == ChatType.StartToLoadCity )
		{
			// Saves to disk when a different city starts loading, comparing the first string
			// against this city's name.
			if(!receivedArgs.stringValue[0].Equals(GetName()))
			{
				SaveObject (true);
			}
		}
		else if (receivedArgs.chatType == ChatType.ExtraSlotLoaded)
		{
			OnExtraSlotLoaded(receivedArgs.boolValue);
		}
		else if (receivedArgs.chatType == ChatType.GetPopulationReward)
		{
			OnPopulationAdded(receivedArgs.intValue);
		}
	}
	
	#endregion
}
