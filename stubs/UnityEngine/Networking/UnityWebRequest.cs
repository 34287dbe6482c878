// Stand-in for the Unity engine's UnityWebRequest: no registry serves Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	/// <summary>
	/// One HTTP exchange over HttpClient. The response body is kept raw (no automatic decompression).
	/// Completion (the results and the operation's completed event) is posted to the frame loop, so it
	/// lands on a later EngineHost.Step and never inside SendWebRequest.
	/// </summary>
	public partial class UnityWebRequest : IDisposable
	{
		public const string kHttpVerbPOST = "POST";
		private const string kHttpVerbGET = "GET";
		private const string kHttpVerbPUT = "PUT";

		private static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseCookies = false }) { Timeout = Timeout.InfiniteTimeSpan };

		private readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
		private CancellationTokenSource cancel;
		private bool aborted;
		private bool isDone;
		private long responseCode;

		private readonly string url;
		public string method { get; set; }
		/// <summary>Seconds; 0 waits for ever.</summary>
		public int timeout { get; set; }
		public UploadHandler uploadHandler { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		public bool isNetworkError { get; private set; }
		public bool isHttpError => responseCode >= 400;
		public string error { get; private set; }
		public float uploadProgress { get; private set; }
		public float downloadProgress { get; private set; }

		public UnityWebRequest(string url, string method)
		{
			this.url = url;
			this.method = method;
		}

		public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc) => new UnityWebRequest(uri, kHttpVerbGET)
		{
			downloadHandler = new DownloadHandlerAssetBundle(),
		};

		public static UnityWebRequest Put(string url, byte[] bodyData) => new UnityWebRequest(url, kHttpVerbPUT)
		{
			uploadHandler = new UploadHandlerRaw(bodyData),
			downloadHandler = new DownloadHandlerBuffer(),
		};

		/// <summary>A later value for the same name replaces the earlier one.</summary>
		public void SetRequestHeader(string name, string value)
		{
			if (string.IsNullOrEmpty(name))
				throw new ArgumentException("Header name is empty", nameof(name));
			headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
			headers.Add(new KeyValuePair<string, string>(name, value ?? string.Empty));
		}

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			if (cancel != null)
				throw new InvalidOperationException("UnityWebRequest has already been sent");
			var operation = new UnityWebRequestAsyncOperation();
			cancel = new CancellationTokenSource();
			if (timeout > 0)
				cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
			Task.Run(() => Exchange(cancel.Token)).ContinueWith(t => EngineHost.Post(() =>
			{
				// The outcome is applied on the main thread, so nothing changes between frames.
				(long code, byte[] body, string failure) = t.Result;
				responseCode = code;
				isNetworkError = aborted || failure != null;
				error = aborted ? "Request aborted" : failure ?? (isHttpError ? "HTTP/1.1 " + code + " " + ReasonOf(code) : null);
				downloadHandler?.SetData(body);
				if (!isNetworkError)
					uploadProgress = downloadProgress = 1f;
				isDone = true;
				operation.SetDone();
			}));
			return operation;
		}

		private HttpRequestMessage BuildMessage()
		{
			var message = new HttpRequestMessage(new HttpMethod(method), url);
			byte[] body = uploadHandler?.data;
			if (body != null)
			{
				message.Content = new ByteArrayContent(body);
				if (!string.IsNullOrEmpty(uploadHandler.contentType))
					message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
			}
			foreach (var h in headers)
			{
				// Content headers (Content-Type, Content-Encoding, ...) belong to the body.
				if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value) && message.Content != null)
				{
					message.Content.Headers.Remove(h.Key);
					message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
				}
			}
			return message;
		}

		/// <summary>Runs off the main thread: returns the status code and body, or a failure text when no reply arrived.</summary>
		private async Task<(long, byte[], string)> Exchange(CancellationToken token)
		{
			try
			{
				using (HttpRequestMessage message = BuildMessage())
				using (HttpResponseMessage response = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token))
				{
					uploadProgress = 1f;
					long? length = response.Content.Headers.ContentLength;
					var body = new MemoryStream();
					using (Stream stream = await response.Content.ReadAsStreamAsync(token))
					{
						var buffer = new byte[16384];
						int read;
						while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
						{
							body.Write(buffer, 0, read);
							if (length > 0)
								downloadProgress = Math.Min(1f, body.Length / (float)length.Value);
						}
					}
					return ((long)response.StatusCode, body.ToArray(), null);
				}
			}
			catch (OperationCanceledException)
			{
				return (0, null, aborted ? "Request aborted" : "Request timeout");
			}
			catch (Exception e)
			{
				return (0, null, "Cannot connect to destination host: " + (e.InnerException ?? e).Message);
			}
		}

		private static string ReasonOf(long code) => new HttpResponseMessage((System.Net.HttpStatusCode)code).ReasonPhrase ?? "Unknown";

		/// <summary>Stops a request in flight; it then completes with a network error.</summary>
		public void Abort()
		{
			if (cancel == null || isDone)
				return;
			aborted = true;
			cancel.Cancel();
		}

		public void Dispose()
		{
			Abort();
		}
	}

	/// <summary>Completed through EngineHost.Post once the HTTP exchange has finished.</summary>
	public partial class UnityWebRequestAsyncOperation : AsyncOperation
	{
	}
}
