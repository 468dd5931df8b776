using System;
using System.Net.NetworkInformation;
using UnityEngine;

/// <summary>
/// Answers whether the device is online from this machine's network interfaces, polls them every
/// checkInterval seconds of game time and raises OnInternetConnectionChanged when the answer
/// changes. The first poll runs at the first Update, after every Start has subscribed, and always
/// raises the event, so UserManager starts its silent login from it.
/// </summary>
public class InternetConnectionChecker : MonoBehaviour
{
    private static InternetConnectionChecker _internetConnectionChecker;

    public static InternetConnectionChecker instance
    {
        get
        {
            if (_internetConnectionChecker == null)
            {
                _internetConnectionChecker = FindObjectOfType<InternetConnectionChecker>();
            }
            return _internetConnectionChecker;
        }
    }

    [SerializeField]
    private float checkInterval = 5f;

    public event Action<bool> OnInternetConnectionChanged;

    public bool isConnected { get; private set; }

    private bool reported;
    private bool lastReported;
    private float nextCheckTime;

    void Update()
    {
        if (reported && Time.time < nextCheckTime)
        {
            return;
        }
        nextCheckTime = Time.time + checkInterval;
        Refresh();
    }

    /// <summary>
    /// Answers at once with a fresh look at the interfaces. Before the first poll has reported, a
    /// change is left for that poll to raise, since subscribers may not be listening yet.
    /// </summary>
    public void CkeckInternetConnection(Action<bool> onResult)
    {
        if (reported)
        {
            Refresh();
        }
        else
        {
            isConnected = IsNetworkUp();
        }
        if (onResult != null)
        {
            onResult(isConnected);
        }
    }

    private void Refresh()
    {
        isConnected = IsNetworkUp();
        if (!reported || isConnected != lastReported)
        {
            reported = true;
            lastReported = isConnected;
            if (OnInternetConnectionChanged != null)
            {
                OnInternetConnectionChanged(isConnected);
            }
        }
    }

    /// <summary>
    /// Any interface that is up counts, the loopback one included (it may report Unknown rather
    /// than Up): the game's server runs on this machine, so a machine with no outside network
    /// still reaches it. NetworkInterface.GetIsNetworkAvailable alone leaves loopback out.
    /// </summary>
    private static bool IsNetworkUp()
    {
        if (NetworkInterface.GetIsNetworkAvailable())
        {
            return true;
        }
        foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
        {
            if (networkInterface.OperationalStatus == OperationalStatus.Up ||
                (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback &&
                 networkInterface.OperationalStatus != OperationalStatus.Down))
            {
                return true;
            }
        }
        return false;
    }
}
