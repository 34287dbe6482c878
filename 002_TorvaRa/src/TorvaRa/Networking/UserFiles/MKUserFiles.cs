/*
 * Static entry points for uploading, downloading, listing and deleting per-user files, each sent
 * through MinoLio.SendPostRequest to the "userfiles" endpoint, with results delivered through
 * callbacks. Uploads are validated (signed-in user, non-empty data within the size cap, a
 * restricted file name) and base64-encoded; downloads decode base64 taken from the response JSON.
 * Downloading by file item checks the shared Cache first and returns the stored bytes when the
 * stored timestamp matches the item's upload date, caching fresh downloads otherwise. Methods that
 * return a request id use -1 when no request was sent, and in that case most pass a failure value
 * to the callback at once.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using TorvaRa.Networking.UserIdentification;
using TorvaRa.Networking.UserFiles;

namespace TorvaRa.Networking.UserFiles {
    public static class MKUserFiles {
        //Events
        public delegate void DataDownloadDelegate(byte[] data);
        public delegate void TextureDownloadDelegate(Texture2D texture);
        public delegate void FileListDelegate(List<MKUserFileItem> files);

        /// <summary>
        /// Carries the parsed download response, or null when the request returned an error.
        /// </summary>
        private delegate void DownloadDelegate(MKUserFileDownloadResponse response);

        /// <summary>
        /// One cache is shared by every download and delete; it is built in the static constructor,
        /// so it exists before any member runs.
        /// </summary>
        public static MKUserFileCache Cache { get; private set; }

        private static readonly Regex nameRegex;

        static MKUserFiles() {
            // The pattern is anchored at both ends, so the whole name must be word characters or
            // hyphens: "save-1_a" passes, while "a.b", "a/b" and "a b" fail. In .NET, \w also
            // accepts non-ASCII letters.
            nameRegex = new Regex(@"^[\w\-_]+$");
            Cache = new MKUserFileCache();
        }

        #region UPLOAD

        /// <summary>
        /// The checks run in order, and only the first failure is logged; any failure leaves
        /// requestid at -1.
        /// </summary>
        public static int UploadData(byte[] data, string filename, UploadMode mode, bool isPrivate, SuccessFailDelegate callback) {
            int requestid = -1;

            if (UserIdentification.MKUserID.CurrentUser == null) {
                if (MinoLioLogSettings.Instance.UserFiles != LoggingMode.Disabled)
                    Debug.LogError("[MKUserFiles] Cannot upload whilst MKUserID.CurrentUser is null.");
            } else if (data == null || data.Length == 0) {
                if (MinoLioLogSettings.Instance.UserFiles != LoggingMode.Disabled)
                    Debug.LogError("[MKUserFiles] Cannot upload null or empty data, if you want to remove data use DeleteUserFile instead.");
            } else if (data.Length > MinoLioSettings.Instance.MaxUploadSizeBytes) {
                if (MinoLioLogSettings.Instance.UserFiles != LoggingMode.Disabled)
                    Debug.LogError("[MKUserFiles] Maximum data size of " + MinoLioSettings.Instance.MaxUploadSizeBytes + " bytes exceeded, unable to upload.");
            } else if (string.IsNullOrEmpty(filename)) {
                if (MinoLioLogSettings.Instance.UserFiles != LoggingMode.Disabled)
                    Debug.LogError("[MKUserFiles] Filename cannot be null or empty.");
            } else if (!nameRegex.IsMatch(filename)) {
                if (MinoLioLogSettings.Instance.UserFiles != LoggingMode.Disabled)
                    Debug.LogError("[MKUserFiles] Filename can only contain letters, numbers, hyphens and underscores");
            } else {
                requestid = UploadBase64Data(System.Convert.ToBase64String(data), filename, mode, isPrivate, callback);
            }

            // The callback gets false on a validation failure, and also when SendPostRequest
            // itself returns -1.
            if (requestid == -1 && callback != null)
                callback(false);

            return requestid;
        }
        #endregion

        #region DOWNLOAD
        /// <summary>
        /// Goes through the item overload of DownloadData, so the cache check applies. The callback
        /// gets null only when no data arrived; if LoadImage throws, it still gets the 1x1
        /// placeholder texture created just before.
        /// </summary>
        public static int DownloadTexture(MKUserFileItem fileItem, TextureDownloadDelegate callback) {
            return DownloadData(fileItem, delegate (byte[] data) {
                Texture2D tex = null;
                if (data != null) {
                    try {
                        tex = new Texture2D(1, 1);
                        tex.LoadImage(data);
                    } catch {
                        if (MinoLioLogSettings.Instance.UserFiles != LoggingMode.Disabled)
                            Debug.LogError("[MKUserFiles] Failed to get texture from response.");
                    }
                }

                callback(tex);
            });
        }

        /// <summary>
        /// Uses the identifier overload of DownloadData, which never reads or writes the cache.
        /// </summary>
        public static int DownloadTexture(MKIdentifier userIdentifier, string filename, TextureDownloadDelegate callback) {
            return DownloadData(userIdentifier, filename, delegate (byte[] data) {
                Texture2D tex = null;
                if (data != null) {
                    try {
                        tex = new Texture2D(1, 1);
                        tex.LoadImage(data);
                    } catch {
                        if(MinoLioLogSettings.Instance.UserFiles != LoggingMode.Disabled)
                            Debug.LogError("[MKUserFiles] Failed to get texture from response.");
                    }
                }

                callback(tex);
            });
        }

        /// <summary>
        /// This overload never touches Cache, so each call sends a request.
        /// </summary>
        public static int DownloadData(MKIdentifier userIdentifier, string filename, DataDownloadDelegate callback) {
            int requestid = -1;

            if (string.IsNullOrEmpty(filename)) {
                if (MinoLioLogSettings.Instance.UserFiles != LoggingMode.Disabled)
                    Debug.LogError("[MKUserFiles] filename cannot be null or empty.");
            } else if (userIdentifier == null) {
                if (MinoLioLogSettings.Instance.UserFiles != LoggingMode.Disabled)
                    Debug.LogError("[MKUserFiles] UserIdentifier cannot be null.");
            } else if (callback == null) {
                if (MinoLioLogSettings.Instance.UserFiles != LoggingMode.Disabled)
                    Debug.LogError("[MKUserFiles] Must specify callback method.");
            } else {
                // Decoding happens inside the response callback, so a malformed base64 string is
                // caught there and the caller receives null.
                requestid = DownloadBase64Data(userIdentifier, filename, delegate (MKUserFileDownloadResponse response) {
                    byte[] data = null;
                    if (response != null) {
                        try {
                            data = System.Convert.FromBase64String(response.base64Data);
                        } catch {
                            if (MinoLioLogSettings.Instance.UserFiles != LoggingMode.Disabled)
                                Debug.LogError("[MKUserFiles] Failed to get texture from response.");
                        }
                    }

                    callback(data);
                });
            }

            // Only reached with requestid -1 when a check above failed or the request could not be
            // sent.
            if (requestid == -1 && callback != null)
                callback(null);

            return requestid;
        }

        /// <summary>
        /// fileItem itself is dereferenced before any check, so it must not be null. Unlike the
        /// identifier overload, this one reads from and writes to Cache.
        /// </summary>
        public static int DownloadData(MKUserFileItem fileItem, DataDownloadDelegate callback) {
            int requestid = -1;

            if (string.IsNullOrEmpty(fileItem.name)) {
                if (MinoLioLogSettings.Instance.UserFiles != LoggingMode.Disabled)
                    Debug.LogError("[MKUserFiles] filename cannot be null or empty.");
            } else if (fileItem.owner == null) {
                if (MinoLioLogSettings.Instance.UserFiles != LoggingMode.Disabled)
                    Debug.LogError("[MKUserFiles] Target file has no owner listed.");
            } else if (callback == null) {
                if (MinoLioLogSettings.Instance.UserFiles != LoggingMode.Disabled)
                    Debug.LogError("[MKUserFiles] Must specify callback method.");
            } else {
                //Check if we have it cached and that our cache version is the current one
                if (Cache.IsVersionCached(fileItem)) {
                    if (MinoLioLogSettings.Instance.UserFiles == LoggingMode.Verbose)
                        Debug.Log("[MKUserFiles] Attempting to load from cache.");

                    //We do, so try to load from the cache
                    byte[] cachedData = Cache.LoadFromCache(fileItem);
                    // Missing or empty cached bytes count as a miss, and the method falls through
                    // to a download.
                    if (cachedData != null && cachedData.Length > 0) {
                        // The callback runs synchronously, before the method returns. The early
                        // return skips the failure callback at the end, so -1 here means the data
                        // came from the cache, not that the call failed.
                        callback(cachedData);

                        //ID below zero just as a signal, this shouldn't be used as it means no server request is active (we didn't need to request)
                        return -1;
                    } else {
                        //Cache load failed, request anyway
                        if (MinoLioLogSettings.Instance.UserFiles != LoggingMode.Disabled)
                            Debug.LogError("[MKUserFiles] Failed to load from cache, attempting download.");
                    }
                }

                //We attempt to download either because we aren't cached or our version is out-of-date
                requestid = DownloadBase64Data(fileItem.owner, fileItem.name, delegate (MKUserFileDownloadResponse response) {
                    // Once the request returns, this decodes the data and stores it in the cache.
                    byte[] data = null;
                    if (response != null) {
                        try {
                            data = System.Convert.FromBase64String(response.base64Data);
                            // Cached only after decoding succeeds, under the item's upload date,
                            // so the next call with the same item takes the cache path. If
                            // CacheFile throws, data is already set and is still passed to the
                            // callback.
                            Cache.CacheFile(data, fileItem);
                        } catch {
                            if (MinoLioLogSettings.Instance.UserFiles != LoggingMode.Disabled)
                                Debug.LogError("[MKUserFiles] Failed to get texture from response.");
                        }
                    }

                    callback(data);
                });
            }

            if (requestid == -1 && callback != null)
                callback(null);

            return requestid;
        }
        #endregion

        #region MISC

        /// <summary>
        /// Wraps the identifier in a one-element array for the list overload.
        /// </summary>
        public static void GetUserFiles(MKIdentifier userIdentifier, FileListDelegate callback) {
            GetUserFiles(new MKIdentifier[] { userIdentifier }, callback);
        }

        /// <summary>
        /// A missing or empty identifier list fails immediately with a null list, but a missing
        /// callback only logs, since there is nothing to call.
        /// </summary>
        public static void GetUserFiles(MKIdentifier[] userIdentifiers, FileListDelegate callback) {
            if (userIdentifiers == null || userIdentifiers.Length == 0) {
                if (MinoLioLogSettings.Instance.UserFiles != LoggingMode.Disabled)
                    Debug.LogError("[MKUserFiles] Must specify at least one user identifier.");
                if (callback != null)
                    callback(null);
            } else if (callback == null) {
                if (MinoLioLogSettings.Instance.UserFiles != LoggingMode.Disabled)
                    Debug.LogError("[MKUserFiles] Must specify a callback method.");
            } else {
                MinoLio.SendPostRequest("userfiles", null, new MKRequestUserFilesList(userIdentifiers), delegate (MinoLio.Response result) {
                    if (result.IsError) {
                        if (MinoLioLogSettings.Instance.UserFiles != LoggingMode.Disabled)
                            Debug.LogError("[MKUserFiles] Error obtaining list: " + result.error);

                        callback(null);
                    } else {
                        // The list of files in the response is passed straight to the callback.
                        MKUserFileListResponse list = JsonConvert.DeserializeObject<MKUserFileListResponse>(result.json);
                        callback(list.files);
                    }
                });
            }
        }

        public static void DeleteUserFile(MKUserFileItem file, SuccessFailDelegate callback) {
            DeleteUserFiles(new MKUserFileItem[] { file }, callback);
        }

        /// <summary>
        /// files must not be null, since its Length is read without a check.
        /// </summary>
        public static void DeleteUserFiles(MKUserFileItem[] files, SuccessFailDelegate callback) {
            if (UserIdentification.MKUserID.CurrentUser == null) {
                if (MinoLioLogSettings.Instance.UserFiles != LoggingMode.Disabled)
                    Debug.LogError("[MKUserFiles] Cannot upload whilst MKUserID.CurrentUser is null.");

                if (callback != null)
                    callback(false);
            } else {
                string[] filenames = new string[files.Length];
                for (int i = 0; i < files.Length; i++) {
                    filenames[i] = files[i].name;
                    // Cached copies are cleared before the server request is sent, so they are
                    // gone whether or not the server delete succeeds.
                    Cache.ClearCache(files[i]);
                }

                // The request names the current user's id for all files, not each item's owner,
                // along with the collected names.
                MinoLio.SendPostRequest("userfiles", null, new MKRequestUserFilesDelete(UserIdentification.MKUserID.CurrentUser.userId, filenames), delegate (MinoLio.Response result) {
                    if (result.IsError) {
                        if (MinoLioLogSettings.Instance.UserFiles != LoggingMode.Disabled)
                            Debug.LogError("[MKUserFiles] Error deleting file: " + result.error);
                    }

                    // The callback gets true only when the response has no error.
                    if (callback != null)
                        callback(!result.IsError);
                });
            }
        }

        #endregion

        private static int UploadBase64Data(string base64, string name, UploadMode mode, bool isPrivate, SuccessFailDelegate callback) {
            // Maps the caller's flag to the access mode the upload request carries.
            FileAccessMode newFileMode = (isPrivate ? FileAccessMode.IsPrivate : FileAccessMode.IsPublic);
            MKRequestUserFilesUpload body = new MKRequestUserFilesUpload(name, base64, mode, newFileMode);

            return MinoLio.SendPostRequest("userfiles", null, body, delegate (MinoLio.Response result) {
                if (result.IsError) {
                    if (MinoLioLogSettings.Instance.UserFiles != LoggingMode.Disabled)
                        Debug.LogError("[MKUserFiles] Error uploading data: " + result.error);
                }

                if (callback != null)
                    callback(!result.IsError);
            });
        }

        private static int DownloadBase64Data(MKIdentifier userIdentifier, string filename, DownloadDelegate callback) {
            MKRequestUserFileDownload body = new MKRequestUserFileDownload(userIdentifier, filename, -1);

            // An error response calls back with null; otherwise the JSON becomes the response
            // object whose base64Data the public download methods decode.
            return MinoLio.SendPostRequest("userfiles", null, body, delegate (MinoLio.Response result) {
                if (result.IsError) {
                    if (MinoLioLogSettings.Instance.UserFiles != LoggingMode.Disabled)
                        Debug.LogError("[MKUserFiles] Error downloading file: " + result.error);

                    callback(null);
                } else {
                    callback(JsonConvert.DeserializeObject<MKUserFileDownloadResponse>(result.json));
                }
            });
        }
    }
}
