/*
 * Represents a paid time skip that is set up with a day count, a gem cost and a title. Execute
 * checks the player's gem count through GameManager and sums what the current city's factories
 * with a manager would earn over the skipped seconds. Any failure goes to OnFail before anything
 * is broadcast. On success it sends the gem use, the revenue and the jump length through ChatRoom.
 * GetGeneratedMoney runs the same revenue sum without broadcasting.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using System;

public class DaysJump
{
    private string _title;
    private ObscuredInt _neededGem;
    private ObscuredInt _daysCount;
    int hoursInDay = 24;
    int secondsInHour = 3600;

    public DaysJump()
    {
    }

    public int neededGem
    {
        get
        {
            return _neededGem;
        }
    }

    public int daysCount
    {
        get
        {
            return _daysCount;
        }
    }

    public string title
    {
        get
        {
            return _title;
        }
    }

    public void SetInfo(int daysCount, int neededGem, string title)
    {
        _title = title;
        _daysCount = daysCount;
        _neededGem = neededGem;
    }

    /// <summary>
    /// Gems are checked before revenue, and a total of zero or less fails as NoManager before any
    /// gems are charged, so a failed jump never sends ShemshUsed.
    /// </summary>
    public void Execute(Action<DaysJumpErrorTypes> OnFail, Action<double> OnSuccess)
    {
        if (GameManager.instance.GetShemshCount() < _neededGem)
        {
            OnFail(DaysJumpErrorTypes.NotEnoughGem);
            return;
        }
        double addedMoney = CountAddedMoney();
        if (addedMoney <= 0)
        {
            OnFail(DaysJumpErrorTypes.NoManager);
            return;
        }

        if (_neededGem > 0)
        {
            TakeShemsh(_neededGem);
        }

        if (addedMoney > 0)
        {
            ChatRoom.Chat(new ChatEventArgs()
            {
                chatType = ChatType.RevenueGenerated,
                doubleValue = addedMoney
            });
        }

        TakeShemsh(0);

        OnSuccess(addedMoney);
        ChatRoom.Chat(new ChatEventArgs(ChatType.DaysJumpHappened)
        { doubleValue = TimeToJump() });
    }

    private void TakeShemsh(int count)
    {
        ChatRoom.Chat(new ChatEventArgs()
        {
            chatType = ChatType.ShemshUsed,
            intValue = count
        });
    }

    /// <summary>
    /// Seconds per day times the day count, worked out in int before it becomes a double; 2 days
    /// gives 3600 * 24 * 2 = 172800.
    /// </summary>
    private double TimeToJump()
    {
        return secondsInHour * hoursInDay * _daysCount;
    }

    private double CountAddedMoney()
    {
        double sum = 0;
        // Only factories whose GetFactoryManager check passes add revenue, so a city with none
        // sums to 0.
        Factory[] factories = GameManager.instance.GetCurrentCityAvailableFactories();
        foreach (var item in factories)
        {
            if (item.GetFactoryManager())
            {
                sum += item.TryToCalculateRevenueByTime(TimeToJump());
            }
        }
        return sum;
    }

    public double GetGeneratedMoney()
    {
        return CountAddedMoney();
    }
}
