/*
 * Listens on the global event hub for kills, stage completions and mission start and finish for as
 * long as this component lives. At each completed stage it passes every enemy still in the scene
 * to the per-enemy log step, and between stages it does the same for each enemy as it is killed.
 * When a mission finishes, it passes the mission and exit reason to the end-of-mission log step.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections.Specialized;

public class MissionLog : MonoBehaviour
{
    void Awake()
    {
        Subscribe(true);
    }

    /// <summary>
    /// Main.Exists is checked first because Subscribe reads Main.Instance, and the main object may
    /// already be gone during scene or application teardown.
    /// </summary>
    void OnDestroy()
    {
        if (Main.Exists)
            Subscribe(false);
    }

    void Subscribe(bool subscribe)
    {
        if (subscribe)
        {
            Main.Instance.Events.onKill += OnKill;
            Main.Instance.Events.onStageCompleted += OnStageCompleted;
            Main.Instance.Events.onMissionStarted += OnMissionStarted;
            Main.Instance.Events.onMissionFinished += OnMissionFinished;
        }
        else
        {
            Main.Instance.Events.onKill -= OnKill;
            Main.Instance.Events.onStageCompleted -= OnStageCompleted;
            Main.Instance.Events.onMissionStarted -= OnMissionStarted;
            Main.Instance.Events.onMissionFinished -= OnMissionFinished;
        }
    }

    /// <summary>
    /// Enemies killed earlier were logged in OnKill when they died, so this pass covers the enemies
    /// still in the scene when the stage ends.
    /// </summary>
    void OnStageCompleted(int stage)
    {
        foreach (Character e in Scene.Enemies)
            LogEnemy(e);
    }

    void OnKill(Character killer, Character victim, DamageInfo info)
    {
        if (victim.IsEnemy())
            LogEnemy(victim);
    }

    void LogEnemy(Character e)
    {
    }

    void OnMissionStarted(MissionData mission)
    {
    }

    void OnMissionFinished(Mission1.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
    {
        LogEnd(mission, reason);
    }

    void LogEnd(MissionData mission, Mission1.ExitReason reason)
    {
    }

    void AddToLog(string filename, bool forceHeader, OrderedDictionary values)
    {
    }
}
