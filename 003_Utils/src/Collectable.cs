/*
 * Holds an identifier, a display name and a typed reference for something the player can collect;
 * subclasses set the reference in their constructors.
 */
using UnityEngine;
using DG.Tweening;

public class Collectable<T>
{
    protected string identifier;
    protected string displayName;
    protected T reference;

    public Collectable(string identifier, string displayName)
    {
        this.identifier = identifier;
        this.displayName = displayName;
    }

    public string GetDisplayName()
    {
        return displayName;
    }

    public virtual T GetCollectible()
    {
        return reference;
    }
}
