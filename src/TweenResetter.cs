/*
 * Each time this component is enabled, it resets and then plays the UITweener on every listed
 * transform.
 */
using System.Collections.Generic;
using UnityEngine;

public class TweenResetter : MonoBehaviour
{
	[SerializeField] List<Transform> _transforms = new List<Transform>();

	void OnEnable()
	{
		foreach (Transform t in _transforms)
		{
			UITweener tween = t.GetComponent<UITweener>();
			tween.Reset();
			tween.Play( true );
		}
	}
}
