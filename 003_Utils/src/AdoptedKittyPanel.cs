/*
 * Shows an adopted kitty's picture, its name followed by an exclamation mark, and slowly turning
 * light rays. Closing the panel by button or by back press adds the selected kitty to the cat
 * collection, runs the caller's callback once and hides the panel.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AdoptedKittyPanel : Panel
{
    [SerializeField] private ManagedImage catImage;
    [SerializeField] private TextMeshProUGUI catName;
    [SerializeField] private Image lightRays;

    public delegate void CloseDelegate();

    public CloseDelegate closeDelegate;
    protected override void OnShow()
    {
        base.OnShow();
    }

    protected override void OnHide()
    {
        // The picture is made transparent before the base hide runs, so the next showing does not
        // start with the previous kitty.
        catImage.SetSpriteAsTransparent();
        
        base.OnHide();
    }

    public void ShowWithKitty(KittyItem kitty, CloseDelegate closeDelegate = null)
    {
        this.closeDelegate = closeDelegate;
        
        // With a null kitty the callback is still stored, but the panel is not shown.
        if (kitty == null)
            return;

        catImage.SetSprite(ManagedSprite.GetParameterWrapper(kitty, false, null));
        catName.text = string.Format("{0}!", kitty.Attributes.Name);

        Show();
    }

    private void Update()
    {
        if (lightRays != null)
        {
            // Unscaled time keeps the rays turning at 50 degrees per second even while the game's
            // time scale is zero.
            lightRays.transform.Rotate(0, 0, -50 * Time.unscaledDeltaTime);
        }
    }

    public void OnClose()
    {
        PlayerKitties.Instance.AddToCatCollection(PlayerKitties.Instance.SelectedKitty);
        
        if (closeDelegate != null)
        {
            closeDelegate();
        }

        closeDelegate = null;

        Hide();
    }

    public override void OnBackPressed()
    {
        OnClose();
    }
}
