/*
 * Counts down to a casino-chip prize. OneSecTick ticks lower the remaining time by one, and each
 * click cuts 5 seconds, up to a click limit. At zero the prize is flagged and the ticks are
 * unregistered until CollectPrize pays out, restarts the countdown and registers again. Each
 * serialized plain field has a Secure twin used at runtime: SetInfo copies the saved values into
 * the twins, and the StartSaving chat copies them back before saving.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Only the four plain fields marked JsonProperty are saved; every twin and every setting comes
/// from SetInfo.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class GemGenerator : IParticipant
{
    [JsonProperty]
    int _clickCount;
    ObscuredInt _clickCountSecure;
    [JsonProperty]
    int _remainingTime;
    ObscuredInt _remainingTimeSecure;
    [JsonProperty]
    bool _needToCollect;
    ObscuredBool _needToCollectSecure;
    [JsonProperty]
    int _prizeAmount;
    ObscuredInt _prizeAmountSecure;

    string _name;
    ObscuredInt _timeToGenerate;
    ObscuredInt _amountOfDecreaseByClicked = 5;
    ObscuredInt _limitNumOfClick;
    ObscuredInt _prizeAmount_Min;
    ObscuredInt _prizeAmount_Max;

    public int timeToGenerate => _timeToGenerate;
    public int remainingTime => _remainingTimeSecure;
    public int prizeAmount => _prizeAmountSecure;

    public GemGenerator()
    {

    }

    /// <summary>
    /// The saved values are copied into the twins first, because the fresh-start check below reads
    /// the twins.
    /// </summary>
    public void SetInfo(string name, int timeToGenerate, int prizeAmount_Min, int prizeAmount_Max, int limitNumOfClick)
    {
        _clickCountSecure = _clickCount;
        _prizeAmountSecure = _prizeAmount;
        _remainingTimeSecure = _remainingTime;
        _needToCollectSecure = _needToCollect;

        _name = name;
        _timeToGenerate = timeToGenerate;
        _prizeAmount_Min = prizeAmount_Min;
        _prizeAmount_Max = prizeAmount_Max;
        _limitNumOfClick = limitNumOfClick;

        RegisterInChatRoom();

        // A fresh generator (no time, no clicks, no prize waiting) starts the full countdown; a
        // timer that clicks ran out gives its prize at the next tick.
        if (_remainingTimeSecure <= 0 && !_needToCollectSecure && _clickCountSecure == 0)
        {
            _remainingTimeSecure = timeToGenerate;
        }

        // A new prize is drawn on every load, replacing the saved amount even when a prize is
        // waiting.
        _prizeAmountSecure = GetPrizeAmount();

        ChatRoom.Chat(new ChatEventArgs(ChatType.GemGeneratorLoaded));
    }

    /// <summary>
    /// The counter rises on every click, but once it passes the limit the click does nothing more;
    /// with a limit of 3, the fourth click returns. The time can go below zero, and the next tick
    /// clamps it to 0 and generates the prize.
    /// </summary>
    public void OnClicked(Vector3 sourcePos)
    {
        _clickCountSecure++;
        if (_clickCountSecure > _limitNumOfClick)
        {
            return;
        }

        _remainingTimeSecure = _remainingTimeSecure - _amountOfDecreaseByClicked;
        Balabaran.instance.GenerateInfo(Balabaran.Type.Time, sourcePos, _amountOfDecreaseByClicked * -1);
        OnTimeChanged();
        SoundManager.instance.PlaySoundEffect(SoundEffectType.ShemshGeneratorClick);
    }

    /// <summary>
    /// Unregistering at zero means the prize is generated only once, until CollectPrize registers
    /// again.
    /// </summary>
    private void Tick()
    {
        _remainingTimeSecure--;

        if (_remainingTimeSecure <= 0)
        {
            _remainingTimeSecure = 0;
            OnTimeChanged();
            GeneratePrize();
            ChatRoom.UnRegister(this, ChatType.OneSecTick);
        }
        else
        {
            OnTimeChanged();
        }
    }

    internal void CollectPrize(Vector3 sourcePos)
    {
        _clickCountSecure = 0;
        _remainingTimeSecure = _timeToGenerate;
        _needToCollectSecure = false;

        ChatRoom.Chat(new ChatEventArgs() { chatType = ChatType.CasinoChipGenerated, intValue = _prizeAmountSecure });
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Shemsh Generator Reward Collected");
        Balabaran.instance.BoroBala(Balabaran.Type.casino, sourcePos, _prizeAmountSecure);

        OnTimeChanged();
        ChatRoom.Register(this, ChatType.OneSecTick);
    }

    private void OnTimeChanged()
    {
        ChatRoom.Chat(new ChatEventArgs() { intValue = _remainingTimeSecure, chatType = ChatType.GemGeneratorTimeChanged });
    }

    private void GeneratePrize()
    {
        _needToCollectSecure = true;

        ChatRoom.Chat(new ChatEventArgs() { intValue = _prizeAmountSecure, chatType = ChatType.GemGeneratorGeneratePrize });
    }

    private int GetPrizeAmount()
    {
        // With int arguments, Random.Range excludes the maximum, so the prize runs from min to max
        // − 1.
        return UnityEngine.Random.Range(_prizeAmount_Min, _prizeAmount_Max);
    }

    /// <summary>
    /// Fractions are cut off: 100 remaining with 30.9 offline gives 70. Reaching 0 here does not
    /// generate the prize; the next tick does.
    /// </summary>
    private void CountOfflineTime(double offlineTime)
    {
        if (offlineTime < _remainingTimeSecure)
        {
            _remainingTimeSecure = _remainingTimeSecure - (int)offlineTime;
        }
        else
        {
            _remainingTimeSecure = 0;
        }

    }

    private void BeforeSaveGame()
    {

        _clickCount = _clickCountSecure;
        _prizeAmount = _prizeAmountSecure;
        _remainingTime = _remainingTimeSecure;
        _needToCollect = _needToCollectSecure;
    }

    /// <summary>
    /// Writes nothing itself; a disk save only leaves all channels, and the values were copied for
    /// saving in BeforeSaveGame.
    /// </summary>
    private void SaveGame(bool saveInDisk)
    {
        if (saveInDisk)//this save has been called to save the object in disk not only in the memory
        {
            ChatRoom.UnRegisterFromAllChannels(this);
        }
    }

    private void Reset()
    {
        ChatRoom.UnRegisterFromAllChannels(this);
    }

    public string GetName()
    {
        return _name;
    }

    public void RegisterInChatRoom()
    {
        ChatRoom.Register(this, ChatType.SaveGame);
        ChatRoom.Register(this, ChatType.ResetCity);
        ChatRoom.Register(this, ChatType.OneSecTick);
        ChatRoom.Register(this, ChatType.StartSaving);
        ChatRoom.Register(this, ChatType.OfflineTime);

    }

    public void ReceivedChat(ChatEventArgs receivedArgs)
    {
        // A separate if, so ticks are handled apart from the else-chain below.
        if (receivedArgs.chatType == ChatType.OneSecTick)
        {
            Tick();
        }

        if (receivedArgs.chatType == ChatType.ResetCity)
        {
            Reset();
        }
        else if (receivedArgs.chatType == ChatType.OfflineTime)
        {
            CountOfflineTime(receivedArgs.doubleValue);
        }
        else if (receivedArgs.chatType == ChatType.SaveGame)
        {
            SaveGame(receivedArgs.boolValue);
        }
        else if (receivedArgs.chatType == ChatType.StartSaving)
        {
            BeforeSaveGame();
        }
    }
}
