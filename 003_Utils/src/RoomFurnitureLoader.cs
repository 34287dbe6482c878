/*
 * Looks up furniture shop data by ID and spawns furniture objects from it, with the most recently
 * awakened instance held in Instance.
 */
using System;
using UnityEngine;

/// <summary>
/// Provides functionality for the loading of room items on the decorator const
/// </summary>
public class RoomFurnitureLoader : MonoBehaviour
{
    /// <summary>
    /// Singleton instance
    /// </summary>
    public static RoomFurnitureLoader Instance { get; private set; }
    
    private void Awake()
    {
        Instance = this;
    }


    public ShopFurnitureItem GetFurnitureDataItemForId(string furnitureId)
    {
        // Linear scan that returns the first matching ID, or null when none matches.
        foreach(ShopFurnitureItem item in ItemManager.Instance.ShopItems)
        {
            if(item.ItemId == furnitureId)
            {        
                return item;
            }
        }

        return null;
    }
    
    // Spawns a furniture item from its shop data
    public FurnitureItem CreateFurnitureItem(ShopFurnitureItem furnitureData, Transform parent, Vector3 pos, Vector3 eulerAngle, bool useLocalPos = false, int placed = 0)
    {
        // Returns null when either the data or its prefab is missing.
        if (furnitureData != null && furnitureData.FurniturePrefab != null)
        {
            var go = Instantiate(furnitureData.FurniturePrefab.gameObject);
            var renderers = go.GetComponentsInChildren<Renderer>();

            for (int i = 0; i < renderers.Length; i++)
    {
        
            var renderer = renderers[i];
            // Renderers whose names contain shadow, in any letter case, keep the prefab material,
            // and all others take the item's material; assigning renderer.material gives each
            // renderer its own material instance.
            if (!renderer.transform.name.ToLower().Contains("shadow"))
            {
                renderer.material = furnitureData.FurnitureMaterial;
            }
    }

            if (parent != null)
            {
                // Parented before positioning, so useLocalPos reads pos relative to the parent;
                // with no parent, local and world positions are the same.
                go.transform.SetParent(parent.transform);
            }

            if(useLocalPos)
            {
                go.transform.localPosition = pos;
            }
            else
            {
                go.transform.position = pos;
            }

            go.transform.eulerAngles = eulerAngle;

            // The prefab root must carry a FurnitureItem, whose Data is linked back to the shop
            // entry.
            var furnitureItem = go.GetComponent<FurnitureItem>();
            furnitureItem.Data = furnitureData;

            return furnitureItem;
        }

        return null;
    }
}
