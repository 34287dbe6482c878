// Stand-in for the Unity engine's rendering objects (materials, textures, sprites, renderers; values kept, nothing drawn): no registry serves Unity.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }

	public partial class Shader : Object
	{
		private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		/// <summary>Every shader name is known: a placeholder shader of that name.</summary>
		public static Shader Find(string name)
		{
			// Unity returns null for a name with no shader in the build; here a new placeholder is
			// made and cached, so later calls with that name return the same object.
			if (!shaders.TryGetValue(name, out Shader s))
				shaders[name] = s = new Shader { name = name };
			return s;
		}
	}

	/// <summary>A bag of named shader properties, copied by the copy constructor.</summary>
	public partial class Material : Object
	{
		private readonly Dictionary<string, object> properties;

		public Material(Shader shader)
		{
			this.shader = shader;
			properties = new Dictionary<string, object>();
		}

		public Material(Material source)
		{
			shader = source.shader;
			renderQueue = source.renderQueue;
			name = source.name;
			properties = new Dictionary<string, object>(source.properties);
		}

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = -1;

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		private T Get<T>(string name) => properties.TryGetValue(name, out object v) && v is T t ? t : default(T);

		public void SetColor(string name, Color value) => properties[name] = value;
		public Color GetColor(string name) => Get<Color>(name);
		public void SetFloat(string name, float value) => properties[name] = value;
		public float GetFloat(string name) => Get<float>(name);
		public void SetTexture(string name, Texture value) => properties[name] = value;
		public Texture GetTexture(string name) => Get<Texture>(name);
		public void SetTextureOffset(string name, Vector2 value) => properties[name + "_ST.offset"] = value;
	}

	public partial class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public partial class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
		}

		public static RenderTexture active { get; set; }

		/// <summary>
		/// Each call makes a new texture and ReleaseTemporary does nothing, whereas Unity reuses
		/// released textures from a pool.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) => new RenderTexture(width, height, depthBuffer, format);

		public static void ReleaseTemporary(RenderTexture temp) { }
	}

	public partial class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public bool packed => false;

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), name = texture != null ? texture.name : "" };
		}
	}

	public partial class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		private Material[] m_Materials = new Material[0];
		[System.NonSerialized] private bool ownCopies;

		/// <summary>The renderer's own copies of its materials, made on first use as in Unity.</summary>
		public Material[] materials
		{
			get
			{
				if (!ownCopies)
				{
					for (int i = 0; i < m_Materials.Length; i++)
						m_Materials[i] = m_Materials[i] != null ? new Material(m_Materials[i]) : null;
					ownCopies = true;
				}
				return m_Materials;
			}
			set
			{
				m_Materials = value ?? new Material[0];
				ownCopies = true;
			}
		}

		/// <summary>The first material; a blank one when the renderer has none.</summary>
		public Material material
		{
			get
			{
				if (materials.Length == 0)
					m_Materials = new[] { new Material((Shader)null) };
				return m_Materials[0];
			}
			set
			{
				if (materials.Length == 0)
					m_Materials = new Material[1];
				m_Materials[0] = value;
			}
		}
	}

	public partial class SkinnedMeshRenderer : Renderer
	{
		public bool updateWhenOffscreen { get; set; }
	}

	public partial class Mesh : Object
	{
	}

	public partial class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
	}

	public partial class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }

		/// <summary>
		/// isPlaying stays true until Stop is called, while in Unity it turns false once a
		/// non-looping system has finished.
		/// </summary>
		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
	}

	public partial class Projector : Behaviour
	{
		public float nearClipPlane { get; set; } = 0.1f;
		public float farClipPlane { get; set; } = 100f;
		public int ignoreLayers { get; set; }
	}

	public partial class TerrainData : Object
	{
	}

	public partial class Terrain : Behaviour
	{
		public TerrainData terrainData { get; set; }
	}

	/// <summary>Immediate-mode drawing: nothing is drawn.</summary>
	public static partial class GL
	{
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
		public static void MultMatrix(Matrix4x4 m) { }
	}

	public static partial class Graphics
	{
		/// <summary>
		/// This draws nothing, while Unity's Graphics.DrawTexture draws the texture in screen
		/// coordinates.
		/// </summary>
		public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder, Color color, Material mat) { }
	}

	/// <summary>Editor drawing aids: nothing is drawn.</summary>
	public static partial class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}
}
