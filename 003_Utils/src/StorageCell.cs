/*
 * An inventory grid cell that shows an item image and a count. On selection it opens its
 * DescriptionPanel with the stored title and info, then hides it one real-time second later. The
 * sprite and wrapper Configure overloads do the display work. The TreatItem and MaterialItem
 * overloads look up the owned count from PlayerTreats or HardwareManager and forward to the
 * wrapper overload. The hide coroutine handle is tracked so OnDisable can stop it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class StorageCell : MonoBehaviour
{
    public delegate void SelectionDelegate(MaterialItem item, Transform transform);

    [SerializeField]
    private ManagedImage item = null;
    [SerializeField]
    private TextMeshProUGUI amount = null;
    [SerializeField]
    private DescriptionPanel description = null;

    public SelectionDelegate selectionDelegate;

    private MaterialItem hardwareItem;
    private TreatItem treatItem;

    private const string amountFormat = "{0}";

    private string title;
    private string info;

    private Coroutine coroutine;

    /// <summary>
    /// The image is replaced only when the wrapper carries a sprite, so a null sprite leaves the
    /// previous image. The count and texts are always updated.
    /// </summary>
    public void Configure(ManagedSprite.ParameterWrapper managedSpriteWrapper, int count, string title, string info, SelectionDelegate selectionDelegate = null)
    {
        this.selectionDelegate = selectionDelegate;
        this.title = title;
        this.info = info;

        if (managedSpriteWrapper.sprite != null)
        {
            item.SetSprite(managedSpriteWrapper);
            item.preserveAspect = true;
        }

        amount.text = string.Format(amountFormat, count);
    }

    public void Configure(Sprite sprite, int count, string title, string info, SelectionDelegate selectionDelegate = null)
    {
        this.selectionDelegate = selectionDelegate;
        this.title = title;
        this.info = info;

        if (sprite != null)
        {
            // A sprite passed in directly is set with the Preloaded origin.
            item.SetSprite(sprite, ManagedSprite.LoadOrigins.Preloaded, null);
            item.preserveAspect = true;
        }

        amount.text = string.Format(amountFormat, count);
    }

    public void Configure(TreatItem treatItem, SelectionDelegate selectionDelegate = null)
    {
        this.treatItem = treatItem;
        // The amount is read straight from GetTreat's result, so the player must have a stored
        // entry for this treat.
        Configure(ManagedSprite.GetParameterWrapper(treatItem), PlayerTreats.Instance.GetTreat(treatItem.TreatId).amount, treatItem.TreatDisplayName,
            treatItem.TreatDescription, selectionDelegate);
    }

    public void Configure(MaterialItem hardwareItem, SelectionDelegate selectionDelegate = null)
    {
        this.hardwareItem = hardwareItem;
        Configure(ManagedSprite.GetParameterWrapper(hardwareItem), HardwareManager.Instance.GetHardwareCount(hardwareItem), hardwareItem.Name, 
            hardwareItem.MaterialDescription, selectionDelegate);
    }

    /// <summary>
    /// Treat cells are not refreshed here. Only a cell configured with a material item re-reads its
    /// count from HardwareManager.
    /// </summary>
    public void Refresh()
    {
        if (hardwareItem != null)
        {
            Configure(hardwareItem, selectionDelegate);
        }
    }

    /// <summary>
    /// The DescriptionPanel's own OnShow also schedules a hide, so this timer adds a second hide
    /// request after about the same second.
    /// </summary>
    public void OnSelection()
    {
        description.Configure(title, info);
        coroutine = StartCoroutine(HideAfterDelay(1f));
    }

    private IEnumerator HideAfterDelay(float time)
    {
        yield return new WaitForSecondsRealtime(time);
        description.Hide();
        coroutine = null;
    }

    /// <summary>
    /// Stops the pending hide and hides the panel at once, so a description does not stay up after
    /// this cell is disabled.
    /// </summary>
    private void OnDisable()
    {
        if(coroutine != null)
        {
            StopCoroutine(coroutine);
        }

        coroutine = null;

        description.Hide();
    }
}
