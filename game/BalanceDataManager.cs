/*
 * Keeps a set of named XML balance texts in memory. LoadDataFile loads one of them into a single
 * shared XmlDocument, but only after its SHA-256 hash matches the checksum list from
 * SerializeDataObject. The tuning getters then answer each query with an XPath under the City root
 * of that document. Initialize must run before LoadDataFile, and LoadDataFile must succeed before
 * a _doc-based getter is useful: on an empty document SelectSingleNode yields null and the getter
 * throws a NullReferenceException. Numeric and boolean text goes through the Get*Value helpers,
 * which log and fall back to 0 or false instead of throwing.
 */
using System;
using System.Globalization;
using System.Xml;
using UnityEngine;
using GameAnalyticsSDK;

public class BalanceDataManager
{
	/// <summary>
	/// Shared by the getters. Initialize replaces it with an empty document, and each successful
	/// LoadDataFile overwrites its content through LoadXml, so only the last verified file can be
	/// queried.
	/// </summary>
	private static XmlDocument _doc;
	/// <summary>
	/// Raw texts, each paired with a short name and searched by LoadDataFile; each entry's data is
	/// the text that gets hashed and then parsed.
	/// </summary>
	private static CustomTextAsset[] balanceDatas;

	/// <summary>
	/// Initializes the balance data.
	/// </summary>
	/// <param name="datas">Datas.</param>
	public static void Initialize (string[] datas, TextAsset[] files)
	{
		_doc = new XmlDocument ();
		// The array is sized from datas while files is read at the same index, so files needs at
		// least as many entries as datas, in the same order.
		balanceDatas= new CustomTextAsset[datas.Length];
		for (int i = 0; i < balanceDatas.Length; i++) {
			balanceDatas [i] = new CustomTextAsset ();
			balanceDatas [i].data = datas [i];
			// Drops the first three characters of the asset name, so "xyzAlpha" becomes "Alpha",
			// and that stripped name is what LoadDataFile matches; a name shorter than three
			// characters makes Substring throw.
			balanceDatas [i].name = files [i].name.Substring (3, files [i].name.Length - 3);
		}
	}

	/// <summary>
	/// Finds the data entry whose name matches case-insensitively and the checksum entries of the
	/// form name_hash for the same name, and loads the text only if its hash equals the stored one.
	/// The callback gets true on load and false otherwise. A hash mismatch only sends an analytics
	/// design event and the search goes on, so a later matching pair can still load.
	/// </summary>
	public static void LoadDataFile(string fileName, Action<bool> DataLoaded)
	{
		
		for (int i = 0; i < balanceDatas.Length; i++) {
			if (balanceDatas [i].name.Equals (fileName, StringComparison.OrdinalIgnoreCase)) {
				//چک کردن چک سام فایل
				for (int j = 0; j < SerializeDataObject.instance.GetBalanceDataCheckSums().Length; j++) {
					// The entry is split on '_' and only parts 0 and 1 are read, so the first
					// underscore separates the name from the hash.
					string objFilaName = SerializeDataObject.instance.GetBalanceDataCheckSums () [j] .Split('_')[0];
					string objCheckSum = SerializeDataObject.instance.GetBalanceDataCheckSums () [j].Split('_')[1];
					if(objFilaName.Equals(fileName, StringComparison.OrdinalIgnoreCase)){
						// string.Equals is an exact, case-sensitive comparison, so the stored hash
						// must use the same letter case that Utilities.GetHashSHA256 returns.
						if (objCheckSum.Equals (Utilities.GetHashSHA256 (balanceDatas[i].data))) {
							_doc.LoadXml (balanceDatas [i].data);
							if (DataLoaded != null) {
								DataLoaded (true);
							}
							// Returning here keeps the false callback below from also firing.
							return;
						} else {
							GameAnalytics.NewDesignEvent ("Balance file changed ...");
						}
					}
				}
			}
		}

		// Reached when no name matched, no checksum entry existed for it, or every hash differed;
		// _doc is left untouched, so a previously loaded file stays active.
		if (DataLoaded != null) {
			DataLoaded (false);
		}
	}

	/// <summary>
	/// Gets the int value.
	/// </summary>
	/// <returns>The int value.</returns>
	/// <param name="data">Data.</param>
	private static int GetIntValue (string data)
	{
		int result;
		// int.TryParse uses the current culture. Any failure, including null or an out-of-range
		// value such as "3000000000", logs and yields 0, which callers cannot tell apart from a
		// real 0.
		if (int.TryParse (data, out result)) {
			return result;
		}
		Debug.LogErrorFormat ("Can't parse {0} to int ...", data);
		return 0;
	}

