/*
 * Asset holding a palette of main colours, one outline colour and a set of eye colours for a
 * kitty.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Palette Item.asset", menuName = "KittyKeeper/KittyComponents/ColorPalette")]
public class KittyComponentColorPalette : KittyComponent
{
    [SerializeField]
    private Color[] colors;
    [SerializeField]
    private Color outlineColor;
    [SerializeField]
    private Color[] eyeColors;

    public Color[] Colors
    {
        get
        {
            return colors;
        }
    }

    public Color OutlineColor
    {
        get
        {
            return outlineColor;
        }
    }

    public Color[] EyeColors
    {
        get
        {
            return eyeColors;
        }
    }

    /// <summary>
    /// Linear scan over the main colours using Color's == operator, which treats approximately
    /// equal colours as equal; an empty array gives false.
    /// </summary>
    public bool ContainsMainColour(Color colour)
    {
        for (int i = 0; i < colors.Length; i++)
        {
            if (colors[i] == colour)
            {
                return true;
            }
        }
        return false;
    }

}
