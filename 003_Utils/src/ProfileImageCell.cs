/*
 * ProfileData names a profile picture source, either a cat identifier or Facebook.
 * ProfileImageCell resolves a cat's attributes in Configure, taking hero cats from KittyManager
 * and others from PlayerKitties. SetSprite then draws the cat thumbnail or the Facebook picture.
 * Selection passes the cell itself to the callback, which OnDestroy clears.
 */
using UnityEngine;
using UnityEngine.UI;

public struct ProfileData
{
    public enum ProfileDataType { Cat, Facebook }

    public string identifier;
    public ProfileDataType profileDataType;

    public ProfileData(
        string identifier,
        ProfileDataType profileDataType = ProfileDataType.Cat)
    {
        this.identifier = identifier;
        this.profileDataType = profileDataType;
    }
}

public class ProfileImageCell : MonoBehaviour
{

    [SerializeField]
    private Image selection;
    public Image Selection { get { return selection; } }

    [SerializeField]
    private Image frame;
    public Image Frame { get { return frame; } }

    [SerializeField]
    private ManagedImage catImage;

    public delegate void SelectionDelegate(ProfileImageCell cell);
    public SelectionDelegate selectionDelegate;

    private const string FACEBOOK_IDENTIFIER = "FB";

    public CustomKittyAttributes Kitty { get; private set; }
    public int Position { get; private set; }
    public ProfileData ProfileData { get; private set; }

    public void Configure(int position, ProfileData profileData, SelectionDelegate selectionDelegate = null)
    {
        this.selectionDelegate = selectionDelegate;
        this.ProfileData = profileData;
        Position = position;
        // A Facebook entry does not set Kitty, so a reused cell keeps the previous cat's
        // attributes.
        if (profileData.profileDataType != global::ProfileData.ProfileDataType.Facebook)
        {
            if (PlayerKitties.Instance.IsHeroCat(profileData.identifier))
            {
                Kitty = KittyManager.Instance.GetKittyItem(profileData.identifier).Attributes;
            }
            else
            {
                Kitty = PlayerKitties.Instance.GetCat(profileData.identifier);
            }
        }

        SetSprite(profileData);
    }

    /// <summary>
    /// The non-Facebook branch draws the Kitty property, not the cat named in the profile argument,
    /// so it depends on Configure having resolved Kitty first.
    /// </summary>
    public void SetSprite(ProfileData profile, bool preserveAspect = true)
    {
        if (profile.profileDataType == global::ProfileData.ProfileDataType.Facebook)
        {
            // With no FacebookManager instance, null is passed and the transparent sprite is the
            // fallback.
            catImage.SetSprite(FacebookManager.Instance != null ? FacebookManager.Instance.ProfilePicture : null, ManagedSprite.LoadOrigins.Texture, SpriteManager.TransparentSprite);
        }
        else
        {
            catImage.SetSprite(ManagedSprite.GetParameterWrapper(Kitty, true, SpriteManager.TransparentSprite));
        }
        catImage.preserveAspect = preserveAspect;
    }

    public void UpdateFrameWithColour(Material material)
    {
        frame.material = material;
    }

    public void OnSelect()
    {
        if (selectionDelegate != null)
        {
            selectionDelegate.Invoke(this);
        }
    }

    private void OnDestroy()
    {
        selectionDelegate = null;
    }

}
