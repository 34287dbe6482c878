// Stand-in for the Unity engine's Input, Touch and KeyCode: no registry serves Unity.
namespace UnityEngine
{
	/// <summary>No input device: nothing is touched or pressed. Taps reach the game through the UI and gesture stand-ins.</summary>
	public static partial class Input
	{
		public static int touchCount => 0;
		public static Vector3 mousePosition => Vector3.zero;

		public static Touch GetTouch(int index) => default;
		public static bool GetMouseButton(int button) => false;
		public static bool GetMouseButtonUp(int button) => false;
		public static bool GetKeyDown(KeyCode key) => false;
	}

	public enum KeyCode { None = 0, Escape = 27 }

	public partial struct Touch
	{
		public Vector2 position { get; set; }
	}
}
