using UnityEngine;

/// <summary>
/// A blow that lands on one object at one point: a bullet, a melee strike or a thrown body.
/// </summary>
public class HitInfo : DamageInfo
{
	public GameObject hitObject;

	public Vector3 hitPoint;

	public float criticalDamage;

	public float weakSpotDistance;

	/// <summary>
	/// A critical hit (criticalChance percent) adds criticalPercent percent of the damage as
	/// criticalDamage, which the victim adds on top of its own modifiers.
	/// </summary>
	public HitInfo(float damage, DamageInfo.Type type, WeaponData.AmmoType ammoType, Character source, Vector3 momentum, float stunChance, float stunTime, float painChance, float criticalChance, Vector3 hitPoint, GameObject hitObject, float criticalPercent, float weakSpotDistance, Weapon firingWeapon)
		: base(damage, type, ammoType, source, momentum, stunChance, stunTime, painChance, firingWeapon)
	{
		this.hitPoint = hitPoint;
		this.hitObject = hitObject;
		this.criticalDamage = (criticalChance > 0f && Util.Chance(criticalChance)) ? damage * criticalPercent / 100f : 0f;
		this.weakSpotDistance = weakSpotDistance;
	}
}
