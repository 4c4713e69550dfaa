/*
 * Runs a two-barrel turret enemy as a Character whose firing cycle is a queue of marker statuses
 * in a StateMachine. Update ticks that machine, and three callbacks do the work. OnEnterStatus
 * plans the BeforeShoot, PreShoot, Shoot, PostShoot, AfterShoot and Covered sequence when Waiting
 * starts, and it computes per-bullet damage on each Shoot. OnUpdateStatus drives the animator's
 * yaw and roll floats, updates shootingToPoint and isShooting, which the weapons read through
 * IShooter, and calls Done to advance. OnLeaveStatus resets animation flags, picks the next cyclic
 * target and, after Covered, restarts the cycle through ActivateTurret. Targeting follows the aim
 * type parsed in the SpawnedTurretData setter, so that setter is expected to run before
 * ActivateTurret.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class Turret : Character, IShooter
{
    /// <summary>
    /// SetState sends these values to the animator "state" integer as their ordinal, so reordering
    /// the members changes the numbers the animator receives.
    /// </summary>
    public enum eState
    {
        None,
        Idle,
        WakeUp,
        Yaw,
        Roll,
        Dead,
        InitialRotation
    }

    protected EnemyData mData;
    protected Character mTargetedCharacter;
    /// <summary>
    /// Holds the living members of Scene.Friends, rebuilt by CreateCycleTarget. In CycleTarget mode
    /// it is indexed by mIterationCount.
    /// </summary>
    protected List<Character> mCyclicTargets;
    /// <summary>
    /// A PreShoot status can only finish while this is true. It is set when the roll interpolation
    /// reaches its target time or when PreShoot is left, and it is cleared after the first initial
    /// rotation.
    /// </summary>
    private bool mCanShoot;
    /// <summary>
    /// While true, BeforeShoot runs the yaw animation toward the target. It is cleared when
    /// BeforeShoot or Shoot is left in the InitialRotation state.
    /// </summary>
    private bool mInitialYawRoationActivated;

    /// <summary>
    /// Gates all status processing. It is cleared on death and when Covered ends after
    /// DeactivateTurret.
    /// </summary>
    private bool mIsActive;
    private string mTagName;
    private string mTargetName;

    private eState mState;

    /// <summary>
    /// Seconds elapsed in the current yaw or roll interpolation, clamped to mTargetTime. It is
    /// reset to 0 whenever BeforeShoot, Shoot or PreShoot is left.
    /// </summary>
    private float mMovementTime;
    private float mTargetTime = 0.5f;

    /// <summary>
    /// The yaw and roll targets use normalized units, where 1 equals 90 degrees, because the angle
    /// calculations divide radians by PI/2.
    /// </summary>
    private float mTargetYawAngle;
    private float mTargetRollAngle;

    /// <summary>
    /// Animator parameter ids are hashed once per type instead of on every SetBool or SetFloat
    /// call.
    /// </summary>
    private static int _doYaw = Animator.StringToHash("doYaw");
    private static int _doRoll = Animator.StringToHash("doRoll");
    private static int _state = Animator.StringToHash("state");
    private static int _yawAngle = Animator.StringToHash("yawAngle");
    private static int _rollAngle = Animator.StringToHash("rollAngle");
    private static int _startSecondLayer = Animator.StringToHash("startSecondLayer");

    /// <summary>
    /// Snapshot of turret_head's rotation. Once mUpdateRootMotion is true, LateUpdate,
    /// ActivateBaseLayer and the second-layer transition write it back.
    /// </summary>
    private Quaternion mRootNodeRotation;
    private bool mUpdateRootMotion;

    private float mCurrentYawAngle;
    private float mCurrentRollAngle;

    private GameObject mMuzzleLeft;
    private GameObject mMuzzleRight;

    private Weapon mWeaponLeft;
    private Weapon mWeaponRight;

    protected bool shootOnMove;
    protected bool isShooting;

    /// <summary>
    /// shootingToPoint is the aim point the weapons read through ShootingTo(). shootingToDirection
    /// only supplies the vertical component of the DoSweep aim.
    /// </summary>
    protected Vector3 shootingToPoint;
    protected Vector3 shootingToDirection;

    /// <summary>
    /// These durations come from CalculateTimerForStates and are copied onto each planned status.
    /// mIdleTime is the length of Covered.
    /// </summary>
    private float mBeforeShootTime;
    private float mPreShootTime;
    private float mShootTime;
    private float mPostShootTime;
    private float mAfterShootTime;
    private float mIdleTime;

    private SpawnTurretData mSpawnedTurretData;
    private TurretBehaviourData mTurretBehaviour;
    /// <summary>
    /// The deactivation request only takes effect when the Covered status is left, so the current
    /// cycle always finishes.
    /// </summary>
    private bool mDeactivateTurret;

    private TurretScript mTurretScript;

    private SpawnTurretData.eAimType mAimType;
    /// <summary>
    /// Counts Shoot entries in CycleTarget mode and is used as the index of the next cyclic target.
    /// </summary>
    private int mIterationCount;
    /// <summary>
    /// Set when a Shoot ended because the target died, so PickPlayerOrNPC restarts the iteration
    /// from 0.
    /// </summary>
    private bool mForcedStopAsTargetDied;
    /// <summary>
    /// Comes from TurretScript. The first non-lethal hit activates the turret, and then this flag
    /// is cleared.
    /// </summary>
    private bool mActivateOnDamage;

    /// <summary>
    /// TurretScript values are applied only when its rotationAngle is positive, so activateOnDamage
    /// is ignored for a script with a zero angle. The rotation angle is written into the EnemyData
    /// object passed in.
    /// </summary>
    public Turret(GameObject gameObject, LODObject characterPoolObject, EnemyData data, GameObject referenceObject, string target)
        : base(gameObject, characterPoolObject)
    {
        mData = data;
        mTargetName = target;
        mCurrentYawAngle = 0;
        mCurrentRollAngle = 0;
        mCyclicTargets = new List<Character>();
        if (referenceObject != null)
        {
            mTurretScript = referenceObject.GetComponentInChildren<TurretScript>();
            if (mTurretScript != null && mTurretScript.rotationAngle > 0.0f)
            {
                mData.turretRotationAngle = mTurretScript.rotationAngle;
                mActivateOnDamage = mTurretScript.activateOnDamage;
            }
        }
    }

    /// <summary>
    /// statuses is assigned before base.Init and PostInit, so Update, which checks it for null,
    /// only begins ticking once it exists. The machine starts in Idle, and its last argument holds
    /// one extra Idle only when Scene.Hive is null.
    /// </summary>
    public override void Init(Hive.EnemyInfo newEnemyInfo)
    {
        statuses = new StateMachine<Status>(new Idle(),
            OnEnterStatus, OnUpdateStatus, OnLeaveStatus, 
            null, Scene.Hive == null ? new[] { new Idle() } : new Status[0]);
        base.Init(newEnemyInfo);
        PostInit();
    }

    protected override void PostInit()
    {
        base.PostInit();
        GiveWeapons();
    }

    /// <summary>
    /// base.Update sits inside the null check, so nothing runs before Init. Once the turret is
    /// dead, isShooting is forced false every frame, so IsActuallyShooting reports no fire.
    /// </summary>
    public override void Update()
    {
        if (statuses != null)
        {
            statuses.Update();
            base.Update();
        }
        if (state != null && !IsAlive())
        {
            isShooting = false;
        }
    }
    /// <summary>
    /// The order of calls matters here. mTurretBehaviour and mCyclicTargets must be set before
    /// CalculateTimerForStates reads them, the target must be picked before SetToInitialRotation
    /// computes yaw toward it, and mCurrentYawAngle is read from the animator first so the
    /// interpolation starts from the pose currently shown. A dead turret ignores the call.
    /// </summary>
    public void ActivateTurret()
    {
        if (mState != eState.Dead)
        {
            // TryGetValue leaves the behaviour null when the aim type name has no entry, and the
            // next line then falls back to the DoSweep behaviour.
            Main.Instance.Data.turretBehaviourData.TryGetValue(mAimType.ToString(), out mTurretBehaviour);
            if (mTurretBehaviour == null)
            {
                mTurretBehaviour = Main.Instance.Data.turretBehaviourData[SpawnTurretData.eAimType.DoSweep.ToString()];
            }
            mDeactivateTurret = false;
            mIsActive = true;
            CreateCycleTarget();
            CalculateTimerForStates();
            PickPlayerOrNPC();
            ActivateSecondLayer();
            mCurrentYawAngle = _animator.GetFloat(_yawAngle);
            SetToInitialRotation();
            mInitialYawRoationActivated = true;
        }
    }

    /// <summary>
    /// Only raises a flag. The turret keeps cycling until the Covered status is left.
    /// </summary>
    public void DeactivateTurret()
    {
        mDeactivateTurret = true;
    }

    public virtual void OnWeaponShot()
    {
    }

    /// <summary>
    /// Both weapons share one flag, so the weapon argument makes no difference.
    /// </summary>
    public bool IsActuallyShooting(Weapon weapon)
    {
        return this.isShooting;
    }

    public Vector3 ShootingTo()
    {
        return this.shootingToPoint;
    }

    /// <summary>
    /// The left weapon gets the left muzzle and any other weapon gets the right one. The barrel
    /// index is not used.
    /// </summary>
    public Transform GetMuzzle(Weapon weapon, int barrel)
    {
        return weapon == mWeaponLeft ? mMuzzleLeft.transform : mMuzzleRight.transform;
    }

    public bool IsInCover()
    {
        return false;
    }

    /// <summary>
    /// When the character enters Staying while the status is still Idle and the turret is active,
    /// the firing cycle starts by switching to Waiting.
    /// </summary>
    protected override void OnEnter(CharState state)
    {
        if (state is Staying && status is Idle && mIsActive)
        {
            statuses.Change(new Waiting());
        }
        base.OnEnter(state);
    }

    protected override void OnUpdate(CharState state)
    {
        base.OnUpdate(state);
    }

    protected override void OnLeave(CharState state)
    {
        base.OnLeave(state);
    }

    /// <summary>
    /// The status classes carry no behaviour. The three status callbacks pick their actions with
    /// type checks, so adding a class means adding checks there.
    /// </summary>
    protected class Status : State
    {
    }

    protected class Waiting : Status
    {
    }

    protected class BeforeShoot : Status
    {
    }

    protected class PreShoot : Status
    {
    }

    /// <summary>
    /// shoot marks a status that should fire, and made records that an aim point was set during it.
    /// OnUpdateStatus ends a Shoot by progress only after made is true.
    /// </summary>
    protected class Shoot : Status
    {
        public bool shoot = false;
        public bool made = false;
    }

    protected class PostShoot : Status
    {
    }

    protected class AfterShoot : Status
    {
    }

    protected class Idle : Status
    {
    }

    protected class Covered : Status
    {
    }

    protected StateMachine<Status> statuses { get; private set; }
    protected Status status { get { return statuses.current; } }

    public override void Destroy()
    {
        base.Destroy();
    }

    protected override void PlaceOnNavMesh(bool canSetPos)
    {
    }

    /// <summary>
    /// Entering Waiting queues the whole cycle. For CycleTarget with 3 living friends, it plans
    /// BeforeShoot, PreShoot and Shoot, then two more such triples, then PostShoot, AfterShoot and
    /// Covered, which makes 12 statuses. Every status takes the durations last computed by
    /// CalculateTimerForStates.
    /// </summary>
    private void OnEnterStatus(Status status)
    {
        if (mIsActive)
        {
            if (status is Waiting)
            {
                BeforeShoot beforeShoot = new BeforeShoot();
                beforeShoot.duration = mBeforeShootTime;
                PreShoot preShoot = new PreShoot();
                preShoot.duration = mPreShootTime;
                Shoot shoot = new Shoot();
                shoot.duration = mShootTime;
                PostShoot postShoot = new PostShoot();
                postShoot.duration = mPostShootTime;
                AfterShoot afterShoot = new AfterShoot();
                afterShoot.duration = mAfterShootTime;
                Covered covered = new Covered();
                covered.duration = mIdleTime;

                shoot.shoot = true;
                statuses.Plan(beforeShoot);
                statuses.Plan(preShoot);
                statuses.Plan(shoot);

                // The list is refreshed here, and the loop starts at 1 because the first target's
                // triple is already planned above.
                if (AimType == SpawnTurretData.eAimType.CycleTarget)
                {
                    CreateCycleTarget();
                    for (int i = 1; i < mCyclicTargets.Count; i++)
                    {
                        BeforeShoot cyclicbeforeShoot = new BeforeShoot();
                        cyclicbeforeShoot.duration = mBeforeShootTime;
                        PreShoot cyclicpreShoot = new PreShoot();
                        cyclicpreShoot.duration = mPreShootTime;
                        Shoot cyclicshoot = new Shoot();
                        cyclicshoot.duration = mShootTime;
                        cyclicshoot.shoot = true;

                        statuses.Plan(cyclicbeforeShoot);
                        statuses.Plan(cyclicpreShoot);
                        statuses.Plan(cyclicshoot);
                    }
                }

                statuses.Plan(postShoot);
                statuses.Plan(afterShoot);
                statuses.Plan(covered);
            }
            else if (status is PreShoot && !status.interrupted)
            {
            }
            else if (status is Shoot && !status.interrupted)
            {
                if (mAimType == SpawnTurretData.eAimType.CycleTarget)
                {
                    mIterationCount++;
                }
                float plannedDamage = this.plannedDamage;
                float actualDamage = 0.0f;

                // The default branch covers every aim type except DoSweep. Its cycle time uses the
                // raw data durations, not the randomized ones, with PreShoot scaled by the mission
                // modifier.
                switch (mAimType)
                {
                    default:
                        float totalTimeDuration = (mData.tPostShoot + mData.tAfterShoot + mData.tCovered
                                                        + mData.tBeforeShoot + (mData.tPreShoot * (1.0f + Scene.Mission.PreShootTimeMod(IsSniper()))) + mData.tShoot);

                        float bulletCount = 1.0f;
                        float rateOfFire = (float)(mWeaponLeft.rateOfFire);
                        // Shots that fit in the shoot window on one barrel, doubled for two
                        // barrels. For example, tShoot 2 at rate 5 gives 10, so 20 bullets. With
                        // dps 10 and a cycle of 8 seconds, each bullet deals 80 / 20 = 4 before
                        // healthReduction. At least one shot is counted, so bulletCount is never 0.
                        bulletCount = (float)Mathf.Max(1, Mathf.FloorToInt(mData.tShoot / (1 / rateOfFire)));

                        bulletCount *= 2;
                        // The divisor is at least 2, so it is never zero. A rateOfFire of 0 gives
                        // an infinite interval, so the floor is 0 and Max keeps one shot.
                        actualDamage = (data.dps * totalTimeDuration) / (bulletCount);                        
                        actualDamage *= mTurretBehaviour.healthReduction;
                        break;
                    // In DoSweep, a target in the open above half health loses 5% of its current
                    // health per bullet, so 200 of 300 health gives 10. Otherwise each bullet
                    // deals dps / tShoot.
                    case SpawnTurretData.eAimType.DoSweep:
                        if (!(mTargetedCharacter as Human).IsCoveredIn() && mTargetedCharacter.health > mTargetedCharacter.healthTotal * 0.5f)
                        {
                            actualDamage = mTargetedCharacter.health * 0.05f;
                        }
                        else
                        {
                            actualDamage = data.dps / mData.tShoot;
                        }
                        break;
                }

                // The minimum is half of plannedDamage, read before PlanShooting, so a
                // plannedDamage of 40 gives 20.
                bool killShotRequested = true;
                float minDamageOnKillShotRequest = 0.0f;
                if (killShotRequested)
                {
                    minDamageOnKillShotRequest = Mathf.Min(plannedDamage * 0.5f, plannedDamage);
                }
                PlanShooting(actualDamage, minDamageOnKillShotRequest, mWeaponLeft, mWeaponRight);
            }
        }
    }

    /// <summary>
    /// Does nothing while the war state is off. Statuses advance only through the Done calls at the
    /// end, so a status whose condition is never met stays current.
    /// </summary>
    private void OnUpdateStatus(Status status)
    {
        if (!Scene.WarStateEnabled)
        {
            return;
        }
        if (IsAlive() && mIsActive)
        {
            // During BeforeShoot the aim point keeps following the target. The yaw target time is
            // set 0.01 s under the status duration, so a 0.5 s BeforeShoot interpolates over 0.49
            // s and the yaw ends before the status does.
            if (status is BeforeShoot)
            {
                isShooting = false;
                shootingToPoint = ShootingTo(mTargetedCharacter);

                if (mInitialYawRoationActivated)
                {
                    mTargetTime = mBeforeShootTime - 0.01f;
                    SetState(eState.InitialRotation);
                    StartYawAnimation();
                }
            }
            // Roll only animates once the second-layer transition has put the state into Roll.
            if (status is PreShoot)
            {
                isShooting = false;
                shootingToPoint = ShootingTo(mTargetedCharacter);
                if (mState == eState.Roll)
                {
                    StartRollAnimation();
                }
            }
            else if (status is Shoot)
            {
                Shoot shootStatus = status as Shoot;
                if (shootStatus.shoot)
                {
                    // Yaw keeps moving during Shoot only in the Yaw state, which leaving PreShoot
                    // sets for DoSweep.
                    if (mState == eState.Yaw)
                    {
                        StartYawAnimation();
                    }

                    // SingleTarget and CycleTarget aim at the target itself. DoSweep fires along
                    // the head's forward axis (-up) at the target's distance, keeping the vertical
                    // direction captured when PreShoot ended. A target 10 m away therefore gives a
                    // point 10 m along the sweeping heading.
                    if (AimType == SpawnTurretData.eAimType.SingleTarget
                        || AimType == SpawnTurretData.eAimType.CycleTarget)
                    {
                        shootingToPoint = ShootingTo(mTargetedCharacter);
                    }
                    else
                    {
                        GameObject turretHead = HdGameObjectUtils.FindChildRecursively(gameObject, "turret_head");
                        Vector3 targetPoint = mTargetedCharacter.transform.position;
                        float distance = (targetPoint - turretHead.transform.position).magnitude;
                        Vector3 direction = (-turretHead.transform.up);
                        direction.y = shootingToDirection.y;
                        shootingToPoint = turretHead.transform.position + direction * distance;
                    }
                    shootStatus.made = true;

                    if (mTargetedCharacter != null)
                    {
                        isShooting = true;
                        // The post-multiplier is sqrt(1 - progress), so progress 0 gives 1, 0.75
                        // gives 0.5, and 1 gives 0.
                        SetAccuracy(1.0f, 1.0f, Mathf.Pow(Mathf.Max(0, 1.0f - status.progress), 0.5f));
                    }
                    else
                    {
                        isShooting = false;
                    }
                }
            }
            else if (status is PostShoot)
            {
                isShooting = false;
            }
            else
            {
                Reset();
            }

            // BeforeShoot ends at full progress, and PreShoot also needs mCanShoot. The second
            // branch fires for any status once the target is dead, recording the forced stop and
            // calling Done on every update until the queue moves past.
            if ((status is BeforeShoot && status.progress >= 1.0f)
                || (status is PreShoot && status.progress >= 1.0f && mCanShoot))
            {
                statuses.Done();
            }
            else if ((status is Shoot && status.progress >= 1.0f && (status as Shoot).made)
                || (mTargetedCharacter != null && !mTargetedCharacter.IsAlive()))
            {
                if (mTargetedCharacter != null && !mTargetedCharacter.IsAlive())
                {
                    mForcedStopAsTargetDied = true;                        
                }
                else
                {
                    mForcedStopAsTargetDied = false;
                }
                isShooting = false;
                statuses.Done();
            }
            else if ((status is PostShoot && status.progress >= 1.0f)
                || (status is AfterShoot && status.progress >= 1.0f)
                || (status is Waiting && status.progress >= 1.0f)
                || (status is Idle && status.progress >= 1.0f)
                || (status is Covered && status.progress >= 1.0f))
            {
                statuses.Done();
            }           
        }
    }

    /// <summary>
    /// Leaving Idle queues Waiting. Leaving BeforeShoot or Shoot snapshots the head rotation, turns
    /// on rotation restore, resets the interpolation timer and clears both animator motion flags.
    /// </summary>
    private void OnLeaveStatus(Status status)
    {
        Reset();
        if (status is Idle)
        {
            statuses.Plan(new Waiting());
        }
        if (status is BeforeShoot || status is Shoot)
        {
            mUpdateRootMotion = true;
            GameObject turretHead = HdGameObjectUtils.FindChildRecursively(gameObject, "turret_head");
            mRootNodeRotation = turretHead.transform.rotation;
            mMovementTime = 0.0f;

            _animator.SetBool(_doYaw, false);
            _animator.SetBool(_doRoll, false);
            // After the first initial rotation (mIterationCount 0), the turret goes to the WakeUp
            // base-layer pose and cannot shoot until the roll finishes. Later cyclic rotations
            // keep the current layers.
            if (mState == eState.InitialRotation)
            {
                mInitialYawRoationActivated = false;
                if (mIterationCount <= 0)
                {
                    ActivateBaseLayer();
                    SetState(eState.WakeUp);
                    mCanShoot = false;
                }
            }
            // For non-cyclic aim, the turret returns to the Idle pose. For CycleTarget, it picks
            // the next target and, if that target is alive, re-arms the initial rotation with a
            // fresh yaw for the next BeforeShoot.
            if (status is Shoot)
            {
                if (mAimType != SpawnTurretData.eAimType.CycleTarget)
                {
                    ActivateBaseLayer();
                    SetState(eState.Idle);
                    isShooting = false;
                }
                else
                {
                    PickPlayerOrNPC();
                    isShooting = false;
                    if (mTargetedCharacter != null && mTargetedCharacter.IsAlive())
                    {
                        mInitialYawRoationActivated = true;
                        CalculateYawAngle();
                    }
                    else
                    {
                        ActivateBaseLayer();
                        SetState(eState.Idle);
                    }
                }
            }
        }

        // Leaving PreShoot enables shooting and makes the shoot duration the yaw interpolation
        // time. For DoSweep, the yaw target's sign flips, so a sweep that rotated to -1 now heads
        // to 1, and the direction to the target is captured for the vertical aim.
        if (status is PreShoot)
        {
            mMovementTime = 0.0f;
            _animator.SetBool(_doRoll, false);
            SetState(eState.None);
            mCanShoot = true;
            ActivateSecondLayer();
            mTargetTime = mShootTime;
            if (AimType == SpawnTurretData.eAimType.DoSweep)
            {
                SetState(eState.Yaw);
                mCurrentYawAngle = _animator.GetFloat(_yawAngle);
                mTargetYawAngle *= -1.0f;
                GameObject turretHead = HdGameObjectUtils.FindChildRecursively(gameObject, "turret_head");
                shootingToDirection = ShootingTo(mTargetedCharacter) - turretHead.transform.position;
                shootingToDirection.Normalize();
            }
        }
        // Leaving Covered ends a cycle. A requested deactivation stops the turret in the Idle
        // pose. Otherwise, an overridable spawn may switch to a random eAimType value of 0, 1 or 2
        // (the int Range excludes 3), and ActivateTurret recomputes timers, targets and initial
        // rotation.
        if (status is Covered)
        {
            GameObject turretHead = HdGameObjectUtils.FindChildRecursively(gameObject, "turret_head");
            mRootNodeRotation = turretHead.transform.rotation;

            if (mDeactivateTurret)
            {
                mIsActive = false;
                ActivateBaseLayer();
                SetState(eState.Idle);               
            }
            else
            {
                if (mSpawnedTurretData.CanBeOveridden)
                {
                    mAimType = (SpawnTurretData.eAimType)UnityEngine.Random.Range(0, 3);
                    mTurretBehaviour = Main.Instance.Data.turretBehaviourData[mAimType.ToString()];
                }
                ActivateTurret();
            }
        }
    }

    protected override void UpdateColliderSizes()
    {
    }

    public EnemyData Data { get { return this.mData; } }

    /// <summary>
    /// Cover hits deal plannedDamage times damageToCoversFactor and character hits deal
    /// plannedDamage. Anything else, such as an obstacle only, deals 0.
    /// </summary>
    public override float ProjectileDamage(Character toCharacter, Destructible toCover, bool toObstacle)
    {
        float damage = 0f;
        float modifier = 1.0f;
        if (toCover)
        {
            modifier = this.data.damageToCoversFactor;
            damage = this.plannedDamage;
        }
        else if (toCharacter != null)
        {
            damage = this.plannedDamage;
            modifier = 1f;
        }
        damage *= modifier;
        return damage;
    }

    /// <summary>
    /// Damage is range-adjusted before the base modification. The turret activates on damage only
    /// if it survives, so with 50 health an output of 30 activates it and 60 does not.
    /// </summary>
    protected override float ModifyDamage(float damage, DamageInfo info)
    {
        if (IsNonAggressive())
        {
            return 0f;
        }
        damage = ModifyDamageBasedOnRange(damage, info);
        float outputDamage = base.ModifyDamage(damage, info);

        Debug.Log(string.Format(" Combat : OutputDamage = {0} ", outputDamage));

        if (mActivateOnDamage && health - outputDamage > 0.0f)
        {
            ActivateTurret();
            mActivateOnDamage = false;
        }
        return outputDamage;
    }

    /// <summary>
    /// Both weapons get identical settings. The mission accuracy modifier is read from the current
    /// mission on every call.
    /// </summary>
    private void SetAccuracy(float multiplier, float additive, float postMultiplier)
    {
        mWeaponLeft.accuracyMod = multiplier;
        mWeaponLeft.accuracyAdd = additive;
        mWeaponLeft.accuracyPostMod = postMultiplier;
        mWeaponLeft.missionspecificAccuracyMod = Singleton<MissionManager>.Instance.CurrentMission.EnemyAccuracyModifier;
        mWeaponRight.accuracyMod = multiplier;
        mWeaponRight.accuracyAdd = additive;
        mWeaponRight.accuracyPostMod = postMultiplier;
        mWeaponRight.missionspecificAccuracyMod = Singleton<MissionManager>.Instance.CurrentMission.EnemyAccuracyModifier;
    }

    /// <summary>
    /// Picks an aim point on the target. A Human in cover with a DestructibleObject draws fire to
    /// the center of its remaining elements, raised by a Util.PingPong offset of time. Another
    /// destructible gives a point between the character's center and the cover's center at the
    /// character's height. Cover without destructibles gives a time-varying partial height. Other
    /// characters are aimed at 0.7 of their height, and null gives Vector3.zero.
    /// </summary>
    private Vector3 ShootingTo(Character character)
    {
        if (character != null)
        {
            Cover targetCover = null;
            if (character is Human)
            {
                if ((character as Human).IsCoveredIn())
                {
                    targetCover = (character as Human).GetCover();
                    if (targetCover != null && targetCover.GetDestructibles().Count > 0)
                    {
                        var destructible = targetCover.GetDestructibles().FirstOrDefault();
                        if (destructible)
                        {
                            var asDestructibleObject = destructible as DestructibleObject;
                            if (asDestructibleObject)
                            {
                                var heightPingpong = UnityEngine.Vector3.up*Util.PingPong(Time.time, 6.0f, -0.2f, 0.4f);
                                return asDestructibleObject.GetRemainingElementsCenter() + heightPingpong;
                            }
                            Vector3 chC = character.Center();
                            Vector3 destroHit = destructible.center;
                            destroHit.y = chC.y; // project the hit point on ch
                            return chC + (destroHit - chC) * Util.PingPong(Time.time, 6.0f, 0, 1.0f);
                        }
                    }
                    else
                    {
                        return character.PartialHeight(Util.PingPong(Time.time, 6.0f, 0.3f, 0.65f));
                    }
                }
            }
            return character.PartialHeight(0.7f);
        }
        return Vector3.zero;
    }

    public override void Scan(float damageModifier, bool scanExplosivePoints)
    {
        base.Scan(damageModifier, scanExplosivePoints);
    }

    /// <summary>
    /// This runs only for the transition named startSecondLayer while the turret is active. It
    /// zeroes roll, computes roll toward the target, restores the saved head rotation, and gives
    /// the roll the pre-shoot duration in the Roll state that PreShoot waits on.
    /// </summary>
    protected override void OnBaseLayerTransitionStarted(AnimatorTransitionInfo transitionInfo)
    {
        if (transitionInfo.userNameHash == _startSecondLayer
            && mIsActive)
        {
            mCurrentRollAngle = 0.0f;
            _animator.SetFloat(_rollAngle, 0.0f);
            if (mTargetedCharacter != null)
            {
                CalculateRollAngle();
            }           
            if (mUpdateRootMotion)
            {
                GameObject turretHead = HdGameObjectUtils.FindChildRecursively(gameObject, "turret_head");
                turretHead.transform.rotation = mRootNodeRotation;
            }
            mTargetTime = mPreShootTime;         
            ActivateSecondLayer();
            SetState(eState.Roll);
        }
    }

    /// <summary>
    /// Second and third layers get full weight at indexes 1 and 2. ActivateBaseLayer zeroes both
    /// weights and restores the saved head rotation once the snapshot exists.
    /// </summary>
    public void ActivateSecondLayer()
    {
        _animatorHelper.secondLayerWeight = 1.0f;
        _animatorHelper.thirdLayerWeight = 1.0f;
        _animatorHelper.secondLayerIndex = 1;
        _animatorHelper.thirdLayerIndex = 2;
    }

    public void ActivateBaseLayer()
    {
        _animatorHelper.secondLayerWeight = 0;
        _animatorHelper.thirdLayerWeight = 0;
        if (mUpdateRootMotion)
        {
            GameObject turretHead = HdGameObjectUtils.FindChildRecursively(gameObject, "turret_head");
            turretHead.transform.rotation = mRootNodeRotation;
        }
    }

    /// <summary>
    /// In the Idle and WakeUp states, the saved head rotation is reapplied after base.LateUpdate on
    /// each call, so the head holds the pose it had when the last shooting status ended.
    /// </summary>
    public override void LateUpdate()
    {
        base.LateUpdate();
        if (mUpdateRootMotion)
        {
            if (mState == eState.Idle || mState == eState.WakeUp)
            {
                GameObject turretHead = HdGameObjectUtils.FindChildRecursively(gameObject, "turret_head");
                turretHead.transform.rotation = mRootNodeRotation;
            }
        }
    }

    /// <summary>
    /// Uses the first name in the data's weapon list, or "DroneGun" when that string is empty. Two
    /// instances of the same weapon are created, parented to barrel_l and barrel_r, and owned by
    /// this turret, which GetMuzzle relies on.
    /// </summary>
    public void GiveWeapons()
    {
        string weaponName = "DroneGun";
        if (data.weapons != string.Empty)
        {
            List<string> weapons = Util.HumanListToList(data.weapons);
            weaponName = weapons[0];
        }

        mMuzzleLeft = Util.FindChildInHierarchy(gameObject, "barrel_l");
        mMuzzleRight = Util.FindChildInHierarchy(gameObject, "barrel_r");

        mWeaponLeft = Main.Instance.Data.weapons[weaponName].Create();
        Util.SetParentAndReset(mWeaponLeft.transform, mMuzzleLeft.transform);
        mWeaponLeft.SetOwner(this);

        mWeaponRight = Main.Instance.Data.weapons[weaponName].Create();
        Util.SetParentAndReset(mWeaponRight.transform, mMuzzleRight.transform);
        mWeaponRight.SetOwner(this);
    }

    /// <summary>
    /// Stops motion and shows the Dead pose on the second layer. The effect is placed on the left
    /// or right gun, because the int Range(0, 2) returns 0 or 1. If the pool returns no particle,
    /// only the animation state changes.
    /// </summary>
    public void SetDeathState()
    {
        _animator.SetBool(_doYaw, false);
        _animator.SetBool(_doRoll, false);
        mIsActive = false;
        ActivateSecondLayer();
        SetState(eState.Dead);

        var particle = Singleton<ParticlePool>.Instance.GetParticle(deathEffect, -1);
        if (particle == null)
        {
            return;
        }

        GameObject peformParticle = null;
        int gunId = UnityEngine.Random.Range(0, 2);
        if (gunId == 0)
        {
            peformParticle = HdGameObjectUtils.FindChildRecursively(gameObject, "turret_gun_l");
        }
        else
        {
            peformParticle = HdGameObjectUtils.FindChildRecursively(gameObject, "turret_gun_r");
        }
        particle.transform.position = peformParticle.transform.position;
        ParticleEmitter[] particleEmitters = particle.GetComponentsInChildren<ParticleEmitter>();
        foreach (ParticleEmitter emitter in particleEmitters)
        {
            emitter.Emit();
        }
    }

    public void SetState(eState state)
    {
        this.mState = state;
        _animator.SetInteger(_state, (int)this.mState);
    }

    public string TagName {
        get {
            return mTagName;
        } set {
            this.mTagName = value;
        }
    }

    public string TargetName {
        get {
            return mTargetName;
        } set {
            this.mTargetName = value;
        }
    }

    public SpawnTurretData SpawnedTurretData
    {
        get
        {
            return mSpawnedTurretData;
        }
        set
        {
            // A string that fails to parse makes the aim type DoSweep.
            mSpawnedTurretData = value;
            // DoSweep is the aim type when the string fails to parse.
            if (!HdUtils.stringToEnum(mSpawnedTurretData.AimType, out mAimType))
                mAimType = SpawnTurretData.eAimType.DoSweep;
        }
    }

    public SpawnTurretData.eAimType AimType
    {
        get
        {
            return mAimType;
        }
    }

    private void Reset()
    {
    }

    /// <summary>
    /// Keeps the order of Scene.Friends and skips dead members, so the index for a given iteration
    /// can change between calls as characters die.
    /// </summary>
    private void CreateCycleTarget()
    {
        mCyclicTargets.Clear();
        for (int i = 0; i < Scene.Friends.Count; i++)
        {
            if (Scene.Friends[i].IsAlive())
            {
                mCyclicTargets.Add(Scene.Friends[i]);
            }
        }
    }

    /// <summary>
    /// For CycleTarget, after a forced stop it takes the entry at the current index and restarts
    /// from 0 (for example, iteration 2 of 3 targets picks the third target, then the count
    /// resets). A single living friend switches permanently to SingleTarget. Otherwise it indexes
    /// by iteration, or clears the target once past the end. Other modes use a player chance, the
    /// "player" name, or a case-insensitive TagName match on GenericFighter friends, and they fall
    /// back to the player.
    /// </summary>
    private void PickPlayerOrNPC()
    {
        if (mAimType == SpawnTurretData.eAimType.CycleTarget)
        {
            CreateCycleTarget();
            if (mForcedStopAsTargetDied)
            {
                if (mIterationCount < mCyclicTargets.Count)
                {
                    int index = Mathf.Clamp(mIterationCount, 0, mCyclicTargets.Count - 1);
                    mTargetedCharacter = mCyclicTargets[index];
                    if (mForcedStopAsTargetDied)
                    {
                        mIterationCount = 0;
                        mForcedStopAsTargetDied = false;
                    }
                }
                else
                {
                    mIterationCount = 0;
                    mTargetedCharacter = null;
                    mForcedStopAsTargetDied = false;
                }
            }
            else if(mCyclicTargets.Count == 1)
            {
                mAimType = SpawnTurretData.eAimType.SingleTarget;
                mTurretBehaviour = Main.Instance.Data.turretBehaviourData[mAimType.ToString()];
                mTargetedCharacter = mCyclicTargets[0];
                mIterationCount = 0;
            }
            else if (mIterationCount < mCyclicTargets.Count)
            {
                int index = Mathf.Clamp(mIterationCount, 0, mCyclicTargets.Count - 1);
                mTargetedCharacter = mCyclicTargets[index];
            }
            else
            {
                mIterationCount = 0;
                mTargetedCharacter = null;
            }
        }
        else if (string.IsNullOrEmpty(mTargetName))
        {
            bool bTargetPlayer = Util.Chance(mData.percentageTargetAsPlayer);
            // FindAll filters only by type, so the random pick may include a GenericFighter that
            // is not alive.
            List<Character> activeNpcs = Scene.Friends.FindAll(c => c is GenericFighter);
            if (bTargetPlayer || activeNpcs.Count == 0)
            {
                mTargetedCharacter = Scene.Player;
            }
            else
            {
                int index = UnityEngine.Random.Range(0, activeNpcs.Count);
                mTargetedCharacter = activeNpcs[index];
            }
        }
        else if (mTargetName.ToLower() == "player")
        {
            mTargetedCharacter = Scene.Player;
        }
        else
        {
            List<Character> activeNpcs = Scene.Friends.FindAll(c => c is GenericFighter);
            mTargetedCharacter = null;
            for (int i = 0; i < activeNpcs.Count; i++)
            {
                GenericFighter fighter = activeNpcs[i] as GenericFighter;
                if (fighter.TagName.ToLower() == mTargetName.ToLower())
                {
                    mTargetedCharacter = fighter;
                    break;
                }
            }
            if (mTargetedCharacter == null)
            {
                mTargetedCharacter = Scene.Player;
            }
        }
        if (mTargetedCharacter != null)
        {
            shootingToPoint = ShootingTo(mTargetedCharacter);
        }
    }
    
    /// <summary>
    /// Measures the horizontal angle between the head's forward (-up) and the target's Bip bone,
    /// normalizes it so 90° gives 1, signs it by the cross product's y, and adds the animator's
    /// current yaw. A target 45° to the side with current yaw 0.2 gives 0.7 or -0.3.
    /// </summary>
    public void CalculateYawAngle()
    {
        GameObject turretHead = HdGameObjectUtils.FindChildRecursively(gameObject, "turret_head");
        Vector3 turretLookAtDirection = turretHead.transform.up * -1;
        turretLookAtDirection.y = 0;
        turretLookAtDirection.Normalize();

        GameObject bip = HdGameObjectUtils.FindChildRecursively(mTargetedCharacter.gameObject, "Bip");
        Vector3 characterDirection = bip.transform.position - turretHead.transform.position;
        characterDirection.y = 0;
        characterDirection.Normalize();

        float rotationSide = Vector3.Cross(turretLookAtDirection, characterDirection).y;

        mTargetYawAngle = Mathf.Acos(Vector3.Dot(characterDirection, turretLookAtDirection));
        mTargetYawAngle = mTargetYawAngle / (Mathf.PI / 2.0f);
        if (rotationSide < 0.0f)
        {
            mTargetYawAngle *= -1.0f;
        }

        mCurrentYawAngle = _animator.GetFloat(_yawAngle);
        mTargetYawAngle += mCurrentYawAngle;
    }

    /// <summary>
    /// Compares the left barrel direction with its flattened but unnormalized copy, so the dot
    /// equals cos²(pitch). A 45° barrel gives 0.5, acos gives π/3, normalizing gives 0.667, and
    /// negating gives -0.667, with the current roll starting at -0.567.
    /// </summary>
    public void CalculateInitialRollAngle()
    {
        GameObject turretGun = HdGameObjectUtils.FindChildRecursively(gameObject, "turret_gun_l");
        GameObject barrel = HdGameObjectUtils.FindChildRecursively(gameObject, "barrel_l");

        Vector3 turretLookAtDirection = barrel.transform.position - turretGun.transform.position;
        turretLookAtDirection.Normalize();
        Vector3 targetDirection = turretLookAtDirection;
        targetDirection.y = 0.0f;

        mTargetRollAngle = Mathf.Acos(Vector3.Dot(turretLookAtDirection, targetDirection));
        mTargetRollAngle = mTargetRollAngle / (Mathf.PI / 2.0f);
        mTargetRollAngle *= -1.0f;

        mCurrentRollAngle = mTargetRollAngle + 0.1f;
        _animator.SetFloat(_rollAngle, mCurrentRollAngle);
    }

    /// <summary>
    /// Keeps the barrel's normalized vertical component but takes the target direction's horizontal
    /// components before the acos. A dot outside [-1, 1] yields NaN, which becomes 0. The roll is
    /// negative when the turret stands above the aim point, and the interpolation starts from the
    /// animator's current roll.
    /// </summary>
    public void CalculateRollAngle()
    {
        GameObject turretGun = HdGameObjectUtils.FindChildRecursively(gameObject, "turret_gun_l");
        GameObject barrel = HdGameObjectUtils.FindChildRecursively(gameObject, "barrel_l");
      
        Vector3 turretLookAtDirection = barrel.transform.position - turretGun.transform.position;
        Vector3 targetPoint = this.ShootingTo(mTargetedCharacter);

        Vector3 targetDirection = targetPoint - turretGun.transform.position;
        turretLookAtDirection.Normalize();
        targetDirection.Normalize();
        turretLookAtDirection.x = targetDirection.x;
        turretLookAtDirection.z = targetDirection.z;

        float targetAngle = Vector3.Dot(targetDirection, turretLookAtDirection);
        mTargetRollAngle = Mathf.Acos(targetAngle);
        if (float.IsNaN(mTargetRollAngle))
        {
            mTargetRollAngle = 0.0f;
        }
        mTargetRollAngle = mTargetRollAngle / (Mathf.PI / 2.0f);
        if (gameObject.transform.position.y > targetPoint.y)
        {
            mTargetRollAngle *= -1.0f;
        }
        mCurrentRollAngle = _animator.GetFloat(_rollAngle);
    }

    /// <summary>
    /// DoSweep picks a random side, -1 or 1. When that side equals the previous target, BeforeShoot
    /// shrinks to 0.1 s. Other aim types turn toward the target, and the roll is initialized for
    /// every aim type.
    /// </summary>
    private void SetToInitialRotation()
    {
        if (mAimType == SpawnTurretData.eAimType.DoSweep)
        {
            bool bRotateAntiClock = Util.Chance(50.0f);
            if (bRotateAntiClock)
            {
                if (mTargetYawAngle != 0.0f &&
                    mTargetYawAngle == -1.0f)
                {
                    mBeforeShootTime = 0.1f;
                }
                mTargetYawAngle = -1.0f;
            }
            else
            {
                if (mTargetYawAngle != 0.0f &&
                    mTargetYawAngle == 1.0f)
                {
                    mBeforeShootTime = 0.1f;
                }
                mTargetYawAngle = 1.0f;
            }
        }
        else
        {
            CalculateYawAngle();
        }
        CalculateInitialRollAngle();
    }

    /// <summary>
    /// Linear interpolation from mCurrentYawAngle over mTargetTime using accumulated deltaTime. For
    /// DoSweep, the target is scaled by turretRotationAngle / 90, so angle 45 and target 1 give
    /// 0.5, and halfway through from 0 the animator gets 0.25. The result is clamped to [-1, 1].
    /// </summary>
    private void StartYawAnimation()
    {
        _animator.SetBool(_doYaw, true);
      
        mMovementTime += Time.deltaTime;
        mMovementTime = Mathf.Clamp(mMovementTime, 0.0f, mTargetTime);
        float newAngle = 0.0f;
        if (mAimType == SpawnTurretData.eAimType.DoSweep)
        {
            newAngle = mTargetYawAngle * (data.turretRotationAngle/90.0f) - mCurrentYawAngle;
        }
        else
        {
            newAngle = mTargetYawAngle - mCurrentYawAngle;
        }
        float currentYawAngle = (mCurrentYawAngle + ((newAngle * mMovementTime) / mTargetTime));
        currentYawAngle = Mathf.Clamp(currentYawAngle, -1.0f, 1.0f);
        
        _animator.SetFloat(_yawAngle, currentYawAngle);
    }

    /// <summary>
    /// Interpolates roll the same way while time remains. Once mMovementTime reaches mTargetTime,
    /// it allows shooting, which lets PreShoot finish.
    /// </summary>
    private void StartRollAnimation()
    {
        if (mMovementTime < mTargetTime)
        {
            _animator.SetBool(_doRoll, true);          

            mMovementTime += Time.deltaTime;
            mMovementTime = Mathf.Clamp(mMovementTime, 0.0f, mTargetTime);
            float newAngle = mTargetRollAngle - mCurrentRollAngle;
            float currentRollAngle = (mCurrentRollAngle + ((newAngle * mMovementTime) / mTargetTime));
            currentRollAngle = Mathf.Clamp(currentRollAngle, -1.0f, 1.0f);
            
            _animator.SetFloat(_rollAngle, currentRollAngle);
        }
        else
        {
            mCanShoot = true;
        }
    }

    /// <summary>
    /// Durations are randomized by Util.ApplyRandomness and made positive. BeforeShoot is at least
    /// 0.5 s, and the idle time adds post and after times, so covered 2, after 1 and post 0.5 give
    /// 3.5. Positive behaviour values override the shoot and idle times, and when the only living
    /// friend is the Player, a positive increaseInCoolDownTime replaces the idle time.
    /// </summary>
    private void CalculateTimerForStates()
    {
        mBeforeShootTime = Mathf.Abs (Util.ApplyRandomness(mData.tBeforeShoot, mData.rBeforeShoot));
        if (mBeforeShootTime < 0.5f)
        {
            mBeforeShootTime = 0.5f;   
        }

        mPreShootTime = Mathf.Abs(Util.ApplyRandomness(mData.tPreShoot, mData.rPreShoot));        
        mShootTime = Mathf.Abs(Util.ApplyRandomness(mData.tShoot, mData.rShoot));        
        mPostShootTime = Mathf.Abs(Util.ApplyRandomness(mData.tPostShoot, mData.rPostShoot));        
        mAfterShootTime = Mathf.Abs(Util.ApplyRandomness(mData.tAfterShoot, mData.rAfterShoot));
        mIdleTime = Mathf.Abs(Util.ApplyRandomness(mData.tCovered, mData.rCovered) + mAfterShootTime + mPostShootTime);

        if (mTurretBehaviour.shootTime > 0.0f)
        {
            mShootTime = mTurretBehaviour.shootTime;
        }
        if (mTurretBehaviour.coolDownTime > 0.0f)
        {
            mIdleTime = mTurretBehaviour.coolDownTime;
        }
        if (mCyclicTargets != null && mCyclicTargets.Count == 1 && mCyclicTargets[0] is Player)
        {
            if (mTurretBehaviour.increaseInCoolDownTime > 0.0f)
            {
                mIdleTime = mTurretBehaviour.increaseInCoolDownTime;
            }
        }
    }
}
