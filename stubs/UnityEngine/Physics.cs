// Stand-in for the game engine's physics types (4.x scripting API): colliders, rigidbodies and
// character controllers hold their settings; nothing is simulated and every physics query finds no hit.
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
			return false;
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

		public void AddForce(Vector3 force)
		{
		}

		public void AddForce(Vector3 force, ForceMode mode)
		{
		}

		public void AddTorque(Vector3 torque)
		{
		}

		public void AddTorque(Vector3 torque, ForceMode mode)
		{
		}

		public void AddRelativeTorque(Vector3 torque)
		{
		}

		public void AddRelativeTorque(Vector3 torque, ForceMode mode)
		{
		}

		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
		{
		}

		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier)
		{
		}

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

		public static bool Raycast(Vector3 origin, Vector3 direction, float distance, int layerMask) { return false; }

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray.origin, ray.direction, out hitInfo, Mathf.Infinity, DefaultRaycastLayers); }

		public static RaycastHit[] RaycastAll(Ray ray) { return new RaycastHit[0]; }

		public static RaycastHit[] RaycastAll(Ray ray, float distance, int layerMask) { return new RaycastHit[0]; }

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance, int layermask) { return new RaycastHit[0]; }

		public static bool Linecast(Vector3 start, Vector3 end, int layerMask) { return false; }

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static bool SphereCast(Ray ray, float radius, float distance, int layerMask) { return false; }

		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float distance, int layerMask) { return new RaycastHit[0]; }

		public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float distance, int layermask) { return new RaycastHit[0]; }

		public static Collider[] OverlapSphere(Vector3 position, float radius) { return new Collider[0]; }

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) { return new Collider[0]; }

		public static void IgnoreCollision(Collider collider1, Collider collider2)
		{
		}	}
}
