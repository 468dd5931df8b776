using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns people and vehicles on free floors, keeping the live count near the population's density
/// range. Slots move between availableSlots and currentUsingSlots as behaviours start and end; the
/// BezanBesaz floor goes to specialSlots instead.
/// </summary>
public class DynamicLogic : BaseView
{
    #region Variable
    private const string giftSaveKey = "Gift_Key";

    [SerializeField] private int maxTimeToCheckGeneration = 3;
    [SerializeField] private int numberOfStartingActs = 1;
    [SerializeField] private Transform poolTransform;
    [SerializeField] private GameObject nodesParent;
    [SerializeField] private DynamicBehaviour[] behaviours;

    private int timer;
    private int numberOfCurrentDynamicObjects;
    private bool canGiveGift;
    private bool inFactoryMenu;
    private SlotView bezanBesazFloor;
    private SlotView lastAvailableFloor;
    private Transform[] nodes;
    private List<SlotView> specialSlots = new List<SlotView>(4);
    private List<SlotView> availableSlots = new List<SlotView>(8);
    private List<SlotView> currentUsingSlots = new List<SlotView>(8);
    private List<DynamicBehaviour> availableBehaviour = new List<DynamicBehaviour>(8);
    private List<DynamicBehaviour> currentUsingBehaviours = new List<DynamicBehaviour>(8);

    private GameManager gameManager;
    private DensityValues density;
    private DynamicObjectDensityInfo densityInfo;
    #endregion

    #region Life Cycle
    protected override void Awake()
    {
        base.Awake();

        // Get objects
        gameManager = GameManager.instance;
        // Node transforms are cached once, in child order, and passed to every behaviour.
        nodes = new Transform[nodesParent.transform.childCount];
        for (int i = 0; i < nodes.Length; i++)
            nodes[i] = nodesParent.transform.GetChild(i);

        // Get density info
        densityInfo = GetComponent<DynamicObjectDensityInfo>();
        if (densityInfo == null)
            Debug.LogError("Logic need density info");
    }

    private void Initialize()
    {
        // Load gift info
        canGiveGift = bool.Parse(string.IsNullOrEmpty(DataAccessManager.LoadStringFromDisk(giftSaveKey)) ? bool.FalseString : DataAccessManager.LoadStringFromDisk(giftSaveKey));

        // Calculate density info
        CalculateDensity(GameManager.instance.GetCurrentCityPopulation());

        // Find the available floor
        FindAvailableSlot();

        // Add behaviours
        AddAvailableBehaviour();

        // Sart starting behaviour
        StartStartingBehaviours();

        // If current city population is 0, no need to receive tick
        if (gameManager.GetCurrentCityPopulation() != 0)
            ChatRoom.Register(this, ChatType.OneSecTick);
    }
    #endregion

    #region Public Methods

    public override string GetName()
    {
        return "DynamicLogic";
    }

    public override void RegisterInChatRoom()
    {
        ChatRoom.Register(this, ChatType.SaveGame); // in case of offline boost
        ChatRoom.Register(this, ChatType.ResetCity); // only when player pressed reset button
        ChatRoom.Register(this, ChatType.FactoryLoaded); // we need to check if the last available floor taken
        ChatRoom.Register(this, ChatType.DynamicGiftThrow);
        ChatRoom.Register(this, ChatType.FactoryMenuOpened); // desable logic
        ChatRoom.Register(this, ChatType.FactoryMenuClosed);// enable logic
        ChatRoom.Register(this, ChatType.AllCitySlotsLoaded); // start logic
        ChatRoom.Register(this, ChatType.GetDailyRewardInfo);
        ChatRoom.Register(this, ChatType.ResetCityWithShemsh);
        ChatRoom.Register(this, ChatType.NeedStopDynamicLogic);
    }

