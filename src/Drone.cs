using UnityEngine;

/// <summary>
/// A flying drone of either side: the hunter-killer mini's flight and fire between pens. Friendly
/// drones shoot through covers.
/// </summary>
public class Drone : HunterKillerMini
{
	public Drone(GameObject gameObject, LODObject characterPoolObject)
		: base(gameObject, characterPoolObject)
	{
	}
}
