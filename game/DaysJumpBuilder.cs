/// <summary>
/// Builds one DaysJump for each entry BalanceDataManager counts, in index order, filling each with
/// the day count, gem cost and title read at that same index.
/// </summary>
public class DaysJumpBuilder
{
    public DaysJumpBuilder()
    {
    }

    public static DaysJump[] BuilAll()
    {
        int count = BalanceDataManager.GetCountOfDaysJumper();
        DaysJump[] arrDaysJump = new DaysJump[count];
        for (int i = 0; i < count; i++)
        {
            DaysJump daysJump = new DaysJump();
            daysJump.SetInfo(BalanceDataManager.GetDaysJumperDayCountByIndex(i), BalanceDataManager.GetDaysJumperGemCountByIndex(i), BalanceDataManager.GetDaysJumperTitleByIndex(i));
            arrDaysJump[i] = daysJump;
        }
        return arrDaysJump;
    }
}
