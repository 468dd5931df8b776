// Stand-in for Soomla core's KeyValueStorage (namespace Soomla): the key-value store Soomla keeps its
// data in, here on top of UnityEngine.PlayerPrefs.
using UnityEngine;

namespace Soomla
{
    public static class KeyValueStorage
    {
        public static string GetValue(string key)
        {
            return PlayerPrefs.GetString("soomla." + key, null);
        }

        public static void SetValue(string key, string val)
        {
            PlayerPrefs.SetString("soomla." + key, val);
            PlayerPrefs.Save();
        }
    }
}
