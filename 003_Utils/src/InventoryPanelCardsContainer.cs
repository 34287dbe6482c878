/*
 * Fills the inventory's card category. Selecting it hides the inventory panel's watch-ad button,
 * kitty counter and pagination content. GetCells builds one cell per card, in the card manager's
 * owned/found/undiscovered order. Each cell opens the cat collection panel in card-assigning mode
 * for its own card. The button titles are empty and the button, sub-category and fill-complete
 * hooks do nothing, so this category has no actions or sub-tabs.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Cards Container.asset", menuName = "KittyKeeper/InventoryCategoryContainers/CardContainer")]
public class InventoryPanelCardsContainer : InventoryShopPanelCategoryContainer
{
	public override void CategorySelected()
	{
		// If the inventory panel is not available, the method returns quietly and the three
		// elements stay as they were.
		InventoryPanel panel = Singleton<PanelManager>.Instance.GetPanel<InventoryPanel>();
		if (panel == null)
		{
			return;
		}
		panel.WatchAdButton.gameObject.SetActive(false);
		panel.KittieCount.gameObject.SetActive(false);
		panel.ScrollViewPagination.Content.gameObject.SetActive(false);
	}

	public override List<InventoryShopPanelCell> GetCells(RectTransform cellParent)
	{
		// A fresh list is built on every call and stored in the inherited cells field before it is
		// returned.
		cells = new List<InventoryShopPanelCell>();
		using (List<KittyCard>.Enumerator enumerator = Singleton<KittyCardManager>.Instance.GetCardList(KittyCardManager.KittyCardSort.OwnedFoundUndiscovered).GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KittyCard card = enumerator.Current;
				GameObject gameObject = Instantiate(cellPrefab, cellParent);
				if (gameObject == null)
				{
					continue;
				}
				InventoryShopPanelCell component = gameObject.GetComponent<InventoryShopPanelCell>();
				// A cell whose object lacks the component is skipped and is not added to the
				// returned list.
				if (component == null)
				{
					continue;
				}
				// The cast below requires the prefab's cell to be an InventoryCardCell; any other
				// subtype throws InvalidCastException.
				cells.Add(component);
				((InventoryCardCell)component).Configure(card, delegate
				{
					// card is declared inside the loop, so each callback captures its own card
					// rather than the last one.
					InventoryCatCollectionPanel panel = Singleton<PanelManager>.Instance.GetPanel<InventoryCatCollectionPanel>();
					if (panel != null)
					{
						panel.ConfigureWithType(InventoryCatCollectionPanel.CollectionType.AssignCard, card);
					}
				});
			}
		}
		return cells;
	}

	public override string GetMainButtonTitle()
	{
		return string.Empty;
	}

	public override string GetSecondaryButtonTitle()
	{
		return string.Empty;
	}

	public override List<InventoryShopPanelSubCategoryButton> GetSubCategoryButtons(RectTransform buttonParent)
	{
		// This returns null rather than an empty list, so callers must handle a null result for
		// this category.
		return null;
	}

	public override void MainButtonPressed()
	{
	}

	public override void SecondaryButtonPressed()
	{
	}

	public override void SubCategorySelected(int tabIndex)
	{
	}

	public override void SubCategoryFillComplete()
	{
	}

}
