using UnityEngine;

/// <summary>
/// A waypoint of the helicopter's route. Its child places are the possible next ones; a place
/// with none sends the route back to the start place's loopPlace.
/// </summary>
public class HelicopterPlace : MonoBehaviour
{
	/// <summary>
	/// How near the helicopter must come for the place to count as reached.
	/// </summary>
	public float precision = 1f;

	/// <summary>
	/// The flying speed toward this place; it blends from the previous place's on the way.
	/// </summary>
	public float speed = 10f;

	public bool attackPoint;

	public HelicopterPlace loopPlace;
}
