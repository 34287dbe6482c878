// Stand-in for the Unity engine's navigation: every point is on the mesh and agents walk straight to their destination: no registry serves Unity.
using System.Collections.Generic;

namespace UnityEngine.AI
{
	public partial struct NavMeshHit
	{
		public Vector3 position { get; set; }
		public bool hit { get; set; }
	}

	public static partial class NavMesh
	{
		public const int AllAreas = -1;
		private static readonly List<string> areas = new List<string> { "Walkable", "Not Walkable", "Jump" };

		/// <summary>The point itself: the whole world is walkable.</summary>
		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
		{
			hit = new NavMeshHit { position = sourcePosition, hit = true };
			return true;
		}

		/// <summary>The index of a named area; a new name gets the next free index (up to 31).</summary>
		public static int GetAreaFromName(string areaName)
		{
			if (!areas.Contains(areaName) && areas.Count < 32)
				areas.Add(areaName);
			return areas.IndexOf(areaName);
		}
	}

	public enum NavMeshBuildSourceShape { Mesh = 0, Terrain = 1 }

	public partial struct NavMeshBuildSource
	{
		public Matrix4x4 transform { get; set; }
		public NavMeshBuildSourceShape shape { get; set; }
		public Object sourceObject { get; set; }
		public int area { get; set; }
	}

	public partial class NavMeshObstacle : Behaviour
	{
	}

	/// <summary>Walks straight to the destination at speed, one step each Update; the path is known from the first step on.</summary>
	public partial class NavMeshAgent : Behaviour
	{
		public float speed { get; set; } = 3.5f;
		public float angularSpeed { get; set; } = 120f;
		/// <summary>Not 0, as on the game's agents: remainingDistance falls below it on arrival.</summary>
		public float stoppingDistance { get; set; } = 0.1f;
		public bool autoBraking { get; set; } = true;
		public int avoidancePriority { get; set; } = 50;
		public int areaMask { get; set; } = NavMesh.AllAreas;
		public bool updatePosition { get; set; } = true;
		public bool updateRotation { get; set; } = true;
		public Vector3 velocity { get; private set; }
		public bool hasPath { get; private set; }
		private bool pathPending;
		private Vector3 target;
		private bool moving;

		public bool isOnNavMesh => isActiveAndEnabled;

		public Vector3 destination
		{
			get { return target; }
			set { SetDestination(value); }
		}

		public float remainingDistance => pathPending ? float.PositiveInfinity : hasPath ? Vector3.Distance(transform.position, target) : 0f;

		public bool SetDestination(Vector3 target)
		{
			if (!isOnNavMesh)
				return false;
			this.target = target;
			hasPath = false;
			pathPending = moving = true;
			velocity = Vector3.zero;
			return true;
		}

		/// <summary>One step towards the destination; the path is kept after arrival, with no velocity.</summary>
		private void Update()
		{
			if (!moving)
				return;
			pathPending = false;
			hasPath = true;
			Vector3 from = transform.position, to = target - from;
			float step = speed * Time.deltaTime;
			Vector3 next = to.magnitude <= step ? target : from + to.normalized * step;
			moving = next != target;
			velocity = !moving || Time.deltaTime <= 0f ? Vector3.zero : (next - from) / Time.deltaTime;
			if (updatePosition)
				transform.position = next;
			if (updateRotation && new Vector3(to.x, 0f, to.z).sqrMagnitude > 1e-8f)
				transform.rotation = Quaternion.LookRotation(new Vector3(to.x, 0f, to.z));
		}

		private void OnDisable()
		{
			hasPath = pathPending = moving = false;
			velocity = Vector3.zero;
		}
	}
}
