using UnityEngine;

/*
Class that can close any manual door through an external event. 
*/

public class CloseDoor : MonoBehaviour 
{
	public ManualDoor door;

	/// <summary>
	/// Called by name through a SendMessage-style activation event.
	/// </summary>
	private void OnActivate()
	{
		door.Close();
	}
}
