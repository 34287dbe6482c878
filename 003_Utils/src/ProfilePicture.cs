/*
 * Stores a profile picture as a colour name and a kitty id. The id "FB" marks the Facebook
 * picture: GetKitty returns null for it and GetFBProfilePicture returns the Facebook manager's
 * sprite. Any other id is looked up in the player's cat collection.
 */
using System;
using System.Linq;
using UnityEngine;

[Serializable]
public class ProfilePicture
{
    public string colour;
    public string kitty;

    public ProfilePicture(string colour, string kitty)
    {
        this.colour = colour;
        this.kitty = kitty;
    }

    public bool IsFacebookPicture()
    {
        return this.kitty == "FB";
    }

    public Material LoadPanelMaterial()
    {
        // The colour is appended directly to the resource path, and Resources.Load gives null when
        // no material has that name.
        return Resources.Load<Material>("Materials/ProfilePicture/ProfilePicture" + this.colour);
    }

    public CustomKittyAttributes GetKitty()
    {
        if (this.kitty == "FB")
        {
            return null;
        }    
        // Returns null when no cat in the collection has this id.
        return PlayerKitties.Instance.CatCollection.FirstOrDefault(x => x.catId == this.kitty);
    }

    public Sprite GetFBProfilePicture()
    {
        if (this.kitty != "FB")
        {
            return null;
        }

        if (FacebookManager.Instance == null)
        {
            return null;
        }
        return FacebookManager.Instance.ProfilePictureManagedSpriteWrapper.sprite;

    }
}
