/*
 * When activated, enables what; a liveSpan of zero or more also destroys it after that many
 * seconds.
 */
using UnityEngine;

public class ShowObject : MonoBehaviour
{
	public GameObject what;

	public float liveSpan = -1f;

	private void Awake()
	{
	}

	private void OnActivate()
	{
		what.SetActive(true);
		if (liveSpan >= 0f)
		{
			Object.Destroy(what, liveSpan);
		}
	}
}
