/*
 * Downloads and tracks Unity asset bundles listed in a server-supplied manifest. Initialize must
 * finish first: it loads any cached manifest from prefs, requests a fresh one and caches it on
 * success, and becomes Ready if either copy exists. CreateBundleTicket looks the bundle up in the
 * manifest and returns a BundleTicket wrapping either an already loaded bundle or a versioned,
 * CRC-checked download. Load on the ticket runs it, and the ticket's onComplete decides whether
 * the bundle joins the shared loadedBundles registry or is unloaded. The static unload and query
 * methods work on that registry and on Unity's bundle cache.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using System;
using TorvaRa.Networking.AssetBundles;
using Newtonsoft.Json;
using TorvaRa.Networking.UserData;

namespace TorvaRa.Networking
{
    public static class MKAssetBundles
    {
        /// <summary>
        /// Initializing lasts while the manifest request is in flight. Ready follows once manifest
        /// data is available, and Uninitialized is restored when none is.
        /// </summary>
        public enum State { Uninitialized, Initializing, Ready }
        /// <summary>
        /// What a ticket does with its bundle after loading: register it in loadedBundles, or
        /// unload it, optionally also destroying objects loaded from it.
        /// </summary>
        public enum PostLoadAction { KeepLoaded, Unload, UnloadAllObjects}
        /// <summary>
        /// Receives whether a bundle was obtained and returns the action to apply to it.
        /// </summary>
        public delegate PostLoadAction PostLoadActionDelegate(bool loadSuccess);
        /// <summary>
        /// Handle for one bundle load, built either with a web request for a download or with a
        /// bundle that is already loaded. Load completes it in both cases, and Finalize applies the
        /// post-load action.
        /// </summary>
        public class BundleTicket
        {
            
            private UnityWebRequest request;
            /// <summary>
            /// Set this before calling Load. When it is left null, the bundle is kept loaded.
            /// </summary>
            public PostLoadActionDelegate onComplete;
            
            internal BundleTicket(string bundleName, UnityWebRequest request)
            {
                this.request = request;
                this.BundleName = bundleName;
            }

            internal BundleTicket(string bundleName, AssetBundle bundle)
            {
                this.Bundle = bundle;
                this.BundleName = bundleName;
            }

            public string BundleName { get; private set; }
            public AssetBundle Bundle { get; private set; }

            public float Progress
            {
                get
                {
                    // A ticket without a request wraps an existing bundle, so its progress is 1 if
                    // it holds one and 0 otherwise.
                    return request == null ? (Bundle == null ? 0f : 1f) :
                        request.downloadProgress;
                }
            }

            public string Error
            {
                get
                {
                    // Tickets that wrap an already loaded bundle have no request and always report
                    // null here.
                    return request == null ? null : request.error;
                }
            }

            private void OnRequestComplete(AsyncOperation asyncOp)
            {
                // Only a request without a network or HTTP error yields a bundle. On failure
                // Bundle stays null and onComplete receives false.
                if (!request.isNetworkError && !request.isHttpError)
                {
                    Bundle = (request.downloadHandler as DownloadHandlerAssetBundle).assetBundle;
                }

                ProcessOnComplete();
            }

            public void Load()
            {
                // Download tickets finish asynchronously when the request completes. Tickets for
                // already loaded bundles finish immediately within this call.
                if(request != null) { request.SendWebRequest().completed += OnRequestComplete; }
                else { ProcessOnComplete(); }
            }

            private void ProcessOnComplete()
            {
                if (onComplete != null) { Finalize(onComplete(Bundle != null)); }
                else { Finalize(PostLoadAction.KeepLoaded); }
            }

            /// <summary>
            /// Load already calls this once through ProcessOnComplete.
            /// </summary>
            public void Finalize(PostLoadAction action)
            {
                if (Bundle != null)
                {
                    switch (action)
                    {
                        case PostLoadAction.KeepLoaded:
                            // Registers the bundle under its name. A different bundle already
                            // stored under that name is displaced and fully unloaded.
                            KeepBundleLoaded(BundleName, Bundle);
                            break;
                        case PostLoadAction.Unload:
                        case PostLoadAction.UnloadAllObjects:
                            Bundle.Unload(action == PostLoadAction.UnloadAllObjects);
                            // Removing the entry by name keeps an unloaded bundle out of the
                            // registry, including when the ticket wrapped the registered instance.
                            loadedBundles.Remove(BundleName);
                            Bundle = null;
                            break;
                    }
                }

                // Disposal comes after the bundle has been taken from the download handler and the
                // action applied.
                if (request != null) { request.Dispose(); }
            }
        }

        private const string CACHED_MANIFEST_KEY = "MinoLio_BundleManifest";

        private static Dictionary<string, AssetBundle> loadedBundles;
        private static SuccessFailDelegate onInitializeComplete;
        /// <summary>
        /// The manifest is cached in prefs under CACHED_MANIFEST_KEY, so a previously fetched copy
        /// can be used when the server request fails.
        /// </summary>
        private static JsonCachable<MKBundleManifest> manifest = new JsonCachable<MKBundleManifest>(CACHED_MANIFEST_KEY);
        private static State currentState = State.Uninitialized;

        public static State CurrentState { get { return currentState; } }
        
        /// <summary>
        /// The callback is stored statically and invoked by CompleteInitialization. A call during
        /// Initializing only replaces the stored callback, so only the latest caller is notified. A
        /// call while Ready without forceReinit reports immediately.
        /// </summary>
        public static void Initialize(SuccessFailDelegate onInitializeComplete, bool forceReinit = false)
        {
            MKAssetBundles.onInitializeComplete = onInitializeComplete;
            if (currentState == State.Uninitialized || forceReinit)
            {
                currentState = State.Initializing;
                // Each initialization or forced reinitialization starts a new, empty registry of
                // loaded bundles.
                loadedBundles = new Dictionary<string, AssetBundle>();
                // The cached copy is loaded before the request, so a failed request can still
                // finish with usable data.
                manifest.TryLoadFromPrefs();
                MinoLio.SendPostRequest("assetbundle", null,
                new MKRequestBundleManifest(), (result) =>
                {
                    if (result.IsError)
                    {
                        if(MinoLioLogSettings.Instance.AssetBundles != LoggingMode.Off)
                        {
                            Debug.LogError("[MKAssetBundles] Failed to acquire manifest, will load cached if available.");
                        }
                    }
                    else
                    {
                        if (MinoLioLogSettings.Instance.AssetBundles == LoggingMode.Verbose)
                        {
                            Debug.Log("[MKAssetBundles] Acquired Manifest.");
                        }
                        manifest.TryCacheToPrefs(result.json);
                    }

                    // Runs on success and on failure; the outcome depends only on whether any
                    // manifest data is present.
                    CompleteInitialization();
                });
            }
            else if (currentState != State.Initializing) { CompleteInitialization(); }
        }

        private static void CompleteInitialization()
        {
            // With no manifest from either source, the state returns to Uninitialized, so a later
            // Initialize sends the request again.
            if(manifest.Data == null)
            {
                currentState = State.Uninitialized;
                onInitializeComplete(false);
            }
            else
            {
                currentState = State.Ready;
                onInitializeComplete(true);
            }

            // Cleared so the callback fires once per initialization.
            onInitializeComplete = null;
        }

        public static void UnloadBundle(string bundleName, bool includeAllObjects)
        {
            if(loadedBundles != null)
            {
                if (loadedBundles.ContainsKey(bundleName))
                {
                    loadedBundles[bundleName].Unload(includeAllObjects);
                    loadedBundles.Remove(bundleName);
                }
            }
        }

        public static void UnloadAllBundles(bool includeAllObjects)
        {
            if(loadedBundles != null)
            {
                // The loop only unloads, and the keys are cleared afterward, because removing keys
                // during enumeration would invalidate the enumerator.
                var keyIter = loadedBundles.Keys.GetEnumerator();
                while (keyIter.MoveNext())
                {
                    loadedBundles[keyIter.Current].Unload(includeAllObjects);
                }

                loadedBundles.Clear();
            }
        }

        public static BundleTicket CreateBundleTicket(string bundle)
        {
            // Requires Ready. Before that, or for a name missing from the manifest, it returns
            // null and logs an error unless logging is off.
            if(currentState == State.Ready && manifest != null)
            {
                if (!manifest.Data.Contains(bundle))
                {
                    if(MinoLioLogSettings.Instance.AssetBundles != LoggingMode.Off)
                    {
                        Debug.LogError("[MKAssetBundles] Unable to locate bundle in manifest.");
                    }

                    return null;
                }
                return LoadAssetBundle(manifest.Data[bundle]);
            }
            else
            {
                if(MinoLioLogSettings.Instance.AssetBundles != LoggingMode.Off)
                {
                    Debug.LogError("[MKAssetBundles] Cannot call LoadAssetBundle before manifest loaded, call Initialize first.");
                }
            }

            return null;
        }

        private static BundleTicket LoadAssetBundle(MKBundleManifest.ManifestEntry manifestEntry)
        {
            if(string.IsNullOrEmpty(MinoLioSettings.Instance.AssetBundleServer))
            {
                if(MinoLioLogSettings.Instance.AssetBundles != LoggingMode.Off)
                {
                    Debug.LogError("[MKAssetBundles] AssetBundleServer value not set on MinoLioSettings.");
                }

                return null;
            }

            // An already loaded bundle is wrapped without a new download, so Load completes
            // synchronously for it.
            if (loadedBundles.ContainsKey(manifestEntry.bundle))
            {
                if (MinoLioLogSettings.Instance.AssetBundles == LoggingMode.Verbose)
                {
                    Debug.Log("[MKAssetBundles]Bundle already loaded.");
                }
                return new BundleTicket(manifestEntry.bundle, loadedBundles[manifestEntry.bundle]);
            }
            else
            {
                if (MinoLioLogSettings.Instance.AssetBundles == LoggingMode.Verbose)
                {
                    Debug.Log(string.Format("[MKAssetBundles]Attempting bundle load from url: {0}",
                        GetBundleURL(manifestEntry.bundle)));
                }

                // The manifest's hash and CRC let Unity reuse a cached copy of that exact version
                // and check the download's integrity.
                return new BundleTicket(manifestEntry.bundle,
                    UnityWebRequest.GetAssetBundle(GetBundleURL(manifestEntry.bundle),
                    Hash128.Parse(manifestEntry.hash), manifestEntry.crc));
            }
        }

        private static void KeepBundleLoaded(string bundleName, AssetBundle bundle)
        {
            if (loadedBundles.ContainsKey(bundleName))
            {
                // If the same instance is already registered, nothing changes. A different
                // instance under the same name replaces the old one, which is unloaded with all
                // its objects.
                if(loadedBundles[bundleName] != bundle)
                {
                    loadedBundles[bundleName].Unload(true);
                    loadedBundles[bundleName] = bundle;
                }
            }
            else
            {
                loadedBundles.Add(bundleName, bundle);
            }
        }

        public static bool IsBundleLoaded(string name)
        {
            return loadedBundles != null && loadedBundles.ContainsKey(name);
        }

        /// <summary>
        /// Returns false when the manifest is not loaded or does not list the bundle. Otherwise it
        /// asks Unity's cache whether the manifest's hash for that bundle is stored.
        /// </summary>
        public static bool HasLatestVersionCached(string name)
        {
            if (manifest != null && manifest.Data != null && manifest.Data.Contains(name))
            {
                return HasLatestVersionCached(manifest.Data[name]);
            }

            return false;
        }

        /// <summary>
        /// Appends to fillList when one is given, without clearing it. It requires a loaded
        /// manifest.
        /// </summary>
        public static List<string> GetAllBundlesToUpdate(List<string> fillList = null)
        {
            var retList = fillList ?? new List<string>();
            for(int i = 0; i < manifest.Data.Length; ++i)
            {
                if (!HasLatestVersionCached(manifest.Data[i]))
                {
                    retList.Add(manifest.Data[i].bundle);
                }
            }

            return retList;
        }

        public static List<string> GetAllBundles(List<string> fillList = null)
        {
            var retList = fillList ?? new List<string>();
            for(int i = 0; i < manifest.Data.Length; ++i)
            {
                retList.Add(manifest.Data[i].bundle);
            }

            return retList;
        }

        /// <summary>
        /// Returns DateTime.MinValue when no manifest entry has that name.
        /// </summary>
        public static DateTime GetBundleBuildDate(string bundle)
        {
            for(int i = 0; i < manifest.Data.Length; ++i)
            {
                if(manifest.Data[i].bundle == bundle)
                {
                    return manifest.Data[i].buildTime;
                }
            }

            return DateTime.MinValue;
        }

        private static bool HasLatestVersionCached(MKBundleManifest.ManifestEntry manifestEntry)
        {
            // Unity's cache is keyed by bundle name and version hash, so a cached older hash
            // counts as not the latest version.
            return Caching.IsVersionCached(manifestEntry.bundle, Hash128.Parse(manifestEntry.hash));
        }

        private static string GetBundleURL(string bundleName)
        {
            // Builds server/v-buildVersion/platform/name. For build version 12, platform Android
            // and bundle "ui", the path ends in "/v-12/Android/ui".
            return string.Format("{0}/v-{1}/{2}/{3}",
                MinoLioSettings.Instance.AssetBundleServer,
                manifest.Data.buildVersion,
                MinoLioSettings.Instance.Platform,
                bundleName);
        }
    }

}
