/*
 * Holds global mission tuning values as static lists and numbers, filled one option row at a time.
 * Each MissionOption's Process reads its name and parses its value into the matching static
 * property. All rows therefore share one set of values, and a later row with the same name
 * replaces an earlier one. Names not listed in the switch are ignored. MissionData.powerRatiosList
 * falls back to powerRatios when a mission has none of its own, so the powerRatios row must be
 * processed first or that fallback is null.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

public class MissionOption : BaseOption
{
    /// <summary>
    /// The setters are private, so these values change only through Process. Until the matching row
    /// is processed, each list is null and each float is 0.
    /// </summary>
    public static List<float> powerRatios { get; private set; }
    public static List<float> durationPenalties { get; private set; }
    public static List<int> intensityMods { get; private set; }
    public static List<float> healthMods { get; private set; }
    public static List<float> tPreShootMod { get; private set; }
    public static List<float> tSniperPreShootMod { get; private set; }

    public static float modCapFrom { get; private set; }
    public static float modCapTo { get; private set; }
    public static float modCapLow { get; private set; }

    public override void Process()
    {
        // For list options, each item returned by Util.HumanListToList is parsed. If any item is
        // not a number, Parse throws before the assignment, so the property keeps its earlier
        // value.
        switch (name)
        {
            case "powerRatios":
                // Values are parsed with float.Parse using the invariant culture's decimal
                // separator.
                powerRatios = Util.HumanListToList(value).Select(
                    s => { return float.Parse(s, CultureInfo.InvariantCulture); }
                ).ToList();
                break;
            case "durationPenalties":
                durationPenalties = Util.HumanListToList(value).Select(
                    s => { return float.Parse(s, CultureInfo.InvariantCulture); }
                ).ToList();
                break;
            // intensityMods holds whole numbers, so an item such as 1.5 makes int.Parse throw.
            case "intensityMods":
                intensityMods = Util.HumanListToList(value).Select(
                    s => { return int.Parse(s, CultureInfo.InvariantCulture); }
                ).ToList();
                break;
            case "healthMods":
                healthMods = Util.HumanListToList(value).Select(
                    s => { return float.Parse(s, CultureInfo.InvariantCulture); }
                ).ToList();
                break;
            case "tPreShootMod":
                tPreShootMod = Util.HumanListToList(value).Select(
                    s => { return float.Parse(s, CultureInfo.InvariantCulture); }
                ).ToList();
                break;
            case "tSniperPreShootMod":
                tSniperPreShootMod = Util.HumanListToList(value).Select(
                    s => { return float.Parse(s, CultureInfo.InvariantCulture); }
                ).ToList();
                break;
            case "modCapFrom":
                modCapFrom = Util.ConvertGeneric<float>(value);
                break;
            case "modCapTo":
                modCapTo = Util.ConvertGeneric<float>(value);
                break;
            case "modCapLow":
                modCapLow = Util.ConvertGeneric<float>(value);
                break;
        }
    }
}
