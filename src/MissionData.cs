using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

/// <summary>
/// Mission record loaded from data rows. Process converts the missionClass string to an enum, so
/// the Is* checks only answer correctly after Process has run.
/// </summary>
public class MissionData : BaseDataWithDLC
{
    public enum MissionClass
    {
        Story,
        Escalation,
        Training,
        Daily,
        Onslaught,
        Hostage,
        Survival,
        Special,
        Event,
        WeaponTrial,
        ArnoldTrial,
        Grind,
        Challenge1,
        Challenge2,
        Rare,
        CutsceneSpecial,
        PVEEvent,
        Invasion,
        Unknown,
    }

    // ################################# COMMON #############################################

    //Classification of missions is critical for saving properties etc.
    public string missionClass;

    //Controls ordering of missions on the map - missions with lower tier value will be placed earlier
    public int tier;

    //Used to group missions in the missions list. For example, all early game missions have group "Tutorial_Mission" assigned to them as a value.
    public string group;

    //Used to display the name of the mission in the tooltip, debrief, and recorded in analytics.
    public string name;

    //Used within analytics.
    public int analyticsN;

    //Type of the mission to complete. Value can be "KillAll, Escort, Custom". Other values are forbidden. Most units are KillAll missions.
    public string type;

    //Path(s) to the mission XML asset relatively to "/Contents". Note that actual path will be built by concatenating with common base string.
    //For no-graphic version of mission, path is the same except .xml will be replaced with _Low.xml. This replacement is performed automatically in LowerGenPath.
    public string path;

    //Name of the scene (excluding .unity extension) to launch for the mission
    public string scene_name;

    //Name of the gameobject which will be disabled when mission starts.
    public string root_gameobject;

    //Title of the mission, which will be displayed inside mission selection and casting the conquest. Note that we shouldn't put names like Training 01, Training 02, we should better use Sniper Training, Specialist Training, etc.
    public string display_name;

    //Controls which missions are visible at all. If false, mission won't occur anywhere (can be used to construct something in the backend for example, or temporary developed content). If true, mission will appear in casting the conquest mode choice.
    //To make mission appear somewhere, field parentMissionICO must be specified. Previously this for this case "DefaultMission" was used. DefaultMission was probably some settings mission, which should be ignored.
    public bool showInMenu;

    //Value of the parent missionUI screen object inside converntional terms. During mission loading, this value is undertood by the CanvasManager in Game_Scene  and used to load specific canvas.
    //During the screen switching, canvas will be swicthed automatically.
    public string parentMissionUI;

    //Absolute X position of the mission block on the map, from -100 to 100 value. Warning: actually map texture is 2048x1024. Coordinates are relative to map texture resolution.
    public float mapPositionX;

    //Absolute Y position of the mission block on the map, from -100 to 100 value. Warning: actually map texture is 2048x1024. Coordinates are relative to map texture resolution.
    public float mapPositionY;

    //Type of the mission. Must be specified because its used for analytics and block color.
    public string missionType; // converted to enum

    //Reference to PlayerMissions.xml.
    //Cannot be empty if missionClass is Story !!!
    /* Example: 
     * <diff id="DIFF_1" name="Easy" addition="3" pace="10" gunsNeeded="1" eliteChance="30" grenadeChance="3" hostageChance="20" vipChance="10" mechChance="0" mechDuration="10"	fixedEnemy="0" turretChance="0" alarmChance="0" fixedMech="0" />		*/
    public string diffID;

    //Defines the difficulty (power) of the mission. Value can be: "Easy, Medium, Hard, Extreme". Other values are forbidden!
    //Difficulty must monotonically increase in the hardest mission in the mission. For example for Government Coup easy/medium/hard difficulty 
    //has lab tries at the end, however in extreme mode we play more far parts of the mission.
    public string difficulty; // converted to enum

    //Reference to TrialMissions.xml
    public string arnoldTrial;

    //Textual description field, which describes mission goals, introduces context in the game scene and is show in the debrief screen. Text may contain tags.
    public string description;

    //Absolute amount of the power, which is required to complete the mission with the default difficulty level.
    public float power;

    //Required suit level to play
    public float suit;

    //Reference to PlayerMissions v2.1.xlsx (diffID)
    public string diffMod;

    // Converted to list via originalData.powerRatiosList
    /* List must consist of exactly 5 values and in range [0;1]. Its called "power ratios", because sum of values must be exactly equal to 1.
       Reference to MissionOptions.xml - valuesPowerRatios field  */
    public string powerRatios;

    //Required energy level to play the mission
    public float energy;

    //Expected duration of the mission. Wont be printed anywhere, used for debugging. Actually it can be implemented to estimate the sum of finished missions, but eventually we decided to calculate this on the server.
    public float duration;

    // @note Its legacy, helper variable, which can be calculated now.
    /* Corresponds to MissionOptions.xml - intensityMods field. Helper variable used internally to compute different settings, cannot be changed manually.
       Can be avaliable for debugging purposes: 
       <mission_intensity>Low/Medium/High</mission_intensity> */
    public string intensity;

    //Chance to launch element.switch event (control the arms switch event in game scene)
    public float dropChancePercentage;

