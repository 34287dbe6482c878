/*
 * A Unity asset holding server URLs, module flags, retry and timeout values, the compression mode
 * and the upload limit, loaded lazily from Resources like the log settings. Each ServerDefinition
 * picks one of three URLs from whether the code runs in the editor or a development build.
 * Platform maps the Unity runtime platform, or a debug override in the editor, to the name that
 * MinoLio sends as a default header. The getters only read the serialized fields, except Address,
 * Platform and MaxUploadSizeBytes, which compute their results.
 */
using UnityEngine;

namespace TorvaRa.Networking
{
    [CreateAssetMenu(fileName = "MinoLio_Settings.asset", menuName = "TorvaRa/MinoLio/Settings")]
    public class MinoLioSettings : ScriptableObject
    {
        public const string RESOURCE_LOCATION = "MinoLio_Settings";

        /// <summary>
        /// Serialized inside the asset, so its private fields are edited in the inspector and read
        /// only through Address.
        /// </summary>
        [System.Serializable]
        private struct ServerDefinition
        {
            [Tooltip("Used on builds not marked as 'development build'")]
            [SerializeField] private string production;

            [Tooltip("Used on builds marked as 'develpment build' and in-editor when not using localhost.")]
            [SerializeField] private string staging;

            [Tooltip("Used only in-editor when useLocalInEditor option is set.")]
            [SerializeField] private string localhost;

            [Tooltip("Set to true to use localhost instead of staging when running in-editor.")]
            [SerializeField] private bool useLocalInEditor;

            /// <summary>
            /// Checked in this order: editor with useLocalInEditor gives localhost; otherwise the
            /// editor or a development build gives staging; anything else gives production.
            /// Example: a development build on a device gives staging, because isEditor is false
            /// and isDebugBuild is true.
            /// </summary>
            public string Address { 
                get
                {
                    if(Application.isEditor && useLocalInEditor)
                    {
                        return localhost;
                    }
                    else if(Application.isEditor || Debug.isDebugBuild)
                    {
                        return staging;
                    }
                    else
                    {
                        return production;
                    }
                }
            }
        }

        public enum CompressionMode
        {
            None,
            CompressAll,
            CompressOnRelease,
        }

        /// <summary>
        /// Cached asset. As with the log settings, it stays null and the load is retried while the
        /// asset cannot be found.
        /// </summary>
        private static MinoLioSettings instance;

        [Header("Server URLS")]
        [SerializeField] [Tooltip("URLs of the target server for this project.")]               private ServerDefinition server;
        [SerializeField] [Tooltip("URLs of the target asset bundle server for this project.")]  private ServerDefinition assetBundleServer;

        [Header("Module settings")]
        [SerializeField] [Tooltip("Frequency in seconds that MinoLio will check to see if it can reach the server.")] private int connectionTestFrequency;
        [SerializeField] [Tooltip("If true, MKUserData.Set operations will not push changes to player prefs until Save is called, if false they will be pushed to player prefs imediately.")] private bool deferPrefSaves;
        [SerializeField] [Tooltip("If true, user data will load automatically whenever user id is set. If false, LoadUserData will need to be called manually.")] private bool autoLoadUserData;
        [SerializeField] [Tooltip("If true, debugPlatform will be used in requests to the server in-editor only.")] private bool debugPlatformInEditor;
        [SerializeField] [Tooltip("Debug platyform for requests in-editor when debugPlatformInEditor is set.")] private RuntimePlatform debugPlatform;

        [Header("Web Request Settings")]
        [SerializeField] [Tooltip("How many times should a request attempt to complete before reporting failure.")]                             private int sendAttempts = 1;
        /// <summary>
        /// Copied to each UnityWebRequest's timeout on every send, including retries.
        /// </summary>
        [SerializeField] [Tooltip("Timeout to apply to any web requests going through MinoLio.")]                                                 private int requestTimeoutSeconds = 10;
        /// <summary>
        /// With the default CompressOnRelease, debug builds send plain UTF-8 JSON.
        /// </summary>
        [SerializeField] [Tooltip("Controlls if the traffic send through MinoLio is compressed/encrypted or not.")]                               private CompressionMode compression = CompressionMode.CompressOnRelease;
        [SerializeField] [Tooltip("Max number of kb allowed per upload from MKUserFiles module.")]                                              private int maxUploadSizeKb = 1024;

        public static MinoLioSettings Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = Resources.Load<MinoLioSettings>(RESOURCE_LOCATION);

                    if(instance == null)
                    {
                        Debug.LogError("[MinoLioSettings] Failed to load settings asset from resources.");
                    }
                }

                return instance;
            }
        }

        public string Server { get { return server.Address; } }
        public string AssetBundleServer { get { return assetBundleServer.Address; } }
        public int SendAttempts { get { return sendAttempts; } }
        public int RequestTimeoutSeconds { get { return requestTimeoutSeconds; } }
        public CompressionMode Compression { get { return compression; } }
        public int ConnectionTestFrequency { get { return connectionTestFrequency; } }
        public bool DeferPrefSaves { get { return deferPrefSaves; } }
        public bool AutoLoadUserData { get { return autoLoadUserData; } }
        /// <summary>
        /// Example: the default 1024 kb gives 1048576 bytes.
        /// </summary>
        public int MaxUploadSizeBytes { get { return maxUploadSizeKb * 1024; } }
        public string Platform
        {
            get
            {
                // debugPlatform replaces the real platform only when running in the editor with
                // debugPlatformInEditor set. Example: WindowsEditor without the flag gives
                // StandaloneWindows. Platforms not listed here give null, and that null becomes
                // the platform default header.
                switch ((debugPlatformInEditor && Application.isEditor) ? debugPlatform : Application.platform)
                {
                    case RuntimePlatform.Android:
                        return "Android";

                    case RuntimePlatform.WindowsPlayer:
                    case RuntimePlatform.WindowsEditor:
                        return "StandaloneWindows";

                    case RuntimePlatform.IPhonePlayer:
                        return "iOS";

                    default:
                        return null;
                }
            }
        }
    }
}
