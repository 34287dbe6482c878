// Scene 1, Home: the root managers of the house and what the start-up reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TorvaRa;
using UnityEngine;
using UnityEngine.UI;
using static Start.Wiring;

namespace Start
{
	public static class HomeScene
	{
		public static void Build()
		{
			Transform canvas = Obj<Canvas>("Canvas").transform;
			var debugMenu = Obj<DebugMenu>("DebugMenu", canvas, false);
			var templates = Obj("Templates", debugMenu.transform, false).transform;
			var buttonTemplate = Obj<KittyTextButton>("DebugButton", templates);
			var toggleTemplate = Obj<KittyToggleButton>("DebugToggle", templates);
			debugMenu.Set("buttonTemplate", buttonTemplate.Set("buttonText", Text("Label", buttonTemplate.transform)))
				.Set("toggleTemplate", toggleTemplate.Set("text", Text("Label", toggleTemplate.transform)))
				.Set("buttonsScroll", Scroll("Functions", debugMenu.transform))
				.Set("togglesScroll", Scroll("Toggles", debugMenu.transform));

			Transform panels = Obj<PanelManager>("PanelManager", canvas).transform;
			var hud = Obj<HUDPanel>("HUDPanel", panels, false);
			hud.Set("specialDealContainer", Obj("SpecialDeals", hud.transform))
				.Set("furniturePurchasePopup", Obj<FurniturePurchasePopup>("FurniturePurchasePopup", hud.transform));
			var quests = Obj<QuestPopupPanel>("QuestPopupPanel", panels, false);
			var reminder = Obj<StoryMomentReminder>("Reminder", quests.transform);
			quests.Set("storyMomementReminder", reminder.Set("reminderText", Text("Text", reminder.transform))
				.Set("tick", Obj("Tick", reminder.transform)).Set("animator", reminder.gameObject.AddComponent<Animator>()));
			Obj<MapPanel>("MapPanel", panels, false);
			Obj<ConflictResolverPanel>("ConflictResolverPanel", panels, false);
			var dialogue = Obj<DialoguePanel>("DialoguePanel", panels, false);
			dialogue.Set("characterImage", Obj<ManagedImage>("Portrait", dialogue.transform)).Set("characterName", Text("Name", dialogue.transform))
				.Set("dialogueText", Text("Dialogue", dialogue.transform));
			Button("Continue", dialogue.transform, dialogue.CloseDialogue);

			Obj<PassiveRewardsManager>("PassiveRewardsManager");
			var house = Obj<HouseController>("HouseController");
			var rooms = Obj("Rooms", house.transform).transform;
			house.Set("roomTransform", rooms).Set("pendingManager", Obj<PendingManager>("PendingManager"));
			var renovateInfo = Obj<RenovateInfo>("RenovateInfo", Obj("Prefabs", null, false).transform);
			renovateInfo.lockedInfo = Text("Locked", renovateInfo.transform);
			renovateInfo.Set("unlockedImage", Obj("Unlocked", renovateInfo.transform)).Set("constructionTimer", Obj("Renovating", renovateInfo.transform))
				.Set("roomName", Text("RoomName", renovateInfo.transform)).Set("progressSlider", Obj<Slider>("Progress", renovateInfo.transform))
				.Set("progressTime", Text("TimeLeft", renovateInfo.transform)).Set("gemCostText", Text("GemCost", renovateInfo.transform));
			foreach (TextAsset room in Files<TextAsset>("Home/Rooms"))
			{
				var manager = Obj<RoomManager>(room.name, rooms);
				foreach (MonoBehaviour part in manager.GetComponents<MonoBehaviour>())
					JsonUtility.FromJsonOverwrite(room.text, part);
				manager.Set("renovateInfoPrefab", renovateInfo.gameObject)
					.Set("roomSelectionOverlay", Obj<Renderer>("SelectionOverlay", manager.transform).gameObject.AddComponent<RoomSelectionOverlay>());
			}

			Data(Obj<PlayerDataManager>("PlayerDataManager"));
			Data(Obj<PlayerManager>("PlayerManager").GetComponent<PlayerLevel>());
			Roots(typeof(LuckySpinManager), typeof(SpecialEventManager), typeof(KittyChestsManager),
				typeof(ItemPlacement), typeof(RoomSelectionManager), typeof(PawManager), typeof(CharacterManager), typeof(KittyAdventuresManager));

			Obj<SpriteManager>("SpriteManager").Set("transparentSprite", Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero));
			Obj<LockdownManager>("LockdownManager").Set("eventSystem", Obj<UnityEngine.EventSystems.EventSystem>("EventSystem").gameObject);
			var cameras = Obj<MasterCamera>("MasterCamera");
			var panNode = Obj<CameraNode>("PanNode", cameras.transform);
			panNode.cameraPosition = Obj("PanPosition", panNode.transform).transform;
			var follow = Obj("CamFollow").transform;
			var walls = Obj<HideWalls>("HideWalls", cameras.transform);
			var mainCam = Obj<Camera>("MainCamera", walls.transform);
			mainCam.tag = "MainCamera";
			cameras.gameObject.AddComponent<CameraFollow>().Set("followTarget", follow);
			cameras.Set("defaultPanNode", panNode).Set("camFollowObject", follow).Set("hideWalls", walls).Set("mainCam", mainCam)
				.Set("worldSpaceUICam", Obj<Camera>("WorldSpaceUICamera", walls.transform)).Set("photoCam", Obj<Camera>("PhotoCamera", walls.transform))
				.Set("cameraFollow", cameras.GetComponent<CameraFollow>()).Set("mansionOverlay", Obj("MansionOverlay", cameras.transform, false).transform);
			Obj<ItemManager>("ItemManager").Set("shopItems", Files<ShopFurnitureItem>("Furniture").ToList<ShopItem>());
			Obj<KittyManager>("KittyManager").Set("kitties", Files<KittyItem>("Cats"));
			Obj<LocationManager>("LocationManager").Set("locations", Files<LocationItem>("Locations"));
			var welcome = Resources.Load<StoryMomentGroupIntro>("StoryMoments/WelcomeFTU")
				.Set("initialFurniture", Resources.Load<TextAsset>("StoryMoments/InitialFurniture"))
				.Set("storyMoments", new List<StoryMoment> { Resources.Load<StoryMomentDialogue>("StoryMoments/IntroWelcome"),
					Resources.Load<StoryMomentDialogue>("StoryMoments/IntroFreeplayToLevel6") });
			Obj<StoryMomentManager>("StoryMomentManager").Set("storyMomentGroups", new List<StoryMomentGroup> { welcome })
				.Set("anytimeStoryMomentGroup", ScriptableObject.CreateInstance<StoryMomentGroupAnyTime>());
			Obj<TreeRewardsManager>("TreeRewardsManager").Set("externalTreesParent", Obj("Trees").transform);
			Obj<TreatsManager>("TreatsManager").Set("treats", Files<TreatItem>("Treats"));
			var purchases = Obj<PurchaseManager>("PurchaseManager");
			foreach (IAPItem item in Files<IAPItem>("IAP"))
				purchases.Set(item.name, item);
		}

		/// <summary>Fills the component from Resources/Home/(its class name).json, as the scene holds its values.</summary>
		private static void Data(Component component)
		{
			JsonUtility.FromJsonOverwrite(Resources.Load<TextAsset>("Home/" + component.GetType().Name).text, component);
		}

		/// <summary>The assets of a folder under Resources, one JSON file each, by file name.</summary>
		private static List<T> Files<T>(string folder) where T : UnityEngine.Object
		{
			return Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", folder), "*.json").OrderBy(f => f)
				.Select(f => Resources.Load<T>(folder + "/" + Path.GetFileNameWithoutExtension(f))).ToList();
		}

		private static TMPro.TextMeshProUGUI Text(string name, Transform parent) => Obj<TMPro.TextMeshProUGUI>(name, parent);

		private static ScrollRect Scroll(string name, Transform parent)
		{
			var scroll = Obj<ScrollRect>(name, parent);
			scroll.content = (RectTransform)Obj("Content", scroll.transform).transform;
			return scroll;
		}
	}
}
