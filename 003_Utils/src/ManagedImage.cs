using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Image whose sprite is set only through a ManagedSprite, so loaded sprites can be released and
/// reused.
/// </summary>
[Serializable]
public class ManagedImage : Image
{
    #region Vars
    [SerializeField, Header("Management Options")]
    private ManagedSprite managedSprite;
    #endregion

    #region Properties

    /// <summary>
    /// Hides Image.sprite with a private setter, so outside code cannot bypass the managed path.
    /// </summary>
    public new Sprite sprite
    {
        get
        {
            return base.sprite;
        }
        private set
        {
            base.sprite = value;
        }
    }

    private ManagedSprite ManagedSpriteProperty
    {
        get
        {
            // Creating and wiring the ManagedSprite lazily also covers editor use outside play
            // mode.
            if (managedSprite == null) // we want this IF even if not Application.isPlaying. We could be doing it in the editor
            {
                managedSprite = new ManagedSprite();
                managedSprite.SetOnClearSpriteDelegate(ClearComponentSprite);
                managedSprite.SetOnSpriteSetDelegate(SetComponentSprite);
            }

            // This happens when going between PlayMode, then back to editor mode
            // Typically happens when script is recompiled when switching back to editor mode
            if (isActiveAndEnabled && gameObject.activeInHierarchy) { /* Do Nothing */ }
            else if (CheckDelegatesOnAwake()) { /* Do something that requires the delegates to be set, which they are above */ }
           
            return managedSprite;
        }
    }

    /// <summary>
    /// This will get set whenever SetSprite is called. Underneath, we are getting or creating our ManagedSprite which
    /// sets the fallback sprite inside it if given. However, we also want the fallback sprite on the ManagedImage component
    /// because that could be useful if we wish to create a ManagedSprite from this ManagedImage in the future.
    /// </summary>
    public Sprite FallbackSprite
    {
        // Reads the field directly, so it throws if no SetSprite call or Awake has created the
        // ManagedSprite yet.
        get
        {
            return managedSprite.FallBackSprite;
        }
        set
        {
            managedSprite.FallBackSprite = value;
        }
    }
    #endregion

    #region Public Functions

    public bool SetSprite(Sprite sprite, ManagedSprite.LoadOrigins loadOrigin = ManagedSprite.LoadOrigins.Preloaded, Sprite fallbackSprite = null)
    {
        return ManagedSpriteProperty.SetSprite(sprite, loadOrigin, fallbackSprite);
    }

    public bool SetSprite(string resourcePath, Sprite fallbackSprite = null)
    {
        return ManagedSpriteProperty.SetSprite(resourcePath, fallbackSprite);
    }

    public bool SetSprite(string applicationDataPath, int size, SpriteManager.OnSpriteCreate onSpriteCreate, SpriteManager.OnSpriteCreateFailed onSpriteCreateFailed = null, Sprite fallbackSprite = null)
    {
        return ManagedSpriteProperty.SetSprite(applicationDataPath, size, onSpriteCreate, onSpriteCreateFailed, fallbackSprite);
    }

    public bool SetSprite(ManagedSprite.ParameterWrapper managedSpriteWrapper)
    {
        return ManagedSpriteProperty.SetSprite(managedSpriteWrapper);
    }

    public bool SetSpriteAsTransparent()
    {
        return ManagedSpriteProperty.SetSpriteAsTransparent();
    }

    #endregion

    #region Private/Protected Functions

    protected override void Awake()
    {
        base.Awake();

        ConfigureWithPreloadedSprite();

        // Reconnects callbacks lost when a serialized ManagedSprite comes back without its
        // delegates.
        if (CheckDelegatesOnAwake()) { /* Do something that requires the delegates to be set, which they are above */ }
    }

    private bool ConfigureWithPreloadedSprite()
    {
        // If managedSprite is not null, then it was deserialized after OnBeforeSerialize. In this case, configuring is not necessary.
        // We only want to configure with our preloaded sprite if this ManagedImage was newly instantiated, and not when the previous
        // instance of the component is being recreated when our player script gets recompiled.
        if (managedSprite == null && ManagedSpriteProperty != null)
        {
            // Adopts whatever sprite the Image was authored with, using the transparent sprite as
            // its fallback.
            ManagedSpriteProperty.SetSprite(sprite, ManagedSprite.LoadOrigins.Preloaded, SpriteManager.TransparentSprite);
            return true;
        }

        return false;
    }

    private bool CheckDelegatesOnAwake()
    {
        bool retVal = false;

        if (managedSprite != null)
        {
            if (!managedSprite.HasOnClearSpriteDelegate)
            {
                managedSprite.SetOnClearSpriteDelegate(ClearComponentSprite);
                retVal = true;
            }

            if (!managedSprite.HasOnSpriteSetDelegate)
            {
                managedSprite.SetOnSpriteSetDelegate(SetComponentSprite);
                retVal = true;
            }
        }

        return retVal;
    }

    protected override void OnDestroy()
    {
        // Null is set afterwards so later property access builds a fresh instance instead of
        // reusing a cleaned one.
        ManagedSprite.CleanUp(managedSprite);
        managedSprite = null;

        base.OnDestroy();
    }

    private bool SetComponentSprite(Sprite sprite)
    {
        this.sprite = sprite;
        return true;
    }

    /// <summary>
    /// Releases the image only when it still shows the managed sprite; a different sprite is left
    /// alone and false is returned.
    /// </summary>
    private bool ClearComponentSprite(bool onCleanUp = false)
    {
        if (onCleanUp)
        {
            // Our ManagedComponent is being cleaned up and destroyed.
            // If the Sprite of this component does not match our managed sprite
            // we want to leave it alone for other components to clean up their own.
            if (!ManagedSprite.Compare(managedSprite, sprite) ) { return false; }
        }
        else
        {
            // If there are multiple references to the same ManagedSprite, we only want to clean it up once, and it is no longer referenced after this
            // It is important that we do NOT call ManagedSprite.CleanUp on a ManagedSprite that is being shared. Each class using it should be calling SetSpriteAsTransparent when they no longer need it.
            if (!ManagedSprite.Compare(ManagedSpriteProperty, sprite) ) { return false; }

            // Automatically clean up image, but do not destroy the ManagedSprite
            return SetComponentSprite(null);
        }

        return true;
    }

    #endregion
}
