// Stand-in for the Unity engine's Camera (perspective projection maths only, nothing drawn): no registry serves Unity.
using System;

namespace UnityEngine
{
	public partial class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public RenderTexture targetTexture { get; set; }

		/// <summary>The first enabled camera on an active object tagged MainCamera.</summary>
		public static Camera main
		{
			get
			{
				foreach (Camera c in FindObjectsOfType<Camera>())
					if (c.enabled && c.CompareTag("MainCamera"))
						return c;
				return null;
			}
		}

		public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
		public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
		public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;

		public void Render() { }

		private float HalfHeightAt(float depth) => depth * (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);

		/// <summary>x, y in 0..1 across the view, z the depth along the camera's forward axis.</summary>
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float h = HalfHeightAt(v.z);
			return new Vector3(0.5f + 0.5f * v.x / (h * aspect), 0.5f + 0.5f * v.y / h, v.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float h = HalfHeightAt(position.z);
			Vector3 v = new Vector3((position.x / pixelWidth * 2f - 1f) * h * aspect, (position.y / pixelHeight * 2f - 1f) * h, position.z);
			return transform.position + transform.rotation * v;
		}

		/// <summary>From the near plane through the screen point.</summary>
		public Ray ScreenPointToRay(Vector3 pos)
		{
			Vector3 p = ScreenToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane));
			return new Ray(p, p - transform.position);
		}
	}
}
