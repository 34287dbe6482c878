/*
 * Shows up to three groups of item sprites (kitties, shop items and hats) in lists of image slots
 * set in the inspector. Configure does not assign sprites itself; it starts a coroutine that waits
 * for the end of the frame and then calls ShowSprites, which gives the i-th item of each group to
 * the i-th slot of the matching list. Items beyond the slot count are dropped. Slots beyond the
 * item count keep whatever sprite they already had. Disabling the object makes every slot
 * transparent, so a later Configure starts from blank slots.
 */
using UnityEngine;
using System.Collections.Generic;
using Parse;
using System.Collections;

public class EventCatPanelPackageDisplayer : MonoBehaviour
{
    [SerializeField]
    List<ManagedImage> kittyImages;

    [SerializeField]
    List<ManagedImage> itemImages;

    [SerializeField]
    List<ManagedImage> hatImages;

    /// <summary>
    /// Null shopItems or hatItems leave those slot groups untouched. Because this starts a
    /// coroutine, the GameObject must be active when it is called; Unity does not start coroutines
    /// on inactive objects.
    /// </summary>
    public void Configure(List<KittyItem> kittyItems, List<ShopItem> shopItems = null, List<ShopHatItem> hatItems = null)
    {
        StartCoroutine(ShowSpritesIE(kittyItems, shopItems, hatItems));
    }

    public void Show(bool show)
    {
        gameObject.SetActive(show);
    }

    IEnumerator ShowSpritesIE(List<KittyItem> kittyItems, List<ShopItem> shopItems, List<ShopHatItem> hatItems)
    {
        // Sprites are set after the current frame has rendered, not during the Configure call.
        yield return new WaitForEndOfFrame();
        ShowSprites(kittyItems, shopItems, hatItems);
    }

    void ShowSprites(List<KittyItem> kittyItems, List<ShopItem> shopItems, List<ShopHatItem> hatItems)
    {
        if (kittyItems != null)
        {
            for (int i = 0; i < kittyItems.Count; i++)
            {
                ManagedImage kittyImage = null;

                // Stops once the slots run out: for example, 5 kitties and 3 kitty slots show only
                // the first 3.
                if (i >= kittyImages.Count)
                {
                    break;
                }

                kittyImage = kittyImages[i];

                // A null slot is skipped without shifting the pairing, so item i still only ever
                // lands in slot i.
                if (kittyImage != null)
                {
                    kittyImage.SetSprite(ManagedSprite.GetParameterWrapper(kittyItems[i], false));
                    // Only kitty images preserve aspect; item and hat slots keep their own
                    // settings.
                    kittyImage.preserveAspect = true;
                }
            }
        }

        if (shopItems != null)
        {
            for (int i = 0; i < shopItems.Count; i++)
            {
                ManagedImage itemImage = null;

                if (i >= itemImages.Count)
                {
                    break;
                }

                itemImage = itemImages[i];

                if (itemImage != null)
                {
                    itemImage.SetSprite(ManagedSprite.GetParameterWrapper(shopItems[i], false));
                }
            }
        }

        if (hatItems != null)
        {
            for (int i = 0; i < hatItems.Count; i++)
            {
                ManagedImage hatImage = null;

                if (i >= hatImages.Count)
                {
                    break;
                }

                hatImage = hatImages[i];

                if (hatImage != null)
                {
                    hatImage.SetSprite(ManagedSprite.GetParameterWrapper(hatItems[i], false));
                }
            }
        }
    }

    /// <summary>
    /// Resets every slot in all three lists, including slots the last Configure never filled.
    /// </summary>
    void ClearSprites()
    {
        foreach (var kittyImage in kittyImages)
        {
            kittyImage.SetSpriteAsTransparent();
        }

        foreach (var itemImage in itemImages)
        {
            itemImage.SetSpriteAsTransparent();
        }

        foreach (var hatImage in hatImages)
        {
            hatImage.SetSpriteAsTransparent();
        }
    }

    /// <summary>
    /// Runs on Show(false) or any other deactivation, so stale sprites never linger into the next
    /// display.
    /// </summary>
    void OnDisable()
    {
        ClearSprites();
    }
}
