/*
 * Runs an enemy character on top of the Human base class with two layers that steer each other. A
 * per-bot StateMachine of Status objects (waiting, covered, pre-shoot, shoot, post-shoot, changing
 * cover, searching, weapon drop, melee attack, crawl) sits above the base character states. The
 * OnEnter/OnUpdate/OnLeave overrides react to character-state changes, and the
 * OnEnterStatus/OnUpdateStatus/OnLeaveStatus callbacks react to status changes. Init must run
 * first because it builds the status machine; until then, or after ClearStateMachine, Update does
 * nothing. Ranged bots loop through cover and shooting phases timed from their data, while melee
 * walkers walk up to the player's cover and start a player melee fight. The class also swaps the
 * bot between pooled high and low LOD models, attaches neck-wire props for head loss, and drives
 * the heavy variant's charge-up material, muzzle effect and sound.
 */
using Zenmetor.SoundManager;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class Bot : Human
{
    /// <summary>
    /// Reused in several roles: how many seconds before a PostShoot ends the bot covers in, the
    /// length of the follow-up Searching after an LOD swap, the Shoot window of IsLaserActive, and
    /// the _MainTexIntensity value written after a heavy shot.
    /// </summary>
    private const float coverInDuration = 0.2f;
    /// <summary>
    /// Cleared whenever PreShoot is entered; if it holds a value during PostShoot, shootingTo
    /// becomes the midpoint between it and the current aim point.
    /// </summary>
    private Vector3? aimPoint;

    /// <summary>
    /// Bot-level status machine built in Init; it stays null until then, and Update skips all work
    /// while it is null.
    /// </summary>
    protected StateMachine<Status> statuses { get; set; }
    /// <summary>
    /// Setting the machine to null makes Update skip both the status update and base.Update, so the
    /// bot stops acting entirely.
    /// </summary>
    public void ClearStateMachine() { statuses = null; }
    /// <summary>
    /// Reads the current status straight from the machine, so it throws a NullReferenceException
    /// while statuses is null; WillShootOnMove checks statuses first for that reason.
    /// </summary>
    protected Status status { get { return statuses.current; } }

    /// <summary>
    /// Health recorded when the target was last chosen; PostShoot compares current health against
    /// it to decide whether accumulated damage justifies retargeting.
    /// </summary>
    float mHealthOnTargetChange = 0;
    /// <summary>
    /// Seconds spent in the current ChangingCover, reset on entry; after each shot-on-move it is
    /// set negative so a cooldown must elapse before aiming resumes.
    /// </summary>
    float mMoveShootTimer = 0;
    /// <summary>
    /// Current target, picked through Hive.GetTargetPlayers; many methods dereference it without a
    /// null check, so OnUpdateStatus refills it and skips the frame when it is missing.
    /// </summary>
    Character mTarget = null;
    /// <summary>
    /// Starts from IsMeleeCharacter in Init and is later switched on by a weapon drop or by
    /// starting to crawl; it makes ChangingCover walk to the player instead of to a locator.
    /// </summary>
    bool mIsMeleeWalker = false;
    /// <summary>
    /// Set once this walker comes within the start distance of the player; while set, death or
    /// Destroy must undo the first-person HUD, the vignetting and the other walkers' waiting.
    /// </summary>
    bool mIsAttackingMelee = false;
    /// <summary>
    /// Cooldown between LOD-swap attempts while changing cover; it counts down only while no
    /// attempt is due and is set to 15 seconds after each attempt.
    /// </summary>
    float mLODSwapTimer = 0;
    /// <summary>
    /// Set by another walker through StopOtherMeleeWalkers; it makes UpdateMeleeWalk return early
    /// and turns on the search animation flag.
    /// </summary>
    bool mIsWaitingMelee = false;
    public bool IsInterrupted { get { return mIsInterrupted; } }
    /// <summary>
    /// Marks that a move was cut short to drop into cover (on hurt, war-state change or an LOD
    /// swap); the next Covered then sends the bot back to its locator, and entering ChangingCover
    /// clears it.
    /// </summary>
    bool mIsInterrupted = false;

    /// <summary>
    /// True means the popup should not be shown; the constructor sets both from the player's saved
    /// tutorial stat.
    /// </summary>
    bool firstMeleePopupShown = true, secondMeleePopupShown = true;

    /// <summary>
    /// Setting object, not a number; its Value is read on every distance check, so the current
    /// setting always applies.
    /// </summary>
    HdSettingsFloat mSettingHighLODDistance;
    /// <summary>
    /// Only touched when non-null: positioned and shown on entering Shoot for heavies, destroyed
    /// when the bot dies.
    /// </summary>
    LineRenderer mShotTracer = null;

    float mAfterShotTimer = 0.0f;
    /// <summary>
    /// Spawned in Init for heavies only; it starts playing at PreShoot entry and is stopped on
    /// stun, death, any damage taken and StopMuzzleChargeFx.
    /// </summary>
    ISoundEffectInstance _iChargeBeforeHitSound;

    /// <summary>
    /// LOD debug UI objects; OnDying destroys whichever of them exist and clears the references.
    /// </summary>
    UIButton mLODButton = null;
    UILabel mLODButtonLabel = null;
    GameObject mLODSprite = null;

    /// <summary>
    /// Raised when a melee walker starts moving toward the player's melee position.
    /// </summary>
    public bool mIsMovingMelee = false;

    /// <summary>
    /// Animator parameter ids are hashed once for all bots so per-frame calls pass ints;
    /// SetAnimatorHashes copies several of the same parameters by their string names.
    /// </summary>
    private static int _playHitReaction = Animator.StringToHash("playHitReaction");
    private static int _hitRightSideHash = Animator.StringToHash("hitRightSide");
    private static int _isMeleeWalkHash = Animator.StringToHash("isMeleeAttackWalk");
    private static int _isDoingMeleeHash = Animator.StringToHash("isDoingMeleeAttack");
    private static int _isWalkerHash = Animator.StringToHash("isWalker");
    private static int _isCrawlingHash = Animator.StringToHash("isCrawling");
    private static int _isSniperHash = Animator.StringToHash("isSniper");
    private static int _isSearchModeHash = Animator.StringToHash("isSearchMode");
    private static int _getUpStateHash = Animator.StringToHash("getUpState");
    private static int _meleeRandomHash = Animator.StringToHash("meleeRandom");
    private static int _isStrafingHash = Animator.StringToHash("isStrafing");
    private static int _crawlingHash = Animator.StringToHash("Crawling");
    private static int _stopCrawling = Animator.StringToHash("stopCrawling");
    private static int _hitLocationHash = Animator.StringToHash("hitLocation");
    private static int _disableHitReaction = Animator.StringToHash("disableHitReaction");
    /// <summary>
    /// Heavies and snipers fire a single shot once Shoot progress reaches this fraction, instead of
    /// firing every frame.
    /// </summary>
    private static readonly float _heavySniperShootDelayFraction = 0.8f;

    /// <summary>
    /// Index of human as thought by the hive
    /// </summary>
    public int Index { get; private set; }

    /// <summary>
    /// Reads the high-LOD distance setting once and creates the countdown timer reused for the
    /// heavy charge-up.
    /// </summary>
    public Bot(GameObject gameObject, LODObject characterPoolObject)
        : base(gameObject, characterPoolObject)
    {
        mSettingHighLODDistance = Main.Instance.Settings.GetFloat("high_lod_distance");
        _muzzleTimer = new CountdownTimer();

        // Conditionally ignore the melee tutorial popup, since the player has just played the tutorial.
        firstMeleePopupShown = secondMeleePopupShown = Main.Instance.PlayerInfo.stats.meleeTutorialShown;
    }

    /// <summary>
    /// Order matters here: base.Init fills data, health and enemyInfo before the animator flags,
    /// the cover decision, the weapons and the status machine are set up, and PostInit runs last.
    /// </summary>
    public override void Init(Hive.EnemyInfo newEnemyInfo)
    {
        base.Init(newEnemyInfo);
        HdDebug.Log("Init Bot " + newEnemyInfo.data.id);
        _minAbsAngleToAutorotate = 40f;
        // Snapshotting health at spawn means the first damage-based retarget measures from full
        // health.
        mHealthOnTargetChange = health;
        mIsMeleeWalker = IsMeleeCharacter();
        // Melee walkers never take cover; for ranged bots this is only a default that the
        // spawn-locator check below replaces.
        mWillTakeCover = !mIsMeleeWalker;
        _animator.SetBool(_isSniperHash, data.HasMod("sniper"));
        _animator.SetBool(_isWalkerHash, IsMeleeCharacter());
        _animator.SetBool(_isDoingMeleeHash, false);

        // Heavies use a three-layer animator with the second layer muted and the third at full
        // weight, and get the charge-up sound instance.
        if (IsHeavy()) {
            _animatorHelper.baseLayerIndex = 0;
            _animatorHelper.secondLayerIndex = 1;
            _animatorHelper.secondLayerWeight = 0.0f;
            _animatorHelper.thirdLayerIndex = 2;
            _animatorHelper.thirdLayerWeight = 1;
            // The using block disposes only the effect handle; the spawned instance is kept in the
            // field for later Play and Stop calls.
            using (ISoundEffect effect = SoundManager.Instance.GetEffect("he_ele_charge")) {
                if (effect != null) _iChargeBeforeHitSound = effect.SpawnInstance();
            }
        } else {
            _animatorHelper.baseLayerIndex = 0;
            _animatorHelper.secondLayerIndex = 1;
        }

        // With both a first pen and a first cover a coin flip decides; with only one, the bot
        // takes cover exactly when no pen was given, and that cover is reserved right away.
        if (!mIsMeleeWalker) {
            if (newEnemyInfo.firstPen != null && newEnemyInfo.firstCover != null)
                mWillTakeCover = Random.Range(0, 100) < 50;
            else {
                mWillTakeCover = newEnemyInfo.firstPen == null;
                if (mWillTakeCover)
                    enemyInfo.firstCover.MarkAsOccupied = true;
            }
        } else {
            // Melee walkers spawn facing the player on the horizontal plane, since they will walk
            // straight at them.
            if (Scene.Player != null)
                transform.forward = Util.ZeroY(Scene.Player.transform.position - transform.position);
        }

        GiveStartWeapons();

        // For jump spawns the first locator is claimed here and cleared from enemyInfo, so the
        // later ChangingCover does not try to use it again.
        if (enemyInfo.spawn.jump) {
            Vector3 jumpTarget = Vector3.zero;
            if (mWillTakeCover) {
                mCurrentLocator = enemyInfo.firstCover;
                enemyInfo.firstCover = null;
                jumpTarget = mCurrentLocator.transform.position;
            }
            else {
                mCurrentLocator = enemyInfo.firstPen;
                jumpTarget = enemyInfo.firstPen.AddCharacterToRandomPosition(this, false);
                enemyInfo.firstPen = null;
            }
            // The machine starts in Waiting; a Waiting instance goes into ignoreStates only when
            // the scene has no hive.
            statuses = new StateMachine<Status>(
                new Waiting(),
                OnEnterStatus,
                OnUpdateStatus,
                OnLeaveStatus,
                ignoreStates: Scene.Hive == null ? new Waiting[] { new Waiting() } : new Status[] { }
            );
            // A zero-length Covered is queued so that, once the jump ends and the Waiting block in
            // OnUpdateStatus calls Done, the bot enters Covered and plans its first shooting
            // cycle.
            statuses.Plan(new Covered() { duration = 0 });
            // The jump is built toward the landing point passed through Util.SamplePosition, with
            // the spawn's upward and horizontal velocities.
            var jump = new Jumping(Util.SamplePosition(jumpTarget), enemyInfo.spawn.jumpVelocityUpwards, enemyInfo.spawn.jumpVelocityHorizontal);
            jump.move = true;
            states.Change(jump);
            // After landing the character state moves to CoveredIn, with the claimed cover when
            // taking cover or a null cover for a pen.
            states.Plan(new CoveredIn() { cover = mWillTakeCover ? mCurrentLocator as Cover : null });
        }
        else {
            // Ordinary spawns start in ChangingCover, whose entry walks the bot to its first pen
            // or cover.
            statuses = new StateMachine<Status>(
                new ChangingCover(),
                OnEnterStatus,
                OnUpdateStatus,
                OnLeaveStatus,
                ignoreStates: Scene.Hive == null ? new Waiting[] { new Waiting() } : new Status[] { }
            );
        }

        // Neck wires are requested only after the state machine exists; they load asynchronously
        // and attach whenever the bundle arrives.
        SetupNeckWires();

        PostInit();
    }

    #region LOD

    /// <summary>
    /// After a model swap the animator layer indices are reset for the new animator, and the neck
    /// wires are rebuilt because they were placed at the old model's head bone.
    /// </summary>
    public override void OnSwapLOD(GameObject target, CharacterData targetData)
    {
        base.OnSwapLOD(target, targetData);
        _animatorHelper.baseLayerIndex = 0;
        _animatorHelper.secondLayerIndex = 1;
        // reset neck wires
        SetupNeckWires();
    }
    #endregion

    #region NECK WIRES
    GameObject mNeckWires = null;
    BundleHandle mNeckWiresHandle = null;
    List<Transform> mNeckWireVariations = null;

    /// <summary>
    /// Removes any previous wires and handle first, so repeated calls (Init, every LOD swap) never
    /// stack instances.
    /// </summary>
    void SetupNeckWires()
    {
        RemoveNeckWires();
        string NECK_ASSET_PATH = "BundleData/Character/Enemies/EndoBreakable/NeckWires.prefab";
        mNeckWiresHandle = new BundleHandle(NECK_ASSET_PATH);
        BundleManager.Instance.LoadAssetAsync(NECK_ASSET_PATH, OnNeckWiresLoaded, mNeckWiresHandle, BundleJob.AssetType.Item);
    }

    /// <summary>
    /// Loader callback: the instance is placed at the head bone with zero offset, then reparented
    /// to the bone's parent while keeping its world pose.
    /// </summary>
    void OnNeckWiresLoaded(UnityEngine.Object asset, string filePath)
    {
        mNeckWires = Object.Instantiate(asset) as GameObject;
        if (mNeckWires != null)
        {
            Singleton<HdShaderManager>.Instance.ApplyShaders_r(mNeckWires);
            if (mNeckWireVariations == null) mNeckWireVariations = new List<Transform>();
            // SetParent keeps world position by default, so the wires stay at the neck instead of
            // moving with the head bone.
            Util.SetParentAndReset(mNeckWires.transform, headBone, Vector3.zero);
            mNeckWires.transform.SetParent(headBone.parent);
            // Every child is one variation; all are recorded and hidden until ShowNeckWires turns
            // one on.
            for (int i = 0; i < mNeckWires.transform.childCount; ++i)
            {
                Transform tr = mNeckWires.transform.GetChild(i);
                mNeckWireVariations.Add(tr);
                tr.gameObject.SetActive(false);
            }
        }
        else HdDebug.Log("NECK WIRES : COULD NOT LOAD RESOURCES");
    }

    /// <summary>
    /// Each of the three steps has its own null check, so calling this before a load finishes or
    /// more than once does nothing extra.
    /// </summary>
    public void RemoveNeckWires()
    {
        if (mNeckWireVariations != null)
        {
            mNeckWireVariations.Clear();
            mNeckWireVariations = null;
            HdDebug.Log("NECK WIRES : REMOVED VARIATIONS");
        }

        if (mNeckWires != null)
        {
            Object.Destroy(mNeckWires);
            mNeckWires = null;
            HdDebug.Log("NECK WIRES : DESTROYED GAME OBJ");
        }

        if (mNeckWiresHandle != null)
        {
            mNeckWiresHandle.Release();
            mNeckWiresHandle = null;
        }
    }

    /// <summary>
    /// Does nothing until the variations have loaded; Random.Range with ints excludes the maximum,
    /// so with 3 variations the index is 0, 1 or 2.
    /// </summary>
    public void ShowNeckWires()
    {
        if (mNeckWireVariations != null && mNeckWireVariations.Count > 0)
        {
            int index = UnityEngine.Random.Range(0, mNeckWireVariations.Count);
            mNeckWireVariations[index].gameObject.SetActive(true);
            // Activate particles from ragdoll split
            Scene.EffectsManager.OnBotHeadDismemberment(mNeckWires.transform.position, mNeckWires.transform.up.normalized);
            HdDebug.Log("NECK WIRES : SHOWING NOW");
        }
    }
    #endregion

    #region WEAPON

    /// <summary>
    /// An empty weapons string gives no weapon. Otherwise a precached weapon wins; failing that, a
    /// weighted pick from data.weapons is matched case-insensitively against weapon ids.
    /// </summary>
    void GiveStartWeapons()
    {
        if (data.weapons != string.Empty)
        {
            var wpn = Scene.inst.TryGetPrecachedWeapon(data);
            if (wpn != null) { SurvivorMod.GiveStartWeapons(this, new[] { wpn.name }); return; }
            var weapon = Util.RandomByWeights(Util.HumanListToDict(data.weapons)).ToLower();
            var nameCandidates = Main.Instance.Data.weapons.Values.Where(w => w.id.ToLower() == weapon).ToList();
            List<WeaponData> weaponsOfType;
            // With no id match the pick is read as a weapon type, limited to tier 0; for example
            // "Rifle" with no such id matches every tier-0 rifle.
            if (!nameCandidates.Any())
                weaponsOfType = Main.Instance.Data.weapons.Values.Where(w => w.type.ToString().ToLower() == weapon && w.tier == 0).ToList();
            else
                weaponsOfType = nameCandidates;
            // If neither lookup found anything, the whole weapon table is used, so the bot still
            // gets some weapon.
            if (weaponsOfType.Count == 0)
            {
                Debug.LogWarning(string.Format("no weapons of name/type '{0}'", weapon));
                weaponsOfType = Main.Instance.Data.weapons.Values.ToList();
            }
            var chosenWeapon = weaponsOfType.RandomFrom();
            SurvivorMod.GiveStartWeapons(this, new[] { chosenWeapon.name });
        }
    }

    #endregion
    protected override void PostInit()
    {
        base.PostInit();
    }

    /// <summary>
    /// The corpse lasts for both settings combined; for example 1.5 seconds to hide breakables plus
    /// 2 seconds of dissolve gives 3.5 seconds.
    /// </summary>
    protected override float GetDyingDuration()
    {
        var timeHideBreakablesSetting = Main.Instance.Settings.GetFloat("hide_breakables");
        var dissolveTimeSetting = Main.Instance.Settings.GetFloat("dissolve_time");
        
        return timeHideBreakablesSetting.Value + dissolveTimeSetting.Value;
    }   
	
    protected override void UpdateColliderSizes()
    {
        SetColliderSizes(.16f, .4f);
    }

	/// <summary>
	/// Clears both shooting flags; it runs on leaving any character state or status, on weapon
	/// drop, and for statuses with no own handling in OnUpdateStatus.
	/// </summary>
	private void Reset()
	{
		wantToShoot = false;
		isShooting = false;
	}


    /// <summary>
    /// base.Update is gated as well, so a bot whose machine was cleared stops moving and animating
    /// through this path too.
    /// </summary>
    public   override void Update()
    {
        if (statuses != null)
        {
            statuses.Update();
            base.Update();
        }
    }

    /// <summary>
    /// Swaps in a Crawl status, whose entry picks the explosion time.
    /// </summary>
    public void SetCrawlState(DamageInfo info)
    {
        statuses.Change(new Crawl(info));
    }

    /// <summary>
    /// Lets character-state entries steer the status machine before base.OnEnter runs.
    /// </summary>
    protected override void OnEnter(CharState state)
    {
        // Reaching CoveredIn while changing cover means the bot arrived, so a 0.1-second Covered
        // starts the next cycle.
        if (state is CoveredIn && status is ChangingCover)
            statuses.Change(new Covered(0.1f));
        if (state is Stunned)
        {
            // A stun interrupts the status with Waiting; the Waiting block in OnUpdateStatus later
            // resumes or redirects the bot once the stun ends.
            statuses.Interrupt(new Waiting());
            if (_iChargeBeforeHitSound != null) _iChargeBeforeHitSound.Stop();
        }
        if (state is Dying || state is Dead)
        {
            CharacterData.StopAllCoroutines();
            // A plain Status matches none of the handled types, so OnUpdateStatus stops driving
            // the dead bot.
            statuses.Change(new Status());
            // If this bot was the active melee attacker, the player's melee, the first-person HUD
            // and the vignetting must be released here, or they would stay on after its death.
            if (mIsAttackingMelee)
            {
                if (Scene.Player.IsInMelee)
                {
                    Scene.Player.StopMeleeAttack(Main.Instance.Data.common.meleeBotKillExitDelay);
                }
                Main.Instance.Nui.hud.SetToFirstPerson(false);
                VignettingPostEffectSettings vignetningEffect = Singleton<MissionManager>.Instance.CurrentSceneInfo.PostProcessConfig.GetComponent<VignettingPostEffectSettings>();

                if (vignetningEffect != null)
                {
                    vignetningEffect.enabled = false;
                    vignetningEffect.AlwaysEnable = false;
                }
            }

            if (mShotTracer)
                Object.Destroy(mShotTracer);

            if (_muzzleFlare)
                Object.Destroy(_muzzleFlare);

            // The wires stay while dying and are removed only once the bot is fully dead.
            if (state is Dead)
            {
                RemoveNeckWires();
            }
        }

        base.OnEnter(state);
    }

    protected override void OnUpdate(CharState state)
    {
        // A strafing bot keeps facing its target while walking sideways.
        if (state is Moving && _isStrafe)
        {
            RotateTo(mTarget.transform.position, _rotationSpeed * Time.deltaTime * 200f);
            Debug.DrawLine(transform.position, transform.position + transform.forward, Color.yellow);
        }

        if (state is Dying && mIsAttackingMelee)
        {
            // At most once, and only during the tutorial, the second melee popup opens one second
            // into the attacker's death; closing it marks the tutorial as seen, unpauses and hides
            // the tip.
            if (!secondMeleePopupShown && state.time > 1f && Tutorial.IsRunning())
            {
                secondMeleePopupShown = true;
                TutorialInfoPopup.Open().Init(
                    Singleton<HdLocalizationManager>.Instance.Localize("tutorial_popup_title_7"),
                    Singleton<HdLocalizationManager>.Instance.Localize("tutorial_popup_text_7_b"),
                    Singleton<HdLocalizationManager>.Instance.Localize("generic_ok"),
                    Tutorial.Speakers.Roger,
                    () =>
                    {
                        Main.Instance.PlayerInfo.stats.meleeTutorialShown = true;
                        TimeControl.Pause(false, TimeControl.PauseTypes.Misc);
                        Main.Instance.Tutorial.tip.Hide();
                    });
                GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.DontLetPopUp);
            }
            // Four seconds into dying, and only when the player is not reloading, the melee lock
            // is released so the other walkers can advance again.
            if (state.time > 4f && !Scene.Player.IsReloading())
            {
                mIsAttackingMelee = false;
                StopOtherMeleeWalkers(false);
            }
        }

        if (state is Jumping)
        {
            var jumping = state as Jumping;
            if (mTarget != null)
            {
                // During the start and middle of a jump the bot snaps to face its target.
                if (jumping.state == Jumping.State.Middle || jumping.state == Jumping.State.Start)
                    transform.rotation = Quaternion.LookRotation(GetTargetDirection());
            }
        }

        base.OnUpdate(state);
    }

    protected override void OnLeave(CharState state)
    {
        // Any character-state change drops the shooting flags; OnUpdateStatus sets them again on
        // the next frame if still wanted.
        Reset();
        // When a stun ends during a Searching that has no LOD swap pending, the search is cut
        // short and the next planned status starts.
        if (state is Stunned && status is Searching && !(status as Searching).canChangeLOD)
            statuses.Done();
        base.OnLeave(state);
    }

    /// <summary>
    /// Mirrors the melee cleanup in OnEnter for bots removed without dying, then releases the other
    /// walkers before base.Destroy.
    /// </summary>
    public override void Destroy()
    {
        if (mIsAttackingMelee)
        {
            mIsAttackingMelee = false;

            // Here the post-process config is null-checked before the vignetting is looked up.
            if (Singleton<MissionManager>.Instance.CurrentSceneInfo.PostProcessConfig != null)
            {
                VignettingPostEffectSettings vignetningEffect = Singleton<MissionManager>.Instance.CurrentSceneInfo.PostProcessConfig.GetComponent<VignettingPostEffectSettings>();

                if (vignetningEffect != null)
                {
                    vignetningEffect.enabled = false;
                    vignetningEffect.AlwaysEnable = false;
                }
            }
            if (Scene.Player.IsInMelee)
            {
                Scene.Player.StopMeleeAttack(Main.Instance.Data.common.meleeBotKillExitDelay);
                Main.Instance.Nui.hud.SetToFirstPerson(false);
            }
            StopOtherMeleeWalkers(false);
        }

        base.Destroy();
    }

    protected override void OnDying()
    {
        if (mLODSprite != null)
        {
            Object.Destroy(mLODSprite.gameObject);
            mLODSprite = null;
        }
        if (mLODButton != null)
        {
            Object.Destroy(mLODButton.gameObject);
            mLODButton = null;
        }

        Scene.EffectsManager.PlayCachedSound("E_Die", gameObject.transform.position);
        if (_iChargeBeforeHitSound != null) _iChargeBeforeHitSound.Stop();
        base.OnDying();
    }

    protected override void PlaceOnNavMesh(bool canSetPos)
    {
        // The bot may be moved onto the nav mesh only while Moving or Turning; in every other
        // state the position request is dropped.
        canSetPos = canSetPos && (state is Moving || state is Turning);
        base.PlaceOnNavMesh(canSetPos);
    }

    /// <summary>
    /// Handles a status change. Each branch runs only when the entered status's interrupted flag is
    /// false, and nothing happens once the bot is not alive.
    /// </summary>
    private void OnEnterStatus(Status status)
    {
        if (!IsAlive())
            return;

        if (status is Covered && !status.interrupted)
        {
            // A non-aggressive bot never shoots: it moves on if its locator has a free connector,
            // otherwise it removes itself without a killer.
            if (isNonAggressive)
            {
                if (mCurrentLocator != null && mCurrentLocator.HasFreeConnectors())
                    statuses.Change(new ChangingCover());
                else
                    AutoDieWithOutKiller();
                return;
            }
            // Melee walkers queue a MeleeAttack; ranged bots queue a firing cycle.
            if (mIsMeleeWalker)
            {
                var meleeAttack = new MeleeAttack();
                statuses.Plan(meleeAttack);
            }
            else
            {
                // A firing cycle is queued only when the player is not in melee and war state is
                // on; otherwise only the next Covered is queued.
                if (!Scene.Player.IsInMelee && Scene.WarStateEnabled && !isNonAggressive)
                {
                    // Each phase length comes from its data time and the matching randomness
                    // value.
                    var preShoot = new PreShoot { duration = data.tPreShoot.ApplyRandomness(data.rPreShoot) };
                    var shoot = new Shoot { duration = data.tShoot.ApplyRandomness(data.rShoot) };
                    var postShoot = new PostShoot { duration = data.tPostShoot.ApplyRandomness(data.rPostShoot) };

                    statuses.Plan(preShoot);
                    statuses.Plan(shoot);
                    statuses.Plan(postShoot);
                }

                // Queued last, this Covered closes the loop: Covered, PreShoot, Shoot, PostShoot,
                // then a Covered that allows a cover change and plans the next cycle on entry.
                var covered = new Covered { duration = data.tCovered.ApplyRandomness(data.rCovered), canChangeCover = true };
                statuses.Plan(covered);
            }
        }

        // Chooses where to move, in priority order: the player for melee walkers, an explicit
        // locator on the status, the spawn's first locator, then a random connector of the current
        // locator.
        if (status is ChangingCover && !status.interrupted)
        {
            var changingCover = status as ChangingCover;
            mMoveShootTimer = 0;

            if (mIsMeleeWalker)
            {
                MoveToPlayer(changingCover);
                _isStrafe = false;
            }
            else if (changingCover.locator != null)
            {
                // For a pen the slot already computed in targetPosition is used; for a cover the
                // cover object itself is passed.
                if (changingCover.locator is HdPen)
                    MoveToCover(changingCover.targetPosition);
                else
                    MoveToCover(changingCover.locator as Cover);
            }
            else if (enemyInfo.firstPen != null || enemyInfo.firstCover != null)
            {
                // The spawn's first locator is used once and cleared, so the next cover change
                // picks a connector instead.
                MoveToLocator(changingCover, mWillTakeCover ? enemyInfo.firstCover : (Locator)enemyInfo.firstPen);
                enemyInfo.firstCover = null;
                enemyInfo.firstPen = null;
                _isStrafe = false;
            }
            else if (mCurrentLocator != null)
            {
                var locator = mCurrentLocator.GetRandomConnector();
                HdDebug.Assert(locator != null, "all locators are full ");
                // Whether the next stop is a cover or a pen decides which branch MoveToLocator
                // takes.
                mWillTakeCover = locator is Cover;
                // Only non-heavy bots strafe, and only in war state.
                _isStrafe = Scene.WarStateEnabled && !IsHeavy();

                MoveToLocator(changingCover, locator);
            }
            else
                HdDebug.Assert(mIsMeleeWalker, " Trying to move with out destination ");

            // Shooting on the move needs the shootonmove mod and either strafing or a chance roll
            // from the mod's parameter; melee walkers never do it.
            if (!mIsMeleeWalker && data.HasMod("shootonmove") && (_isStrafe || Util.Chance(data.GetParam<float>("shootonmove", 0, 100f))))
                changingCover.shootOnMove = !isNonAggressive;

            // This distance feeds the melee-walk thresholds and the war-state check in
            // OnWarStateChanged.
            _distanceToCover = Vector3.Distance(transform.position, changingCover.targetPosition);
            _animator.SetBool(_isMeleeWalkHash, false);
            _animator.SetBool(_isStrafingHash, _isStrafe);

            mIsInterrupted = false;
        }
        // A shot is attempted only if the target is within 40 degrees on the horizontal plane and
        // IsTargetSuitable finds a clear line.
        if (status is PreShoot && !status.interrupted)
        {
            wantToShoot = false;
            if (mTarget != null)
            {
                wantToShoot = Mathf.Abs(Vector3.Angle(Util.ZeroY(transform.forward), Util.ZeroY(ShootingTo(mTarget) - ShootingFrom()))) < 40;
                wantToShoot &= IsTargetSuitable(mTarget);
            }
            // Without a shot: a covered-out bot covers in; an uninterrupted bot tries to turn and,
            // failing that in a pen with free connectors, moves on; an interrupted bot moves on.
            // Every other path waits in a fresh Covered.
            if (!wantToShoot)
            {
                if (IsCoveredOut())
                    TryCoverIn();
                else if (!mIsInterrupted)
                {
                    if (!TryTurningTowardsTarget(true))
                        if (mCurrentLocator is HdPen && (mCurrentLocator as HdPen).HasFreeConnectors())
                        {
                            statuses.Change(new ChangingCover());
                            return;
                        }
                }
                else
                {
                    if (mCurrentLocator is HdPen && (mCurrentLocator as HdPen).HasFreeConnectors())
                        statuses.Change(new ChangingCover());
                    else
                        statuses.Change(new ChangingCover(mCurrentLocator, this));
                    return;
                }
                statuses.Change(new Covered());
                return;
            }
            // The shot is possible, so the bot leans out before the heavy charge-up or the regular
            // aim starts.
            TryCoverOut(false);
            // Heavies start their charge-up: the glow material begins dark and the timer runs for
            // the PreShoot duration, which OnUpdateStatus reads as progress.
            if (IsHeavy())
            {
                
				SkinnedMeshRenderer[] _heavySMR = this.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
                if (_heavySMR.Length > 0)
                {
                    var sharedMaterials = _heavySMR[0].materials;
                    // This takes material index 1 of the first skinned mesh renderer, so the heavy
                    // model needs at least two materials there.
                    _heavyEndoChargeUpMat = sharedMaterials[1];
                    _heavyEndoChargeUpMat.SetFloat("_MainTexIntensity", 0.0f);
                    _heavyEndoChargeUpMat.SetFloat("_RimIntensity", 0f);
                    _heavyEndoChargeUpMat.SetFloat("_RimPower", 100f);
                    
                    _muzzleTimer.Run((status as PreShoot).duration);
                }

                // The flare is created once per bot and parented to the current weapon's muzzle;
                // its first child is the about-to-shoot effect enabled later.
                if (_muzzleFlare == null)
                {
                    _muzzleFlare = HdResources.Instantiate<GameObject>("Effects/HeavyEndo/Prefab/Fx_HeavyEndo_Sphere");
                    Util.SetParentAndReset(_muzzleFlare.transform, GetMuzzle(humanWeapon.GetWeapon()));
                    _muzzleAboutToShootFx = _muzzleFlare.transform.GetChild(0).gameObject;
                }

                _muzzleFlare.GetComponent<ParticleSystem>().renderer.material.SetFloat("_Intensity", 0.9f);

                _muzzleFlare.SetActive(true);
                _muzzleTimer.Run((status as PreShoot).duration);
                if (_iChargeBeforeHitSound != null)
                {
                    _iChargeBeforeHitSound.Stop();
                    _iChargeBeforeHitSound.position = transform.position;
                    _iChargeBeforeHitSound.Play();
                }
               
            }
            aimPoint = null;
        }
        // The explosion time is a random float between min and max plus one second; for example
        // min 3 and max 5 give 3 to 6 seconds. Within 2 m of the player it is 1 second.
        if (status is Crawl && !status.interrupted)
        {
            Crawl state = status as Crawl;
            var minTime = Main.Instance.Settings.GetFloat("min_time_to_explode");
            var maxTime = Main.Instance.Settings.GetFloat("max_time_to_explode");
            // If either setting is missing the target time stays 0 from the constructor, so the
            // crawler blasts as soon as its Crawl progress reaches 1.
            if (minTime != null && maxTime != null)
            {
                float targetTime = Random.Range(minTime.Value, maxTime.Value+1);
                float distance = (Scene.Player.gameObject.transform.position - gameObject.transform.position).magnitude;
                if (distance < 2)
                {
                    targetTime = 1;
                }
                state.mTargetTime = targetTime;
                state.mCurrentTime = 0;
            }
        }

        // Both a Shoot and a ChangingCover flagged to shoot on the move plan damage on entry; for
        // ChangingCover the flag was set earlier in this same call.
        var moveShootState = status as ChangingCover;
        bool shootingChoice = moveShootState != null && moveShootState.shootOnMove && !isNonAggressive;
        if (status is Shoot || shootingChoice)
        {
            if (!status.interrupted)
            {
                PlanDamage();

                // A heavy's tracer is positioned from muzzle to aim point with clear colours.
                if (IsHeavy() && mShotTracer != null)
                {
                    mShotTracer.gameObject.SetActive(true);
                    mShotTracer.SetPosition(0, GetMuzzle(inventory.weapon).position);
                    mShotTracer.SetPosition(1, shootingTo);
                    mShotTracer.SetColors(Color.clear, Color.clear);
                }
            }
        }
    }

    /// <summary>
    /// Snipers and heavies take damage from their mod parameter; others deal dps over one shoot
    /// phase, for example dps 10 and tShoot 2 give 20. No damage randomness is applied.
    /// </summary>
    private void PlanDamage()
    {
        float damage = 0;
        if (IsSniper())
            damage = data.GetParam<float>("sniper", 0, 100f);
        else if (IsHeavy())
            damage = data.GetParam<float>("Heavy", 0, 100f);
        else
            damage = data.dps * data.tShoot;
        
        float damageRandomness = 0;

        PlanShooting(damage, damageRandomness, inventory.weapon);
    }

    /// <summary>
    /// Frees the current locator, forces the high LOD where the platform allows it, and aims at the
    /// melee spot of the player's cover.
    /// </summary>
    private void MoveToPlayer(ChangingCover changingCover)
    {
        if (mIsMeleeWalker)
            mIsMovingMelee = true;

        FreeCurrentLocator();
        if (!Singleton<HdPlatform>.Instance.IsLowGeneration() && mCharacterPoolObject.objectLOD != PoolObject.eLOD.High)
        {
            SwapCharacterLOD(PoolObject.eLOD.High);
        }
        mWillTakeCover = false;
        var playerCover = Scene.Player.GetCoverAny() as PlayerCover;
        // If the player is not in a PlayerCover no move is issued and the status keeps its
        // previous target position.
        if (playerCover != null)
        {
            mTargetShootPosition = playerCover.GetMeleePosition();
            changingCover.targetPosition = mTargetShootPosition;
            changingCover.isMeleeWalk = true;
            MoveToCover(mTargetShootPosition);
        }
    }

    /// <summary>
    /// Frees the old locator, reserves the new one, and records it on both the bot and the status
    /// so later interrupts can return to it.
    /// </summary>
    private void MoveToLocator(ChangingCover changingCover, Locator locator)
    {
        FreeCurrentLocator();
        if (mWillTakeCover)
        {
            var cover = locator as Cover;
            HdDebug.Assert(cover != null, " Cover is null ");
            // The cover is reserved before walking so other bots choosing connectors do not pick
            // it too.
            cover.MarkAsOccupied = true;
            mTargetShootPosition = cover.inside.position;
            changingCover.targetPosition = mTargetShootPosition;
            MoveToCover(cover);
        }
        else
        {
            var pen = locator as HdPen;
            HdDebug.Assert(pen != null, " Pen is null ");
            HdDebug.Assert(pen.IsFreeToOccupy(), " Pen is full ");
            // The pen hands out a random free slot, and the strafe flag goes with the request.
            mTargetShootPosition = pen.AddCharacterToRandomPosition(this, _isStrafe);
            changingCover.targetPosition = mTargetShootPosition;
            MoveToCover(changingCover.targetPosition);
        }

        mCurrentLocator = locator;
        changingCover.locator = locator;
    }

    CountdownTimer _muzzleTimer;
    bool _heavyAboutToShoot = false;
    Material _heavyEndoChargeUpMat;
    GameObject _muzzleFlare, _muzzleAboutToShootFx;
    /// <summary>
    /// Fades the heavy charge-up over one second: at progress 0.5 rim intensity is 50, rim power
    /// 50, main texture 20 and particle intensity 0.75. It stops early if the flare or material is
    /// gone or the flare is hidden.
    /// </summary>
    IEnumerator FadeOutMuzzleFlare()
    {
        CountdownTimer fadeTimer = new CountdownTimer(1f);
        fadeTimer.Run(1f);
        while (true)
        {
            float temp = fadeTimer.Progress();
            if (_muzzleFlare != null && _heavyEndoChargeUpMat != null && _muzzleFlare.activeSelf)
            {
                _heavyEndoChargeUpMat.SetFloat("_RimIntensity", Mathf.Lerp(100f, 0f, temp));
                _heavyEndoChargeUpMat.SetFloat("_RimPower", Mathf.Lerp(0f, 100f, temp));
                _heavyEndoChargeUpMat.SetFloat("_MainTexIntensity", Mathf.Lerp(40f, 0f, temp));

                _muzzleFlare.GetComponent<ParticleSystem>().renderer.material.SetFloat("_Intensity", Mathf.Lerp(1.5f, 0f, fadeTimer.Progress()));
            }
            else
                break;
            // The loop yields once per frame until the timer stops, so the last values set are
            // those of the final progress sample.
            if (fadeTimer.IsRunning())
                yield return new WaitForEndOfFrame();
            else
                yield break;
        }
    }

    /// <summary>
    /// Hides the flare and its child, clears the about-to-shoot flag so the next PreShoot can start
    /// a fresh fade, and silences the charge sound.
    /// </summary>
    void StopMuzzleChargeFx()
    {
        if (_muzzleFlare != null)
        {
            _muzzleFlare.SetActive(false);
            _muzzleAboutToShootFx.SetActive(false);
        }

        _heavyAboutToShoot = false;
        if (_iChargeBeforeHitSound != null) _iChargeBeforeHitSound.Stop();
    }

    /// <summary>
    /// Runs every frame for the current status. The large block needs a living bot with its head.
    /// The stun-recovery, melee, search and move blocks below run on their own conditions.
    /// </summary>
    private void OnUpdateStatus(Status status)
    {
        if (ragdolled)
            return;

        if (IsAlive() && !mHeadIsRemoved)
        {
            // While the player is dead nothing else happens; melee walkers also drop their attack
            // animation.
            if (!Scene.Player.IsAlive())
            {
                if (mIsMeleeWalker)
                    _animator.SetBool(_isDoingMeleeHash, false);
                return;
            }

            // Without a living target a new one is picked and the rest of the frame is skipped, so
            // the code below may use mTarget freely.
            if (mTarget == null || !mTarget.IsAlive())
            {
                mTarget = Hive.GetTargetPlayers(this, mTargetOverrridePercentage);
                return;
            }
            Debug.DrawLine(this.transform.position, this.transform.position + Util.ZeroY(this.transform.forward), Color.green);
            Debug.DrawLine(this.transform.position, this.transform.position + this.GetTargetDirection(), Color.yellow);

            // try change cover
            if (status is Covered && !(state is Turning))
            {
                // Only Covered statuses flagged canChangeCover (the one at the end of each firing
                // cycle) may move the bot.
                var covered = status as Covered;

                if (covered.canChangeCover)
                {
                    // An interrupted bot always moves. Otherwise, without the steadfast mod, each
                    // frame rolls above 7 on Util.Range(0,10) and also needs CanChangeCover.
                    if (mIsInterrupted || (
                        !data.HasMod("steadfast") && Util.Range(0f,10f) > 7f &&
                        CanChangeCover()))
                    {
                        if (mIsInterrupted)
                        {
                            // An interrupted bot in a patrol pen picks a fresh connector, while
                            // other interrupted bots return to the spot of their current locator.
                            if (mCurrentLocator is HdPen && (mCurrentLocator as HdPen).IsPatrol)
                            {
                                statuses.Change(new ChangingCover());
                            }
                            else
                                statuses.Change(new ChangingCover(mCurrentLocator, this));
                        }
                        else
                        {
                            statuses.Change(new ChangingCover());
                        }
                        return;
                    }
                }
            }
            if (status is PreShoot)
            {
                // If the bot is back in CoveredIn during PreShoot, the phase is dropped for a new
                // Covered.
                if (state is CoveredIn)
                {
                    statuses.Change(new Covered());
                    return;
                }

                wantToShoot = true;
                isShooting = false;
                shootingTo = ShootingTo(mTarget);
                targetAimPoint = mTarget.transform.position + Vector3.up * 0.7f;
                // The facing is moved toward the target direction by at most 10 units per second,
                // so it turns over several frames.
                transform.rotation = Quaternion.LookRotation(Vector3.MoveTowards(transform.forward, GetTargetDirection(), 10f * Time.deltaTime));

                if (IsHeavy())
                {

                    if (_heavyEndoChargeUpMat != null && _muzzleFlare != null)
                    {
                        _muzzleAboutToShootFx.SetActive(true);

                        // Past 80% of the charge timer the fade coroutine starts exactly once;
                        // before that the glow rises from the timer progress.
                        if (_muzzleTimer.Progress() > .8f)
                        {
                            if (!_heavyAboutToShoot)
                                CharacterData.StartCoroutine(FadeOutMuzzleFlare());

                            _heavyAboutToShoot = true;
                        }

                        if (!_heavyAboutToShoot)
                        {
                            _heavyEndoChargeUpMat.SetFloat("_MainTexIntensity", 1f + _muzzleTimer.Progress());
                            _heavyEndoChargeUpMat.SetFloat("_RimIntensity", Mathf.Lerp(0f, 100f, _muzzleTimer.Progress()));
                            _heavyEndoChargeUpMat.SetFloat("_RimPower", Mathf.Lerp(100f, 0f, _muzzleTimer.Progress()));
                            _heavyEndoChargeUpMat.SetFloat("_MainTexIntensity", Mathf.Lerp(0, 40f, _muzzleTimer.Progress()));
                        }
                    }
                }
                else if (CanChangeToLOD(PoolObject.eLOD.High, false))
                {
                    var animStateInfo = _animator.GetCurrentAnimatorStateInfo(0);
                    if (!_animator.IsInTransition(0) && animStateInfo.tagHash == _coveredOutHash)
                        SwapCharacterLOD(PoolObject.eLOD.High);
                }
            }
            else if (status is Shoot && upperState is UpperNone && !(state is Stunned))
            {
                var shoot = status as Shoot;
                wantToShoot = true;
                if (shoot.shoot)
                {
                    // Regular bots fire every frame of Shoot, re-aiming each time.
                    if (!IsHeavy() && !IsSniper())
                    {
                        isShooting = true;
                        shootingTo = ShootingTo(mTarget);
                        targetAimPoint = mTarget.transform.position + Vector3.up * 0.7f;
                        shoot.made = true;
                        Debug.DrawLine(ShootingFrom(), shootingTo, Color.red);

                        float accuracyRandomness = 0;
                        
                        // The covered-in penalty applies when the target sits behind destructible
                        // cover; otherwise a moving target gets the moving penalty. The two never
                        // add up.
                        if (mTarget is Human && (mTarget as Human).IsCoveredIn() && (mTarget as Human).GetCover().GetDestructibles().Any())
                        {
                            accuracyRandomness += EnemyOption.coveredInAccurayPenalty;
                        }
                        else
                        if (mTarget.IsMoving())
                        {
                            accuracyRandomness += EnemyOption.movingTargetAccuracyPenalty;
                        }

                        // The last factor is the square root of the remaining fraction, so
                        // accuracy tightens over the phase: progress 0 gives 1, progress 0.75
                        // gives 0.5.
                        SetAccuracy(1f, accuracyRandomness, Mathf.Pow(Mathf.Max(0, 1f - status.progress), .5f));
                    }
                    else
                    {
                        // Heavies and snipers fire once, at the delay fraction, with all accuracy
                        // terms at zero, and the heavy's charge effects stop at that moment.
                        if (!shoot.made && status.progress >= _heavySniperShootDelayFraction)
                        {
                            isShooting = true;
                            SetAccuracy(0f, 0f, 0f);
                            shoot.made = true;
                            if (IsHeavy() && _heavyEndoChargeUpMat != null && _muzzleFlare != null)
                                StopMuzzleChargeFx();
                        }
                        ShootingTo(mTarget);
                    }
                }
            }
            else if (status is PostShoot)
            {
                wantToShoot = false;
                isShooting = false;
                // PostShoot stops firing but keeps aiming.
                shootingTo = aimPoint.HasValue ? (aimPoint.Value + ShootingTo(mTarget)) / 2 : ShootingTo(mTarget);
            }
            else if (status is Crawl)
            {
                wantToShoot = false;
                isShooting = false;
                Crawl crawlStatus = status as Crawl;
                // The crawl timer runs only while this status is current; within 2 m of the player
                // it jumps straight to the target, forcing the blast.
                crawlStatus.mCurrentTime += Time.deltaTime;
                float distance = (Scene.Player.gameObject.transform.position - gameObject.transform.position).magnitude;
                if (distance < 2)
                {
                    crawlStatus.mCurrentTime = crawlStatus.mTargetTime;
                }
            }
            else
            {
                Reset();
            }
            var exitCoverStatus = status as PostShoot;
            // When a PostShoot has at most coverInDuration left while covered out, the bot
            // reconsiders its target and covers in.
            if (exitCoverStatus != null && state is CoveredOut && status.timeLeft <= coverInDuration)
            {
                // Damage is measured as a share of total health since the last target change; for
                // example 200 total with health falling from 200 to 150 gives 25, which retargets
                // if the threshold is 25 or less.
                var cumulativeDamagePercentage = (mHealthOnTargetChange - health) / healthTotal;
                if (cumulativeDamagePercentage * 100 >= data.percentageDamageToChangeTarget)
                {
                    mTarget = Hive.GetTargetPlayers(this, mTargetOverrridePercentage); //Changing target
                    mHealthOnTargetChange = health;
                }

                //If the player jumped into melee and the bot is a shooter.
                if (mTarget is Human && (mTarget as Human).IsCoveredIn())
                {
                    mTarget = Hive.GetTargetPlayers(this, mTargetOverrridePercentage); //Changing target
                }

                TryCoverIn();
            }

            // Only idle, visible, non-heavy bots take part in the sniper-scope LOD check.
            if (!Singleton<HdPlatform>.Instance.IsLowGeneration() && IsAlive() && !IsHeavy() && !mHeadIsRemoved && !IsMoving() && !(state is Stunned))
            {
                if (!IsCrawling)
                    UpdateLODForSniper();
            }


            _animator.SetBool(_isStrafingHash, _isStrafe);
            _animator.SetBool(_isWalkerHash, mIsMeleeWalker);
            _animator.SetBool(_isSearchModeHash, (status is WeaponDrop || status is Searching || mIsWaitingMelee));

            // The completion checks below end a phase only when the character state agrees, so a
            // phase can run past its time until the animation catches up.
            if (status is Covered && status.progress >= 1f && state is CoveredIn && !wantToReload && !IsReloading())
            {
                // Covered ends after its full time only if the bot is covered in and not
                // reloading.
                statuses.Done();
                return;
            }

            // A bot still covered out when Covered progress reaches 3 is forced back into cover.
            if (status is Covered && status.progress >= 3f && state is CoveredOut)
            {
                TryCoverIn();
                return;
            }

            if (status is PreShoot && status.progress >= 1f && state is CoveredOut)
            {
                statuses.Done();
                return;
            }

            // Shoot ends at its time or when the player enters melee, but only after a shot was
            // made and no throw is under way.
            if (status is Shoot)
            {
                if (status.progress >= 1f || Scene.Player.IsInMelee)
                {
                    if ((status as Shoot).made && !(upperState is Throwing))
                    {
                        statuses.Done();
                        return;
                    }
                }
            }

            if (status is PostShoot && status.progress >= 1f && state is CoveredIn)
            {
                statuses.Done();
                return;
            }

            // The crawler blasts only after the Crawl status time has elapsed and its own
            // explosion timer has reached its target.
            if (status is Crawl && status.progress >= 1f)
            {
                Crawl crawlStatus = status as Crawl;
                if (crawlStatus.mCurrentTime >= crawlStatus.mTargetTime)
                {
                    _animator.SetBool(_stopCrawling, true);
                    Blast();
                    statuses.Done();
                    return;
                }
            }

            if (status is WeaponDrop)
            {
                // When the drop wait ends a ChangingCover is queued; the bot is now a melee
                // walker, so that move goes toward the player.
                if (status.progress >= 1f)
                {
                    statuses.Plan(new ChangingCover());
                    statuses.Done();

                    return;
                }
                // Until the wait ends the high LOD is requested every frame; SwapCharacterLOD
                // returns early once it is already high.
                if (!Singleton<HdPlatform>.Instance.IsLowGeneration())
                    SwapCharacterLOD(PoolObject.eLOD.High);
            }
        }

        // SHOOT AFTER STUNNED
        if (status is Waiting && !(state is Stunned) && !(state is Jumping))
        {
            // Waiting ends as soon as the bot is neither stunned nor jumping, and Done advances to
            // whatever was planned next.
            statuses.Done();
            if (IsHeavy())
            {
                // A heavy abandons a resumed PreShoot or Shoot only when the last hit was to the
                // head while in a cover state, and then waits 1.5 seconds longer than usual.
                if (lastDamageInfo != null && lastDamageInfo.hitZone == DamageInfo.HitZone.Head && state is CoverAny)
                    if ((statuses.current is PreShoot) || (statuses.current is Shoot))
                    {
                        StopMuzzleChargeFx();
                        TryCoverIn();
                        statuses.Change(new Covered { duration = data.tCovered.ApplyRandomness(data.rCovered) + 1.5f });
                    }
            }
            else
            {
                // Other bots never resume firing straight after a stun; they cover in and wait a
                // normal Covered first.
                if ((statuses.current is Shoot) || (statuses.current is PreShoot))
                {
                    TryCoverIn();
                    statuses.Change(new Covered { duration = data.tCovered.ApplyRandomness(data.rCovered) });
                }
            }
        }

        if (status is MeleeAttack)
        {
            // A melee attacker keeps turning toward the player, with its attack animation on while
            // the player lives and the bot is not crawling.
            RotateTo(Scene.Player.transform.position, Time.deltaTime * _rotationSpeed * 200f);
            _animator.SetBool(_isDoingMeleeHash, Scene.Player.IsAlive() && !IsCrawling);
            Debug.DrawLine(this.transform.position, this.transform.position + this.transform.forward * 2, Color.red);
        }

        if (status is Searching)
        {
            var srch = status as Searching;
            // On capable platforms a Searching that allows an LOD swap waits for a fitting moment
            // in the search animation.
            if (srch.canChangeLOD && !Singleton<HdPlatform>.Instance.IsLowGeneration())
            {
                // A headless bot cannot swap, so the search is stretched to 200 seconds with no
                // swap pending.
                if (mHeadIsRemoved)
                {
                    srch.canChangeLOD = false;
                    srch.duration = 200f;
                }
                else
                {
                    var animStateInfo = _animator.GetCurrentAnimatorStateInfo(0);
                    if (animStateInfo.IsName("idle_search_lpc"))
                    {
                        var time = _animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
                        // The swap fires only when idle_search_lpc's normalized time is above 0.95
                        // or between 0.40 and 0.45, then a short Searching is queued.
                        if (time > 0.95f || (time > 0.40f && time < 0.45f))
                        {
                            srch.canChangeLOD = false;
                            SwapCharacterLOD(PoolObject.eLOD.High);
                            statuses.Plan(new Searching(coverInDuration));
                            statuses.Done();
                            return;
                        }
                    }
                }
            }
            // Once the search time is used up and no swap is pending, the bot heads back to its
            // current locator.
            if (status.progress >= 1f && !srch.canChangeLOD)
            {
                statuses.Plan(new ChangingCover(mCurrentLocator, this));
                statuses.Done();
            }
        }

        if (status is ChangingCover && state is Alive)
        {
            mMoveShootTimer += Time.deltaTime;

            var changingCover = status as ChangingCover;
            _distanceToCover = Vector3.Distance(transform.position, changingCover.targetPosition);
            // A changed target is re-sent to the agent, then the agent's resolved destination is
            // copied back so the next frame's comparison matches and the path is not re-requested
            // every frame.
            if (changingCover.targetPosition != _navMeshAgent.destination && state is Moving)
            {
                _navMeshAgent.SetDestination(changingCover.targetPosition);
                mTargetShootPosition = changingCover.targetPosition = _navMeshAgent.destination;
            }

            Debug.DrawLine(transform.position, _navMeshAgent.destination, Color.cyan);

            // Melee walks have their own logic; other moves may shoot on the move and try an LOD
            // swap every 15 seconds.
            if (changingCover.isMeleeWalk)
                UpdateMeleeWalk();
            else
            {
                TryShootingWhileMoving(changingCover);

                if (mLODSwapTimer <= 0f)
                {
                    if (CanChangeToLOD(PoolObject.eLOD.High, false))
                    {
                        StartShootingForLODSwap();
                        mLODSwapTimer = 15f;
                    }
                }
                else
                {
                    mLODSwapTimer -= Time.deltaTime;
                }
            }
        }
    }

    /// <summary>
    /// A non-strafing mover is stopped into cover and flagged interrupted. The swap itself happens
    /// later in PreShoot once covered out, and the flag then sends the bot on to its locator.
    /// </summary>
    private void StartShootingForLODSwap()
    {
        if (IsMoving() && !_isStrafe)
        {
            TryCoverIn();
            statuses.Change(new Covered());
            mIsInterrupted = true;
        }
    }

    /// <summary>
    /// Uses a tolerance band: inside 3 degrees beyond half the scope angle the bot goes high LOD,
    /// beyond a further 3 degrees it may go low, and in between nothing changes. For example aspect
    /// 1.78 and fov 30 give 29.7 and 32.7 degrees.
    /// </summary>
    private void UpdateLODForSniper()
    {
        if (Main.Instance.Nui.hud.SniperHUD.ScopeVisible)
        {
            Vector3 cam2enemy = (transform.position - Scene.Camera.transform.position).normalized;
            Debug.DrawLine(Scene.Camera.transform.position, Scene.Camera.transform.position + Scene.Camera.transform.forward, Color.yellow);
            Debug.DrawLine(Scene.Camera.transform.position, Scene.Camera.transform.position + cam2enemy, Color.blue);

            var cam = Scene.Camera.camera;
            float angle = Mathf.Abs(Firearm.GetAngle(Scene.Camera.transform.forward, cam2enemy, Vector3.up));
            float scopeFOV = cam.aspect * cam.fieldOfView;
            float insideAngle = 3f + scopeFOV * 0.5f;
            float insideHUDAngle = insideAngle + 3f;
            if (angle <= insideAngle)
            {
                // Change LOD to HIGH 
                if (PoolObject.eLOD.Low == mCharacterPoolObject.objectLOD && CanChangeToLOD(PoolObject.eLOD.High, true))
                {
                    // A covered-out bot is pulled into cover first, and a Covered is started
                    // unless it is already covered or moving.
                    if (state is CoveredOut)
                    {
                        TryCoverIn();
                        if (state is CoveredIn)
                        {
                            if (!(status is Covered) && !(status is ChangingCover))
                            {
                                statuses.Change(new Covered());
                            }
                        }
                    }

                    SwapCharacterLOD(PoolObject.eLOD.High);
                }

            }
            else if (angle > insideHUDAngle)
            {
                TryChangingToLowLOD();
            }
        }
    }

    /// <summary>
    /// Drops to low LOD only past the high-LOD distance, and never for melee walkers or crawlers,
    /// covering the bot in first just like the high swap.
    /// </summary>
    private void TryChangingToLowLOD()
    {
        float distanceToCamera = Vector3.Distance(transform.position, Scene.Camera.transform.position);

        if (!Singleton<HdPlatform>.Instance.IsLowGeneration() && (distanceToCamera > mSettingHighLODDistance.Value) && mCharacterPoolObject.objectLOD == PoolObject.eLOD.High && !mIsMeleeWalker && !IsCrawling)
        {
            if (state is CoveredOut)
            {
                TryCoverIn();
                if (state is CoveredIn)
                {
                    if (!(status is Covered) && !(status is ChangingCover))
                    {
                        statuses.Change(new Covered());
                    }
                }
            }

            SwapCharacterLOD(PoolObject.eLOD.Low);
        }
    }

    /// <summary>
    /// Low LOD is approved only in sniper mode; otherwise only High within the high-LOD distance.
    /// Both also need a different current LOD, no shot in progress and a free pooled model.
    /// </summary>
    private bool CanChangeToLOD(PoolObject.eLOD lodType, bool isSniperMode)
    {
        if (IsNotAlive() || mHeadIsRemoved || IsHeavy() || IsMeleeWalker || Singleton<HdPlatform>.Instance.IsLowGeneration() || state is Jumping)
            return false;
        if (mCharacterPoolObject.objectLOD != lodType && !isShooting)
        {
            float distanceToCamera = Vector3.Distance(transform.position, Scene.Camera.transform.position);
            if (isSniperMode || (distanceToCamera <= mSettingHighLODDistance.Value && lodType == PoolObject.eLOD.High))
            {
                if (Singleton<CharacterPool>.Instance.IsLODAvailable(data.id, lodType))
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Aims only while the move-shoot timer is at or above zero, and fires once it passes tShoot.
    /// </summary>
    private void TryShootingWhileMoving(ChangingCover changingCover)
    {
        if (Scene.WarStateEnabled && changingCover.shootOnMove
            && state is Moving && upperState is UpperNone && mMoveShootTimer >= 0)
        {
            if (mMoveShootTimer > data.tShoot)
            {
                // The cooldown is 1.5 times pre plus post time; with 1 and 1 seconds the timer
                // becomes -3, so there are 3 seconds of no aiming before the next aimed stretch.
                mMoveShootTimer = -(data.tPreShoot + data.tPostShoot) * 1.5f;
                PlanDamage();
            }
            
            _animatorHelper.secondLayerWeight = 1;
            // wantToShoot needs the 40-degree facing, while isShooting also needs a clear line of
            // fire.
            wantToShoot = Mathf.Abs(Vector3.Angle(Util.ZeroY(transform.forward), Util.ZeroY(ShootingTo(mTarget) - ShootingFrom()))) < 40f;
            isShooting = wantToShoot && IsTargetSuitable(mTarget);
            SetAccuracy(1f, EnemyOption.shootOnMoveAccuracyPenalty, 1f);
            shootingTo = ShootingTo(mTarget);
            targetAimPoint = mTarget.transform.position + Vector3.up * 0.7f;
        }
    }

	/// <summary>
	/// Runs when a status ends: the shooting flags drop, a heavy leaving Shoot starts its glow
	/// fade, and a bot leaving PostShoot while covered out is put back in cover.
	/// </summary>
	private void OnLeaveStatus(Status status)
	{
		Reset();

        if (IsHeavy() && (status is Shoot))
        {
            // The fade is started on Main, so the StopAllCoroutines call on death does not cut it
            // short.
            Main.Instance.StartCoroutine(FadeOutMuzzleFlare());
            _heavyEndoChargeUpMat.SetFloat("_RimIntensity", 0f);
            _heavyEndoChargeUpMat.SetFloat("_MainTexIntensity", coverInDuration);
            _heavyEndoChargeUpMat.SetFloat("_RimPower", 27f);
        }
        if (status is PostShoot && state is CoveredOut)
            CoverIn();
	}

    /// <summary>
    /// An EMP stun always stops the charge effects; heavies also fade the glow and reset the
    /// material.
    /// </summary>
    protected override void OnEmpStun(float duration)
    {
        base.OnEmpStun(duration);

        StopMuzzleChargeFx();

        if (IsHeavy())
        {
            if (_heavyEndoChargeUpMat != null)
            {
                Main.Instance.StartCoroutine(FadeOutMuzzleFlare());
                _heavyEndoChargeUpMat.SetFloat("_RimIntensity", 0f);
                _heavyEndoChargeUpMat.SetFloat("_MainTexIntensity", coverInDuration);
                _heavyEndoChargeUpMat.SetFloat("_RimPower", 27f);
            }
        }
    }

    /// <summary>
    /// Deals explosive area damage of radius 3, using dps as level and sparing the bot itself, then
    /// damages itself for its full health, credited to the player, so it dies in the blast.
    /// </summary>
    void Blast()
    {
        Scene.EffectsManager.OnCrawlingEndoExplosion(transform.position, Vector3.up);

        var level = data.dps;
        float levelPlayers = data.dps;
        var extra = 0f;
        int type = (int)WeaponData.AmmoType.Explosive;
        Vector3 explosionPos = transform.position;
        float explosionRadius = 3;
        float collisionRadius = 0;
        var source = this;

        Util.ExplosionDealsDamage(level, levelPlayers, extra, (WeaponData.AmmoType)type, explosionPos, explosionRadius, collisionRadius, source, null, 1, c => c != this, d => true, false);

        HitInfo info = new HitInfo(healthTotal, DamageInfo.Type.Explosion, WeaponData.AmmoType.Explosive, Scene.Player, Vector3.zero, 0f, 0.5f, 100f, 0f, Center(), null, 0f, 0f, Scene.Player.inventory.weapon);
        OnDamage(info);
    }

    /// <summary>
    /// Skipped while another walker holds the melee slot or this one crawls.
    /// </summary>
    private void UpdateMeleeWalk()
    {
        if (mIsWaitingMelee || IsCrawling)
            return;

        if (_status != null && _status.targetCharInfo == null)
            _status.AttachTargetCharInfo();
        
        // The first walker to come within the start distance takes the melee slot: the HUD goes
        // first-person, the other walkers wait, and the vignetting is tinted.
        if (!mIsAttackingMelee && _distanceToCover <= Main.Instance.Settings.GetFloat("bot_melee_walk_start_dist").Value)
        {
            //FP Controls
            Main.Instance.Nui.hud.SetToFirstPerson(true);
            StopOtherMeleeWalkers(true);
            mIsAttackingMelee = true;

            var vignetningEffect = Singleton<MissionManager>.Instance.CurrentSceneInfo.PostProcessConfig.GetComponent<VignettingPostEffectSettings>();
            if (vignetningEffect != null)
            {
                Color desatColor = new Color(0.40392157f, 0.44313726f, 0.49411765f);
                vignetningEffect.BlendColor(desatColor, desatColor, -1, true);
            }
        }

        _animator.SetBool(_isMeleeWalkHash, mIsAttackingMelee);

        // Closer than 1.7 m, or once the player is dead, the walk ends and the bot covers in.
        if (_distanceToCover < 1.7 || Scene.Player.IsNotAlive())
        {
            if (mCurrentAnimAction != AnimatorActions.Stun)
                _animator.speed = 1;
            TryCoverIn();
            return;
        }
        else if (state is Stunned && Scene.Player.IsInMelee && mCurrentAnimAction != AnimatorActions.Stun)
        {
            // While stunned in a player melee the animator speed is divided by the time scale, so
            // the animation keeps real-time pace during slow motion.
            _animator.speed = 1 / Time.timeScale;
        }

        var playerCover = Scene.Player.GetCoverAny() as PlayerCover;
        if (playerCover != null)
        {
            CheckForDestructablesInMelee(playerCover);
            // Within 6 m the bot turns toward the cover's outside point and starts the player's
            // melee if the player is neither in melee nor moving.
            if (_distanceToCover < 6)
            {
                RotateTo(playerCover.outside.position, Time.deltaTime * _rotationSpeed);
                if (!Scene.Player.IsInMelee && !Scene.Player.IsMoving())
                    Scene.Player.StartMeleeAttak(this);
            }
            else if (!firstMeleePopupShown && _distanceToCover < 6.5 && Tutorial.IsRunning())
            {
                firstMeleePopupShown = true;
                GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.CloseQuarters);
            }
        }
    }

    /// <summary>
    /// Sets or clears waiting on every other melee walker in the scene; this bot's own flag is left
    /// untouched.
    /// </summary>
    void StopOtherMeleeWalkers(bool stop)
    {
        foreach (var bot in Scene.Enemies)
        {
            var didBot = bot as Bot;
            if (didBot != null && didBot != this && didBot.IsMeleeWalker)
                didBot.IsWaitingMelee = stop;
        }
    }

    /// <summary>
    /// Only the cover's first destructible is checked; it is broken at once when the bot is within
    /// 0.8 m, or within 2 m if the player is not sitting in.
    /// </summary>
    void CheckForDestructablesInMelee(PlayerCover cover)
    {
        var destructible = cover.GetDestructibles().FirstOrDefault();
        if (destructible != null && !destructible.IsDestroyed())
        {
            var distance = Vector3.Distance(destructible.transform.position, transform.position);
            if (distance < 0.8f || (!cover.IsSittingIn() && distance < 2))
            {
                Debug.Log("Cover destroyed at " + distance);
                destructible.OnDamage(new ExplosionInfo(1000000f, DamageInfo.Type.Explosion, WeaponData.AmmoType.Explosive, this, Vector3.one, 0, 0, 100, transform.position, 2, null, inventory.weapon));
            }
        }
    }

    /// <summary>
    /// Allows a move only if the current locator has a free connector and no character in any
    /// connected pen is moving.
    /// </summary>
    private bool CanChangeCover()
    {
        if (mCurrentLocator != null && mCurrentLocator.HasFreeConnectors())
        {
            foreach (Locator locator in mCurrentLocator.connectors)
            {
                if (locator is HdPen)
                {
                    List<Character> chars = (locator as HdPen).GetCharactersInPen();
                    foreach (Character character in chars)
                    {
                        if (character.IsMoving())
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }
        return false;
    }

    private Vector3 ShootingFrom()
    {
        return Eyes();
    }

    /// <summary>
    /// Aim point: behind destructible cover it is the remaining pieces' center, or a horizontal
    /// sweep toward the destructible; otherwise a height on the target that Util.PingPong varies
    /// over time, fixed for heavies.
    /// </summary>
    private Vector3 ShootingTo(Character character)
    {
        Cover cover = null;
        if (character is Human && (character as Human).IsCoveredIn())
        {
            cover = (character as Human).GetCover();
            // If the list has entries but its first is null, the code falls through to the
            // uncovered height at the end.
            if (cover != null && cover.GetDestructibles().Count > 0)
            {
                var destructible = cover.GetDestructibles().FirstOrDefault();
                if (destructible)
                {
                    if (destructible is DestructibleObject)
                        return (destructible as DestructibleObject).GetRemainingElementsCenter() + (IsHeavy() ? Vector3.zero : Vector3.up * Util.PingPong(Time.time, 6, -0.2f, 0.4f));
                    else
                    {
                        var pos0 = character.Center();
                        var pos1 = destructible.center;
                        pos1.y = pos0.y;
                        // The sweep runs from the target's center toward the destructible's center
                        // at the same height.
                        return pos0 + (pos1 - pos0) * Util.PingPong(Time.time, 6, 0f, 1f);
                    }
                }
            }
            else
                return character.PartialHeight(IsHeavy() ? 0.6f : Util.PingPong(Time.time, 6, 0.3f, 0.65f));
        }

        return character.PartialHeight(IsHeavy() ? 0.8f : Util.PingPong(Time.time, 6, 0.5f, 0.85f));
    }

    /// <summary>
    /// Casts a 0.1-radius sphere from the eyes toward the target, aiming higher for a player in
    /// cover who is neither sitting in nor out, and fails on the first blocking hit.
    /// </summary>
    private bool IsTargetSuitable(Character character)
    {
        bool found = true;
        Vector3? obstacle = null;
        var covers = Singleton<MissionManager>.Instance.CurrentSceneInfo.GetCovers(Mission1.CoverFilter.Ally);
        var humanTarget = character as Human;
        var coverTarget = humanTarget != null ? humanTarget.GetCoverAny() as PlayerCover : null;
        var targetY = 0.8f;
        if (coverTarget != null && !coverTarget.IsSittingIn() && !coverTarget.IsSittingOut())
            targetY = 1.3f;
        Vector3 target = character.transform.position + targetY * Vector3.up - ShootingFrom();
        var hits = Physics.SphereCastAll(Eyes(), .1f, target, target.magnitude, Const.MaskObstacles | Const.MaskAllHitable);
        foreach (var hit in hits)
        {
            GameObject go = hit.collider.gameObject;
            obstacle = go.transform.position;
            // A cover hit blocks unless it has a Destructible that belongs to none of the
            // ally-filtered covers.
            if ((1 << go.layer & Const.MaskCover) != 0)
            {
                var destructible = go.FindComponentUpwards<Destructible>();
                if (destructible == null) {
                    found = false;
                    break;
                }
                else if (covers.Any(c => c.GetDestructibles().Contains(destructible))) {
                    found = false;
                    break;
                }
            }
            else
            {
                if ((1 << go.layer & Const.MaskObstacles) != 0)
                {
                    found = false;
                    break;
                }
                // A character hit blocks only if it belongs to neither this bot nor the target.
                if ((1 << go.layer & Const.MaskAllHitable) != 0)
                {
                    var characterData = go.FindComponentUpwards<CharacterData>();
                    if (characterData != null)
                    {
                        var owner = characterData.Owner;
                        if ((owner != null) 
                            && (owner.gameObject != gameObject)
                            && (owner.gameObject != character.gameObject))
                        {
                            found = false;
                            obstacle = owner.Center();
                            break;
                        }
                    }
                }
            }
        }
        // The debug line is yellow when the line of fire is blocked and green when it is clear,
        // and the last obstacle is marked in magenta.
        Debug.DrawLine(ShootingFrom(), ShootingTo(character), !found ? Color.yellow : Color.green);
        if (obstacle != null)
        {
            Debug.DrawLine(obstacle.Value, obstacle.Value.ClosestPointOnSegment(ShootingFrom(), ShootingTo(character)), Color.magenta);
            Debug.DrawRay(obstacle.Value, Vector3.up, Color.magenta);
        }

        return found;
    }

    /// <summary>
    /// Writes the same accuracy terms to every carried weapon, together with the current mission's
    /// enemy accuracy modifier.
    /// </summary>
    private void SetAccuracy(float multiplier, float additive, float postMultiplier)
    {
        foreach (var weapon in inventory.weapons)
        {
            weapon.accuracyMod = multiplier;
            weapon.accuracyAdd = additive;
            weapon.accuracyPostMod = postMultiplier;
            weapon.missionspecificAccuracyMod = Singleton<MissionManager>.Instance.CurrentMission.EnemyAccuracyModifier;
        }
    }

    /// <summary>
    /// In cover the bot faces its target on the horizontal plane rather than the cover's own
    /// direction.
    /// </summary>
    protected override Quaternion GetCoverRotation(Cover cover)
    {
        return Quaternion.LookRotation(Util.ZeroY(mTarget.transform.position - transform.position));
    }

    /// <summary>
    /// After an LOD swap the bot-specific animator parameters are copied by name from the old
    /// animator, so the new model keeps its pose flags.
    /// </summary>
    protected override void SetAnimatorHashes(Animator prevAnimator)
    {
        base.SetAnimatorHashes(prevAnimator);

        _animator.SetBool("isDoingMeleeAttack", prevAnimator.GetBool("isDoingMeleeAttack"));
        _animator.SetBool("isWalker", prevAnimator.GetBool("isWalker"));
        _animator.SetBool("isCrawling", prevAnimator.GetBool("isCrawling"));
        _animator.SetBool("isSniper", prevAnimator.GetBool("isSniper"));
        _animator.SetBool("isSearchMode", prevAnimator.GetBool("isSearchMode"));
        _animator.SetBool("isStrafing", prevAnimator.GetBool("isStrafing"));
        _animator.SetInteger("getUpState", prevAnimator.GetInteger("getUpState"));
        _animator.SetBool("hitRightSide", prevAnimator.GetBool("hitRightSide"));
    }

    protected override void OnBaseLayerTransitionStarted(AnimatorTransitionInfo transitionInfo)
    {
        // The melee random value depends on lost arms: with neither lost it is 0 to 100, with the
        // right arm lost 80, and with only the left lost 0 to 66.
        if (transitionInfo.userNameHash == _meleeRandomHash)
        {
            var rightArmHit = mDismemberedObjects.Contains(DismembermentType.Drop_Right_Arm);
            var leftArmHit = mDismemberedObjects.Contains(DismembermentType.Drop_Left_Arm);

            if (!rightArmHit && !leftArmHit)
            {
                SetRandomPercentHash(Util.Range(0f, 100f));
            }
            else if (rightArmHit)
            {
                SetRandomPercentHash(80f);
            }
            else if (leftArmHit)
            {
                SetRandomPercentHash(Util.Range(0f, 66f));
            }
        }
        else if (transitionInfo.userNameHash == _crawlingHash)
        {
            // Entering the crawl animation rules out getting up and pushes that to the animator.
            mGetUpState = GetUpState.Cannot;
            SetGetUpStatus();
        }
        else if (transitionInfo.userNameHash == _disableHitReaction)
        {
            _animator.SetBool(_playHitReaction, false);
        }
        else if (transitionInfo.userNameHash == TakingCoverHash)
        {
            // While stunned, a taking-cover transition returns early and base handling is skipped.
            if (IsStunned())
                return;
        }

        base.OnBaseLayerTransitionStarted(transitionInfo);
    }

    /// <summary>
    /// Flat unit vector toward the target; mTarget must be set before calling.
    /// </summary>
    public Vector3 GetTargetDirection()
    {
        return Vector3.Normalize(Util.ZeroY(mTarget.transform.position - transform.position));
    }

    /// <summary>
    /// Points at the inside of the target's cover if it has one, falls back to the target itself,
    /// and uses the bot's own forward when there is no human target.
    /// </summary>
    public Vector3 GetTargetCoverDirection()
    {
        if (mTarget != null && mTarget is Human)
        {
            var cover = (mTarget as Human).GetCoverAny();
            if (cover != null)
            {
                return Vector3.Normalize(Util.ZeroY(cover.inside.position - transform.position));
            }
            else
                return GetTargetDirection();
        }
        return transform.forward;
    }


    /// <summary>
    /// Non-aggressive bots take no damage. Otherwise range scaling comes first and strong-bullet
    /// promotion second, and the base modifier runs only after the type is final.
    /// </summary>
    protected override float ModifyDamage(float damage, DamageInfo info)
    {
        if (IsNonAggressive()) return 0;

        damage = ModifyDamageBasedOnRange(damage, info);

        // A bullet doing more than 10% of total health counts as strong; for example 12 against
        // 100 total gives 0.12.
        if (info.type == DamageInfo.Type.Bullet && damage / healthTotal > 0.1f)
            info.type = DamageInfo.Type.StrongBullet;

        HitInfo hitInfo = info as HitInfo;
        if (hitInfo != null && hitInfo.criticalDamage > 0f)
            info.type = DamageInfo.Type.StrongBullet;

        float modifiedDamage = base.ModifyDamage(damage, info);
        // Hit location from the dismembered part's name: head 0, left arm 2, left leg 3, other
        // left 1, and anything not left uses arm 5, leg 6, other 4.
        if (mDismemberedObj != null)
        {
            var objName = mDismemberedObj.name.ToLower();
            if (objName.Contains("head"))
                _animator.SetInteger(_hitLocationHash, 0);
            else if (objName.Contains("left"))
            {
                if (objName.Contains("arm"))
                    _animator.SetInteger(_hitLocationHash, 2);
                else if (objName.Contains("leg"))
                    _animator.SetInteger(_hitLocationHash, 3);
                else
                    _animator.SetInteger(_hitLocationHash, 1);
            }
            else
            {
                if (objName.Contains("arm"))
                    _animator.SetInteger(_hitLocationHash, 5);
                else if (objName.Contains("leg"))
                    _animator.SetInteger(_hitLocationHash, 6);
                else
                    _animator.SetInteger(_hitLocationHash, 4);
            }

            _animator.SetBool(_hitRightSideHash, HitRightUpperSide(info));
        }

        if (mIsCrawling)
            _animator.SetBool(_playHitReaction, true);

        
        if (_iChargeBeforeHitSound != null) _iChargeBeforeHitSound.Stop();
        
        // A hit on the head collider is tagged as a head hit, and heavies take 1.5 times the
        // damage.
        if (hitInfo != null && hitInfo.hitObject != null && hitInfo.hitObject.collider == _headCollider)
        {
            hitInfo.hitZone = DamageInfo.HitZone.Head;
            if (IsHeavy()) modifiedDamage *= 1.5f;
        }
        HdDebug.Log(string.Format(" Combat : OutputDamage = {0} , HitObject = {1} ", modifiedDamage, mCurrentHitBone));

		#region TUTORIAL MELEE DETAIL
		// In the first tutorial state, melee walkers take 2% damage outside melee (50 becomes 1)
		// and double damage inside it.
		if (Tutorial.IsRunning() && Main.Instance.Tutorial.state.name == Tutorial.FirstStateName && mIsMeleeWalker) {
			if (!Scene.Player.IsInMelee) {
				modifiedDamage *= 0.02f;
				_animator.speed = 1.1f;
			} else {
				modifiedDamage = modifiedDamage * 2;
			}
		}
		#endregion
        return modifiedDamage;
    }

    /// <summary>
    /// Flattens positions to the ground plane; a positive y of the cross product means the hit lies
    /// to the right of the bot, for example forward (0,0,1) with direction (1,0,0) gives y = 1.
    /// </summary>
    public bool HitRightUpperSide(DamageInfo info)
    {
        var botPos = gameObject.transform.position;
        var botForward = gameObject.transform.forward;

        HitInfo hitInfo = info as HitInfo;
        if (hitInfo != null)
        {
            Vector3 hitPoint = hitInfo.hitPoint;
            botPos.y = botForward.y = hitPoint.y = 0;

            Vector3 directionToHitPos = hitPoint - botPos;
            directionToHitPos.Normalize();

            if (Vector3.Cross(botForward, directionToHitPos).y > 0)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Crawlers ignore weapon drops; other bots either die outright or become melee walkers.
    /// </summary>
    protected override void OnWeaponDrop(bool canBeAlive = true)
    {
        if (IsCrawling)
            return;

        Reset();
        var distanceToPlayer = Mathf.Abs((transform.position.y - Scene.Player.transform.position.y));
        var playerCover = Scene.Player.GetCoverAny() as PlayerCover;
        // The bot dies instead if the player is not in a melee-capable cover, it has no locator,
        // the vertical gap exceeds 3 m, a tutorial runs, or its locator does not allow melee.
        var drop2Die = playerCover == null || !playerCover.CanTakeMelee || mCurrentLocator == null || distanceToPlayer > 3 || Tutorial.IsRunning();
        if (!drop2Die) {
            if (mCurrentLocator is HdPen)
                drop2Die |= !(mCurrentLocator as HdPen).CanDoMelee;
            else if (mCurrentLocator is EnemyCover)
                drop2Die |= !(mCurrentLocator as EnemyCover).CanDoMelee;
        }
        if (drop2Die) {
            OnDying();
            return;
        }

        mIsMeleeWalker = true;
        if (state is Moving)
            StopMovement();
        
        // A living drop waits the configured time before walking in, while otherwise the bot waits
        // 5000 seconds.
        if (canBeAlive) {
            statuses.Change(new WeaponDrop(Main.Instance.Settings.GetFloat("melee_weapon_drop_wait_time").Value));
        }
        else {
            statuses.Change(new Waiting() { duration = 5000.0f });
        }

        base.OnWeaponDrop(canBeAlive);
    }

    /// <summary>
    /// A ranged, non-heavy, standing bot hit by the player without a stun retargets to the attacker
    /// unless it already targets a player, and a moving bot drops into cover flagged interrupted.
    /// </summary>
    protected override void OnHurt()
    {
        if (!mIsMeleeWalker && !IsHeavy() && !IsCrawling && !ragdolled && lastDamageInfo != null && !lastDamageInfo.stunned
            && lastDamageInfo.source != null && lastDamageInfo.source is Player)
        {
            if (!(mTarget is Player))
                mTarget = lastDamageInfo.source;

            if (IsMoving())
            {
                TryCoverIn();
                statuses.Change(new Covered());
                mIsInterrupted = true;
            }
        }
        base.OnHurt();
    }

    /// <summary>
    /// Jumping bots are never stunned, and heavies only by sniper weapons or by hits already marked
    /// as stunning.
    /// </summary>
    protected override bool CanBeStunned(DamageInfo info)
    {
        if (state is Jumping)
            return false;

        if (IsHeavy() && info != null && !info.stunned && info.firingWeapon != null && info.firingWeapon.data.type != WeaponData.Type.Sniper)
            return false;

        return base.CanBeStunned(info);
    }

    public override void WantToReload()
    {
        // Each reload first adds one clip's worth to the total ammo.
        inventory.weapon.AddTotalAmmo(inventory.weapon.GetAmmoClipSize());
        base.WantToReload();
    }

    public override void OnCoverWasChanged(Cover cover, Cover.Change change)
    {
        base.OnCoverWasChanged(cover, change);
    }

    public override void Scan(float damageModifier, bool scanExplosivePoints)
    {
        // Invulnerable bots skip scanning.
        if (isInvulnerable)
        {
            return;
        }
        base.Scan(damageModifier, scanExplosivePoints);
    }

    /// <summary>
    /// When the player changes cover, a walker on its melee walk is re-routed to the new cover's
    /// melee spot.
    /// </summary>
    public void OnPlayerCoverChange()
    {
        if (mIsMeleeWalker && state is Alive)
        {
            var playerCover = Scene.Player.GetCoverAny() as PlayerCover;
            HdDebug.Assert(playerCover != null);

            var changingCover = status as ChangingCover;
            if (changingCover != null && changingCover.isMeleeWalk)
            {
                MoveToPlayer(changingCover);
            }
        }
    }

    /// <summary>
    /// Showing the scope runs the scope LOD check; hiding it tries to drop back to low LOD.
    /// </summary>
    public void OnPlayerScopeVisibilityChanged(bool visible)
    {
        if (!Singleton<HdPlatform>.Instance.IsLowGeneration() && IsAlive() && !IsHeavy() && !mHeadIsRemoved && !IsMoving() && !(state is Stunned))
        {
            if (visible)
                UpdateLODForSniper();
            else if (!mHeadIsRemoved)
                TryChangingToLowLOD();
        }

    }

    public bool WillThrowGrenade()
    {
        return false;
    }

    public bool WillShootRocket()
    {
        return false;
    }

    public bool IsDoingMelee()
    {
        // Counts as melee while attacking, holding the melee slot, or waiting for another walker.
        return status is MeleeAttack || mIsAttackingMelee || mIsWaitingMelee;
    }

    public bool IsShootingRocket()
    {
        return false;
    }


    public bool IsInformant()
    {
        return enemyInfo.isInformant;
    }

    public bool IsMeleeWalker { get { return mIsMeleeWalker; } }
    public bool IsWaitingMelee { get { return mIsWaitingMelee; } set { mIsWaitingMelee = value; } }

    public bool IsChangingCover()
    {
        return status is ChangingCover;
    }

    /// <summary>
    /// Picks a target on first read if none is set.
    /// </summary>
    public Character Target { get
    {
        if (null == mTarget) mTarget = Hive.GetTargetPlayers(this, mTargetOverrridePercentage);
        return mTarget;
    }}

    public bool WillShoot()
    {
        return false;
    }

    public bool WillShootOnMove()
    {
        return (statuses != null && status is ChangingCover && (status as ChangingCover).shootOnMove);
    }

    public bool IsLaserActive()
    {
        // And binds tighter than or: true when covered out in PreShoot past 0.5 seconds, or during
        // the first coverInDuration seconds of Shoot.
        return state is CoveredOut && status is PreShoot && status.time > 0.5f || status is Shoot && status.time < coverInDuration;
    }

    public void SetCrawlingStatus(bool status)
    {
        // A walker starting to crawl while the player is in melee dies instead.
        if (Scene.Player.IsInMelee && mIsMeleeWalker)
        {
            OnDying();
            return;
        }
        if (status)
        {
            // A crawler becomes a melee walker and stops waiting for the melee slot.
            mIsWaitingMelee = false;
            mIsMeleeWalker = true;
        }

        _animator.SetBool(_isCrawlingHash, status);
    }
    public void SetGetUpStatus()
    {
        _animator.SetInteger(_getUpStateHash, (int)mGetUpState);
    }

    /// <summary>
    /// Hits the player with the bot's melee damage and a random push, shakes the camera sideways
    /// depending on whether the argument contains "left", and flashes the vignetting.
    /// </summary>
    public override void OnMeleeAttack(string arg)
    {
        var player = Scene.Player;
        HitInfo info = new HitInfo(data.meleeAttackDamage, DamageInfo.Type.Melee, WeaponData.AmmoType.Jacketed, this, Util.Range(20f, 800f) * Util.RandomInCircle(), 0f, 1f, 100f, 1, player.Center(), null, 80f, 10f, inventory.weapon);
        player.OnDamage(info);

        float camAmplitude = Main.Instance.Settings.GetFloat("melee_attack_cam_shake_amplitude").Value;

        if (arg.Contains("left"))
            Scene.Camera.Shake(-transform.right, 0.15f, camAmplitude, 50, 2.5f);
        else
            Scene.Camera.Shake(transform.right, 0.15f, camAmplitude, 50, 2.5f);

        VignettingPostEffectSettings vignetningEffect = Singleton<MissionManager>.Instance.CurrentSceneInfo.PostProcessConfig.GetComponent<VignettingPostEffectSettings>();
        if (vignetningEffect != null) vignetningEffect.BlendColor(new Color(0.8666667f, 0, 0), new Color(0.40392157f, 0.44313726f, 0.49411765f), 0.6f, true);

        Scene.EffectsManager.PlayCachedSound("P_take_damage", Scene.Player.transform.position);
    }

    /// <summary>
    /// When war state turns on, ranged non-heavy bots retarget, and those moving between 1.5 and 17
    /// m from their goal drop into cover flagged interrupted.
    /// </summary>
    public override void OnWarStateChanged(bool change)
    {
        if (change && !mIsMeleeWalker && !IsHeavy() && !IsCrawling && !ragdolled)
        {
            mTarget = Hive.GetTargetPlayers(this, mTargetOverrridePercentage);
            if (IsMoving() && _distanceToCover <= 17f && _distanceToCover > 1.5f)
            {
                TryCoverIn();
                statuses.Change(new Covered());
                mIsInterrupted = true;
            }
        }
    }

    /// <summary>
    /// Replaces the model with a pooled one of the requested LOD and returns whether it did;
    /// headless, non-aggressive, dead, jumping, low-generation and same-LOD cases return false at
    /// once.
    /// </summary>
    public bool SwapCharacterLOD(PoolObject.eLOD lodType)
    {
        if (mHeadIsRemoved || isNonAggressive)
            return false;

        if (mCharacterPoolObject.objectLOD == lodType || IsNotAlive() || state is Jumping || Singleton<HdPlatform>.Instance.IsLowGeneration())
            return false;
        Debug.Log(string.Format(" Tyring to Swapping Character from : {0}  to :{1}", mCharacterPoolObject.objectLOD, lodType));

        var oldBotRef = gameObject;

        LODObject charPooObj = null;
        bool retAsFailureState = false;
        var newCharacter = Singleton<CharacterPool>.Instance.CreateInstance(data.id, data, oldBotRef.transform.position, oldBotRef.transform.rotation, lodType, null, ref retAsFailureState, ref charPooObj);
        if (newCharacter == null || charPooObj == null)
            return false;
        // Getting back a model of the current LOD means no model of the requested LOD was free.
        if (charPooObj.objectLOD == mCharacterPoolObject.objectLOD)            
        { UnityEngine.Debug.Log(string.Format(" No free object of type : {0} ", lodType)); return false; }

        newCharacter.SetActive(true);
        SkinnedMeshRenderer[] smr = newCharacter.GetComponentsInChildren<SkinnedMeshRenderer>();
        // hide the old hidden obj's from the swaped lod , since we dont replace the entire model. 
        for (int i = 0; i < mCharacterPoolObject.hiddenObjects.Count; i++)
        {
            for (int j = 0; j < smr.Length; j++)
            {
                if (mCharacterPoolObject.hiddenObjects[i].name == smr[j].gameObject.name)
                {
                    smr[j].gameObject.SetActive(false);
                    charPooObj.hiddenObjects.Add(smr[j].gameObject); // add to new object to hide the obj
                }
            }
        }

        Util.SetParentAndReset(newCharacter, Singleton<MissionManager>.Instance.CurrentSceneInfo.EnemyParent);
        Scene.RecacheShadowRenderers();

        Debug.Log(string.Format(" Swapping Character from : {0}  to :{1}", mCharacterPoolObject.objectLOD, charPooObj.objectLOD));
        var newCharacterData = newCharacter.GetComponent<CharacterData>();
        if (newCharacterData == null)
        {
            HdDebug.Error(" character data missing ");
            Object.Destroy(newCharacter);
            return false;
        }
        // The new model is tied to this bot and matched to the old transforms before the old
        // instance goes back to the pool.
        newCharacterData.Owner = this;
        oldBotRef.SetTransformsFromSource(newCharacter);
        mCharacterPoolObject = charPooObj;
        OnSwapLOD(newCharacter, newCharacterData);
        CharacterData = newCharacterData;
        Singleton<CharacterPool>.Instance.DestroyInstance(oldBotRef, data.id);
        return true;
    }

    /// <summary>
    /// Base for every bot status; the duration, time, progress and interrupted members used
    /// throughout come from State.
    /// </summary>
    protected class Status : State {

        public Status() { }
    }

    protected class Waiting : Status { }
    protected class PreShoot : Status { }
    /// <summary>
    /// made records that this Shoot fired at least once, which Shoot completion requires; shoot
    /// gates firing at all.
    /// </summary>
    protected class Shoot : Status { public bool made = false, shoot = true; }
    protected class PostShoot : Status { }
    protected class Covered : Status {
        /// <summary>
        /// Only the Covered queued at the end of a firing cycle sets this, so only it may trigger a
        /// random cover change.
        /// </summary>
        public bool canChangeCover = false;
        public Covered() { }
        public Covered(float duration) { this.duration = duration; }
    }
    protected class WeaponDrop : Status { public WeaponDrop(float duration) { this.duration = duration; } }
    /// <summary>
    /// Carries the move's destination, and also whether the bot shoots on the way or is walking
    /// into melee.
    /// </summary>
    protected class ChangingCover : Status {
        public Locator locator = null;
        public Vector3 targetPosition = Vector3.zero;
        public bool shootOnMove = false;
        public bool isMeleeWalk = false;
        public ChangingCover() { }
        /// <summary>
        /// Computes the destination from the locator: the bot's slot in a pen or a cover's inside
        /// point; any other locator leaves it at zero.
        /// </summary>
        public ChangingCover(Locator locator, Bot bot)
        {
            this.locator = locator;
            if (locator is HdPen)
                targetPosition = (locator as HdPen).GetCharacterPositionInPen(bot);
            else if (locator is Cover)
                targetPosition = (locator as Cover).inside.position;
        }
    }
    /// <summary>
    /// canChangeLOD starts false, so a plain Searching just waits its duration and then returns to
    /// the current locator.
    /// </summary>
    protected class Searching : Status { public bool canChangeLOD = false; public Searching(float duration) { this.duration = duration; } }
    private class MeleeAttack : Status { }

    protected class Crawl : Status
    {
        /// <summary>
        /// Explosion countdown set on entry and advanced each frame by OnUpdateStatus.
        /// </summary>
        public float mTargetTime;
        public float mCurrentTime;
        public DamageInfo mDamageInfo;		

        public Crawl(DamageInfo info) { mTargetTime = 0; mCurrentTime = 0; mDamageInfo = info; }
    }
}
