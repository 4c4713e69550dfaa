using UnityEngine;

public class PerkPlayerDamage : PassivePerk
{
    private float m_damagePercentage = 0;
    public PerkPlayerDamage(float maxStatValue, string perkTitleName)
        : base(maxStatValue, perkTitleName)
    {
    }

    /// <summary>
    /// Applies the modifier to base stat.
    /// </summary>
    public override void ApplyModifier(PerkPropsTableData perkProp)
    {
        // Stored as a percentage and summed across modifiers; 10 and 15 give 25.
        m_damagePercentage += perkProp.damage;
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
    /// Get Player Damage Percentage
    /// </summary>
    /// <returns></returns>
    public float GetDamagePercentage()
    {
        return m_damagePercentage;
    }

    /// <summary>
    /// Get Player Damage Ratio.
    /// </summary>
    /// <returns></returns>
    public float GetDamageRatio()
    {
        // Percentage to fraction: 25 becomes 0.25.
        return m_damagePercentage / 100f;
    }

    /// <summary>
    /// Get Current Stat Value
    /// </summary>
    /// <returns></returns>
    public override float GetCurrentStatValue()
    {
        return m_damagePercentage;
    }
}
