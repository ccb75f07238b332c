// Stand-in for TextMesh Pro: TMP_Text, TextMeshProUGUI, TextAlignmentOptions and ShaderUtilities (values kept; nothing is drawn).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public enum TextAlignmentOptions
	{
		TopLeft = 257, Top = 258, TopRight = 260,
		Left = 513, Center = 514, Right = 516,
		BottomLeft = 1025, Bottom = 1026, BottomRight = 1028,
		MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100
	}

	public static class ShaderUtilities
	{
		public static readonly int ID_OutlineColor = Shader.PropertyToID("_OutlineColor");
		public static readonly int ID_UnderlayColor = Shader.PropertyToID("_UnderlayColor");
	}

	public abstract class TMP_Text : MaskableGraphic, ILayoutElement
	{
		[SerializeField] protected string m_text = "";
		[SerializeField] protected float m_fontSize = 36;
		[SerializeField] protected float m_fontSizeMax = 72;
		[SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
		[SerializeField] protected Color32 m_outlineColor = new Color32(0, 0, 0, 255);
		[SerializeField] protected Material m_sharedMaterial;

		public virtual string text
		{
			get { return m_text; }
			set { value ??= ""; if (m_text == value) return; m_text = value; SetLayoutDirty(); }
		}
		public float fontSize { get { return m_fontSize; } set { if (m_fontSize == value) return; m_fontSize = value; SetLayoutDirty(); } }
		/// <summary>
		/// Only stored, since no auto-sizing runs here; TextMesh Pro uses it as the upper bound
		/// when auto-size is on.
		/// </summary>
		public float fontSizeMax { get { return m_fontSizeMax; } set { m_fontSizeMax = value; } }
		public TextAlignmentOptions alignment { get { return m_textAlignment; } set { m_textAlignment = value; } }
		public Color32 outlineColor { get { return m_outlineColor; } set { m_outlineColor = value; } }
		public float alpha { get { return color.a; } set { var c = color; c.a = value; color = c; } }

		static Material s_DefaultMaterial;

		// The font's material, shared by every text using it; texts given none share one default.
		public virtual Material fontSharedMaterial
		{
			get { return m_sharedMaterial != null ? m_sharedMaterial : s_DefaultMaterial ??= new Material(Shader.Find("TextMeshPro/Distance Field")); }
			set { m_sharedMaterial = value; }
		}

		/// <summary>
		/// Estimated by TextMeasure from the text and size alone, whereas TextMesh Pro lays out the
		/// font's glyphs, so widths can differ.
		/// </summary>
		public virtual float preferredWidth { get { return TextMeasure.Width(m_text, m_fontSize); } }
	}

	public class TextMeshProUGUI : TMP_Text { }
}
