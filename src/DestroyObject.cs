/*
 * When activated, destroys the GameObject assigned to what.
 */
using UnityEngine;

public class DestroyObject : MonoBehaviour
{
	public GameObject what;

	private void Awake()
	{
	}

	private void OnActivate()
	{
		Object.Destroy(what);
	}
}
