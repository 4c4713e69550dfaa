using UnityEngine;

/// <summary>
/// One blow dealt to a character or destructible. Stun and pain are rolled once, when the blow is
/// made; actualDamage is what the victim finally took after its modifiers.
/// </summary>
public class DamageInfo
{
	public enum Type
	{
		Bullet,
		StrongBullet,
		Explosion,
		Melee,
		Witness
	}

	public enum HitZone
	{
		Body,
		Head
	}

	public Character source;

	public float damage;

	public float actualDamage;

	public DamageInfo.Type type;

	public WeaponData.AmmoType ammoType;

	public Vector3 momentum;

	public bool stunned;

	public float stunTime;

	public bool pained;

	public Weapon firingWeapon;

	public DamageInfo.HitZone hitZone;

	/// <summary>
	/// The chances are percents, as Util.Chance takes them: 100 always stuns or pains, 0 never.
	/// </summary>
	public DamageInfo(float damage, DamageInfo.Type type, WeaponData.AmmoType ammoType, Character source, Vector3 momentum, float stunChance, float stunTime, float painChance, Weapon firingWeapon)
	{
		this.damage = damage;
		this.actualDamage = 0f;
		this.type = type;
		this.ammoType = ammoType;
		this.source = source;
		this.momentum = momentum;
		this.stunned = stunChance > 0f && Util.Chance(stunChance);
		this.stunTime = stunTime;
		this.pained = painChance > 0f && Util.Chance(painChance);
		this.firingWeapon = firingWeapon;
		this.hitZone = DamageInfo.HitZone.Body;
	}
}
