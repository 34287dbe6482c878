// Stand-in for the Unity engine's Social API (UnityEngine.SocialPlatforms), a sign-in service: no platform is reached, so the user stays signed out: no registry serves Unity.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface IAchievement { }
	public interface IScore { }

	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
		void LoadFriends(Action<bool> callback);
	}
}

namespace UnityEngine.SocialPlatforms.Impl
{
	/// <summary>Signed out: there is no platform to sign in to, so every request answers failure.</summary>
	public partial class LocalUser : ILocalUser
	{
		public bool authenticated => false;
		public void Authenticate(Action<bool> callback) => callback?.Invoke(false);
		public void LoadFriends(Action<bool> callback) => callback?.Invoke(false);
	}
}

namespace UnityEngine
{
	public static partial class Social
	{
		public static ILocalUser localUser { get; } = new SocialPlatforms.Impl.LocalUser();

		public static void LoadAchievements(Action<IAchievement[]> callback) => callback?.Invoke(new IAchievement[0]);
		public static void LoadScores(string leaderboardID, Action<IScore[]> callback) => callback?.Invoke(new IScore[0]);
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) => callback?.Invoke(false);
		public static void ReportScore(long score, string board, Action<bool> callback) => callback?.Invoke(false);
		public static void ShowAchievementsUI() { }
		public static void ShowLeaderboardUI() { }
	}
}
