/*
 * Asset pairing a component id with the prefab used for a kitty body, created from the Unity asset
 * menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Kitty Body Item.asset", menuName = "KittyKeeper/KittyComponents/KittyBodyItem")]
public class KittyComponentBody : KittyComponent
{
    [SerializeField]
    private GameObject bodyPrefab;

    public GameObject BodyPrefab
    {
        get
        {
            return bodyPrefab;
        }
    }
}
