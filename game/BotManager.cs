/*
 * Runs an automated play-through of the current city. StartIt captures the city's factories, its
 * upgrades sorted by price and a queue of factories to buy. After that, each frame of Update
 * advances simulated seconds by posting tick events through ChatRoom. On each tick it tries, in
 * order, the cheapest eligible upgrade, the next queued factory, a factory level-up and a city
 * reset. Money and revenue-per-second samples are keyed by simulated second, and the peak money
 * and gem count are stored per simulated day. After fifteen days EndIt writes them to files, while
 * a reset clears the captured state and calls StartIt again.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;


public class BotManager : MonoBehaviour
{
    [SerializeField]
    private PlayingStyle playingStyle;
    /// <summary>
    /// Number of simulated one-second ticks per frame; the loop compares an int counter with this
    /// float, so 2.5 gives three ticks (0, 1, 2) and a value of 0 or less stops time advancing.
    /// </summary>
    [SerializeField]
    private float speedOfGame = 1;

    /// <summary>
    /// A purchase counts as near when money times this exceeds its price: money 900 against price
    /// 1000 gives 1080 and sets a wait flag, while money 800 gives 960 and does not.
    /// </summary>
    private readonly double multiplierForUpgradeCheck = 1.2;
    private readonly double timeOfDayInSeconds = 86400;
    /// <summary>
    /// Used only while population is zero: a reset then needs potential population above this
    /// value.
    /// </summary>
    private readonly double firstPopulationToReset = 50;

    private int numOfDays = 0;
    private int gems = 0;

    private double rps;
    private double time;
    private float startTime;

    private City currentCity;

    private Upgrade[] upgradeList;

    private bool inited = false;
    private bool endBefore = false;

    private double maxReachedMoney = 0;

    /// <summary>
    /// Both maps are keyed by simulated seconds, and only the first value stored for a given second
    /// is kept.
    /// </summary>
    private Dictionary<double, double> data_RPS = new Dictionary<double, double>();
    private Dictionary<double, double> data_Money = new Dictionary<double, double>();

    private List<double> moneyInDays = new List<double>();
    private List<int> gemsInDays = new List<int>();
    private List<Factory> newFactoryToBuy;

    private double previousPopulation = 0;

    private Upgrade currentBestUpgrade;
    private Factory[] availableFactories;
    private bool gameStarted = false;
    private Factory currentBestLevelUpFactory;
    /// <summary>
    /// Set when an upgrade or the next factory is nearly affordable; while either is set
    /// CheckForLevelUp spends nothing, and each flag is cleared only when its own purchase
    /// succeeds.
    /// </summary>
    private bool shouldWaitForUpgrade = false;
    private bool shouldWaitForNewFactory = false;
    private Factory[] factories;


    private void Start()
    {
        ChatRoom.Chat(new ChatEventArgs(ChatType.InitGame));
        startTime = Time.time;
        time = 0;
        maxReachedMoney = 0;
    }

    private void Update()
    {       
        if (gameStarted)
        {
            for (int i = 0; i < speedOfGame; i++)
            {
                ChatRoom.Chat(new ChatEventArgs()
                {
                    chatType = ChatType.OneSecTick,
                    floatValue = 1
                });
                ChatRoom.Chat(new ChatEventArgs()
                {
                    chatType = ChatType.GlobalTick,
                    floatValue = 1,
                });
                time += 1;

                // The peak survives city resets, because ResetCity does not clear it.
                if (currentCity.GetMoney() > maxReachedMoney)
                {
                    maxReachedMoney = currentCity.GetMoney();
                }

                // Upgrades and new factories get first claim on the money before level-ups, and
                // the reset check runs last against the state those purchases left.
                CheckForUpgrades();
                CheckForNewFactory();
                CheckForLevelUp();
                CheckForReset();

                // At time 86400 the quotient is 1, which exceeds numOfDays 0, so day one's peak
                // money and gem count are stored; the fifteenth day is recorded at time 1296000,
                // which ends the run.
                if (((int)(time / timeOfDayInSeconds)) > numOfDays)
                {
                    numOfDays++;
                    moneyInDays.Add(maxReachedMoney);
                    gemsInDays.Add(gems);
                }

                // EndIt guards itself, so the remaining ticks of this frame's loop do not write
                // the files again.
                if (numOfDays > 14)
                {
                    EndIt();
                }

                // At most one gem is gained per tick, when money passes the price of the next gem.
                if (currentCity.GetMoney() > FormulaManager.GemPrice(gems, 1))
                {
                    gems++;
                }
            }
        }


        if (Input.GetKeyDown(KeyCode.U))
        {
            // Buys the chosen upgrade without checking money, then searches for the next one.
            if(currentBestUpgrade != null)
            {
                UnityEngine.Debug.Log(currentBestUpgrade.GetTargetName() + "   " + currentBestUpgrade.GetPrice());
                currentBestUpgrade.BuyUpgrade();
                FindBestUpgrade();
            }
        }
        if (Input.GetKeyDown(KeyCode.F))
        {
            foreach (Factory item in availableFactories)
            {
                Debug.LogWarning(item.GetName() + " : " + item.GetFactoryLevelUpPrice(1));
            }
        }

        // Writes GemPrice(0, j) for j from 1 to 1199, one value per line, replacing the file's
        // contents.
        if (Input.GetKeyDown(KeyCode.L))
        {
            StreamWriter writer;

            writer = new StreamWriter(UnityEngine.Application.dataPath + "/Data-Files/GemCounts.txt");

            for (int j = 1; j < 1200; j++)
            {
                writer.WriteLine(FormulaManager.GemPrice(0,j));
            }
            writer.Close();

        }
    }

    /// <summary>
    /// With population 120 and potential 121 a reset happens; with population 0, potential must
    /// exceed 50. GameManager resets the city before ResetCity, so the StartIt call inside it
    /// fetches the fresh city.
    /// </summary>
    private void CheckForReset()
    {
        bool shouldReset = false;

        if (currentCity.GetPopulation() == 0)
        {

            if (currentCity.GetPotentialPopulation() > firstPopulationToReset)
            {
                shouldReset = true;
            }
        }
        else
        {
            if (currentCity.GetPotentialPopulation() > currentCity.GetPopulation())
            {
                shouldReset = true;
            }
        }

        if (shouldReset)
        {
            UnityEngine.Debug.LogWarning("ResetHappened: " + currentCity.GetPotentialPopulation());
            PrintTime();
            GameManager.instance.ResetCurrentCity();
            ResetCity();
        }
    }

    /// <summary>
    /// City state is captured only while inited is false, so a repeated call just re-buys managers.
    /// Every call buys a manager for each available factory and posts a RevenueGenerated event
    /// carrying that manager's price.
    /// </summary>
    public void StartIt()
    {
        if (!inited)
        {
            currentCity = GameManager.instance.GetCurrentCityOnlyForBotTest();
            factories = currentCity.GetFactoryList();
            availableFactories = currentCity.GetAvailableFactoryList();
            upgradeList = SortUpgradeList(currentCity.GetUpgradesList());
            newFactoryToBuy = new List<Factory>();
            SetNewFactoryToBuy();
            currentBestUpgrade = null;
            currentBestLevelUpFactory = null;
            CountRPS();
            inited = true;
        }
        
        gameStarted = true;

        foreach (Factory item in availableFactories)
        {
            item.BuyManager();
            MoneyEvent(item.GetManagerPrice());
        }
    }

    /// <summary>
    /// Writes one line per recorded day to MoneyInDay.txt and GemCounts.txt under the data path,
    /// then logs the timings; endBefore makes every later call do nothing.
    /// </summary>
    public void EndIt()
    {
        if (!endBefore)
        {
            gameStarted = false;
            endBefore = true;
            StreamWriter writer;

            writer = new StreamWriter(UnityEngine.Application.dataPath + "/Data-Files/MoneyInDay.txt");

            foreach (double item in moneyInDays)
            {
                writer.WriteLine(item);
            }
            writer.Close();

            writer = new StreamWriter(UnityEngine.Application.dataPath + "/Data-Files/GemCounts.txt");

            foreach (int item in gemsInDays)
            {
                writer.WriteLine(item);
            }
            writer.Close();

            PrintTime();

            UnityEngine.Debug.LogError("END");
        }
    }


    private void PrintTime()
    {
        UnityEngine.Debug.LogWarning("Max Money: " + maxReachedMoney);
        UnityEngine.Debug.LogWarning("Elapsed Time: " + time.ConvertToTimeFormat());
        UnityEngine.Debug.LogWarning("Time Of Execution: " + (Time.time - startTime).ConvertToTimeFormat());
    }


    /// <summary>
    /// Revenue per second is summed as revenue divided by revenue time, so a factory earning 100
    /// every 4 seconds adds 25; FindBestLevelUp divides by this total.
    /// </summary>
    private void CountRPS()
    {
        rps = 0;
        foreach (Factory item in availableFactories)
        {
            rps += item.GetFactoryRevenue() / item.GetFactoryRevenueTime();
        }

        if (!data_RPS.ContainsKey(time))
        {
            data_RPS.Add(time, rps);
        }
    }

    /// <summary>
    /// The current target is bought as soon as money covers it. Clearing the field afterwards makes
    /// the next tick pick the next cheapest eligible upgrade.
    /// </summary>
    private void CheckForUpgrades()
    {
        if (currentBestUpgrade == null)
        {
            FindBestUpgrade();
            if (currentBestUpgrade == null)
            {
                return;
            }
        }

        if (currentCity.GetMoney() >= currentBestUpgrade.GetPrice())
        {
            // Money is recorded one second before the purchase and again at it, so the stored
            // curve shows the spend as a step.
            AddMoneyToDic(time - 1, currentCity.GetMoney());
            currentBestUpgrade.BuyUpgrade();
            AddMoneyToDic(time, currentCity.GetMoney());
            Debug.Log("Upgrade is done. " + currentBestUpgrade.GetPrice());
            currentBestUpgrade = null;
            shouldWaitForUpgrade = false;
            CountRPS();
        }
        else
        {
            if (currentCity.GetMoney() * multiplierForUpgradeCheck > currentBestUpgrade.GetPrice())
            {
                shouldWaitForUpgrade = true;
            }
        } 
    }

    /// <summary>
    /// Only the head of the queue is considered, so factories are bought strictly in queue order.
    /// </summary>
    private void CheckForNewFactory()
    {
        if (newFactoryToBuy.Count == 0)
        {
            return;
        }
        if (currentCity.GetMoney() >= newFactoryToBuy[0].GetFactoryRequirementMoney())
        {
            AddMoneyToDic(time - 1, currentCity.GetMoney());
            newFactoryToBuy[0].LoadWithPopulation(currentCity.GetPopulation(),true);
            AddMoneyToDic(time, currentCity.GetMoney());
            Debug.LogWarning(newFactoryToBuy[0].GetName() + "    Time Of Execution: " + time.ConvertToTimeFormat());
            newFactoryToBuy[0].BuyManager();
            MoneyEvent(newFactoryToBuy[0].GetManagerPrice());
            // The list is refetched because the bought factory joins it. The upgrade search reruns
            // because upgrades targeting that factory are no longer skipped.
            availableFactories = currentCity.GetAvailableFactoryList();
            FindBestUpgrade();
            Debug.Log("NewFactory bought. " + newFactoryToBuy[0].GetName());
            newFactoryToBuy.Remove(newFactoryToBuy[0]);
            shouldWaitForNewFactory = false;
            CountRPS();
        }
        else
        {
            if (currentCity.GetMoney() * multiplierForUpgradeCheck > newFactoryToBuy[0].GetFactoryRequirementMoney())
            {
                shouldWaitForNewFactory = true;
            }
        }
    }

    /// <summary>
    /// LowerFactoryFirst levels the first affordable factory in list order and HigherFactoryFirst
    /// the last. Best levels only its cached target, waiting for enough money rather than choosing
    /// another.
    /// </summary>
    private void CheckForLevelUp()
    {
        if (shouldWaitForUpgrade || shouldWaitForNewFactory)
        {
            return;
        }

        bool done = false;
        Factory leveledUpFactory = null;

        if (playingStyle == PlayingStyle.LowerFactoryFirst)
        {
            foreach (Factory item in availableFactories)
            {
                if (currentCity.GetMoney() >= item.GetFactoryLevelUpPrice(1))
                {
                    AddMoneyToDic(time - 1 , currentCity.GetMoney());
                    item.LevelUpCommand(1);
                    AddMoneyToDic(time, currentCity.GetMoney());
                    done = true;
                    leveledUpFactory = item;
                    break;
                }
            }
        }

        else if (playingStyle == PlayingStyle.HigherFactoryFirst)
        {
            for (int i = availableFactories.Length - 1; i >= 0; i--)
            {
                if (currentCity.GetMoney() >= availableFactories[i].GetFactoryLevelUpPrice(1))
                {
                    AddMoneyToDic(time - 1, currentCity.GetMoney());
                    availableFactories[i].LevelUpCommand(1);
                    AddMoneyToDic(time, currentCity.GetMoney());
                    done = true;
                    leveledUpFactory = availableFactories[i];
                    break;
                }
            }
        }

        else if (playingStyle == PlayingStyle.Best)
        {
            if(currentBestLevelUpFactory == null)
            {
                FindBestLevelUp();
            }
            if(currentBestLevelUpFactory != null && currentCity.GetMoney() >= currentBestLevelUpFactory.GetFactoryLevelUpPrice(1))
            {
                AddMoneyToDic(time - 1, currentCity.GetMoney());
                currentBestLevelUpFactory.LevelUpCommand(1);
                AddMoneyToDic(time, currentCity.GetMoney());
                leveledUpFactory = currentBestLevelUpFactory;
                currentBestLevelUpFactory = null;
                done = true;
            }
        }

        if (done == true)
        {
            CountRPS();
            Debug.Log(("LevelUp Done: " + leveledUpFactory.GetName() + " New Level:  " + leveledUpFactory.GetFactoryLevel()));
        }

    }

    /// <summary>
    /// Walks factories in order and keeps at most one per category in eight slots. The slot index
    /// advances on a category change only if the current slot is filled, and a later qualifying
    /// factory of the same category overwrites an earlier one. Example: with categories 1, 1, 2 and
    /// both category-1 entries for sale and within the population limit, slot 0 ends holding the
    /// second one. If the category-2 factory is not for sale, slot 1 stays empty and is skipped
    /// when the queue is built.
    /// </summary>
    private void SetNewFactoryToBuy()
    {
        int counter = 0;
        int categoryID = 0;
        Factory[] factoryTobuy = new Factory[8];
        for (int i = 0; i < factoryTobuy.Length; i++)
        {
            factoryTobuy[i] = null;
        }


        for (int i = 0; i < factories.Length; i++)
        {
            if (categoryID != factories[i].GetFactoryCategory())
            {
                categoryID = factories[i].GetFactoryCategory();
                if (factoryTobuy[counter] != null)
                {
                    counter++;
                }
            }

            if (factories[i].GetFactoryState() == Factory.State.forSale)
            {
                if (factories[i].GetFactoryRequirementPopulation() <= currentCity.GetPopulation())
                {
                    factoryTobuy[counter] = factories[i];
                }
            }
        }

        for (int i = 0; i < factoryTobuy.Length; i++)
        {
            if (factoryTobuy[i] != null)
            {
                newFactoryToBuy.Add(factoryTobuy[i]);
            }
        }
    }

    /// <summary>
    /// Each factory scores price / rps, the seconds needed to save the price, plus price divided by
    /// the revenue gain of its next level. Price 100, rps 10 and gain 5 give 10 + 20 = 30. The
    /// lowest score wins and ties keep the earlier factory. If no score is below infinity, the
    /// cached target is left unchanged.
    /// </summary>
    private void FindBestLevelUp()
    {
        double levelUpPrice = 0;
        double profit = 0;
        double[] possibleTimes = new double[availableFactories.Length];

        for (int i = 0; i < availableFactories.Length; i++)
        {
            levelUpPrice = availableFactories[i].GetFactoryLevelUpPrice(1);
            profit = availableFactories[i].GetFactoryRevenueForNextLvl() - availableFactories[i].GetFactoryRevenue();
            possibleTimes[i] = levelUpPrice / rps + levelUpPrice / profit;
        }

        double bestTime = Mathf.Infinity;
        int factoryId = 0;
        bool hasAnyOption = false;

        for (int i = 0; i < possibleTimes.Length; i++)
        {
            if (possibleTimes[i] < bestTime)
            {
                bestTime = possibleTimes[i];
                factoryId = i;
                hasAnyOption = true;
            }
        }

        if (hasAnyOption)
        {
            currentBestLevelUpFactory = availableFactories[factoryId];
        }
    }

    /// <summary>
    /// Because the list is sorted by ascending price, the first unbought upgrade found is the
    /// cheapest one. Upgrades whose target factory is still for sale are skipped, and if none
    /// qualifies the field keeps its value.
    /// </summary>
    private void FindBestUpgrade()
    {
        for (int i = 0; i < upgradeList.Length; i++)
        {
            if (upgradeList[i].GetTargetType() == BaseUpgrade.TargetType.FACTORY)
            {
                if (currentCity.GetFactoryObjectWithName(upgradeList[i].GetTargetName()).GetFactoryState() == Factory.State.forSale)
                {
                    continue;
                }
            }

            if (!upgradeList[i].boughtYet)
            {
                currentBestUpgrade = upgradeList[i];
                return;
            }
        }
    }

    void MoneyEvent(double value)
    {
        ChatRoom.Chat(new ChatEventArgs()
        {
            chatType = ChatType.RevenueGenerated,
            doubleValue = value
        });
    }

    /// <summary>
    /// Exchange sort that reorders the given array in place by ascending price and returns that
    /// same array.
    /// </summary>
    private Upgrade[] SortUpgradeList (Upgrade[] upgrades)
    {
        Upgrade swap = new Upgrade();
        for (int i = 0; i < upgrades.Length - 1; i++)
        {
            for (int j = i + 1; j < upgrades.Length; j++)
            {
                if (upgrades[i].GetPrice() > upgrades[j].GetPrice())
                {
                    swap = upgrades[i];
                    upgrades[i] = upgrades[j];
                    upgrades[j] = swap;
                }
            }
        }
        return upgrades;
    }

    private void AddMoneyToDic(double time , double money)
    {
        if (!data_Money.ContainsKey(time))
        {
            data_Money.Add(time, money);
        }
    }

    /// <summary>
    /// Clearing inited makes StartIt refetch the city, rebuild the factory queue and re-sort the
    /// upgrades. Time, day count, gems and collected samples carry over.
    /// </summary>
    private void ResetCity ()
    {
        factories = null;
        upgradeList = null;
        currentBestLevelUpFactory = null;
        currentBestUpgrade = null;
        currentCity = null;
        gameStarted = false;
        inited = false;
        StartIt();
    }


    /// <summary>
    /// Selects how CheckForLevelUp picks which factory to level.
    /// </summary>
    enum PlayingStyle
    {
        Best,
        LowerFactoryFirst,
        HigherFactoryFirst
    }
}
