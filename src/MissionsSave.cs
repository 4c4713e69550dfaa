using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

/// <summary>
/// Represents player's missions 
/// will be serialized from/to xml's mission part
/// </summary>
[XmlTypeAttribute("missions")]
public class MissionsSave : BaseSave<MissionsSave, MissionsSave.Controller> {

    /// <summary>
    /// represents completion instance
    /// </summary>
    [Serializable]
    public class Completion {
        /// <summary>
        /// id of the mission
        /// </summary>
        public string id;
        /// <summary>
        /// UTC time of the completion
        /// </summary>
        public DateTime date;

        /// <summary>
        /// resolves completion record into metadata instance
        /// </summary>
        public MissionData data {
            get { return Data.Mission(id); }
        }
    }

    /// <summary>
    /// Represents the number of times the player has completed a Mission
    /// </summary>
    [Serializable]
    public class MissionCompletionCount
    {
        /// <summary>
        /// String name of Mission ID
        /// </summary>
        public string missionId;
        /// <summary>
        /// Total number of times the mission ID has won
        /// (only takes into account wins after implementation)
        /// </summary>
        public int winCount;
        /// <summary>
        /// Total number of times the mission ID has lost
        /// (only takes into account losses after implementation)
        /// </summary>
        public int loseCount;
    }

    /// <summary>
    /// Per-tier timestamp stored as DateTime ticks (100 ns units). A time of 0 means no timer has
    /// been started for that tier.
    /// </summary>
    public class MissionTimer
    {
        public int tier;
        public long time;

    }

    /// <summary>
    /// controller implementation for general missions maintenance
    /// </summary>
    public class Controller : BaseSave<MissionsSave, Controller>.BaseController {

        /// <summary>
        /// the time to take into account in dailies
        /// </summary>
        public const float dailiesDay = 23.0f;

        /// <summary>
        /// how many dailies per day
        /// </summary>
        public const int dailiesPerDay = 3;

        /// <summary>
        /// after how much delay of 23hours you can complete dailies
        /// </summary>
        public const float dailiesDelay = 0.0f;

        /// <summary>
        /// Lazily built set of MissionData resolved from _save.missionsCompleted. It is set to null
        /// whenever the list it mirrors may have changed, and missionsCompletedCache rebuilds it on
        /// the next read.
        /// </summary>
        private HashSet<MissionData> missionsCompletedInternal;

        /// <summary>
        /// -1 is a sentinel meaning "not counted yet". The completedStoryMissions getter fills it
        /// in from the completed set on first read.
        /// </summary>
        private int _completedStoryMissions = -1;

        /// <summary>
        /// Get all the completed mission of a type
        /// Returned collection is a copy
        /// </summary>
        /// <param name="missionClass">mission type</param>
        /// <returns>completed missions pertaining to selected type</returns>
        public HashSet<MissionData> CompletedOf(string missionClass) {
            return Util.ToHashSet(
                from mission in missionsCompletedCache
                where mission.missionClass == missionClass
                select mission
            );
        }

        /// <summary>
        /// Gets all the completed mission of a type
        /// Returned collection is a copy
        /// </summary>
        /// <param name="missionClass">mission type</param>
        /// <param name="groupName">group name</param>
        /// <returns>completed missions pertaining to selected type</returns>
        public HashSet<MissionData> CompletedOf(string missionClass, string groupName)
        {
            return Util.ToHashSet(
                from mission in missionsCompletedCache
                where mission.missionClass == missionClass
                where mission.@group == groupName
                select mission
            );
        }

        /// <summary>
        /// Gets all the completed mission of a group and tier
        /// Returned collection is a copy
        /// </summary>
        /// <param name="groupName">group name</param>
        /// <param name="tier">tier</param>
        /// <returns>completed missions pertaining to selected group and tier</returns>
        public HashSet<MissionData> CompletedOf(string groupName, int tier)
        {
            return Util.ToHashSet(
                from mission in missionsCompletedCache
                where mission.@group == groupName && mission.tier == tier
                select mission
            );
        }

        /// <summary>
        /// Gets all the completed under class, tier and group
        /// </summary>
        public HashSet<MissionData> CompletedOf(string missionClass, string groupName, int tier)
        {
            return Util.ToHashSet(
                from mission in missionsCompletedCache
                where mission.missionClass == missionClass && mission.@group == groupName && mission.tier == tier
                select mission
            );
        }

        /// <summary>
        /// gets all the completed missions
        /// </summary>
        /// <returns>all the completed missions</returns>
        public HashSet<MissionData> CompletedAll() {
            // This returns the live cache, not a copy, so adding to or removing from the result
            // changes the controller's view of completed missions.
            return missionsCompletedCache;
        }

