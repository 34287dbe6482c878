/*
 * Tracks one sprite shown by an owner and releases it according to where it came from. Unpacked
 * Resources sprites go back through SpriteManager, unpacked runtime-texture sprites have their
 * texture destroyed, and preloaded ones are left alone. Callers pass a sprite to SetSprite
 * directly, by resource path, by created texture, or through a ParameterWrapper built by the
 * static GetParameterWrapper overloads for game items. SetSprite clears the previous sprite,
 * substitutes a transparent or caller-given fallback when the new one is null, and reports to the
 * owner through the OnSpriteSet delegate. Owners register their delegates before setting sprites
 * and call CleanUp when finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SydeRio;
using Newtonsoft.Json;
using UnityEngine.Serialization;
using UnityEngine.UI;
using static LuckySpinManager;
using static KittyManager;
using static KittyChestsManager;
using Object = UnityEngine.Object;

[Serializable]
public class ManagedSprite
{
    /// <summary>
    /// Called by ClearSprite before the old sprite is released; onCleanup is true only when the
    /// clear comes from the static CleanUp, and a false return raises OnClearSpriteFailed if one is
    /// set.
    /// </summary>
    public delegate bool OnClearSprite(bool onCleanup = false);

    /// <summary>
    /// Raised only when an OnClearSprite delegate is set and returns false.
    /// </summary>
    public delegate void OnClearSpriteFailed();

    /// <summary>
    /// Holds the step that drops a per-call fallback sprite; SetSprite runs it and clears it at the
    /// start of the next call.
    /// </summary>
    private delegate void OnFallbackCleanup();

    /// <summary>
    /// Its return value becomes SetSprite's result, so with no delegate set SetSprite returns false
    /// even though the sprite has been stored.
    /// </summary>
    public delegate bool OnSpriteSet(Sprite sprite);

    /// <summary>
    /// Decides how ClearSprite releases the sprite: Resources through
    /// SpriteManager.ReleaseResourceSprite, Texture by destroying its texture, None and Preloaded
    /// not at all.
    /// </summary>
    public enum LoadOrigins
    {
        None,
        Resources,
        Texture,
        Preloaded
    }

    /// <summary>
    /// Chosen by SetFallbackSprite from the fallback passed to each SetSprite call, and read by
    /// UseFallbackSprite when the new sprite is null.
    /// </summary>
    public enum SpriteFallbackTypes
    {
        None,
        Transparent,
        Other
    }

    /// <summary>
    /// Bundles the three SetSprite arguments so the static GetParameterWrapper overloads can build
    /// them and SetSprite(ParameterWrapper) can apply them in one call.
    /// </summary>
    public struct ParameterWrapper
    {
        public Sprite sprite;
        public LoadOrigins loadOrigin;
        public Sprite fallbackSprite;

        /// <summary>
        /// Defaults to Preloaded, the origin ClearSprite never releases.
        /// </summary>
        public ParameterWrapper(Sprite sprite, LoadOrigins loadOrigin = LoadOrigins.Preloaded, Sprite fallbackSprite = null)
        {
            this.sprite = sprite;
            this.loadOrigin = loadOrigin;
            this.fallbackSprite = fallbackSprite;
        }

        /// <summary>
        /// Loads the resource sprite at construction time, so the wrapper may already hold null;
        /// SetSprite then applies the fallback because the origin is Resources.
        /// </summary>
        public ParameterWrapper(string resourcePath, Sprite fallbackSprite = null)
        {
            this.sprite = SpriteManager.GetResourceSprite(resourcePath);
            this.loadOrigin = LoadOrigins.Resources;
            this.fallbackSprite = fallbackSprite;
        }
    }

    /// <summary>
    /// Owner callbacks; each setter replaces any earlier delegate instead of combining with it.
    /// </summary>
    private OnClearSprite onClearSprite;
    
    private OnClearSpriteFailed onClearSpriteFailed;

    private OnSpriteSet onSpriteSet;

    private OnFallbackCleanup onFallbackCleanUp;

    /// <summary>
    /// Serialized, but every SetSprite call overwrites it through SetFallbackSprite, so an
    /// inspector value only matters until the first SetSprite.
    /// </summary>
    [SerializeField, FormerlySerializedAs("spriteFallback")]
    protected SpriteFallbackTypes spriteFallbackType;

    private Sprite loadedSprite;
    private LoadOrigins loadOrigin;
    /// <summary>
    /// Cached from sprite.packed when a sprite is set; the cleanup methods never release or destroy
    /// a packed sprite.
    /// </summary>
    private bool spriteIsPacked;
    private bool cleanUpCalled;
    private Sprite fallbackSprite;
    /// <summary>
    /// Origins for which a null sprite triggers a fallback; None is left out, so the nested
    /// fallback call made with None cannot fall back again.
    /// </summary>
    private HashSet<LoadOrigins> fallbackConditions;

    public ManagedSprite()
    {
        fallbackConditions = new HashSet<LoadOrigins>()
        {
            LoadOrigins.Resources,
            LoadOrigins.Texture,
            LoadOrigins.Preloaded
        };
    }

    public void SetOnClearSpriteDelegate(OnClearSprite onClearSprite)
    {
        this.onClearSprite = onClearSprite;
    }

    public bool HasOnClearSpriteDelegate { get => onClearSprite != null; }

    public void SetOnClearSpriteFailedDelegate(OnClearSpriteFailed onClearSpriteFailed)
    {
        this.onClearSpriteFailed = onClearSpriteFailed;
    }

    public bool HasOnClearSpriteFailedDelegate { get => onClearSpriteFailed != null; }

    public void SetOnSpriteSetDelegate(OnSpriteSet onSpriteSet)
    {
        this.onSpriteSet = onSpriteSet;
    }

    public bool HasOnSpriteSetDelegate { get => onSpriteSet != null; }

    /// <summary>
    /// Setting goes through SetFallbackSprite and so also changes spriteFallbackType; the next
    /// SetSprite replaces it with that call's argument.
    /// </summary>
    public Sprite FallBackSprite { get => GetFallbackSprite(); set => SetFallbackSprite(value); }
    
    /// <summary>
    /// Overridable source of the transparent sprite, used by UseFallbackSprite and
    /// SetFallbackSprite to decide whether a transparent fallback exists.
    /// </summary>
    virtual protected Sprite TransparentSprite { get => SpriteManager.TransparentSprite; }

    /// <summary>
    /// Uses Unity's == on Sprite, so a destroyed sprite compares equal to null; a null
    /// managedSprite throws.
    /// </summary>
    public static bool Compare(ManagedSprite managedSprite, Sprite sprite)
    {
        return managedSprite.loadedSprite == sprite;
    }

    /// <summary>
    /// Returns true only when the given sprite is stored and OnSpriteSet accepts it. When a
    /// fallback is shown instead, a nested SetSprite call sets it and this call still returns
    /// false.
    /// </summary>
    public bool SetSprite(Sprite sprite, LoadOrigins loadOrigin = LoadOrigins.Preloaded, Sprite fallbackSprite = null)
    {
        bool useFallbackSprite = false;
        // The previous call's fallback is dropped first so that only the fallback passed here can
        // be picked by UseFallbackSprite.
        if (onFallbackCleanUp != null)
        {
            onFallbackCleanUp();
            onFallbackCleanUp = null;
        }
        // Must run before the null check below, because UseFallbackSprite reads the type and
        // sprite stored here.
        SetFallbackSprite(fallbackSprite);

        // Example: with a null sprite, origin Resources and a non-transparent fallback, the type
        // is Other, so UseFallbackSprite calls SetSprite(fallback, Preloaded, TransparentSprite).
        // That call clears the old sprite and shows the fallback, and this call returns false.
        if (sprite == null)
        {
            useFallbackSprite = UseFallbackSprite(loadOrigin);
            if (useFallbackSprite)
            {
                return false;
            }
        }

        // Releases the old sprite before its fields are overwritten below; otherwise its resource
        // reference or texture would no longer be reachable for release.
        if (this.loadedSprite != null)
        {
            ClearSprite();
        }

        // Scheduled so the next SetSprite call resets this fallback before applying its own.
        if (fallbackSprite != null)
        {
            onFallbackCleanUp = CleanUpFallbackSprite;
        }

        // Reached when the sprite is null and no fallback applied, for example with origin None or
        // with spriteFallbackType None.
        if (sprite == null && !useFallbackSprite)
        {
            Debug.LogError($"All Attempts to set a sprite for ManagedImage have failed. Please check SpriteManager.TransparentSprite is returning a valid fallback sprite so this does not occur!");
            return false;
        }

        this.loadOrigin = loadOrigin;
        this.loadedSprite = sprite;
        // Stored so the cleanup methods can skip packed sprites.
        this.spriteIsPacked = (sprite != null && sprite.packed);

        if (this.onSpriteSet == null)
        {
            return false;
        }

        return this.onSpriteSet(sprite);
    }

    /// <summary>
    /// Loads through SpriteManager.GetResourceSprite and marks the origin as Resources so the
    /// sprite is released through SpriteManager on clear.
    /// </summary>
    public bool SetSprite(string resourcePath, Sprite fallbackSprite = null)
    {
        return SetSprite(LoadResourceSprite(resourcePath), LoadOrigins.Resources, fallbackSprite);
    }

    /// <summary>
    /// A newly created sprite counts as Texture, so its texture is destroyed on clear. A null
    /// result, or one that is the fallback itself, counts as Preloaded, so the fallback is never
    /// destroyed.
    /// </summary>
    public bool SetSprite(string applicationDataPath, int size, SpriteManager.OnSpriteCreate onSpriteCreate, SpriteManager.OnSpriteCreateFailed onSpriteCreateFailed = null, Sprite fallbackSprite = null)
    {
        bool success = false;
        Sprite sprite = SpriteManager.CreateSprite(applicationDataPath, size, onSpriteCreate, onSpriteCreateFailed, fallbackSprite);

        if (sprite != fallbackSprite && sprite != null)
        {
            success = SetSprite(sprite, LoadOrigins.Texture, fallbackSprite);
        }
        else
        {
            success = SetSprite(sprite, LoadOrigins.Preloaded, fallbackSprite);
        }

        return success;
    }

    public bool SetSprite(ParameterWrapper managedSpriteWrapper)
    {
        return SetSprite(managedSpriteWrapper.sprite, managedSpriteWrapper.loadOrigin, managedSpriteWrapper.fallbackSprite);
    }

    /// <summary>
    /// If SpriteManager.TransparentSprite is null, SetFallbackSprite(null) sets the type to None,
    /// no fallback applies, and the call logs an error and returns false.
    /// </summary>
    public bool SetSpriteAsTransparent()
    {
        return SetSprite(SpriteManager.TransparentSprite);
    }

    /// <summary>
    /// Passing null sets the type to Transparent or None, depending on whether TransparentSprite
    /// exists.
    /// </summary>
    private void CleanUpFallbackSprite()
    {
        SetFallbackSprite(null);
    }

    /// <summary>
    /// Notifies the owner first, then releases by origin. Only one of the two cleanup calls can
    /// return true because each checks loadOrigin. The result reports the release for the origin
    /// that was active and is true for None and Preloaded; the state is reset either way.
    /// </summary>
    private bool ClearSprite(bool onCleanUp = false)
    {
        bool releasedResourceSuccessfully = false;
        bool releasedTextureSuccessfully = false;

        // The failure delegate runs only when a clear delegate exists and returns false; the
        // release below happens regardless of that result.
        if (onClearSprite != null && !onClearSprite(onCleanUp) && onClearSpriteFailed != null)
        {
            onClearSpriteFailed();
        }

        releasedResourceSuccessfully = CleanUpResource();
        releasedTextureSuccessfully = CleanUpTexture();

        // Saved because loadOrigin is reset before the switch that picks the return value.
        LoadOrigins currentLoadOrigin = loadOrigin;
        this.loadOrigin = LoadOrigins.None;
        this.loadedSprite = null;
        this.spriteIsPacked = false;

        switch (currentLoadOrigin)
        {
            case LoadOrigins.Resources:
                return releasedResourceSuccessfully;
            case LoadOrigins.Texture:
                return releasedTextureSuccessfully;
            default:
                return true;
        }
    }

    /// <summary>
    /// Returns false for other origins and for packed sprites, so ClearSprite reports false when a
    /// packed Resources sprite is cleared. It returns true even when loadedSprite is null, since
    /// the release helper skips null.
    /// </summary>
    private bool CleanUpResource()
    {
        if (loadOrigin != LoadOrigins.Resources)
        {
            return false;
        }
        if (spriteIsPacked)
        {
            return false;
        }

        // Past the check above, spriteIsPacked is always false here.
        ReleaseResourceSprite(loadedSprite, spriteIsPacked);
        return true;
    }

    /// <summary>
    /// Destroys only the texture, not the Sprite object; non-Texture and packed sprites are left
    /// untouched.
    /// </summary>
    private bool CleanUpTexture()
    {
        if (loadOrigin != LoadOrigins.Texture)
        {
            return false;
        }
        if (spriteIsPacked)
        {
            return false;
        }
        if (loadedSprite != null && loadedSprite.texture != null)
        {
            Object.Destroy(loadedSprite.texture);
        }

        return true;
    }

    /// <summary>
    /// Teardown entry for owners; passes onCleanup true to OnClearSprite. Returns false when there
    /// is no instance or nothing is loaded, otherwise ClearSprite's result.
    /// </summary>
    public static bool CleanUp(ManagedSprite managedSprite)
    {
        if (managedSprite != null && managedSprite.loadedSprite != null)
        {
            managedSprite.cleanUpCalled = true;
            return managedSprite.ClearSprite(true);
        }

        return false;
    }

    private static Sprite LoadResourceSprite(string resourcePath)
    {
        Sprite sprite = SpriteManager.GetResourceSprite(resourcePath);
        return sprite;

    }

    /// <summary>
    /// Returns early on null so a sprite that failed to load can be passed safely.
    /// </summary>
    private static void ReleaseResourceSprite(Sprite sprite, bool packed)
    {
        if (sprite == null)
        {
            return;
        }

        SpriteManager.ReleaseResourceSprite(sprite, packed);
    }

    private bool ShouldUseFallback(LoadOrigins loadOrigins)
    {
        return fallbackConditions.Contains(loadOrigins);
    }

    /// <summary>
    /// Returns true only when it has shown a substitute through a nested SetSprite call; the
    /// Transparent and Other cases each need their sprite to be non-null.
    /// </summary>
    protected bool UseFallbackSprite(LoadOrigins loadOrigins)
    {
        if (!ShouldUseFallback(loadOrigins))
        {
            return false;
        }

        switch (spriteFallbackType)
        {
            case SpriteFallbackTypes.Transparent:
                if (TransparentSprite != null)
                {
                    // Origin None keeps ClearSprite from releasing the shared transparent sprite
                    // later.
                    SetSprite(TransparentSprite, LoadOrigins.None);
                    return true;
                }
                else
                {
                    return false;
                }

            case SpriteFallbackTypes.Other:
                if (fallbackSprite != null)
                {
                    // Preloaded keeps the caller's fallback from being released on clear;
                    // TransparentSprite becomes the fallback of this nested call.
                    SetSprite(fallbackSprite, LoadOrigins.Preloaded, SpriteManager.TransparentSprite);
                    return true;
                }
                else
                {
                    return false;
                }

            case SpriteFallbackTypes.None:
                return false;

            default:
                return false;
        }
    }

    /// <summary>
    /// The IsTransparent test runs before the null test, so a transparent sprite gives Transparent.
    /// A null sprite gives Transparent when TransparentSprite exists and None otherwise, and any
    /// other sprite gives Other. Always returns true.
    /// </summary>
    virtual protected bool SetFallbackSprite(Sprite fallbackSprite)
    {
        if (SpriteManager.IsTransparent(fallbackSprite))
        {
            this.spriteFallbackType = SpriteFallbackTypes.Transparent;
        }
        else if (fallbackSprite == null)
        {
            if (TransparentSprite != null)
            {
                this.spriteFallbackType = SpriteFallbackTypes.Transparent;
            }
            else
            {
                this.spriteFallbackType = SpriteFallbackTypes.None;
            }
        }
        else
        {
            this.spriteFallbackType = SpriteFallbackTypes.Other;
        }

        this.fallbackSprite = fallbackSprite;

        return true;
    }

    virtual protected Sprite GetFallbackSprite()
    {
        return this.fallbackSprite;
    }

    /// <summary>
    /// Lets the kitty, quest and reward overloads hand a transparent fallback down when the caller
    /// gave none.
    /// </summary>
    public static Sprite GetSafeFallback(Sprite fallbackSprite = null)
    {
        return (fallbackSprite != null) ? fallbackSprite : SpriteManager.TransparentSprite;
    }

    public static ParameterWrapper GetParameterWrapper(string resourcePath, Sprite fallbackSprite = null)
    {
        return new ParameterWrapper(resourcePath, fallbackSprite);
    }

    /// <summary>
    /// Item sprites are wrapped with origin Resources so they are released through SpriteManager
    /// when cleared; thumbnail picks the thumbnail sprite.
    /// </summary>
    public static ParameterWrapper GetParameterWrapper(ShopItem shopItem, bool thumbnail = false, Sprite fallbackSprite = null)
    {
        return new ParameterWrapper((thumbnail) ? shopItem.SpriteThumbnail : shopItem.Sprite, LoadOrigins.Resources, fallbackSprite);
    }

    public static ParameterWrapper GetParameterWrapper(ShopHatItem shopHatItem, bool thumbnail = false, Sprite fallbackSprite = null)
    {
        return new ParameterWrapper((thumbnail) ? shopHatItem.SpriteThumbnail : shopHatItem.Sprite, LoadOrigins.Resources, fallbackSprite);
    }

    public static ParameterWrapper GetParameterWrapper(TreatItem treatItem, Sprite fallbackSprite = null)
    {
        return GetParameterWrapper(treatItem.ImageResourcePath, fallbackSprite);
    }

    /// <summary>
    /// Resolves the treat's pack image path for packIndex, then loads it like any resource path.
    /// </summary>
    public static ParameterWrapper GetParameterWrapper(TreatItem treatItem, int packIndex, Sprite fallbackSprite = null)
    {
        return GetParameterWrapper(treatItem.GetPackImageString(packIndex), fallbackSprite);

    }
    public static ParameterWrapper GetParameterWrapper(MaterialItem hardwareItem, Sprite fallbackSprite = null)
    {
        return GetParameterWrapper(hardwareItem.ImageResourcePath, fallbackSprite);
    }

    public static ParameterWrapper GetParameterWrapper(CollectableItem collectable, bool thumbnail = false, Sprite fallbackSprite = null)
    {
        return new ParameterWrapper((thumbnail) ? collectable.SpriteThumbnail : collectable.Sprite, LoadOrigins.Resources, fallbackSprite);
    }

    /// <summary>
    /// The silhouette choice tests the caller's fallbackSprite, not safeFallback, so a caller-given
    /// fallback skips the silhouette and reaches the final wrapper.
    /// </summary>
    public static ParameterWrapper GetParameterWrapper(KittyItem kittyItem, bool thumbnail = false, Sprite fallbackSprite = null)
    {
        Sprite safeFallback = GetSafeFallback(fallbackSprite);
        if (kittyItem != null && kittyItem.Attributes != null)
        {
            return GetParameterWrapper(kittyItem.Attributes, thumbnail, safeFallback);
        }
        else if (fallbackSprite == null && PlayerKitties.Instance != null)
        {
            return PlayerKitties.GetUnknownSilhouetteSpriteParameterWrapper(safeFallback);
        }

        Debug.Log($"== Managed Sprite == GetParameterWrapper is not configured for this type of KittyItem. setting sprite to transparent");
        // The fallback itself becomes the sprite with origin Preloaded so it is never released;
        // its own fallback is the transparent sprite.
        return new ParameterWrapper(safeFallback, LoadOrigins.Preloaded, SpriteManager.TransparentSprite);
    }

    private static LoadOrigins GetLoadOrigins(KittyItem kittyAttributes)
    {    
        return GetLoadOrigins(kittyAttributes.Attributes);
    }

    /// <summary>
    /// Example: Special rarity or an adventures kitty gives Texture, any other kitty gives
    /// Resources, and null attributes give Preloaded.
    /// </summary>
    private static LoadOrigins GetLoadOrigins(CustomKittyAttributes customKittyAttributes)
    {
        if (customKittyAttributes == null)
        {
            Debug.Log($"== ManagedSprite == unable to ket load origins for kittyAttributes");
            return LoadOrigins.Preloaded;
        }
        else if (customKittyAttributes.rarity == KittyController.Rarity.Special || KittyManager.Instance.IsAdventuresKitty(customKittyAttributes.catId))
        {
            return LoadOrigins.Texture;
        }
           
        return LoadOrigins.Resources;
    }

    /// <summary>
    /// The sprite stays null when KittyCardManager is missing. With useFound set and found false,
    /// the overlay for the Unknown category is used instead of the card's own.
    /// </summary>
    public static ManagedSprite.ParameterWrapper GetParameterWrapper(KittyCard kittyCard, bool isOverlay = false, bool smallOverlay = false, bool useFound = false, bool found = false, Sprite fallbackSprite = null)
    {
        Sprite sprite = null;
        if (KittyCardManager.Instance != null)
        {
            if (!isOverlay)
            {
                sprite = KittyCardManager.Instance.GetSpriteForCard(kittyCard);
            }
            else
            {
                if (!useFound)
                {
                    sprite = KittyCardManager.Instance.GetOverlayForCardCategory(kittyCard.category, smallOverlay);
                }
                else
                {
                    sprite = KittyCardManager.Instance.GetOverlayForCardCategory((found) ? kittyCard.category : KittyCardManager.KittyCardCategory.Unknown, smallOverlay);
                }
            }
        }
        return new ParameterWrapper(sprite, LoadOrigins.Resources, fallbackSprite);
    }

    public static ManagedSprite.ParameterWrapper GetParameterWrapper(KittyChestItem kittyChestItem, bool open = false, Sprite fallbackSprite = null)
    {
        return GetParameterWrapper(kittyChestItem.chestType, open, fallbackSprite);
    }

    /// <summary>
    /// open selects the opened-chest sprite instead of the closed one.
    /// </summary>
    public static ManagedSprite.ParameterWrapper GetParameterWrapper(KittyChestType kittyChestType, bool open = false, Sprite fallbackSprite = null)
    {
        Sprite sprite = null;
        if (!open)
        {
            sprite = KittyChestsManager.Instance.GetSpriteForChestType(kittyChestType);
        }
        else
        {
            sprite = KittyChestsManager.Instance.GetOpenSpriteForChestType(kittyChestType);
        }

        return new ParameterWrapper(sprite, LoadOrigins.Resources, fallbackSprite);
    }

    public static ManagedSprite.ParameterWrapper GetParameterWrapper(LocationItem locationItem, bool zoomed = false, Sprite fallbackSprite = null)
    {
        return GetParameterWrapper(locationItem.MapIconSpriteResourcePath(zoomed), fallbackSprite);
    }

    public static ManagedSprite.ParameterWrapper GetParameterWrapper(CharacterItem characterItem, bool thumbnail = false, Sprite fallbackSprite = null)
    {
        return new ParameterWrapper((thumbnail) ? characterItem.SpriteThumbnail : characterItem.Sprite, LoadOrigins.Resources, fallbackSprite);
    }

    public static ManagedSprite.ParameterWrapper GetParameterWrapper(KeepsakeItem keepsakeItem, bool thumbnail = false, Sprite fallbackSprite = null)
    {
        return new ParameterWrapper((thumbnail) ? keepsakeItem.SpriteThumbnail : keepsakeItem.Sprite, LoadOrigins.Resources, fallbackSprite);
    }

    /// <summary>
    /// Resources loads by catId path, for example Kitties/{catId} or Kitties/Thumbs/{catId}-thumb;
    /// Texture asks the attributes for their sprites; any other origin yields null.
    /// </summary>
    private static Sprite GetCatSprite(CustomKittyAttributes customKittyAttributes, LoadOrigins loadOrigin, bool thumbnail = false)
    {
        switch (loadOrigin)
        {
            case LoadOrigins.Resources:
                if (!thumbnail)
                {
                    return SpriteManager.GetResourceSprite($"Kitties/{customKittyAttributes.catId}");
                }
                else
                {
                    return SpriteManager.GetResourceSprite($"Kitties/Thumbs/{customKittyAttributes.catId}-thumb");
                }

            case LoadOrigins.Texture:
                if (!thumbnail)
                {
                    return customKittyAttributes.GetCatSprite();
                }
                else
                {
                    return customKittyAttributes.GetCatThumbSprite();
                }

            default:

                break;
        }

        return null;
    }

    /// <summary>
    /// For non-null attributes, GetLoadOrigins returns only Resources or Texture, so the switch
    /// below always matches once it is reached.
    /// </summary>
    public static ParameterWrapper GetParameterWrapper(CustomKittyAttributes customKittyAttributes, bool thumbnail = false, Sprite fallbackSprite = null)
    {
        Sprite safeFallback = GetSafeFallback(fallbackSprite);
        if (customKittyAttributes != null)
        {
            LoadOrigins kittyLoadOrigins = GetLoadOrigins(customKittyAttributes);
            Sprite sprite = GetCatSprite(customKittyAttributes, kittyLoadOrigins, thumbnail);

            // A null sprite is still wrapped when the caller gave a fallback, so SetSprite applies
            // that fallback. Without one, a null sprite falls through to the final wrapper.
            if (sprite != null || fallbackSprite != null)
            {
                switch (kittyLoadOrigins)
                {
                    case LoadOrigins.Resources:
                    case LoadOrigins.Texture:
                        return new ParameterWrapper(sprite, kittyLoadOrigins, safeFallback);
                }
            }
        }
        else
        {
            Debug.Log($"== Managed Sprite == CustomKittyAttribute is null. Setting sprite to transparent");
        }

        // Also logged after the null-attributes message above.
        Debug.Log($"== Managed Sprite == GetParameterWrapper is not configured for this type of CustomKittyAttribute. Setting sprite to transparent");
        return new ParameterWrapper(safeFallback, LoadOrigins.Preloaded, SpriteManager.TransparentSprite);
    }

    /// <summary>
    /// Checked in order: Quick quests use Jude, Daily quests use a fixed resource path, then the
    /// quest giver decides. Any miss ends at Jude or the fallback wrapper.
    /// </summary>
    public static ParameterWrapper GetParameterWrapper(KittyQuest kittyQuest, bool thumbnail = false, Sprite fallbackSprite = null)
    {
        Sprite safeFallback = GetSafeFallback(fallbackSprite);
        if (kittyQuest != null)
        {
            // If PlayerKitties is missing, a Quick quest logs an error and continues to the
            // quest-giver checks.
            if (kittyQuest.QuestClass == KittyQuest.QuestClasses.Quick)
            {
                if (PlayerKitties.Instance != null)
                {
                    return GetParameterWrapper(PlayerKitties.Instance.Jude, thumbnail, safeFallback);
                }
                else
                {
                    Debug.LogError($"Unable load PlayerKitties.Intance for Quick Quest. Attempting to use fallbacks");
                }
            }

            if (kittyQuest.QuestClass == KittyQuest.QuestClasses.Daily)
            {
                return GetParameterWrapper("Quests/Quest_Daily", safeFallback);
            }

            // Unmatched giver types, failed lookups and missing managers break out of the switch
            // to the shared fallbacks below.
            switch (kittyQuest.QuestGiver.type)
            {
                case KittyQuest.QuestGiverItem.QuestGiverType.Character:
                    CharacterItem character = CharacterManager.GetCharacter(kittyQuest.QuestGiver.identifier);
                    if (character != null)
                    {
                        return GetParameterWrapper(character, thumbnail, safeFallback);
                    }
                    else
                    {
                        Debug.LogError($"Unable to locate character: {kittyQuest.QuestGiver.identifier}");
                    }
                    break;

                case KittyQuest.QuestGiverItem.QuestGiverType.Cat:
                    if (PlayerKitties.Instance != null)
                    {
                        if (kittyQuest.QuestClass != KittyQuest.QuestClasses.Quick)
                        {
                            CustomKittyAttributes attributes = PlayerKitties.GetCustomKittyAttributes(kittyQuest.QuestGiver.identifier);
                            if (attributes != null)
                            {
                                return GetParameterWrapper(attributes, thumbnail, safeFallback);
                            }

                            Debug.LogError($"Unable load CustomKittyAttributes for Cat Character Quest. Attempting to use Jude then fallbacks");
                        }
                    }
                    else
                    {
                        Debug.LogError($"Unable load PlayerKitties.Intance for Cat Character Quest. Attempting to use fallbacks");
                    }
                    break;
            }
        }
        else
        {
            Debug.LogError($"Invalid KittyQuest. Attempting to use fallbacks");
        }

        // Jude is the last resort only when the caller gave no fallback and PlayerKitties exists.
        if (fallbackSprite == null && PlayerKitties.Instance != null)
        {
            return GetParameterWrapper(PlayerKitties.Instance.Jude, thumbnail, safeFallback);
        }

        Debug.LogError($"Unable get Parameter Wrapper for KittyQuest. Attempting to use fallbacks");
        return new ParameterWrapper(safeFallback, LoadOrigins.Preloaded, SpriteManager.TransparentSprite);
    }

    public static ManagedSprite.ParameterWrapper GetParameterWrapper(KittyController.Rarity rarity, Sprite fallbackSprite = null)
    {
        return GetParameterWrapper(KittyController.GetRarityBadgeImageResourcePath(rarity), fallbackSprite);
    }

    public static ManagedSprite.ParameterWrapper GetParameterWrapper(LuckySpinReward reward, Sprite fallbackSprite = null)
    {
        Sprite safeFallback = GetSafeFallback(fallbackSprite);
        switch (reward.type)
        {
            case LuckySpinRewardType.Gift:
                // The integer Range(0,100) returns 0 to 99, so values 0 to 49, half the cases,
                // show the silhouette.
                if (UnityEngine.Random.Range(0,100) < 50)
                {
                    return PlayerKitties.GetUnknownSilhouetteSpriteParameterWrapper(safeFallback);
                }
                else
                {
                    return GetParameterWrapper(ItemManager.GetShopItem(reward.identifier), true, safeFallback);
                }

            case LuckySpinRewardType.Cat:
                return PlayerKitties.GetUnknownSilhouetteSpriteParameterWrapper(safeFallback);

            case LuckySpinRewardType.Furniture:
                return GetParameterWrapper(ItemManager.GetShopItem(reward.identifier), true, safeFallback);

            case LuckySpinRewardType.Coins:
                // Preloaded sprites are looked up by name and never released on clear.
                return new ParameterWrapper(SpriteManager.GetPreloadedSprite("MainCoin"), LoadOrigins.Preloaded, safeFallback);

            case LuckySpinRewardType.Gems:
                return new ParameterWrapper(SpriteManager.GetPreloadedSprite("MainGem"), LoadOrigins.Preloaded, safeFallback);

            case LuckySpinRewardType.Hardware:
                if (HardwareManager.Instance != null)
                {
                    return GetParameterWrapper(HardwareManager.Instance.GetHardwareItem(reward.identifier), safeFallback);
                }
                // A missing manager falls through to the final fallback wrapper.
                break;
            case LuckySpinRewardType.Treats:
                if (TreatsManager.Instance != null)
                {
                    return GetParameterWrapper(TreatsManager.Instance.GetTreatWithName(reward.identifier), safeFallback);
                }
                break;
        }

        Debug.LogError($"Unable get Parameter Wrapper for LuckySpinReward. Attempting to use fallbacks");
        return new ParameterWrapper(safeFallback, LoadOrigins.Preloaded, SpriteManager.TransparentSprite);
    }

    public static ManagedSprite.ParameterWrapper GetParameterWrapper(StickerItem stickerItem, Sprite fallbackSprite = null)
    {
        // A null sticker yields a null sprite with origin Resources, which SetSprite replaces with
        // the fallback.
        return new ParameterWrapper(stickerItem != null ? stickerItem.Sprite : null, LoadOrigins.Resources, fallbackSprite);
    }

    public static ManagedSprite.ParameterWrapper GetParameterWrapper(KittyAdventuresGiftBox kittyAdventuresGiftBox, Sprite fallbackSprite = null)
    {
        return GetParameterWrapper(kittyAdventuresGiftBox != null ? kittyAdventuresGiftBox.SpriteResourcePath : string.Empty, fallbackSprite);
    }
 }
