using TorvaRa;
using Parse;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using static CustomKittyAttributes;
#pragma warning disable CS1717

public class KittyAdventuresCell : MonoBehaviour
{
    /// <summary>
    /// Used for dummies as other things do not load over the network without a profile picture.
    /// </summary>
    private CustomKittyAttributes DefaultKitty
    {
        get { return PlayerKitties.Instance.Jude; }
    }

    [SerializeField]
    private Sprite normalBackground;

    [SerializeField]
    private Sprite highlightedBackground;

    [SerializeField]
    private Image positionBadge;

    [SerializeField]
    private TMPro.TextMeshProUGUI position;

    [SerializeField]
    private Image profileImage;

    [SerializeField]
    private Image profileFrame;

    [SerializeField]
    private TMPro.TextMeshProUGUI playerName;

    [SerializeField]
    private Image collectionIcon;

    [SerializeField]
    private TMPro.TextMeshProUGUI collectionCount;

    [SerializeField]
    private ManagedImage presentImage;

    private bool spriteLoadedFromResources = false;

    /// <summary>
    /// The leaderboard panel that holds the medals and collectable sprites.
    /// </summary>
    private KittyAdventuresLeaderboardPanel KittyAdventuresLeaderboardPanel
    {
        get { return Singleton<PanelManager>.Instance.GetPanel<KittyAdventuresLeaderboardPanel>(); }
    }

    /// <summary>
    /// Configuring the position, name and score for the player.
    /// Doing it this way because at the moment it is not determined that we will need anything else.
    /// </summary>
    public void Configure(int pos, string name, long score)
    {
        // This should be the event's Crown badge
        positionBadge.sprite = KittyAdventuresLeaderboardPanel.MedalForPosition(pos - 1);
        positionBadge.gameObject.SetActive(positionBadge.sprite != null);

        UpdatePlayerDetails(pos, name, score);

        int itemIndex = KittyAdventuresLeaderboardPanel.GetChallengeItemIndex();
        // The score doubles as the collected item count.
        collectionIcon.sprite = KittyAdventuresLeaderboardPanel.Collectables[itemIndex];
        collectionCount.text = score.ToString();
    }

    /// <summary>
    /// Updates the player details for the CellView score.
    /// When PlayerManager.Instance.ProfilePicture is updated, cells are updated.
    /// </summary>
    private void UpdatePlayerDetails(int pos, string name, long score)
    {
        // Without the adventures manager the row keeps its previous name, picture and background.
        if (KittyAdventuresManager.Instance == null)
        {
            return;
        }

        // Only the row whose position equals the player's current rank is highlighted and shows
        // the player's own picture.
        bool isPlayer = pos == KittyAdventuresManager.Instance.GetCurrentLeaderboardRank(false);
        GetComponent<Image>().sprite = isPlayer ? highlightedBackground : normalBackground;

        ProfilePicture profilePicture = PlayerManager.Instance.ProfilePicture;

        SetProfileImage(profilePicture, isPlayer);

        profileFrame.material = GetProfileFrameMaterial(profilePicture, isPlayer);

        position.text = $"{pos}";
        playerName.text = name;

        SetPresentImage(pos, SpriteManager.TransparentSprite);
}


    private bool SetPresentImage(int pos, Sprite fallbackSprite = null)
    {
        return presentImage.SetSprite(ManagedSprite.GetParameterWrapper(KittyAdventuresManager.GetGiftBoxForRank(pos), fallbackSprite));
    }

    /// <summary>
    /// Set the actual profile image based on what is returned from GetProfileImage.
    /// </summary>
    private void SetProfileImage(ProfilePicture profilePicture, bool isPlayer)
    {
        profileImage.sprite = GetProfileImage(profilePicture, isPlayer);
    }

    /// <summary>
    /// We should be fine getting these from Resources. If we do get null, possibly this is a Facebook account. 
    /// </summary>
    private Sprite GetProfileImage(ProfilePicture profilePicture, bool isPlayer)
    {
        // Other players' rows always get the default cat, since only the local player's picture is
        // known here.
        if (profilePicture == null || !isPlayer)
        {
            return GetCatSprite(DefaultKitty);
        }
        if (isPlayer && profilePicture.IsFacebookPicture() && FacebookManager.HasProfilePictureTexture)
        {
            // The flag is set so cleanup releases this sprite instead of destroying its texture.
            spriteLoadedFromResources = true;
            return FacebookManager.Instance.ProfilePicture;
        }
        else
        {
            CustomKittyAttributes kitty = profilePicture.GetKitty();
            if (kitty == null)
            {
                kitty = DefaultKitty;
            }

            return GetCatSprite(kitty);
        }
    }

    private Material GetProfileFrameMaterial(ProfilePicture profilePicture, bool isPlayer)
    {
        Material material = null;
        // Other players' rows, and a picture with no material, use the light gray frame.
        if (isPlayer && profilePicture != null)
        {
            material = profilePicture.LoadPanelMaterial();
        }
        if(material == null)
        {
            material = Resources.Load<Material>("Materials/ProfilePicture/ProfilePictureLightGray");
        }
        return material;
    }

    /// <summary>
    /// Returns the present sprite for the tier of the reward.
    /// </summary>
    private Sprite GetPresentSprite(RewardTierRange reward)
    {
        switch (reward.tier)
        {
            case KittyAdventuresManager.RewardGoal.TierOne:
                return Resources.Load<Sprite>("KittyAdventures/Present_KA_L");
            case KittyAdventuresManager.RewardGoal.TierTwo:
                return Resources.Load<Sprite>("KittyAdventures/Present_KA_M");
            case KittyAdventuresManager.RewardGoal.TierThree:
                return Resources.Load<Sprite>("KittyAdventures/Present_KA_S");
            case KittyAdventuresManager.RewardGoal.Participation:
                return Resources.Load<Sprite>("KittyAdventures/Present_KA_P");
        }

        return null;
    }

    private Sprite GetCatSprite(CustomKittyAttributes kitty)
    {
        if (kitty == null)
            return SpriteManager.TransparentSprite;

        // This flag picks both the loading path and how cleanup frees the sprite, so it must match
        // the sprite last set.
        spriteLoadedFromResources = kitty.rarity != KittyController.Rarity.Common && !KittyManager.Instance.IsAdventuresKitty(kitty.catId); 
        Sprite sprite;
        if (spriteLoadedFromResources)
        {
            sprite = SpriteManager.GetResourceSprite(string.Format("Kitties/{0}", kitty.catId));
        }
        else
        {
            sprite = kitty.GetCatSprite(true);
            if (sprite == null)
            {
                sprite = SpriteManager.TransparentSprite;
            }
        }

        return sprite;
    }

    /// <summary>
    /// Cleaning up the loaded sprite.
    /// </summary>
    private void SpriteCleanUp()
    {
        // Resource sprites are released through the sprite manager; other unpacked sprites have
        // their texture destroyed, as those textures are owned by this cell.
        if (spriteLoadedFromResources)
        {
            SpriteManager.ReleaseResourceSprite(profileImage.sprite);
        }
        else 
        {
            if (profileImage.sprite != null && profileImage.sprite.texture != null &&
            !profileImage.sprite.packed)
            {
                Destroy(profileImage.sprite.texture);
            }
            profileImage.sprite = SpriteManager.TransparentSprite;
        }
    }

    private void OnDestroy()
    {
        SpriteCleanUp();
    }
}
