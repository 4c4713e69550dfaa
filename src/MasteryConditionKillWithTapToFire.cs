/*
 * Registered as "kill_with_tap_to_fire". On a successful mission finish, it fulfills the goal if
 * _numKills reaches the first argument.
 */
using UnityEngine;
using System.Collections.Generic;

public class MasteryConditionKillWithTapToFire : MasteryCondition
{
    public static string GetCondition()
    {
        return "kill_with_tap_to_fire";
    }

    /// <summary>
    /// The description inserts the raw argument text as the count.
    /// </summary>
    public static string GetDescription(MissionData missionData)
    {
        List<string> arguments = missionData.GetMasteryConditionArguments(GetCondition());

        return Singleton<HdLocalizationManager>.Instance.LocalizeFormat("Kill {0} enemies with tap-to-fire.", arguments[0]);
    }

    protected override void OnKill(Character damager, Character victim, DamageInfo damage)
    {
        base.OnKill(damager, victim, damage);
    }

    protected override void OnMissionFinished(Mission1.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
    {
        if(Mission.IsSuccess(reason))
        {
            if(!IsFulfilled())
            {
                // The argument is converted to int first, so "10" needs _numKills of at least 10;
                // a goal already fulfilled is left untouched.
                if(_numKills >= Util.ConvertGeneric<int>(arguments[0]))
                {
                    Fulfill();
                }
            }
        }

        base.OnMissionFinished(reason, mission, difficulty);
    }

    private int _numKills = 0;
}
