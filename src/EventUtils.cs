using System;
using System.Collections.Generic;

public static class EventUtils
{
	/// <summary>
	/// Scratch buffer shared by every call. It caps the candidate list at 512 entries.
	/// </summary>
	private static int[] ms_idBuffer = new int[512];
	
	public static T GetRandomLocator<T>(string[] tags, bool useGlobalTags) where T : Locator
	{
		LocatorManager manager = Singleton<MissionManager>.Instance.CurrentSceneInfo.LocatorManager;
		List<T> list = manager.FilterList<T>(tags);
		return GetRandomLocator(list, useGlobalTags);
	}

	/// <summary>
	/// Returns null for a null or empty list. Otherwise picks at random, either from the whole list or only
	/// from locators whose Stage equals the current mission stage.
	/// </summary>
	public static T GetRandomLocator<T>(List<T> list, bool useGlobalTags) where T : Locator
	{
		if (list == null || list.Count == 0)
		{
			return null;
		}
		
		int randompos;
		if (useGlobalTags)
		{
			// Random.Range with int bounds excludes the upper bound, so the index stays in
			// 0..Count-1.
			randompos = UnityEngine.Random.Range(0, list.Count);
			return list[randompos];
		}

		int currentStage = Singleton<MissionManager>.Instance.CurrentMission.CurrentStage;
		int numOfValidPos = 0;

		HdDebug.Assert(list.Count <= ms_idBuffer.Length);
		for (int i = 0; i < list.Count; ++i)
		{
			T locator = list[i];
			if (locator.Stage != currentStage)
			{
				continue;
			}

			ms_idBuffer[numOfValidPos++] = i;
		}

		// With no locators on the current stage there is nothing to pick from.
		if (numOfValidPos == 0)
		{
			return null;
		}
		int randomid = UnityEngine.Random.Range(0, numOfValidPos);
		int index = ms_idBuffer[randomid];

		T usepos = list[index];
		return usepos;
	}

	// Characters can have tags and they are used in events. You can create properties based on those tags.
	public static void SetCharacterTags(Character character, string[] tags, HdEventPropertyManager propertyManager)
	{
		for (int i = 0; i < tags.Length; ++i)
		{
			// Tags are lowercased and trimmed before lookup, so " Boss" and "boss" share the same
			// properties, e.g. "boss.count" and "boss.health%".
			string tag = tags[i].ToLower().Trim();

			CharacterPropertyCount count = CreateOrGetProperty<CharacterPropertyCount>(propertyManager, tag, "count");
			count.LinkCharacter(character);

			CharacterPropertyAverageHealthPercentage percentage = CreateOrGetProperty<CharacterPropertyAverageHealthPercentage>(propertyManager, tag, "health%");
			percentage.LinkCharacter(character);
		}

		// The raw, unnormalised tags are what get stored on the character.
		character.SetTags(tags);
	}

	// Helper function to get property with certain attribute as a name.
	private static T CreateOrGetProperty<T>(HdEventPropertyManager propertyManager, string name, string attribute) where T : CharacterProperty
	{
		string propertyName = string.Format("{0}.{1}", name, attribute);

		HdEventProperty property = propertyManager.GetProperty(propertyName);
		T typedProperty = null;
		if (property != null)
		{
			typedProperty = property as T;
			// A name already used by a property of a different type cannot be reused as a
			// character tag.
			HdDebug.Assert(typedProperty != null, string.Format("A property already called '{0}' with type {1} is in use so it cannot be used as a character tag.", propertyName, property.GetType()));
			return typedProperty;
		}
		
		typedProperty = (T)Activator.CreateInstance(typeof(T), propertyName);
		propertyManager.AddProperty(propertyName, typedProperty);
		return typedProperty;
	}
}
