/*
 * Moves its own RectTransform vertically inside container, either up by half the height difference
 * measured in Awake or back to zero vertical offsets.
 */
using UnityEngine;
using UnityEngine.UI;

public class InventoryShopPanelContainerPosition : MonoBehaviour
{
    [SerializeField] private RectTransform container;
    private RectTransform rectTransform;

    private float heightOffset;

    #region Monobehaviour Methods

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        // Measured only once, so later size changes to either rect are not reflected in the
        // offsets.
        heightOffset = container.rect.height - rectTransform.rect.height;
    }

    #endregion
    #region Public Methods

    public void AnchorToCenter() {
        // As in the configurator, half the offset centres the panel in its container.
        rectTransform.offsetMin = new Vector2(rectTransform.offsetMin.x, heightOffset / 2);
        rectTransform.offsetMax = new Vector2(rectTransform.offsetMax.x, heightOffset / 2);
    }

    public void AnchorToBottom() {
        rectTransform.offsetMin = new Vector2(rectTransform.offsetMin.x, 0);
        rectTransform.offsetMax = new Vector2(rectTransform.offsetMax.x, 0);
    }

    #endregion
}
