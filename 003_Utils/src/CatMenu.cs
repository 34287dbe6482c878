/*
 * A world-space action menu shown under a KittyController, offering info, map, swap and toy
 * actions for that cat. Most actions resolve the cat through GetKittyAttributes, which finds the
 * matching entry in the player's collection by catId. Start sets the name labels and button
 * states, then begins a realtime countdown that plays the Close animation, runs the one-shot hide
 * callback and destroys the menu. The info, clothes and map handlers destroy the menu at the end
 * of the frame; swap and toy leave it open. ForceExploration and ReturnToNormal switch a tutorial
 * mode that can show a tap hand, and KillHand removes that hand, including on disable.
 */
using Spine.Unity;
using UnityEngine;
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine.UI;
using TorvaRa;

public class CatMenu : MonoBehaviour
{
    [SerializeField]
    private KittyButton infoButton;
    [SerializeField]
    private KittyButton clothesButton;
    [SerializeField]
    private KittyButton mapButton;
    [SerializeField]
    private KittyButton swapButton;
    [SerializeField]
    private LocationItem location;
    [SerializeField]
    private TextMeshProUGUI catNameBack;
    [SerializeField]
    private TextMeshProUGUI catName;
    [SerializeField]
    private Image comingSoonImage;
    /// <summary>
    /// Measured in unscaled real time, so pausing through Time.timeScale does not delay the
    /// auto-close.
    /// </summary>
    [SerializeField]
    private float secondsTillHide = 5f;

    private TutorialHand tutorialHand;

    private Animator animator;

    public delegate void OnHideDelegate();
    OnHideDelegate hideDelegate;

    private bool spriteLoadedFromResources;

    /// <summary>
    /// Cached in Awake so it is set before the auto-close coroutine that Start launches triggers
    /// "Close".
    /// </summary>
    void Awake()
    {
        animator = GetComponent<Animator>();
    }

    // Use this for initialization
    void Start ()
    {
        var canvas = GetComponentInChildren<Canvas>();
        canvas.worldCamera = MasterCamera.Instance.WorldSpaceUICam;

        // UpdateButtons runs first, so the map rule a few lines below replaces the exploreEnabled
        // value it sets on mapButton.
        UpdateButtons();
        if (GetKittyAttributes() != null)
        {
            catNameBack.text = catName.text = GetKittyAttributes().Name;
        }

        clothesButton.Interactable = false;
        // Swapping is offered only once every tutorial group is completed.
        swapButton.Interactable = StoryMomentManager.Instance.AllTutorialGroupsCompleted();
        // The map button is usable only once the master bedroom room is in the renovated set.
        mapButton.Interactable = HouseController.Instance.RoomsRenovated.Contains(HouseController.Instance.GetRoom(HouseController.Instance.MasterBedroomR02Identifier));
        StartCoroutine(HideMenuAfterXSeconds());
    }

    IEnumerator HideMenuAfterXSeconds()
    {
        yield return new WaitForSecondsRealtime(secondsTillHide);
        animator.SetTrigger("Close");
        // The 0.25 s gap lets the Close animation play before the callback runs and the menu is
        // destroyed.
        yield return new WaitForSecondsRealtime(0.25f);
        if(hideDelegate != null)
        {
            hideDelegate();
        }
        // Cleared so the callback runs only once.
        hideDelegate = null;
        StartCoroutine(DestroyIE());

    }

    public void SetHideDelegate(OnHideDelegate hideDelegate = null)
    {
        this.hideDelegate = hideDelegate;
    }

    void OnDisable ()
    {
        KillHand();
    }

    /// <summary>
    /// Static, so one value is shared by every CatMenu; UpdateButtons, ForceExploration and
    /// ReturnToNormal copy it into the map button.
    /// </summary>
    public static bool exploreEnabled = true;
    public void UpdateCatMenuName(CustomKittyAttributes attributes)
    {
        if (attributes == null)
        {
            return;
        }
        catNameBack.text = catName.text = attributes.Name;
    }

    public void UpdateButtons()
    {
        // Nothing changes when the cat is not in the player's collection.
        var attributes = GetKittyAttributes();
        if (attributes == null)
        {
            return;
        }

        clothesButton.gameObject.SetActive(false);

        comingSoonImage.gameObject.SetActive(false);
        mapButton.Interactable = exploreEnabled;
    }

    /// <summary>
    /// Returns null when there is no KittyController above this menu or when no collection entry
    /// has a matching catId.
    /// </summary>
    CustomKittyAttributes GetKittyAttributes()
    {
        var kitty = transform.GetComponentInParent<KittyController>();
        if (kitty == null)
        {
            return null;
        }
        return PlayerKitties.Instance.CatCollection.FirstOrDefault(x => x.catId == kitty.Attributes.catId);
    }

