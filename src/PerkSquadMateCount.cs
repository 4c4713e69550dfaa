using UnityEngine;

public class PerkSquadMateCount : PassivePerk
{
    private int squadMateCount = 0;
    public PerkSquadMateCount(float maxStatValue, string perkTitleName)
        : base(maxStatValue, perkTitleName)
    {
    }

    /// <summary>
    /// Applies the modifier to base stat.
    /// </summary>
    public override void ApplyModifier(PerkPropsTableData perkProp)
    {
        // Extra squad mates from every applied modifier are added together.
        squadMateCount += perkProp.count;
        // Base call records scope and bumps the modifier count.
        base.ApplyModifier(perkProp);
    }

    /// <summary>
    /// Update the perk every frame.
    /// </summary>
    public override void Update()
    {
        //Nothing to Update.
    }

    /// <summary>
    /// Get SquadMate Count.
    /// </summary>
    /// <returns></returns>
    public int GetSquadMateCount()
    {
        return squadMateCount;
    }

    /// <summary>
    /// Get Current Stat Value
    /// </summary>
    /// <returns></returns>
    public override float GetCurrentStatValue()
    {
        return squadMateCount;
    }
}
