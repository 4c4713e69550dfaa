/*
 * Forwards an animation-event callback to the ResistanceBaseScreen on the parent object, and only
 * while that screen's object is active.
 */
using UnityEngine;


public class Flicker : MonoBehaviour
{
    private ResistanceBaseScreen rbs;

	/// <summary>
	/// The parent lookup runs once; if the parent has no such component, rbs stays null and later
	/// events are ignored.
	/// </summary>
	private void Awake()
	{
        rbs = transform.parent.GetComponent<ResistanceBaseScreen>();
	}

	//from OnAnimationFinished() animation event
	public void OnAnimationFinished()
	{
        if (rbs != null && rbs.gameObject.activeSelf)
            rbs.OnFlickerAnimDone();
	}



}
