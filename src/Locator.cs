/*
 * Base for placement points that carry comma-separated tags, links to connected Locators and a
 * list of dynamically attached children. Each one also takes a stage number from the nearest
 * StageId in its parents, or 0 if there is none. Tags are stored as hashes of the lowercased,
 * trimmed entries, so ContainsTag compares integers. Subclasses decide occupancy through
 * IsFreeToOccupy, which HasFreeConnectors and GetRandomConnector apply to each connector.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class Locator : MonoBehaviourExt
{
	public string tags;

	public Locator[] connectors;

	public float waitTime;

	private int[] m_tagHashes;

	private int m_stage;

	private List<GameObjectLocatorLink> m_dynamicChildList;

	public int Stage
	{
		get
		{
			return m_stage;
		}
	}

	public int[] TagHashes
	{
		get
		{
			return m_tagHashes;
		}
	}

	public string Tags
	{
		get
		{
			return tags;
		}
	}

	protected virtual void Awake()
	{
		InitialiseTags();
		InitialiseStage();
	}

	/// <summary>
	/// Repeats the Awake setup on demand, rereading tags and stage; this replaces any value set
	/// through SetStage.
	/// </summary>
	public void ExternalInitialize()
	{
		InitialiseTags();
		InitialiseStage();
	}

	private void InitialiseStage()
	{
		StageId componentInParent = GetComponentInParent<StageId>();
		if (componentInParent != null)
		{
			m_stage = componentInParent.Stage;
		}
		else
		{
			m_stage = 0;
		}
	}

	private void InitialiseTags()
	{
		m_tagHashes = null;
		char[] separator = new char[1] { ',' };
		if (!string.IsNullOrEmpty(tags))
		{
			// Example: "Door, Exit" splits into "door" and " exit", which are trimmed to "door"
			// and "exit" before hashing.
			string[] array = tags.ToLower().Split(separator);
			if (array != null)
			{
				m_tagHashes = new int[array.Length];
				for (int i = 0; i < array.Length; i++)
				{
					m_tagHashes[i] = array[i].Trim().GetHashCode();
				}
			}
		}
	}

	public bool HasFreeConnectors()
	{
		if (connectors.Length == 0)
		{
			return false;
		}
		for (int i = 0; i < connectors.Length; i++)
		{
			if (connectors[i].IsFreeToOccupy())
			{
				return true;
			}
		}
		return false;
	}

	public void SetTags(string[] tags)
	{
		this.tags = string.Join(",", tags);
		InitialiseTags();
	}

	public void SetStage(int stageId)
	{
		m_stage = stageId;
	}

	public bool ContainsTag(string tag)
	{
		if (tag == null)
		{
			return false;
		}
		if (m_tagHashes == null)
		{
			return false;
		}
		// The query is lowercased but not trimmed before hashing.
		int hashCode = tag.ToLower().GetHashCode();
		for (int i = 0; i < m_tagHashes.Length; i++)
		{
			if (m_tagHashes[i] == hashCode)
			{
				return true;
			}
		}
		return false;
	}

	public abstract bool IsFreeToOccupy();

	public virtual Locator GetRandomConnector()
	{
		if (connectors.Length == 0)
		{
			return null;
		}
		// Only connectors free at this moment are candidates, and null is returned when none is
		// free.
		List<Locator> list = new List<Locator>();
		for (int i = 0; i < connectors.Length; i++)
		{
			if (connectors[i].IsFreeToOccupy())
			{
				list.Add(connectors[i]);
			}
		}
		if (list.Count == 0)
		{
			return null;
		}
		return Util.RandomFrom(list);
	}

	public virtual void OnGameObjectChanged(Locator newLocator)
	{
		TransferChildrenToNewOwner(newLocator);
	}

	private void TransferChildrenToNewOwner(Locator newLocator)
	{
		if (m_dynamicChildList != null)
		{
			foreach (GameObjectLocatorLink item in m_dynamicChildList)
			{
				// SetLocator must run first because AddDynamicChild asserts that the link already
				// points at its new owner. The list is then dropped, so the old owner keeps no
				// children.
				item.SetLocator(newLocator);
				newLocator.AddDynamicChild(item);
			}
			m_dynamicChildList = null;
		}
	}

	public virtual void AddDynamicChild(GameObjectLocatorLink link)
	{
		HdDebug.Assert(link.Locator == this);
		if (m_dynamicChildList == null)
		{
			m_dynamicChildList = new List<GameObjectLocatorLink>();
		}
		m_dynamicChildList.Add(link);
		HdGameObjectUtils.AddChild(gameObject, link.GameObject);
	}

	public virtual void RemoveDynamicChild(GameObjectLocatorLink link)
	{
		bool flag = true;
		HdDebug.Assert(m_dynamicChildList != null);
		HdDebug.Assert(link.Locator == this);
		HdDebug.Assert(m_dynamicChildList.Contains(link) == flag);
		// Only the list entry is removed; the AddChild call made in AddDynamicChild is not undone
		// here.
		m_dynamicChildList.Remove(link);
	}
}
