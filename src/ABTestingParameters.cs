/// <summary>
/// Holds tunable game parameters as static properties that are filled one key at a time from
/// configuration entries. Process reads the entry's inherited name and value, picks the matching
/// property, and either converts the text to int, double or float through Util.ConvertGeneric or
/// stores it as-is for strings. Because the properties are static, every instance writes into one
/// shared set, so a later entry with the same name overwrites an earlier one. Until its entry is
/// processed, each property keeps its default of zero or null. The two tier lookups map level
/// numbers onto the numbered properties.
/// </summary>
public class ABTestingParameters : BaseOption
{
    /// <summary>
    /// The setters are private, so Process is the only way these values change; other code can only
    /// read them.
    /// </summary>
    public static int mWeaponTrialResetTimeInHours { get; private set; }
    public static double mPVE_MinVP_needed { get; private set; }
    public static string mStoreWeaponSortingTagsOrder { get; private set; }
    /// <summary>
    /// Kept as raw text exactly as configured, with no parsing into a list.
    /// </summary>
    public static string mMissionIDEnableUntimedPrep { get; private set; }
    public static string mMissionIdEnableInvasion { get; private set; }

    /// <summary>
    /// Each tier from 1 to 5 is a separate property rather than an array element, so each tier
    /// needs its own case in Process.
    /// </summary>
    public static int mBaseDefenseBankPenaltyTier1 { get; private set; }
    public static int mBaseDefenseBankPenaltyTier2 { get; private set; }
    public static int mBaseDefenseBankPenaltyTier3 { get; private set; }
    public static int mBaseDefenseBankPenaltyTier4 { get; private set; }
    public static int mBaseDefenseBankPenaltyTier5 { get; private set; }

    public static int mBaseDefense3CSupplyPenaltyTier1 { get; private set; }
    public static int mBaseDefense3CSupplyPenaltyTier2 { get; private set; }
    public static int mBaseDefense3CSupplyPenaltyTier3 { get; private set; }
    public static int mBaseDefense3CSupplyPenaltyTier4 { get; private set; }
    public static int mBaseDefense3CSupplyPenaltyTier5 { get; private set; }

    public static string PlayerPromotionNameTier1 { get; private set; }
    public static string PlayerPromotionNameTier2 { get; private set; }
    public static string PlayerPromotionNameTier3 { get; private set; }
    public static string PlayerPromotionNameTier4 { get; private set; }
    public static string PlayerPromotionNameTier5 { get; private set; }

    /// <summary>
    /// There are only four upgrade costs, one per step from levels 1 through 4, and
    /// GetBDTierUpgradeCost is the lookup for them.
    /// </summary>
    public static int BaseDefenseUpgradeTCCost1 { get; private set; }
    public static int BaseDefenseUpgradeTCCost2 { get; private set; }
    public static int BaseDefenseUpgradeTCCost3 { get; private set; }
    public static int BaseDefenseUpgradeTCCost4 { get; private set; }

    /// <summary>
    /// Maps the level being upgraded from to its cost: 1 returns BaseDefenseUpgradeTCCost1 and 4
    /// returns BaseDefenseUpgradeTCCost4, so an upgrade from level 3 costs
    /// BaseDefenseUpgradeTCCost3.
    /// </summary>
    public static int GetBDTierUpgradeCost(int fromLevelNum)
    {
        if (fromLevelNum == 1)
        {
            return BaseDefenseUpgradeTCCost1;
        }
        if (fromLevelNum == 2)
        {
            return BaseDefenseUpgradeTCCost2;
        }
        if (fromLevelNum == 3)
        {
            return BaseDefenseUpgradeTCCost3;
        }
        if (fromLevelNum == 4)
        {
            return BaseDefenseUpgradeTCCost4;
        }
        // Any other level, such as 0 or 5, raises a debug assertion and then yields a cost of 0.
        HdDebug.Assert(false, "level number is inappropriate");
        return 0;
    }

    /// <summary>
    /// Same shape as the cost lookup but covering five levels, because there are five promotion
    /// names.
    /// </summary>
    public static string GetBDPromotionTitle(int fromLevelNum)
    {
        if (fromLevelNum == 1)
        {
            return PlayerPromotionNameTier1;
        }
        if (fromLevelNum == 2)
        {
            return PlayerPromotionNameTier2;
        }
        if (fromLevelNum == 3)
        {
            return PlayerPromotionNameTier3;
        }
        if (fromLevelNum == 4)
        {
            return PlayerPromotionNameTier4;
        }
        if (fromLevelNum == 5)
        {
            return PlayerPromotionNameTier5;
        }
        // An out-of-range level asserts and falls back to an empty title rather than null.
        HdDebug.Assert(false, "level number is inappropriate");
        return string.Empty;
    }

    public static float mBaseDefensePowerMet { get; private set; }
    public static float mBaseDefensePowerNotMet { get; private set; }
    public static float mBaseDefensePowerVeryLow { get; private set; }

