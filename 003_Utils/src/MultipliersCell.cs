/*
 * Shows luck, coin and XP multipliers as icon-and-amount groups, either as "Nx" values or as
 * percentages. Each public configure call stores the values, restores the child order and shows
 * only groups whose value is above 1. It then writes the amounts and sets the horizontal spacing
 * from how many groups are visible. The layout group is looked up on each configure, so the cell
 * needs a HorizontalLayoutGroup on the same object.
 */
using UnityEngine;
using UnityEngine.UI;

public class MultipliersCell : MonoBehaviour
{
    private HorizontalLayoutGroup layoutGroup;

    [Header("Luck")]
    [SerializeField]
    private GameObject luckParent;
    [SerializeField]
    private Image luckImage;
    [SerializeField]
    private TMPro.TextMeshProUGUI luckAmount;

    [SerializeField]
    [Header("Coin")]
    private GameObject coinParent;
    [SerializeField]
    private Image coinImage;
    [SerializeField]
    private TMPro.TextMeshProUGUI coinAmount;

    [SerializeField]
    [Header("XP")]
    private GameObject xpParent;
    [SerializeField]
    private Image xpImage;
    [SerializeField]
    private TMPro.TextMeshProUGUI xpAmount;

    /// <summary>
    /// Format strings for the multiplier and percentage displays; the number is inserted already
    /// formatted.
    /// </summary>
    private const string amount = "{0}x";
    private const string percentageAmount = "{0}%";

    private float luck;
    private float coin;
    private float xp;

    /// <summary>
    /// Spacing used when all three groups are visible; twoActive is the default in other cases.
    /// </summary>
    [SerializeField]
    [Header("SpacingDefaults")]
    public int allActive = -40;
    [SerializeField]
    public int twoActive = -80;

    private void ConfigureItems(float luck, float coin, float xp)
    {
        this.luck = luck;
        this.coin = coin;
        this.xp = xp;

        layoutGroup = GetComponent<HorizontalLayoutGroup>();

        ResetPositions();

        // A value of exactly 1 or less hides its group; e.g. luck 1.0, coin 1.5 and xp 2 show only
        // coin and XP.
        ShowLuck((luck > 1.0f));
        ShowCoin((coin > 1.0f));
        ShowXP((xp > 1.0f));
    }

    private void LayoutItems(bool customSpacing, int customSpacingInt)
    {
        // Does nothing unless the layout group and all three parents exist.
        if (layoutGroup != null && luckParent != null && coinParent != null && xpParent != null)
        {
            // activeInHierarchy also depends on this cell's own object, so an inactive cell never
            // takes the all-three branch.
            if (luckParent.activeInHierarchy && coinParent.activeInHierarchy && xpParent.activeInHierarchy)
            {
                GetComponent<HorizontalLayoutGroup>().spacing = allActive;
            } else if(customSpacing && customSpacingInt != 0)
            {
                GetComponent<HorizontalLayoutGroup>().spacing = customSpacingInt;
            } else
            {
                GetComponent<HorizontalLayoutGroup>().spacing = twoActive;
            }
         }
    }

    #region Public Methods

    /// <summary>
    /// Configure the multipliers display with the specified values & displays values as percentage
    /// </summary>
    /// <param name="luck">The amount for luck</param>
    /// <param name="coin">The amount for coin</param>
    /// <param name="xp">The amount for xp</param>
    public void ConfigureMultipliersForExploration(float luck, float coin, float xp, bool customSpacing = false, int customSpacingInt = 0, bool displayAsInt = true)
    {
        // Visibility uses the raw values; scaling to percentages happens afterwards.
        ConfigureItems(luck, coin, xp);
        // E.g. a luck of 1.25 becomes 125 and is shown as "125%".
        luck *= 100;
        coin *= 100;
        xp *= 100;

        // "#" rounds to a whole number and prints zero as an empty string; "F1" keeps one decimal,
        // e.g. 1.5 stays "1.5".
        string displayFormat = displayAsInt ? "#" : "F1";

        DisplayAmount(luckAmount, string.Format(percentageAmount, luck.ToString(displayFormat)));
        DisplayAmount(coinAmount, string.Format(percentageAmount, coin.ToString(displayFormat)));
        DisplayAmount(xpAmount, string.Format(percentageAmount, xp.ToString(displayFormat)));
        LayoutItems(customSpacing, customSpacingInt);
    }

    /// <summary>
    /// Configure the multipliers display with the specified values & displays values as multiplicative value
    /// </summary>
    /// <param name="luck">The amount for luck</param>
    /// <param name="coin">The amount for coin</param>
    /// <param name="xp">The amount for xp</param>
    public void ConfigureMultipliers(float luck, float coin, float xp, bool customSpacing = false, int customSpacingInt = 0, bool displayAsInt = true)
    {
        ConfigureItems(luck, coin, xp);

        string displayFormat = displayAsInt ? "#" : "F1";

        // E.g. a coin value of 2 with "#" shows "2x".
        DisplayAmount(luckAmount, string.Format(amount, luck.ToString(displayFormat)));
        DisplayAmount(coinAmount, string.Format(amount, coin.ToString(displayFormat)));
        DisplayAmount(xpAmount, string.Format(amount, xp.ToString(displayFormat)));
        LayoutItems(customSpacing, customSpacingInt);
    }

    #endregion

    #region Private Methods

    private void ResetPositions()
    {
        // Each call moves the image and then its amount to the end. After all three calls,
        // children sharing a parent are ordered luck, coin, XP, with each image directly before
        // its amount.
        SetPairToLastSiblings(luckImage, luckAmount);
        SetPairToLastSiblings(coinImage, coinAmount);
        SetPairToLastSiblings(xpImage, xpAmount);
    }

    private void ShowLuck(bool show = true)
    {
        NullCheckedSetActive(luckParent, show);
    }

    private void ShowCoin(bool show = true)
    {
        NullCheckedSetActive(coinParent, show);
    }

    private void ShowXP(bool show = true)
    {
        NullCheckedSetActive(xpParent, show);
    }

    #endregion

    #region Private Utilities

    /// <summary>
    /// Missing text references are skipped rather than assigned.
    /// </summary>
    private void DisplayAmount(TMPro.TextMeshProUGUI amountDisplay, string value)
    {
        if (amountDisplay != null)
        {
            amountDisplay.text = value;
        }
    }

    private void SetPairToLastSiblings(Image image, TMPro.TextMeshProUGUI text)
    {
        if (image != null)
        {
            image.transform.SetAsLastSibling();
        }

        if (text != null)
        {
            text.transform.SetAsLastSibling();
        }
    }

    private void NullCheckedSetActive(Image target, bool active)
    {
        if (target != null)
        {
            target.gameObject.SetActive(active);
        }
    }

    private void NullCheckedSetActive(GameObject targetParent, bool active)
    {
        if (targetParent != null)
        {
            targetParent.gameObject.SetActive(active);
        }
    }

    #endregion
}
