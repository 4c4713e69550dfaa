/*
 * Holds one weapon's configured data and derives its effective stats from it. Each field ending in
 * Base is a configured value, and the matching property adds the bonus stored in upgradeSumNode.
 * RefreshUpgrades fills that node from the player's upgrades for this weapon's id, while
 * SetupFullUpgradedWeapon fills it with the tree's maximum. One of them should run before the
 * derived stats, ammunition or shot sound are read. The class also answers range, sound, texture
 * and reward-table membership queries, and derived classes supply Create.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class WeaponData : BaseDataWithDLC
{
	/// <summary>
	/// Member names are used as text by ToSpriteName and ToShopGroupName, so renaming a member
	/// changes those strings.
	/// </summary>
	public enum Type
	{
		Stunner,
		Pistol,
		Shotgun,
		Smg,
		Assault,
		Machinegun,
		Sniper,
		Plasma,
		Railgun,
		Launcher,
		Minigun
	}

	public enum AmmoType
	{
		/// <summary>
		/// The implicit values run from Jacketed 0 to HeavyPlasma 13, so the explicit numbers from
		/// EMP = 14 continue the sequence. DroneGun aliases Jacketed (0), and Count ends up as 28,
		/// one past MiniTurret.
		/// </summary>
		None = -1,
		Jacketed,
		DroneGun = Jacketed,
		ArmorPiercing,
		Incendiary,
		Electric,
		Cryo,
		Explosive,
		Plasma,
		Railgun,
		Cannon,
		Grenade,
		Rocket,
		Laser,
		Tesla,
		HeavyPlasma,
		EMP = 14,
		DU = 15,
		HEI = 16,
		ELE = 17,
		HV = 18,
		PLM = 19,
		PLP = 20,
		PlasmaTurret = 21,
		PlasmaSpiderTank = 22,
		PlasmaHKAerial = 23,
		PlasmaHKAerialMini = 24,
		PlasmaHKTank = 25,
		MiniGun = 26,
		MiniTurret = 27,
		Count
	}

	public enum CartridgeType
	{
		NoCartridge,
		/// <summary>
		/// Alias of NoCartridge; both are 0.
		/// </summary>
		None = NoCartridge,
		PistolCartridge,
		SMGCartridge,
		AssaultRifleCartridge,
		SniperRifleCartridge,
		MGCartridge,
		ShotgunShell,
		LauncherCartridge
	}

	public enum OperationType
	{
		OneHanded,
		TwoHanded,
		DualWield
	}

	public enum Exclusivity
	{
		None,
		Player,
		Enemy,
		Squadmate,
		Arnold
	}

	public enum RangeType
	{
		Short,
		Medium,
		Long,
		Secondary,
		/// <summary>
		/// Also acts as the not-yet-parsed marker for eRangeType in GetRange.
		/// </summary>
		None
	}

	public const AmmoType DefaultAmmunition = AmmoType.Jacketed;

	public string name;

	public int tier;

	public Type type;

	public CartridgeType cartridge;

	public Exclusivity exclusiveTo;

	public OperationType operation;

	public string modelPath;

	public string modelTexturePath;

	public string modelTextureNormalMapPath;

	public string modelTextureGlowMaskPath;

	public string modelGlowColor;

	public bool useTracer;

	public bool isAutomatic;

	public string possibleUpdateNodes;

	public AmmoType ammunitionBase;

	public float maxAutofireDistance = float.PositiveInfinity;

	public string shotSound = string.Empty;

	public string reloadingSound = string.Empty;

	public float reloadingTimeBase = 1f;

	public float criticalDamageBase;

	public float criticalDamageProbabilityBase = 20f;

	public float criticalDamageCooldown = 2f;

	public float accuracyBase = 3f;

	public float rateOfFireBase = 2f;

	public int numPelletsBase = 1;

	public float muzzleVelocityBase = 150f;

	public float damageRadiusBase;

	public float damageToHumansBase;

	public float shockChanceBase;

	public float shockDPSBase;

	public float shockDurationBase;

	public int attackPowerBase;

	public int burstNumShotsBase = 1;

	public float burstRateOfFireBase = 1f;

	public int maxAmmoBase = -1;

	public int ammoClipBase = -1;

	public float heatPerShotBase;

	public float heatReduceSpeedUsualBase = 0.3f;

	public float heatReduceSpeedOverheatBase = 0.3f;

	public float heatReduceSpeedInCoverMultiplier = 2f;

	public float weakSpotDistance = 0.09f;

	public float bluedFactor;

	public float stunChanceBase;

	public float stunTimeBase;

	public float painChanceBase;

	public float recoil_x1;

	public float recoil_x2;

	public float recoil_y1;

	public float recoil_y2;

	public float recoilSettleSpeed;

	public float recoilMaxY;

	public float swayDistance;

	public float swaySpeed;

	public float swayZoomDistance;

	public float forceToRagdoll;

	public float distForFullForce;

	public string bulletParticle;

	public string muzzleFlash;

	public string muzzleFlare;

	public float baseZoom;

	public float maxZoom;

	public int weaponParts;

	public int unlockAtPlayerLevel;

	public int unlockTier;

	public float stars;

	public string upgradeTreeId = "tree1";

	public string shopScreenOnListPos1 = string.Empty;

	public string shopScreenPos1 = string.Empty;

	public string shopScreenAngle1 = string.Empty;

	public string shopScreenOnListPos2 = string.Empty;

	public string shopScreenPos2 = string.Empty;

	public string shopScreenAngle2 = string.Empty;

	public float weakPointMod;

	public float limbDismemberMod;

	public string storeText;

	public string secondaryWeaponId;

	public float shortRangeDamageMod;

	public float midRangeDamageMod;

	public float longRangeDamageMod;

	public float meleeRangeDamageMod;

	/// <summary>
	/// Parsed case-insensitively by GetRange; recognized values are "short", "med", "long" and
	/// "sec".
	/// </summary>
	public string rangeType = "med";

	/// <summary>
	/// Cache for the parsed rangeType; while it stays None, GetRange parses the string again on
	/// each call.
	/// </summary>
	public RangeType eRangeType = RangeType.None;

	public string hudTexturePath;

	private UpgradeTreeData.WeaponNodeData _upgradeSumNode;

	public abstract Weapon Create();

	public Texture2D GetModelTexture(int num)
	{
		return GetTextureByPath(modelTexturePath, num);
	}

	public Texture2D GetModelTextureNormalMap(int num)
	{
		return GetTextureByPath(modelTextureNormalMapPath, num);
	}

	public Texture2D GetModelTextureGlowMask(int num)
	{
		return GetTextureByPath(modelTextureGlowMaskPath, num);
	}

	public bool isModelWithGlowMask
	{
		get
		{
			return !string.IsNullOrEmpty(modelTextureGlowMaskPath);
		}
	}

	/// <summary>
	/// Chooses a sound from the effective ammunition and the range. DU, HEI, ELE, HV, PLM and PLP
	/// get the prefix SR_, MR_ or LR_, e.g. HEI with rangeType "long" gives "LR_HEI". A Secondary
	/// or unknown range leaves the result empty. Grenade, Rocket and EMP map to fixed names, and
	/// any other ammo gives an empty string.
	/// </summary>
	public string playerWeaponShotSound
	{
		get
		{
			string empty = string.Empty;
			switch (ammunition)
			{
			case AmmoType.DU:
				if (GetRange() == RangeType.Short)
				{
					empty = "SR_DU";
				}
				else if (GetRange() == RangeType.Medium)
				{
					empty = "MR_DU";
				}
				else if (GetRange() == RangeType.Long)
				{
					empty = "LR_DU";
				}
				break;
			case AmmoType.HEI:
				if (GetRange() == RangeType.Short)
				{
					empty = "SR_HEI";
				}
				else if (GetRange() == RangeType.Medium)
				{
					empty = "MR_HEI";
				}
				else if (GetRange() == RangeType.Long)
				{
					empty = "LR_HEI";
				}
				break;
			case AmmoType.ELE:
				if (GetRange() == RangeType.Short)
				{
					empty = "SR_ELE";
				}
				else if (GetRange() == RangeType.Medium)
				{
					empty = "MR_ELE";
				}
				else if (GetRange() == RangeType.Long)
				{
					empty = "LR_ELE";
				}
				break;
			case AmmoType.HV:
				if (GetRange() == RangeType.Short)
				{
					empty = "SR_HV";
				}
				else if (GetRange() == RangeType.Medium)
				{
					empty = "MR_HV";
				}
				else if (GetRange() == RangeType.Long)
				{
					empty = "LR_HV";
				}
				break;
			case AmmoType.PLM:
				if (GetRange() == RangeType.Short)
				{
					empty = "SR_PLM";
				}
				else if (GetRange() == RangeType.Medium)
				{
					empty = "MR_PLM";
				}
				else if (GetRange() == RangeType.Long)
				{
					empty = "LR_PLM";
				}
				break;
			case AmmoType.PLP:
				if (GetRange() == RangeType.Short)
				{
					empty = "SR_PLP";
				}
				else if (GetRange() == RangeType.Medium)
				{
					empty = "MR_PLP";
				}
				else if (GetRange() == RangeType.Long)
				{
					empty = "LR_PLP";
				}
				break;
			case AmmoType.Grenade:
				empty = "Gr_launcher";
				break;
			case AmmoType.Rocket:
				empty = "Rk_Launcher";
				break;
			case AmmoType.EMP:
				empty = "SR_Sec_EMP";
				break;
			}
			// Runs after the switch, so a Minigun's DU or HEI name replaces the range-based one,
			// e.g. "Minigun_DU" whatever the range.
			if (type == Type.Minigun)
			{
				if (ammunition == AmmoType.DU)
				{
					empty = "Minigun_DU";
				}
				else if (ammunition == AmmoType.HEI)
				{
					empty = "Minigun_HEI";
				}
			}
			return empty;
		}
	}

	protected WeaponData()
	{
	}

	/// <summary>
	/// Splits without trimming, so "a,b" gives {"a","b"} but "a, b" gives {"a"," b"}; an empty
	/// string yields one empty entry.
	/// </summary>
	public string[] PossibleUpdateNodeList
	{
		get
		{
			return possibleUpdateNodes.Split(',');
		}
	}

	/// <summary>
	/// The upgrade node's ammo type, when present, replaces ammunitionBase; the sound and
	/// IsLauncher checks use this effective value.
	/// </summary>
	public AmmoType ammunition
	{
		get
		{
			AmmoType? ammoType = upgradeSumNode.GetAmmoType();
			return (!ammoType.HasValue) ? ammunitionBase : ammoType.Value;
		}
	}

	public float reloadingTime
	{
		get
		{
			return reloadingTimeBase + upgradeSumNode.reloadingTimeAdd;
		}
	}

	public float criticalDamage
	{
		get
		{
			return criticalDamageBase + upgradeSumNode.criticalDamageAdd;
		}
	}

	public float criticalDamageProbability
	{
		get
		{
			return criticalDamageProbabilityBase + upgradeSumNode.criticalDamageProbabilityAdd;
		}
	}

	/// <summary>
	/// Accuracy is the only clamped stat: base 3 with an add of -5 gives 0, not -2.
	/// </summary>
	public float accuracy
	{
		get
		{
			return Mathf.Max(0f, accuracyBase + upgradeSumNode.accuracyAdd);
		}
	}

	public float rateOfFire
	{
		get
		{
			return rateOfFireBase + upgradeSumNode.rateOfFireAdd;
		}
	}

	public int numPellets
	{
		get
		{
			return numPelletsBase + upgradeSumNode.numPelletsAdd;
		}
	}

	public float muzzleVelocity
	{
		get
		{
			return muzzleVelocityBase + upgradeSumNode.muzzleVelocityAdd;
		}
	}

	public float damageRadius
	{
		get
		{
			return damageRadiusBase + upgradeSumNode.explosionDamageRadius;
		}
	}

	public float damageToHumans
	{
		get
		{
			return damageToHumansBase + upgradeSumNode.damageToHumansAdd;
		}
	}

	/// <summary>
	/// The cover and robot values mirror the values against humans, so bonuses to damageToHumans
	/// raise them as well.
	/// </summary>
	public float damageToCoversBase
	{
		get
		{
			return damageToHumansBase;
		}
	}

	public float damageToCovers
	{
		get
		{
			return damageToHumans;
		}
	}

	public float damageToRobotsBase
	{
		get
		{
			return damageToHumansBase;
		}
	}

	public float damageToRobots
	{
		get
		{
			return damageToHumans;
		}
	}

	public float shockChance
	{
		get
		{
			return shockChanceBase + upgradeSumNode.shockChanceAdd;
		}
	}

	public float shockDPS
	{
		get
		{
			return shockDPSBase + upgradeSumNode.shockDPSAdd;
		}
	}

	public float shockDuration
	{
		get
		{
			return shockDurationBase + upgradeSumNode.shockDurationAdd;
		}
	}

	public float attackPower
	{
		get
		{
			return attackPowerBase + upgradeSumNode.powerAdd;
		}
	}

	public int burstNumShots
	{
		get
		{
			return burstNumShotsBase + upgradeSumNode.burstNumShotsAdd;
		}
	}

	public float burstRateOfFire
	{
		get
		{
			return burstRateOfFireBase + upgradeSumNode.burstRateOfFireAdd;
		}
	}

	public int maxAmmo
	{
		get
		{
			return maxAmmoBase + upgradeSumNode.maxAmmoAdd;
		}
	}

	public int ammoClip
	{
		get
		{
			return ammoClipBase + upgradeSumNode.ammoClipAdd;
		}
	}

	public float heatPerShot
	{
		get
		{
			return heatPerShotBase + upgradeSumNode.heatPerShotAdd;
		}
	}

	/// <summary>
	/// Both heat reduce speeds take the same heatReduceSpeedAdd, e.g. the defaults of 0.3 with an
	/// add of 0.1 both become 0.4.
	/// </summary>
	public float heatReduceSpeedUsual
	{
		get
		{
			return heatReduceSpeedUsualBase + upgradeSumNode.heatReduceSpeedAdd;
		}
	}

	public float heatReduceSpeedOverheat
	{
		get
		{
			return heatReduceSpeedOverheatBase + upgradeSumNode.heatReduceSpeedAdd;
		}
	}

	public float stunChance
	{
		get
		{
			return stunChanceBase + upgradeSumNode.stunChance;
		}
	}

	public float stunTime
	{
		get
		{
			return stunTimeBase + upgradeSumNode.stunTime;
		}
	}

	public float painChance
	{
		get
		{
			return painChanceBase + upgradeSumNode.painChance;
		}
	}

	/// <summary>
	/// Parses rangeType once and caches the result in eRangeType, e.g. "LONG" is lowered to "long"
	/// and yields Long on this call and on later ones. An unrecognized string logs an error naming
	/// the weapon and returns None without caching, so the error repeats on every call.
	/// </summary>
	public RangeType GetRange()
	{
		if (eRangeType == RangeType.None)
		{
			switch (rangeType.ToLower())
			{
			case "short":
				eRangeType = RangeType.Short;
				return eRangeType;
			case "med":
				eRangeType = RangeType.Medium;
				return eRangeType;
			case "long":
				eRangeType = RangeType.Long;
				return eRangeType;
			case "sec":
				eRangeType = RangeType.Secondary;
				return eRangeType;
			}
			HdDebug.Error("Unknown range type for weapon : " + name);
		}
		return eRangeType;
	}

	/// <summary>
	/// A Sniper counts as a launcher when its effective ammunition, which upgrades can change, is
	/// Rocket.
	/// </summary>
	public bool IsLauncher()
	{
		return type == Type.Launcher || (type == Type.Sniper && ammunition == AmmoType.Rocket);
	}

	public bool IsShortRange()
	{
		return GetRange() == RangeType.Short;
	}

	public bool IsLongRange()
	{
		return GetRange() == RangeType.Long;
	}

	public bool IsMediumRange()
	{
		return GetRange() == RangeType.Medium;
	}

	/// <summary>
	/// Scans the PVE reward entries and resolves each rewardItemID in the reward table. It returns
	/// true at the first row whose weaponID equals this weapon's id. Missing rows are skipped, and
	/// a null PVE table yields false.
	/// </summary>
	public bool IsPVEWeapon()
	{
		if (Main.Instance.Data.pveRewardData == null)
		{
			return false;
		}
		foreach (KeyValuePair<string, PVERewardData> item in Main.Instance.Data.pveRewardData)
		{
			string rewardItemID = item.Value.rewardItemID;
			RewardTableData value = null;
			Main.Instance.Data.rewardTableData.TryGetValue(rewardItemID, out value);
			if (value != null && value.weaponID == id)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Same lookup as IsPVEWeapon, run against the tier spender rewards.
	/// </summary>
	public bool IsTierSpenderWeapon()
	{
		foreach (KeyValuePair<string, TierSpenderData> item in Main.Instance.Data.tierSpenderData)
		{
			string rewardItemID = item.Value.rewardItemID;
			RewardTableData value = null;
			Main.Instance.Data.rewardTableData.TryGetValue(rewardItemID, out value);
			if (value != null && value.weaponID == id)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Bonus summary added on top of the Base fields; it is assigned only by RefreshUpgrades and
	/// SetupFullUpgradedWeapon.
	/// </summary>
	public UpgradeTreeData.WeaponNodeData upgradeSumNode
	{
		get
		{
			return _upgradeSumNode;
		}
		private set
		{
			_upgradeSumNode = value;
		}
	}

	/// <summary>
	/// A path containing commas is a list indexed by num, e.g. "a, b" with num 1 loads "b" and num
	/// 2 returns null. A path without commas is used as-is for any num. An empty result returns
	/// null instead of loading from the weapon model bundle folder.
	/// </summary>
	private Texture2D GetTextureByPath(string path, int num)
	{
		string text = path;
		if (path.Contains(","))
		{
			string[] array = Util.Split(path, new string[1] { "," });
			if (0 <= num && num < array.Length)
			{
				text = array[num].Trim();
			}
			else
			{
				return null;
			}
		}
		return (!string.IsNullOrEmpty(text)) ? Util.LoadFromResourcesOrBundles<Texture2D>("Assets/Weapons/Models/Bundles", text) : null;
	}

	private void CheckTexturesPath(string path)
	{
	}

	public override void Check()
	{
	}

	/// <summary>
	/// Re-reads this weapon's summary from the player's current upgrades; the derived stats read
	/// only the stored node, so call this again after upgrades change.
	/// </summary>
	public void RefreshUpgrades()
	{
		upgradeSumNode = Main.Instance.PlayerInfo.upgrades.GetSummaryWeaponUpgrade(id);
	}

	/// <summary>
	/// Uses the maximum upgrade of the tree named by upgradeTreeId (default "tree1") regardless of
	/// the player's progress, until RefreshUpgrades runs again.
	/// </summary>
	public void SetupFullUpgradedWeapon()
	{
		upgradeSumNode = Main.Instance.Data.upgradeTrees[upgradeTreeId].GetMaxUpgrade<UpgradeTreeData.WeaponNodeData>();
	}
}
