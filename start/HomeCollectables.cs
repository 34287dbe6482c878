// Home's photos and keepsakes: the photo camera, the edit panel's stickers and bin, the suitcases, the rooms' keepsakes.
using Newtonsoft.Json.Linq;
using UnityEngine;
using static Start.Wiring;

namespace Start
{
	public static class HomeCollectables
	{
		public static void Build(Transform panels)
		{
			// The camera beside the main one that the photo panel renders to a texture and reads back (blank: nothing is drawn).
			var cameras = UnityEngine.Object.FindObjectOfType<MasterCamera>();
			var photoCam = Obj<Camera>("PhotoCamera", cameras.MainCam.transform, false);
			photoCam.targetTexture = new RenderTexture(800, 600, 24, RenderTextureFormat.Default);
			cameras.Set("photoCam", photoCam);
			panels.GetComponentInChildren<TakePhotoPanel>(true).Set("photoCam", photoCam);

			// The edit panel: its undo list beside it, the sticker its cells copy, the bin; the keepsakes' suitcases.
			if (Resources.Load<GameObject>("Prefabs/Sticker") == null)
				Prefabs();
			var edit = panels.GetComponentInChildren<EditPhotoPanel>(true);
			edit.gameObject.AddComponent<UndoManager>();
			// Its hide plays out before the panel lets go of its stickers: OnDone tells which were used in between.
			HideThatPlaysOut(edit);
			var bin = Obj<UnityEngine.UI.Image>("trashArea", edit.transform, false);
			bin.gameObject.AddComponent<Collider2D>();
			edit.Set("stickerItemPrefab", Resources.Load<StickerDraggableItem>("Prefabs/Sticker")).Set("trashArea", bin);
			UnityEngine.Object.FindObjectOfType<KeepsakesManager>().Set("closedSuitcasePrefab", Resources.Load<Suitcase>("Prefabs/Suitcases/Suitcase"))
				.Set("openSuitcasePrefab", Resources.Load<Suitcase>("Prefabs/Suitcases/OpenSuitcase"));

			// A room's keepsake and where its suitcase stands: Resources/Keepsakes/Rooms/(room number).json.
			foreach (RoomManager room in UnityEngine.Object.FindObjectsOfType<RoomManager>())
			{
				if (Resources.Load<TextAsset>("Keepsakes/Rooms/" + room.RoomNumber) is not TextAsset data)
					continue;
				EngineHost.Fill(room, data.text);
				var anchor = Obj("KeepsakeAnchor", room.transform).transform;
				anchor.localPosition = JObject.Parse(data.text)["anchor"].ToObject<Vector3>();
				room.Set("keepsakeAnchor", anchor);
			}
		}

		/// <summary>
		/// The sticker the edit panel's cells copy onto the photo (dropped on the bin by its collider), and the suitcases a room
		/// shows its keepsake in, closed and opening, tapped by their collider on the Suitcase layer.
		/// </summary>
		private static void Prefabs()
		{
			var sticker = Obj<StickerDraggableItem>("Sticker", null, false).gameObject;
			sticker.AddComponent<ManagedImage>();
			sticker.AddComponent<Collider2D>();
			Asset("Prefabs/Sticker", sticker);
			foreach (string name in new[] { "Suitcase", "OpenSuitcase" })
			{
				var suitcase = Obj<Suitcase>(name, null, false).Set("isOpen", name == "OpenSuitcase");
				suitcase.gameObject.layer = LayerMask.NameToLayer(Utils.LayerMasks.Suitcase);
				suitcase.gameObject.AddComponent<BoxCollider>();
				suitcase.Set("animator", suitcase.gameObject.AddComponent<Animator>());
				Asset("Prefabs/Suitcases/" + name, suitcase.gameObject);
			}
		}

		/// <summary>A prefab built inactive, its unset references filled with blanks, kept with the assets.</summary>
		private static void Asset(string path, GameObject prefab)
		{
			FillBlanks(prefab);
			EngineHost.RegisterResource(path, prefab);
			prefab.SetActive(true);
		}
	}
}
