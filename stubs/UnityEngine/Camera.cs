// Stand-in for the Unity engine (UnityEngine): plain replacement so the game's code can run; not Unity's code.
// Projection from the camera transform's position/rotation (the camera looks along its +z; scale is ignored).
using System;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		[SerializeField] float m_FieldOfView = 60, m_OrthographicSize = 5, m_Near = 0.3f, m_Far = 1000;
		[SerializeField] bool m_Orthographic;
		[SerializeField] Rect m_Rect = new Rect(0, 0, 1, 1);
		float m_Aspect; bool m_AspectSet;

		// The first enabled camera on an active object tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (Camera c in FindObjectsOfType<Camera>())
					if (c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera") return c;
				return null;
			}
		}

		public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
		public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
		public float nearClipPlane { get => m_Near; set => m_Near = value; }
		public float farClipPlane { get => m_Far; set => m_Far = value; }
		// Viewport rectangle, normalized to the screen.
		public Rect rect { get => m_Rect; set => m_Rect = value; }

		// The viewport in screen pixels, clipped to the screen.
		public Rect pixelRect
		{
			get
			{
				float w = Screen.width, h = Screen.height;
				float x0 = Mathf.Clamp01(m_Rect.xMin), x1 = Mathf.Clamp01(m_Rect.xMax), y0 = Mathf.Clamp01(m_Rect.yMin), y1 = Mathf.Clamp01(m_Rect.yMax);
				return new Rect(x0 * w, y0 * h, (x1 - x0) * w, (y1 - y0) * h);
			}
			set { float w = Screen.width, h = Screen.height; m_Rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h); }
		}

		// Width over height of the viewport unless set.
		public float aspect
		{
			get { if (m_AspectSet) return m_Aspect; Rect p = pixelRect; return p.height > 0 ? p.width / p.height : 1; }
			set { m_Aspect = value; m_AspectSet = true; }
		}

		// Half extents of the view at distance 1 (perspective) or in world units (orthographic).
		Vector2 HalfExtents()
		{
			float hy = m_Orthographic ? m_OrthographicSize : (float)Math.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2(hy * aspect, hy);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector2 e = HalfExtents();
			float k = m_Orthographic ? 1 : l.z;
			return new Vector3((l.x / (k * e.x) + 1) * 0.5f, (l.y / (k * e.y) + 1) * 0.5f, l.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Vector2 e = HalfExtents();
			float k = m_Orthographic ? 1 : position.z;
			Vector3 l = new Vector3((position.x * 2 - 1) * e.x * k, (position.y * 2 - 1) * e.y * k, position.z);
			return transform.position + transform.rotation * l;
		}

		public Vector3 ViewportToScreenPoint(Vector3 position) { Rect p = pixelRect; return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z); }
		public Vector3 ScreenToViewportPoint(Vector3 position) { Rect p = pixelRect; return new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z); }
		public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
		// position.z is the distance in front of the camera.
		public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 onNear = ViewportToWorldPoint(new Vector3(position.x, position.y, m_Near));
			return new Ray(onNear, m_Orthographic ? transform.rotation * Vector3.forward : ViewportToWorldPoint(new Vector3(position.x, position.y, 1)) - transform.position);
		}
		// The ray starts on the near plane.
		public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
	}
}
