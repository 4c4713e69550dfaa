/*
 * Holds the ammo, heat and stat multipliers that a WeaponData record gets while a weapon is in
 * use. Init binds the data, computes the multipliers and fills the clip, with launchers adding
 * owned consumables. SetOwner must follow it, because sounds are chosen by owner type and heat
 * cooling asks the owner whether it is in cover. Each Update rebuilds the multipliers from the
 * WeaponModifiers registered through OnModifierAdd and OnModifierDestroy, then cools the weapon.
 * Subclasses call SpentAmmo and AddHeat when firing. OnReloadCompleted moves rounds from the
 * reserve into the clip, and a negative clip or maximum size means unlimited ammo.
 */
using Zenmetor.SoundManager;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public abstract class Weapon : Equippable
{
	/// <summary>
	/// Invoked from AddHeat only when the owner is a Player and heat passes 1.
	/// </summary>
	public Action OnWeaponOverheat;

	/// <summary>
	/// Invoked when heat falls back to 0 after an overheat. A cooldown without a prior overheat
	/// does not invoke it.
	/// </summary>
	public Action OnWeaponCooldown;

	private bool _useOverheatPFX;

	private GameObject _model;

	private Texture2D _modelTexture0;

	private Texture2D _modelTexture1;

	private Texture2D _modelNormalMap0;

	private Texture2D _modelNormalMap1;

	private Texture2D _modelTextureGlowMask0;

	private Texture2D _modelTextureGlowMask1;

	public float accuracyAdd;

	/// <summary>
	/// Starts as an empty delegate, so it can be invoked without a null check.
	/// </summary>
	public System.Action<Weapon, GameObject> onLaunchAmmoObject = delegate(Weapon a, GameObject b)
	{
	};

	protected WeaponData _data;

	private ISoundEffect _shotEffect;

	private ISoundEffect _reloadEffect;

	private ISoundEffect _overheatEffect;
        public bool miniGunReadyToFire;

        public float accuracyMod = 1f;

        public float accuracyPostMod = 1f;

        public float missionspecificAccuracyMod = 1f;

        private List<Material> _glowMaterials = new List<Material>();

        private List<WeaponModifier> _modifiers = new List<WeaponModifier>();

        /// <summary>
        /// Rounds currently in the clip. It stays -1 until Init sets it.
        /// </summary>
        private int _ammo = -1;

        /// <summary>
        /// Reserve rounds outside the clip. It stays -1 until Init fills it to GetMaxAmmo.
        /// </summary>
        private int _totalAmmo = -1;

        private GameObject _modelInstance;

	/// <summary>
	/// Heat from 0 to 1. AddHeat raises it and clamps it at 1, and UpdateOverheat lowers it toward
	/// 0.
	/// </summary>
	private float _heatFactor;

	private float _heatPrevUpdateTime;

	private bool _isOverheat;

	/// <summary>
	/// Latch that lets the robot voice alert play once each time heat rises past 0.8.
	/// </summary>
	private bool playedArnoldOverheatAlert;

	private static Action<Weapon, GameObject> onLaunchAmmoObjectForTutorial;

	public string name
	{
		get
		{
			return this._data.name;
		}
	}

	public WeaponData data
	{
		get
		{
			return this._data;
		}
	}

	public string upgradeTreeId
	{
		get
		{
			return this._data.upgradeTreeId;
		}
	}

	public WeaponData.CartridgeType cartridge
	{
		get
		{
			return this._data.cartridge;
		}
	}

	public WeaponData.Exclusivity exclusiveTo
	{
		get
		{
			return this._data.exclusiveTo;
		}
	}

	public WeaponData.AmmoType ammunition
	{
		get
		{
			return this.ammunitionModifier;
		}
	}

	public WeaponData.OperationType operation
	{
		get
		{
			return this._data.operation;
		}
	}

	public float reloadingTime
	{
		get
		{
			// Example: a base time of 2 s with a 0.75 multiplier gives 1.5 s.
			return this._data.reloadingTime * this.reloadingTimeModifier;
		}
	}

	public float maxAutofireDistance
	{
		get
		{
			return this._data.maxAutofireDistance;
		}
	}

	public float criticalDamage
	{
		get
		{
			return this._data.criticalDamage;
		}
	}

	public int numPellets
	{
		get
		{
			// Example: 8 pellets with a 1.5 multiplier round to 12.
			return Mathf.RoundToInt((float)this._data.numPellets * this.numPelletsModifier);
		}
	}

	public float muzzleVelocity
	{
		get
		{
			return this._data.muzzleVelocity * this.muzzleVelocityModifier;
		}
	}

	public int burstNumShots
	{
		get
		{
			// When the data has no burst count (0 or less), the multiplier itself is the count. A
			// data value of 0 with a multiplier of 3 gives 3 shots, while data 3 with multiplier 2
			// gives 6.
			return Mathf.RoundToInt(this._data.burstNumShots <= 0 ? ((float)this.burstNumShotsModifier) : ((float)this._data.burstNumShots * this.burstNumShotsModifier));
		}
	}

	public float burstRateOfFire
	{
		get
		{
			// Same fallback as burstNumShots: without a data rate, the multiplier is used as the
			// rate.
			return this._data.burstRateOfFire <= 0f ? this.burstRateOfFireModifier : (this._data.burstRateOfFire * this.burstRateOfFireModifier);
		}
	}

	public float rateOfFire
	{
		get
		{
			return this._data.rateOfFire * this.rateOfFireModifier;
		}
	}

	public bool isAutomatic
	{
		get
		{
			return this._data.isAutomatic;
		}
	}

	public bool isSecondary
	{
		get
		{
			// Secondary weapons count their ammo through player consumables; see GetAmmoInClip and
			// SpentAmmo.
			return this.data.GetRange() == WeaponData.RangeType.Secondary;
		}
	}

	public float damageToHumans
	{
		get
		{
			return this._data.damageToHumans * this.damageToHumansModifier;
		}
	}

	public float damageToCovers
	{
		get
		{
			return this._data.damageToCovers * this.damageToCoversModifier;
		}
	}

	public float damageToRobots
	{
		get
		{
			return this._data.damageToRobots * this.damageToRobotsModifier;
		}
	}

	public bool useOverheatPFX
	{
		get
		{
			return this._useOverheatPFX;
		}
		set
		{
			this._useOverheatPFX = value;
		}
	}

	public float shockChance
	{
		get
		{
			return this._data.shockChance * this.shockChanceModifier;
		}
	}

	public float shockDPS
	{
		get
		{
			return this._data.shockDPS * this.shockDPSModifier;
		}
	}

	public float shockDuration
	{
		get
		{
			return this._data.shockDuration * this.shockDurationModifier;
		}
	}

	public IShooter owner
	{
		get;
		private set;
	}

	public void PrecacheWeaponModelForPlayer()
	{
	}

	public void RepositionPrecachedWeaponModelForPlayer()
	{
	}

	public void SetOwner(IShooter shooter)
	{
		// SetupSound branches on the owner's type, so the sounds have to be picked again whenever
		// the owner changes.
		this.owner = shooter;
		this.SetupSound();
	}

	public virtual Weapon Init(WeaponData data)
	{
		// UpdateModifiers must run before the clip is filled, because GetAmmoClipSize uses
		// ammoClipModifier, which stays at its default until UpdateModifiers sets it.
		this._data = data;
		this._data.RefreshUpgrades();
		this.UpdateModifiers();
		this._ammo = this.GetAmmoClipSize();
		if (data.type == WeaponData.Type.Launcher)
		{
			string id = data.id;
			// Launchers start with one clip plus every owned consumable whose key matches the
			// weapon id.
			int ownedCount = 0;
			Dictionary<string, int>.Enumerator enumerator = Main.Instance.PlayerInfo.consumables.GetConsumables().GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<string, int> current = enumerator.Current;
					if (current.Key == id)
					{
						ownedCount += current.Value;
					}
				}
			}
			finally
			{
				((IDisposable)enumerator).Dispose();
			}
			this._ammo += ownedCount;
		}
		// The reserve starts full. An unlimited weapon gets -1.
		this._totalAmmo = this.GetMaxAmmo();
		return this;
	}

	/// <summary>
	/// Player shots use the player-specific sound if one is set; squad mates share one fixed
	/// effect; any other shot, a player's without a sound of its own too, uses the data's shot
	/// sound. The reload sound is set up for every owner.
	/// </summary>
	private void SetupSound()
	{
		if ((object)this.owner is Player && !string.IsNullOrEmpty(this._data.playerWeaponShotSound))
		{
			this._shotEffect = SoundManager.Instance.GetEffect(this._data.playerWeaponShotSound);
		}

        else if ((object)this.owner is GenericFighter)
        {
            this._shotEffect = SoundManager.Instance.GetEffect("SquadMateWeapon1");
        }

        else if (this._data.shotSound != string.Empty)
        {
            this._shotEffect = SoundManager.Instance.GetEffect(this._data.shotSound);
        }
        if (this._data.reloadingSound != string.Empty)
		{
			this._reloadEffect = SoundManager.Instance.GetEffect(this._data.reloadingSound);
		}
	}

	public virtual GameObject InstantiateModel()
	{
		// Clones the lazily loaded model and keeps the instance for this weapon.
		this._modelInstance = (UnityEngine.Object.Instantiate(this.model) as GameObject);
		Singleton<HdShaderManager>.Instance.ApplyShaders_r(this._modelInstance);
		return this._modelInstance;
	}

	/// <summary>
	/// Returns the first modifier of type T in the order the modifiers were added, or null if none
	/// matches.
	/// </summary>
	public WeaponModifier GetModifier<T>() where T : WeaponModifier
	{
		foreach (WeaponModifier current in this._modifiers)
		{
			if ((object)current is T)
			{
				return current;
			}
		}
		return null;
	}

	public void OnModifierAdd(WeaponModifier modifier)
	{
		this._modifiers.Add(modifier);
	}

	public void OnModifierDestroy(WeaponModifier modifier)
	{
		this._modifiers.Remove(modifier);
	}

	/// <summary>
	/// Resets every multiplier to 1 and then multiplies in each modifier. Update calls this every
	/// frame, so the reset keeps the factors from compounding from one frame to the next. Example:
	/// modifiers with damage factors 1.2 and 1.5 give 1.8 every frame.
	/// </summary>
	private void UpdateModifiers()
	{
		this.ammunitionModifier = this._data.ammunition;
		this.reloadingTimeModifier = 1f;
		this.criticalMultiplierModifier = 1f;
		this.accuracyModifier = 1f;
		this.numPelletsModifier = 1f;
		this.muzzleVelocityModifier = 1f;
		this.damageToHumansModifier = 1f;
		this.damageToCoversModifier = 1f;
		this.damageToRobotsModifier = 1f;
		this.shockChanceModifier = 1f;
		this.shockDPSModifier = 1f;
		this.shockDurationModifier = 1f;
		this.rateOfFireModifier = 1f;
		this.burstNumShotsModifier = 1f;
		this.burstRateOfFireModifier = 1f;
		this.maxAmmoModifier = 1f;
		this.ammoClipModifier = 1f;
		this.heatReduceSpeedModifier = 1f;
		this.heatPerShotModifier = 1f;
		// These start from the owner-chosen sounds. Because Update reruns this method, sounds set
		// later by SetOwner appear on the next frame.
		this.shotEffect = this._shotEffect;
		this.reloadEffect = this._reloadEffect;
		if (this._modifiers.Count > 0)
		{
			foreach (WeaponModifier current in this._modifiers)
			{
				WeaponData.AmmoType? ammunitionModifier = current.GetAmmunitionModifier();
				// A modifier replaces the ammunition only if it accepts the value left by the data
				// or by earlier modifiers, so several overrides can chain in list order.
				if (ammunitionModifier.HasValue && current.CanOverrideAmmunition(this.ammunitionModifier))
				{
					this.ammunitionModifier = current.GetAmmunitionModifier().Value;
				}
				// The last modifier that supplies a shot sound wins.
				if ((object)current.GetShotEffect() != null)
				{
					this.shotEffect = current.GetShotEffect();
				}
				this.reloadingTimeModifier *= current.GetReloadingTimeModifier();
				this.criticalMultiplierModifier *= current.GetCriticalMultiplierModifier();
				this.accuracyModifier *= current.GetAccuracyModifier();
				this.numPelletsModifier *= (float)current.GetNumPelletsModifier();
				this.muzzleVelocityModifier *= current.GetMuzzleVelocityModifier();
				this.damageToHumansModifier *= current.GetDamageToHumansModifier();
				this.damageToCoversModifier *= current.GetDamageToCoversModifier();
				this.damageToRobotsModifier *= current.GetDamageToRobotsModifier();
				this.shockChanceModifier *= current.GetShockChanceModifier();
				this.shockDPSModifier *= current.GetShockDPSModifier();
				this.shockDurationModifier *= current.GetShockDurationModifier();
				this.rateOfFireModifier *= current.GetRateOfFireModifier();
				this.burstNumShotsModifier *= (float)current.GetBurstNumShotsModifier();
				this.burstRateOfFireModifier *= current.GetBurstRateOfFireModifier();
				this.maxAmmoModifier *= (float)current.GetMaxAmmoModifier();
				this.ammoClipModifier *= (float)current.GetAmmoClipModifier();
				this.heatReduceSpeedModifier *= current.GetHeatReduceSpeedModifier();
				this.heatPerShotModifier *= current.GetHeatPerShotModifier();
			}
		}
	}

	public void SwitchCustomModifier(string modifierName, bool enable)
	{
	}

	public virtual void OnDraw()
	{
	}

	public virtual void OnHide()
	{
	}

	public virtual void SetupModel(GameObject model1, GameObject model2)
	{
	}

	public virtual void OnReloadBegins()
	{
	}

	public virtual void OnReloadCycle()
	{
	}

	public virtual void OnReloadCompleted()
	{
		// Pools the clip and reserve, then refills the clip from the pool. Example: clip size 30,
		// 5 in the clip and 100 in reserve gives a pool of 105, a clip of 30 and a reserve of 75.
		// With 2 in the clip and 10 in reserve, the clip gets all 12 and the reserve drops to 0.
		if (this.GetMaxAmmo() > 0)
		{
			this._totalAmmo += this._ammo;
			this._ammo = ((this.GetAmmoClipSize() > this._totalAmmo) ? this._totalAmmo : this.GetAmmoClipSize());
			this._totalAmmo -= this._ammo;
		}
		else
		{
			// With an unlimited reserve, the clip is simply refilled to its size.
			this._ammo = this.GetAmmoClipSize();
		}
        // Player owners also clear their pending per-pellet shotgun reload state.
        if (owner != null && owner is Player)
            (owner as Player).ClearLeverActionShotgunPelletsToReload();
	}

	public virtual void ResetAnimations()
	{
	}

	public virtual int GetMaxAmmo()
	{
		// An unlimited clip makes the reserve unlimited as well. Otherwise the result is the
		// scaled data maximum, never below -1; for example, 120 with a 1.5 multiplier gives 180.
		if (this.GetAmmoClipSize() < 0)
		{
			return -1;
		}
		return Mathf.Max(Mathf.RoundToInt((float)this._data.maxAmmo * this.maxAmmoModifier), -1);
	}

	public virtual int GetAmmoInBackpack()
	{
		return this._totalAmmo;
	}

	public virtual void AddTotalAmmo(int ammo)
	{
		// Unlimited reserves ignore pickups. Otherwise the reserve is capped at the maximum: 170 +
		// 30 with a maximum of 180 gives 180.
		if (this.GetMaxAmmo() < 0)
		{
			return;
		}
		this._totalAmmo = Mathf.Min(this._totalAmmo + ammo, this.GetMaxAmmo());
	}

	public virtual int GetAmmoInClip()
	{
		// Secondary weapons report the player's consumable count instead of the clip counter.
		if (this.isSecondary)
		{
			return Main.Instance.PlayerInfo.consumables.GetConsumableCount(this.data.id);
		}
		return this._ammo;
	}

	public bool IsAmmoInfinite()
	{
		// Checks the raw data values, not the modifier-scaled sizes.
		return this._data.ammoClip < 0 || this._data.maxAmmo < 0;
	}

	public virtual int GetAmmoClipSize()
	{
		// Scaled clip size, clamped so every negative result becomes -1. Example: -1 × 2 gives -2,
		// which becomes -1, so the clip stays unlimited.
		return Mathf.Max(Mathf.RoundToInt((float)this._data.ammoClip * this.ammoClipModifier), -1);
	}

	public virtual void AddAmmo(int ammo)
	{
		if (this.GetAmmoClipSize() < 0)
		{
			return;
		}
		// Capped at the clip size. Unlimited clips are left untouched.
		this._ammo = Mathf.Min(this._ammo + ammo, this.GetAmmoClipSize());
	}

	protected virtual void SpentAmmo(int ammo)
	{
		// The clip never goes below 0: spending 3 rounds with 2 left leaves 0.
		if (!this.IsAmmoInfinite())
		{
			if (this._ammo >= ammo)
			{
				this._ammo -= ammo;
			}
			else
			{
				this._ammo = 0;
			}
		}
		// Secondary launchers also use up one consumable per call once the first tutorial is
		// complete, whatever the round count. Three launcher ids each add to their own mission
		// statistic.
		if (this.data.GetRange() == WeaponData.RangeType.Secondary && this.data.type == WeaponData.Type.Launcher && Tutorial.IsTutorial1Completed())
		{
			Main.Instance.PlayerInfo.consumables.ChangeConsumableCount(this.data.id, -1);
			if (this.data.id.Equals("LAUNCHER_EMP"))
			{
				Main.Instance.Statistics.missionStatistics.empsUsed++;
			}
			else if (this.data.id.Equals("LAUNCHER_G52"))
			{
				Main.Instance.Statistics.missionStatistics.grenadesUsed++;
			}
			else if (this.data.id.Equals("LAUNCHER_R52"))
			{
				Main.Instance.Statistics.missionStatistics.rocketsUsed++;
			}
		}
	}

	public bool IsAmmoEmpty()
	{
		// GetTotalAmmo includes the reserve, so the weapon counts as empty only when both the
		// reserve and the clip are at 0.
		return !this.IsAmmoInfinite() && this.GetAmmoInBackpack() == 0 && this.GetTotalAmmo() == 0;
	}

	public int GetTotalAmmo()
	{
		return this.GetAmmoInBackpack() + this.GetAmmoInClip();
	}

	public int GetTotalAmmoMax()
	{
		return this.GetMaxAmmo() + this.GetAmmoClipSize();
	}

	public float GetAmmoLeftPercent()
	{
		// Example: 60 rounds held out of 30 + 90 possible gives 50.
		return (float)this.GetTotalAmmo() / (float)this.GetTotalAmmoMax() * 100f;
	}

	protected void AddHeat(int shots)
	{
		// Example: 0.05 heat per shot with a multiplier of 1 over 3 shots adds 0.15. Passing 1
		// marks the weapon overheated and clamps heat at 1, so each later call that pushes it past
		// 1 fires the sound and event again.
		this._heatFactor += this._data.heatPerShot * this.heatPerShotModifier * (float)shots;
		if (this._heatFactor > 1f)
		{
			this._isOverheat = true;
			this._heatFactor = 1f;
			if ((object)this.owner is Player)
			{
				if ((object)this._overheatEffect == null)
				{
					this._overheatEffect = SoundManager.Instance.GetEffect("rbc_overheat_weapon");
				}
				if ((object)this._overheatEffect != null)
				{
					this._overheatEffect.Play();
				}
				if (this.OnWeaponOverheat != null)
				{
					this.OnWeaponOverheat.Invoke();
				}
			}
		}
	}

	public void UpdateOverheat()
	{
		// Cools heat by the time elapsed since the last call multiplied by the current cooling
		// speed. Example: 0.5 s at 0.4 per second lowers heat from 0.6 to 0.4.
		float d = Time.time - this._heatPrevUpdateTime;
		this._heatFactor = Mathf.MoveTowards(this._heatFactor, 0f, d * this.GetHeatReduceSpeed());
		this._heatPrevUpdateTime = Time.time;
		// The overheated state lasts until heat reaches exactly 0, not merely until it drops below
		// 1.
		if (this._heatFactor <= 0f)
		{
			if (this._isOverheat && this.OnWeaponCooldown != null)
			{
				this.OnWeaponCooldown.Invoke();
			}
			this._isOverheat = false;
		}
		foreach (Material current in this._glowMaterials)
		{
			// Glow follows the square root of heat, so it brightens early: heat 0.25 gives glow
			// 0.5.
			current.SetFloat("_AlphaIntensity", 1f);
			current.SetFloat("_GlowIntensity", Mathf.Pow(this._heatFactor, 0.5f));
		}

        if ( owner is Player && Main.Instance.Nui.hud != null )
        {
            Main.Instance.Nui.hud.UpdateOverheat(this._heatFactor);

            // Robot players hear the alert once when heat rises above 0.8, and it re-arms when
            // heat falls back to 0.8 or below.
            if (( owner as Player ).isRobot)
            {
                if (this._heatFactor > 0.8f && !playedArnoldOverheatAlert)
                {
                    playedArnoldOverheatAlert = true;
                    App.Instance.PlayArnoldVoiceOver("ArnoldOverheat", transform.position, App.VOPlayMethod.Normal);
                }
                else if (this._heatFactor <= 0.8f)
                    playedArnoldOverheatAlert = false;
            }
        }
    }

	private float GetHeatReduceSpeed()
	{
		// An overheated weapon cools at its overheat speed and otherwise at its usual speed. The
		// rate is then scaled by the modifier and, in cover, by the cover multiplier.
		float num = (!this._isOverheat) ? this._data.heatReduceSpeedUsual : this._data.heatReduceSpeedOverheat;
		num *= this.heatReduceSpeedModifier;
		// This reads owner, so SetOwner must run before Update cools the weapon.
		if (this.owner.IsInCover())
		{
			num *= this._data.heatReduceSpeedInCoverMultiplier;
		}
		return num;
	}

	public float GetOverheatReduceTimeLeft()
	{
		// Uses the current cooling speed. Example: heat 0.6 at 0.3 per second gives 2 s.
		return this._heatFactor / this.GetHeatReduceSpeed();
	}

	public float GetHeatFactor()
	{
		return this._heatFactor;
	}

	public bool IsOverheat()
	{
		return this._isOverheat;
	}

	public bool IsMiniGunReadyToFire()
	{
		// Weapons other than the minigun are always ready. The minigun depends on the
		// miniGunReadyToFire flag.
		return this.data.type != WeaponData.Type.Minigun || this.miniGunReadyToFire;
	}

	public virtual bool IsExplosive()
	{
		return false;
	}

	public virtual float GetSpreadAngle()
	{
		return 1f;
	}

	public virtual float GetRateOfFire()
	{
		return this._data.rateOfFire * this.rateOfFireModifier;
	}

	public virtual float GetTimeToNextShot()
	{
		return 0f;
	}

	public virtual float GetExplosionRadius()
	{
		return 0f;
	}

	public bool IsShooting()
	{
		// Both checks return false in this class, so only subclasses that override them can report
		// shooting.
		return this.CanShoot() && this.IsTriggered();
	}

	public virtual bool CanShoot()
	{
		return false;
	}

	public virtual bool IsTriggered()
	{
		return false;
	}

	public virtual Transform GetMuzzle(int barrelID)
	{
		return base.transform;
	}

	public void DisposeAudio()
	{
		if ((object)this._shotEffect != null)
		{
			this._shotEffect.Dispose();
		}
		if ((object)this._reloadEffect != null)
		{
			this._reloadEffect.Dispose();
		}
		if ((object)this._overheatEffect != null)
		{
			this._overheatEffect.Dispose();
		}
		// Clearing the references keeps repeated calls from disposing the same effect twice.
		// AddHeat fetches the overheat sound again on demand.
		this._shotEffect = null;
		this._reloadEffect = null;
		this._overheatEffect = null;
	}

	public bool IsUpgradeComplete(string id)
	{
		// The dictionary indexer throws if upgradeTreeId has no tree. A missing node counts as not
		// completed.
		UpgradeTreeData upgradeTreeData = Main.Instance.Data.upgradeTrees[this.upgradeTreeId];
		UpgradeTreeData.NodeData node = upgradeTreeData.GetNode(id);
		return node != null && node.IsCompleted(this.name);
	}

	protected virtual void OnDestroy()
	{
		this._model = null;
		this._modelTexture0 = null;
		this._modelTexture1 = null;
		this._modelNormalMap0 = null;
		this._modelNormalMap1 = null;
        this.DisposeAudio();
	}

	protected virtual void Update()
	{
		// Modifiers are rebuilt before cooling, so the cooling speed uses this frame's
		// heatReduceSpeedModifier.
		this.UpdateModifiers();
		this.UpdateOverheat();
	}

	public Texture2D modelTexture0
    {
		get
        {
			// Loaded on first access and cached. Unity's null check also treats a destroyed
			// texture as null, so the texture is loaded again in that case.
			if (this._modelTexture0 == null)
            {
				this._modelTexture0 = this._data.GetModelTexture(0);
			}
			return this._modelTexture0;
		}
	}

	public Texture2D modelTexture1
    {
		get
        {
			if (this._modelTexture1 == null)
            {
				this._modelTexture1 = this._data.GetModelTexture(1);
			}
			return this._modelTexture1;
		}
	}

	public Texture2D modelNormalMap0
    {
		get
        {
			if (this._modelNormalMap0 == null)
            {
				this._modelNormalMap0 = this._data.GetModelTextureNormalMap(0);
			}
			return this._modelNormalMap0;
		}
	}

	public Texture2D modelNormalMap1
    {
		get
        {
			if (this._modelNormalMap1 == null)
            {
				this._modelNormalMap1 = this._data.GetModelTextureNormalMap(1);
			}
			return this._modelNormalMap1;
		}
	}

	public Texture2D modelTextureGlowMask0
    {
		get
        {
			if (this._modelTextureGlowMask0 == null)
            {
				this._modelTextureGlowMask0 = this._data.GetModelTextureGlowMask(0);
			}
			return this._modelTextureGlowMask0;
		}
	}

	public Texture2D modelTextureGlowMask1
    {
		get
        {
			if (this._modelTextureGlowMask1 == null)
            {
				this._modelTextureGlowMask1 = this._data.GetModelTextureGlowMask(1);
			}
			return this._modelTextureGlowMask1;
		}
	}

	public GameObject model
    {
		get
        {
			if (this._model == null)
            {
				// Fetched once from the pool by weapon id. The assert reports an id that failed to
				// load.
				this._model = Singleton<CharacterPool>.Instance.GetLoadedItem(this.data.id);
				HdDebug.Assert(this._model != null, "Cannot load weapon " + this.data.id);
			}
			return this._model;
		}
	}

	public Color modelGlowColor
    {
		get
        {
			// An empty string gives white. Otherwise the string must hold four comma-separated
			// numbers in invariant-culture form, for red, green, blue and alpha.
			if (this._data.modelGlowColor == string.Empty)
            {
				return Color.white;
			}
			string[] separator = new string[]
            {
				","
			};
			string[] array = Util.Split(this._data.modelGlowColor, separator);
			// Example: "1,0.5,0,1" gives opaque orange. Any other part count logs a warning and
			// gives white.
			if (array.Length == 4)
            {
				return new Color((float)Convert.ToDouble(array[0], CultureInfo.InvariantCulture), (float)Convert.ToDouble(array[1], CultureInfo.InvariantCulture), (float)Convert.ToDouble(array[2], CultureInfo.InvariantCulture), (float)Convert.ToDouble(array[3], CultureInfo.InvariantCulture));
			}
			UnityEngine.Debug.LogWarning("Wrong color defined (" + this._data.modelGlowColor + ") for weapon " + this._data.modelPath);
			return Color.white;
		}
	}

	public float accuracy
    {
		get
        {
			// A weapon without data reports 0.5.
			if (this._data == null)
            {
				return 0.5f;
			}
			// The additive bonus is applied after the first multiplier but before the others.
			// Example: (1 × 0.8 + 0.1) × 1 × 0.9 × 1 gives 0.81.
			return (this.accuracyMod * this._data.accuracy + this.accuracyAdd) * this.accuracyPostMod * this.accuracyModifier * this.missionspecificAccuracyMod;
		}
	}

	public float accuracyRunning
    {
		get
        {
			return this.accuracy;
		}
	}

        /// <summary>
        /// These values are set only by UpdateModifiers and are 1 (or the data's ammunition type)
        /// when no modifiers are attached.
        /// </summary>
        public WeaponData.AmmoType ammunitionModifier { get; private set; }

        public float reloadingTimeModifier { get; private set; }

        public float criticalMultiplierModifier { get; private set; }

        public float accuracyModifier { get; private set; }

        public float numPelletsModifier { get; private set; }

        public float muzzleVelocityModifier { get; private set; }

        public float damageToHumansModifier { get; private set; }

        public float damageToCoversModifier { get; private set; }

        public float damageToRobotsModifier { get; private set; }

        public float shockChanceModifier { get; private set; }

        public float shockDPSModifier { get; private set; }

        public float shockDurationModifier { get; private set; }

        public float rateOfFireModifier { get; private set; }

        public float burstNumShotsModifier { get; private set; }

        public float burstRateOfFireModifier { get; private set; }

        public float maxAmmoModifier { get; private set; }

        public float ammoClipModifier { get; private set; }

        public ISoundEffect shotEffect { get; private set; }

        public ISoundEffect reloadEffect { get; private set; }

        public float heatReduceSpeedModifier { get; private set; }

        public float heatPerShotModifier { get; private set; }
}
