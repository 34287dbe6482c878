using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Start;
using Tests.Networking;
using TorvaRa;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests;

/// <summary>
/// The start's Home: after start-up every panel class of the game opens and hides, each root manager has its Instance,
/// and each other scene loads and comes back to Home, with no exception logged.
/// </summary>
public class HomeTests : HomeTest
{
	public HomeTests(ServerFixture fixture) : base(fixture) { }

	static readonly Type[] managers =
	{
		typeof(KittySpawner), typeof(KittyGenerator), typeof(HatManager), typeof(HardwareManager), typeof(PlayerInventory), typeof(KeepsakeInventory),
		typeof(ToyInventory), typeof(LocationInventory), typeof(ScrapbookInventory), typeof(ExplorationManager), typeof(LuresManager), typeof(MapManager),
		typeof(KittyCardManager), typeof(CatLevelManager), typeof(KittyQuestManager), typeof(StoryChainController), typeof(ParticleStorms),
		typeof(CandyManager), typeof(DailyRewardsManager), typeof(RoomFurnitureLoader), typeof(KeepsakesManager), typeof(ScrapbookController),
		typeof(ToysManager), typeof(ToyInteractionLauncher), typeof(Notifications), typeof(SocialManager), typeof(FacebookManager),
		typeof(SavingIndicator), typeof(HouseController), typeof(MasterCamera), typeof(PlayerManager), typeof(StoryMomentManager),
	};

	[Fact]
	public void EveryPanelOpensAndHidesAndEveryManagerHasItsInstance()
	{
		Boot();
		var members = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.FlattenHierarchy;
		foreach (Type manager in managers)
			Assert.True((manager.GetProperty("Instance", members)?.GetValue(null) ?? manager.GetField("Instance", members).GetValue(null)) is object instance
				&& !(instance is UnityEngine.Object o && o == null), manager.Name);
		var hud = Panel<HUDPanel>();
		RoomManager room = HouseController.Instance.AllRooms()[0];
		// Panels that their callers always configure before showing open through those callers.
		var callers = new Dictionary<Type, Action>
		{
			[typeof(CardRevealPanel)] = hud.ShowCardRevealPanel,
			[typeof(CatSelectionPanel)] = () => CatSelectionPanel.SelectCats("Select", 1, false, cat => true, null, cats => { }),
			[typeof(CollectablePanel)] = Panel<MyStuffPanel>().OnKeepsakesSelected,
			[typeof(GiftBoxRewardsPanel)] = () => Panel<GiftBoxRewardsPanel>().Configure(GiftBoxProgressBar.Gift.Small, new List<IReward<PlayerReward>>()),
			[typeof(KittyIntroductionPanel)] = () => Panel<KittyIntroductionPanel>().IntroduceKitty(PlayerKitties.Instance.Jude),
			[typeof(ProfilePanel)] = () => Panel<ProfilePanel>().ConfigureKitty(PlayerKitties.Instance.Jude),
			[typeof(RenovatePanel)] = () => Panel<RenovatePanel>().Configure(room),
			[typeof(SpecialCatPanel)] = () => Panel<SpecialCatPanel>().ShowWithKitty(KittyManager.Instance.Tipple),
			[typeof(ExplorationPanel)] = () => PanelManager.CreatePanelInstance<ExplorationPanel>(PanelManager.Instance.ScalarParent)
				.Configure(LocationManager.Instance.Locations[0], PlayerKitties.Instance.Jude, new List<IReward<PlayerReward>>()),
			[typeof(RoomInfoPanel)] = room.RoomInfoPanel.Show,
		};
		// The lures panel opens from the map's locations once the tutorial is done (J27's test), the story overview with a story chain (J30's).
		foreach (Type type in HomePanels.PanelTypes().Except(new[] { typeof(StoryOverviewPanel), typeof(LuresPanel), typeof(ToyUIPanel), typeof(FriendsHousePanel) }))
		{
			// Shown (or already on screen); a panel with nothing to show, as EventCatPanel with no event running, hides itself again.
			bool shown = PanelManager.Instance.ActivePanels.Any(type.IsInstanceOfType);
			PanelManager.PanelEventDelegate seen = panel => shown |= type.IsInstanceOfType(panel);
			PanelManager.Instance.onPanelShown += seen;
			(callers.TryGetValue(type, out Action open) ? open : PanelManager.Instance.GetPanel(type).Show)();
			Frames(3);
			PanelManager.Instance.onPanelShown -= seen;
			Assert.True(shown, type.Name);
			foreach (Panel panel in PanelManager.Instance.ActivePanels.Where(type.IsInstanceOfType).ToList())
				panel.Hide();
			Frames(10);
			Assert.DoesNotContain(PanelManager.Instance.ActivePanels, type.IsInstanceOfType);
		}
		Assert.DoesNotContain("Exception:", Log);
	}

