/*
 * Registered as "kill_in_a_row_with_tap_to_fire". On a successful mission finish, it compares
 * _numKills with the first argument and fulfills the goal once that is reached.
 */
using UnityEngine;
using System.Collections.Generic;

public class MasteryConditionKillInARowWithTapToFire : MasteryCondition
{
    public static string GetCondition()
    {
        return "kill_in_a_row_with_tap_to_fire";
    }

    /// <summary>
    /// Reads the same first argument the finish check uses, so the shown count and the threshold
    /// agree.
    /// </summary>
    public static string GetDescription(MissionData missionData)
    {
        List<string> arguments = missionData.GetMasteryConditionArguments(GetCondition());

        return Singleton<HdLocalizationManager>.Instance.LocalizeFormat("Kill {0} enemies in a row with single tap-to-fire.", arguments[0]);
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
                // Example: argument "3" needs _numKills of at least 3 at a successful finish; the
                // check is skipped once the goal is already recorded.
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
