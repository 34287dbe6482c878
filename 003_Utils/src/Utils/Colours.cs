/*
 * Colour helpers for UI. They parse hex strings into colours whose channels stay in the 0–255
 * range, rescale those to Unity's 0–1 range, map a fixed palette enum to hex values, and load
 * panel and rarity materials from Resources by building a path from a name.
 */
using System.Globalization;
using UnityEngine;

namespace Utils
{
    public static class Colours
    {
        public enum Colour
        {
            LightBlue,
            Red,
            Turquoise,
            Green,
            Purple,
            Brown,
            RoyalBlue,
            Pink,
            DarkPurple
        }

        /// <summary>
        /// Expects six or eight hex digits after every "0x" and "#" is removed; fewer than six
        /// makes Substring throw, non-hex digits make byte.Parse throw, and any length other than
        /// eight leaves alpha at 255.
        /// </summary>
        public static Color HexToColour(string hex)
        {
            hex = hex.Replace("0x", string.Empty);//in case the string is formatted 0xFFFFFF
            hex = hex.Replace("#", string.Empty);//in case the string is formatted #FFFFFF

            //HEX colour values range from 0 - 255 so we can infer them as true color values
            byte a = byte.MaxValue;  
            byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
            byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
            byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
            if (hex.Length == 8)
                a = byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber);
 
            // Bytes convert to floats unchanged, so "#FF8000" yields (255, 128, 0, 255) rather
            // than 0–1 values; pass the result through NormaliseColour before using it as a Unity
            // colour.
            return new Color(r, g, b, a);
        }

        public static Color NormaliseColour(Color color)
        {
            // Divides each channel by 255, e.g. 128 becomes about 0.502 and 255 becomes 1.
            return new Color(color.r / 255.0f, color.g / 255.0f, color.b / 255.0f, color.a / 255.0f);
        }

        /// <summary>
        /// Returns unnormalised values from HexToColour; any value outside the enum falls to the
        /// default case.
        /// </summary>
        public static Color GetColour(Colour colour)
        {
            switch (colour)
            {
                case Colour.LightBlue:
                    return HexToColour("#27c097");
                case Colour.Red:
                    return HexToColour("#f94d25");
                case Colour.Turquoise:
                    return HexToColour("#01966a");
                case Colour.Green:
                    return HexToColour("#6aab10");
                case Colour.Purple:
                    return HexToColour("#bb5fd4");
                case Colour.Brown:
                    return HexToColour("#bc7128");
                case Colour.RoyalBlue:
                    return HexToColour("#1b5bbc");
                case Colour.Pink:
                    return HexToColour("#e66699");
                case Colour.DarkPurple:
                    return HexToColour("#6250cd");
                default:
                    return HexToColour("#fa7000");
            }
        }

        public static Material LoadMaterial(ItemManager.FurnitureSubCategories? furnitureSubCategories = null)
        {
            // Material names are this prefix plus a colour name matching the Colour enum or
            // Orange; Resources.Load returns null if that asset is absent.
            string path = "Materials/PanelColours/Panel";
            // No subcategory, WallItems and unlisted values all resolve to the orange material.
            if (furnitureSubCategories == null)
                return Resources.Load<Material>(path + "Orange");
            switch (furnitureSubCategories)
            {
                case ItemManager.FurnitureSubCategories.CatItems:
                    return Resources.Load<Material>(path + "Red");
                case ItemManager.FurnitureSubCategories.Electrical:
                    return Resources.Load<Material>(path + "Turquoise");
                case ItemManager.FurnitureSubCategories.Greenery:
                    return Resources.Load<Material>(path + "Green");
                case ItemManager.FurnitureSubCategories.Miscellaneous:
                    return Resources.Load<Material>(path + "Purple");
                case ItemManager.FurnitureSubCategories.Outdoor:
                    return Resources.Load<Material>(path + "Brown");
                case ItemManager.FurnitureSubCategories.Seating:
                    return Resources.Load<Material>(path + "RoyalBlue");
                case ItemManager.FurnitureSubCategories.Shelving:
                    return Resources.Load<Material>(path + "Pink");
                case ItemManager.FurnitureSubCategories.Tables:
                    return Resources.Load<Material>(path + "DarkPurple");
                case ItemManager.FurnitureSubCategories.WallItems:
                    return Resources.Load<Material>(path + "Orange");
                case ItemManager.FurnitureSubCategories.Findable:
                    return Resources.Load<Material>(path + "LightBlue");
                default:
                    return Resources.Load<Material>(path + "Orange");
            }
        }

        public static Material LoadRarityMaterial(KittyController.Rarity rarity)
        {
            string path = "Materials/RarityColours/Rarity";
            // The enum name is appended as-is, so each rarity needs a material named Rarity plus
            // that name in this folder.
            return Resources.Load<Material>(path + rarity.ToString());
        }
    }
}