        /// <summary>
        /// gets the last completed mission
        /// </summary>
        public string lastMission {
            get {
                // LastOrDefault on a HashSet follows the set's enumeration order, not completion
                // order. When nothing is completed, the getter falls back to the mission currently
                // loaded in MissionManager, and then to an empty string.
                MissionData d = missionsCompletedCache.LastOrDefault();
                return d == null ?
                    Singleton<MissionManager>.Instance.CurrentMissionData == null ?
                        string.Empty : Singleton<MissionManager>.Instance.CurrentMissionData.id
                            : d.id;
            }
        }

        public string lastAttemptedMission
        {
            get
            {
                return Singleton<MissionManager>.Instance.CurrentMissionData == null ?
                       string.Empty : Singleton<MissionManager>.Instance.CurrentMissionData.id;
            }
        }

        /// <summary>
        /// Gets the playing time of the daily missions played
        /// </summary>
        public int DailyPlayTimes(ref DateTime[] times) {
            // The caller's array must hold at least dailiesPerDay entries, because up to that many
            // are written. Entries come newest first, since the loop walks backward from the most
            // recent completion.
            int c = 0;
            for (int i = _save.missionsCompleted.Count - 1; i >= 0; --i) {
                Completion completion = _save.missionsCompleted[i];
                if (!completion.data.IsDaily()) continue;
                // Dates that are not marked as UTC are converted, so every value written to the
                // array is UTC.
                times[c++] = completion.date.Kind == DateTimeKind.Utc ? completion.date : completion.date.ToUniversalTime ();
                if (c >= dailiesPerDay) break;
            }
            return c;
        }

        public int SameDayDailiesCompleted()
        {
            // The counter starts at 1 because the first (newest) daily found becomes the reference
            // point. This means the method returns 1 even when no dailies have been completed at
            // all.
            int t = 1;

            DateTime Today = DateTime.MinValue;
            for (int i = _save.missionsCompleted.Count - 1; i >= 0; --i)
            {
                Completion completion = _save.missionsCompleted[i];
                if (!completion.data.IsDaily()) continue;
                if(Today == DateTime.MinValue)
                {
                    Today = completion.date;
                }
                else
                {
                    // Counts dailies finished within 23 hours before the newest one. For example,
                    // if the newest is at 20:00 and earlier ones are at 10:00 and 02:00, the gaps
                    // are 10 h and 18 h, so the result is 3.
                    if((Today - completion.date).TotalHours < dailiesDay)
                    {
                        t++;
                    }    
                }
                
                // The count stops at dailiesPerDay, so the result is never larger than 3.
                if (t >= dailiesPerDay) break;
            }

            return t;
        }

        /// <summary>
        /// gets the daily play time at time of index from the last
        /// </summary>
        /// <param name="skip">zero or positive, 0 means immediate last completed
        /// daily mission, 1 means the previous daily mission, etc
        /// </param>
        /// <returns>UTC DateTime</returns>
        public DateTime DailyPlayTime(int skip) {
            // Walks backward through the completions. Each daily found uses up one step of skip,
            // and the first daily found after skip goes negative is returned. With skip = 1, the
            // second most recent daily is returned.
            Completion c = null;
            for (int i = _save.missionsCompleted.Count -1; i >= 0; --i) {
                Completion completion = _save.missionsCompleted[i];
                if (!completion.data.IsDaily()) continue;
                if ((skip = skip -1) >= 0) continue;
                c = _save.missionsCompleted[i];
                break;
            }
            // DateTime.MinValue signals that there are fewer than skip + 1 daily completions.
            if (c == null) return DateTime.MinValue;

            return c.date.Kind == DateTimeKind.Utc ? c.date : c.date.ToUniversalTime();
        }

        /// <summary>
        /// Gets the last completed mission of a type
        /// </summary>
        /// <param name="missionClass">mission's class</param>
        /// <returns>last missions</returns>
        public MissionData LastOf(string missionClass) {
            // The result keeps the order of the data list for the class, so "last" means last in
            // data order among the completed missions, not the one completed most recently.
            MissionData data = Main.Instance.Data.MissionsOfClass(missionClass)
                .Intersect(CompletedOf(missionClass))
                .LastOrDefault();
            return data;
        }

        /// <summary>
        /// Gets the next mission data in queue for player to play in the specified
        /// class type
        /// </summary>
        /// <param name="missionClass">mission class type</param>
        /// <returns>mission data or null if no more</returns>
        public MissionData NextOf(string missionClass) {
            // A tier of -1 is passed through to MissionsOfClassTier for the class-wide lookup.
            return NextOf(missionClass, -1);
        }

        public MissionData NextOf(string missionClass, int tier)
        {
            HashSet<MissionData> completed = CompletedOf(missionClass);
            List<MissionData> notCompleted = Main.Instance.Data.MissionsOfClassTier(missionClass, tier).ToList();

            // Sorting by tier makes the lowest-tier incomplete mission come first. The result can
            // be null when every mission of the class is completed.
            notCompleted.Sort((x, y) =>
            {
                return x.tier.CompareTo(y.tier);
            });

            foreach (MissionData data in notCompleted)
            {
                if (!completed.Contains(data))
                    return data;
            }

            return null;
        }

