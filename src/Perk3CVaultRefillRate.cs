using UnityEngine;

public class Perk3CVaultRefillRate : PassivePerk
{
    private int vaultRefillIncrementValue = 0;
    public Perk3CVaultRefillRate(float maxStatValue, string perkTitleName)
        : base(maxStatValue, perkTitleName)
    {
    }

    /// <summary>
    /// Applies the modifier to base stat.
    /// </summary>
    public override void ApplyModifier(PerkPropsTableData perkProp)
    {
        // Stacks: each applied modifier adds its count, so two entries of 1 give 2.
        vaultRefillIncrementValue += perkProp.count;
        // Base call last so the modifier count rises only after the value is added.
        base.ApplyModifier(perkProp);
    }

    /// <summary>
    /// Update the perk every frame.
    /// </summary>
    public override void Update()
    {
        //Nothing to update.
    }


    /// <summary>
    /// Get Vault Refill Increment.
    /// </summary>
    /// <returns></returns>
    public int GetVaultRefillIncrement()
    {
        return vaultRefillIncrementValue;
    }

    /// <summary>
    /// Get Current Stat Value
    /// </summary>
    /// <returns></returns>
    public override float GetCurrentStatValue()
    {
        return vaultRefillIncrementValue;
    }
}
