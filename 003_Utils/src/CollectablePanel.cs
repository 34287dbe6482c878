/*
 * Shows a scrolling grid of collectables for whichever CollectableManager was passed to Show,
 * along with a count label. Showing builds one cell per item in the manager and configures the
 * first cells from the collected IDs. Hiding destroys every cell. ForceSelection locks the close
 * button and sets a flag, so the next fill pulses the fourth cell and points a tutorial hand at
 * it. Tapping any unlocked cell removes that hand, unlocks close and fills the
 * CollectableInfoPanel. ReturnToNormal clears the forced state.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;

public class CollectablePanel : Panel
{
    [SerializeField]
    private CollectableCell cellPrefab;
    [SerializeField]
    private Transform scrollParent;
    [SerializeField]
    private KittyButton closeButton;
    [SerializeField]
    private TextMeshProUGUI count;

    [SerializeField]
    private TextMeshProUGUI titleBack;
    [SerializeField]
    private TextMeshProUGUI titleFront;

    List<CollectableCell> cells;

    CollectableManager collectableManager;

    private bool pulseItemFour = false;

    private TutorialHand tutorialHand;

    public void Show(CollectableManager manager, string title)
    {
        titleBack.text = titleFront.text = title;

        collectableManager = manager;

        Show();
    }

    protected override void OnShow()
    {
        base.OnShow();

        FillItems();

        // The ScrollRect is expected on the grandparent of scrollParent. A normalized vertical
        // position of 1 is the top of the list.
        ScrollRect scrollRect = scrollParent.parent.parent.GetComponent<ScrollRect>();
        scrollRect.verticalNormalizedPosition = 1;
    }

    protected override void OnHide()
    {
        // Every child under scrollParent is destroyed, not only the tracked cells.
        ClearItems();
        // Close is unlocked here, so a ForceSelection lock ends when the panel hides. The pulse
        // flag still stays set until ReturnToNormal.
        closeButton.Interactable = true;
        KillHand();

        base.OnHide();
    }

    public void ClearItems()
    {
        foreach (Transform child in scrollParent)
        {
            Destroy(child.gameObject);
        }

        cells.Clear();
    }

    public void FillItems()
    {
        if(cells == null)
        {
            cells = new List<CollectableCell>();
        }

        List<string> collectables = collectableManager.GetCollectedIDs();
        CollectableItem item;
        CollectableCell cell;

        // One cell is made per item in the manager, whether or not it has been collected. For
        // example, 10 items with 3 collected gives 10 cells. Cells 0 to 2 are configured and the
        // other 7 keep their prefab state.
        for (int i = 0; i < collectableManager.Items.Count; i++)
        {
            cell = Instantiate(cellPrefab, scrollParent);
            cells.Add(cell);
        }

        // Fill in collected cells
        for (int i = 0; i < collectables.Count; i++)
        {
            item = collectableManager.GetCollectableWithID(collectables[i]);

            // Cells are filled in the order of GetCollectedIDs, so the collected items come first.
            // The callback does nothing for items that are not unlocked.
            cells[i].Configure(item, (CollectableItem collectableItem) =>
            {
                if (collectableItem.Unlocked)
                {
                    KillHand();
                    closeButton.Interactable = true;

                    CollectableInfoPanel collectableInfoPanel = PanelManager.Instance.GetPanel<CollectableInfoPanel>();
                    if(collectableInfoPanel != null)
                        collectableInfoPanel.Configure(collectableItem);
                }
            });
        }

        count.text = FormatCount();

        ScrollRect scrollRect = scrollParent.parent.parent.GetComponent<ScrollRect>();
        scrollRect.verticalNormalizedPosition = 1;

        // Because collected items are filled first, the fourth cell is the fourth collected ID,
        // not the fourth item in the manager's list.
        if (pulseItemFour && cells != null && cells.Count >= 4)
        {
            cells[3].PulseButton(true);

            // Do Animations
            tutorialHand = PawManager.Instance.PlayTapHandOnUI((RectTransform)cells[3].transform);
            tutorialHand.LoopDelay = 1.5f;
        }
    }

    private void KillHand()
    {
        // Turn off little hand
        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand, true);
            tutorialHand = null;
        }
    }

    private string FormatCount()
    {
        // The numerator is the inventory's item count, not the collected-ID count. For example, 3
        // inventory items out of 10 gives "3/10".
        return string.Format("{0}/{1}", collectableManager.Inventory.GetItems().Count, collectableManager.Items.Count);
    }

    public void ForceSelection()
    {
        // This only sets a flag. The pulse and hand appear when FillItems next runs, so call this
        // before the panel is shown.
        closeButton.Interactable = false;
        pulseItemFour = true;
    }

    public void ReturnToNormal()
    {
        closeButton.Interactable = true;

        if (cells != null && cells.Count >= 4)
        {
            cells[3].PulseButton(false);
        }

        pulseItemFour = false;
    }

    // Android phone backbutton
    public override void OnBackPressed() {
        // The back button respects the same lock as the close button.
        if(closeButton.Interactable) {
            Hide();
        }
    }
}
