/*
 * Asset pairing a component id with the prefab used for a kitty head, created from the Unity asset
 * menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Kitty Head Item.asset", menuName = "KittyKeeper/KittyComponents/KittyHeadItem")]
public class KittyComponentHead : KittyComponent
{
    [SerializeField]
    private GameObject headPrefab;

    public GameObject HeadPrefab
    {
        get
        {
            return headPrefab;
        }
    }
}
