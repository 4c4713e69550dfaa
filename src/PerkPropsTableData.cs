/*
 * Describes one perk row loaded from data: display texts, a global flag, the perk kind as text,
 * and value fields such as health, damage, size, rate and count. PerkType turns the text kind into
 * the enum on first read and caches it in m_type, so callers compare enum values rather than
 * strings.
 */
using UnityEngine;

public class PerkPropsTableData : BaseDataWithDLC
{
    public enum ePerkTypes
    {
        /// <summary>
        /// INVALID also serves as the not-yet-resolved marker in m_type.
        /// </summary>
        INVALID = -1,
        PLAYER_HEALTH,
        SQUAD_MATE_HEALTH,
        PLAYER_DAMAGE,
        SQUAD_MATE_DAMAGE,
        WEAPON_CLASS_DAMAGE,
        SQUAD_MATE_COUNT_INV,
        CURRENCY_3C_SUPPLY_LIMIT,
        CURRENCY_3C_SUPPLY_FILL_RATE,
        BANK_VAULT_LIMIT,
        COVER_POINT_HP,
        TURRET_HP,
		TURRET_DAMAGE,
        TURRET_COUNT,
	}

    public string title;
    public string desc;
    public string largeDesc;

    public string perkType;
    /// <summary>
    /// Cache behind PerkType; while it holds INVALID the name is looked up again, so an empty or
    /// unrecognized perkType is rematched on every read.
    /// </summary>
    private ePerkTypes m_type = ePerkTypes.INVALID;
    public int isGlobal;

    public float health;        // for Health
    public float damage;        // for Damage
    public string weaponClass;  // for WeaponClass
    public string size;         // for vault, supply
    public string rate;         // for vault fill rate
    public int count;           // for squadMate count

    /// <summary>
    /// Only the value 1 counts as global; 0, 2 or -1 all read as not global.
    /// </summary>
    public bool IsGlobalPerk { get { return (isGlobal == 1); } }

    public ePerkTypes PerkType
    {
        get
        {
            // Once a known name has matched, the cached value is returned and later changes to
            // perkType are not seen.
            if ( m_type == ePerkTypes.INVALID)
            {
                if (string.IsNullOrEmpty(perkType))
                    m_type = ePerkTypes.INVALID;
                else
                { 
                    // Matching is exact and case-sensitive: "player_health" or a name with extra
                    // spaces stays INVALID.
                    if (perkType == "PLAYER_HEALTH")
                        m_type = ePerkTypes.PLAYER_HEALTH;
                    else if (perkType == "SQUAD_MATE_HEALTH")
                        m_type = ePerkTypes.SQUAD_MATE_HEALTH;
                    else if (perkType == "PLAYER_DAMAGE")
                        m_type = ePerkTypes.PLAYER_DAMAGE;
                    else if (perkType == "SQUAD_MATE_DAMAGE")
                        m_type = ePerkTypes.SQUAD_MATE_DAMAGE;
                    else if (perkType == "TURRET_DAMAGE")
                        m_type = ePerkTypes.TURRET_DAMAGE;
                    else if (perkType == "WEAPON_CLASS_DAMAGE")
                        m_type = ePerkTypes.WEAPON_CLASS_DAMAGE;
                    else if (perkType == "CURRENCY_3C_VAULT_SIZE")
                        m_type = ePerkTypes.CURRENCY_3C_SUPPLY_LIMIT;
                    else if (perkType == "CURRENCY_3C_VAULT_FILL_RATE")
                        m_type = ePerkTypes.CURRENCY_3C_SUPPLY_FILL_RATE;
                    else if (perkType == "BANK_VAULT_LIMIT")
                        m_type = ePerkTypes.BANK_VAULT_LIMIT;
                    else if (perkType == "SQUAD_MATE_COUNT_INV")
                        m_type = ePerkTypes.SQUAD_MATE_COUNT_INV;
                    else if (perkType == "TURRET_COUNT")
                        m_type = ePerkTypes.TURRET_COUNT;
                    else if (perkType == "COVER_POINT_HP")
                        m_type = ePerkTypes.COVER_POINT_HP;
                    else if (perkType == "TURRET_HP")
                        m_type = ePerkTypes.TURRET_HP;
                }
            }
            return m_type;
        }
    }


}
