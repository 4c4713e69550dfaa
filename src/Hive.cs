/*
 * Creates characters from the enemy, NPC and prisoner data tables, places them in the current
 * scene, and picks targets for them. Spawn chooses a spawn point by filtering the scene's spawn
 * points by mission type and the enemy's mods, while the other Spawn methods take their location
 * from the caller. All of them go through SubSpawn, which takes a pooled object, wraps it in the
 * Character subclass that matches its CharacterData type, initialises it and parents it. Drone
 * spawn points used by Spawn stay reserved until FreeDroneSpawn releases them. Static helpers
 * decide targets from per-type override percentages, a protected NPC id and view-angle checks.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class Hive
{
    /// <summary>
    /// Carries the spawn parameters that SubSpawn passes to Character.Init; the isInformant and
    /// isNonAggressive flags default to false unless a caller or a preProcess callback sets them.
    /// </summary>
    public class EnemyInfo
    {
        public EnemyData data;
        public Spawn      spawn;
        public EnemyCover firstCover;
        public HdPen      firstPen;
        public bool       isInformant = false;
        public bool       isNonAggressive = false;

        /// <summary>
        /// Builds info for an object already placed in the scene. It picks a random enemy whose
        /// model_low list contains the rebel model name and takes the first Spawn component found
        /// in the scene.
        /// </summary>
        public static EnemyInfo PrePlaced(GameObject obj)
        {
            EnemyInfo i = new EnemyInfo();
            string name = Util.WithoutClonePostfix("Player_Rebel");
            i.data = Main.Instance.Data.enemies.Values.Where(e => e.model_low.HumanListToList().Contains(name)).RandomFrom();
            i.spawn = Util.FindObjectOfType<Spawn>();
            return i;
        }
    }

    /// <summary>
    /// IsCoverOccupied answers from the keys of this map, so a cover counts as occupied exactly
    /// while it has an entry here.
    /// </summary>
    Dictionary<Cover, Character> coversUsage = new Dictionary<Cover, Character>();
    /// <summary>
    /// Spawn adds an entry when a drone appears at a DroneSpawn, and FreeDroneSpawn removes it;
    /// while an EnemyDroneSpawn has an entry, Spawn skips it when placing enemy drones.
    /// </summary>
    Dictionary<DroneSpawn, Drone> droneSpawnsUsage = new Dictionary<DroneSpawn, Drone>();
    /// <summary>
    /// Static, so every Hive shares it. SetOverrideTargetPercentForEnemy replaces the reference
    /// with the caller's list, so ClearOverrideTargetPercentages empties that same list object.
    /// </summary>
    static List<EnemyTargetData> m_TargetOverridePercentages = new List<EnemyTargetData>();
    /// <summary>
    /// When not empty, GetTargetPlayers uses mProtectTargetPercentage in place of the caller's
    /// percentage and prefers the friend whose data id equals this value.
    /// </summary>
    public static string mProtectNPCID = string.Empty;
    int mod;

    [NonSerialized]
    public EnemyInfo lastEnemyInfo;
    private float time { get; set; }
    [NonSerialized]
    public float plannedDamage;
    [NonSerialized]
    public float realDamage;
    [NonSerialized]
    public float realDamageCover;
    [NonSerialized]
    public float dealtDamage;
    [NonSerialized]
    public float dealtDamageCover;
    public bool informantsEnabled = true;
    public static float mProtectTargetPercentage;
    /// <summary>
    /// Only SpawnEnemy invokes this, after postProcess; the other spawn paths never raise it.
    /// </summary>
    public Action<Character> characterSpawned;

    public void Init() {

    }

    public void Update(float deltaTime) {
    }

    /// <summary>
    /// Each of these counters walks Scene.Enemies on every call and filters by runtime type, so the
    /// cost grows with the enemy count; only enemies of the named type are counted.
    /// </summary>
    int EnemiesMoving()
    {
        return Scene.Enemies.OfType<Bot>().Count(e => e.IsChangingCover());
    }

    int EnemiesShooting()
    {
        return Scene.Enemies.OfType<Bot>().Count(e => e.WillShoot() && !e.IsSniper());
    }

    int EnemiesSnipering()
    {
        return Scene.Enemies.OfType<Bot>().Count(e => e.WillShoot() && e.IsSniper());
    }

    int EnemiesThrowingGrenade()
    {
        return Scene.Enemies.OfType<Bot>().Count(e => e.WillThrowGrenade());
    }

    int EnemiesShootRocket()
    {
        return Scene.Enemies.OfType<Bot>().Count(e => e.WillShootRocket());
    }
	
	int EnemiesShootOnMove()
    {
        return Scene.Enemies.OfType<Bot>().Count(e => e.WillShootOnMove());
    }

    int EnemiesDroning()
    {
        return Scene.Enemies.OfType<Drone>().Count(e => e.WillShoot());
    }

    int EnemiesAll()
    {
        return Scene.Enemies.Count;
    }

    /// <summary>
    /// Supplies the tier for names that contain no digits. It returns 1 when the scene, mission,
    /// mission data or player info is missing, or when the mission is neither special nor an event;
    /// otherwise it returns the saved story tier.
    /// </summary>
    static int AutoTier()
    {
        if (!Scene.Exists() || Scene.Mission == null || 
            Scene.Mission.Data == null || Main.Instance.PlayerInfo == null)
        {
            return 1;
        }

        MissionDataAndEventInfo m = Scene.Mission.Data;

        if (!m.IsSpecial() && !m.IsEvent())
        {
            return 1;
        }

        MissionsSave.Controller mi = Main.Instance.PlayerInfo.missions;
        return mi.storyTier;
    }

    /// <summary>
    /// Shared construction path for every spawn method. The pool builds the object from the data
    /// id, and the CharacterData component's type then selects the wrapper class. The wrapper gets
    /// the override percentage and is initialised from info before the object is parented. Returns
    /// null only when the pool yields no object.
    /// </summary>
    Character SubSpawn(EnemyInfo info, GameObject parent, Vector3 position, Quaternion rotation, 
                       float targetOverridePercentage = 100f, GameObject referenceObject = null, string target = "")
    {
        string id = info.data.id;
        LODObject lodObject = null;
        bool success = false;
        // success and lodObject come back by ref; when success is false, the bot's animation
        // controller is reset further down.
        GameObject o = Singleton<CharacterPool>.Instance.CreateInstance(id, info.data, position, rotation, PoolObject.eLOD.Low, null, ref success, ref lodObject);

        if (o == null)
        {
            Debug.LogWarning(" Cannot create enemy from pool with prefab" + id); 
            return null;
        }

        o.SetActive(true);

        Character c = null;
        CharacterData cd = o.GetComponent<CharacterData>();
        bool setParent = true;

        if (cd != null)
        {
            if (cd.type == CharacterData.eCharacterType.Bot)
            {
                c = new Bot(o,lodObject);
            }
            else if (cd.type == CharacterData.eCharacterType.Drone)
            {
                c = new Drone(o, null);
            }
            else if (cd.type == CharacterData.eCharacterType.GenericFighter ||
                     cd.type == CharacterData.eCharacterType.GenericFighterFemale)
            {
                c = new GenericFighter(o, lodObject, info.data as GenericFighterData, referenceObject);
            }
            else if (cd.type == CharacterData.eCharacterType.Prisoner)
            {
                c = new Prisoner(o, lodObject, info.data as PrisonerData, referenceObject);
            }
            else if (cd.type == CharacterData.eCharacterType.SpiderBomb)
            {
                c = new SpiderBomb(o, lodObject);
            }
            else if (cd.type == CharacterData.eCharacterType.HunterKillerAerial)
            {
                c = new HunterKillerAerial(o, lodObject);
            }
            else if (cd.type == CharacterData.eCharacterType.Turret)
            {
                c = new Turret(o, lodObject, info.data, referenceObject, target);
            }
            else if (cd.type == CharacterData.eCharacterType.SpiderTank)
            {
                c = new SpiderTank(o, lodObject);
            }
            else if (cd.type == CharacterData.eCharacterType.HunterKillerMini)
            {
                c = new HunterKillerMini(o, lodObject);
            }
            else if (cd.type == CharacterData.eCharacterType.HunterKillerTank)
            {
                c = new HunterKillerTank(o, lodObject);
            }
            else if(cd.type == CharacterData.eCharacterType.MiniTurret)
            {
                c = new MiniTurret(o, lodObject, info.data as GenericFighterData, referenceObject, target);
            }
            else if (cd.type == CharacterData.eCharacterType.Chicken)
            {
                c = new Chicken(o, lodObject);
            }
            else if (cd.type == CharacterData.eCharacterType.Helicopter)
            {
                c = new Helicopter(o, lodObject);
            }
            else if (cd.type != CharacterData.eCharacterType.Player &&
                     cd.type != CharacterData.eCharacterType.PlayerArnold)
            {
                HdDebug.Assert(false, "Cannot create character of type " + cd.type.ToString());
            }
        }

        c.TargetOverridePercentage = targetOverridePercentage;
        c.Init(info);
        Bot bot = c as Bot;

        // Melee-walker bots keep their current transform parent; every other character is
        // reparented below.
        if (!(bot != null && bot.IsMeleeWalker))
        {
            setParent = true;
        }
        else
        {
            setParent = false;
        }

        if (bot != null && success == false)
        {
            bot.ResetAnimController();
        }

        // A parent given by the caller wins. Otherwise the two hunter-killer flying types go under
        // the scene's aerial parent, and everything else goes under the enemy parent.
        if (setParent)
        {
            if (parent)
                o.SetParent(parent);
            else if (c is HunterKillerMini || c is HunterKillerAerial)
                o.SetParent(Singleton<MissionManager>.Instance.CurrentSceneInfo.AerialEnemyParent);
            else
            {
                    
                o.SetParent(Singleton<MissionManager>.Instance.CurrentSceneInfo.EnemyParent);
            }
        }

        return c;    
    }

    /// <summary>
    /// Tracks a countdown per active grenade beacon; onGrenadingChanged fires after every start or
    /// stop.
    /// </summary>
    public Action onGrenadingChanged = () => {  };
    [NonSerialized]
    public Dictionary<GrenadeBeacon, CountdownTimer> grenading = new Dictionary<GrenadeBeacon, CountdownTimer>();

    /// <summary>
    /// Setting through the indexer replaces any running timer for the same character instead of
    /// throwing. The callback fires even when the entry already existed.
    /// </summary>
    public void StartSnipering(Character c, float time)
    {
        snipering[c] = new CountdownTimer(time);
        onSniperingChanged();
    }

    /// <summary>
    /// Removing a character that has no entry leaves the dictionary unchanged, but the callback
    /// still fires.
    /// </summary>
    public void StopSnipering(Character c)
    {
        snipering.Remove(c);
        onSniperingChanged();
    }

    public void StartGrenading(GrenadeBeacon g, float time)
    {
        grenading[g] = new CountdownTimer(time);
        onGrenadingChanged();
    }

    public void StopGrenading(GrenadeBeacon g)
    {
        grenading.Remove(g);
        onGrenadingChanged();
    }

    public Action onSniperingChanged = () => { };
    [NonSerialized]
    public Dictionary<Character, CountdownTimer> snipering = new Dictionary<Character, CountdownTimer>();

    #region Spawn
    /// <summary>
    /// Returns null in three cases: the id is not in the enemy table, a ground enemy finds neither
    /// a cover nor a pen, or no spawn point passes the filters. preProcess can edit the info before
    /// construction, and postProcess sees the finished character.
    /// </summary>
    public Character Spawn(string what, GameObject parent = null, Action<EnemyInfo> preProcess = null, Action<Character> postProcess = null)
    {
        if (!Main.Instance.Data.enemies.ContainsKey(what))
        {
            return null;
        }

        EnemyData data = Main.Instance.Data.enemies[what];
		
        bool drone = data.HasMod("drone");
        bool chicken = data.HasMod("chicken");
        bool helicopter = data.HasMod("helicopter");
        bool tank = data.HasMod("tank");

        bool playerDrone = true;
        EnemyCover cover = null;
        HdPen pen = null;

        // Drones, chickens and helicopters skip cover and pen selection. Every other enemy needs
        // at least one of the two; Unity's bool conversion treats a missing or destroyed object as
        // false.
        if (!drone && !chicken && !helicopter)
        {
            cover = Singleton<MissionManager>.Instance.CurrentSceneInfo.GetRandomEnemyCover();
            pen = Singleton<MissionManager>.Instance.CurrentSceneInfo.PenManager.GetRandomPen();

            if (!cover && !pen)
            {
                Debug.Log(" No cover or pen");
                return null;
            }
        }

        Spawn spawn =  null;

        if(spawn == null)
        {
            // Only spawn points without their own cover list qualify; the mission and enemy mods
            // then narrow this set. If nothing matches, no character is spawned and null is
            // returned.
            IEnumerable<Spawn> all = Singleton<MissionManager>.Instance.CurrentSceneInfo.SpawnPoints.Where(s => s.covers.Count == 0);

            // Filters are checked in this order, and only the first that applies is used:
            // onslaught missions use onslaught points whatever the mods, tanks share the chicken
            // points, and helicopters and drones follow.
            if (Scene.Mission.Data.IsOnslaught())
            {
                all = all.Where(s => s.onslaught);
            }
            else if (chicken || tank)
            {
                all = all.Where(s => s.chicken);
            }
            else if (helicopter)
            {
                all = all.Where(s => s.helicopter); 
            }
            else if (drone)
            {
                // A drone whose data name contains "friend" counts as a player-side drone.
                playerDrone = !data.name.Contains("friend");

                // Enemy drones prefer unreserved EnemyDroneSpawn points whenever any enemy drone
                // point exists, even if all of them are reserved, which leaves the set empty.
                // Player-side drones prefer PlayerDroneSpawn points. Without such points, both
                // fall back to points flagged for drones.
                if (playerDrone && all.Any(s => s is EnemyDroneSpawn))
                {
                    all = all.Where(s => s is EnemyDroneSpawn && !droneSpawnsUsage.ContainsKey(s as EnemyDroneSpawn));
                }
                else if (!playerDrone && all.Any(s => s is PlayerDroneSpawn))
                {
                    all = all.Where(s => s is PlayerDroneSpawn);
                }
                else all = all.Where(s => s.drone);
            }
            else
            {
                // A jump-capable enemy uses jump points only when it wins the chance roll on its
                // jump parameter and the scene has a jump point. Otherwise it gets plain points
                // that carry no special flag and are not drone spawns.
                if (data.HasMod("jump") && Util.Chance(data.GetParam<int>("jump", 0, 100)) && all.Any(s => s.jump))
                {
                    all = all.Where(s => s.jump);
                }
                else all = all.Where(s => !s.jump && !s.drone && !s.onslaught && !s.chicken && !s.helicopter && !(s is DroneSpawn));
            }

            // The filters are lazy LINQ, so Any and RandomFrom each evaluate the chain again,
            // reading droneSpawnsUsage at that moment.
            if (!all.Any())
            {
                return null;
            }

            spawn = all.RandomFrom();

        }

        Vector3 position = spawn.transform.position;
        // Only the position is adjusted by SamplePosition; the rotation is still taken from the
        // spawn transform.
        Util.SamplePosition(ref position);

        EnemyInfo info = new EnemyInfo() { data = data, spawn = spawn, firstCover = cover, firstPen = pen };

        if (preProcess != null)
        {
            preProcess(info);
        }

        var character = SubSpawn(info, parent, position, spawn.transform.rotation);
        if (character == null) return null;

        Drone d = character as Drone;

        // Only drones placed at a DroneSpawn are recorded; the entry blocks reuse of that point
        // until FreeDroneSpawn is called.
        if (drone && d != null && spawn != null && spawn is DroneSpawn)
        {
            droneSpawnsUsage.Add(spawn as DroneSpawn, d);
        }

        if (postProcess != null)
        {
            postProcess(character);
        }

        return character;
    }

    /// <summary>
    /// The caller supplies cover, pen and spawn point, so no selection takes place and no drone
    /// spawn is reserved. The spawn point is dereferenced at once, so it must be non-null.
    /// </summary>
    public Character SpawnEnemy(string what, GameObject parent, Action<EnemyInfo> preProcess, Action<Character> postProcess, 
                                EnemyCover cover, HdPen pen, Spawn spawn, float targetOverridePercentage, bool isNonAggressive)
    {
        EnemyData data = null;

        if(!Main.Instance.Data.enemies.TryGetValue(what, out data))
        {
            return null;
        }

        Vector3 position = spawn.transform.position;
        Util.SamplePosition(ref position);

        EnemyInfo info = new EnemyInfo() { data = data, spawn = spawn, firstCover = cover, firstPen = pen, isNonAggressive = isNonAggressive };

        if (preProcess != null)
        {
            preProcess(info);
        }

        var character = SubSpawn(info, parent, position, spawn.transform.rotation, targetOverridePercentage);
        if (character == null) return null;

        if (postProcess != null)
        {
            postProcess(character);
        }

        if (characterSpawned != null)
        {
            characterSpawned(character);
        }

        return character;
    }

    /// <summary>
    /// Reads the NPC table, not the enemy table. The spawn point object is also passed to SubSpawn
    /// as the reference object that constructors such as GenericFighter and Prisoner receive.
    /// </summary>
    public Character SpawnNPCs(string what, GameObject spawnPoint, GameObject parent)
    {
        GenericFighterData data = null;

        if (!Main.Instance.Data.npcData.TryGetValue(what, out data))
        {
            return null;
        }

        EnemyInfo info = new EnemyInfo() { data = data};
        var character = SubSpawn(info, parent, spawnPoint.transform.position, spawnPoint.transform.rotation, 
                                 100f, spawnPoint);

        return character;
    }

    /// <summary>
    /// The turret's target override comes from its data's percentageTargetAsPlayer rather than the
    /// default 100, and target is handed on to the Turret constructor.
    /// </summary>
    public Character SpawnTurret(string what, GameObject spawnPoint, GameObject parent, string target)
    {
        EnemyData data = null;

        if (!Main.Instance.Data.enemies.TryGetValue(what, out data))
        {
            return null;
        }

        EnemyInfo info = new EnemyInfo() { data = data };
        var character = SubSpawn(info, parent, spawnPoint.transform.position, spawnPoint.transform.rotation,
                                 data.percentageTargetAsPlayer, spawnPoint, target);

        return character;
    }

    /// <summary>
    /// Reads the NPC table like SpawnNPCs, but otherwise mirrors SpawnTurret.
    /// </summary>
    public Character SpawnMiniTurret(string what, GameObject spawnPoint, GameObject parent, string target)
    {
        GenericFighterData data = null;

        if (!Main.Instance.Data.npcData.TryGetValue(what, out data))
        {
            return null;
        }

        EnemyInfo info = new EnemyInfo() { data = data };
        var character = SubSpawn(info, parent, spawnPoint.transform.position, spawnPoint.transform.rotation,
                                 data.percentageTargetAsPlayer, spawnPoint, target);

        return character;
    }

    /// <summary>
    /// Uses the default 100 percent override and passes no reference object or target.
    /// </summary>
    public Character SpawnHostage(string what, SpawnHostage pos, GameObject parent)
    {
        EnemyData data = null;

        if (!Main.Instance.Data.enemies.TryGetValue(what, out data))
        {
            return null;
        }

        EnemyInfo info = new EnemyInfo() { data = data};
        var character = SubSpawn(info, parent, pos.transform.position, pos.transform.rotation);

        return character;
    }

    public Character SpawnPrisoner(string what, GameObject spawnPoint, GameObject parent)
    {
        PrisonerData data = null;

        if (!Main.Instance.Data.prisonerData.TryGetValue(what, out data))
        {
            return null;
        }

        EnemyInfo info = new EnemyInfo() { data = data };
        var character = SubSpawn(info, parent, spawnPoint.transform.position, spawnPoint.transform.rotation, 
                                 100f, spawnPoint);

        return character;
    }

    /// <summary>
    /// Not recorded in droneSpawnsUsage. The result is null when the id is unknown, when the pool
    /// fails, or when the created character is not a Drone.
    /// </summary>
    public Drone SpawnPlayerDrone(string droneDataId, PlayerDroneSpawn spawn, GameObject parent)
    {
        EnemyData data = null;

        if (!Main.Instance.Data.enemies.TryGetValue(droneDataId, out data))
        {
            return null;
        }



        EnemyInfo info = new EnemyInfo() { data = data, spawn = spawn };
        var character = SubSpawn(info, parent, spawn.transform.position, spawn.transform.rotation);
        return character as Drone;
    }
    #endregion Spawn

    /// <summary>
    /// Strips every digit, so "grunt12" becomes "grunt".
    /// </summary>
    public static string ParseName(string what)
    {
        return new string(what.Where(c => !char.IsDigit(c)).ToArray());
    }

    /// <summary>
    /// Digits are collected from anywhere in the string and joined, so "a1b2" gives 12. A name with
    /// no digits falls back to AutoTier.
    /// </summary>
    public static int ParseTier(string what)
    {
        if(what.Any(c=> char.IsDigit(c)))
        {
            return Convert.ToInt32(new string(what.Where(c => char.IsDigit(c)).ToArray()));
        }
        else
        {
            return Hive.AutoTier();
        }
    }

    /// <summary>
    /// For example, "grunt3" maps to "grunt3", and "grunt" maps to "grunt1" when AutoTier returns
    /// 1.
    /// </summary>
    public static string NameToId(string what)
    {
        return ParseName(what) + ParseTier(what);
    }

    /// <summary>
    /// Enemies always target the player. Any other character picks an enemy through the RandomFrom
    /// overload seeded with its hash code, or null when there are no enemies.
    /// </summary>
    public static Character GetTarget(Character ch)
    {
        if (ch.IsEnemy())
        {
            return Scene.Player;
        }

        var allEnemies = Scene.Enemies;

        if (!allEnemies.Any())
        {
            return null;
        }

        return allEnemies.RandomFrom(ch.GetHashCode());
    }

    /// <summary>
    /// Returns the player unless friends exist and the attacker is a SpiderBomb or is above its
    /// health threshold for shooting the player. A bot that sees the player within 10 units returns
    /// the player at once. Otherwise it returns the first living GenericFighter or MiniTurret
    /// friend it sees within 10 units. If none qualifies, a random roll among the living candidates
    /// decides between the player and an NPC.
    /// </summary>
    public static Character GetTargetPlayers(Character ch, float percentageTargetAsPlayer)
    {
        // A value of -1 means no override for this character type.
        float overridePercentage = GetOverrideTargetPercentForEnemy(ch);

        if(-1f != overridePercentage )
        {
            percentageTargetAsPlayer = overridePercentage;
        }

        if (Scene.Friends.Count > 0)
        {
            if (ch is SpiderBomb || ch.HealthPercentage > ch.data.percentageHealthToShootPlayer)
            {
                List<Character> npcAvailable = new List<Character>();

                if (ch is Bot)
                {
                    float distance = Vector3.Distance(ch.transform.position, Scene.Player.transform.position);
                    bool isVisible = IsBotInCharacterView(ch, Scene.Player);

                    if (isVisible && distance < 10.0f) 
                    {
                        return Scene.Player;
                    }
                }

                // Every living GenericFighter and MiniTurret joins npcAvailable, even when it is
                // too far away or out of view.
                foreach (Character friend in Scene.Friends)
                {
                    if (friend is GenericFighter || friend is MiniTurret)
                    {
                        if (friend.IsAlive())
                        {
                            if (ch is Bot)
                            {
                                float distance = Vector3.Distance(ch.transform.position, friend.transform.position);
                                bool isVisible = false;

                                // A turret is tested by the facing of its turret transform; a
                                // GenericFighter is tested by the facing of its cover.
                                if (friend is MiniTurret)
                                {
                                    MiniTurret turret = friend as MiniTurret;
                                    isVisible = IsTargetInSourceView(ch.transform, turret.GeturretTransform());
                                }
                                else
                                {
                                    isVisible = IsBotInCharacterView(ch, friend as Human);
                                }
                                HdDebug.Log(string.Format("Friend {0} , InView {1}", distance, isVisible));

                                if (isVisible && distance < 10.0f)
                                {
                                    return friend;
                                }
                            }

                            npcAvailable.Add(friend);
                        }
                    }
                }

                if (npcAvailable.Count > 0)
                {
                    float targetPercentage = percentageTargetAsPlayer;
                    
                    if(mProtectNPCID != string.Empty)
                    {
                        targetPercentage = mProtectTargetPercentage;
                    }

                    // The integer Range gives 0 to 99. With targetPercentage 70, rolls 71 to 99
                    // pick an NPC (29 of the 100 values) and the rest fall through to the player;
                    // at 100 or above, an NPC is never chosen.
                    int percent = UnityEngine.Random.Range(0, 100);
                    if (percent > targetPercentage)
                    {
                        if (mProtectNPCID != string.Empty)
                        {
                            // The protected NPC is taken whenever it is among the candidates;
                            // otherwise a candidate is picked with the same hash-seeded RandomFrom
                            // used by GetTarget.
                            Character npc = npcAvailable.Find(f => f.data.id == mProtectNPCID);
                            if (npc != null)
                                return npc;
                        }
                        return npcAvailable.RandomFrom(ch.GetHashCode());
                    }
                }
            }
        }

        return Scene.Player;
    }

    /// <summary>
    /// The first entry whose type matches the character's type wins, so later duplicates of that
    /// type are ignored.
    /// </summary>
    public static float GetOverrideTargetPercentForEnemy( Character ch)
    {
        for(int index = 0; index < m_TargetOverridePercentages.Count;index++)
        {
            EnemyTargetData info = m_TargetOverridePercentages[index];
            if (info.type == ch.CharacterData.type)
            {
                return m_TargetOverridePercentages[index].targetpercentage;
            }
        }
        return -1.0f;
    }

    public static void SetOverrideTargetPercentForEnemy(List<EnemyTargetData> targetpecentages)
    {
        m_TargetOverridePercentages = targetpecentages;
    }

    public static void ClearOverrideTargetPercentages()
    {
        m_TargetOverridePercentages.Clear();
    }

    /// <summary>
    /// True only when the human is at a cover and the direction from the human to the attacker lies
    /// under 35 from the cover's outside forward, measured about the up axis. A human without cover
    /// always yields false.
    /// </summary>
    public static bool IsBotInCharacterView(Character ch, Human human)
    {
        Cover cover = human.GetCoverAny();

        if (cover != null)
        {
            Vector3 humanForward = cover.outside.forward;
            Vector3 bodyToHuman = (ch.transform.position - human.transform.position).normalized;

            float angle = Firearm.GetAngle(humanForward, bodyToHuman, Vector3.up);
            if (angle < 35.0f)
            {
                return true;
            }
        }

        return false;

    }

    /// <summary>
    /// Uses the target's negative up axis as its facing, then applies the same 35 threshold to the
    /// direction towards the source.
    /// </summary>
    public static bool IsTargetInSourceView(Transform source, Transform target)
    {
        Vector3 TargetToSource = (source.position - target.position).normalized;

        float angle = Firearm.GetAngle(-target.up, TargetToSource, Vector3.up);
        if (angle < 35.0f)
        {
            return true;
        }
  
        return false;

    }

    /// <summary>
    /// A null spawn is ignored, and removing a spawn without an entry has no effect.
    /// </summary>
    public void FreeDroneSpawn(DroneSpawn spawn)
    {
        if (spawn != null)
        {
            droneSpawnsUsage.Remove(spawn);
        }
    }

    public bool IsCoverOccupied(Cover cover)
    {
        return coversUsage.ContainsKey(cover);
    }
}
