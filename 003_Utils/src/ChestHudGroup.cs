/*
 * A compact chest HUD widget. Each frame it spins a light-ray image, which is shown only while the
 * manager reports findable chest cells. It also writes the manager's formatted reset time and a
 * "located / total" count over FoundChests. OnSelect calls UpdateHud, which flips the active state
 * of the HUDPanel's ChestHud and ChestHudGroup so the two views swap. All data comes from the
 * KittyChestsManager and PanelManager singletons.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChestHudGroup : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI remainingTime = null;
    [SerializeField]
    private ChestCell cell = null;
    [SerializeField]
    private TextMeshProUGUI chestCount = null;
    [SerializeField]
    private Image lightRays = null;

    private string ResetChestsRemainingTime
    {
        get
        {
            return string.Format("{0}", Singleton<KittyChestsManager>.Instance.GatherDateTimeFormat());
        }
    }

    private string ChestCount
    {
        get
        {
            // For example, 2 chests in the Locate state out of 5 entries gives "2 / 5".
            return string.Format("{0} / {1}", GetUnlockedChestCount(), Singleton<KittyChestsManager>.Instance.FoundChests.Count);
        }
    }

    /// <summary>
    /// Counts the entries whose foundState is Locate. It returns 0 when FoundChests is empty.
    /// </summary>
    private int GetUnlockedChestCount()
    {
        var count = 0;
        foreach(var item in Singleton<KittyChestsManager>.Instance.FoundChests)
        {
            if(item.foundState == KittyChestsManager.ChestFoundStates.Locate)
            {
                count++;
            }
        }

        return count;
    }

    private void Configure()
    {
    }

    void Update()
    {
        if (lightRays != null)
        {
            lightRays.transform.Rotate(0, 0, -50 * Time.unscaledDeltaTime);
            lightRays.gameObject.SetActive(Singleton<KittyChestsManager>.Instance.CanFindChestCells());
        }

        if (remainingTime != null)
        {
            remainingTime.text = ResetChestsRemainingTime;
        }

        if(chestCount != null)
        {
            chestCount.text = ChestCount;
        }
    }

    public void OnSelect()
    {
        UpdateHud();
    }

    /// <summary>
    /// Returns early when the panel manager has no HUDPanel. Each part is flipped from its own
    /// activeInHierarchy, so a shown part and a hidden part swap. If the parent is inactive, both
    /// parts read as inactive and both get switched on.
    /// </summary>
    public void UpdateHud()
    {
        var hudPanel = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();
        if (hudPanel == null)
        {
            return;
        }

        if (hudPanel.ChestHud != null)
        {
            hudPanel.ChestHud.gameObject.SetActive(!hudPanel.ChestHud.gameObject.activeInHierarchy);
        }

        if(hudPanel.ChestHudGroup != null)
        {
            hudPanel.ChestHudGroup.gameObject.SetActive(!hudPanel.ChestHudGroup.gameObject.activeInHierarchy);
        }
    }
}
