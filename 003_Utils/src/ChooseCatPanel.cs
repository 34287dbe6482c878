/*
 * Lists one or more kitties as adoptable cells. When one is adopted, it is recorded as owned,
 * placed in the default room, saved and added as a hero cat, and then the panel closes.
 * ConfigureWithCats builds the cells and shows the panel. Close destroys the cells, hides the
 * panel, runs the stored callback once and removes any tutorial hand. A tutorial can point a
 * looping tap hand at the first cell's adopt button once the cells exist, and back presses are
 * ignored.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChooseCatPanel : Panel
{
    [SerializeField] private ChooseCatCell chooseCatPrefab;
    [SerializeField] private Transform collection;
    [SerializeField] private TextMeshProUGUI titleBack;
    [SerializeField] private TextMeshProUGUI titleFront;
    [SerializeField] private Image lightRays;
    
    private List<ChooseCatCell> cells;

    public delegate void CloseDelegate();

    public CloseDelegate closeDelegate;

    private TutorialHand hand;
    
    protected override void OnShow()
    {
        base.OnShow();
    }

    protected override void OnHide()
    {
        base.OnHide();
    }

    public void Close()
    {
        // Cells are destroyed before the callback runs, so a callback that configures the panel
        // again starts from an empty container.
        ClearCells();
        Hide();
        
        // The callback runs after the panel is hidden and is then cleared, so each configuration
        // needs its own callback and it fires at most once.
        if(closeDelegate != null)
        {
            closeDelegate();
        }

        closeDelegate = null;

        if (hand != null)
        {
            PawManager.Instance.CleanupHand(hand, true);
            hand = null;
        }
    }
    
    private void Update()
    {
        if (lightRays != null)
        {
            if (lightRays.gameObject.activeSelf)
            {
                lightRays.transform.Rotate(0, 0, -50 * Time.unscaledDeltaTime);
            }
        }
    }

    /// <summary>
    /// Sets the light rays active, which Update requires before it rotates them; ConfigureWithCats
    /// alone leaves their active state as it was.
    /// </summary>
    public void ConfigureWithCat(KittyItem kitty, CloseDelegate closeDelegate = null)
    {
        this.closeDelegate = closeDelegate;

        ConfigureWithCats(new[] { kitty }, closeDelegate);
        lightRays.gameObject.SetActive(true);
    }

    private void UpdateTitleText(KittyItem[] kitties)
    {
        string text;
        
        // One kitty gives the translated adopt term followed by its name, so the same text goes to
        // both title layers; any other count, zero included, uses the generic title.
        if (kitties.Length == 1)
        {
            text = string.Format("{0} {1}",Translation.Get("Panels/Common/Term/Adopt"), kitties[0].Attributes.Name);
            titleFront.text = text;
            titleBack.text = text;
        }
        else
        {
            text = Translation.Get("Panels/ChooseCatPanel/Title");
            titleFront.text = text;
            titleBack.text = text;
        }
    }
    
    public void ConfigureWithCats(KittyItem[] kitties, CloseDelegate closeDelegate = null)
    {
        this.closeDelegate = closeDelegate;
        
        if(cells == null)
        {
            cells = new List<ChooseCatCell>();
        }

        int index = 0;
        
        UpdateTitleText(kitties);
        
        // index counts array positions even when a cell fails to instantiate, so the i given back
        // by a cell matches that kitty's place in the array.
        foreach (KittyItem kitty in kitties)
        {
            ChooseCatCell cell = Instantiate(chooseCatPrefab, collection);
            if (cell != null)
            {
                cell.Configure(index, kitty, (i) =>
                {
                    // With one kitty the selection is built from ChooseCats.FirstAdoptedKitty, not
                    // from the passed kitty. With several it reads ChooseCats.Kitties[i], so the
                    // passed array has to follow that list's order.
                    if (kitties.Length == 1)
                    {
                        PlayerKitties.Instance.SelectedKitty =
                            new CustomKittyAttributes(PlayerDataManager.Instance.ChooseCats.FirstAdoptedKitty
                                .Attributes);
                    }
                    else
                    {
                        PlayerKitties.Instance.SelectedKitty =
                            new CustomKittyAttributes(PlayerDataManager.Instance.ChooseCats.Kitties[i].Attributes);
                    }

                    // The new attributes object is marked owned and placed in the default room,
                    // added to the adopted list and saved, all before the hero cat is added and
                    // the panel closes.
                    PlayerKitties.Instance.SelectedKitty.owned = true;
                    PlayerKitties.Instance.SelectedKitty.placed = true;
                    PlayerKitties.Instance.SelectedKitty.roomNumber = HouseController.Instance.DefaultRoom.RoomNumber;
                    PlayerKitties.Instance.AdoptedCollection.Add(PlayerKitties.Instance.SelectedKitty);
                    PlayerKitties.Instance.SaveAdoptedCats();

                    PlayerKitties.Instance.AddHeroCat(PlayerKitties.Instance.SelectedKitty.catId, true, PlayerKitties.Instance.SelectedKitty.roomNumber);

                    Close();
                    
                });
                cells.Add(cell);
            }

            index++;
        }

        Show();
    }

    private void ClearCells()
    {
        // Every child of the container is destroyed, not only the cells tracked in the list.
        foreach (Transform child in collection)
        {
            Destroy(child.gameObject);
        }
        
        cells.Clear();
    }

    public void ShowFTUHandOnAdoptButton()
    {
        // Needs at least one configured cell. The hand is kept so that Close can clean it up, and
        // it repeats after a 1.5 second pause.
        hand = PawManager.Instance.PlayTapHandOnUI(cells[0].AdoptButton.transform as RectTransform, 0.3f, 1f);
        hand.LoopDelay = 1.5f;
    }
    
    public override void OnBackPressed()
    {
        
    }
}
