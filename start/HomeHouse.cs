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
			var cameras = Obj<MasterCamera>("MasterCamera").Set("roomSelectionMask", (LayerMask)LayerMask.GetMask(Utils.LayerMasks.RoomSelection));
			var panNode = Node("PanNode", CameraNode.CameraNodeTypes.Pan, cameras.transform, new Vector3(60, 20, 60));
			var follow = Obj("CamFollow").transform;
			var walls = Obj<HideWalls>("HideWalls", cameras.transform);
			var mainCam = Obj<Camera>("MainCamera", walls.transform);
			mainCam.tag = "MainCamera";
			cameras.Set("defaultPanNode", panNode).Set("camFollowObject", follow).Set("hideWalls", walls).Set("mainCam", mainCam)
				.Set("cameraFollow", cameras.gameObject.AddComponent<CameraFollow>().Set("followTarget", follow))
				.Set("uiCam", Obj<Camera>("UICamera")).Set("mansionOverlay", Obj("MansionOverlay", cameras.transform, false).transform);

			Rooms(rooms);
			var tutorial = UnityEngine.Object.FindObjectOfType<TutorialRoom>();
			var living = rooms.GetComponentsInChildren<RoomManager>().First(room => room.IsInsideRoom);
			tutorial.Set("tutorialRoomManager", living).Set("tutorialRoomFurniture", living.GetComponent<RoomFurniture>());
			UnityEngine.Object.FindObjectOfType<TreeRewardsManager>().Set("externalTreesParent", Obj("Trees").transform);
		}

		/// <summary>The rooms' files, Resources/Home/Rooms/(room number).json.</summary>
		public static string[] RoomFiles() => Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", "Home", "Rooms"), "*.json").OrderBy(f => f).ToArray();

		/// <summary>One room per file, in a row along x.</summary>
		public static void Rooms(Transform parent)
		{
			string[] files = RoomFiles();
			for (int i = 0; i < files.Length; i++)
				Room(Path.GetFileNameWithoutExtension(files[i]), File.ReadAllText(files[i]), parent, i);
		}

		/// <summary>A room in a row along x: its managers filled from the file, camera nodes, colliders to tap and place on, its info panel.</summary>
		private static void Room(string name, string json, Transform rooms, int index)
		{
			var room = Obj<RoomManager>(name, rooms);
			room.transform.position = new Vector3(index * 15, 0, 0);
			foreach (MonoBehaviour part in room.GetComponents<MonoBehaviour>())
				EngineHost.Fill(part, json);
			var size = new Vector3(room.RoomSize.x, 3, room.RoomSize.y);
			// A room stands on the floor back from its position by half its size, where the game finds its bounds.
			var center = new Vector3(-size.x / 2, 0, -size.z / 2);
			// The room's colliders lie on its floor, under the cats and furniture; the overlay, shown while a room is chosen, a
			// little above and wider, so it is tapped before the room's own.
			var overlay = Obj<Renderer>("SelectionOverlay", room.transform);
			overlay.gameObject.layer = LayerMask.NameToLayer(Utils.LayerMasks.RoomSelection);
			overlay.gameObject.AddComponent<BoxCollider>().size = new Vector3(size.x + 1, 0.2f, size.z + 1);
			overlay.transform.localPosition = center;
			var select = Obj<BoxCollider>("Selection", room.transform);
			select.gameObject.layer = LayerMask.NameToLayer(Utils.LayerMasks.RoomSelection);
			var floor = Obj<BoxCollider>("Room", room.transform);
			floor.gameObject.layer = LayerMask.NameToLayer("Room");
			var grid = Obj<BoxCollider>("Grid", room.transform, false);
			grid.gameObject.layer = LayerMask.NameToLayer("RoomGrid");
			select.size = floor.size = grid.size = new Vector3(size.x, 0.1f, size.z);
			select.center = floor.center = grid.center = center;
			var info = Obj<RoomInfoPanel>("RoomInfoPanel", room.transform, false).Set("room", room);
			info.gameObject.AddComponent<Canvas>();
			room.Set("roomCameraNode", Node("RoomNode", CameraNode.CameraNodeTypes.Room, room.transform, size, center))
				.Set("roomFurniturePlacementNode", Node("PlacementNode", CameraNode.CameraNodeTypes.Placement, room.transform, size, center))
				.Set("roomSelectionOverlay", overlay.gameObject.AddComponent<RoomSelectionOverlay>()).Set("grid", grid.gameObject)
				.Set("groundMesh", Obj("Ground", room.transform).transform).Set("RoomInfoPanel", info)
				.Set("renovateInfoPrefab", Prefab(typeof(RenovateInfo))).Set("revealPopupPrefab", Obj<RevealPopup>("RevealPopup", room.transform, false))
				.Set("dragRangeColliders", new Collider[] { floor });
		}

		/// <summary>A camera node with the values of Resources/Home/Cameras/(type).json and its pan bounds.</summary>
		private static CameraNode Node(string name, CameraNode.CameraNodeTypes type, Transform parent, Vector3 bounds, Vector3 at = default)
		{
			var node = Obj<CameraNode>(name, parent);
			node.transform.localPosition = at;
			EngineHost.Fill(node, Resources.Load<TextAsset>("Home/Cameras/" + type).text);
			node.cameraType = type;
			node.cameraPosition = Obj("Position", node.transform).transform;
			var pan = Obj<BoxCollider>("PanBounds", node.transform);
			pan.size = bounds;
			return node.Set("panBoundsCollider", pan);
		}
	}
}
