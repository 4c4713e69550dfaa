/*
 * Fails the goal once an unscanned informant bot is killed, unless the killing hit used Electric
 * or Cryo ammo. If that never happens, a successful mission fulfills it.
 */
using UnityEngine;

public class MasteryConditionCaptureAllInformants : MasteryCondition
{
    public static string GetCondition()
    {
        return "capture_all_informants";
    }

    public static string GetDescription(MissionData missionData)
    {
        return Singleton<HdLocalizationManager>.Instance.Localize("Capture all informants.");
    }

    protected override void OnKill(Character damager, Character victim, DamageInfo damage)
    {
        base.OnKill(damager, victim, damage);

        // After _result turns false nothing sets it back, so one such kill fails the whole
        // mission; only Bot victims are checked.
        if(_result && victim is Bot)
        {
            Bot bot = victim as Bot;

            // Scanned bots are skipped, informants or not.
            if(! bot.IsScanned())
            {
                bool isInformant = bot.IsInformant();

                if(damage is HitInfo)
                {
                    HitInfo hitInfo = damage as HitInfo;
                    // For damage that is not a HitInfo, the informant flag stays as IsInformant
                    // returned.
                    if(hitInfo.ammoType == WeaponData.AmmoType.Electric  ||  hitInfo.ammoType == WeaponData.AmmoType.Cryo)
                        isInformant = false;
                }

                if(isInformant)
                {
                    _result = false;
                }
            }
        }
    }

    protected override void OnMissionFinished(Mission1.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
    {
        if(Mission.IsSuccess(reason))
        {
            if(! IsFulfilled())
            {
                if(_result)
                {
                    Fulfill();
                }
            }
        }
    }

    private bool _result = true;
}
