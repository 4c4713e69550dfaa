using UnityEngine;

/// <summary>
/// Base for always-on perks: a perk is active exactly when at least one modifier has been applied.
/// </summary>
public abstract class PassivePerk : IPerk
{
    private float m_maxStatValue;
    protected bool m_isGlobalPerk;
    protected int m_modifierCount;
    private string m_title = string.Empty;
    #region Abstract Interface
    public abstract void Update();
    #endregion

    /// <summary>
    /// Initialise the Perk.
    /// </summary>
    public PassivePerk(float maxStatValue, string title)
    {
        m_maxStatValue = maxStatValue;
        m_title = title;
    }

    #region IPerk
    /// <summary>
    /// Applies the modifier to base stat.
    /// </summary>
    public virtual void ApplyModifier(PerkPropsTableData perkProp)
    {
        // Every modifier applied to one perk must agree on global versus character scope; the
        // first one sets it if the default false differs.
        HdDebug.Assert(m_isGlobalPerk == perkProp.IsGlobalPerk);
        this.SetAsGlobalPerk(perkProp.IsGlobalPerk);

        // Counting after the subclass has added its stat, so CanBeActivated turns true only once a
        // value is in place.
        this.IncrementModifierCount();
    }

    public int GetModifierCount()
    {
        return m_modifierCount;
    }

    public bool IsActive()
    {
        return this.CanBeActivated();
    }

    /// <summary>
    /// Stores nothing; passive activation comes from the modifier count, so this only asserts.
    /// </summary>
    public void SetActive(bool active)
    {
        bool value = true;
        if (active == true)
        {
            HdDebug.Assert(this.CanBeActivated() == value);
        }
    }

    /// <summary>
    /// Returns whether the Perk is in a state to be activated.
    /// </summary>
    public bool CanBeActivated()
    {
        // Zero modifiers means the perk was never granted and stays inactive.
        if (this.GetModifierCount() <= 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns whether the Perk is in the cool down period.
    /// </summary>
    public bool IsInCoolDown()
    {
        return false;
    }
    #endregion

    #region PassivePerk

    /// <summary>
    /// Get Current Stat Value
    /// </summary>
    /// <returns></returns>
    public virtual float GetCurrentStatValue()
    {
        // Subclasses override with their accumulated stat; the base has none.
        return 0;
    }

    /// <summary>
    /// Get Maximum Stat Value
    /// </summary>
    /// <returns></returns>
    public virtual float GetMaxStatValue()
    {
        return m_maxStatValue;
    }

    /// <summary>
    /// Get Perk Name
    /// </summary>
    /// <returns></returns>
    public string GetTitleName()
    {
        return m_title;
    }

    /// <summary>
    /// Returns the global information if the perk is global or character specific.
    /// </summary>
    public bool IsGlobalPerk()
    {
        return m_isGlobalPerk;
    }

    /// <summary>
    /// Sets the global information if the perk is global or character specific.
    /// </summary>
    /// <param name="isGlobal"></param>
    public void SetAsGlobalPerk(bool isGlobal)
    {
        m_isGlobalPerk = isGlobal;
    }
    /// <summary>
    /// Increment Modifier Count.
    /// </summary>
    protected void IncrementModifierCount()
    {
        ++m_modifierCount;
    }
    #endregion
}