        /// <summary>
        /// gets the next story mission data
        /// </summary>
        public MissionData nextStory {
            get {
                return NextOf("Story");
            }
        }

        public MissionData nextMissionInTierAndGroup(int tier, string groupName)
        {
            HashSet<MissionData> completed = CompletedOf(groupName, tier);
            List<MissionData> ery = Main.Instance.Data.MissionsOfTierAndGroup(groupName, tier).ToList();
            // Missions are tried in the order MissionsOfTierAndGroup returns them. Null means
            // every mission in that group and tier is done.
            foreach (MissionData data in ery)
            {
                if (!completed.Contains(data))
                    return data;
            }

            return null;
        }

        public MissionData nextMissionInClassTierAndGroup(string missionClass, int tier, string groupName)
        {
            HashSet<MissionData> completed = CompletedOf(missionClass, groupName, tier);
            List<MissionData> ery = Main.Instance.Data.MissionsOfClassTierAndGroup(missionClass, tier, groupName).ToList();
            foreach (MissionData data in ery)
            {
                if (!completed.Contains(data))
                    return data;
            }

            return null;
        }

        public string VIPEventId
        {
            get { return _save.vipEventID; }
            set { _save.vipEventID = value; }
        }

        public string InstalledVIPEventEndDate
        {
            get { return _save.installedVIPEventEndDate; }
            set { _save.installedVIPEventEndDate = value; }
        }

        public string InstalledVIPEventStartDate
        {
            get { return _save.installedVIPEventStartDate; }
            set { _save.installedVIPEventStartDate = value; }
        }

        /// <summary>
        /// gets the tier until which the user can progress
        /// </summary>
        public int storyTier {
            get {
                // When there is no story mission left, the player is treated as having reached the
                // highest tier.
                MissionData next = nextStory;
                return next == null ? Main.Instance.Data.tierMax
                    :next.tier;
            }
        }

        /// <summary>
        /// Determines whether this mission can be played now
        /// </summary>
        /// <param name="mission">mission data</param>
        public bool IsPlayable(MissionData mission) {
            // A story mission is playable only within the unlocked tier and only while some story
            // mission is still incomplete. It does not check whether this particular mission has
            // been completed.
            if (mission.IsStory()) {
                if (mission.tier > storyTier) return false;
                MissionData next = NextOf(mission.missionClass);
                return next != null;
            }

            // These mode classes are limited by the story tier, and are playable while some
            // mission of their class and tier is still incomplete.
            if (mission.IsEscalation() || mission.IsOnslaught() || mission.IsHostage() || mission.IsSurvival()) {
                if (mission.tier > storyTier) return false;
                MissionData next = NextOf(mission.missionClass, mission.tier);
                return next != null;
            }

            if (mission.IsEvent()) {
                // Event missions are allowed only while the event is running; the story tier plays
                // no part.
                if (!Main.Instance.Data.missionEvent.IsRunning()) return false;
                MissionData next = NextOf(mission.missionClass, mission.tier);
                return next != null;
            }

            // Trainings and dailies must be in the current pool. Dailies also need server time, so
            // the local clock cannot be used to bypass the daily limits.
            if (mission.IsTraining() || mission.IsDaily()) {
                return _save.missionsPooled.Contains(mission.id) &&
                    (!mission.IsDaily() || Util.IsServerTimeAvailable());
            }

            // Special missions are never playable through this check. Any class not matched above
            // is always playable.
            if (mission.IsSpecial()) return false;
            
            return true;
        }

        /// <summary>
        /// Determines whether this mission is no more playable and must be grayed for player
        /// 
        /// what we do here is that: we first gather all the mission class for each mission that the player has completed for a tier.
        /// and then we pick only those mission classes which were completed ie. all mission in that class are completed for
        /// that particular tier. Then we just return the classes that fulfill the above condition and this mission's class is the FOUND class
        /// such very specific we are.
        /// </summary>
        /// <param name="tier">tier</param>
        /// <returns>mission class(es)</returns>
        public HashSet<string> Grayed(int tier) {
            // Daily and training are always candidates, even without completions in this tier, but
            // they can be grayed only on the current story tier.
            string[] lastTiered = new string[] { "daily", "training" };
            return Util.ToHashSet(
                from c in (from m in CompletedAll() where m.tier == tier select m.missionClass).Union(lastTiered).Distinct()
                where (!lastTiered.Contains(c) || tier == storyTier) && !(from m in Main.Instance.Data.MissionsOfClassTier(c, tier)
                                                                          where m.IsPlayable() || m.IsSpecial()
                                                                          select m).Any()
                select c
            );
        }

