/*
 * Daily reward window. Open marks as current the last completed day that is followed by an
 * uncompleted one, or the final day if it is completed, and remembers its reward count. Clicking
 * that day, or closing the window, grants the Shemsh once through a chat message, Balabaran and an
 * analytics event, and saves the claim time to disk. On app pause, the saved time decides when the
 * next local reminder fires.
 */
using UnityEngine;
using UnityEngine.UI;
using GameAnalyticsSDK;

public class DailyRewardView : BaseWindow
{
    [SerializeField] private DailyRewardItem[] items;
    [SerializeField] private Button shopButton;
    [SerializeField] private Button blackPanelBtn;

    /// <summary>
    /// Count of the current day, set by Open and paid out by GiveShemsh.
    /// </summary>
    private int currentItemShemshCount;
    /// <summary>
    /// Guards GiveShemsh so that a click followed by Close pays only once per Open.
    /// </summary>
    private bool isShemshGiven;

    internal void Open (DailyRewardItemData[] itemsData)
    {
        base.Open ();

        isShemshGiven = false;
        shopButton.interactable = false;
        blackPanelBtn.interactable = false;

        for (int i = 0; i < itemsData.Length; i++)
        {
            bool isCurrent = false;

            // For example, done flags true,true,false,false make index 1 current, and
            // true,true,true,true make only the last one current.
            if (i + 1 < itemsData.Length)
            {
                isCurrent = itemsData [i].isDone == true && itemsData [i + 1].isDone == false ? true : false;
            }
            else
            {
                isCurrent = itemsData [i].isDone;
            }

            if (isCurrent)
            {
                currentItemShemshCount = itemsData [i].count;
            }

            // Assumes items has at least as many cells as itemsData.
            items [i].Init (itemsData [i].day, itemsData [i].count, itemsData [i].isDone, isCurrent, CurrentItemClicked);
        }

        SendOpenEvent ();
    }

    void OnApplicationPause (bool pause)
    {
        if (pause)
        {
            int delaySeconds = 0;
            double timeZoneoffset = 4.5 * 60 * 60;
            double oneDay = 24 * 60 * 60;
            double notificationHour = 21 * 60 * 60;
            // With no saved time the current time is used, so the first branch applies.
            double lastTime = double.Parse(DataAccessManager.LoadStringFromDisk ("DailyRewardTime", TimeManager.UnixTimeNow ().ToString ())) + timeZoneoffset;
            double timeNow = TimeManager.UnixTimeNow () + timeZoneoffset;
            // Start of the current shifted day, at a multiple of 86400 s.
            double todayStart = System.Math.Floor (timeNow/oneDay) * oneDay; 
            double tomorrowRewardTime = todayStart + oneDay;

            // If the reward was claimed during the current shifted day, the reminder is set for
            // 21:00 the next day; at 15:00 that is 30 hours ahead.
            if (lastTime > todayStart && lastTime < tomorrowRewardTime)
            {
                delaySeconds = (int)(tomorrowRewardTime + notificationHour - timeNow);
            }
            else if (timeNow < todayStart + notificationHour)
            {
                // If nothing was claimed today and it is before 21:00, the reminder is set for
                // 21:00 today; after that, it fires in one hour.
                delaySeconds = (int)(todayStart + notificationHour - timeNow);
            }
            else
            {
                delaySeconds = 3600;
            }

            LocalNotificationManager.ScheduleLocalNotification (LocalizationManager.instance.GetString ("Local_Notification_DailyReward"), delaySeconds);
        }
    }

    public override void Close ()
    {
        // Closing without clicking still grants the reward, with Vector3.zero as the Balabaran
        // source position.
        GiveShemsh (Vector3.zero);
        shopButton.interactable = true;
        base.Close ();
        ChatRoom.Chat (new ChatEventArgs (ChatType.UpdateChatProcessed));
    }

    private void CurrentItemClicked (Vector3 sourcePos)
    {
        GiveShemsh (sourcePos);

        // The dark background only becomes clickable after the claim, and it then closes the
        // window once.
        blackPanelBtn.interactable = true;

        blackPanelBtn.onClick.AddListener (() =>
        {
            blackPanelBtn.onClick.RemoveAllListeners ();
            Close ();
        });
    }

    private void UpdateShemsh ()
    {
        //set shemsh
        ChatEventArgs e = new ChatEventArgs ();
        e.chatType = ChatType.ShemshCrafted;
        e.intValue = 0;
        ChatRoom.Chat (e);
    }

    private void GiveShemsh (Vector3 sourcePos)
    {
        if (isShemshGiven)
        {
            return;
        }

        GameAnalytics.NewDesignEvent ("Daily rewarded", currentItemShemshCount);

        DataAccessManager.SaveStringToDisk (TimeManager.UnixTimeNow ().ToString (), "DailyRewardTime");
        isShemshGiven = true;
        ChatRoom.Chat (new ChatEventArgs { chatType = ChatType.ShemshCrafted, intValue = currentItemShemshCount });
        Balabaran.instance.BoroBala (Balabaran.Type.Shemsh, sourcePos, currentItemShemshCount);

        // Follows with a zero-amount ShemshCrafted message.
        UpdateShemsh ();
    }
}
