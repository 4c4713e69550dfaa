using UnityEngine;

/// <summary>
/// A drone hovering at its spawn point, for either side: it waits tCovered seconds, aims at the
/// Hive's target for tPreShoot and fires its gun (the first of its data's weapons) for tShoot,
/// with the damage planned like the other shooters. Friendly drones shoot through covers.
/// </summary>
public class Drone : Character, IShooter
{
	protected class Waiting : Character.Staying
	{
	}

	protected class PreShoot : Character.Staying
	{
	}

	protected class Shoot : Character.Staying
	{
	}

	private Transform mMuzzle;

	private Weapon mWeapon;

	private bool isShooting;

	private Vector3 shootingTo;

	public Drone(GameObject gameObject, LODObject characterPoolObject)
		: base(gameObject, characterPoolObject)
	{
	}

	public override void Init(Hive.EnemyInfo newEnemyInfo)
	{
		// This is set before base.Init, which runs with it.
		_movementType = MovementType.CharController;
		base.Init(newEnemyInfo);
		// With no gravity, the drone keeps its spawn height.
		affectedByGravity = Vector3.zero;
		PostInit();
	}

	protected override void PostInit()
	{
		base.PostInit();
		string weaponName = "DroneGun";
		if (!string.IsNullOrEmpty(data.weapons))
		{
			// Only the first listed weapon is used; with none listed the drone gets DroneGun.
			weaponName = Util.HumanListToList(data.weapons)[0];
		}
		GameObject barrel = Util.FindChildInHierarchy(gameObject, "barrel");
		// Without a "barrel" child, the gun sits on the drone's root.
		mMuzzle = (barrel != null) ? barrel.transform : transform;
		mWeapon = Main.Instance.Data.weapons[weaponName].Create();
		Util.SetParentAndReset(mWeapon.transform, mMuzzle);
		mWeapon.SetOwner(this);
	}

	protected override CharState Specify(CharState state)
	{
		// The type must match exactly, so Drone's own subclasses of Staying are not turned into
		// Waiting again.
		if (state.GetType() == typeof(Character.Staying))
		{
			return new Drone.Waiting();
		}
		return base.Specify(state);
	}

	protected override void OnEnter(CharState state)
	{
		if (state is Drone.Waiting)
		{
			state.duration = Util.ApplyRandomness(data.tCovered, data.rCovered);
		}
		else if (state is Drone.PreShoot)
		{
			state.duration = Util.ApplyRandomness(data.tPreShoot, data.rPreShoot);
		}
		else if (state is Drone.Shoot && !state.interrupted)
		{
			// An interrupted Shoot that resumes keeps its earlier duration and damage plan.
			state.duration = Util.ApplyRandomness(data.tShoot, data.rShoot);
			// Damage is planned over the whole mean cycle. For example, dps 10 with 3 + 1 + 2 s
			// plans 60.
			PlanShooting(data.dps * (data.tCovered + data.tPreShoot + data.tShoot), 0f, mWeapon);
		}
		base.OnEnter(state);
	}

	protected override void OnUpdate(CharState state)
	{
		Character target = Hive.GetTarget(this);
		isShooting = state is Drone.Shoot && target != null && Scene.WarStateEnabled && !isNonAggressive;
		if (target != null)
		{
			shootingTo = target.Center();
			// The drone turns only about the vertical axis, at most _rotationSpeed degrees per
			// second.
			transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(Util.ZeroY(shootingTo - transform.position)), _rotationSpeed * Time.deltaTime);
		}
		// With no target, the drone keeps waiting past its time.
		if (state is Drone.Waiting && state.progress >= 1f && target != null)
		{
			// The plan is made before Done, so the next states are PreShoot and then Shoot.
			states.Plan(new Drone.PreShoot(), new Drone.Shoot());
			states.Done();
			return;
		}
		if ((state is Drone.PreShoot || state is Drone.Shoot) && state.progress >= 1f)
		{
			states.Done();
			return;
		}
		base.OnUpdate(state);
	}

	/// <summary>
	/// True while the drone aims or fires.
	/// </summary>
	public bool WillShoot()
	{
		return state is Drone.PreShoot || state is Drone.Shoot;
	}

	public virtual void OnWeaponShot()
	{
	}

	/// <summary>
	/// There is one gun, so the weapon and barrel arguments are not used.
	/// </summary>
	public bool IsActuallyShooting(Weapon weapon)
	{
		return isShooting;
	}

	public Vector3 ShootingTo()
	{
		return shootingTo;
	}

	public Transform GetMuzzle(Weapon weapon, int barrel)
	{
		return mMuzzle;
	}

	public bool IsInCover()
	{
		return false;
	}
}
