/*
 * Contract for a perk that takes modifiers from table data and can be switched active or global.
 * It has a cooldown check and a per-frame Update, and it reports current and maximum stat values
 * and a title.
 */
using UnityEngine;

public interface IPerk
{
	void        ApplyModifier( PerkPropsTableData perkProp );
	int 		GetModifierCount( );

	bool        IsActive( ) ;
	void        SetActive( bool active );

	bool		CanBeActivated( );
	bool        IsInCoolDown( );
	void 		Update( );

	bool        IsGlobalPerk( );
	void        SetAsGlobalPerk( bool isGlobal );

	float 		GetCurrentStatValue( );
	float       GetMaxStatValue( );

	string 		GetTitleName();
}
