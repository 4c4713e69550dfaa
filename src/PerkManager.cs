using System.Collections.Generic;

/// <summary>
/// Manages player perks. Currently has minor goofiness due to the requirement that perk IDs might get added or subtracted at any time
/// </summary>
public class PerkManager
{
    protected Dictionary<PerkPropsTableData.ePerkTypes, IPerk> m_perkInventory = new Dictionary<PerkPropsTableData.ePerkTypes, IPerk>();

    /// <summary>
    /// Reset all perks
    /// </summary>
    public virtual void ReInit()
    {
        m_perkInventory.Clear();
        foreach (string key in Main.Instance.Data.perkPropsTableData.Keys)
        {
            PerkPropsTableData perkInfo = Main.Instance.Data.perkPropsTableData[key];
            int count = Main.Instance.PlayerInfo.perks.GetPerkCount(perkInfo.id);

            // Perk instances are created once per ReInit; the inventory is cleared first,
            // so modifiers start from fresh objects.
            if (!m_perkInventory.ContainsKey(perkInfo.PerkType))
            {
                m_perkInventory[perkInfo.PerkType] = GetPerkInstance(perkInfo.PerkType);
                m_perkInventory[perkInfo.PerkType].SetAsGlobalPerk(perkInfo.IsGlobalPerk);
            }

            // Each owned copy applies the modifier once, e.g. a count of 3 applies it three times.
            for (int i = 0; i < count; ++i)
            {
                ApplyPerkUpdate(perkInfo);
            }
        }
    }

    /// <summary>
    /// Add a purchased perk to our active perk list, and update the player profile
    /// </summary>
    /// <param name="perkPropertyID">ID of the perk property to add</param>
    public void AddPerkToInventory(string perkPropertyID)
    {
        PerkPropsTableData perk = GetPerkPropData(perkPropertyID);
        HdDebug.Assert(perk != null, "Perk property not found:" + perkPropertyID);

        // Saved before applying, so the profile records the purchase even if the apply step
        // asserts.
        AddPerkToSaveProfile(perkPropertyID);
        ApplyPerkUpdate(perk);
    }

    void AddPerkToSaveProfile(string perkID)
    {
        Main.Instance.PlayerInfo.perks.AddPerk(perkID);
    }

    protected virtual void ApplyPerkUpdate(PerkPropsTableData perkProp)
    {
        HdDebug.Assert(perkProp != null, "Shouldnt be null");
        // Indexing throws KeyNotFoundException if ReInit has not created an entry for this perk
        // type.
        HdDebug.Assert(m_perkInventory[perkProp.PerkType] != null, " There is no perk defined for perk type:" + perkProp.PerkType.ToString());
        m_perkInventory[perkProp.PerkType].ApplyModifier(perkProp);
    }

    protected virtual IPerk GetPerkInstance(PerkPropsTableData.ePerkTypes type)
    {
        // Subclasses must return a new instance per call; GetStatOfUpdate relies on a fresh one
        // for previews.
        return null;
    }

    public IPerk GetPerk(PerkPropsTableData.ePerkTypes type, bool isGlobalPerk = false)
    {
        if (m_perkInventory.ContainsKey(type))
        {
            IPerk perk = m_perkInventory[type];
            // A perk of the right type but the other global flag is treated as absent.
            if (perk.IsGlobalPerk() == isGlobalPerk)
            {
                return perk;
            }
        }

        return null;
    }

    public void Update()
    {
        // Perks must not add or remove inventory entries during Update, or the enumeration throws.
        foreach (PerkPropsTableData.ePerkTypes type in m_perkInventory.Keys)
        {
            IPerk perk = m_perkInventory[type];
            if (perk != null && perk.IsActive())
            {
                perk.Update();
            }
        }
    }

    public PerkPropsTableData GetPerkPropData(string perkID)
    {
        if (Main.Instance.Data != null && Main.Instance.Data.perkPropsTableData != null)
        {
            if (!string.IsNullOrEmpty(perkID))
            {
                if (Main.Instance.Data.perkPropsTableData.ContainsKey(perkID))
                {
                    return Main.Instance.Data.perkPropsTableData[perkID];
                }
                else
                {
                    HdDebug.Log("Perk prop not found for ID :" + perkID);
                }
            }
            else
            {
                HdDebug.Assert(false, "perk not defined for perkID:" + perkID);
            }
        }
        else
        {
            HdDebug.Assert(false, "perkprop table is not loaded yet");
        }

        return null;
    }

    /// <summary>
    /// Returns the Iperk implementation for the input perk id
    /// </summary>
    public IPerk GetPerk(string perkID)
    {
        PerkPropsTableData perkPropData = GetPerkPropData(perkID);
        if (perkPropData != null && m_perkInventory.ContainsKey(perkPropData.PerkType))
        {
            return m_perkInventory[perkPropData.PerkType];
        }

        return null;
    }

    /// <summary>
    /// Retrieve current value of a stat (or multiplier)
    /// </summary>
    /// <param name="type">Perk type whose stat is read</param>
    public float GetStat(PerkPropsTableData.ePerkTypes type)
    {
        if (m_perkInventory.ContainsKey(type))
        {
            IPerk perk = m_perkInventory[type];
            if (perk != null)
            {
                return perk.GetCurrentStatValue();
            }
        }

        // 0 is returned both for unknown types and for types with no instance.
        return 0f;
    }

    public float GetStatOfUpdate(string perkID)
    {
        return GetStatOfUpdate(GetPerkPropData(perkID));
    }

    /// <summary>
    /// Previews a single application on a throwaway instance, so it shows one purchase's value, not
    /// the player's running total.
    /// </summary>
    public float GetStatOfUpdate(PerkPropsTableData perkData)
    {
        // A null perkData still throws at perkData.PerkType once the assert returns.
        HdDebug.Assert(perkData != null, "perkdata should not be null");
        float stat = 0f;
        IPerk perk = GetPerkInstance(perkData.PerkType);
        HdDebug.Assert(perk != null, "No perk implementation is found for perktype:" + perkData.PerkType.ToString());
        perk.SetAsGlobalPerk(perkData.IsGlobalPerk);
        perk.ApplyModifier(perkData);
        stat = perk.GetCurrentStatValue();
        return stat;
    }
}
