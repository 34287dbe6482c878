// Stand-in for TextMesh Pro's TMP_Text (the part the project does not declare): no registry serves TextMesh Pro.
using UnityEngine;

namespace TMPro
{
	public partial class TMP_Text
	{
		[SerializeField] protected string m_text = string.Empty;

		public virtual string text
		{
			get { return m_text; }
			set { m_text = value; }
		}

		public Material fontMaterial { get; set; }
		public Material fontSharedMaterial { get; set; }
		public TextAlignmentOptions alignment { get; set; }

		/// <summary>An estimate: the number of lines times a fixed line height.</summary>
		public float preferredHeight
		{
			get { return string.IsNullOrEmpty(m_text) ? 0f : m_text.Split('\n').Length * 43f; }
		}

		public void SetText(string text)
		{
			this.text = text;
		}
	}
}
