/*
 * Counts destructibles destroyed by the player during the mission; on success, the goal is
 * fulfilled when the count reaches the first argument.
 */
using UnityEngine;
using System.Collections.Generic;

public class MasteryConditionDestroyCovers : MasteryCondition
{
    public static string GetCondition()
    {
        return "destroy_covers";
    }

    public static string GetDescription(MissionData missionData)
    {
        List<string> arguments = missionData.GetMasteryConditionArguments(GetCondition());

        return Singleton<HdLocalizationManager>.Instance.LocalizeFormat("Destroy {0} enemy covers.", arguments[0]);
    }

    protected override void OnDevastate(Character damager, Destructible destructible, DamageInfo damage)
    {
        base.OnDevastate(damager, destructible, damage);

        // Any Destructible destroyed by a Player counts, whatever it is; destruction by other
        // characters is ignored.
        if(damager is Player)
        {
            _numDestroyedObjects++;
        }
    }

    protected override void OnMissionFinished(Mission1.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
    {
        if(Mission.IsSuccess(reason))
        {
            if(!IsFulfilled())
            {
                // Example: with argument "5", five or more player-destroyed objects fulfill the
                // goal; four do not.
                if(_numDestroyedObjects >= Util.ConvertGeneric<int>(arguments[0]))
                {
                    Fulfill();
                }
            }
        }

        base.OnMissionFinished(reason, mission, difficulty);
    }
    
    private int _numDestroyedObjects = 0;
}
