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
			debugMenu.Set("buttonTemplate", buttonTemplate.Set("buttonText", Obj<TMPro.TextMeshProUGUI>("Label", buttonTemplate.transform)))
				.Set("toggleTemplate", toggleTemplate.Set("text", Obj<TMPro.TextMeshProUGUI>("Label", toggleTemplate.transform)))
				.Set("buttonsScroll", Scroll("Functions", debugMenu.transform))
				.Set("togglesScroll", Scroll("Toggles", debugMenu.transform));

			var panels = Obj<TorvaRa.PanelManager>("PanelManager", canvas);

			var rooms = Obj("Rooms").transform;
			var house = Obj<HouseController>("HouseController");
			house.Set("roomTransform", rooms);

			Roots( typeof(PlayerManager), typeof(PlayerDataManager), typeof(ItemManager), typeof(HatManager),
				typeof(HardwareManager), typeof(PlayerInventory), typeof(KittyManager), typeof(KittySpawner),
				typeof(StoryMomentManager), typeof(PendingManager), typeof(PassiveRewardsManager),
				typeof(DailyRewardsManager), typeof(CandyManager), typeof(LuckySpinManager), typeof(LockdownManager),
				typeof(SpecialEventManager), typeof(KittyChestsManager), typeof(ExplorationManager));
			Obj<LocationManager>("LocationManager").Set("locations", Assets<LocationItem>("Locations"));
			Obj<TreeRewardsManager>("TreeRewardsManager").Set("externalTreesParent", Obj("Trees").transform);
			Obj<TreatsManager>("TreatsManager").Set("treats", Assets<TreatItem>("Treats"));
			var purchases = Obj<PurchaseManager>("PurchaseManager");
			foreach (IAPItem item in Assets<IAPItem>("IAP"))
				purchases.Set(item.name, item);
		}

		/// <summary>The assets of a folder under Resources, one JSON file each, by file name.</summary>
		private static List<T> Assets<T>(string folder) where T : ScriptableObject
		{
			return Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", folder), "*.json").OrderBy(f => f)
				.Select(f => Resources.Load<T>(folder + "/" + Path.GetFileNameWithoutExtension(f))).ToList();
		}

		private static ScrollRect Scroll(string name, Transform parent)
		{
			var scroll = Obj<ScrollRect>(name, parent);
			scroll.content = (RectTransform)Obj("Content", scroll.transform).transform;
			return scroll;
		}
	}
}
