/*
 * On activation, waits initialDelay seconds. It then broadcasts OnEffect through its hierarchy and
 * enables emission on each ParticleSystem found by GetComponentsInChildren and plays it.
 */
using UnityEngine;

public class Effect : MonoBehaviour
{
	public float initialDelay;

	private void OnActivate()
	{
		Invoke("Play", initialDelay);
	}

	private void Play()
	{
		BroadcastMessage("OnEffect", SendMessageOptions.DontRequireReceiver);
		ParticleSystem[] componentsInChildren = GetComponentsInChildren<ParticleSystem>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			componentsInChildren[i].enableEmission = true;
			componentsInChildren[i].Play();
		}
	}
}
