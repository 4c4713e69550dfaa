using System;
using UnityEngine;
using Zenmetor.SoundManager;

/// <summary>
/// This is the EMP object.
/// Sublcasses ExplosiveProjectile for default projectile behaviour plus an explosion.
/// </summary>
public class EMP : ExplosiveProjectile
{
    private float duration = 5f; //Duration of the effect.

    /// <summary>
    /// EMP explosions go off instantly.
    /// </summary>
    protected override void Start()
    {
        // Detonates before base Start, so Active is set to true afterwards even though Action
        // cleared it.
        Action();
        base.Start();
    }

    /// <summary>
    /// Deals damage to all characters in explosion radius.
    /// </summary>
    public override void Action()
    {
        // Detached from the projectile so the smoke outlives the destroyed object for
        // SmokeLifetime seconds.
        if (Smoke)
        {
            Smoke.transform.parent = transform.parent;
            UnityEngine.Object.Destroy(Smoke, SmokeLifetime);
        }

        //this is the particle effect.
        if (EffectPrefab)
        {            
            //calculate the target spawn point.
            Vector3 spawnpos = Vector3.zero;
            // For the player the wall rises at the camera's x and z at foot height; for others
            // under the projectile at the source's head height minus its height.
            if (Source is Player)
            {
                Player player = Source as Player;
                float playerfeet = player.groundTrigger.transform.position.y;
                Vector3 playerhead = Scene.MainCameraTransform.position;
                spawnpos = new Vector3(playerhead.x, playerfeet, Scene.MainCameraTransform.position.z);
            } else
            {
                float ch_feetpos = Source.headBone.position.y - Source.Height();
                spawnpos = new Vector3(transform.position.x, ch_feetpos, transform.position.z);
            }

            //Instantiate and position it to character.
            GameObject eff = (GameObject)Instantiate(EffectPrefab, spawnpos, 
                Quaternion.identity);
            EMPWall wall = eff.GetComponent<EMPWall>();

            // Fixed wall settings; this object's own damage fields are not used for the wall.
            float wall_lifetime = 10.0f;
            float wall_radius = 60.0f;
            float wall_maxdamage = 100.0f;
            float wall_mindamage = 0;
            float wall_damagerand = 0.0f;
            float wall_impulse = 0;
            int maxHarmableCharacters = 0;

            // Setup the wall dynamics.
            wall.ActivateWall(wall_lifetime, wall_radius, wall_maxdamage, wall_mindamage, wall_damagerand, wall_impulse, maxHarmableCharacters);

            TrailRenderer trail = (TrailRenderer)GetComponent(typeof(TrailRenderer));
            if (trail)
            {
                // Delayed by the trail's time so the trail can fade out before removal.
                Destroy(gameObject, trail.time);
            }
            else
            {
                Destroy(gameObject);
            }

            // Set the effect itself to be destroyed after the duration.
            Destroy( eff.gameObject, duration );
        }
            

        Func<Character, bool> filter;

        if (Source is Player)
        {
            // A player's EMP spares GenericFighter characters and the player; any other source's
            // blast hits everyone.
            filter = c => !(c is GenericFighter || c is Player);
        }
        else
        {
            filter = c => true;
        }

        Util.EMPDealsDamage(MaxDamage, MinDamage, DamageRandomness, 
            WeaponData.AmmoType.EMP, transform.position, ActionRadius, ActionInnerRadius, Source, 
            Consumable, MaxImpulse, filter, null, (Source is Player) );
        
        // Compares against empty only; a null sound name would still reach the lookup.
        if (ActionSound != string.Empty)
        {
            Zenmetor.SoundManager.ISoundEffect sound = Zenmetor.SoundManager.SoundManager.Instance.GetEffect(ActionSound);
            if (sound != null)
            {
                sound.Play(transform.position);
                // Disposed right after Play, so the effect is released each time.
                sound.Dispose();                
            }
        }

        // Hide object.
        if (rigidbody && !rigidbody.isKinematic)
        {
            // Stops collisions and motion so the spent projectile stays put while hidden.
            rigidbody.detectCollisions = false;
            rigidbody.velocity = Vector3.zero;
            rigidbody.angularVelocity = Vector3.zero;
            rigidbody.Sleep();    // Set to sleep mode indefinitely.
        }

        MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer renderer in renderers)
            renderer.enabled = false;

        Scene.Camera.OnExplosion(transform.position);

        // De-activate.
        Active = false;
    }
}
