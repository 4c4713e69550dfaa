/*
 * Counts both scan-mode start and stop events and halves the total at mission end to get completed
 * scans. On success, the goal is fulfilled when that number reaches the first argument.
 */
using UnityEngine;
using System.Collections.Generic;

public class MasteryConditionScan : MasteryCondition
{
    public static string GetCondition()
    {
        return "scan";
    }

    public static string GetDescription(MissionData missionData)
    {
        List<string> arguments = missionData.GetMasteryConditionArguments(GetCondition());

        return Singleton<HdLocalizationManager>.Instance.LocalizeFormat("Use scan {0} times.", arguments[0]);
    }

    protected override void OnMissionFinished(Mission1.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
    {
        // Example: three starts and two stops give 5 events, and integer division yields 2, so a
        // scan still running at mission end is not counted.
        int numHalfCycles = _numScanModeEvents / 2; // we count starts and stops separately, yet every cycle starts and stops

        if(Mission.IsSuccess(reason))
        {
            if(!IsFulfilled())
            {
                if(numHalfCycles >= Util.ConvertGeneric<int>(arguments[0]))
                {
                    Fulfill();
                }
            }
        }

        base.OnMissionFinished(reason, mission, difficulty);
    }

    protected override void OnScanModeStarted(float realTimeSinceStartup)
    {
        base.OnScanModeStarted(realTimeSinceStartup);
        _numScanModeEvents++;
    }

    protected override void OnScanModeStopped(float realTimeSinceStartup)
    {
        base.OnScanModeStopped(realTimeSinceStartup);
        _numScanModeEvents++;
    }

    /// <summary>
    /// Starts at zero when the component is added and is never reset during its life.
    /// </summary>
    private int _numScanModeEvents = 0;
}
