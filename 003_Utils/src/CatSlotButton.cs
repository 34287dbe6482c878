/*
 * A button that swaps its indicator between an active and an inactive icon, loaded from resource
 * paths, whenever IsActive changes.
 */
using UnityEngine;

public class CatSlotButton : KittyButton
{
    [SerializeField]
    private ManagedImage activeImage;

    private bool isActive;

    public bool IsActive
    {
        get
        {
            return isActive;
        }

        set
        {
            isActive = value;
            UpdateActiveSprite();
        }
    }

    protected override void Awake()
    {
        base.Awake();
        // Syncs the icon with the current isActive value so it is correct from the start.
        UpdateActiveSprite();
	}

    private void UpdateActiveSprite()
    {
        activeImage.SetSprite(GetActiveSpriteResourcePath(isActive), (Sprite)null);
    }

    private string GetActiveSpriteResourcePath(bool active = true)
    {
        if (active)
        {
            return "AdditionalCats/Icon_Active";
        }
        return "AdditionalCats/Icon_InActive";
    }
}
