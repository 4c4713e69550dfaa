using UnityEngine;

/// <summary>
/// A gun whose shots fly as projectiles of the ProjectileManager. The manager times the shots
/// through CooldownTime and the burst fields, spawns them while the owner shoots (OnCreateProjectile
/// spends the round) and hands every hit back to OnCollideProjectile, which deals the damage.
/// </summary>
public class Firearm : Weapon
{
	/// <summary>
	/// Seconds left before the next shot may leave; the ProjectileManager counts it down.
	/// </summary>
	public float CooldownTime;

	public int BurstShotsLeft;

	private float _nextCriticalTime;

	public new FirearmData data
	{
		get
		{
			return this._data as FirearmData;
		}
	}

	public int NumBarrels
	{
		get
		{
			return (this.operation != WeaponData.OperationType.DualWield) ? 1 : 2;
		}
	}

	public bool burstModeEnabled
	{
		get
		{
			return this.burstNumShots > 1;
		}
	}

	public float tracerWidth
	{
		get
		{
			return this.data.tracerWidth;
		}
	}

	public float tracerLengthScale
	{
		get
		{
			return this.data.tracerLengthScale;
		}
	}

	public float tracerProgressiveWidth
	{
		get
		{
			return this.data.tracerProgressiveWidth;
		}
	}

	public float tracerProgressiveDistance
	{
		get
		{
			return this.data.tracerProgressiveDistance;
		}
	}

	public Vector3 ShootingTo
	{
		get
		{
			return (this.owner == null) ? (base.transform.position + base.transform.forward) : this.owner.ShootingTo();
		}
	}

	public static float GetAngle(Vector3 v1, Vector3 v2, Vector3 axis)
	{
		return ProjectileManager.GetAngle(v1, v2, axis);
	}

	public override Weapon Init(WeaponData data)
	{
		base.Init(data);
		this.CooldownTime = 0f;
		this.BurstShotsLeft = this.burstNumShots;
		return this;
	}

	private void OnEnable()
	{
		if (Scene.Exists() && Scene.ProjectileManager != null)
		{
			Scene.ProjectileManager.AddFirearm(this);
		}
	}

	private void OnDisable()
	{
		if (Scene.Exists() && Scene.ProjectileManager != null)
		{
			Scene.ProjectileManager.RemoveFirearm(this);
		}
	}

	public override bool IsTriggered()
	{
		return this.owner != null && this.owner.IsActuallyShooting(this);
	}

	/// <summary>
	/// A gun fires while it is not overheated, its minigun barrels are up to speed and its clip
	/// holds a round.
	/// </summary>
	public override bool CanShoot()
	{
		return this.IsMiniGunReadyToFire() && !this.IsOverheat() && (this.IsAmmoInfinite() || this.GetAmmoInClip() > 0);
	}

	public override float GetTimeToNextShot()
	{
		return this.CooldownTime;
	}

	public override float GetSpreadAngle()
	{
		return this.accuracy;
	}

	public override bool IsExplosive()
	{
		return this.data.IsLauncher();
	}

	public override float GetExplosionRadius()
	{
		return this.data.damageRadius;
	}

	public override Transform GetMuzzle(int barrelID)
	{
		return (this.owner == null) ? base.GetMuzzle(barrelID) : this.owner.GetMuzzle(this, barrelID);
	}

	/// <summary>
	/// A shot may be critical at most once per criticalDamageCooldown seconds, with the data's
	/// probability, and only for a gun that has critical damage.
	/// </summary>
	public bool CanApplyCriticalDamage()
	{
		if (this.criticalDamage <= 0f || Time.time < this._nextCriticalTime || !Util.Chance(this.data.criticalDamageProbability))
		{
			return false;
		}
		this._nextCriticalTime = Time.time + this.data.criticalDamageCooldown;
		return true;
	}

	public override void OnReloadBegins()
	{
		if ((object)this.reloadEffect != null)
		{
			this.reloadEffect.Play(base.transform.position);
		}
	}

	/// <summary>
	/// Called by the ProjectileManager once per shot, whatever the number of pellets and barrels.
	/// </summary>
	public void OnCreateProjectile(int id)
	{
		this.SpentAmmo(1);
		this.AddHeat(1);
		if (this.burstModeEnabled)
		{
			this.BurstShotsLeft--;
		}
		if ((object)this.shotEffect != null)
		{
			this.shotEffect.Play(base.transform.position);
		}
		if (this.owner != null)
		{
			this.owner.OnWeaponShot();
		}
	}

	/// <summary>
	/// Deals the damage of one projectile. Shooters that use ballistics (all but the player) hand
	/// out their planned damage; the player's gun deals its own damage to robots, humans or covers.
	/// </summary>
	public void OnCollideProjectile(GameObject hitObject, ref RaycastHit hit, ref Vector3 pos, ref Vector3 vel, bool isCritical)
	{
		CharacterData characterData = Util.FindComponentUpwards<CharacterData>(hitObject);
		Character character = (characterData == null) ? null : characterData.Owner;
		Destructible destructible = (character != null) ? null : Util.FindComponentUpwards<Destructible>(hitObject);
		Character shooter = this.owner as Character;
		float damage;
		if (shooter != null && shooter.IsBallisticsUsed())
		{
			damage = shooter.ProjectileDamage(character, destructible, character == null && destructible == null);
		}
		else if (character != null)
		{
			damage = character.IsRobot() ? this.damageToRobots : this.damageToHumans;
		}
		else if (destructible != null)
		{
			damage = this.damageToCovers;
		}
		else
		{
			damage = 0f;
		}
		HitInfo info = new HitInfo(damage, DamageInfo.Type.Bullet, this.ammunition, shooter, vel * this.data.bulletMass, this.data.stunChance, this.data.stunTime, this.data.painChance, isCritical ? 100f : 0f, hit.point, hitObject, this.criticalDamage * this.criticalMultiplierModifier, this.data.weakSpotDistance, this);
		if (character != null)
		{
			character.OnDamage(info);
		}
		else if (destructible != null)
		{
			destructible.OnDamage(info);
		}
		if (Scene.Exists() && Scene.EffectsManager != null)
		{
			Scene.EffectsManager.OnHit(character, hit.collider, hit.point, hit.normal, vel, false, info, this);
		}
	}
}
