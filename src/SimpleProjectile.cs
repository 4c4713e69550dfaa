/*
 * A projectile that survives Lifetime seconds after its first collision, then deactivates and
 * destroys itself.
 */
using UnityEngine;

public class SimpleProjectile : AbstractProjectile
{
	public float Lifetime = 1f;

    protected override void FixedUpdate()
    {
        if(NumCollisions > 0)
        {
			Lifetime -= Time.fixedDeltaTime;
			if(Lifetime <= 0)
			{
				Active = false;
				Destroy(gameObject);
			}
        }

		// The base update still runs on the frame Destroy is called, because Unity destroys
		// objects at the end of the frame.
		base.FixedUpdate();
	}
}
