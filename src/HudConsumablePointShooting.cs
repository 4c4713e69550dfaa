/*
 * Adds an _isAvailable gate on top of the base readiness check, which both the button press and
 * the per-frame refresh use.
 */
using UnityEngine;

public class HudConsumablePointShooting : HudConsumable
{
	public UIAnimation flashingAnimation;
	
	private bool _isAvailable = true;
	
	protected override bool IsReadyToConsume()
	{
		return _isAvailable && base.IsReadyToConsume();
	}
}
