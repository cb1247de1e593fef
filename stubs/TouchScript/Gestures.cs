// Stand-in for the TouchScript library's gestures (8.x API): taps and one-pointer transforms raised from the TouchManager's touch; not the library's code.
using System;
using TouchScript.Hit;
using TouchScript.Layers;
using UnityEngine;

namespace TouchScript.Gestures
{
	public class Gesture : MonoBehaviour
	{
		public Vector2 ScreenPosition { get; private set; }
		internal virtual void Began(TouchPoint touch) { ScreenPosition = touch.Position; }
		internal virtual void DragStarted(TouchPoint touch) { ScreenPosition = touch.Position; }
		internal virtual void Moved(TouchPoint touch, Vector2 last, bool dragging) { ScreenPosition = touch.Position; }
		internal virtual void Ended(TouchPoint touch, bool dragging) { ScreenPosition = touch.Position; }
	}

	// Tapped: released without a drag, within TimeLimit seconds, still over this object.
	public class TapGesture : Gesture
	{
		public float TimeLimit = 0.5f;
		public event EventHandler<EventArgs> Tapped;

		internal override void Ended(TouchPoint touch, bool dragging)
		{
			base.Ended(touch, dragging);
			if (dragging || Time.time - touch.StartTime > TimeLimit || touch.Layer == null) return;
			TouchHit hit;
			if (touch.Layer.Hit(touch.Position, out hit) != TouchLayer.LayerHitResult.Hit || hit.Transform == null) return;
			if (hit.Transform != transform && !hit.Transform.IsChildOf(transform)) return;
			if (Tapped != null) Tapped(this, EventArgs.Empty);
		}
	}

	public class PressGesture : Gesture { }
	public class ReleaseGesture : Gesture { }

	// One pointer: a drag past the manager's threshold starts the transform, each move is one Transformed, the release completes it.
	public abstract class TransformGestureBase : Gesture
	{
		public event EventHandler<EventArgs> TransformStarted, Transformed, TransformCompleted;
		public Vector3 DeltaPosition { get; protected set; }
		public float DeltaRotation { get; protected set; }
		public float DeltaScale { get; protected set; } = 1;
		public virtual Vector3 RotationAxis { get { return Vector3.forward; } }
		bool active;

		void ClearDeltas() { DeltaPosition = Vector3.zero; DeltaRotation = 0; DeltaScale = 1; }
		protected abstract void Measure(TouchPoint touch, Vector2 last);

		internal override void DragStarted(TouchPoint touch)
		{
			base.DragStarted(touch);
			active = true;
			ClearDeltas();
			if (TransformStarted != null) TransformStarted(this, EventArgs.Empty);
		}

		internal override void Moved(TouchPoint touch, Vector2 last, bool dragging)
		{
			base.Moved(touch, last, dragging);
			if (!active) return;
			Measure(touch, last);
			Vector2? held = TouchManager.HeldPointer;   // two fingers: scaled by their spread, moved by their centre
			if (held != null && last != held.Value) { DeltaScale = (touch.Position - held.Value).magnitude / (last - held.Value).magnitude; DeltaPosition *= 0.5f; }
			if (Transformed != null) Transformed(this, EventArgs.Empty);
		}

		internal override void Ended(TouchPoint touch, bool dragging)
		{
			base.Ended(touch, dragging);
			if (!active) return;
			active = false;
			ClearDeltas();
			if (TransformCompleted != null) TransformCompleted(this, EventArgs.Empty);
		}
	}

	// DeltaPosition in screen pixels.
	public class ScreenTransformGesture : TransformGestureBase
	{
		protected override void Measure(TouchPoint touch, Vector2 last)
		{
			Vector2 d = touch.Position - last;
			DeltaPosition = new Vector3(d.x, d.y, 0);
		}
	}

	// Turns around the object: DeltaRotation is the pointer's angle change in degrees around the object's screen position (counter-clockwise positive).
	public class PinnedTransformGesture : TransformGestureBase
	{
		protected override void Measure(TouchPoint touch, Vector2 last)
		{
			Camera cam = touch.Layer != null ? touch.Layer.LayerCamera : Camera.main;
			if (cam == null) return;
			Vector3 c3 = cam.WorldToScreenPoint(transform.position);
			Vector2 c = new Vector2(c3.x, c3.y), a = last - c, b = touch.Position - c;
			DeltaRotation = Mathf.Atan2(a.x * b.y - a.y * b.x, a.x * b.x + a.y * b.y) * Mathf.Rad2Deg;
		}
	}
}
