/*
 * On OnEffect, the UI fader fades in when inOrOut is true and out otherwise, using duration and
 * color.
 */
using UnityEngine;

public class Fade : MonoBehaviour
{
	public bool inOrOut = true;

	public float duration = 3f;

	public Color color = Color.white;

	private void OnEffect()
	{
		if (inOrOut)
		{
			Main.Instance.Nui.fader.FadeIn(duration, color);
		}
		else
		{
			Main.Instance.Nui.fader.FadeOut(duration, color);
		}
	}
}
