/*
 * When activated, sends OnTaskCompleted upwards after time seconds.
 */
using UnityEngine;

public class WaitForTime : MonoBehaviour
{
	public float time = 10f;

	private void OnActivate()
	{
		Invoke("Done", time);
	}

	private void Done()
	{
		SendMessageUpwards("OnTaskCompleted");
	}
}