    //Amount of XP to get after mission is completed. Expression level 18|20|25|30 is available as well.
    public string rewardXp;

    //Amount of soft currency to get after mission is completed. Expression level 18|20|25|30 is available as well.
    public string rewardSc;

    //Amount of hard currency to get after mission is completed. Expression level 18|20|25|30 is available as well.
    public string rewardHc;

    //Amount of RenegadeParts to get after the mission is completed. Expression level 18|20|25|30 is specified, not value. Missions of tier 1 usually give 20 RP.
    public string rewardRp;

    //ID of the Item to receive after mission is completed (probably this obsolete and can be removed?)
    public string rewardItem;

    //ID of the Item to get after mission is completed
    public string rewardId;

    //Internal flag to block rendering the mission in the camaigns and casting the conquest. Should be set to 1 for missions, which involve bosses.  
    //@note Could we use the mission type  field for this?

    public int isBossMission;

    //Probably obsolete
    public double rewardVp;

    //Reward part received from the weapon part node within weapon upgrade tree, which has "temp part" flag set to true. Those parts are given after particular missions are completed
    //@note This should be removed completelly
    public int weaponPart;

    //ID of second item to receive after mission is completed (reschedule this to as rewardItem? Will it be truly working as such split?)
    public string rewardItem2;

    // Probably obsolete
    public string mastery;

    // Probably obsolete
    public string giveWeapon;

    /*
    @note This is legacy of the old loadout system with more than 3 weapons slot, when only 3 weapons shown at the same time and player had to scroll leftrighr
    Formerly there was also category '<secondary2>' but now it was removed, because we have exactly 3 weapons slots: primary, secondary and heavy.
    required weapon to play the mission.Valid values - "<primary> or <secondary> or <sniper> or any combination. Values are not case - sensitive*/
    public string needWeaponType;

    // Use this property!
    public List<string> needWeaponsList
    {
        get
        {
            return Util.HumanListToList(needWeapons);
        }
    }

    /*
    This property means that we are supposed to use same weapon type as specified in needWeaponType, but of lower power and tier. So if type is "secondary", player must have secondary g17 to play this mission. If false, player can specify secondary g17gold to play it as well, because its more powerful.
    Strictness field is needed mostly for trainings, when we give player some weapon for free to show him its abilities, and then give harder mission, where only gold versions of this weapon exist.
    */
    public bool isNeedWeaponsStrict = true;

    // required costumes to play the mission. No strictness field here, posibly not needed at all
    public string needCostumes;

    /* Valid values - 0 or 1 or 2 or 3 or 4 or 5. This property refers to costume level requirement. Use this property! Missions, which are levelled up as EnemiesPerStage will receive this increments */
    public int needCostumeLevel;

    //Strictness for costume . Same as for weapon above. Seems to be obsolete because of old loadout system.
    public bool isNeedCostumeStrict = true;

    /* Percent of completion between 1 and 100. Also, mission must be interrupted without finishing the goal, if 
       specified mission type have not kill 100 % or lower ammount of units on the stage */
    public float killPercent = 100f;

    public float robotShootingDistance = 4f;

    /* A list of stages separated by ",", for example HARD_1, HARD_2. Must follow the data/missions naming policy. Special attention should be paid to scenes on the boundary, because we're communicating with another client, which uses same scene list. In that extreme case scene names should be identical.
       First scene must be specified as a value of "stage1" field as well. */
    public string stages;

    /* Number of enemies per stage for this mission. Also, mission must be interrupted without finishing the goal, if specified mission type have not kill 100 % or lower ammount of units on the stage */
    public int enemiesPerStage;

    /* Number of enemies on screen at the same time at this mission. */
    public int enemiesOnScreen;

    // Helper variable with value Nearby or Combat
    public string enemiesVariety;

    /* Percentage of infromants on mission. Will make Informants on level convenient. This value also computed in World.xml on enemy spawn.
       @note This value must not be empty if mission type is Informant */
    public float informantsPercent;

    /* @note This value must not be empty if mission type is Hostage */
    public int hostagesPerStage;

    public float durationTotal;

    //Reference to WorldData.xml
    public string storyBoss;

    //Used to show/hide entire block, internally computed by MissionsManager
    public bool _mapLocked;

    // LEVEL INTRO SCREEN (mission description), 2 lines for title (1st one is bigger) and 2 lines for objective ////////////////////////////////////////
    public string title1;
    public string title2;
    public string objective1;
    public string objective2;

    /* Path to images that will be shown on level intro screen (?) to first the enemy will be fought at*/
    public string firstLaunch;

    /* Path to images that will be shown on level intro screen (?) to second kind of enemy at this mission */
    public string secondLaunch;

    /* Path to images that will be shown in the tips at the loading screen*/
    public string enemyImagePath;

    //Name of the scene (excluding .unity extension) of the town level
    public string stage1;

    //Name of the scene (excluding .unity extension) of the downtown level
    public string stage2;

    //Name of the scene (excluding .unity extension) of the military base level (used in the second part of escalation missions mostly)
    public string stage3;

    //Required weapons to play the mission (weapon names or ranges)
    public string needWeapons;

