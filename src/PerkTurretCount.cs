using UnityEngine;

public class PerkTurretCount : PassivePerk
{
    private int turretCount = 0;
    public PerkTurretCount(float maxStatValue, string perkTitleName)
        : base(maxStatValue, perkTitleName)
    {
    }

    /// <summary>
    /// Applies the modifier to base stat.
    /// </summary>
    public override void ApplyModifier(PerkPropsTableData perkProp)
    {
        // Extra turrets from every applied modifier are added together.
        turretCount += perkProp.count;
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
    /// Get Turret Count.
    /// </summary>
    /// <returns></returns>
    public int GetTurretCount()
    {
        return turretCount;
    }

    /// <summary>
    /// Get Current Stat Value
    /// </summary>
    /// <returns></returns>
    public override float GetCurrentStatValue()
    {
        return turretCount;
    }
}
