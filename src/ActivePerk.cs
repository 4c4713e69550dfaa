using UnityEngine;

/// <summary>
/// Base for perks that are switched on and off explicitly; derived classes supply stats, cooldown
/// and per-frame behaviour.
/// </summary>
public abstract class ActivePerk : IPerk
{
    protected bool m_isActive;
    protected int m_modifierCount;

    #region Abstract Interface
    /// <summary>
    /// Applies the modifier to base stat.
    /// </summary>
    public abstract void ApplyModifier(PerkPropsTableData perkProp);

    /// <summary>
    /// Returns whether the Perk is in a state to be activated.
    /// </summary>
    public abstract bool CanBeActivated();

    /// <summary>
    /// Returns whether the Perk is in the cool down period.
    /// </summary>
    public abstract bool IsInCoolDown();

    /// <summary>
    /// Update the perk every frame.
    /// </summary>
    public abstract void Update();

    /// <summary>
    /// Returns the global information if the perk is global or character specific.
    /// </summary>
    public abstract bool IsGlobalPerk();

    /// <summary>
    /// Sets the global information if the perk is global or character specific.
    /// </summary>
    /// <param name="isGlobal"></param>
    public abstract void SetAsGlobalPerk(bool isGlobal);

    /// <summary>
    /// Get Current Stat Value
    /// </summary>
    /// <returns></returns>
    public abstract float GetCurrentStatValue();

    /// <summary>
    /// Get Maximum Stat Value
    /// </summary>
    /// <returns></returns>
    public abstract float GetMaxStatValue();

    /// <summary>
    /// Get Perk Name.
    /// </summary>
    /// <returns></returns>
    public abstract string GetTitleName();
    #endregion

    #region IPerk
    public int GetModifierCount()
    {
        return m_modifierCount;
    }

    public bool IsActive()
    {
        return m_isActive;
    }

    /// <summary>
    /// Sets the perk to be active status.
    /// </summary>
    /// <param name="active"></param>
    public virtual void SetActive(bool active)
    {
        // Activation is only asserted to be legal; deactivation is always accepted.
        bool value = true;

        if (active == true)
        {
            // Asserts, but in any case the flag is set below, so callers must check CanBeActivated
            // first.
            HdDebug.Assert(CanBeActivated() == value);
        }

        m_isActive = active;
    }
    #endregion

    #region Passive Perk
    /// <summary>
    /// Each applied modifier adds one; the count is never decremented here.
    /// </summary>
    protected void IncrementModifierCount()
    {
        ++m_modifierCount;
    }
    #endregion
}