    /// <summary>
    /// A missing controller counts as not a hero.
    /// </summary>
    bool IsHeroKitty(KittyController kittyController)
    {
        if(kittyController == null)
        {
            return false;
        }
        return kittyController.IsHeroCat;
    }

    // Build new panel
    public void OnInfoSelected()
    {
        var catController = transform.GetComponentInParent<KittyController>();
        if (catController == null)
        {
            // Without a controller there is nothing to show, so the menu just removes itself.
            StartCoroutine(DestroyIE());
            return;
        }
        var panel = PanelManager.Instance.GetPanel<ProfilePanel>();
        if (panel != null)
        {
            // Hero cats, and cats whose rarity is not Common, use the controller's own attributes;
            // otherwise the profile shows the collection entry.
            if (catController.IsHeroCat || catController.Attributes.rarity != KittyController.Rarity.Common)
            {
                panel.ConfigureKitty(catController.Attributes, false);
            }
            else
            {
                // If the Common cat has no collection entry, the panel is left unconfigured but
                // the menu is still destroyed.
                var playerCat = PlayerKitties.Instance.CatCollection.FirstOrDefault(x => x.catId.Equals(catController.Attributes.catId));
                if (playerCat != null)
                {
                    panel.ConfigureKitty(playerCat, false);
                }
            }
        }
        StartCoroutine(DestroyIE());
    }

    public void OnClothesSelected()
    {
        StartCoroutine(DestroyIE());
    }

    public void OnMapSelected()
    {
        // This is set before the panel is shown and may be null when the cat is not in the
        // collection.
        MapManager.Instance.CurrentExplorerKitty = GetKittyAttributes();
        var panel = PanelManager.Instance.GetPanel<MapPanel>();
        if (panel != null)
        {
            panel.Show();
        }
        StartCoroutine(DestroyIE());
    }

    public void OnSwapSelected()
    {
        //show confirm screen, then return them to roomselect
        var kitty = GetKittyAttributes();
        if(kitty == null)
        {
            return;
        }
        // True when the cat is not Common and is not an adventures kitty.
        spriteLoadedFromResources = kitty != null && kitty.rarity != KittyController.Rarity.Common && !KittyManager.Instance.IsAdventuresKitty(kitty.catId);
        // The translated prompt is a format string that receives the cat's name.
        var panel = CharacterMessagePanel.ShowMoveMessage(ManagedSprite.GetParameterWrapper(kitty), string.Format(Translation.Get("Panels/CatMenu/MovePrompt"), kitty.Name));
        panel.ShowButtonIcons(true);
        // The move runs only when the message's delegate fires; the menu itself is not destroyed
        // here.
        panel.SetMessageDelegate(delegate
        {
            HouseController.Instance.RoomSelection(kitty);
        });
    }
    public void OnToySelected()
    {
        //show laser toy selection, receiving room number after dismissal
        var attributes = GetKittyAttributes();
        if (attributes == null)
        {
            return;
        }
        // The toy interaction is given the cat's current room number together with its attributes.
        ToyInteractionLauncher.Instance.PrepareToyInteraction(ToyInteractionManager.ToyInteractionTypes.LaserPointer, attributes.roomNumber, attributes);
    }

    IEnumerator DestroyIE()
    { 
        // Destruction waits for the end of the current frame.
        yield return new WaitForEndOfFrame();
        Destroy(gameObject);
    }

    /// <summary>
    /// Tutorial mode disables every button except map, which pulses and still follows
    /// exploreEnabled.
    /// </summary>
    public void ForceExploration(bool showFTUHand = false)
    {
        infoButton.Interactable = false;
        mapButton.Interactable = exploreEnabled;
        mapButton.Pulsing = true;
        clothesButton.Interactable = false;
        swapButton.Interactable = false;

        if (showFTUHand)
        {
            StartCoroutine(ShowHandIE());
        }
    }

    IEnumerator ShowHandIE()
    {
        // Waits for the end of the frame, then removes any earlier hand so only one hand exists at
        // a time.
        yield return new WaitForEndOfFrame();
        KillHand();
        tutorialHand = PawManager.Instance.PlayTapHandOnUI(mapButton.transform as RectTransform, 0.3f, 1f);
    }

    /// <summary>
    /// Re-enables all buttons, including clothes, which Start had disabled, and stops the map
    /// pulse.
    /// </summary>
    public void ReturnToNormal()
    {
        infoButton.Interactable = true;
        mapButton.Interactable = exploreEnabled;
        mapButton.Pulsing = false;
        clothesButton.Interactable = true;
        swapButton.Interactable = true;

        KillHand();
    }

    /// <summary>
    /// Safe to call repeatedly, because the reference is cleared after the first cleanup.
    /// </summary>
    void KillHand()
    {
        if(tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand, true);
            tutorialHand = null;
        }

    }
}
