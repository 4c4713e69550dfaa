/// <summary>
/// Builds the concrete perk object for each perk type and tracks a maximum derived from the bank
/// vault limit perk. GetPerkInstance pairs each listed type with a maximum from the common data
/// table and a localized name. BANK_VAULT_LIMIT gets 0 and an empty name, and an unlisted type
/// fails an assert and falls back to the base factory. ReInit resets the maximum to the initial
/// vault value, and each bank vault update recomputes it and notifies OnRpMaxChanged.
/// </summary>
public class TPerkManager : PerkManager
{
	/// <summary>
	/// Raised only after a bank vault limit update, and only when a handler is assigned.
	/// </summary>
	public System.Action OnRpMaxChanged;

	public int rpMax { get { return _rpMax; } }

	private int _rpMax;

	protected override IPerk GetPerkInstance( PerkPropsTableData.ePerkTypes type )
	{
        if (type == PerkPropsTableData.ePerkTypes.PLAYER_HEALTH)
        {
            return new PerkPlayerHealth(Main.Instance.Data.common.perkPlayerHealthMax, Singleton<HdLocalizationManager>.Instance.Localize("loc_perk_player_health_name"));
        } else if (type == PerkPropsTableData.ePerkTypes.SQUAD_MATE_HEALTH)
        {
            return new PerkSquadMateHealth(Main.Instance.Data.common.perkPlayerHealthMax, Singleton<HdLocalizationManager>.Instance.Localize("loc_perk_squad_mate_health_name"));
        } else if (type == PerkPropsTableData.ePerkTypes.PLAYER_DAMAGE)
        {
            return new PerkPlayerDamage(Main.Instance.Data.common.perkDamageMaxPercentage, Singleton<HdLocalizationManager>.Instance.Localize("loc_perk_player_damage_name"));
        } else if (type == PerkPropsTableData.ePerkTypes.SQUAD_MATE_DAMAGE)
        {
            return new PerkSquadMateDamage(Main.Instance.Data.common.perkDamageMaxPercentage, Singleton<HdLocalizationManager>.Instance.Localize("loc_perk_squad_mate_damage_name"));
        } else if (type == PerkPropsTableData.ePerkTypes.TURRET_DAMAGE)
        {
            return new PerkTurretDamage(Main.Instance.Data.common.perkDamageMaxPercentage, Singleton<HdLocalizationManager>.Instance.Localize("loc_perk_turret_damage_name"));
        } else if (type == PerkPropsTableData.ePerkTypes.SQUAD_MATE_COUNT_INV)
        {
            return new PerkSquadMateCount(Main.Instance.Data.common.perkSquadMateCountMax, Singleton<HdLocalizationManager>.Instance.Localize("loc_perk_squad_mate_count_name"));
        } else if (type == PerkPropsTableData.ePerkTypes.TURRET_COUNT)
        {
            return new PerkTurretCount(Main.Instance.Data.common.perkTurretCountMax, Singleton<HdLocalizationManager>.Instance.Localize("loc_perk_turret_count_name"));
        } else if (type == PerkPropsTableData.ePerkTypes.CURRENCY_3C_SUPPLY_LIMIT)
        {
            return new Perk3CVaultSize(Main.Instance.Data.common.perk3CVaultMax, Singleton<HdLocalizationManager>.Instance.Localize("loc_perk_third_currency_name"));
        } else if (type == PerkPropsTableData.ePerkTypes.BANK_VAULT_LIMIT)
        {
            // This perk takes no maximum or name from data; ApplyPerkUpdate reads its current stat
            // to compute rpMax.
            return new PerkBankVaultLimit(0.0f, string.Empty);
        } else if (type == PerkPropsTableData.ePerkTypes.CURRENCY_3C_SUPPLY_FILL_RATE)
        {
            return new Perk3CVaultRefillRate(Main.Instance.Data.common.perk3CVaultRefillMax, Singleton<HdLocalizationManager>.Instance.Localize("loc_perk_third_currency_fillrate_name"));
        } else if (type == PerkPropsTableData.ePerkTypes.COVER_POINT_HP)
        {
            return new PerkCoverPointHealth(Main.Instance.Data.common.perkCoverPointHealthMax, Singleton<HdLocalizationManager>.Instance.Localize("loc_perk_coverpoint_hp_name"));
        } else if (type == PerkPropsTableData.ePerkTypes.TURRET_HP)
        {
            return new PerkTurretHealth(Main.Instance.Data.common.perkTurretHealthMax, Singleton<HdLocalizationManager>.Instance.Localize("loc_perk_turret_health_name")); 
        }

		// Reached only for a type missing from the chain above.
		HdDebug.Assert( false );
		return base.GetPerkInstance( type );
	}

	public override void ReInit()
	{
		// Reset before the base reinit; without a later bank vault update, rpMax stays at the
		// initial value.
		_rpMax = Main.Instance.Data.common.bankVaultInitialValue;
		base.ReInit();
	}

	protected override void ApplyPerkUpdate(PerkPropsTableData perkProp)
	{
		// The stat below is read only after the base update has run.
		base.ApplyPerkUpdate(perkProp);

		if( perkProp.PerkType == PerkPropsTableData.ePerkTypes.BANK_VAULT_LIMIT )
		{
			// The initial value plus the perk's current stat, truncated toward zero: 500 + 250.7
			// gives 750.
			_rpMax = Main.Instance.Data.common.bankVaultInitialValue + (int)m_perkInventory[perkProp.PerkType].GetCurrentStatValue();
			if( OnRpMaxChanged != null ) OnRpMaxChanged();
		}
	}
}
