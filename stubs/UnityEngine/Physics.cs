// Stand-in for the game engine's physics types (4.x scripting API): colliders, rigidbodies and
// character controllers hold their settings; a rigidbody that is neither kinematic nor asleep moves
// each physics step under gravity, its forces and drag, through everything (no contacts). The
// queries (rays, line, sphere and capsule casts, sphere overlaps) are answered against the shapes
// of the enabled colliders of the active objects whose layer is in the mask, nearest first; as in
// the engine, a cast does not hit a collider it starts inside. A mesh collider counts as its
// mesh's box.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode
	{
		Force = 0,
		Impulse = 1,
		VelocityChange = 2,
		Acceleration = 5
	}

	public enum RigidbodyInterpolation
	{
		None = 0,
		Interpolate = 1,
		Extrapolate = 2
	}

	public enum PhysicMaterialCombine
	{
		Average = 0,
		Multiply = 1,
		Minimum = 2,
		Maximum = 3
	}

	[System.Flags]
	public enum CollisionFlags
	{
		None = 0,
		Sides = 1,
		Above = 2,
		Below = 4
	}

	public class PhysicMaterial : Object
	{
		public PhysicMaterial()
		{
		}

		public PhysicMaterial(string name)
		{
			this.name = name;
		}

		public float dynamicFriction { get; set; } = 0.6f;

		public float staticFriction { get; set; } = 0.6f;

		public float bounciness { get; set; }

		public PhysicMaterialCombine frictionCombine { get; set; }

		public PhysicMaterialCombine bounceCombine { get; set; }
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }

		public Vector3 normal { get; set; }

		public float distance { get; set; }

		public Collider collider { get; internal set; }

		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }

		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public class Collider : Component
	{
		[System.NonSerialized]
		private PhysicMaterial m_Material;

		public bool enabled { get; set; } = true;

		public PhysicMaterial sharedMaterial { get; set; }

		// The first use gives this collider its own copy of its physic material, as the engine does.
		public PhysicMaterial material
		{
			get
			{
				if (m_Material == null)
				{
					m_Material = new PhysicMaterial();
					if (sharedMaterial != null)
					{
						m_Material.name = sharedMaterial.name + " (Instance)";
						m_Material.dynamicFriction = sharedMaterial.dynamicFriction;
						m_Material.staticFriction = sharedMaterial.staticFriction;
						m_Material.bounciness = sharedMaterial.bounciness;
						m_Material.frictionCombine = sharedMaterial.frictionCombine;
						m_Material.bounceCombine = sharedMaterial.bounceCombine;
					}
					sharedMaterial = m_Material;
				}
				return m_Material;
			}
			set
			{
				m_Material = value;
				sharedMaterial = value;
			}
		}

		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

		internal virtual Bounds LocalBounds { get { return new Bounds(); } }

		// World box around the collider's shape, from its local box moved by the transform.
		public Bounds bounds
		{
			get
			{
				Bounds local = LocalBounds;
				Bounds world = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
				for (int i = 1; i < 8; i++)
				{
					Vector3 corner = local.min + Vector3.Scale(local.size, new Vector3(i & 1, (i >> 1) & 1, (i >> 2) & 1));
					world.Encapsulate(transform.TransformPoint(corner));
				}
				return world;
			}
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			return Cast(ray.origin, ray.direction.normalized, distance, 0f, ref hitInfo);
		}

		// The cast of a sphere of the given radius (0: a ray) from origin along the unit direction:
		// the distance travelled to the first touch, the surface point and its normal.
		internal bool Cast(Vector3 origin, Vector3 direction, float distance, float radius, ref RaycastHit hit)
		{
			float t;
			Vector3 normal;
			Vector3 a, b;
			float r;
			if (Capsule(out a, out b, out r))
			{
				if (!CastCapsule(origin, direction, a, b, r + radius, out t, out normal))
				{
					return false;
				}
			}
			else if (!CastBox(origin, direction, radius, out t, out normal))
			{
				return false;
			}
			if (t > distance)
			{
				return false;
			}
			hit.distance = t;
			hit.normal = normal;
			hit.point = origin + direction * t - normal * radius;
			hit.collider = this;
			return true;
		}

		// Whether any part of the shape is within radius of the point.
		internal bool Overlaps(Vector3 point, float radius)
		{
			Vector3 a, b;
			float r;
			if (Capsule(out a, out b, out r))
			{
				return (ClosestOnSegment(point, a, b) - point).magnitude <= r + radius;
			}
			Bounds local = LocalBounds;
			Vector3 closest = transform.TransformPoint(local.ClosestPoint(transform.InverseTransformPoint(point)));
			return (closest - point).magnitude <= radius;
		}

		// The round shapes as a segment and a radius in world space (a sphere is a segment of no
		// length); false for a box.
		internal virtual bool Capsule(out Vector3 a, out Vector3 b, out float radius)
		{
			a = b = Vector3.zero;
			radius = 0f;
			return false;
		}

		internal bool Capsule(Vector3 center, float radius, float height, int axis, out Vector3 a, out Vector3 b, out float worldRadius)
		{
			Vector3 scale = transform.lossyScale;
			// A capsule's radius scales here with the largest scale on any axis. Unity takes only
			// the two axes across a capsule, so a capsule stretched along its own axis is thicker
			// here than in Unity.
			float s = Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
			Vector3 half = Vector3.zero;
			half[axis] = Mathf.Max(0f, height * 0.5f - radius);
			a = transform.TransformPoint(center - half);
			b = transform.TransformPoint(center + half);
			worldRadius = radius * s;
			return true;
		}

		private static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
		{
			Vector3 ab = b - a;
			float len = ab.sqrMagnitude;
			return len <= 0f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
		}

		// The local box grown by the radius (in world units along each scaled axis), crossed in
		// local space; the parameter of the affine local ray is the world distance.
		private bool CastBox(Vector3 origin, Vector3 direction, float radius, out float t, out Vector3 normal)
		{
			t = 0f;
			normal = Vector3.zero;
			Bounds box = LocalBounds;
			Vector3 scale = transform.lossyScale;
			Vector3 lo = transform.InverseTransformPoint(origin);
			Vector3 ld = transform.InverseTransformPoint(origin + direction) - lo;
			float enter = float.NegativeInfinity;
			float exit = float.PositiveInfinity;
			int enterAxis = 0;
			for (int i = 0; i < 3; i++)
			{
				float grow = scale[i] != 0f ? radius / Mathf.Abs(scale[i]) : 0f;
				float min = box.min[i] - grow;
				float max = box.max[i] + grow;
				if (Mathf.Abs(ld[i]) < 1e-8f)
				{
					if (lo[i] < min || lo[i] > max)
					{
						return false;
					}
					continue;
				}
				float t1 = (min - lo[i]) / ld[i];
				float t2 = (max - lo[i]) / ld[i];
				if (t1 > t2)
				{
					float swap = t1;
					t1 = t2;
					t2 = swap;
				}
				if (t1 > enter)
				{
					enter = t1;
					enterAxis = i;
				}
				exit = Mathf.Min(exit, t2);
			}
			if (enter > exit || enter < 0f)
			{
				return false;
			}
			Vector3 localNormal = Vector3.zero;
			localNormal[enterAxis] = ld[enterAxis] > 0f ? -1f : 1f;
			t = enter;
			normal = transform.TransformDirection(localNormal).normalized;
			return true;
		}

		private static bool CastCapsule(Vector3 origin, Vector3 direction, Vector3 a, Vector3 b, float r, out float t, out Vector3 normal)
		{
			t = float.PositiveInfinity;
			normal = Vector3.zero;
			if ((ClosestOnSegment(origin, a, b) - origin).magnitude < r)
			{
				return false;
			}
			Vector3 ab = b - a;
			float length = ab.magnitude;
			if (length > 0f)
			{
				// The side of the cylinder between the two caps.
				Vector3 n = ab / length;
				Vector3 dp = direction - n * Vector3.Dot(direction, n);
				Vector3 op = (origin - a) - n * Vector3.Dot(origin - a, n);
				float qa = Vector3.Dot(dp, dp);
				float qb = 2f * Vector3.Dot(op, dp);
				float qc = Vector3.Dot(op, op) - r * r;
				float disc = qb * qb - 4f * qa * qc;
				if (qa > 1e-12f && disc >= 0f)
				{
					float root = (-qb - Mathf.Sqrt(disc)) / (2f * qa);
					float along = Vector3.Dot(origin + direction * root - a, n);
					if (root >= 0f && along >= 0f && along <= length)
					{
						t = root;
					}
				}
			}
			foreach (Vector3 c in new[] { a, b })
			{
				Vector3 oc = origin - c;
				float half = Vector3.Dot(oc, direction);
				float disc = half * half - (Vector3.Dot(oc, oc) - r * r);
				if (disc >= 0f)
				{
					float root = -half - Mathf.Sqrt(disc);
					if (root >= 0f && root < t)
					{
						t = root;
					}
				}
			}
			if (float.IsPositiveInfinity(t))
			{
				return false;
			}
			Vector3 p = origin + direction * t;
			normal = (p - ClosestOnSegment(p, a, b)).normalized;
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }

		public Vector3 size { get; set; } = Vector3.one;

		internal override Bounds LocalBounds { get { return new Bounds(center, size); } }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }

		public float radius { get; set; } = 0.5f;

		internal override Bounds LocalBounds { get { return new Bounds(center, Vector3.one * radius * 2f); } }

		internal override bool Capsule(out Vector3 a, out Vector3 b, out float worldRadius)
		{
			return Capsule(center, radius, 0f, 1, out a, out b, out worldRadius);
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }

		public float radius { get; set; } = 0.5f;

		public float height { get; set; } = 2f;

		// Axis of the capsule: 0 x, 1 y, 2 z.
		public int direction { get; set; } = 1;

		internal override Bounds LocalBounds
		{
			get
			{
				Vector3 size = Vector3.one * radius * 2f;
				size[direction] = Mathf.Max(height, radius * 2f);
				return new Bounds(center, size);
			}
		}

		internal override bool Capsule(out Vector3 a, out Vector3 b, out float worldRadius)
		{
			return Capsule(center, radius, height, direction, out a, out b, out worldRadius);
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }

		internal override Bounds LocalBounds { get { return sharedMesh != null ? sharedMesh.bounds : new Bounds(); } }
	}

	public class CharacterController : Collider
	{
		public Vector3 center { get; set; }

		public float radius { get; set; } = 0.5f;

		public float height { get; set; } = 2f;

		internal override Bounds LocalBounds { get { return new Bounds(center, new Vector3(radius * 2f, Mathf.Max(height, radius * 2f), radius * 2f)); } }

		internal override bool Capsule(out Vector3 a, out Vector3 b, out float worldRadius)
		{
			return Capsule(center, radius, height, 1, out a, out b, out worldRadius);
		}

		// Nothing blocks the move: the object goes the whole way.
		public CollisionFlags Move(Vector3 motion)
		{
			transform.position += motion;
			return CollisionFlags.None;
		}
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }

		public Vector3 angularVelocity { get; set; }

		public float drag { get; set; }

		public float angularDrag { get; set; } = 0.05f;

		public float mass { get; set; } = 1f;

		public bool useGravity { get; set; } = true;

		public bool isKinematic { get; set; }

		public bool detectCollisions { get; set; } = true;

		public float maxAngularVelocity { get; set; } = 7f;

		public RigidbodyInterpolation interpolation { get; set; }

		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		private bool m_Sleeping;

		public void Sleep() { m_Sleeping = true; }

		public void WakeUp() { m_Sleeping = false; }

		public bool IsSleeping() { return m_Sleeping; }

		private Vector3 m_Acceleration;

		public void AddForce(Vector3 force)
		{
			AddForce(force, ForceMode.Force);
		}

		public void AddForce(Vector3 force, ForceMode mode)
		{
			// A sleeping body stays asleep here until WakeUp, so the force waits unused. On a
			// kinematic body, an impulse or velocity change still alters its velocity. Unity wakes
			// a sleeping body when a force is added and ignores forces on a kinematic one.
			velocity += Add(force, mode, ref m_Acceleration);
		}

		// A force or acceleration acts over the next step (added to the acceleration); an impulse or
		// velocity change at once (the change of velocity returned).
		private Vector3 Add(Vector3 amount, ForceMode mode, ref Vector3 acceleration)
		{
			switch (mode)
			{
			case ForceMode.Force: acceleration += amount / mass; return Vector3.zero;
			case ForceMode.Acceleration: acceleration += amount; return Vector3.zero;
			case ForceMode.Impulse: return amount / mass;
			default: return amount;
			}
		}

		private Vector3 m_AngularAcceleration;

		// A torque turns the body as one of unit radius: its angular acceleration is the torque over
		// the mass.
		private void AddAngular(Vector3 torque, ForceMode mode)
		{
			angularVelocity += Add(torque, mode, ref m_AngularAcceleration);
		}

		// One physics step of every active rigidbody that moves: gravity, the forces added since the
		// last step and its constant force change its velocity, drag slows it, and it moves on; the
		// torques likewise change its angular velocity (radians a second, at most
		// maxAngularVelocity), angular drag slows it, and it turns.
		internal static void StepAll(float step)
		{
			foreach (GameObject go in GameObject.SceneObjects())
			{
				Rigidbody body = go.activeInHierarchy ? go.GetComponent<Rigidbody>() : null;
				if ((object)body == null || body.isKinematic || body.m_Sleeping)
				{
					continue;
				}
				ConstantForce constant = go.GetComponent<ConstantForce>();
				if ((object)constant != null && constant.enabled)
				{
					body.m_Acceleration += (constant.force + go.transform.rotation * constant.relativeForce) / body.mass;
					body.m_AngularAcceleration += (constant.torque + go.transform.rotation * constant.relativeTorque) / body.mass;
				}
				Vector3 v = body.velocity + (body.m_Acceleration + (body.useGravity ? Physics.gravity : Vector3.zero)) * step;
				body.velocity = v * Mathf.Max(0f, 1f - body.drag * step);
				body.m_Acceleration = Vector3.zero;
				go.transform.position += body.velocity * step;
				Vector3 w = (body.angularVelocity + body.m_AngularAcceleration * step) * Mathf.Max(0f, 1f - body.angularDrag * step);
				body.angularVelocity = Vector3.ClampMagnitude(w, body.maxAngularVelocity);
				body.m_AngularAcceleration = Vector3.zero;
				if (body.angularVelocity.sqrMagnitude > 0f)
				{
					go.transform.rotation = Quaternion.AngleAxis(body.angularVelocity.magnitude * step * Mathf.Rad2Deg, body.angularVelocity) * go.transform.rotation;
				}
			}
		}

		public void AddTorque(Vector3 torque)
		{
			AddAngular(torque, ForceMode.Force);
		}

		public void AddTorque(Vector3 torque, ForceMode mode)
		{
			AddAngular(torque, mode);
		}

		public void AddRelativeTorque(Vector3 torque)
		{
			AddAngular(transform.rotation * torque, ForceMode.Force);
		}

		public void AddRelativeTorque(Vector3 torque, ForceMode mode)
		{
			AddAngular(transform.rotation * torque, mode);
		}

		/// <summary>
		/// Empty here, so the body is not pushed. Unity pushes it away from the explosion position,
		/// with the force falling off with distance inside the radius.
		/// </summary>
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
		{
		}

		/// <summary>
		/// Empty here. Unity applies the explosion push, lifted by the upwards modifier.
		/// </summary>
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier)
		{
		}

		/// <summary>
		/// Empty here. Unity applies the explosion push in the given force mode.
		/// </summary>
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
		{
		}
	}

	public class ConstantForce : Behaviour
	{
		public Vector3 force { get; set; }

		public Vector3 relativeForce { get; set; }

		public Vector3 torque { get; set; }

		public Vector3 relativeTorque { get; set; }
	}

	public struct JointLimits
	{
		public float min { get; set; }

		public float max { get; set; }
	}

	public class Joint : Component
	{
		public Rigidbody connectedBody { get; set; }

		public float breakForce { get; set; } = Mathf.Infinity;

		public float breakTorque { get; set; } = Mathf.Infinity;
	}

	public class FixedJoint : Joint
	{
	}

	public class HingeJoint : Joint
	{
		public JointLimits limits { get; set; }
	}

	public struct ContactPoint
	{
		public Vector3 point { get; internal set; }

		public Vector3 normal { get; internal set; }
	}

	public class Collision
	{
		public Vector3 relativeVelocity { get; internal set; }

		public Collider collider { get; internal set; }

		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }

		public Transform transform { get { return collider != null ? collider.transform : null; } }

		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }

		public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
	}

	public class ControllerColliderHit
	{
		public Collider collider { get; internal set; }

		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }

		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }

		public Transform transform { get { return collider != null ? collider.transform : null; } }

		public Vector3 point { get; internal set; }

		public Vector3 normal { get; internal set; }

		public Vector3 moveDirection { get; internal set; }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;

		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		public static bool Raycast(Vector3 origin, Vector3 direction, float distance, int layerMask)
		{
			RaycastHit hitInfo;
			return Raycast(origin, direction, out hitInfo, distance, layerMask);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
		{
			RaycastHit[] hits = SphereCastAll(origin, 0f, direction, distance, layerMask);
			hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
			return hits.Length > 0;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray.origin, ray.direction, out hitInfo, Mathf.Infinity, DefaultRaycastLayers); }

		public static RaycastHit[] RaycastAll(Ray ray) { return RaycastAll(ray.origin, ray.direction, Mathf.Infinity, DefaultRaycastLayers); }

		public static RaycastHit[] RaycastAll(Ray ray, float distance, int layerMask) { return RaycastAll(ray.origin, ray.direction, distance, layerMask); }

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance, int layermask) { return SphereCastAll(origin, 0f, direction, distance, layermask); }

		public static bool Linecast(Vector3 start, Vector3 end, int layerMask)
		{
			RaycastHit hitInfo;
			return Linecast(start, end, out hitInfo, layerMask);
		}

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask)
		{
			return Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask);
		}

		public static bool SphereCast(Ray ray, float radius, float distance, int layerMask) { return SphereCastAll(ray.origin, radius, ray.direction, distance, layerMask).Length > 0; }

		// Every collider that the moving sphere touches, nearest first.
		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float distance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			if (direction.sqrMagnitude > 0f)
			{
				Vector3 unit = direction.normalized;
				foreach (Collider c in Colliders(layerMask))
				{
					RaycastHit hit = new RaycastHit();
					if (c.Cast(origin, unit, distance, radius, ref hit))
					{
						hits.Add(hit);
					}
				}
				hits.Sort((RaycastHit x, RaycastHit y) => x.distance.CompareTo(y.distance));
			}
			return hits.ToArray();
		}

		// The capsule between the two points, swept: each collider counts with the nearest of the
		// sweeps of spheres along the capsule's axis.
		public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float distance, int layermask)
		{
			Dictionary<Collider, RaycastHit> nearest = new Dictionary<Collider, RaycastHit>();
			int steps = Mathf.Max(1, Mathf.CeilToInt((point2 - point1).magnitude / Mathf.Max(radius, 0.01f)));
			for (int i = 0; i <= steps; i++)
			{
				foreach (RaycastHit hit in SphereCastAll(Vector3.Lerp(point1, point2, (float)i / steps), radius, direction, distance, layermask))
				{
					RaycastHit known;
					if (!nearest.TryGetValue(hit.collider, out known) || hit.distance < known.distance)
					{
						nearest[hit.collider] = hit;
					}
				}
			}
			List<RaycastHit> hits = new List<RaycastHit>(nearest.Values);
			hits.Sort((RaycastHit x, RaycastHit y) => x.distance.CompareTo(y.distance));
			return hits.ToArray();
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius) { return OverlapSphere(position, radius, DefaultRaycastLayers); }

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
		{
			return Colliders(layerMask).FindAll((Collider c) => c.Overlaps(position, radius)).ToArray();
		}

		private static List<Collider> Colliders(int layerMask)
		{
			List<Collider> result = new List<Collider>();
			foreach (GameObject go in GameObject.SceneObjects())
			{
				if (((1 << go.layer) & layerMask) == 0 || !go.activeInHierarchy)
				{
					continue;
				}
				foreach (Component component in go.ComponentList)
				{
					Collider c = component as Collider;
					if ((object)c != null && c.enabled)
					{
						result.Add(c);
					}
				}
			}
			return result;
		}

		public static void IgnoreCollision(Collider collider1, Collider collider2)
		{
		}	}
}
