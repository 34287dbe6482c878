using Facebook.Unity;
using MinoLioServer;
using Tests.Networking;
using TorvaRa.Networking.UserIdentification;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using IdType = TorvaRa.Networking.UserIdentification.UserDataSyncServiceIdType;

namespace Tests;

/// <summary>J42 Facebook sign-in, friends and a friend's house; J43 the platform's achievements, signed out.</summary>
public class FriendsTests : HomeTest
{
	public FriendsTests(ServerFixture fixture) : base(fixture) { }

	static int Coins => PlayerCurrency.Instance.Coins.Value;

	[Fact]
	public void J42_SignedInThePlayerGetsTheBonusTheLinkAndFriendsWhoseHouseCanBeVisited()
	{
		Boot();
		Assert.True(Until(() => MKUserID.CurrentUser != null));
		int coins = Coins;
		// Nobody signs in on the stand-in: the login is cancelled, and nothing is given.
		Type("FacebookConnectPanel.LoginPressed");
		Assert.Contains("User cancelled login", Log);
		Assert.Equal(coins, Coins);

		AccessToken.CurrentAccessToken = new AccessToken("token", "900", new[] { "public_profile", "user_friends" });
		FB.SetGraphAnswerForTest("/me", "{\"first_name\":\"Sam\"}");
		FB.SetGraphAnswerForTest("/me/picture", "{}", new Texture2D(128, 128));
		FB.SetGraphAnswerForTest("/me/friends", "{\"data\":[{\"name\":\"Ann\",\"id\":\"101\"},{\"name\":\"Bob\",\"id\":\"102\"}]}");
		try
		{
			Type("FacebookConnectPanel.LoginPressed");
			Assert.True(Until(() => FacebookManager.Instance.FacebookConnectedToMinoLio));
			// One link request while the first is in flight, and a second manager, as a reloaded scene brings, stays out.
			var second = new GameObject("FacebookManager").AddComponent<FacebookManager>();
			Frames(30);
			Assert.Single(System.Text.RegularExpressions.Regex.Matches(Log, "MinoLio FB connection succeeded"));
			Assert.True(second == null && FacebookManager.Instance.FacebookConnectedToMinoLio);
			Assert.Equal(MKUserID.CurrentUser.userId, Server.State.identifiers[MinoLioStandInServer.Key(IdType.Facebook, "900")]);
			Assert.Equal(("Sam", coins + 7500), (FacebookManager.Instance.FirstName, Coins));
			// A second login gives no second bonus and lists the same two friends, not four.
			Type("FacebookConnectPanel.LoginPressed");
			Assert.Equal((coins + 7500, 2), (Coins, FacebookManager.Instance.FriendsList.Count));

			Type("FriendsPanel.Show");
			Assert.Contains("totalFriends: Panels/FriendsPanel/TotalFriends/Text: 2", Seen);
			Type("FacebookFriendCell[Ann].VisitButtonPressed");
			Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == "FriendHouse", 10f));
			Frames(10);
			Assert.NotNull(GameObject.Find("Boots(Clone)"));
			Type("FriendsHousePanel.ReturnHomePressed");
			Assert.True(Until(() => SceneManager.GetActiveScene().name == Utils.Scenes.Home && HouseController.Instance != null, 30f));
			Frames(10);

			// The next run restores the session with a token refresh, and links it again.
			EngineHost.Reset();
			Start.Launcher.Boot();
			Assert.True(Until(() => FacebookManager.Instance != null && FacebookManager.Instance.FacebookConnectedToMinoLio));
			Assert.DoesNotContain("Exception:", Log);
		}
		finally
		{
			AccessToken.CurrentAccessToken = null;
		}
	}

	[Fact]
	public void J43_ThePlatformsAchievementsAnswerSignedOutAndRunClean()
	{
		Boot();
		Type("SocialManager.ConfigureGameCenter");
		Assert.Contains("Authentication failed", Log);
		Assert.False(SocialManager.Instance.HasAuthenticated);
		SocialManager.Instance.ReportProgress("first_cat", 100.0);
		SocialManager.Instance.ReportScore(10, "coins");
		Type("SocialManager.ShowAchievements");
		Type("SocialManager.ShowLeaderboard");
		Assert.DoesNotContain("Exception:", Log);
	}
}
