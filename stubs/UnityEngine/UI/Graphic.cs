// Stand-in for the Unity engine (UnityEngine.UI): plain replacement so the game's code can run; not Unity's code.
// Graphics keep what they show; nothing is rendered. Text sizes are plain estimates from the text and font size.
using System;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Graphic : UIBehaviour
	{
		[SerializeField] Color m_Color = Color.white;
		[SerializeField] bool m_RaycastTarget = true;

		public virtual Color color { get => m_Color; set => m_Color = value; }
		public bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
		public RectTransform rectTransform => transform as RectTransform;
	}

	public class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }

		[SerializeField] Sprite m_Sprite;
		[SerializeField] Type m_Type;
		[SerializeField] float m_FillAmount = 1;

		public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
		public Type type { get => m_Type; set => m_Type = value; }
		public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] Texture m_Texture;
		public Texture texture { get => m_Texture; set => m_Texture = value; }
	}

	public class Text : MaskableGraphic
	{
		[SerializeField] string m_Text = "";
		[SerializeField] Font m_Font;
		[SerializeField] int m_FontSize = 14;
		[SerializeField] float m_LineSpacing = 1;
		[SerializeField] bool m_RichText = true;

		public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
		public Font font { get => m_Font; set => m_Font = value; }
		public int fontSize { get => m_FontSize; set => m_FontSize = value; }
		public float lineSpacing { get => m_LineSpacing; set => m_LineSpacing = value; }

		static readonly Regex tags = new Regex("</?(b|i|size|color|material|quad)(=[^>]*)?>");
		// What is shown, without rich-text tags.
		public string plainText => m_RichText ? tags.Replace(m_Text ?? "", "") : m_Text ?? "";

		// Estimate: every character is half the font size wide, every line font size × line spacing high.
		float CharWidth => m_FontSize * 0.5f;

		public virtual float preferredWidth
		{
			get { float w = 0; foreach (var line in plainText.Split('\n')) w = Math.Max(w, line.Length * CharWidth); return w; }
		}

		// Lines wrap at the width of the text's rect (word by word), as with horizontal wrapping on.
		public virtual float preferredHeight
		{
			get
			{
				float width = rectTransform != null ? rectTransform.rect.width : 0;
				int lines = 0;
				foreach (var line in plainText.Split('\n')) lines += WrappedLines(line, width);
				return lines * m_FontSize * m_LineSpacing;
			}
		}

		int WrappedLines(string line, float width)
		{
			float cw = CharWidth;
			if (width <= 0 || line.Length * cw <= width) return 1;
			int n = 1; float cur = 0;
			foreach (var word in line.Split(' '))
			{
				float w = word.Length * cw;
				if (cur > 0 && cur + cw + w > width) { n++; cur = w; }
				else cur += (cur > 0 ? cw : 0) + w;
				while (cur > width) { n++; cur -= width; }
			}
			return n;
		}
	}
}
