// Stand-in for CodeStage Anti-Cheat Toolkit's ObscuredPrefs (CodeStage.AntiCheat.ObscuredTypes):
// string prefs kept in UnityEngine.PlayerPrefs with the key and the value masked on disk
// (XOR with a fixed stand-in key, then Base64). It is the local save's data format.
using System;
using System.Text;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public static class ObscuredPrefs
    {
        private const string CryptoKey = "idlecity-prefs";

        private static string Mask(string value)
        {
            char[] chars = value.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = (char)(chars[i] ^ CryptoKey[i % CryptoKey.Length]);
            }
            return new string(chars);
        }

        private static string EncryptKey(string key)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(Mask(key)));
        }

        private static string EncryptValue(string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(Mask(value)));
        }

        private static string DecryptValue(string stored)
        {
            return Mask(Encoding.UTF8.GetString(Convert.FromBase64String(stored)));
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            string encryptedKey = EncryptKey(key);
            if (!PlayerPrefs.HasKey(encryptedKey))
            {
                return defaultValue;
            }
            return DecryptValue(PlayerPrefs.GetString(encryptedKey));
        }

        public static void SetString(string key, string value)
        {
            PlayerPrefs.SetString(EncryptKey(key), EncryptValue(value ?? ""));
        }

        public static void DeleteKey(string key)
        {
            PlayerPrefs.DeleteKey(EncryptKey(key));
        }
    }
}
