/*
 * Sends JSON POST requests to the configured server through UnityWebRequest, with optional gzip,
 * retries, standard headers and a per-request callback. A public send method first rejects caller
 * headers that clash with the reserved default names. It then builds the full URL and creates a
 * Request, which serializes the body and starts sending at once, and records it in activeRequests
 * so its ID works for progress queries and KillRequest. When a send completes, the Request retries
 * network errors while attempts remain, otherwise leaves activeRequests and turns the reply into a
 * Response. It may also update the server clock offset, and it disposes the web request. Settings
 * and log levels are read from the MinoLioSettings and MinoLioLogSettings assets on each use.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using TorvaRa.Networking.UserIdentification;

namespace TorvaRa.Networking
{
    public static class MinoLio
    {
        /// <summary>
        /// Callback delegate used to activate once a request has completed.
        /// </summary>
        public delegate void RequestCompleteDelegate(Response response);

        /// <summary>
        /// Response class passed to callbacks. Contains error and/or json string.
        /// </summary>
        public class Response
        {
            public string error;
            public string json;

            /// <summary>
            /// On failure the Response carries only error and json stays null, so callers should
            /// check this before reading json.
            /// </summary>
            public bool IsError { get { return !string.IsNullOrEmpty(error); } }
        }

        /// <summary>
        /// One logical request that may span several sends. It owns the current UnityWebRequest and
        /// disposes it before a retry or after the final completion.
        /// </summary>
        private class Request
        {
            /// <summary>
            /// Incremented ID for identifying the associated request.
            /// </summary>
            public int RequestID { get; private set; }

            /// <summary>
            /// Static and shared by all requests. It holds the parsed error body only while one
            /// completion handler runs and is reset to null afterwards.
            /// </summary>
            private static BadRequest sharedBadRequest;

            private readonly bool silenceLogs;
            private readonly string url;
            /// <summary>
            /// Built once in Post and reused by every retry, so the body is serialized and possibly
            /// compressed only once.
            /// </summary>
            private byte[] postBytes;
            /// <summary>
            /// Remaining sends, decremented at the start of each TrySend. Example: with
            /// SendAttempts 3, the three sends leave attempts at 2, 1 and 0, so a third network
            /// error is reported instead of retried.
            /// </summary>
            private int attempts;
            private UnityWebRequest webRequest;
            private UnityWebRequestAsyncOperation asyncOperation;
            private RequestCompleteDelegate onComplete;
            private Dictionary<string, string> headers;
            /// <summary>
            /// Local UTC milliseconds taken just before each send. Used for the logged duration and
            /// for the server clock offset.
            /// </summary>
            private long clientSendTimestamp;

            /// <summary>
            /// Both progress values read 0 while no web request exists.
            /// </summary>
            public float UploadProgress { get { return webRequest == null ? 0f : webRequest.uploadProgress; } }
            public float DownloadProgress { get { return webRequest == null ? 0f : webRequest.downloadProgress; } }

            /// <summary>
            /// Static counter, so IDs start at 0 and grow by one per constructed Request, not per
            /// retry.
            /// </summary>
            private static int NextID = 0;

            /// <summary>
            /// The body is wrapped in MinoLioMessage and serialized with jsonSettings, then gzipped
            /// or UTF-8 encoded. Sending starts here, before the caller adds the request to
            /// activeRequests.
            /// </summary>
            public static Request Post(string url, MKRequestBody requestData, RequestCompleteDelegate onComplete, Dictionary<string, string> headers = null, bool silenceLogs = false)
            {
                Request request = new Request(url, onComplete, silenceLogs)
                {
                    postBytes = GetBodyBytes(JsonConvert.SerializeObject(new MinoLioMessage() { body = requestData }, jsonSettings)),
                    headers = headers,
                };

                request.TrySend();
                return request;
            }

            private Request(string url, RequestCompleteDelegate onComplete, bool ignoreLogs = false)
            {
                RequestID = NextID;
                attempts = MinoLioSettings.Instance.SendAttempts;
                this.onComplete = onComplete;
                this.url = url;
                silenceLogs = ignoreLogs;

                NextID++;
            }

            private void TrySend()
            {
                // Decremented before sending, so attempts counts the sends still allowed after
                // this one.
                attempts--;

                if (!silenceLogs && MinoLioLogSettings.Instance.Requests == LoggingMode.Verbose)
                {
                    Debug.Log("[MinoLio] Attempting request to url: " + url);
                }

                // Put creates a request whose upload handler holds postBytes. The method is then
                // switched, so the server receives a POST with that raw body.
                webRequest = UnityWebRequest.Put(url, postBytes);
                webRequest.method = UnityWebRequest.kHttpVerbPOST;

                // The encoding headers must agree with how postBytes was built. Both choices come
                // from ShouldCompressTraffic, which reads the settings each time it is called.
                if (ShouldCompressTraffic())
                {
                    webRequest.SetRequestHeader("Accept-Encoding", "gzip");
                    webRequest.SetRequestHeader("Content-encoding", "gzip");
                }
                else
                {
                    webRequest.SetRequestHeader("Accept-Encoding", "identity");
                    webRequest.SetRequestHeader("Content-encoding", "identity");
                }

                webRequest.SetRequestHeader("Content-Type", "application/json;");
                webRequest.uploadHandler.contentType = "application/json";

                // Headers are set in this order: defaults, UserId, then caller headers. Names in
                // DefaultHeaders were already rejected by AreHeadersValid, so the caller can only
                // add other names.
                foreach (string key in DefaultHeaders.Keys)
                {
                    webRequest.SetRequestHeader(key, DefaultHeaders[key]);
                }

                //set custom userid request header if we have one
                if(MKUserID.CurrentUser != null)
                {
                    webRequest.SetRequestHeader("UserId", MKUserID.CurrentUser.userId);
                }

                if (headers != null)
                {
                    foreach (string key in headers.Keys)
                    {
                        webRequest.SetRequestHeader(key, headers[key]);
                    }
                }

                // SetOffsetFromRequest measures the round trip from this timestamp and subtracts
                // half of it.
                clientSendTimestamp = MinoLioTime.GetLocalUTCNowTimestamp();
                webRequest.timeout = MinoLioSettings.Instance.RequestTimeoutSeconds;

                asyncOperation = webRequest.SendWebRequest();
                // Each retry creates a new web request and async operation, so this handler is
                // attached once per send.
                asyncOperation.completed += OnRequestComplete;
            }

            private void OnRequestComplete(AsyncOperation operation)
            {
                // failed covers both HTTP error statuses and network errors, but only network
                // errors are retried below.
                bool failed = webRequest.isHttpError || webRequest.isNetworkError;

                if (!silenceLogs && MinoLioLogSettings.Instance.Requests != LoggingMode.None)
                {
                    if (failed)
                    {
                        Debug.LogError($"[MinoLio] Request completed int {MinoLioTime.GetLocalUTCNowTimestamp() - clientSendTimestamp} ms.");
                        Debug.LogError(webRequest.error);
                    }
                    else if (MinoLioLogSettings.Instance.Requests == LoggingMode.Verbose)
                    {
                        Debug.Log($"[MinoLio] Request completed int {MinoLioTime.GetLocalUTCNowTimestamp() - clientSendTimestamp} ms.");
                    }
                }

                // HTTP errors are never retried. The old web request is disposed before TrySend
                // replaces it, and the request stays in activeRequests so its ID keeps working.
                if (webRequest.isNetworkError && attempts > 0)
                {
                    webRequest.Dispose();
                    TrySend();
                    return;
                }

                // Removed before the callback runs, so from inside onComplete this ID is no longer
                // found by KillRequest or the progress queries.
                activeRequests.Remove(this);

                if (onComplete != null)
                {
                    if (failed)
                    {
                        try
                        {
                            // The error body is parsed as BadRequest JSON. A non-empty Message
                            // replaces the transport error text. An empty body, one without
                            // Message, or one that throws while parsing falls back to
                            // webRequest.error.
                            sharedBadRequest = JsonConvert.DeserializeObject<BadRequest>(ExtractJsonFromResponse(webRequest) ?? string.Empty, responseJsonSettings);

                            if (sharedBadRequest != null && !string.IsNullOrEmpty(sharedBadRequest.Message))
                            {
                                if (!silenceLogs && MinoLioLogSettings.Instance.Requests != LoggingMode.None)
                                {
                                    Debug.LogError("[MinoLio] Detailed Error: " + sharedBadRequest.Message);
                                }

                                onComplete(new Response()
                                {
                                    error = sharedBadRequest.Message
                                });
                            }
                            else
                            {
                                onComplete(new Response()
                                {
                                    error = webRequest.error,
                                });
                            }
                        }
                        catch
                        {
                            onComplete(new Response()
                            {
                                error = webRequest.error,
                            });
                        }

                        // Cleared so that a later failure cannot see this message.
                        sharedBadRequest = null;
                    }
                    else
                    {
                        // A successful reply must be wrapped in MKResponseData. An empty body, or one
                        // that is not JSON, is reported as a parse error, even on HTTP 200.
                        MKResponseData responseData = null;
                        try
                        {
                            // responseJsonSettings uses TypeNameHandling.None, so type names
                            // inside the reply do not choose the types that are created.
                            responseData = JsonConvert.DeserializeObject<MKResponseData>(ExtractJsonFromResponse(webRequest) ?? string.Empty, responseJsonSettings);
                        }
                        catch (JsonException)
                        {
                        }
                        if (responseData != null)
                        {
                            // Only a positive serverTimestamp updates the clock offset. A reply
                            // where it is 0 leaves the offset unchanged.
                            if (responseData.serverTimestamp > 0)
                            {
                                MinoLioTime.SetOffsetFromRequest(clientSendTimestamp, responseData);
                            }

                            // The as cast means that if responseData holds anything other than a
                            // string, json is null while error stays webRequest.error.
                            onComplete(new Response()
                            {
                                error = webRequest.error,
                                json = responseData.responseData as string,
                            });
                        }
                        else
                        {
                            onComplete(new Response()
                            {
                                error = "Failed to parse response as MKResponseData."
                            });
                        }
                    }
                }

                // Reached on every non-retry path, after the callback has run.
                webRequest.Dispose();
            }

            /// <summary>
            /// Setting attempts to zero first stops the abort, which shows up as a network error,
            /// from starting a retry. onComplete is cleared, so the completion handler calls no one.
            /// </summary>
            public void Kill()
            {
                attempts = 0;
                onComplete = null;
                webRequest.Abort();
            }

            /// <summary>
            /// Checks if the body of this response is json, compressed json, or neither.
            /// </summary>
            private static string ExtractJsonFromResponse(UnityWebRequest response)
            {
                // Returns null when there is no body, and callers turn that into an empty string
                // for the JSON parser.
                if (response == null || response.downloadHandler == null || response.downloadHandler.data == null || response.downloadHandler.data.Length == 0)
                {
                    return null;
                }

                // A body that starts with the gzip magic bytes is decompressed whatever the
                // response headers say. Any other body is decoded as UTF-8 text.
                if(response.downloadHandler.data[0] == 0x1f && response.downloadHandler.data[1] == 0x8b)
                {
                    return CompressionUtils.DecompressToString(response.downloadHandler.data);
                }

                return encodingSetting.GetString(response.downloadHandler.data);
            }

            private static byte[] GetBodyBytes(string postBody)
            {
                return ShouldCompressTraffic() ? CompressionUtils.Compress(postBody) : encodingSetting.GetBytes(postBody);
            }

            /// <summary>
            /// CompressOnRelease compresses only in non-debug builds. None and any other value mean
            /// no compression.
            /// </summary>
            private static bool ShouldCompressTraffic()
            {
                switch (MinoLioSettings.Instance.Compression)
                {
                    case MinoLioSettings.CompressionMode.CompressOnRelease:
                        return !Debug.isDebugBuild;

                    case MinoLioSettings.CompressionMode.CompressAll:
                        return true;

                    default:
                    case MinoLioSettings.CompressionMode.None:
                        return false;
                }
            }
        }

        private static Encoding encodingSetting = Encoding.UTF8;
        /// <summary>
        /// Used for outgoing bodies. TypeNameHandling.All writes type names into the JSON, and
        /// ReferenceLoopHandling.Ignore skips self-referencing members instead of throwing.
        /// </summary>
        public static JsonSerializerSettings jsonSettings = new JsonSerializerSettings()
        {
            TypeNameHandling = TypeNameHandling.All,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };
        private static JsonSerializerSettings responseJsonSettings = new JsonSerializerSettings()
        {
            TypeNameHandling = TypeNameHandling.None,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };
        /// <summary>
        /// Requests are added by the send methods after Post has already started sending. They are
        /// removed on their final completion or by the kill methods.
        /// </summary>
        private static List<Request> activeRequests = new List<Request>();

        private class BadRequest
        {
            public string Message;
        }

        /// <summary>
        /// Create dictionary as lazy function to prevent requiring the query before first use.
        /// </summary>
        private static Dictionary<string, string> defaultHeaders = null;
        /// <summary>
        /// Built once on first access and then cached for the process. utcOffset is captured at
        /// that moment, and TotalHours.ToString uses the current culture; for example, a +5:30 zone
        /// gives 5.5.
        /// </summary>
        private static Dictionary<string, string> DefaultHeaders
        {
            get
            {
                if (defaultHeaders == null)
                {
                    string version = VersionUtils.GetSafeVersionString(Application.version);

                    //create dictionary
                    defaultHeaders = new Dictionary<string, string>()
                    {
                        { "appVersion", version },
                        { "packedVersion", VersionUtils.GetVersionInteger(version).ToString() },
                        { "platform", MinoLioSettings.Instance.Platform },
                        { "project", Application.productName },
                        { "utcOffset", System.TimeZone.CurrentTimeZone.GetUtcOffset(System.DateTime.UtcNow).TotalHours.ToString() },
                    };
                }

                return defaultHeaders;
            }
        }

        /// <summary>
        /// Unity calls this before the first scene loads.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Init()
        {
            MKConnect.Init();
        }

        /// <summary>
        /// Send a post request to the specified url.
        /// </summary>
        public static int SendPostRequest(string endpoint, Dictionary<string, string> headers, MKRequestBody requestData, RequestCompleteDelegate onComplete)
        {
            return SendPostRequest(ServerType.Default, endpoint, headers, requestData, onComplete);
        }

        /// <summary>
        /// Send a post request to the specified url.
        /// </summary>
        public static int SendPostRequest(ServerType server, string endpoint, Dictionary<string, string> headers, MKRequestBody requestData, RequestCompleteDelegate onComplete)
        {
            // Invalid headers return -1 and no request is made. Real IDs start at 0, so -1 never
            // matches one.
            if (AreHeadersValid(headers))
            {
                var request = Request.Post(GetCompleteUrl(server, endpoint), requestData, onComplete, headers);
                activeRequests.Add(request);
                return request.RequestID;
            }

            return -1;
        }

        /// <summary>
        /// Send a post request that has its log output silenced, used by compliance module.
        /// </summary>
        internal static int SendSilentPost(ServerType server, string endpoint, Dictionary<string, string> headers, MKRequestBody requestData, RequestCompleteDelegate onComplete)
        {
            if (AreHeadersValid(headers))
            {
                var request = Request.Post(GetCompleteUrl(server, endpoint), requestData, onComplete, headers, true);
                activeRequests.Add(request);
                return request.RequestID;
            }

            return -1;
        }

        /// <summary>
        /// Both server types currently read the same Server setting. An empty server leaves
        /// endpoint unchanged. Otherwise exactly one slash is kept at the join: server s/ with
        /// endpoint /e gives s/e, and s with e gives s/e.
        /// </summary>
        private static string GetCompleteUrl(ServerType server, string endpoint)
        {
            string serverUrl = string.Empty;
            switch(server)
            {
                default:
                case ServerType.Default:
                    serverUrl = MinoLioSettings.Instance.Server;
                    break;

                case ServerType.IAPVerification:
                    serverUrl = MinoLioSettings.Instance.Server;
                    break;
            }

            if (string.IsNullOrEmpty(serverUrl))
            {
                return endpoint;
            }

            string format;
            bool serverEndsSlash = serverUrl.EndsWith("/");
            bool endpointStartsSlash = endpoint.StartsWith("/");
            if (serverEndsSlash ^ endpointStartsSlash)
            {
                format = "{0}{1}";
            }
            else if (serverEndsSlash && endpointStartsSlash)
            {
                endpoint = endpoint.Substring(1);
                format = "{0}{1}";
            }
            else
            {
                format = "{0}/{1}";
            }

            return string.Format(format, serverUrl, endpoint);
        }

        /// <summary>
        /// Kills all active requests. Use this onDestroy of parent object to prevent calling a non-existing callbacks.
        /// </summary>
        public static void KillAllRequests()
        {
            // Each Kill aborts its send, and the list is cleared once after the loop rather than
            // changed while it is being iterated.
            foreach (Request request in activeRequests)
            {
                request.Kill();
            }

            activeRequests.Clear();
        }

        public static bool KillRequest(int id)
        {
            // Searches from the end and stops at the first match, since each ID is given to only
            // one Request.
            for (int i = activeRequests.Count - 1; i >= 0; i--)
            {
                if (activeRequests[i].RequestID == id)
                {
                    if (MinoLioLogSettings.Instance.Requests == LoggingMode.Verbose)
                    {
                        Debug.Log($"[MinoLio] Killing request {id}");
                    }

                    activeRequests[i].Kill();
                    activeRequests.RemoveAt(i);
                    return true;
                }
            }

            if(MinoLioLogSettings.Instance.Requests != LoggingMode.None)
            {
                Debug.LogError($"[MinoLio] Failed to locate active request '{id}' to terminate.");
            }
            return false;
        }

        public static float GetUploadProgress(int id)
        {
            // -1 means no active request has this ID, because it finished, was killed or never
            // existed. Active requests report 0 to 1.
            for (int i = activeRequests.Count - 1; i >= 0; i--)
            {
                if (activeRequests[i].RequestID == id)
                {
                    return activeRequests[i].UploadProgress;
                }
            }

            return -1f;
        }

        public static float GetDownloadProgress(int id)
        {
            for (int i = activeRequests.Count - 1; i >= 0; i--)
            {
                if (activeRequests[i].RequestID == id)
                {
                    return activeRequests[i].DownloadProgress;
                }
            }

            return -1f;
        }

        /// <summary>
        /// Every key is checked, so each reserved one is logged, instead of stopping at the first.
        /// The dictionary's default comparer is case-sensitive, so a key differing only in case
        /// from a default header passes.
        /// </summary>
        private static bool AreHeadersValid(Dictionary<string, string> headers)
        {
            bool valid = true;

            if (headers != null && headers.Count > 0)
            {
                foreach (string key in headers.Keys)
                {
                    if (DefaultHeaders.ContainsKey(key))
                    {
                        if (MinoLioLogSettings.Instance.Requests != LoggingMode.None)
                        {
                            Debug.LogError($"[MinoLio] Unable to set header for {key} this header key is reserved.");
                        }

                        valid = false;
                    }
                }
            }

            return valid;
        }
    }
}
