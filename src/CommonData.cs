/*
 * Holds the game's global settings and turns config files into keyed data objects. CommonData is
 * filled by XmlSerializer from attributes of the root element, and Data then sets its two
 * NonSerialized fields from the loaded values. ConfigsToData.Load runs a bracketed text file
 * through Parse into rows of strings. It reads an id-option row and a header row, builds one
 * object per remaining row by setting public fields through reflection, files each object under a
 * computed key and calls Process on every entry once all rows are in. The LoadFromXml overloads
 * wrap XmlSerializer for whole-file XML configs, with optional attribute overrides.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;



/// <summary>
/// a whole bunch separate data classs defined here with attached XML attibutes
/// </summary>
#region DATA

#region Common

public class CommonData
{
    /// <summary>
    /// Turned on by Data.ChackForEnergyRequirement as soon as any loaded mission has energy above
    /// zero. A freshly deserialized CommonData starts with it false, so the check runs again after
    /// each Common.xml load.
    /// </summary>
    [NonSerialized]
    public bool enabledEnergy;
    /// <summary>
    /// Filled by Data.OnCommonXmlLoaded from instantUpgradeTimers, split on commas and then on a
    /// colon. For example "60:5,300:10" becomes the entries 60→5 and 300→10, with the left side
    /// read as a long and the right side as an int.
    /// </summary>
    [NonSerialized]
    public XmlDictionary<long, int> instantUpgradeTimersValues = new XmlDictionary<long, int>();


    /// <summary>
    /// Each property below carries XmlAttribute, so XmlSerializer reads it from an attribute of the
    /// root element rather than from a child element. An attribute that is absent leaves the
    /// property at its type's default, such as 0, false or null.
    /// </summary>
    [System.Xml.Serialization.XmlAttribute]
    public int maxDiffID { get; set; }

    [System.Xml.Serialization.XmlAttribute]
    public float maxEnergy { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float maxPossibleEnergy { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float maxFuryEnergy { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float maxChasisHealth { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float energyIncreasePerMin { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float furyEnergyIncreasePerMin { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float chasisHealthIncreasePerMin { get; set; }


	[System.Xml.Serialization.XmlAttribute]
    public int startHard { get; set; }
	[System.Xml.Serialization.XmlAttribute]
    public int startSoft { get; set; }
	[System.Xml.Serialization.XmlAttribute]
    public int startRp { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public int startHp { get; set; }
	[System.Xml.Serialization.XmlAttribute]
    public int maxWeaponsEquipped { get; set; }
	[System.Xml.Serialization.XmlAttribute]
    public string startShortRangeWeapon { get; set; }
	[System.Xml.Serialization.XmlAttribute]
    public string startMediumRangeWeapon { get; set; }
	[System.Xml.Serialization.XmlAttribute]
    public string startLongRangeWeapon { get; set; }
     /// <summary>
     /// Comma-separated weapon ids, read by GetUnlockedWeaponsOnStart.
     /// </summary>
     [System.Xml.Serialization.XmlAttribute]
    public string unlockTheseWeapons { get; set; }

	[System.Xml.Serialization.XmlAttribute]
    public float minReloadTimeForPlayer { get; set; }
	[System.Xml.Serialization.XmlAttribute]
    public float maxReloadTimeForPlayer { get; set; }
	[System.Xml.Serialization.XmlAttribute]
    public float rangeEnforcementShortMin { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float rangeEnforcementShortMax { get; set; }
	[System.Xml.Serialization.XmlAttribute]
    public float rangeEnforcementMidMin { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float rangeEnforcementMidMax { get; set; }
	[System.Xml.Serialization.XmlAttribute]
    public float rangeEnforcementLong { get; set; }
	[System.Xml.Serialization.XmlAttribute]
    public float lowOnAmmoPercentage { get; set; }
	[System.Xml.Serialization.XmlAttribute]
    public float weaponSwitchHUDAnimDuration { get; set; }
	[System.Xml.Serialization.XmlAttribute]
    public float sniperBaseZoomSensitivity { get; set; }
	[System.Xml.Serialization.XmlAttribute]
    public float sniperMaxZoomSensitivity { get; set; }
	[System.Xml.Serialization.XmlAttribute]
    public float playerFidgetIntervalMin { get; set; }
	[System.Xml.Serialization.XmlAttribute]
    public float playerFidgetIntervalMax { get; set; }
	[System.Xml.Serialization.XmlAttribute]
    public float empDamagePercentForEnemiesOutsideRadius { get; set; }

    [System.Xml.Serialization.XmlAttribute]
    public string startCostume { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public int startMedkits { get; set; }
	[System.Xml.Serialization.XmlAttribute]
    public int startRockets { get; set; }
	[System.Xml.Serialization.XmlAttribute]
    public int startEMPs { get; set; }
	[System.Xml.Serialization.XmlAttribute]
    public int startGrenades { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public int starsToBlackSuit { get; set; }

    [System.Xml.Serialization.XmlAttribute]
    public int tutorialSCReward { get; set; }


    [System.Xml.Serialization.XmlAttribute]
    public int energyRefillHard { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public int furyRefillHard { get; set; }


    [System.Xml.Serialization.XmlAttribute]
    public int countBannerMissions { get; set; }


    [System.Xml.Serialization.XmlAttribute]
    public bool enabledWeaponRotation{ get; set; }


	[System.Xml.Serialization.XmlAttribute]
    public float crossHairSize { get; set; }
	[System.Xml.Serialization.XmlAttribute]
    public float crossHairRecoilDistance { get; set; }
	[System.Xml.Serialization.XmlAttribute]
    public float crossHairSettleTime { get; set; }


	[System.Xml.Serialization.XmlAttribute]
    public float grenadeBeaconAnimationSpeed { get; set; }


    [System.Xml.Serialization.XmlAttribute]
    public int installedVIPEventDurationInDays { get; set; }


	[System.Xml.Serialization.XmlAttribute]
    public int videoRewardMultiplier { get; set; }
	/// <summary>
	/// XmlSerializer parses DateTime attributes in the XML Schema dateTime form. Together with the
	/// finish date, this bounds the window checked by GetCurrentVideoRewardMultiplier.
	/// </summary>
	[System.Xml.Serialization.XmlAttribute]
    public DateTime videoRewardMultiplierStartDateUtc { get; set; }
	[System.Xml.Serialization.XmlAttribute]
    public DateTime videoRewardMultiplierFinishDateUtc { get; set; }

    /// <summary>
    /// Kept as read. Data.OnCommonXmlLoaded parses it into instantUpgradeTimersValues, so a pair
    /// that is not numeric makes that load throw from Convert.
    /// </summary>
    [System.Xml.Serialization.XmlAttribute]
    public string instantUpgradeTimers { get; set; }

    [System.Xml.Serialization.XmlAttribute]
    public string defaultPvEWeapon { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public string defaultVipWeapon { get; set; }

    [System.Xml.Serialization.XmlAttribute]
    public string secondaryDamageMultipliers { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float secondaryOuterRadiusMultiplier { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float secondaryDamagePercentForBossInInnerRadius { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float secondaryDamagePercentForBossInOuterRadius { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float secondaryDamagePercentForNormalInOuterRadius { get; set; }

    [System.Xml.Serialization.XmlAttribute]
    public int newBadgeShowTimer { get; set; }

    [System.Xml.Serialization.XmlAttribute]
    public string defaultMysteryBoxId { get; set; }

    [System.Xml.Serialization.XmlAttribute]
    public float minigunBarrelRotationSpeed { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float minigunBarrelRotationAcceleration { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float minigunBarrelRotationDeacceleration { get; set; }

    [System.Xml.Serialization.XmlAttribute]
    public float mArnoldBaseDistanceAim { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float mArnoldFOVAim { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float mArnoldFOVRun { get; set; }   
    [System.Xml.Serialization.XmlAttribute]
    public float mArnoldBaseDistanceSniper { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float mArnoldBaseDistanceFirstPerson { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float mArnoldMiniGunShootingSensitivityOverride { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float mArnoldRPGShootingSensitivityOverride { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float mArnoldRPGPitchHeightModifier { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float mArnoldMinigunPitchHeightModifier { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float mArnoldShotgunPitchHeightModifier { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float mArnoldRPGBaseHeight { get; set; }

    [System.Xml.Serialization.XmlAttribute]
    public float mArnoldMeleeRightAdjustment { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float mArnoldMeleeUpAdjustment { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float mArnoldMeleeForwardAdjustment { get; set; }

    [System.Xml.Serialization.XmlAttribute]
    public float mArnoldT800MeleeUpAdjustment { get; set; }

    /// <summary>
    /// Read through ArnoldTrailWeapons, which converts this text on every access.
    /// </summary>
    [System.Xml.Serialization.XmlAttribute]
    public string mArnoldTrailWeapons { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public string mArnoldTrailHelmet { get; set; }

    [System.Xml.Serialization.XmlAttribute]
    public float mArnoldDistanceRun { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float mArnoldHeightRun { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float mArnoldPitchDistanceCoeffiecientRun { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float mArnoldPithcHeightCoeffiecientRun { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float mArnoldAmplitudeRun { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float mArnoldFrequencyRun { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float mArnoldRollAmplitudeRun { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float mArnoldRollFrequencyRun { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float mArnoldRightOffsetRun { get; set; }

    [System.Xml.Serialization.XmlAttribute]
    public string defaultDailyBonusMysteryBoxId { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public int defaultDailyBonusMysteryBoxSpins { get; set; }

    [System.Xml.Serialization.XmlAttribute]
    public string defaultPlayerHelmet { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public string defaultArnoldHelmet { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public string defaultT800Helmet { get; set; }

    [System.Xml.Serialization.XmlAttribute]
    public float arnoldVOIntervalInSec { get; set; }

    /// <summary>
    /// These base-defense timings stay as raw strings; nothing in this class parses them.
    /// </summary>
    [System.Xml.Serialization.XmlAttribute]
    public string basedefenseInitialWaitTime { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public string basedefensePrepTime { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public string basedefenseActiveTime { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public string basedefensePenalizeTime { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public int basedefensePenalizeProbability { get; set; }


    [System.Xml.Serialization.XmlAttribute]
    public float perkPlayerHealthMax { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float perkSquadmateHealthMax { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float perkCoverPointHealthMax { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float perkTurretHealthMax { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float perkDamageMaxPercentage { get; set; }

    [System.Xml.Serialization.XmlAttribute]
    public float perkSquadMateCountMax { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float perkTurretCountMax { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float perk3CVaultMax { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float perk3CVaultRefillMax { get; set; }

    [System.Xml.Serialization.XmlAttribute]
    public float playerReloadDelayTimer { get; set; }

    [System.Xml.Serialization.XmlAttribute]
    public float meleeBotKillExitDelay { get; set; }
    [System.Xml.Serialization.XmlAttribute]
    public float meleeSpiderBotKillExitDelay { get; set; }

    [System.Xml.Serialization.XmlAttribute]
    public int bankVaultInitialValue { get; set; }

    [System.Xml.Serialization.XmlAttribute]
    public float turretAngularSpeed { get; set; }

    [System.Xml.Serialization.XmlAttribute]
    public float cameraShakeMinDistanceOnEndoDrop { get; set; }

    [System.Xml.Serialization.XmlAttribute]
    public float muzzleForceForRocket { get; set; }

    [System.Xml.Serialization.XmlAttribute]
    public int minValueHCForArnoldVO { get; set; }


    /// <summary>
    /// Returns videoRewardMultiplier only while a server time is available and that time lies
    /// strictly between the start and finish values; otherwise it returns 1, so no bonus applies
    /// without server time. Example: with start at 10:00 and finish at 12:00, a server time of
    /// 11:00 gives videoRewardMultiplier, while exactly 10:00 or 12:00 gives 1.
    /// </summary>
    public int GetCurrentVideoRewardMultiplier()
    {
        if (Util.IsServerTimeAvailable())
        {
            DateTime now = Util.ReliableUtcNow;
            if (this.videoRewardMultiplierStartDateUtc < now
                && now < this.videoRewardMultiplierFinishDateUtc)
            {
                return this.videoRewardMultiplier;
            }
        }

        return 1;
    }

    /// <summary>
    /// Recomputed from mArnoldTrailWeapons on each read, so an array a caller already holds does
    /// not follow later changes to the text.
    /// </summary>
    public string[] ArnoldTrailWeapons
    {
        get { return Util.HumanListToArray(mArnoldTrailWeapons); }
    }
    /// <summary>
    /// Splits on commas without trimming, so "a, b" yields "a" and " b". It returns null rather
    /// than an empty array when the text is null or empty, so callers must check for null.
    /// </summary>
    public string[] GetUnlockedWeaponsOnStart()
    {
        if (!String.IsNullOrEmpty(unlockTheseWeapons))
            return unlockTheseWeapons.Split(',');
        return null;
    }
}

#endregion

#region Data Load Handlers
/// <summary>
/// converts config rows into instances of data classes stored in a dictionary by id
/// </summary>
public static class ConfigsToData
{
    /// <summary>
    /// The three short overloads default append to false and the built type to T; all of them end
    /// in the five-argument Load.
    /// </summary>
    public static void Load<T>(ref Dictionary<string, T> result,
                               string from,
                               byte[] bytes) where T : BaseData
    {
        Load<T>(ref result, from, bytes, false, typeof(T));
    }

    public static void Load<T>(ref Dictionary<string, T> result,
                               string from,
                               byte[] bytes,
                               bool append) where T : BaseData
    {
        Load<T>(ref result, from, bytes, append, typeof(T));
    }

    public static void Load<T>(ref Dictionary<string, T> result,
                                string from,
                                byte[] bytes,
                                Type inheritedType) where T : BaseData
    {
        Load<T>(ref result, from, bytes, false, inheritedType);
    }

    /// <summary>
    /// Builds objects of inheritedType and stores them in result under computed ids. inheritedType
    /// must derive from T and have a public parameterless constructor for Activator.CreateInstance.
    /// With append false, result is replaced by a new dictionary; with append true, rows are added
    /// to the existing one. When bytes is null, the file Converted/&lt;from&gt;.yaml.txt is read
    /// through Util.LoadConfigFile instead; otherwise from is not used.
    /// </summary>
    public static void Load<T>(ref Dictionary<string, T> result,
                                string from,
                                byte[] bytes,
                                bool append,
                                Type inheritedType) where T : BaseData
    {
        Type typeResult = inheritedType;

        if (!append)
        {
            result = new Dictionary<string, T>();
        }

        string fileName = "Converted/" + from + ".yaml.txt";
        if (bytes == null)
        {
            bytes = Util.LoadConfigFile(fileName);
        }

        // Header row of field names: the header cell at position i names the field for cell i of
        // every data row.
        List<string> firstLine = null;
        
        List<string> fieldIds = new List<string>();

        // Name-to-FieldInfo cache, created at the first data cell. The id builder below looks
        // fields up here, so it can only use fields that appeared as header columns.
        Dictionary<string, FieldInfo> fieldInfos = null;

        List<List<string>> rows = new List<List<string>>(1024);
        Parse(bytes, ref rows);

        // Row 0 carries the id options, row 1 the field names, and every later row becomes one
        // object.
        int rowNumber = -1;
        bool ids_is_auto = false;
        bool ids_in_fields = false;

        foreach (var row in rows)
        {
            ++rowNumber;
            if (rowNumber == 0) // first row holds the id options
            {
                // Only the text before the first '!' in the first cell is used; it is split on
                // commas and trimmed. Example: a cell "id=type+level, drop-zeroes-in-sub-id!x"
                // gives the options "id=type+level" and "drop-zeroes-in-sub-id". Without a '!', no
                // options are set and keys come from the first column.
                if ((row.Count >= 1) && row.First().ToString().Contains("!"))
                {
                    fieldIds = row.First().ToString().Split('!')[0].Split(',').Select(s => s.Trim()).ToList();
                }

                // id=auto takes precedence; an explicit id= field list is used only when id=auto
                // is absent.
                ids_is_auto = fieldIds.Contains("id=auto");
                ids_in_fields = !ids_is_auto && fieldIds.Any(c => c.StartsWith("id=") && c != "id=auto");

            }
            else if (rowNumber == 1) // second row holds the field names
            {
                firstLine = row;
                for (int i = 0; i < firstLine.Count; i++)
                {
                    // Columns whose header starts with '#' are set to null, so their cells are
                    // skipped in every data row.
                    if (firstLine[i].StartsWith("#"))
                        firstLine[i] = null;
                }

                string[] fieldNames = firstLine.GroupBy(h => h).Where(g => g.Count() > 1 && g.Key != null).Select(g => g.Key).ToArray();
            }
            else  // create a new object of the given type and populate its fields
            {
                int index = -1;
                // A new instance is made for each row; fields with no cell in the row keep
                // whatever the constructor set.
                T resultRow = (T)Activator.CreateInstance(typeResult);

                foreach (var value in row)
                {
                    ++index;

                    string fieldName = value;
                    string firstLineValue = firstLine[index];

                    // Cells under a null or empty header are skipped. Cell positions must line up
                    // with header positions.
                    if (string.IsNullOrEmpty(firstLineValue))
                    {
                        continue;
                    }

                    if (fieldInfos == null)
                    {
                        fieldInfos = new Dictionary<string, FieldInfo>();
                    }

                    FieldInfo fieldInfo;
                    if (fieldInfos.ContainsKey(firstLineValue))
                    {
                        fieldInfo = fieldInfos[firstLineValue];
                    }
                    else
                    {
                        // GetField finds public fields only, not properties. An unknown name
                        // caches a null FieldInfo; using it throws inside the try below, so that
                        // column is ignored for every row.
                        var fieldInf = typeResult.GetField(firstLineValue);
                        fieldInfos[firstLineValue] = fieldInf;
                        fieldInfo = fieldInf;

                    }

                    // Any conversion failure is caught and the field keeps its previous value, so
                    // one bad cell does not stop the load. Enums go through Enum.Parse, which is
                    // case-sensitive and fails on an empty cell. TimeSpan cells are parsed only
                    // when non-empty.
                    try
                    {
                        if (fieldInfo.FieldType.IsEnum)
                        {
                            fieldInfo.SetValue(resultRow, Enum.Parse(fieldInfo.FieldType, fieldName));
                        }
                        else if (fieldInfo.FieldType == typeof(TimeSpan))
                        {
                            if (fieldName != string.Empty)
                            {
                                fieldInfo.SetValue(resultRow, TimeSpan.Parse(fieldName));
                            }
                        }
                        else // empty values of value types are skipped
                        {
                            // An empty cell leaves int, float, bool and DateTime fields untouched.
                            // A string field gets the empty string, and for other types a failed
                            // Convert.ChangeType is caught. InvariantCulture makes "1.5" parse as
                            // one and a half whatever the device locale.
                            bool isEmptyCondition = fieldName == string.Empty;
                            bool isDataTypeThatTriggersEmptyCondition =
                                fieldInfo.FieldType == typeof(int) ||
                                fieldInfo.FieldType == typeof(float) ||
                                fieldInfo.FieldType == typeof(bool) ||
                                fieldInfo.FieldType == typeof(DateTime);

                            if (!isEmptyCondition || !isDataTypeThatTriggersEmptyCondition)
                            {
                                fieldInfo.SetValue(resultRow, Convert.ChangeType(fieldName, fieldInfo.FieldType, System.Globalization.CultureInfo.InvariantCulture));
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                string lookupKey = null;
                // Auto ids are the dictionary's count before insertion, so rows get "0", "1", "2"
                // and so on. With append, numbering continues from the entries already present,
                // and an existing entry with that key is replaced.
                if (ids_is_auto)
                {
                    lookupKey = result.Count.ToString();
                }
                else if (ids_in_fields)
                {
                    // The option names fields joined by '+' or '-'. With '+' their values are
                    // concatenated with nothing between; with '-' a '-' is kept between them.
                    // Example: with type "gun" and level 3, "id=type+level" gives "gun3" and
                    // "id=type-level" gives "gun-3". Every named field must be a header column,
                    // because values are read through the fieldInfos cache.
                    string idValues = fieldIds.First(c => c.StartsWith("id=") && c != "id=auto");
                    string separator = idValues.Contains("+") ? "+" : "-";
                    List<string> fieldsInId = Util.Split(Util.Split(idValues, new string[] { "id=" })[1], new string[] { separator } ).ToList();
                    if(fieldIds.Contains("drop-zeroes-in-sub-id"))
                    {
                        // With drop-zeroes-in-sub-id, int or float fields whose value is 0 are
                        // left out of the key, so level 0 in the example above gives just "gun".
                        // Values that format as empty strings are also dropped at the join.
                        fieldsInId = fieldsInId.Where(f => !(((fieldInfos[f].FieldType == typeof(int) || fieldInfos[f].FieldType == typeof(float)) && Convert.ToSingle(fieldInfos[f].GetValue(resultRow)) == 0))).ToList();
                    }

                    lookupKey = String.Join((separator == "+" ? string.Empty : separator), fieldsInId.Select(f => fieldInfos[f].GetValue(resultRow).ToString()).Where(s => s != string.Empty).ToArray());
                }
                else
                {
                    // The default key is the raw text of the row's first cell, not a converted
                    // field.
                    lookupKey = row.First();
                }
                // The computed key is also written into the object's id, replacing any value an id
                // cell set. A later row with the same key replaces the earlier object.
                resultRow.id = lookupKey;
                result[lookupKey] = resultRow;
            }
        }

        // Process runs only after every row is stored, over the whole dictionary, so with append
        // it runs again on entries loaded earlier.
        foreach (KeyValuePair<string, T> keyValuePair in result)
        {
            T resultRow = keyValuePair.Value;
            resultRow.Process();
        }
    }

    #region Load Converted Yaml

    /// <summary>
    /// splits the bytes into bracketed rows of comma separated values
    /// </summary>
    private static void Parse(byte[] bytes, ref List<List<string>> result)
    {
        // Reads the text as UTF-8, one character at a time. A row starts at '[' and ends at ']',
        // and values inside it are separated by commas. Characters outside a row other than '['
        // and ',' are ignored. Example: "[a, 'b,c', ]" yields the row "a", "b,c", "".
        StreamReader reader = new StreamReader(new MemoryStream(bytes), Encoding.UTF8);
        result.Clear();

        // inValue means a value is being collected; inString means the reader is inside quotes,
        // where commas and ']' are literal; leading means only spaces have been seen so far in
        // this value.
        bool inValue = false, inString = false, leading = true;
        List<string> row = new List<string>(64);
        StringBuilder buffer = new StringBuilder();

        while (reader.Peek() >= 0)
        {
            // ReSharper disable once PossibleInvalidCastException
            var currentChar = (char)reader.Read();

            if (inValue)
            {
                // A quote opens a quoted section only before any other character of the value, and
                // closes one wherever it appears. Quote characters are never copied, so "x'y"
                // becomes "xy".
                bool isString = (currentChar == '\'') || (currentChar == '\"');
                bool exitInValue = currentChar == ']';
                bool valueEnded = false;

                if (isString)
                {
                    if (inString)
                    {
                        inString = false;
                    }
                    else if (leading)
                    {
                        inString = true;
                    }
                }

                if (!inString)
                {
                    // A comma or ']' outside quotes ends the value. A ']' also ends the row, which
                    // is added to the result and released so that the next '[' starts a fresh row.
                    if (currentChar == ',' || exitInValue)
                    {
                        inValue = false;
                        row.Add(buffer.ToString());
                        buffer.Length = 0;
                        if (exitInValue && row != null)
                        {
                            result.Add(row);
                            row = null;
                        }
                        valueEnded = true;
                    }
                }

                if (!isString && !valueEnded)
                {
                    // Spaces before a value are skipped but spaces after it are kept, so "[ a ,b]"
                    // gives "a " and "b".
                    if (currentChar != ' ' || !leading)
                    {
                        buffer.Append(currentChar);
                        leading = false;
                    }
                }
            }

            // This block also runs right after a value ends in the same pass, so the comma that
            // closed one value opens the next.
            if (!inValue)
            {
                bool enterRow = false;
                if (currentChar == '[')
                {
                    enterRow = true;
                    row = new List<string>(64);
                }

                if (enterRow || (currentChar == ','))
                {
                    inValue = true;
                    inString = false;
                    leading = true;
                }
            }
        }
    }

    #endregion

    #region Xml LoadFromXml

    /// <summary>
    /// Reads path through Util.LoadConfigFile and replaces obj with the deserialized object; the
    /// previous object in obj is discarded.
    /// </summary>
    public static void LoadFromXml<T>(ref T obj, string path) where T : class
    {
        LoadFromXml(ref obj, path, (System.Xml.Serialization.XmlAttributeOverrides)null);
    }

    /// <summary>
    /// A new XmlSerializer is built on each call; a null overrides gives the plain mapping.
    /// </summary>
    public static void LoadFromXml<T>(ref T obj, string path, System.Xml.Serialization.XmlAttributeOverrides overrides) where T : class
    {
        using (MemoryStream stream = new MemoryStream(Util.LoadConfigFile(path)))
        {
            System.Xml.Serialization.XmlSerializer x = new System.Xml.Serialization.XmlSerializer(typeof(T), overrides);
            obj = (T)x.Deserialize(stream);
        }
    }

    public static void LoadFromXml<T>(ref T obj, string path, byte[] bytes) where T : class
    {
        LoadFromXml(ref obj, path, bytes, null);
    }

    /// <summary>
    /// Same as the path-based form, but deserializes the given bytes.
    /// </summary>
    public static void LoadFromXml<T>(ref T obj, string path, byte[] bytes, System.Xml.Serialization.XmlAttributeOverrides overrides) where T : class
    {
        using (MemoryStream stream = new MemoryStream(bytes))
        {
            System.Xml.Serialization.XmlSerializer x = new System.Xml.Serialization.XmlSerializer(typeof(T), overrides);
            obj = (T)x.Deserialize(stream);
        }
    }

    #endregion

    #region private Class Log
    /// <summary>
    /// Logger named "Data.Load" for this class's messages.
    /// </summary>
    private class Log : LoggerSingleton<Log>
    {
        public Log()
        {
            SetLoggerName("Data.Load");
        }
    }
    #endregion
}

#endregion
#endregion

/// <summary>
/// Root object of Consumables.xml. Data.OnConsumablesLoaded supplies XmlAttributeOverrides so that
/// list items can be MedkitConsumableData or SecondaryAmmoConsumableData elements.
/// </summary>
public class ConsumablesData
{
    public List<ConsumableData> consumables;
}
