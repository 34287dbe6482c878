/*
 * Shows the player's ribbon count with group separators ("n0", e.g. 12345 as 12,345 in an English
 * culture), refreshed on enable and every frame. A button method opens the store at category 3.
 */
using UnityEngine;
using TMPro;

public class RibbonBar : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI ribbonAmount;

    private void OnEnable()
    {
        //Track Ribbons
        ConfigureRibbonBar();
    }

    private void ConfigureRibbonBar()
    {
        if (ribbonAmount != null)
        {
            ribbonAmount.text = KittyAdventuresManager.Instance.RibbonAmount.Value.ToString("n0");
        }
    }

    public void ShowRibbonStorePanel()
    {
        var storePanel = PanelManager.Instance.GetPanel<StorePanel>();
        storePanel.ShowWithCategory(3);
    }

    private void Update()
    {
        if (ribbonAmount != null)
        {
            ribbonAmount.text = KittyAdventuresManager.Instance.RibbonAmount.Value.ToString("n0");
        }
    }
}
