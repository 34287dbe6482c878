/*
 * A Unity asset that holds log levels: one used directly by the request system, and one per
 * feature module. Each module falls back to a shared default unless its own override flag is set.
 * Instance loads the asset from Resources on first use and caches it. If the asset is missing it
 * logs an error and returns null, and the next call tries the load again.
 */
using UnityEngine;

namespace TorvaRa.Networking
{
    [CreateAssetMenu(fileName = "MinoLio_LogSettings.asset", menuName = "TorvaRa/MinoLio/LogSettings")]
    public class MinoLioLogSettings : ScriptableObject
    {
        /// <summary>
        /// Path given to Resources.Load, without the extension, so the asset must sit in a
        /// Resources folder under this name.
        /// </summary>
        public const string RESOURCE_LOCATION = "MinoLio_LogSettings";

        [System.Serializable]
        public class LogSetting
        {
            public bool overrideDefault = false;
            /// <summary>
            /// This default is used only when overrideDefault is true; otherwise the module reads
            /// defaultLogMode.
            /// </summary>
            public LoggingMode logMode = LoggingMode.ErrorsOnly;
        }

        private static MinoLioLogSettings instance;

        [SerializeField] [Tooltip("Controlls the default log setting if perModuleControl is set to false.")] private LoggingMode defaultLogMode;
        /// <summary>
        /// Has no override flag, so MinoLio always reads this value directly.
        /// </summary>
        [SerializeField] [Tooltip("Log settings for Request/Response system.")] private LoggingMode requests;

        [Header("Overrides")]
        [SerializeField] [Tooltip("Log settings for User Identification system.")]              private LogSetting userID;
        [SerializeField] [Tooltip("Log settings for Config system.")]                           private LogSetting config;
        [SerializeField] [Tooltip("Log settings for User Data system.")]                        private LogSetting userData;
        [SerializeField] [Tooltip("Log settings for Content Codes system.")]                    private LogSetting contentCodes;
        [SerializeField] [Tooltip("Log settings for AssetBundles system.")]                     private LogSetting assetBundles;
        [SerializeField] [Tooltip("Log settings for Gifts system.")]                            private LogSetting gifts;
        [SerializeField] [Tooltip("Log settings for ABTesting system.")]                        private LogSetting abTesting;
        [SerializeField] [Tooltip("Log settings for UserFiles system.")]                        private LogSetting userFiles;
        [SerializeField] [Tooltip("Log settings for Leaderboard system.")]                      private LogSetting leaderboards;
        [SerializeField] [Tooltip("Log settings for Events system.")]                           private LogSetting events;
        [SerializeField] [Tooltip("Log settings for iap verification system.")]                 private LogSetting iapVerification;
        [SerializeField] [Tooltip("Log settings for team system.")]                             private LogSetting teams;

        public static MinoLioLogSettings Instance
        {
            get
            {
                // Unity's overloaded comparison also treats a destroyed asset as null, which
                // triggers a fresh load.
                if (instance == null)
                {
                    instance = Resources.Load<MinoLioLogSettings>(RESOURCE_LOCATION);

                    if (instance == null)
                    {
                        Debug.LogError("[MinoLioLogSettings] Failed to load settings asset from resources.");
                    }
                }

                return instance;
            }
        }

        public LoggingMode DefaultLogMode { get { return defaultLogMode; } }
        public LoggingMode Requests { get { return requests; } }
        /// <summary>
        /// Example: with userID.overrideDefault false, UserID returns DefaultLogMode. With it true
        /// and logMode Verbose, UserID returns Verbose whatever the default is.
        /// </summary>
        public LoggingMode UserID { get { return userID.overrideDefault ? userID.logMode : DefaultLogMode; } }
        public LoggingMode Config { get { return config.overrideDefault ? config.logMode : DefaultLogMode; } }
        public LoggingMode UserData { get { return userData.overrideDefault ? userData.logMode : DefaultLogMode; } }
        public LoggingMode ContentCodes { get { return contentCodes.overrideDefault ? contentCodes.logMode : DefaultLogMode; } }
        public LoggingMode AssetBundles { get { return assetBundles.overrideDefault ? assetBundles.logMode : DefaultLogMode; } }
        public LoggingMode Gifts { get { return gifts.overrideDefault ? gifts.logMode : DefaultLogMode; } }
        public LoggingMode ABTesting { get { return abTesting.overrideDefault ? abTesting.logMode : DefaultLogMode; } }
        public LoggingMode UserFiles { get { return userFiles.overrideDefault ? userFiles.logMode : DefaultLogMode; } }
        public LoggingMode Leaderboards { get { return leaderboards.overrideDefault ? leaderboards.logMode : DefaultLogMode; } }
        public LoggingMode Events { get { return events.overrideDefault ? events.logMode : DefaultLogMode; } }
        public LoggingMode IAPVerification { get { return iapVerification.overrideDefault ? iapVerification.logMode : DefaultLogMode; } }
        public LoggingMode Teams { get { return teams.overrideDefault ? teams.logMode : DefaultLogMode; } }
    }
}
