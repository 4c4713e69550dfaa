/// <summary>
/// Arms a character for the fight.
/// </summary>
public class SurvivorMod
{
	/// <summary>
	/// Adds each weapon to the inventory and puts the first one in hand.
	/// </summary>
	public static void GiveStartWeapons(Human human, string[] weaponIds)
	{
		foreach (string id in weaponIds)
		{
			human.inventory.AddWeapon(id);
		}
		if (weaponIds.Length > 0)
		{
			human.inventory.SetCurrentWeapon(weaponIds[0]);
		}
	}
}