        /// <summary>
        /// Remove mission list generated from the finish mission from the Tier Mission screen
        /// </summary>
        /// <param name="id">mission id</param>
        public void RemoveFromFinishedGlobalAssaultMissionsList(string id)
        {
            // This removes every completion record with this id, and clears missionsCompletedCache
            // so it is rebuilt on the next read.
            _save.missionsCompleted.RemoveAll(m => m.id == id);
            missionsCompletedInternal = null;
        }

        public void AddToPrevSpecialMissionList(MissionData mission)
        {
            _save.prevSpecialMissionsGenerated.Add(new MissionsSave.Completion { id = mission.id, date = Util.ReliableUtcNow});
        }

        public void RemoveFromPrevSpecialMissionsList(MissionData mission)
        {
            _save.prevSpecialMissionsGenerated.RemoveAll(item => item.id == mission.id);
        }

        public void ClearPrevSpecialMissionsList(int tier, MissionData.MissionClass missionClass)
        {
            // Matching happens through Completion.data, so each entry's id has to resolve in
            // Data.Mission for this filter to work.
            _save.prevSpecialMissionsGenerated.RemoveAll(m => m.data.GetMissionClass() == missionClass
                && m.data.tier == tier);
        }

        public void AddToSpecialMissionsList(MissionData mission)
        {
            _save.specialMissionsGenerated.Add(new MissionsSave.Completion { id = mission.id, date = Util.ReliableUtcNow});
        }

        public void RemoveFromSpecialMissionsList(MissionData mission)
        {
            _save.specialMissionsGenerated.RemoveAll(item => item.id == mission.id);
        }

        public void ClearSpecialMissionsList(int tier, MissionData.MissionClass missionClass)
        {
            _save.specialMissionsGenerated.RemoveAll(m =>  m.data.GetMissionClass() == missionClass 
                && m.data.tier == tier);
        }

        public void RemoveAllSavedCompletedGrindMissions(int tier)
        {
            // The save list and the cache are trimmed together, so they stay consistent and no
            // rebuild is needed.
            _save.missionsCompleted.RemoveAll(m => m.data.GetMissionClass() == MissionData.MissionClass.Grind
                && m.data.tier == tier);
            missionsCompletedCache.RemoveWhere(m=>m.GetMissionClass() == MissionData.MissionClass.Grind
                && m.tier == tier);
        }

        public void RemoveAllSavedCompletedLTMMissions(int tier)
        {
            _save.missionsCompleted.RemoveAll(m => (m.data.GetMissionClass() == MissionData.MissionClass.Rare
                || m.data.GetMissionClass() == MissionData.MissionClass.Challenge1 
                || m.data.GetMissionClass() == MissionData.MissionClass.Challenge2 ) 
                && m.data.tier == tier);
            missionsCompletedCache.RemoveWhere(m => (m.GetMissionClass() == MissionData.MissionClass.Rare
                || m.GetMissionClass() == MissionData.MissionClass.Challenge1 
                || m.GetMissionClass() == MissionData.MissionClass.Challenge2)
                && m.tier == tier);
        }

        public TimeSpan TimeToNextGrindMission(int tier)
        {
            // Time elapsed since the tier's stored tick. When no tick is stored, the value 0
            // becomes DateTime year 1, so the elapsed time is very large and the result is deeply
            // negative.
            TimeSpan ts = (Util.UnReliableUtcNow - new DateTime(GetGrindMissionTime(tier)));
            float temp = Main.Instance.Settings.GetFloat("grind_mission_break_hr").Value;
            // Converts fractional hours into hours and minutes, dropping seconds. For example, 1.5
            // gives 1 h 30 min and 2.25 gives 2 h 15 min. The result goes negative once the
            // cooldown has passed.
            TimeSpan s = new TimeSpan((int)temp, (int)((temp - (int)temp ) * 60), 0);
            return s - ts;
        }

        public TimeSpan TimeToNextLTMMission(int tier)
        {
            TimeSpan ts = (Util.UnReliableUtcNow - new DateTime(GetLTMMissionTime(tier)));
            float temp = Main.Instance.Settings.GetFloat("ltm_mission_change_hr").Value;
            TimeSpan s = new TimeSpan((int)temp, (int)((temp - (int)temp) * 60), 0);
            return s - ts;
        }

        public long GetGrindMissionTime(int tier)
        { 
            // Only the first entry for the tier is used. A return of 0 means no timer exists for
            // that tier.
            MissionTimer temp = _save.GrindMissionCompletedTick.Find(m => m.tier == tier);
            if (temp != null)
            {
                return temp.time;
            }
            return 0L;
        }

        public long GetLTMMissionTime(int tier)
        {
            MissionTimer temp = _save.LTMMissionsGeneratedTick.Find(m => m.tier == tier);
            if (temp != null)
            {
                return temp.time;
            }
            return 0L;
        }

