/*
 * Event properties whose values come from a list of linked characters. Linking adds a character to
 * the list and registers the property on that character; unlinking removes it from the list. The
 * health subclass adds each character's healthTotal when it is linked, then reports the linked
 * characters' current health as a percentage of that sum. The count subclass reports how many
 * characters are linked.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterProperty : HdEventProperty
{
	/// <summary>
	/// Shared by both subclasses, which read it on each value request, so values follow links and
	/// unlinks at once.
	/// </summary>
	protected List<Character> m_list;

	public CharacterProperty(string name, eType type) : base(name, type)
	{
		m_list = new List<Character>();
	}

	public virtual void LinkCharacter(Character character)
	{
		m_list.Add(character);
		character.AddProperty(this);
	}

	public virtual void UnlinkCharacter(Character character)
	{
		HdDebug.Assert(m_list.Contains(character));
		m_list.Remove(character);
	}
}

public class CharacterPropertyAverageHealthPercentage : CharacterProperty
{
	// This value is used to make sure HP percentages are calculated correctly
	private float m_totalHealth;

	public CharacterPropertyAverageHealthPercentage(string name) : base(name, eType.Float)
	{
		m_totalHealth = 0f;
	}

	public override string ToString()
	{
		return "unknown";
	}

	public override void LinkCharacter(Character character)
	{
		base.LinkCharacter(character);
		// The denominator only grows here and is fixed at link time; later changes to a
		// character's healthTotal are not picked up.
		m_totalHealth += character.healthTotal;
	}

	public override float AsFloat()
	{
		// Prevents division by zero when nothing is linked or every linked total is zero.
		if (m_totalHealth == 0)
		{
			return 0;
		}

		float total = 0;
		foreach (Character character in m_list)
		{
			total += character.health;
		}
		
		// Example: totals 100 and 100, current health 50 and 100, giving 150*100/200 = 75.
		float percentage = total*100/m_totalHealth;
		return percentage;
	}
}

public class CharacterPropertyCount : CharacterProperty
{
	public CharacterPropertyCount(string name) : base(name, eType.Int)
	{
	}

	public override string ToString()
	{
		return "unknown";
	}

	public override int AsInt()
	{
		return m_list.Count;
	}
}
