/*
 * Base component for per-mission mastery goals. Supervise takes each condition string of the last
 * mission and uses reflection to find the subclass whose static GetCondition returns it. It adds
 * that subclass to a GameObject and passes in the mission and condition through Init. Each
 * instance receives nine game events through virtual hooks that do nothing here; subclasses
 * override the hooks they need, may keep their own counters, and call Fulfill to record the goal.
 * Text for a condition comes from the subclass's static GetDescription, also found by reflection.
 */
using UnityEngine;
using System;
using System.Reflection;
using System.Collections.Generic;

public class MasteryCondition : MonoBehaviour
{
    public MissionData missionData { get { return _missionData; } }

    public string condition { get { return _condition; } }

    /// <summary>
    /// Re-read from the mission data on every access and keyed by the condition string, so it is
    /// meaningful only after Init has run.
    /// </summary>
    public List<string> arguments { get { return _missionData.GetMasteryConditionArguments(_condition); } }

    /// <summary>
    /// Subscriptions happen on Awake, not in Init; subclasses that override Awake or OnDestroy must
    /// call the base to keep subscribe and unsubscribe paired.
    /// </summary>
    protected virtual void Awake()
    {
        Main.Instance.Events.onMissionStarted           += OnMissionStarted;
        Main.Instance.Events.onMissionFinished          += OnMissionFinished;
        Main.Instance.Events.onWeaponShot               += OnWeaponShot;
        Main.Instance.Events.onConsumed                 += OnConsumableUsed;
        Main.Instance.Events.onDamage                   += OnDamage;
        Main.Instance.Events.onKill                     += OnKill;
        Main.Instance.Events.onDestroy                  += OnDevastate;
        Main.Instance.Events.onScanModeStarted          += OnScanModeStarted;
        Main.Instance.Events.onScanModeStopped          += OnScanModeStopped;
    }

    protected virtual void OnDestroy()
    {
        // When Main.Exists is false, unsubscribing is skipped so Main.Instance is not touched.
        if (Main.Exists)
        {
            Main.Instance.Events.onMissionStarted   -= OnMissionStarted;
            Main.Instance.Events.onMissionFinished  -= OnMissionFinished;
            Main.Instance.Events.onWeaponShot       -= OnWeaponShot;
            Main.Instance.Events.onConsumed         -= OnConsumableUsed;
            Main.Instance.Events.onDamage           -= OnDamage;
            Main.Instance.Events.onKill             -= OnKill;
            Main.Instance.Events.onDestroy          -= OnDevastate;
            Main.Instance.Events.onScanModeStarted  -= OnScanModeStarted;
            Main.Instance.Events.onScanModeStopped  -= OnScanModeStopped;
        }
    }

    protected virtual void Start()
    {
    }

    protected virtual void Update()
    {
    }

    protected virtual void OnWeaponShot(Character source, Weapon weapon)
    {
    }

    protected virtual void OnConsumableUsed(Character source, Consumable consumable)
    {
    }

    protected virtual void OnDamage(Character damager, Character victim, DamageInfo damage)
    {
    }

    protected virtual void OnKill(Character damager, Character victim, DamageInfo damage)
    {
    }

    protected virtual void OnDevastate(Character damager, Destructible destructible, DamageInfo damage)
    {
    }

    protected virtual void OnMissionStarted(MissionData mission)
    {
    }

    protected virtual void OnMissionFinished(Mission1.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
    {
    }

    protected virtual void OnScanModeStarted(float realTimeSinceStartup)
    {
    }

    protected virtual void OnScanModeStopped(float realTimeSinceStartup)
    {
    }

    /// <summary>
    /// Completion lives in the player's mission progress, keyed by mission data and condition
    /// string, so it outlasts this component.
    /// </summary>
    protected bool IsFulfilled()
    {
        return Main.Instance.PlayerInfo.missions.IsMasteryConditionFulfilled(_missionData, _condition);
    }

    protected void Fulfill()
    {
        Main.Instance.PlayerInfo.missions.FulfillMasteryCondition(_missionData, _condition);
    }

    private MasteryCondition Init(MissionData missionData, string condition)
    {
        _missionData = missionData;
        _condition = condition;

        return this;
    }

    private static Type GetMasteryConditionType(string condition)
    {
        // Scans every type of this assembly on each call. If two subclasses return the same
        // string, whichever GetTypes yields first wins; null means none matched.
        Assembly assembly = Assembly.GetAssembly(typeof(MasteryCondition));
        Type[] types = assembly.GetTypes();
        foreach(Type type in types)
        {
            if(type.IsSubclassOf(typeof(MasteryCondition)))
            {
                MethodInfo getConditionMethod = null;
                try
                {
                    // GetMethod throws AmbiguousMatchException for overloaded names; the catch
                    // leaves the method null, which is then logged as missing.
                    getConditionMethod = type.GetMethod("GetCondition", BindingFlags.Static | BindingFlags.Public);
                }
                catch
                {
                    // no problem
                }

                if(getConditionMethod != null)
                {
                    // Invoked without arguments, so GetCondition must be parameterless; a
                    // non-string result becomes null through the as cast.
                    string typeCondition = getConditionMethod.Invoke(null, null) as string;
                    if(typeCondition == condition)
                        return type;
                }
                else
                {
                    Debug.LogError("getConditionMethod is null for " + type.Name);
                }
            }
        }
        return null;
    }

    public static string GetMasteryConditionDescription(string condition, MissionData storyMissionData)
    {
        Type type = GetMasteryConditionType(condition);
        if(type != null)
        {
            MethodInfo getDescriptionMethod = null;
            try
            {
                getDescriptionMethod = type.GetMethod("GetDescription", BindingFlags.Static | BindingFlags.Public);
            }
            catch
            {
                // no problem
            }

            if(getDescriptionMethod != null)
            {
                // The mission data is the single argument, so each GetDescription must take
                // exactly one MissionData parameter.
                string description = getDescriptionMethod.Invoke(null, new object[] {storyMissionData}) as string;
                return description;
            }
            else
            {
                Debug.LogError("getDescriptionMethod is null for " + type.Name);
                return string.Empty;
            }
        }
        else
        {
            Debug.LogError("Mastery condition \"" + condition + "\" is not yet implemented!");
            // Both failure paths log and return an empty string rather than null.
            return string.Empty;
        }
    }

    public static void Supervise(GameObject obj)
    {
        // Conditions always come from AppGame.lastMission; each listed string adds its own
        // component, so a repeated string adds two.
        MissionData storyMissionData = Main.Instance.AppGame.lastMission;

        foreach(string condition in storyMissionData.masteryConditions)
        {
            Type type = GetMasteryConditionType(condition);

            if(type != null)
            {
                MasteryCondition masteryComponent = obj.AddComponent(type) as MasteryCondition;
                // Unity runs Awake inside AddComponent on an active GameObject, so events are
                // already subscribed when Init supplies the mission and condition.
                masteryComponent.Init(storyMissionData, condition);
                Debug.Log("Added mastery: " + GetMasteryConditionDescription(condition, storyMissionData));
            }
            else
            {
                Debug.LogError("Mastery condition \"" + condition + "\" is not yet implemented!");
            }
        }
    }

    private MissionData     _missionData;
    private string          _condition = string.Empty;
}
