// Stand-in for TextMesh Pro's text components and enums: no registry serves TextMesh Pro.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public enum TextAlignmentOptions
	{
		TopLeft = 257,
		MidlineLeft = 513,
		Center = 514
	}

	public partial class TextMeshProUGUI : TMP_Text
	{
	}

	public partial class TextMeshPro : TMP_Text
	{
	}

	public partial class TMP_InputField : Selectable
	{
		public enum ContentType
		{
			Standard,
			Name
		}

		[SerializeField] protected string m_Text = string.Empty;

		public string text
		{
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; }
		}

		public ContentType contentType { get; set; }
	}
}
