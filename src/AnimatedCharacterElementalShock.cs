using UnityEngine;

/// <summary>
/// Base of the elemental shocks (heat, electricity...) shown on a character: each kind gives the
/// colour of its light and the emitter that animates it.
/// </summary>
public class AnimatedCharacterElementalShock : MonoBehaviour
{
	protected virtual Color GetDynamicLightingColor()
	{
		return Color.white;
	}

	protected virtual ParticleSystem GetAnimationEmitter()
	{
		return null;
	}
}
