using UnityEngine;

/// <summary>
/// Perk Turret Health.
/// </summary>
public class PerkTurretHealth : PassivePerk
{
    private float healthIncrementValue = 0;
    public PerkTurretHealth(float maxStatValue, string perkTitleName)
        : base(maxStatValue, perkTitleName)
    {
    }

    /// <summary>
    /// Applies the modifier to base stat.
    /// </summary>
    public override void ApplyModifier(PerkPropsTableData perkProp)
    {
        // Uses the health field of the table row and sums it across all applied modifiers.
        healthIncrementValue += perkProp.health;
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
    /// Get Turret Health Increment.
    /// </summary>
    /// <returns></returns>
    public float GetHealthIncrement()
    {
        return healthIncrementValue;
    }

    /// <summary>
    /// Get Current Stat Value
    /// </summary>
    /// <returns></returns>
    public override float GetCurrentStatValue()
    {
        return healthIncrementValue;
    }
}
