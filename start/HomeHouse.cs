// Home's house: the cameras with their nodes, and one room per Resources/Home/Rooms file with its nodes, colliders and popups.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using static Start.Wiring;

namespace Start
{
	public static class HomeHouse
	{
		public static void Build()
		{
			var house = Obj<HouseController>("HouseController");
			var rooms = Obj("Rooms", house.transform).transform;
			house.Set("roomTransform", rooms).Set("pendingManager", Obj<PendingManager>("PendingManager"));
			// A tap in the house view finds a room by its floor, or by its overlay where that shows.
			var cameras = Obj<MasterCamera>("MasterCamera").Set("roomSelectionMask", (LayerMask)LayerMask.GetMask(Utils.LayerMasks.RoomSelection, "Room"));
			var follow = Obj("CamFollow").transform;
			var walls = Obj<HideWalls>("HideWalls", cameras.transform);
			var mainCam = Obj<Camera>("MainCamera", cameras.transform);
			mainCam.tag = "MainCamera";

			// The house view looks at the middle of the rooms and pans over all of them.
			Bounds area = Rooms(rooms);
			var panNode = Node("PanNode", CameraNode.CameraNodeTypes.Pan, house.transform, new Vector3(area.size.x, 20, area.size.z));
			panNode.transform.position = area.center;
			cameras.Set("defaultPanNode", panNode).Set("camFollowObject", follow).Set("hideWalls", walls).Set("mainCam", mainCam)
				.Set("cameraFollow", cameras.gameObject.AddComponent<CameraFollow>().Set("followTarget", follow))
				.Set("uiCam", Obj<Camera>("UICamera")).Set("mansionOverlay", Obj("MansionOverlay", cameras.transform, false).transform);
			var tutorial = UnityEngine.Object.FindObjectOfType<TutorialRoom>();
			var living = rooms.GetComponentsInChildren<RoomManager>().First(room => room.IsInsideRoom);
			tutorial.Set("tutorialRoomManager", living).Set("tutorialRoomFurniture", living.GetComponent<RoomFurniture>());
			UnityEngine.Object.FindObjectOfType<TreeRewardsManager>().Set("externalTreesParent", Trees(area));
		}

		/// <summary>The rooms' files, Resources/Home/Rooms/(room number).json.</summary>
		public static string[] RoomFiles() => Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", "Home", "Rooms"), "*.json").OrderBy(f => f).ToArray();

		/// <summary>
		/// One room per file, one behind the other as the house view sees them (rooms reach from their corner towards -x and -z);
		/// the area they cover.
		/// </summary>
		public static Bounds Rooms(Transform parent)
		{
			Vector3 min = Vector3.one * float.MaxValue, max = -min;
			float z = 0;
			foreach (string file in RoomFiles())
			{
				var room = Room(Path.GetFileNameWithoutExtension(file), File.ReadAllText(file), parent, z);
				min = Vector3.Min(min, room.GetBounds().min);
				max = Vector3.Max(max, room.GetBounds().max);
				z -= room.RoomSize.y + 2;
			}
			return new Bounds((min + max) * 0.5f, max - min);
		}

		/// <summary>
		/// A room with its corner at (its width, 0, z): its managers filled from the file; over its floor the colliders that taps,
		/// room choices, placing and the camera find; its camera nodes at the middle of its front, looking in; its info panel.
		/// </summary>
		private static RoomManager Room(string name, string json, Transform rooms, float z)
		{
			var room = Obj<RoomManager>(name, rooms);
			foreach (MonoBehaviour part in room.GetComponents<MonoBehaviour>())
				EngineHost.Fill(part, json);
			room.transform.position = new Vector3(room.RoomSize.x / 2, 0, z);
			var size = new Vector3(room.RoomSize.x, 3, room.RoomSize.y);
			var middle = new Vector3(-size.x / 2, 0, -size.z / 2);
			// The overlay, shown while rooms are chosen (and over rooms not yet renovated), is what a room choice taps.
			var overlay = Obj<BoxCollider>("SelectionOverlay", room.transform);
			overlay.gameObject.layer = LayerMask.NameToLayer(Utils.LayerMasks.RoomSelection);
			overlay.gameObject.AddComponent<Renderer>();
			var floor = Obj<BoxCollider>("Room", room.transform);
			floor.gameObject.layer = LayerMask.NameToLayer("Room");
			var grid = Obj<BoxCollider>("Grid", room.transform, false);
			grid.gameObject.layer = LayerMask.NameToLayer("RoomGrid");
			overlay.size = floor.size = size;
			grid.size = new Vector3(size.x, 0.1f, size.z);
			foreach (var part in new Component[] { overlay, floor, grid })
				part.transform.localPosition = middle;
			var info = Obj<RoomInfoPanel>("RoomInfoPanel", room.transform, false).Set("room", room);
			info.gameObject.AddComponent<Canvas>();
			info.transform.localPosition = middle;
			room.Set("roomCameraNode", Node("RoomNode", CameraNode.CameraNodeTypes.Room, room.transform, size, middle.x))
				.Set("roomFurniturePlacementNode", Node("PlacementNode", CameraNode.CameraNodeTypes.Placement, room.transform, size, middle.x))
				.Set("roomSelectionOverlay", overlay.gameObject.AddComponent<RoomSelectionOverlay>()).Set("grid", grid.gameObject)
				.Set("groundMesh", Obj("Ground", room.transform).transform).Set("RoomInfoPanel", info)
				.Set("renovateInfoPrefab", Prefab(typeof(RenovateInfo))).Set("revealPopupPrefab", Obj<RevealPopup>("RevealPopup", room.transform, false))
				.Set("dragRangeColliders", new Collider[] { floor });
			return room;
		}

		/// <summary>The yard's trees, at least as many as the yard rewards placed on them, on both sides of the house.</summary>
		private static Transform Trees(Bounds house)
		{
			var trees = Obj("Trees").transform;
			foreach (var (name, x, z) in new[] { ("Tree_Fancy01", -9, 0), ("Tree_Forest01", 9, -6), ("Tree_Fancy02", -9, -12) })
			{
				var tree = Obj<TreeReward>(name, trees);
				tree.transform.position = house.center + new Vector3(x, 1, z);
				tree.gameObject.AddComponent<BoxCollider>().size = new Vector3(2, 2, 2);
			}
			return trees;
		}

		/// <summary>A camera node with the values of Resources/Home/Cameras/(type).json and its pan bounds, x along its parent.</summary>
		private static CameraNode Node(string name, CameraNode.CameraNodeTypes type, Transform parent, Vector3 bounds, float x = 0)
		{
			var node = Obj<CameraNode>(name, parent);
			node.transform.localPosition = new Vector3(x, 0, 0);
			EngineHost.Fill(node, Resources.Load<TextAsset>("Home/Cameras/" + type).text);
			node.cameraType = type;
			node.cameraPosition = Obj("Position", node.transform).transform;
			var pan = Obj<BoxCollider>("PanBounds", node.transform);
			pan.size = bounds;
			return node.Set("panBoundsCollider", pan);
		}
	}
}
