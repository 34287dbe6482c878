/*
 * Plays one tutorial quest through KittyQuestManager. The quest is read from JSON into an
 * FtuTriggerQuestFactory, started in the FTU slot and completed by the BuySeat trigger. It is then
 * claimed for its gem reward, which brings a gem storm, and a second copy is skipped for gems. The
 * scene objects that the manager and the storm use are added first.
 */
using TorvaRa;
using UnityEngine;
using Xunit;

namespace Game
{
	public class QuestTests : GameTest
	{
		/// <summary>
		/// A tutorial quest: buy a seat, 10 gems as its reward, 5 gems to skip.
		/// </summary>
		private const string BuySeatQuest = @"{
			""questClass"": 0, ""questTitle"": ""BuySeat"", ""trigger"": 4,
			""questRequirements"": { ""one"": { ""available"": true, ""text"": ""Buy a seat"" }, ""plural"": { ""available"": true, ""text"": ""Buy seats"" } },
			""tiers"": [ { ""minLevel"": 1, ""maxLevel"": 80, ""requiredMin"": 1, ""requiredMax"": 2,
				""skipCost"": { ""type"": 1, ""amount"": 5 },
				""reward"": { ""rewards"": [ { ""type"": 1, ""amount"": 10 } ] } } ]
		}";

		[Fact]
		public void ACompleteQuestIsClaimedForItsRewardAndAnotherIsSkippedForGems()
		{
			AddDebugMenu();
			var currency = Add<PlayerCurrency>();
			Add<PlayerLevel>();
			AddGemStorms();
			var manager = Add<KittyQuestManager>();
			EngineHost.Step();
			currency.Gems.Value = 20;
			var factory = ScriptableObject.CreateInstance<FtuTriggerQuestFactory>();
			// FromJsonOverwrite fills the factory's serialized fields from the quest text.
			JsonUtility.FromJsonOverwrite(BuySeatQuest, factory);

			// The slot id for the FTU class; both quests below go into this one slot.
			long slot = KittyQuestManager.GetQuestSlotID(KittyQuest.QuestClasses.FTU);
			manager.Quests.StartQuest(factory.GenerateQuest(), slot);
			Assert.False(manager.AnyQuestsReadyToClaim());
			manager.TriggerFTUProgresS(FtuTriggerQuestFactory.FTUQuestTrigger.BuySeat);
			// A single BuySeat trigger is enough to make the quest claimable.
			Assert.True(manager.AnyQuestsReadyToClaim());

			manager.ClaimQuest(slot, new Vector3(100, 100, 0));
			Assert.Null(manager.Quests.GetQuest(slot));
			Assert.Equal(1, manager.TotalQuestsCompleted.Value);
			// The starting 20 gems plus the reward's 10.
			Assert.Equal(30, currency.Gems.Value);
			// Claiming creates a GemStorm object, which must be gone within five seconds of steps.
			Assert.NotNull(GameObject.Find("GemStorm"));
			Assert.True(EngineHost.RunUntil(() => GameObject.Find("GemStorm") == null, 5f));

			manager.Quests.StartQuest(factory.GenerateQuest(), slot);
			manager.SkipQuest(slot);
			Assert.Null(manager.Quests.GetQuest(slot));
			// A skip does not raise the completed count.
			Assert.Equal(1, manager.TotalQuestsCompleted.Value);
			// The 30 gems less the skip cost of 5.
			Assert.Equal(25, currency.Gems.Value);
			// With the slot empty again, the saved quests are an empty object.
			Assert.Equal("{}", MKPlayerPrefs.GetString("KittyQuestManager_Quests"));
		}

		/// <summary>
		/// ParticleStorms with a gem storm prefab, and the UI camera and hardware button its Awake looks for.
		/// </summary>
		private static void AddGemStorms()
		{
			new GameObject("UICamera").AddComponent<Camera>();
			var particle = new GameObject("Particle").AddComponent<ManagedImage>();
			var storm = Add<ParticleStorm>(("particle", particle));
			// Named apart from "GemStorm", so the Find calls in the test match only the storm the
			// claim creates, not this template.
			storm.name = "GemStormPrefab";
			// The particle sits under the storm, as in a prefab.
			particle.transform.SetParent(storm.transform);
			Add<ParticleStorms>(
				("gemPrefab", storm),
				("gemTarget", new GameObject("GemCounter").transform),
				("hardwareTarget", Add<KittyButton>().transform));
		}
	}
}
