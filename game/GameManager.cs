using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Soomla.Store;
using UnityEngine;
using Object = UnityEngine.Object;

// ReSharper disable once CheckNamespace
public class GameManager : MonoBehaviour, IParticipant
{
    public string appVersion;

    [SerializeField]
    private string _ServerAddress;

    [SerializeField]
    private string _ApplicationID;

    [SerializeField]
    private string _DotNetKey;

    public string dotNetKey
    {
        get { return _DotNetKey; }
    }

    public string serverAddress
    {
        get { return _ServerAddress; }
    }

    public string applicationID
    {
        get { return _ApplicationID; }
    }

    public BuildMode _buildMode;
    public TargetMarket _targetMarket;
    public LocalizationManager.Languages defualtLanguage;
    private Cache _cache;
    public com.adjust.sdk.Adjust adjustObject;
    private PlayerData _player;
    private CityType[] _cityTypesList;

    public enum BuildMode
    {
        Debug,
        Release
    }

    public enum TargetMarket
    {
        CafeBazaar,
        AppStore,
        GooglePlay,
        Myket,
        Developer,
    }

    public class Cache
    {
        public Dictionary<double, string> caches;
    }

    public class CacheLegacy
    {
        public List<double> caches;
    }

    #region SingletonObject

    private static GameManager _gameManager;

    public static GameManager instance
    {
        get
        {
            if (_gameManager == null)
            {
                _gameManager = FindObjectOfType<GameManager>();
            }
            return _gameManager;
        }
    }

    #endregion

    public bool cinemaPlaying { get; internal set; }

    private void Awake()
    {
        RegisterInChatRoom();
        CodeStage.AntiCheat.Detectors.SpeedHackDetector.StartDetection(delegate { Application.Quit(); });
    }

    internal int gemCount = -1;

    internal const int minTimeToShowOfflineActivity = 5*60;
    internal const int maxTimeForMultipleOfflineRevenue = 10*60*60;

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (TutorialManager.instance.IsInTutorialMode())
                return;

            GUIManager.instance.BackButtonPressed();
        }
#if UNITY_EDITOR
        if (Input.GetKeyDown(KeyCode.Keypad8))
        {
            GoToAnotherCity(CityType.Heaven);
        }
        else if (Input.GetKeyDown(KeyCode.Keypad9))
        {
            GoToAnotherCity(CityType.Iran);
        }
