/*
 * Keeps one versioned object of type T and stores its JSON in PlayerPrefs under a key the caller
 * supplies. The app version that wrote the data goes under a companion "{key}_AppVersion" key.
 * TryLoadFromPrefs restores Data from storage. TryCacheToPrefs parses fresh JSON and, only when
 * that yields a non-null object, replaces Data and saves both strings.
 */
using UnityEngine;

using Newtonsoft.Json;

using System;

using ICSharpCode.SharpZipLib.Zip;

namespace TorvaRa.Networking
{
    internal class JsonCachable<T> where T : IVersioned
    {
        public T Data { get; private set; }
        /// <summary>
        /// Is -1 while Data is null, for example before any load or cache has succeeded.
        /// </summary>
        public int CachedVersion { get { return Data == null ? -1 : Data.Version; } }
        /// <summary>
        /// Reads back the version string that TryCacheToPrefs writes, or empty if nothing was
        /// cached yet.
        /// </summary>
        public string CachedAppVersion { get { return PlayerPrefs.GetString(string.Format("{0}_AppVersion", prefsKey), string.Empty); } }

        private string prefsKey;

        public JsonCachable(string prefsKey)
        {
            this.prefsKey = prefsKey;
        }

        public T TryLoadFromPrefs()
        {
            string json = PlayerPrefs.GetString(prefsKey, string.Empty);
            // A missing or empty entry leaves Data untouched, so the return is whatever was held
            // before, possibly null.
            if (!string.IsNullOrEmpty(json))
            {
                Data = JsonConvert.DeserializeObject<T>(json);
            }
            return Data;
        }

        public bool TryCacheToPrefs(string json)
        {
            T newData = JsonConvert.DeserializeObject<T>(json);
            // A null parse result leaves both Data and the stored strings unchanged and returns
            // false.
            if (newData != null)
            {
                Data = newData;
                PlayerPrefs.SetString(prefsKey, json);
                PlayerPrefs.SetString(string.Format("{0}_AppVersion", prefsKey), Application.version);
                PlayerPrefs.Save();
                return true;
            }
            return false;
        }
    }
}
