/*
 * Holds remote key-value configuration fetched from the server and cached in prefs. The static
 * constructor loads the cached response and builds Config, so Config is usable before any request.
 * GetConfig sends the cached version to the server. ConfigRequestCallback caches a new response
 * and rebuilds Config, applies the trustworthyWindowMs setting to MinoLioTime and notifies the
 * waiting caller once.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace TorvaRa.Networking
{
    public static class MKConfig
    {
        public class ConfigData
        {
            private Dictionary<string, string> data;

            public ConfigData(Dictionary<string, string> data)
            {
                this.data = data;
            }

            /// <summary>
            /// Values are stored as strings and converted with Convert.ChangeType. A missing key
            /// returns the default, but a present value that cannot be converted makes ChangeType
            /// throw.
            /// </summary>
            public T TryGetValue<T>(string key, T defaltValue) where T: IConvertible
            {
                if(data.ContainsKey(key))
                {
                    return (T)Convert.ChangeType(data[key], typeof(T));
                }
                else
                {
                    return defaltValue;
                }
            }
        }

        private const string LOCAL_CACHE_KEY = "MinoLio_Config_Data";

        private static JsonCachable<MKConfigResponse> config = null;
        public static ConfigData Config { get; private set; }
        private static ConfigResponseDelegate onConfigRequestComplete;

        public delegate void ConfigResponseDelegate(ConfigData config);
        public delegate void OnConfigUpdated();

        static MKConfig()
        {
            config = new JsonCachable<MKConfigResponse>(LOCAL_CACHE_KEY);
            config.TryLoadFromPrefs();
            RefreshConfigData();
        }

        public static void GetConfig(ConfigResponseDelegate onComplete)
        {
            onConfigRequestComplete = onComplete;
            // The cached config version is sent only if it was cached under the current app
            // version; otherwise -1 is sent.
            int requestVersion = config.CachedAppVersion == Application.version ?
                config.CachedVersion : -1;
            MinoLio.SendPostRequest("/config", null, new MKRequestConfig(requestVersion), ConfigRequestCallback);
        }

        private static void ConfigRequestCallback(MinoLio.Response result)
        {
            if (result.IsError)
            {
                if(MinoLioLogSettings.Instance.Config != LoggingMode.Off)
                {
                    Debug.LogError("[MKConfig] Error getting config: " + result.error);
                }
            }
            else
            {
                if (MinoLioLogSettings.Instance.Config == LoggingMode.Verbose)
                {
                    Debug.Log("[MKConfig] Recieved config response, attempting save if newer data.");
                }
                if (result.json != config.CachedVersion.ToString())
                {
                    config.TryCacheToPrefs(result.json);
                    RefreshConfigData();
                }
            }

            // Applied after both success and failure. Without the key, -1 is passed.
            MinoLioTime.SetTrustworthyWindow(Config.TryGetValue<int>("trustworthyWindowMs", -1));
            if (onConfigRequestComplete != null)
            {
                onConfigRequestComplete(Config);
                // The callback fires once and is cleared. A newer GetConfig call made before the
                // response arrives replaces it.
                onConfigRequestComplete = null;
            }
        }

        private static void RefreshConfigData()
        {
            if (config != null && config.Data != null && !string.IsNullOrEmpty(config.Data.config))
            {
                // The cached response's config field holds a JSON object of string values, which
                // is parsed into the dictionary.
                Config = new ConfigData(JsonConvert.DeserializeObject<Dictionary<string, string>>(config.Data.config));
            }

            // Falls back to an empty dictionary when nothing has been parsed, so Config is never
            // null. A Config built earlier is kept when the new data is empty.
            if (Config == null) { Config = new ConfigData(new Dictionary<string, string>()); }
        }
    }
}