#endif
    }

    private void InitGame()
    {
        LocalizationManager.instance.Initilization(delegate
        {
            CacheWhatNeedsToBeCached();
            TextAsset[] serializedFiles = SerializeDataObject.instance.GetBalanceSerializedFiles();
            string[] dataString = new string[serializedFiles.Length];
            for (int i = 0; i < serializedFiles.Length; i++)
            {
                SerializableObject so = Utilities.DeserializeFromString<SerializableObject>(serializedFiles[i].text);
                dataString[i] = so.dataString;
            }
            BalanceDataManager.Initialize(dataString, serializedFiles);
            _player = LoadGeneralData();
            GoToCity(_player.currentCity);
        });
    }

    public CityType[] GetCityTypesList()
    {
        if (_cityTypesList == null)
        {
            _cityTypesList = new CityType[3];
            _cityTypesList[0] = _targetMarket == TargetMarket.CafeBazaar ? CityType.Iran : CityType.Heaven;
            _cityTypesList[1] = _targetMarket == TargetMarket.CafeBazaar ? CityType.Heaven : CityType.Iran;
            _cityTypesList[2] = CityType.Hell;
        }
        return _cityTypesList;
    }

    internal void ResetCurrentCityWithShemsh()
    {
        _player.ResetCurrentCityWithShemsh();
    }

    public void ResetCurrentCity()
    {
        _player.ResetCurrentCity();
    }

    public void ResetCurrentCityWithData(Dictionary<string, string> data)
    {
        _player.ResetCurrentCity(data: data);
    }

    private PlayerData LoadGeneralData()
    {
        return PlayerDataBuilder.Instantiate();
    }

    public Factory GetCurrentCityFactoryObject(string factoryName)
    {
        return _player.cities[_player.currentCity].GetFactoryObjectWithName(factoryName);
    }

    public Factory[] GetCurrentCityAvailableFactories()
    {
        return _player.cities[_player.currentCity].GetAvailableFactoryList();
    }

    public bool HasPlayerThisFactory(string factoryName)
    {
        return _player.cities[_player.currentCity].HasPlayerThisFactory(factoryName);
    }

    public Factory GetCurrentCityUnlockedFactoryByCategoryIndex(int index)
    {
        return _player.cities[_player.currentCity].GetUnlockedFactoryByCategoryIndex(index);
    }

    public bool IsFactoryBoughtBefore(string factoryName)
    {
        return _player.IsFactoryBoughtBefore(factoryName);
    }

    public bool IsFactoryBoughtWithShemshRecently(string factoryName)
    {
        return _player.IsFactoryBoughtWithShemshRecently(factoryName);
    }

    public double GetCurrentCityMoney()
    {
        return _player.cities[_player.currentCity].GetMoney();
    }

    public int GetCurrentCityPopulationEffect()
    {
        return _player.cities[_player.currentCity].GetPopulationEffect();
    }

    public double GetCurrentCityPotentialPopulation()
    {
        return _player.cities[_player.currentCity].GetPotentialPopulation();
    }

    public Gocha GetCurrentCityNextGochaForFactory(string fName)
    {
        return _player.cities[_player.currentCity].GetNextGochaForFactoryWithName(fName);
    }

    public Gocha GetCurrentCityPreviousGochaForFactory(string fName)
    {
        return _player.cities[_player.currentCity].GetPreviousGochaForFactoryWithName(fName);
    }

    public double GetCurrentCityPopulation()
    {
        return _player.cities[_player.currentCity].GetPopulation();
    }

    public bool GetCurrentExtraSlotLoaded()
    {
        return _player.cities[_player.currentCity].IsExtraSlotLoaded();
    }

    public int GetShemshCount()
    {
        return _player.shemshCount;
    }

    public void SetShemshCount(int count)
    {
        _player.shemshCount = count;
    }

    public void GivePlayerGemForFree(int amount)
    {
        if (!SoomlaStore.Initialized)
        {
            new CustomEventHandler();
            SoomlaStore.Initialize(new CustomIStoreAsset());
        }
        CustomIStoreAsset.GEM.Give(amount);
    }

    public void ConsumeGem(int amount)
    {
        CustomIStoreAsset.GEM.Take(amount);
    }


    public int GetChipCount()
    {
        return _player.realChipCount;
    }

    private void CasinoChipGenerated(int count)
    {
        _player.realChipCount += count;
    }

    private void CasinoChipUsed(int count)
    {
        _player.realChipCount -= count;
    }

    public Upgrade[] GetCurrentCityUpgrades()
    {
        return _player.cities[_player.currentCity].GetUpgradesList();
    }

    internal bool IsCurrentCityLoaded()
    {
        return _player.cities[_player.currentCity].IsCityLoaded();
    }

    public void GoToCity(CityType city)
    {
        _player.LoadCity(city);
    }

    public void GoToAnotherCity(CityType city)
    {
        _player.LoadAnotherCity(city);
    }

    #region Only for BotTest

    public City GetCurrentCityOnlyForBotTest()
    {
        return _player.cities[_player.currentCity];
    }

    #endregion

    public CityType GetCurrentCityType()
    {
        return _player.cities[_player.currentCity].GetCityType();
    }

    public GemGenerator GetCurrentCityGemGenerator()
    {
        return _player.cities[_player.currentCity].GetGemGenerator();
    }

    public void InitPushNotification()
    {
        if (_targetMarket == TargetMarket.CafeBazaar)
        {
            OneSignal.Init("YOUR_ONESIGNAL_APP_ID_CAFEBAZAAR", "YOUR_GOOGLE_PROJECT_NUMBER", HandleNotification, true);
        }
        else if (_targetMarket == TargetMarket.AppStore)
        {
            OneSignal.Init("YOUR_ONESIGNAL_APP_ID_APPSTORE", null, HandleNotification, false);
        }
        else if (_targetMarket == TargetMarket.GooglePlay)
        {
            OneSignal.Init("YOUR_ONESIGNAL_APP_ID_GOOGLEPLAY", "YOUR_GOOGLE_PROJECT_NUMBER", HandleNotification, true);
        }
        OneSignal.SendTag("Market", _targetMarket.ToString());
        OneSignal.SendTag("AppVersion", appVersion);
        OneSignal.SendTag("Build Mode", _buildMode.ToString());
        OneSignal.EnableInAppAlertNotification(true);
        OneSignal.GetIdsAvailable(IdsRecieved);
    }

    void IdsRecieved(string userID, string pushToken)
    {
        ParseHelper.SetPushInfo(userID, pushToken);
    }

    private static void HandleNotification(string message, Dictionary<string, object> additionalData, bool isActive)
    {
    }

    public string GetName()
    {
        return gameObject.name;
    }

    public void RegisterInChatRoom()
    {
        ChatRoom.Register(this, ChatType.InitGame);
        ChatRoom.Register(this, ChatType.BoughtGem);
        ChatRoom.Register(this, ChatType.DataSynced);
        ChatRoom.Register(this, ChatType.CasinoChipUsed);
        ChatRoom.Register(this, ChatType.CasinoChipGenerated);
    }

    public void ReceivedChat(ChatEventArgs receivedArgs)
    {
        if (receivedArgs.chatType == ChatType.InitGame)
        {
            InitGame();
        }
        else if (receivedArgs.chatType == ChatType.CasinoChipUsed)
        {
            CasinoChipUsed(receivedArgs.intValue);
        }
        else if (receivedArgs.chatType == ChatType.CasinoChipGenerated)
        {
            CasinoChipGenerated(receivedArgs.intValue);
        }
        else if (receivedArgs.chatType == ChatType.BoughtGem)
        {
            gemCount = receivedArgs.intValue;
        }
        else if (receivedArgs.chatType == ChatType.DataSynced)
        {
            ChatRoom.UnRegister(this, ChatType.DataSynced);
            UserManager.instance.GetValueFromPlayer("gem", out gemCount);
        }
    }

    #region Cache

    private void CacheWhatNeedsToBeCached()
    {
        const string cacheFileName = "CacheList";

        if (_cache == null)
        {
            try
            {
                _cache = DataAccessManager.Deserialize<Cache>(cacheFileName);
            }
            catch (Exception)
            {
                var cacheLegacy = DataAccessManager.Deserialize<CacheLegacy>(cacheFileName);
                if (cacheLegacy != null)
                {
                    _cache = new Cache();
                    _cache.caches = new Dictionary<double, string>();
                    foreach (var timestamp in cacheLegacy.caches)
                    {
                        _cache.caches.Add(timestamp, "1.8.415");
                    }
                }
            }
            if (_cache == null)
            {
                _cache = new Cache();
            }
        }
        if (_cache.caches == null)
        {
            _cache.caches = new Dictionary<double, string>();
        }
        _cache.caches.Add(TimeManager.UnixTimeNow(), appVersion);
        DataAccessManager.Serialize(_cache, cacheFileName, true);
    }

    public Dictionary<double, string> GetCachedCache()
    {
        if (_cache == null)
            return null;

        return _cache.caches;
    }

    public void RemoveCache()
    {
        _cache.caches.Clear();
        _cache.caches = null;
        CacheWhatNeedsToBeCached();
    }
    #endregion
}
