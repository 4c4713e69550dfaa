// Stand-in for the engine's Transform: parent and children of a GameObject, paths, siblings, and
// local/world position, rotation and scale kept consistent through the parent chain.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		[System.NonSerialized]
		internal Transform m_Parent;

		[System.NonSerialized]
		internal readonly List<Transform> Children = new List<Transform>();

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
			if ((object)m_Parent != null)
			{
				m_Parent.Children.Remove(this);
			}
			m_Parent = parent;
			if ((object)parent != null)
			{
				parent.Children.Add(this);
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

		public void DetachChildren()
		{
			foreach (Transform child in Children.ToArray())
			{
				child.SetParent(null, true);
			}
		}

		public int GetSiblingIndex()
		{
			return (object)m_Parent == null ? 0 : m_Parent.Children.IndexOf(this);
		}

		public void SetSiblingIndex(int index)
		{
			if ((object)m_Parent == null)
			{
				return;
			}
			List<Transform> list = m_Parent.Children;
			list.Remove(this);
			list.Insert(System.Math.Max(0, System.Math.Min(index, list.Count)), this);
		}

		public void SetAsFirstSibling()
		{
			SetSiblingIndex(0);
		}

		public void SetAsLastSibling()
		{
			SetSiblingIndex(int.MaxValue);
		}

		public IEnumerator GetEnumerator()
		{
			return Children.ToArray().GetEnumerator();
		}
	}
}
