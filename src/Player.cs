/*
 * Drives the player-controlled character on top of Human: each frame it reads HUD input to move
 * between cover states, casts rays from the HUD sight to fill shootingTo, shootingToObject and
 * shootingToCharacter for the base firing code, and picks animator speeds, hand blend and look
 * weights. Setup runs in order: the constructor calls Init(null), then InitFromData copies the
 * PlayerData component and calls PostInit, which fills the inventory, registers with the HUD and
 * hooks weapon and spawn events. State callbacks (OnEnter, OnUpdate, OnLeave,
 * OnBaseLayerTransitionStarted) from the base state machine handle reload, weapon change, fidget,
 * path events and melee. Secondary fire mode swaps to the weapon's secondaryWeaponId and caches
 * the primary id and type, and several checks such as HasEquippedSniper read that cache. Melee
 * moves the character into a first-person view parented to the camera, and StopMeleeAttack
 * restores it to mParent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Player : Human
{
    public const float fireDelaySec = 0.01f;
    /// <summary>
    /// Seconds a candidate under the sniper sight must stay there before Update promotes it to the
    /// locked guidance target; at 60 fps that is about 15 frames of guidanceLockOnTimer growth.
    /// </summary>
    private const float GuidanceTargetLockOnDuration = 0.25f;
    /// <summary>
    /// Seconds the locked guidance target may stay off the sight (nextGuidanceTarget differing from
    /// it) before Update drops the lock; the timer resets to 0 on any frame where they match again.
    /// </summary>
    private const float GuidanceTargetLostLockDuration = 1.0f;

    /// <summary>
    /// These tuning fields start with the defaults shown; InitFromData replaces every one of them
    /// with the value from the PlayerData component on the same GameObject.
    /// </summary>
    [NonSerialized]
    public float fireStateSpeedCoeff = 0.5f;
    [NonSerialized]
    public float runningSpeedCoeff = 2.0f;
    [NonSerialized]
    public float fireStateDelaySec = 0.4f;
    [NonSerialized]
    public string[] footStepSound;
    /// <summary>
    /// groundTrigger and the two foot colliders are only used when all three are set; collisions
    /// between them and the player's own collider are then ignored.
    /// </summary>
    [NonSerialized]
    public GameObject groundTrigger;
    [NonSerialized]
    public GameObject leftFootCollider;
    [NonSerialized]
    public GameObject rightFootCollider;
    /// <summary>
    /// Update sets this flare's brightness from how directly the camera looks against the flare's
    /// up axis, multiplied by a sine pulse between rearLightBrightnessFrom and
    /// rearLightBrightnessTo.
    /// </summary>
    [NonSerialized]
    public LensFlare rearLightFlare;
    [NonSerialized]
    public float rearLightBrightnessFrom = 0.7f;
    [NonSerialized]
    public float rearLightBrightnessTo = 1.0f;
    [NonSerialized]
    public float rearLightBrightnessFreq = 5.0f;
    /// <summary>
    /// Renderers that SetToFirstPerson hides (all but hand meshes) when entering first-person melee
    /// and that StopMeleeAttack enables again.
    /// </summary>
    [NonSerialized]
    public Renderer[] renderersToSetMaterial;
    [NonSerialized]
    public float missionFinalFade = 0.46f;
    [NonSerialized]
    public float pointShootingAnimatorSpeedFactor = 10.0f;
    [NonSerialized]
    public float pointShootingTimeSpeedFactor = 5.0f;
    /// <summary>
    /// Created in the constructor with this player as owner; Consume forwards item names to it.
    /// </summary>
    public PlayerConsumables consumables {get; private set;}

    /// <summary>
    /// Animator parameter IDs computed once for the whole class; SetAnimatorHashes copies the same
    /// parameters by name when the animator is replaced.
    /// </summary>
    private static int _lookXHash = Animator.StringToHash("lookX");
    private static int _lookYHash = Animator.StringToHash("lookY");
    private static int _isTwoHandsAimingHash = Animator.StringToHash("isTwoHandsAiming");
    private static int _isWeaponRightBoolHash = Animator.StringToHash("isWeaponRightBool");
    private static int _restartHash = Animator.StringToHash("restart");
    private static int _ironSightHash = Animator.StringToHash("ironSight");
    private static int _meleeShootFinish = Animator.StringToHash("meleeShootFinish");

    /// <summary>
    /// Mirrors the IsWeaponInRightHand property; its setter also writes _isWeaponRightBool so the
    /// animator blend follows.
    /// </summary>
    private bool _weaponInRightHand = true;
    private HudScreen _hud;
    private bool _isVictimLocked;
    private Cover _lastCover;
    /// <summary>
    /// Target hand value, 1 for right and 0 for left; OnUpdate moves _isWeaponRightBoolSmoothed
    /// toward it at 3 units per second, so a full hand swap blends over about a third of a second.
    /// </summary>
    private float _isWeaponRightBool;
    private float _isWeaponRightBoolSmoothed;
    /// <summary>
    /// Aim blend weights kept in [-1, 1] and written to the lookX and lookY animator floats by
    /// BlendAimingAnimation and SetToFirstPerson.
    /// </summary>
    private float _lookWeightX;
    private float _lookWeightY;
    /// <summary>
    /// Child transforms "aim1" (right) and "aim2" (left) found in the constructor;
    /// BlendAimingAnimation measures aim error from them when the player is not covering in or out.
    /// </summary>
    private Transform _aimLeftDummy;
    private Transform _aimRightDummy;
    /// <summary>
    /// Set the first time OnUpdate sees a session time over 30 s, so the squad instruction voice
    /// line is tried at most once per Player instance.
    /// </summary>
    bool arnoldGivesInstructionToSquadmates;
    /// <summary>
    /// Time.time of the last squadmate sound; PlayerGenericPlayerSound ignores new requests within
    /// 2 s of it.
    /// </summary>
    private float mLastGenericFighterChantAt;
    /// <summary>
    /// Set by StartMeleeAttak and cleared by StopMeleeAttack; GetMeleeTargetRotation and
    /// SetToFirstPerson read it during melee.
    /// </summary>
    private Character mMeleeTarget;
    /// <summary>
    /// Transform owner that StopMeleeAttack reparents the player to after first-person melee;
    /// assigned by SetParent.
    /// </summary>
    private GameObject mParent;
    private Projector _gridProjector;
    /// <summary>
    /// Start cover of the current stage, returned by SetCoverObjects and stored by
    /// TeleportToNextStage.
    /// </summary>
    private Cover mStartCover;
    [NonSerialized]
    public bool godMode = false;
    /// <summary>
    /// Raised from outside through ReloadRequest and consumed by WantToReload, which clears it once
    /// a reload starts.
    /// </summary>
    private bool mReloadRequest;
    private bool mIsInMelee;
    /// <summary>
    /// Set by StartMeleeAttak or SwitchToNextWeaponInInventory and consumed once by OnUpdate, which
    /// then starts a ChangeWeapon upper state.
    /// </summary>
    private bool mChangeWeaponRequest;
    /// <summary>
    /// When true, SwitchWeapon advances two weapons instead of one and clears the flag.
    /// </summary>
    private bool switchWeaponTwice;
    /// <summary>
    /// Null while no idle countdown is pending; OnUpdate creates it while idle in cover, fires a
    /// Fidget when it stops running and nulls it again whenever the player leaves idle cover.
    /// </summary>
    private CountdownTimer _fidgetTimer;
    /// <summary>
    /// Started for 0.18 s on entering CoveredOut with a short-range weapon outside melee and
    /// secondary mode; CanActuallyShoot refuses to fire while it runs.
    /// </summary>
    private CountdownTimer _shotgunShootDelayTimer;
    /// <summary>
    /// True once SetToFirstPerson reaches progress 1; OnAnimatorMove then pulls the local x/z
    /// offset toward the camera parent instead of applying root motion, and ButtonFireAim allows
    /// firing in melee.
    /// </summary>
    private bool mIsFPSMode;
    /// <summary>
    /// Candidate guidance target picked by Aim from shootingToCharacter; Update promotes it to
    /// currentGuidanceTarget after GuidanceTargetLockOnDuration.
    /// </summary>
    private Character nextGuidanceTarget;
    /// <summary>
    /// Target the launcher projectiles are guided to; cleared when it dies, after
    /// GuidanceTargetLostLockDuration off the sight, or whenever Aim runs outside sniper secondary
    /// fire.
    /// </summary>
    private Character currentGuidanceTarget;
    private float guidanceLockOnTimer;
    private float guidanceLostLockTimer;
    
    public int Level { get { return Main.Instance.PlayerInfo.stats.level; } }
    public bool IsSwitchingWeapons() { return upperState is ChangeWeapon; }
    public bool IsSniping()
    {
        return _hud.SniperHUD.ScopeVisible;
    }



    public bool IsVictimLocked { get { return _isVictimLocked; } }

    public CostumeData costumeData { get; set; }

    /// <summary>
    /// Reports false and ignores writes when the player has no Projector child, so callers need not
    /// check for one.
    /// </summary>
    public bool IsGridEnabled
    {
        get
        {
            return _gridProjector && _gridProjector.gameObject.activeSelf;
        }

        set
        {
            if (_gridProjector)
                _gridProjector.gameObject.SetActive(value);
        }
    }

    /// <summary>
    /// Reads and writes the "_Color" property of the grid projector material; without a projector
    /// the getter returns black and the setter does nothing.
    /// </summary>
    public Color GridColor
    {
        get
        {
            return _gridProjector ? _gridProjector.material.GetColor("_Color") : Color.black;
        }

        set
        {
            if (_gridProjector)
                _gridProjector.material.SetColor("_Color", value);
        }
    }

    /// <summary>
    /// Compares the name State.GetStateName derives from the current state's type; a null state
    /// gives false.
    /// </summary>
    public bool IsInState(string stateName)
    {
        return state == null ? false : State.GetStateName(state.GetType()) == stateName;
    }

    public bool IsPosing()
    {
        return state is Posing;
    }

    public bool WillPose()
    {
        return state is Posing || Util.FirstOfType<Posing, Character.FullState>(states.xhistory) == null;
    }

    /// <summary>
    /// Refills health and raises the "restart" animator bool; OnLeave lowers the bool again when a
    /// Posing state ends.
    /// </summary>
    public void Reset()
    {
        health = healthTotal;
        _animator.SetBool(_restartHash, true);
    }

    /// <summary>
    /// Staying state used for posed moments; OnEnter skips the weapon change and fidget animator
    /// actions while in it, and several handlers hide the sniper scope.
    /// </summary>
    protected class Posing : Character.Staying
    {
        public bool start;

        public Posing(bool start)
        {
            this.start = start;
        }
    }

    private struct AimingTarget
    {
        public GameObject target;
        public float dt;

        public AimingTarget(GameObject _target, float _dt)
        {
            target = _target;
            dt = _dt;
        }
    }

    public Cover StartCover { get { return mStartCover; } }

    public bool isPointShooting { get { return false; } }
    
    /// <summary>
    /// Frame time used by aim blending and hand smoothing; it is Time.deltaTime scaled by
    /// pointShootingTimeSpeedFactor only while isPointShooting is true.
    /// </summary>
    private float deltaTime { get { return Time.deltaTime * (!isPointShooting ? 1f : pointShootingTimeSpeedFactor); } }

    /// <summary>
    /// Created by OnWeaponShot when an Exclusivity.Arnold sniper empties its clip; WantToReload
    /// holds the reload until it stops running and then sets it back to null.
    /// </summary>
    private CountdownTimer _reloadDelayTimer;
    
    /// <summary>
    /// RightHand and LeftHand are set by Aim from the cover side for dual-wield weapons; BothHands
    /// is the constructor default and drives the isTwoHandsAiming animator bool.
    /// </summary>
    public enum DualWieldMode { RightHand, LeftHand, BothHands }
    private Player.DualWieldMode _dualWieldMode;
    
    public bool ReloadRequest 
    { 
        get { return mReloadRequest; }
        set { mReloadRequest = value; } 
    }

    public bool IsInMelee
    {
        get { return mIsInMelee; }
        set { mIsInMelee = value; }  
    }

    /// <summary>
    /// True only during melee while covering out or covered out; OnUpdate writes it to the
    /// ironSight animator bool.
    /// </summary>
    public bool IsFirstPerson
    {
        get { return IsInMelee && (state is CoveringOut || state is CoveredOut); }
    }

    /// <summary>
    /// Set by StopMeleeAttack from the health value at the moment melee ends.
    /// </summary>
    public bool IsDeadInMelee
    {
        get;
        set;
    }

    /// <summary>
    /// Mesh objects and damageable renderers filled by the chassis damage helper, which receives
    /// them by ref together with the saved chassis health percentage.
    /// </summary>
    private GameObject m_Arnold_hand_Mesh_1;
    private GameObject m_Arnold_hand_Mesh_2;
    private GameObject m_Arnold_hand_Mesh_3;
    private GameObject m_Arnold_Head_mesh_1;
    private GameObject m_Arnold_Head_mesh_2;
    private GameObject m_Arnold_Head_mesh_3;

    /// <summary>
    /// Pooled head damage particle parented to headBone; fetched only when the platform is not
    /// flagged low generation, and played by UpdateArnoldChasisHealth when chassis health first
    /// drops to 25 or below.
    /// </summary>
    private ParticlePoolObject m_Arnold_headInjury_PE;
    List<SkinnedMeshRenderer> m_ArnoldDamagablePartRenderers = new List<SkinnedMeshRenderer>();

    public bool ChangeWeaponRequest { get { return mChangeWeaponRequest; } }
    public bool SwitchWeaponTwice
    {
        get { return switchWeaponTwice; }
        set { switchWeaponTwice = value; }
    }

    /// <summary>
    /// True while the fire button is held and the player is not reloading, moving, switching
    /// weapons or covering in; Update uses it to leave cover and ButtonFireAim to start shooting.
    /// </summary>
    private bool IsReadyToFire
    {
        get
        {
            return !IsReloading() && !IsMoving() 
                && !IsSwitchingWeapons()
                && !IsCoveringIn() && _hud.IsFireButtonDown();
        }
    }

    public bool IsWeaponInRightHand
    {
        get 
        {
            return _weaponInRightHand;
        }
        // Writing the property also sets _isWeaponRightBool to 1 or 0 so the smoothed animator
        // hand blend follows the new hand.
        set
        {
            _weaponInRightHand = value;
            _isWeaponRightBool = !value ? 0 : 1;
        }
    }

    /// <summary>
    /// costumeData must be set before Init(null) because Init reads it to attach the equipped
    /// helmet; _hud is fetched after Init, so nothing in Init may read it.
    /// </summary>
    public Player(GameObject gameObject, LODObject characterPoolObject) : base(gameObject, characterPoolObject)
    {
        costumeData = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();
        // isRobot is true for both robot costumes; many branches below split on it and on the
        // weapon's Exclusivity.Arnold flag.
        isRobot = costumeData.IsArnold || costumeData.IsT800;

        Init(null);

        gizmoBase = c => "player";
        if (Tutorial.IsRunning() || Scene.isArnoldTrial) 
            minHealthPercent = 0.1f;

        _hud = Main.Instance.Nui.hud;

        consumables = new PlayerConsumables(this);
        
        // The trigger fields have no initializer in this class and get their values in
        // InitFromData, which repeats this block with them.
        if (groundTrigger && leftFootCollider && rightFootCollider)
        {
            Physics.IgnoreCollision(gameObject.collider, groundTrigger.collider);
            Physics.IgnoreCollision(gameObject.collider, leftFootCollider.collider);
            Physics.IgnoreCollision(gameObject.collider, rightFootCollider.collider);
        }

        // Right and left aim dummies are looked up by child name; BlendAimingAnimation reads them
        // for two-handed and dual-wield aiming outside cover transitions.
        _aimRightDummy = Util.FindChildInHierarchy(gameObject, "aim1").transform;
        _aimLeftDummy = Util.FindChildInHierarchy(gameObject, "aim2").transform;

        localHitEffects = false;
        // Starts in BothHands; Aim replaces it each aiming frame with RightHand or LeftHand
        // depending on weapon operation and cover side.
        dualWieldMode = DualWieldMode.BothHands;

        PreparePulseWall();
    }

    /// <summary>
    /// Flips between the current weapon and its secondaryWeaponId. Entering caches the primary id
    /// and type so the way back can re-equip the primary and HasEquippedSniper can keep answering
    /// by the primary type. If the primary has no secondary id, only the animator bool and ammo
    /// texts are refreshed.
    /// </summary>
    public void ToggleSecondaryFireMode()
    {
        CostumeData eCostumeData = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();
        if (!mIsInSecondaryFireMode)
        {
            // switching to secondary fire mode

            string secondaryWeaponId = inventory.weapon.data.secondaryWeaponId;

            if (!string.IsNullOrEmpty(secondaryWeaponId))
            {
                mCachedPrimaryWeaponId = inventory.weapon.data.id;
                mCachedPrimaryWeaponType = inventory.weapon.data.type;

                mIsInSecondaryFireMode = true;
                // The secondary weapon is equipped in the player's saved loadout for the current
                // costume type and then selected in the inventory, in that order.
                Main.Instance.PlayerInfo.weapons.EquipWeapon(secondaryWeaponId, eCostumeData.CostumeType);
                inventory.SetCurrentWeapon(secondaryWeaponId);
                // Entering secondary fire also requests leaving cover.
                TryCoverOut(true);
                _hud.ToggleSecondaryWeaponActiveSprite(true);
                // mIsInSecondaryFireMode is already true here, so HasEquippedSniper answers from
                // the cached primary type; a sniper primary keeps the scope shown with the
                // secondary weapon's ammunition.
                if (HasEquippedSniper())
                {
                    _hud.SniperHUD.SetScopeVisibility(true, inventory.weapon.data.ammunition);
                    _hud.ToggleHudForSniperMode(true);
                }
            }
        }
        else
        {
            // switching to primary fire mode
            mIsInSecondaryFireMode = false;

            // Re-equips the cached primary id; with the mode flag already cleared,
            // HasEquippedSniper now reads the equipped weapon again.
            Main.Instance.PlayerInfo.weapons.EquipWeapon(mCachedPrimaryWeaponId, eCostumeData.CostumeType);
            inventory.SetCurrentWeapon(mCachedPrimaryWeaponId);
            _hud.ToggleSecondaryWeaponActiveSprite(false);
            if (HasEquippedSniper())
            {
                _hud.SniperHUD.SetScopeVisibility(true, inventory.weapon.data.ammunition);
                _hud.ToggleHudForSniperMode(true);
            }
        }
        // The animator bool always mirrors the mode after the toggle, including the case where
        // entering was refused.
        _animator.SetBool(IsInSecondaryFireHash, mIsInSecondaryFireMode);

        _hud.WeaponSwitchHUD.UpdateAmmoTexts(inventory.weapon);
    }

    /// <summary>
    /// Does nothing unless secondary fire is active; with forceCoverIn the player also tries to
    /// return to cover after switching back.
    /// </summary>
    public void SwitchOffSecondaryFireMode(bool forceCoverIn = false)
    {
        if (mIsInSecondaryFireMode)
        {
            ToggleSecondaryFireMode();
            if (forceCoverIn)
            {
                TryCoverIn();
            }
        }
    }

    /// <summary>
    /// Runs after base post-initialisation and is reached from InitFromData. It fills the inventory
    /// from the updated weapon list (each weapon plus its secondary weapon), selects a medium-range
    /// weapon, restores full health, registers with the HUD, applies costume passives and hooks
    /// overheat callbacks on the weapon selected at this moment.
    /// </summary>
    protected override void PostInit()
    {
        base.PostInit();

        // Paired with the unsubscription in Destroy; NewCharacterSpawned plays spawn callouts for
        // each new character.
        Scene.Hive.characterSpawned += NewCharacterSpawned;

        bool updateWeaponsInInventory = true; 
        if (updateWeaponsInInventory)
        {
            string[] weaponIDsInInventory = Main.Instance.GetUpdatedWeaponsInInventory();
            foreach (string weaponIDInInventory in weaponIDsInInventory)
            {
                inventory.AddWeapon(weaponIDInInventory);

                // Search for a secondary fire weapon from the leftover list of iterated weapons as well
                WeaponData leftoverWeaponData;
                Main.Instance.Data.weapons.TryGetValue(weaponIDInInventory, out leftoverWeaponData);
                if (!string.IsNullOrEmpty(leftoverWeaponData.secondaryWeaponId))
                {
                    inventory.AddWeapon(leftoverWeaponData.secondaryWeaponId);
                }
            }
            // Selecting a medium-range weapon triggers OnSwitchWeapon, which picks the matching
            // animator layer.
            inventory.SwitchToWeaponOfRange(WeaponData.RangeType.Medium);
        }

        health = healthTotal;
        _hud.RegisterPlayer(this);
        // The grid projector, if present, starts hidden; IsGridEnabled turns it on and LateUpdate
        // snaps it.
        _gridProjector = gameObject.GetComponentInChildren<Projector>();
        if (_gridProjector)
            _gridProjector.gameObject.SetActive(false);

        _animatorHelper.baseLayerIndex = 0;

        // Must follow the inventory fill because it adds a PowerupModifier to every weapon
        // currently in inventory.weapons.
        ApplyPassiveAbilities();
      
        // Only the weapon selected at this point receives the overheat and cooldown callbacks.
        if (inventory != null && inventory.weapon != null)
        {
            inventory.weapon.useOverheatPFX = true;
            inventory.weapon.OnWeaponCooldown += OnWeaponCooldown;
            inventory.weapon.OnWeaponOverheat += OnWeaponOverheated;
        }

        {
            PlayerGround playerGround = gameObject.GetComponentInChildren<PlayerGround>();
            playerGround.Init(this);

            // HUD and flags are reset so a new player always starts in primary fire with no
            // pending double switch.
            _hud.ToggleSecondaryFireButton(true, false);
            _hud.ToggleSecondaryWeaponActiveSprite(false);
            SwitchWeaponTwice = false;
            mIsInSecondaryFireMode = false;

            // For the IsArnold costume the saved chassis health percentage is applied to the model
            // at spawn; the assert expects the damage meshes not to be filled yet.
            if (this.isRobot && this.costumeData != null && this.costumeData.IsArnold)
            {
                HdDebug.Assert(m_Arnold_hand_Mesh_1 == null);

                TerminatorUtil.ApplyDamageToTerminator(this.gameObject, ref this.m_Arnold_hand_Mesh_1, ref this.m_Arnold_hand_Mesh_2, 
                    ref this.m_Arnold_hand_Mesh_3, ref this.m_Arnold_Head_mesh_1, ref this.m_Arnold_Head_mesh_2, 
                    ref this.m_Arnold_Head_mesh_3, ref this.m_ArnoldDamagablePartRenderers, Main.Instance.PlayerInfo.stats.chasisHealthPercentage);

                if (Singleton<HdPlatform>.Instance != null && !Singleton<HdPlatform>.Instance.IsLowGeneration() &&
                    m_Arnold_headInjury_PE == null)
                {
                    m_Arnold_headInjury_PE = Singleton<ParticlePool>.Instance.GetParticleObject("FX_Arnold_Head_Damage");
                    if (m_Arnold_headInjury_PE != null)
                    {
                        Util.SetParentAndReset(m_Arnold_headInjury_PE.transform, this.headBone);
                        m_Arnold_headInjury_PE.gameObject.SetActive(true);
                    }
                }
            }

            // Called with no argument, so the previous percentage equals the current one and the
            // 25% crossing that plays the head particle cannot fire at spawn.
            UpdateArnoldChasisHealth();
        }
    }

    /// <summary>
    /// While CoveredIn the base placement is never allowed to set the position, keeping the
    /// character on its cover spot.
    /// </summary>
    protected override void PlaceOnNavMesh(bool canSetPos)
    {
        base.PlaceOnNavMesh(canSetPos && !(state is CoveredIn));
    }

    /// <summary>
    /// Upgrade values are stored only when the app, scene and mission data all exist and a weapon
    /// is held; the defence field is shut down and the spawn event unhooked before base cleanup.
    /// </summary>
    public override void Destroy()
    {
        if (Main.Exists && Scene.Exists() && !(Scene.Mission == null || Scene.Mission.Data == null) && inventory != null && inventory.weapon != null)
        {
            // Store upgrade values
            inventory.weapon.data.RefreshUpgrades();
        }
        
        if (IsDefenseFieldActive())
            DeactivateDefenseField();

        Scene.Hive.characterSpawned -= NewCharacterSpawned;

        base.Destroy();
    }

    /// <summary>
    /// Adds hpFromBTNodes to both health and healthTotal so full health includes the bonus, e.g.
    /// base 100 plus 20 gives 120 of 120. Then it applies the mission accuracy modifier to each
    /// weapon and, when the equipped helmet's model is loaded in the pool, instantiates it under
    /// headBone with shaders applied.
    /// </summary>
    public override void Init(Hive.EnemyInfo info)
    {
        base.Init(info);

        health += Main.Instance.PlayerInfo.stats.hpFromBTNodes;
        healthTotal += Main.Instance.PlayerInfo.stats.hpFromBTNodes;
        SetMissionAccuracy();

        {
            if (headBone != null && costumeData != null)
            {
                var helmetdata = Main.Instance.PlayerInfo.helmets.GetEquippedHelmetData(costumeData.CostumeType);
                if (helmetdata != null && !string.IsNullOrEmpty(helmetdata.modelPath))
                {
                    var loadedObject = Singleton<CharacterPool>.Instance.GetLoadedItem(helmetdata.id);

                    if (loadedObject != null)
                    {
                        var helmetObject = GameObject.Instantiate(loadedObject) as GameObject;
                        Singleton<HdShaderManager>.Instance.ApplyShaders_r(helmetObject);
                        Util.SetParentAndReset(helmetObject.transform, headBone);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The collider, animator and rear light are updated even while paused; everything after the
    /// pause check, including base.Update, is skipped while any pause is active.
    /// </summary>
    public override void Update()
    {
        // avoid updating the player during moments of pause, i.e. Pause Dialog and Transition dialog
        if (_capsuleCollider != null)
        {
            // A dialog pause disables the capsule collider and the animator, and they are
            // re-enabled on the first unpaused frame.
            bool isGamePaused = TimeControl.IsPaused(TimeControl.PauseTypes.Dialog);
            _capsuleCollider.enabled = !isGamePaused;
            _animator.enabled = !isGamePaused;
        }

        if (rearLightFlare)
        {
            Vector3 viewDirection = Scene.Camera.transform.forward;
            // Brightness is the clamped negative dot between view direction and flare up, raised
            // to the fourth power, times a pulse. Facing it straight gives 1, times 0.7 to 1.0
            // gives 1.4 to 2.0 after doubling; at 60 degrees 0.5^4 = 0.0625, about 0.1 after
            // doubling. With frequency 5 the pulse repeats every 2π/5 ≈ 1.26 s.
            float brightness = Mathf.Clamp01(-Vector3.Dot(viewDirection.normalized, rearLightFlare.transform.up.normalized));
            brightness = Mathf.Pow(brightness, 4);
            brightness *= Mathf.Lerp(rearLightBrightnessFrom, rearLightBrightnessTo, (Mathf.Sin(Time.time * rearLightBrightnessFreq) + 1) * 0.5f);
            rearLightFlare.brightness = 2.0f * brightness;
        }

        if (TimeControl.IsPaused()) return;

        // CanHideEMPTargets is the exact negation of CanShowEMPTargets, so outlines are reset
        // every frame the EMP view is not active.
        if (CanHideEMPTargets())
            HideEMPTargets();           

        // Normal weapon path: outside melee, reload, sniper and secondary fire, fire input moves
        // the player out of cover and releasing aim moves them back in.
        if (!mIsInMelee && !IsReloading() && !HasEquippedSniper() && !IsInSecondaryFireMode)
        {
            // && binds tighter than ||, so this reads isPointShooting || (IsReadyToFire &&
            // !first-person mode), and ammo must be infinite or the clip non-empty.
            if ((isPointShooting || IsReadyToFire && !_hud.IsFirstPersonModeActive)
                && (inventory.weapon.IsAmmoInfinite() || inventory.weapon.GetAmmoInClip() > 0))
            {
                if (state is CoveredIn)
                {
                    TryCoverOut(false);

                    if (this.isRobot)
                    {
                        _hud.PlayArnoldSideBarAnimLeft();
                    }                           
                }
            }
            else if (!_hud.IsPlayerAiming(false) && !_hud.IsPlayerLookingAround() && state is CoveredOut )
            {
                // Returning to cover happens only from CoveredOut, so a cover transition in
                // progress is not interrupted.
                TryCoverIn();

                if (this.isRobot)
                {
                    _hud.PlayArnoldSideBarAnimLeft();
                }
            }
        }
        else if (IsInSecondaryFireMode)
        {
            ShowTutorialPopup();

            // An empty clip ends secondary fire and switches back to the cached primary weapon.
            if(inventory.weapon.GetAmmoInClip() <= 0 )
            {
                ToggleSecondaryFireMode();
            }
            else if (inventory.weapon.data.type == WeaponData.Type.Launcher && state is CoveredOut)
            {
                // Guidance lock runs only when the primary is a sniper; other launcher secondaries
                // may show the grenade path assist instead.
                if (mCachedPrimaryWeaponType == WeaponData.Type.Sniper)
                {
                    // Sniper lockon logic
                    if (nextGuidanceTarget != null)
                    {
                        // The lock-on timer only grows while a candidate exists; Aim resets it to
                        // 0 whenever the candidate changes, so the same enemy must stay under the
                        // sight for the full 0.25 s.
                        guidanceLockOnTimer += Time.deltaTime;
                        if (guidanceLockOnTimer >= GuidanceTargetLockOnDuration)
                        {
                            currentGuidanceTarget = nextGuidanceTarget;
                            nextGuidanceTarget = null;
                            guidanceLockOnTimer = 0;
                            guidanceLostLockTimer = 0;
                        }
                    }
                    // A locked target is dropped at once when its health reaches 0.
                    if (currentGuidanceTarget != null)
                    {
                        if (currentGuidanceTarget.health <= 0f)
                        {
                            currentGuidanceTarget = null;
                        }
                        else if (currentGuidanceTarget == nextGuidanceTarget)
                        {
                            // Still under the sight, so the lost-lock countdown starts over.
                            guidanceLostLockTimer = 0;
                        }
                        else
                        {
                            // Off the sight: after 1 s in total (e.g. about 60 frames at 60 fps)
                            // the lock is dropped.
                            guidanceLostLockTimer += Time.deltaTime;
                            if (guidanceLostLockTimer >= GuidanceTargetLostLockDuration)
                            {
                                currentGuidanceTarget = null;
                                guidanceLostLockTimer = 0;
                            }
                        }
                    }
                    // The HUD sight marks the locked target first, the candidate second, and
                    // nothing when neither exists.
                    if (currentGuidanceTarget != null)
                    {
                        _hud.SetSniperInSights(currentGuidanceTarget.gameObject);
                    }
                    else if (nextGuidanceTarget != null)
                    {
                        _hud.SetSniperInSights(nextGuidanceTarget.gameObject);
                    }
                    else
                    {
                        _hud.SetSniperInSights(null);
                    }

                    if (currentGuidanceTarget != null)
                    {
                        Scene.ProjectileManager.SetGuidanceTarget(currentGuidanceTarget);

                        // Sniper scope overlap percentage
                        float lockOnSizeScale =
                            !currentGuidanceTarget.IsCrawling && 
                             !(currentGuidanceTarget is HunterKillerAerial) && 
                             !(currentGuidanceTarget is HunterKillerMini) ? 0.75f : 0.1f;
                        // Reticle size is target height × 0.75 for ordinary targets or × 0.1 for
                        // crawling, aerial and mini targets, then × FOV/10 clamped to [0.75, 1].
                        // Example: a 2 m target at FOV 8 gives 2 × 0.75 × 0.8 = 1.2; at FOV 30 it
                        // gives 1.5; at FOV 5 the clamp holds the factor at 0.75, giving 1.125.
                        float sightZoomTuning2 = 10f;
                        float dynamicZoomSightSizeScale = Mathf.Clamp(Scene.MainCamera.fieldOfView / sightZoomTuning2, 
                                                                    0.75f, 
                                                                    1);
                        lockOnSizeScale *= dynamicZoomSightSizeScale;

                        _hud.SetSniperLock(currentGuidanceTarget.gameObject, currentGuidanceTarget.Height() * lockOnSizeScale);
                    }
                    else
                    {
                        // Without a lock, projectiles lose their guidance target and the HUD lock
                        // reticle is cleared.
                        Scene.ProjectileManager.SetGuidanceTarget(null);
                        _hud.SetSniperLock(null, 0);
                    }
                }
                else if (CanShowPathAssist())
                {
                    // Path assist is drawn only for grenade ammunition (CanShowPathAssist).
                    Scene.ProjectileManager.RenderProjectilePath(inventory.weapon as Firearm);
                }

                if (CanShowEMPTargets())
                    ShowEMPTargets();
            }
        }

        // Base update runs last, after cover and guidance decisions for this frame are made.
        base.Update();
    }

    /// <summary>
    /// Returns a yaw-only rotation toward mMeleeTarget (Util.ZeroY drops height). For an
    /// Exclusivity.Arnold weapon the direction is measured from a point shifted right by
    /// mArnoldMeleeRightAdjustment, so the body faces slightly left of the straight line.
    /// </summary>
    public Quaternion GetMeleeTargetRotation()
    {
        if (isRobot && this.inventory.weapon.data.exclusiveTo == WeaponData.Exclusivity.Arnold)
        {
            var rightAdjustVect = transform.right.normalized * Main.Instance.Data.common.mArnoldMeleeRightAdjustment; // Arnold has to be lined up to the right before melee attack
            var toMeleeTargetVect = Util.ZeroY(mMeleeTarget.transform.position - (transform.position + rightAdjustVect));
            return Quaternion.LookRotation(toMeleeTargetVect);
        }
        // for Alex (normal player)
        var toMeleeTargetVect_normal = Util.ZeroY(mMeleeTarget.transform.position - transform.position);
        return Quaternion.LookRotation(toMeleeTargetVect_normal);
    }

    public bool CanShowPathAssist()
    {
        return inventory.weapon.data.ammunition == WeaponData.AmmoType.Grenade;
    }

    public bool CanShowRocketSights()
    {
        return inventory.weapon.data.ammunition == WeaponData.AmmoType.Rocket;
    }

    /// <summary>
    /// Shows EMP outlines only for EMP ammunition while covered out; CanHideEMPTargets below is its
    /// exact negation.
    /// </summary>
    public bool CanShowEMPTargets()
    {
        return inventory.weapon.data.ammunition == WeaponData.AmmoType.EMP && IsCoveredOut();
    }

    public bool CanHideEMPTargets()
    {
        return !IsCoveredOut()|| inventory.weapon.data.ammunition != WeaponData.AmmoType.EMP;
    }

    private void ShowTutorialPopup()
    {
    }

    /// <summary>
    /// Outlines each enemy red when closer than the weapon's damageRadius and not heavy, aerial,
    /// spider tank or tank, otherwise blue, and writes localized range text to its status label.
    /// Example with damageRadius 10: an enemy 7 m away is red, one 12 m away blue. Overlays are
    /// rebuilt only when the colour changes.
    /// </summary>
    private void ShowEMPTargets()
    {
        Weapon currWeapon = inventory.weapon;

        foreach (Character character in Scene.Enemies)
        {
            float distFromPlayerToCharacter = (Center() - character.Center()).magnitude;
            UILabel statusTextLabel = character.GetStatusNameLabel();            

            character.SetTagInfo(true, true, false, false, true, false);

            bool isHeavy = character.IsHeavy();
            bool isHunterKillerAerial = character is HunterKillerAerial;
            bool isSpiderTank = character is SpiderTank;
            bool isHunterKillerTank = character is HunterKillerTank;
           
            if (distFromPlayerToCharacter < currWeapon.data.damageRadius && !(isHunterKillerAerial || isSpiderTank || isHeavy || isHunterKillerTank))
            {
                if (character.OutlineColor != Color.red)                
                {
                    Main.Instance.Visual.HideOverlaysCharacter(character);
                    Main.Instance.Visual.ShowOutlineCharacter(character, Color.red, false);
                    character.OutlineColor = Color.red;
                }

                statusTextLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_emp_red_target") + ":" +
                    Singleton<HdLocalizationManager>.Instance.Localize("loc_in_emp_range");
            }
            else
            {
                if (character.OutlineColor != Color.blue)
                {
                    Main.Instance.Visual.HideOverlaysCharacter(character);
                    Main.Instance.Visual.ShowOutlineCharacter(character, Color.blue, false);
                    character.OutlineColor = Color.blue;
                }
                statusTextLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_emp_blue_target") + ":" +
                        Singleton<HdLocalizationManager>.Instance.Localize("loc_out_of_emp_range");
            }
        }
    }

    /// <summary>
    /// Restores every enemy to a white outline state, rebuilding overlays only when the colour
    /// differs, and refreshes each status label every call.
    /// </summary>
    private void HideEMPTargets()
    {
        foreach (Character character in Scene.Enemies)
        {
            if (character.OutlineColor != Color.white)
            {
                Main.Instance.Visual.HideOverlaysCharacter(character);
                character.OutlineColor = Color.white;
            }
            character.UpdateStatusNameLabel();
        }
    }

    public override void LateUpdate()
    {
        if (_gridProjector && _gridProjector.gameObject.activeSelf)
        {
            // The projector spans 7 grid cells, so one cell is orthographicSize × 2 / 7. With size
            // 3.5 the cell is 1, and x = 2.6 snaps to 3; the projector sits one unit above the
            // player.
            float unitSize = _gridProjector.orthographicSize * 2 / 7;
            Vector3 pos = gameObject.transform.position;
            pos.x = Mathf.Round(pos.x / unitSize) * unitSize;
            pos.z = Mathf.Round(pos.z / unitSize) * unitSize;
            pos.y = pos.y + 1;
            // Unparenting first lets the world rotation and position be written without the
            // player's rotation affecting them; reparenting afterwards keeps it as a child.
            _gridProjector.transform.parent = null;
            _gridProjector.transform.rotation = Quaternion.Euler(new Vector3(90, 0, 0));
            _gridProjector.transform.position = pos;
            _gridProjector.transform.parent = gameObject.transform;
        }

        // UpdateDefenseField hides both change-cover HUD buttons on every LateUpdate.
        UpdateDefenseField();
        UpdateHostileResponse();

        // Minigun barrels spin only while actually shooting and not overheated; OnWeaponOverheated
        // also stops them at once.
        if (inventory.weapon.data.type == WeaponData.Type.Minigun)
        {
            if (IsActuallyShooting(inventory.weapon) && !inventory.weapon.IsOverheat())
            {
                humanWeapon.StartAnimatingMiniGunBarrels();
            }
            else
            {
                humanWeapon.StopAnimatingMiniGunBarrels();
            }
        }

        base.LateUpdate();
    }

    /// <summary>
    /// After the base switch, the HUD shows the new weapon and primary weapons choose an animator
    /// layer by range; secondary weapons keep the current layer, and an unlisted range falls back
    /// to medium.
    /// </summary>
    public override Weapon OnSwitchWeapon(Weapon weapon)
    {
        base.OnSwitchWeapon(weapon);
        if (_hud != null)
        {
            _hud.ChangedWeapons(weapon);
        }

        if (!weapon.isSecondary)
        {
            switch (weapon.data.GetRange())
            {
                case WeaponData.RangeType.Short:
                    ActivateShortRangeLayer();
                    break;
                case WeaponData.RangeType.Medium:
                    ActivateMediumRangeLayer();
                    break;
                case WeaponData.RangeType.Long:
                    ActivateLongRangeLayer();
                    break;
                default:
                    ActivateMediumRangeLayer();
                    break;
            }
        }

        return weapon;
    }

    /// <summary>
    /// Copies every tuning field from the PlayerData component, re-reads the equipped costume and
    /// then runs PostInit; the collision-ignore block is repeated because the trigger fields are
    /// assigned only here.
    /// </summary>
    public void InitFromData()
    {
        PlayerData data = gameObject.GetComponent<PlayerData>();
        this.fireStateSpeedCoeff = data.fireStateSpeedCoeff;
        this.runningSpeedCoeff = data.runningSpeedCoeff;
        this.fireStateDelaySec = data.fireStateDelaySec;
        this.footStepSound = data.footStepSound;
        this.groundTrigger = data.groundTrigger;
        this.leftFootCollider = data.leftFootCollider;
        this.rightFootCollider = data.rightFootCollider;
        if (groundTrigger && leftFootCollider && rightFootCollider)
        {
            Physics.IgnoreCollision(gameObject.collider, groundTrigger.collider);
            Physics.IgnoreCollision(gameObject.collider, leftFootCollider.collider);
            Physics.IgnoreCollision(gameObject.collider, rightFootCollider.collider);
        }
        this.rearLightFlare = data.rearLightFlare;
        this.rearLightBrightnessFrom = data.rearLightBrightnessFrom;
        this.rearLightBrightnessTo = data.rearLightBrightnessTo;
        this.rearLightBrightnessFreq = data.rearLightBrightnessFreq;
        this.renderersToSetMaterial = data.renderersToSetMaterial;
        this.missionFinalFade = data.missionFinalFade;
        this.pointShootingAnimatorSpeedFactor = data.pointShootingAnimatorSpeedFactor;
        this.pointShootingTimeSpeedFactor = data.pointShootingTimeSpeedFactor;
        
        costumeData = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();

        PostInit();
    }

    /// <summary>
    /// Answers in priority order: in secondary fire, by the cached primary type; in weapon or
    /// Arnold trial missions, by the weapon in the inventory; otherwise, by the weapon equipped in
    /// the saved player data.
    /// </summary>
    public bool HasEquippedSniper()
    {
        // if IsInSecondaryFireMode, then always check the cached weapon ID to consider the actual SniperBeamThrower firing mode
        if (mIsInSecondaryFireMode)
        {
            return mCachedPrimaryWeaponType == WeaponData.Type.Sniper;
        }

        if (Singleton<MissionManager>.Instance.CurrentMissionData.GetMissionClass() == MissionData.MissionClass.WeaponTrial || Singleton<MissionManager>.Instance.CurrentMissionData.GetMissionClass() == MissionData.MissionClass.ArnoldTrial)
        {
            // if we are in a weapon trial mission, we need to get our weapon type from the weapon's inventory
            if (inventory != null)
            {
                return inventory.weapon.data.type == WeaponData.Type.Sniper;
            }
        }

        return Main.Instance.PlayerInfo.weapons.GetEquippedWeaponData().type == WeaponData.Type.Sniper;
    }

    /// <summary>
    /// Short range outside secondary fire counts as holding a shotgun.
    /// </summary>
    public bool IsHoldingShotGun()
    {
        return !mIsInSecondaryFireMode && inventory.weapon.data.GetRange() == WeaponData.RangeType.Short;
    }

    /// <summary>
    /// Used while covered in and looking around: only the raycast runs, so the crosshair and
    /// shootingTo follow the sight without any fire decision.
    /// </summary>
    public void CoveredInAim()
    {
        Vector2 position = Main.Instance.Nui.hud.GetSightViewportPosition();
        var ray = Scene.Camera.camera.ViewportPointToRay(position);

        RayCastAndSetShootingInfo(ray, 0);
    }

    /// <summary>
    /// Resets shootingTo to the far-plane point on the sight ray and clears both targets, then
    /// raycasts. A sniper in launcher secondary fire uses three stacked sphere casts whose radii
    /// shrink with zoom: zoom 0 gives 0.4, 0.8, 2.5 and zoom 1 gives 0.1, 0.2, 0.625. The offsets
    /// accumulate, so the casts start 0, 8 and 24 units along the ray.
    /// </summary>
    public virtual void Aim()
    {
        Weapon currentWeapon = inventory.weapon;
        if (!currentWeapon)
            return;
        
        if(isPointShooting)
        {
        }
        else
        if(!IsReloading())
        {
            Vector2 viewportPosition = Main.Instance.Nui.hud.GetSightViewportPosition();
            var ray = Scene.Camera.camera.ViewportPointToRay(viewportPosition);                
            float farClipPlane = Scene.Camera.camera.farClipPlane;
            shootingTo = ray.origin + ray.direction * farClipPlane;
            shootingToObject = null;
            shootingToCharacter = null;
            bool isAutoFiring = Main.Instance.RobocopSettings.AutoFire;    

            if (HasEquippedSniper())
            {
                if (IsInSecondaryFireMode && currentWeapon.data.type == WeaponData.Type.Launcher)
                {
                    float dynamicSizeScaleZoomFactor = 1 - (_hud.SniperHUD.GetSniperZoomValue() * 0.75f);
                    // First sphere of field of view
                    float[] radius = { 0.4f * dynamicSizeScaleZoomFactor, 0.8f * dynamicSizeScaleZoomFactor, 2.5f * dynamicSizeScaleZoomFactor };
                    float[] zOffset = { 0f, 8.0f, 16.0f };
                    ButtonFireAim(currentWeapon, ray, radius, zOffset);
                }
                else 
                {
                    ButtonFireAim(currentWeapon, ray);
                }
            }
            else
            {
                if (isAutoFiring)
                    AutoFireAim(currentWeapon, ray);
                else
                    ButtonFireAim(currentWeapon, ray);
            }
        }
        
        // A new candidate replaces nextGuidanceTarget only if it is an enemy, but any change of
        // aimed character restarts the lock-on timer; every other case clears all lock state and
        // projectile guidance.
        if (IsInSecondaryFireMode && HasEquippedSniper() && shootingToCharacter != null)
        {
            // Sniper lock on logic
            if (nextGuidanceTarget != shootingToCharacter)
            {
                if (shootingToCharacter.IsEnemy())
                {
                    nextGuidanceTarget = shootingToCharacter;
                }
                guidanceLockOnTimer = 0;
            }
        }
        else
        {
            currentGuidanceTarget = null;
            Scene.ProjectileManager.SetGuidanceTarget(null);
            nextGuidanceTarget = null;
            guidanceLockOnTimer = 0;
            guidanceLostLockTimer = 0;
        }

        Bot shootingToBot = 
            shootingToCharacter == null ? null : shootingToCharacter as Bot;
        // Dual-wield weapons fire from the hand matching the cover side; every other operation
        // type uses the right hand.
        if (currentWeapon.operation == WeaponData.OperationType.DualWield)
        {
            PlayerCover playerCover = GetCoverAny() as PlayerCover;
            bool isRightHandCover = playerCover.side == Cover.Side.Right;
            dualWieldMode = isRightHandCover ? DualWieldMode.RightHand : DualWieldMode.LeftHand;
        }
        else
        {
            dualWieldMode = DualWieldMode.RightHand;
        }

        // The "stun" modifier is switched on only while shooting at a bot that is not a robot.
        bool isShootingToBotGrunt = shootingToBot != null && !(shootingToBot.IsRobot());
        if (isShooting)
        {
            inventory.weapon.SwitchCustomModifier("stun", isShootingToBotGrunt);
        }
    }

    private void AutoFireAim(Weapon currentWeapon, Ray ray)
    {

    }

    #region action checkers

    /// <summary>
    /// Firing needs the tutorial to allow it, a settled hand blend, CoveredOut and no running
    /// shotgun delay. Outside sniper and melee, alignment requires _aimingIKWeight &gt; 0.95; since
    /// the weight is normalizedAim^0.125, that means normalizedAim above 0.95^8 ≈ 0.663, an aim
    /// error under about 10 degrees.
    /// </summary>
    public override bool CanActuallyShoot()
    {
        bool alignedWithTarget = !HasEquippedSniper() && !IsInMelee ? _aimingIKWeight > 0.95f : true;
        bool correctCoveredState = state is CoveredOut;
        bool canShoot = _shotgunShootDelayTimer == null || !_shotgunShootDelayTimer.IsRunning();
        return
            Tutorial.playerCanShoot && IsProperHandSelected() && alignedWithTarget
            && correctCoveredState && canShoot;
    }

    /// <summary>
    /// A reload starts on an explicit request outside secondary fire, or on an empty clip. An empty
    /// Exclusivity.Arnold sniper waits for _reloadDelayTimer; other snipers wait for the scope
    /// flash effect; other weapons reload at once. Melee blocks all of these.
    /// </summary>
    public override void WantToReload()
    {
        bool canReload = false;
        if (ReloadRequest && !IsInSecondaryFireMode)
        {
            canReload = true;
        }
        else if (inventory.weapon.GetAmmoInClip() == 0)
        {
            if (HasEquippedSniper())
            {
                if (inventory.weapon.data.exclusiveTo == WeaponData.Exclusivity.Arnold)
                {
                    // A null timer or a stopped timer both allow the reload; the timer is then
                    // dropped so the next empty clip starts a fresh one.
                    if (_reloadDelayTimer == null || (_reloadDelayTimer != null && !_reloadDelayTimer.IsRunning()))
                    {
                        canReload = true;
                        _reloadDelayTimer = null;
                    }
                }
                else
                {
                    if(!_hud.SniperHUD.IsFlashEffectPlaying())
                        canReload = true;
                }
            }
            else
            {
                canReload = true;
            }
        }

        if (canReload && !mIsInMelee)
        {
            base.WantToReload();

            ReloadRequest = false;
            // Starting a reload always hides the sniper scope and its HUD mode.
            _hud.SniperHUD.SetScopeVisibility(false);
            _hud.ToggleHudForSniperMode(false);
        }
    }

    /// <summary>
    /// For robot players, short-range shots play a voice line, and an Exclusivity.Arnold sniper
    /// shot that empties the clip starts the reload delay of playerReloadDelayTimer seconds before
    /// base handling.
    /// </summary>
    public override void OnWeaponShot()
    {
        if (this.isRobot)
        {
            Weapon currwWeapon = this.inventory.weapon;
            if (currwWeapon.data.IsShortRange())
            {
                App.Instance.PlayArnoldVoiceOver("FYAH", this.transform.position, App.VOPlayMethod.Normal);
            }

            if (HasEquippedSniper() && currwWeapon.data.exclusiveTo == WeaponData.Exclusivity.Arnold && currwWeapon.GetAmmoInClip() == 0)
            {
                // reload is delayed for arnold to give cooling effect
                float playerReloadDelayPerRound = Main.Instance.Data.common.playerReloadDelayTimer;
                if (_reloadDelayTimer == null)
                {
                    _reloadDelayTimer = new CountdownTimer(playerReloadDelayPerRound);
                }

                _reloadDelayTimer.Run(playerReloadDelayPerRound);
            }
        }

        base.OnWeaponShot();
    }

    /// <summary>
    /// True only for a partly filled clip outside reload and secondary fire. With a clip of 30: 0
    /// rounds gives false (WantToReload handles empty clips), 12 gives true, 30 gives false.
    /// </summary>
    public bool ShouldReloadNow()
    {
        if (IsReloading() || IsInSecondaryFireMode)
            return false;

        int inclipammo = inventory.weapon.GetAmmoInClip();
        int clipsize = inventory.weapon.GetAmmoClipSize();

        if (inclipammo > 0 && inclipammo < clipsize)
        {
            return true;
        }

        return false;
    }

    public bool CanReloadInMelee()
    {
        return false;
    }

    #endregion


    /// <summary>
    /// In secondary fire the held weapon is the secondary; otherwise it is looked up by the current
    /// weapon's secondaryWeaponId.
    /// </summary>
    public Weapon GetCurrentSecondaryWeapon()
    {
        if (IsInSecondaryFireMode)
        {
            return inventory.weapon;
        }

        return inventory.GetWeapon(inventory.weapon.data.secondaryWeaponId);
    }

    /// <summary>
    /// True when _isWeaponRightBool is within 0.1 of 0 or 1 (e.g. 0.05 or 0.95); a value like 0.5
    /// fails.
    /// </summary>
    private bool IsProperHandSelected()
    {
        bool selectedRightHand = Mathf.Abs(_isWeaponRightBool) < 0.1f || Mathf.Abs(_isWeaponRightBool) > 0.9f;
        return selectedRightHand;
    }

    /// <summary>
    /// Always updates shootingTo first, so the crosshair follows the sight even when not firing.
    /// During melee before first-person mode shooting is forced off; otherwise the fire button or
    /// HUD secondary fire plus ammo sets isShooting.
    /// </summary>
    private void ButtonFireAim(Weapon currentWeapon, Ray ray)
    {
        RayCastAndSetShootingInfo(ray, 0);
        
        if(mIsInMelee && !mIsFPSMode)
        {
            isShooting = false;        
            return;
        }

        if (IsReadyToFire || _hud.IsSecondaryFire())
        {
            if(inventory.weapon.IsAmmoInfinite()
            || inventory.weapon.GetAmmoInClip() > 0)
            {
                isShooting = true;

                // An Exclusivity.Arnold short-range weapon that is actually firing outside melee
                // switches to the hand opposite the cover.
                if (this.isRobot && this.inventory.weapon.data.exclusiveTo == WeaponData.Exclusivity.Arnold && IsActuallyShooting(this.inventory.weapon) &&
                    this.inventory.weapon.data.GetRange() == WeaponData.RangeType.Short && !IsInMelee)
                {
                    ChangeHandednessToReverseToCover(false);
                }
            }
        }
    }

    /// <summary>
    /// Same firing rule as the single-ray overload, but with stacked casts and without the melee
    /// check.
    /// </summary>
    private void ButtonFireAim(Weapon currentWeapon, Ray ray, float[] radius, float[] zoffset)
    {
        RayCastAndSetShootingInfo(ray, radius, zoffset);
        
        if (IsReadyToFire || _hud.IsSecondaryFire())
        {
            if (inventory.weapon.IsAmmoInfinite()
                || inventory.weapon.GetAmmoInClip() > 0)
            {
                isShooting = true;

                if (this.isRobot && this.inventory.weapon.data.exclusiveTo == WeaponData.Exclusivity.Arnold && IsActuallyShooting(this.inventory.weapon) && 
                    this.inventory.weapon.data.GetRange() == WeaponData.RangeType.Short && !IsInMelee)
                {
                    ChangeHandednessToReverseToCover(false);
                }
            }
        }
    }

    private void SpreadAimAndSetShootingInfo(Ray ray, float radius)
    {
        Vector3 hitPoint;
        GameObject hitObject;

        if (SpreadAim(this, ray.origin, ray.direction * Scene.Camera.camera.farClipPlane, inventory.weapon.GetSpreadAngle(), out hitPoint, out hitObject))
        {
            shootingTo = hitPoint;
            shootingToObject = hitObject;
            CharacterData characterData = Util.FindComponentUpwards<CharacterData>(shootingToObject);
            if (characterData) shootingToCharacter = characterData.Owner;

            Debug.DrawLine(ray.origin, shootingTo, Color.red);
        }
        else
        {
            shootingTo = ray.direction * Scene.Camera.camera.farClipPlane;
            shootingToObject = null;
            shootingToCharacter = null;

            Debug.DrawLine(ray.origin, ray.origin + ray.direction * 1000, Color.green);
        }
    }

    /// <summary>
    /// Each step moves the ray origin further by zoffset[i] (offsets add up) and casts with
    /// radius[i]; the first cast that sets shootingToObject wins. If all miss, the last cast's miss
    /// values remain. zoffset must be at least as long as radius.
    /// </summary>
    private void RayCastAndSetShootingInfo(Ray ray, float[] radius, float[] zoffset)
    {
        for (int i = 0; i < radius.Length; i++)
        {
            ray.origin += ray.direction * zoffset[i];
            RayCastAndSetShootingInfo(ray, radius[i]);

            if (shootingToObject != null)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Resolves the nearest hit along the sight ray that is not the player. A positive radius casts
    /// a sphere (both capsule ends at the origin) on the hitable layers; otherwise a ray starts
    /// ahead of the camera by the camera-to-player distance (plus 2 for an Exclusivity.Arnold
    /// sniper, zero for other snipers), so geometry between camera and player is skipped.
    /// </summary>
    private void RayCastAndSetShootingInfo(Ray ray, float radius)
    {        

        RaycastHit[] hits;
        Vector3 zeroVect = Vector3.zero;

        if (radius > 0)
        {
            hits = Physics.CapsuleCastAll(ray.origin, ray.origin, radius, ray.direction, Scene.MainCamera.farClipPlane, 1 << Const.LayerHitable | 1 << Const.LayerSubHitable);
        }
        else
        {
            // Arnold special case for sniper, gotta use camera distance + some factor as Arnold has his own FOV and we move camera's distance from player while zooming
            if (this.isRobot && this.HasEquippedSniper() && this.inventory.weapon.data.exclusiveTo == WeaponData.Exclusivity.Arnold)
            {
                float distFromCameraToPlayer = Vector3.Distance(Scene.MainCamera.transform.position, this.transform.position) + 2.0f;
                zeroVect = ray.direction * distFromCameraToPlayer;
            }
            else if (!HasEquippedSniper())
            {
                float distFromCameraToPlayer = Vector3.Distance(Scene.MainCamera.transform.position, this.transform.position);
                zeroVect = ray.direction * distFromCameraToPlayer;
            }

            hits = Physics.RaycastAll(ray.origin + zeroVect, ray.direction, Scene.MainCamera.farClipPlane, Const.MaskAllAimToObjects);
        }

        // Outside melee the nearest hit sets shootingTo, shootingToObject and shootingToCharacter;
        // in melee only crosshair feedback is given and the shooting info is left as it was.
        if (!mIsInMelee)
        {
            if (hits.Length > 0)
            {
                // RaycastAll results come in no distance order, so the nearest hit is found by
                // comparing distances, skipping the player's own collider.
                RaycastHit shootingTarget = new RaycastHit();
                shootingTarget.distance = float.PositiveInfinity;
                int hitCount = 0;
                foreach (RaycastHit hit in hits)
                {
                    if (hit.collider.gameObject != gameObject)
                    {
                        if (shootingTarget.distance > hit.distance)
                        {
                            shootingTarget = hit;
                        }
                        ++hitCount;
                    }
                }

                if (hitCount > 0)
                {
                    shootingTo = shootingTarget.point;

                    Debug.DrawLine(ray.origin, shootingTo, Color.white);

                    shootingToObject = shootingTarget.collider.gameObject;
                    CharacterData characterData = Util.FindComponentUpwards<CharacterData>(shootingToObject);
                    if (characterData && (characterData.Owner != null))
                    {
                        shootingToCharacter = characterData.Owner;
                        // GenericFighter and MiniTurret targets get a different crosshair flag and
                        // no tag info; other characters get tag info and the first crosshair flag.
                        if (shootingToCharacter is GenericFighter || shootingToCharacter is MiniTurret)
                        {
                            if (Main.Instance.Nui.hud != null)
                            {
                                Main.Instance.Nui.hud.CrossHair.OnAimAtTarget(false, false, true);
                            }
                        }
                        else
                        {
                            shootingToCharacter.SetTagInfo(true, true, false, false, true, false);
                            if (Main.Instance.Nui.hud != null)
                            {
                                Main.Instance.Nui.hud.CrossHair.OnAimAtTarget(true, false, false);
                            }
                        }
                    }
                    // A Destructible found above the hit object in the hierarchy, on the default
                    // layer, adds the destructible crosshair flag.
                    Destructible destructible = Util.FindComponentUpwards<Destructible>(shootingToObject);
                    if (destructible && Main.Instance.Nui.hud != null && destructible.gameObject.layer == Const.LayerDefault)
                    {
                        Main.Instance.Nui.hud.CrossHair.OnAimAtTarget(false, true, false);
                    }
                    Debug.DrawLine(ray.origin + zeroVect, shootingTo, Color.green);
                }
                else
                {
                    // Only the player was hit, so the aim point falls back to the far-plane
                    // distance along the ray direction.
                    shootingTo = ray.direction * Scene.Camera.camera.farClipPlane;
                    shootingToObject = null;
                    shootingToCharacter = null;
                    Debug.DrawLine(ray.origin + zeroVect, ray.origin + ray.direction * 1000, Color.white);
                }
            }
            else
            {
                shootingTo = ray.direction * Scene.Camera.camera.farClipPlane;
                shootingToObject = null;
                shootingToCharacter = null;
                Debug.DrawLine(ray.origin, ray.origin + ray.direction * 1000, Color.white);
            }
        }
        else
        {
            // Melee branch: the same nearest-hit search, used only for crosshair and tag feedback.
            if (hits.Length > 0)
            {
                RaycastHit shootingTarget = new RaycastHit();
                shootingTarget.distance = float.PositiveInfinity;
                int hitCount = 0;
                foreach (RaycastHit hit in hits)
                {
                    if (hit.collider.gameObject != gameObject)
                    {
                        if (shootingTarget.distance > hit.distance)
                        {
                            shootingTarget = hit;
                        }
                        ++hitCount;
                    }
                }
                if (hitCount > 0)
                {
                    var target = shootingTarget.collider.gameObject;

                    CharacterData characterData = Util.FindComponentUpwards<CharacterData>(target);
                    if (characterData && (characterData.Owner != null))
                    {
                        var target_char = characterData.Owner;
                        if (target_char is GenericFighter || target_char is MiniTurret)
                        {
                            if (Main.Instance.Nui.hud != null)
                            {
                                Main.Instance.Nui.hud.CrossHair.OnAimAtTarget(false, false, true);
                            }
                        }
                        else
                        {
                            target_char.SetTagInfo(true, true, false, false, true, false);
                            if (Main.Instance.Nui.hud != null)
                            {
                                Main.Instance.Nui.hud.CrossHair.OnAimAtTarget(true, false, false);
                            }
                        }
                    }
                    Destructible destructible = Util.FindComponentUpwards<Destructible>(target);
                    if (destructible && Main.Instance.Nui.hud != null && destructible.gameObject.layer == Const.LayerDefault)
                    {
                        Main.Instance.Nui.hud.CrossHair.OnAimAtTarget(false, true, false);
                    }
                }
            }
        }
    }

    private static bool SpreadAim(Character shooter, Vector3 origin, Vector3 dir, float spreadAngle, out Vector3 hitPoint, out GameObject hitObject)
    {
        hitPoint = origin + dir;
        RaycastHit hit;
        Ray ray = new Ray(origin, dir.normalized);
        float dist = dir.magnitude;

        float spread = Mathf.Deg2Rad * spreadAngle;
        float angle2 = Mathf.Deg2Rad * (90 - spreadAngle);

        Vector3 targetPoint;

        Vector3 _dirV3 = dir.normalized;
        Vector3 _dirXZ = new Vector3(_dirV3.x, 0, _dirV3.z);
        Vector3 aimingDirXZ = _dirXZ.normalized;

        // screen space length of char
        Vector3 xAxis = Scene.Camera.camera.transform.right;
        float fovHor = ((Scene.Camera.camera.aspect) * Scene.Camera.camera.fieldOfView);
        float degToLen = Screen.width / fovHor;

        int aimedCount = 0;
        RaycastHit finalHit = new RaycastHit();
        finalHit.distance = float.PositiveInfinity;
        GameObject finalTarget = null;

        foreach (Character character in Scene.CharsAll)
        {
            if (character == null) continue;
            if (!Scene.FilterChar(character) || character == shooter || character.IsFriend()) continue;

            Vector3 targetPos = character.transform.position;
            Vector3 xLen = character.capsuleCollider.bounds.extents;
            xLen.y = 0;
            float xLenMag = xLen.magnitude * 2;
            float angle3 = (Scene.Camera.camera.WorldToScreenPoint(targetPos - xAxis * xLenMag / 2) - Scene.Camera.camera.WorldToScreenPoint(targetPos + xAxis * xLenMag / 2)).magnitude;

            float angle1 = Mathf.Deg2Rad * angle3 / degToLen;

            Vector3 aimedDir = character.gameObject.transform.position - origin;
            aimedDir.y = 0;
            aimedDir.Normalize();

            float cosTheta = Vector3.Dot(aimingDirXZ, aimedDir);
            float cosAlpha = Mathf.Cos(-spread - angle1);
            if (cosTheta > cosAlpha)
            {

                float distance = (character.gameObject.transform.position - origin).magnitude;

                if (distance > dist) continue;

                float virtexWidth = distance * Mathf.Sin(spread) / Mathf.Sin(angle2);

                targetPoint = origin + aimingDirXZ * distance;

                Collider[] hitColliders = Physics.OverlapSphere(targetPoint, virtexWidth, Const.MaskAllHitable);
                foreach (Collider hitCollider in hitColliders)
                {
                    if (hitCollider is SphereCollider && hitCollider.gameObject.layer == Const.LayerHitable)
                    {
                        continue;
                    }

                    hitPoint = (targetPoint + hitCollider.bounds.center) * 0.5f;
                    if (hitCollider.Raycast(ray, out hit, dist))
                    {
                        hitPoint = hit.point;
                    }

                    if (finalHit.distance > distance)
                    {
                        if (hitCollider.gameObject != shooter.gameObject)
                        {
                            finalHit.distance = distance;
                            finalHit.point = hitPoint;
                            finalTarget = hitCollider.gameObject;
                            aimedCount++;
                        }
                    }
                }
            }
        }

        {
            if (aimedCount > 0)
            {
                Vector3 dir2 = (finalHit.point - origin);
                float dist2 = dir2.magnitude;
                dir2.Normalize();

                if (!Physics.Raycast(origin, dir2, out hit, dist2, Const.MaskObstacles) ||
                    Mathf.Abs(dist2 - hit.distance) < 0.1f)
                {
                    // go to the aimed target
                    hitPoint = finalHit.point;
                    hitObject = finalTarget;
                    return true;
                }
            }
            {
                RaycastHit[] hits = Physics.RaycastAll(ray, dist, Const.MaskHitByProjectile);


                {
                    var min = new RaycastHit();
                    min.distance = float.PositiveInfinity;
                    finalTarget = null;
                    aimedCount = 0;

                    foreach (var hitResult in hits)
                    {
                        var characterData = hitResult.collider.gameObject.GetComponent<CharacterData>();
                        if (characterData != null && characterData.Owner == shooter)
                        {
                            continue;
                        }

                        if (min.distance > hitResult.distance)
                        {
                            min = hitResult;
                            finalTarget = hitResult.collider.gameObject;
                            aimedCount++;
                        }
                    }

                    if (aimedCount > 0)
                    {
                        // go to the aimed target
                        hitPoint = min.point;
                        hitObject = finalTarget;

                        if (Util.FindComponentUpwards<Destructible>(hitObject) != null)
                            return true;
                        return ((1 << min.collider.gameObject.layer) & Const.MaskAllHitable) != 0;
                    }
                    hitObject = null;
                }
            }
            return false;
        }

    }

    /// <summary>
    /// Parents the player under the given object with a local position of zero and unit scale;
    /// StopMeleeAttack later returns the player to this parent.
    /// </summary>
    public void SetParent(GameObject parent)
    {
        mParent = parent;
        this.transform.parent = mParent.transform;

        this.transform.localPosition = Vector3.zero;
        this.transform.localRotation = new Quaternion(0, 0, 0, 0);
        this.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Falls back to the cover of the previous state, for moments when the current state carries no
    /// cover.
    /// </summary>
    public Cover GetCoverAtAnyCost()
    {
        Cover currentCover = GetCoverAny();
        if (currentCover == null)
        {
            currentCover = GetCoverAny(states.previous);
        }
        return currentCover;
    }
    
    #region Arnold travelling camera

    void BeginArnoldTravelCam()
    {
        return;
    }

    private void EndArnoldTravelCam()
    {
        return;
    }
    #endregion

    /// <summary>
    /// Called repeatedly with progress rising to 1. Ends melee if the target is missing or dead;
    /// otherwise eases look weights toward (1, 0.8), turns toward the target at _rotationSpeed
    /// degrees per second, puts the body at the cover's outside point, hides non-hand renderers and
    /// the head, and at progress 1 parents the player to the camera.
    /// </summary>
    public void SetToFirstPerson(float progress)
    {
        if(mMeleeTarget == null || !mMeleeTarget.IsAlive())
        {
            StopMeleeAttack();
            return;
        }

        // Lerp by progress on the current value compounds across calls: from 0 with progress 0.5
        // lookX becomes 0.5, and a later call at 0.8 moves it to 0.9.
        _lookWeightX = Mathf.Lerp(_lookWeightX, 1, progress);
        _lookWeightY = Mathf.Lerp(_lookWeightY, 0.8f, progress);            
        Vector3 cameraPos = Scene.Camera.transform.position;
        cameraPos.y = transform.position.y;

        Quaternion targetRot = GetMeleeTargetRotation();
        transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRot, _rotationSpeed * Time.deltaTime);
        Cover currentCover = GetCoverAny();
        if (currentCover == null)
        {
            currentCover = GetCoverAny(states.previous);
        }
        // Robot players get model-specific offsets from the common data; the T800 costume is
        // sampled first and then raised, while an Exclusivity.Arnold weapon offsets before
        // sampling.
        if (this.isRobot)
        {
            bool isT800 = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData().CostumeType == CostumeData.eCostumeType.T800;
            if (this.inventory.weapon.data.exclusiveTo == WeaponData.Exclusivity.Arnold)
            {
                Vector3 arnoldMeleeMoveForwardVect = transform.forward.normalized * Main.Instance.Data.common.mArnoldMeleeForwardAdjustment; // Arnold is by default meleeing by his flank, this adjustment fixes the offset
                Vector3 arnoldMeleeMoveUpVect = transform.up.normalized * Main.Instance.Data.common.mArnoldMeleeUpAdjustment; // Arnold is by default meleeing by his flank, this adjustment fixes the offset
                transform.position = Util.SamplePosition(currentCover.outside.position + arnoldMeleeMoveForwardVect + arnoldMeleeMoveUpVect);
            }
            // Special T800 cutscene melee animation has bad position given input cover
            else if (isT800)
            {
                Vector3 arnoldMeleeMoveUpVect = transform.up.normalized * Main.Instance.Data.common.mArnoldT800MeleeUpAdjustment;
                transform.position = Util.SamplePosition(currentCover.outside.position) + arnoldMeleeMoveUpVect;
            }
            else
            {
                transform.position = Util.SamplePosition(currentCover.outside.position);
            }
        }
        else
        {
            transform.position = Util.SamplePosition(currentCover.outside.position);
        }

        // Reaching progress 1 switches OnAnimatorMove to the first-person path and makes the
        // camera the parent.
        if (progress >= 1)
        {
            
            mIsFPSMode = true; 
            transform.SetParent(Scene.Camera.transform);
        }


        if (this.isRobot && this.inventory.weapon.data.exclusiveTo == WeaponData.Exclusivity.Arnold)
        {
            // Merge view early when transitioning to first person for damagable parts (Arnold's hands)
            foreach (Renderer renderer in renderersToSetMaterial)
            {
                // With an Exclusivity.Arnold weapon only renderers named with "r_hand" stay
                // visible, otherwise any name with "hand"; kept skinned renderers update when
                // offscreen so their animation keeps running close to the camera.
                if (!renderer.name.Contains("r_hand")) renderer.enabled = false;
                else // r_hand
                {
                    var sk_renderer = renderer as SkinnedMeshRenderer;
                    if (sk_renderer != null)
                    {
                        sk_renderer.updateWhenOffscreen = true;
                    }
                }
            }

        }
        else
        {
            // Merge view early when transitioning to first person
            foreach (Renderer renderer in renderersToSetMaterial)
            {
                if (!renderer.name.Contains("hand")) renderer.enabled = false;
                else
                {
                    var sk_renderer = renderer as SkinnedMeshRenderer;
                    if (sk_renderer != null)
                    {
                        sk_renderer.updateWhenOffscreen = true;
                    }
                }
            }
        }

        {
            Renderer headRenderer = headBone.GetComponentInChildren<Renderer>();
            if (headRenderer != null)
            {
                headRenderer.enabled = false;
            }

            _animator.SetFloat(_lookXHash, _lookWeightX);
            _animator.SetFloat(_lookYHash, _lookWeightY);
        }
    }

    /// <summary>
    /// Finishes the melee entry that StartMeleeAttak deferred until the weapon change animation
    /// ended.
    /// </summary>
    public void OnSwitchWeaponAnimDone()
    {
        if(mIsInMelee)
        {
            StartFirstPersonMode();
        }
    }

    /// <summary>
    /// Plays the enter sound, completes any reload at once, moves the camera to first person on
    /// mMeleeTarget, leaves cover, adjusts hands for the weapon or a left cover, starts bullet time
    /// and blends depth of field toward melee focus over 3 s.
    /// </summary>
    private void StartFirstPersonMode()
    {
        using (Zenmetor.SoundManager.ISoundEffect effect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("cam_enter_melee"))
        {
            if (effect != null)
                effect.Play();
        }

        inventory.weapon.OnReloadCompleted();
        OnReloadFinished();
        Scene.Camera.SwitchToFirstPersonCam(mMeleeTarget);

        TryCoverOut(true); // need to check IsCoveringOut to show form melee animation...

        if (this.isRobot && this.inventory.weapon.data.exclusiveTo == WeaponData.Exclusivity.Arnold)
        {
            humanWeapon.ChangeHands(true, true);
        }
        else if (GetCoverAny().side == Cover.Side.Left)
        {
            humanWeapon.ChangeHands(true, true);
        }

        Main.Instance.TimeControl.RunBulletTime(0.0f, 0.4f, 0.1f, 0.1f, 1f, 0.4f, true);

        DepthOfFieldPostEffectSettings dofPE = Singleton<MissionManager>.Instance.CurrentSceneInfo.PostProcessConfig.GetComponent<DepthOfFieldPostEffectSettings>();
        if (dofPE != null)
        {
            var meleeAttackFocusSettings = new DepthOfFieldPostEffectSettings.DOFSettings(1.0f, 1.0f, 3.0f, 50);
            dofPE.Blend(Singleton<MissionManager>.Instance.CurrentSceneInfo.StartDOFSettings, meleeAttackFocusSettings, 3.0f);
            dofPE.enabled = true;
        }
    }

    /// <summary>
    /// In melee a short-range weapon is selected; otherwise the next weapon, or the one after it
    /// when SwitchWeaponTwice is set, then the swap sound and HUD animation play.
    /// </summary>
    public void SwitchWeapon()
    {
        if(IsInMelee)
        {
            inventory.SwitchToWeaponOfRange(WeaponData.RangeType.Short);
        }
        else
        {
            inventory.SwitchToNextWeapon(true);
            if (this.switchWeaponTwice)
            {
                this.SwitchWeaponTwice = false;
                inventory.SwitchToNextWeapon(true);
            }
        }            
        
        Scene.EffectsManager.PlayCachedSound("P_swap_weapon", transform.position);
        _hud.PlayWeaponSwitchAnim(inventory.weapon);
    }

    public override void ChangeHandedness(bool right, bool resetTranfrom = true)
    {
        humanWeapon.ChangeHands(right, resetTranfrom);
    }

    /// <summary>
    /// Ignored while already in melee. Leaves secondary fire or hides the scope; a weapon that is
    /// not short-range first requests a weapon change, and the first-person switch then happens in
    /// OnSwitchWeaponAnimDone, otherwise it starts at once.
    /// </summary>
    public void StartMeleeAttak(Character target)
    {
        if(mIsInMelee)
        {
            return;
        }

        Debug.Log(" =================== Start Meeleee Attack ================== ");

        mIsInMelee = true;
        mMeleeTarget = target;
        if (mIsInSecondaryFireMode)
        {
            ToggleSecondaryFireMode();
        }
        else if(_hud.SniperHUD.ScopeVisible)
        {
            _hud.SniperHUD.SetScopeVisibility(false);
            _hud.ToggleHudForSniperMode(false);
        }

        if(inventory.weapon.data.GetRange() != WeaponData.RangeType.Short)
        {
            mChangeWeaponRequest = true;
        }
        else
        {
            StartFirstPersonMode();
        }

        PlayerGenericPlayerSound("MeleeWarning", true);
    }

    /// <summary>
    /// The delay runs as a coroutine on the Main instance and then calls StopMeleeAttack, which
    /// does nothing if melee already ended.
    /// </summary>
    public void StopMeleeAttack(float delay)
    {
        Main.Instance.StartCoroutine(StopMeleeAttackAfterDelay(delay));
    }

    protected IEnumerator StopMeleeAttackAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);

        this.StopMeleeAttack();
    }

    /// <summary>
    /// Ignored outside melee. Records whether the player died in melee, restores weapon parent,
    /// hands, cover, renderers, head and parent, then ends bullet time and depth of field;
    /// mMeleeTarget is cleared before the renderers are restored.
    /// </summary>
    public void StopMeleeAttack()
    {
        if(!mIsInMelee)
        {
            return;
        }
        
        Debug.Log(" =================== Stop Meeleee Attack ================== ");

        using (Zenmetor.SoundManager.ISoundEffect effect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("cam_exit_melee"))
        {
            if (effect != null)
                effect.Play();
        }

        mIsInMelee = false;

        // Health at or below 0 marks death in melee; a robot that survives plays a kill voice
        // line.
        bool isDead = health <= 0;
        if (isDead)
            IsDeadInMelee = true;
        else
        {
            IsDeadInMelee = false;

            if (this.isRobot)
            {
                App.Instance.PlayArnoldVoiceOver("ArnoldMeleeKill", this.transform.position, App.VOPlayMethod.Normal);
            }
        }

        if (mIsInSecondaryFireMode)
        {
            ToggleSecondaryFireMode();
        }

        humanWeapon.ResetWeaponParent();
        // The weapon returns to the right hand after melee from a left-side cover, undoing the
        // swap in StartFirstPersonMode.
        if (GetCoverAny().side == Cover.Side.Left)
        {
            humanWeapon.ChangeHands(false, true);
        }

        if (state is CoveredOut)
        {
            TryCoverIn();
        }

        mMeleeTarget = null;

        foreach (Renderer renderer in renderersToSetMaterial)
        {
            renderer.enabled = true;
            SkinnedMeshRenderer sk_renderer = renderer as SkinnedMeshRenderer;
            if (sk_renderer != null)
            {
                sk_renderer.updateWhenOffscreen = false;
            }
        }
        {
            Renderer headRenderer = headBone.GetComponentInChildren<Renderer>();
            if (headRenderer != null)
            {
                headRenderer.enabled = true;
            }

            mIsFPSMode = false;
            // Leaves first-person mode and reattaches to mParent, which SetParent must have set
            // earlier.
            transform.SetParent(mParent.transform);
            Main.Instance.Nui.hud.SetToFirstPerson(false);
            Main.Instance.TimeControl.RunBulletTime(0f, 1.0f, 0.1f, 0.1f, 0.4f, 1.0f, true);
            DepthOfFieldPostEffectSettings dofPE = Singleton<MissionManager>.Instance.CurrentSceneInfo.PostProcessConfig.GetComponent<DepthOfFieldPostEffectSettings>();
            if (dofPE != null)
            {
                dofPE.enabled = false;
            }
        }
    }

    /// <summary>
    /// Builds the stage cover list and places the player in CoveredIn at its start cover
    /// immediately, with no walking; states.Change gets 1 when posing and 0 otherwise.
    /// </summary>
    public void TeleportToNextStage()
    {
        Player xself = this;

        mStartCover = SetCoverObjects();

        CoveredIn state = new CoveredIn();
        state.cover = mStartCover;
        // Walking is not needed for teleporting to cover
        states.Change(xself is Player && (xself as Player).IsPosing() ? 1 : 0, state);

        // The NavMeshAgent is disabled while the transform is written directly and re-enabled
        // afterwards.
        if (_navMeshAgent != null)
            _navMeshAgent.enabled = false;

        transform.position = mStartCover.inside.position;
        transform.rotation = mStartCover.insideCharacterRotation;

        if (_navMeshAgent != null)
            _navMeshAgent.enabled = true;

        humanWeapon.ChangeHands(state.cover.side == Cover.Side.Right, true);
    }

    /// <summary>
    /// Marks destructibles as obstacles, rebuilds the cover list, leaves secondary fire, then walks
    /// along the current PlayerCover's path to the new start cover.
    /// </summary>
    public void MoveToNextStage()
    {
        Singleton<MissionManager>.Instance.CurrentSceneInfo.MarkDestructiblesAsObstacles(true);

        var currentCover = SetCoverObjects();

        Singleton<MissionManager>.Instance.CurrentSceneInfo.ChangeCoverStatus(Mission1.CoverFilter.Player, currentCover);

        if (mIsInSecondaryFireMode)
        {
            // need to turn off weapon mode so player transitions to the next cover in the proper range
            ToggleSecondaryFireMode();
        }

        PlayerCover playerCover = GetCoverAny() as PlayerCover;
        PlayerPath travelToNextCoverPath = playerCover.GetPathToCover(currentCover);

        MoveToCover(currentCover, travelToNextCoverPath, 0);
    }

    /// <summary>
    /// Returns the y of the normalized cross product of the two flattened directions, so its sign
    /// tells the side. With the reference at the origin and the start cover at (0,0,1), a cover at
    /// (1,0,0) gives -1 and one at (-1,0,0) gives +1.
    /// </summary>
    private float GetSideByVectorProduct(Vector3 pointOfReference, Vector3 startCoverPosition, Vector3 currentCoverPosition)
    {
        Vector3 pointOfReferenceCoverVector = startCoverPosition - pointOfReference;
        pointOfReferenceCoverVector.Normalize();
        pointOfReferenceCoverVector.y = 0;

        Vector3 pointOfReferencePlayerVector = currentCoverPosition - pointOfReference;
        pointOfReferencePlayerVector.Normalize();
        pointOfReferencePlayerVector.y = 0;

        Vector3 result = Vector3.Cross(pointOfReferencePlayerVector, pointOfReferenceCoverVector);
        result.Normalize();
        return result.y;
    }

    /// <summary>
    /// Orders covers around startCover using a reference point one unit behind it. Positive-side
    /// covers are sorted nearest first and each inserted at the front, so the list reads farthest
    /// positive … nearest positive, start, nearest negative … farthest negative. Covers with side
    /// exactly 0 are left out and trip the count assert.
    /// </summary>
    public void SetCoverObjectsByDirection(Cover startCover, List<Cover> data)
    {
        //get forward point for reference - one unit in front of starting cover
        Vector3 pointOfReference = startCover.gameObject.transform.position - startCover.gameObject.transform.forward;

        List<Cover> coverList = new List<Cover>();
        List<Cover> listToSort = new List<Cover>();
        List<Cover> reMainingCovers = new List<Cover>();
        coverList.Add(startCover);

        //check right searching
        for (int i = 0; i < data.Count; i++)
        {
            if (startCover != data[i])
            {
                if (GetSideByVectorProduct(pointOfReference, startCover.gameObject.transform.position, data[i].gameObject.transform.position) > 0)
                {
                    listToSort.Add(data[i]);
                }
            }
        }

        listToSort.Sort(delegate(Cover x,Cover y)
        {
            float x1 = Vector3.Magnitude(pointOfReference - x.transform.position);
            float y1 =  Vector3.Magnitude(pointOfReference - y.transform.position);
            return x1.CompareTo(y1);
        });

        for (int i = 0; i < listToSort.Count; i++)
        {
            coverList.Insert(0, listToSort[i]);
        }

        //check left searching
        for (int i = 0; i < data.Count; i++)
        {
            if (startCover != data[i])
            {
                if (GetSideByVectorProduct(pointOfReference, startCover.gameObject.transform.position, data[i].gameObject.transform.position) < 0)
                {
                    reMainingCovers.Add(data[i]);
                }
            }
        }

        reMainingCovers.Sort(delegate(Cover x, Cover y)
        {
            float x1 = Vector3.Magnitude(pointOfReference - x.transform.position);
            float y1 =  Vector3.Magnitude(pointOfReference - y.transform.position);
            return x1.CompareTo(y1);
        });

        for (int i = 0; i < reMainingCovers.Count; i++)
        {
            coverList.Add(reMainingCovers[i]);
        }

        HdDebug.Assert(coverList.Count == data.Count, string.Format("Cover list mismatch. Expected {0} but only have {1}.", data.Count, coverList.Count));
        SetCoverList(coverList);
    }


    /// <summary>
    /// Keeps PlayerCovers meant for the player in the current mission stage, with exactly one start
    /// point, then chains outward: repeatedly the nearest remaining cover on the left of the last
    /// one is put at the front, then the same to the right at the back. Covers neither chain
    /// reaches are left out and trip the count assert. Returns the start cover.
    /// </summary>
    private Cover SetCoverObjects()
    {
        const bool skipCoverDestructibleCheck = true;
        
        List<Cover> allCoversForUse = Singleton<MissionManager>.Instance.CurrentSceneInfo.GetCovers(Mission1.CoverFilter.Player);
        List<Cover> coversForUse = new List<Cover>();
        List<Cover> coversForUseCopy = new List<Cover>();
        int missionStage = Singleton<MissionManager>.Instance.CurrentMission.CurrentStage;
        Cover startCover = null;
        foreach (var c in allCoversForUse)
        {
            if (c is PlayerCover)
            {
                PlayerCover cover = c as PlayerCover;

                // We only care about covers that are player-oriented
                if (!cover.IsForPlayer())
                    continue;

                if (cover.Stage != missionStage)
                    continue;

                if (cover.startPoint)
                {
                    HdDebug.Assert(startCover == null, string.Format("There is more than one cover start point. Found '{0}' and '{1}'.", HdGameObjectUtils.GetFullPath(startCover), HdGameObjectUtils.GetFullPath(cover)));
                    startCover = cover;
                }

                coversForUseCopy.Add(c);
            }
        }
        HdDebug.Assert(startCover != null, "Missing the cover start point.");
        HdDebug.Assert(coversForUseCopy.Contains(startCover) == skipCoverDestructibleCheck);

        // Expected number of covers
        int expectedCount = coversForUseCopy.Count;

        // The first cover is not necessary the start point
        // It depends wether the start point is part of the covers
        coversForUseCopy.Remove(startCover);
        coversForUse.Add(startCover);

        Cover currLeftToCheck = null;
        Cover currLeftCheckBase = startCover;
        while (true)
        {
            currLeftToCheck = CalculateCoverLeftRight(currLeftCheckBase, coversForUseCopy, false);
            if (currLeftToCheck == null)
                break;

            coversForUse.Insert(0, currLeftToCheck);
            coversForUseCopy.Remove(currLeftToCheck);
            currLeftCheckBase = currLeftToCheck;
        }

        currLeftToCheck = null;
        Cover currRightCheckBase = startCover;
        while (true)
        {
            currLeftToCheck = CalculateCoverLeftRight(currRightCheckBase, coversForUseCopy, true);
            if (currLeftToCheck == null)
                break;

            coversForUse.Add(currLeftToCheck);
            coversForUseCopy.Remove(currLeftToCheck);
            currRightCheckBase = currLeftToCheck;
        }

        HdDebug.Assert(coversForUse.Count == expectedCount,
                string.Format("Cover list mismatch. Expected {0} but only have {1}.", expectedCount, coversForUse.Count));
        SetCoverList(coversForUse);
        
        DebugLog.Print(string.Format("SetCoverObjects: cover count:{0} start cover{1} pos:{2}", 
            coversForUse.Count, 
            HdGameObjectUtils.GetFullPath(startCover), 
            startCover.transform.position));

        return startCover;
    }

    /// <summary>
    /// Uses a plane through the cover with normal right (or -right when isRight) and keeps covers
    /// whose signed distance is ≤ 0, then returns the nearest by squared distance, or null. For a
    /// cover at the origin with right (1,0,0), a cover at (-2,0,0) is found on the left and one at
    /// (3,0,0) on the right.
    /// </summary>
    private Cover CalculateCoverLeftRight(Cover cover, List<Cover> coverList, bool isRight)
    {
        Vector3 currCoverPos = cover.transform.position;
        Vector3 currCoverVerticalAdj = cover.transform.right;
        if (isRight == true)
        {
            currCoverVerticalAdj = -currCoverVerticalAdj;
        }
        Plane currCoverVerticalPlane = new Plane(currCoverVerticalAdj, currCoverPos);

        float minDistance = float.MaxValue;
        Cover minCover = null;
        foreach (var c in coverList)
        {
            if (c == cover)
                continue;

            Vector3 iterCoverPos = c.transform.position;
            float distance = currCoverVerticalPlane.GetDistanceToPoint(iterCoverPos);
            if (distance > 0.0f)
                continue;

            Vector3 vecDist = iterCoverPos - currCoverPos;
            float magDist = vecDist.sqrMagnitude;
            if (magDist < minDistance)
            {
                minCover = c;
                minDistance = magDist;
            }
        }

        return minCover;
    }
    #region Weapon Handling

    /// <summary>
    /// Proportional step pk × (target − measured) whose size is clamped to [minOutput, maxOutput]
    /// while its sign is kept. Example: target 0, measured 30, pk 1/90 gives −0.333 when the cap is
    /// above 0.333.
    /// </summary>
    private float SolveBlendWeight(float target, float measured, float pk, float minOutput, float maxOutput)
    {
        float result = pk * (target - measured);
        return Mathf.Sign(result) * Mathf.Clamp(Mathf.Abs(result), minOutput, maxOutput);
    }

    /// <summary>
    /// Chooses an aim reference (muzzle while covering, else the hand dummy), measures pitch and
    /// yaw error to shootingTo, steps the look weights toward the error, turns the body when the
    /// yaw weight saturates, and sets _aimingIKWeight, which CanActuallyShoot checks.
    /// </summary>
    private void BlendAimingAnimation()
    {
        bool selectedRightHand = IsProperHandSelected();
        Transform aimDummy;
        bool isCovering = IsCoveringOut() || IsCoveringIn();

        if (isCovering)
        {
            aimDummy = GetMuzzle(inventory.weapon, 0);
        }
        else if (inventory.weapon.operation == WeaponData.OperationType.TwoHanded)
        {
            aimDummy = IsWeaponInRightHand ? _aimRightDummy : _aimLeftDummy;
        }
        else
        {
            aimDummy = dualWieldMode != DualWieldMode.LeftHand ? _aimRightDummy : _aimLeftDummy;
        }

        float epsilon = 0.00001f;
        Vector3 targetDir = shootingTo - aimDummy.position;
        Vector3 aimDummyRight = isCovering ? aimDummy.right : aimDummy.right;
        Vector3 aimDummyFoward = !isCovering ? -aimDummy.forward : aimDummy.forward;
        Vector3 aimDummyUp = !isCovering ? aimDummy.up : -aimDummy.up;

        Vector3 targetDirNorm = targetDir.normalized;
        float suggestedPitch = Firearm.GetAngle(targetDirNorm, aimDummyUp, Vector3.Cross(targetDirNorm, aimDummyUp).normalized);
        Vector3 targetProjX = aimDummyRight * Vector3.Dot(aimDummyRight, targetDirNorm) + aimDummyUp * Vector3.Dot(aimDummyUp, targetDirNorm);
        Vector3 aimDummyProjX = targetProjX.normalized;
        float suggestedXDegreeDiff = Firearm.GetAngle(aimDummyProjX, aimDummyUp, aimDummyFoward);

        Vector3 xRot = (aimDummyFoward * Vector3.Dot(aimDummyFoward, targetDirNorm) + aimDummyUp * Vector3.Dot(aimDummyUp, targetDirNorm)).normalized;
        // also visualizes the rotation of the character
        float xAngle = Firearm.GetAngle(xRot, aimDummyUp, aimDummyRight);

        if (selectedRightHand)
        {
            // Caps scale as (angle/15)^1.5: 15 degrees gives 1 and 30 degrees about 2.83, so the
            // cap only bites for errors well under 1 degree.
            float leftWeightClampFactor = Mathf.Pow(Mathf.Abs(xAngle) / 15, 1.5f);
            float rightWeightClampFactor = Mathf.Pow(Mathf.Abs(suggestedPitch) / 15, 1.5f);

            float suggestedXRotation = SolveBlendWeight(0f, xAngle, 1f / 90f, 0f, leftWeightClampFactor);
            float suggestedYRotation = SolveBlendWeight(0, -suggestedPitch, 1f / 90f, 0f, rightWeightClampFactor);

            // Larger corrections move faster: a step of 0.333 allows 4 + 3.33 ≈ 7.3 weight units
            // per second.
            float suggestedXRotationDtFactor = 4f + Mathf.Abs(suggestedXRotation) / 0.1f;
            float suggestedYRotationDtFactor = 4f + Mathf.Abs(suggestedYRotation) / 0.1f;

            _lookWeightX = Mathf.MoveTowards(_lookWeightX, _lookWeightX + suggestedXRotation,
                deltaTime * suggestedXRotationDtFactor);
            _lookWeightY = Mathf.MoveTowards(_lookWeightY, _lookWeightY + suggestedYRotation,
                deltaTime * suggestedYRotationDtFactor);
        }

        if (IsCoveredOut())
        {
            // Beyond ±0.9 the body itself turns: lookX 0.95 gives 1 × 180 = 180 degrees per
            // second, and the clamped maximum 1.0 gives 360.
            float adjustAngle = 0.0f;
            if (_lookWeightX < -0.9f)
            {
                adjustAngle = (_lookWeightX + 0.9f) / 0.05f;
            }
            if (_lookWeightX > 0.9f)
            {
                adjustAngle = (_lookWeightX - 0.9f) / 0.05f;
            }
            transform.Rotate(Vector3.up, adjustAngle * 180f * deltaTime);
        }

        if (IsCoveringOut())
        {
            if (_animator.GetBool(IsCoverLowHash))
            {
                _lookWeightY = -0.25f;
            }
            else
            {
                _lookWeightY = -0.25f;
            }
            if (_animator.GetBool(IsCoverRightHash))
            {
                _lookWeightX = 0.25f;
            }
            else
            {
                _lookWeightX = -0.25f;
            }
        }

        _lookWeightX = Mathf.Clamp(_lookWeightX, -1f, 1f);
        _lookWeightY = Mathf.Clamp(_lookWeightY, -1f, 1f);

        _animator.SetFloat(_lookXHash, _lookWeightX);
        _animator.SetFloat(_lookYHash, _lookWeightY);

        // Error 0 gives weight 1, 15 degrees gives 0.5^0.125 ≈ 0.917, and 30 degrees or more gives
        // 0.
        float normalizedAim = 1.0f - Mathf.Clamp01(suggestedXDegreeDiff / 30.0f);
        _aimingIKWeight = Mathf.Pow(normalizedAim, 0.125f);
    }

    #endregion
    /// <summary>
    /// Called once per lever action: adds that many pellets, lowers the remaining lever count by
    /// one (floored at 0) and refreshes the ammo HUD.
    /// </summary>
    public void ReloadedLeverActionShotgun(int pellets)
    {
        inventory.weapon.AddAmmo(pellets);
        int pelletsToReload = _animator.GetInteger(LeverActionPelletCountForReloadHash) - 1;
        _animator.SetInteger(LeverActionPelletCountForReloadHash, Mathf.Max(0, pelletsToReload));
        _hud.WeaponSwitchHUD.CurrentHudAmmoClip.RefreshAmmoAndCapacity();
        _hud.WeaponSwitchHUD.UpdateAmmoTexts(inventory.weapon);
        Scene.EffectsManager.PlayCachedSound("ShotgunLeverReload", transform.position);
    }

    public void ClearLeverActionShotgunPelletsToReload()
    {
        _animator.SetInteger(LeverActionPelletCountForReloadHash, 0);
    }

    public bool IsDying()
    {
        return state != null && state is Dying;
    }

    /// <summary>
    /// Entry handling before base: death and cover sounds, melee placement at the cover, reload HUD
    /// stop, lever count, movement setup, and weapon change or fidget actions; after base: cover-in
    /// sounds and hands, plus the shotgun delay on CoveredOut.
    /// </summary>
    protected override void OnEnter(CharState state)
    {
        if (state is Dying) 
        {
            if (!isRobot)
            {
                PlayerGenericPlayerSound("AlexDeath", true);
            }

            // If it is T800
            else if (Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData().CostumeType == CostumeData.eCostumeType.T800)
            {
                Scene.EffectsManager.PlayCachedSound("E_Die", this.transform.position);
            }
        }

        if (state is CoveringOut)
        {
            Scene.EffectsManager.PlayCachedSound("P_exit_Cover", this.transform.position);

            if (HasEquippedSniper())
            {
                Scene.EffectsManager.PlayCachedSound("P_Scope_on", this.transform.position);
            }

            if (IsInMelee)
            {                
                Cover currentCover = GetCoverAny();

                if (currentCover == null)
                {
                    currentCover = GetCoverAny(states.previous);
                }
                
                // In melee the body is snapped to the cover's outside point and its yaw.
                transform.position = Util.SamplePosition(currentCover.outside.position);
                transform.rotation = Quaternion.Euler(0, currentCover.outside.rotation.eulerAngles.y, 0);      
            }
        }

        Weapon weapon;
        // Runs on any state entry while the upper state is Reloading; for an Exclusivity.Arnold
        // short-range weapon with a clip of 8 holding 3, the lever count becomes 5.
        if (upperStates != null && upperState is Reloading)
        {
            _hud.WeaponHUD.StopReloadAnimation(true);
            _hud.WeaponSwitchHUD.StopBlinkingWeaponHUDForReload();

            weapon = inventory.weapon;
            if (this.isRobot && weapon.data.exclusiveTo == WeaponData.Exclusivity.Arnold && weapon.data.IsShortRange())
            {
                // setup the number of lever action needed to reload the rounds
                int numberOfPelletsToReload = Mathf.Max(0, weapon.GetAmmoClipSize() - weapon.GetAmmoInClip());
                _animator.SetInteger(LeverActionPelletCountForReloadHash, numberOfPelletsToReload);
            }
        }

        if (state is Moving)
        {
            ChangeHandedness(true, true);
            humanWeapon.DetachBulletObjectFromHand();
            MovingToCover _state = state as MovingToCover;
            if (_state != null && _state.travelPath != null && _state.travelPath.PathLocators != null )
            {
                // The path locators are copied so that removing fired ones in OnUpdate leaves the
                // travel path's own list untouched.
                _state.pathLocators = new List<HdPathLocator>(_state.travelPath.PathLocators.ToArray());
            }
            
            // Squadmate voice lines on a move need at least 5 s of session time and friends;
            // robots pick the near line when a GenericFighter is within 5 m.
            if (Scene.Mission.SessionTime > 5.0f && Scene.Friends != null && Scene.Friends.Count > 0 )
            {
                int generalFighterCount = 0;
                int globalFighterCountWithin5m = 0;

                foreach (Character c in Scene.Friends)
                {
                    if (c is GenericFighter)
                    {
                        generalFighterCount += 1;

                        if (Vector3.Distance(this.transform.position, c.transform.position) < 5.0f)
                            globalFighterCountWithin5m += 1;
                    }
                }
                                                
                if (this.isRobot)
                {
                    if (globalFighterCountWithin5m > 0)
                    {
                        App.Instance.PlayArnoldVoiceOver("ArnoldCoverNear", this.transform.position, App.VOPlayMethod.Normal);
                    }
                    else if (generalFighterCount > 0)
                    {
                        App.Instance.PlayArnoldVoiceOver("ArnoldCover", this.transform.position, App.VOPlayMethod.Normal);
                    }
                }
                else if (generalFighterCount > 0)
                {
                    App.Instance.PlayArnoldVoiceOver("ArnoldInstructionToLopez", this.transform.position, App.VOPlayMethod.Normal);
                }
            }

            BeginArnoldTravelCam();
        }

        if (state is ChangeWeapon && !(state is Posing))
        {
            humanWeapon.DetachBulletObjectFromHand();
            mCurrentAnimAction = AnimatorActions.ChangeWeapon;
            StartAnimatorAction(AnimatorActions.ChangeWeapon);
        }

        if (IsInFidget() && !(state is Posing))
        {
            mCurrentAnimAction = AnimatorActions.Fidget;
            StartAnimatorAction(AnimatorActions.Fidget);
        }

        base.OnEnter(state);

        if (state is CoveringIn)
        {
            Scene.EffectsManager.PlayCachedSound("P_enter_Cover", this.transform.position);

            if (HasEquippedSniper())
            {
                Scene.EffectsManager.PlayCachedSound("P_Scope_off", this.transform.position);
            }

            if (this.isRobot && this.inventory.weapon.data.exclusiveTo == WeaponData.Exclusivity.Arnold &&
                this.inventory.weapon.data.GetRange() == WeaponData.RangeType.Short)
            {
                ChangeHandednessBasedOnCover(true);
            }
        }

        if (state is CoveredIn && this.isRobot && this.inventory.weapon.data.exclusiveTo == WeaponData.Exclusivity.Arnold &&
                this.inventory.weapon.data.GetRange() == WeaponData.RangeType.Short)
        {
            ChangeHandednessBasedOnCover(true);
        }

        if (state is CoveredOut)
        {
            humanWeapon.DetachBulletObjectFromHand();
            if (!IsInMelee && !IsInSecondaryFireMode && inventory.weapon.data.IsShortRange())
            {
                // The timer is reused once created; each entry restarts it at 0.18 s.
                if (_shotgunShootDelayTimer == null)
                    _shotgunShootDelayTimer = new CountdownTimer();
                _shotgunShootDelayTimer.Run(0.18f);
            }
        }        
    }

    /// <summary>
    /// The direction argument is not read; only a change request is raised for OnUpdate to act on.
    /// </summary>
    public void SwitchToNextWeaponInInventory(bool forward)
    {
        mChangeWeaponRequest = true;
    }

    public void AttachDetachRPGRocket(bool detach)
    {
        PlayerCover playerCover = GetCoverAny() as PlayerCover;
        if (playerCover != null)
        {
            // fail safe to ensure the RPG rocket mesh renderer is shown when player is transitioning
            if (!detach && state is Moving)
                detach = true;
            humanWeapon.AttachDetachRPGRocket(detach, playerCover.side == Cover.Side.Right);
        }
    }

    /// <summary>
    /// The event comes from both the base layer and the short-range layer; it is handled from the
    /// base layer only when the short-range layer is inactive, and from the layer only when it is
    /// active, so exactly one copy runs. Right covers use magazine 2, left covers magazine 1.
    /// </summary>
    public void DetachMagazineEvent(bool triggeredFromBaseLayer)
    {
        // we gotta process the event only once, so we use the trigger source to guard the flow
        if (triggeredFromBaseLayer && IsPlayerShortRangeLayerActive) return;
        if (!triggeredFromBaseLayer && !IsPlayerShortRangeLayerActive) return;

        PlayerCover playerCover = GetCoverAny() as PlayerCover;
        if (playerCover != null)
        {
            bool isRightHandCover = playerCover.side == Cover.Side.Right;
            if (isRightHandCover)
            {
                humanWeapon.ShowReloadMagazine2(true);
            }
            else
            {
                humanWeapon.ShowReloadMagazine1(true);
            }
        }
    }

    /// <summary>
    /// Same single-handling rule as DetachMagazineEvent, hiding the reload magazine again.
    /// </summary>
    public void AttachMagazineEvent(bool triggeredFromBaseLayer)
    {
        // we gotta process the event only once, so we use the trigger source to guard the flow
        if (triggeredFromBaseLayer && IsPlayerShortRangeLayerActive) return;
        if (!triggeredFromBaseLayer && !IsPlayerShortRangeLayerActive) return;

        PlayerCover playerCover = GetCoverAny() as PlayerCover;
        if (playerCover != null)
        {
            bool isRightHandCover = playerCover.side == Cover.Side.Right;
            if (isRightHandCover)
            {
                humanWeapon.ShowReloadMagazine2(false);
            }
            else
            {
                humanWeapon.ShowReloadMagazine1(false);
            }
        }
    }

    /// <summary>
    /// Robot players also count any range layer playing an animation with the shooting tag.
    /// </summary>
    public override bool IsDuringShooting()
    {
        if (this.isRobot)
        {
            ArnoldAnimatiorHelper arnoldHelper = _animatorHelper as ArnoldAnimatiorHelper;
            if (arnoldHelper != null)
            {
                bool hasArnoldShootingStateForTags = 
                        arnoldHelper.IsShortRangeLayerPlayingAnimWithTag(ShootingHash) ||
                        arnoldHelper.IsMediumRangeLayerPlayingAnimWithTag(ShootingHash) ||
                        arnoldHelper.IsLongRangeLayerPlayingAnimWithTag(ShootingHash);
                return base.IsDuringShooting() || hasArnoldShootingStateForTags;
            } 
        }
        return base.IsDuringShooting();
    }

    /// <summary>
    /// Per-state update: HUD visibility, wantToShoot and animator speed first, then weapon change
    /// and fidget timing, then a reset of isShooting followed by aiming, hand blend, path events
    /// while moving, aim IK outside cover, scope hiding, the one-time squad line and finally base.
    /// </summary>
    protected override void OnUpdate(CharState state)
    {
        if (Tutorial.IsTutorial2Completed() && !Singleton<MissionManager>.Instance.CurrentMission.IsCompleted)
        {
            if (Main.Instance.Nui.hud.hidden)
            {
                // Check the recovery state of the screen
                if (IsInCoverAny() && !Scene.Camera.IsDoingBehaviour)
                {
                    Main.Instance.Nui.hud.hidden = false;
                    Main.Instance.Nui.hud.PlayHudAppear();
                }
            }
            else if (IsMoving() && !Main.Instance.Nui.hud.hidden)
            {
                Main.Instance.Nui.hud.hidden = true;
            }
        }

        // wantToShoot is only true in CoveredOut while aiming (or point shooting).
        wantToShoot = state is CoveredOut && (_hud.IsPlayerAiming() || isPointShooting);
        if(upperState is Reloading)
        {
            // Reload speed = layer constant / clamped reload time. A non-short layer (11/3 ≈ 3.67)
            // with a 2 s reload gives 1.83; the short layer 25/9 ≈ 2.78 gives 1.39.
            float animationSpeed = !IsPlayerShortRangeLayerActive ? 11f / 3f : 25f / 9f;
            if (this.isRobot)
            {
                if (IsPlayerShortRangeLayerActive)
                {
                    animationSpeed = 23.0f / 9.0f;
                }
                else if (this.IsArnoldLongRangeLayerActive)
                {
                    animationSpeed = 21.0f / 13.0f;
                }
                else if (this.IsArnoldShortRangeLayerActive)
                {
                    animationSpeed = 25.0f / 9.0f;
                }
            }

            float weaponReloadTime = Mathf.Clamp(inventory.weapon.data.reloadingTime, 
                        Main.Instance.Data.common.minReloadTimeForPlayer, 
                        Main.Instance.Data.common.maxReloadTimeForPlayer);
            if (!IsInMelee)
            {
                _animator.speed = animationSpeed / weaponReloadTime;
            }
            else
            {
                // In melee the speed is divided by timeScale, so bullet time does not slow the
                // reload.
                _animator.speed = 2.0f / Time.timeScale;
            }
        }
        else
        {
            
            // Short-range shooting outside melee runs the animator at rate of fire + 0.2, e.g. 2.4
            // gives 2.6.
            if(!mIsInMelee 
            && humanWeapon.GetWeapon().data.GetRange() == WeaponData.RangeType.Short
            && IsCoveredOut() && IsDuringShooting())
            {
                // SMG rate is 15; SMG animation rate is 12; animator.speed is 15-12=3;
                // shotgun rate is 2.4; shotgun animation rate is 15; animator.speed is 17.4.
                
                // tweak to increase speed...
                _animator.speed = inventory.weapon.GetRateOfFire() + 0.2f;
            }
            else
            {
                _animator.speed = 1;


                //player's body should look at the same direction ass camera is facing
                if( mIsInMelee && !IsCoveredOut())
                {
                    // Melee outside CoveredOut speeds animation up and divides by timeScale to
                    // offset bullet time.
                    _animator.speed = 4.0f/Time.timeScale;
                }                    
                if(mIsInMelee && IsCoveredOut() && IsArnoldShortRangeLayerActive)
                {
                    Quaternion rot = Scene.MainCameraTransform.rotation;
                    transform.rotation = Quaternion.Lerp(transform.rotation, rot, Time.deltaTime / Time.timeScale);
                }
            }
            
            if(!IsInSecondaryFireMode)
            {
                if(!_hud.WeaponHUD.PlayingReloadAnimation 
                && !_hud.WeaponSwitchHUD.IsSwitchAnimPlaying)
                {
                    // Warn at or below the low-ammo share: with 25 percent and a clip of 30, 7
                    // rounds (0.233) blinks and 8 (0.267) does not; robots and melee never blink.
                    float ammoInClip = inventory.weapon.GetAmmoInClip();
                    float clipSize = inventory.weapon.GetAmmoClipSize();

                    float lowOnAmmoPercentage = Mathf.Clamp(Main.Instance.Data.common.lowOnAmmoPercentage / 100f, 0.0f, 1.0f);
                
                    if (ammoInClip / clipSize <= lowOnAmmoPercentage && !IsInMelee && !this.isRobot)
                    {
                        _hud.WeaponHUD.PlayReloadAnimation();
                        _hud.WeaponSwitchHUD.StartBlinkingWeaponHUDForReload();    
                    }
                }
            }
        }

        // The request is consumed once; the player tries to cover in, and a new ChangeWeapon
        // starts unless a switch is already running outside melee.
        if (ChangeWeaponRequest)
        {
            mChangeWeaponRequest = false;
            if (!IsCoveredIn())
            {
                if (CanCoverIn())
                    CoverIn();
            }
            if(!mIsInMelee && (IsSwitchingWeapons() || _hud.WeaponSwitchHUD.IsSwitchAnimPlaying))
            {
            }
            else
            {
                ChangeWeapon _state = new ChangeWeapon();
                upperStates.Change(_state);
            }
        }

        // Idle in cover, a random interval between the configured minimum and maximum (0.1 s once
        // the mission is complete) must pass before a Fidget starts.
        if (IsCoveredIn() && !IsInFidget() && !IsReloading() && !IsSwitchingWeapons())
        {
            if (_fidgetTimer == null)
            {
                float idleTime = UnityEngine.Random.Range(Main.Instance.Data.common.playerFidgetIntervalMin, Main.Instance.Data.common.playerFidgetIntervalMax);
                if (Singleton<MissionManager>.Instance.CurrentMission.IsCompleted) // speed up fidget for an epilogue shot
                    idleTime = 0.1f;
                _fidgetTimer = new CountdownTimer(idleTime);
            }
            else if (_fidgetTimer != null && _fidgetTimer.IsRunning() == false)
            {
                Fidget _state = new Fidget();
                upperStates.Change(_state);
                _fidgetTimer = null;
            }
        }
        else if (_fidgetTimer != null)
        {
            _fidgetTimer = null;
        }

        // Cleared every frame; Aim, through ButtonFireAim, sets isShooting again when firing
        // conditions still hold.
        isShooting = false;
        _isVictimLocked = false;

        if (Main.Instance.Nui.hud != null)
        {
            Main.Instance.Nui.hud.CrossHair.OnAimAtTarget(false, false, false);
        }

        if (state is CoveredOut || state is CoveringOut)
        {
            Aim();
        }
        else if (state is CoveredIn && _hud.IsPlayerLookingAround())
        {
            CoveredInAim();
        }

        // Hand blend and aiming bools are pushed to the animator only in full states.
        if(state is Human.FullState)
        {
            if (dualWieldMode == DualWieldMode.RightHand)
            {              
                _isWeaponRightBool = 1.0f;
            }
            else if (dualWieldMode == DualWieldMode.LeftHand)
            {
                _isWeaponRightBool = 0.0f;
            }

            _isWeaponRightBoolSmoothed = Mathf.MoveTowards(_isWeaponRightBoolSmoothed, _isWeaponRightBool, deltaTime * 3.0f);
            
            _animator.SetBool(_isTwoHandsAimingHash, dualWieldMode == DualWieldMode.BothHands );
            _animator.SetFloat(_isWeaponRightBoolHash, _isWeaponRightBoolSmoothed);
            _animator.SetBool(_ironSightHash, IsFirstPerson);
        }          

        // Walks the travel path: fires at most one path locator event per frame, then advances to
        // the next point once within 0.3 m.
        if(state is Moving) //move forced by design or startup
        {
            MovingToCover _state = state as MovingToCover;
            if (_state.travelPath != null && _state.nextPointIndex < _state.travelPath.GetNumberOfPoints() - 1)
            {
                float distToNextPoint = Vector3.Distance(transform.position, _state.nextPoint);

                if (_state.pathLocators != null )
                {
                    foreach (HdPathLocator location in _state.pathLocators)
                    {
                        // A locator fires when its point index is passed, within 0.3 m, more than
                        // 150 degrees behind the facing, or when it lies on the current segment no
                        // closer to the next point than the player is.
                        var hitOne = _state.nextPointIndex > location.NextPathPointIndex;

                        float distToLocation = Vector3.Distance(transform.position, location.transform.position);
                        hitOne = hitOne || distToLocation < 0.3f;
                        Vector3 ForwardDirection = transform.forward.normalized;
                        Vector3 DirToLocation = Util.ZeroY(location.transform.position - transform.position).normalized;
                        float angle = Vector3.Angle(ForwardDirection, DirToLocation);
                        hitOne = hitOne || angle > 150;
   
                        hitOne = hitOne || (location.PreviousPathPointIndex + 1 == _state.nextPointIndex
                            && (location.DistanceToNextPoint / distToNextPoint) >= 1.0f);

                        if (hitOne)
                        {
                            Debug.Log(string.Format("LocName:{0}     Loc next Index:{1}   distanceToLoc:{2}     angle {3}", 
                                location.name, location.NextPathPointIndex, distToLocation, angle));

                            PathEventLocator eventLocation = location as PathEventLocator;
                            if (eventLocation != null )
                            {
                                eventLocation.ExecuteEvent();
                            }

                            Debug.Log(" Exectuted Event for   " + location.name);
                            // Breaking right after the removal avoids continuing a foreach over a
                            // list that was just changed, which would throw.
                            _state.pathLocators.Remove(location);
                            break;
                        }
                    }                   
                }

                if (distToNextPoint < 0.3f)
                {
                    _state.previousPoint = _state.nextPoint;
                    _state.nextPointIndex++;
                    _state.nextPoint = _state.travelPath.GetPointPositionByIndex(_state.nextPointIndex);
                }

                if (_hud.SniperHUD != null && _hud.SniperHUD.ScopeVisible == true)
                {
                    _hud.SniperHUD.SetScopeVisibility(false);
                    _hud.ToggleHudForSniperMode(false);
                }
            }
        }
        else if (state is CoveredOut || state is CoveringOut)
        {
            if(!mIsInMelee)
            {
                // Aim blending is skipped while Exclusivity.Arnold short or long weapons are
                // shooting or waiting on the reload delay, and for Arnold snipers and shotguns
                // during CoveringOut.
                bool isReloadDelayWaiting = _reloadDelayTimer != null && _reloadDelayTimer.IsRunning();
                // widening the IK solver range of shotgun animations as this influences rendering the magazine
                bool doesArnoldSMGHaveMaterialTinkering = this.isRobot && this.inventory.weapon.data.exclusiveTo == WeaponData.Exclusivity.Arnold && this.inventory.weapon.data.IsShortRange() && IsDuringShooting();
                bool doesArnoldSniperHaveMaterialTinkering = this.isRobot && this.inventory.weapon.data.exclusiveTo == WeaponData.Exclusivity.Arnold && this.inventory.weapon.data.IsLongRange() && (IsDuringShooting() || isReloadDelayWaiting);
                bool isPreventSMGIK = state is CoveringOut && (HasEquippedSniper() && this.inventory.weapon.data.exclusiveTo == WeaponData.Exclusivity.Arnold);
                bool isPreventShotgunIK = state is CoveringOut && this.inventory.weapon.data.IsShortRange();
                if (!doesArnoldSMGHaveMaterialTinkering && !isPreventSMGIK && !doesArnoldSniperHaveMaterialTinkering && !isPreventShotgunIK)
                {
                    BlendAimingAnimation();
                }                

                if (state is CoveringOut)
                {
                    if (!isRobot && HasEquippedSniper())
                    {
                        Cover currentCover = GetCoverAny();
                        if (currentCover == null)
                        {
                            currentCover = GetCoverAny(states.previous);
                        }
                        if (!_animator.isMatchingTarget)
                        {
                            // Non-robot snipers are steered during CoveringOut toward the cover's
                            // outside point (x/z only) and the camera's yaw.
                            _animator.MatchTarget(Util.SamplePosition(currentCover.outside.position), Quaternion.Euler(0, Scene.MainCameraTransform.rotation.eulerAngles.y, 0), AvatarTarget.Root, new MatchTargetWeightMask(new Vector3(1, 0, 1), 0.99f), 0.1f, 0.99f);
                        }
                    }
                }
            }
            else
            {
                Debug.DrawLine(transform.position, transform.position + (transform.forward * 2.0f), Color.green);
                Debug.DrawLine(Scene.Camera.transform.position, Scene.Camera.transform.position + Scene.Camera.transform.forward, Color.yellow);
            }
        }
        else if(state is CoveredIn || state is CoveringIn)
        {
            if (_hud.SniperHUD != null && _hud.SniperHUD.ScopeVisible == true)
            {
                _hud.SniperHUD.SetScopeVisibility(false);
                _hud.ToggleHudForSniperMode(false);
            }
        }
        
        if ((state is Posing && _hud.SniperHUD != null && _hud.SniperHUD.ScopeVisible == true))
        {
            _hud.SniperHUD.SetScopeVisibility(false);
            _hud.ToggleHudForSniperMode(false);
        }

        // Once, after 30 s of session time, a voice line plays if any friend is a GenericFighter.
        if (!arnoldGivesInstructionToSquadmates && Scene.Mission.SessionTime > 30.0f) 
        {
            arnoldGivesInstructionToSquadmates = true;
            if (Scene.Friends != null && Scene.Friends.Count > 0 )
            {
                var hasSquadmate = false;
                foreach (Character c in Scene.Friends)
                {
                    if (c is GenericFighter)
                    {
                        hasSquadmate = true;
                        break;
                    }
                }
                if (hasSquadmate)
                {
                    App.Instance.PlayArnoldVoiceOver("ArnoldInstructionForSquad", this.transform.position, App.VOPlayMethod.Normal);
                }
            }
        }

        base.OnUpdate(state);
    }

    /// <summary>
    /// Leaving Posing clears the restart bool; leaving Moving clears the cover's obstacle status; a
    /// robot reaching cover from MovingToCover plays a voice line; Exclusivity.Arnold short-range
    /// weapons rehand on leaving CoveredOut.
    /// </summary>
    protected override void OnLeave(CharState state)
    {
        if(state is Posing)
        {
            if(_animator.GetBool(_restartHash))
            {
                _animator.SetBool(_restartHash, false);
            }
        }
        if(state is Moving)
        {
            Cover cover = GetCoverAny();
            if(cover != null)
                cover.SetNavMeshObstaclesStatus(false);
            EndArnoldTravelCam();
        }
        if(IsSwitchingWeapons())
        {
            _animatorHelper.secondLayerWeight = 0f;
        }
        if (state is CoveringIn && this.isRobot && states.previous is MovingToCover)
        {
            App.Instance.PlayArnoldVoiceOver("ArnoldCoverReach", this.transform.position, App.VOPlayMethod.Normal);
        }
        if (state is CoveredOut && this.isRobot && this.inventory.weapon.data.exclusiveTo == WeaponData.Exclusivity.Arnold &&
                this.inventory.weapon.data.GetRange() == WeaponData.RangeType.Short)
        {
            ChangeHandednessBasedOnCover(true);
        }

        base.OnLeave(state);
    }

    /// <summary>
    /// Reload, weapon change and incomplete-reload transitions close the matching upper state and
    /// steer root motion to the cover; the fidget transition does the same for Fidget; the
    /// heavy-damage bool is cleared when its transition starts.
    /// </summary>
    protected override void OnBaseLayerTransitionStarted(AnimatorTransitionInfo transitionInfo)
    {
        Player xself = this;

        if (transitionInfo.userNameHash == ReloadedHash || transitionInfo.userNameHash == ChangeWeaponHash || transitionInfo.userNameHash == ReloadIncompleteHash)
        {
            if (upperState is Reloading)
            {
                upperStates.Done();
                MatchTargetToCoverInLocation();
            }
            if (upperState is ChangeWeapon)
            {
                upperStates.Done();
                if (xself is Player)
                {
                    xself.OnSwitchWeaponAnimDone();
                }
                MatchTargetToCoverInLocation();
            }

            if(!IsPosing())
                FinishAnimatorAction();
        }

        // After a melee shot a non-automatic weapon gets a 0.12 s cooldown.
        if (transitionInfo.userNameHash == _meleeShootFinish && !this.inventory.weapon.isAutomatic)
        {
            (this.inventory.weapon as Firearm).CooldownTime = 0.12f;
        }

        if (transitionInfo.userNameHash == IsFidgetHash)
        {
            if (IsInFidget())
            {
                _fidgetTimer = null;
                upperStates.Done();
                if (mCurrentAnimAction == AnimatorActions.Fidget)
                    FinishAnimatorAction();
            }
            MatchTargetToCoverInLocation(); // REALLY also covers to walking transition
        }
        if (transitionInfo.userNameHash == IsHeavyDamageHash)
        {
            _animator.SetBool(IsHeavyDamageHash, false);
        }

        base.OnBaseLayerTransitionStarted(transitionInfo);
    }

    public void EndReloadIfStillReloading()
    {
        if (upperState is Reloading)
        {
            upperStates.Done();
        }
    }

    public void StopHeavyDamageReaction()
    {
        _animator.SetBool(IsHeavyDamageHash, false);
    }

    #region animation layer control

    /// <summary>
    /// Range to layer for robots with Exclusivity.Arnold weapons: short 4, medium 5, long 6; for
    /// everyone else: short uses layer 3, medium and long the base layer.
    /// </summary>
    private void ActivateShortRangeLayer()
    {
        if (this.isRobot)
        {
            if (this.inventory.weapon.exclusiveTo == WeaponData.Exclusivity.Arnold)
            {
                ActivateFourthLayer();
            }
            else
            {
                ActivateThirdLayer();
            }
        }
        else
        {
            ActivateThirdLayer();
        }
    }

    private void ActivateMediumRangeLayer()
    {
        if (this.isRobot)
        {
            if (this.inventory.weapon.exclusiveTo == WeaponData.Exclusivity.Arnold)
            {
                ActivateFifthLayer();
            }
            else
            {
                ActivateBaseLayer();
            }
        }
        else
        {
            ActivateBaseLayer();
        }
    }

    private void ActivateLongRangeLayer()
    {
        if (this.isRobot)
        {
            if (this.inventory.weapon.exclusiveTo == WeaponData.Exclusivity.Arnold)
            {
                ActivateSixthLayer();
            }
            else
            {
                ActivateBaseLayer();
            }
        }
        else
        {
            ActivateBaseLayer();
        }
    }

    // Medium-range weapons layer with index  1 are pistol, smg, rpg and minigun
    private void ActivateBaseLayer()
    {
        _animatorHelper.secondLayerWeight = 0;
        _animatorHelper.thirdLayerWeight = 0;

        {
            ArnoldAnimatiorHelper arnoldAnimHelper = _animatorHelper as ArnoldAnimatiorHelper;
            if (this.isRobot && arnoldAnimHelper != null)
            {
                arnoldAnimHelper.MediumRangeLayerWeight = 0f;
                arnoldAnimHelper.LongRangeLayerWeight = 0f;
                arnoldAnimHelper.ShortRangeLayerWeight = 0f;
            }
        }

        _animator.SetBool(HasEquippedShotGunHash, false);
        _animator.SetBool(HasEquippedShotgunLeverActionHash, false);
        HdDebug.Log(".....Activating Base Range Weapon Animator Layer : 1");
    }

    // shotgun layer with index 3
    private void ActivateThirdLayer()
    {
        _animatorHelper.secondLayerWeight = 0;
        _animatorHelper.thirdLayerWeight = 1;

        {
            ArnoldAnimatiorHelper arnoldAnimHelper = _animatorHelper as ArnoldAnimatiorHelper;
            if (this.isRobot && arnoldAnimHelper != null)
            {
                arnoldAnimHelper.MediumRangeLayerWeight = 0f;
                arnoldAnimHelper.LongRangeLayerWeight = 0f;
                arnoldAnimHelper.ShortRangeLayerWeight = 0f;
            }
        }

        _animator.SetBool(HasEquippedShotGunHash, true);
        _animator.SetBool(HasEquippedShotgunLeverActionHash, false);
        HdDebug.Log(".....Activating Short Range Weapon Animator Layer : 3");
    }

    // new short range arnold layer
    private void ActivateFourthLayer()
    {
        _animatorHelper.secondLayerWeight = 0;
        _animatorHelper.thirdLayerWeight = 0;
        {
            ArnoldAnimatiorHelper arnoldAnimHelper = _animatorHelper as ArnoldAnimatiorHelper;
            if (this.isRobot && arnoldAnimHelper != null)
            {
                arnoldAnimHelper.MediumRangeLayerWeight = 0f;
                arnoldAnimHelper.LongRangeLayerWeight = 0f;
                arnoldAnimHelper.ShortRangeLayerWeight = 1f;
            }
        }

        _animator.SetBool(HasEquippedShotGunHash, true);
        _animator.SetBool(HasEquippedShotgunLeverActionHash, true);
        HdDebug.Log(".....Activating Arnold Short Range Weapon Animator Layer : 4");
    }

    // new medium range arnold layer
    private void ActivateFifthLayer()
    {
        _animatorHelper.secondLayerWeight = 0;
        _animatorHelper.thirdLayerWeight = 0;
        {
            ArnoldAnimatiorHelper arnoldAnimHelper = _animatorHelper as ArnoldAnimatiorHelper;
            if (this.isRobot && arnoldAnimHelper != null)
            {
                arnoldAnimHelper.MediumRangeLayerWeight = 1f;
                arnoldAnimHelper.LongRangeLayerWeight = 0f;
                arnoldAnimHelper.ShortRangeLayerWeight = 0f;
            }
        }

        _animator.SetBool(HasEquippedShotGunHash, false);
        _animator.SetBool(HasEquippedShotgunLeverActionHash, false);
        HdDebug.Log(".....Activating Arnold Medium Range Weapon Animator Layer : 5");
    }

    // new long-range arnold layer
    private void ActivateSixthLayer()
    {
        _animatorHelper.secondLayerWeight = 0;
        _animatorHelper.thirdLayerWeight = 0;
        {
            ArnoldAnimatiorHelper arnoldAnimHelper = _animatorHelper as ArnoldAnimatiorHelper;
            if (this.isRobot && arnoldAnimHelper != null)
            {
                arnoldAnimHelper.MediumRangeLayerWeight = 0f;
                arnoldAnimHelper.LongRangeLayerWeight = 1f;
                arnoldAnimHelper.ShortRangeLayerWeight = 0f;
            }
        }

        _animator.SetBool(HasEquippedShotGunHash, false);
        _animator.SetBool(HasEquippedShotgunLeverActionHash, false);
        HdDebug.Log(".....Activating Arnold Long Range Weapon Animator Layer : 6");
    }

    /// <summary>
    /// Reads the helper's third layer state, which ActivateThirdLayer turns on with weight 1.
    /// </summary>
    public bool IsPlayerShortRangeLayerActive
    {
         get { return _animatorHelper.thirdLayerActive; }
    }

    public bool IsArnoldShortRangeLayerActive
    {
        get
        {
            ArnoldAnimatiorHelper arnoldAnimHelper = _animatorHelper as ArnoldAnimatiorHelper;
            return this.isRobot && arnoldAnimHelper != null && arnoldAnimHelper.ShortRangeLayerActive;
        }
    }

    public bool IsArnoldMediumRangeLayerActive
    {
        get
        {
            ArnoldAnimatiorHelper arnoldAnimHelper = _animatorHelper as ArnoldAnimatiorHelper;
            return this.isRobot && arnoldAnimHelper != null && arnoldAnimHelper.MediumRangeLayerActive;
        }
    }

    public bool IsArnoldLongRangeLayerActive
    {
        get
        {
            ArnoldAnimatiorHelper arnoldAnimHelper = _animatorHelper as ArnoldAnimatiorHelper;
            return this.isRobot && arnoldAnimHelper != null && arnoldAnimHelper.LongRangeLayerActive;
        }
    }

    #endregion

    /// <summary>
    /// Matches root x/z (weight 1, no height) over normalized time 0 to 0.99, to the cover's inside
    /// position when taking cover, else to mTargetShootPosition.
    /// </summary>
    private void MatchTargetToCoverInLocation()
    {
        if (mWillTakeCover)
        {
            Cover cover = GetCover();
            if (cover != null)
            {
                _animator.MatchTarget(cover.insideCharacterPosition, GetCoverRotation(cover), AvatarTarget.Root,
                    new MatchTargetWeightMask(new Vector3(1, 0, 1), 1f), 0, 0.99f);
            }
        }
        else
        {
            _animator.MatchTarget(mTargetShootPosition, GetCoverRotation(null), AvatarTarget.Root,
                new MatchTargetWeightMask(new Vector3(1, 0, 1), 1f), 0, 0.99f);
        }
    }
 
    /// <summary>
    /// Closes a running ChangeWeapon, resumes any deferred melee entry, clears the double-switch
    /// flag, and ends the animator action unless posing.
    /// </summary>
    public void ChangeWeaponDone()
    {
        Player xself = this;

        if (upperState is ChangeWeapon)
        {
            upperStates.Done();
            if (xself is Player)
            {
                xself.OnSwitchWeaponAnimDone();
            }
        }

        SwitchWeaponTwice = false;

        if (!IsPosing())
            FinishAnimatorAction();
    }

    protected override float ModifyDamage(float damage, DamageInfo info)
    {
        return base.ModifyDamage(damage, info);
    }

    /// <summary>
    /// The InvulnerablePlayer setting overrides base hurt rules.
    /// </summary>
    protected override bool CanBeHurt()
    {
        return !Main.Instance.RobocopSettings.InvulnerablePlayer && base.CanBeHurt();
    }

    protected override bool CanBeStunned(DamageInfo info)
    {
        return false;
    }

    /// <summary>
    /// Copies look, hand and restart parameters by name from the previous animator so a model swap
    /// keeps the pose blend.
    /// </summary>
    protected override void SetAnimatorHashes(Animator prevAnimator)
    {
        base.SetAnimatorHashes(prevAnimator);

        _animator.SetFloat(Animator.StringToHash("lookX"), prevAnimator.GetFloat("lookX"));
        _animator.SetFloat(Animator.StringToHash("lookY"), prevAnimator.GetFloat("lookY"));
        _animator.SetBool(Animator.StringToHash("isTwoHandsAiming"), prevAnimator.GetBool("isTwoHandsAiming"));
        _animator.SetFloat(Animator.StringToHash("isWeaponRightBool"), prevAnimator.GetFloat("isWeaponRightBool"));
        _animator.SetBool(Animator.StringToHash("restart"), prevAnimator.GetBool("restart"));
    }

    public override void OnAnimatorMove()
    {
        // In first-person mode x and z are pulled toward the camera parent at 1 unit per second;
        // height is kept.
        if (mIsFPSMode) //FPS mode
        {
            Vector3 cameraOffset = Scene.Player.transform.localPosition;
            cameraOffset.x = cameraOffset.z = 0f;
            Scene.Player.transform.localPosition = Vector3.MoveTowards(Scene.Player.transform.localPosition, cameraOffset, Time.deltaTime);
        }
        else
        {
            base.OnAnimatorMove();
        }
    }

    public override void OnAnimatorIK(int layerIndex)
    {
    }

    #region Health
    /// <summary>
    /// Explosion damage taken while covered in behind cover with destructibles is halved (40
    /// becomes 20); base damage runs only for positive damage. Robots then lose chassis health
    /// equal to the health drop.
    /// </summary>
    public override void OnDamage(DamageInfo damageInfo)
    {
        if (!CanBeHurt())
        {
            return;
        }
        AbsorbDamage(damageInfo);

        if((damageInfo is ExplosionInfo) && IsCoveredIn())
        {
            Cover cover = GetCover();
            if(cover.GetDestructibles().Count > 0)
            {
                damageInfo.damage *= 0.5f;
            }
        }
        if (damageInfo.damage > 0)
        {
            base.OnDamage(damageInfo);
        }

        // prevHealth 100 and health 80 give a drop of 20 passed to the chassis stats.
        float healthDiff = prevHealth - health;
        prevHealth = health; // for showing health %
        if (this.isRobot) // for Arnold's chasis damage feedback
        {
            float previousChasisHealthPercentage = Main.Instance.PlayerInfo.stats.chasisHealthPercentage;
            if (healthDiff > 0)
            {
                Main.Instance.PlayerInfo.stats.DecreaseArnoldChasisHealth(healthDiff);
            }
            this.UpdateArnoldChasisHealth(previousChasisHealthPercentage);
        }
    }

    /// <summary>
    /// −999 marks that no previous value was given, so previous equals current. The head particle
    /// plays only when the percentage crosses from above 25 to 25 or below, e.g. 30 to 22, not 22
    /// to 18.
    /// </summary>
    private void UpdateArnoldChasisHealth(float previousHealthPercentage = -999f)
    {
        if (this.isRobot && this.costumeData != null && this.costumeData.IsArnold)
        {
            float chasisHealthPercentage = Main.Instance.PlayerInfo.stats.chasisHealthPercentage;
            if (previousHealthPercentage <= -999f)
            {
                previousHealthPercentage = chasisHealthPercentage;
            }

            TerminatorUtil.ApplyDamageToTerminator(this.gameObject, ref this.m_Arnold_hand_Mesh_1, ref this.m_Arnold_hand_Mesh_2, 
                ref this.m_Arnold_hand_Mesh_3, ref this.m_Arnold_Head_mesh_1, ref this.m_Arnold_Head_mesh_2, 
                ref this.m_Arnold_Head_mesh_3, ref this.m_ArnoldDamagablePartRenderers, Main.Instance.PlayerInfo.stats.chasisHealthPercentage);
                                              
            if (chasisHealthPercentage <= 25f && previousHealthPercentage > 25f && Singleton<HdPlatform>.Instance != null && 
                !Singleton<HdPlatform>.Instance.IsLowGeneration() && m_Arnold_headInjury_PE != null)
            {
                this.m_Arnold_headInjury_PE.gameObject.SetActive(true);
                m_Arnold_headInjury_PE.Play();
                
            }
        }
    }

    /// <summary>
    /// Heavy damage reaction is set only when covered in with no upper action and the last hit was
    /// plasma, explosive, grenade, rocket or an explosion.
    /// </summary>
    private void HitReactions()
    {
        if (lastDamageInfo != null && IsCoveredIn() && upperState is UpperNone)
        {
            if (lastDamageInfo.ammoType == WeaponData.AmmoType.HeavyPlasma ||
                lastDamageInfo.ammoType == WeaponData.AmmoType.Explosive ||
                lastDamageInfo.ammoType == WeaponData.AmmoType.Grenade ||
                lastDamageInfo.ammoType == WeaponData.AmmoType.Rocket ||
                lastDamageInfo is ExplosionInfo)
            {
                if (!_animator.GetBool(IsHeavyDamageHash))
                {
                    _animator.SetBool(IsHeavyDamageHash, true);
               }
            }
        }
    }

    protected override void OnHurt()
    {
        if (Scene.Exists() && Scene.Camera)
        {
            if (lastDamageInfo != null)
            {
                if (lastDamageInfo.actualDamage > 0 && lastDamageInfo.momentum.magnitude > 0)
                {
                    HitReactions();
                    // The camera shakes for hits that did damage with momentum while in cover, not
                    // during cover-in or a camera behaviour.
                    if (IsInCover() && !IsCoveringIn() && !Scene.Camera.IsDoingBehaviour) 
                    {
                       Scene.Camera.Shake(0.5f, 0.055f, 40.0f, 3.0f);
                    }
                }
            }
        }

        base.OnHurt();
    }

    protected override void OnDying()
    {

        // Melee is closed first so renderers, parent and time are restored before base dying.
        if(mIsInMelee)
        {
            StopMeleeAttack();
        }
        
        base.OnDying();
    }

    #endregion

    #region Callbacks from weapon
    public void OnWeaponOverheated()
    {
        if(Main.Instance.Nui.hud != null)
        {
            Main.Instance.Nui.hud.Overheat(true);
        }

        // Overheating also stops the minigun barrel animation and plays the steam sound at the
        // player.
        humanWeapon.StopAnimatingMiniGunBarrels();

        using (Zenmetor.SoundManager.ISoundEffect effect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("Minigun_Overheat_steam"))
        {
            if (effect != null)
                effect.Play(this.transform.position);
        }
    }

    public void OnWeaponCooldown()
    {
        if(Main.Instance.Nui.hud != null)
        {
            Main.Instance.Nui.hud.Overheat(false);
        }
    }
    #endregion

    protected override void UpdateColliderSizes()
    {
        // The first collider size is 0 in cover and 0.15 elsewhere.
        SetColliderSizes(IsInCover() ? 0.0f : 0.15f, 0.15f);
    }

    public void OnFootstep(Collider footCollider)
    {
        if (IsMoving() && footStepSound != null && footStepSound.Length > 0)
        {
            // A random footstep clip from footStepSound plays at the foot, only while moving.
            Scene.EffectsManager.PlayCachedSound(footStepSound[UnityEngine.Random.Range(0, footStepSound.Length)], footCollider.transform.position);
        }
    }
    
    public DualWieldMode dualWieldMode 
    {
        get 
        {
            return _dualWieldMode;
        }
        private set 
        {
            _dualWieldMode = value;
        }
    }

    protected override float GetDyingDuration()
    {
        return 1;
    }

    public void Consume(string itemName)
    {
        consumables.Consume(itemName);
    }

    public void PlayWin(bool start)
    {
        // The victory light receives the inverse of start.
        Scene.MainCamera.GetComponent<GameCamera>().TogglePlayerVictoryLight(!start);
    }
    
    public void StopWin()
    {
        states.Done();
        FinishAnimatorAction();
        Scene.MainCamera.GetComponent<GameCamera>().TogglePlayerVictoryLight(false);
    }

    protected override void ProcessName()
    {
        base.ProcessName();

        // The "Player2" object name is reset to "Player".
        if (gameObject.name == "Player2") // back to Alex
            gameObject.name = "Player";
    }

    private void PreparePulseWall()
    {
    }

    public void ActivatePulseWall(float baseRadius, float speed, float maxRadius, float damageToCovers, float damageToEnemies, float damageToLoneDestructibles,
            int colorIndex)
    {
    }

    public bool IsDefenseFieldActive()
    {
        return false;
    }

    public void ActivateDefenseField(float duration, float hp)
    {
    }

    public void DeactivateDefenseField()
    {
    }

    private void UpdateDefenseField()
    {
        // Both change-cover HUD buttons are hidden every LateUpdate.
        Main.Instance.Nui.hud.isChangeCoverLeftButtonVisible = false;
        Main.Instance.Nui.hud.isChangeCoverRightButtonVisible = false;
    }

    private void AbsorbDamage(DamageInfo damageInfo)
    {
    }

    public bool IsHostileResponseActive()
    {
        return false;
    }

    public float ModifyDamageToEnemies(float damageToEnemies)
    {
        return damageToEnemies;
    }

    public float ModifyDamageToCovers(float damageToCovers)
    {
        return damageToCovers;
    }

    public void ActivateHostileResponse(float duration, float damageToEnemies, float damageToCovers)
    {
    }

    void UpdateHostileResponse()
    {
    }

    private void LaunchRocket(Vector3 source, Transform destination, LauncherData data, float baseDamage)
    {
        // Rocket damage is baseDamage plus the costume bonus; the target position is captured at
        // launch, so the rocket flies to where the target was then. It never hurts the player or
        // the destructibles of player covers.
        GameObject rocketObj = GameObject.Instantiate(Util.LoadFromResourcesOrBundles("Assets/Weapons/Models/Bundles", data.modelPath)) as GameObject;
        Rocket rocket = rocketObj.GetComponent<Rocket>();
        rocket.transform.position = source;
        rocket.transform.forward = destination.position - source;
        rocket.source = this;
        Vector3 originalTargetPosition = destination.position;
        rocket.data = data;
        rocket.target = () => originalTargetPosition;
        rocket.damage = baseDamage + costumeData.rocketStrikeDamage;
        rocket.charFilter = c => c != this;
        rocket.destructibleFilter = d => !_cachedPlayerCoversDestructibles.Contains(d);
    }

    List<Destructible> _cachedPlayerCoversDestructibles = new List<Destructible>();

    /// <summary>
    /// Launches missile towards the specified target prefab. Number of missiles to be launched is based on the costume data stats.
    /// </summary>
    public void ActivateRocketStrike(float baseDamage, int rocketsPerValidTarget)
    {
        // We cache all player covers' destructibles so we only hurt enemies in rocket blasts, except for rockets which directly target a valid enemy.
        _cachedPlayerCoversDestructibles.Clear();
        // Destructibles of every player cover are cached so LaunchRocket's filter spares them.
        List<Cover> playerCovers = Singleton<MissionManager>.Instance.CurrentSceneInfo.GetCovers(Mission1.CoverFilter.Player);
        for (int i = 0; i < playerCovers.Count; i++)
        {
            _cachedPlayerCoversDestructibles.AddRange(playerCovers[i].GetDestructibles());
        }

        // Launcher used for projectiles
        string rocketStrikeLauncherId = "RocketStrikeLauncher";
        // Rockets use the launcher data stored under "RocketStrikeLauncher".
        LauncherData launcherData = Main.Instance.Data.weapons[rocketStrikeLauncherId] as LauncherData;

        // Enemy characters
        List<Character> enemies = Scene.Enemies;

        // Randomize them so we avoid targetting the same enemies in each strike
        Util.Shuffle(enemies);

        // Unoccupied enemy covers
        List<Cover> enemyCovers = Singleton<MissionManager>.Instance.CurrentSceneInfo.GetCovers(Mission1.CoverFilter.Enemy).FindAll(t => !Scene.Hive.IsCoverOccupied(t));
        
        // Randomize them so we avoid targetting the same enemies in each strike
        Util.Shuffle(enemyCovers);

        // Opt.1: using enemies first
        // Set number of targets we should hit
        int numOfTargets = Mathf.Min(enemies.Count, costumeData.rocketStrikeTargetsCount);

        // Example: 5 enemies, 3 targets allowed, 2 rockets per target, 8 rockets total: 3 targets,
        // 6 rockets at enemies cycling e0, e1, e2, e0, e1, e2, and 2 at unoccupied enemy covers;
        // launch points cycle through the drone spawns.
        List<PlayerDroneSpawn> playerDrones = Singleton<MissionManager>.Instance.CurrentSceneInfo.PlayerDroneSpawnPoints;
        int playerDronesCount = playerDrones.Count;

        // Set number of rockets as capped by the costume data
        int minRocketsLaunched = Mathf.Min(numOfTargets * rocketsPerValidTarget, costumeData.rocketStrikeRocketsCount);

        // Get the remainder of rockets to be launched to the troop covers
        int rocketsLaunchedToCover = costumeData.rocketStrikeRocketsCount - minRocketsLaunched;

        // Launching rockets and covering up the minimum # of rockets, see opt 2
        for (int i = 0; i < minRocketsLaunched; i++)
        {
            // With no enemies numOfTargets is 0, minRocketsLaunched is 0 and this loop does not
            // run, so all rockets go to covers.
            LaunchRocket(playerDrones[i % playerDronesCount].transform.position, enemies[i % numOfTargets].transform, launcherData, baseDamage);
        }

        // Opt 2: random rocket drop at enemy cover
        for (int k = 0; k < rocketsLaunchedToCover && enemyCovers.Count > 0; k++)
        {
            // Cover rockets stop when there are no unoccupied enemy covers.
            LaunchRocket(playerDrones[k % playerDronesCount].transform.position, enemyCovers[k % enemyCovers.Count].transform, launcherData, baseDamage);
        }
    }

    /// <summary>
    /// With the costume's powerup unlocked, every inventory weapon gets ratio modifiers: 20 percent
    /// heat reduction gives 1.2, and damage 50 plus a bonus of 10 gives 60/50 = 1.2. Regeneration
    /// comes from the costume in either case.
    /// </summary>
    private void ApplyPassiveAbilities()
    {
        if(costumeData.weaponPowerupUnlock)
        {
            inventory.weapons.ForEach(w =>
            {
                var powerupModifier = w.gameObject.AddComponent<PowerupModifier>();
                powerupModifier.heatReductionModifier = 1 + costumeData.weaponPowerupHeatReduction / 100f;
                powerupModifier.accuracyModifier = 1 + costumeData.weaponPowerupAccuracy / 100f;
                powerupModifier.damageToHumansModifier = (w.damageToHumans + costumeData.weaponPowerupDamage) / w.damageToHumans;
                powerupModifier.damageToRobotsModifier = (w.damageToRobots + costumeData.weaponPowerupDamage) / w.damageToRobots;
                powerupModifier.damageToCoversModifier = (w.damageToCovers + costumeData.weaponPowerupDamage) / w.damageToCovers;
                powerupModifier.rateOfFireModifier = (w.rateOfFire + costumeData.weaponPowerupRateOfFire) / w.rateOfFire;
            });
        }
        regenerationPerSecond = costumeData.regenerationRate;
    }

    private void SetMissionAccuracy()
    {
        foreach (var weapon in inventory.weapons)
        {
            // Every inventory weapon takes the mission's player accuracy modifier.
            weapon.missionspecificAccuracyMod = Singleton<MissionManager>.Instance.CurrentMission.PlayerAccuracyModifier;
        }
    }

    /// <summary>
    /// Non-aggressive spawns are ignored. The character type picks a sound name; robot players hear
    /// "A_"-prefixed lines for bots, aerials and spider tanks. Turrets and unlisted types keep an
    /// empty name, so no gender prefix is added.
    /// </summary>
    public void NewCharacterSpawned(Character ch)
    {
        if (ch.isNonAggressive)
            return;

        var configName = string.Empty;

        switch (ch.CharacterData.type)
        {
           
            case CharacterData.eCharacterType.Bot:
                if (ch.IsRobotHeavy() || ch.IsHeavy())
                {
                    configName = "HeavyEndoSpawn";
                }
                else
                {
                    configName = "EndoPlasmaSpawn";
                }
                if (this.isRobot)
                {
                    App.Instance.PlayArnoldVoiceOver("A_" + configName, this.transform.position, App.VOPlayMethod.Normal);
                }
                break;
            case CharacterData.eCharacterType.Drone:
                configName = "HKMiniSpawn";
                break;
            case CharacterData.eCharacterType.SpiderBomb:
                configName = "SpiderBotSpawn";
                break;
            case CharacterData.eCharacterType.HunterKillerAerial:
                configName = "HKAerialSpawn";
                if (this.isRobot)
                {
                    App.Instance.PlayArnoldVoiceOver("A_" + configName, this.transform.position, App.VOPlayMethod.Normal);
                }
                break;
            case CharacterData.eCharacterType.Turret:
                break;
            case CharacterData.eCharacterType.SpiderTank:
                configName = "SpiderTankSpawn";
                if (this.isRobot)
                {
                    App.Instance.PlayArnoldVoiceOver("A_" + configName, this.transform.position, App.VOPlayMethod.Normal);
                }
                break;
            case CharacterData.eCharacterType.HunterKillerMini:
                configName = "HKMiniSpawn";
                break;
        }

        PlayerGenericPlayerSound(configName, true);
    }

    /// <summary>
    /// Throttled to one sound per 2 s: a random GenericFighter among all characters plays the
    /// sound, prefixed "F_" or "M_" by its gender when asked; with no fighters nothing plays and
    /// the timestamp is not updated.
    /// </summary>
    private void PlayerGenericPlayerSound(string configName, bool considerGender = false)
    {
        if (Time.time - mLastGenericFighterChantAt > 2f)
        {
            List<GenericFighter> candidates = new List<GenericFighter>();

            foreach (Character c in Scene.CharsAll)
            {
                if (c is GenericFighter)
                    candidates.Add(c as GenericFighter);
            }

            if (candidates.Count > 0)
            {
                int index = UnityEngine.Random.Range(0, candidates.Count);
                GenericFighter gf = candidates[index];
                if (considerGender && !string.IsNullOrEmpty(configName))
                {
                    if (gf.Data.IsFemale)
                    {
                        configName = "F_" + configName;
                    }
                    else
                    {
                        configName = "M_" + configName;
                    }
                }
                Scene.EffectsManager.PlayCachedSound(configName, gf.transform.position);
                mLastGenericFighterChantAt = Time.time;
            }
        }
    }
}
