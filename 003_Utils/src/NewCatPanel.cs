/*
 * Presents a newly acquired kitty. A dedicated camera renders the configured new-cat room into a
 * temporary render texture, which is shown in a RawImage. The player steps through reveal, which
 * hides the silhouette, then adopt, which shows the destination buttons. Sending the kitty to a
 * room or to the collection hides the panel. Hiding releases the texture, clears the room and
 * resets the buttons to the reveal step.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class NewCatPanel : Panel
{
    [SerializeField]
    private Camera newCatCamera;

    [SerializeField]
    private Transform buttonContainer;

    [SerializeField]
    private RawImage roomImage;

    [SerializeField]
    private TextMeshProUGUI catName;

    [SerializeField]
    private Transform silhouetteContainer;

    [SerializeField]
    private KittyButton revealButton;

    [SerializeField]
    private KittyButton adoptButton;

    [SerializeField]
    private Image lightRays;

    private RenderTexture renderTexture;

    private NewCatRoom newCatRoom;
    /// <summary>
    /// The room is fetched lazily from HouseController on first use and then cached.
    /// </summary>
    public NewCatRoom NewCatRoom
    {
        get
        {
            if (newCatRoom == null)
                newCatRoom = HouseController.Instance.NewCatRoom;

            return newCatRoom;
        }
    }

    private CustomKittyAttributes kitty;

    public void ShowWithKitty(CustomKittyAttributes kitty)
    {
        this.kitty = kitty;
        Show();
    }

    /// <summary>
    /// Only the item's attributes are kept, and both overloads then show the panel the same way.
    /// </summary>
    public void ShowWithKitty(KittyItem kitty)
    {
        this.kitty = kitty.Attributes;
        Show();
    }

    #region Panel implementation

    protected override void OnShow()
    {
        base.OnShow();

        // With no kitty set, the panel hides itself at once rather than showing an empty room.
        if (kitty == null)
        {
            Hide();
            return;
        }

        if (silhouetteContainer)
            silhouetteContainer.gameObject.SetActive(true);

        NewCatRoom.ConfigureRoom(kitty);

        if (catName)
            catName.text = kitty.GeneratedOrUserDefinedName;

        ShowCatView();

        if (newCatCamera)
            newCatCamera.gameObject.SetActive(true);
    }

    protected override void OnHide()
    {
        if (newCatCamera)
            newCatCamera.gameObject.SetActive(false);

        NewCatRoom.ClearRoom();

        HideCatView();

        // Turning reveal back on and the adopt and destination buttons off means the next showing
        // starts again from the reveal step.
        if (buttonContainer)
            buttonContainer.gameObject.SetActive(false);

        if (revealButton)
            revealButton.gameObject.SetActive(true);

        if (adoptButton)
            adoptButton.gameObject.SetActive(false);

        base.OnHide();
    }

    public override void OnBackPressed()
    {
        //Do nothing. Don't hide this even on back button.
    }

    #endregion

    void Update()
    {
        // This uses unscaled time, so the rays keep turning at 50 degrees a second even while
        // timeScale is zero.
        if (lightRays != null && lightRays.gameObject.activeInHierarchy)
        {
            //Move light rays
            lightRays.transform.Rotate(0, 0, -50 * Time.unscaledDeltaTime);
        }
    }

    #region Cat Camera

    void ShowCatView(int width = 1200, int height = 800)
    {
        // A 1200 by 800 temporary texture with a 32-bit depth buffer is taken from Unity's pool.
        // HideCatView must release it to return it to the pool.
        renderTexture = RenderTexture.GetTemporary(width, height, 32, RenderTextureFormat.ARGB32);
        RenderTexture.active = renderTexture;

        newCatCamera.targetTexture = renderTexture;
        roomImage.texture = renderTexture;
    }

    void HideCatView()
    {
        // The release is skipped when no texture was ever taken.
        if (renderTexture == null)
            return;

        roomImage.texture = null;
        RenderTexture.ReleaseTemporary(renderTexture);
        RenderTexture.active = null;
        newCatCamera.targetTexture = null;
    }

    #endregion

    #region GUI callbacks

    public void OnReveal()
    {
        if (revealButton)
            revealButton.gameObject.SetActive(false);

        if (adoptButton)
            adoptButton.gameObject.SetActive(true);

        if (silhouetteContainer)
            silhouetteContainer.gameObject.SetActive(false);
    }

    public void OnAdopt()
    {
        if (buttonContainer)
            buttonContainer.gameObject.SetActive(true);
    }

    public void OnAddToHouse()
    {
        if (kitty != null)
        {
            HouseController.Instance.RoomSelection(kitty);
        }
        // Both destination actions hide the panel even when no kitty is set.
        Hide();
    }

    public void OnAddToCollection()
    {
        if (kitty != null)
        {
            PlayerKitties.Instance.AddToCatCollection(kitty);
        }
        Hide();
    }

    #endregion
}
