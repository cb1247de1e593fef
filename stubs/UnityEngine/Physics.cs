// Stand-in for the Unity engine (UnityEngine): plain replacement so the game's code can run; not Unity's code.
// Colliders are boxes of their transform; a Rigidbody integrates its velocities once per FixedUpdate.
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] protected Vector3 m_Center, m_Size = Vector3.one;
		public bool enabled { get => m_Enabled; set => m_Enabled = value; }
		// Host-side for colliders other than BoxCollider: the box in the transform's local space.
		public Vector3 center { get => m_Center; set => m_Center = value; }
		public Vector3 size { get => m_Size; set => m_Size = value; }

		// Distance along the ray to the box's surface, or false when the ray misses or starts inside.
		internal bool Intersect(Vector3 origin, Vector3 dir, float maxDistance, out RaycastHit hit)
		{
			hit = default;
			Transform t = transform;
			Quaternion inv = Quaternion.Inverse(t.rotation);
			Vector3 s = t.lossyScale;
			if (s.x == 0 || s.y == 0 || s.z == 0) return false;
			Vector3 o = inv * (origin - t.position), d = inv * dir;
			o = new Vector3(o.x / s.x, o.y / s.y, o.z / s.z);
			d = new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
			Vector3 min = m_Center - m_Size * 0.5f, max = m_Center + m_Size * 0.5f;
			float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
			int axis = -1; float sign = 0;
			for (int i = 0; i < 3; i++)
			{
				float lo = Math.Min(min[i], max[i]), hi = Math.Max(min[i], max[i]);
				if (Math.Abs(d[i]) < 1e-12f)
				{
					if (o[i] < lo - 1e-6f || o[i] > hi + 1e-6f) return false;
					continue;
				}
				float t1 = (lo - o[i]) / d[i], t2 = (hi - o[i]) / d[i];
				float sg = -1;
				if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; sg = 1; }
				if (t1 > tMin) { tMin = t1; axis = i; sign = sg; }
				if (t2 < tMax) tMax = t2;
			}
			if (axis < 0 || tMin > tMax || tMin < 0 || tMin > maxDistance) return false;
			Vector3 local = o + d * tMin;
			Vector3 n = Vector3.zero; n[axis] = sign;
			hit.distance = tMin;
			hit.point = origin + dir * tMin;
			hit.normal = (t.rotation * new Vector3(n.x / s.x, n.y / s.y, n.z / s.z)).normalized;
			hit.collider = this;
			// A mesh collider (a flat quad here) has UVs running 0..1 across its local x/y face.
			if (this is MeshCollider && m_Size.x != 0 && m_Size.y != 0)
				hit.textureCoord = new Vector2((local.x - min.x) / m_Size.x, (local.y - min.y) / m_Size.y);
			return true;
		}
	}

	public class BoxCollider : Collider { }

	// A flat unit quad in the local x/y plane unless the host gives it another box.
	public class MeshCollider : Collider
	{
		public MeshCollider() { m_Size = new Vector3(1, 1, 0); }
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance);

		// Nearest hit among enabled colliders on active objects.
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity)
		{
			hitInfo = default;
			Vector3 dir = direction.normalized;
			if (dir == Vector3.zero) return false;
			bool found = false;
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				// No layer is checked, so objects on the Ignore Raycast layer are hit too, which
				// Unity's default layer mask leaves out.
				if (!c.enabled || !c.gameObject.activeInHierarchy) continue;
				if (c.Intersect(origin, dir, maxDistance, out var h) && (!found || h.distance < hitInfo.distance)) { hitInfo = h; found = true; }
			}
			return found;
		}
	}

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
		FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
	}

	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

	public class Rigidbody : Component
	{
		[SerializeField] float m_Mass = 1, m_Drag, m_AngularDrag = 0.05f, m_MaxAngularVelocity = 7;
		[SerializeField] bool m_UseGravity = true, m_IsKinematic;
		[SerializeField] RigidbodyConstraints m_Constraints;
		Vector3 m_Velocity, m_AngularVelocity;

		public float drag { get => m_Drag; set => m_Drag = value; }
		public float angularDrag { get => m_AngularDrag; set => m_AngularDrag = value; }
		public bool useGravity { get => m_UseGravity; set => m_UseGravity = value; }
		public RigidbodyConstraints constraints { get => m_Constraints; set => m_Constraints = value; }
		// Radians per second, world space.
		public Vector3 angularVelocity { get => m_AngularVelocity; set => m_AngularVelocity = value; }

		static Vector3 Delta(Vector3 f, ForceMode mode, float mass)
		{
			switch (mode)
			{
				case ForceMode.Impulse: return f / mass;
				case ForceMode.VelocityChange: return f;
				case ForceMode.Acceleration: return f * Time.deltaTime;
				default: return f / mass * Time.deltaTime;
			}
		}

		/// <summary>
		/// The velocity changes at once, even on a kinematic body (only FixedUpdate skips those);
		/// Unity instead collects added forces for the next physics step and ignores them on
		/// kinematic bodies.
		/// </summary>
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => m_Velocity += Delta(force, mode, m_Mass);
		public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.rotation * force, mode);
		public void AddRelativeForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddRelativeForce(new Vector3(x, y, z), mode);
		// Plain inertia: the body's mass about every axis.
		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => m_AngularVelocity += Delta(torque, mode, m_Mass);
		public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => AddTorque(transform.rotation * torque, mode);
		public void AddRelativeTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddRelativeTorque(new Vector3(x, y, z), mode);

		// The physics step.
		void FixedUpdate()
		{
			if (m_IsKinematic) return;
			float dt = Time.deltaTime;
			if (m_UseGravity) m_Velocity += Physics.gravity * dt;
			m_Velocity *= Mathf.Clamp01(1 - m_Drag * dt);
			m_AngularVelocity *= Mathf.Clamp01(1 - m_AngularDrag * dt);
			var c = m_Constraints;
			if ((c & RigidbodyConstraints.FreezePositionX) != 0) m_Velocity.x = 0;
			if ((c & RigidbodyConstraints.FreezePositionY) != 0) m_Velocity.y = 0;
			if ((c & RigidbodyConstraints.FreezePositionZ) != 0) m_Velocity.z = 0;
			if ((c & RigidbodyConstraints.FreezeRotationX) != 0) m_AngularVelocity.x = 0;
			if ((c & RigidbodyConstraints.FreezeRotationY) != 0) m_AngularVelocity.y = 0;
			if ((c & RigidbodyConstraints.FreezeRotationZ) != 0) m_AngularVelocity.z = 0;
			m_AngularVelocity = Vector3.ClampMagnitude(m_AngularVelocity, m_MaxAngularVelocity);
			// Bodies move straight through colliders here, with no collision detection or
			// response, unlike Unity's rigidbodies.
			if (m_Velocity != Vector3.zero) transform.position += m_Velocity * dt;
			float w = m_AngularVelocity.magnitude;
			if (w > 0) transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, m_AngularVelocity) * transform.rotation;
		}
	}
}
