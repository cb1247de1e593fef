// Stand-in for the Unity engine (UnityEngine.UI): plain replacement so the game's code can run; not Unity's code.
// ScrollRect moves its content (follows a horizontal swipe begun on it, keeps it within its view); HorizontalLayoutGroup places its children (not those a
// LayoutElement takes out) and, with a ContentSizeFitter, takes their width; CanvasScaler scales its root canvas; LayoutUtility measures.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
		[SerializeField] RectTransform m_Content, m_Viewport;
		[SerializeField] bool m_Horizontal = true, m_Vertical = true;
		Vector2 m_Position; // only used while there is no content to move
		Vector2 m_PointerStart, m_ContentStart;
		bool m_Swiping;   // the pointer went down on this view (on it or on its content)

		public RectTransform content { get => m_Content; set => m_Content = value; }
		public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
		public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
		public bool vertical { get => m_Vertical; set => m_Vertical = value; }

		public float horizontalNormalizedPosition { get => Get(0); set => Set(0, value); }
		public float verticalNormalizedPosition { get => Get(1); set => Set(1, value); }

		RectTransform View => m_Viewport != null ? m_Viewport : transform as RectTransform;

		// 0 when the content's left (bottom) edge is at the view's, 1 when its right (top) edge is.
		float Get(int axis)
		{
			if (m_Content == null || View == null) return m_Position[axis];
			Rect c = m_Content.GetScreenRect(), v = View.GetScreenRect();
			float hidden = c.size[axis] - v.size[axis], offset = v.min[axis] - c.min[axis];
			if (hidden <= 0) return offset > 0.001f ? 1 : 0;
			return offset / hidden;
		}

		void Set(int axis, float value)
		{
			if (m_Content == null || View == null)
			{
				if (m_Position[axis] == value) return;
				m_Position[axis] = value;
			}
			else
			{
				Rect c = m_Content.GetScreenRect(), v = View.GetScreenRect();
				float hidden = c.size[axis] - v.size[axis];
				float delta = v.min[axis] - value * hidden - c.min[axis];
				float scale = c.size[axis] / m_Content.rect.size[axis]; // screen pixels per content unit
				if (Math.Abs(delta) < 0.001f || !(Math.Abs(scale) > 0)) return;
				Vector2 p = m_Content.anchoredPosition;
				p[axis] += delta / scale;
				m_Content.anchoredPosition = p;
			}
		}

		// While horizontal is on, the content follows the input module's horizontal drag and is kept within the view every frame.
		void Update()
		{
			if (m_Content == null || EventSystem.current == null) return;
			Vector2 at = Input.mousePosition;
			if (Input.GetMouseButtonDown(0))
			{
				var hits = new List<RaycastResult>();
				EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = at }, hits);
				m_Swiping = hits.Count > 0 && hits[0].gameObject.transform.IsChildOf(transform);
				m_PointerStart = at;
				m_ContentStart = m_Content.anchoredPosition;
			}
			else if (!Input.GetMouseButton(0)) m_Swiping = false;
			else if (m_Swiping && m_Horizontal)
			{
				float scale = m_Content.GetScreenRect().width / m_Content.rect.width;
				m_Content.anchoredPosition = new Vector2(m_ContentStart.x + (at.x - m_PointerStart.x) / scale, m_Content.anchoredPosition.y);
			}
			if (m_Horizontal) Set(0, m_Content.GetScreenRect().width <= View.GetScreenRect().width ? 0 : Math.Clamp(Get(0), 0, 1));
		}
	}

	// Sizes its rect to its layout group's preferred size along an axis set to PreferredSize (HorizontalLayoutGroup reads it).
	public class ContentSizeFitter : UIBehaviour
	{
		public enum FitMode { Unconstrained, PreferredSize }
		public FitMode horizontalFit;
	}

	// Lays its active children out left to right, each at its own size, spacing apart (rebuilt every frame).
	public class HorizontalLayoutGroup : UIBehaviour
	{
		public float spacing;
		void LateUpdate()
		{
			float x = spacing;
			foreach (Transform t in transform)
			{
				if (!(t is RectTransform c) || !c.gameObject.activeSelf || c.GetComponent<LayoutElement>() is LayoutElement e && e.isActiveAndEnabled && e.ignoreLayout) continue;
				c.anchorMin = c.anchorMax = new Vector2(0, 0.5f);
				c.anchoredPosition = new Vector2(x + c.rect.width * c.pivot.x, 0);
				x += c.rect.width + spacing;
			}
			var fitter = GetComponent<ContentSizeFitter>();
			if (fitter != null && fitter.isActiveAndEnabled && fitter.horizontalFit == ContentSizeFitter.FitMode.PreferredSize)
				((RectTransform)transform).sizeDelta += new Vector2(x - ((RectTransform)transform).rect.width, 0);
		}
	}

	// A child the layout groups pass over when ignoreLayout is set.
	public class LayoutElement : UIBehaviour
	{
		[SerializeField] bool m_IgnoreLayout;
		public bool ignoreLayout { get => m_IgnoreLayout; set => m_IgnoreLayout = value; }
	}

	// Only the reference resolution is read; the canvas keeps a scale of 1 (constant pixel size).
	public class CanvasScaler : UIBehaviour
	{
		[SerializeField] Vector2 m_ReferenceResolution = new Vector2(800, 600);
		public Vector2 referenceResolution { get => m_ReferenceResolution; set => m_ReferenceResolution = value; }
	}

	public static class LayoutUtility
	{
		// From a Text on the element, else the element's own size.
		public static float GetPreferredWidth(RectTransform rect)
		{
			var t = rect.GetComponent<Text>();
			return t != null && t.isActiveAndEnabled ? t.preferredWidth : rect.rect.width;
		}
		public static float GetPreferredHeight(RectTransform rect)
		{
			var t = rect.GetComponent<Text>();
			return t != null && t.isActiveAndEnabled ? t.preferredHeight : rect.rect.height;
		}
	}
}