	private static float GetFloatValue (string data)
	{
		float result;
		// Parsed with the invariant culture, so "1,250.5" reads as 1250.5 whatever the device
		// locale; a failure logs and returns 0.
		if (float.TryParse (data, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result)) {
			return result;
		}
		Debug.LogErrorFormat ("Can't parse {0} to float ...", data);
		return 0;
	}

	internal static float GetCinemaMaxTime ()
	{
		return GetFloatValue (_doc.SelectSingleNode ("City/Cinema").Attributes ["MaxTime"].Value);
	}

	private static double GetDoubleValue (string data)
	{
		double result;
		// Same rules as GetFloatValue but with double range; the revenue, price and requirement
		// getters below use it.
		if (double.TryParse (data, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result)) {
			return result;
		}
		Debug.LogErrorFormat ("Can't parse {0} to double ...", data);
		return 0;
	}

	private static bool GetBooleanValue (string data)
	{
		bool result;
		// bool.TryParse accepts only "true" or "false" in any letter case, with surrounding
		// whitespace allowed; "1" or "yes" log and yield false.
		if (bool.TryParse (data, out result)) {
			return result;
		}
		Debug.LogErrorFormat ("Can't parse {0} to double ...", data);
		return false;
	}

	private static BaseUpgrade.TargetType GetTargeTypeValue (string data)
	{
		// Enum.Parse ignores case but, unlike the other helpers, has no fallback: an unknown name
		// throws ArgumentException.
		return (BaseUpgrade.TargetType)Enum.Parse (typeof(BaseUpgrade.TargetType), data, true);
	}

	public static int GetPopulationEffect ()
	{
		return GetIntValue (_doc.SelectSingleNode ("City/PopulationEffect").Attributes ["value"].Value);
	}

	public static int GetTotalSlotsCountForCity ()
	{
		// Two separate lookups on the same Slots element: freeSlotsCount 6 and lockedSlotsCount 4
		// give 10.
		return GetFreeSlotsCountForCity () + GetLockedSlotsCountForCity ();
	}

	public static int GetFreeSlotsCountForCity ()
	{
		return GetIntValue (_doc.SelectSingleNode ("City/Slots").Attributes ["freeSlotsCount"].Value);
	}

	public static int GetLockedSlotsCountForCity ()
	{
		return GetIntValue (_doc.SelectSingleNode ("City/Slots").Attributes ["lockedSlotsCount"].Value);
	}

	public static string[] GetFactoriesName ()
	{
		XmlNodeList allFactories = _doc.SelectNodes ("City/Factories/Factory");
		string[] factoryNames = new string[allFactories.Count];
		for (int i = 0; i < allFactories.Count; i++) {
			// Names come back in document order; a Factory without a name attribute throws here.
			factoryNames [i] = allFactories [i].Attributes ["name"].Value;
		}
		return factoryNames;
	}

	public static string GetStaticFactoryForCity ()
	{
		// The predicate compares the attribute text exactly, so only static="true" in lower case
		// counts.
		XmlNodeList allStaticFactories = _doc.SelectNodes ("City/Factories/Factory[@static='true']");
		if (allStaticFactories.Count > 1) {
			Debug.LogErrorFormat ("More than 2 static factory in city");
		}
		// Several matches only log, and the first in document order wins; with none, the list
		// indexer yields null and the attribute access throws.
		return allStaticFactories [0].Attributes ["name"].Value;
	}

	public static int GetGochaCountForFactory (string factoryName)
	{
		// The factory name is spliced into the XPath literal, so it must match the name attribute
		// exactly and contain no single quote; an unknown name gives 0.
		XmlNodeList gochaNodes = _doc.SelectNodes ("City/Factories/Factory[@name='" + factoryName + "']/Gochas/Gocha");
		return gochaNodes.Count;
	}

	public static BaseUpgrade.TargetType GetGochaTargetTypeWithIndex (string factoryName, int index)
	{
		// Each Gocha getter reruns this query. index counts that factory's Gocha elements in
		// document order and must be below GetGochaCountForFactory; otherwise the indexer yields
		// null and the next call throws.
		XmlNodeList gochaNodes = _doc.SelectNodes ("City/Factories/Factory[@name='" + factoryName + "']/Gochas/Gocha");
		// Gocha fields come from child element text, whereas Boost fields come from value
		// attributes.
		return GetTargeTypeValue (gochaNodes [index].SelectSingleNode ("./TargetType").InnerText);
	}

