/*
 * Models one factory that talks to the rest of the game only through ChatRoom messages. It runs
 * timed work cycles, and each finished cycle pays its revenue as a RevenueGenerated money chat.
 * The state moves from forSale to idle in LoadWithPopulation, then to working in WorkConfig, and
 * back to idle in WorkFinished; with a manager, each finish starts the next cycle at once. SetInfo
 * fills the balance values from its arguments and restarts saved boosts, and LoadWithPopulation
 * then registers for chats. Upgrades, gochas and boosts change the speed and revenue multipliers
 * by field name: they multiply when applied and divide when a boost ends.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using System;
using CodeStage.AntiCheat.ObscuredTypes;


/// <summary>
/// With OptIn, only the members marked JsonProperty are serialized, so realLevel, the multipliers
/// and all balance values are not saved and must come from SetInfo.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class Factory : IParticipant
{
    [JsonProperty]
    private State state;
    [JsonProperty]
    private int level = 1;
    [JsonProperty]
    List<Boost> boosts;

    [JsonProperty]
    private bool hasManager;
    /// <summary>
    /// Working counts this value down tick by tick, and SPEED upgrades applied while the city is
    /// loaded scale it by the inverse multiplier.
    /// </summary>
    [JsonProperty]
    private double workTimeRemaining = 0f;//remaining time to the next time that the revenue is going to be added
    int categoryIndex;

    /// <summary>
    /// Set by the CityLoaded chat and only used to decide whether a gocha plays its sound.
    /// </summary>
    bool isCityLoaded = false;
    bool moneyNeedBalabaran = false;

    string factoryName;
    ObscuredInt realLevel;
    ObscuredFloat baseTime;
    /// <summary>
    /// Both multipliers start at 1 and are changed by name through Utilities.ChangeObjectProperty,
    /// so renaming either field breaks the strings in UpdatePropertyOfType.
    /// </summary>
    ObscuredInt timeMultiplier = 1;
    ObscuredFloat levelupCoefficient;
    ObscuredDouble population;
    ObscuredDouble baseRevenue;
    ObscuredDouble revenueMultiplier = 1;
    ObscuredDouble _managerPrice;

    CityType cityType;
    /// <summary>
    /// Set in WorkConfig to the tick channel the factory listens on; ReceivedChat sends chats of
    /// this type to Working, and WorkFinished unregisters from it.
    /// </summary>
    ChatType timeIntervalChatType;

    ObscuredDouble purchaseRequirementMoney;
    ObscuredDouble purchaseRequirementPopulation;

    /// <summary>
    /// These are recomputed on every read, so a multiplier change takes effect on the next tick or
    /// payout; revenueCountForNextLvl uses the same formula with realLevel + 1 to preview the next
    /// level.
    /// </summary>
    ObscuredFloat revenueTime => FormulaManager.FactoryTime(baseTime, timeMultiplier);
    ObscuredDouble managerPrice => _managerPrice;
    ObscuredDouble revenueCount => FormulaManager.FactoryRevenue(baseRevenue, population, realLevel, revenueMultiplier);
    ObscuredDouble revenueCountForNextLvl => FormulaManager.FactoryRevenue(baseRevenue, population, realLevel + 1, revenueMultiplier);



    public Factory()
    {
        boosts = new List<Boost>();
    }

    /// <summary>
    /// Price of raising the level by amount from the current realLevel, with
    /// purchaseRequirementMoney as the base cost.
    /// </summary>
    private double LevelUpPrice(int amount)
    {
        return FormulaManager.FactoryLevelUpCost(purchaseRequirementMoney, levelupCoefficient, realLevel, amount);
    }


    public void SetInfo(CityType cityType, string factoryName, float baseTime, float levelupCoefficient, int categoryIndex, double baseRevenue, double managerPrice, double purchaseRequirementMoney, double purchaseRequirementPopulation)
    {
        this.baseTime = baseTime;
        this.cityType = cityType;
        this.factoryName = factoryName;
        this.baseRevenue = baseRevenue;
        this._managerPrice = managerPrice;
        this.categoryIndex = categoryIndex;
        this.levelupCoefficient = levelupCoefficient;
        this.purchaseRequirementMoney = purchaseRequirementMoney;
        this.purchaseRequirementPopulation = purchaseRequirementPopulation;
        // The saved level becomes the live level before boosts restart. The multipliers are not
        // saved and begin at 1, so LoadBoosts must multiply each saved boost's effect back in.
        this.realLevel = level;
        LoadBoosts();
    }

    private void LoadBoosts()
    {
        if (boosts.Count == 0) { return; }
        for (int i = 0; i < boosts.Count; i++)
        {
            StartBoost(boosts[i]);
        }
    }


    public int GetFactoryLevel()
    {
        return realLevel;
    }

    public State GetFactoryState()
    {
        return state;
    }

    public int GetFactoryCategory()
    {
        return categoryIndex;
    }

    public bool GetFactoryManager()
    {
        return hasManager;
    }

    public double GetManagerPrice()
    {
        return managerPrice;
    }

    public double GetFactoryRevenue()
    {
        return revenueCount;
    }

    public double GetFactoryRevenueForNextLvl()
    {
        return revenueCountForNextLvl;
    }

    public float GetFactoryRevenueTime()
    {
        return revenueTime;
    }

    public CityType GetFactoryCityType()
    {
        return cityType;
    }

    public string GetFactoryManagerName()
    {
        // For example, a factory named A in city type B gives "B_A_Manager".
        return cityType.ToString() + "_" + GetName() + "_Manager";
    }

    public double GetFactoryLevelUpPrice(int amount = 1)
    {
        return LevelUpPrice(amount);
    }
    public double GetFactoryWorkRemainingTime()
    {
        return workTimeRemaining;
    }

    public double GetFactoryRequirementMoney()
    {
        return purchaseRequirementMoney;
    }

    public double GetFactoryRequirementPopulation()
    {
        return purchaseRequirementPopulation;
    }

    public void LevelUpCommand(int amount = 1)
    {
        TryTolevelUp(amount, false);
    }

    public bool GetToWork()
    {
        return WorkStarted();
    }

    public void BuyManager()
    {
        TryToBuyManager();
    }

    /// <summary>
    /// A factory just bought for money (the population allows it, or it was bought with Shemsh
    /// before and is rebuilt) sends a money chat of minus the purchase requirement.
    /// </summary>
    public void LoadWithPopulation(double population, bool justBought)
    {
        if (justBought && (population >= purchaseRequirementPopulation || GameManager.instance.IsFactoryBoughtBefore(factoryName)))
        {
            SendMoneyChat(-purchaseRequirementMoney);
        }

        // Stored after any purchase charge; revenueCount reads it, and the ResetCityWithShemsh
        // chat refreshes it later.
        this.population = population;
        RegisterInChatRoom();
        // Always starts idle, even if the saved state was working; an unfinished cycle resumes
        // through BackToWork when the OfflineTime chat arrives.
        state = State.idle;
        ChatRoom.Chat(new ChatEventArgs()
        {
            chatType = ChatType.FactoryLoaded,
            intValue = realLevel,
            stringValue = new string[] { factoryName }
        });
    }

    /// <summary>
    /// Pays whole cycles only and returns paidCycles × the current revenueCount. Example: remaining
    /// 3, revenueTime 10, with a manager, time 25. The unfinished cycle pays 1 and leaves 22, then
    /// 2 full cycles leave 2, so 3 cycles are paid and the new remaining time is 8.
    /// </summary>
    private double CalculateRevenueByTime(double time)
    {
        int paidCycles = 0;
        // The period ends before the current cycle does, so the cycle is only shortened and
        // nothing is paid.
        if (time < workTimeRemaining)
        {
            workTimeRemaining -= time;
        }
        else
        {
            // A positive remaining time means a cycle was under way; without a manager, only that
            // cycle is paid and any time after it earns nothing.
            if (workTimeRemaining > 0f)
            {
                time -= workTimeRemaining;
                workTimeRemaining = 0f;
                paidCycles++;
            }

            if (hasManager)
            {
                int fullCycles = (int)(time / revenueTime);
                time -= fullCycles * revenueTime;
                paidCycles += fullCycles;
                workTimeRemaining = (float)revenueTime - time;
            }
        }

        return paidCycles * (double)this.revenueCount;
    }

    /// <summary>
    /// Splits the period at each boost expiry, so every slice is priced with the revenueCount in
    /// force at that moment. Example: boosts with 5 and 20 seconds left and time 30 give slices of
    /// 5, then 15, then the remaining 10.
    /// </summary>
    public double TryToCalculateRevenueByTime(double time)
    {
        double revenue = 0f;

        List<Boost> boostsToRemove = new List<Boost>();

        //Update factory's boosts
        for (int i = 0; i < boosts.Count; i++)
        {
            // Strictly greater than, so a boost ending exactly at the end of the period goes into
            // the expiring list and is aged to zero below.
            if (boosts[i].remainingTime > time)
            {
                boosts[i].PassedTime(time);
            }
            else
            {
                boostsToRemove.Add(boosts[i]);
            }
        }

        // Ascending order makes each slice end at the next expiry.
        boostsToRemove.Sort(delegate (Boost x, Boost y)
        {
            return x.remainingTime.CompareTo(y.remainingTime);
        });

        for (int i = 0; i < boostsToRemove.Count; i++)
        {
            double sliceTime = 0f;
            if (boostsToRemove[i].remainingTime < time)
            {
                sliceTime = boostsToRemove[i].remainingTime;
            }
            else
            {
                sliceTime = time;
            }

            revenue += CalculateRevenueByTime(sliceTime);

            // Ages the current boost and every later one by the slice; boosts earlier in the list
            // have already run out.
            for (int j = i; j < boostsToRemove.Count; j++)
            {
                boostsToRemove[j].PassedTime(sliceTime);
            }
            time -= sliceTime;

            if (time < 0)
            {
                Debug.Log("Time become negative in counting offline time in factory's boosts : " + time);
            }


        }


        // Time left after the last expiry is paid once more.
        if (time > 0)
        {
            revenue += CalculateRevenueByTime(time);
        }

        UpdateBoostTimer();
        return revenue;
    }

    /// <summary>
    /// Charges managerPrice, then tries to start a cycle; if one is already running, WorkStarted
    /// returns false and WorkFinished will chain the next cycle.
    /// </summary>
    private void TryToBuyManager()
    {
        if (hasManager == true)
        {
            return;
        }
        SendMoneyChat(-managerPrice);
        hasManager = true;
        WorkStarted();
        ChatRoom.Chat(new ChatEventArgs()
        {
            chatType = ChatType.ManagerHired,
            stringValue = new string[] { factoryName }
        });
    }

    /// <summary>
    /// Rewards skip the money check, the charge and the sound. A player level-up with too little
    /// money returns silently. Both price calls happen before realLevel changes, so they give the
    /// same value.
    /// </summary>
    private void TryTolevelUp(int amount, bool asReward)
    {
        if (!asReward)
        {
            if (GameManager.instance.GetCurrentCityMoney() < LevelUpPrice(amount))
            {
                return;
            }
            SendMoneyChat(-LevelUpPrice(amount));
            SoundManager.instance.PlaySoundEffect(SoundEffectType.LevelUpX1);
        }

        realLevel += amount;
        ChatRoom.Chat(new ChatEventArgs()
        {
            chatType = ChatType.FactoryLevelUp,
            stringValue = new string[] { factoryName },
            intValue = realLevel
        });
    }

    /// <summary>
    /// Starts a cycle only from idle, so a factory that is for sale or already working is left
    /// unchanged and false is returned.
    /// </summary>
    private bool WorkStarted()
    {
        if (state != State.idle)
        {
            return false;
        }

        WorkConfig((float)revenueTime);
        return true;
    }

    /// <summary>
    /// Resumes a cycle cut short by the offline period; a factory with no time left stays idle.
    /// </summary>
    private void BackToWork()
    {
        if (workTimeRemaining <= 0)
        {
            return;
        }
        WorkConfig(workTimeRemaining);
    }

    private void WorkConfig(double timeRemaining)
    {
        // Cycles under 10 use GlobalTick, and longer ones use OneSecTick; for example, a
        // revenueTime of 4 takes GlobalTick.
        if (revenueTime < 10f)
        {
            timeIntervalChatType = ChatType.GlobalTick;
        }
        else
        {
            timeIntervalChatType = ChatType.OneSecTick;
        }

        ChatRoom.Register(this, timeIntervalChatType);
        state = State.working;
        workTimeRemaining = timeRemaining;
        ChatRoom.Chat(new ChatEventArgs()
        {
            chatType = ChatType.FactoryStartWorking,
            stringValue = new string[] { factoryName },
            doubleValue = workTimeRemaining
        });
    }

    /// <summary>
    /// Any overshoot is dropped: a tick that takes the remaining time to -0.5 ends the cycle, and
    /// the next cycle starts at a full revenueTime.
    /// </summary>
    private void Working(float timeInterval)
    {
        if (state != State.working)
        {
            return;
        }
        workTimeRemaining -= timeInterval;
        if (workTimeRemaining > 0)
        {
            return;
        }
        WorkFinished();
    }

    /// <summary>
    /// Pays first, then leaves the tick channel before going idle, so that WorkStarted under a
    /// manager can register again cleanly.
    /// </summary>
    private void WorkFinished()
    {
        SendMoneyChat(revenueCount);
        ChatRoom.UnRegister(this, timeIntervalChatType);
        state = State.idle;
        if (hasManager == true)
        {
            WorkStarted();
        }
    }

    private void SendMoneyChat(double value)
    {
        ChatRoom.Chat(new ChatEventArgs() { chatType = ChatType.RevenueGenerated, doubleValue = value });
    }

    /// <summary>
    /// Applies only gochas aimed at a FACTORY with this factory's name; others are ignored.
    /// </summary>
    private void EarnedGocha(Gocha _gocha)
    {
        if ((_gocha.GetTargetType() != BaseUpgrade.TargetType.FACTORY) || (!_gocha.GetTargetName().Equals(factoryName)))
        {
            return;
        }

        UpdatePropertyOfType(_gocha, Utilities.OperatorType.MULTIPLY);
        if (isCityLoaded)
        {
            SoundManager.instance.PlaySoundEffect(SoundEffectType.GochaHappened);
        }

    }

    /// <summary>
    /// Reports the total as OfflineRevenue rather than as a RevenueGenerated chat, then resumes any
    /// unfinished cycle.
    /// </summary>
    private void CalculateOfflineRevenue(double offlineTime)
    {
        double revenue = TryToCalculateRevenueByTime(offlineTime);
        ChatRoom.Chat(new ChatEventArgs() { chatType = ChatType.OfflineRevenue, doubleValue = revenue });


        BackToWork();
    }

    private void Upgrade(BaseUpgrade upgrade)
    {
        UpdatePropertyOfType(upgrade, Utilities.OperatorType.MULTIPLY);
    }


    /// <summary>
    /// Keeps at most one boost per type: a boost of the same type is merged through UpdateBoost
    /// without applying its multiplier again. A new type is copied through BoostBuilder, started,
    /// which applies its multiplier, and added.
    /// </summary>
    private void AddBoost(Boost incomingBoost)
    {
        foreach (Boost boost in boosts)
        {
            if (boost.GetBoostType() == incomingBoost.GetBoostType())
            {
                boost.UpdateBoost(incomingBoost);
                UpdateBoostTimer();
                return;
            }
        }

        Boost newBoost = BoostBuilder.Instantiate(incomingBoost);
        StartBoost(newBoost);
        boosts.Add(newBoost);
        OnBoostChanged(newBoost);
        UpdateBoostTimer();
    }
    /// <summary>
    /// Sums the remaining seconds, each cut to an int, leaving out CinemaBoost; for example, 12.7
    /// and 30.2 give 42. A total of 0 announces that boosts have finished.
    /// </summary>
    private void UpdateBoostTimer()
    {
        int totalBoostRemainingTime = 0;
        for (int i = 0; i < boosts.Count; i++)
        {
            if (boosts[i].remainingTime > 0 && boosts[i].GetBoostType() != BoostType.CinemaBoost)
            {
                totalBoostRemainingTime += (int)boosts[i].remainingTime;
            }
        }

        if (totalBoostRemainingTime <= 0)
        {

            ChatRoom.Chat(new ChatEventArgs(ChatType.BoostInFactoryFinished)
            {
                stringValue = new string[] { factoryName }
            });
        }
        else
        {

            ChatRoom.Chat(new ChatEventArgs(ChatType.BoostLoadedInFactory)
            {
                intValue = totalBoostRemainingTime,
                stringValue = new string[] { factoryName }
            });
        }
    }


    /// <summary>
    /// OnBoostFinish is handed over as the finish callback, so the multiplier applied here is
    /// divided out again when the boost ends.
    /// </summary>
    private void StartBoost(Boost boost)
    {
        boost.Start(OnBoostFinish);
        UpdatePropertyOfType(boost, Utilities.OperatorType.MULTIPLY);
        UpdateBoostTimer();
    }

    public bool HasBoostOffer()
    {
        foreach (Boost boost in boosts)
        {
            if (boost.GetBoostType() == BoostType.Offers)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Dividing by the same multiplier undoes its earlier multiplication.
    /// </summary>
    private void OnBoostFinish(Boost finishedBoost)
    {
        UpdatePropertyOfType(finishedBoost, Utilities.OperatorType.DIVIDE);

        boosts.Remove(finishedBoost);
        OnBoostChanged(finishedBoost);
    }

    /// <summary>
    /// Only the SPEED and REVENUE effects pick a multiplier field; any other effect keeps the
    /// initial fieldName.
    /// </summary>
    private void UpdatePropertyOfType(BaseUpgrade upgrade, Utilities.OperatorType operatorType)
    {
        string fieldName = "rabish";
        switch (upgrade.GetTargetEffect())
        {
            case BaseUpgrade.TargetEffect.SPEED:
                fieldName = "timeMultiplier";
                break;
            case BaseUpgrade.TargetEffect.REVENUE:
                fieldName = "revenueMultiplier";
                break;
        }

        Utilities.ChangeObjectProperty(this, fieldName, upgrade.GetMultiplier(), operatorType);

        // While the city is loaded, a speed change also rescales the running cycle. For example,
        // multiplying with a multiplier of 2 turns a remaining 8 into 4, and dividing with it
        // later turns 4 back into 8.
        if (upgrade.GetTargetEffect() == BaseUpgrade.TargetEffect.SPEED && GameManager.instance.IsCurrentCityLoaded())
        {
            Utilities.ChangeObjectProperty(this, nameof(workTimeRemaining), 1f / upgrade.GetMultiplier(), operatorType);
            ChatRoom.Chat(new ChatEventArgs(ChatType.FactoryTimeChanged));
        }
    }

    private void OnBoostChanged(Boost boost)
    {
        ChatRoom.Chat(new ChatEventArgs() { chatType = ChatType.BoostListChanged, boostValue = boost });
    }

    /// <summary>
    /// Returns the factory to sale at level 1 with no manager. Only temporary boosts are ended and
    /// removed; permanent boosts stay, along with their multipliers.
    /// </summary>
    private void ResetFactory()
    {
        realLevel = 1;
        state = State.forSale;
        hasManager = false;
        workTimeRemaining = 0f;
        foreach (Boost boost in boosts)
        {
            if (boost.isTemporary)
            {
                boost.End();
            }
        }
        boosts.RemoveAll(delegate (Boost boost) { return boost.isTemporary; });
    }

    /// <summary>
    /// A disk save first leaves every channel, while a memory-only save keeps listening. The key
    /// has the form cityType_Factory_name_Data.
    /// </summary>
    private void SaveObject(bool saveInDisk)
    {
        if (saveInDisk)//this save has been called to save the object in disk not only in the memory
        {
            ChatRoom.UnRegisterFromAllChannels(this);
        }

        level = realLevel;
        DataAccessManager.Serialize(this, cityType + "_Factory_" + factoryName + "_Data", saveInDisk);
    }

    public enum State
    {
        forSale,
        idle,
        working,
    };


    public string GetName()
    {
        return factoryName;
    }

    public void RegisterInChatRoom()
    {

        // The tick channel is not listed here, because WorkConfig registers it for each cycle.
        ChatRoom.Register(this, ChatType.gocha);
        ChatRoom.Register(this, ChatType.SaveGame);
        ChatRoom.Register(this, ChatType.ResetCity);
        ChatRoom.Register(this, ChatType.OfflineTime);
        ChatRoom.Register(this, ChatType.BoostHappened);
        ChatRoom.Register(this, ChatType.StartToLoadCity);
        ChatRoom.Register(this, ChatType.GetBranchReward);
        ChatRoom.Register(this, ChatType.ResetCityWithShemsh);

        ChatRoom.Register(this, ChatType.AllFactoriesUpgraded);
        ChatRoom.Register(this, ChatType.SingleFactoryUpgraded);
        ChatRoom.Register(this, ChatType.CityLoaded);
    }

    /// <summary>
    /// The first matching branch wins, so SaveGame is checked before the tick channel. The name
    /// checks read stringValue[0], so those chats need a non-empty array.
    /// </summary>
    public void ReceivedChat(ChatEventArgs receivedArgs)
    {
        if (receivedArgs.chatType == ChatType.SaveGame)
        {
            SaveObject(receivedArgs.boolValue);
        }
        else if (receivedArgs.chatType == timeIntervalChatType)
        {
            Working(receivedArgs.floatValue);
        }
        else if (receivedArgs.chatType == ChatType.StartToLoadCity)
        {
            // Loading a city forces a disk save of this factory first.
            SaveObject(true);
        }
        else if (receivedArgs.chatType == ChatType.ResetCity)
        {
            ResetFactory();
        }
        else if (receivedArgs.chatType == ChatType.OfflineTime)
        {
            CalculateOfflineRevenue(receivedArgs.doubleValue);
        }
        else if (receivedArgs.chatType == ChatType.AllFactoriesUpgraded)
        {
            this.Upgrade(receivedArgs.upgradeValue);
        }
        else if (receivedArgs.chatType == ChatType.gocha)
        {
            EarnedGocha(receivedArgs.gochaValue);
        }
        else if (receivedArgs.chatType == ChatType.SingleFactoryUpgraded
            && receivedArgs.stringValue[0].Equals(factoryName))
        {
            this.Upgrade(receivedArgs.upgradeValue);
        }
        else if (receivedArgs.chatType == ChatType.BoostHappened
            && (receivedArgs.boostValue.GetTargetName().Equals(factoryName)
            || receivedArgs.boostValue.isForAll))
        {
            AddBoost(receivedArgs.boostValue);
        }

        else if (receivedArgs.chatType == ChatType.ResetCityWithShemsh)
        {
            population = GameManager.instance.GetCurrentCityPopulation();
            ChatRoom.Chat(new ChatEventArgs(ChatType.FactoryDataChanged));
        }
        else if (receivedArgs.chatType == ChatType.CityLoaded)
        {
            isCityLoaded = true;
        }
        else if (receivedArgs.chatType == ChatType.GetBranchReward
            && receivedArgs.stringValue[0].Equals(factoryName))
        {
            TryTolevelUp(receivedArgs.intValue, true);
        }
    }

}
