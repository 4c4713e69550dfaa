/*
 * Flies an AI helicopter Character along a graph of HelicopterPlace waypoints and strafes its
 * target with a machine gun or rocket pods. Init mounts weapons on named dummy children, and
 * PostInit enters the Default state. Each Update runs FixedUpdate, which spins the rotors and,
 * once Hive gives a target, switches to Fly from the nearest root place. In Fly, yaw, pitch, roll
 * and height errors toward the current place or the target are blended by the correction helpers
 * and written into a ConstantForce as torque and lift, while drag is tuned. At each place reached
 * it picks the next one; at attack points it sets the attack timer and weapon group that
 * IsActuallyShooting uses to gate fire.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Helicopter : Character, IShooter
{
	private GameObject _mainRotor;

	private GameObject _tailRotor;

	private ConstantForce _constantForce;

	/// <summary>
	/// Chooses the active weapon group: true means every non-launcher weapon, false means the
	/// launchers.
	/// </summary>
	private bool _shootWithMG;

	/// <summary>
	/// Maps each weapon to the dummy child it is parented under. Aiming reads that dummy's
	/// transform through GetMuzzle.
	/// </summary>
	private Dictionary<Weapon, GameObject> _weapons = new Dictionary<Weapon, GameObject>();

	public Vector3 shootingTo
	{
		get;
		protected set;
	}

	protected float pitch
	{
		get
		{
			// Angle from forward to forward flattened onto the horizontal, measured about the
			// right axis, so a level nose gives zero.
			return Firearm.GetAngle(this.transform.forward, Util.ZeroY(this.transform.forward).normalized, this.transform.right);
		}
	}

	protected float roll
	{
		get
		{
			// Projects world up onto the right/up plane, which gives where up would point with no
			// bank; the angle to it is measured about forward.
			Vector3 vector3 = (this.transform.right * Vector3.Dot(Vector3.up, this.transform.right) + this.transform.up * Vector3.Dot(Vector3.up, this.transform.up)).normalized;
			return Firearm.GetAngle(this.transform.up, vector3, this.transform.forward);
		}
	}

	public Helicopter(GameObject gameObject, LODObject characterPoolObject) : base(gameObject, characterPoolObject)
	{
		this._movementType = Character.MovementType.CharController;
		this._constantForce = gameObject.GetComponent<ConstantForce>();
		// FixedUpdate sets both rotors on every call, so both named children have to exist.
		this._mainRotor = Util.FindChildInHierarchy(gameObject, "vint");
		this._tailRotor = Util.FindChildInHierarchy(gameObject, "vint_02");
	}

	public virtual bool IsInCover()
	{
		return false;
	}

	public virtual bool IsActuallyShooting(Weapon weapon)
	{
		// This reduces to a plain check that the state is Fly.
		if ((this.state == null || !(this.state is Helicopter.Fly)) ? false : this.state is Helicopter.Fly)
		{
			Helicopter.Fly fly = this.state as Helicopter.Fly;
			if (fly.attackTimeLeft <= 0f)
			{
				return false;
			}
			if (this._shootWithMG && weapon.data.type == WeaponData.Type.Launcher)
			{
				return false;
			}
			if (!this._shootWithMG && weapon.data.type != WeaponData.Type.Launcher)
			{
				return false;
			}
			// Rocket pods alternate by whole seconds: the right-side pod (positive dot with right)
			// is blocked on even seconds and the left one on odd seconds. For example, at t=4.3
			// the integer is 4, so only the left pod may fire.
			if (!this._shootWithMG)
			{
				Vector3 vector3 = weapon.transform.position - this.transform.position;
				bool flag = Vector3.Dot(vector3.normalized, this.transform.right) > 0f;
				if (flag && (int)Time.timeSinceLevelLoad % 2 == 0)
				{
					return false;
				}
				if (!flag && (int)Time.timeSinceLevelLoad % 2 != 0)
				{
					return false;
				}
			}
			Transform muzzle = this.GetMuzzle(weapon, 0);
			Vector3 vector31 = Util.ZeroY(muzzle.forward);
			Vector3 vector32 = vector31.normalized;
			Vector3 vector33 = this.shootingTo - muzzle.position;
			float single = Vector3.Dot(vector32, Util.ZeroY(vector33).normalized);
			// Compares the muzzle's horizontal facing with the horizontal direction to shootingTo.
			// A dot above 0.96 means within about 16°.
			return single > 0.96f;
		}
		return false;
	}

	private bool IsSelectedWeapon(Weapon weapon)
	{
		// Returns the same group test that IsActuallyShooting and FixedUpdate spell out inline.
		return (!this._shootWithMG ? weapon.data.type == WeaponData.Type.Launcher : weapon.data.type != WeaponData.Type.Launcher);
	}

	protected float DistancePitchCorrection(float distance, float speedError, float pitchError, float zeroPitchError)
	{
		float single;
		// A positive speedError means slower than wanted. The result blends zeroPitchError toward
		// a correction to a pitch of 15, reaching it fully at a shortfall of 5; for example, 2.5
		// gives an even mix.
		if (speedError > 0f)
		{
			single = Mathf.Clamp01(speedError / 5f);
			return zeroPitchError * (1f - single) + (15f - this.pitch) * single;
		}
		// At zero or below, the result blends from a correction toward a pitch of -2.5 (at -10 or
		// less) to zeroPitchError (at 0). For example, -5 gives an even mix.
		float single1 = Mathf.Clamp01((speedError - -10f) / 10f);
		return (-2.5f - this.pitch) * (1f - single1) + zeroPitchError * single1;
	}

	protected void FixedUpdate()
	{
		// The angles are absolute, taken from level time: the main rotor turns 720°/s and the tail
		// 1440°/s.
		this._mainRotor.transform.localRotation = Quaternion.Euler(-90f, -90f, Time.timeSinceLevelLoad * 360f * 2f);
		this._tailRotor.transform.localRotation = Quaternion.Euler(0f, -90f, Time.timeSinceLevelLoad * 360f * 4f);
		if (this.state is Helicopter.Default)
		{
			Character target = Hive.GetTarget(this);
			if (target != null)
			{
				// With a target it takes off (the pool left its body kinematic, as a ragdoll's) and
				// flies its route, from the level's place nearest to it that is no other place's
				// next one.
				HelicopterPlace start = UnityEngine.Object.FindObjectsOfType<HelicopterPlace>()
					.Where(p => !p.transform.parent || !p.transform.parent.GetComponent<HelicopterPlace>())
					.OrderBy(p => Vector3.Distance(p.transform.position, this.transform.position)).FirstOrDefault();
				if (start)
				{
					this.gameObject.rigidbody.isKinematic = false;
					base.states.Change(new Character.FullState[] { new Helicopter.Fly(start) });
				}
			}
		}
		else if (this.state is Character.Dying)
		{
			// Reapplied every frame while dying: it pins the state's duration to 5, spins the hull
			// about local y, and gives a lift of 9, below the 9.8 base used in Fly.
			this.state.duration = 5f;
			this._constantForce.relativeTorque = new Vector3(0f, 30f, 0f);
			this._constantForce.relativeForce = new Vector3(0f, 9f, 0f);
			this.gameObject.rigidbody.angularDrag = 0.25f;
			this.gameObject.rigidbody.drag = 1f;
		}
		else if (this.state is Helicopter.Fly)
		{
			Helicopter.Fly flys = this.state as Helicopter.Fly;
			bool flag = false;
			// The attack timer only counts down while some weapon of the chosen group is actually
			// firing, so an attack lasts tShoot of aimed fire.
			foreach (KeyValuePair<Weapon, GameObject> _weapon in this._weapons)
			{
				if ((!this._shootWithMG || _weapon.Key.data.type == WeaponData.Type.Launcher) && (this._shootWithMG || _weapon.Key.data.type != WeaponData.Type.Launcher) || !this.IsActuallyShooting(_weapon.Key))
				{
					continue;
				}
				flag = true;
				break;
			}
			if (flag)
			{
				flys.attackTimeLeft -= Time.fixedDeltaTime;
			}
			Character target1 = Hive.GetTarget(this);
			// With no target, the aim point is 100 units behind the helicopter.
			this.shootingTo = (target1 == null ? this.gameObject.transform.position - this.gameObject.transform.forward * 100f : target1.Center());
			// This is the desired direction: toward the current place, or toward the target's
			// center while an attack is running.
			Vector3 vector3 = flys.currentPlace.transform.position - this.gameObject.transform.position;
			if (target1 != null && flys.attackTimeLeft > 0f)
			{
				vector3 = target1.Center() - this.gameObject.transform.position;
			}
			Vector3 vector31 = flys.currentPlace.transform.position;
			float single = vector31.y;
			float single1 = flys.currentPlace.speed;
			if (flys.previousPlace)
			{
				// Leg progress is 1 − clamp01(0.75 × horizontal distance left / leg length). For
				// example, with 40 left on a 100 leg, 1 − 0.3 = 0.7, and that progress blends
				// height and speed from the previous place to the current one.
				float single2 = 1f - Mathf.Clamp01(0.75f * Util.ZeroY(vector3).magnitude / Vector3.Distance(Util.ZeroY(flys.previousPlace.transform.position), Util.ZeroY(flys.currentPlace.transform.position)));
				Vector3 vector32 = flys.previousPlace.transform.position;
				single = Mathf.Lerp(vector32.y, flys.currentPlace.transform.position.y, single2);
				single1 = Mathf.Lerp(flys.previousPlace.speed, flys.currentPlace.speed, single2);
				// On the leg leaving an attack point, the speed jumps straight to the current
				// place's speed.
				if (flys.previousPlace && flys.previousPlace.attackPoint)
				{
					single1 = flys.currentPlace.speed;
				}
			}
			// Four references follow: the desired direction in the forward/right plane (yaw), the
			// same in the forward/up plane (pitch), an unbanked up (roll), and flattened forward
			// in the forward/up plane (level pitch).
			Vector3 vector33 = this.transform.forward * Vector3.Dot(vector3, this.transform.forward);
			Vector3 vector34 = vector33 + this.transform.right * Vector3.Dot(vector3, this.transform.right);
			Vector3 vector35 = vector34.normalized;
			Vector3 vector36 = this.transform.forward * Vector3.Dot(vector3, this.transform.forward);
			Vector3 vector37 = vector36 + this.transform.up * Vector3.Dot(vector3, this.transform.up);
			Vector3 vector38 = vector37.normalized;
			Vector3 vector39 = this.transform.right * Vector3.Dot(Vector3.up, this.transform.right);
			Vector3 vector310 = vector39 + this.transform.up * Vector3.Dot(Vector3.up, this.transform.up);
			Vector3 vector311 = vector310.normalized;
			Vector3 vector312 = this.transform.forward * Vector3.Dot(Util.ZeroY(this.transform.forward), this.transform.forward);
			Vector3 vector313 = vector312 + this.transform.up * Vector3.Dot(Util.ZeroY(this.transform.forward), this.transform.up);
			Vector3 vector314 = vector313.normalized;
			// Speed error, as target speed minus current speed.
			float angle = single1 - this.gameObject.rigidbody.velocity.magnitude;
			float angle1 = Firearm.GetAngle(this.transform.forward, vector35, this.transform.up);
			float angle2 = Firearm.GetAngle(this.transform.forward, vector38, this.transform.right);
			float single3 = Firearm.GetAngle(this.transform.up, vector311, this.transform.forward);
			float angle3 = Firearm.GetAngle(this.transform.forward, vector314, this.transform.right);
			float single4 = single - this.transform.position.y;
			// While attacking, any motion counts as excess speed, so DistancePitchCorrection takes
			// its negative branch.
			if (target1 != null && flys.attackTimeLeft > 0f)
			{
				Vector3 vector315 = this.gameObject.gameObject.rigidbody.velocity;
				angle = -vector315.magnitude;
			}
			// The corrections run in order. Yaw leans toward the velocity heading, roll adds a
			// yaw-driven bank, then pitch goes from the speed error, toward level under big yaw
			// errors, and toward level past 15° of pitch.
			angle1 = this.VelocityYawCorrection(angle1, vector3);
			single3 = this.YawRollCorrection(single3, angle1);
			angle2 = this.DistancePitchCorrection(vector3.magnitude, angle, angle2, angle3);
			angle2 = this.YawPitchCorrection(angle1, angle2, angle3);
			angle2 = this.PitchTresholdCorrection(angle2, angle3);
			float single5 = 0.25f;
			float single6 = 0.125f;
			float single7 = 0.125f;
			float single8 = 0.5f;
			angle1 = angle1 * single5;
			angle2 = angle2 * single6;
			single3 = single3 * single7;
			single4 = single4 * single8;
			float single9 = 20f;
			float single10 = 10f;
			float single11 = 10f;
			float single12 = 3f;
			float single13 = -1f;
			angle1 = Mathf.Clamp(angle1, -single9, single9);
			angle2 = Mathf.Clamp(angle2, -single10, single10);
			single3 = Mathf.Clamp(single3, -single11, single11);
			// Height error is clamped to −1..3 after its 0.5 gain. For example, 10 below gives 5,
			// clamped to 3, so the lift is 12.8.
			single4 = Mathf.Clamp(single4, single13, single12);
			float single14 = 0f;
			float single15 = 0f;
			float single16 = 45f;
			float single17 = 0.25f;
			// Extra lift ramps from 0 to 0.25 as |roll| goes from 0 to 45°.
			float single18 = Mathf.Clamp01((Mathf.Abs(this.roll) - single14) / (single16 - single14));
			float single19 = single15 * (1f - single18) + single17 * single18;
			// Local torque: x carries pitch, y yaw, z roll.
			this._constantForce.relativeTorque = new Vector3(angle2, angle1, single3);
			this._constantForce.relativeForce = new Vector3(0f, 9.8f + single4 + single19, 0f);
			float single20 = 0f;
			float single21 = 0f;
			float single22 = 3f;
			float single23 = 1f;
			Vector3 vector316 = this.gameObject.rigidbody.velocity;
			float single24 = Mathf.Clamp01((Mathf.Abs(vector316.y) - single20) / (single22 - single20));
			// Linear drag ramps from 0 to 1 as vertical speed goes from 0 to 3 (1.01 while
			// attacking). Angular drag ramps from 0 to 2 as angular speed goes from 0 to π/4
			// rad/s.
			float single25 = single21 * (1f - single24) + single23 * single24;
			if (target1 != null && flys.attackTimeLeft > 0f)
			{
				single25 = 1.01f;
			}
			this.gameObject.rigidbody.drag = single25;
			float angle4 = this.gameObject.rigidbody.angularVelocity.magnitude;
			float single26 = 0f;
			float single27 = 0f;
			float single28 = 0.7853982f;
			float single29 = 2f;
			float single30 = Mathf.Clamp01((angle4 - single26) / (single28 - single26));
			float single31 = single27 * (1f - single30) + single29 * single30;
			this.gameObject.rigidbody.angularDrag = single31;
			// When not attacking, velocity is nudged toward the desired direction at the target
			// speed. The weight is the step time × (1 − |yaw off|/90)²; for example, 45° off with
			// a step of 0.02 gives 0.005.
			if (target1 == null || (target1 != null ? flys.attackTimeLeft <= 0f : false))
			{
				float angle6 = Firearm.GetAngle(this.transform.forward, vector35, this.transform.up);
				float single32 = 1f - Mathf.Clamp01(Mathf.Abs(angle6) / 90f);
				float single33 = Time.fixedDeltaTime;
				float single34 = single33 * Mathf.Pow(single32, 2f);
				this.gameObject.rigidbody.velocity = this.gameObject.rigidbody.velocity * (1f - single34) + vector3.normalized * single1 * single34;
			}
			// The place counts as reached once the collider's bounds touch a cube of edge
			// precision × √2 centered on it.
			Bounds bound = new Bounds(flys.currentPlace.transform.position, Vector3.one * flys.currentPlace.precision * Mathf.Sqrt(2f));
			if (this.capsuleCollider.bounds.Intersects(bound))
			{
				List<HelicopterPlace> helicopterPlaces = new List<HelicopterPlace>();
				for (int i = 0; i < flys.currentPlace.transform.childCount; i++)
				{
					HelicopterPlace component = flys.currentPlace.transform.GetChild(i).GetComponent<HelicopterPlace>();
					if (component)
					{
						helicopterPlaces.Add(component);
					}
				}
				flys.previousPlace = flys.currentPlace;
				flys.attackTimeLeft = 0f;
				if (flys.previousPlace.attackPoint)
				{
					// At an attack point, the timer is set to tShoot and a 50% coin picks the
					// group. PlanShooting gets the group's "rockets" or "mg" parameter times the
					// attack time, together with that group's weapons.
					flys.attackTimeLeft = this.data.tShoot;
					this._shootWithMG = Util.Chance(50f);
					float single35 = (!this._shootWithMG ? this.data.GetParam<float>("rockets", 0) : this.data.GetParam<float>("mg", 0));
					Weapon[] array = (
						from weapon in this._weapons.Keys
						where (!this._shootWithMG ? weapon.data.type == WeaponData.Type.Launcher : weapon.data.type != WeaponData.Type.Launcher)
						select weapon).ToArray<Weapon>();
					base.PlanShooting(single35 * flys.attackTimeLeft, 0f, array);
				}
				// A place with no child places sends the helicopter to the start place's
				// loopPlace; otherwise the next place is a random child.
				if (helicopterPlaces.Count <= 0)
				{
					flys.currentPlace = flys.startPlace.loopPlace;
				}
				else
				{
					int num = UnityEngine.Random.Range(0, helicopterPlaces.Count);
					flys.currentPlace = helicopterPlaces[num];
				}
			}
		}
		base.OnUpdate(this.state);
	}

	// Its flight is worked out once a frame, as a physics step would.
	public override void Update()
	{
		base.Update();
		this.FixedUpdate();
	}

	public virtual Transform GetMuzzle(Weapon weapon, int barrel)
	{
		// The barrel is ignored and the dummy's transform is returned. A weapon not in _weapons
		// makes the dictionary indexer throw.
		return this._weapons[weapon].transform;
	}

	protected float PitchTresholdCorrection(float pitchError, float zeroPitchError)
	{
		// Blends from pitchError to zeroPitchError as |pitch| goes from 0 to 15; for example, at
		// 7.5 it is half of each.
		float single = Mathf.Clamp01(Mathf.Abs(this.pitch) / 15f);
		return pitchError * (1f - single) + zeroPitchError * single;
	}

	public override void Destroy()
	{
		// Removes the launch handlers that Init added to the launchers.
		foreach (KeyValuePair<Weapon, GameObject> _weapon in this._weapons)
		{
			if (_weapon.Key.data.type != WeaponData.Type.Launcher)
			{
				continue;
			}
			Weapon weapon = _weapon.Key;
			weapon.onLaunchAmmoObject -= new Action<Weapon, GameObject>(this.OnLaunchAmmoObject);
		}
		base.Destroy();
	}

	public virtual UnityEngine.Vector3 ShootingTo()
	{
		return this.shootingTo;
	}

	public override void Init(Hive.EnemyInfo newEnemyInfo)
	{
		// Maps dummy child names to weapon data keys: one machine gun and two rocket pods.
		Dictionary<string, string> strs = new Dictionary<string, string>()
		{
			{ "MGDummy", "HelicopterMachinegun" },
			{ "RocketDummyRight", "HelicopterRockets" },
			{ "RocketDummyLeft", "HelicopterRockets" }
		};
		this._weapons = new Dictionary<Weapon, GameObject>();
		foreach (KeyValuePair<string, string> keyValuePair in strs)
		{
			string key = keyValuePair.Key;
			string value = keyValuePair.Value;
			GameObject gameObject = Util.FindChildInHierarchy(this.gameObject, key);
			Weapon weapon = Main.Instance.Data.weapons[value].Create();
			Util.SetParentAndReset(weapon.transform, gameObject.transform);
			weapon.SetOwner(this);
			if (weapon.data.type == WeaponData.Type.Launcher)
			{
				weapon.onLaunchAmmoObject += new Action<Weapon, GameObject>(this.OnLaunchAmmoObject);
			}
			this._weapons[weapon] = gameObject;
		}
		base.Init(newEnemyInfo);
		// PostInit then enters Default, where FixedUpdate waits for a target.
		this.PostInit();
	}

	private void OnLaunchAmmoObject(Weapon launcher, GameObject obj)
	{
		ExplosiveProjectile component = obj.GetComponent<ExplosiveProjectile>();
		if (component)
		{
			float single = this.data.tShoot;
			// Per-rocket damage is the "rockets" parameter × tShoot / (2 × whole shots per pod),
			// the 2 covering both pods. For example, tShoot 4, rate 2 and a value of 100 give
			// 400/16 = 25.
			int single1 = 2 * (int)(launcher.rateOfFire * single);
			float single2 = this.data.GetParam<float>("rockets", 0);
			float single3 = single2 * single;
			float single4 = single3 / (float)single1;
			component.MinDamage = single4;
			component.MaxDamage = single4;
		}
	}

	public override void OnDrawGizmos()
	{
		// The gizmos draw only in play mode: a line to the current place, the arrival cube, and a
		// box from the collider.
		if (!Application.isPlaying)
		{
			return;
		}
		if (this.state is Helicopter.Fly)
		{
			Gizmos.color = Color.black;
			Gizmos.DrawLine(this.transform.position, (this.state as Helicopter.Fly).currentPlace.transform.position);
			Gizmos.color = Color.red;
			Gizmos.DrawWireCube((this.state as Helicopter.Fly).currentPlace.transform.position, Vector3.one * (this.state as Helicopter.Fly).currentPlace.precision * Mathf.Sqrt(2f));
			Bounds bound = this.capsuleCollider.bounds;
			Gizmos.DrawWireCube(bound.center, this.capsuleCollider.bounds.extents);
		}
		base.OnDrawGizmos();
	}

	public virtual void OnWeaponShot()
	{
	}

	protected override void PostInit()
	{
		base.PostInit();
		base.states.Change(new Character.FullState[] { new Helicopter.Default() });
	}

	protected float RollCorrection(float rollError, float zeroRollError)
	{
		// Blends from rollError to zeroRollError as |roll| goes from 0 to 15.
		float single = Mathf.Clamp01(Mathf.Abs(this.roll) / 15f);
		return rollError * (1f - single) + zeroRollError * single;
	}

	protected float VelocityYawCorrection(float yawError, Vector3 distance)
	{
		float angle;
		Vector3 vector3 = Util.ZeroY(this.gameObject.rigidbody.velocity);
		// Angle between horizontal velocity and the horizontal desired direction. It takes over
		// from yawError as horizontal speed goes from 0 to 10, so at 5 it is an even mix.
		angle = Firearm.GetAngle(vector3.normalized, Util.ZeroY(distance).normalized, Vector3.up);
		float single = angle;
		float single1 = Mathf.Clamp01(Util.ZeroY(this.gameObject.rigidbody.velocity).magnitude / 10f);
		return yawError * (1f - single1) + single * single1;
	}

	protected float YawPitchCorrection(float yawError, float pitchError, float zeroPitchError)
	{
		// Blends toward zeroPitchError as |yawError| goes from 0 to 45°.
		float single = Mathf.Clamp01(Mathf.Abs(yawError) / 45f);
		return pitchError * (1f - single) + zeroPitchError * single;
	}

	protected float YawRollCorrection(float rollError, float yawError)
	{
		// The weight is clamp01(vy + 0.5) / 1.5, so it stays within 0..0.667. The result is
		// rollError plus the bank term × (1 − weight): the full bank at vy ≤ −0.5 and a third of
		// it at vy ≥ 0.5.
		float single = Mathf.Clamp01(this.gameObject.rigidbody.velocity.y - -0.5f) / 1.5f;
		// Bank term: a quarter of the yaw error, negated, within ±22.5.
		float single1 = -Mathf.Clamp(yawError * 0.25f, -22.5f, 22.5f);
		return (rollError + single1) * (1f - single) + rollError * single;
	}

	protected class Default : Character.Staying
	{
		public Default()
		{
		}
	}

	protected class Fly : Character.Staying
	{
		/// <summary>
		/// Kept for the whole flight so that a dead-end place can return to its loopPlace.
		/// </summary>
		public HelicopterPlace startPlace;

		public HelicopterPlace currentPlace;

		public HelicopterPlace previousPlace;

		/// <summary>
		/// Seconds of aimed fire left at the current attack. It stays at zero outside attacks.
		/// </summary>
		public float attackTimeLeft;

		public Fly(HelicopterPlace place)
		{
			this.startPlace = place;
			this.currentPlace = place;
			this.previousPlace = null;
			this.attackTimeLeft = 0f;
		}
	}
}
