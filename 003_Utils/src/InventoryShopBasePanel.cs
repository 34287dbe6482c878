/*
 * Base for a tabbed inventory or shop panel. Each category index points to a container that
 * supplies the title, button labels, subcategory buttons, cells and grid settings. Showing the
 * panel selects a category, defaulting to the first; that rebuilds the subcategory buttons,
 * presses the preferred one, fills the cells and configures the grid. Tutorial flows can lock
 * controls after a frame through LockDown and point a tap hand at buttons or cells. Hiding
 * destroys spawned children, drops callbacks and the hand, and re-enables category buttons.
 */
using System;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InventoryShopBasePanel : Panel
{
	/// <summary>
	/// Must line up with categoryButtons, because CategoryButtonPressed uses the same index into
	/// both lists.
	/// </summary>
	[SerializeField] protected List<InventoryShopPanelCategoryContainer> containers;
	protected InventoryShopPanelCategoryContainer currentInventoryCategoryContainer;

	public InventoryShopPanelCategoryContainer CurrentInventoryCategoryContainer { get { return currentInventoryCategoryContainer; } }

	[SerializeField] [Header("Transforms")] protected RectTransform subCategoryButtonParent;
	[SerializeField] protected RectTransform cellParent;

	/// <summary>
	/// Null until the first fill and again after OnHide; replaced on each FillCells.
	/// </summary>
	protected List<InventoryShopPanelCell> cells;
	[SerializeField] protected List<InventoryShopPanelCategoryButton> categoryButtons;
	protected InventoryShopPanelCategoryButton currentCategoryButton;
	protected List<InventoryShopPanelSubCategoryButton> subCategoryButtons;
	protected InventoryShopPanelSubCategoryButton currentSubCategoryButton;

	[SerializeField] [Header("Prefabs")] protected GameObject subCategoryButtonPrefab;

	public RectTransform SubCategoryButtonParent { get { return subCategoryButtonParent; } }
	public GameObject SubCategoryButtonPrefab { get { return subCategoryButtonPrefab; } }

	[SerializeField] [Header("Config Tools")] protected CellResizer buttonGridResizer;
	[SerializeField] protected InventoryShopPanelConfigurator configurator;
	[SerializeField] protected InventoryShopPanelPreviewCell panelPreviewCell;

	public InventoryShopPanelPreviewCell PanelPreviewCell { get { return panelPreviewCell; } }

	[SerializeField] [Header("UI Items")] protected TextMeshProUGUI titleText;
	[SerializeField]
	protected KittyTextButton mainButton;
	[SerializeField]
	protected KittyTextButton secondaryButton;
	[SerializeField]
	protected KittyButton closeButton;

	public KittyTextButton MainButton { get { return mainButton; } }

	private TutorialHand tutorialHand;

	public delegate void OnShowDelegate();
	/// <summary>
	/// One-shot: invoked and cleared at the end of OnShow.
	/// </summary>
	public OnShowDelegate onShowDelegate;

	public delegate void OnSubCategorySelectedDelegate(int tab);
	public OnSubCategorySelectedDelegate SubCategorySelectedDelegate;

	public delegate void OnCellSelected(InventoryShopPanelCell cell);
	public OnCellSelected ItemSelectedDelegate;

	protected override void Awake()
	{
		base.Awake();
	}
	
	/// <summary>
	/// An index past the end does nothing and leaves the panel hidden.
	/// </summary>
	public void ShowWithCategory(int categoryIndex)
	{
		if (containers.Count > categoryIndex)
		{
			currentInventoryCategoryContainer = containers[categoryIndex];
			Show();
		}
	}

	/// <summary>
	/// -99 means "not given". The category switches at once, while the locks wait a frame in a
	/// coroutine hosted on PanelManager, whose lifetime is not tied to this panel.
	/// </summary>
	public void LockDown(int categoryIndex = -99, bool lockAllCells = false, int unlockCellIndex = -99, int unlockSubCategoryIndex = -99, bool lockCategoryButtons = false, bool lockSubCategoryButtons = false, bool lockMainButton = false)
	{
		if (categoryIndex != -99)
		{
			if (containers.Count > categoryIndex)
			{
				CategorySelected(containers[categoryIndex]);
			}
		}

		Singleton<PanelManager>.Instance.StartCoroutine(RunLockDown( lockAllCells,  unlockCellIndex,  unlockSubCategoryIndex,  lockCategoryButtons,  lockSubCategoryButtons,  lockMainButton));
	}

	IEnumerator RunLockDown(bool lockAllCells = false, int unlockCellIndex = -99, int unlockSubCategoryIndex = -99, bool lockCategoryButtons = false, bool lockSubCategoryButtons = false, bool lockMainButton = false)
	{
		// Waiting lets the cells and subcategory buttons built by the category switch exist before
		// they are locked.
		yield return new WaitForEndOfFrame();
		
		if (lockAllCells)
		{
			if (cells != null )
			{
				for (int i = 0; i < cells.Count; i++)
				{
					// Every cell except unlockCellIndex is locked. With 5 cells and index 2, cells
					// 0, 1, 3 and 4 become non-interactable; -99 locks them all.
					if (i != unlockCellIndex)
					{
						if (lockAllCells)
						{
							cells[i].Interactable = false;
						}
					}
				}
			}
		}

		if (lockCategoryButtons)
		{
			if (categoryButtons != null)
			{
				LockAllCategories();
			}
		}

		if (lockSubCategoryButtons)
		{
			if (subCategoryButtons != null)
			{
				LockAllSubCategories();
			}
		}

		// Runs after the lock-all so the one chosen subcategory stays usable.
		if (unlockSubCategoryIndex != -99)
		{
			if (subCategoryButtons != null)
			{
				if (subCategoryButtons.Count > unlockSubCategoryIndex)
				{
					UnlockSubCategory(unlockSubCategoryIndex);
				}
			}
		}

		// Always assigned, so a call without lockMainButton re-enables the main button.
		mainButton.Interactable = !lockMainButton;
	}

	protected override void OnShow()
	{
		base.OnShow();

		if ((currentInventoryCategoryContainer == null))
		{
			// The containers list must be non-empty here.
			currentInventoryCategoryContainer = containers[0];
		}

		// Going through the button path keeps the category highlight in step with the shown
		// container.
		CategoryButtonPressed(containers.IndexOf(currentInventoryCategoryContainer));

		if (onShowDelegate != null)
		{
			onShowDelegate();
			onShowDelegate = null;
		}
	}

	protected override void OnHide()
	{
		ClearSubCategories();
		subCategoryButtons = null; //Forces refill because a category may have a different number of subcategories than the previous category

		ClearCells();
		// Cells are dropped too, since the next show rebuilds them from the selected container.
		cells = null;

		ItemSelectedDelegate = null;
		SubCategorySelectedDelegate = null;
		KillHand();
		// Undoes category locks from LockDown; cell and subcategory locks disappear with their
		// destroyed objects.
		UnlockAllCategories();
		base.OnHide();
	}

	public void CategorySelected(InventoryShopPanelCategoryContainer categoryContainer)
	{
		// Old subcategory buttons are removed before the new container builds its own under the
		// same parent.
		ClearSubCategories();

		currentInventoryCategoryContainer = categoryContainer;

		ConfigureForCategory();

		categoryContainer.CategorySelected();
	}

	protected void ConfigureForCategory()
	{		
		titleText.text = currentInventoryCategoryContainer.ContainerTitle;
		string secondButtonText = currentInventoryCategoryContainer.GetSecondaryButtonTitle();
		mainButton.SetText(currentInventoryCategoryContainer.GetMainButtonTitle());
		secondaryButton.SetText(secondButtonText);

		// With no secondary label the main button takes the whole row; otherwise the grid splits
		// it in two.
		if (string.IsNullOrEmpty(secondButtonText))
		{
			secondaryButton.gameObject.SetActive(false);
			buttonGridResizer.HorizontalCellCount = 1;
		}
		else
		{
			secondaryButton.gameObject.SetActive(true);
			buttonGridResizer.HorizontalCellCount = 2;
		}

		subCategoryButtons = currentInventoryCategoryContainer.GetSubCategoryButtons(subCategoryButtonParent);

		if (subCategoryButtons != null)
		{
			// Presses the preferred starting subcategory only if that index exists. The press
			// already fills the cells, and FillCells below fills them once more for the grid
			// count.
			if (subCategoryButtons.Count > currentInventoryCategoryContainer.PreferredStartingSubCategory())
			{
				SubCategoryButtonPressed(subCategoryButtons[currentInventoryCategoryContainer.PreferredStartingSubCategory()]);
			}
		}
		
		FillCells();
		// Passes the cell count so the configurator can size the grid for the current container.
		configurator.SetConfiguration(currentInventoryCategoryContainer.Configuration, cells.Count,
			currentInventoryCategoryContainer.ExpandCellsToFit, currentInventoryCategoryContainer.GridViewPadding, currentInventoryCategoryContainer.ForcedAspectRatio);
	}

	protected void FillCells()
	{
		ClearCells();
		cells = currentInventoryCategoryContainer.GetCells(cellParent);

	}

	protected void ClearCells()
	{
		// Unity's Destroy is deferred to the end of the frame, so the old children are still under
		// cellParent when the new cells are created.
		foreach (Transform child in cellParent)
		{
			Destroy(child.gameObject);
		}

		if (cells != null)
		{
			cells.Clear();
		}
		else
		{
			cells = new List<InventoryShopPanelCell>();
		}
	}

	protected void ClearSubCategories()
	{
		foreach (Transform child in subCategoryButtonParent)
		{
			Destroy(child.gameObject);
		}

		if (subCategoryButtons != null)
		{
			subCategoryButtons.Clear();
		}
		else
		{
			subCategoryButtons = new List<InventoryShopPanelSubCategoryButton>();
		}
	}

	public void MainButtonPressed()
	{
		if (currentInventoryCategoryContainer != null)
		{
			currentInventoryCategoryContainer.MainButtonPressed();
		}
	}

	public void SecondaryButtonPressed()
	{
		if (currentInventoryCategoryContainer != null)
		{
			currentInventoryCategoryContainer.SecondaryButtonPressed();
		}
	}

	public void CategoryButtonPressed(int index)
	{
		foreach (InventoryShopPanelCategoryButton button in categoryButtons)
		{
			button.Select(false);
		}

		// Deselects every button before selecting one, so exactly one category shows as selected.
		categoryButtons[index].Select(true);

		CategorySelected(containers[index]);
	}

	public void SubCategoryButtonPressed(InventoryShopPanelSubCategoryButton button)
	{
		if (subCategoryButtons == null || subCategoryButtons.Count == 0)
		{
			return;
		}

		// The container gets the index within the current list. A button not in the list gives -1.
		int index = subCategoryButtons.IndexOf(button);
		foreach (InventoryShopPanelSubCategoryButton subButton in subCategoryButtons)
		{
			subButton.Select(false);
		}

		button.Select(true);

		// Order matters: the container switches subcategory, cells refill from it, listeners hear
		// the index, and only then is the container told the fill is done.
		currentInventoryCategoryContainer.SubCategorySelected(index);

		FillCells();

		if (SubCategorySelectedDelegate != null)
		{
			SubCategorySelectedDelegate(index);
		}

		currentInventoryCategoryContainer.SubCategoryFillComplete();
	}

	public void ConfigurePreviewCell(ManagedSprite.ParameterWrapper managedSpriteWrapper, string titleText, string mainButtonText, string secondaryButtonText , string infoText, bool found = true)
	{
		panelPreviewCell.ConfigureCell(managedSpriteWrapper, titleText, mainButtonText, secondaryButtonText, infoText, found);
	}

	public void Refresh()
	{
		if (currentInventoryCategoryContainer != null)
		{
			FillCells();
		}
	}

	public void LockClose()
	{
		closeButton.Interactable = false;
	}

	/// <summary>
	/// Re-enables the close button as well, undoing LockClose, before making it pulse.
	/// </summary>
	public void HighlightClose()
	{
		closeButton.Interactable = true;		
		closeButton.Pulsing = true;
	}

	public void SetCloseToNormal()
	{
		closeButton.Interactable = true;		
		closeButton.Pulsing = false;
	}

	public void LockMainButton()
	{
		mainButton.Interactable = false;
	}

	public void UnlockMainButton()
	{
		mainButton.Interactable = true;
	}

	public void PulseMainButton()
	{
		mainButton.Pulsing = true;
	}

	public void LockAllSubCategories()
	{
		// Throws if subCategoryButtons is null, which it is after OnHide until a category is
		// selected.
		foreach (InventoryShopPanelSubCategoryButton button in subCategoryButtons)
		{
			button.Interactable = false;
		}
	}

	public void LockAllCategories()
	{
		foreach (InventoryShopPanelCategoryButton button in categoryButtons)
		{
			button.Interactable = false;
		}
	}

	private void UnlockAllCategories()
	{
		foreach (InventoryShopPanelCategoryButton button in categoryButtons)
		{
			button.Interactable = true;
		}
	}

	public void UnlockSubCategory(int unlockSubCategoryIndex)
	{
		// The index must be within the current subcategory list.
		subCategoryButtons[unlockSubCategoryIndex].Interactable = true;
	}

	public void ShowFTUHandOnMainButton()
	{
		TorvaRa.MKLog.Log("PLAYING HAND ON MAIN BUTTON", "yellow");
		KillHand();
		tutorialHand = PawManager.Instance.PlayTapHandOnUI(mainButton.transform as RectTransform);
		tutorialHand.LoopDelay = 1.5f;
	}

	public void ShowFTUHandOnSubCategory(int subCategoryIndex)
	{
		if (subCategoryButtons == null || subCategoryButtons.Count == 0)
		{
			return;
		}
			
		KittyButton button = subCategoryButtons[subCategoryIndex];
		if (button == null)
		{
			return;
		}

		KillHand();
		tutorialHand = PawManager.Instance.PlayTapHandOnUI(button.transform as RectTransform);
		PawManager.AddOverrideCanvas(tutorialHand.gameObject, 3);
		tutorialHand.LoopDelay = 1.5f;
	}

	public void ShowFTUHandOnFirstCell()
	{
		// Needs cells from an earlier fill; an empty list shows no hand.
		if (cells.Count == 0) return;
		PlayTapOnCell(cells[0]);
	}

	public void PlayTapOnCell(InventoryShopPanelCell cell)
	{
		if (cell != null)
		{
			KillHand();
			tutorialHand = PawManager.Instance.PlayTapHandOnUI(cell.transform as RectTransform);
			tutorialHand.LoopDelay = 1.5f;
		}
	}

	void KillHand()
	{
		// Every hand method calls this first, so only one tutorial hand is tracked at a time.
		if (tutorialHand != null)
		{
			PawManager.Instance.CleanupHand(tutorialHand);
			tutorialHand = null;
		}
	}

	public void CellPressed(InventoryShopPanelCell cell)
	{
		if (ItemSelectedDelegate != null)
		{
			ItemSelectedDelegate(cell);
		}
	}

	public void ForceSubCategory(int index)
	{
		// Presses the button through its own handler rather than calling SubCategoryButtonPressed
		// directly.
		subCategoryButtons[index].ButtonPressed();
	}
}
