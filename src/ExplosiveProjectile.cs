using System.Linq;
using UnityEngine;
using Zenmetor.SoundManager;

/// <summary>
/// A projectile that blows up: when it strikes a character or anything hitable, when its timeout
/// runs out, or when another script calls Action. Damage falls from MaxDamage inside
/// ActionInnerRadius to MinDamage at ActionRadius. A guided one steers toward GuidanceTarget, or
/// toward the nearest scanned enemy when none is given.
/// </summary>
public class ExplosiveProjectile : AbstractProjectile
{
	public float ActionRadius = 3f;

	public float ActionInnerRadius = 1f;

	public float MinDamage;

	public float MaxDamage = 100f;

	public float DamageRandomness;

	public float MaxImpulse = 10f;

	/// <summary>
	/// Seconds from launch to the blast when nothing set it off before.
	/// </summary>
	public float timeout = 3f;

	public WeaponData.AmmoType AmmoType = WeaponData.AmmoType.Grenade;

	public GameObject Smoke;

	public float SmokeLifetime = 3f;

	public GameObject EffectPrefab;

	public string ActionSound = string.Empty;

	public bool GuidanceEnabled;

	/// <summary>
	/// Degrees per second the guided flight may turn.
	/// </summary>
	public float GuidanceTurnSpeed = 90f;

	[System.NonSerialized]
	public Character GuidanceTarget;

	private bool _exploded;

	protected override void FixedUpdate()
	{
		if (Active && LifeTime >= timeout)
		{
			Action();
			return;
		}
		if (Active && GuidanceEnabled)
		{
			Guide();
		}
		base.FixedUpdate();
	}

	protected override void OnCollision(GameObject hitObject, Vector3 hitPoint, Vector3 hitNormal, CollisionMode collisionMode)
	{
		if (Active && ((1 << hitObject.layer) & Const.MaskAllHitable) != 0)
		{
			Action();
		}
	}

	private void Guide()
	{
		if (GuidanceTarget == null || !GuidanceTarget.IsAlive())
		{
			GuidanceTarget = Scene.Enemies.Where(e => e.IsAlive() && e.IsScanned())
				.OrderBy(e => (e.Center() - transform.position).sqrMagnitude).FirstOrDefault();
		}
		if (GuidanceTarget == null || rigidbody == null)
		{
			return;
		}
		Vector3 velocity = rigidbody.velocity;
		Vector3 toTarget = GuidanceTarget.Center() - transform.position;
		rigidbody.velocity = Vector3.RotateTowards(velocity, toTarget.normalized * velocity.magnitude, GuidanceTurnSpeed * Mathf.Deg2Rad * Time.fixedDeltaTime, 0f);
	}

	/// <summary>
	/// The blast: damage and push around, the effect and the sound, then the projectile goes.
	/// </summary>
	public virtual void Action()
	{
		if (_exploded)
		{
			return;
		}
		_exploded = true;
		Active = false;
		if (Smoke)
		{
			Smoke.transform.parent = transform.parent;
			Destroy(Smoke, SmokeLifetime);
		}
		if (EffectPrefab)
		{
			Destroy(Instantiate(EffectPrefab, transform.position, Quaternion.identity), 10f);
		}
		Util.ExplosionDealsDamage(MaxDamage, MinDamage, DamageRandomness, AmmoType, transform.position, ActionRadius, ActionInnerRadius,
			Source, Consumable, MaxImpulse, null, null, Source is Player);
		if (!string.IsNullOrEmpty(ActionSound))
		{
			ISoundEffect sound = SoundManager.Instance.GetEffect(ActionSound);
			if (sound != null)
			{
				sound.Play(transform.position);
				sound.Dispose();
			}
		}
		if (Scene.Exists() && Scene.Camera != null)
		{
			Scene.Camera.OnExplosion(transform.position);
		}
		Destroy(gameObject);
	}
}
