/*
 * Panel holding a set of tab sub-panels that slide on and off together through a TabPanelAnimator.
 * Start gives each TabSubPanel its index and TabSelected as its callback. Pressing a tab shows the
 * panel if it is closed, moves that tab's button to the front parent and sends the others back.
 * Pressing the open tab again hides the panel. Hiding runs the slide-off animation, and the tabs
 * are hidden and the hide finished only once it ends.
 */
using UnityEngine;
using TorvaRa;

public class TabPanel : Panel
{
    [SerializeField]
    private TabSubPanel[] tabPanels;
    [SerializeField]
    private TabPanelAnimator tabAnimator;
    [SerializeField]
    private Transform frontTabParent;
    [SerializeField]
    private Transform backTabsParent;

    private int lastButtonIndex;
    private bool showingPanel;

    /// <summary>
    /// Overridden empty so Panel's own Awake does not run for this panel.
    /// </summary>
    protected override void Awake()
    {
        //blank
    }

    protected virtual void Start()
    {
        // Index i is what each sub-panel passes back to TabSelected, so it must match the
        // sub-panel's position in tabPanels.
        for (int i = 0; i < (tabPanels.Length); i++)
        {
            tabPanels[i].tabIndex = i;
            tabPanels[i].tabDelegate = TabSelected;
        }
    }

    public override void Hide()
    {
        SetAllTabsInactive();

        Singleton<PanelManager>.Instance.PanelDidHide(this);

        // HideAllTabs and HideComplete are queued as animation callbacks, so the tabs stay visible
        // while sliding off.
        tabAnimator.AnimateOff(false, new TabPanelAnimator.AnimationCompleteDelegate[] { HideAllTabs, HideComplete });
    }

    public override void HideComplete()
    {
        OnHide();

        isBeingPresented = false;

        Singleton<PanelManager>.Instance.PanelDidHide(this);
    }

    public void TabSelected(int buttonIndex)
    {
        // When closed, a press asks the PanelManager to show this panel. When open, pressing the
        // current tab again closes it instead.
        if (!showingPanel)
        {
            Singleton<PanelManager>.Instance.ShowPanel(typeof(TabPanel), false);

            lastButtonIndex = buttonIndex;
        }
        else
        {
            if (lastButtonIndex == buttonIndex)
            {
                Hide();
                return;
            }
            else
            {
                lastButtonIndex = buttonIndex;
            }
        }

        // Sends every tab back first, then moves the chosen one under frontTabParent so its button
        // is drawn in front.
        HideAllTabs();

        tabPanels[buttonIndex].ShowTab();

        tabPanels[buttonIndex].GetTab().transform.SetParent(frontTabParent);
    }

    protected override void OnShow()
    {
        tabAnimator.AnimateOn(false);

        // OnShow sets this flag and OnHide clears it; TabSelected reads it to decide whether a
        // press opens the panel or toggles it.
        showingPanel = true;
    }

    protected override void OnHide()
    {
        showingPanel = false;
    }

    private void HideAllTabs()
    {
        for (int i = 0; i < tabPanels.Length; i++)
        {
            tabPanels[i].HideTab();

            tabPanels[i].GetTab().transform.SetParent(backTabsParent);
        }
    }

    private void SetAllTabsInactive()
    {
        for (int i = 0; i < tabPanels.Length; i++)
        {
            tabPanels[i].SetInactive();
        }
    }
}