	public static string GetGochaTargetNameWithIndex (string factoryName, int index)
	{
		XmlNodeList gochaNodes = _doc.SelectNodes ("City/Factories/Factory[@name='" + factoryName + "']/Gochas/Gocha");
		return gochaNodes [index].SelectSingleNode ("./TargetName").InnerText;
	}

	public static string GetGochaPropertyWithIndex (string factoryName, int index)
	{
		XmlNodeList gochaNodes = _doc.SelectNodes ("City/Factories/Factory[@name='" + factoryName + "']/Gochas/Gocha");
		return gochaNodes [index].SelectSingleNode ("./EffectProperty").InnerText;
	}

	public static int GetGochaTriggerWithIndex (string factoryName, int index)
	{
		XmlNodeList gochaNodes = _doc.SelectNodes ("City/Factories/Factory[@name='" + factoryName + "']/Gochas/Gocha");
		return GetIntValue (gochaNodes [index].SelectSingleNode ("./TriggerLevel").InnerText);
	}

	public static int GetGochaMultiplierWithIndex (string factoryName, int index)
	{
		XmlNodeList gochaNodes = _doc.SelectNodes ("City/Factories/Factory[@name='" + factoryName + "']/Gochas/Gocha");
		return GetIntValue (gochaNodes [index].SelectSingleNode ("./EffectMultiplier").InnerText);
	}

	public static float GetFactoryBaseTimeWithName (string factoryName)
	{
		// Factory settings live in value attributes of child elements of the named Factory; a
		// missing factory or child makes SelectSingleNode return null, and the call throws.
		return GetFloatValue (_doc.SelectSingleNode ("City/Factories/Factory[@name='" + factoryName + "']/BaseTime").Attributes ["value"].Value);
	}

	public static float GetFactoryLevelupPriceCoefficientWithName (string factoryName)
	{
		return GetFloatValue (_doc.SelectSingleNode ("City/Factories/Factory[@name='" + factoryName + "']/LevelupCoefficient").Attributes ["value"].Value);
	}

	public static double GetFactoryBaseRevenueWithName (string factoryName)
	{
		return GetDoubleValue (_doc.SelectSingleNode ("City/Factories/Factory[@name='" + factoryName + "']/BaseRevenue").Attributes ["value"].Value);
	}

	internal static double GetFactoryManagerPrice (string factoryName)
	{
		return GetDoubleValue (_doc.SelectSingleNode ("City/Factories/Factory[@name='" + factoryName + "']/ManagerPrice").Attributes ["value"].Value);
	}

	public static double GetFactoryRequirementMoneyWithName (string factoryName)
	{
		// Money, population and shemsh are three attributes on one PurchaseRequirement element,
		// and each is fetched by its own query.
		return GetDoubleValue (_doc.SelectSingleNode ("City/Factories/Factory[@name='" + factoryName + "']/PurchaseRequirement").Attributes ["money"].Value);
	}

	public static double GetFactoryRequirementPopulationWithName (string factoryName)
	{
		return GetDoubleValue (_doc.SelectSingleNode ("City/Factories/Factory[@name='" + factoryName + "']/PurchaseRequirement").Attributes ["population"].Value);
	}

	public static int GetFactoryReqirementShemshWithName (string factoryName)
	{
		return GetIntValue (_doc.SelectSingleNode ("City/Factories/Factory[@name='" + factoryName + "']/PurchaseRequirement").Attributes ["shemsh"].Value);
	}

	public static int GetFactoryCategoryWithName (string factoryName)
	{
		return GetIntValue (_doc.SelectSingleNode ("City/Factories/Factory[@name='" + factoryName + "']/Category").Attributes ["value"].Value);
	}

	public static int GetUpgradesForCity ()
	{
		// Returns only how many Upgrade elements exist; GetUpgradesList runs the same XPath, so
		// this count bounds the index passed to the list-based getters.
		XmlNodeList cityUpgradeNodes = _doc.SelectNodes ("City/Upgrades/Upgrade");
		return cityUpgradeNodes.Count;
	}

	/// <summary>
	/// The upgrade getters take the list from GetUpgradesList, so one query can serve many lookups.
	/// They read child element text of the entry at index, which must be below the list's Count.
	/// </summary>
	public static string GetUpgradeTitleWithIndex (XmlNodeList list, int index)
	{
		return list [index].SelectSingleNode ("./Title").InnerText;
	}

