// The prefabs that Home's code and data load by path, built once and kept with the assets.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using static Start.Wiring;

namespace Start
{
	public static class HomePrefabs
	{
		/// <summary>The prefabs under fixed paths; called before the scene's data loads, which names some of them.</summary>
		public static void Register()
		{
			if (Resources.Load<GameObject>("Prefabs/Cats/Body") != null)
				return;
			foreach (var cell in typeof(InventoryShopPanelCell).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(InventoryShopPanelCell)) && !t.IsAbstract))
				EngineHost.RegisterResource("Prefabs/Cells/" + cell.Name, Prefab(cell));
			Register("Prefabs/Cats/Body", Cat("Body", typeof(KittyController)));
			Register("Prefabs/Cats/Head", Bones(Obj("Head", null, false), "Head_M"));
			foreach (string hero in new[] { "Jude", "Boots", "Custard", "Taco" })
				Register("Prefabs/Cats/Tutorial" + hero, Cat("Tutorial" + hero, typeof(KittyControllerTutorial)));
			Register("Prefabs/FurnitureTreatCollider", Collider<FurnitureTreatCollider>());
			Register("Prefabs/FurnitureCelebrationCollider", Collider<FurnitureCelebrationCollider>());
			Register("Prefabs/KittyCelebration", Obj<KittyCelebration>("KittyCelebration", null, false).gameObject);
			Register("Prefabs/TreeParticles", Obj<ParticleSystem>("TreeParticles", null, false).gameObject);
			Register("Prefabs/Containers/XPDoublerContainer", Obj<SpecialsContainerPanel>("XPDoublerContainer", null, false).gameObject);
			Register("Panels/ExplorationPanel", Obj<ExplorationPanel>("ExplorationPanel", null, false).gameObject);
		}

		/// <summary>The prefabs that the scene's data names: each cat's rig and each treat's objects.</summary>
		public static void RegisterNamed(KittyManager cats, TreatsManager treats)
		{
			foreach (string rig in cats.Kitties.Select(k => k.RigId).Where(r => !string.IsNullOrEmpty(r) && Resources.Load<GameObject>("Prefabs/Cats/" + r) == null))
				Register("Prefabs/Cats/" + rig, Cat(rig, typeof(KittyController)));
			foreach (string item in treats.TreatObjects.SelectMany(t => t.items ?? new string[0]).Where(i => Resources.Load<GameObject>("Prefabs/Treats/" + i) == null))
				Register("Prefabs/Treats/" + item, Obj<KittyTreat>(item, null, false).gameObject);
		}

		/// <summary>Registers a prefab built inactive, its unset references filled with blanks.</summary>
		private static void Register(string path, GameObject prefab)
		{
			FillBlanks(prefab);
			EngineHost.RegisterResource(path, prefab);
			prefab.SetActive(true);
		}

		/// <summary>
		/// A cat's body: bones up to the neck where KittyGenerator grafts the head, the controller and the parts the code looks up
		/// (agent, animator, drag, hats, a camera node that follows it) and a collider on the Kitty layer to tap and drag.
		/// </summary>
		private static GameObject Cat(string name, Type controller)
		{
			var cat = Bones(Obj(name, null, false), null);
			cat.AddComponent<NavMeshAgent>();
			cat.AddComponent<Animator>();
			Add(cat, controller);
			cat.AddComponent<DragKitty>();
			cat.AddComponent<BoxCollider>();
			cat.layer = LayerMask.NameToLayer(Utils.LayerMasks.Kitty);
			Obj<KittyHats>("Hats", cat.transform);
			var node = Obj<KittyNodePosition>("KittyNode", cat.transform).Set("followTarget", cat.transform);
			node.gameObject.AddComponent<CameraNode>().cameraType = CameraNode.CameraNodeTypes.Kitty;
			node.gameObject.AddComponent<BoxCollider>();
			Obj<CustomKittyRenderers>("Renderers", cat.transform);
			return cat;
		}

		/// <summary>The rig's bone chain from its root to the neck's end, and a last bone below it when named.</summary>
		private static GameObject Bones(GameObject rig, string last)
		{
			Transform bone = rig.transform;
			foreach (string name in "RootTransform/Root_M/Spine2_M/Spine3_M/Chest_M/Neck_M/NeckPart1_M/NeckEnd_M".Split('/').Append(last).Where(n => n != null))
				bone = Obj(name, bone).transform;
			return rig;
		}

		private static GameObject Collider<T>() where T : Component
		{
			var go = Obj<T>(typeof(T).Name, null, false).gameObject;
			go.AddComponent<BoxCollider>();
			return go;
		}
	}
}
