/*
 * Fills a deal banner's kitty, item and hat image slots from the given lists and spins its light
 * rays. Configure activates the object and starts a coroutine that waits for the end of the frame,
 * then pairs each list with its slots by index. OnDestroy turns the kitty slots transparent again.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class EventDealBannerItemsBadge : MonoBehaviour
{
    [SerializeField] private List<ManagedImage> kittyImages;
    [SerializeField] private List<ManagedImage> itemImages;
    [SerializeField] private List<ManagedImage> hatImages;
    [SerializeField] private List<UnityEngine.UI.Image> lightRays;

    public void Configure(List<KittyItem> kittyItems, List<ShopItem> shopItems = null, List<ShopHatItem> hatItems = null)
    {
        // Activation comes first because Unity cannot start a coroutine on an inactive object.
        Show(true);
        StartCoroutine(ShowSprites(kittyItems, shopItems, hatItems));
    }

    public void Show(bool show)
    {
        gameObject.SetActive(show);
    }

    IEnumerator ShowSprites(List<KittyItem> kittyItems, List<ShopItem> shopItems, List<ShopHatItem> hatItems)
    {
        yield return new WaitForEndOfFrame();
        if (kittyItems != null)
        {
            // Items past the last slot are dropped, and slots past the last item keep their
            // sprites. Three kitties and two slots fill slots 0 and 1 only.
            for (int i = 0; i < kittyItems.Count; i++)
            {
                if (i >= kittyImages.Count)
                {
                    break;
                }
                // Only kitty slots go through the overload that also sets preserveAspect to true.
                // Item and hat slots keep whatever preserveAspect they had.
                SetManagedImageSprite(kittyImages[i], ManagedSprite.GetParameterWrapper(kittyItems[i], true, SpriteManager.TransparentSprite), true);
            }
        }

        if (shopItems != null)
        {
            for (int i = 0; i < shopItems.Count; i++)
            {
                if (i >= itemImages.Count)
                {
                    break;
                }
                SetManagedImageSprite(itemImages[i], ManagedSprite.GetParameterWrapper(shopItems[i], false, SpriteManager.TransparentSprite));
            }
        }

        if (hatItems != null)
        {
            for (int i = 0; i < hatItems.Count; i++)
            {
                if (i >= hatImages.Count)
                {
                    break;
                }
                SetManagedImageSprite(hatImages[i], ManagedSprite.GetParameterWrapper(hatItems[i], false, SpriteManager.TransparentSprite));
            }
        }
    }

    void ClearCatSprite()
    {
        for (int i = 0; i < kittyImages.Count; i++)
        {
            // Null slots are skipped, so teardown tolerates missing references.
            if (kittyImages[i] != null)
            {
                kittyImages[i].SetSpriteAsTransparent();
            }
        }
    }

    void Update()
    {
        foreach (var lightRay in lightRays)
        {
            if (lightRay != null)
            {
                lightRay.transform.Rotate(0, 0, -50f * Time.unscaledDeltaTime);
            }
        }
    }

    /// <summary>
    /// Returns what SetSprite returns, or false when the slot is null, so empty list entries are
    /// passed over without error.
    /// </summary>
    static bool SetManagedImageSprite(ManagedImage image, ManagedSprite.ParameterWrapper spriteParameterWrapper)
    {
        var isNotified = false;

        if (image != null)
            isNotified = image.SetSprite(spriteParameterWrapper);

        return isNotified;
    }

    static bool SetManagedImageSprite(ManagedImage image, ManagedSprite.ParameterWrapper spriteParameterWrapper, bool preserveAspect)
    {
        var isNotified = false;

        if (image != null)
        {
            isNotified = image.SetSprite(spriteParameterWrapper);
            image.preserveAspect = preserveAspect;
        }

        return isNotified;
    }

    void OnDestroy()
    {
        ClearCatSprite();
    }
}
