using UnityEngine;

public class PerkBankVaultLimit : PassivePerk
{
    private int bankVaultLimitValue = 0;
    public PerkBankVaultLimit(float maxStatValue, string perkTitleName)
        : base(maxStatValue, perkTitleName)
    {
    }

    /// <summary>
    /// Applies the modifier to base stat.
    /// </summary>
    public override void ApplyModifier(PerkPropsTableData perkProp)
    {
        // Stacks the count of every applied modifier into the limit increase.
        bankVaultLimitValue += perkProp.count;
        // Base call records scope and bumps the modifier count.
        base.ApplyModifier(perkProp);
    }

    public override void Update()
    {
        //Nothing to Update.
    }


    /// <summary>
    /// Get Bank Vault Limit.
    /// </summary>
    /// <returns></returns>
    public int GetBankVaultLimitValue()
    {
        return bankVaultLimitValue;
    }

    /// <summary>
    /// Get Current Stat Value
    /// </summary>
    /// <returns></returns>
    public override float GetCurrentStatValue()
    {
        return bankVaultLimitValue;
    }
}
