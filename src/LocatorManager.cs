/*
 * Indexes scene Locator objects by the integer hashes of their tags, so they can be fetched by tag
 * and filtered by component type. Parse wipes the index and rebuilds it from every Locator in the
 * loaded scene, while Add and Remove update it one locator at a time. Lookups return null rather
 * than an empty list when nothing matches.
 */
using UnityEngine;
using System.Collections.Generic;


public class LocatorManager
{
	/// <summary>
	/// Maps a tag hash to the locators carrying that tag. A locator with several tags sits in
	/// several lists, and a list stays in the map after it is emptied.
	/// </summary>
	private Dictionary<int,List<Locator>> m_locatorDict;
	
	public LocatorManager() 
	{
		m_locatorDict = new Dictionary<int,List<Locator>>();
	}
	
	public enum eType {
		Invalid = -1,
		SpawnGeneral = 0,
		SpawnDrone,
		SpawnHostage,
		CoverEnemy,
		CoverPlayer,
		Character,
		Pen,
		Dummy,
		EnvironmentEffect,
		Count
	}
	
	public void Clear() 
	{
		m_locatorDict.Clear();
	}
	
	public void Parse() 
	{
		Clear();
		
		Locator[] locators = GameObject.FindObjectsOfType<Locator>();
		foreach(Locator locator in locators)
		{
			Add(locator);
		}
	}
	
	public eType GetLocatorType(Locator locator)
	{
		// The checks run in order and the first match wins, so a locator that passes several of
		// them gets the earliest type. One that matches none stays Invalid and trips the assert.
		eType type = LocatorManager.eType.Invalid;
		if(locator is CharacterLocator)
		{
			type = eType.Character;			
		}
		else if(locator is PlayerDroneSpawn)
		{
			type = eType.SpawnDrone;			
		}
		else if(locator is Spawn)
		{
			type = eType.SpawnGeneral;			
		}
		else if(locator is EnemyCover)
		{
			type = eType.CoverEnemy;			
		}
		else if(locator is PlayerCover)
		{
			type = eType.CoverPlayer;			
		}		
		else if(locator is HdPen)
		{
			type = eType.Pen;			
		}
		else if(locator is EnvironmentEffect)
		{
			type = eType.EnvironmentEffect;			
		}
		else if(locator is DummyLocator)
		{
			type = eType.Dummy;			
		}

		HdDebug.Assert(type != LocatorManager.eType.Invalid, string.Format("Unknown locator type {0}", locator.GetType()));
		
		return type;
	}
	
	
	public void Add(Locator locator) 
	{
		int[] hashes = locator.TagHashes;
		// A locator without tag hashes is never indexed.
		if(hashes == null)
			return;
		
		foreach(int hash in hashes)
		{
			List<Locator> list = null;
			
			if(!m_locatorDict.TryGetValue(hash, out list))
			{
				list = new List<Locator>();
				m_locatorDict.Add(hash, list);
			}
			
			HdDebug.Assert(!list.Contains(locator));
			list.Add(locator);
		}
		
	}
		
	
	public void Remove(Locator locator) 
	{
		bool itemShouldExist = true;
		
		int[] hashes = locator.TagHashes;
		if(hashes == null)
			return;

		foreach(int hash in hashes)
		{
			List<Locator> list = null;

			if (!m_locatorDict.TryGetValue(hash, out list))
			{
				HdDebug.Assert(false, "Cannot find locator list for locator");
			}
			
			HdDebug.Assert(list.Contains(locator)==itemShouldExist);
			list.Remove(locator);

		}
		
	}	
	
	
	public List<T> FilterList<T>(string[] tags) where T:Locator 
	{
		List<T> list = new List<T>();
		
		foreach(string tag in tags)
		{
			List<T> newList = FilterList<T>(tag);
			if(newList != null)
				list.AddRange(newList);
		}
		
		// Results are appended tag by tag, so a locator carrying two of the requested tags appears
		// twice.
		if(list.Count==0)
			return null;
		
		return list;
	}
	
	public List<T> FilterList<T>(string tag) where T:Locator 
	{
		bool itemShouldExist = true;
		
		List<T> outList = new List<T>();
		
		List<Locator> list = null;
		// For example, " Cover " is looked up by the hash of "cover", so only locators whose
		// stored hash came from that same form are found.
		string lowerCaseTag = tag.Trim().ToLower();
		
		if(!m_locatorDict.TryGetValue(lowerCaseTag.GetHashCode(), out list))
			return null;
		
		int len = list.Count;
		
		for(int i=0;i<len;i++)
		{
			Locator locator = list[i];

			if(!(locator is T))
				continue;
			HdDebug.Assert(locator.ContainsTag(tag)==itemShouldExist);

			T item = locator as T;
			
			// Matches are de-duplicated by object name, so two distinct locators that share a name
			// yield only the first one.
			if(outList.Find(a => a.name == item.name))
			{
				HdDebug.Assert(outList.Find(a => a.name == item.name), " Duplicate entry of Locator " + item.name);
				continue;
			}
			
			outList.Add(item);
		}
		
		if(outList.Count==0)
			return null;
		
		return outList;
	}

	private void AddMessage(string text)
	{
		DebugLog.Print(DebugLog.Type.System, string.Format("LocatorMan: {0}", text));
	}

}
