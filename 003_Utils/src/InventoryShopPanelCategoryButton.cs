/*
 * Category tab button that swaps between its selected and deselected visuals. Whenever it is
 * enabled, it shows its lock overlay until the hats story moment is completed, labelled with a
 * lock sprite, the translated level term and minimumLevelRequired.
 */
using TMPro;
using UnityEngine;

public class InventoryShopPanelCategoryButton : KittyButton
{
    [SerializeField] private GameObject selectedGO;
    [SerializeField] private GameObject deselectedGO;
    [SerializeField] private Transform lockedOverlay;
    [SerializeField] private TextMeshProUGUI lockedText;
    [SerializeField] private int minimumLevelRequired;

    public int MinimumLevelRequired => minimumLevelRequired;
    private bool IsHatCategoryAvailable() {
        return StoryMomentManager.Instance.HasCompletedHatsFtu;
    }

    private string LockedLevel => $"<sprite name=\"Lock\">\n{Translation.Get("Panels/Common/Term/Level")} {minimumLevelRequired}";

    protected override void OnEnable() {
        base.OnEnable();
        if (lockedOverlay != null) {
            // The flag is checked on each enable, so the overlay only changes when the button is
            // next re-enabled.
            lockedOverlay.gameObject.SetActive(!IsHatCategoryAvailable());
        }
        if (lockedText != null) {
            lockedText.text = LockedLevel;
        }
    }

    public void Select(bool selected) {
        selectedGO.SetActive(selected);
        deselectedGO.SetActive(!selected);
    }
}
