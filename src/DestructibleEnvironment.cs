/*
 * Makes a destructible that keeps its element renderers hidden until hit damage empties its hit
 * points. It then swaps the cap collider's physic material, spawns an effect, shows the elements
 * and removes its own component, so further hits reach only the base class.
 */
using UnityEngine;

public class DestructibleEnvironment : Destructible
{
    public GameObject[] elements;
    public Collider capCollider;
    public PhysicMaterial destructedMaterial;
    public GameObject destructionEffect;

    protected override void Start()
    {
        _hitPoints = maxHitPoints;

        foreach (GameObject e in elements)
            e.renderer.enabled = false;

        base.Start();
    }

    public override Destructible.Priority GetDestructiblePriority()
    {
        return Destructible.Priority.AfterEffects;
    }

    /// <summary>
    /// The spawned effect lives for the prefab particle system's startLifetime. Destroy(this)
    /// removes only this component, not the object.
    /// </summary>
    private void Damage(HitInfo hitInfo)
    {
        hitInfo.actualDamage = Mathf.Min(_hitPoints, hitInfo.damage);
        _hitPoints -= hitInfo.actualDamage;

        if (_hitPoints <= 0.0f)
        {
            if (capCollider)
                Scene.EffectsManager.HideDecals(capCollider.gameObject);

            if (capCollider && destructedMaterial)
                capCollider.material = destructedMaterial;

            if (destructionEffect)
            {
                GameObject fxPosition = (GameObject) Instantiate(destructionEffect, transform.position, transform.rotation);
                Destroy(fxPosition, destructionEffect.particleSystem.startLifetime);
            }

            foreach (GameObject e in elements)
                e.renderer.enabled = true;

            Destroy(this);
        }
    }

    public override void OnDamage(DamageInfo damageInfo)
    {
        if (damageInfo is HitInfo)
            Damage(damageInfo as HitInfo);

        base.OnDamage(damageInfo);
    }
}
