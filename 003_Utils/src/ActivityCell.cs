/*
 * Fills one activity list row with a cat image, a text line and a timestamp, and hands the row's
 * cat back through a one-shot selection callback when tapped. Configure must run before
 * OnCatSelect so the cat and callback are in place.
 */
using System;
using UnityEngine;

public class ActivityCell : MonoBehaviour
{
    [SerializeField]
    private ManagedImage catImage;
    [SerializeField]
    private TMPro.TextMeshProUGUI description;
    [SerializeField]
    private TMPro.TextMeshProUGUI date;

    private CustomKittyAttributes kitty;
    public SelectionDelegate selectionDelegate;

    #region Public Methods

    public void Configure(CustomKittyAttributes kitty, string info, DateTime time, SelectionDelegate selectionDelegate = null)
    {
        this.kitty = kitty;
        this.selectionDelegate = selectionDelegate;
        if (kitty != null)
        {
            // Set only when a cat is given; with a null cat the image keeps whatever sprite it
            // already showed.
            catImage.SetSprite(ManagedSprite.GetParameterWrapper(kitty, true, SpriteManager.TransparentSprite));
        }
        description.text = info;
        // DateTime.ToString() without a format uses the current culture's general date and time
        // pattern.
        date.text = time.ToString();
    }

    public void OnCatSelect()
    {
        if (selectionDelegate != null)
        {
            selectionDelegate(kitty);
        }
        // Cleared after firing, so repeated taps do nothing until Configure supplies a new
        // callback.
        selectionDelegate = null;
    }

    #endregion

    #region Delegates

    /// <summary>
    /// A delegate used when a cat is selected
    /// </summary>
    /// <param name="kitty">The selected cat</param>
    public delegate void SelectionDelegate(CustomKittyAttributes kitty);

    #endregion
}
