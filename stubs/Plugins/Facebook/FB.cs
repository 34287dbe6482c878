// Stand-in for the Facebook SDK (Facebook.Unity): a sign-in service that stays logged out until a caller sets an access token; the Graph answers only what a test sets.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public enum HttpMethod { GET, POST, DELETE }

	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
		string RawResult { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}

	public interface IGraphResult : IResult
	{
		Texture2D Texture { get; }
	}

	public interface ILoginResult : IResult
	{
	}

	public interface IAppRequestResult : IResult
	{
	}

	public interface IAccessTokenRefreshResult : IResult
	{
	}

	internal partial class Result : IGraphResult, ILoginResult, IAppRequestResult, IAccessTokenRefreshResult
	{
		public string Error { get; set; }
		public bool Cancelled { get; set; }
		public string RawResult { get; set; }
		public Texture2D Texture { get; set; }

		public IDictionary<string, object> ResultDictionary
		{
			get { return MiniJSON.Json.Deserialize(RawResult) as IDictionary<string, object>; }
		}
	}

	public partial class AccessToken
	{
		/// <summary>The signed-in account; null (logged out) until a caller, such as a test, sets one.</summary>
		public static AccessToken CurrentAccessToken { get; set; }

		public string TokenString { get; private set; }
		public string UserId { get; private set; }
		public IEnumerable<string> Permissions { get; private set; }

		public AccessToken(string tokenString, string userId, IEnumerable<string> permissions)
		{
			TokenString = tokenString;
			UserId = userId;
			Permissions = permissions;
		}
	}

	public static partial class FB
	{
		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return AccessToken.CurrentAccessToken != null; }
		}

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			onInitComplete?.Invoke();
		}

		/// <summary>
		/// Empty in this stub, whereas the SDK's ActivateApp logs an app activation event with
		/// Facebook.
		/// </summary>
		public static void ActivateApp()
		{
		}

		/// <summary>No one is here to sign in: cancelled, unless a caller already set an access token.</summary>
		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			AccessToken token = AccessToken.CurrentAccessToken;
			callback?.Invoke(token == null
				? new Result { Cancelled = true, RawResult = "{\"cancelled\":true}" }
				: new Result { RawResult = MiniJSON.Json.Serialize(new Dictionary<string, object> { { "access_token", token.TokenString }, { "user_id", token.UserId } }) });
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
		}

		private static readonly Dictionary<string, Result> graph = new Dictionary<string, Result>();

		/// <summary>What the Graph answers a signed-in account for a path ("/me", "/me/friends", "ID/picture"), set only by a test's own call.</summary>
		public static void SetGraphAnswerForTest(string path, string rawResult, Texture2D texture = null)
		{
			graph[path] = new Result { RawResult = rawResult, Texture = texture };
		}

		/// <summary>
		/// Sends no Graph request: method and formData are ignored, and the answer comes from the
		/// table that SetGraphAnswerForTest fills, looked up by the query with anything after '?'
		/// cut off.
		/// </summary>
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			callback?.Invoke(IsLoggedIn && graph.TryGetValue(query.Split('?')[0], out Result answer) ? answer : NotAvailable());
		}

		/// <summary>
		/// Shows no request dialog: every argument but callback is ignored, and a signed-in caller
		/// always gets a cancelled result.
		/// </summary>
		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			callback?.Invoke(IsLoggedIn ? new Result { Cancelled = true, RawResult = "{\"cancelled\":true}" } : NotAvailable());
		}

		private static Result NotAvailable()
		{
			return new Result { Error = IsLoggedIn ? "No Graph service" : "Not logged in" };
		}

		public static partial class Mobile
		{
			/// <summary>
			/// Unlike the SDK, fetches no new token: the current access token stays as it was.
			/// </summary>
			public static void RefreshCurrentAccessToken(FacebookDelegate<IAccessTokenRefreshResult> callback = null)
			{
				callback?.Invoke(IsLoggedIn ? new Result { RawResult = "{}" } : NotAvailable());
			}
		}
	}
}