	public static BaseUpgrade.TargetType GetUpgradeTargetTypeWithIndex (XmlNodeList list, int index)
	{
		return GetTargeTypeValue (list [index].SelectSingleNode ("./TargetType").InnerText);
	}

	public static string GetUpgradeTargetNameWithIndex (XmlNodeList list, int index)
	{
		return list [index].SelectSingleNode ("./TargetName").InnerText;
	}

	public static string GetUpgradePropertyWithIndex (XmlNodeList list, int index)
	{
		return list [index].SelectSingleNode ("./EffectProperty").InnerText;
	}

	public static double GetUpgradePriceWithIndex (XmlNodeList list, int index)
	{
		return GetDoubleValue (list [index].SelectSingleNode ("./Price").InnerText);
	}

	public static int GetUpgradeMultiplierWithIndex (XmlNodeList list, int index)
	{
		return GetIntValue (list [index].SelectSingleNode ("./EffectMultiplier").InnerText);
	}

	public static XmlNodeList GetUpgradesList ()
	{
		return _doc.SelectNodes ("City/Upgrades/Upgrade");
	}

	public static int GetGemGeneratorGenerateTime ()
	{
		// GemGenerator settings are value attributes of its child elements, except PrizeAmount,
		// which carries separate min and max attributes.
		return GetIntValue (_doc.SelectSingleNode ("City/GemGenerator/GenerateTime").Attributes ["value"].Value);
	}

	public static string GetGemGeneratorName ()
	{
		return _doc.SelectSingleNode ("City/GemGenerator/Name").Attributes ["value"].Value;
	}

	public static int GetGemGeneratorPrizeAmount_Min ()
	{
		return GetIntValue (_doc.SelectSingleNode ("City/GemGenerator/PrizeAmount").Attributes ["min"].Value);
	}

	public static int GetGemGeneratorPrizeAmount_Max ()
	{
		return GetIntValue (_doc.SelectSingleNode ("City/GemGenerator/PrizeAmount").Attributes ["max"].Value);
	}

	public static int GetGemGeneratorLimitNumOfClick ()
	{
		return GetIntValue (_doc.SelectSingleNode ("City/GemGenerator/LimitNumOfClick").Attributes ["value"].Value);
	}

	public static int GetBoostGemWithBoostType (BoostType boostType)
	{
		// Boost entries are keyed by the enum member name from ToString, so the type attribute
		// must spell it exactly, with the same case.
		return GetIntValue (_doc.SelectSingleNode ("City/Boosts/Boost[@type='" + boostType.ToString () + "']/Gem").Attributes ["value"].Value);
	}

	public static BaseUpgrade.TargetType GetBoostTargetTypeWithBoostType (BoostType boostType)
	{
		// Unlike the Gocha and upgrade entries, the target type here comes from a value attribute
		// and is parsed case-insensitively.
		return GetTargeTypeValue (_doc.SelectSingleNode ("City/Boosts/Boost[@type='" + boostType.ToString () + "']/TargetType").Attributes ["value"].Value);
	}

	public static string GetBoostTargetNameWithBoostType (BoostType boostType)
	{
		return _doc.SelectSingleNode ("City/Boosts/Boost[@type='" + boostType.ToString () + "']/TargetName").Attributes ["value"].Value;
	}

	public static string GetBoostEffectPropertyWithBoostType (BoostType boostType)
	{
		return _doc.SelectSingleNode ("City/Boosts/Boost[@type='" + boostType.ToString () + "']/EffectProperty").Attributes ["value"].Value;
	}

	public static int GetBoostEffectMultiplierWithBoostType (BoostType boostType)
	{
		return GetIntValue (_doc.SelectSingleNode ("City/Boosts/Boost[@type='" + boostType.ToString () + "']/EffectMultiplier").Attributes ["value"].Value);
	}

	public static bool GetBoostIsTemporaryWithBoostType (BoostType boostType)
	{
		// Goes through GetBooleanValue, so any text other than true or false makes the boost count
		// as not temporary.
		return GetBooleanValue (_doc.SelectSingleNode ("City/Boosts/Boost[@type='" + boostType.ToString () + "']/IsTemporary").Attributes ["value"].Value);
	}

