/*
 * When this object wakes, it spawns one child copy of the item prefab at its own position and
 * rotation.
 */
using UnityEngine;

public class HouseTrimmings : MonoBehaviour
{
    [SerializeField]
    private GameObject itemPrefab;

    private void Awake()
    {

        Instantiate(itemPrefab, transform.position, transform.rotation, transform);
    }
}
