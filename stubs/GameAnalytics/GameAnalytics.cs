// Stand-in for the GameAnalytics Unity SDK (GameAnalyticsSDK): an analytics service, so each event
// is only recorded and printed through UnityEngine.Engine.Log.
using System.Globalization;
using UnityEngine;

namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        public static void NewDesignEvent(string eventName)
        {
            Engine.Log("GameAnalytics NewDesignEvent \"" + eventName + "\"");
        }

        public static void NewDesignEvent(string eventName, float eventValue)
        {
            Engine.Log("GameAnalytics NewDesignEvent \"" + eventName + "\" value " + eventValue.ToString(CultureInfo.InvariantCulture));
        }

        public static void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType)
        {
            Engine.Log("GameAnalytics NewBusinessEvent " + currency + " " + amount + " itemType \"" + itemType + "\" itemId \"" + itemId + "\" cartType \"" + cartType + "\"");
        }
    }
}