        public void ResetGrindMissionTime(int tier)
        {
            for (int i = 0; i < _save.GrindMissionCompletedTick.Count; i++)
            {
                if (_save.GrindMissionCompletedTick[i].tier == tier)
                {
                    _save.GrindMissionCompletedTick[i].time = 0L;
                    break;
                }
            }

            // The reset is written to disk right away through PlayerInfo.Save. The Set methods
            // below only change memory.
            Main.Instance.PlayerInfo.Save();
        }

        public void SetTimeForNewGrindMissions(int tier)
        {
            MissionTimer temp = null;
            for (int i = 0; i < _save.GrindMissionCompletedTick.Count; i++)
            {
                if (_save.GrindMissionCompletedTick[i].tier == tier)
                {
                    temp = _save.GrindMissionCompletedTick[i];
                    break;
                }
            }
            if (temp != null)
            {
                // The existing entry for the tier is updated in place, so each tier keeps a single
                // timer.
                temp.time = Util.UnReliableUtcNow.Ticks;
            }
            else
            {
                temp = new MissionTimer();
                temp.tier = tier;
                temp.time = Util.UnReliableUtcNow.Ticks;
                _save.GrindMissionCompletedTick.Add(temp);
            }
        }

        public void SetTimeForNewLTMMissions(int tier)
        {
            MissionTimer temp = null;
            for (int i = 0; i < _save.LTMMissionsGeneratedTick.Count; i++)
            {
                if (_save.LTMMissionsGeneratedTick[i].tier == tier)
                {
                    temp = _save.LTMMissionsGeneratedTick[i];
                    break;
                }
            }
            if (temp != null)
            {
                temp.time = Util.UnReliableUtcNow.Ticks;
            }
            else
            {
                temp = new MissionTimer();
                temp.tier = tier;
                temp.time = Util.UnReliableUtcNow.Ticks;
                _save.LTMMissionsGeneratedTick.Add(temp);
            }
        }

        public List<MissionsSave.Completion> GetCurrentGrindMissions(int tier)
        {
            return _save.specialMissionsGenerated.Where(m => m.data.GetMissionClass() == MissionData.MissionClass.Grind
                && m.data.tier == tier).ToList();
        }

        public List<MissionsSave.Completion> GetCurrentLTMMissions(int tier)
        {
            return _save.specialMissionsGenerated.Where(m => (m.data.GetMissionClass() == MissionData.MissionClass.Rare
                || m.data.GetMissionClass() == MissionData.MissionClass.Challenge1
                || m.data.GetMissionClass() == MissionData.MissionClass.Challenge2)
                && m.data.tier == tier).ToList();
        }

        public List<MissionsSave.Completion> GetCurrentLTMMissions(int tier, MissionData.MissionClass missionClass)
        {
            return _save.specialMissionsGenerated.Where(m => m.data.GetMissionClass() == missionClass
                && m.data.tier == tier).ToList();
        }

        public bool IsLTMMissionsDone()
        {
            // Uses the tier being viewed on the missions screen when that screen is open, and
            // otherwise the story tier. The answer can therefore change with which screen is
            // showing.
            int tier = Main.Instance.PlayerInfo.missions.storyTier;

            if (Main.Instance.Nui.screen is MissionsScreen)
            {
                tier = MissionsScreen.CurrentTier;
            }
            // An empty generated list counts as done.
            List<MissionsSave.Completion> LTMs = GetCurrentLTMMissions(tier);
            for (int i = 0; i < LTMs.Count; i++)
            {
                if (!Main.Instance.PlayerInfo.missions.IsMissionCompleted(LTMs[i].id))
                {
                    return false;
                }
            }
            return true;
        }

        public bool IsGrindMissionsDone()
        {
            int tier = Main.Instance.PlayerInfo.missions.storyTier;

            if (Main.Instance.Nui.screen is MissionsScreen)
            {
                tier = MissionsScreen.CurrentTier;
            }
            List<MissionsSave.Completion> grinds = GetCurrentGrindMissions(tier);
            for (int i = 0; i < grinds.Count; i++)
            {
                if (!Main.Instance.PlayerInfo.missions.IsMissionCompleted(grinds[i].id))
                {
                    return false;
                }
            }
            return true;
        }

        public List<MissionsSave.Completion> GetPreviousGrindMissions(int tier)
        {
            return _save.prevSpecialMissionsGenerated.Where(m => m.data.GetMissionClass() == MissionData.MissionClass.Grind
            && m.data.tier == tier).ToList();
        }

        public List<MissionsSave.Completion> GetPreviousLTMMissions(int tier)
        {
            return _save.prevSpecialMissionsGenerated.Where(m => (m.data.GetMissionClass() == MissionData.MissionClass.Rare
                 || m.data.GetMissionClass() == MissionData.MissionClass.Challenge1
                 || m.data.GetMissionClass() == MissionData.MissionClass.Challenge2)
                && m.data.tier == tier).ToList();
        }