    public static string mCostumesPackVariant { get; private set; }
    public static string ArnoldButtonRedirectToPack { get; private set; }

    /// <summary>
    /// Dispatches on the inherited name; a name with no matching case is ignored and leaves every
    /// property unchanged.
    /// </summary>
    public override void Process()
    {
        switch (name)
        {
            // Each case pairs one key with one property, and keys match only as exact,
            // case-sensitive whole strings.
            case "mWeaponTrialResetTimeInHours":
                mWeaponTrialResetTimeInHours = Util.ConvertGeneric<int>(value);
                break;
            // Parsed as double, the only double-typed parameter here.
            case "mPVE_MinVP_needed":
                mPVE_MinVP_needed = Util.ConvertGeneric<double>(value);
                break;
            // The config key differs from the property name here, so renaming either side breaks
            // the mapping.
            case "mStoreWeaponTagsSorting":
                mStoreWeaponSortingTagsOrder = value;
                break;
            case "mMissionIDEnableUntimedPrep":
                mMissionIDEnableUntimedPrep = value;
                break;
            case "mMissionIdEnableInvasion":
                mMissionIdEnableInvasion = value;
                break;
            case "mBaseDefenseBankPenaltyTier1":
                mBaseDefenseBankPenaltyTier1 = Util.ConvertGeneric<int>(value);
                break;
            case "mBaseDefenseBankPenaltyTier2":
                mBaseDefenseBankPenaltyTier2 = Util.ConvertGeneric<int>(value);
                break;
            case "mBaseDefenseBankPenaltyTier3":
                mBaseDefenseBankPenaltyTier3 = Util.ConvertGeneric<int>(value);
                break;
            case "mBaseDefenseBankPenaltyTier4":
                mBaseDefenseBankPenaltyTier4 = Util.ConvertGeneric<int>(value);
                break;
            case "mBaseDefenseBankPenaltyTier5":
                mBaseDefenseBankPenaltyTier5 = Util.ConvertGeneric<int>(value);
                break;
            case "mBaseDefense3CSupplyPenaltyTier1":
                mBaseDefense3CSupplyPenaltyTier1 = Util.ConvertGeneric<int>(value);
                break;
            case "mBaseDefense3CSupplyPenaltyTier2":
                mBaseDefense3CSupplyPenaltyTier2 = Util.ConvertGeneric<int>(value);
                break;
            case "mBaseDefense3CSupplyPenaltyTier3":
                mBaseDefense3CSupplyPenaltyTier3 = Util.ConvertGeneric<int>(value);
                break;
            case "mBaseDefense3CSupplyPenaltyTier4":
                mBaseDefense3CSupplyPenaltyTier4 = Util.ConvertGeneric<int>(value);
                break;
            case "mBaseDefense3CSupplyPenaltyTier5":
                mBaseDefense3CSupplyPenaltyTier5 = Util.ConvertGeneric<int>(value);
                break;
            case "PlayerPromotionNameTier1":
                PlayerPromotionNameTier1 = value;
                break;
            case "PlayerPromotionNameTier2":
                PlayerPromotionNameTier2 = value;
                break;
            case "PlayerPromotionNameTier3":
                PlayerPromotionNameTier3 = value;
                break;
            case "PlayerPromotionNameTier4":
                PlayerPromotionNameTier4 = value;
                break;
            case "PlayerPromotionNameTier5":
                PlayerPromotionNameTier5 = value;
                break;
            // The three power values convert as float, unlike the int tier values around them.
            case "mBaseDefensePowerMet":
                mBaseDefensePowerMet = Util.ConvertGeneric<float>(value);
                break;
            case "mBaseDefensePowerNotMet":
                mBaseDefensePowerNotMet = Util.ConvertGeneric<float>(value);
                break;
            case "mBaseDefensePowerVeryLow":
                mBaseDefensePowerVeryLow = Util.ConvertGeneric<float>(value);
                break;
            case "BaseDefenseUpgradeTCCost1":
                BaseDefenseUpgradeTCCost1 = Util.ConvertGeneric<int>(value);
                break;
            case "BaseDefenseUpgradeTCCost2":
                BaseDefenseUpgradeTCCost2 = Util.ConvertGeneric<int>(value);
                break;
            case "BaseDefenseUpgradeTCCost3":
                BaseDefenseUpgradeTCCost3 = Util.ConvertGeneric<int>(value);
                break;
            case "BaseDefenseUpgradeTCCost4":
                BaseDefenseUpgradeTCCost4 = Util.ConvertGeneric<int>(value);
                break;
            // Another key that omits the property's m prefix.
            case "CostumesPackVariant":
                mCostumesPackVariant = value;
                break;
            // Stored as the raw string, with no conversion or validation.
            case "ArnoldButtonRedirectToPack":
                ArnoldButtonRedirectToPack = value;
                break;
        }
    }
}
