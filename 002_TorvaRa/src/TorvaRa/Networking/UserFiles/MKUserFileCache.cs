/*
 * Keeps downloaded user file bytes on disk under the app's persistent data folder, alongside a
 * table that maps each cache key to the epoch upload timestamp of the copy held. The table lives
 * in memory, is loaded from PlayerPrefs as JSON in the constructor, and is written back whole by
 * SetCacheValue on every change. GetCachePath builds keys from the owner id and file name, and
 * GetCacheFilePath turns a key into a path inside the cache folder, or null when it would resolve
 * outside it. Callers compare IsVersionCached against an item's upload date before LoadFromCache,
 * and CacheFile writes the bytes and then records the timestamp.
 */
using Newtonsoft.Json;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using TorvaRa.Networking.UserIdentification;

namespace TorvaRa.Networking.UserFiles {
    public class MKUserFileCache {
        private const string CACHE_TABLE_PREF = "MKUserFiles_CacheTable";
        /// <summary>
        /// Resolved once per process, when the class is first used.
        /// </summary>
        private static readonly string cacheDir = Path.Combine(Application.persistentDataPath, "MinoLioCache");

        /// <summary>
        /// Never null once the constructor finishes; values are always positive because
        /// SetCacheValue removes the key instead of storing zero or less.
        /// </summary>
        private Dictionary<string, long> cacheTable;

        public MKUserFileCache() {
            if (!(Directory.Exists(cacheDir)))
                Directory.CreateDirectory(cacheDir);

            // An absent pref yields the empty default, which skips deserialization and falls
            // through to a fresh table below.
            string cacheTableString = PlayerPrefs.GetString(CACHE_TABLE_PREF, string.Empty);
            if (!(string.IsNullOrEmpty(cacheTableString)))
                cacheTable = JsonConvert.DeserializeObject<Dictionary<string, long>>(cacheTableString);

            // Also covers JSON that deserializes to null.
            if (cacheTable == null)
                cacheTable = new Dictionary<string, long>();
        }

        /// <summary>
        /// The folder is recreated straight after deletion so later writes in CacheFile still find
        /// it.
        /// </summary>
        public void ClearCache() {
            Directory.Delete(cacheDir, true);
            Directory.CreateDirectory(cacheDir);
            PlayerPrefs.DeleteKey(CACHE_TABLE_PREF);
            cacheTable = new Dictionary<string, long>();
        }

        /// <summary>
        /// Deletes the file behind every key that starts with the identifier's userId, then drops
        /// those keys from the table.
        /// </summary>
        public void ClearCache(MKIdentifier filesForUser) {
            List<string> toRemove = new List<string>();
            foreach (string cachePath in cacheTable.Keys) {
                if (cachePath.StartsWith(filesForUser.userId)) {
                    toRemove.Add(cachePath);
                    string file = GetCacheFilePath(cachePath);
                    if (file != null && File.Exists(file))
                        File.Delete(file);
                }
            }

            // Keys are removed in a second loop because changing cacheTable while its Keys are
            // being enumerated would throw.
            foreach (string key in toRemove) {
                SetCacheValue(key, -1);
            }
        }

        public void ClearCache(MKUserFileItem fileItem) {
            string cachePath = GetCachePath(fileItem);
            string file = GetCacheFilePath(cachePath);
            if (file != null && File.Exists(file))
                File.Delete(file);

            // Passing -1 removes the key and re-saves the table even when no file existed on disk.
            SetCacheValue(cachePath, -1);
        }

        /// <summary>
        /// Overwrites any existing file, then records the item's upload timestamp, so the table
        /// only claims a version once the write has finished; a key that resolves outside the cache
        /// folder writes and records nothing.
        /// </summary>
        internal void CacheFile(byte[] data, MKUserFileItem fileItem) {
            //Get timestamp in epoch format
            long dataTS = MinoLioTime.ConvertToEpoch(fileItem.uploadDate);

            string cachePath = GetCachePath(fileItem);
            string fullPath = GetCacheFilePath(cachePath);
            if (fullPath == null)
                return;

            using (FileStream fileStream = new FileStream(fullPath, FileMode.Create)) {
                fileStream.Write(data, 0, data.Length);
                fileStream.Flush();
            }

            SetCacheValue(cachePath, dataTS);
        }

        /// <summary>
        /// True only when the stored timestamp equals the item's upload timestamp exactly; the
        /// file's presence on disk is not checked, so LoadFromCache can still return null
        /// afterwards.
        /// </summary>
        internal bool IsVersionCached(MKUserFileItem fileItem) {
            //Get timestamp in epoch format
            long fileVerTS = MinoLioTime.ConvertToEpoch(fileItem.uploadDate);

            //See if we have an entry in our cache table, compare timestamps
            string cachePath = GetCachePath(fileItem);
            return
                cacheTable.ContainsKey(cachePath) &&
                cacheTable[cachePath] == fileVerTS;
        }

        /// <summary>
        /// -1 means no entry; it cannot clash with a stored value because only positive timestamps
        /// are kept.
        /// </summary>
        internal long GetCacheVersion(MKUserFileItem fileItem) {
            string cachePath = GetCachePath(fileItem);
            if (cacheTable.ContainsKey(cachePath))
                return cacheTable[cachePath];

            return -1;
        }

        internal byte[] LoadFromCache(MKUserFileItem fileItem) {
            string cacheLoc = GetCacheFilePath(GetCachePath(fileItem));
            if (cacheLoc != null && File.Exists(cacheLoc))
                return File.ReadAllBytes(cacheLoc);

            return null;
        }

        /// <summary>
        /// Owner id 42 with name "avatar" gives the key "42_avatar"; with no owner the key is just
        /// "avatar".
        /// </summary>
        internal string GetCachePath(MKUserFileItem fileItem) {
            if (fileItem.owner != null) {
                return string.Format("{0}_{1}", fileItem.owner.id, fileItem.name);
            } else {
                return fileItem.name;
            } 
        }

        /// <summary>
        /// Returns the absolute path for a key, or null when the combined path leaves the cache
        /// folder, for example through ".." segments or a rooted key that replaces the root in
        /// Path.Combine.
        /// </summary>
        private static string GetCacheFilePath(string cachePath) {
            string root = Path.GetFullPath(cacheDir);
            // The trailing separator stops a sibling folder such as "MinoLioCache2" from passing the
            // prefix check below.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;

            string fullPath = Path.GetFullPath(Path.Combine(root, cachePath));
            return fullPath.StartsWith(root, StringComparison.Ordinal) ? fullPath : null;
        }

        /// <summary>
        /// A timestamp of zero or less removes the key (a no-op if it is absent); otherwise the key
        /// is inserted or overwritten. Either way the whole table is serialized back to
        /// PlayerPrefs.
        /// </summary>
        private void SetCacheValue(string cachePath, long timestamp) {
            if (timestamp <= 0) {
                cacheTable.Remove(cachePath);
            } else if (cacheTable.ContainsKey(cachePath)) {
                cacheTable[cachePath] = timestamp;
            } else {
                cacheTable.Add(cachePath, timestamp);
            }

            PlayerPrefs.SetString(CACHE_TABLE_PREF, JsonConvert.SerializeObject(cacheTable));
        }
    }
}
