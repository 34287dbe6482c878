/*
 * A rarity tab for a collection screen. ConfigureTab stores the rarity, fills in its name and
 * badge, shows the light rays and sparkles only for Hero, and toggles a coming-soon overlay.
 * Select and Deselect swap the button sprite and lock or unlock the button, and Awake starts every
 * tab deselected.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class CollectionTabButton : KittyButton
{
    [SerializeField] private TextMeshProUGUI rarityLabel;
    [SerializeField] private ManagedImage rarityBadge;
    private Image buttonImage;
    [SerializeField] private Sprite selectedSprite;
    [SerializeField] private Sprite deselectedSprite;
    [SerializeField] private Image lightRays;
    [SerializeField] private List<Image> sparkles;
    [SerializeField] private Image comingSoonImage;
    private KittyController.Rarity rarity;
    private bool comingSoon;

    public KittyController.Rarity Rarity { get { return rarity; } }
    public bool IsComingSoon { get { return comingSoon; } }

    protected override void Awake()
    {
        // Takes the first Image found on this object or its children, checking this object first.
        buttonImage = GetComponentInChildren<Image>();
        Deselect();
    }

    void Update()
    {
        // Only Hero tabs spin their rays, matching ShowEffects, which activates the rays only for
        // Hero.
        if(rarity == KittyController.Rarity.Hero)
        {
            lightRays.transform.Rotate(0, 0, -50f * Time.unscaledDeltaTime);
        }
    }

    public void ConfigureTab(KittyController.Rarity rarity, bool comingSoon = false)
    {
        this.rarity = rarity;
        this.comingSoon = comingSoon;
        rarityLabel.text = KittyController.RarityName(rarity);
        rarityBadge.SetSprite(KittyController.GetRarityBadgeImageResourcePath(rarity));
        ShowEffects(rarity);
        comingSoonImage.gameObject.SetActive(comingSoon);
    }

    Sprite GetRarityBadge(KittyController.Rarity rarity)
    {
        return SpriteManager.GetResourceSprite(KittyController.GetRarityBadgeImageResourcePath(rarity));
    }

    void ShowEffects(KittyController.Rarity rarity)
    {
        // Every sparkle in the list takes the same on or off state as the rays.
        bool hero = rarity == KittyController.Rarity.Hero;
        lightRays.gameObject.SetActive(hero);
        foreach(var sparkle in sparkles)
        {
            sparkle.gameObject.SetActive(hero);
        }
    }

    public void Select()
    {
        buttonImage.sprite = selectedSprite;
        // The selected tab cannot be pressed again until Deselect unlocks it.
        Interactable = false;
    }

    public void Deselect()
    {
        buttonImage.sprite = deselectedSprite;
        Interactable = true;
    }

    public void OnTabPressed()
    {
    }
}
