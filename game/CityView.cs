/*
 * Drives the city header from chat messages. It listens on ChatRoom for city load, money, offline
 * and Balabaran events, keeps a target money value, and eases the shown value toward it each frame
 * through MoneyView. Balabaran messages can freeze that easing until a completion message arrives.
 * Offline revenue messages are summed and, half a second after the first one, shown once in the
 * offline result window if the offline time is long enough. Loading a city also computes a
 * day/night flag from the clock and broadcasts it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class CityView : BaseView
{
    [SerializeField]
    private Text gemLabel;

    [SerializeField]
    private MoneyView _moneyLabel;

    [SerializeField]
    private float speed;

    [SerializeField]
    private GridLayoutGroup _floorsGridLayoutGroup;

    /// <summary>
    /// Value currently displayed; Update moves it toward targetMoney.
    /// </summary>
    private ObscuredDouble shownMoney;
    private ObscuredDouble targetMoney;
    private ObscuredDouble offlineTime;
    private City _City;
    private ObscuredDouble offlineMoney;
    /// <summary>
    /// Set when a money update lowers the target, and consumed by Update only while the label waits
    /// for Balabaran.
    /// </summary>
    private bool moneyDecreased;
    /// <summary>
    /// While true, the easing in Update stops, so the label holds its value until
    /// ChatType.BalabaranAchived clears the flag.
    /// </summary>
    private bool waitForBalabaran;
    private bool moneyNeedBalabaran;
    /// <summary>
    /// Update does nothing until LoadCity has set _City and this flag.
    /// </summary>
    private bool cityLoadedCompleted;

    /// <summary>
    /// Static, so other code can read the day flag written by CheckDayTime without a CityView
    /// reference.
    /// </summary>
    public static bool isDayTime;

    private void LoadCity (City loadedCity)
    {
        _City = loadedCity;

        UpdateMoneyLabel();
        UpdateCityNameLabel();
        UpdatePopulationLabel();
        CheckDayTime();

        cityLoadedCompleted = true;
    }

    private void UpdatePopulationLabel()
    {
    }

    private void UpdateCityNameLabel()
    {
    }

    /// <summary>
    /// Only the target changes here; the label catches up in Update. The old target is compared
    /// before it is overwritten, so a target of 500 and new money of 300 records a decrease.
    /// </summary>
    private void UpdateMoneyLabel()
    {
        double money = _City.GetMoney();

        if (targetMoney > money)
        {
            moneyDecreased = true;
        }

        targetMoney = money;
    }

    void Start ()
    {
        // Stretches each floor cell to the canvas width and keeps its configured height.
        _floorsGridLayoutGroup.cellSize = new Vector2 (((RectTransform)GUIManager.instance.uiCanvas.transform).sizeDelta.x, _floorsGridLayoutGroup.cellSize.y);
    }

    void Update ()
    {
        if (!cityLoadedCompleted)
        {
            return;
        }

        if (_moneyLabel == null)
            return;

        // A decrease while frozen is shown at once, so spending is reflected even while the easing
        // is paused.
        if (waitForBalabaran && moneyDecreased)
        {
            shownMoney = targetMoney;
            _moneyLabel.SetValue (shownMoney);

            moneyDecreased = false;

            return;
        }
        
        if (!waitForBalabaran)
        {
            // This is also true when the target is below the shown value, so decreases snap
            // instead of easing down.
            if (targetMoney - shownMoney < 0.5)
            {
                shownMoney = targetMoney;

                // After reaching the target, a pending Balabaran requirement freezes the label
                // again until the next BalabaranAchived.
                if (moneyNeedBalabaran)
                {
                    waitForBalabaran = true;
                }
            }
            else
            {
                // Each frame covers deltaTime*speed of the remaining gap. For example, shown 100,
                // target 200, speed 2 and deltaTime 0.02 give 104.
                shownMoney = (shownMoney + (targetMoney - shownMoney) * Time.deltaTime * speed);
            }

            _moneyLabel.SetValue (shownMoney);

        }

    }

    private void CheckDayTime()
    {
        double secondsPerDay = 24 * 60 * 60f;
        double timeZoneOffset = 4.5f * 60f * 60f;
        double timeNow = TimeManager.UnixTimeNow () + timeZoneOffset;
        double days = timeNow/secondsPerDay;
        // The fractional part of the day times 24, truncated. For example, a shifted time of day
        // of 50400 s gives 14, which counts as day.
        int intHours = (int)((days - Math.Floor(days)) * secondsPerDay/3600);

        // Day covers hours 7 through 18; from 19:00 until 06:59 is night.
        isDayTime = intHours < 19 && intHours > 6 ? true : false;

        //send chat day or night to listeners
        ChatRoom.Chat(new ChatEventArgs { chatType = ChatType.DayTime, boolValue = isDayTime });
    }

    private void OfflineTime (double offlineTime)
    {
        this.offlineTime = offlineTime;
    }

    private void OfflineRevenue (double value)
    {
        offlineMoney += value;

        // Revenue messages arriving inside the 0.5 s window are summed and shown in one window.
        if (!IsInvoking("WaitForOfflineMoney"))
        {
            Invoke("WaitForOfflineMoney", 0.5f);
        }
    }

    private void WaitForOfflineMoney ()
    {
        // Below 300 offline time, or with nothing earned, the sum is kept rather than cleared, so
        // it adds to later revenue.
        if (offlineTime < 300 || offlineMoney <= 0)
            return;

        GUIManager.instance._offlineActivityResultView.Open((double)offlineMoney, offlineTime, _City.GetCityType());

        offlineMoney = 0;
    }

    private void CheckBalabaran (bool needBalabaran)
    {
        moneyNeedBalabaran = needBalabaran;
        // Needing Balabaran pauses the easing right away; otherwise the pause is lifted.
        waitForBalabaran = moneyNeedBalabaran ? true : false;
    }

    public override void ReceivedChat (ChatEventArgs receivedArgs)
    {
        base.ReceivedChat (receivedArgs);

        if (receivedArgs.chatType == ChatType.CityLoaded)
        {
            LoadCity (receivedArgs.cityValue);
        }
        else if (receivedArgs.chatType == ChatType.MoneyChanged)
        {
            UpdateMoneyLabel ();
        }
        else if (receivedArgs.chatType == ChatType.OfflineRevenue)
        {
            OfflineRevenue (receivedArgs.doubleValue);
        }
        else if (receivedArgs.chatType == ChatType.OfflineTime)
        {
            OfflineTime (receivedArgs.doubleValue);
        }
        else if (receivedArgs.chatType == ChatType.MoneyNeedBalabaran)
        {
            CheckBalabaran (receivedArgs.boolValue);
        }
        else if (receivedArgs.chatType == ChatType.BalabaranAchived)
        {
            waitForBalabaran = false;
        }
    }

    public override void RegisterInChatRoom ()
    {
        base.RegisterInChatRoom ();

        ChatRoom.Register (this, ChatType.CityLoaded);
        ChatRoom.Register (this, ChatType.OfflineTime);
        ChatRoom.Register (this, ChatType.MoneyChanged);
        ChatRoom.Register (this, ChatType.OfflineRevenue);
        ChatRoom.Register (this, ChatType.BalabaranAchived);
        ChatRoom.Register (this, ChatType.MoneyNeedBalabaran);
    }

}
