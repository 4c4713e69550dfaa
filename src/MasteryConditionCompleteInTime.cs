/*
 * Fulfilled when a successful mission's recorded missionTime is at or below the limit given in the
 * condition's first argument.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class MasteryConditionCompleteInTime : MasteryCondition
{
    public static string GetCondition()
    {
        return "complete_in_time";
    }

    public static string GetDescription(MissionData missionData)
    {
        List<string> arguments = missionData.GetMasteryConditionArguments(GetCondition());

        int totalSeconds = Util.ConvertGeneric<int>(arguments[0]);

        // Example: argument "150" gives 2 minutes and 30 seconds, shown as 02:30 through the mm
        // and ss format of a DateTime. Limits of 3600 or more put the minute value out of range
        // for DateTime.
        int minutes = totalSeconds / 60;
        totalSeconds -= minutes * 60;

        return Singleton<HdLocalizationManager>.Instance.LocalizeFormat("Complete mission in {0:mm}:{0:ss}.", new DateTime(1, 1, 1, 0, minutes, totalSeconds));
    }

    protected override void OnMissionFinished(Mission1.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
    {
        if(Mission.IsSuccess(reason))
        {
            if(! IsFulfilled())
            {
                if(Main.Instance.Statistics.missionStatistics.missionTime <= Util.ConvertGeneric<float>(arguments[0]))
                {
                    Fulfill();
                }
            }
        }

        base.OnMissionFinished(reason, mission, difficulty);
    }
}
