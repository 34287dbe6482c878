/*
 * Makes furniture and suitcases transparent while their objects overlap this object's trigger, and
 * restores them when they leave or when this component is destroyed. Each entering collider is
 * judged by its parent GameObject. That object counts as furniture when its FurnitureItem has a
 * FurnitureBuffer, and as a suitcase when its Suitcase has a FurnitureBoxCollider. Furniture is
 * tracked in a list, while only one suitcase reference is kept.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Spine;
using TorvaRa;

/// <summary>
/// This is a collider that makes furniture items and suitcases 
/// transparent while they overlap it.
/// </summary>
public class FurnitureCelebrationCollider : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start and not read elsewhere in this class.
    /// </summary>
    private SphereCollider furnitureCollider;

    /// <summary>
    /// Gains one entry per enter and loses one per exit, so an object whose parent receives several
    /// enters appears that many times.
    /// </summary>
    private List<GameObject> furniture;

    /// <summary>
    /// Holds only the most recently entered suitcase.
    /// </summary>
    private Suitcase suitcase;

    /// <summary>
    /// Settable by other code; this class does not read it.
    /// </summary>
    public string CatId { get; set; }

    void Start()
    {
        furniture = new List<GameObject>();
        furnitureCollider = GetComponent<SphereCollider>();
        suitcase = null;
    }
    void OnDestroy()
    {
        // Restores every furniture object still listed; entries whose objects were already
        // destroyed compare equal to null and are skipped.
        foreach (var item in furniture)
        {
            if (item != null)
            {
                item.GetComponent<FurnitureItem>().SetTransparent(false);
            }
        }
        furniture.Clear();
        if (suitcase != null)
        {
            suitcase.SetTransparent(false);
        }
        suitcase = null;
    }

    void OnTriggerEnter(Collider other)
    {
        // The collider's parent, not the collider's own object, is the one checked and made
        // transparent.
        var otherObject = other.transform.parent.gameObject;
        if (GetFurnitureBuffer(otherObject) != null)
        {
            otherObject.GetComponent<FurnitureItem>().SetTransparent(true);
            furniture.Add(otherObject);
        }

        if (GetSuitcaseCollider(otherObject) != null)
        {
            // Replaces any earlier reference; an earlier suitcase stays transparent until its own
            // exit restores it.
            suitcase = otherObject.GetComponent<Suitcase>();
            suitcase.SetTransparent(true);
        }
    }
    void OnTriggerExit(Collider other)
    {
        var otherObject = other.transform.parent.gameObject;
        if (GetFurnitureBuffer(otherObject) != null)
        {
            otherObject.GetComponent<FurnitureItem>().SetTransparent(false);
            furniture.Remove(otherObject);
        }

        if (GetSuitcaseCollider(otherObject) != null)
        {
            // Restores the leaving suitcase and clears the stored reference only if it is that one.
            var leaving = otherObject.GetComponent<Suitcase>();
            leaving.SetTransparent(false);
            if (suitcase == leaving)
            {
                suitcase = null;
            }
        }
    }

    /// <summary>
    /// Returns null when the object has no FurnitureItem, so it doubles as a furniture check.
    /// </summary>
    BoxCollider GetFurnitureBuffer(GameObject obj)
    {
        FurnitureItem item = obj.GetComponent<FurnitureItem>();
        if (item == null)
        {
            return null;
        }
        return item.FurnitureBuffer;
    }

    BoxCollider GetSuitcaseCollider(GameObject obj)
    {
        Suitcase item = obj.GetComponent<Suitcase>();
        if (item == null)
        {
            return null;
        }
        return item.FurnitureBoxCollider;
    }

}
