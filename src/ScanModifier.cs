/*
 * A timed weapon modifier that applies one damage multiplier to humans, covers and robots, plus an
 * accuracy multiplier. It removes itself when its duration runs out, and the base class then
 * unregisters it from the weapon.
 */
using UnityEngine;

public class ScanModifier : WeaponModifier
{
    private float _damageModidifer;
    private float _accuracy;
    private float _duration;

    /// <summary>
    /// Call this right after AddComponent. Otherwise _duration stays 0 and the first Update
    /// destroys the modifier.
    /// </summary>
    public void Init(float damageModidifer, float accuracy, float duration)
    {
        _damageModidifer = damageModidifer;
        _accuracy = accuracy;
        _duration = duration;
    }

    public override float GetDamageToHumansModifier()
    {
        return _damageModidifer;
    }

    public override float GetDamageToCoversModifier()
    {
        return _damageModidifer;
    }

    public override float GetDamageToRobotsModifier()
    {
        return _damageModidifer;
    }

    public override float GetAccuracyModifier()
    {
        return _accuracy;
    }

    private void Update()
    {
        // The countdown uses the real-time delta from TimeControl, so it does not follow the
        // game's time scale.
        _duration -= TimeControl.realTimeDelta;
        if(_duration < 0.0f)
        {
            Destroy(this);
        }
    }
}
