/*
 * Wraps a KeepsakeItem as a collectable: the constructor stores the item, and GetCollectible
 * returns it unchanged through the base class.
 */
using UnityEngine;
using DG.Tweening;

public class KeepsakeCollectable : Collectable<KeepsakeItem>
{
    public KeepsakeCollectable(string identifier, string displayName, KeepsakeItem reference) : base(identifier, displayName)
    {
        this.reference = reference;
    }

    public override KeepsakeItem GetCollectible()
    {
        return base.GetCollectible();
    }
}
