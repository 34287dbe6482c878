// Stand-in for the Unity engine's Input, Touch and KeyCode: no registry serves Unity.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// One finger and the keys, as the host sets them (EngineHost.PressKey, EngineHost.Touch): a key is down for
	/// one frame; the finger is a touch and the mouse's left button, and its release is seen for one frame.
	/// </summary>
	public static partial class Input
	{
		internal static readonly HashSet<KeyCode> keysPressed = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>();
		internal static Vector2? finger;
		internal static bool released, releasedThisFrame;

		public static int touchCount => finger.HasValue ? 1 : 0;
		public static Vector3 mousePosition { get; internal set; }

		public static Touch GetTouch(int index) => new Touch { position = finger ?? Vector2.zero };
		public static bool GetMouseButton(int button) => button == 0 && finger.HasValue;
		public static bool GetMouseButtonUp(int button) => button == 0 && releasedThisFrame;
		public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);

		/// <summary>At the start of a frame: the keys pressed since the last frame are down for this one.</summary>
		internal static void BeginFrame()
		{
			keysDown.Clear();
			keysDown.UnionWith(keysPressed);
			keysPressed.Clear();
			releasedThisFrame = released;
			released = false;
		}
	}

	public enum KeyCode { None = 0, Escape = 27 }

	public partial struct Touch
	{
		public Vector2 position { get; set; }
	}
}
