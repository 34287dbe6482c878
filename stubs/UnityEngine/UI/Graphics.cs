// Stand-in for the Unity engine's UI graphics (Graphic, MaskableGraphic, Image, RawImage): no registry serves Unity.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public partial class Graphic : UIBehaviour
	{
		public virtual Color color { get; set; } = Color.white;
		public virtual Material material { get; set; }
		public bool raycastTarget { get; set; } = true;

		public RectTransform rectTransform => GetComponent<RectTransform>();
		public virtual Texture mainTexture => material != null ? material.mainTexture : null;

		/// <summary>
		/// Screen point and camera are ignored; Unity's Graphic.Raycast also consults raycast
		/// filters and CanvasGroups on its parents.
		/// </summary>
		public virtual bool Raycast(Vector2 sp, Camera eventCamera) => isActiveAndEnabled && raycastTarget;

		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();
		}
	}

	public partial class MaskableGraphic : Graphic
	{
	}

	public partial class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced }

		public Sprite sprite { get; set; }
		public Type type { get; set; }
		public bool preserveAspect { get; set; }
		public float fillAmount { get; set; } = 1f;
		public float alphaHitTestMinimumThreshold { get; set; }

		public override Texture mainTexture => sprite != null ? sprite.texture : base.mainTexture;
	}

	public partial class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }

		public override Texture mainTexture => texture;
	}

	/// <summary>Holds no geometry: nothing is drawn.</summary>
	public partial class VertexHelper
	{
		public void Clear() { }
	}
}
