/*
 * Collectable whose reference is a plain string, set in the constructor and returned unchanged by
 * GetCollectible.
 */
using UnityEngine;
using DG.Tweening;

public class PhotoCollectable : Collectable<string>
{
    public PhotoCollectable(string identifier, string displayName, string reference) : base(identifier, displayName)
    {
        this.reference = reference;
    }

    public override string GetCollectible()
    {
        return base.GetCollectible();
    }
}
