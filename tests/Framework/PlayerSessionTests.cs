/*
 * Checks that each StartSession counts a session, but days played rise only when the stored
 * last-played date is from an earlier day.
 */
using System;
using TorvaRa;
using Xunit;

namespace Framework
{
	public class PlayerSessionTests : FrameworkTest
	{
		[Fact]
		public void EachLaunchCountsASessionAndEachDayPlayedOnce()
		{
			PlayerSession.StartSession();
			PlayerSession.StartSession();
			Assert.Equal(2, MKAnalytics.SessionManager.SessionCount);
			Assert.Equal(1, MKAnalytics.SessionManager.DaysPlayed);

			// A stored date one day back makes the next launch count as a new day.
			MKPlayerPrefs.SetDate("PlayerSession_LastPlayedDate", DateTime.Now.AddDays(-1));
			PlayerSession.StartSession();
			Assert.Equal(3, MKAnalytics.SessionManager.SessionCount);
			Assert.Equal(2, MKAnalytics.SessionManager.DaysPlayed);
		}
	}
}