        /// <summary>
        /// Completes the specified mission
        /// 
        /// known issue: mission completion times will vary if we were online or not
        /// </summary>
        /// <param name="mission">mission</param>
        public void Complete(MissionData mission) {
            // The story tier is captured before recording the completion, so that a tier change
            // caused by this completion can be detected further down.
            int tier = storyTier;
            // Prefers the server's time. If it is unavailable, it falls back to the start time of
            // the last mission, and then to the local clock, so the recorded date depends on
            // whether the game was online.
            DateTime now = Util.IsServerTimeAvailable() ? Util.ReliableUtcNow : DateTime.MinValue;

            if (now == DateTime.MinValue) now = Main.Instance.AppGame.lastMissionStartTime != DateTime.MinValue ?
                Main.Instance.AppGame.lastMissionStartTime : Util.UnReliableUtcNow;

            _save.missionsCompleted.Add(new Completion { id = mission.id, date = now });
            flush = true;
            // The cache is updated along with the save list so that IsMissionCompleted sees this
            // mission straight away.
            missionsCompletedCache.Add(mission);

            
            bool allGrindsCompleted = true;
            // Grinds are checked against the current story tier, but the timer below is keyed by
            // the completed mission's tier. An empty grind list counts as all completed.
            for (int i = 0; i < Main.Instance.PlayerInfo.missions.GetCurrentGrindMissions(Main.Instance.PlayerInfo.missions.storyTier).Count; i++)
            {
                if (!Main.Instance.PlayerInfo.missions.IsMissionCompleted(Main.Instance.PlayerInfo.missions.GetCurrentGrindMissions(Main.Instance.PlayerInfo.missions.storyTier)[i].data.id))
                {
                    allGrindsCompleted = false;
                    break;
                }
            }

            // The cooldown starts only if none is already stored for that tier, so completing
            // again does not restart a running timer.
            if (allGrindsCompleted && GetGrindMissionTime(mission.tier) <= 0.0f)
            {
                SetTimeForNewGrindMissions(mission.tier);
            }

            // if that mission was a story one, and we completed it, we need to refresh the lot for
            // a particular tier
            if (mission.missionClass == "Story") {
                // The count is taken again from the completed set, so it matches the distinct
                // completed story missions.
                completedStoryMissions = CompletedOf("Story").Count();
            }
            // A new story tier clears pooled missions that belong to other tiers and rebuilds the
            // cache.
            if (storyTier != tier) Refresh();

            // trainings
            if (mission.IsTraining() || mission.IsDaily()) {
                // Pooled trainings and dailies can be played once; completing one removes it from
                // the pool.
                _save.missionsPooled.Remove(mission.id);

                // alert one time reward offer for daily missions
                if (mission.IsDaily())
                {
                    int current;
                    int total;
                    Main.Instance.PlayerInfo.missions.ProgressOf("daily", mission.tier, out current, out total);
                    // This fires only when the completion brings the daily count in the 23-hour
                    // window up to the full limit.
                    if (current == total)
                    {
                        Main.Instance.Statistics.globalStatistics.dailyMissionWeapon++;
                        HomeScreen.isOneTimeOfferShowed = false;
                    }
                }
                flush = true;
            }
        }

        public List<string> GetWalkThroughMissionsList() 
        {
            // These return the live save lists, so changes made by callers are persisted.
            return _save.missionsCompletedWalkThrough;
        }

        public List<string> GetCutscenesShown()
        {
            return _save.missionCutsceneShown;
        }

        public void MarkCutsceneAsShown(string _cutsceneName)
        {
            if (!_save.missionCutsceneShown.Contains(_cutsceneName))
            {
                _save.missionCutsceneShown.Add(_cutsceneName);
                Main.Instance.PlayerInfo.Save();
            }
        }

        /// <summary>
        /// Gets All Mission Completion count for a specific mission
        /// </summary>
        /// <param name="missionId">String Id of mission</param>
        /// <param name="result">Win or lose mission</param>
        /// <returns>-1 if mission Id is not found, 0 if total count for that mission</returns>
        public int GetMissionResultCount(string missionId, MissionEndResult result)
        {
            // "none" means the total across all missions. Any result other than Fail or Success
            // falls through to -1.
            if (missionId == "none")
            {
                if (result == MissionEndResult.Fail)
                {
                    return (GetAllMissionsCompletedByResult(false));
                }
                else if (result == MissionEndResult.Success)
                {
                    return (GetAllMissionsCompletedByResult(true));
                }
            }
            else
            {
                MissionsSave.MissionCompletionCount count = _save.missionCompletedCount.Find(c => c.missionId == missionId);
                if (count == null)
                {
                    // -1 means no result has ever been recorded for this id, which is different
                    // from a recorded count of 0.
                    return (-1);
                }
                if (result == MissionEndResult.Fail)
                {
                    return (count.loseCount);
                }
                else if (result == MissionEndResult.Success)
                {
                    return (count.winCount);
                }
            }
            return (-1);
        }

