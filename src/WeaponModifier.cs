/*
 * The base component for weapon modifiers. When added, it finds the Weapon on the same GameObject
 * and registers with it. Subclasses override whichever getters they change. Every default is
 * neutral: multipliers return 1, the ammo and sound overrides return null, and
 * CanOverrideAmmunition returns true.
 */
using UnityEngine;
using Zenmetor.SoundManager;

public class WeaponModifier : MonoBehaviour
{
    protected Weapon _weapon;
    private bool _released;

    protected virtual void Awake()
    {
        // A Weapon must be on the same GameObject. Without one, GetComponent returns null and this
        // call throws.
        _weapon = GetComponent<Weapon>();
        _weapon.OnModifierAdd(this);
    }

    protected virtual void OnDestroy()
    {
        // The weapon is unregistered on destruction as well, so a modifier destroyed directly (as
        // ScanModifier does) still leaves the weapon's list.
        ReleaseImpl();
    }

    public void Release()
    {
        // _released keeps OnModifierDestroy to a single call, since Release also causes OnDestroy
        // to run.
        ReleaseImpl();
        Destroy(this);
    }

    private void ReleaseImpl()
    {
        if (!_released)
        {
            if (_weapon != null)
            {
                _weapon.OnModifierDestroy(this);
            }
            _released = true;
        }
    }

    public virtual bool CanOverrideAmmunition(WeaponData.AmmoType ammoType)
    {
        return true;
    }

    /// <summary>
    /// Null means no ammunition override.
    /// </summary>
    public virtual WeaponData.AmmoType? GetAmmunitionModifier()
    {
        return null;
    }

    public virtual float GetReloadingTimeModifier()
    {
        return 1;
    }

    public virtual float GetCriticalMultiplierModifier()
    {
        return 1;
    }

    public virtual float GetAccuracyModifier()
    {
        return 1;
    }

    public virtual float GetNumPelletsModifier()
    {
        return 1;
    }

    public virtual float GetMuzzleVelocityModifier()
    {
        return 1;
    }

    public virtual float GetDamageToHumansModifier()
    {
        return 1;
    }
    
    public virtual float GetDamageToCoversModifier()
    {
        return 1;
    }

    public virtual float GetDamageToRobotsModifier()
    {
        return 1;
    }

    public virtual float GetShockChanceModifier()
    {
        return 1;
    }

    public virtual float GetShockDPSModifier()
    {
        return 1;
    }

    public virtual float GetShockDurationModifier()
    {
        return 1;
    }

    public virtual float GetRateOfFireModifier()
    {
        return 1;
    }

    public virtual float GetBurstNumShotsModifier()
    {
        return 1;
    }

    public virtual float GetBurstRateOfFireModifier()
    {
        return 1;
    }

    public virtual float GetMaxAmmoModifier()
    {
        return 1;
    }

    public virtual float GetAmmoClipModifier()
    {
        return 1;
    }

    public virtual float GetHeatReduceSpeedModifier()
    {
        return 1;
    }

    public virtual float GetHeatPerShotModifier()
    {
        return 1;
    }

    /// <summary>
    /// Null means the weapon's own shot sound is kept.
    /// </summary>
    public virtual ISoundEffect GetShotEffect()
    {
        return null;
    }
}
