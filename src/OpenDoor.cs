/*
 * When activated, opens the ManualDoor assigned to door.
 */
using UnityEngine;

public class OpenDoor : MonoBehaviour
{
	public ManualDoor door;

	private void OnActivate()
	{
		door.Open();
	}
}
