// The prefabs that Home's code and data load by path, built once and kept with the assets.
using System;
using System.IO;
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
			EngineHost.RegisterResource("Animators/Cat", CatStates());
			// The level badge over a cat the camera follows: its canvas, and the animator it closes with.
			var badge = Obj<KittyLevel>("KittyLevel", null, false);
			badge.gameObject.AddComponent<Canvas>();
			badge.gameObject.AddComponent<Animator>();
			Register("Prefabs/KittyLevel", badge.gameObject);
			// The cat menu over a cat closes through its animator.
			Prefab(typeof(CatMenu)).AddComponent<Animator>();
			Register("Prefabs/Cats/Body", Cat("Body", typeof(KittyController)));
			Register("Prefabs/Cats/Head", Bones(Obj("Head", null, false), "Head_M"));
			foreach (string hero in new[] { "Jude", "Boots", "Custard", "Taco" })
				Register("Prefabs/Cats/Tutorial" + hero, Cat("Tutorial" + hero, typeof(KittyControllerTutorial)));
			Register("Prefabs/FurnitureTreatCollider", Collider<FurnitureTreatCollider>());
			Register("Prefabs/FurnitureCelebrationCollider", Collider<FurnitureCelebrationCollider>());
			Register("Prefabs/KittyCelebration", Obj<KittyCelebration>("KittyCelebration", null, false).gameObject);
			Register("Prefabs/TreeParticles", Obj<ParticleSystem>("TreeParticles", null, false).gameObject);
			Register("Prefabs/TreatParticles", Obj<ParticleSystem>("TreatParticles", null, false).gameObject);
			Register("Prefabs/Containers/XPDoublerContainer", Obj<SpecialsContainerPanel>("XPDoublerContainer", null, false).gameObject);
			Register("Prefabs/Furniture", Furniture());
			// The material furniture data names: the shader whose name the code swaps for a see-through one while placing.
			EngineHost.RegisterResource("Materials/Furniture", new Material(Shader.Find("KittyKeeper/Colour Change + Specular Outline")));
			var guide = Obj<ItemPlacementGuide>("PlacementGuide", null, false);
			guide.Set("furniturePlacementCanvas", Obj<FurniturePlacementCanvas>("PlacementCanvas", guide.transform).Set("itemPlacementGuide", guide));
			guide.gameObject.layer = LayerMask.NameToLayer(Utils.LayerMasks.PlacementGuide);
			guide.gameObject.AddComponent<BoxCollider>();
			guide.gameObject.AddComponent<Renderer>().material = new Material(Shader.Find("Unlit/Color"));
			Register("Prefabs/PlacementGuide", guide.gameObject);
			// A storage cell: the description a tap on it shows is its own.
			var storage = Obj<StorageCell>("StorageCell", null, false);
			storage.Set("description", Obj<DescriptionPanel>("Description", storage.transform, false));
			Register("Prefabs/StorageCell", storage.gameObject);
			Register("Prefabs/FurnitureEditPopup", Obj<FurnitureEditPopup>("FurnitureEditPopup", null, false).gameObject);
			// The hand points at a button the player taps through it.
			var hand = Obj<TutorialHand>("TutorialHand", null, false);
			Obj<UnityEngine.UI.Image>("Paw", hand.transform).raycastTarget = false;
			Obj<TMPro.TextMeshProUGUI>("Info", hand.transform).raycastTarget = false;
			Register("Prefabs/TutorialHand", hand.gameObject);
			Register("Prefabs/Toys/LaserPointer", LaserPointer());
			Register("Panels/ExplorationPanel", Obj<ExplorationPanel>("ExplorationPanel", null, false).gameObject);
		}

		/// <summary>
		/// The prefabs that the scene's data names: each cat's rig and each treat's objects, with the points where a cat
		/// walks up to a treat and leaves it.
		/// </summary>
		public static void RegisterNamed(KittyManager cats, TreatsManager treats)
		{
			foreach (string rig in cats.Kitties.Select(k => k.RigId).Where(r => !string.IsNullOrEmpty(r) && Resources.Load<GameObject>("Prefabs/Cats/" + r) == null))
				Register("Prefabs/Cats/" + rig, Cat(rig, typeof(KittyController)));
			var points = Obj("TreatTransitionPoints", treats.transform, false);
			Obj("Treat_Entry", points.transform).transform.localPosition = new Vector3(0, 0, 0.5f);
			Obj("Treat_Exit", points.transform).transform.localPosition = new Vector3(0, 0, -0.5f);
			treats.Set("treatsTransitionPoints", points);
			foreach (string item in treats.TreatObjects.SelectMany(t => t.items ?? new string[0]).Where(i => Resources.Load<GameObject>("Prefabs/Treats/" + i) == null))
				Register("Prefabs/Treats/" + item, Obj<KittyTreat>(item, null, false).Set("transitionPointSource", points).gameObject);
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
		/// (agent, animator, drag, one hat of each of Resources/Hats, a camera node that follows it, with the collider on the Kitty
		/// layer to tap and drag).
		/// </summary>
		private static GameObject Cat(string name, Type controller)
		{
			var cat = Bones(Obj(name, null, false), null);
			cat.AddComponent<NavMeshAgent>();
			cat.AddComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animators/Cat");
			Add(cat, controller).Set("kittyLevel", Resources.Load<KittyLevel>("Prefabs/KittyLevel"));
			cat.AddComponent<DragKitty>();
			cat.layer = LayerMask.NameToLayer(Utils.LayerMasks.Kitty);
			var hats = Obj<KittyHats>("Hats", cat.transform).transform;
			hats.GetComponent<KittyHats>().Set("hats", Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", "Hats"), "*.json")
				.Select(file => Resources.Load<ShopHatItem>("Hats/" + Path.GetFileNameWithoutExtension(file)).ItemId)
				.Select(id => Obj<KittyHat>(id, hats, false).Set("hatId", id)).ToList());
			var node = Obj<KittyNodePosition>("KittyNode", cat.transform).Set("followTarget", cat.transform);
			var camera = node.gameObject.AddComponent<CameraNode>();
			EngineHost.Fill(camera, Resources.Load<TextAsset>("Home/Cameras/Kitty").text);
			camera.cameraType = CameraNode.CameraNodeTypes.Kitty;
			// The cat's one collider, on its camera node (DragKitty makes it a sphere), where the camera's kitty taps look.
			node.gameObject.AddComponent<BoxCollider>();
			node.gameObject.layer = cat.layer;
			Obj<CustomKittyRenderers>("Renderers", cat.transform);
			return cat;
		}

		/// <summary>
		/// A cat's animator states as the code triggers them, each behaviour on the state whose end it waits for: idle, walking,
		/// picked up and dropped, walking up to furniture or dropped on it and playing there, a treat eaten, a level-up celebration.
		/// </summary>
		private static RuntimeAnimatorController CatStates()
		{
			var states = new RuntimeAnimatorController();
			states.State("Standing", 0f);
			states.State("Idle", 3f, "Standing", "Idle").With(ScriptableObject.CreateInstance<KittyIdleAnimBehaviour>());
			states.State("Walk", 0f, null, "Walk");
			states.State("PickedUp", 0f, null, "PickedUp");
			states.State("Dropped", 0.5f, "Standing", "Dropped");
			states.State("WalkUp", 1f, "OnProp", "WalkUp");
			states.State("Drop", 0.5f, "OnProp", "Drop");
			states.State("OnProp", 3f, "Standing").With(ScriptableObject.CreateInstance<KittyFurnitureAnimBehaviour>());
			states.State("Sleep", 0f, null, "Sleep");
			states.State("TreatBeforeDrop", 1f, "TreatExit", "TreatBeforeDrop").With(ScriptableObject.CreateInstance<KittyTreatAnimBehaviour>());
			states.State("TreatExit", 1f, "Standing").With(ScriptableObject.CreateInstance<KittyTreatExitAnimBehaviour>())
				.With(ScriptableObject.CreateInstance<KittyTreatCompleteBehaviour>());
			states.State("Celebrate_LevelUp", 2f, "Standing", "Celebrate_LevelUp").With(ScriptableObject.CreateInstance<KittyCelebrateAnimBehaviour>());
			return states;
		}

		/// <summary>
		/// A piece of furniture: its collider, the collider a dragged cat is dropped on, an obstacle for the cats' agents, its animator
		/// and renderer, and the buffer its placement guide takes the footprint of (2 by 2, in front of its pivot as the guide sits).
		/// </summary>
		private static GameObject Furniture()
		{
			var item = Obj<FurnitureItem>("Furniture", null, false).Set("walkUpTrigger", "WalkUp").Set("dropTrigger", "Drop").Set("sleepingTrigger", "Sleep");
			// A cat held over it makes it swell by a tenth and back, once a second.
			item.Set("pulseConfig", ScriptableObject.CreateInstance<PulseProfile>().Set("pulsePeriod", 1f).Set("pulseScale", 0.1f)
				.Set("pulseCurve", new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0))));
			var furniture = item.gameObject;
			furniture.AddComponent<Animator>();
			furniture.AddComponent<NavMeshObstacle>();
			Obj<Renderer>("Model", furniture.transform);
			var buffer = Obj<BoxCollider>("Buffer", furniture.transform);
			buffer.gameObject.layer = LayerMask.NameToLayer(Utils.LayerMasks.FurnitureBuffer);
			item.Set("furnitureBuffer", buffer);
			var drop = Obj<BoxCollider>("DropCollider", furniture.transform);
			drop.gameObject.layer = LayerMask.NameToLayer(Utils.LayerMasks.FloatCollider);
			foreach (var box in new[] { furniture.AddComponent<BoxCollider>(), buffer, drop })
			{
				box.center = new Vector3(0, 0.5f, 1);
				box.size = new Vector3(2, 1, 2);
			}
			return furniture;
		}

		/// <summary>The laser pointer: the camera above and behind the cat's spot, looking down on the floor the laser moves on.</summary>
		private static GameObject LaserPointer()
		{
			var pointer = Obj<ToyInteractionLaserPointer>("LaserPointer", null, false);
			var camera = Obj("CameraPosition", pointer.transform).transform;
			camera.localPosition = new Vector3(0, 8, -8);
			camera.localRotation = Quaternion.Euler(45, 0, 0);
			return pointer.Set("laserClampRadius", 3f).Set("cameraPos", camera).gameObject;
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