    public override void ReceivedChat(ChatEventArgs receivedArgs)
    {
        if (receivedArgs.chatType == ChatType.ResetCity || receivedArgs.chatType == ChatType.ResetCityWithShemsh)
            OnResetCity(receivedArgs.boolValue);
        else if (receivedArgs.chatType == ChatType.OneSecTick)
            OnTick();
        else if (receivedArgs.chatType == ChatType.FactoryLoaded)
            OnFactoryLoaded();
        else if (receivedArgs.chatType == ChatType.ResetEffectFinished)
            OnResetEffectEnd();
        else if (receivedArgs.chatType == ChatType.AllCitySlotsLoaded)
            StartDynamicLogic();
        else if (receivedArgs.chatType == ChatType.SaveGame && receivedArgs.boolValue)
            StopDynamicLogic();
        else if (receivedArgs.chatType == ChatType.FactoryMenuOpened && receivedArgs.selectedMenu == default(FactorMenu))
            OnManagerMenuOpened();
        else if (receivedArgs.chatType == ChatType.FactoryMenuClosed && inFactoryMenu)
            OnManagerMenuClosed();
        else if (receivedArgs.chatType == ChatType.FactoryMenuOpened && receivedArgs.selectedMenu == FactorMenu.GochasList)
            OnManagerMenuOpened();
        else if (receivedArgs.chatType == ChatType.NeedStopDynamicLogic)
            StopDynamicLogic();
        else if (receivedArgs.chatType == ChatType.DynamicGiftThrow)
            CanGiveGift(false);
        else if (receivedArgs.chatType == ChatType.GetDailyRewardInfo)
            OnGetDailyReward(receivedArgs.stringValue[0]);
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Start the dynamic logic at the start of the game
    /// </summary>
    private void StartStartingBehaviours()
    {
        // If population is 0, no need to start any object
        if (density.min == 0)
            return;

        List<DynamicBehaviour> starters = new List<DynamicBehaviour>();

        // Find starter behaviours
        for (int i = 0; i < behaviours.Length; i++)
            if (behaviours[i].ShouldStartAtStart())
                starters.Add(behaviours[i]);

        // This caps the number of starting attempts at the number of starter behaviours available.
        int howmanyStarters = numberOfStartingActs > starters.Count ? starters.Count : numberOfStartingActs;

        // Start 1 starter behaviour 
        for (int i = 0; i < howmanyStarters; i++)
        {
            // Picking from starters, which shrinks only on success, lets a failed start be retried
            // by a later pass. There are still at most howmanyStarters attempts.
            DynamicBehaviour proper = starters[Random.Range(0, starters.Count)];
            if (StartABehaviour(proper))
            {
                numberOfCurrentDynamicObjects++;
                starters.Remove(proper);
            }
        }
    }

    /// <summary>
    /// Add avalable behaviors to one list
    /// </summary>
    private void AddAvailableBehaviour()
    {
        for (int i = 0; i < behaviours.Length; i++)
            if (!behaviours[i].ShouldStartAtStart())
                availableBehaviour.Add(behaviours[i]);
    }

    #region Behaviour
    /// <summary>
    /// All behaviours call this at their ends
    /// </summary>
    private void OnBehaviourEnd(DynamicObject dynamicObject, SlotView floorSlot, DynamicBehaviour behaviour)
    {
        // Decrease the number of current dynemic objects
        numberOfCurrentDynamicObjects--;

        // If floor is not special
        if (!specialSlots.Contains(floorSlot))
        {
            // Add floor back to available floors
            availableSlots.Add(floorSlot);
            // Remove floor from needed floors
            currentUsingSlots.Remove(floorSlot);
        }
        else
        {
            // Remove floor to specials
            specialSlots.Remove(floorSlot);
        }

        // Disable and pool dynamic object
        dynamicObject.RemoveFromAction(poolTransform);

        // Starter behaviours are never put back into the random pool. They run only from
        // StartStartingBehaviours.
        if (!behaviour.ShouldStartAtStart())
            // Set behaviours as available
            availableBehaviour.Add(behaviour);

        // Remove from current using behaviours
        currentUsingBehaviours.Remove(behaviour);
    }

    /// <summary>
    /// In case that player hit the master reset button
    /// we clear everything and wait for slot manager to curate everything
    /// and create new inforamation
    /// </summary>
    private void OnResetCity(bool isPlayerReset)
    {
        // A player reset waits for the reset effect before restarting, so AllCitySlotsLoaded is
        // swapped for ResetEffectFinished until then.
        StopDynamicLogic();
        if (isPlayerReset)
        {
            ChatRoom.UnRegister(this, ChatType.AllCitySlotsLoaded);
            ChatRoom.Register(this, ChatType.ResetEffectFinished);
        }
    }

    /// <summary>
    /// In case of disabling logic for a while we should clear all the lists
    /// </summary>
    private void ClearLists()
    {
        availableSlots.Clear();
        availableBehaviour.Clear();
        currentUsingSlots.Clear();
        currentUsingBehaviours.Clear();

        numberOfCurrentDynamicObjects = 0;
        bezanBesazFloor = null;
    }

    /// <summary>
    /// In case of reset effect end, star dynamic logic and register this class
    /// for AllCitySlotsLoaded again
    /// </summary>
    private void OnResetEffectEnd()
    {
        // Restart first, then restore the normal registrations. OnResetEffectEnd reverses the swap
        // done in OnResetCity.
        StartDynamicLogic();
        ChatRoom.Register(this, ChatType.AllCitySlotsLoaded);
        ChatRoom.UnRegister(this, ChatType.ResetEffectFinished);
    }

    private void CalculateDensity(double population)
    {
        // The population argument is not used; the value is re-read from GameManager.
        density = densityInfo.GetProperDensity(GameManager.instance.GetCurrentCityPopulation());
    }

    /// <summary>
    /// Check slot manager for available slots
    /// </summary>
    private void FindAvailableSlot()
    {
        // Get all slot views
        SlotView[] slots = SlotManager.instance.GetSlotViews();

        // Check which are not available
        for (int i = 0; i < slots.Length; i++)
        {
            // See if we already add this slot or it is in current using slots
            if (availableSlots.Contains(slots[i]))
                continue;
            if (currentUsingSlots.Contains(slots[i]))
                continue;

            if (slots[i].IsAvailable())
            {
                availableSlots.Add(slots[i]);
                lastAvailableFloor = slots[i];
            }
            else if (slots[i].IsBezanBesaz())
            {
                bezanBesazFloor = slots[i];
            }
        }
    }

    /// <summary>
    /// If we should star an object wire the info
    /// and start it
    /// </summary>
    private bool StartABehaviour(DynamicBehaviour selectedBehaviour)
    {
        DynamicObject selectedObject = null;
        List<DynamicObject> posibleObjects = selectedBehaviour.GetProperObjects();

        #region Find proper Dynamic
        if (posibleObjects.Count == 0)
            return false;

        // Only objects not already in action may be reused.
        List<DynamicObject> idel = new List<DynamicObject>(posibleObjects.Count);

        for (int i = 0; i < posibleObjects.Count; i++)
            if (!posibleObjects[i].inAction)
                idel.Add(posibleObjects[i]);

        if (idel.Count == 0)
            return false;

        selectedObject = idel[Random.Range(0, idel.Count)];
        #endregion

        #region Find proper floor
        SlotView properFloor = FindProperFloor(selectedBehaviour);
        if (properFloor == null)
            return false;
        #endregion

        // Wire the info
        selectedBehaviour.SetInfo(selectedObject, nodes, properFloor, OnBehaviourEnd);

        // The special floor is tracked only in specialSlots, never in available or in-use lists.
        // OnBehaviourEnd relies on this split.
        if (!specialSlots.Contains(properFloor))
        {
            availableSlots.Remove(properFloor);
            currentUsingSlots.Add(properFloor);
        }

        availableBehaviour.Remove(selectedBehaviour);
        currentUsingBehaviours.Add(selectedBehaviour);
        return true;
    }

    private SlotView FindProperFloor(DynamicBehaviour selectedBehaviour)
    {
        SlotView properFloor = null;
        switch (selectedBehaviour.GetFloorType())
        {
            case FloorType.general:
                if (availableSlots.Count > 0)
                    properFloor = availableSlots[Random.Range(0, availableSlots.Count)];
                break;
            case FloorType.BezanBesaz:
                properFloor = bezanBesazFloor;
                if (properFloor != null)
                    specialSlots.Add(properFloor);
                break;
            default:
                break;
        }

        return properFloor;
    }
    #endregion

    #region On factory loaded
    /// <summary>
    /// Called each time a factory is loaded
    /// </summary>
    private void OnFactoryLoaded()
    {
        // Find floors
        FindAvailableSlot();

        // Check if we should end a behaviour because of shortage
        for (int i = 0; i < currentUsingBehaviours.Count; i++)
        {
            // Only the most recently found free floor is checked. If a newly loaded factory took
            // it, that behaviour is ended, and its end callback returns the floor to
            // availableSlots.
            if (currentUsingBehaviours[i].IsOnThisFloor(lastAvailableFloor))
                currentUsingBehaviours[i].EndIt();
        }
    }
    #endregion
    #endregion

    #region Menu managing
    /// <summary>
    /// OnManagerMenuOpened
    /// </summary>
    private void OnManagerMenuOpened()
    {
        inFactoryMenu = true;
        StopDynamicLogic();
    }

    /// <summary>
    /// OnManagerMenuClosed
    /// </summary>
    private void OnManagerMenuClosed()
    {
        inFactoryMenu = false;
        StartDynamicLogic();
    }
    #endregion

    #region Time's up logic
    /// <summary>
    /// After 3 seconds we will check to see if we should generate a new object
    /// </summary>
    private void OnTick()
    {
        timer++;
        // With maxTimeToCheckGeneration 3, a spawn roll happens every third one-second tick.
        if (timer >= maxTimeToCheckGeneration)
        {
            timer = 0;

            // If we have already maximum number of dynamic objects dont show new one
            if (numberOfCurrentDynamicObjects >= density.max)
                return;
            bool start = false;
            // Below min, a spawn is always attempted, with no roll.
            if (numberOfCurrentDynamicObjects < density.min)
                start = true;
            else
            {
                // Check for percentage
                int probability = 100 - ((numberOfCurrentDynamicObjects + 1 - density.min) * (100 / (density.max + 1 - density.min)));
                if (Random.Range(0, 100) > probability)
                    return;

                start = true;
            }
            // If start signal is received, try to find proper slot
            if (start)
            {
                // Try to generate an object
                if (TryToGenerateDynamicObject())
                    numberOfCurrentDynamicObjects++;
            }
        }
    }

    /// <summary>
    /// Try to generate an object if no floor or behaviour found, do nothing
    /// </summary>
    private bool TryToGenerateDynamicObject()
    {
        // If we dont have any available slot
        if (availableSlots == null || availableSlots.Count == 0)
            return false;

        // If we dont have any available behaviour
        if (availableBehaviour == null || availableBehaviour.Count == 0)
            return false;

        // Chose a behaviour
        DynamicBehaviour proper = availableBehaviour[Random.Range(0, availableBehaviour.Count)];

        // We should get a behaviour that start at start
        if (proper.ShouldStartAtStart())
            return false;

        // Gift behaviours stay in the pool but are skipped until the gift flag is set again.
        if (proper.isGift && !canGiveGift)
            return false;

        return StartABehaviour(proper);
    }

    private void OnGetDailyReward(string dailyRewardInfo)
    {
        if (string.IsNullOrEmpty(dailyRewardInfo))
            return;

        CanGiveGift(true);
    }


    #endregion

    #region Gift
    private void CanGiveGift(bool value)
    {
        canGiveGift = value;
        DataAccessManager.SaveStringToDisk(canGiveGift.ToString(), giftSaveKey);
    } 
    #endregion

    #region Remove or activate dynamic logic
    private void StopDynamicLogic()
    {
        timer = 0;

        ChatRoom.UnRegister(this, ChatType.OneSecTick);

        // EndIt is assumed to call OnBehaviourEnd, which removes from currentUsingBehaviours.
        // Iterating over a copy keeps that removal from disturbing the loop.
        DynamicBehaviour[] runningBehaviours = new DynamicBehaviour[currentUsingBehaviours.Count];
        currentUsingBehaviours.CopyTo(runningBehaviours);

        for (int i = 0; i < runningBehaviours.Length; i++)
            runningBehaviours[i].EndIt();

        // This runs after ending behaviours, so any slots or behaviours they handed back are
        // wiped. Initialize rebuilds everything from scratch.
        ClearLists();
    }

    private void StartDynamicLogic()
    {
        Initialize();
    } 
    #endregion
}