	[Fact]
	public void EachOtherSceneLoadsAndHomeComesBackClean()
	{
		Boot();
		// A cat of the player's, generated and kept in a room of the house, to play with in the toy room.
		var cat = KittyGenerator.Instance.GenerateNewKittyAttributes(KittyController.Gender.Female, HouseController.Instance.RoomsRenovated[0].RoomNumber);
		cat.owned = cat.placed = true;
		PlayerKitties.Instance.SaveCats();
		VisitAndReturn(() => FriendHouseLoader.Instance.LoadFriendData("friend"), "FriendHouse", () => UnityEngine.Object.FindObjectOfType<FriendsHousePanel>().ReturnHomePressed());
		VisitAndReturn(() => ToyInteractionLauncher.Instance.PrepareToyInteraction(ToyInteractionManager.ToyInteractionTypes.LaserPointer, cat.roomNumber, cat),
			Utils.Scenes.ToyHome, () => UnityEngine.Object.FindObjectOfType<ToyUIPanel>().Exit());
		Assert.Equal(cat.catId, MasterCamera.Instance.CurrentKittyCamKitty?.Attributes.catId);
		VisitAndReturn(() => RemoteDataReplace.ResolveWithRemoteData(type => { }), "RemoteDataReplace", null);
		VisitAndReturn(() => SceneManager.LoadScene("DeleteDataScene"), "Splash", () => Launcher.AfterFrame(true));
		Assert.DoesNotContain("Exception:", Log);
	}

	[Fact]
	public void TypedLinesReachHandlersInputFieldsTheBackKeyAndTheWorld()
	{
		Boot();
		Type("HUDPanel.ShowSettingsPanel");
		Assert.Contains("panel shown: SettingsPanel", Seen);
		Type("SupportPanel.Show");
		Type("type emailInput me@example.com");
		Assert.Equal("me@example.com", Panel<SupportPanel>().Get<TMPro.TMP_InputField>("emailInput").text);
		Type("back");
		Type("back");
		Assert.Contains("panel hidden: SettingsPanel", Seen);
		// The locked entrance hall shows what unlocks it.
		Type("tap FY01");
		Assert.Contains(UnityEngine.Object.FindObjectsOfType<RenovateInfo>(), info => info.lockedInfo.gameObject.activeSelf);
		// A handler that throws (a gift box's rewards closed with none given) is logged as the engine logs it, and the start goes on.
		Type("GiftBoxRewardsPanel.OnDone");
		Assert.Contains("Exception: System.NullReferenceException", Log);
		// With no panel open the back key asks whether to quit, and quitting ends the start.
		Type("back");
		Assert.Contains("panel shown: CloseAppPanel", Seen);
		Type("CloseAppPanel.CloseApp");
		Assert.True(EngineHost.QuitRequested);
	}

	static void VisitAndReturn(Action leave, string scene, Action back)
	{
		leave();
		Assert.True(EngineHost.RunUntil(() => SceneManager.GetActiveScene().name == scene, 10f), scene);
		Frames(10);
		back?.Invoke();
		Assert.True(Until(() => SceneManager.GetActiveScene().name == Utils.Scenes.Home && HouseController.Instance != null, 30f));
		Frames(10);
	}
}
