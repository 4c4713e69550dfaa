/*
 * Collects game and player state into one shared static string dictionary and sends it through
 * Kontagent, together with an event name and labels, for gameplay, economy, purchase, ad, push and
 * tutorial events. Each public Log* method first stores its event-specific values in private
 * static fields and then calls Log. Log calls SetupBuffer, which rewrites the standard player and
 * mission keys, writes or removes each optional key group according to the event string, and drops
 * keys whose value is null or empty. The dictionary is shared and only partly rebuilt each time.
 * Keys outside every group list therefore stay from one event to the next, and methods that read
 * the buffer without calling SetupBuffer send whatever the last event left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenmetor.ZenmetorAnalytic;
using Zenmetor.Plugins.AStats;
using Zenmetor.UnityBuildSystem;
using UnityEngine;

public static class GameAnalytics
{
    public enum HCSourceType
    {
        IAP,
        Game,
        Tapjoy,
        AdColony
    }



    /// <summary>
    /// Spender bucket reported by the paymentGroup property; that getter yields only Payers,
    /// NonPayers or Unknown.
    /// </summary>
    public enum PaymentGroup
    {
        Payers,

        NonPayers,

        Unknown,

        Both
    }



    public enum RPSourceType
    {
        IAP,

        Game
    }


    public enum SCSourceType
    {
        IAP,

        Game
    }
    
    /// <summary>
    /// Start point for the loading-time measurement; SetLoadingTime subtracts it from the current
    /// time, so it must be assigned before that call.
    /// </summary>
    public static DateTime _IntroVideoEndTime;
    /// <summary>
    /// Measured once by SetLoadingTime and sent as "glt" in seconds; it stays zero until then.
    /// </summary>
    public static TimeSpan _GameloadingTime;
    public static string _ABGroup = string.Empty;
    /// <summary>
    /// Scratch list reused by CompactBuffer to hold the keys to delete, so no new list is allocated
    /// per event.
    /// </summary>
    private static List<string> _compactKeys = new List<string>();
    /// <summary>
    /// Key/value payload attached to each event. An entry persists between events until it is
    /// overwritten, removed by a group's write=false pass, or compacted away because its value is
    /// null or empty.
    /// </summary>
    private static Dictionary<string, string> _buffer = new Dictionary<string, string>();
    /// <summary>
    /// Guards SetLoadingTime so the loading time is measured only once per process.
    /// </summary>
    public static bool s_IsGameLoadingTimeSet = false;

    /// <summary>
    /// 
    /// Utility Methods
    /// 
    /// </summary>
    private static System.Char Kontagenize(System.Char c)
    {
        // Keeps ASCII digits and letters and turns everything else into '_', including spaces,
        // punctuation and non-ASCII letters; for example 'é' sorts above 'z' and becomes '_'.
        if (c < '0' || (c > '9' && c < 'A') || (c > 'Z' && c < 'a') || c > 'z')
        {
            return '_';
        }

        return c;
    }

    /// <summary>
    /// Sanitizes a whole string character by character and then cuts it to at most 32 characters;
    /// for example "Shop Screen-2" becomes "Shop_Screen_2". Empty input yields an empty string.
    /// </summary>
    private static System.String Kontagenize(System.String s)
    {
        string result = string.Empty;
        foreach (char c in s)
        {
            result += Kontagenize(c);
        }

        // Remove(32, Length - 32) keeps indices 0 to 31, so a 40-character result loses its last 8
        // characters.
        if (result.Length > 32)
        {
            result = result.Remove(32, result.Length - 32);
        }
        return result;
    }

    /// <summary>
    /// Deletes every occurrence of the fixed product-id prefix before sanitizing; ids without the
    /// prefix are only sanitized.
    /// </summary>
    private static System.String KontagenizeIAP(System.String s)
    {
        s = s.Replace("com.zenmetor.t5.", string.Empty);
        return Kontagenize(s);
    }

    /// <summary>
    /// Returns null when Main is missing or has no game object; callers treat null as no mission
    /// and leave the mission fields empty.
    /// </summary>
    public static MissionData GetLastMission()
    {
        return Main.Exists && Main.Instance.AppGame != null ? Main.Instance.AppGame.lastMission : null;
    }

    private static string GetMissionType( MissionData mission )
    {
        // A null mission maps to an empty string, which CompactBuffer later removes from the
        // payload.
        if (mission == null)
            return string.Empty;

        return mission.missionClass;
    }

    /// <summary>
    /// Level attached to most events: the analyticsN of the mission whose id is stored as
    /// lastMissionId. Returns 0 when Main or the player is missing, when no mission id was
    /// recorded, or when the id is not in the mission table.
    /// </summary>
    private static int GetAnalyticsLevel()
    {
        if (!Main.Exists || Main.Instance.PlayerInfo == null)
            return 0;

        string lastMissionId = Main.Instance.Statistics.globalStatistics.lastMissionId;
        if (string.IsNullOrEmpty(lastMissionId) || !Main.Instance.Data.missions.ContainsKey(lastMissionId))
            return 0;

        MissionData mission = Main.Instance.Data.missions[lastMissionId];
        return mission.analyticsN;
    }

    /// <summary>
    /// Player power is the highest value over all owned weapons. Each weapon contributes its shop
    /// item's upgradedFirepower when a shop item exists; otherwise a value is computed from its
    /// base data plus its summed upgrades.
    /// </summary>
    private static int GetOverallPlayerPower()
    {
        if (!Main.Exists)
            return 0;

        int overallPlayerPower = 0;

        string[] weapons = Main.Instance.PlayerInfo.weapons.EnumerateWeapons();
        foreach (string weapon in weapons)
        {
            WeaponShopItem weaponShopItem = Main.Instance.ShopData.GetWeaponShopItemByWeapon(weapon);
            if (weaponShopItem != null)
            {
                if (overallPlayerPower < weaponShopItem.upgradedFirepower)
                    overallPlayerPower = weaponShopItem.upgradedFirepower;
            }
            else
            {
                // Weapons without a shop item fall back to the formula below, which combines base
                // stats with the player's upgrade bonuses.
                WeaponData weaponData = Main.Instance.Data.weapons[weapon];
                if (weaponData != null)
                {
                    UpgradeTreeData.WeaponNodeData nodeData = Main.Instance.PlayerInfo.upgrades.GetSummaryWeaponUpgrade(weapon);
                    var accuracy = weaponData.accuracy + nodeData.accuracyAdd;
                    var damageToHumans = weaponData.damageToHumans;
                    var fireRate = weaponData.rateOfFire + nodeData.rateOfFireAdd;
                    var burstNumShots = weaponData.burstNumShots + nodeData.burstNumShotsAdd;
                    var heatReduceSpeed = weaponData.heatReduceSpeedUsual + nodeData.heatReduceSpeedAdd;
                    var heatPerShot = weaponData.heatPerShot + nodeData.heatPerShotAdd;
                    var numPellets = weaponData.numPellets + nodeData.numPelletsAdd;

                    float accuracyPartDps = damageToHumans;
                    // A burst count of zero or less counts as a single shot, so non-burst weapons
                    // still produce a non-zero rate.
                    float fireRatePartDps = fireRate * (burstNumShots > 0 ? burstNumShots : 1);
                    float burstNumShotsDelimiterDps = heatReduceSpeed / heatPerShot;
                    // Example: damage 10, fire rate 2, burst 0 (treated as 1), 1 pellet, heat
                    // reduce speed 4 over heat per shot 2, and accuracy 1 give 10*2*1*2/(1+1) =
                    // 20. The int cast drops any fraction.
                    int dps = (int)(accuracyPartDps * fireRatePartDps * numPellets * burstNumShotsDelimiterDps / (accuracy + 1));

                    if (overallPlayerPower < dps)
                        overallPlayerPower = dps;
                }
            }
        }

        return overallPlayerPower;
    }

    /// <summary>
    /// Name of the equipped weapon, or empty when Main is missing.
    /// </summary>
    private static string GetPrimaryWeapon()
    {
        if (!Main.Exists)
            return string.Empty;

        return Main.Instance.PlayerInfo.weapons.GetEquippedWeapon();
    }

    /// <summary>
    /// DPS of the equipped weapon. It is the shop item's upgradedDPS when one exists; otherwise it
    /// is damageToHumans times the upgraded fire rate times the burst count (at least 1). Example:
    /// damage 10, rate 3 and burst 2 give 60. Returns 0 when Main is missing or neither source is
    /// found.
    /// </summary>
    private static int GetPrimaryWeaponDPS()
    {
        if (!Main.Exists)
            return 0;

        string weaponName = Main.Instance.PlayerInfo.weapons.GetEquippedWeapon();
        WeaponShopItem weaponShopItem = Main.Instance.ShopData.GetWeaponShopItemByWeapon(Main.Instance.PlayerInfo.weapons.GetEquippedWeapon());
        WeaponData weaponData = Main.Instance.Data.weapons[Main.Instance.PlayerInfo.weapons.GetEquippedWeapon()];
        if (weaponShopItem != null)
        {
            return Main.Instance.ShopData.GetWeaponShopItemByWeapon(weaponName).upgradedDPS; 
        }

        if (weaponData != null)
        {
            UpgradeTreeData.WeaponNodeData nodeData = Main.Instance.PlayerInfo.upgrades.GetSummaryWeaponUpgrade(Main.Instance.PlayerInfo.weapons.GetEquippedWeapon());
            var damageToHumans = weaponData.damageToHumans;
            var fireRate = weaponData.rateOfFire + nodeData.rateOfFireAdd;
            var burstNumShots = weaponData.burstNumShots + nodeData.burstNumShotsAdd;

            var accuracyPartDps = damageToHumans;
            var fireRatePartDps = fireRate * (burstNumShots > 0 ? burstNumShots : 1);
            return (int)(accuracyPartDps * fireRatePartDps);
        }

        return 0;
    }

    /// <summary>
    /// Counts the upgrade-tree nodes the player has bought for the equipped weapon by testing every
    /// node of that weapon's tree with IsUpgraded.
    /// </summary>
    private static int GetPrimaryWeaponTotalUpgrade()
    {
        if (!Main.Exists)
            return 0;

        string primaryWeapon = Main.Instance.PlayerInfo.weapons.GetEquippedWeapon();
        WeaponData data = Main.Instance.Data.weapons[primaryWeapon];
        if (data == null)
        {
            return 0;
        }

        UpgradeTreeData upgradeData = null;
        if (!Main.Instance.Data.upgradeTrees.ContainsKey(data.upgradeTreeId))
        {
            // This only logs the missing tree id; the lookup on the following line still runs.
            Debug.Log(data.upgradeTreeId);
        }
        upgradeData = Main.Instance.Data.upgradeTrees[data.upgradeTreeId];
        if (upgradeData == null)
        {
            return 0;
        }

        int summaryOfUpgrades = 0;
        foreach (UpgradeTreeData.NodeData node in upgradeData.GetAllNodes())
        {
            if (Main.Instance.PlayerInfo.upgrades.IsUpgraded(primaryWeapon, node))
            {
                ++summaryOfUpgrades;
            }
        }

        return summaryOfUpgrades;
    }

    /// <summary>
    /// Total node count of the equipped weapon's upgrade tree, the ceiling for the value from
    /// GetPrimaryWeaponTotalUpgrade.
    /// </summary>
    private static int GetPrimaryWeaponMaxUpgrade()
    {
        if (!Main.Exists)
            return 0;

        string primaryWeapon = Main.Instance.PlayerInfo.weapons.GetEquippedWeapon();
        WeaponData data = Main.Instance.Data.weapons[primaryWeapon];
        if (data == null)
        {
            return 0;
        }

        UpgradeTreeData upgradeData = Main.Instance.Data.upgradeTrees[data.upgradeTreeId];
        if (upgradeData == null)
        {
            return 0;
        }

        int summaryOfUpgrades = upgradeData.GetAllNodesCount();
        return summaryOfUpgrades;
    }

    /// <summary>
    /// Builds a dotted stats string from accuracy, damage, cooldown time and rate of fire, each
    /// with the player's upgrades applied.
    /// </summary>
    private static string GetPrimaryWeaponStats()
    {
        if (!Main.Exists)
            return string.Empty;

        string primaryWeapon = Main.Instance.PlayerInfo.weapons.GetEquippedWeapon();
        WeaponData data = Main.Instance.Data.weapons[primaryWeapon];
        if (data == null)
        {
            return string.Empty;
        }

        UpgradeTreeData upgradeData = Main.Instance.Data.upgradeTrees[data.upgradeTreeId];
        if (upgradeData == null)
        {
            return string.Empty;
        }

        UpgradeTreeData.WeaponNodeData nodeData = Main.Instance.PlayerInfo.upgrades.GetSummaryWeaponUpgrade(primaryWeapon);

        float accuracy = data.accuracy + nodeData.accuracyAdd;
        float damage = data.damageToHumans;

        // Cooldown is the reciprocal of the overheat cooling speed, so a speed of 4 gives 0.25,
        // which becomes 0 once truncated for output.
        float cooldownTime = 1.0f / (data.heatReduceSpeedOverheat + nodeData.heatReduceSpeedAdd);

        float burst = data.burstNumShots + nodeData.burstNumShotsAdd;
        // Unlike the DPS helpers, the burst count multiplies here only when it is above 1.
        float rateOfFire = (data.rateOfFire + nodeData.rateOfFireAdd) * (burst > 1 ? burst : 1);
        
        string result = string.Empty;

        foreach (float v in new float[] { accuracy, damage, cooldownTime, rateOfFire })
        {
            float q = v;
            if (result.Length > 0)
                result += ".";

            string s = ((int)(q)).ToString();
            while (s.Length < 3)
                s = "0" + s;

            result += s;
        }

        return result;
    }

    /// <summary>
    /// Pairs the equipped weapon's summed upgrade node count with the id of its last recorded
    /// upgrade, or empty text when none was recorded; the custom upgrade group writes them as uc
    /// and ut.
    /// </summary>
    private static KeyValuePair<int, string> GetPrimaryWeaponUpgrade()
    {
        if (!Main.Exists)
            return new KeyValuePair<int, string>(0, string.Empty);

        var equipedWeapon = Main.Instance.PlayerInfo.weapons.GetEquippedWeapon();
        UpgradeTreeData.WeaponNodeData nodeData = Main.Instance.PlayerInfo.upgrades.GetSummaryWeaponUpgrade(equipedWeapon);
        var weaponInitialUpgradesCount = nodeData.summedNodes;
        string lastUpgrade;
        if (!Main.Instance.Statistics.globalStatistics.lastUpgrade.TryGetValue(equipedWeapon, out lastUpgrade))
            lastUpgrade = string.Empty;

        return new KeyValuePair<int, string>(weaponInitialUpgradesCount, lastUpgrade);
    }

    /// <summary>
    /// Same pair for the suit: the suit upgrade level and the last upgrade stored under the
    /// "player" key.
    /// </summary>
    private static KeyValuePair<int, string> GetSuitUpgrade()
    {
        if (!Main.Exists)
            return new KeyValuePair<int, string>(0, string.Empty);

        string lastUpgrade;
        if (!Main.Instance.Statistics.globalStatistics.lastUpgrade.TryGetValue("player", out lastUpgrade))
            lastUpgrade = string.Empty;

        return new KeyValuePair<int, string>(Main.Instance.PlayerInfo.upgrades.GetSuitUpgradesLevel(), lastUpgrade);
    }

    /// <summary>
    /// Records the span from _IntroVideoEndTime to now on the first call only. Later calls do
    /// nothing, so the first call fixes the value sent as glt.
    /// </summary>
    public static void SetLoadingTime()
    {
        if (!s_IsGameLoadingTimeSet)
        {
            _GameloadingTime = Util.UnReliableUtcNow - _IntroVideoEndTime;
            s_IsGameLoadingTimeSet = true;
        }
    }

    /// <summary>
    /// 
    /// Buffers
    /// 
    /// </summary>
    private static string[] CustomUpgradesParameters = new string[]
    {
        "ut",
        "uc",
        "mu"
    };

    /// <summary>
    /// Each key array lists the keys that its Buffer*Parameters method deletes when the current
    /// event does not use that group. A key that a group writes but that is missing from its array
    /// would stay in the buffer.
    /// </summary>
    private static string[] MysteryBoxDataParameters = new string[]
    {
        "b_name",
        "b_type",
        "b_cont"
    };

    private static string[] IAPDataParameters = new string[]
    {
        "transaction_id",
        "iap_origin",
        "fail_code",
        "iap_pack",
        "iap_type"
    };

    private static string[] EconomyDataParameters = new string[]
    {
        "source",
        "source_type",
        "item",
        "item_category",
        "cur",
        "amt",
        "no", // breakthrought
        "nn", // breakthrought
        "discount",
        "wprt",
        "wpgc",
        "wprc"
    };

    private static string[] AdDataParameters = new string[]
    {
        "ad_type",
        "campaign_id",
        "conversion_award",
        "conversion_revenue",
        "freq_cap",
    };
    
    private static string[] ProgressionDataParameters = new string[]
    {
        "tid"
    };

    /// <summary>
    /// The ad and push arrays both contain campaign_id. The push pass runs later in SetupBuffer, so
    /// it decides whether that key remains.
    /// </summary>
    private static string[] PushDataParameters = new string[]
    {
        "campaign_id",
        "text",
        "deviceTokenId"
    };

    /// <summary>
    /// Per-event values set by the public Log* methods just before they call Log, then copied into
    /// the buffer by the matching Buffer* method. They keep their last values until the next setter
    /// overwrites them.
    /// </summary>
    private static string _iapTransactionId = string.Empty;
    private static string _iapOrigin = string.Empty;
    private static string _iapFailCode = string.Empty;
    private static string _iapPack = string.Empty;
    private static string _iapType = string.Empty;

    /// <summary>
    /// Each currency or item Log* method reassigns all economy fields except the breakthrough pair.
    /// LogBreakthroughNodeOutcome sets that pair, and the economy methods clear it after logging.
    /// </summary>
    private static string _ecoSourceName = string.Empty;
    private static string _ecoSourceType = string.Empty;
    private static string _ecoItemName = string.Empty;
    private static string _ecoItemCategory = string.Empty;
    private static string _ecoCurrency = string.Empty;
    private static string _ecoAmount = string.Empty;
    private static string _ecoNodeOutcome = string.Empty;
    private static string _ecoNodeCounter = string.Empty;
    private static string _ecoDiscount = string.Empty;
    /// <summary>
    /// Sent as wpgc and wprc; only LogRewardReceived sets these counts above zero.
    /// </summary>
    private static int _itemGunCount = 0;
    private static int _itemPartsCount = 0;

    private static string _mysteryBoxName = string.Empty;
    private static string _mysteryBoxType = string.Empty;
    private static string _mysteryBoxContent = string.Empty;

    /// <summary>
    /// Id built by LogMissionStarted for daily missions and read through dailyMissionId; it is not
    /// part of the buffer.
    /// </summary>
    private static string _dailyMissionId = string.Empty;

    private static string _adType = string.Empty;
    private static string _adCampaignId = string.Empty;
    private static string _adConversionAward = string.Empty;

    /// <summary>
    /// Push campaign, text and device token, each set by its own push Log method and written only
    /// for PUSH_DISPLAY and PUSH_TOKEN.
    /// </summary>
    private static string _pushCampaignId = string.Empty;
    private static string _pushText = string.Empty;
    private static string _deviceTokenId = string.Empty;
    
    /// <summary>
    /// Writes the keys sent with every event: build version, language, analytics level, player
    /// currencies and level, mission type, difficulty and tier, experience, play time, consumable
    /// use, mission id and power requirement, health, revenue, main damage type, session time,
    /// loading time, and tiered-spender and PvE event data. When a source is unavailable its key is
    /// not written and keeps any earlier value.
    /// </summary>
    private static void BufferStandartDataParameters( int analyticsLevel )
    {
        if (!Main.Exists)
            return;

        MissionData mission = GetLastMission();

         _buffer["ver"] = BuildInfo.bundleVersion;
         _buffer["loc"] = Singleton<HdLocalizationManager>.Instance.GetLanguage();

         _buffer["level"] = analyticsLevel.ToString();
        if (Main.Instance.PlayerInfo != null)
        {
             // hm is "1" only for payers; Unknown and NonPayers both give "0".
             _buffer["hm"] = paymentGroup != PaymentGroup.Payers ? "0" : "1";
             _buffer["hc"] = Main.Instance.PlayerInfo.stats.hardCurrency.ToString();
             _buffer["sc"] = Main.Instance.PlayerInfo.stats.softCurrency.ToString();
             _buffer["rp"] = Main.Instance.PlayerInfo.stats.rp.ToString();
             _buffer["pl"] = Main.Instance.PlayerInfo.stats.level.ToString();
        }
        // mission related stuff
         _buffer["mt"] = GetMissionType(mission);
        _buffer["md"] = mission == null ? string.Empty : mission.diffMod;
        _buffer["mtr"] = mission == null ? string.Empty : mission.tier.ToString();

        if (Main.Instance.PlayerInfo != null)
        {
             _buffer["exp"] = Main.Instance.PlayerInfo.stats.xp.ToString();
             _buffer["tig"] = Main.Instance.PlayerInfo.stats.playingTime.ToString();
             // tc repeats the rp value written above.
             _buffer["tc"] = Main.Instance.PlayerInfo.stats.rp.ToString();
        }

        if (Main.Exists
            && Main.Instance.Statistics != null
            && Main.Instance.Statistics.missionStatistics != null)
        {
            string empsCount = Main.Instance.Statistics.missionStatistics.empsUsed.ToString();
            string grenadeCount = Main.Instance.Statistics.missionStatistics.grenadesUsed.ToString();
            string rocketCount = Main.Instance.Statistics.missionStatistics.rocketsUsed.ToString();
            string medkitCount = Main.Instance.Statistics.missionStatistics.medkitsUsed.ToString();
            // Format is [medkits,emps,rockets,grenades], for example "[1,0,2,3]".
            string consumablesCount = string.Format("[{0},{1},{2},{3}]", medkitCount, empsCount, rocketCount, grenadeCount);
            _buffer["cons_used"] = consumablesCount;
        }
        
        if (mission != null)
        {
            _buffer["mid"] = GetMID(mission);
            _buffer["tier"] = mission.tier.ToString();

            // Three-slot vector [short,medium,long] with the requirement placed in the slot of the
            // range type; a Medium requirement of 12.5 gives "[0,12.5,0]". Any other range type
            // leaves all zeros.
            string reqPow = "[0,0,0]";

            WeaponData.RangeType rangeType;
            float reqPowValue;
            mission.GetWeaponRequirement(out rangeType, out reqPowValue);
            switch (rangeType)
            {
                case WeaponData.RangeType.Short:
                    reqPow = string.Format("[{0},0,0]", reqPowValue.ToString());
                    break;
                case WeaponData.RangeType.Medium:
                    reqPow = string.Format("[0,{0},0]", reqPowValue.ToString());
                    break;
                case WeaponData.RangeType.Long:
                    reqPow = string.Format("[0,0,{0}]", reqPowValue.ToString());
                    break;
                default:
                       break;
            }
            _buffer["req_pow"] = reqPow;
        }

        // Health is read only while a scene with a player exists; otherwise the previous hlth_tot
        // value stays.
        if (Scene.Exists() && Scene.Player != null)
        {
            _buffer["hlth_tot"] = Scene.Player.health.ToString();
        }

        if (Main.Exists)
        {
            if (Main.Instance.ShopData != null)
            {
                _buffer["totrev"] = Main.Instance.ShopData.Totrev.ToString();
            }
            // The main damage type is read only while a mission session is running, that is, while
            // its SessionTime is above zero.
            if (Main.Instance.Statistics != null 
                && Main.Instance.Statistics.missionStatistics != null
                && Singleton<MissionManager>.Exists
                && Singleton<MissionManager>.Instance.CurrentMission != null
                && Singleton<MissionManager>.Instance.CurrentMission.SessionTime > 0)
            {
                _buffer["dmgtyp"] = Main.Instance.Statistics.missionStatistics.GetMaxDamager();
            }
        }

        if (Singleton<MissionManager>.Exists
            && Singleton<MissionManager>.Instance.CurrentMission != null
            && Singleton<MissionManager>.Instance.CurrentMission.SessionTime > 0)
        {
            _buffer["tim"] = Singleton<MissionManager>.Instance.CurrentMission.SessionTime.ToString();
        }

        // Stays 0 until SetLoadingTime has run once.
        _buffer["glt"] = _GameloadingTime.TotalSeconds.ToString();// in sec time from Intro Video End to Home screen opening
        
         if (Singleton<MissionManager>.Exists)
         {
              // ts_event is "install" for an installed-type VIP event; otherwise it is the event's
              // start date as year-month-day, with month and day padded to two digits. With no
              // event it is set to null so that CompactBuffer removes it.
              var eventData = Singleton<MissionManager>.Instance.GetCurrentActiveVIPEventData();
             if (eventData != null)
             {
                 
                 if (eventData.IsInstalledEvent)
                 {
                     _buffer["ts_event"] = "install";
                 }
                 else
                 {
                     String day = eventData.StartDate.Day.ToString("D2");
                     String month = eventData.StartDate.Month.ToString("D2");
                     String year = eventData.StartDate.Year.ToString();
                     string text = String.Format("{0}-{1}-{2}", year, month, day);

                     _buffer["ts_event"] = text;
                 }
             }
             else
             {
                _buffer["ts_event"] = null;
             }
         }
         else
         {
            _buffer["ts_event"] = null;
         }
        
        if (Main.Exists && Main.Instance.PlayerInfo != null)
        {
            int playerSpentHC = Main.Instance.PlayerInfo.stats.hardCurrencySpend;
            var eventData = Singleton<MissionManager>.Instance.GetCurrentActiveVIPEventData();
            if (eventData != null)
            {
                // Rewards are taken in the order the reward dictionary enumerates them and are
                // indexed by the saved tier-spender level, so that level must be below the reward
                // count.
                List<TierSpenderData> rewardsData = eventData.GetAllRewards().Values.ToList();

                string currentLevel = Main.Instance.PlayerInfo.stats.savedPrevTierSpenderLevel.ToString();
                _buffer["pl_ts"] = currentLevel;

                var RD = Main.Instance.PlayerInfo;
                // Example: targets 0, 100 and 500 at level 1 give the range "[100,500]". If the
                // player has spent 300 hard currency, ts_spent is "300"; with 700 spent it is
                // capped at "500". At the last level the upper bound equals the lower one.
                int lowestRequiredHC = rewardsData[RD.stats.savedPrevTierSpenderLevel].targetHC;

                int highestRequiredHC;
                if (RD.stats.savedPrevTierSpenderLevel + 1 < rewardsData.Count)
                {
                    highestRequiredHC = rewardsData[RD.stats.savedPrevTierSpenderLevel + 1].targetHC;
                }
                else
                {
                    highestRequiredHC = lowestRequiredHC;
                }
            
               
                int spentHCInLevelUp = highestRequiredHC; // calculating with absolute values
                if (spentHCInLevelUp > playerSpentHC)
                    spentHCInLevelUp = playerSpentHC;
                string lvlRange = String.Format("[{0},{1}]", (lowestRequiredHC).ToString(), (highestRequiredHC).ToString());
                _buffer["ts_lvlr"] = lvlRange;
                _buffer["ts_spent"] = spentHCInLevelUp.ToString();
                _buffer["ts_type"] = "HC";
            }
        }
        // PvE keys are added last, and that step may leave early without touching the buffer.
        LogPVEStats();
    }

    /// <summary>
    /// Adds PvE event keys only when a UI screen is present and the network is reachable. Otherwise
    /// earlier PvE values stay in the buffer, since no group array lists these keys.
    /// </summary>
    private static void LogPVEStats()
    {
        if (Main.Instance.Nui.screen == null)
        {
            return;
        }

        if (!Singleton<InternetReachability>.Instance.Reachable)
        {
            return;
        }

        var eventData = Singleton<MissionManager>.Instance.GetSavedPVEEventData();
        if (eventData != null)
        {
            if (eventData.IsValidEvent())
            {
                String day = eventData.StartDate.Day.ToString("D2");
                String month = eventData.StartDate.Month.ToString("D2");
                String year = eventData.StartDate.Year.ToString();
                string text = String.Format("{0}-{1}-{2}", year, month, day);
                _buffer["PvE_event"] = text;

                if (Main.Instance.PlayerInfo != null)
                {
                    // {0:0} formats the victory points without decimals, rounding to the nearest
                    // whole number, so 12.6 becomes "13".
                    _buffer["PvE_VP"] = String.Format("{0:0}", Main.Instance.PlayerInfo.stats.victoryPointPerEvent);
                    _buffer["PvE_Rank"] = String.Format("{0}",
                        Main.Instance.PlayerInfo.stats.GetGlobalAssaultRank());
                }
            }
            else
            {
                // Null marks only PvE_event for removal by CompactBuffer; PvE_VP and PvE_Rank keep
                // their earlier values.
                _buffer["PvE_event"] = null;
            }
        }

    }
    
    /// <summary>
    /// Composes the mission id string sent with events. Both branches take the last two characters
    /// of an id or a display name, so these must be at least two characters long.
    /// </summary>
    public static string GetMID( MissionData missionData )
    {
        string mid = string.Empty;

        WeaponData.RangeType rangeType;
        float reqPowValue;
        missionData.GetWeaponRequirement(out rangeType, out reqPowValue);

        if (missionData.missionClass == MissionData.MissionClass.PVEEvent.ToString()
            && Main.Instance.PlayerInfo != null
            && Main.Instance.PlayerInfo.stats != null)
        {
            //PvE02_M02_Medium_Normal
             mid = string.Format("PvE{0}", missionData.tier <= 9 ? "0" : string.Empty);

            mid += missionData.tier.ToString();
            mid += "_";

            // liength is Length - 1, so Substring(liength - 1) starts two characters from the end;
            // an id ending in "m02" yields "02".
            int liength = missionData.id.Length - 1;
            string missionNumber = missionData.id.Substring(liength - 1);
            mid += "M" + missionNumber;
            mid += "_";

            mid += rangeType.ToString();
            mid += "_";

            // The difficulty comes from the player's stored PvE difficulty, not from the mission
            // data.
            var missionDifficulty = Main.Instance.PlayerInfo.stats.PvEDifficulty.intToEnum<Mission.Difficulty>();
            mid += missionDifficulty.ToString();
        }
        else
        {
             // Non-PvE form: "T", two-digit tier, "_", "LTM" or "M", the last two characters of
             // the display name, "_", range, "_", mission class. Tier 3, a display name ending in
             // "07", a non-LTM mission, range Long and class C give "T03_M07_Long_C".
             mid = string.Format("T{0}", (missionData.tier <= 9 ? "0" : string.Empty));
             
             mid += missionData.tier.ToString();
             mid += "_";
             
             bool isLtm = IsLTMMIssion(missionData.id);
             if (isLtm)
             {
                 mid += "LTM";
             }
             else
             {
             mid += "M";
             }
             
             int length = missionData.display_name.Length - 1;
             string missionNum = missionData.display_name.Substring(length - 1);

             mid += missionNum;
             mid += "_";

             mid += rangeType.ToString();
             mid += "_";

             string missionClass = missionData.missionClass;
             mid += missionClass;
        }

        return mid;
    }

    /// <summary>
    /// True when the id matches any of the player's current LTM missions for the current story
    /// tier.
    /// </summary>
    static bool IsLTMMIssion(string missionID)
    {
        List<MissionsSave.Completion> ltmMissions =
            Main.Instance.PlayerInfo.missions.GetCurrentLTMMissions(Main.Instance.PlayerInfo.missions.storyTier);
        List<MissionsSave.Completion> ltmMission = ltmMissions.Where(x =>x.id == missionID).ToList();
        if (ltmMission.Count > 0)
        {
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Writes one key per weapon in the equipped costume's inventory, keyed by the weapon type name
    /// and holding its attack power. Weapons of the same type overwrite each other, so the last one
    /// enumerated wins. No group array lists these keys.
    /// </summary>
    private static void BufferWeaponsEquippedByPower()
    {
        if (  !Main.Exists
            || Main.Instance.PlayerInfo == null
            || Main.Instance.PlayerInfo.weapons == null)
        {
            return;
        }

        var curCostumeData = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();
        
        string[] weapons = Main.Instance.PlayerInfo.weapons.EnumerateWeaponsInInventory(curCostumeData.CostumeType);
        foreach (string weapon in weapons)
        {
            WeaponData weaponData = Main.Instance.Data.weapons[weapon];
            HdDebug.Assert(weaponData != null, string.Format("Weapon {0} is missing in firearm.xml ", weapon));

            _buffer[weaponData.type.ToString()] = weaponData.attackPower.ToString();
        }
    }

    /// <summary>
    /// Every Buffer*Parameters(bool) method has this shape: true writes the group's keys from the
    /// stored fields, and false deletes each key in the group's array. This group writes only ut
    /// and uc, taken from the equipped weapon.
    /// </summary>
    private static void BufferCustomUpgradesParameters(bool write)
    {
        if (!Main.Exists)
            return;

        if (write)
        {
            KeyValuePair<int, string> data = GetPrimaryWeaponUpgrade();

            _buffer["ut"] = data.Value;
            _buffer["uc"] = data.Key.ToString();
        }
        else
        {
            for (int i = 0; i < CustomUpgradesParameters.Length; ++i)
            {
                if (_buffer.ContainsKey(CustomUpgradesParameters[i]))
                {
                    _buffer.Remove(CustomUpgradesParameters[i]);
                }
            }
        }
    }

    private static void BufferMysteryBoxDataParameters(bool write)
    {
        if (!Main.Exists)
            return;

        if (write)
        {
            _buffer["b_name"] = _mysteryBoxName;
            _buffer["b_type"] = _mysteryBoxType;
            _buffer["b_cont"] = _mysteryBoxContent;
        }
        else
        {
            for (int i = 0; i < MysteryBoxDataParameters.Length; ++i)
            {
                if (_buffer.ContainsKey(MysteryBoxDataParameters[i]))
                {
                    _buffer.Remove(MysteryBoxDataParameters[i]);
                }
            }
        }
    }

    private static void BufferIAPDataParameters(bool write)
    {
        if (!Main.Exists)
            return;

        if (write)
        {
            _buffer["transaction_id"] = _iapTransactionId;
            _buffer["iap_origin"] = _iapOrigin;
            _buffer["fail_code"] = _iapFailCode;
            _buffer["iap_pack"] = _iapPack;
            _buffer["iap_type"] = _iapType;
        }
        else
        {
            for (int i = 0; i < IAPDataParameters.Length; ++i)
            {
                if (_buffer.ContainsKey(IAPDataParameters[i]))
                {
                    _buffer.Remove(IAPDataParameters[i]);
                }
            }
        }
    }

    /// <summary>
    /// wprt is recomputed from the player's collected weapon parts on each economy event; the other
    /// keys come from the _eco fields.
    /// </summary>
    private static void BufferEconomyDataParameters(bool write)
    {
        if (!Main.Exists)
            return;

        if (write)
        {
            _buffer["source"] = _ecoSourceName;
            _buffer["source_type"] = _ecoSourceType;
            _buffer["item"] = _ecoItemName;
            _buffer["item_category"] = _ecoItemCategory;
            _buffer["cur"] = _ecoCurrency;
            _buffer["amt"] = _ecoAmount;
            _buffer["no"] = _ecoNodeOutcome; // breakthrought
            _buffer["nn"] = _ecoNodeCounter; // breakthrought
            _buffer["discount"] = _ecoDiscount;
            _buffer["wpgc"] = _itemGunCount.ToString();
            _buffer["wprc"] = _itemPartsCount.ToString();
            if (Main.Instance.PlayerInfo != null && Main.Instance.PlayerInfo != null)
                _buffer["wprt"] = Main.Instance.PlayerInfo.weapons.GetTotalWeaponPartsCollected().ToString();
        }
        else
        {
            for (int i = 0; i < EconomyDataParameters.Length; ++i)
            {
                if (_buffer.ContainsKey(EconomyDataParameters[i]))
                {
                    _buffer.Remove(EconomyDataParameters[i]);
                }
            }
        }
    }

    /// <summary>
    /// freq_cap is looked up in the global statistics by the stored ad type.
    /// </summary>
    private static void BufferAdDataParameters(bool write)
    {
        if (!Main.Exists)
            return;

        if (write)
        {
            _buffer["ad_type"] = _adType;
            _buffer["campaign_id"] = _adCampaignId;
            _buffer["conversion_award"] = _adConversionAward;
            _buffer["freq_cap"] = Main.Instance.PlayerInfo.statistics.globalStatistics.GetAdFreqByType(_adType).ToString();
        }
        else
        {
            for (int i = 0; i < AdDataParameters.Length; ++i)
            {
                if (_buffer.ContainsKey(AdDataParameters[i]))
                {
                    _buffer.Remove(AdDataParameters[i]);
                }
            }
        }
    }

    /// <summary>
    /// Writes tid as the stored three-digit step id, an underscore, and the enum name decoded from
    /// that id. This pass has no Main.Exists check and relies on its callers having made one.
    /// </summary>
    private static void BufferProgressionDataParameters(bool write)
    {
        if (write)
        {
            int currentsStep = Main.Instance.PlayerInfo.statistics.globalStatistics.lastTutorialStepId;
            // The id is formatted before the decoding below, so tid keeps the stored number, such
            // as "102", while the name comes from the decoded step.
            string currentFullStep = currentsStep.ToString("D3");
            // Ids of 100 and up stand for steps after PacksPopUpTutorialStart. They are decoded
            // here as start plus 1 plus (id - 100).
            if (Main.Instance.PlayerInfo.statistics.globalStatistics.lastTutorialStepId >= 100)
            {
                int start = (int)Tutorial.Step.PacksPopUpTutorialStart;
                int step = Main.Instance.PlayerInfo.statistics.globalStatistics.lastTutorialStepId - 100;
                // Example: stored id 102 decodes to PacksPopUpTutorialStart + 3, the inverse of
                // the mapping in LogTutorialStepCompleted.
                currentsStep = start + 1 + step;
            }

            Tutorial.Step currStep = currentsStep.intToEnum<Tutorial.Step>();

            string text = currentFullStep + "_" + currStep.ToString();
            _buffer["tid"] = text;
        }
        else
        {
            for (int i = 0; i < ProgressionDataParameters.Length; ++i)
            {
                if (_buffer.ContainsKey(ProgressionDataParameters[i]))
                {
                    _buffer.Remove(ProgressionDataParameters[i]);
                }
            }
        }
    }

    /// <summary>
    /// Pads 0 to 99 to three digits, so 7 becomes "007" and 42 becomes "042"; 100 and above yield
    /// an empty string.
    /// </summary>
    private static string GetLeftPaddedString(int number)
    {
        if (number < 10)
        {
            return "00" + number.ToString();
        }
        if (number < 100)
        {
            return "0" + number.ToString();
        }

        return string.Empty;
    }

    private static void BufferPushDataParameters(bool write)
    {
        if (write)
        {
             _buffer["campaign_id"] = _pushCampaignId;
             _buffer["text"] = _pushText;
             _buffer["deviceTokenId"] = _deviceTokenId;
        }
        else
        {
            for (int i = 0; i < PushDataParameters.Length; ++i)
            {
                if (_buffer.ContainsKey(PushDataParameters[i]))
                {
                    _buffer.Remove(PushDataParameters[i]);
                }
            }
        }
    }

    /// <summary>
    /// Removes every entry whose value is null or empty. The keys are gathered first and removed in
    /// a second loop because removing from a Dictionary while enumerating it throws.
    /// </summary>
    private static void CompactBuffer()
    {
        _compactKeys.Clear();
        foreach (var kp in _buffer)
        {
            if (kp.Value == null || 0 == kp.Value.Length)
                _compactKeys.Add(kp.Key);
        }
        foreach (var key in _compactKeys)
        {
            _buffer.Remove(key);
        }
    }

    /// <summary>
    /// Writes the buffer to the Unity log as key="value" pairs separated by "; ".
    /// </summary>
    private static void BufferToDebugOutput()
    {
        Debug.Log(" :::::::: Starting buffer output :::::::: ");
        string bufferoutput = string.Empty;
        foreach (KeyValuePair<string, string> entry in _buffer)
        {
            if (bufferoutput.Length > 0)
            {
                bufferoutput += "; ";
            }

            bufferoutput += entry.Key + "=\"" + entry.Value + "\"";
        }

        Debug.Log(bufferoutput);
    }

    /// <summary>
    /// Sends one event with an integer value. For every event string except TUTORIAL_STEP_COMPLETED
    /// and LEVEL_UP, the level argument is replaced by the analytics level, capped at 255. The
    /// buffer is then rebuilt for st2 and attached to the event.
    /// </summary>
    public static void Log(
        string name,
        string st1,
        string st2,
        string st3,
        int level,
        int val,
        bool isStandardGAEvent = false)
    {
        if (!Main.Exists)
            return;

        if (st2 != "TUTORIAL_STEP_COMPLETED" && st2 != "LEVEL_UP")
        {
            level = Math.Min(GetAnalyticsLevel(), 255);
        }

        SetupBuffer(st2);
        Kontagent.LogEvent(name, new KontagentEvent().St1(st1).St2(st2).St3(st3).L(level).V(val).AddData(_buffer));
    }

    /// <summary>
    /// Same flow with a string value, used where the value is not an integer.
    /// </summary>
    public static void Log(
        string name, 
        string st1, 
        string st2, 
        string st3, 
        int level,
        string val,
        bool isStandardGAEvent = false)
    {
        if (!Main.Exists)
            return;

        if (st2 != "TUTORIAL_STEP_COMPLETED" && st2 != "LEVEL_UP")
        {
            level = Math.Min(GetAnalyticsLevel(), 255);
        }

        SetupBuffer(st2);
        Kontagent.LogEvent(name, new KontagentEvent().St1(st1).St2(st2).St3(st3).L(level).V(val).AddData(_buffer));
    }

    /// <summary>
    /// Rebuilds the buffer for one event string. It decides which optional groups apply, writes the
    /// standard keys, runs each group's write or remove pass, then compacts. An unrecognised string
    /// gets only the standard keys plus any persistent keys still in the buffer.
    /// </summary>
    public static void SetupBuffer(string eventStr)
    {
        // The custom upgrade group covers the economy events plus MBOX_CONTENT.
        bool customUpgradesParameters = eventStr == "HC_SOURCE" ||
                                        eventStr == "HC_SINK" ||
                                        eventStr == "SC_SOURCE" ||
                                        eventStr == "SC_SINK" ||
                                        eventStr == "RP_SOURCE" ||
                                        eventStr == "RP_SINK" ||
                                        eventStr == "ITEM_SOURCE" ||
                                        eventStr == "ITEM_SINK" ||
                                        eventStr == "MBOX_CONTENT" ||
                                        eventStr == "VP_SOURCE" ||
                                        eventStr == "SM_SOURCE" ||
                                        eventStr == "SM_SINK" ||
                                        eventStr == "RECRUIT_SOURCE" ||
                                        eventStr == "RECRUIT_SINK";
        bool mysteryBoxDataParameters = (eventStr == "MBOX_CONTENT");
        bool iapDataParameters = (eventStr == "IAP_ADD_CURRENCY_CLICKED" ||
                                  eventStr == "IAP_PURCHASE_CLICKED" ||
                                  eventStr == "IAP_CANCEL_CLICKED" ||
                                  eventStr == "IAP_FAIL" ||
                                  eventStr == "IAP_SUCCESS");
        bool economyDataParameters = (eventStr == "HC_SOURCE" ||
                                    eventStr == "HC_SINK" ||
                                    eventStr == "SC_SOURCE" ||
                                    eventStr == "SC_SINK" ||
                                    eventStr == "RP_SOURCE" ||
                                    eventStr == "RP_SINK" ||
                                    eventStr == "ITEM_SOURCE" ||
                                    eventStr == "ITEM_SINK" ||
                                    eventStr == "VP_SOURCE" ||
                                    eventStr == "SM_SOURCE" ||
                                    eventStr == "SM_SINK" ||
                                    eventStr == "RECRUIT_SOURCE" ||
                                    eventStr == "RECRUIT_SINK");
        bool adDataParameters = eventStr == "AD_DISPLAY" ||
                                eventStr == "AD_CLICKED" ||
                                eventStr == "AD_CONVERSION";
        bool progressionDataParameters = eventStr == "TUTORIAL_STEP_COMPLETED" ||
                                         eventStr == "TUTORIAL_COMPLETED" ||
                                         eventStr == "LEVEL_UP" ||
										 eventStr == "MISSION_STARTED" ||
                                         eventStr == "MISSION_FAILED" ||
                                         eventStr == "MISSION_COMPLETED" ||
                                         eventStr == "TUTORIAL_STARTED";
        bool pushDataParameters = eventStr == "PUSH_DISPLAY" ||
                                  eventStr == "PUSH_TOKEN";

        // The group passes run after the standard keys. The push pass runs last, which matters for
        // the campaign_id key it shares with the ad group.
        BufferStandartDataParameters( GetAnalyticsLevel() );

        BufferCustomUpgradesParameters(customUpgradesParameters);
        BufferMysteryBoxDataParameters(mysteryBoxDataParameters);
        
        BufferIAPDataParameters(iapDataParameters);
        BufferEconomyDataParameters(economyDataParameters);
        BufferAdDataParameters(adDataParameters);
        BufferProgressionDataParameters(progressionDataParameters);
        BufferPushDataParameters(pushDataParameters);
        // Compaction runs last so that empty strings written by the group passes, such as an unset
        // transaction id, are not sent.
        CompactBuffer();
    }

    /// <summary>
    /// Rebuilds the buffer for the given event string and returns a copy typed for object-valued
    /// APIs; returns null when Main is missing.
    /// </summary>
    public static Dictionary<string, object> GetBufferForString(string str)
    {
        if (!Main.Exists)
            return null;

        SetupBuffer(str);
        return ConvertDictionary(_buffer);
    }

    /// <summary>
    /// Copies the entries into a new dictionary, so later changes to _buffer do not alter the
    /// returned one.
    /// </summary>
    private static Dictionary<string, object> ConvertDictionary(Dictionary<string, string> sourceDictionary)
    {
        var result = new Dictionary<string, object>();
        foreach (var kp in sourceDictionary)
            result.Add(kp.Key, kp.Value);

        return result;
    }

    /// <summary>
    /// Logger methods implementation
    /// </summary>
    public static void LogAppStart(bool isJailbroken)
    {
        // App and session events carry only the standard keys plus any persistent ones.
        Log("APP_START", "APP", "APP_START", string.Empty, 0, 0);
    }

    public static void LogSessionStart()
    {
        Log("SESSION_START", "APP", "SESSION_START", string.Empty, 0, 0);
    }

    public static void LogSessionStop()
    {
        Log("SESSION_STOP", "APP", "SESSION_STOP", string.Empty, 0, 0);
    }

    /// <summary>
    /// Clears the IAP fields left by any earlier purchase flow and keeps only the origin. The event
    /// name is the type name of the first active home screen under the UI root, or "Unknown" when
    /// none is active.
    /// </summary>
    public static void LogAddCurrencyClicked(string iapOrigin)
    {
        _iapTransactionId = string.Empty;
        _iapOrigin = iapOrigin;
        _iapFailCode = string.Empty;
        _iapPack = string.Empty;
        _iapType = string.Empty;

        string eventName = "Unknown";

        if (Main.Exists)
        {
            List<BaseHomeScreen> homeScreens = Util.FindChildrenWithComponent<BaseHomeScreen>(Main.Instance.Nui.gameObject);
            foreach (BaseHomeScreen homeScreen in homeScreens)
            {
                if (homeScreen.gameObject.activeSelf)
                {
                    eventName = homeScreen.GetType().Name;
                    break;
                }
            }
        }

        Log(Kontagenize(eventName), "IAP", "IAP_ADD_CURRENCY_CLICKED", string.Empty, 0, 0);
    }

    /// <summary>
    /// The origin is left as LogAddCurrencyClicked set it, so it carries into the purchase, cancel,
    /// fail and success events that follow.
    /// </summary>
    public static void LogIAPPurchaseClicked(string productId, int price, string iapPack, string iapType)
    {
        _iapTransactionId = string.Empty;
        _iapFailCode = string.Empty;
        _iapPack = iapPack;
        _iapType = iapType;

        Log(KontagenizeIAP(productId), "IAP", "IAP_PURCHASE_CLICKED", string.Empty, 0, price);
    }

    public static void LogIAPCancelClicked(string productId, int price, string iapPack, string iapType)
    {
        _iapTransactionId = string.Empty;
        _iapFailCode = string.Empty;
        _iapPack = iapPack;
        _iapType = iapType;

        Log(KontagenizeIAP(productId), "IAP", "IAP_CANCEL_CLICKED", string.Empty, 0, price);
    }

    public static void LogIAPPurchaseFailed(string productId, int price, string iapFailCode, string iapPack, string iapType)
    {
        _iapTransactionId = string.Empty;
        _iapFailCode = iapFailCode;
        _iapPack = iapPack;
        _iapType = iapType;

        Log(KontagenizeIAP(productId), "IAP", "IAP_FAIL", string.Empty, 0, price);
    }

    /// <summary>
    /// Log runs first so that _buffer is freshly built for IAP_SUCCESS before
    /// LogZenmetorAnalyticsIAP copies it.
    /// </summary>
    public static void LogIAPPurchaseSucceed(string productId, int price, string iapTransactionId, string iapPack, string iapType)
    {
        _iapTransactionId = iapTransactionId;
        _iapFailCode = string.Empty;
        _iapPack = iapPack;
        _iapType = iapType;

        

        string productKontagenized = KontagenizeIAP(productId);
        Log(productKontagenized, "IAP", "IAP_SUCCESS", string.Empty, 0, price, true);
        LogZenmetorAnalyticsIAP(productKontagenized, price);
    }

    /// <summary>
    /// Payers when at least one IAP has been recorded, NonPayers otherwise, and Unknown without
    /// Main or player data.
    /// </summary>
    public static PaymentGroup paymentGroup
    {
        get
        {
            if (Main.Exists && Main.Instance.PlayerInfo != null)
                return Main.Instance.PlayerInfo.statistics.globalStatistics.iapsPurchased > 0 ? PaymentGroup.Payers : PaymentGroup.NonPayers;
            return PaymentGroup.Unknown;
        }
    }

    /// <summary>
    /// Stores the breakthrough outcome ("1" or "0") and the node id for the next economy event.
    /// That event sends them as no and nn and then clears them, so this must be called before it.
    /// </summary>
    public static void LogBreakthroughNodeOutcome(string nodeId, bool outcome)
    {
        _ecoNodeOutcome = outcome == false ? "0" : "1";
        _ecoNodeCounter = nodeId;
    }

    /// <summary>
    /// The receipt and spend methods share a pattern: reset all economy fields, fill the ones that
    /// apply, send the event, then clear the breakthrough pair. Source events are named by the
    /// sanitized sourceType_sourceName; "Game" and "daily reward" give "Game_daily_reward".
    /// </summary>
    public static void LogHCReceived(int amount, string sourceType, string sourceName)
    {
        _ecoSourceName = sourceName;
        _ecoSourceType = sourceType.ToString();
        _ecoItemName = string.Empty;
        _ecoItemCategory = string.Empty;
        _ecoCurrency = "hard";
        _ecoAmount = amount.ToString();
        _ecoDiscount = string.Empty;
        _itemPartsCount = 0;
        _itemGunCount = 0;
        Log(Kontagenize(sourceType + "_" + sourceName), "ECO", "HC_SOURCE", string.Empty, 0, amount,true);

        _ecoNodeOutcome = string.Empty;
        _ecoNodeCounter = string.Empty;
    }

    /// <summary>
    /// Spend events send no name and put the sanitized payment group, such as "Payers", in st3.
    /// </summary>
    public static void LogHCSpent(int amount, string itemName, string itemCategory)
    {
        _ecoSourceName = string.Empty;
        _ecoSourceType = string.Empty;
        _ecoItemName = itemName;
        _ecoItemCategory = itemCategory;
        _ecoCurrency = "hard";
        _ecoAmount = amount.ToString();
        _ecoDiscount = string.Empty;
        _itemPartsCount = 0;
        _itemGunCount = 0;
        Log(string.Empty, "ECO", "HC_SINK", Kontagenize(paymentGroup.ToString()), 0, amount,true);

        _ecoNodeOutcome = string.Empty;
        _ecoNodeCounter = string.Empty;
    }

    public static void LogSCReceived(int amount, string sourceType, string sourceName)
    {
        _ecoSourceName = sourceName;
        _ecoSourceType = sourceType.ToString();
        _ecoItemName = string.Empty;
        _ecoItemCategory = string.Empty;
        _ecoCurrency = "soft";
        _ecoAmount = amount.ToString();
        _ecoDiscount = string.Empty;
        _itemPartsCount = 0;
        _itemGunCount = 0;
        Log(Kontagenize(sourceType + "_" + sourceName), "ECO", "SC_SOURCE", "SC_SOURCE", 0, amount,true);

        _ecoNodeOutcome = string.Empty;
        _ecoNodeCounter = string.Empty;
    }

    public static void LogSCSpent(int amount, string itemName, string itemCategory)
    {
        _ecoSourceName = string.Empty;
        _ecoSourceType = string.Empty;
        _ecoItemName = itemName;
        _ecoItemCategory = itemCategory;
        _ecoCurrency = "soft";
        _ecoAmount = amount.ToString();
        _ecoDiscount = string.Empty;
        _itemPartsCount = 0;
        _itemGunCount = 0;
        Log(string.Empty, "ECO", "SC_SINK", Kontagenize(paymentGroup.ToString()), 0, amount,true);

        _ecoNodeOutcome = string.Empty;
        _ecoNodeCounter = string.Empty;
    }

    public static void LogRPReceived(int amount, string sourceType, string sourceName)
    {
        _ecoSourceName = sourceName;
        _ecoSourceType = sourceType.ToString();
        _ecoItemName = string.Empty;
        _ecoItemCategory = string.Empty;
        _ecoCurrency = "rp";
        _ecoAmount = amount.ToString();
        _ecoDiscount = string.Empty;
        _itemPartsCount = 0;
        _itemGunCount = 0;
        Log(Kontagenize(sourceType + "_" + sourceName), "ECO", "RP_SOURCE", string.Empty, 0, amount, true);

        _ecoNodeOutcome = string.Empty;
        _ecoNodeCounter = string.Empty;
    }


    /// <summary>
    /// Uses the string-valued Log so the double amount is sent as text.
    /// </summary>
    public static void LogVPReceived(double amount, string sourceType, string sourceName)
    {
        _ecoSourceName = sourceName;
        _ecoSourceType = sourceType.ToString();
        _ecoItemName = string.Empty;
        _ecoItemCategory = string.Empty;
        _ecoCurrency = "vp";
        _ecoAmount = amount.ToString();
        _ecoDiscount = string.Empty;
        _itemPartsCount = 0;
        _itemGunCount = 0;
        Log(Kontagenize(sourceType + "_" + sourceName), "ECO", "VP_SOURCE", string.Empty, 0, amount.ToString());

        _ecoNodeOutcome = string.Empty;
        _ecoNodeCounter = string.Empty;
    }

    public static void LogRPSpent(int amount, string itemName, string itemCategory)
    {
        _ecoSourceName = string.Empty;
        _ecoSourceType = string.Empty;
        _ecoItemName = itemName;
        _ecoItemCategory = itemCategory;
        _ecoCurrency = "rp";
        _ecoAmount = amount.ToString();
        _ecoDiscount = string.Empty;
        _itemPartsCount = 0;
        _itemGunCount = 0;
        Log(string.Empty, "ECO", "RP_SINK", Kontagenize(paymentGroup.ToString()), 0, amount, true);

        _ecoNodeOutcome = string.Empty;
        _ecoNodeCounter = string.Empty;
    }

    /// <summary>
    /// Item rewards send a value of 1 and carry the gun and parts counts as wpgc and wprc.
    /// </summary>
    public static void LogRewardReceived(string itemName, string itemCategory, string sourceType, string sourceName, int itempartsCount, int itemGunsCount)
    {
        _ecoSourceName = sourceName;
        _ecoSourceType = sourceType.ToString();
        _ecoItemName = itemName;
        _ecoItemCategory = itemCategory;
        _ecoCurrency = string.Empty;
        _ecoAmount = string.Empty;
        _ecoDiscount = string.Empty;
        _itemPartsCount = itempartsCount;
        _itemGunCount = itemGunsCount;
        Log(string.Empty, "ECO", "ITEM_SOURCE", string.Empty, 0, 1);

        _ecoNodeOutcome = string.Empty;
        _ecoNodeCounter = string.Empty;
    }

    public static void LogItemUsed(string itemName, string itemCategory, string sourceType, string sourceName)
    {
        _ecoSourceName = sourceName;
        _ecoSourceType = sourceType.ToString();
        _ecoItemName = itemName;
        _ecoItemCategory = itemCategory;
        _ecoCurrency = string.Empty;
        _ecoAmount = string.Empty;
        _ecoDiscount = string.Empty;
        _itemPartsCount = 0;
        _itemGunCount = 0;
        Log(string.Empty, "ECO", "ITEM_SINK", string.Empty, 0, 1);

        _ecoNodeOutcome = string.Empty;
        _ecoNodeCounter = string.Empty;
    }

    public static void LogScrapMetalReceived(string itemName, string itemCategory, string sourceType, string sourceName, int amount)
    {
        _ecoSourceName = sourceName;
        _ecoSourceType = sourceType.ToString();
        _ecoItemName = itemName;
        _ecoItemCategory = itemCategory;
        _ecoCurrency = string.Empty;
        _ecoAmount = amount.ToString();
        _ecoDiscount = string.Empty;
        _itemPartsCount = 0;
        _itemGunCount = 0;
        Log(Kontagenize(sourceType + "_" + sourceName), "ECO", "SM_SOURCE", string.Empty, 0, amount);

        _ecoNodeOutcome = string.Empty;
        _ecoNodeCounter = string.Empty;
    }

    public static void LogScrapMetalUsed(string itemName, string itemCategory, string sourceType, string sourceName, int amount)
    {
        _ecoSourceName = sourceName;
        _ecoSourceType = sourceType.ToString();
        _ecoItemName = itemName;
        _ecoItemCategory = itemCategory;
        _ecoCurrency = string.Empty;
        _ecoAmount = amount.ToString();
        _ecoDiscount = string.Empty;
        _itemPartsCount = 0;
        _itemGunCount = 0;
        Log(Kontagenize(sourceType + "_" + sourceName), "ECO", "SM_SINK", string.Empty, 0, amount);

        _ecoNodeOutcome = string.Empty;
        _ecoNodeCounter = string.Empty;
    }

    public static void LogRecruitReceived(string itemName, string itemCategory, string sourceType, string sourceName, int amount)
    {
        _ecoSourceName = sourceName;
        _ecoSourceType = sourceType.ToString();
        _ecoItemName = itemName;
        _ecoItemCategory = itemCategory;
        _ecoCurrency = string.Empty;
        _ecoAmount = amount.ToString();
        _ecoDiscount = string.Empty;
        _itemPartsCount = 0;
        _itemGunCount = 0;
        Log(Kontagenize(sourceType + "_" + sourceName), "ECO", "RECRUIT_SOURCE", string.Empty, 0, amount);

        _ecoNodeOutcome = string.Empty;
        _ecoNodeCounter = string.Empty;
    }

    public static void LogRecruitUsed(string itemName, string itemCategory, string sourceType, string sourceName, int amount)
    {
        _ecoSourceName = sourceName;
        _ecoSourceType = sourceType.ToString();
        _ecoItemName = itemName;
        _ecoItemCategory = itemCategory;
        _ecoCurrency = string.Empty;
        _ecoAmount = amount.ToString();
        _ecoDiscount = string.Empty;
        _itemPartsCount = 0;
        _itemGunCount = 0;
        Log(Kontagenize(sourceType + "_" + sourceName), "ECO", "RECRUIT_SINK", string.Empty, 0, amount);

        _ecoNodeOutcome = string.Empty;
        _ecoNodeCounter = string.Empty;
    }

    /// <summary>
    /// SPECIAL_OFFER matches no group, so SetupBuffer removes the economy keys for this event. The
    /// discount reaches the event as its value, and st3 distinguishes a purchase from a
    /// cancellation.
    /// </summary>
    public static void LogSpecialOffer(int discount, string itemName, string itemCategory, bool itemPurchased)
    {
        _ecoSourceName = string.Empty;
        _ecoSourceType = string.Empty;
        _ecoItemName = itemCategory;
        _ecoItemCategory = itemName;
        _ecoCurrency = string.Empty;
        _ecoAmount = string.Empty;
        _ecoDiscount = discount.ToString();

        Log(Kontagenize(itemCategory + "_" + itemName), "ECO", "SPECIAL_OFFER", (itemPurchased ? "ITEM_PURCHASED" : "OFFER_CANCELLED"), 0, discount);
    }

    /// <summary>
    /// Stores the box fields and logs MBOX_CONTENT, which writes both the box keys and the custom
    /// upgrade keys.
    /// </summary>
    public static void LogMysteryBoxContent(string itemName, string itemType, string itemContent)
    {
        _mysteryBoxName = itemName;
        _mysteryBoxType = itemType;
        _mysteryBoxContent = itemContent;

        Log(Kontagenize(itemName), "CUSTOM", "MBOX_CONTENT", string.Empty, 0, 0);
    }

    public static string dailyMissionId
    {
        get
        { return _dailyMissionId; }
    }

    /// <summary>
    /// For daily missions, builds the id from the tier and the next slot; tier 2 with 3 daily
    /// missions done gives "daily-2-4". The id stays until the next daily mission starts.
    /// </summary>
    public static void LogMissionStarted(MissionData mission)
    {
        if (mission != null && mission.IsDaily() && Main.Exists)
        {
            int done;
            int all;
            Main.Instance.PlayerInfo.missions.ProgressOf("daily", mission.tier, out done, out all);

            _dailyMissionId = "daily-" + mission.tier + "-" + (done + 1);
        }
        
        LogGAMissionEvent(true);
    }

    /// <summary>
    /// The arguments are not read; the outcome comes from the current mission's exit reason in
    /// LogGAMissionEvent.
    /// </summary>
    public static void LogMissionExit(MissionData mission, Mission1.ExitReason reason)
    {
        LogGAMissionEvent(false);
    }

    /// <summary>
    /// LEVEL_UP is one of the two event strings whose level argument Log keeps.
    /// </summary>
    public static void LogPlayerLevelUp(int level)
    {
        Log("LEVEL_UP", "PROG", "LEVEL_UP", "PLAYER", level, 0);
    }

    public static void LogPostMessageToWall()
    {
        Log("WALL_MESSAGE", "SOCIAL", "WALL_MESSAGE", string.Empty, 0, 0);
    }

    public static void LogAdDisplay(string adPartner, string adType, string adCampaignId)
    {
        _adType = adType;
        _adCampaignId = adCampaignId;
        _adConversionAward = string.Empty;

        Log(adPartner, "AD", "AD_DISPLAY", string.Empty, 0, 0);
    }

    public static void LogAdClicked(string adPartner, string adType, string adCampaignId)
    {
        _adType = adType;
        _adCampaignId = adCampaignId;
        _adConversionAward = string.Empty;

        Log(adPartner, "AD", "AD_CLICKED", string.Empty, 0, 0);
    }

    public static void LogAdConversion(string adPartner, string adConversionAward)
    {
        _adType = adPartner;
        _adCampaignId = string.Empty;
        _adConversionAward = adConversionAward;

        Log(adPartner, "AD", "AD_CONVERSION", string.Empty, 0, 0);
    }

    /// <summary>
    /// Stores a compact step id before logging. Steps up to PacksPopUpTutorialStart keep their enum
    /// number; later steps become 100 plus their offset, so the first step after that start is 100.
    /// The same id is the event level, which Log keeps for this event string.
    /// </summary>
    public static void LogTutorialStepCompleted(Tutorial.Step tutorialStep)
    {
        if (!Main.Exists)
            return;

        int step = (int)tutorialStep;
        if (tutorialStep > Tutorial.Step.PacksPopUpTutorialStart)
        {
            step = 100;
            int start = (int)tutorialStep - ((int)Tutorial.Step.PacksPopUpTutorialStart + 1);
            step += start;
        }
        Main.Instance.PlayerInfo.statistics.globalStatistics.lastTutorialStepId = step;

        // Example: step 7 with enum name S gives "007_S" before sanitizing.
        string text = Kontagenize(step.ToString("D3") + "_" + tutorialStep.ToString());
        Log(text, "PROG", "TUTORIAL_STEP_COMPLETED", string.Empty, step, 0, true);
        var dict = GetBufferForString("TUTORIAL_STEP_COMPLETED");

        // Finishing PacksPopUpTutorialEnd also sends TUTORIAL_COMPLETED and the tutorial_complete
        // event through Adjust.
        if (tutorialStep == Tutorial.Step.PacksPopUpTutorialEnd)
        {
            Log("TUTORIAL_COMPLETED", "PROG", "TUTORIAL_COMPLETED", string.Empty, 0, 0);
            Adjust.LogEvent("tutorial_complete");
        }
    }

    /// <summary>
    /// The DLC events share st2 "DLC" and are told apart by st3.
    /// </summary>
    public static void LogDLCStarted(string packName)
    {
        Log(packName, "APP", "DLC", "DLC_STARTED", 0, 0);
    }

    public static void LogDLCFailed(string packName)
    {
        Log(packName, "APP", "DLC", "DLC_FAILED", 0, 0);
    }

    public static void LogDLCCompleted(string packName)
    {
        Log(packName, "APP", "DLC", "DLC_COMPLETE", 0, 0);
    }

    public static void LogPushDisplay(string campaignId, string text)
    {
        _pushCampaignId = campaignId;
        _pushText = text;

        Log("PUSH_DISPLAY", "PUSH", "PUSH_DISPLAY", string.Empty, 0, 0);
    }

    public static void LogPushToken(string device)
    {
        _deviceTokenId = device;

        Log("PUSH_TOKEN", "PUSH", "PUSH_TOKEN", string.Empty, 0, 0);
    }

    /// <summary>
    /// Passes the price to LogInAppPurchaseInCents together with the last mission's id, type and
    /// tier (empty without a mission), the current hard and soft currency, the game time truncated
    /// to int, and a copy of the current buffer.
    /// </summary>
    private static void LogZenmetorAnalyticsIAP(string productId, int price)
    {
        string mid = string.Empty;
        string type = string.Empty;
        string tier = string.Empty;
         var lastMission = GetLastMission();
         if (lastMission != null)
         {
             tier = lastMission.tier.ToString();
             mid = GetMID(lastMission);
             type = lastMission.missionClass;
         }

         int timing = (int)TimeControl.gameTime;

        int curHC = 0;
        int curSC = 0;
        if (Main.Instance != null
            && Main.Instance.PlayerInfo != null
            && Main.Instance.PlayerInfo.stats != null)
        {
            curSC = Main.Instance.PlayerInfo.stats.softCurrency;
            curHC = Main.Instance.PlayerInfo.stats.hardCurrency;
        }

        Dictionary<string, object> dict = ConvertDictionary(_buffer);
        Kontagent.LogInAppPurchaseInCents(price,
            productId,
            mid,
            type,
            tier,
            new int?(curHC),
            new int?(curSC),
            new int?(timing),
            dict);
    }

    /// <summary>
    /// Maps the mission phase to a Kontagent call. Exit reasons whose name contains "Failure"
    /// become MISSION_FAILED with the reason text, and Success becomes MISSION_COMPLETED. Any other
    /// exit reason keeps MISSION_STARTED and goes out through LogMissionStarted.
    /// </summary>
    private static void LogGAMissionEvent(bool isStarted)
    {
        string resons = string.Empty;

        MissionResolution missionResolution = MissionResolution.MISSION_STARTED;
        if (isStarted == false)
        {
            string exitReasonString = Singleton<MissionManager>.Instance.CurrentMission.CurrentExitReason.ToString();
            if (exitReasonString.Contains("Failure") 
                || Singleton<MissionManager>.Instance.CurrentMission.CurrentExitReason == Mission1.ExitReason.Success)
            {
                if (exitReasonString.Contains("Failure"))
                {
                    missionResolution = MissionResolution.MISSION_FAILED;
                    resons = exitReasonString;
                }
                else
                {
                    missionResolution = MissionResolution.MISSION_COMPLETED;
                    resons = exitReasonString;
                }
            }
        }



        int hcc = Main.Instance.PlayerInfo.stats.hardCurrency;
        int scb = Main.Instance.PlayerInfo.stats.softCurrency;
        // SetupBuffer is not called here, so the copy holds whatever the last logged event left in
        // the buffer.
        Dictionary<string, object> dict = ConvertDictionary( _buffer );
        
        MissionData lastMission = GetLastMission();

        string mid = string.Empty;
        string type = string.Empty;
        string tier = string.Empty;

        if (lastMission != null)
        {
            tier = lastMission.tier.ToString();
            mid = GetMID(lastMission);
            type = lastMission.missionClass;
            // Invasion missions are reported with the type "Resistance".
            if (lastMission.GetMissionClass() == MissionData.MissionClass.Invasion)
            {
                type = "Resistance";
            }
        }

        if (missionResolution == MissionResolution.MISSION_STARTED)
        {
            Kontagent.LogMissionStarted(mid, type, tier, (int?)hcc, (int?)scb, (int?)TimeControl.gameTime, dict);
        }
        else if (missionResolution == MissionResolution.MISSION_COMPLETED)
        {
            Kontagent.LogMissionCompleted(mid, type, tier, (int?)hcc, (int?)scb, (int?)TimeControl.gameTime, dict);
        }
        else
        {
            Kontagent.LogMissionFailed(resons, mid, type, tier, (int?)hcc, (int?)scb, (int?)TimeControl.gameTime, dict);
        }
    }
    
	/// <summary>
	/// Writes the test group straight into the buffer. No group array lists it, so it persists
	/// across events unless it is empty. test_name is empty and is dropped at the next compaction.
	/// </summary>
	public static void LogAbTesting(string AbGroup)
    {
        _buffer[ "test_group" ] = AbGroup;
        _buffer[ "test_name" ] = String.Empty;
    }

    /// <summary>
    /// TS events pass a level, but Log replaces it with the analytics level because only
    /// TUTORIAL_STEP_COMPLETED and LEVEL_UP keep their own.
    /// </summary>
    public static void LogTieredSpenderLevelup(int level)
    {
        Log(string.Empty, "PROG", "TS", "LEVEL_UP", level, 0);
    }

    public static void LogTieredSpenderSessionStart()
    {
        Log(string.Empty, "PROG", "TS", "INFO", 0, 0);
    }
}
