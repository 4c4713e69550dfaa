using UnityEngine;

/// <summary>
/// A rocket pod. Each launch the owner orders (launches) sends a pair of homing rockets from the
/// muzzle to where the owner aims, paced by the rate of fire, each dealing damage × damageMod.
/// </summary>
public class Launcher : Weapon
{
	/// <summary>
	/// Also sets the barrel ids used, 0 and 1.
	/// </summary>
	private const int RocketsPerLaunch = 2;

	public int launches;

	public float damageMod = 1f;

	private float _cooldown;

	public new LauncherData data
	{
		get
		{
			return this._data as LauncherData;
		}
	}

	public override bool IsTriggered()
	{
		return this.owner != null && this.owner.IsActuallyShooting(this);
	}

	public override bool CanShoot()
	{
		return this.launches > 0;
	}

	public override bool IsExplosive()
	{
		return true;
	}

	public override float GetExplosionRadius()
	{
		return this.data.radius;
	}

	public override float GetTimeToNextShot()
	{
		return this._cooldown;
	}

	public override Transform GetMuzzle(int barrelID)
	{
		return (this.owner == null) ? base.GetMuzzle(barrelID) : this.owner.GetMuzzle(this, barrelID);
	}

	protected override void Update()
	{
		base.Update();
		// Keeps running down while idle, so the next trigger after a pause fires at once.
		this._cooldown -= Time.deltaTime;
		if (this._cooldown <= 0f && this.CanShoot() && this.IsTriggered())
		{
			this.Launch();
			// Set only after a launch. Rate of fire 4 gives 0.25 s between launches.
			this._cooldown = 1f / this.GetRateOfFire();
		}
	}

	private void Launch()
	{
		// Counted before any rocket is made. If the model fails to load, the launch is still
		// spent, and the remaining rockets, the effect and OnWeaponShot are skipped.
		this.launches--;
		Vector3 to = this.owner.ShootingTo();
		for (int i = 0; i < RocketsPerLaunch; i++)
		{
			GameObject obj = Util.CreateGameObjectFromResourcesOrBundles("Assets/Weapons/Models/Bundles", this.data.modelPath);
			if (obj == null)
			{
				return;
			}
			Transform muzzle = this.GetMuzzle(i);
			Rocket rocket = obj.GetComponent<Rocket>();
			rocket.transform.position = muzzle.position;
			rocket.transform.forward = to - muzzle.position;
			rocket.source = this.owner as Character;
			rocket.data = this.data;
			// Captures the point taken once above, so both rockets home on the same fixed spot.
			rocket.target = () => to;
			rocket.damage = this.data.damage * this.damageMod;
			this.onLaunchAmmoObject(this, obj);
		}
		// Compares the reference only, bypassing the engine's overloaded null check.
		if ((object)this.shotEffect != null)
		{
			this.shotEffect.Play(base.transform.position);
		}
		this.owner.OnWeaponShot();
	}
}
