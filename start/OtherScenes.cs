// The scenes Home leaves for and comes back from: the toy room, a friend's house, the data replace and the data wipe.
using System.IO;
using System.Linq;
using TorvaRa;
using UnityEngine;
using static Start.Wiring;

namespace Start
{
	public static class OtherScenes
	{
		/// <summary>
		/// "ToyHome": a toy room per room of the house (its toys are prefabs of Home), with the toy's spot a little back from the
		/// middle of the floor to point at; the camera, the exit panel.
		/// </summary>
		public static void ToyHome()
		{
			var toys = Obj<ToyInteractionManager>("ToyInteractionManager");
			var floor = Obj<BoxCollider>("Floor", toys.transform);
			floor.gameObject.layer = LayerMask.NameToLayer(Utils.LayerMasks.Floor);
			floor.size = new Vector3(20, 0.1f, 20);
			toys.Set("toyRooms", HomeHouse.RoomFiles().Select(Path.GetFileNameWithoutExtension).Select(room =>
			{
				var toyRoom = Obj<ToyRoom>(room, toys.transform);
				var spot = Obj("SpawnPoint", toyRoom.transform).transform;
				spot.localPosition = new Vector3(0, 0, -2);
				return toyRoom.Set("roomId", room).Set("groundCollider", floor).Set("interactionSpawnPoint", spot);
			}).ToList());
			Obj<Camera>("MainCamera").tag = "MainCamera";
			Obj<KittyGenerator>("KittyGenerator");
			Obj<ToyUIPanel>("ToyUIPanel", Obj<PanelManager>("PanelManager", Obj<Canvas>("Canvas").transform).transform);
			Finish();
		}

		/// <summary>Scene 2, a friend's house: its rooms under the controller, the camera, the cats' generator, the panel to go home.</summary>
		public static void FriendHouse()
		{
			var house = Obj<FriendHouseController>("FriendHouseController");
			var rooms = Obj("Rooms", house.transform).transform;
			house.Set("roomTransform", rooms).Set("itemPlacement", Obj<ItemPlacement>("ItemPlacement"));
			HomeHouse.Rooms(rooms);
			Obj<Camera>("MainCamera").tag = "MainCamera";
			Obj<KittyGenerator>("KittyGenerator");
			Obj<KittyManager>("KittyManager");
			Obj<FriendsHousePanel>("FriendsHousePanel", Obj<PanelManager>("PanelManager", Obj<Canvas>("Canvas").transform).transform);
			Finish();
		}

		/// <summary>"RemoteDataReplace": the replace or reset, with the popup it shows when the reset is saved.</summary>
		public static void RemoteDataReplace()
		{
			Obj<RemoteDataReplace>("RemoteDataReplace").Set("resetPopup", Obj("ResetPopup", Obj<Canvas>("Canvas").transform, false));
		}

		public static void DeleteDataScene()
		{
			Obj<DeleteAllDataScene>("DeleteAllDataScene");
		}

		/// <summary>The scene's objects filled from their data and their unset references with blanks.</summary>
		private static void Finish()
		{
			GameObject[] roots = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects();
			foreach (Component part in roots.SelectMany(r => r.GetComponents<MonoBehaviour>()))
				Data(part);
			FillBlanks(roots);
		}
	}
}