    /* Recommended amount of attack power (as in the value of the attackPower attribute in the Firearms.xml file) to play this mission and definetly win.
       For example: 10000 */
    public float attackRequirement;

    /* Recommended amount of attack power (as in the value of the attackPower attribute in the Firearms.xml file) to play this mission
       This attack power will make the missions easier to play.
       If the user attack power is lower than the recommended attack power, we can recommend the user to use a better gun
       Default value: 0. 0 means we havent set it yet. So we should NOT give them any recommendation  */
    public float attackRecommended;

    /* Default value: Jacketed
       If this value is available in the mission, after the mission the gun we use will get the corresponding upgrade
       For example: if you have a G17gold, you will need to make a new edge for the G17gold
       After completing the missions, the G17gold's edge will be upgraded
       Field "ammoUpgradeType" serves as helper for a new name of ammo. With this new name, later we can use to GetMissionProgress() function in PlayerMission.cs for extra new error checking
       For example: 
      New Ammo Name=0 means that there is no change in your gun; your current G17gold's edge will still be your G17gold's edge upgrade
      New Ammo Name=1 means that the gun you use has had an upgrade; G17gold becomes G17gold w/ Hardpoint
    */
    public string ammoUpgradeType;

    public string eventsFolder;

    /* This property will tell the mission which type it is going to be.
       missionData.missionTitle with be named according to the objective type
        - AssassinateVIP (ObjectiveAssassinateVIP) = Target 
        - StealBriefcase (ObjectiveStealIntel) = Target
        - StealData = this mission type cannot be played on the normal mission scene (only the remote stage, which is not supported yet)
        - DestroyVehicle = ambulance number 1 (ObjectiveDestroyVehicle)
        - CarBombKill =  Car Ambush (ObjectiveCarBombKill) 
        - InfoleakCameraCounter = Leak: (ObjectiveInfoleakCameraCounter) 
        - InfoleakCameraCounterIntrude = Leak: 
        - HackBegin (objetcive hack script)
        - Hack  (hack part for the mission script)
        - DataSteal  (hack system script)
       Default value is KillAll */
    public string objectiveType;

    /* Unity event for the starting cutscene of a mission1. @note This field has the same filling principle as missionData.event */
    public string preBookend;

    /* Unity event for the ending cutscene of a mission1. @note This field has the same filling principle as missionData.event */
    public string postBookend;

    /// <summary>
    /// Falls back to Easy only when stringToEnum leaves the out value untouched on a failed parse.
    /// </summary>
    public Mission.Difficulty Difficulty
    {
        get
        {
            Mission.Difficulty diff = Mission.Difficulty.Easy;
            HdUtils.stringToEnum<Mission.Difficulty>(difficulty, out diff);
            return diff;
        }
    }

    //Path of the no-graphic version of the mission
    public string LowerGenPath
    {
        get
        {
            if (!string.IsNullOrEmpty(path))
            {
                return path.Replace(".xml", "_Low.xml");
            }
            return path;
        }
    }


    // ########################### MISSION SHOWCASE #############################################

    //Title for the first try for the mission, displayed at the middle of screen during the first try for a wave/element
    public string Title1
    {
        get
        {
            return title1;
        }
    }

    //Title for the second try for the mission, displayed at the middle of screen during the second try for a wave/element
    public string Title2
    {
        get
        {
            return title2;
        }
    }

    //Short description (objective) for the first try for the mission, displayed at the middle of screen during the first try for a wave/element after the title
    public string Objective1
    {
        get
        {
            return objective1;
        }
    }

    //Short description (objective) for the second try for the mission, displayed at the middle of screen during the second try for a wave/element after the title
    public string Objective2
    {
        get
        {
            return objective2;
        }
    }

    //Used in missionshowcase in NGUI. This line will describe the enemy types for easy player to compare
    public string FirstLaunch
    {
        get
        {
            return firstLaunch;
        }
    }

    //Used in missionshowcase in NGUI. This line will describe the enemy types for easy player to compare
    public string SecondLaunch
    {
        get
        {
            return secondLaunch;
        }
    }

    // ##################### STAGE NAMES AND LOAD-CHAIN ####################################

    // Name of the scene (excluding .unity extension) for the first mission phase and for the second mission phase and for third one
    public string Stage1
    {
        get
        {
            return stage1;
        }
    }

    public string Stage2
    {
        get
        {
            return stage2;
        }
    }

    public string Stage3
    {
        get
        {
            return stage3;
        }
    }

    /// <summary>
    /// An unparsable or empty ammoUpgradeType yields whatever stringToEnum writes to the out value,
    /// and this decides IsAmmoUpgradeSpecified.
    /// </summary>
    public WeaponData.AmmoType ammoUpgradeEnumType
    {
        get 
        {
            WeaponData.AmmoType enumVal;
            HdUtils.stringToEnum<WeaponData.AmmoType>(ammoUpgradeType, out enumVal);
            return enumVal;
        }
    }

    /// <summary>
    /// A value of -1 means no weight has been assigned yet.
    /// </summary>
    private float pveMissionWeight = -1f;

