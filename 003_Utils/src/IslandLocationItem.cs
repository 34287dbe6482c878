/*
 * Location asset that adds a serialized island lure number, wrapped in a struct, and picks a
 * random visit time.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Island Location Item.asset", menuName = "KittyKeeper/LocationItems/IslandLocation")]
public class IslandLocationItem : LocationItem
{
    [Header("Island details")] 
    [SerializeField] private IslandLure islandLocationLure;

    [System.Serializable]
    public struct IslandLure
    {
        public int islandLure;

        public IslandLure(int islandLure) { this.islandLure = islandLure; }
    }

    public IslandLure IslandLocationLure
    {
        get
        {
            return islandLocationLure;
        }
    }

    /// <summary>
    /// The int overload of Random.Range excludes the maximum: with 2 and 5 it returns 2, 3 or 4.
    /// </summary>
    public override int GetRandomVisitTime()
    {
        return Random.Range(MinVisitTime, MaxVisitTime);
    }
}
