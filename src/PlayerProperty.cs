/*
 * Float event property whose value is always 0 and whose text is "unknown".
 */
using UnityEngine;

public class PlayerProperty : HdEventProperty
{
	public PlayerProperty(string name) : base(name, eType.Float)
	{

	}

	public override string ToString()
	{
		return "unknown";
	}
    public override float AsFloat()
	{
		return 0;
	}
}