    //Special variable for the pve event missions.
    //It controls how often the pve mission will occur in the missions screen
    //The bigger the number, the more frequent the pve mission will occur comparing to other missions in the game
    public float PVEMissionWeight
    {
        get { return pveMissionWeight; }
        set { pveMissionWeight = value; }
    }

    private MissionClass _missionClass = MissionClass.Unknown;

    public bool IsStory()
    {
        return _missionClass == MissionClass.Story;
    }
    public bool IsEscalation()
    {
        return _missionClass == MissionClass.Escalation;
    }
    public bool IsTraining()
    {
        return _missionClass == MissionClass.Training;
    }
    public bool IsDaily()
    {
        return _missionClass == MissionClass.Daily;
    }
    public bool IsOnslaught()
    {
        return _missionClass == MissionClass.Onslaught;
    }
    public bool IsHostage()
    {
        return _missionClass == MissionClass.Hostage;
    }
    public bool IsSurvival()
    {
        return _missionClass == MissionClass.Survival;
    }
    public bool IsSpecial()
    {
        return _missionClass == MissionClass.Special;
    }
    public bool IsEvent()
    {
        return _missionClass == MissionClass.Event;
    }

    public bool IsWeaponTrial()
    {
        return _missionClass == MissionClass.WeaponTrial;
    }

    public bool IsArnoldTrial()
    {
        return _missionClass == MissionClass.ArnoldTrial;
    }

    public MissionClass GetMissionClass()
    {
        return _missionClass;
    }

    public bool IsLocked()
    {
        return !IsPlayable();
    }

    public bool IsPlayable()
    {
        return Main.Instance.PlayerInfo.missions.IsPlayable(this);
    }

    public void Complete()
    {
        Main.Instance.PlayerInfo.missions.Complete(this);
    }

    /// <summary>
    /// Turns a reward expression into integers, for example "18|20|25|30" gives [18, 20, 25, 30].
    /// Null or empty input gives [0]. Any non-integer entry throws FormatException.
    /// </summary>
    private static List<int> ParseReward(string reward)
    {
        return Util.HumanListToList(
            string.IsNullOrEmpty(reward) ? "0" : reward).Select(
            s => { return int.Parse(s); }
            ).ToList();
    }

    /// <summary>
    /// Returns the text before the first underscore, for example "event_x" gives "event". Null or
    /// empty input gives null, and input with no underscore is returned whole.
    /// </summary>
    public static string GetPureMissionClass(string missionClass)
    {
        if (!string.IsNullOrEmpty(missionClass))
            return missionClass.Split('_')[0];
        return null;
    }

    public List<int> rewardXp_
    {
        get
        {
            return ParseReward(rewardXp);
        }
    }

    //Soft cash received for completion
    public List<int> rewardSc_
    {
        get
        {
            return ParseReward(rewardSc);
        }
    }

    //Hard cash received for completion
    public List<int> rewardHc_
    {
        get
        {
            return ParseReward(rewardHc);
        }
    }

    //Renegade parts received for completion
    public List<int> rewardRp_
    {
        get
        {
            return ParseReward(rewardRp);
        }
    }

    // List of weapons, names must correspond to <key> names of PlayerWeapons.xml
    public string[] needWeaponsNamesList
    {
        get
        {
            // Throws if a name has no weapon shop item, because the lookup result is dereferenced
            // directly.
            return needWeaponsList.Select(w => { return Main.Instance.ShopData.GetWeaponShopItemByWeapon(w).name; }).ToArray();
        }
    }

    public List<string> needCostumesList
    {
        get
        {
            return Util.HumanListToList(needCostumes);
        }
    }

    public string[] needCostumesNamesList
    {
        get
        {
            return needCostumesList.Select(w => { return Main.Instance.ShopData.GetCostumeShopItemByCostume(w).name; }).ToArray();
        }
    }

    public List<float> powerRatiosList
    {
        // If no power ratios specified, use default from MissionOptions.xml (most missions)
        get
        {
            // An empty powerRatios falls back to the shared MissionOption list. That is the same
            // list instance, so callers must not modify it.
            return !string.IsNullOrEmpty(powerRatios) ?
                Util.HumanListToList(powerRatios).Select(
                    s => { return float.Parse(s, CultureInfo.InvariantCulture); }
                ).ToList() :
                MissionOption.powerRatios;
        }
    }

