/*
 * Lists the player's owned kitty cards as cells in a scroll view. The cells are rebuilt each time
 * the panel shows and destroyed when it hides. Picking a cell hands its card to the inventory cat
 * collection panel and closes this panel. Inspecting a cell opens an enlarged card over a blackout
 * image. Hiding also saves the player's cats.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Parse;

public class KittyCardsPanel : Panel
{
    List<KittyCard> kittyCards;

    List<KittyCardCell> cells;

    int selectedIndex = 0;

    [SerializeField]
    Transform scrollTransform;

    [SerializeField]
    KittyCardCell kittyCardCellPrefab;

    [SerializeField]
    Image cardPanelBlackOut;

    [SerializeField]
    KittyCardCell cardPanel;

    protected override void OnShow()
    {
        base.OnShow();

        FillItems();

    }

    protected override void OnHide()
    {
        ClearItems();

        PlayerKitties.Instance.SaveCats();

        base.OnHide();
    }

    /// <summary>
    /// Filled by FillItems; ShowCardPanel indexes it with selectedIndex, so it must run after
    /// FillItems.
    /// </summary>
    List<KittyCard> filteredCards = null;

    void FillItems()
    {
        if (cells == null)
        {
            cells = new List<KittyCardCell>();
        }

        ClearItems();

        KittyCardCell cell;
        // Increments even when instantiation yields null, so a cell's index always matches its
        // card's position in filteredCards rather than in cells.
        int index = 0;

        filteredCards = KittyCardManager.Instance.GetCardList(KittyCardManager.KittyCardSort.None, KittyCard.Owned);

        foreach (var card in filteredCards)
        {
            cell = Instantiate(kittyCardCellPrefab, scrollTransform);
            if (cell != null) {
                cell.Configure(card, index, true, (i, k) =>
                {
                    selectedIndex = i;
                    // The selected card goes to the collection panel before this panel hides, so
                    // it is already set when the hide logic runs.
                    Singleton<PanelManager>.Instance.GetPanel<InventoryCatCollectionPanel>().SelectedKittyCard = k;
                    Hide();
                }, true);
                cell.SetInspectionDelegate((i) =>
                {
                    selectedIndex = i;
                    ShowCardPanel();
                });

                cells.Add(cell);
            }
            index++;
        }
    }

    void ClearItems()
    {
        foreach (Transform child in scrollTransform)
        {
            if (child != null)
                Destroy(child.gameObject);
        }

        // FillItems creates the list before its first call here.
        cells.Clear();
    }

    void ShowCardPanel(bool show = true)
    {
        cardPanelBlackOut.gameObject.SetActive(show);
        cardPanel.gameObject.SetActive(show);

        // The enlarged view reuses the cell type with index 0; pressing it only closes the
        // overlay.
        cardPanel.Configure(filteredCards[selectedIndex], 0, false, (i, k) =>
        {
            ShowCardPanel(false);
        }, true);
    }
}
