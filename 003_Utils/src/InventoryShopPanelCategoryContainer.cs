/*
 * Defines the base asset for one category of an inventory or shop panel. Serialized layout
 * settings (title, cell prefab, configuration, padding, aspect ratio, expand flag) are exposed
 * read-only. Subclasses build the cells and sub-category buttons and react to button presses and
 * selections. The index lookups below read the protected cells list, which subclasses fill; until
 * then they return -1 or null.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class InventoryShopPanelCategoryContainer : ScriptableObject
{
	private InventoryShopBasePanel parentPanel;

	protected bool noRefreshCells;

	[SerializeField]
	protected string containerTitle;

	[SerializeField]
	protected GameObject cellPrefab;

	[SerializeField]
	private InventoryShopPanelConfigurator.PanelConfigurations configuration;

	[SerializeField]
	private bool expandCellsToFit;

	[SerializeField]
	private int gridViewPadding;

	[SerializeField]
	private float forcedAspectRatio;

	protected List<InventoryShopPanelCell> cells;

	public abstract List<InventoryShopPanelCell> GetCells(RectTransform cellParent);
	public abstract List<InventoryShopPanelSubCategoryButton> GetSubCategoryButtons(RectTransform buttonParent);
	public abstract string GetMainButtonTitle();
	public abstract string GetSecondaryButtonTitle();
	public abstract void MainButtonPressed();
	public abstract void SecondaryButtonPressed();
	public abstract void SubCategorySelected(int tabIndex);
	public abstract void SubCategoryFillComplete();
	public abstract void CategorySelected();

	public bool NoRefreshCells
	{
		get 
		{
			return noRefreshCells;
		}
		set 
		{
			noRefreshCells = value;
		}
	}

	public virtual string
		ContainerTitle {
		get {
			return this.containerTitle;
		}
	}

	public InventoryShopPanelConfigurator.PanelConfigurations Configuration {
		get {
			return this.configuration;
		}
	}

	public bool ExpandCellsToFit {
		get {
			return this.expandCellsToFit;
		}
	}

	public int GridViewPadding {
		get {
			return this.gridViewPadding;
		}
	}

	public float ForcedAspectRatio {
		get {
			return this.forcedAspectRatio;
		}
	}

	/// <summary>
	/// Sub-category tab to open first. The base picks index 0 and subclasses may override it.
	/// </summary>
	public virtual int PreferredStartingSubCategory()
	{
		return 0;
	} 

	/// <summary>
	/// Returns the cell's position in cells, or -1 when the list is not filled yet or does not
	/// contain the cell.
	/// </summary>
	public int GetIndexForCell(InventoryShopPanelCell cell)
	{
		if (this.cells == null) {
			return -1;
		} 
		return this.cells.IndexOf (cell);
	} 

	/// <summary>
	/// Returns null instead of throwing for an index at or past the end. For example, with three
	/// cells, index 3 gives null and index 2 gives the last cell.
	/// </summary>
	public InventoryShopPanelCell GetCellAtIndex(int index)
	{
		if (this.cells != null && this.cells.Count > index) {
			return this.cells [index];
		} 
		return null;
	} 
} 
