/*
 * Loads a friend's house data from two inspector-assigned TextAssets and then switches scene.
 * After a two-second real-time wait, the rooms JSON is parsed with MiniJSON. Each room's "Items"
 * array is re-serialized and read by JsonHelper into FurnitureAttributes lists keyed by room id.
 * The cats JSON is then read into FriendHouseData, and scene build index 2 is loaded only after
 * both collections are set.
 */
using Facebook.MiniJSON;
using TorvaRa;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class FriendHouseLoader : MonoBehaviour
{
    [SerializeField]
    private TextAsset friendCatTest;
    [SerializeField]
    private TextAsset friendRoomsTest;

    /// <summary>
    /// Set in Awake, so it stays null until a loader has awoken, and the last one to awake replaces
    /// any earlier one.
    /// </summary>
    public static FriendHouseLoader Instance { get; private set; }
    private void Awake()
    {
        Instance = this;
    }

    public void LoadFriendData(string facebookID)
    {
        StartCoroutine(LoadDataIE());
    }

    private IEnumerator LoadDataIE()
    {
        // Real-time wait, so a paused Time.timeScale does not stall the load.
        yield return new WaitForSecondsRealtime(2);

        // A fresh dictionary drops any earlier friend's rooms; Add below throws if two rooms share
        // a roomId.
        FriendHouseData.FriendFurniture = new Dictionary<string, List<FurnitureAttributes>>();
        var friendsFurnitureDict = (Dictionary<string, object>)Json.Deserialize(friendRoomsTest.ToString());
        var rooms = (List<object>)friendsFurnitureDict["Rooms"];
        foreach (var roomItemListJson in rooms)
        {
            // The Items array is turned back into text and wrapped as {"Items":...} because
            // JsonHelper's wrapper reads its array from a field named Items.
            var roomFurnitureList = Json.Serialize(((Dictionary<string, object>)roomItemListJson)["Items"]);
            var roomID = (string)((Dictionary<string, object>)roomItemListJson)["roomId"];
            FriendHouseData.FriendFurniture.Add(roomID, new List<FurnitureAttributes>(JsonHelper.FromJson<FurnitureAttributes>("{\"Items\":" + roomFurnitureList + "}")));
        }

        // No wrapping is added here, so the cats asset must already have the {"Items":[...]}
        // shape.
        FriendHouseData.FriendCatCollection = new List<CustomKittyAttributes>(JsonHelper.FromJson<CustomKittyAttributes>(friendCatTest.ToString()));

        LoadDataComplete();
    }

    private void LoadDataComplete()
    {
        // Loads by build index, so this depends on the scene order in the build settings.
        SceneManager.LoadScene(2);
    }
}