	public static float GetBoostMaxTimeWithBoostType (BoostType boostType)
	{
		return GetFloatValue (_doc.SelectSingleNode ("City/Boosts/Boost[@type='" + boostType.ToString () + "']/MaxTime").Attributes ["value"].Value);
	}

	public static int GetBoostTimeWithBoostType (BoostType boostType)
	{
		return GetIntValue (_doc.SelectSingleNode ("City/Boosts/Boost[@type='" + boostType.ToString () + "']/Time").Attributes ["value"].Value);
	}

	public static int GetCountOfDaysJumper ()
	{
		XmlNodeList dayJumpers = _doc.SelectNodes ("City/DayJumpers/DayJumper");
		return dayJumpers.Count;
	}

	public static int GetDaysJumperGemCountByIndex (int index)
	{
		// Each DayJumper getter reruns the query, and index follows document order from 0 to
		// GetCountOfDaysJumper minus 1.
		XmlNodeList dayJumpers = _doc.SelectNodes ("City/DayJumpers/DayJumper");
		return GetIntValue (dayJumpers [index].SelectSingleNode ("./Gem").Attributes ["value"].Value);
	}

	public static int GetDaysJumperDayCountByIndex (int index)
	{
		XmlNodeList dayJumpers = _doc.SelectNodes ("City/DayJumpers/DayJumper");
		return GetIntValue (dayJumpers [index].SelectSingleNode ("./Day").Attributes ["value"].Value);
	}

	public static string GetDaysJumperTitleByIndex (int index)
	{
		XmlNodeList dayJumpers = _doc.SelectNodes ("City/DayJumpers/DayJumper");
		// The title comes from the DayJumper's own type attribute, not from a child element.
		return dayJumpers [index].Attributes ["type"].Value;
	}

	public static int GetShemshCountForReset ()
	{
		return GetIntValue (_doc.SelectSingleNode ("City/ShopItems/ResetCity/Shemsh").Attributes ["value"].Value);
	}

	public static int GetShemshCountForAvatarWithName (string name)
	{
		// Avatar prices and gift values sit on the Avatar or Gift element itself. It is selected
		// by its name attribute, which must not contain a single quote.
		return GetIntValue (_doc.SelectSingleNode ("City/ShopItems/Avatars/Avatar[@name='" + name + "']").Attributes ["price"].Value);
	}

	public static int GetGiftCountFor (string name)
	{
		return GetIntValue (_doc.SelectSingleNode ("City/ShopItems/Gifts/Gift[@name='" + name + "']").Attributes ["value"].Value);
	}

	public static int GetMaxSessionForAnArcade ()
	{
		return GetIntValue (_doc.SelectSingleNode ("City/Casino/MaxSessionCount").Attributes ["value"].Value);
	}

	public static double GetMaxTimeForAnArcade ()
	{
		// Casino values are value attributes of direct children of City/Casino.
		return GetDoubleValue (_doc.SelectSingleNode ("City/Casino/SessionsTime").Attributes ["value"].Value);
	}

	public static double GetSkipTimeGoldForAnArcade ()
	{
		return GetDoubleValue (_doc.SelectSingleNode ("City/Casino/SkipTimeGoldReq").Attributes ["value"].Value);
	}

	public static double GetJustAGameGoldForAnArcade ()
	{
		return GetDoubleValue (_doc.SelectSingleNode ("City/Casino/JustAGameGoldReq").Attributes ["value"].Value);
	}

	public static double GetWheelofFortunePrice ()
	{
		return GetDoubleValue (_doc.SelectSingleNode ("City/Casino/WheelofFortunePrice").Attributes ["value"].Value);
	}

	public static int GetCasinoTowerMinScore ()
	{
		// TowerGameMinReward and TowerGameMaxReward each hold two numbers: the score in value and
		// the chip count in chip.
		return GetIntValue (_doc.SelectSingleNode ("City/Casino/TowerGameMinReward").Attributes ["value"].Value);
	}

	public static int GetCasinoTowerMinChip ()
	{
		return GetIntValue (_doc.SelectSingleNode ("City/Casino/TowerGameMinReward").Attributes ["chip"].Value);
	}

	public static int GetCasinoTowerMaxScore ()
	{
		return GetIntValue (_doc.SelectSingleNode ("City/Casino/TowerGameMaxReward").Attributes ["value"].Value);
	}

	public static int GetCasinoTowerMaxChip ()
	{
		return GetIntValue (_doc.SelectSingleNode ("City/Casino/TowerGameMaxReward").Attributes ["chip"].Value);
	}
}
