// Scene 1, Home: the root managers of the house, the canvas with every panel, the cameras and the rooms.
using System;
using System.Linq;
using TorvaRa;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Start.Wiring;

namespace Start
{
	public static class HomeScene
	{
		/// <summary>The root managers, each on an object of its name, filled from Resources/Home/(class name).json where there is one.</summary>
		private static readonly Type[] managers =
		{
			typeof(PlayerDataManager), typeof(PlayerManager), typeof(PassiveRewardsManager), typeof(LuckySpinManager),
			typeof(SpecialEventManager), typeof(KittyChestsManager), typeof(ItemPlacement), typeof(RoomSelectionManager), typeof(PawManager),
			typeof(CharacterManager), typeof(KittyAdventuresManager), typeof(SpriteManager), typeof(ItemManager), typeof(KittyManager),
			typeof(LocationManager), typeof(TreeRewardsManager), typeof(TreatsManager), typeof(PurchaseManager), typeof(KittySpawner),
			typeof(KittyGenerator), typeof(HatManager), typeof(HardwareManager), typeof(PlayerInventory), typeof(ExplorationManager),
			typeof(LuresManager), typeof(KittyCardManager), typeof(CatLevelManager), typeof(KittyQuestManager),
			typeof(StoryChainController), typeof(ParticleStorms), typeof(CandyManager), typeof(DailyRewardsManager), typeof(RoomFurnitureLoader),
			typeof(KeepsakesManager), typeof(ScrapbookController), typeof(ToysManager), typeof(ToyInteractionLauncher), typeof(Notifications),
			typeof(SocialManager), typeof(FriendHouseLoader), typeof(LureRewardManager), typeof(FurnitureAudioHelper),
			typeof(AppsFlyerController), typeof(TutorialRoom), typeof(StoryMomentManager),
		};

		public static void Build()
		{
			HomePrefabs.Register();
			Roots(managers);
			UnityEngine.Object.FindObjectOfType<SpriteManager>().Set("transparentSprite", Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero));
			Obj<LockdownManager>("LockdownManager").Set("eventSystem", Obj<UnityEngine.EventSystems.EventSystem>("EventSystem").gameObject);
			HomeHouse.Build();
			Transform canvas = Canvas("Canvas");
			HomePanels.Build(canvas);
			HomeCollectables.Build(canvas);
			Obj<SavingIndicator>("SavingIndicator", canvas, false);

			GameObject[] roots = SceneManager.GetActiveScene().GetRootGameObjects();
			foreach (Component part in roots.SelectMany(r => r.GetComponents<MonoBehaviour>()))
				Data(part);
			HomePrefabs.RegisterNamed(UnityEngine.Object.FindObjectOfType<KittyManager>(), UnityEngine.Object.FindObjectOfType<TreatsManager>());
			HomeExploration.Build(canvas.GetComponentInChildren<MapPanel>(true), UnityEngine.Object.FindObjectOfType<LocationManager>(),
				canvas.GetComponentInChildren<InventoryCatCollectionPanel>(true));
			HomeRewards.Build(canvas);
			HomeEvents.Build(UnityEngine.Object.FindObjectOfType<SpecialEventManager>(), canvas);
			FillBlanks(roots);
			HomeExploration.AfterBlanks(roots);
			HomeEvents.AfterBlanks(roots);
		}

		/// <summary>A canvas with the debug menu that many managers add their entries to.</summary>
		private static Transform Canvas(string name)
		{
			Transform canvas = Obj<Canvas>(name).transform;
			var debugMenu = Obj<DebugMenu>("DebugMenu", canvas, false);
			var templates = Obj("Templates", debugMenu.transform, false).transform;
			debugMenu.Set("buttonTemplate", Obj<KittyTextButton>("DebugButton", templates)).Set("toggleTemplate", Obj<KittyToggleButton>("DebugToggle", templates))
				.Set("buttonsScroll", Scroll("Functions", debugMenu.transform)).Set("togglesScroll", Scroll("Toggles", debugMenu.transform));
			return canvas;
		}

		private static ScrollRect Scroll(string name, Transform parent)
		{
			var scroll = Obj<ScrollRect>(name, parent);
			scroll.content = (RectTransform)Obj("Content", scroll.transform).transform;
			return scroll;
		}
	}
}
