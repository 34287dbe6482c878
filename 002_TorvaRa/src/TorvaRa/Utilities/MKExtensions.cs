using UnityEngine;

namespace TorvaRa
{
	public static class MKExtensions
	{
		public enum ImageFilterMode { Nearest, Average }

		/// <summary>
		/// A copy of the texture scaled by scale; Average gives each pixel the mean of the source pixels it
		/// covers, Nearest the one at its corner.
		/// </summary>
		public static Texture2D ResizeTexture(this Texture2D source, ImageFilterMode filterMode, float scale)
		{
			int width = Mathf.Max(1, (int)(source.width * scale));
			int height = Mathf.Max(1, (int)(source.height * scale));
			Texture2D result = new Texture2D(width, height);
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int x0 = x * source.width / width, y0 = y * source.height / height;
					if (filterMode == ImageFilterMode.Nearest)
					{
						result.SetPixel(x, y, source.GetPixel(x0, y0));
						continue;
					}
					int x1 = Mathf.Max(x0 + 1, (x + 1) * source.width / width), y1 = Mathf.Max(y0 + 1, (y + 1) * source.height / height);
					float r = 0f, g = 0f, b = 0f, a = 0f;
					for (int sy = y0; sy < y1; sy++)
					{
						for (int sx = x0; sx < x1; sx++)
						{
							Color c = source.GetPixel(sx, sy);
							r += c.r; g += c.g; b += c.b; a += c.a;
						}
					}
					float n = (x1 - x0) * (y1 - y0);
					result.SetPixel(x, y, new Color(r / n, g / n, b / n, a / n));
				}
			}
			result.Apply();
			return result;
		}

		/// <summary>
		/// The angle brought into -180..180 degrees, then clamped.
		/// </summary>
		public static float ClampAngle(float angle, float min, float max)
		{
			angle %= 360f;
			if (angle > 180f)
				angle -= 360f;
			else if (angle < -180f)
				angle += 360f;
			return Mathf.Clamp(angle, min, max);
		}

		/// <summary>
		/// The first T on the transform or its parents; without includeInactive, inactive objects are skipped.
		/// </summary>
		public static T GetComponentInParent<T>(Transform transform, bool includeInactive) where T : Component
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				T component = t.GetComponent<T>();
				if (component != null && (includeInactive || t.gameObject.activeInHierarchy))
					return component;
			}
			return null;
		}
	}
}
