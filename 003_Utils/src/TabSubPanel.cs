using UnityEngine;

public class TabSubPanel : MonoBehaviour
{
	//main panel for this tab
	[SerializeField] private GameObject mainPanel;
	//tab
	[SerializeField] private TabPanelTab tab;

	//delegate for swapping active tab
	public TabDelegate tabDelegate;
	/// <summary>
	/// Receives tabIndex, which the owner sets.
	/// </summary>
	public delegate void TabDelegate(int tabIndex);
	//index of tab
	[HideInInspector]
	public int tabIndex;

	//called when this tab is pressed
	public void TabPressed()
	{
		// With no delegate assigned, a press does nothing, so the owning menu must subscribe
		// before the tab can switch pages.
		if (tabDelegate != null)
			tabDelegate(tabIndex);
	}

	//shows the main panel
	public void ShowTab()
	{
		mainPanel.SetActive(true);
		tab.SetTabActive();
	}

	//hides the main panel
	public void HideTab()
	{
		// HideTab also marks the tab inactive; SetInactive alone leaves the panel visible.
		SetInactive();
		mainPanel.SetActive(false);
	}

	public void SetInactive()
	{
		tab.SetTabInactive();
	}

	public TabPanelTab GetTab()
	{
		return tab;
	}
}
