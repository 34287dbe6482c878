/*
 * Turns furniture and suitcases transparent while their objects overlap this trigger, and turns
 * them back on exit or on destruction. Detection always looks at the entering collider's parent
 * GameObject. That object counts as furniture only if its FurnitureItem exposes a FurnitureBuffer,
 * and as a suitcase only if its Suitcase exposes a FurnitureBoxCollider. Overlapping furniture is
 * kept in a list, but just one suitcase reference is stored.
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
public class FurnitureTreatCollider : MonoBehaviour
{
    /// <summary>
    /// Set in Start; no other member of this class reads it.
    /// </summary>
    private SphereCollider furnitureCollider;

    /// <summary>
    /// Each enter adds an entry and each exit removes one, so repeated enters from one parent leave
    /// repeated entries.
    /// </summary>
    private List<GameObject> furniture;

    /// <summary>
    /// Only the last suitcase to enter is remembered.
    /// </summary>
    private Suitcase suitcase;

    /// <summary>
    /// Exposed for other code to set; nothing here uses it.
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
        // Every furniture object still in the list is made opaque again; destroyed objects test as
        // null and are skipped.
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
        // The parent object is what gets tested and made transparent.
        var otherObject = other.transform.parent.gameObject;
        if (GetFurnitureBuffer(otherObject) != null)
        {
            otherObject.GetComponent<FurnitureItem>().SetTransparent(true);
            furniture.Add(otherObject);
        }

        if (GetSuitcaseCollider(otherObject) != null)
        {
            // Overwrites the stored suitcase; a suitcase entered earlier is restored only by its
            // own exit.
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
            // Exit goes through the suitcase that is leaving; the stored reference is cleared only
            // when it matches.
            var leaving = otherObject.GetComponent<Suitcase>();
            leaving.SetTransparent(false);
            if (suitcase == leaving)
            {
                suitcase = null;
            }
        }
    }

    /// <summary>
    /// A missing FurnitureItem yields null, which callers treat as "not furniture".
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
