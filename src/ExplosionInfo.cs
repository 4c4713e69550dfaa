using UnityEngine;

/// <summary>
/// A blow from a blast: the victims lie within radius of the epicenter.
/// </summary>
public class ExplosionInfo : DamageInfo
{
	public Vector3 epicenter;

	public float radius;

	public Consumable consumable;

	public ExplosionInfo(float damage, DamageInfo.Type type, WeaponData.AmmoType ammoType, Character source, Vector3 momentum, float stunChance, float stunTime, float painChance, Vector3 epicenter, float radius, Consumable consumable = null, Weapon firingWeapon = null)
		: base(damage, type, ammoType, source, momentum, stunChance, stunTime, painChance, firingWeapon)
	{
		this.epicenter = epicenter;
		this.radius = radius;
		this.consumable = consumable;
	}
}
