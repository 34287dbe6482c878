/*
 * Adapts ManagedSprite to a UI Image: the managed sprite is read from and written to Image.sprite,
 * and writing returns false when no Image is assigned.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class ManagedImageSprite : ManagedSprite<Image>
{
    protected override Sprite GetComponentSprite()
    {
        return Component.sprite;
    }

    protected override bool SetComponentSprite(Sprite sprite)
    {
        if (Component == null)
            return false;

        // Set the component's sprite property. 
        Component.sprite = sprite;
        return true;
    }
}
