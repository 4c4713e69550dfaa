/*
 * Runs a fixed gun turret as a character with its own status machine. Activation comes from the
 * game-start event, from PostInit if the game is already running, or from the T key. It picks the
 * nearest living enemy with a clear ray, plays a wake-up animation, then cycles Waiting, PreShoot
 * and Shoot. During PreShoot, LateUpdate turns the barrel first sideways and then up or down
 * toward the aim point, and the end of that turn lets PreShoot finish. During Shoot, each update
 * re-checks the line of fire and sets isShooting, which the weapon reads through the IShooter
 * methods.
 */
#region

using System.Collections.Generic;
using System.Linq;
using static Hive;
using UnityEngine;
using Object = UnityEngine.Object;

#endregion

public class MiniTurret : Character, IShooter
{
    #region Statuses

    /// <summary>
    /// Only the status subclass type matters: the enter, update and leave handlers branch on it
    /// with type checks, and only Shoot carries extra fields.
    /// </summary>
    protected class Status : State
    {
        #region Methods

        #endregion

        #region Properties

        #endregion
    }

    protected class WakeUp : Status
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

    protected class Shoot : Status
    {
        #region Data

        /// <summary>
        /// Set when OnEnterStatus builds the Shoot status on entering Waiting; only while it is
        /// true does OnUpdateStatus aim and fire.
        /// </summary>
        public bool shoot;
        /// <summary>
        /// Marks that a Shoot update has run its fire logic. Shoot only ends at full progress once
        /// this is set, unless the target has died.
        /// </summary>
        public bool made;

        #endregion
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

    #endregion

    #region Data

    protected GenericFighterData mData;

    /// <summary>
    /// Chosen by PickEnemy; it stays null until some enemy passes the obstacle raycast.
    /// </summary>
    protected Character mTargetedCharacter;

    /// <summary>
    /// Set by RotateToTarget once the vertical turn completes, and required before PreShoot can
    /// end. It is cleared on leaving BeforeShoot or Shoot, so each new PreShoot has to turn again.
    /// </summary>
    private bool mCanShoot;
    /// <summary>
    /// Set only by ActivateTurret. Until then OnEnterStatus returns early and OnUpdateStatus does
    /// nothing.
    /// </summary>
    private bool mIsActive;

    private string mTagName;
    private string mTargetName;
    /// <summary>
    /// Only Dead is checked, and it stops activation; leaving PreShoot resets it to None.
    /// </summary>
    private eState mState;

    private GameObject mMuzzle;
    private Weapon mWeapon;

    /// <summary>
    /// Returned by IsActuallyShooting, so it gates the weapon's firing.
    /// </summary>
    protected bool isShooting;
    /// <summary>
    /// Point at 0.7 of the target's height. The rotation code turns toward it and ShootingTo()
    /// hands it to the weapon.
    /// </summary>
    protected Vector3 shootingToPoint;
    protected Vector3 shootingToDirection;

    private float mBeforeShootTime;
    /// <summary>
    /// Randomized once in CalculateTimerForStates and copied into each new PreShoot and Shoot
    /// status.
    /// </summary>
    private float mPreShootTime;
    private float mShootTime;

    private SpawnTurretData mSpawnedTurretData;

    private TurretScript mTurretScript;

    private SpawnTurretData.eAimType mAimType;

    /// <summary>
    /// Gun base: the origin of every line-of-fire raycast and the transform that LateUpdate
    /// rotates.
    /// </summary>
    private Transform barrelTransform;
    private Transform barrelTransformGun;

    private Animation mAnimComponent;

    /// <summary>
    /// Turn flags: the horizontal turn runs first, its end starts the vertical turn, and the
    /// vertical turn's end sets mCanShoot.
    /// </summary>
    private bool mRotatingHorz;
    private bool mRotatingVert;
    private bool mRotateDown;
    /// <summary>
    /// Fixed on entering PreShoot, so the horizontal turn stops once the target's side flips.
    /// </summary>
    private bool mIsTargetOnRight;