    public override void Process()
    {
        // Only an exact empty string gets the KillAll default; a null type stays null.
        if (type == string.Empty) { type = "KillAll"; }
        switch (missionClass)
        {
            case "Story":
                _missionClass = MissionClass.Story;
                break;
            case "Escalation":
                _missionClass = MissionClass.Escalation;
                break;
            case "Training":
                _missionClass = MissionClass.Training;
                break;
            case "Daily":
                _missionClass = MissionClass.Daily;
                break;
            case "Onslaught":
                _missionClass = MissionClass.Onslaught;
                break;
            case "Hostage":
                _missionClass = MissionClass.Hostage;
                break;
            case "Survival":
                _missionClass = MissionClass.Survival;
                break;
            case "Special":
                _missionClass = MissionClass.Special;
                break;
            case "WeaponTrial":
                _missionClass = MissionClass.WeaponTrial;
                break;
            case "ArnoldTrial":
                _missionClass = MissionClass.ArnoldTrial;
                break;
            case "Grind":
                _missionClass = MissionClass.Grind;
                break;
            case "Rare":
                _missionClass = MissionClass.Rare;
                break;
            case "Challenge1":
                _missionClass = MissionClass.Challenge1;
                break;
            case "Challenge2":
                _missionClass = MissionClass.Challenge2;
                break;
            case "CutsceneSpecial":
                _missionClass = MissionClass.CutsceneSpecial;
                break;
            case "PVEEvent":
                _missionClass = MissionClass.PVEEvent;
                break;
            case "Invasion":
                _missionClass = MissionClass.Invasion;
                break;
            default:
                // Unlisted classes whose part before the first underscore is exactly lowercase
                // "event" map to Event, for example "event_halloween". Any other text, including
                // "Event" with no suffix, becomes Unknown.
                _missionClass = GetPureMissionClass(missionClass) == "event" ? MissionClass.Event : MissionClass.Unknown;
                break;
        }
        // A literal "0" reward is cleared so that ParseReward later gives its default list of [0].
        // A value such as "00" or " 0" is not cleared.
        if (rewardRp == "0") { rewardRp = string.Empty; }
        if (rewardXp == "0") { rewardXp = string.Empty; }
        if (rewardSc == "0") { rewardSc = string.Empty; }
        // The class enum and the reward fields are set before base processing runs.
        base.Process();
    }

    public override void Check()
    {

    }

    public static void CheckAll( IEnumerable<MissionData> data )
    {
    }

    #region Mission Mastery

    private List<string> _masteryConditions;

    private Dictionary<string, List<string>> _masteryUnfolded; // For example: killgun - G17

    /// <summary>
    /// Splits mastery into multiple conditions
    /// </summary>
	void UnfoldMastery() 
    {
        // Parsing runs once, and the results are cached for the lifetime of the object.
        if (_masteryConditions != null) return; // Already splitted

		_masteryConditions = new List<string>();
        _masteryUnfolded = new Dictionary<string, List<string>>();
        // The format is "name(arg1;arg2),name2". Only the text before the first "(" is used as the
        // condition name.
        string[] individualConditions = Util.Split(mastery, new string[] { "," });

        foreach (string condition in individualConditions)
        {
            string[] arguments = Util.Split(condition, new string[] { "(" });
            string name = arguments[0].Trim();
            // A duplicate is only logged. The Dictionary.Add at line 707 then throws
            // ArgumentException for the same name.
            if (_masteryConditions.Exists(x => x == name)) // Duyplicated conditioms
            {
                Debug.LogError("Duplicated mastery condition: \"" + name + "\" in " + id + " (forbidden, wont work)");
            }

            // Get and store arguments
            List<string> argumentsUnfolded = new List<string>();
            if (arguments.Length > 1)
            {
                string[] argsSplitted = Util.Split(arguments[1], new string[] { ";" });
                // Trim last ")" at the last argument
                argsSplitted[argsSplitted.Length - 1] = Util.Split(argsSplitted[argsSplitted.Length - 1], new string[] { ")" })[0];
                // Trim leading and trailing spaces
                foreach (string arg in argsSplitted)
                {
                    argumentsUnfolded.Add(arg.Trim());
                }
            }

            // Memorize all
            _masteryConditions.Add(name);
            _masteryUnfolded.Add(name, argumentsUnfolded);
        }
    }

    public List<string> masteryConditions
    {
        get
        {
            UnfoldMastery();
            return _masteryConditions;
        }
    }

    public int masteryConditionsCount
    {
        get
        {
            return masteryConditions.Count;
        }
    }

    public int fullfilledMasteryConditionsCount
    {
        get
        {
            int ret = 0;
            foreach (string condition in masteryConditions)
            {
                if (Main.Instance.PlayerInfo.missions.IsMasteryConditionFulfilled(this, condition))
                {
                    ret++;
                }
            }
            return ret;
        }
    }

    public List<string> GetMasteryConditionArguments(string condition)
    {
        UnfoldMastery();
        // Throws KeyNotFoundException for a condition that is not in mastery. Call
        // HasMasteryCondition first.
        return _masteryUnfolded[condition];
    }

    public bool HasMasteryCondition(string condition) 
    {
        UnfoldMastery();
        return _masteryUnfolded.ContainsKey(condition);
    }

    #endregion  // End of Mission Mastery

    public bool IsAmmoUpgradeSpecified() 
    {
        // Jacketed is the default ammo, so it counts as no upgrade being required.
        return ammoUpgradeEnumType != WeaponData.AmmoType.Jacketed;
    }

    public bool IsRequirementSpecified()
    {
        return attackRequirement > 0;
    }

    public bool IsRecommendationSpecified()
    {
        // A recommendation is only shown when no hard attackRequirement is set.
        return attackRecommended > 0 && attackRequirement == 0;
    }

