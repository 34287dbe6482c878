/*
 * Serializable price made of a currency type and an amount. It renders as a TextMeshPro sprite tag
 * named after the currency plus the amount, or as the translated free label when the amount is
 * zero or less.
 */
using UnityEngine;

[System.Serializable]
public class ShopItemCost
{
    public enum CostTypes
    {
        Coin,
        Gem,
        Candy,
        Ribbon
    }

    [SerializeField] private CostTypes costType;
    [SerializeField] private int costAmount;

    public CostTypes CostType { get { return costType; } }
    public int CostAmount { get { return costAmount; } }
    
    public const string CostFormat = "<sprite name=\"{0}\"> {1}";
    public string CostString
    {
        get
        {
            if (costAmount > 0)
                return string.Format(CostFormat, costType.ToString(), costAmount.ToString("n0"));
            return Translation.Get("Panels/Common/Status/Free");
        }
    }
    
    public const string CostSizeFormat = "<size=+{0}><sprite name=\"{1}\"></size> {2}";
    
    public string CostStringWithIconSize(int iconSize)
    {
        if (costAmount > 0)
            return string.Format(CostSizeFormat, iconSize, costType.ToString(), costAmount.ToString("n0"));
        return Translation.Get("Panels/Common/Status/Free");
    }
}
