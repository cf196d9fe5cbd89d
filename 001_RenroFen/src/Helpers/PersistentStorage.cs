/*
 * Keeps strings in Unity PlayerPrefs under keys built as STORAGE_NAMESPACE, a dot, then the
 * caller's key. Reading a key that was never stored returns an empty string, not null.
 */
using UnityEngine;

namespace RenroFen.Helpers
{
    class PersistentStorage
    {
        static string STORAGE_NAMESPACE = "com.galdevel.RenroFen";

        static string ConstructKey(string key)
        {
            return string.Format("{0}.{1}", STORAGE_NAMESPACE, key);
        }

        public static string GetStoredValue(string key)
        {
            string ret = "";

            string storeKey = ConstructKey(key);
            if(PlayerPrefs.HasKey(storeKey))
            {
                ret = PlayerPrefs.GetString(storeKey);
            }

            return ret;
        }

        public static void StoreValue(string key, string value)
        {
            string storeKey = ConstructKey(key);
            PlayerPrefs.SetString(storeKey, value);
        }
    }
}
