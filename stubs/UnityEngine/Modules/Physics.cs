// Stand-in for UnityEngine's physics: colliders, Rigidbody, ConstantForce, Collision, Physics,
// and RaycastHit. Nothing is simulated or collides: bodies keep their settings and
// velocity (AddForce changes the velocity as the force mode says) and MovePosition moves the
// transform. Ray queries are real: a box collider is an oriented box in its object's local space,
// triggers are hit too, and a ray starting inside a collider does not hit it.
namespace UnityEngine
{
	public enum ForceMode { Acceleration = 5, Impulse = 1, VelocityChange = 2 }

	[System.Flags]
	public enum RigidbodyConstraints
	{
		None = 0,
		FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
		FreezeRotation = 112
	}

	public class PhysicMaterial : Object { }

	public class Collider : Component
	{
		bool m_Enabled = true;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public bool isTrigger;
		public PhysicMaterial material;

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			Vector3 center, size;
			if (!m_Enabled || !gameObject.activeInHierarchy || !LocalBox(out center, out size)) return false;
			// Slab test in the collider's local space; the ray parameter stays the world distance.
			Matrix4x4 toWorld = transform.localToWorldMatrix, toLocal = toWorld.inverse;
			Vector3 o = toLocal.MultiplyPoint(ray.origin) - center, d = toLocal.MultiplyVector(ray.direction);
			float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
			int axis = -1;
			for (int i = 0; i < 3; i++)
			{
				float h = Mathf.Abs(size[i]) * 0.5f;
				if (d[i] == 0f)
				{
					if (o[i] < -h || o[i] > h) return false;
					continue;
				}
				float t1 = (-h - o[i]) / d[i], t2 = (h - o[i]) / d[i];
				if (Mathf.Min(t1, t2) > enter) { enter = Mathf.Min(t1, t2); axis = i; }
				exit = Mathf.Min(exit, Mathf.Max(t1, t2));
			}
			if (axis < 0 || enter < 0f || enter > exit || enter > distance) return false;
			// The face normal goes to world space by the inverse transpose.
			float s = d[axis] > 0f ? -1f : 1f;
			hitInfo.normal = new Vector3(s * toLocal[axis, 0], s * toLocal[axis, 1], s * toLocal[axis, 2]).normalized;
			hitInfo.point = ray.GetPoint(enter);
			hitInfo.distance = enter;
			hitInfo.collider = this;
			return true;
		}

		/// <summary>The collider's shape as a box in its object's local space; a bare collider has none.</summary>
		internal virtual bool LocalBox(out Vector3 center, out Vector3 size)
		{
			center = size = Vector3.zero;
			return false;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		internal override bool LocalBox(out Vector3 center, out Vector3 size)
		{
			center = this.center;
			size = this.size;
			return true;
		}
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public bool isKinematic;
		public float mass = 1f;
		public RigidbodyConstraints constraints;

		public Vector3 position { get { return transform.position; } }

		public void AddForce(Vector3 force, ForceMode mode)
		{
			if (isKinematic) return;
			switch (mode)
			{
				case ForceMode.VelocityChange: velocity += force; break;
				case ForceMode.Impulse: velocity += force / mass; break;
				case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
			}
		}

		public void MovePosition(Vector3 position) { transform.position = position; }
	}

	public class ConstantForce : Behaviour
	{
		public Vector3 relativeForce;
	}

	/// <summary>What OnCollisionEnter/Stay/Exit would receive: nothing collides here, so none is made.</summary>
	public class Collision
	{
		public Collider collider { get; }
		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public float distance;
		public Collider collider;
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		public const int DefaultRaycastLayers = ~(1 << 2);

		/// <summary>The nearest hit within distance among the enabled colliders of active objects on the mask's layers.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = new RaycastHit();
			foreach (Collider c in Object.FindObjectsOfType(typeof(Collider)))
			{
				RaycastHit hit;
				if ((layerMask & (1 << c.gameObject.layer)) != 0 && c.Raycast(ray, out hit, distance)
					&& (hitInfo.collider == null || hit.distance < hitInfo.distance)) hitInfo = hit;
			}
			return hitInfo.collider != null;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(new Ray(origin, direction), out hitInfo, distance, layerMask);
		}
	}
}
