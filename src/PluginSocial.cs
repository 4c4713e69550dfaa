/*
 * Connects to Unity's Social API on the iPhone player. Initialize enables the default achievement
 * completion banner and starts local-user authentication; its callback loads the achievements and
 * logs how many arrived. ReportAchievement sends 100 percent progress through
 * ReportAchievementProgress. The reporting methods and both callbacks return early when the plugin
 * is disabled or the platform is not iPhone, but GetNameId and Parse make no such check.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.Impl;
using UnityEngine.SocialPlatforms.GameCenter;

public class PluginSocial : PluginBase
{
    public PluginSocial() : base(DebugLog.Type.Message, "Social")
    {

    }

    ~PluginSocial()
    {

    }

    public override void Parse(System.Xml.XmlNode node)
    {
        base.Parse(node);
    }

    public override void Initialize()
    {
		if (!Enabled || Application.platform != RuntimePlatform.IPhonePlayer)
        {
            return;
        }
        
        GameCenterPlatform.ShowDefaultAchievementCompletionBanner(true);
        // The cast picks the Authenticate overload that takes an Action<bool> callback.
        Social.localUser.Authenticate((System.Action<bool>)this.ProcessAuthentication);
    }

    public override void DebugPrint()
    {
		if (!Enabled || Application.platform != RuntimePlatform.IPhonePlayer)
        {
            return;
        }
    }

    /// <summary>
    /// Has no platform or enabled check, so it returns the local user's id whatever the
    /// authentication state.
    /// </summary>
    public string GetNameId()
    {
        return Social.localUser.id;
    }

    public void ReportAchievement(string achievementId)
    {
		if (!Enabled || Application.platform != RuntimePlatform.IPhonePlayer)
        {
            return;
        }

        // Unity's progress scale runs from 0 to 100, so 100 marks the achievement complete.
        ReportAchievementProgress(achievementId, 100.0f);
    }

    public void ReportAchievementProgress(string achievementId, float progress)
    {
		if (!Enabled || Application.platform != RuntimePlatform.IPhonePlayer)
        {
            return;
        }

        // The callback only logs the outcome; a failed report is not retried.
        Social.ReportProgress(achievementId, progress,
            (bool result) =>
            {
                if (result)
                {
                    Debug.Log("Successfully reported achievement progress");
                }
                else
                {
                    Debug.Log("Failed to report achievement");
                }
            }
        );
    }

    void ProcessAuthentication(bool success)
    {
		if (!Enabled || Application.platform != RuntimePlatform.IPhonePlayer)
        {
            return;
        }

        if (success)
        {
            Debug.Log("Authenticated, checking achievements");

            // Request loaded achievements, and register a callback for processing them
            Social.LoadAchievements(ProcessLoadedAchievements);
        }
        else
        {
            Debug.Log("Failed to authenticate");
        }
    }

    void ProcessLoadedAchievements(IAchievement[] achievements)
    {
		if (!Enabled || Application.platform != RuntimePlatform.IPhonePlayer)
        {
            return;
        }

        // An empty array is logged as an error; the achievements are not used in any other way.
        if (achievements.Length == 0)
        {
            Debug.Log("Error: no achievements found");            
        }
        else
        {
            Debug.Log("Got " + achievements.Length + " achievements");
        }
    }
}