    /// <summary>
    /// Degrees per second for Transform.Rotate. Each frame turns by this times Time.deltaTime; for
    /// example, 90 at 60 fps gives 1.5 degrees.
    /// </summary>
    private float mTurretAngularSpeed;

    #endregion

    #region Constructor

    /// <summary>
    /// Subscribes to game start so a pooled turret wakes when play begins; Destroy removes the
    /// handler.
    /// </summary>
    public MiniTurret(GameObject gameObject, LODObject characterPoolObject, GenericFighterData data,
                      GameObject referenceObject, string target)
        : base(gameObject, characterPoolObject)
    {
        mData = data;
        mTargetName = target;

        Main.Instance.Events.OnGameStarted += OnGameStarted;
    }

    /// <summary>
    /// The status machine must exist before base.Init and PostInit, because PostInit can call
    /// ActivateTurret, which changes status. The initial Waiting is entered while mIsActive is
    /// false, so no shot cycle is planned until activation.
    /// </summary>
    public override void Init(EnemyInfo newEnemyInfo)
    {

        // ANIMATIONS //
        mAnimComponent = Util.FindComponentUpwards<Animation>(gameObject);

        // STATES //
        statuses = new StateMachine<Status>(
            new Waiting(),
            OnEnterStatus, OnUpdateStatus, OnLeaveStatus,
            null,
            Scene.Hive == null ? new[] { new Waiting() } : new Status[] { });

        base.Init(newEnemyInfo);

        PostInit();

        HdDebug.Assert(mAnimComponent != null, "Animation component must be present on the miniturret !!");
    }

    protected override void PostInit()
    {
        base.PostInit();
        GiveWeapons();

        barrelTransform = HdGameObjectUtils.FindChildRecursively(gameObject, "mini_turret_gun_base").transform;
        barrelTransformGun = HdGameObjectUtils.FindChildRecursively(gameObject, "mini_turret_gun").transform;

        // If the game has already started, OnGameStarted will not fire for this turret, so it
        // activates here.
        if (Scene.inst.IsGameStarted)
        {
            ActivateTurret();
        }

        // Read after a possible activation here; RotateToTarget only uses it from LateUpdate, so
        // the order holds.
        mTurretAngularSpeed = Main.Instance.Data.common.turretAngularSpeed;
    }

