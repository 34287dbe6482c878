/*
 * Shows one collectable slot. A null item hides the image, a locked item shows the unfound
 * placeholder, and an unlocked item shows its sprite. Selection reports the item only when it is
 * present and unlocked, and PulseButton toggles the button's pulse.
 */
using UnityEngine;

public class ScrapbookCell : MonoBehaviour
{

    public delegate void SelectionDelegate(CollectableItem reward);
    public SelectionDelegate selectionDelegate;
    [SerializeField]
    private ManagedImage scrapbookImage;
    [SerializeField]
    private GameObject unfound;

    [SerializeField]
    private KittyButton button;

    public CollectableItem Reward { get; private set; }

    public void Configure(CollectableItem reward, SelectionDelegate selectionDelegate = null)
    {
        this.Reward = reward;
        this.selectionDelegate = selectionDelegate;

        // A null item hides the image but leaves the unfound placeholder as it was.
        if (reward == null)
        {
            scrapbookImage.gameObject.SetActive(false);
            return;
        }

        if (reward.Unlocked)
        {
            unfound.SetActive(false);
            scrapbookImage.gameObject.SetActive(true);
            scrapbookImage.SetSprite(ManagedSprite.GetParameterWrapper(reward, true, SpriteManager.TransparentSprite));
            scrapbookImage.preserveAspect = true;
        }
        else
        {
            unfound.SetActive(true);
            scrapbookImage.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Empty slots and locked items ignore selection.
    /// </summary>
    public void OnSelection()
    {
        if (this.Reward != null)
        {
            if (this.Reward.Unlocked)
            {
                if (selectionDelegate != null)
                {
                    selectionDelegate.Invoke(this.Reward);
                }
            }
        }
    }

    public void PulseButton(bool pulse)
    {
        button.Pulsing = pulse;
    }
}
