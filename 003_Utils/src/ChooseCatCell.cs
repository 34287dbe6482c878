/*
 * One adoptable cat in a choose-a-cat list: shows its name, personality, image and a per-cat
 * background material, and reports its own list index through the adopt callback. Either Configure
 * overload must run before OnAdopt, and both fill the same fields.
 */
using UnityEngine;

public class ChooseCatCell : MonoBehaviour
{
    [SerializeField]
    private TMPro.TextMeshProUGUI catName;
    [SerializeField]
    private TMPro.TextMeshProUGUI catPersonality;
    [SerializeField]
    private ManagedImage catImage;
    [SerializeField]
    private UnityEngine.UI.Image backgroundImage;
    [SerializeField]
    private KittyButton adoptButton;

    private CustomKittyAttributes kitty;
    /// <summary>
    /// Position in the parent list, returned to the adopt callback so the caller knows which cat
    /// was picked.
    /// </summary>
    private int index;
    public AdoptDelegate adoptDelegate;

    #region Properties

    public KittyButton AdoptButton
    {
        get
        {
            return adoptButton;
        }
    }
    #endregion

    #region Public Methods

    public void Configure(int index, CustomKittyAttributes kitty, AdoptDelegate adoptDelegate = null)
    {
        this.kitty = kitty;
        this.index = index;
        this.adoptDelegate = adoptDelegate;
        UpdateDetails();
    }

    public void Configure(int index, KittyItem kittyItem, AdoptDelegate adoptDelegate = null)
    {
        // Takes the attributes from the item, so UpdateDetails works the same as for the other
        // overload.
        kitty = kittyItem.Attributes;
        this.index = index;
        this.adoptDelegate = adoptDelegate;
        UpdateDetails();
    }
    #endregion

    #region Private Methods

    private void UpdateDetails()
    {
        catName.text = kitty.Name;
        catPersonality.text = kitty.Personalities;
        catImage.SetSprite(ManagedSprite.GetParameterWrapper(kitty, false, SpriteManager.TransparentSprite));
        // The material path is built from the cat's name, e.g. "Tom" loads
        // "Materials/ChooseCat/ChooseCatTom". Resources.Load returns null when no such material
        // exists.
        backgroundImage.material = Resources.Load<Material>(string.Format("Materials/ChooseCat/ChooseCat{0}", kitty.GeneratedOrUserDefinedName));
    }

    /// <summary>
    /// Handle when the adopt button is pressed
    /// </summary>
    public void OnAdopt()
    {
        if (adoptDelegate != null)
        {
            adoptDelegate(index);
        }
    }

    public void OnDestroy()
    {
        // Drops the callback so it is no longer referenced once the cell is destroyed.
        adoptDelegate = null;
    }
    #endregion

    #region Delegates

    public delegate void AdoptDelegate(int index);

    #endregion
}
