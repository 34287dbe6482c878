/*
 * Displays one chest slot with closed and opened chest images and a lock overlay chosen from the
 * chest's found state. Taps open the mystery island on the map or unlock the chest. The serialized
 * index identifies the slot to the chest manager.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChestCell : MonoBehaviour
{
    /// <summary>
    /// Passed to UnlockChest, so it must match this slot's position in the chest manager.
    /// </summary>
    [SerializeField]
    private int index;
    [SerializeField]
    private Image background;
    [SerializeField]
    private ManagedImage chestType;
    [SerializeField]
    private ManagedImage openedChestType;
    [SerializeField]
    private Image foundState;
    [SerializeField]
    private Image lockedState;

    private KittyChestsManager.KittyChestItem chestItem;

    #region Properties

    public int Index
    {
        get
        {
            return index;
        }
    }

    #endregion

    #region Public Methods

    public void Configure(KittyChestsManager.KittyChestItem chestItem)
    {
        this.chestItem = chestItem;

        // Both sprites are set up front; UpdateUI only toggles which one is visible.
        chestType.SetSprite(ManagedSprite.GetParameterWrapper(chestItem, false, null));
        openedChestType.SetSprite(ManagedSprite.GetParameterWrapper(chestItem, true, null));
        UpdateUI();
    }

    #endregion

    #region Private Methods

    private void UpdateUI()
    {
        // The found indicator is always hidden here.
        foundState.gameObject.SetActive(false);
        // Exactly one chest image is visible: the opened one only in the Found state, the closed
        // one in every other state.
        chestType.gameObject.SetActive(chestItem.foundState != KittyChestsManager.ChestFoundStates.Found);
        openedChestType.gameObject.SetActive(chestItem.foundState == KittyChestsManager.ChestFoundStates.Found);
        // The lock overlay is optional in the prefab and is skipped when not assigned.
        if (lockedState != null)
        {
            lockedState.gameObject.SetActive(chestItem.foundState == KittyChestsManager.ChestFoundStates.Locked);
        }
    }

    public void OnSelect()
    {
        // Only Locate and Locked react; other states ignore taps. The view is not refreshed here
        // after unlocking.
        switch (chestItem.foundState)
        {
            case KittyChestsManager.ChestFoundStates.Locate:
                var mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
                if (mapPanel != null)
                {
                    mapPanel.ShowMysteryIsland();
                }
                break;
            case KittyChestsManager.ChestFoundStates.Locked:
                Singleton<KittyChestsManager>.Instance.UnlockChest(index);
                break;
        }
    }

    #endregion
}
