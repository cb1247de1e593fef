// Stand-in for the Unity engine (UnityEngine.EventSystems): plain replacement so the game's code can run; not Unity's code.
// The EventSystem also does the input module's job: pointer down/up/click from Input's mouse button 0.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	/// <summary>
	/// Pointer events go to UI objects. On press, the topmost raycast-target graphic under the
	/// pointer is found, and the nearest object up its parents with a pointer-down handler gets the
	/// event and is remembered. On release, that object gets pointer-up, and a click if the release
	/// hits the same click handler.
	/// </summary>
	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

	public abstract class AbstractEventData { }

	public class BaseEventData : AbstractEventData
	{
		readonly EventSystem m_EventSystem;
		public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
		public Vector2 position { get; set; }
		public GameObject pointerPress { get; set; }
	}

	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
		public int depth;
		public int index;
		public Vector2 screenPosition;
		public override string ToString() => gameObject == null ? "" : "Name: " + gameObject.name + ", index: " + index + ", depth: " + depth;
	}

	public class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive() => isActiveAndEnabled;
	}

	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> systems = new List<EventSystem>();
		public static EventSystem current
		{
			get { systems.RemoveAll(s => s.destroyed || !Engine.components.Contains(s)); return systems.Count > 0 ? systems[0] : null; }
			set { if (value != null && systems.Remove(value)) systems.Insert(0, value); }
		}

		PointerEventData m_Press;

		void OnEnable() { systems.Add(this); }
		void OnDisable() { systems.Remove(this); }

		// Hits of every active, enabled raycast-target graphic on an enabled canvas under the position, topmost first.
		// Draw order: higher canvas sortingOrder on top, then later in the hierarchy (depth first, later siblings) on top.
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			var drawn = new List<(Graphic g, int sort, int order)>();
			// Every enabled canvas under a root is hit-tested without any GraphicRaycaster, unlike
			// Unity, where a canvas's graphics are hit only through a raycaster component on it.
			foreach (var root in Engine.RootObjects()) Walk(root.transform, null, drawn);
			drawn.Sort((a, b) => a.sort != b.sort ? b.sort.CompareTo(a.sort) : b.order.CompareTo(a.order));
			foreach (var d in drawn)
			{
				var g = d.g;
				if (!g.raycastTarget || !g.isActiveAndEnabled || !(g.transform is RectTransform rt)) continue;
				if (!rt.GetScreenRect().Contains(eventData.position)) continue;
				if (!CanvasGroup.Allow(g.transform, cg => cg.blocksRaycasts)) continue;
				raycastResults.Add(new RaycastResult { gameObject = g.gameObject, depth = d.order, index = raycastResults.Count, screenPosition = eventData.position });
			}
		}

		static void Walk(Transform t, int? sort, List<(Graphic, int, int)> into)
		{
			if (!t.gameObject.activeSelf) return;
			var canvas = t.GetComponent<Canvas>();
			if (canvas != null) { if (!canvas.enabled) return; if (sort == null) sort = canvas.sortingOrder; }
			if (sort != null) foreach (var g in t.GetComponents<Graphic>()) into.Add((g, sort.Value, into.Count));
			for (int i = 0; i < t.childCount; i++) Walk(t.GetChild(i), sort, into);
		}

		GameObject Topmost(PointerEventData data)
		{
			var hits = new List<RaycastResult>();
			RaycastAll(data, hits);
			if (hits.Count == 0) return null;
			return hits[0].gameObject;
		}

		// The input module's work for mouse button 0 (a touch, as the host gives it).
		void Update()
		{
			if (current != this) return;
			Vector2 pos = Input.mousePosition;
			if (Input.GetMouseButtonDown(0))
			{
				m_Press = new PointerEventData(this) { position = pos };
				GameObject hit = Topmost(m_Press);
				GameObject pressed = ExecuteHierarchy<IPointerDownHandler>(hit, h => h.OnPointerDown(m_Press));
				m_Press.pointerPress = pressed ?? GetEventHandler<IPointerClickHandler>(hit);
			}
			if (Input.GetMouseButtonUp(0) && m_Press != null)
			{
				var data = m_Press; m_Press = null;
				data.position = pos;
				GameObject hit = Topmost(data);
				GameObject pressed = data.pointerPress;
				if (pressed == null) return;
				Execute<IPointerUpHandler>(pressed, h => h.OnPointerUp(data));
				if (GetEventHandler<IPointerClickHandler>(hit) == pressed) Execute<IPointerClickHandler>(pressed, h => h.OnPointerClick(data));
			}
		}

		static List<T> Handlers<T>(GameObject go) where T : class
		{
			var r = new List<T>();
			if (go == null) return r;
			foreach (var c in go.GetComponents<Component>())
				if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled)) r.Add(h);
			return r;
		}

		static bool Execute<T>(GameObject go, Action<T> f) where T : class
		{
			var hs = Handlers<T>(go);
			foreach (var h in hs)
				try { f(h); } catch (Exception e) { Engine.LogException(e); }
			return hs.Count > 0;
		}

		static GameObject GetEventHandler<T>(GameObject go) where T : class
		{
			for (Transform t = go == null ? null : go.transform; t != null; t = t.parent)
				if (Handlers<T>(t.gameObject).Count > 0) return t.gameObject;
			return null;
		}

		static GameObject ExecuteHierarchy<T>(GameObject go, Action<T> f) where T : class
		{
			var target = GetEventHandler<T>(go);
			if (target != null) Execute(target, f);
			return target;
		}
	}
}
