/*
 * Adds shared TMP_Text constants: opaque white, large positive and negative limit values for
 * vectors, floats and ints, and an enum naming the ways text can be supplied.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public partial class TMP_Text : MaskableGraphic
	{
		protected static Color32 s_colorWhite = new Color32(255, 255, 255, 255);
		protected static Vector2 k_LargePositiveVector2 = new Vector2(2147483647f, 2147483647f);
		protected static Vector2 k_LargeNegativeVector2 = new Vector2(-2147483647f, -2147483647f);
		protected static float k_LargePositiveFloat = 32767f;
		protected static float k_LargeNegativeFloat = -32767f;
		protected static int k_LargePositiveInt = int.MaxValue;
		/// <summary>
		/// Negating int.MaxValue gives -2147483647, one above int.MinValue.
		/// </summary>
		protected static int k_LargeNegativeInt = -int.MaxValue;

		protected enum TextInputSources
		{
			Text = 0,
			SetText = 1,
			SetCharArray = 2,
			String = 3
		}
	}
}
