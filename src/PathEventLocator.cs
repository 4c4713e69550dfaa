using UnityEngine;

/// <summary>
/// A path locator that, when the player passes it, activates its targets the way doors and
/// switches are activated (the OnActivate message).
/// </summary>
public class PathEventLocator : HdPathLocator
{
	public GameObject[] targets = new GameObject[0];

	public void ExecuteEvent()
	{
		foreach (GameObject target in targets)
		{
			if (target != null)
			{
				target.SendMessage("OnActivate", SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
