// Home's map: a MapLocation per location of the data (the islands on the island map), the zoomed view they open, the
// chest slots numbered with their blank art, and the card panel's assign animation whose end gives the cat its XP.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Start.Wiring;

namespace Start
{
	public static class HomeExploration
	{
		/// <summary>Called once the scene's data is loaded (the locations) and before the blanks are filled.</summary>
		public static void Build(MapPanel map, LocationManager locationManager, InventoryCatCollectionPanel collection)
		{
			MapManager manager = map.MapManager;
			// The map, larger than the panel it moves in.
			var content = Obj<MapViewTouch>("Map", manager.transform);
			((RectTransform)content.transform).sizeDelta = new Vector2(2000, 1500);
			manager.Set("mapTouch", content);
			var islands = Obj("IslandMap", map.transform, false).transform;
			var zoomed = Obj<MapZoomedView>("ZoomedView", map.transform, false).Set("kittyIconPrefab", Prefab(typeof(MapKittyIcon)));
			map.Set("islandMap", islands).Set("zoomedView", zoomed.transform);
			// Each list of findable things in a section of its own, which the view shows or hides.
			foreach (string list in new[] { "rareCatsContainer", "furnitureContainer", "hatContainer", "chestsContainer" })
				zoomed.Set(list, Obj(list, Obj(list + "Section", zoomed.transform).transform).transform);
			var locations = new List<MapLocation>();
			foreach (LocationItem item in locationManager.Locations)
			{
				var location = Obj<MapLocation>("MapLocation", item is IslandLocationItem ? islands : content.transform);
				var anchors = Obj<MapZoomedAnchors>("Anchors", location.transform);
				anchors.Set("kittyAnchors", Enumerable.Range(0, 3).Select(i => (RectTransform)Obj("KittyAnchor" + i, anchors.transform).transform).ToArray());
				var zone = Obj<Image>("Zone", location.transform);
				zone.gameObject.AddComponent<KittyButton>();
				location.Set("locationItem", item).Set("mapZoomedAnchors", anchors).Set("zoneImage", zone)
					.Set("locationButton", Button(item.Id, location.transform, item is IslandLocationItem ? location.IslandTapped : location.IconTapped));
				locations.Add(location);
			}
			manager.Set("mapLocations", locations).Set("zoomedLocation", zoomed);

			// The assign animation ends in AssignCardCompleteBehaviour, which moves the level bar by the cards given.
			var assign = new RuntimeAnimatorController();
			assign.State("Idle", 0f);
			assign.State("Assign", 0.5f, "Idle", "Animate").With(ScriptableObject.CreateInstance<AssignCardCompleteBehaviour>());
			var cardPanel = Obj<Animator>("CardPanel", collection.transform, false);
			cardPanel.runtimeAnimatorController = assign;
			var levelProgress = Obj<LevelProgress>("LevelProgress", collection.transform);
			levelProgress.gameObject.AddComponent<Animator>();
			collection.Set("cardPanel", cardPanel.transform).Set("levelProgress", levelProgress);

			// The chests' art, closed and open for each size, blank placeholders.
			foreach (string art in new[] { "Small", "Medium", "Big" }.SelectMany(size => new[] { size, size + "_Box" }))
				EngineHost.RegisterResource("KittyChests/Chest_" + art, Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero));
		}

		/// <summary>
		/// Once the blanks are filled: each chest popup's cells numbered as the slots they show; the kitty pile on each map
		/// location shows a count, with no ad button.
		/// </summary>
		public static void AfterBlanks(GameObject[] roots)
		{
			foreach (var location in roots.SelectMany(r => r.GetComponentsInChildren<MapLocation>(true)))
				location.KittyIcon.Set("watchButton", null);
			foreach (var popup in roots.SelectMany(r => r.GetComponentsInChildren<ChestRewardsPopup>(true)))
			{
				var cells = popup.Get<List<ChestCell>>("cells");
				for (int i = 0; i < cells.Count; i++)
					cells[i].Set("index", i);
			}
		}
	}
}
