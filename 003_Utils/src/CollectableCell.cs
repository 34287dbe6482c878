/*
 * Shows a collectable's image once unlocked, or a placeholder label otherwise, and passes the
 * collectable to a selection callback when tapped.
 */
using UnityEngine;

public class CollectableCell : MonoBehaviour
{
    [SerializeField]
    private ManagedImage collectableImage;
    [SerializeField]
    private TMPro.TextMeshProUGUI found;
    [SerializeField]
    private TMPro.TextMeshProUGUI newLabel;
    [SerializeField]
    private KittyButton button;

    private CollectableItem collectable;
    public SelectionDelegate selectionDelegate;

    #region Public Methods

    public void Configure(CollectableItem collectable, SelectionDelegate selectionDelegate = null)
    {
        this.collectable = collectable;
        this.selectionDelegate = selectionDelegate;
        collectableImage.preserveAspect = true;
        // A null collectable is shown the same way as a locked one: image hidden, label shown.
        if (collectable == null)
        {
            collectableImage.gameObject.SetActive(false);
            found.gameObject.SetActive(true);
            return;
        }
        if (collectable.Unlocked)
        {
            collectableImage.SetSprite(ManagedSprite.GetParameterWrapper(collectable, true, SpriteManager.TransparentSprite));
            collectableImage.gameObject.SetActive(true);
            found.gameObject.SetActive(false);
        }
        else
        {
            collectableImage.gameObject.SetActive(false);
            found.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Fires for locked and null collectables as well, passing whatever Configure stored, which may
    /// be null.
    /// </summary>
    public void OnSelection()
    {
        if (selectionDelegate != null)
        {
            selectionDelegate(collectable);
        }
    }

    public void PulseButton(bool pulse)
    {
        // Turns the button's pulse effect on or off.
        button.Pulsing = pulse;
    }
    #endregion

    #region Delegates

    public delegate void SelectionDelegate(CollectableItem keepsake);

    #endregion
}
