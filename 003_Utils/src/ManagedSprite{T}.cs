/*
 * Wraps a serialized component and a ManagedSprite so that sprite loads go through the manager,
 * while subclasses define how to read and write the component's sprite. Each SetSprite overload
 * returns false without a component. Otherwise it forwards to the lazily created manager, whose
 * callbacks point back at SetComponentSprite and ClearComponentSprite. The finalizer hands the
 * manager to ManagedSprite.CleanUp.
 */
using UnityEngine;
using System;

[Serializable]
public abstract class ManagedSprite<T> where T : UnityEngine.Object
{
    /// <summary>
    /// The target that subclasses read and write; when it is unassigned, every SetSprite overload
    /// returns false.
    /// </summary>
    [SerializeField]
    protected T spriteComponent;
    [SerializeField, Header("Management Options")]
    private ManagedSprite managedSprite;

    public T Component { get { return this.spriteComponent; } }
    /// <summary>
    /// Created lazily. The delegates are wired on every read, so a deserialized instance is
    /// hooked up as well.
    /// </summary>
    private ManagedSprite ManagedSpriteProperty
    {
        get
        {
            if (this.managedSprite == null)
            {
                this.managedSprite = new ManagedSprite();
            }
            this.managedSprite.SetOnClearSpriteDelegate(ClearComponentSprite);
            this.managedSprite.SetOnSpriteSetDelegate(SetComponentSprite);
            return this.managedSprite;
        }
    }

    public Sprite FallbackSprite { get { return this.managedSprite.FallBackSprite; } set { this.managedSprite.FallBackSprite = value; } }

    public bool SetSprite(Sprite sprite, ManagedSprite.LoadOrigins loadOrigin = ManagedSprite.LoadOrigins.Preloaded, Sprite fallbackSprite = null)
    {
        if (Component == null)
            return false;

        return this.ManagedSpriteProperty.SetSprite(sprite, loadOrigin, fallbackSprite);
    }

    public bool SetSprite(string resourcePath, Sprite fallbackSprite = null)
    {
        if (Component == null)
            return false;

        return this.ManagedSpriteProperty.SetSprite(resourcePath, fallbackSprite);
    }

    public bool SetSprite(string applicationDataPath, int size, SpriteManager.OnSpriteCreate onSpriteCreate, SpriteManager.OnSpriteCreateFailed onSpriteCreateFailed = null, Sprite fallbackSprite = null)
    {
        if (Component == null)
            return false;

        return this.ManagedSpriteProperty.SetSprite(applicationDataPath, size, onSpriteCreate, onSpriteCreateFailed, fallbackSprite);
    }

    public bool SetSprite(ManagedSprite.ParameterWrapper managedSpriteWrapper)
    {
        if (Component == null)
            return false;

        // Unpacks the wrapper into the overload taking a sprite, load origin and fallback.
        return SetSprite(managedSpriteWrapper.sprite, managedSpriteWrapper.loadOrigin, managedSpriteWrapper.fallbackSprite);
    }

    /// <summary>
    /// Runs on garbage collection. It uses the field directly, so no new manager is created here.
    /// </summary>
    ~ManagedSprite()
    {
        ManagedSprite.CleanUp(this.managedSprite);
        this.managedSprite = null;
    }
    protected abstract Sprite GetComponentSprite();
    protected abstract bool SetComponentSprite(Sprite sprite);

    /// <summary>
    /// Used as the manager's clear callback. Returns false when the manager does not match the
    /// component's current sprite. On cleanup, a match just returns true and leaves the component
    /// untouched. Otherwise, a match clears the sprite through SetComponentSprite(null) and returns
    /// that call's result.
    /// </summary>
    bool ClearComponentSprite(bool onCleanUp = false)
    {
        if (onCleanUp)
        {
            // Check the sprite to clear against the given managed sprite file path.
            if (ManagedSprite.Compare(this.managedSprite, GetComponentSprite()) == false)
                return false;
        }
        else
        {
            // Check the sprite to clear against the stored managed sprite file path.
            if (ManagedSprite.Compare(this.ManagedSpriteProperty, GetComponentSprite()) == false)
                return false;
            // Set the component's sprite to null to clear it.
            return SetComponentSprite(null);
        }
        return true;
    }
}