    /// <summary>
    /// base.Update runs only once statuses exists. A dead turret keeps isShooting false so the
    /// weapon stops.
    /// </summary>
    public override void Update()
    {
        if (statuses != null)
        {
            statuses.Update();
            base.Update();
        }

        if (state != null)
        {
            if (!IsAlive())
            {
                isShooting = false;
            }
        }

        // Debug keys: T activates the turret and D kills it.
        if (Input.GetKeyDown(KeyCode.T))
        {
            ActivateTurret();
        }
        if (Input.GetKeyDown(KeyCode.D))
        {
            KillTurret();
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Does nothing if the turret is dead or already active, so repeated triggers are harmless.
    /// Timers and target are set before WakeUp, so the Waiting entered after the animation has
    /// durations and an aim point.
    /// </summary>
    public void ActivateTurret()
    {
        if (mState == eState.Dead || mIsActive)
        {
            return;
        }

        mIsActive = true;

        CalculateTimerForStates();
        PickEnemy();

        statuses.Change(new WakeUp());
    }

    public virtual void OnWeaponShot()
    {
    }

    #endregion

    #region IShooter interface

    public bool IsActuallyShooting(Weapon weapon)
    {
        return isShooting;
    }

    public Vector3 ShootingTo()
    {
        return shootingToPoint;
    }

    public Transform GetMuzzle(Weapon weapon, int barrel)
    {
        return mMuzzle.transform;
    }

    public bool IsInCover()
    {
        return false;
    }

    #endregion

    #region Character behavior

    protected override void OnEnter(CharState state)
    {
        // Entering the Staying character state while the status is Idle sends an active turret
        // back to Waiting, which restarts the shot cycle.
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

    #endregion
   
    #region Implement absract

    public override void Destroy()
    {
        base.Destroy();

        Main.Instance.Events.OnGameStarted -= OnGameStarted;
    }

    /// <summary>
    /// The turret stays where it was placed instead of snapping to the nav mesh.
    /// </summary>
    protected override void PlaceOnNavMesh(bool canSetPos)
    {
        // no need to set on nav mesh
    }

    #endregion

    #region Statuses

    /// <summary>
    /// The interrupted checks skip aiming and damage setup for statuses that were cut short.
    /// </summary>
    private void OnEnterStatus(Status status)
    {
        if (!mIsActive)
        {
            return;
        }

        if (status is WakeUp)
        {
            mAnimComponent.Play("wake_up");
        }

        // Each Waiting plans one PreShoot and one Shoot. The timers are recalculated only in
        // ActivateTurret, so every cycle reuses the same durations.
        if (status is Waiting)
        {
            PreShoot preShooting = new PreShoot();
            preShooting.duration = mPreShootTime;

            Shoot shooting = new Shoot();
            shooting.duration = mShootTime;
            shooting.shoot = true;

            statuses.Plan(preShooting);
            statuses.Plan(shooting);
        }
        else if (status is PreShoot && !status.interrupted)
        {
            mRotatingHorz = true;
            Vector3 crossPos = (shootingToPoint - barrelTransform.transform.position).normalized;
            // A positive dot with the barrel's right axis means the target is to its right. For a
            // target straight to the right it is 1, and straight left it is -1.
            float dot = Vector3.Dot(barrelTransform.right, crossPos);

            if (dot > 0f)
            {
                mIsTargetOnRight = true;
            }
            else
            {
                mIsTargetOnRight = false;
            }
        }
        else if (status is Shoot && !status.interrupted)
        {
            // Damage per shot spreads the whole cycle time over the planned shots. For example,
            // with tPostShoot 1, tAfterShoot 1, tCovered 0, tBeforeShoot 1, tPreShoot 1 and
            // mission mod 0.5 giving 1.5, and tShoot 2, the timer is 6.5.
            float totalDamage = plannedDamage;
            float prcCovered = 0;
            float dpsFlat = 0;
            float timer = mData.tPostShoot +
                          mData.tAfterShoot +
                          mData.tCovered +
                          mData.tBeforeShoot +
                          mData.tPreShoot * (1 + Scene.Mission.PreShootTimeMod(IsSniper())) +
                          mData.tShoot;

            int shots = 1;
            // A rateOfFire of 0 makes the interval infinite and the quotient 0, so the count falls
            // back to 1 and doubles to 2.
            float rpm = (float)mWeapon.rateOfFire;
            // Shots in the shoot phase, doubled. With tShoot 2 and rateOfFire 5: floor(2 / 0.2) *
            // 2 = 20. At least one shot is counted before doubling, so shots is never 0.
            shots = Mathf.Max(1, Mathf.FloorToInt(mData.tShoot / (1.0f / rpm))) * 2;

            // Continuing the example, dps 10 over 6.5 seconds and 20 shots gives 3.25 per shot.
            dpsFlat = data.dps * timer / shots;

            bool isFirstDamageToCover = true;

            // totalDamage equals plannedDamage, so this is half of plannedDamage when that is
            // non-negative; 40 gives 20.
            prcCovered = isFirstDamageToCover ? Mathf.Min(plannedDamage * 0.5f, totalDamage) : 0;
            PlanShooting(dpsFlat, prcCovered, new[] { mWeapon });

            mAnimComponent.Play("fire");
        }
    }

    /// <summary>
    /// Nothing runs while war state is off or the turret is dead or inactive. Per-status work runs
    /// first, then a single completion check.
    /// </summary>
    private void OnUpdateStatus(Status status)
    {
        if (!Scene.WarStateEnabled)
        {
            return;
        }
       
        if (IsAlive() && mIsActive)
        {
            if (status is WakeUp)
            {
                if (!mAnimComponent.isPlaying)
                {
                    statuses.Change(new Waiting());
                }
            }

            if (status is PreShoot)
            {
                // During PreShoot the weapon is held and the target is re-picked if lost. The aim
                // point is refreshed each frame so the turn follows a moving target.
                isShooting = false;

                if (mTargetedCharacter == null || mTargetedCharacter.IsNotAlive())
                {
                    PickEnemy();
                }

                if (mTargetedCharacter != null && mTargetedCharacter.IsAlive())
                {
                    shootingToPoint = ShootingTo(mTargetedCharacter);
                }
            }
            else if (status is Shoot)
            {
                Shoot shootingStatus = status as Shoot;

                if (shootingStatus.shoot)
                {
                    shootingStatus.made = true;

                    //raycast first
                    bool hit = true;

                    // A null target gives Vector3.zero, so the ray then points at the world
                    // origin.
                    Vector3 pos = ShootingTo(mTargetedCharacter);
                    Vector3 dir = pos - barrelTransform.position;

                    Ray ray = new Ray();
                    ray.direction = dir;
                    ray.origin = barrelTransform.position;

                    RaycastHit hitInfo;
                    // The ray has no length limit. Only a first hit on an obstacle layer blocks
                    // the shot; hitting anything else, or nothing, counts as clear. Layer 8, for
                    // example, becomes bit 256.
                    if (Physics.Raycast(ray, out hitInfo))
                    {
                        int layer = 1 << hitInfo.transform.gameObject.layer;
                        if ((layer & Const.MaskObstacles) != 0)
                        {
                            hit = false;
                        }
                    }

                    if (mTargetedCharacter != null && mTargetedCharacter.IsAlive() && hit != false)
                    {
                        // The fire animation restarts only on the change from not shooting to
                        // shooting, not every frame.
                        if (!isShooting)
                        {
                            mAnimComponent.Play("fire");
                        }

                        isShooting = true;
                        shootingToPoint = pos;
                        // The post-multiplier is the square root of the remaining progress: 1 at
                        // the start, 0.5 at three quarters and 0 at the end, so accuracy drops
                        // over the burst.
                        SetAccuracy(
                            1, 1,
                            Mathf.Pow(Mathf.Max(0, 1 - status.progress), 0.5f)
                            );
                    }
                    else
                    {
                        if (mAnimComponent.isPlaying)
                        {
                            mAnimComponent.Stop();
                        }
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

            // Each status ends at full progress. PreShoot also waits for the turn to finish, and
            // Shoot for made. A dead target ends any status that reaches the Shoot branch,
            // whatever its type.
            if (status is BeforeShoot && status.progress >= 1f)
            {
                statuses.Done();
            }
            else if (status is PreShoot && status.progress >= 1f && mCanShoot)
            {
                statuses.Done();
            }
            else if ((status is Shoot && status.progress >= 1f && (status as Shoot).made) ||
                     (mTargetedCharacter != null && !mTargetedCharacter.IsAlive()))
            {
                isShooting = false;
                mAnimComponent.Stop();
                statuses.Done();
            }
            else if (status is PostShoot && status.progress >= 1f)
            {
                statuses.Done();
            }
            else if (status is AfterShoot && status.progress >= 1f)
            {
                statuses.Done();
            }
            else if (status is Waiting && status.progress >= 1f)
            {
                statuses.Done();
            }
            else if (status is Idle && status.progress >= 1f)
            {
                statuses.Done();
            }
            else if (status is Covered && status.progress >= 1f)
            {
                statuses.Done();
            }
        }
    }

    /// <summary>
    /// Leaving Shoot plans a new Waiting, which plans the next PreShoot and Shoot, so the cycle
    /// repeats.
    /// </summary>
    private void OnLeaveStatus(Status status)
    {
        Reset();

        if (status is BeforeShoot || status is Shoot)
        {
            mCanShoot = false;

            if (status is Shoot)
            {
                isShooting = false;
                statuses.Plan(new Waiting());
                mAnimComponent.Stop();
            }
        }

        // The fire direction is taken from the gun base toward the target as PreShoot ends and
        // normalized; a null target aims at the origin.
        if (status is PreShoot)
        {
            SetState(eState.None);
            shootingToDirection = ShootingTo(mTargetedCharacter) - barrelTransform.position;
            shootingToDirection.Normalize();
        }
    }

    #endregion

    #region Helpers

    protected override void UpdateColliderSizes()
    {

    }

    public EnemyData Data
    {
        get { return mData; }
    }

    /// <summary>
    /// Hits on cover are scaled by damageToCoversFactor and hits on characters take plannedDamage
    /// unchanged. For example, 20 against a cover factor of 0.5 gives 10. Anything else, including
    /// toObstacle alone, gives 0.
    /// </summary>
    public override float ProjectileDamage(Character toCharacter, Destructible toCover, bool toObstacle)
    {
        float damage = 0;
        float damageFactor = 1;

        if (toCover)
        {
            damageFactor = data.damageToCoversFactor;
            damage = plannedDamage;
        }
        else if (toCharacter != null)
        {
            damage = plannedDamage;
            damageFactor = 1;
        }

        damage *= damageFactor;

        return damage;
    }

    /// <summary>
    /// The current mission's enemy accuracy modifier is reapplied on every call, so mission changes
    /// take effect on the next Shoot update.
    /// </summary>
    private void SetAccuracy(float multiplier, float additive, float postMultiplier)
    {
        mWeapon.accuracyMod = multiplier;
        mWeapon.accuracyAdd = additive;
        mWeapon.accuracyPostMod = postMultiplier;
        mWeapon.missionspecificAccuracyMod = Singleton<MissionManager>.Instance.CurrentMission.EnemyAccuracyModifier;
    }

    /// <summary>
    /// Rotation runs after animation, so the barrel turn is applied over the animated pose. It
    /// stops when there is no target or the target is dead.
    /// </summary>
    public override void LateUpdate()
    {
        if (mTargetedCharacter == null || mTargetedCharacter.IsNotAlive())
        {
            return;
        }

        if (status is PreShoot)
        {
            RotateToTarget();
        }
        if (status is Shoot)
        {
            // Y axis
            Vector3 crossPos = (shootingToPoint - barrelTransform.transform.position).normalized;
            float dot = Vector3.Dot(barrelTransform.right, crossPos);

            // Dead zone: the barrel only yaws while the target is more than about 17.5 degrees
            // (asin 0.3) to either side.
            if (Mathf.Abs(dot) > 0.3f)
            {
                if (dot > 0f)
                {
                    // Yaw turns about world up so the barrel's pitch does not tilt the yaw axis;
                    // pitch below turns about the barrel's own right axis.
                    barrelTransform.Rotate(Vector3.up, mTurretAngularSpeed * Time.deltaTime, Space.World);
                }
                else
                {
                    barrelTransform.Rotate(Vector3.up, -mTurretAngularSpeed * Time.deltaTime, Space.World);
                }
            }

            // X axis
            dot = Vector3.Dot(barrelTransform.forward, crossPos);

            if (Mathf.Abs(dot) > 0.3f)
            {
                if (dot > 0f)
                {
                    barrelTransform.Rotate(Vector3.right, -mTurretAngularSpeed * Time.deltaTime, Space.Self);
                }
                else
                {
                    barrelTransform.Rotate(Vector3.right, mTurretAngularSpeed * Time.deltaTime, Space.Self);
                }
            }
        }
    }

    /// <summary>
    /// Aims at 70 percent of the character's height via PartialHeight; null gives Vector3.zero.
    /// </summary>
    private Vector3 ShootingTo(Character character)
    {
        if (character != null)
        {
            return character.PartialHeight(0.7f);
        }

        return Vector3.zero;
    }

    public override void Scan(float damageModifier, bool scanExplosivePoints)
    {
        base.Scan(damageModifier, scanExplosivePoints);
    }

    /// <summary>
    /// Uses the first entry of the data's weapon list, or "DroneGun" when the list string is empty.
    /// The weapon is parented under the "barrel" child, which is also the muzzle IShooter returns.
    /// </summary>
    public void GiveWeapons()
    {
        string w = "DroneGun";
        if (data.weapons != string.Empty)
        {
            List<string> weapons = Util.HumanListToList(data.weapons);
            w = weapons[0];
        }

        mMuzzle = Util.FindChildInHierarchy(gameObject, "barrel");
        mWeapon = Main.Instance.Data.weapons[w].Create();
        Util.SetParentAndReset(mWeapon.transform, mMuzzle.transform);
        mWeapon.SetOwner(this);
    }

    public string TagName
    {
        get { return mTagName; }
        set { mTagName = value; }
    }

    public string TargetName
    {
        get { return mTargetName; }
        set { mTargetName = value; }
    }

    public Transform GeturretTransform()
    {
        return barrelTransform;
    }

    public void SetDeathRotation()
    {
        PlayDeathEffectParticle();
        mAnimComponent.Play("die");
    }

    /// <summary>
    /// Also true if "die" never played, so it only waits on a death animation that is running.
    /// </summary>
    public bool IsDyingAnimationDone()
    {
        if (mAnimComponent.IsPlaying("die"))
        {
            return false;
        }

        return true;
    }

    public void SetState(eState state)
    {
        mState = state;
    }

    /// <summary>
    /// The particle is parented to the gun with zero local offset and rotation, so it follows the
    /// dying gun; the world position set first is overwritten.
    /// </summary>
    public void PlayDeathEffectParticle()
    {
        GameObject particle = Singleton<ParticlePool>.Instance.GetParticle(CharacterData.deathEffect, -1);
        if (particle == null)
        {
            return;
        }

        particle.transform.position = barrelTransform.position;
        particle.transform.parent = barrelTransformGun;
        particle.transform.localPosition = Vector3.zero;
        particle.transform.localRotation = Quaternion.identity;

        ParticleSystem[] childParticles = particle.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem ps in childParticles)
        {
            ps.Play();
        }
    }

    /// <summary>
    /// Non-aggressive turrets take no damage and skip the base logic entirely. Same-group hits are
    /// zeroed but still pass through the base logic.
    /// </summary>
    protected override float ModifyDamage(float damage, DamageInfo info)
    {
        if (IsNonAggressive())
        {
            return 0;
        }

        if (info.source != null && IsSameGroupAs(info.source))
        {
            damage = 0;
        }

        return base.ModifyDamage(damage, info);
    }

    public SpawnTurretData SpawnedTurretData
    {
        get { return mSpawnedTurretData; }
        // An AimType string that does not parse falls back to DoSweep.
        set
        {
            mSpawnedTurretData = value;

            if (!HdUtils.stringToEnum(mSpawnedTurretData.AimType, out mAimType))
                mAimType = SpawnTurretData.eAimType.DoSweep;
        }
    }

    public SpawnTurretData.eAimType AimType
    {
        get { return mAimType; }
    }

    protected StateMachine<Status> statuses { get; private set; }

    protected Status status
    {
        get { return statuses.current; }
    }

    private void Reset()
    {
    }

    /// <summary>
    /// Enemies are tried nearest first, and the first living one with no obstacle blocking the ray
    /// wins. If none qualifies, or the list is empty, the previous target and aim point are kept.
    /// </summary>
    private void PickEnemy()
    {
        if (Scene.Enemies.Count == 0)
        {
            return;
        }

        List<Character> enemies = new List<Character>(Scene.Enemies);
        enemies = enemies.OrderBy(c => (Vector3.Distance(c.transform.position, transform.position))).ToList();

        foreach (Character e in enemies)
        {
            if (e.IsNotAlive())
            {
                continue;
            }

            Vector3 pos = ShootingTo(e);

            //raycast first
            Vector3 dir = pos - barrelTransform.position;

            Ray ray = new Ray();
            ray.direction = dir;
            ray.origin = barrelTransform.position;

            RaycastHit hitInfo;
            if (Physics.Raycast(ray, out hitInfo))
            {
                int layer = 1 << hitInfo.transform.gameObject.layer;
                if ((layer & Const.MaskObstacles) != 0)
                {
                    continue;
                }
            }

            mTargetedCharacter = e;
            shootingToPoint = pos;
            break;
        }
    }

    /// <summary>
    /// Each axis turns until the sign of its dot flips against the side chosen at its start, so it
    /// overshoots by at most one frame's step. The vertical direction is chosen only when the
    /// horizontal turn ends.
    /// </summary>
    private void RotateToTarget()
    {
        // Horz
        if (mRotatingHorz)
        {
            Vector3 crossPos = shootingToPoint - barrelTransform.transform.position;
            crossPos = crossPos.normalized;
            float dot = Vector3.Dot(barrelTransform.right, crossPos);

            if ((mIsTargetOnRight && dot > 0f) || (!mIsTargetOnRight && dot < 0f))
            {
                if (mIsTargetOnRight)
                {
                    barrelTransform.Rotate(Vector3.up, mTurretAngularSpeed * Time.deltaTime, Space.World);
                }
                else
                {
                    barrelTransform.Rotate(Vector3.up, -mTurretAngularSpeed * Time.deltaTime, Space.World);
                }
            }
            else
            {
                mRotatingHorz = false;
                mRotatingVert = true;

                dot = Vector3.Dot(barrelTransform.forward, crossPos);

                if (dot > 0f)
                {
                    mRotateDown = false;
                }
                else
                {
                    mRotateDown = true;
                }
            }
        }

        // Vert
        if (mRotatingVert)
        {
            Vector3 crossPos = (shootingToPoint - barrelTransform.transform.position).normalized;
            float dot = Vector3.Dot(barrelTransform.forward, crossPos);

            if ((mRotateDown == true && dot < 0f) || (mRotateDown == false && dot > 0f))
            {
                if (mRotateDown)
                {
                    barrelTransform.Rotate(Vector3.right, mTurretAngularSpeed * Time.deltaTime, Space.Self);
                }
                else
                {
                    barrelTransform.Rotate(Vector3.right, -mTurretAngularSpeed * Time.deltaTime, Space.Self);
                }
            }
            else
            {
                // Ending the vertical turn is what lets PreShoot complete in OnUpdateStatus.
                mCanShoot = true;
                mRotatingVert = false;
            }
        }
    }

    /// <summary>
    /// Abs turns a negative randomized value positive. The before-shoot time is then raised to at
    /// least 0.5, so 0.3 becomes 0.5.
    /// </summary>
    private void CalculateTimerForStates()
    {
        mBeforeShootTime =
            Mathf.Abs(
                Util.ApplyRandomness(mData.tBeforeShoot, mData.rBeforeShoot));

        if (mBeforeShootTime < 0.5f)
        {
            mBeforeShootTime = 0.5f;
        }

        mPreShootTime =
            Mathf.Abs(
                Util.ApplyRandomness(mData.tPreShoot, mData.rPreShoot));

        mShootTime =
            Mathf.Abs(
                Util.ApplyRandomness(mData.tShoot, mData.rShoot));
    }

    #region Event Handlers

    private void OnGameStarted()
    {
        ActivateTurret();
    }

    /// <summary>
    /// Changes the character state machine, not the turret statuses, so death runs through the base
    /// Character states.
    /// </summary>
    private void KillTurret()
    {
        states.Change(new Dying());
    }

    #endregion

    #endregion

    public enum eState
    {
        None,
        Idle,
        Dead
    }
}
