using System.Collections.Generic;

/// <summary>
/// A point enemies enter the level at. The flags reserve it for one kind of arrival; a jump spawn
/// throws the character toward its first cover with the two jump velocities.
/// </summary>
public class Spawn : Locator
{
	public bool jump;

	public bool drone;

	public bool onslaught;

	public bool chicken;

	public bool helicopter;

	public float jumpVelocityUpwards = 5f;

	public float jumpVelocityHorizontal = 5f;

	/// <summary>
	/// Covers this spawn serves alone; spawns with covers of their own are not drawn at random.
	/// </summary>
	public List<Cover> covers = new List<Cover>();

	public override bool IsFreeToOccupy()
	{
		return true;
	}
}
