/*
 * Wraps a ScrapbookItem as a collectable: the constructor stores the item, and GetCollectible
 * returns it unchanged through the base class.
 */
using UnityEngine;
using DG.Tweening;

public class ScrapbookCollectable : Collectable<ScrapbookItem>
{
    public ScrapbookCollectable(string identifier, string displayName, ScrapbookItem reference) : base(identifier, displayName)
    {
        this.reference = reference;
    }

    public override ScrapbookItem GetCollectible()
    {
        return base.GetCollectible();
    }
}
