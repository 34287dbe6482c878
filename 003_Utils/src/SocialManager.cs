/*
 * Singleton wrapper around Unity's Social API. ConfigureGameCenter starts local-user
 * authentication and only logs the result. The report, load and show calls forward straight to
 * Social. Apart from the empty-achievements log, their callbacks do nothing with the results.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using TorvaRa;

public class SocialManager : MonoBehaviour
{
	public static SocialManager Instance { get; private set; }
	
	private void Awake()
	{
		// The first instance to wake keeps Instance. Later copies are not registered but are not
		// destroyed.
		if(Instance != null)
		{
			return;
		}

		Instance = this;
	}

	public bool HasAuthenticated
	{
		get
		{
			// Reads the live value from Social.localUser on every access and does not cache it.
			return Social.localUser.authenticated;
		}
	}

	public void ConfigureGameCenter()
	{
		Social.localUser.Authenticate(ProcessAuthentication);
	}

	private void ProcessAuthentication(bool success)
	{
		if(success)
		{
			MKLog.Log("Authentication successful");
		}
		else
		{
			MKLog.Log("Authentication failed");
		}
	}

	private void LoadFriends()
	{
		Social.localUser.LoadFriends(delegate(bool success) {
		});
	}

	private void LoadAchievements()
	{
		Social.LoadAchievements(delegate(IAchievement[] achievements) {
			// Logs when the platform returns an empty achievement list.
			if(achievements.Length == 0)
			{
				MKLog.Log("No achievements found");
			}
		});
	}

	private void LoadScores(string leaderboardId)
	{
		Social.LoadScores(leaderboardId, delegate(IScore[] scores) {
		});
	}

	public void ReportProgress(string achievementId, double progress)
	{
		Social.ReportProgress(achievementId, progress, delegate(bool success) {
		});
	}

	public void ReportScore(long score, string leaderboardId)
	{
		Social.ReportScore(score, leaderboardId, delegate(bool success) {
		});
	}

	public void ShowAchievements()
	{
		Social.ShowAchievementsUI();
	}

	public void ShowLeaderboard()
	{
		Social.ShowLeaderboardUI();
	}

	public void ConfigureFacebook()
	{

	}
}
