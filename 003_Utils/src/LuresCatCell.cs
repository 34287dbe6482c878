/*
 * Shows one cat in a lure list. The cat image and its shadow get the same sprite, thumbnail or
 * full according to useThumbnail, with the cat's name beneath; each of the three parts is
 * optional.
 */
using TMPro;
using UnityEngine;

public class LuresCatCell : MonoBehaviour
{

    [SerializeField]
    private ManagedImage cat;
    [SerializeField]
    private ManagedImage shadow;
    [SerializeField]
    private TextMeshProUGUI nameText;
    [SerializeField]
    private bool useThumbnail;

    public void SetCat(CustomKittyAttributes kitty)
    {
        if (cat != null)
        {
            cat.SetSprite(ManagedSprite.GetParameterWrapper(kitty, useThumbnail, SpriteManager.TransparentSprite));
        }
        if (shadow != null)
        {
            shadow.SetSprite(ManagedSprite.GetParameterWrapper(kitty, useThumbnail, SpriteManager.TransparentSprite));
        }
        if (nameText != null)
        {
            nameText.text = kitty.Name;
        }
    }
}