    /// <summary>
    /// Check if the current weapon of that specification (range) is enough to fulfill the missions
    /// If its not, we are going to show a red punch near the gun icon and recommend our player to use another weapon
    /// Otherwise, no red punch sign, and no recommendation
    /// </summary>
    /// <returns>
    /// If weapon fulfill the attackRequirement, return true
    /// Otherwise, false
    /// </returns>
    public bool IsRequirementFullfilled()
    {
        if (needWeaponsList.Count > 0)
        {
            string weaponName = needWeaponsList[0];
            bool hasWeapon = Main.Instance.PlayerInfo.weapons.HasWeapon(weaponName);
            WeaponData.RangeType needsRange;
            if (!hasWeapon)
            {
                HdUtils.stringToEnum(needWeaponsList[0], out needsRange);
                CostumeData cd = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();
                weaponName = Main.Instance.PlayerInfo.weapons.GetWeaponNameAccordingToRange(needsRange, cd.CostumeType);  // Overwrite gun name
            }
            if (string.IsNullOrEmpty(weaponName))
            {
                return true;
            }

            WeaponData weapon = null;
            Main.Instance.Data.weapons.TryGetValue(weaponName, out weapon);
            HdDebug.Assert(weapon != null, string.Format("{0} is not specified in Firearms.xml", weaponName));
            
            //If attackRequirement is 0 or less than our weapon, return true
            if (attackRequirement == 0 || attackRequirement <= weapon.attackPower)
                return true;

            return false;
        }
        return true;
    }

	/// <summary>
	/// Reports the attack power and range of the weapon chosen by the same lookup. With no need
	/// weapons or no resolved name, it returns Secondary and 0.
	/// </summary>
	public void GetWeaponRequirement(out WeaponData.RangeType rangeOut, out float attackPower)
	{
		attackPower = 0;
		rangeOut = WeaponData.RangeType.Secondary;
        if (needWeaponsList.Count > 0)
        {


            string weaponName = needWeaponsList[0];
            bool hasWeapon = Main.Instance.PlayerInfo.weapons.HasWeapon(weaponName);
            WeaponData.RangeType needsRange;
            if (!hasWeapon)
            {
                HdUtils.stringToEnum(needWeaponsList[0], out needsRange);
                CostumeData cd = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();
                weaponName = Main.Instance.PlayerInfo.weapons.GetWeaponNameAccordingToRange(needsRange, cd.CostumeType);  // Overwrite gun name
            }
            if (string.IsNullOrEmpty(weaponName))
            {
				attackPower = 0;
				rangeOut = WeaponData.RangeType.Secondary;
                return;
            }

            WeaponData weapon = null;
            Main.Instance.Data.weapons.TryGetValue(weaponName, out weapon);
			// Throws NullReferenceException if the name is not in the weapons data, because no
			// assert guards this lookup.
			attackPower = weapon.attackPower;
			rangeOut = weapon.GetRange();
        }
    }

    // Opposite to IsRequirementFullfilled
    public bool IsRecommendationFullfilled()
    {
        if (needWeaponsList.Count > 0)
        {
            string weaponName = needWeaponsList[0];
            bool hasWeapon = Main.Instance.PlayerInfo.weapons.HasWeapon(weaponName);
            WeaponData.RangeType needsRange;
            if (!hasWeapon)
            {
                HdUtils.stringToEnum(needWeaponsList[0], out needsRange);
                CostumeData cd = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();
                weaponName = Main.Instance.PlayerInfo.weapons.GetWeaponNameAccordingToRange(needsRange, cd.CostumeType);  // Overwrite gun name
            }
            if (string.IsNullOrEmpty(weaponName))
            {
                return true;
            }

            WeaponData weapon = null;
            Main.Instance.Data.weapons.TryGetValue(weaponName, out weapon);
            HdDebug.Assert(weapon != null, string.Format("{0} is not specified in Firearms.xml", weaponName));
    
			//If attackRecommended is 0 or less than our weapon, return true
            if (attackRecommended == 0 || attackRecommended <= weapon.attackPower)
                return true;

            return false;
        }
        return true;
    }

    // Used for trainings WITH no Arnold. (gun trainings and add trainings I guess)
    public string GetLTMRequiredWeapon()
    {
        // Throws if needWeapons is empty.
        WeaponData.RangeType needsRange;
        HdUtils.stringToEnum(needWeaponsList[0], out needsRange);
        return GetLTMRequiredWeapon(needsRange);
    }

    /// <summary>
    /// Get LTM required weapon: the power of that gun MUST be greater than the required weapon, and the weapon equals the tier of the mission
    /// Do not set the initial required weapon, or the equipping gun, better than the required weapon
    /// </summary>
    /// <param name="range"> Range of the weapon, usually you can get it from missionData.needWeaponType </param>
    /// <returns></returns>
    protected string GetLTMRequiredWeapon(WeaponData.RangeType range)
    {
        string weapon = string.Empty;
        WeaponData gunData = null;

        CostumeData cd = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();
        weapon = Main.Instance.PlayerInfo.weapons.GetWeaponNameAccordingToRange(range, cd.CostumeType);
        // The indexer throws KeyNotFoundException if the resolved name is missing, for example
        // when it is empty.
        gunData = Main.Instance.Data.weapons[weapon];
        // Return equppied weapon as it has HEI or Rocket already
        if (gunData.ammunition == WeaponData.AmmoType.HEI || gunData.ammunition == WeaponData.AmmoType.Rocket)
        {
            return weapon;
        }
        if (gunData.ammunition == WeaponData.AmmoType.DU)
        {
            return weapon;
        }

        // Effectively no tier cap for the HEI search. Only the DU fallback is capped at the
        // current map tier.
        int maxTier = 10000;

        // First, get HEI
        weapon = GetRequiredWeapon(range, WeaponData.AmmoType.HEI, maxTier);
        // Second, try getting DU, but do not pass a restricted tier argument
        if (string.IsNullOrEmpty(weapon))
        {
            weapon = GetRequiredWeapon(range, WeaponData.AmmoType.DU, MissionsScreen.CurrentTier);
        }
        return weapon;
    }
	
