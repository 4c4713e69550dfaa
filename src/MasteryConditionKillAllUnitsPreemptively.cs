/*
 * Fails as soon as any bot whose data name matches the first argument damages the player. If none
 * did, a successful mission fulfills the goal.
 */
using UnityEngine;
using System.Collections.Generic;

public class MasteryConditionKillAllUnitsPreemptively :  MasteryCondition
{
    public static string GetCondition()
    {
        return "kill_all_units_preemptively";
    }

    public static string GetDescription(MissionData missionData)
    {
        List<string> arguments = missionData.GetMasteryConditionArguments(GetCondition());

        // The text upper-cases the argument and appends S, so "drone" becomes "Kill all DRONES
        // preemptively."
        return Singleton<HdLocalizationManager>.Instance.LocalizeFormat("Kill all {0}S preemptively.", arguments[0].ToUpper());
    }

    protected override void OnDamage(Character damager, Character victim, DamageInfo damage)
    {
        base.OnDamage(damager, victim, damage);

        if(_result)
        {
            if(victim is Player  &&  damager is Bot)
            {
                Bot bot = damager as Bot;
                // Only the bot's name is lower-cased, so the argument must be written in lower
                // case to ever match.
                if(bot.data.name.ToLower() == arguments[0])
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
            if(!IsFulfilled())
            {
                if(_result)
                {
                    Fulfill();
                }
            }
        }

        base.OnMissionFinished(reason, mission, difficulty);
    }

    private bool _result = true;
}
