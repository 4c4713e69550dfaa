/*
 * Counts player hits on scanned robot bots that are at or below zero health when the damage event
 * fires, provided the hit struck the bot's weak-spot rigidbody. A successful mission fulfills the
 * goal once the count reaches the first argument.
 */
using UnityEngine;
using System.Collections.Generic;

public class MasteryConditionShotRobotsInWeakspot : MasteryCondition
{
    public static string GetCondition()
    {
        return "shot_robots_in_weakspot";
    }

    public static string GetDescription(MissionData missionData)
    {
        List<string> arguments = missionData.GetMasteryConditionArguments(GetCondition());

        return Singleton<HdLocalizationManager>.Instance.LocalizeFormat("Kill {0} robots by shooting their weak spots.", Util.ConvertGeneric<int>(arguments[0]));
    }

    protected override void OnDamage(Character damager, Character victim, DamageInfo damage)
    {
        if(damager is Player  &&  victim is Bot  &&  damage is HitInfo)
        {
            Bot bot = victim as Bot;
            // Only damage events that find the bot at zero health or less are considered;
            // unscanned robots never count.
            if(bot.IsScanned()  &&  bot.IsRobot() && bot.health <= 0)
            {
                HitInfo hitInfo = damage as HitInfo;
                if(hitInfo.hitObject)
                {
                    Rigidbody hitBody = hitInfo.hitObject.GetComponent<Rigidbody>();
                    // The rigidbody is looked up on the hit object first, then in its children,
                    // and must be the exact body GetWeakSpot returns.
                    hitBody = !hitBody ? hitInfo.hitObject.GetComponentInChildren<Rigidbody>() : hitBody;

                    if(hitBody && hitBody == bot.GetWeakSpot())
                    {
                        _numKills++;
                    }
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
                if(_numKills >= Util.ConvertGeneric<int>(arguments[0]))
                {
                    Fulfill();
                }
            }
        }

        base.OnMissionFinished(reason, mission, difficulty);
    }

    private int     _numKills = 0;
}
