/*
 * Data record describing an achievement, defaulting to an invalid type, a maximum value of 1, and
 * binary.
 */
using UnityEngine;

public class AchievementData : BaseData
{
    public AchievementType type = AchievementType.Invalid;
    public string gcId;
    public string param;

    public string name;

    public string description;

    public int maxValue = 1;

    public bool isBinary = true;
}
