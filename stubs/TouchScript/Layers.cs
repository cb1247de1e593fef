// Stand-in for the TouchScript library's layers (8.x API): which object a screen point touches; not the library's code.
using System.Collections.Generic;
using TouchScript.Hit;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TouchScript.Layers
{
	public class TouchLayer : MonoBehaviour
	{
		public enum LayerHitResult { Error = 0, Hit = 1, Miss = 2 }

		public virtual LayerHitResult Hit(Vector2 position, out TouchHit hit)
		{
			hit = default(TouchHit);
			return LayerHitResult.Miss;
		}

		// The camera that projects this layer's touches (used by the gestures for screen positions of objects).
		internal virtual Camera LayerCamera { get { return Camera.main; } }

		protected virtual void Awake() { ((TouchManager)TouchManager.Instance).AddLayer(this); }
		protected virtual void OnDestroy() { if (TouchManager.Current != null) TouchManager.Current.RemoveLayer(this); }
	}

	// Hits the topmost UI graphic under the point.
	public class UILayer : TouchLayer
	{
		public override LayerHitResult Hit(Vector2 position, out TouchHit hit)
		{
			hit = default(TouchHit);
			if (EventSystem.current == null) return LayerHitResult.Miss;
			var results = new List<RaycastResult>();
			EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = position }, results);
			if (results.Count == 0) return LayerHitResult.Miss;
			hit = new TouchHit(results[0].gameObject.transform);
			return LayerHitResult.Hit;
		}
	}

	// Hits everywhere; the target is the given camera's transform, else the layer's own.
	public class FullscreenLayer : TouchLayer
	{
		public Camera Camera;

		public override LayerHitResult Hit(Vector2 position, out TouchHit hit)
		{
			hit = new TouchHit(Camera != null ? Camera.transform : transform);
			return LayerHitResult.Hit;
		}

		internal override Camera LayerCamera { get { return Camera != null ? Camera : base.LayerCamera; } }
	}

	// Hits the nearest collider under the point, seen through the given camera (else the one on this object, else the main camera).
	public class CameraLayer : TouchLayer
	{
		public Camera Camera;

		internal override Camera LayerCamera
		{
			get
			{
				if (Camera != null) return Camera;
				Camera own = GetComponent<Camera>();
				return own != null ? own : base.LayerCamera;
			}
		}

		public override LayerHitResult Hit(Vector2 position, out TouchHit hit)
		{
			hit = default(TouchHit);
			Camera cam = LayerCamera;
			RaycastHit rh;
			if (cam == null || !cam.isActiveAndEnabled || !Physics.Raycast(cam.ScreenPointToRay(position), out rh)) return LayerHitResult.Miss;
			hit = new TouchHit(rh.transform);
			return LayerHitResult.Hit;
		}
	}
}
