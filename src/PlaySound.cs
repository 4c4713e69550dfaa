/*
 * A UniversalAction with sound, loop and 3D settings whose Play does nothing.
 */
using UnityEngine;

public class PlaySound : UniversalAction
{
	public string sound = string.Empty;

	public bool loop;

	public bool is3d;

	protected override void Play()
	{
	}
}
