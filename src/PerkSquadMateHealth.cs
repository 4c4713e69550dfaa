using UnityEngine;

public class PerkSquadMateHealth : PassivePerk
{
    private float healthIncrementPercentage = 0;
    public PerkSquadMateHealth(float maxStatValue, string perkTitleName)
        : base(maxStatValue, perkTitleName)
    {
    }

    /// <summary>
    /// Applies the modifier to base stat.
    /// </summary>
    public override void ApplyModifier(PerkPropsTableData perkProp)
    {
        // Squad mate health bonus is summed as a percentage across all applied modifiers.
        healthIncrementPercentage += perkProp.health;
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
    /// Get SquadMate Health Increment Percentage.
    /// </summary>
    /// <returns></returns>
    public float GetHealthIncrement()
    {
        return healthIncrementPercentage;
    }

    /// <summary>
    /// Get Current Stat Value
    /// </summary>
    /// <returns></returns>
    public override float GetCurrentStatValue()
    {
        return healthIncrementPercentage;
    }
}
