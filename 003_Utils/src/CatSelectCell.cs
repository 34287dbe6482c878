/*
 * Presents one cat as a selectable row in a selection list, showing its name, personality,
 * exploration bonuses and, optionally, a quest character. Configure stores the cat and the
 * selection callback and resets the selection, lock and quest display. It must run before the cell
 * is pressed or its sprite is checked. OnSelectPressed flips Selected, shows the tick and reports
 * the cell to the callback. Locked dims the cell to half alpha and disables its button.
 * CheckSprite loads the cat's sprite only while the cell is visible to the UI camera and clears it
 * otherwise.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CatSelectCell : MonoBehaviour
{
    [SerializeField] private ManagedImage catImage;
    [SerializeField] private TextMeshProUGUI catName;
    [SerializeField] private TextMeshProUGUI buttonText;
    [SerializeField] private GameObject exploreMarker;
    [SerializeField] private bool useThumbSprite=false;

    [Header("Buttons")]
    [SerializeField] private KittyButton selectButton;
    [SerializeField] private GameObject tickbox;
    [SerializeField] private GameObject tick;

    [Header("Location")]
    [SerializeField] private GameObject questDisplay;
    [SerializeField] private ManagedImage questCharacterImage;

    [Header("Bonuses")]
    [SerializeField] private MultipliersCell bonsuDisplays;

    [Header("Personality")]
    [SerializeField] private TextMeshProUGUI personalityText;

    /// <summary>
    /// Fetched lazily by the Locked setter; a cell without a CanvasGroup still locks, just without
    /// dimming.
    /// </summary>
    private CanvasGroup canvasGroup;

    public GameObject Tick => tick;
    public bool Selected { get; set; } = false;

    public CustomKittyAttributes Kitty { get; private set; } = null;

    /// <summary>
    /// Reads activeInHierarchy, so it is false whenever the cell or a parent is inactive, even if a
    /// quest character is set.
    /// </summary>
    public bool ShowingQuest => questDisplay.activeInHierarchy;

    private bool spriteLoaded = false;

    private bool spriteLoadedFromResources = false;

    private CatSelectionPanel.CellSelectedDelegate onSelect = null;
    private bool locked=false;
    public bool Locked {
        get
        {
            return locked;
        }
        set
        {
            // The backing field is written first so OnSelectPressed sees the new lock state even
            // if the visual update below fails.
            locked = value;
            if (canvasGroup == null)
            {
                canvasGroup = GetComponent<CanvasGroup>();
            }
            if (canvasGroup != null)
            {
                canvasGroup.alpha = value ? 0.5f : 1.0f;
            }
            selectButton.Interactable = !value;
        }
    }

    public void Configure(CustomKittyAttributes cat, string buttonLabel, CatSelectionPanel.CellSelectedDelegate selectDelegate)
    {
        Kitty = cat;
        onSelect = selectDelegate;

        catName.text = cat.Name;
        buttonText.text = buttonLabel;
        personalityText.text = cat.personalities.ToString();

        exploreMarker.SetActive(PlayerKitties.Instance.IsExploring(Kitty));
        tick.SetActive(false);

        Selected = false;
        Locked = false;

        SetQuestCharacter(null);
        bonsuDisplays.ConfigureMultipliersForExploration(cat.luckMultiplier, cat.coinMultiplier, cat.xpMultiplier, false, 0, true);
    }

    private IEnumerator LoadCatImage()
    {
        yield return new WaitForEndOfFrame();
        SetCatImage();
    }

    /// <summary>
    /// Returns false without touching the image when the cell is not visible, no cat is configured
    /// or no image is assigned; CheckSprite then clears the image instead.
    /// </summary>
    private bool SetCatImage(bool visible=true)
    {
        var setSprite = false;

        if (Kitty != null && catImage != null && visible)
        {
            catImage.SetSprite(ManagedSprite.GetParameterWrapper(Kitty, true, SpriteManager.TransparentSprite));
            setSprite = true;
        }

        return setSprite;
    }

    public void CheckSprite()
    {
        var rectTransform = (RectTransform)transform;

        if (!SetCatImage(rectTransform.IsVisibleFrom(MasterCamera.Instance.UiCam)))
        {
            ClearCatSprite();
        }
    }

    private void ClearCatSprite()
    {
        // Reads Kitty.catId, so Configure must have set a cat before a sprite is cleared.
        TorvaRa.MKLog.Log($"CLEANING SPRITE FOR CAT: {Kitty.catId}", "yellow");
        if (catImage != null)
        {
            catImage.SetSpriteAsTransparent();
        }
    }

    private void ClearQuestSprite()
    {
        if (questCharacterImage != null)
        {
            questCharacterImage.SetSpriteAsTransparent();
        }
    }

	public void OnSelectPressed()
	{
        // A locked cell keeps its current Selected state and does not call back.
        if (locked) return;

		Selected = !Selected;
		tick.SetActive(Selected);

		if (onSelect != null)
		{
			onSelect(this);
		}
	}

    public void OnInfoPressed()
    {
        Singleton<PanelManager>.Instance.GetPanel<ProfilePanel>().ConfigureKitty(Kitty, true);
    }

    public void SetQuestCharacter(CharacterItem character)
    {
        // Null hides the quest display and clears its sprite, so a reused cell shows no stale
        // character.
        if (character == null)
        {
            questDisplay.SetActive(false);
            ClearQuestSprite();
        }
        else
        {
            questDisplay.SetActive(true);

            if (questCharacterImage != null)
            {
                questCharacterImage.SetSprite(ManagedSprite.GetParameterWrapper(character, true, null));
            }
        }
    }
}
