/*
 * Prepares the intro group by seeding starting furniture from a JSON asset. It also locks cat
 * sleeping, passive rewards, XP and yard rewards until GroupComplete releases them.
 */
using System;
using System.Collections.Generic;
using Facebook.MiniJSON;
using TorvaRa;
using UnityEngine;

[CreateAssetMenu(fileName = "Story Moment Group.asset", menuName = "KittyKeeper/StoryMomentGroups/GroupIntro")]
public class StoryMomentGroupIntro : StoryMomentGroup
{
	[SerializeField]
	private TextAsset initialFurniture;

	protected override void PrepareGroup()
	{
		base.PrepareGroup ();

		LoadDefaultData();

		LockdownManager.Instance.LockCatSleeping = true;
		LockdownManager.Instance.LockPassiveRewards = true;
		LockdownManager.Instance.LockXP = true;
		LockdownManager.Instance.LockYardRewards = true;
	} 

	public override void GroupComplete()
	{
		base.GroupComplete ();

		LockdownManager.Instance.LockCatSleeping = false;
		LockdownManager.Instance.LockPassiveRewards = false;
		LockdownManager.Instance.LockXP = false;
		LockdownManager.Instance.LockYardRewards = false;
	} 

	private void LoadDefaultData()
	{
		// The living room's renovated flag guards the seeding and is set before parsing, so the
		// furniture is loaded at most once.
		if (HouseController.Instance.IsRoomRenovated(HouseController.Instance.LivingRoomR01Identifier)) {
			return;
		} 

		HouseController.Instance.SetRenovatedRoom(HouseController.Instance.LivingRoomR01Identifier);

		var roomDictionary = new Dictionary<string, List<FurnitureAttributes>>();
		// String with furniture aattributes 
		Dictionary<string, object> furnitureJson =  (Dictionary<string, object>)Json.Deserialize(initialFurniture.ToString());
		// Expects a Rooms array whose entries hold a roomId string and an Items array; a missing
		// key or a different type makes a cast or lookup throw.
		List<object> rooms = (List<object>)furnitureJson["Rooms"];
		// Each room's Items are re-serialized and wrapped in an object with an Items field before
		// JsonHelper.FromJson reads them. A repeated roomId makes the dictionary Add throw.
		foreach (var room in rooms)
		{
			// Serialize Room json and then deserialize it into attributes
			string roomDict = Json.Serialize(((Dictionary<string, object>)room)["Items"]);
			// string with room identifier
			string roomIdentifier = (string)((Dictionary<string, object>)room)["roomId"];
			// Add the new item into room dictionary
			roomDictionary.Add(roomIdentifier, new List<FurnitureAttributes>(JsonHelper.FromJson<FurnitureAttributes>("{\"Items\":"+roomDict+"}")));
		}

		//Save Current Furniture
		foreach (RoomManager room in HouseController.Instance.AllRooms()) {
			// Rooms absent from the JSON keep their current items, but every room is saved either
			// way.
			if(roomDictionary.ContainsKey(room.RoomNumber))
				room.GetComponent<RoomFurniture>().LoadItemsForFriendsRoom(roomDictionary[room.RoomNumber]);

			room.RoomFurniture.SaveItemsForRoom();
		}
	}
}
