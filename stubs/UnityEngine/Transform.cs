// Stand-in for the engine's Transform: parent and children of a GameObject, paths, siblings, and
// local/world position, rotation and scale kept consistent through the parent chain.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space
	{
		World,
		Self
	}

	public class Transform : Component, IEnumerable
	{
		[System.NonSerialized]
		internal Transform m_Parent;

		[System.NonSerialized]
		internal readonly List<Transform> Children = new List<Transform>();

		private Vector3 m_LocalPosition = Vector3.zero;

		private Quaternion m_LocalRotation = Quaternion.identity;

		private Vector3 m_LocalScale = Vector3.one;

		public bool hasChanged { get; set; }

		public Vector3 localPosition
		{
			get { return m_LocalPosition; }
			set
			{
				m_LocalPosition = value;
				hasChanged = true;
			}
		}

		public Quaternion localRotation
		{
			get { return m_LocalRotation; }
			set
			{
				// As the engine's, a rotation is kept normalized, and one of no length is none.
				float length = Mathf.Sqrt(value.x * value.x + value.y * value.y + value.z * value.z + value.w * value.w);
				m_LocalRotation = length < 1E-6f ? Quaternion.identity : new Quaternion(value.x / length, value.y / length, value.z / length, value.w / length);
				hasChanged = true;
			}
		}

		public Vector3 localScale
		{
			get { return m_LocalScale; }
			set
			{
				m_LocalScale = value;
				hasChanged = true;
			}
		}

		public Vector3 localEulerAngles
		{
			get { return m_LocalRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		public Vector3 position
		{
			get { return (object)m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
			set { localPosition = (object)m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return (object)m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
			set { localRotation = (object)m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale
		{
			get { return (object)m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
			set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
			set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
				return (object)m_Parent == null ? local : m_Parent.localToWorldMatrix * local;
			}
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get { return localToWorldMatrix.inverse; }
		}

		public Vector3 TransformPoint(Vector3 position)
		{
			Vector3 p = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, position);
			return (object)m_Parent == null ? p : m_Parent.TransformPoint(p);
		}

		public Vector3 TransformPoint(float x, float y, float z)
		{
			return TransformPoint(new Vector3(x, y, z));
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 p = (object)m_Parent == null ? position : m_Parent.InverseTransformPoint(position);
			return Divide(Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition), m_LocalScale);
		}

		public Vector3 InverseTransformPoint(float x, float y, float z)
		{
			return InverseTransformPoint(new Vector3(x, y, z));
		}

		public Vector3 TransformDirection(Vector3 direction)
		{
			return rotation * direction;
		}

		public Vector3 TransformDirection(float x, float y, float z)
		{
			return TransformDirection(new Vector3(x, y, z));
		}

		public Vector3 InverseTransformDirection(Vector3 direction)
		{
			return Quaternion.Inverse(rotation) * direction;
		}

		public Vector3 InverseTransformDirection(float x, float y, float z)
		{
			return InverseTransformDirection(new Vector3(x, y, z));
		}

		private static Vector3 Divide(Vector3 v, Vector3 scale)
		{
			return new Vector3(scale.x == 0f ? 0f : v.x / scale.x, scale.y == 0f ? 0f : v.y / scale.y, scale.z == 0f ? 0f : v.z / scale.z);
		}

		public void Translate(Vector3 translation)
		{
			Translate(translation, Space.Self);
		}

		public void Translate(Vector3 translation, Space relativeTo)
		{
			position += relativeTo == Space.World ? translation : TransformDirection(translation);
		}

		public void Translate(float x, float y, float z)
		{
			Translate(new Vector3(x, y, z), Space.Self);
		}

		public void Translate(float x, float y, float z, Space relativeTo)
		{
			Translate(new Vector3(x, y, z), relativeTo);
		}

		public void Translate(Vector3 translation, Transform relativeTo)
		{
			position += (object)relativeTo == null ? translation : relativeTo.TransformDirection(translation);
		}

		public void Rotate(Vector3 eulerAngles)
		{
			Rotate(eulerAngles, Space.Self);
		}

		public void Rotate(Vector3 eulerAngles, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulerAngles);
			if (relativeTo == Space.Self)
			{
				localRotation = m_LocalRotation * q;
			}
			else
			{
				rotation = q * rotation;
			}
		}

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
		}

		public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
		{
			Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
		}

		public void Rotate(Vector3 axis, float angle)
		{
			Rotate(axis, angle, Space.Self);
		}

		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			if (relativeTo == Space.Self)
			{
				localRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis);
			}
			else
			{
				rotation = Quaternion.AngleAxis(angle, axis) * rotation;
			}
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		// The older form: turns about a world axis through the transform's own position, by an
		// angle in radians.
		public void RotateAround(Vector3 axis, float angle)
		{
			rotation = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, axis) * rotation;
		}

		public void LookAt(Transform target)
		{
			LookAt(target.position, Vector3.up);
		}

		public void LookAt(Transform target, Vector3 worldUp)
		{
			LookAt(target.position, worldUp);
		}

		public void LookAt(Vector3 worldPosition)
		{
			LookAt(worldPosition, Vector3.up);
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 direction = worldPosition - position;
			if (direction != Vector3.zero)
			{
				rotation = Quaternion.LookRotation(direction, worldUp);
			}
		}

		public Transform parent
		{
			get { return m_Parent; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if ((object)parent == m_Parent)
			{
				return;
			}
			for (Transform p = parent; (object)p != null; p = p.m_Parent)
			{
				if ((object)p == this)
				{
					Debug.LogError("Can't parent a transform to itself or its child.");
					return;
				}
			}
			bool wasActive = gameObject.activeInHierarchy;
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			if ((object)m_Parent != null)
			{
				m_Parent.Children.Remove(this);
			}
			m_Parent = parent;
			if ((object)parent != null)
			{
				parent.Children.Add(this);
			}
			if (worldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
				localScale = (object)parent == null ? worldScale : Divide(worldScale, parent.lossyScale);
			}
			bool nowActive = gameObject.activeInHierarchy;
			if (wasActive != nowActive)
			{
				gameObject.ActivationChanged(nowActive);
			}
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while ((object)t.m_Parent != null)
				{
					t = t.m_Parent;
				}
				return t;
			}
		}

		public int childCount
		{
			get { return Children.Count; }
		}

		public Transform GetChild(int index)
		{
			// An index outside 0 to childCount - 1 throws the list's ArgumentOutOfRangeException
			// in this stub. Unity reports a "Transform child out of bounds" error instead.
			return Children[index];
		}

		// A descendant by name or by path "a/b/c" of names.
		public Transform Find(string name)
		{
			if (name == null)
			{
				return null;
			}
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				if (part.Length == 0)
				{
					continue;
				}
				Transform next = null;
				foreach (Transform child in t.Children)
				{
					if (child.name == part)
					{
						next = child;
						break;
					}
				}
				if ((object)next == null)
				{
					return null;
				}
				t = next;
			}
			return t;
		}

		public Transform FindChild(string name)
		{
			return Find(name);
		}

		public bool IsChildOf(Transform parent)
		{
			for (Transform t = this; (object)t != null; t = t.m_Parent)
			{
				if ((object)t == parent)
				{
					return true;
				}
			}
			return false;
		}

		public IEnumerator GetEnumerator()
		{
			// The children are copied before the loop starts, so children added, removed or
			// reparented during a foreach do not change that loop. Unity's enumerator reads each
			// child by index as it goes, so there such changes are seen mid-loop.
			return Children.ToArray().GetEnumerator();
		}
	}
}
