// Stand-in for Unity UI: Graphic, MaskableGraphic, Image, RawImage and Text (values kept as set; nothing is drawn).
using System.Collections;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] protected Color m_Color = Color.white;
		[SerializeField] bool m_RaycastTarget = true;
		[System.NonSerialized] Coroutine fade;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
		public RectTransform rectTransform { get { return transform as RectTransform; } }

		public CanvasRenderer canvasRenderer
		{
			get { var c = GetComponent<CanvasRenderer>(); return c != null ? c : gameObject.AddComponent<CanvasRenderer>(); }
		}

		public virtual void SetAllDirty() { SetLayoutDirty(); SetMaterialDirty(); }
		public virtual void SetLayoutDirty() { if (rectTransform != null) LayoutRebuilder.MarkLayoutForRebuild(rectTransform); }
		/// <summary>
		/// Empty in this stub, while Unity's Graphic registers itself here for a material rebuild.
		/// </summary>
		public virtual void SetMaterialDirty() { }
		public virtual void SetNativeSize() { }

		// Fades the CanvasRenderer's alpha (not color.a) over the frames, as Unity's tween runner does.
		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
			if (fade != null) { StopCoroutine(fade); fade = null; }
			var cr = canvasRenderer;
			float from = cr.GetAlpha();
			if (from == alpha) return;
			if (duration <= 0f || !gameObject.activeInHierarchy) { cr.SetAlpha(alpha); return; }
			fade = StartCoroutine(Fade(cr, from, alpha, duration, ignoreTimeScale));
		}

		IEnumerator Fade(CanvasRenderer cr, float from, float to, float duration, bool ignoreTimeScale)
		{
			for (float t = 0f; t < duration; )
			{
				t += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
				cr.SetAlpha(Mathf.Lerp(from, to, Mathf.Clamp01(t / duration)));
				yield return null;
			}
			cr.SetAlpha(to);
			fade = null;
		}

		protected override void OnEnable() { base.OnEnable(); SetAllDirty(); }
	}

	public abstract class MaskableGraphic : Graphic { }

	/// <summary>
	/// This stub's Image does not override SetNativeSize, so the call does nothing, while Unity's
	/// Image sizes the rect to its sprite.
	/// </summary>
	public class Image : MaskableGraphic
	{
		[SerializeField] Sprite m_Sprite;
		[SerializeField] float m_FillAmount = 1f;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); }
		}
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] Texture m_Texture;

		public Texture texture
		{
			get { return m_Texture; }
			set { if (m_Texture == value) return; m_Texture = value; SetMaterialDirty(); }
		}

		// Sizes the rect to the texture's pixels, with the anchors brought together.
		public override void SetNativeSize()
		{
			// This stub has no uvRect. Unity multiplies the texture's width and height by the
			// uvRect's size, which gives these same numbers only for the full rect.
			if (m_Texture == null) return;
			rectTransform.anchorMax = rectTransform.anchorMin;
			rectTransform.sizeDelta = new Vector2(m_Texture.width, m_Texture.height);
		}
	}

	public class Text : MaskableGraphic, ILayoutElement
	{
		[SerializeField] protected string m_Text = "";
		[SerializeField] int m_FontSize = 14;
		[SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;

		public virtual string text
		{
			get { return m_Text; }
			set { value ??= ""; if (m_Text == value) return; m_Text = value; SetLayoutDirty(); }
		}
		public int fontSize { get { return m_FontSize; } set { if (m_FontSize == value) return; m_FontSize = value; SetLayoutDirty(); } }
		public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }

		// No font metrics headless: the widest line, rich-text tags left out, at half an em a character.
		public virtual float preferredWidth { get { return TextMeasure.Width(m_Text, m_FontSize); } }
	}

	static class TextMeasure
	{
		static readonly Regex tags = new Regex("<[^<>]*>");
		internal static float Width(string s, float size)
		{
			int widest = 0;
			foreach (var line in tags.Replace(s ?? "", "").Split('\n')) widest = Mathf.Max(widest, line.Length);
			return widest * size * 0.5f;
		}
	}
}
