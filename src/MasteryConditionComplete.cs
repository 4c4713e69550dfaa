/*
 * Any mission end that Mission.IsSuccess accepts fulfills this goal, unless it is already recorded
 * as fulfilled.
 */
using UnityEngine;

public class MasteryConditionComplete : MasteryCondition
{
    public static string GetCondition()
    {
        return "complete";
    }

    public static string GetDescription(MissionData missionData)
    {
        return Singleton<HdLocalizationManager>.Instance.Localize("Complete mission.");
    }

    protected override void OnMissionFinished(Mission1.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
    {
        if(Mission.IsSuccess(reason))
        {
            // The IsFulfilled check avoids rewriting a goal already recorded for this mission.
            if(! IsFulfilled())
            {
                Fulfill();
            }
        }

        base.OnMissionFinished(reason, mission, difficulty);
    }
}
