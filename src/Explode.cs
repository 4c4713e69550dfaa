/*
 * A UniversalAction whose Play deals explosive damage, with momentum, within radius of this
 * object's position.
 */
using UnityEngine;

public class Explode : UniversalAction
{
	public float damage = 500f;

	public float radius = 5f;

	public float momentum = 100f;

	protected override void Play()
	{
		Util.ExplosionDealsDamage(damage, 0f, 0f, WeaponData.AmmoType.Explosive, transform.position, radius, 0f, null, null, momentum, null, null, false);
	}
}
