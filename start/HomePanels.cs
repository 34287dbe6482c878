// Home's panels: every Panel class of the game under the PanelManager, inactive until shown, and what their code indexes.
using System;
using System.Collections.Generic;
using System.Linq;
using TorvaRa;
using UnityEngine;
using static Start.Wiring;

namespace Start
{
	public static class HomePanels
	{
		/// <summary>Panels that are not under the PanelManager: made from their prefab, in each room, or in another scene.</summary>
		private static readonly Type[] elsewhere = { typeof(ExplorationPanel), typeof(RoomInfoPanel), typeof(ToyUIPanel), typeof(FriendsHousePanel) };

		public static void Build(Transform canvas)
		{
			Transform panels = Obj<PanelManager>("PanelManager", canvas).transform;
			foreach (Type type in PanelTypes().Except(elsewhere))
				Data(Add(Obj(type.Name, panels, false), type));
			panels.GetComponent<PanelManager>().Set("closeAppPanel", panels.GetComponentInChildren<CloseAppPanel>(true));

			// The shop and inventory panels: a tab per category container of their data, the preview cell their containers cast to.
			foreach (var shop in panels.GetComponentsInChildren<InventoryShopBasePanel>(true))
			{
				var containers = shop.Get<List<InventoryShopPanelCategoryContainer>>("containers");
				shop.Set("categoryButtons", containers.Select((container, i) => (InventoryShopPanelCategoryButton)Button<InventoryShopPanelCategoryButton>(container.name,
					shop.transform, () => shop.CategoryButtonPressed(i))).ToList()).Set("subCategoryButtonPrefab", Prefab(typeof(InventoryShopPanelSubCategoryButton)));
				Type preview = shop is InventoryPanel ? typeof(InventoryPreviewCell) : shop is InventoryCatCollectionPanel ? typeof(InventoryCatCollectionPreviewCell) : typeof(StorePreviewCell);
				shop.Set("panelPreviewCell", Add(Obj("PreviewCell", shop.transform), preview));
			}

			// Lists that the code scrolls to the top through the ScrollRect two levels above them.
			foreach (var (type, field) in new[] { (typeof(CollectionPanel), "collectionScrollParent"), (typeof(CatListPanel), "catListScrollParent"),
				(typeof(CollectablePanel), "scrollParent"), (typeof(PhotoAlbumPanel), "scrollParent"), (typeof(CatSelectionPanel), "catListScrollParent") })
			{
				var panel = panels.GetComponentsInChildren<Panel>(true).First(type.IsInstanceOfType);
				panel.Set(field, Obj("Content", Obj("Viewport", Obj<UnityEngine.UI.ScrollRect>("Scroll", panel.transform).transform).transform).transform);
			}

			var hud = panels.GetComponentInChildren<HUDPanel>(true);
			var hudButtons = new List<KittyButton> { Button("Shop", hud.transform, hud.ShowStorePanel), Button("MyStuff", hud.transform, panels.GetComponentInChildren<MyStuffPanel>(true).Show),
				Button("Map", hud.transform, hud.ShowMapPanel), Button("Treats", hud.transform, hud.ShowTreatsPanel) };
			hud.Set("buttons", hudButtons).Set("mainButtons", hudButtons.ToList());
			// Their highlights are off until a tutorial asks for one.
			hudButtons.ForEach(button => button.Set("highlight", Obj<UnityEngine.UI.Image>("highlight", button.transform, false)));
			// The chest overlay is hidden until the HUD's ChestHudGroup toggles it.
			hud.Set("chestHud", Obj<ChestHud>("chestHud", hud.transform, false));
			hud.Set("slidingDrawer", Obj<Animator>("slidingDrawer", hud.transform).gameObject.AddComponent<SlidingDrawer>());

			var map = panels.GetComponentInChildren<MapPanel>(true);
			map.Set("mapManager", Obj<MapManager>("MapManager", map.transform));

			// Always on screen (the code only ever hides and shows their objects): the HUD, the quest bar, the tab strip.
			foreach (Panel panel in new Panel[] { hud, panels.GetComponentInChildren<QuestPopupPanel>(true), panels.GetComponentInChildren<TabPanel>(true) })
				panel.gameObject.SetActive(true);

			// The card reveal waits in its chest and cards idle states before a tap reveals or closes.
			var cards = panels.GetComponentInChildren<CardRevealPanel>(true);
			var reveal = new RuntimeAnimatorController();
			reveal.State("Closed", 0f);
			reveal.State("KittyCardChestIdle", 0f, null, "Show");
			reveal.State("ChestOpen", 1f, "KittyCardsIdle1", "tapChest");
			reveal.State("KittyCardsIdle1", 0f);
			reveal.State("Hide", 0.3f, null, "Hide").With(ScriptableObject.CreateInstance<PanelHideListener>());
			cards.Set("panelAnimator", cards.gameObject.AddComponent<Animator>()).GetComponent<Animator>().runtimeAnimatorController = reveal;

			// The lures panel's hide plays out before it zooms the map back in: OnExplore counts the cat sent at its location in between.
			HideThatPlaysOut(panels.GetComponentInChildren<LuresPanel>(true));

			var dialogue = panels.GetComponentInChildren<DialoguePanel>(true);
			Button("Continue", dialogue.transform, dialogue.CloseDialogue);
		}

		/// <summary>The concrete panel classes of the game, those that are not a base of another.</summary>
		public static IEnumerable<Type> PanelTypes()
		{
			var types = typeof(HouseController).Assembly.GetTypes().Where(t => typeof(Panel).IsAssignableFrom(t) && !t.IsAbstract).ToList();
			return types.Where(t => !types.Any(other => other.BaseType == t)).OrderBy(t => t.Name);
		}
	}
}
