/*
 * Holds one city slot's lock and load state and, when a factory name is set, loads the matching
 * factory object of the city with its current population. Only JsonProperty fields are serialized,
 * so Init must run after loading to restore the index and city reference; Init also reloads a
 * saved factory without marking it as bought.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

[JsonObject(MemberSerialization.OptIn)]
public class Slot {
    [JsonProperty]
    public SlotState slotState;
    [JsonProperty]
    public LockState lockState;

    [JsonProperty]
    public string factoryName;
    [JsonProperty]
    public int lockIndex;
    public int index;
    int gemRequirement;

    City _city;

    public enum LockState {
        Unlocked,
        Locked
    }

    public enum SlotState {
        Empty,
        Loaded
    }

    public Slot()
    {
    }

    public void Init(City city, int index) {
        this._city = city;
        this.index = index;
        if (!String.IsNullOrEmpty(factoryName))
        {
            LoadFactory(false);
        }
    }

    public int GetGemRequirement() {
        // Cost grows linearly with lockIndex: lockIndex 3 needs 15 gems.
        return lockIndex * 5;
    }

    public void UnlockedSlot() {
        lockState = LockState.Unlocked;
        ChatRoom.Chat(new ChatEventArgs() { chatType = ChatType.ShemshUsed, intValue = GetGemRequirement() });
    }

    public void SetFactory(string factoryName) {
        this.factoryName = factoryName;
        LoadFactory(true);
    }

    /// <summary>
    /// Depends on _city, so Init must have run before SetFactory is called.
    /// </summary>
    void LoadFactory(bool boughtFactory) {
        slotState = SlotState.Loaded;
        _city.GetFactoryObjectWithName(factoryName).LoadWithPopulation(_city.GetPopulation(), boughtFactory);
    }
}
