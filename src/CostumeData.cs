using System;

/// <summary>
/// Costume settings; the type string is parsed into eCostumeType on each access, and the upgrade
/// getters read the player's summed upgrade node, so they change after RefreshUpgrades.
/// </summary>
public class CostumeData : BaseDataWithDLC
{
	/// <summary>
	/// Player, Arnold and T800 are 1 to 3, the same numbers as the weapon types they are cast from.
	/// </summary>
	public enum eCostumeType
	{
		none,
		Player,
		Arnold,
		T800
	}

	public string costumeType;
	public string modelPath;
	public string homeModelPath;
	public string mainScreenTexture;
	public string upgradeTreeId;
	public int costumeParts;
	public int stars;
	public int level;
	public float baseHealth;

	/// <summary>
	/// 0 for a costume that is bought; otherwise the suit level of the stats tree that unlocks it.
	/// </summary>
	public int statsSuitLevelToUnlock;

	public string shopScreenPos = string.Empty;
	public string shopScreenAngle = string.Empty;
	public string shopScreenHelmetPos = string.Empty;
	public string shopScreenHelmetAngle = string.Empty;
	public string homeScreenPos = string.Empty;
	public string homeScreenAngle = string.Empty;
	public float homeScreenFOV;

	/// <summary>
	/// Null until RefreshUpgrades runs; every upgraded getter dereferences it.
	/// </summary>
	private UpgradeTreeData.CostumeNodeData _upgradeSumNode;

	public CostumeData.eCostumeType CostumeType
	{
		get
		{
			return HdUtils.stringToEnum<CostumeData.eCostumeType>(this.costumeType);
		}
	}

	public bool IsPlayer
	{
		get
		{
			return this.CostumeType == CostumeData.eCostumeType.Player;
		}
	}

	public bool IsArnold
	{
		get
		{
			return this.CostumeType == CostumeData.eCostumeType.Arnold;
		}
	}

	public bool IsT800
	{
		get
		{
			return this.CostumeType == CostumeData.eCostumeType.T800;
		}
	}

	public UpgradeTreeData.CostumeNodeData upgradeSumNode
	{
		get
		{
			return this._upgradeSumNode;
		}
		private set
		{
			this._upgradeSumNode = value;
		}
	}

	public bool autoscan
	{
		get
		{
			return this.upgradeSumNode.autoscan > 0;
		}
	}

	public bool autoscanWeakPoints
	{
		get
		{
			return this.upgradeSumNode.autoscanWeakPoints > 0;
		}
	}

	public bool autoscanSurrenderPoints
	{
		get
		{
			return this.upgradeSumNode.autoscanSurrenderPoints > 0;
		}
	}

	public bool autoscanDestructPoints
	{
		get
		{
			return this.upgradeSumNode.autoscanDestructPoints > 0;
		}
	}

	public float regenerationRate
	{
		get
		{
			return this.upgradeSumNode.regenerationRate;
		}
	}

	public float rocketStrikeDamage
	{
		get
		{
			return this.upgradeSumNode.rocketStrikeDamage;
		}
	}

	public int rocketStrikeRocketsCount
	{
		get
		{
			return this.upgradeSumNode.rocketStrikeRocketsCount;
		}
	}

	public int rocketStrikeTargetsCount
	{
		get
		{
			return this.upgradeSumNode.rocketStrikeTargetsCount;
		}
	}

	public bool weaponPowerupUnlock
	{
		get
		{
			return this.upgradeSumNode.weaponPowerupUnlock > 0;
		}
	}

	public float weaponPowerupHeatReduction
	{
		get
		{
			return this.upgradeSumNode.weaponPowerupHeatReduction;
		}
	}

	public float weaponPowerupDamage
	{
		get
		{
			return this.upgradeSumNode.weaponPowerupDamage;
		}
	}

	public float weaponPowerupAccuracy
	{
		get
		{
			return this.upgradeSumNode.weaponPowerupAccuracy;
		}
	}

	public float weaponPowerupRateOfFire
	{
		get
		{
			return this.upgradeSumNode.weaponPowerupRateOfFire;
		}
	}

	public bool IsUnlockedThroughStatsUpgrades()
	{
		return this.statsSuitLevelToUnlock > 0;
	}

	public bool HasUpgrades()
	{
		return !string.IsNullOrEmpty(this.upgradeTreeId);
	}

	/// <summary>
	/// Weapons made for Arnold need a robot body; every costume holds the others.
	/// </summary>
	public bool CanEquipWeapon(WeaponData weapon)
	{
		return weapon.exclusiveTo != WeaponData.Exclusivity.Arnold || this.IsArnold || this.IsT800;
	}

	public void RefreshUpgrades()
	{
		// Takes the sum of what the player has bought in this costume's upgrade tree.
		this.upgradeSumNode = Main.Instance.PlayerInfo.upgrades.GetSummaryCostumeUpgrade(this.id);
	}
}
