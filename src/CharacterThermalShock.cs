/*
 * Thermal shock variants: the destructible one adds nothing, and the character one returns a fixed
 * lighting colour and no particle emitter.
 */
using UnityEngine;

public class DestructibleThermalShock : DestructibleElementalShock
{
}


public class CharacterThermalShock : AnimatedCharacterElementalShock
{
	protected override Color GetDynamicLightingColor()
	{
		return Util.ColorFromBytes(254, 175, 120, 255);
	}

	protected override ParticleSystem GetAnimationEmitter()
	{
		return null;
	}
}
