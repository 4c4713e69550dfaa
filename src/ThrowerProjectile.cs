/*
 * On its action, the projectile deals a rocket-type area explosion, hides itself and stops its
 * physics, and removes its object after 1.5 s.
 */
using UnityEngine;

public class ThrowerProjectile : ExplosiveProjectile
{
	public override void Action()
	{
		if (Smoke)
		{
			// The smoke is moved up to the projectile's parent so the trail outlives the
			// projectile until SmokeLifetime runs out.
			Smoke.transform.parent = this.transform.parent;
			Destroy(Smoke, SmokeLifetime);
		}

		ParticleSystem particleSystem = base.GetComponentInChildren<ParticleSystem>();
		if (particleSystem)
		{
			base.GetComponentInChildren<ParticleSystem>().enableEmission = false;
		}
		
		// The explosion hits every character, with no destructible filter.
		Util.ExplosionDealsDamage(this.MaxDamage, this.MinDamage, this.DamageRandomness,
			WeaponData.AmmoType.Rocket, this.transform.position, this.ActionRadius, 0f, Source,
			this.Consumable, this.MaxImpulse, c => true, null);

		//Destroy all the mesh and rigidbody
		Destroy(base.gameObject.GetComponent<MeshRenderer>());
		Destroy(base.gameObject.rigidbody);
		Destroy(base.gameObject, 1.5f);

		// Destroy is deferred to the end of the frame, so the rigidbody still exists here and is
		// frozen so it cannot move or collide in the meantime.
		if (rigidbody)
		{
			rigidbody.detectCollisions = false;
			rigidbody.velocity = Vector3.zero;
			rigidbody.angularVelocity = Vector3.zero;
			rigidbody.Sleep();
		}

		MeshRenderer[] mr = base.GetComponentsInChildren<MeshRenderer>();
		for (int i = 0; i < mr.Length; i++)
		{
			mr[i].enabled = false;
		}

		Active = false;
	}
}
