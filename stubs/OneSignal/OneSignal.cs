// Stand-in for the OneSignal Unity SDK (global class OneSignal): a push service, so each call is
// recorded and printed through UnityEngine.Engine.Log. GetIdsAvailable answers at once with this
// device's OneSignal player id and push token, both derived from SystemInfo.deviceUniqueIdentifier
// (stable per device).
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class OneSignal
{
    public delegate void NotificationReceived(string message, Dictionary<string, object> additionalData, bool isActive);
    public delegate void IdsAvailable(string playerID, string pushToken);

    public static void Init(string appId, string googleProjectNumber, NotificationReceived inNotificationDelegate, bool autoRegister)
    {
        Engine.Log("OneSignal Init appId \"" + appId + "\" googleProjectNumber \"" + googleProjectNumber + "\" autoRegister " + autoRegister);
    }

    public static void SendTag(string tagName, string tagValue)
    {
        Engine.Log("OneSignal SendTag \"" + tagName + "\" = \"" + tagValue + "\"");
    }

    public static void EnableInAppAlertNotification(bool enable)
    {
        Engine.Log("OneSignal EnableInAppAlertNotification " + enable);
    }

    public static void SetEmail(string email)
    {
        Engine.Log("OneSignal SetEmail \"" + email + "\"");
    }

    public static void GetIdsAvailable(IdsAvailable inIdsAvailableDelegate)
    {
        string device = SystemInfo.deviceUniqueIdentifier;
        string playerId = new Guid(Hash("onesignal-player:" + device, 16)).ToString();
        string pushToken = Convert.ToHexString(Hash("onesignal-push:" + device, 32)).ToLowerInvariant();
        Engine.Log("OneSignal GetIdsAvailable playerID " + playerId + " pushToken " + pushToken);
        inIdsAvailableDelegate(playerId, pushToken);
    }

    private static byte[] Hash(string text, int length)
    {
        byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(text));
        Array.Resize(ref hash, length);
        return hash;
    }
}
