// Stand-in for the Unity engine (UnityEngine): plain replacement so the game's code can run; not Unity's code.
// Canvas, CanvasGroup and immediate-mode GUI labels (recorded for the host's screen, not drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

	public class Canvas : Behaviour
	{
		[SerializeField] RenderMode m_RenderMode;
		[SerializeField] int m_SortingOrder;
		public RenderMode renderMode { get => m_RenderMode; set => m_RenderMode = value; }
		public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
		// Rects are computed on demand, so there is nothing to bring up to date.
		public static void ForceUpdateCanvases() { }
	}

	public class CanvasGroup : Behaviour
	{
		[SerializeField] float m_Alpha = 1;
		[SerializeField] bool m_Interactable = true, m_BlocksRaycasts = true, m_IgnoreParentGroups;
		public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
		public bool interactable { get => m_Interactable; set => m_Interactable = value; }
		public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
		public bool ignoreParentGroups { get => m_IgnoreParentGroups; set => m_IgnoreParentGroups = value; }

		// Whether every group from t up (until one ignoring its parents) allows what `allows` asks.
		internal static bool Allow(Transform t, System.Func<CanvasGroup, bool> allows)
		{
			for (; t != null; t = t.parent)
				foreach (var g in t.GetComponents<CanvasGroup>())
				{
					if (!g.isActiveAndEnabled) continue;
					if (!allows(g)) return false;
					if (g.ignoreParentGroups) return true;
				}
			return true;
		}
	}

	public class GUIStyleState
	{
		public Color textColor { get; set; } = Color.black;
	}

	public class GUIStyle
	{
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public TextAnchor alignment { get; set; }
		public int fontSize { get; set; }
	}

	public static class GUI
	{
		public struct DrawnLabel { public Rect position; public string text; public GUIStyle style; }

		static readonly List<DrawnLabel> drawn = new List<DrawnLabel>();
		static int drawnFrame = -1;

		// Host-side: the labels drawn in the current frame (OnGUI runs once per frame).
		public static List<DrawnLabel> Labels { get { if (drawnFrame != Time.frameCount) drawn.Clear(); return drawn; } }

		public static void Label(Rect position, string text, GUIStyle style)
		{
			if (drawnFrame != Time.frameCount) { drawn.Clear(); drawnFrame = Time.frameCount; }
			drawn.Add(new DrawnLabel { position = position, text = text, style = style });
		}
	}
}
