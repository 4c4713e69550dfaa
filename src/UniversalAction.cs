/*
 * Base cut scene command that runs Play on Begin and finishes at once. It also runs Play on
 * OnEffect, or on activation when no CutSceneTrack or Effect parent will trigger it instead.
 */
using UnityEngine;

public abstract class UniversalAction : CutSceneCommand
{
	protected abstract void Play();

	private void OnActivate()
	{
		if (!Util.FindComponentInParents<CutSceneTrack>(base.gameObject) && !Util.FindComponentInParents<Effect>(base.gameObject))
		{
			Play();
		}
	}

	public override void Begin()
	{
		Play();
	}

	public override bool Next()
	{
		return false;
	}

	private void OnEffect()
	{
		Play();
	}
}
