using System;
using System.Collections.Generic;
using UnityEngine;

namespace TorvaRa
{
	/// <summary>
	/// Registry of the panels under this object (found inactive too) and the stack of the shown ones: the
	/// last shown is the active panel, and the back key goes to it.
	/// </summary>
	public class PanelManager : MonoBehaviour
	{
		public delegate void PanelEventDelegate(Panel panel);

		public event PanelEventDelegate onPanelShown;
		public event PanelEventDelegate onPanelHidden;

		[SerializeField]
		private Transform scalarParent;
		/// <summary>
		/// Shown by the back key when no panel is open.
		/// </summary>
		[SerializeField]
		private Panel closeAppPanel;

		private readonly List<Panel> panels = new List<Panel>();
		private readonly List<Panel> activePanels = new List<Panel>();

		private static PanelManager instance;
		public static PanelManager Instance
		{
			get
			{
				if (instance == null)
					instance = FindObjectOfType<PanelManager>();
				return instance;
			}
		}

		/// <summary>
		/// Parent for panels and rewards created at run time.
		/// </summary>
		public Transform ScalarParent { get { return scalarParent != null ? scalarParent : transform; } }

		/// <summary>
		/// The shown panels, oldest first.
		/// </summary>
		public List<Panel> ActivePanels { get { return activePanels; } }

		private void Awake()
		{
			instance = this;
			panels.AddRange(GetComponentsInChildren<Panel>(true));
		}

		/// <summary>
		/// The back key goes to the active panel; with no panel open it asks whether to close the app.
		/// </summary>
		private void Update()
		{
			if (!Input.GetKeyDown(KeyCode.Escape))
				return;
			if (GetActivePanel() != null)
				GetActivePanel().OnBackPressed();
			else if (closeAppPanel != null)
				closeAppPanel.Show();
		}

		public T GetPanel<T>() where T : Panel
		{
			return (T)GetPanel(typeof(T));
		}

		public Panel GetPanel(Type panelType)
		{
			Panel panel = panels.Find(p => p != null && panelType.IsInstanceOfType(p));
			if (panel == null)
			{
				// Panels added under this object after Awake are registered on first request.
				panels.Clear();
				panels.AddRange(GetComponentsInChildren<Panel>(true));
				panel = panels.Find(p => panelType.IsInstanceOfType(p));
			}
			return panel;
		}

		/// <summary>
		/// Shows the registered panel of this type; toFront draws it above its siblings.
		/// </summary>
		public void ShowPanel(Type panelType, bool toFront = true)
		{
			Panel panel = GetPanel(panelType);
			if (panel == null)
			{
				MKLog.LogError("[PanelManager] No panel of type " + panelType.Name);
				return;
			}
			if (toFront)
				panel.transform.SetAsLastSibling();
			panel.Show();
		}

		/// <summary>
		/// Hides every shown panel of this type.
		/// </summary>
		public void HidePanel(Type panelType)
		{
			foreach (Panel panel in activePanels.ToArray())
				if (panelType.IsInstanceOfType(panel))
					panel.Hide();
		}

		/// <summary>
		/// The panel shown last and not yet hidden, or null.
		/// </summary>
		public Panel GetActivePanel()
		{
			return activePanels.Count > 0 ? activePanels[activePanels.Count - 1] : null;
		}

		public bool IsPanelActive<T>() where T : Panel
		{
			return activePanels.Exists(p => p is T);
		}

		/// <summary>
		/// A fullscreen panel covers the panels shown before it: they are disabled until it hides.
		/// </summary>
		public void PanelDidShow(Panel panel)
		{
			activePanels.Remove(panel);
			activePanels.Add(panel);
			if (panel.ShowType == Panel.PanelShowType.Fullscreen)
				foreach (Panel covered in activePanels)
					if (covered != panel)
						covered.gameObject.SetActive(false);
			if (onPanelShown != null)
				onPanelShown(panel);
		}

		/// <summary>
		/// Only the first call for a shown panel raises onPanelHidden. A fullscreen panel's hide enables the panels it
		/// covered, down to the next fullscreen one.
		/// </summary>
		public void PanelDidHide(Panel panel)
		{
			if (!activePanels.Remove(panel))
				return;
			for (int i = activePanels.Count - 1; i >= 0 && panel.ShowType == Panel.PanelShowType.Fullscreen; i--)
			{
				activePanels[i].gameObject.SetActive(true);
				if (activePanels[i].ShowType == Panel.PanelShowType.Fullscreen)
					break;
			}
			if (onPanelHidden != null)
				onPanelHidden(panel);
		}

		/// <summary>
		/// Creates a panel from the prefab "Panels/&lt;type name&gt;" under parent; null without such a prefab.
		/// </summary>
		public static T CreatePanelInstance<T>(Transform parent) where T : Panel
		{
			GameObject prefab = Resources.Load<GameObject>("Panels/" + typeof(T).Name);
			return prefab == null ? null : Instantiate(prefab, parent).GetComponent<T>();
		}
	}
}
