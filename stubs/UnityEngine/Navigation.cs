// Stand-in for the game engine's navigation types (4.x scripting API, namespace UnityEngine). No navigation
// mesh is loaded: the ground is open, so every point is on the mesh, a ray meets no edge and a path is the
// straight line. An agent with a path goes along it at its speed each frame (its velocity), moving its
// object itself when it updates the position, else leaving that to its Animator's root motion.
namespace UnityEngine
{
	public enum NavMeshPathStatus
	{
		PathComplete = 0,
		PathPartial = 1,
		PathInvalid = 2
	}

	public enum ObstacleAvoidanceType
	{
		NoObstacleAvoidance = 0,
		LowQualityObstacleAvoidance = 1,
		MedQualityObstacleAvoidance = 2,
		GoodQualityObstacleAvoidance = 3,
		HighQualityObstacleAvoidance = 4
	}

	public struct NavMeshHit
	{
		public Vector3 position { get; set; }

		public Vector3 normal { get; set; }

		public float distance { get; set; }

		public int mask { get; set; }

		public bool hit { get; set; }
	}

	public sealed class NavMeshPath
	{
		internal Vector3[] m_Corners = new Vector3[0];

		public Vector3[] corners { get { return (Vector3[])m_Corners.Clone(); } }

		public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;

		internal void ClearCorners()
		{
			m_Corners = new Vector3[0];
			status = NavMeshPathStatus.PathInvalid;
		}
	}

	public static class NavMesh
	{
		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int allowedMask)
		{
			hit = new NavMeshHit();
			hit.position = sourcePosition;
			hit.normal = Vector3.up;
			hit.mask = allowedMask;
			hit.hit = true;
			return true;
		}

		// True when the line meets an edge of the mesh; the mesh has none here.
		public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int passableMask)
		{
			hit = new NavMeshHit();
			hit.position = targetPosition;
			hit.distance = Vector3.Distance(sourcePosition, targetPosition);
			hit.mask = passableMask;
			return false;
		}

		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int passableMask, NavMeshPath path)
		{
			path.m_Corners = new Vector3[] { sourcePosition, targetPosition };
			path.status = NavMeshPathStatus.PathComplete;
			return true;
		}
	}

	public class NavMeshAgent : Behaviour
	{
		private NavMeshPath m_Path = new NavMeshPath();
		private Vector3 m_Destination;
		private bool m_Stopped;

		public float speed { get; set; } = 3.5f;

		public float angularSpeed { get; set; } = 120f;

		public float acceleration { get; set; } = 8f;

		public float radius { get; set; } = 0.5f;

		public float height { get; set; } = 2f;

		public bool autoRepath { get; set; } = true;

		public bool updatePosition { get; set; } = true;

		public bool updateRotation { get; set; } = true;

		public ObstacleAvoidanceType obstacleAvoidanceType { get; set; } = ObstacleAvoidanceType.HighQualityObstacleAvoidance;

		public Vector3 velocity { get; set; }

		public bool pathPending { get { return false; } }

		public bool hasPath { get { return m_Path.status == NavMeshPathStatus.PathComplete; } }

		public NavMeshPathStatus pathStatus { get { return m_Path.status; } }

		public Vector3 destination
		{
			get { return m_Destination; }
			set { SetDestination(value); }
		}

		// Towards the destination at full speed while the agent has a path and is not stopped.
		public Vector3 desiredVelocity
		{
			get
			{
				if (!hasPath || m_Stopped) return Vector3.zero;
				return (m_Destination - transform.position).normalized * speed;
			}
		}

		public bool SetDestination(Vector3 target)
		{
			m_Destination = target;
			m_Stopped = false;
			return NavMesh.CalculatePath(transform.position, target, -1, m_Path);
		}

		public void ResetPath() { m_Path.ClearCorners(); }

		public void Stop() { m_Stopped = true; }

		public void Move(Vector3 offset) { transform.position += offset; }

		// One frame of the agents' travel: towards the destination at full speed, stopping on it.
		internal static void StepAll(float deltaTime)
		{
			foreach (GameObject go in GameObject.SceneObjects())
			{
				NavMeshAgent agent = go.activeInHierarchy ? go.GetComponent<NavMeshAgent>() : null;
				if ((object)agent == null || !agent.enabled)
				{
					continue;
				}
				Vector3 toGo = agent.m_Destination - go.transform.position;
				toGo.y = 0f;
				float step = agent.speed * deltaTime;
				if (!agent.hasPath || agent.m_Stopped || toGo.magnitude <= Mathf.Max(step, 0.01f))
				{
					agent.velocity = Vector3.zero;
					if (agent.hasPath && !agent.m_Stopped && agent.updatePosition)
					{
						go.transform.position += toGo;
					}
					continue;
				}
				agent.velocity = toGo.normalized * agent.speed;
				if (agent.updatePosition)
				{
					go.transform.position += agent.velocity * deltaTime;
				}
			}
		}
	}

	public class NavMeshObstacle : Behaviour
	{
		public float radius { get; set; } = 0.5f;

		public float height { get; set; } = 2f;
	}
}
