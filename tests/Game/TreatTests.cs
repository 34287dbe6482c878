using TorvaRa;
using UnityEngine;
using Xunit;

namespace Game
{
	public class TreatTests : GameTest
	{
		[Fact]
		public void TreatsAreSavedAndLoadedAgain()
		{
			AddTreatsManager("Cookie", "Cupcake");
			var treats = Add<PlayerTreats>();
			treats.LoadTreats();
			Assert.Equal(0, treats.GetTreat("Cookie").amount);
			Assert.Null(treats.GetTreat("Pizza"));

			treats.GetTreat("Cookie").amount += 4;
			treats.SaveTreats();

			// After a restart a new treat type has come in; the saved stock is kept.
			EngineHost.Reset();
			AddTreatsManager("Cookie", "Cupcake", "JellyMice");
			treats = Add<PlayerTreats>();
			treats.LoadTreats();
			Assert.Equal(4, treats.GetTreat("Cookie").amount);
			Assert.Equal(0, treats.GetTreat("Cupcake").amount);
			Assert.Equal(0, treats.GetTreat("JellyMice").amount);
		}
	}
}
