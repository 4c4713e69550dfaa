/// <summary>
/// Extension methods that turn weapon and ammo enum values into display text. ToSpriteName swaps
/// Launcher for Machinegun and then appends "Type", so Launcher and Machinegun both give
/// "MachinegunType" while Sniper gives "SniperType". Both ToLocalizedName overloads look up a key
/// through the HdLocalizationManager singleton, and the weapon overload picks a singular or plural
/// key. A value without a case, such as Pistol, Minigun or Rocket ammo, returns the literal
/// "Unknown type" without localization. ToShopGroupName returns the bare enum member name.
/// </summary>
public static class TypeExtension
{
	public static string ToSpriteName(this WeaponData.Type t)
	{
		if (t == WeaponData.Type.Launcher)
		{
			t = WeaponData.Type.Machinegun;
		}
		return t.ToString() + "Type";
	}

	public static string ToLocalizedName(this WeaponData.Type t, bool plural)
	{
		switch (t)
		{
		case WeaponData.Type.Smg:
			return (!plural) ? Singleton<HdLocalizationManager>.Instance.Localize("loc_smg") : Singleton<HdLocalizationManager>.Instance.Localize("loc_smgs");
		case WeaponData.Type.Shotgun:
			return (!plural) ? Singleton<HdLocalizationManager>.Instance.Localize("loc_shotgun") : Singleton<HdLocalizationManager>.Instance.Localize("loc_shotguns");
		case WeaponData.Type.Railgun:
			return (!plural) ? Singleton<HdLocalizationManager>.Instance.Localize("loc_railgun") : Singleton<HdLocalizationManager>.Instance.Localize("loc_railgun");
		case WeaponData.Type.Plasma:
			return (!plural) ? Singleton<HdLocalizationManager>.Instance.Localize("loc_plasmagun") : Singleton<HdLocalizationManager>.Instance.Localize("loc_plasmaguns");
		case WeaponData.Type.Machinegun:
			return (!plural) ? Singleton<HdLocalizationManager>.Instance.Localize("loc_minigun") : Singleton<HdLocalizationManager>.Instance.Localize("loc_miniguns");
		case WeaponData.Type.Launcher:
			return (!plural) ? Singleton<HdLocalizationManager>.Instance.Localize("loc_launcher") : Singleton<HdLocalizationManager>.Instance.Localize("loc_launchers");
		case WeaponData.Type.Sniper:
			return (!plural) ? Singleton<HdLocalizationManager>.Instance.Localize("loc_sniper") : Singleton<HdLocalizationManager>.Instance.Localize("loc_snipers");
		default:
			return "Unknown type";
		}
	}

	public static string ToLocalizedName(this WeaponData.AmmoType t)
	{
		switch (t)
		{
		case WeaponData.AmmoType.ArmorPiercing:
			return Singleton<HdLocalizationManager>.Instance.Localize("loc_armor_piercing");
		case WeaponData.AmmoType.Cannon:
			return Singleton<HdLocalizationManager>.Instance.Localize("loc_cannon");
		case WeaponData.AmmoType.Cryo:
			return Singleton<HdLocalizationManager>.Instance.Localize("loc_cryo");
		case WeaponData.AmmoType.Electric:
			return Singleton<HdLocalizationManager>.Instance.Localize("loc_electric");
		case WeaponData.AmmoType.Explosive:
			return Singleton<HdLocalizationManager>.Instance.Localize("loc_explosive");
		case WeaponData.AmmoType.Incendiary:
			return Singleton<HdLocalizationManager>.Instance.Localize("loc_incendiary");
		case WeaponData.AmmoType.Jacketed:
			return Singleton<HdLocalizationManager>.Instance.Localize("loc_jacketed");
		case WeaponData.AmmoType.Plasma:
			return Singleton<HdLocalizationManager>.Instance.Localize("loc_plasma");
		case WeaponData.AmmoType.Railgun:
			return Singleton<HdLocalizationManager>.Instance.Localize("loc_railgun");
		case WeaponData.AmmoType.Grenade:
			return Singleton<HdLocalizationManager>.Instance.Localize("loc_grenade");
		case WeaponData.AmmoType.EMP:
			return Singleton<HdLocalizationManager>.Instance.Localize("loc_emp");
		default:
			return "Unknown type";
		}
	}

	public static string ToShopGroupName(this WeaponData.Type t)
	{
		return t.ToString();
	}
}