	/// <summary>
	/// Picks the weakest weapon of the range whose attackPower is at least the requirement.
	/// Shop-valid weapons are tried first, then all owned weapons. For example, with requirement
	/// 100 and candidates of 90, 120 and 150, it picks 120. It returns an empty string when none
	/// qualifies.
	/// </summary>
	public string GetWeaponWithRequiredPower(WeaponData.RangeType range, float MissionRequirement)
	{
		// The shop group name is built from the range, for example Primary gives
		// "WeaponPrimaryRange".
		string sRange ="Weapon" + range.ToString() + "Range";
        string[] weapons = Main.Instance.PlayerInfo.weapons.EnumerateWeapons();
        WeaponData wData = null;

        //Get the list of owned weapon in the store page
        List<string> shopWeapon = GetValidShopWeapon(sRange);
        if (shopWeapon != null && shopWeapon.Count > 0)
        {
            foreach (string weapon in shopWeapon)
            {
                WeaponData gunData = Main.Instance.Data.weapons[weapon];
                if (gunData.GetRange() == range && gunData.attackPower >= MissionRequirement)
                {
                    // On equal power the first weapon found is kept.
                    wData = (wData != null && (wData.attackPower <= gunData.attackPower)) ? wData : gunData;
                }
            }
        }

        //We dont have weapon in the store page that is higher power, lets search ALL owned weapon
        if (wData != null)
            return wData.name;

        foreach (string weapon in weapons)
        {
            WeaponData gunData = Main.Instance.Data.weapons[weapon];
            if (gunData.GetRange() == range && gunData.attackPower >= MissionRequirement)
            {
                wData = (wData != null && (wData.attackPower <= gunData.attackPower)) ? wData : gunData;
            }
        }

        return wData != null ? wData.name : string.Empty;
	}

    /// <summary>
    /// Collects the weapons of the given store group that are owned or visible for the player's current story tier.
    /// Weapons replaced by a completed model node are returned as that model instead.
    /// </summary>
    /// <param name="groupName"></param>
    /// <returns></returns>
    public List<string> GetValidShopWeapon(string groupName)
    {
        //Get the current story tier the player is on
        var currentTier = Main.Instance.PlayerInfo.missions.storyTier;

        var group = Main.Instance.ShopData.storeConfig.FindGroupItems(groupName).
            Where(m => m.IsWeaponOwned() || m.VisibleForCurrentTier(currentTier)).ToList();
        var gun = new List<string>();

        if (group != null)
        {
            for (var i = 0; i < group.Count; i++)
            {
                var shopItem = group[i].item as WeaponShopItem;
                if (shopItem == null)
                    continue;
                // Unowned free items are filtered out if they are event weapons without an active
                // matching event, or if they need a higher player level.
                if (!shopItem.IsOwned()
                    && shopItem.price == 0
                    )
                {
                    if (shopItem.GetWeaponData().IsPVEWeapon())
                    {
                        // PVE weapons would only show up in the auto-generated getvalidshopweapon if the PVE mission
                        // is present
                        var currentPVE = Singleton<MissionManager>.Instance.GetCurrentActiveGlobalAssaultEventData();
                        if (currentPVE == null)
                        {
                            continue;
                        }
                    }
                    else if (shopItem.GetWeaponData().IsTierSpenderWeapon())
                    {
                        // Tier spender weapons would only show up in the auto-generated getvalidshopweapon if the VIP aka tier spender event
                        // is present
                        var currentVIP = Singleton<MissionManager>.Instance.GetCurrentActiveVIPEventData();
                        if (currentVIP == null)
                        {
                            continue;
                        }
                    }

                    var playerLevel = Main.Instance.PlayerInfo.stats.level;
                    WeaponData weaponData = null;
                    Main.Instance.Data.weapons.TryGetValue(shopItem.weapon, out weaponData);
                    if (weaponData != null && weaponData.unlockAtPlayerLevel > playerLevel)
                    {
                        continue;
                    }
                }

                BaseShopItem wsi = group[i].item;

                // We can get third node by get each item upgrade node in the XML
                // I cannot cache this because some weapons do not have the init.xml at the moment, such as Calico Flower and a lot more
                // WeaponShopItem impl is confusing
                var upgradeTreeId = shopItem.GetUpgradeTreeId();
                // The indexer throws if the tree id is absent, so the null check only covers a
                // stored null list.
                var treeList = Main.Instance.Data.nodesList[upgradeTreeId];
                if (treeList != null)
                {
                    for (var k = 0; k < treeList.Count; k++)
                    {
                        // A completed third-currency, non-block node that carries a model id
                        // replaces the item with that model. If several qualify, the last one in
                        // the tree wins.
                        if (treeList[k].isThirdCurrencyNode
                            && treeList[k].IsCompleted(shopItem.weapon)
                            && !treeList[k].isBlockNode)
                        {
                            var modelNode = treeList[k] as UpgradeTreeData.WeaponNodeData;
                            // The cast assumes every such node is a WeaponNodeData. Any other node
                            // type gives null, and this line throws.
                            if (!string.IsNullOrEmpty(modelNode.weaponModelId))
                            {
                                wsi = Main.Instance.ShopData.storeConfig.FindItemById(modelNode.weaponModelId) as WeaponShopItem;
                            }
                        }
                    }
                }

                // Deduplicates the list, because several base items can map to the same model.
                if (gun.Contains(wsi.id)) continue;

                // This tests the base item, not the model substitute.
                if (!shopItem.IsOwned() && (shopItem.isLTMGun))
                {
                    // Weapons that cannot be owned and can only be used in LTM are not considered here
                    continue;
                }

                gun.Add(wsi.id);
            }
        }
        return gun;
    }

