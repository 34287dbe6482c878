/*
 * Shows a paged, multi-select list of the player's cats and hands the chosen ones back to a
 * caller. SelectCats stores the caller's title, filter, post-fill hook, result callback and limits
 * on the shared panel instance, then shows it. OnShow resets pagination to page one and builds
 * cells through FillItems, which the pagination also calls back on every page change. Each cell
 * tap goes to OnMutliSelectCellCallback, which keeps selectedKitties, selectedCount, cell locking
 * and the select button in step. The result callback fires once: with the chosen array from
 * OnSelectPressed, or with null from OnHide if the panel closes first.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System;
using TorvaRa;
using UnityEngine.UI;
using Support.KittyEvents;

public class CatSelectionPanel : Panel
{
    [SerializeField] private TextMeshProUGUI titleText = null;
    [SerializeField] private TextMeshProUGUI titleFront = null;

    [SerializeField] private CatSelectCell cellPrefab = null;
    [SerializeField] private Transform catListScrollParent = null;

    [SerializeField] private GameObject noCats = null;
    [SerializeField] private TextMeshProUGUI count = null;

    [SerializeField] private KittyButton closeButton = null;
    [SerializeField] private KittyButton selectButton = null;

    [SerializeField] private TextMeshProUGUI selectText = null;

    [SerializeField] private ScrollViewPagination scrollViewPagination = null;

    /// <summary>
    /// Receives the chosen cats, or null when the panel is closed without pressing select.
    /// </summary>
    public delegate void CatSelectionDelegate(CustomKittyAttributes[] selected);
    /// <summary>
    /// Filter deciding which cats may appear in the list; it is called for every cat in the
    /// collection on each fill.
    /// </summary>
    public delegate bool SelectionValidDelegate(CustomKittyAttributes kitty);
    public delegate void CellSelectedDelegate(CatSelectCell cell);
    /// <summary>
    /// Hook run after each page is built, with that page's cells, so a caller can adjust them.
    /// </summary>
    public delegate void PostPopulationConfigureDelegate(List<CatSelectCell> cells);

    List<CatSelectCell> cells;

    /// <summary>
    /// Must be set before the panel shows, because GetValidatedCats and FillItems invoke it without
    /// a null check.
    /// </summary>
    SelectionValidDelegate validationDelegate;
    CatSelectionDelegate selectionDelegate;
    PostPopulationConfigureDelegate configureDelegate;

    /// <summary>
    /// Number of cats currently picked across all pages; it drives cell locking and the select
    /// button state.
    /// </summary>
    int selectedCount = 0;
    int maxSelect;
    bool requireMax = false;

    private TutorialHand tutorialHand;

    private Coroutine onScreenRoutine;

    /// <summary>
    /// Selected cats kept across page changes, so FillItems can re-tick cells that were picked on
    /// another page.
    /// </summary>
    private List<CustomKittyAttributes> selectedKitties;

    /// <summary>
    /// If the panel manager returns no panel, nothing is shown and onSelect is never called. The
    /// settings must be stored before Show, because OnShow reads them to build the first page.
    /// </summary>
    public static void SelectCats(string title, int maxSelect, bool requireMax, SelectionValidDelegate validationDelegate, PostPopulationConfigureDelegate configure, CatSelectionDelegate onSelect)
    {
        var panel = Singleton<PanelManager>.Instance.GetPanel<CatSelectionPanel>();
        if (panel != null)
        {
            panel.titleText.text = panel.titleFront.text = title;
            panel.validationDelegate = validationDelegate;
            panel.selectionDelegate = onSelect;
            panel.configureDelegate = configure;
            panel.maxSelect = maxSelect;
            panel.requireMax = requireMax;

            panel.Show();
        }
    }

    /// <summary>
    /// Returns the cats that pass the filter, in collection order; its count is the total the
    /// pagination splits into pages.
    /// </summary>
    public List<CustomKittyAttributes> GetValidatedCats()
    {
        List<CustomKittyAttributes> validatedCatAttributes = new List<CustomKittyAttributes>();
        foreach (var kitty in PlayerKitties.Instance.CatCollection)
        {
            if (validationDelegate(kitty))
            {
                validatedCatAttributes.Add(kitty);
            }
        }
        return validatedCatAttributes;
    }

    /// <summary>
    /// Each show starts from an empty selection with the select button disabled.
    /// </summary>
    protected override void OnShow()
    {
        base.OnShow();
        selectButton.Interactable = false;
        selectedCount = 0;

        // With requireMax the label shows progress against the limit, for example "(0/3)";
        // otherwise it shows only the count.
        if (requireMax)
        {
            selectText.text = SelectButtonText(selectedCount, maxSelect);
        }
        else
        {
            selectText.text = SelectButtonText(0);
        }

        // Page changes rebuild the cells and scroll the list back to the top.
        scrollViewPagination.RefreshCellsDelegate = () =>
        {
            FillItems();

            var scrollRect = catListScrollParent.parent.parent.GetComponent<ScrollRect>();
            scrollRect.verticalNormalizedPosition = 1.0f;
        };

        // Starts on page one with the first CellsPerPage cats; CollectionCount uses the filtered
        // total, not the whole collection.
        scrollViewPagination.PanelCatStart = 0;
        scrollViewPagination.PanelCatCount = scrollViewPagination.CellsPerPage;
        scrollViewPagination.PanelCurrentPage = 1;
        scrollViewPagination.CollectionCount = GetValidatedCats().Count;
        scrollViewPagination.UpdatePageProgress();

        // Created lazily and cleared on every show, so a selection from an earlier opening never
        // carries over.
        if(selectedKitties == null)
        {
            selectedKitties = new List<CustomKittyAttributes>();
        }
        selectedKitties.Clear();

        FillItems();

        var scrollRectAfterFill = catListScrollParent.parent.parent.GetComponent<ScrollRect>();
        scrollRectAfterFill.verticalNormalizedPosition = 1.0f;

        #region "Kitty Tutorial Hand Code

        // When SirHerbertSherbet is null the panel runs a tutorial: closing is disabled, which
        // also blocks the back button, and a tap hand points at the first cell.
        if (PlayerKitties.Instance.SirHerbertSherbet == null)
        {
            closeButton.Interactable = false;

            selectButton.Interactable = false;

            selectButton.Interactable = true;
            tutorialHand = PawManager.Instance.PlayTapHandOnUI((RectTransform)cells[0].transform, 0.3f, 1.0f);
            tutorialHand.LoopDelay = 1.5f;
        }
        else
        {
            closeButton.Interactable = true;
        }

        #endregion

        // The sprite check runs on HouseController, so it keeps going until Hide stops it.
        StartCatImageCheck();
    }


    /// <summary>
    /// Builds the select label as the translated term followed by the count in brackets, for
    /// example "&lt;term&gt; (2/3)".
    /// </summary>
    private string SelectButtonText(string count)
    {
        return string.Format("{0} ({1})", Translation.Get("Panels/Common/Term/Select"), count);
    }
    private string SelectButtonText(int count)
    {
        return SelectButtonText(count.ToString());
    }
    private string SelectButtonText(int count, int max)
    {
        return SelectButtonText(string.Format("{0}/{1}", count, max));
    }

    /// <summary>
    /// Fires the result callback with null if no selection was delivered, so every caller hears
    /// back once. OnSelectPressed clears the delegate first, which stops this second call.
    /// </summary>
    protected override void OnHide()
    {
        ClearItems();
        scrollViewPagination.RefreshCellsDelegate = null;

        if (selectionDelegate != null)
        {
            selectionDelegate(null);
            selectionDelegate = null;
        }

        KillHand();
        base.OnHide();
    }

    /// <summary>
    /// Stops the sprite check before hiding, because the coroutine belongs to HouseController and
    /// would outlive the panel.
    /// </summary>
    public override void Hide()
    {
        CleanupCatImageCheck();

        selectedKitties.Clear();
        base.Hide();
    }

    /// <summary>
    /// The back button closes the panel only when the close button could, so the tutorial's locked
    /// close also applies here.
    /// </summary>
    public override void OnBackPressed()
    {
        if (closeButton != null && closeButton.Interactable)
        {
            Hide();
        }
    }

    /// <summary>
    /// Destroy all the items in the list and clear the cells list
    /// </summary>
    private void ClearItems()
    {
        // Destroys every child under the list parent, including any added by the configure hook,
        // then empties the cells list.
        foreach (Transform t in catListScrollParent)
        {
            if (t != null)
            {
                Destroy(t.gameObject);
            }
        }
        cells.Clear();
    }

    #region Cat Cell Image check
    /// <summary>
    /// Stops any earlier check before starting a new one, so repeated shows never run two loops at
    /// once.
    /// </summary>
    private void StartCatImageCheck()
    {
        if (onScreenRoutine != null)
        {
            HouseController.Instance.StopCoroutine(onScreenRoutine);
        }
        onScreenRoutine = HouseController.Instance.StartCoroutine(OnScreenCheckIE());
    }

    private void CleanupCatImageCheck()
    {
        MKLog.Log("STOPPING ON SCREEN CHECK", "green");

        if (onScreenRoutine != null)
        {
            HouseController.Instance.StopCoroutine(onScreenRoutine);
        }
    }

    /// <summary>
    /// Waits in real time, so a timescale of zero does not pause it; every delay seconds it asks
    /// each live cell to refresh its sprite, and it loops until stopped.
    /// </summary>
    private IEnumerator OnScreenCheckIE(float delay = 0.1f)
    {
        MKLog.Log("STARTING ON SCREEN CHECK", "green");

        yield return new WaitForSecondsRealtime(delay);
        while (true)
        {
            if (cells != null && cells.Count > 0)
            {
                foreach (var cell in cells)
                {
                    if (cell != null)
                    {
                        cell.CheckSprite();
                    }

                }
            }

            yield return new WaitForSecondsRealtime(delay);
        }
    }
    #endregion

    /// <summary>
    /// Populate the list with cat cells from the source kitty collection
    /// </summary>
    private void FillItems()
    {
        // Builds the cells for one page: walks the collection, counts only cats that pass the
        // filter, and makes cells for those whose filtered position lies in [start, end). For
        // example, with start 0, PanelCatCount 12 and 5 valid cats, end is 5 and all five get
        // cells.
        CatSelectCell cell;

        if (cells == null)
        {
            cells = new List<CatSelectCell>();
        }

        ClearItems();

        int start = scrollViewPagination.PanelCatStart;
        int end = Mathf.Min(scrollViewPagination.PanelCatCount, GetValidatedCats().Count);

        Debug.LogErrorFormat("start: {0}, end: {1}", start, end);

        int counter = 0;

        foreach (var kitty in PlayerKitties.Instance.CatCollection)
        {
            if (validationDelegate(kitty))
            {
                if (counter >= start && counter < end)
                {
                    
                    cell = Instantiate(cellPrefab, catListScrollParent);
                    if (cell != null)
                    {
                        cell.Configure(kitty, Translation.Get("Panels/Common/Term/Select"), OnMutliSelectCellCallback);

                        // Cats picked earlier, possibly on another page, are matched by catId and
                        // shown as ticked again.
                        if((selectedKitties.FirstOrDefault(x => x.catId == cell.Kitty.catId)) != null)
                        {
                            cell.Selected = true;
                            cell.Tick.SetActive(true);
                        }

                        // When the limit has been reached, cells that are not selected are locked.
                        cell.Locked = (selectedCount >= maxSelect) && (!cell.Selected);
                        cells.Add(cell);
                    }
                }

                counter++;         
            }
        }

        // The configure hook runs after every page build, not only the first.
        if (configureDelegate != null)
        {
            configureDelegate(cells);
        }

        noCats.SetActive(cells.Count == 0);
        selectButton.gameObject.SetActive(cells.Count > 0);
        // Shows cells on this page against the whole collection, filtered or not, for example "5 /
        // 20".
        count.text = string.Format("{0} / {1}", cells.Count, PlayerKitties.Instance.CatCollection.Count);
    }

    /// <summary>
    /// Copies the selection, clears it and clears the delegate before Hide, so OnHide does not send
    /// a second null result.
    /// </summary>
    public void OnSelectPressed()
    {
        if (selectionDelegate != null)
        {
            List<CustomKittyAttributes> sel = new List<CustomKittyAttributes>();

            foreach (var kitty in selectedKitties)
            {
                sel.Add(kitty);
            }

            selectedKitties.Clear();

            selectionDelegate(sel.ToArray());
            selectionDelegate = null;
        }
        Hide();
    }

    /// <summary>
    /// Treats the cell's current Selected value as its new state and adjusts the count and the list
    /// to match.
    /// </summary>
    private void OnMutliSelectCellCallback(CatSelectCell cell)
    {
        if (cell.Selected)
        {
            selectedCount++;
            selectedKitties.Add(cell.Kitty);
        }
        else
        {
            selectedCount--;
            selectedKitties.Remove(cell.Kitty);
        }

        // Relocks every cell on the page. With maxSelect 3, the third pick locks all unselected
        // cells, and dropping one back to 2 unlocks them.
        foreach (var c in cells)
        {
            c.Locked = selectedCount >= maxSelect && !c.Selected;
        }

        if (requireMax)
        {
            selectText.text = SelectButtonText(selectedCount, maxSelect);
        }
        else
        {
            selectText.text = SelectButtonText(selectedCount);
        }

        // Select is allowed only at exactly the limit when requireMax is set, otherwise once at
        // least one cat is picked.
        if ((requireMax && selectedCount == maxSelect) || (!requireMax && selectedCount > 0))
        {
            selectButton.Interactable = true;

            // In the tutorial, the hand moves from the first cell to the select button once a
            // valid selection exists.
            if (tutorialHand != null)
            {
                KillHand();
                tutorialHand = PawManager.Instance.PlayTapHandOnUI((RectTransform)selectButton.transform, 0.3f, 1.0f);
                tutorialHand.LoopDelay = 1.5f;
            }
        }
        else
        {
            selectButton.Interactable = false;
        }
    }

    /// <summary>
    /// Editor context-menu entry that opens the panel with a limit of 3, no required count and a
    /// filter that accepts every cat.
    /// </summary>
    [ContextMenu("Multi-Cat")]
    void TestDisplay()
    {
        SelectCats("Multi-Cat", 3, false, SelectionValidationTest, null, SelectionCallbackTest);
    }

    private void KillHand()
    {
        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand);
            tutorialHand = null;
        }
    }

    bool SelectionValidationTest(CustomKittyAttributes kitty)
    {
        return true;
    }

    void SelectionCallbackTest(CustomKittyAttributes[] selected)
    {
        if (selected != null)
        {
            foreach (var s in selected)
            {
                MKLog.Log("Selected: " + s.GeneratedOrUserDefinedName);
            }
        }
    }
}
