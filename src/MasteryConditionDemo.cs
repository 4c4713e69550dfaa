/*
 * Registers under "demo" and overrides every hook of the base, each one only forwarding to it. It
 * never calls Fulfill, so this condition is never completed.
 */
using UnityEngine;

public class MasteryConditionDemo : MasteryCondition
{
    public static string GetCondition()
    {
        return "demo";
    }

    public static string GetDescription(MissionData missionData)
    {
        return Singleton<HdLocalizationManager>.Instance.Localize("Demo");
    }

    /// <summary>
    /// Removing this base call would leave the component without any event subscriptions, while
    /// OnDestroy would still unsubscribe.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Start and Update are empty in the base, so these overrides add no per-frame work.
    /// </summary>
    protected override void Update()
    {
        base.Update();
    }

    protected override void OnWeaponShot(Character source, Weapon weapon)
    {
        base.OnWeaponShot(source, weapon);
    }

    protected override void OnConsumableUsed(Character source, Consumable consumable)
    {
        base.OnConsumableUsed(source, consumable);
    }

    protected override void OnDamage(Character damager, Character victim, DamageInfo damage)
    {
        base.OnDamage(damager, victim, damage);
    }

    protected override void OnKill(Character damager, Character victim, DamageInfo damage)
    {
        base.OnKill(damager, victim, damage);
    }

    protected override void OnMissionStarted(MissionData mission)
    {
        base.OnMissionStarted(mission);
    }

    /// <summary>
    /// Nothing is counted here, so a successful mission finish has no effect for this condition.
    /// </summary>
    protected override void OnMissionFinished(Mission1.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
    {
        base.OnMissionFinished(reason, mission, difficulty);
    }

    protected override void OnScanModeStarted(float realTimeSinceStartup)
    {
        base.OnScanModeStarted(realTimeSinceStartup);
    }

    protected override void OnScanModeStopped(float realTimeSinceStartup)
    {
        base.OnScanModeStopped(realTimeSinceStartup);
    }
}
