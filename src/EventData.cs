/*
 * Models a time-limited event read from XML attributes and decides its phase and payout from
 * server time and the player's mission progress. The phase checks require the event to be enabled,
 * server time to be available and the startAfterMission mission to be completed. Progress always
 * comes from the first mission in the data table that is flagged as an event. Reward pays the
 * configured currency once that progress qualifies.
 */
using UnityEngine;
using System.Xml.Serialization;
using System;
using System.Linq;

#region EventData

public class EventData
{
    [XmlAttribute]     public string id                 { get; set; }
    [XmlAttribute]     public bool   enabled            { get; set; }
    [XmlAttribute]     public DateTime startDateUtc     { get; set; }
    [XmlAttribute]     public DateTime finishDateUtc    { get; set; }
    [XmlAttribute]     public string startAfterMission  { get; set; }
    [XmlAttribute]     public string logoImage          { get; set; }
    [XmlAttribute]     public int rewardValue           { get; set; }
    [XmlAttribute]     public string rewardCurrency     { get; set; }
    [XmlAttribute]     public int missionsToCompleteForReward { get; set; }

    public Texture logoImageTexture
    {
        get { return Util.LoadFromResourcesOrBundles<Texture>("Assets/UI/Event/Textures/Bundles", logoImage); }
    }

    private bool isAvailable
    {
        get {
            return enabled 
                && Util.IsServerTimeAvailable() 
                && Main.Instance.PlayerInfo.missions.IsMissionCompleted(startAfterMission); 
        }
    }
    
    /// <summary>
    /// Example: 3 of 5 missions done is not complete, while 5 of 5 is; a total of 0 with 0 done
    /// also counts as complete.
    /// </summary>
    public bool IsCompleted()
    {
        int total;
        int value = GetCompletedMissionsCount(out total);
        return value >= total;
    }

    public bool IsRunning() 
    {
        if (isAvailable)
        {
            if (IsCompleted())
            {
                return false;
            }

            var serverDateTime = Util.ReliableUtcNow;
            // The comparisons are strict, so the exact start and finish instants fall outside the
            // running window.
            return startDateUtc < serverDateTime && serverDateTime < finishDateUtc;
        }

        return false;
    }

    public bool IsInPast() 
    {
        if (isAvailable)
        {
            var serverDateTime = Util.ReliableUtcNow;
            return serverDateTime > finishDateUtc;
        }
        return false;
    }

    public bool IsUpcoming() 
    {
        if (isAvailable)
        {
            var serverDateTime = Util.ReliableUtcNow;
            return serverDateTime < startDateUtc;
        }
        return false;
    }

    /// <summary>
    /// Negative once the finish time has passed; zero when server time is unavailable.
    /// </summary>
    public TimeSpan timeLeft
    {
        get
        {
            return Util.IsServerTimeAvailable() ? finishDateUtc - Util.ReliableUtcNow : TimeSpan.Zero;
        }
    }

    public TimeSpan timeTillStart
    {
        get
        {
            return Util.IsServerTimeAvailable() ? startDateUtc - Util.ReliableUtcNow : TimeSpan.Zero;
        }
    }


    public bool wasRewarded
    {
        get
        {
            var eventMission = Main.Instance.Data.missions.First(m => m.Value.IsEvent()).Value;
            return eventMission != null && Main.Instance.PlayerInfo.missions.lastEventRewarded == eventMission.missionClass;
        }

        private set
        {
            // Only true is stored; assigning false leaves the recorded event untouched.
            if (value)
            {
                var eventMission = Main.Instance.Data.missions.First(m => m.Value.IsEvent()).Value;
                if (eventMission != null)
                {
                    Main.Instance.PlayerInfo.missions.lastEventRewarded = eventMission.missionClass;
                }
            }
        }
    }

    public bool shouldBeRewarded
    {
        get
        {
            int total;
            // Requires that the reward is not yet paid, the event has ended or is completed, and
            // at least one mission is done.
            return !wasRewarded
                   && (IsInPast() || IsCompleted())
                   && GetCompletedMissionsCount(out total) > 0;
        }
    }

    public bool isRewardReal
    {
        get
        {
            int total;
            return GetCompletedMissionsCount(out total) >= missionsToCompleteForReward;
        }
    }

    public void Reward()
    {
        if (shouldBeRewarded)
        {
            // The event is marked rewarded before the threshold check, so one below
            // missionsToCompleteForReward is closed out with no payment. With a threshold of 3 and
            // 2 missions done after the finish, nothing is paid and shouldBeRewarded turns false
            // afterwards.
            wasRewarded = true;

            if (isRewardReal)
            {
                Main.Instance.PlayerInfo.stats.EarnMoney(rewardCurrency, rewardValue, "EventEnd", "Reward");
            }
        }
    }


    private int GetCompletedMissionsCount(out int total)
    {
        int completed = 0;

        var eventMission = Main.Instance.Data.missions.First(m => m.Value.IsEvent()).Value;
        Main.Instance.PlayerInfo.missions.ProgressOf(eventMission.missionClass, 1, out completed, out total);

        return completed;
    }
}

#endregion