    /// <summary>
    /// Only searches when the player does not own the first needWeapons entry. If the player owns
    /// it, an empty string is returned.
    /// </summary>
    protected string GetRequiredWeapon(WeaponData.RangeType range, WeaponData.AmmoType ammoType, int tier)
    {
        string weapon = string.Empty;
        WeaponData gunData = null;

        
        bool hasWeapon = Main.Instance.PlayerInfo.weapons.HasWeapon(needWeaponsList[0]);
        if (!hasWeapon)
        {
            CostumeData cd = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();
            weapon = Main.Instance.PlayerInfo.weapons.GetWeaponNameAccordingToRange(range, cd.CostumeType);                   // Overwrite gun name
            gunData = Main.Instance.Data.weapons[weapon];
            if (gunData.ammunition == ammoType)                                             // If equipped weapon already has the ammo, we are done select it for mission
            {
                return weapon;
            }
            weapon = GetMaxPowerWeapon(range, ammoType, tier);                              // Next we will try to take a highest power weapon of such type
            if (!string.IsNullOrEmpty(weapon))
            {
                return weapon;
            }
        }
        return weapon;
    }

    protected string GetMaxPowerWeapon(WeaponData.RangeType range, WeaponData.AmmoType ammoType, int maxTier)
    {
        string[] weapons = Main.Instance.PlayerInfo.weapons.EnumerateWeapons();
        WeaponData gunData = null;

        foreach (string weapon in weapons)
        {
            WeaponData gunData1 = Main.Instance.Data.weapons[weapon];

            if (gunData1.GetRange() == range && gunData1.ammunition == ammoType && gunData1.tier <= maxTier)
            {
                // Keeps the strongest weapon. On equal power the earlier weapon wins.
                gunData = (gunData != null && (gunData.attackPower >= gunData1.attackPower)) ? gunData : gunData1;
            }
        }
        return gunData != null ? gunData.name : string.Empty;
    }

    /// <summary>
    /// Check if users weapon is appropriate for a mission (considering ammo upgrade needs of the mission)
    /// </summary>
    /// <returns></returns>
    public bool IsAmmoUpgradeFullfilled()
    {
        if (needWeaponsList.Count > 0)
        {
            string weaponName = needWeaponsList[0];
            bool hasWeapon = Main.Instance.PlayerInfo.weapons.HasWeapon(weaponName);
            WeaponData.RangeType needsRange;
            if (!hasWeapon)
            {
                HdUtils.stringToEnum(needWeaponsList[0], out needsRange);
                CostumeData cd = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();
                weaponName = Main.Instance.PlayerInfo.weapons.GetWeaponNameAccordingToRange(needsRange, cd.CostumeType);  // Overwrite gun name
            }

            WeaponData weapon = null;
            Main.Instance.Data.weapons.TryGetValue(weaponName, out weapon);
            HdDebug.Assert(weapon != null, string.Format("{0} is not specified in Firearms.xml", weaponName));

            // Rocket weapons always satisfy the ammo requirement.
            if (weapon.ammunition == ammoUpgradeEnumType || weapon.ammunition == WeaponData.AmmoType.Rocket )
                return true;

            return false;
        }
        return true;
    }


    /// <summary>
    /// Throws ArgumentOutOfRangeException when needWeapons is empty. An owned named weapon is valid
    /// without any range lookup.
    /// </summary>
    public bool IsValidWeapon()
    {
        string weaponName = needWeaponsList[0];
        bool hasWeapon = Main.Instance.PlayerInfo.weapons.HasWeapon(weaponName);
        if (!hasWeapon)
        {
            WeaponData.RangeType needsRange;
            HdUtils.stringToEnum(needWeaponsList[0], out needsRange);
            CostumeData cd = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();
            weaponName = Main.Instance.PlayerInfo.weapons.GetWeaponNameAccordingToRange(needsRange, cd.CostumeType);  // Overwrite gun name
            if (string.IsNullOrEmpty(weaponName))
            {
                return false;
            }
        }
        return true;
    }
}
