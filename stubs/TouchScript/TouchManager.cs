// Stand-in for the TouchScript library (8.x API): each frame reads the host's pointer, finds the target through the layers in order and drives the gestures on it; not the library's code.
using System.Collections.Generic;
using TouchScript.Gestures;
using TouchScript.Hit;
using TouchScript.Layers;
using UnityEngine;

namespace TouchScript
{
	public interface ITouchManager
	{
		IList<TouchLayer> Layers { get; }
		void ChangeLayerIndex(int at, int to);
	}

	public class TouchPoint
	{
		public int Id { get; internal set; }
		public Vector2 Position { get; internal set; }
		public Vector2 StartPosition { get; internal set; }
		public Transform Target { get; internal set; }
		public TouchLayer Layer { get; internal set; }
		internal float StartTime;
	}

	public class TouchManager : MonoBehaviour, ITouchManager
	{
		public List<TouchLayer> layers = new List<TouchLayer>();   // in hit order, as the inspector lists them
		public float MovementThreshold = 10;   // pixels: below it a press is a tap, past it a drag
		public static Vector2? HeldPointer;   // host-side: a second finger held still here (a pinch) while the first moves

		static TouchManager instance;
		TouchPoint touch;
		readonly List<Gesture> gestures = new List<Gesture>();
		bool dragging;
		int nextId;

		public static ITouchManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = FindObjectOfType(typeof(TouchManager)) as TouchManager;
					if (instance == null) instance = new GameObject("TouchManager").AddComponent<TouchManager>();
				}
				return instance;
			}
		}

		public IList<TouchLayer> Layers
		{
			get
			{
				layers.RemoveAll(l => l == null);
				return new List<TouchLayer>(layers);
			}
		}

		public void ChangeLayerIndex(int at, int to)
		{
			if (at < 0 || at >= layers.Count || to < 0 || to >= layers.Count) return;
			TouchLayer l = layers[at];
			layers.RemoveAt(at);
			layers.Insert(to, l);
		}

		internal static TouchManager Current { get { return instance; } }
		internal void AddLayer(TouchLayer layer) { if (!layers.Contains(layer)) layers.Add(layer); }
		internal void RemoveLayer(TouchLayer layer) { layers.Remove(layer); }

		void Awake() { if (instance == null) instance = this; }

		void Update()
		{
			if (instance != this) return;
			Vector2 pos = Input.mousePosition;
			if (Input.GetMouseButtonDown(0)) Begin(pos);
			else if (touch != null && Input.GetMouseButton(0)) Move(pos);
			if (touch != null && Input.GetMouseButtonUp(0)) End(pos);
		}

		static bool Live(Gesture g) { return g != null && g.isActiveAndEnabled; }

		void Begin(Vector2 pos)
		{
			touch = new TouchPoint { Id = nextId++, Position = pos, StartPosition = pos, StartTime = Time.time };
			dragging = false;
			gestures.Clear();
			foreach (TouchLayer layer in Layers)
			{
				if (!layer.isActiveAndEnabled) continue;
				TouchHit hit;
				if (layer.Hit(pos, out hit) != TouchLayer.LayerHitResult.Hit) continue;
				touch.Layer = layer;
				touch.Target = hit.Transform;
				break;
			}
			// The gestures on the target and on its parents get the touch.
			for (Transform t = touch.Target; t != null; t = t.parent)
				gestures.AddRange(t.gameObject.GetComponents<Gesture>());
			foreach (Gesture g in gestures) if (Live(g)) g.Began(touch);
		}

		void Move(Vector2 pos)
		{
			Vector2 last = touch.Position;
			if (pos == last) return;
			touch.Position = pos;
			if (!dragging && (pos - touch.StartPosition).magnitude > MovementThreshold)
			{
				dragging = true;
				last = touch.StartPosition;
				foreach (Gesture g in gestures) if (Live(g)) g.DragStarted(touch);
			}
			foreach (Gesture g in gestures) if (Live(g)) g.Moved(touch, last, dragging);
		}

		void End(Vector2 pos)
		{
			Move(pos);
			TouchPoint t = touch;
			touch = null;
			foreach (Gesture g in gestures) if (Live(g)) g.Ended(t, dragging);
			gestures.Clear();
		}
	}
}

namespace TouchScript.Hit
{
	public struct TouchHit
	{
		public Transform Transform { get; private set; }
		public TouchHit(Transform transform) { Transform = transform; }
	}
}
