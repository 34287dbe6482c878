/*
 * Checks that an observer hears only real changes of the value, and nothing once it is removed.
 */
using TorvaRa;
using Xunit;

namespace Framework
{
	public class ObservableTests
	{
		[Fact]
		public void ObserversHearEachChangeUntilRemoved()
		{
			var coins = new Observable<int>();
			int changes = 0;
			ValueChangedEvent observer = () => changes++;
			coins.AddObserver(observer);

			coins.Value = 5;
			// Setting the same value again raises no change.
			coins.Value = 5;
			Assert.Equal(1, changes);
			Assert.Equal(5, (int)coins);

			coins.RemoveObserver(observer);
			coins.Value = 6;
			Assert.Equal(1, changes);
		}
	}
}