        private int GetAllMissionsCompletedByResult(bool winCount)
        {
            int completedTotal = 0;

            for (int i = 0; i < _save.missionCompletedCount.Count; i++)
            {
                if (winCount)
                {
                    completedTotal += _save.missionCompletedCount[i].winCount;
                }
                else
                {
                    completedTotal += _save.missionCompletedCount[i].loseCount;
                }
            }

            return (completedTotal);
        }

        public void SetMissionResultCount(string missionId, MissionEndResult result)
        {
            MissionsSave.MissionCompletionCount missionCompleted = _save.missionCompletedCount.Find( x => x.missionId == missionId);

            // An entry is created on first use, so each id has at most one counter record.
            if (missionCompleted == null)
            {
                missionCompleted = new MissionsSave.MissionCompletionCount();
                missionCompleted.missionId = missionId;
                _save.missionCompletedCount.Add(missionCompleted);
            }

            if (result == MissionEndResult.Success)
            {
                missionCompleted.winCount++;
            }
            if (result == MissionEndResult.Fail)
            {
                missionCompleted.loseCount++;
            }
        }

        /// <summary>
        /// determines whether a mission is completed or not
        /// </summary>
        /// <param name="missionId">mission id</param>
        /// <returns>true if completed</returns>
        public bool IsMissionCompleted(string missionId) {
            // Resolves the id through Data.Mission before looking it up in the set; ids that match
            // nothing are not completed.
            return missionsCompletedCache.Contains(Data.Mission(missionId));
        }

        /// <summary>
        /// Gets the ratio of completed and remaining story missions
        /// </summary>
        public float GetStoryProgress()
        {
            // Dividing by a storyMissionsCount of 0 gives NaN or infinity, not an exception.
            return (float)completedStoryMissions / (float)Main.Instance.Data.storyMissionsCount;
        }

        /// <summary>
        /// refreshes the data
        /// </summary>
        public void Refresh() {
            // Ids that are no longer in the mission data are removed from both the completions and
            // the pool. Otherwise Data.Mission lookups below and in the cache would resolve
            // nothing.
            HashSet<string> badMissions = Util.ToHashSet(
                from id in _save.missionsCompleted.Select(c => c.id).Concat(_save.missionsPooled)
                where !Main.Instance.Data.missions.ContainsKey(id)
                select id
            );

            if (badMissions.Any()) {
                _save.missionsCompleted = _save.missionsCompleted.Where(c => !badMissions.Contains(c.id)).ToList();
                _save.missionsPooled = Util.ToHashSet(_save.missionsPooled.Except(badMissions));
                flush = true;
            }

            // Only missions of the current story tier may stay pooled. This has to run after the
            // bad ids are removed, because it calls Data.Mission(id).tier on every id that
            // remains.
            HashSet<string> bottoms = Util.ToHashSet(
                from id in _save.missionsPooled
                where Data.Mission(id).tier != storyTier
                select id
            );

            if (bottoms.Any()) {
                _save.missionsPooled = Util.ToHashSet(_save.missionsPooled.Except(bottoms));
                flush = true;
            }

            // The cache is rebuilt from the cleaned list here, rather than lazily.
            missionsCompletedInternal = null;
            missionsCompletedInternal = Util.ToHashSet (
                from c in _save.missionsCompleted
                select Data.Mission(c.id)
            );
        }

        /// <summary>
        /// returns time left for next dailies
        /// 
        /// -1 might mean that:
        /// 1. dailies pool still left in queue and not completed
        /// 2. the 3 play times was completed just now and need to wait 23 hour
        /// </summary>
        public float DailyTimer() {
            // -1 covers three cases: no server time, dailies still waiting in the pool, or the
            // daily limit not yet reached.
            if (!Util.IsServerTimeAvailable()) return -1;
            if (_save.missionsPooled.Any(id => Data.Mission(id).IsDaily())) return -1;
            if (SameDayDailiesCompleted() != dailiesPerDay) return -1;
                
            DateTime max = DailyPlayTime(0);
            DateTime now = Util.ReliableUtcNow;
            var diff = now - max;
            // Seconds left until 23 hours after the newest daily. For example, if it was finished
            // 20 h ago, this returns 3 × 3600 = 10800. Once the 23 hours have passed it returns 0.
            if (diff.TotalHours < dailiesDay) {
                return (dailiesDay * 3600) - (float)diff.TotalSeconds;
            }

            return 0;
        }

