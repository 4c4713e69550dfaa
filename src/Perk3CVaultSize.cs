using UnityEngine;

public class Perk3CVaultSize : PassivePerk
{
    private int vaultIncrementValue = 0;
    public Perk3CVaultSize(float maxStatValue, string perkTitleName)
        :base(maxStatValue, perkTitleName)
    {
    }

    /// <summary>
    /// Applies the modifier to base stat.
    /// </summary>
    public override void ApplyModifier(PerkPropsTableData perkProp)
    {
        // Stacks the count of every applied modifier; two entries of 2 give a vault increment of
        // 4.
        vaultIncrementValue += perkProp.count;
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
    /// Get Vault Increment.
    /// </summary>
    /// <returns></returns>
    public int GetVaultIncrement()
    {
        return vaultIncrementValue;
    }

    /// <summary>
    /// Get Current Stat Value
    /// </summary>
    /// <returns></returns>
    public override float GetCurrentStatValue()
    {
        return vaultIncrementValue;
    }
}
