/*
 * Holds a special gun's display texts, timing and event modifiers, storing its model position as
 * text converted to Vector3 on request.
 */
using UnityEngine;

public class SpecialGunData : BaseData
{
	public string	header;
	public string	text1;
	public string	text2;
	public float	time;
	public string	position;
	public bool		isThisEventGun;
	public int		eventWeaponMod;
	public string	eventType;
	public int		eventWeaponAmmoMod;
	public string	eventAmmoUpgradeType;

	public Vector3 GetModelPosition()
	{
		return Util.StringToVector(position);
	}
}
