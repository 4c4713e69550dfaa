/// <summary>
/// Passive weapon boost of a costume: fixed multipliers on heat cooling, accuracy, damage and rate
/// of fire for as long as the component stays on the weapon.
/// </summary>
public class PowerupModifier : WeaponModifier
{
	public float heatReductionModifier = 1f;

	public float accuracyModifier = 1f;

	public float damageToHumansModifier = 1f;

	public float damageToRobotsModifier = 1f;

	public float damageToCoversModifier = 1f;

	public float rateOfFireModifier = 1f;

	public override float GetHeatReduceSpeedModifier()
	{
		return heatReductionModifier;
	}

	public override float GetAccuracyModifier()
	{
		return accuracyModifier;
	}

	public override float GetDamageToHumansModifier()
	{
		return damageToHumansModifier;
	}

	public override float GetDamageToRobotsModifier()
	{
		return damageToRobotsModifier;
	}

	public override float GetDamageToCoversModifier()
	{
		return damageToCoversModifier;
	}

	public override float GetRateOfFireModifier()
	{
		return rateOfFireModifier;
	}
}