        public float ProgressOf(string missionClass, int tier, out int current, out int total) {
            current = total = 0;

            // no progress in trainings
            if (missionClass == "training") return -1;

            // dailies might have special time restrictions
            if (missionClass == "daily") {
                // when server time is not available, current is always 0
                if (Util.IsServerTimeAvailable()) {
                    DateTime now = Util.ReliableUtcNow;
                    for (int i = 0, j = _save.missionsCompleted.Count; i < j; ++i) {
                        var mission = _save.missionsCompleted[i];
                        if (!mission.data.IsDaily()) continue;
                        // Counts every daily completed in the last 23 hours of server time. It
                        // does not cap the count at dailiesPerDay, so the ratio can go above 1.
                        if ((now - mission.date).TotalHours < dailiesDay) {
                            current++;
                        }
                    }
                } else {
                    current = 0;
                }
                total = dailiesPerDay;
            } else {                
                // general progess
                var missions = (from m in Main.Instance.Data.missions.Values
                                 where m.missionClass == missionClass && (m.tier == tier || m.tier == 0)
                                 select m).ToList();
                
                // -1 means there are no missions for the class and tier. It also avoids dividing
                // by zero.
                if (missions.Count() == 0) return -1; // a general bad return

                current = missions.Intersect(CompletedOf(missionClass)).Count();
                total = missions.Count();
            }

            return (float)current / total;
        }

        private HashSet<MissionData> missionsCompletedCache {
            get {
                if (missionsCompletedInternal == null) {
                    missionsCompletedInternal = Util.ToHashSet(
                        from c in _save.missionsCompleted
                        select Data.Mission(c.id)
                    );
                }
                return missionsCompletedInternal;
            }
        }

        public int completedStoryMissions {
            get {
                // The count is cached on first read and then kept in step by Complete.
                // CheckPersistence clears it so it is counted again.
                int c = _completedStoryMissions == -1 ? _completedStoryMissions =  CompletedOf("Story").Count() : _completedStoryMissions;
                return c;
            }

            private set {
                _completedStoryMissions = value;
            }
        }

        /// <summary>
        /// Clears both caches so they are rebuilt from the save data, for use after the underlying
        /// save has been replaced.
        /// </summary>
        public void CheckPersistence() {
            missionsCompletedInternal = null;
            _completedStoryMissions = -1;
        }

        public string lastMissionPlayhavenPlacement {
            get { return _save.lastMissionPlayhavenPlacement; }
            set  { _save.lastMissionPlayhavenPlacement = value; flush = true; }
        }

        public string lastEventRewarded
        {
            get { return _save.lastEventRewarded; }
            set { _save.lastEventRewarded = value; flush = true; }
        }

        public int boostedPlace {
            get { return _save.boostedPlace; }
            set { _save.boostedPlace = value; flush = true; }
        }

        public int boostedRp {
            get { return _save.boostedRp; }
            set { _save.boostedRp = value; flush = true; }
        }

        public bool IsMasteryConditionFulfilled (MissionData mission, string condition) {
            // A mission with an empty mastery string counts as fulfilled for any condition.
            if (mission.mastery == string.Empty) return true;
            List<string> list;
            return _save.storyMastery.TryGetValue (mission.id, out list) && list.Contains (condition);
        }

        public void FulfillMasteryCondition (MissionData mission, string condition) {
            List<string> list;
            if (_save.storyMastery.TryGetValue (mission.id, out list)) {
                // Conditions are stored once per mission, so GetTotalMasteryPoints counts distinct
                // conditions.
                if (!list.Contains (condition)) list.Add (condition);
            } else {
                _save.storyMastery [mission.id] = new List<string> { condition };
            }
        }

        public int GetTotalMasteryPoints () {
            int ret = 0;
            foreach (var item in _save.storyMastery) {
                ret += item.Value.Count;
            }
            return ret;
        }
    }

    public int boostedPlace = 0;
    public int boostedRp = 0;
    public List<MissionsSave.Completion> missionsCompleted = new List<Completion>();
    public List<MissionsSave.MissionCompletionCount> missionCompletedCount = new List<MissionsSave.MissionCompletionCount>();
    public List<MissionsSave.Completion> prevSpecialMissionsGenerated = new List<MissionsSave.Completion>();
    public List<MissionsSave.Completion> specialMissionsGenerated = new List<MissionsSave.Completion>();
    /// <summary>
    /// Pool of mission ids for trainings and dailies that can still be played. Refresh keeps only
    /// those in the current story tier.
    /// </summary>
    public HashSet<string> missionsPooled = new HashSet<string>();
    public XmlDictionary <string, List <string>> storyMastery = new XmlDictionary <string, List <string>> ();
    public string lastMissionPlayhavenPlacement = String.Empty;

    public List<MissionsSave.MissionTimer> GrindMissionCompletedTick = new List<MissionTimer>();
    public List<MissionsSave.MissionTimer> LTMMissionsGeneratedTick = new List<MissionTimer>();
    public List<string> missionsCompletedWalkThrough = new List<string>();

    /// <summary>
    /// Cutscenes that have been viewed will be stored in this list
    /// </summary>
    public List<string> missionCutsceneShown = new List<string>();

    public string vipEventID = String.Empty;
    
    public string installedVIPEventStartDate = String.Empty;
    public string installedVIPEventEndDate = String.Empty;
    public string lastEventRewarded = String.Empty;
}
