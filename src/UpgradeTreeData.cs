/*
 * Holds one upgrade tree: nodes keyed by id, linked to parents and children, with three node kinds
 * for weapon, stat and costume upgrades. Each node classifies itself by testing its fields in a
 * fixed order and returning the type of the first one that is set. That type drives counting,
 * purchase picking, description text and break-through handling. Completion and in-progress state
 * are not stored on a node but read from Main.Instance.PlayerInfo.upgrades for a given entity id,
 * so every such query takes that id. GetMaxUpgrade folds all non-break-through nodes into one
 * fresh node through Sum to get the tree's total bonus.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;



public class UpgradeTreeData
{	
	/// <summary>
	/// HP added to PlayerInfo.stats.hpFromBTNodes by CompleteUpgrade each time a break-through node
	/// earns its bonus.
	/// </summary>
	public const float BreakThroughHPBonus = 2;
	
	/// <summary>
	/// Nodes keyed by nodeId. 32 is only the starting capacity, and the dictionary grows past it.
	/// Every count and search below walks this dictionary.
	/// </summary>
	Dictionary<string, NodeData> _nodes = new Dictionary<string, NodeData>(32);
	
	/// <summary>
	/// Only sets treeId. Nodes are added afterwards through AddNode.
	/// </summary>
	public UpgradeTreeData(string id_)
	{
		treeId = id_;
	}

	public string treeId {get; private set;}


	public NodeData rootNode {get; private set;}
	
	/// <summary>
	/// Returns the dictionary's live Values collection, so adding a node while a caller is still
	/// enumerating it makes that enumeration throw InvalidOperationException.
	/// </summary>
	public IEnumerable<NodeData> GetAllNodes()
	{
		return _nodes.Values;
	}
	
	public int GetAllNodesCount()
	{
		return _nodes.Values.Count;
	}

	/// <summary>
	/// Call this before GetNode when an id may be absent, because GetNode indexes the dictionary
	/// directly.
	/// </summary>
	public bool HasNode(string nodeId)
	{
		return _nodes.ContainsKey(nodeId);
	}

	/// <summary>
	/// Throws KeyNotFoundException for an id that was never added.
	/// </summary>
	public NodeData GetNode(string nodeId)
	{
		return _nodes[nodeId];
	}

	/// <summary>
	/// Counts nodes whose own classification matches. On weapon nodes, calling GetUpgradeType also
	/// rewrites their cached upgradeValue.
	/// </summary>
	public int GetNodesCountOfType(UpgradeType type)
	{
		int count = 0;
		foreach (var node in _nodes)
		{
			if (node.Value.GetUpgradeType() == type)
				count++;
		}
		
		return count;
	}
	
	/// <summary>
	/// The &amp;&amp; short-circuits, so the player's upgrade state is queried only for nodes that
	/// already match the type.
	/// </summary>
	public int GetCompletedNodesCountOfType(UpgradeType type, string entityId)
	{
		int count = 0;
		foreach (var node in _nodes)
		{
			if (node.Value.GetUpgradeType() == type && node.Value.IsCompleted(entityId))
				count++;
		}
		
		return count;
	}

	/// <summary>
	/// A duplicate id is logged, and then Dictionary.Add throws ArgumentException. The first node
	/// with that id stays, and the exception reaches the caller.
	/// </summary>
	public void AddNode(NodeData node)
	{
		if ( _nodes.ContainsKey(node.nodeId) )
		{
			Debug.LogError(string.Format("Duplicate copy {0}", node.nodeId));
		}
				
		_nodes.Add(node.nodeId, node);
	}
	
	/// <summary>
	/// Picks a random purchasable node at the lowest soft-currency price for itemId, or returns
	/// null. It returns null at once whenever the player has any upgrade for this item in process.
	/// </summary>
	public NodeData GetAvailableForBuyUpgradeNode(string itemId)
	{
		if (Main.Instance.PlayerInfo.upgrades.GetUpgradesInProcessCount(itemId) > 0)
			return null;
		// Zero means no candidate yet; the first match with a positive price sets the minimum.
		int minHC = 0;
		List<NodeData> fittingNodes = new List<NodeData>();
		
		foreach (var pair in _nodes)
		{
			NodeData node = pair.Value;
			// Completed nodes and nodes that IsLocked reports as locked for this item are never
			// candidates.
			if (node.IsCompleted(itemId) || node.IsLocked(itemId))
				continue;
			// Break-through nodes are never offered here, even though HasUnlockedNode does count
			// them.
			if ( node.GetUpgradeType() == UpgradeType.BreakThrough )
				continue;
			
			int hc = node.softCurrency;
			
			// A node qualifies only with a positive price, so zero-price nodes are never chosen.
			// Its price must also not exceed the current minimum and must be strictly below the
			// balance: a 500 price with a 500 balance is rejected.
			if (hc > 0 && (minHC == 0 || hc <= minHC) && hc < Main.Instance.PlayerInfo.stats.softCurrency)
			{
				// A price below the current minimum replaces the candidates, so the list ends up
				// holding the lowest affordable price. Example: prices
				// 100, 100, 300 with balance 500 end with the two 100 nodes.
				if (hc < minHC)
					fittingNodes.Clear();
				minHC = hc;
				fittingNodes.Add(node);
			}
		}
		
		// Util.RandomFrom chooses among the nodes tied at the minimum price. If nothing qualified,
		// the method falls through to null.
		if (fittingNodes.Count > 0)
		{
			return Util.RandomFrom(fittingNodes);
		}
		
		return null;
	}

	/// <summary>
	/// Returns true on the first node that is neither completed nor locked for itemId,
	/// break-through nodes included. An empty tree returns false.
	/// </summary>
	public bool HasUnlockedNode(string itemId)
	{	
		foreach (var pair in _nodes)
		{
			NodeData node = pair.Value;
			if (node.IsCompleted(itemId) || node.IsLocked(itemId))
				continue;
			
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Builds a fresh T as an accumulator and sums every non-break-through node into it, giving the
	/// total effect of the whole tree. summedNodesMax ends as the number of nodes counted.
	/// </summary>
	public T GetMaxUpgrade<T>() where T : NodeData, new()
	{
		T upgrade = new T();
		
		foreach (var pair in _nodes)
		{
			NodeData node = pair.Value;
			// Break-through nodes are neither counted nor summed, so they add nothing to the
			// maximum.
			if (node.GetUpgradeType() == UpgradeType.BreakThrough)
				continue;
			// This uses the same test that the base Sum applies to increment summedNodes, the
			// node's own ShouldCountThisNode. After the loop both counters hold the same number.
			if (node.ShouldCountThisNode())
				upgrade.summedNodesMax++;
			// Each subclass Sum casts its argument to its own type. Every non-break-through node
			// must therefore be a T, or the cast yields null and Sum throws
			// NullReferenceException.
			upgrade.Sum(node);
		}
		
		return upgrade;
	}

	public void Build()
	{
		rootNode = null;
		
	}
	
	/// <summary>
	/// Links node under its parent in both directions through AddChild. A null or empty parentId
	/// leaves node with no parent, so IsRoot is true for it. An id not yet in _nodes throws
	/// KeyNotFoundException, so parents must be added before their children are connected.
	/// </summary>
	void ConnectNode(string parentId, NodeData node)
	{
		if ( !string.IsNullOrEmpty(parentId) )
		{
			NodeData parentNode = _nodes[ parentId ];
			parentNode.AddChild(node);
		}
	}
	
    #region NodeData types

    /// <summary>
    /// Weapon upgrade node. Its fields are deltas applied on top of the weapon's base values, and
    /// its type comes from the first non-zero delta in GetUpgradeType's order.
    /// </summary>
    public class WeaponNodeData : NodeData
    {
        public string image = string.Empty;
        public string weaponModelId = string.Empty;

        // Attributes
        public string ammunitionModifier;
        public float reloadingTimeAdd = 0f;			// Seconds
        public float criticalDamageAdd = 0f;
        public float accuracyAdd;
        public float damageToHumansAdd = 0f;
        public float explosionDamageRadius = 0f;
        public float rateOfFireAdd = 0f;
        public int ammoClipAdd = 0;
        public float criticalDamageProbabilityAdd = 0f;
        public int numPelletsAdd = 0;
        public float muzzleVelocityAdd;
        public float shockChanceAdd;	// Added to base shock chance from ammo type.
        public float shockDPSAdd;
        public float shockDurationAdd;

        public int burstNumShotsAdd = 0;
        public float burstRateOfFireAdd = 0f;

        public int maxAmmoAdd = 0;		// Magazines added for reload
        public float heatReduceSpeedAdd = 0f;	// Heat speed reduce.
        public float heatPerShotAdd = 0f;		// Heat value to add when shooting.
        public float powerAdd = 0f;       //Power of impact

        public float stunChance = 0f;
        public float stunTime = 0f;
        public float painChance = 0f;

        /// <summary>
        /// Written as a side effect of GetUpgradeType with the value of the field that decided the
        /// type. GetUpgradeValue reads it.
        /// </summary>
        private float upgradeValue = 0;

        /// <summary>
        /// Holds the modifier string last parsed by GetAmmoType and the enum value parsed from it,
        /// so Enum.Parse is skipped while the modifier looks unchanged.
        /// </summary>
        string _cachedAmmutinionModifier;
		WeaponData.AmmoType? _cachedAmmo;


        /// <summary>
        /// node_ must be a WeaponNodeData, otherwise the cast yields null and the first field read
        /// throws. ammunitionModifier is overwritten rather than added, so the last summed node
        /// with a non-empty value wins.
        /// </summary>
        public override void Sum(NodeData node_)
        {
            WeaponNodeData node = node_ as WeaponNodeData;
            if (!string.IsNullOrEmpty(node.ammunitionModifier))
                ammunitionModifier = node.ammunitionModifier;
            reloadingTimeAdd += node.reloadingTimeAdd;
            criticalDamageAdd += node.criticalDamageAdd;
            criticalDamageProbabilityAdd += node.criticalDamageProbabilityAdd;
            accuracyAdd += node.accuracyAdd;
            numPelletsAdd += node.numPelletsAdd;
            muzzleVelocityAdd += node.muzzleVelocityAdd;
            damageToHumansAdd += node.damageToHumansAdd;
            explosionDamageRadius += node.explosionDamageRadius;
            shockChanceAdd += node.shockChanceAdd;
            shockDPSAdd += node.shockDPSAdd;
            shockDurationAdd += node.shockDurationAdd;

            rateOfFireAdd += node.rateOfFireAdd;

            burstNumShotsAdd += node.burstNumShotsAdd;
            burstRateOfFireAdd += node.burstRateOfFireAdd;

            maxAmmoAdd += node.maxAmmoAdd;
            ammoClipAdd += node.ammoClipAdd;

            heatReduceSpeedAdd += node.heatReduceSpeedAdd;
            heatPerShotAdd += node.heatPerShotAdd;
            powerAdd += node.powerAdd;

            stunChance += node.stunChance;
            stunTime += node.stunTime;
            painChance += node.painChance;

            // Same last-non-empty-wins rule as ammunitionModifier, so the accumulator ends with
            // the model of the last summed node that names one.
            if (node.weaponModelId != string.Empty)
                weaponModelId = node.weaponModelId;

            // Runs after the fields are added. The base Sum increments summedNodes when the summed
            // node counts.
            base.Sum(node_);
        }

        /// <summary>
        /// Returns null when no modifier is set. Otherwise it parses the modifier
        /// case-insensitively into AmmoType, and Enum.Parse throws ArgumentException for a name
        /// that is not a member.
        /// </summary>
        public WeaponData.AmmoType? GetAmmoType()
        {
            if (string.IsNullOrEmpty(ammunitionModifier))
                return null;

            if (_cachedAmmo.HasValue && !string.IsNullOrEmpty(_cachedAmmutinionModifier))
            {
                // The cache counts as stale only when the length or the first character differs.
                // Cached "Cryo" against "Electric" (4 against 8 characters) reparses. Two names of
                // equal length with the same first letter return the cached value.
                if (_cachedAmmutinionModifier.Length != ammunitionModifier.Length ||
                    _cachedAmmutinionModifier[0] != ammunitionModifier[0])
                {
				    _cachedAmmo = (WeaponData.AmmoType)Enum.Parse(typeof(WeaponData.AmmoType), ammunitionModifier, true);
                    _cachedAmmutinionModifier = ammunitionModifier;
                }
            }
            else
            {
				// Reached on the first call, or when nothing usable is cached yet. The parse
				// result and its source string are stored together.
				_cachedAmmo = (WeaponData.AmmoType)Enum.Parse(typeof(WeaponData.AmmoType), ammunitionModifier, true);
                _cachedAmmutinionModifier = ammunitionModifier;
            }
            
            return _cachedAmmo;
        }

        /// <summary>
        /// Calls GetUpgradeType only for its side effect of refreshing upgradeValue. The result is
        /// the deciding field's value, or 0 for ammo and WeaponIcon nodes.
        /// </summary>
        public float GetUpgradeValue()
        {
            GetUpgradeType();
            return upgradeValue;
        }

        /// <summary>
        /// Fields are tested in a fixed order, and the first match wins. For example, a node with
        /// accuracyAdd 0.1 and successChanceMin 50 classifies as WeaponAccuracy, not BreakThrough,
        /// so GetMaxUpgrade and the purchase search still include it.
        /// </summary>
        public override UpgradeType GetUpgradeType()
        {
            // Accuracy and rate of fire match on a change of either sign. Most later checks
            // require a particular sign.
            if (Mathf.Abs(accuracyAdd) > 0f)
            {
                upgradeValue = accuracyAdd;
                return UpgradeType.WeaponAccuracy;
            }
            else
            if (Mathf.Abs(rateOfFireAdd) > 0f)
            {
                upgradeValue = rateOfFireAdd;
                return UpgradeType.WeaponRateOfFire;
            }
			else
            if (!string.IsNullOrEmpty(ammunitionModifier))
            {
                upgradeValue = 0;
                var ammoType = GetAmmoType();
                // An ammo type without its own case falls through to WeaponAmmoIncendiary.
                if (ammoType != null)
                    switch (ammoType.Value)
                    {
                        case WeaponData.AmmoType.ArmorPiercing:
                            return UpgradeType.WeaponAmmoAP;
                        case WeaponData.AmmoType.Cryo:
                            return UpgradeType.WeaponAmmoCryo;
                        case WeaponData.AmmoType.Electric:
                            return UpgradeType.WeaponAmmoElectro;
                        case WeaponData.AmmoType.Explosive:
                            return UpgradeType.WeaponAmmoExplosive;
                    }
                return UpgradeType.WeaponAmmoIncendiary;
            }
            else
            if (damageToHumansAdd > 0)
            {
                upgradeValue = damageToHumansAdd;
                return UpgradeType.WeaponDamage;
            }
            else
            if (explosionDamageRadius > 0)
            {
                upgradeValue = explosionDamageRadius;
                return UpgradeType.WeaponAmmoExplosiveRadius;
            }
            else
            if (successChanceMin < 100)
            {
                upgradeValue = successChanceMin;
                return UpgradeType.BreakThrough;
            }
            else
            if (criticalDamageAdd > 0)
            {
                upgradeValue = criticalDamageAdd;
                return UpgradeType.WeaponCriticalDamage;
            }
            else
            if (criticalDamageProbabilityAdd > 0)
            {
                upgradeValue = criticalDamageProbabilityAdd;
                return UpgradeType.WeaponCriticalDamageProbablity;
            }
            else
            if (ammoClipAdd > 0)
            {
                upgradeValue = ammoClipAdd;
                return UpgradeType.WeaponAmmoClipAdd;
            }
            else
            if (reloadingTimeAdd < 0)
            {
                upgradeValue = reloadingTimeAdd;
                return UpgradeType.WeaponReloadTimeAdd;
            }
            else
            if (heatReduceSpeedAdd > 0)
            {
                upgradeValue = heatReduceSpeedAdd;
                return UpgradeType.WeaponOverheatCooldown;
            }
            else
            if (heatPerShotAdd < 0)
            {
                upgradeValue = heatPerShotAdd;
                return UpgradeType.WeaponHeatPerShot;
            }
            else
            if (muzzleVelocityAdd > 0)
            {
                upgradeValue = muzzleVelocityAdd;
                return UpgradeType.WeaponAmmoVelocity;
            }
            
            // No tested field is set: the node is WeaponIcon with value 0.
            upgradeValue = 0;
            return UpgradeType.WeaponIcon;
        }

        public override bool IsCompleted(string entityId)
        {
            return base.IsCompleted(entityId);
        }

    }



    /// <summary>
    /// Player stat upgrade node. It covers health, tap-to-fire, scan and suit unlocks, and falls
    /// back to the base BreakThrough type when none of these is set.
    /// </summary>
    public class StatNodeData : NodeData
    {
        public float pointShootingCooldown = 0; // Seconds.
        public float pointShootingDamageModifier = 0;
        public int pointShootingTaps = 0; // Number of shots fired has to reach this value to start slow mo.
        public float pointShootingDuration = 0; // Seconds.
        public float scanAccuracyModifier = 0;
        public float scanTimeSpeed = 0;
        public float scanCooldown = 0;
        public float scanDamageModifier = 0;
        public float scanWeakSpotDamageModifier = 0;
        public float scanDuration = 0;
        public float scanModifierDuration = 0;
        public float playerHealth = 0;
        public int suitUnlock = 0;

        public override void Sum(NodeData node_)
        {
            StatNodeData node = node_ as StatNodeData;

            pointShootingCooldown += node.pointShootingCooldown;
            pointShootingDamageModifier += node.pointShootingDamageModifier;
            pointShootingTaps += node.pointShootingTaps;
            pointShootingDuration += node.pointShootingDuration;
            scanAccuracyModifier += node.scanAccuracyModifier;
            scanTimeSpeed += node.scanTimeSpeed;
            scanCooldown += node.scanCooldown;
            scanDamageModifier += node.scanDamageModifier;
            scanWeakSpotDamageModifier += node.scanWeakSpotDamageModifier;
            scanDuration += node.scanDuration;
            scanModifierDuration += node.scanModifierDuration;
            playerHealth += node.playerHealth;
            // Suit unlocks are combined by maximum, not by sum: summing nodes with 1 and 2 leaves
            // 2.
            suitUnlock = Mathf.Max(node.suitUnlock, suitUnlock);

            base.Sum(node_);
        }
        
        /// <summary>
        /// Suit nodes with suitUnlock above 1 are excluded from summedNodes and summedNodesMax.
        /// </summary>
        public override bool ShouldCountThisNode()
        {
            if (GetUpgradeType() == UpgradeType.StatsSuit)
            {
                if (suitUnlock > 1)
                    return false;
            }
            
            return base.ShouldCountThisNode();
        }

        public override UpgradeType GetUpgradeType()
        {
            // Health is tested first and only matches when positive. The groups after it match any
            // non-zero value.
            if (playerHealth > 0)
            {
                return UpgradeType.StatsHealth;
            }
            else
            if (Mathf.Abs(pointShootingCooldown) > 0 ||
                Mathf.Abs(pointShootingDamageModifier) > 0 ||
                Mathf.Abs(pointShootingTaps) > 0 ||
                Mathf.Abs(pointShootingDuration) > 0)
            {
                return UpgradeType.StatsTapToFire;
            }
            else
            if (Mathf.Abs(scanAccuracyModifier) > 0 ||
                Mathf.Abs(scanTimeSpeed) > 0 ||
                Mathf.Abs(scanCooldown) > 0 ||
                Mathf.Abs(scanDamageModifier) > 0 ||
                Mathf.Abs(scanWeakSpotDamageModifier) > 0 ||
                Mathf.Abs(scanDuration) > 0 ||
                Mathf.Abs(scanModifierDuration) > 0)
            {
                return UpgradeType.StatsScan;
            }
            else
            if (suitUnlock > 0)
            {
                return UpgradeType.StatsSuit;
            }
            
            // A stat node with no stat field set becomes BreakThrough through the base class,
            // whatever its successChanceMin.
            return base.GetUpgradeType();
        }

        /// <summary>
        /// A suit node with suitUnlock exactly 1 reports completed regardless of the player's save.
        /// IsLocked therefore treats its parents and children as unlocked from the start.
        /// </summary>
        public override bool IsCompleted(string entityId)
        {
            if (GetUpgradeType() == UpgradeType.StatsSuit)
            {
                if (suitUnlock == 1)
                    return true;
            }
            
            return base.IsCompleted(entityId);
        }
    }

    /// <summary>
    /// Costume ability node. It unlocks or tunes abilities, and its type comes from the first
    /// non-zero field in GetUpgradeType's order.
    /// </summary>
    public class CostumeNodeData: NodeData
    {

        //parameters unused
        public int param1;

        public int autoscan;
        public int autoscanWeakPoints;
        public int autoscanSurrenderPoints;
        public int autoscanDestructPoints;

        public int hostileResponse;
        public float hostileResponseDuration;
        public float hostileResponseCooldown;
        public float hostileResponseDamageVsEnemies;
        public float hostileResponseDamageVsCovers;

        public int defenseField;
        public float defenseFieldDuration;
        public float defenseFieldHP;
        public float defenseFieldCooldown;
        public int defenseFieldCapacity;

        public int chargeElectroShot;
        public int chargeCryoShot;
        public int chargeShotChainDamage;
        public float chargeShotProbability;
        public float chargeShotDamage;
        public float chargeShotRadius;

        public int goldenDrones;
        public float goldenDronesDamageMod;
        public float goldenDronesCooldown;
        public int goldenDronesAmmoType;

        public int weaponPowerupUnlock;
        public float weaponPowerupHeatReduction;
        public float weaponPowerupDamage;
        public float weaponPowerupAccuracy;
        public float weaponPowerupRateOfFire;

        public float regenerationRate;


        public int rocketStrikeUnlock;
        public int rocketStrikeRocketsCount;
        public int rocketStrikeTargetsCount;
        public float rocketStrikeDamage;
        public float rocketStrikeCooldown;

        public int pulseWallUnlock;
        public int pulseWallColorIndex;
        public float pulseWallCooldown;
        public float pulseWallCoversDamage;
        public float pulseWallEnemiesDamage;
        public float pulseWallDestructiblesDamage;
        public float pulseWallMovingSpeed;

        /// <summary>
        /// Every field is added, including integer settings such as goldenDronesAmmoType and
        /// pulseWallColorIndex. Weapon and stat nodes, by contrast, use overwrite or max for some
        /// fields.
        /// </summary>
        public override void Sum(NodeData node_)
        {
            CostumeNodeData node = node_ as CostumeNodeData;

            param1 += node.param1;
            autoscan += node.autoscan;
            autoscanWeakPoints += node.autoscanWeakPoints;
            autoscanSurrenderPoints += node.autoscanSurrenderPoints;
            autoscanDestructPoints += node.autoscanDestructPoints;

            hostileResponse += node.hostileResponse;
            hostileResponseDuration += node.hostileResponseDuration;
            hostileResponseCooldown += node.hostileResponseCooldown;
            hostileResponseDamageVsEnemies += node.hostileResponseDamageVsEnemies;
            hostileResponseDamageVsCovers += node.hostileResponseDamageVsCovers;

            defenseField += node.defenseField;
            defenseFieldDuration += node.defenseFieldDuration;
            defenseFieldHP += node.defenseFieldHP;
            defenseFieldCooldown += node.defenseFieldCooldown;
            defenseFieldCapacity += node.defenseFieldCapacity;

            chargeElectroShot += node.chargeElectroShot;
            chargeCryoShot += node.chargeCryoShot;
            chargeShotChainDamage += node.chargeShotChainDamage;
            chargeShotProbability += node.chargeShotProbability;
            chargeShotDamage += node.chargeShotDamage;
            chargeShotRadius += node.chargeShotRadius;

            goldenDronesAmmoType += node.goldenDronesAmmoType;
            goldenDrones += node.goldenDrones;
            goldenDronesDamageMod += node.goldenDronesDamageMod;
            goldenDronesCooldown += node.goldenDronesCooldown;

            weaponPowerupUnlock += node.weaponPowerupUnlock;
            weaponPowerupHeatReduction += node.weaponPowerupHeatReduction;
            weaponPowerupDamage += node.weaponPowerupDamage;
            weaponPowerupAccuracy += node.weaponPowerupAccuracy;
            weaponPowerupRateOfFire += node.weaponPowerupRateOfFire;

            regenerationRate += node.regenerationRate;

            rocketStrikeUnlock += node.rocketStrikeUnlock;
            rocketStrikeRocketsCount += node.rocketStrikeRocketsCount;
            rocketStrikeDamage += node.rocketStrikeDamage;
            rocketStrikeTargetsCount += node.rocketStrikeTargetsCount;
            rocketStrikeCooldown += node.rocketStrikeCooldown;

            pulseWallUnlock += node.pulseWallUnlock;
            pulseWallColorIndex += node.pulseWallColorIndex;
            pulseWallCooldown += node.pulseWallCooldown;
            pulseWallCoversDamage += node.pulseWallCoversDamage;
            pulseWallEnemiesDamage += node.pulseWallEnemiesDamage;
            pulseWallDestructiblesDamage += node.pulseWallDestructiblesDamage;
            pulseWallMovingSpeed += node.pulseWallMovingSpeed;

            base.Sum(node_);
        }

        /// <summary>
        /// WeaponIcon here means no tested field is set, and such nodes are left out of the summed
        /// counts.
        /// </summary>
        public override bool ShouldCountThisNode()
        {
            if (GetUpgradeType() == UpgradeType.WeaponIcon)
            {
                return false;
            }

            return base.ShouldCountThisNode();
        }

        public override bool IsCompleted(string entityId)
        {
            return base.IsCompleted(entityId);
        }

        /// <summary>
        /// Returns the type of the first non-zero field in the order below. Declaration order does
        /// not matter, only the order of these tests.
        /// </summary>
        public override UpgradeType GetUpgradeType()
        {
            if (autoscan != 0)
            {
                return UpgradeType.CostumeAutoscan;
            }
            else
            if (autoscanWeakPoints != 0) {
                return UpgradeType.CostumeAutoscanWeakPoints;
            }
            else
            if (autoscanSurrenderPoints != 0) {
                return UpgradeType.CostumeAutoscanSurrenderPoints;
            }
            else
            if (autoscanDestructPoints != 0) {
                return UpgradeType.CostumeAutoscanDestructPoints; 
            }
            else
            if (defenseField != 0) { 
                return UpgradeType.CostumeDefenseFieldUnlock; 
            }
            else
            if (defenseFieldDuration != 0) {
                return UpgradeType.CostumeDefenseFieldDuration;
            }
            else
            if (defenseFieldHP != 0) {
                return UpgradeType.CostumeDefenseFieldHP;
            }
            else
            if (defenseFieldCooldown != 0) { 
                return UpgradeType.CostumeDefenseFieldCooldown;
            }
            else
            if (defenseFieldCapacity != 0) { 
                return UpgradeType.CostumeDefenseFieldCapacity;
            }
            else
            if (hostileResponse != 0) {
                return UpgradeType.CostumeHostileResponseUnlock;
            }
            else
            if (hostileResponseDuration != 0) { 
                return UpgradeType.CostumeHostileResponseDuration;
            }
            else
            if (hostileResponseCooldown != 0) {
                return UpgradeType.CostumeHostileResponseCooldown;
            }
            else
            if (hostileResponseDamageVsEnemies != 0) {
                // Damage against enemies and damage against covers both map to the one
                // CostumeHostileResponseDamage type.
                return UpgradeType.CostumeHostileResponseDamage;
            }
            else
            if (hostileResponseDamageVsCovers != 0) { 
                return UpgradeType.CostumeHostileResponseDamage; 
            }
            else
            if (chargeElectroShot != 0) {
                return UpgradeType.CostumeChargeElectroShot;
            }
            else
            if (chargeCryoShot != 0) {
                return UpgradeType.CostumeChargeCryoShot;
            }
            else
            if (chargeShotChainDamage != 0) {
                return UpgradeType.CostumeChargeShotChainDamage;
            }
            else
            if (chargeShotProbability != 0) {
                return UpgradeType.CostumeChargeShotProbability;
            }
            else
            if (chargeShotDamage != 0) {
                return UpgradeType.CostumeChargeShotDamage;
            }
            else
            if (chargeShotRadius != 0) {
                return UpgradeType.CostumeChargeShotRadius;
            }
            else
            if (successChanceMin < 100)
            {
                return UpgradeType.BreakThrough;
            }
            else
            if (goldenDrones != 0) {
                return UpgradeType.CostumeGoldenDronesUnlock;
            }
            else
            if (goldenDronesDamageMod != 0) {
                return UpgradeType.CostumeGoldenDronesDamage;
            }
            else
            if (goldenDronesCooldown != 0) {
                return UpgradeType.CostumeGoldenDronesCooldown;
            }
            else
            if (goldenDronesAmmoType != 0) {
                return UpgradeType.CostumeGoldenDronesAmmoType;
            }
            else
            if (weaponPowerupUnlock != 0) {
                return UpgradeType.CostumeWeaponPowerupUnlock;
            }
            else
            if (weaponPowerupHeatReduction != 0) {
                return UpgradeType.CostumeWeaponPowerupHeatReduction;
            }
            else
            if (weaponPowerupDamage != 0) {
                return UpgradeType.CostumeWeaponPowerupDamage;
            }
            else
            if (weaponPowerupAccuracy != 0) {
                return UpgradeType.CostumeWeaponPowerupAccuracy;
            }
            else
            if (weaponPowerupRateOfFire != 0) {
                return UpgradeType.CostumeWeaponPowerupRateOfFire;
            }
            else
            if (regenerationRate > 0) {
                return UpgradeType.CostumeRegenerationRate;
            }
            else
            if (rocketStrikeUnlock != 0) {
                return UpgradeType.CostumeRocketStrikeUnlock;
            }
            else
            if (rocketStrikeCooldown != 0) {
                // Rocket strike fields are tested as cooldown, then damage, then rocket count,
                // then target count, which differs from their declaration order.
                return UpgradeType.CostumeRocketStrikeCooldown;
            }
            else
            if (rocketStrikeDamage != 0) {
                return UpgradeType.CostumeRocketStrikeDamage;
            }
            else
            if (rocketStrikeRocketsCount != 0) {
                return UpgradeType.CostumeRocketStrikeRocketsCount;
            }
            else
            if (rocketStrikeTargetsCount != 0) {
                return UpgradeType.CostumeRocketStrikeTargetsCount;
            }
            else
            if (pulseWallUnlock > 0) {
                return UpgradeType.CostumePulseWallUnlock;
            }
            else
            if (pulseWallCooldown != 0) {
                return UpgradeType.CostumePulseWallCooldown;
            }
            else
            if (pulseWallCoversDamage != 0) {
                return UpgradeType.CostumePulseWallCoversDamage;
            }
            else
            if (pulseWallEnemiesDamage != 0) {
                return UpgradeType.CostumePulseWallEnemiesDamage;
            }
            else
            if (pulseWallDestructiblesDamage != 0) {
                return UpgradeType.CostumePulseWallDestructiblesDamage;
            }
            else
            if (pulseWallMovingSpeed != 0) {
                return UpgradeType.CostumePulseWallMovingSpeed;
            }

            // Reached when no tested field is set. param1 and pulseWallColorIndex are never
            // tested, so they alone cannot give a node a type.
            return UpgradeType.WeaponIcon;
        }
    }
    
    
    /// <summary>
    /// Base for all tree nodes. It holds pricing, timing and break-through chance, keeps the parent
    /// and child links, and asks the player's save for completion state.
    /// </summary>
    public abstract class NodeData: BaseData
    {
    	public string nodeId = null;
    	/// <summary>
    	/// Owning tree id, copied into ToString output.
    	/// </summary>
    	public string treeId;   // DO NOT MODIFY - used by game to connect child to parent
    	public string name = null; // Name is used only for tools.
    	public string label = null;

    	/// <summary>
    	/// Up to three parent ids kept as strings. The object links used by IsLocked and IsRoot
    	/// live in _parents.
    	/// </summary>
    	public string parentNode1;
    	public string parentNode2;
    	public string parentNode3;

        public int group = -1;

        /// <summary>
        /// Currency amounts for the node. Only softCurrency is read in this file, by the purchase
        /// search.
        /// </summary>
        public int instantHC = 1;
        public int hardCurrency = 0;
        public int softCurrency = 0;
        public int thirdCurrency = 0;

        public int upgradeTime = 0; // seconds

        /// <summary>
        /// Defaults to 100. Weapon and costume nodes classify as BreakThrough when this is below
        /// 100 and no earlier field in their test order is set.
        /// </summary>
        public float successChanceMin = 100f;
        public float successChanceMax = 100f;

        public int optionalPrice = 50;
        // For visualization only.
        public string description;
        public bool isBlockNode = false; // If not set the node is normal node with completion probablility 100%
        public bool isThirdCurrencyNode = false;

        public bool visited;
     

        /// <summary>
        /// Filled only through AddChild and AddParent. The properties hand out the lists
        /// themselves, so callers can modify them directly.
        /// </summary>
        List<NodeData> _parents = new List<NodeData>(4);
        public List<NodeData> parents
        {
            get { return _parents; }
        }
        List<NodeData> _childs = new List<NodeData>(4);
        public List<NodeData> childs
        {
            get { return _childs; }
        }
        
        /// <summary>
        /// A node with no parents is a root, and IsLocked never reports a root as locked.
        /// </summary>
        public bool IsRoot() { return _parents.Count == 0; }

        /// <summary>
        /// The default type is BreakThrough. StatNodeData falls back to it when no stat field is
        /// set.
        /// </summary>
        public virtual UpgradeType GetUpgradeType()
        {
        	return UpgradeType.BreakThrough;
        }

        /// <summary>
        /// Set from outside by GetMaxUpgrade. summedNodes has a private setter and changes only
        /// through Sum, so both counters are meaningful only on an accumulator node.
        /// </summary>
        public int summedNodesMax { get; set; }

        public int summedNodes { get; private set; }

    	public NodeData()
    	{
            summedNodes = 0;
            summedNodesMax = 0;
        }

        /// <summary>
        /// Counts by the summed node's ShouldCountThisNode, not the accumulator's. Subclasses add
        /// their fields first and then call this.
        /// </summary>
        public virtual void Sum(NodeData node)
        {
            if (node.ShouldCountThisNode())
                summedNodes++;
        }

        public virtual bool ShouldCountThisNode()
        {
            return true;
        }
        
        /// <summary>
        /// Links both directions: node gains this as a parent. The Contains checks mean a repeated
        /// call leaves both lists unchanged.
        /// </summary>
        public void AddChild(NodeData node)
        {
            if (!_childs.Contains(node))
            {
                _childs.Add(node);
            }

            node.AddParent(this);
        }

        private void AddParent(NodeData node)
        {
            if (!_parents.Contains(node))
            {
                _parents.Add(node);
            }
        }

        /// <summary>
        /// Completion is looked up per entity id in the player's upgrades, so the same node can be
        /// completed for one weapon and open for another.
        /// </summary>
        public virtual bool IsCompleted(string entityId)
		{
			return Main.Instance.PlayerInfo.upgrades.IsUpgraded(entityId, this);
		}

        /// <summary>
        /// A node is unlocked when any parent or child is completed for this weapon. Otherwise it
        /// is locked exactly when it has parents. For example, a node with parents A and B, neither
        /// completed, and a completed child C is not locked.
        /// </summary>
        public bool IsLocked(string weapon)
        {
            foreach (var node in parents)
            {
                if (node.IsCompleted(weapon))
                    return false;
            }
            foreach (var node in childs)
            {
                if (node.IsCompleted(weapon))
                    return false;
            }

            return parents.Count > 0;
        }
        
        /// <summary>
        /// Plays the upgrade sound if the sound manager returns one, disposing the handle right
        /// after Play. It then starts the upgrade record in the player's upgrades and returns it.
        /// </summary>
        public UpgradesSave.Upgrade RunUpgrade(string weapon)
        {
			 var sEffect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("upgrade_break_success");
            if (sEffect != null)
            {
                sEffect.Play();
                sEffect.Dispose();
            }

            return Main.Instance.PlayerInfo.upgrades.RunUpgrade(weapon, this);
		}

		/// <summary>
		/// Finishes this node's upgrade for weapon, starting a record first if none exists.
		/// Break-through nodes can grant the HP bonus along the way, and the player is saved at the
		/// end.
		/// </summary>
		public void CompleteUpgrade(string weapon, bool forHC)
		{
			var upgrade = Main.Instance.PlayerInfo.upgrades.GetUpgrade(weapon, this);
			// With no record yet, RunUpgrade creates one, so the bonus and Complete below always
			// have a record to write to.
			if (upgrade == null)
			{
				upgrade = RunUpgrade(weapon);
			}

			if ( GetUpgradeType() == global::UpgradeTreeData.UpgradeType.BreakThrough )
			{
				// The bonus is granted when the break-through succeeds on its first attempt, or
				// when forHC is true. A second ordinary attempt gets nothing, for example, while
				// the same attempt with forHC true still adds 2 HP.
				if (upgrade.numAttempts == 1 || forHC)
				{
					Main.Instance.PlayerInfo.stats.hpFromBTNodes += UpgradeTreeData.BreakThroughHPBonus;
					upgrade.hasAwardedHP = true;
				}
			}

			// The completion is applied before Update and SaveImmediate, so the saved state
			// includes both the completion and any HP bonus.
			upgrade.Complete();
			Main.Instance.PlayerInfo.upgrades.Update(true);
			Main.Instance.PlayerInfo.SaveImmediate();
		}
		
		public override string ToString()
		{
			return "NodeData: " + nodeId + " tree: " + treeId;
		}
		
		/// <summary>
		/// Only weapon nodes carry an upgrade value. Every other node kind returns 0.
		/// </summary>
		public float GetNodeUpgradeValue()
		{
			var node = this as UpgradeTreeData.WeaponNodeData;
			if ( node != null )
			{
				float value = node.GetUpgradeValue();
				return value;
			}
			
			return 0;
		}
		
		/// <summary>
		/// Returns the localized heading for the node's type. Ammo nodes also rewrite label. Types
		/// without a case return an empty string.
		/// </summary>
		public string GetNodeDescription()
		{
			var type = GetUpgradeType();
			
			switch ( type )
			{
				case UpgradeTreeData.UpgradeType.StatsHealth:
                    return Singleton<HdLocalizationManager>.Instance.LocalizeFormat("Health Upgrade");
				case UpgradeTreeData.UpgradeType.StatsScan:
					return Singleton<HdLocalizationManager>.Instance.LocalizeFormat("Scan Upgrade");
				case UpgradeTreeData.UpgradeType.StatsTapToFire:
				{
					// Picks the text for the first non-zero tap-to-fire field, in the order
					// cooldown, damage, duration, taps. These are the same four fields
					// GetUpgradeType tests, though in a different order.
					UpgradeTreeData.StatNodeData node = this as UpgradeTreeData.StatNodeData;
					if ( node.pointShootingCooldown != 0 )
						return Singleton<HdLocalizationManager>.Instance.LocalizeFormat("Focus Mode Cooldown");
					else
					if ( node.pointShootingDamageModifier != 0 )
						return Singleton<HdLocalizationManager>.Instance.LocalizeFormat("Focus Mode Damage");
					else
					if ( node.pointShootingDuration != 0 )
						return Singleton<HdLocalizationManager>.Instance.LocalizeFormat("Focus Mode Duration");
					else
					if ( node.pointShootingTaps != 0 )
						return Singleton<HdLocalizationManager>.Instance.LocalizeFormat("Focus Mode Taps");
				}
				// Leaves the switch and returns an empty string when none of the four fields is
				// set.
				break;
				case UpgradeTreeData.UpgradeType.StatsSuit:
					// suitUnlock 1 gives the white suit name. Any other value reaching this case
					// gives the black suit name.
					return ( this as UpgradeTreeData.StatNodeData ).suitUnlock == 1 ? 
                        Singleton<HdLocalizationManager>.Instance.Localize("White Suit") : 
                        Singleton<HdLocalizationManager>.Instance.Localize("Black Suit");
				case UpgradeTreeData.UpgradeType.WeaponAccuracy:
					return Singleton<HdLocalizationManager>.Instance.LocalizeFormat("Accuracy");
				case UpgradeTreeData.UpgradeType.WeaponAmmoAP:
				case UpgradeTreeData.UpgradeType.WeaponAmmoCryo:
				case UpgradeTreeData.UpgradeType.WeaponAmmoElectro:
				case UpgradeTreeData.UpgradeType.WeaponAmmoExplosive:
				case UpgradeTreeData.UpgradeType.WeaponAmmoIncendiary:
					// Writes the localized ammo name into label as a side effect, or an empty
					// string when there is no ammo type. The returned text is the shared
					// ammunition heading.
					UpgradeTreeData.WeaponNodeData weaponNodeData = this as UpgradeTreeData.WeaponNodeData;
                    var weaponAmmoType = weaponNodeData.GetAmmoType();
                    label = weaponAmmoType == null ? string.Empty : weaponAmmoType.Value.ToLocalizedName();
					return Singleton<HdLocalizationManager>.Instance.LocalizeFormat("Ammuntion");
				case UpgradeTreeData.UpgradeType.WeaponDamage:
					return Singleton<HdLocalizationManager>.Instance.Localize("loc_weapon_damage");
				case UpgradeTreeData.UpgradeType.WeaponAmmoExplosiveRadius:
					return Singleton<HdLocalizationManager>.Instance.Localize("Damage Radius");
				case UpgradeTreeData.UpgradeType.WeaponAmmoVelocity:
					return Singleton<HdLocalizationManager>.Instance.Localize("Projectile speed");
				case UpgradeTreeData.UpgradeType.WeaponDamageVsCovers:
					return Singleton<HdLocalizationManager>.Instance.Localize("Damage Vs Covers");
				case UpgradeTreeData.UpgradeType.WeaponOverheatCooldown:
					return Singleton<HdLocalizationManager>.Instance.Localize("Cooling Efficiency");
				case UpgradeTreeData.UpgradeType.WeaponHeatPerShot:
					return Singleton<HdLocalizationManager>.Instance.Localize("Heat per shot");
				case UpgradeTreeData.UpgradeType.WeaponOverheatReduce:
					return Singleton<HdLocalizationManager>.Instance.Localize("Heat Reduction");
				case UpgradeTreeData.UpgradeType.WeaponRateOfFire:
					return Singleton<HdLocalizationManager>.Instance.Localize("loc_weapon_rate_of_fire");
				case UpgradeTreeData.UpgradeType.BreakThrough:
					return Singleton<HdLocalizationManager>.Instance.Localize("Breakthrough Node");
				case UpgradeTreeData.UpgradeType.CostumeAutoscan:
					return Singleton<HdLocalizationManager>.Instance.Localize("Unlock Autoscan");
				case UpgradeTreeData.UpgradeType.CostumeAutoscanWeakPoints:
					return Singleton<HdLocalizationManager>.Instance.Localize("Autoscan Weak Points");
				case UpgradeTreeData.UpgradeType.CostumeAutoscanSurrenderPoints:
					return Singleton<HdLocalizationManager>.Instance.Localize("Autoscan Surrender Points");
				case UpgradeTreeData.UpgradeType.CostumeAutoscanDestructPoints:
					return Singleton<HdLocalizationManager>.Instance.Localize("Autoscan Destruct Points");
				case UpgradeTreeData.UpgradeType.CostumeDefenseFieldUnlock:
					return Singleton<HdLocalizationManager>.Instance.Localize("Unlock Defense Field");
				case UpgradeTreeData.UpgradeType.CostumeDefenseFieldDuration:
					return Singleton<HdLocalizationManager>.Instance.Localize("Defense Field Duration");
				case UpgradeTreeData.UpgradeType.CostumeDefenseFieldHP:
					return Singleton<HdLocalizationManager>.Instance.Localize("Defense Field HP");
				case UpgradeTreeData.UpgradeType.CostumeDefenseFieldCooldown:
					return Singleton<HdLocalizationManager>.Instance.Localize("Defense Field Cooldown");
				case UpgradeTreeData.UpgradeType.CostumeDefenseFieldCapacity:
					return Singleton<HdLocalizationManager>.Instance.Localize("Defense Field Capacity");
				case UpgradeTreeData.UpgradeType.CostumeHostileResponseUnlock:
					return Singleton<HdLocalizationManager>.Instance.Localize("Unlock Hostile Response");
				case UpgradeTreeData.UpgradeType.CostumeHostileResponseDuration:
					return Singleton<HdLocalizationManager>.Instance.Localize("Hostile Response Duration");
				case UpgradeTreeData.UpgradeType.CostumeHostileResponseCooldown:
					return Singleton<HdLocalizationManager>.Instance.Localize("Hostile Response Cooldown");
				case UpgradeTreeData.UpgradeType.CostumeHostileResponseDamage:
					return Singleton<HdLocalizationManager>.Instance.Localize("Hostile Response Damage");
				case UpgradeTreeData.UpgradeType.CostumeChargeElectroShot:
					return Singleton<HdLocalizationManager>.Instance.Localize("Unlock Charge Electro Shot");
				case UpgradeTreeData.UpgradeType.CostumeChargeCryoShot:
					return Singleton<HdLocalizationManager>.Instance.Localize("Unlock Charge Cryo Shot");
				case UpgradeTreeData.UpgradeType.CostumeChargeShotChainDamage:
					return Singleton<HdLocalizationManager>.Instance.Localize("Charge Shot Chain Damage");
				case UpgradeTreeData.UpgradeType.CostumeChargeShotProbability:
					return Singleton<HdLocalizationManager>.Instance.Localize("Charge Shot Chance");
				case UpgradeTreeData.UpgradeType.CostumeChargeShotDamage:
					return Singleton<HdLocalizationManager>.Instance.Localize("Charge Shot Damage");
				case UpgradeTreeData.UpgradeType.CostumeChargeShotRadius:
					return Singleton<HdLocalizationManager>.Instance.Localize("Charge Shot Radius");
				case UpgradeTreeData.UpgradeType.CostumeGoldenDronesUnlock:
					return Singleton<HdLocalizationManager>.Instance.Localize("Unlock Drone Strike");
				case UpgradeTreeData.UpgradeType.CostumeGoldenDronesDamage:
					return Singleton<HdLocalizationManager>.Instance.Localize("Drone Damage");
				case UpgradeTreeData.UpgradeType.CostumeGoldenDronesCooldown:
					return Singleton<HdLocalizationManager>.Instance.Localize("Drone Cooldown ");
				case UpgradeTreeData.UpgradeType.CostumeGoldenDronesAmmoType:
					return Singleton<HdLocalizationManager>.Instance.Localize("Drone Ammo");
				case UpgradeTreeData.UpgradeType.CostumeWeaponPowerupUnlock:
					return Singleton<HdLocalizationManager>.Instance.Localize("Unlock Weapon Powerup");
				case UpgradeTreeData.UpgradeType.CostumeWeaponPowerupHeatReduction:
					return Singleton<HdLocalizationManager>.Instance.Localize("Heat Reduction Powerup");
				case UpgradeTreeData.UpgradeType.CostumeWeaponPowerupDamage:
					return Singleton<HdLocalizationManager>.Instance.Localize("Damage Powerup");
				case UpgradeTreeData.UpgradeType.CostumeWeaponPowerupAccuracy:
					return Singleton<HdLocalizationManager>.Instance.Localize("Accuracy Powerup");
				case UpgradeTreeData.UpgradeType.CostumeWeaponPowerupRateOfFire:
					return Singleton<HdLocalizationManager>.Instance.Localize("Rate of Fire Powerup");
				case UpgradeTreeData.UpgradeType.CostumeRegenerationRate:
					return Singleton<HdLocalizationManager>.Instance.LocalizeFormat("Rate of regeneration");
				case UpgradeTreeData.UpgradeType.CostumeRocketStrikeUnlock:
					return Singleton<HdLocalizationManager>.Instance.Localize("Unlock Rocket Strike");
				case UpgradeTreeData.UpgradeType.CostumeRocketStrikeDamage:
					return Singleton<HdLocalizationManager>.Instance.Localize("Rocket Strike damage");
				case UpgradeTreeData.UpgradeType.CostumeRocketStrikeCooldown:
					return Singleton<HdLocalizationManager>.Instance.Localize("Rocket Strike cooldown");
				case UpgradeTreeData.UpgradeType.CostumeRocketStrikeRocketsCount:
					return Singleton<HdLocalizationManager>.Instance.Localize("Rocket Strike rockets count");
				case UpgradeTreeData.UpgradeType.CostumeRocketStrikeTargetsCount:
					return Singleton<HdLocalizationManager>.Instance.Localize("Rocket Strike targets count");
				case UpgradeTreeData.UpgradeType.CostumePulseWallUnlock:
					return Singleton<HdLocalizationManager>.Instance.Localize("Unlock Pulse Wall");
				case UpgradeTreeData.UpgradeType.CostumePulseWallCooldown:
					return Singleton<HdLocalizationManager>.Instance.Localize("Pulse Wall cooldown");
				case UpgradeTreeData.UpgradeType.CostumePulseWallMovingSpeed:
					return Singleton<HdLocalizationManager>.Instance.Localize("Pulse Wall moving speed");
				case UpgradeTreeData.UpgradeType.CostumePulseWallCoversDamage:
					return Singleton<HdLocalizationManager>.Instance.Localize("Pulse Wall damage to covers");
				case UpgradeTreeData.UpgradeType.CostumePulseWallEnemiesDamage:
					return Singleton<HdLocalizationManager>.Instance.Localize("Pulse Wall damage to enemies");
				case UpgradeTreeData.UpgradeType.CostumePulseWallDestructiblesDamage:
					return Singleton<HdLocalizationManager>.Instance.Localize("Pulse Wall damage to debris");
				case UpgradeTreeData.UpgradeType.WeaponCriticalDamage:
					return Singleton<HdLocalizationManager>.Instance.Localize("loc_weapon_critical_damage");
				case UpgradeTreeData.UpgradeType.WeaponCriticalDamageProbablity:
					return Singleton<HdLocalizationManager>.Instance.Localize("loc_weapon_critical_chance");
				case UpgradeTreeData.UpgradeType.WeaponAmmoClipAdd:
					return Singleton<HdLocalizationManager>.Instance.Localize("loc_weapon_ammo_clip_add");
				case UpgradeTreeData.UpgradeType.WeaponReloadTimeAdd:
					return Singleton<HdLocalizationManager>.Instance.Localize("loc_weapon_reload_time");
            }
			
			// Types without a case, WeaponIcon among them, get an empty description.
			return string.Empty;
		}
    }
    #endregion

    
    /// <summary>
    /// Members take implicit consecutive values starting at 0, so inserting or reordering a member
    /// changes the number of every member after it.
    /// </summary>
    public enum UpgradeType
    {
    	WeaponDamage,
    	WeaponAccuracy,
    	WeaponRateOfFire,
    	WeaponOverheatCooldown,
    	WeaponDamageVsCovers,
    	WeaponCriticalDamage,
    	WeaponCriticalDamageProbablity,
    	WeaponAmmoClipAdd,
    	WeaponReloadTimeAdd,

    	StatsScan,
    	StatsTapToFire,
    	StatsHealth,
    	BreakThrough,
    	StatsSuit,
    	WeaponIcon,

    	WeaponAmmoAP,
    	WeaponAmmoCryo,
    	WeaponAmmoElectro,
    	WeaponAmmoExplosive,
    	WeaponAmmoExplosiveRadius,
    	WeaponAmmoIncendiary,
    	WeaponAmmoVelocity,

    	WeaponOverheatReduce,
    	WeaponHeatPerShot,

    	CostumeDefenseFieldUnlock,
    	CostumeDefenseFieldDuration,
    	CostumeDefenseFieldHP,
    	CostumeDefenseFieldCooldown,
    	CostumeDefenseFieldCapacity,

    	CostumeHostileResponseUnlock,
    	CostumeHostileResponseDuration,
    	CostumeHostileResponseCooldown,
    	CostumeHostileResponseDamage,

    	CostumeAutoscan,
    	CostumeAutoscanWeakPoints,
    	CostumeAutoscanSurrenderPoints,
    	CostumeAutoscanDestructPoints,

    	CostumeChargeElectroShot,
    	CostumeChargeCryoShot,
    	CostumeChargeShotChainDamage,
    	CostumeChargeShotProbability,
    	CostumeChargeShotDamage,
    	CostumeChargeShotRadius,

    	CostumeGoldenDronesUnlock,
    	CostumeGoldenDronesDamage,
    	CostumeGoldenDronesCooldown,
    	CostumeGoldenDronesAmmoType,

    	CostumeWeaponPowerupUnlock,
    	CostumeWeaponPowerupHeatReduction,
    	CostumeWeaponPowerupDamage,
    	CostumeWeaponPowerupAccuracy,
    	CostumeWeaponPowerupRateOfFire,

    	CostumeRegenerationRate,

    	CostumeRocketStrikeUnlock,
    	CostumeRocketStrikeRocketsCount,
    	CostumeRocketStrikeTargetsCount,
    	CostumeRocketStrikeDamage,
    	CostumeRocketStrikeCooldown,

    	CostumePulseWallUnlock,
    	CostumePulseWallCooldown,
    	CostumePulseWallCoversDamage,
    	CostumePulseWallEnemiesDamage,
    	CostumePulseWallDestructiblesDamage,
    	CostumePulseWallMovingSpeed,
    }
}
