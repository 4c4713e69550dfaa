/*
 * Drives a tracked enemy tank that moves from cover to cover, turns either on the spot or around a
 * pivot, and fires two identical weapons at a player target. Init takes the first cover, arms both
 * muzzles and spawns the engine loop. After that, OnEnter chains each state's follow-ups, OnUpdate
 * advances movement and ends timed states once their progress reaches 1, and LateUpdate rotates
 * the neck, shoulders, guns and tracks and steps any turn. These handlers share the current cover,
 * the target, the shooting flags and the aim point, and the weapons read them through the IShooter
 * methods. On death the tank plays an engine-stop sound and dying effects, and an aggressive tank
 * also sets off a damaging explosion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenmetor.SoundManager;
using UnityEngine;
using Random = UnityEngine.Random;

public class HunterKillerTank : Character, IShooter {
    /// <summary>
    /// Distance left to the MovingToCover destination, measured each update. It starts at the
    /// largest float so nothing counts as arrived before the first measurement.
    /// </summary>
    protected float mDistanceToCover = float.MaxValue;

    protected UnityEngine.Collider mWeakSpot;
    protected Character mTarget;
    /// <summary>
    /// Cover the tank holds or is heading to. MoveToCover marks it occupied and FreeCurrentLocator
    /// releases it, so the tank holds one cover at a time.
    /// </summary>
    protected Cover mCurrentCover;
    private GameObject mMuzzleLeft;
    private GameObject mMuzzleRight;
    private Weapon mWeaponLeft;
    private Weapon mWeaponRight;

    /// <summary>
    /// True while the logic wants the guns to fire; IsActuallyShooting combines it with
    /// procAimingReadyToShoot.
    /// </summary>
    protected bool isShooting { get; set; }
    /// <summary>
    /// World point the weapons aim at, recomputed by ShootingTo during PreShoot and Shoot.
    /// </summary>
    public Vector3 shootingTo { get; protected set; }

    private HunterKillerTankData mHunterKillerTankData;

    /// <summary>
    /// Set by UpdateProceduralAimingAnimation once the aim blend is near full, so firing waits
    /// while the guns are still swinging toward the target.
    /// </summary>
    protected bool procAimingReadyToShoot = false;
    /// <summary>
    /// Blend from 0 to 1 that scales the procedural shoulder and gun rotations.
    /// </summary>
    private float _procAimingAnimWeight = 0.0f;
    private float mLeftShoulderRotation = 0.0f;
    private float mRightShoulderRotation = 0.0f;
    private float mLeftGunRotation = 0.0f;
    private float mRightGunRotation = 0.0f;

    private HKTankRotateScript mLeftWheelScript;
    private HKTankRotateScript mRightWheelScript;

    protected List<GameObject> mEffects;
    private ISoundEffectInstance _iEngineSound;

    /// <summary>
    /// The tank's own driving speed, copied into base.speed. It is set to zero when a move starts
    /// and ramps up in OnUpdate.
    /// </summary>
    private float speed = 1.0f;

    public HunterKillerTank(GameObject gameObject, LODObject characterPoolObject)
        : base(gameObject, characterPoolObject) {
        this._movementType = MovementType.Agent;
        this._rotationSpeed = 120.0f;
        this._minAbsAngleToAutorotate = 500.0f;
        this.mEffects = new List<GameObject>();
    }

    /// <summary>
    /// Animator parameter hashes are computed once and shared by all tanks.
    /// </summary>
    private static int _makeShotHash = Animator.StringToHash("makeShot");
    private static int _isAimingHash = Animator.StringToHash("isAiming");
    private static int _stunHash = Animator.StringToHash("Stun");

    private static int _isHurtHash = Animator.StringToHash("isHurt");

    /// <summary>
    /// Plays the engine loop that Init spawned, if that sound existed, before the base
    /// post-initialisation.
    /// </summary>
    protected override void PostInit() {
        if (this._iEngineSound != null) {
            this._iEngineSound.Play();
        }

        base.PostInit();
    }

    /// <summary>
    /// Only a state whose exact type is Staying is swapped for a fresh Staying; subclasses such as
    /// Waiting or Turning go to the base unchanged.
    /// </summary>
    protected override CharState Specify(CharState state) {

        if (state.GetType() == typeof(Staying)) {
            return new Staying();
        }

        return base.Specify(state);
    }

    /// <summary>
    /// Runs once on entering each state and chains follow-up states. isShooting is cleared first so
    /// no state starts with the guns firing.
    /// </summary>
    protected override void OnEnter(CharState state) {
        isShooting = false;

        if (state is MovingToCover) {
            // A move starts from standstill, and OnUpdate then accelerates toward speedBase.
            speed = 0.0f;
            base.speed = this.speed;
        }

        if (state is Stunned) {
            // A hit flagged as stunning freezes animation and movement for stunTime, and OnLeave
            // restores them; any other stun is a 0.5 second flinch.
            if (lastDamageInfo.stunned) {
                state.duration = lastDamageInfo.stunTime;
                _animator.speed = 0;
                base.speed = 0.0f;
                OnEmpStun(lastDamageInfo.stunTime);
            } else {
                state.duration = 0.5f;
            }
        }

        // An uninterrupted wait is where the behaviour loop is built. A non-aggressive tank only
        // relocates, or removes itself when no connected cover is free. Otherwise, while
        // Scene.WarStateEnabled, PreShoot, Shoot and PostShoot are planned with randomised
        // durations, and another Waiting always follows, so entering that Waiting repeats the
        // cycle.
        if (state is Waiting && !state.interrupted) {
            if (isNonAggressive) {
                if (mCurrentCover != null && mCurrentCover.HasFreeConnectors()) {
                    MoveToCover();
                }
                else {
                    AutoDieWithOutKiller();
                }
                return;
            }

            if (Scene.WarStateEnabled && !isNonAggressive) {
                PreShoot preShoot = new PreShoot();
                preShoot.duration = Util.ApplyRandomness(data.tPreShoot, data.rPreShoot);
                Shoot shoot = new Shoot();
                shoot.duration = Util.ApplyRandomness(data.tShoot, data.rShoot);
                PostShoot postShoot = new PostShoot();
                postShoot.duration = Util.ApplyRandomness(data.tPostShoot, data.rPostShoot);
                states.Plan(preShoot, shoot, postShoot);
            }

            var plannedWait = new Waiting();
            plannedWait.duration = Util.ApplyRandomness(data.tCovered, data.rCovered);
            states.Plan(plannedWait);
        }

        // Fixes the aim point on the current target before the burst.
        if (state is PreShoot && !state.interrupted) {
            shootingTo = ShootingTo(mTarget);
            isShooting = false;
        }

        if (state is Shoot && !state.interrupted) {
            shootingTo = ShootingTo(mTarget);
            // Ammo budget for the burst. If no Shoot is in the history yet, it covers 3 seconds
            // plus pre-shoot and shoot time; later bursts cover a full cycle. Example: dps 10,
            // tPreShoot 1 and tShoot 2 give 10 × 6 = 60; adding tPostShoot 1 and tCovered 4, later
            // bursts get 10 × 8 = 80. minAmmo is half the budget, capped by plannedDamage.
            float totalDamage = plannedDamage;

            float timeLeft;
            if (Util.FirstOfType<Shoot, FullState>(states.xhistory) == null) {
                timeLeft = 3.0f + data.tPreShoot + data.tShoot;
            } else {
                timeLeft = data.tPostShoot + data.tCovered + data.tPreShoot + data.tShoot;
            }

            float totalAmmo = data.dps * timeLeft;
            float minAmmo = Mathf.Min(totalAmmo * 0.5f, totalDamage);

            PlanShooting(totalAmmo, minAmmo, mWeaponLeft, mWeaponRight);
        }

        // Dying stops the engine loop, plays the engine-end sound and spawns the dying effects,
        // then lasts 3 seconds before Dead.
        if (state is Dying) {
            if (_iEngineSound != null) {
                _iEngineSound.Stop();
            }

            using (var source = SoundManager.Instance.GetEffect("HKT_EngineEnd")) {
                if (source != null) {
                    source.Play(transform.position);
                }
            }
           
            this.OnDyingEffectsHandler();
            state.duration = 3.0f; // time before death
        }

        if (state is Dead) { // end of death process
            // Releases the cover so it no longer counts as occupied.
            FreeCurrentLocator();

            if (!isNonAggressive) { // damage on death
                GameObject prefab = ((HunterKillerTankData)CharacterData).deathEffect;
                if (prefab != null) {
                    // The death effect is unparented so it survives the tank's object, and the
                    // callback passed to MiniScript.Charge destroys it.
                    GameObject vfx = Util.AttachInstantiated(gameObject, prefab);
                    Util.SetParent(vfx, null);

                    MiniScript miniScript = vfx.AddComponent<MiniScript>();
                    miniScript.Charge(
                        3,
                        null,
                        null,
                        null,
                        (MiniScript s) => { GameObject.Destroy(s.gameObject); }
                    );
                }

                Scene.Camera.Shake(1.0f, 0.1f, 50, 3);
                // The final lambda accepts every character, so the death blast around Center() can
                // hit any character in range.
                Util.ExplosionDealsDamage(10.0f, 0, 0.1f, WeaponData.AmmoType.DroneGun, Center(), 3f, 0f, this,
                                          null, 100f, (Character c) => true);

                using (var effect = SoundManager.Instance.GetEffect("Tank_explosion")) {
                    if (effect != null) {
                        effect.Play(transform.position);
                    }
                }
            }
        }

        base.OnEnter(state);
    }

    /// <summary>
    /// Per-frame work: finds a new target when the current one is missing or dead, advances
    /// movement and timed states, and pushes the shooting flags to the animator.
    /// </summary>
    protected override void OnUpdate(CharState state) {
        if (state is Alive) {
            if (!ragdolled) {
                if (!(state is Stunned)) {
                    // Restores normal animation speed except while stunned, where OnEnter set it
                    // to zero.
                    _animator.speed = 1;
                }

                if (mTarget == null || mTarget.IsNotAlive()) {
                    mTarget = Hive.GetTargetPlayers(this, mTargetOverrridePercentage);
                }
            }
        }

        if (state is Alive && !ragdolled) {
            if (state is MovingToCover) {
                // Speed grows by acceleration per second until it reaches speedBase. The check
                // comes before the add, so the last step can go slightly past it. Example:
                // acceleration 2 and speedBase 4 reach full speed after about 2 seconds.
                if (speed < speedBase) {
                    speed += Time.deltaTime * this.CharacterData.acceleration;
                }

                base.speed = this.speed;
                MovingToCover movingToCover = state as MovingToCover;
                mDistanceToCover = Vector3.Distance(transform.position, movingToCover.position);
                Debug.DrawLine(transform.position, movingToCover.position, Color.cyan);
                isShooting = mTarget != null && movingToCover.shootOMove;

                // Within half a unit of the cover's inside point the move ends in Waiting, and
                // entering Waiting starts the shooting cycle in OnEnter.
                if (mDistanceToCover < 0.5f) {
                    states.Change(new Waiting());
                    return;
                }
            }

            if (state is Turning && !ragdolled && mCurrentCover != null) {
                Turning turning = state as Turning;

                Debug.DrawLine(transform.position, transform.position + turning.targetDirection * 4.5f, Color.blue);
                Debug.DrawLine(transform.position, mCurrentCover.transform.position, Color.cyan);
                Debug.DrawLine(turning.rotationPivot, turning.rotationPivot + turning.rotationDirection * 4f, Color.yellow);
            }

            Debug.DrawLine(transform.position, transform.position + transform.forward * 3, Color.magenta);

            if (state is Shoot) {
                isShooting = mTarget != null;
                shootingTo = ShootingTo(mTarget);

                // Timed states end through states.Done once progress reaches 1, and the return
                // skips the animator updates for that frame.
                if (state.progress >= 1) {
                    states.Done();
                    return;
                }
            }

            if (state is PreShoot) {
                isShooting = false;
                shootingTo = ShootingTo(mTarget);
            }

            if (state is Waiting) {
                // A tank that just arrived from a move, or has the steadfast mod, stays put.
                // Otherwise, every update while waiting rolls the strafechance parameter, read
                // with a 0 to 100 range, to move to a free connected cover.
                if (states.xhistory.FirstOrDefault() is MovingToCover || data.HasMod("steadfast")) {

                } else if (mCurrentCover.HasFreeConnectors()) {
                    float threshold = data.GetParam<float>("strafechance", 0, 100);
                    if (Util.Chance(threshold)) {
                        this.isShooting = false;
                        this.MoveToCover();
                        return;
                    }
                }
            }

            if (state is Stunned) {
                if (state.progress >= 1) {
                    states.Done();
                    return;
                }
            }

            if (state is Exploding) {
                // When the timer completes, Exploding calls Blast(true), which also applies the
                // explosion damage to the tank itself.
                if (state.progress >= 1) {
                    Blast(true);
                    states.Done();
                }
            }

            if (state is Waiting || state is PreShoot || state is PostShoot) {
                if (state.progress >= 1) {
                    states.Done();
                    return;
                }
            }

            // makeShot follows isShooting, while isAiming is also held during PreShoot, so the aim
            // pose is up before firing starts.
            _animator.SetBool(_makeShotHash, isShooting);
            _animator.SetBool(_isAimingHash, isShooting || state is PreShoot);

            if (_iEngineSound != null) {
                // Keeps the looping engine sound at the tank's position.
                _iEngineSound.position = transform.position;
            }
        }

        base.OnUpdate(state);
    }

    protected override void OnLeave(CharState state) {
        // Leaving a stun undoes the freeze from OnEnter and clears the hurt flag.
        if (state is Stunned) {
            _animator.speed = 1;
            _animator.SetBool(_isHurtHash, false);
            OnEmpStunFinish();
        }

        base.OnLeave(state);
    }

    protected override void OnDying() {
        Scene.EffectsManager.PlayCachedSound("SpT_Die", gameObject.transform.position);
        base.OnDying();
    }

    /// <summary>
    /// Arms both muzzles with separate instances of one weapon type. That type is DroneGun unless
    /// data.weapons is non-empty, in which case only its first entry is used.
    /// </summary>
    public void GiveWeapons() {
        string weaponId = "DroneGun";

        if (data.weapons != string.Empty) {
            List<string> weaponIds = Util.HumanListToList(data.weapons);
            weaponId = weaponIds[0]; // Only 1 weapon for HKT
        }

        mMuzzleLeft = Util.FindChildInHierarchy(gameObject, "muzzle_front_left");
        mMuzzleRight = Util.FindChildInHierarchy(gameObject, "muzzle_front_right");

        mWeaponLeft = Main.Instance.Data.weapons[weaponId].Create();
        Util.SetParentAndReset(mWeaponLeft.transform, mMuzzleLeft.transform);
        mWeaponLeft.SetOwner(this);

        mWeaponRight = Main.Instance.Data.weapons[weaponId].Create();
        Util.SetParentAndReset(mWeaponRight.transform, mMuzzleRight.transform);
        mWeaponRight.SetOwner(this);
    }

    public override void OnDrawGizmos() {
        if (!Application.isPlaying) {
            return;
        }

        base.OnDrawGizmos();
    }

    /// <summary>
    /// Matches the 3 seconds given to the Dying state in OnEnter.
    /// </summary>
    protected override float GetDyingDuration() {
        return 3.0f;
    }

    /// <summary>
    /// Marker states. The handlers choose behaviour by type checks, and Waiting, Stunned and the
    /// three shooting phases all derive from Standing.
    /// </summary>
    protected class Standing : Staying {}

    protected class Exploding : Staying {}

    protected class Waiting : Standing {}

    protected class Stunned : Standing {}

    protected class PreShoot : Standing {}

    protected class Shoot : Standing {}

    protected class PostShoot : Standing {}

    /// <summary>
    /// Turn data, filled by TryTurningTowardsTarget and advanced in LateUpdate. For a pivot turn,
    /// rotationPivot and rotationDirection describe the circle the tank's position follows.
    /// </summary>
    protected class Turning : Standing {
        public Vector3 initialDirection;
        public Vector3 targetDirection;
        public float targetAngle;

        public int enterDirection; // 0 Ltr, 1 Rtl
        public float differenceAngle;

        public Vector3 rotationPivot;
        public Vector3 rotationDirection;

        public bool inPlace;
    }

    /// <summary>
    /// Move toward a cover's inside point. shootOMove, which starts false, lets the tank fire while
    /// driving.
    /// </summary>
    protected class MovingToCover : Moving {
        public Cover cover;
        public Vector3 position;
        public bool shootOMove;

        public MovingToCover(Cover cover, Vector3 position)
            : base(position, false, -1) {
            this.cover = cover;
            this.position = position;

            this.shootOMove = false;
        }
    }

    protected override void OnHurt() {
        // A stunnable hit while already stunned lengthens the stun by stunTime, or by 0.5 seconds
        // if the hit has no stun flag. Otherwise, a hit with a source interrupts the current state
        // with a new Stunned and raises isHurt.
        if (this.CanBeStunned(this.lastDamageInfo)) {

            if (this.state is Stunned) {
                this.state.duration += !this.lastDamageInfo.stunned ? 0.5f : this.lastDamageInfo.stunTime;
            } else if (this.lastDamageInfo.source != null) {
                this.states.Interrupt(new Stunned());
                _animator.SetBool(_isHurtHash, true);
            }
        }
        base.OnHurt();
    }

    protected override bool CanBeStunned(DamageInfo info) {
        // Bullet hits without the stun flag never stun the tank; all other hits are left to the
        // base rule.
        if (!info.stunned && info.type == DamageInfo.Type.Bullet) {
            return false;
        }
        return base.CanBeStunned(info);
    }

    /// <summary>
    /// Stops and disposes the engine loop and destroys any dying effects still alive, then runs the
    /// base teardown.
    /// </summary>
    public override void Destroy() {
        if (this._iEngineSound != null) {
            this._iEngineSound.Stop();
            this._iEngineSound.Dispose();
        }

        foreach (GameObject effect in mEffects) {
            if (effect != null) {
                GameObject.Destroy(effect);
            }
        }

        base.Destroy();
    }

    /// <summary>
    /// Each late update, applies the procedural neck and aim rotations and steps any turn in
    /// progress.
    /// </summary>
    public override void LateUpdate() {
        if (mTarget != null) {
            if (!this.isNonAggressive) {
                Transform neckTransform = this.mHunterKillerTankData.m_neck.transform;
                // Both vectors are flattened onto the ground plane. The unsigned angle between
                // them takes its sign from the Y of their cross product, and the neck rotates
                // about its own forward axis by that amount. Example: an angle of 30 with cross.y
                // negative gives a rotation of −30 degrees.
                Vector3 headForward = Util.ZeroY(this.mTarget.transform.position - neckTransform.position).normalized;
                Vector3 upStraight = Util.ZeroY(neckTransform.up);

                Vector3 cross = UnityEngine.Vector3.Cross(headForward, upStraight);
                float angleTarget = Vector3.Angle(headForward, upStraight);

                if (cross.y < 0.0f) {
                    angleTarget = angleTarget * -1.0f;
                }

                neckTransform.Rotate(neckTransform.forward, angleTarget, Space.World);

                if (this.state is Alive) {
                    this.UpdateProceduralAimingAnimation();
                }
            }

        }

        // Tracks spin at the driving speed while moving.
        if (state is Moving) {
            this.mLeftWheelScript.UpdateRotation(this.speed, true);
            this.mRightWheelScript.UpdateRotation(this.speed, true);
        }

        if (state is Turning) {
            Turning turning = state as Turning;
            // Turn rate of 20 degrees per second (40 × 0.5), negated for enterDirection 1.
            // Example: at 60 frames per second each frame turns about 0.33 degrees.
            float turningSpeed = Time.deltaTime * 40.0f * 0.5f;

            if (turning.enterDirection == 1) {
                turningSpeed *= -1;
            }

            // The target direction is re-aimed at the current cover every frame, so it follows the
            // tank's own change of position.
            if (mCurrentCover != null) {
                turning.targetDirection = Vector3.Normalize(Util.ZeroY(mCurrentCover.transform.position - transform.position));
            }

            float angleDiff = Firearm.GetAngle(transform.forward, turning.targetDirection, Vector3.up);

            // True when turningSpeed is positive, that is, for enterDirection 0.
            bool leftSideFlag = (turningSpeed / Mathf.Abs(turningSpeed)) > 0;

            // The turn ends once within 1 degree of the target; TryTurningTowardsTarget only
            // starts a turn above 5 degrees.
            if (Mathf.Abs(angleDiff) > 1) {
                // A pivot turn swings rotationDirection by the same angle and places the tank at
                // pivot plus axle radius times that direction, so it orbits the pivot while one
                // track spins. An in-place turn spins the two tracks in opposite senses and only
                // rotates.
                if (!turning.inPlace) {
                    float radio = ((HunterKillerTankData)CharacterData).m_axleRadius;
                    turning.rotationDirection = Quaternion.Euler(0, turningSpeed, 0) * turning.rotationDirection;
                    Vector3 targetPosition = turning.rotationPivot + radio * turning.rotationDirection;

                    transform.position = targetPosition;
                    if (leftSideFlag) {
                        this.mLeftWheelScript.UpdateRotation(0.5f, true);
                    } else {
                        this.mRightWheelScript.UpdateRotation(0.5f, true);
                    }

                } else {
                    this.mLeftWheelScript.UpdateRotation(0.5f, leftSideFlag);
                    this.mRightWheelScript.UpdateRotation(0.5f, !leftSideFlag);
                }

                transform.Rotate(Vector3.up, turningSpeed);
            } else {
                states.Done();
            }
        }
        base.LateUpdate();
    }

    /// <summary>
    /// Order matters here. The tank data and weak spot are read before base.Init, the first cover
    /// is taken before weapons and facing are set, and the engine sound is spawned before PostInit
    /// plays it.
    /// </summary>
    public override void Init(Hive.EnemyInfo newEnemyInfo) {
        mHunterKillerTankData = CharacterData as HunterKillerTankData;
        mWeakSpot = mHunterKillerTankData.weakSpot.collider;

        base.Init(newEnemyInfo);

        // The first cover must exist, since MoveToCover uses it right after.
        HdDebug.Assert(newEnemyInfo.firstCover != null, " No cover are assigned to ennemy " + data.id);

        MoveToCover((Cover)newEnemyInfo.firstCover);
        GiveWeapons();
        
        mTarget = Hive.GetTargetPlayers(this, mTargetOverrridePercentage);
        // Faces the first cover on the ground plane.
        transform.rotation = Quaternion.LookRotation(Util.ZeroY(newEnemyInfo.firstCover.transform.position - transform.position).normalized);
        _animatorHelper.baseLayerIndex = 0;

        mLeftWheelScript = Util.FindChildInHierarchy(gameObject, "tank_track_left").GetComponent<HKTankRotateScript>();
        mRightWheelScript = Util.FindChildInHierarchy(gameObject, "tank_track_right").GetComponent<HKTankRotateScript>();

        using (var effectInstance = SoundManager.Instance.GetEffect("HKT_EngineLoop")) {
            if (effectInstance != null) {
                this._iEngineSound = effectInstance.SpawnInstance();
            }
        }

        this._isStrafe = false;

        PostInit();
    }

    public override UnityEngine.Collider GetWeakSpot() {
        return mWeakSpot;
    }

    /// <summary>
    /// Does nothing while exploding. Otherwise the incoming flag is ignored, and the position may
    /// be set only while moving or turning.
    /// </summary>
    protected override void PlaceOnNavMesh(bool canSetPos) {
        if (state is Exploding) {
            return;
        }

        base.PlaceOnNavMesh((state is Moving || state is Turning));
    }

    protected override void OnBaseLayerStateChanged(AnimatorStateInfo from, AnimatorStateInfo to) {
        // Clearing isHurt once the stun-tagged state or transition begins stops the stun animation
        // from being requested again.
        if (to.tagHash == _stunHash) {
            _animator.SetBool(_isHurtHash, false);
        }
        base.OnBaseLayerStateChanged(from, to);
    }

    protected override void OnBaseLayerTransitionStarted(AnimatorTransitionInfo transitionInfo) {
        if (transitionInfo.userNameHash == _stunHash) {
            _animator.SetBool(_isHurtHash, false);
        }
        base.OnBaseLayerTransitionStarted(transitionInfo);
    }

    /// <summary>
    /// Flattened unit vector toward the target; mTarget must be set.
    /// </summary>
    protected Vector3 GetTargetDirection() {
        Vector3 targetDir = Vector3.Normalize(Util.ZeroY(mTarget.transform.position - transform.position));

        return targetDir;
    }

    /// <summary>
    /// Moves the aim weight toward 1 in Shoot or PreShoot and toward 0 otherwise, at 5 per second.
    /// It then bends shoulders and guns toward the target's centre by the measured angle times that
    /// weight. Example: starting from 0 at 60 frames per second, the weight gains about 0.083 per
    /// frame and passes 0.9 after 11 frames, which allows firing.
    /// </summary>
    private void UpdateProceduralAimingAnimation() {
        bool isAiming = state is Shoot || state is PreShoot;
        
        _procAimingAnimWeight = Mathf.MoveTowards(_procAimingAnimWeight, isAiming ? 1 : 0, (isAiming ? 5.0f : 5.0f) * Time.deltaTime);

        if (state is Alive && _procAimingAnimWeight > 0.0f && this.mWeaponLeft != null && this.mWeaponRight != null) {
            Vector3 playerPosition = mTarget.Center();

            #region Shoulder rotation upup

            var leftShoulderTransform = mHunterKillerTankData.m_leftShoulder.transform;
            var rightShoulderTransform = mHunterKillerTankData.m_rightShoulder.transform;

            // Horizontal direction to the target. The left shoulder turns by the negative of its
            // angle and the right shoulder by the positive, each scaled by the blend.
            Vector3 leftShoulderToPlayer = playerPosition - leftShoulderTransform.position;
            leftShoulderToPlayer.y = 0;
            leftShoulderToPlayer.Normalize();

            Vector3 leftShoulderUp = leftShoulderTransform.up;

            this.mLeftShoulderRotation = Vector3.Angle(leftShoulderToPlayer, leftShoulderUp);
            leftShoulderTransform.Rotate(leftShoulderTransform.forward, -this.mLeftShoulderRotation * this._procAimingAnimWeight, Space.World);

            Debug.DrawLine(leftShoulderTransform.position, leftShoulderTransform.position + leftShoulderTransform.up * 5, Color.yellow);
            Debug.DrawLine(leftShoulderTransform.position, leftShoulderTransform.position + leftShoulderToPlayer * 5, Color.red);

            Vector3 rightShoulderToPlayer = playerPosition - rightShoulderTransform.position;
            rightShoulderToPlayer.y = 0;
            rightShoulderToPlayer.Normalize();

            Vector3 rightShoulderUp = rightShoulderTransform.up;

            this.mRightShoulderRotation = Vector3.Angle(rightShoulderToPlayer, rightShoulderUp);
            rightShoulderTransform.Rotate(rightShoulderTransform.forward, this.mRightShoulderRotation * this._procAimingAnimWeight, Space.World);

            Debug.DrawLine(rightShoulderTransform.position, rightShoulderTransform.position + rightShoulderTransform.up * 5, Color.yellow);
            Debug.DrawLine(rightShoulderTransform.position, rightShoulderTransform.position + rightShoulderToPlayer * 5, Color.red);

            #endregion

            #region Gun angle up

            Transform leftGunTransform = mHunterKillerTankData.m_leftGun.transform;
            Transform rightGunTransform = mHunterKillerTankData.m_rightGun.transform;

            Transform leftGunParentTransform = mHunterKillerTankData.m_leftGun.transform.parent;
            Transform rightGunParentTransform = mHunterKillerTankData.m_rightGun.transform.parent;

            // Gun pitch is applied to each gun's parent, about the gun's right axis, by the angle
            // between the gun's front axis and the line to the target.
            Vector3 leftGunToPlayer = playerPosition - leftGunTransform.position;
            leftGunToPlayer.Normalize();

            Vector3 leftGunFront = -leftGunTransform.up;

            this.mLeftGunRotation = Vector3.Angle(leftGunToPlayer, leftGunFront);

            leftGunParentTransform.Rotate(leftGunTransform.right, this.mLeftGunRotation * this._procAimingAnimWeight, Space.World);

            Debug.DrawLine(leftGunParentTransform.position, leftGunParentTransform.position + -leftGunParentTransform.up * 5, Color.yellow);

            Debug.DrawLine(leftGunTransform.position, leftGunTransform.position + leftGunToPlayer * 15, Color.red);

            Vector3 rightGunToPlayer = playerPosition - rightGunTransform.position;
            rightGunToPlayer.Normalize();

            Vector3 rightGunFront = rightGunTransform.up;

            this.mRightGunRotation = Vector3.Angle(rightGunToPlayer, rightGunFront);

            rightGunParentTransform.Rotate(rightGunTransform.right, this.mRightGunRotation * this._procAimingAnimWeight, Space.World);

            Debug.DrawLine(rightGunParentTransform.position, rightGunParentTransform.position + -rightGunParentTransform.up * -5, Color.yellow);

            Debug.DrawLine(rightGunTransform.position, rightGunTransform.position + rightGunToPlayer * 15, Color.red);

            #endregion
        }


        // Outside the aiming states this is always true; inside them, firing waits for a weight of
        // 0.9.
        procAimingReadyToShoot = !isAiming || _procAimingAnimWeight >= 0.9f;
    }

    /// <summary>
    /// Starts a Turning state and returns true only when the target direction is more than 5
    /// degrees off forward. Otherwise it returns false and the caller moves straight away.
    /// </summary>
    protected bool TryTurningTowardsTarget(Vector3 targetDirection, bool turnInPlace) {

        float angleDiff = Vector3.Angle(targetDirection, transform.forward);

        if (angleDiff > 5.0f) {
            Vector3 crossProduct = Vector3.Cross(targetDirection, transform.forward);

            Turning turning = new Turning();

            turning.initialDirection = transform.forward;
            turning.targetDirection = targetDirection;
            turning.differenceAngle = angleDiff;

            // The Y of cross(target, forward) picks the turn side: positive gives 1, otherwise 0.
            turning.enterDirection = crossProduct.y > 0 ? 1 : 0;
            turning.inPlace = turnInPlace;

            float radio = ((HunterKillerTankData)CharacterData).m_axleRadius;

            Vector3 normal = transform.position;
            Vector3 direction = -transform.forward;

            // For a pivot turn, the pivot sits one axle radius to the side: forward rotated by +90
            // degrees for side 0, or by −90 degrees for side 1. rotationDirection then points from
            // the pivot back to the tank. For an in-place turn, the pivot is the tank's own
            // position.
            if (turning.enterDirection == 0) {
                if (!turnInPlace) {
                    Vector3 newPivot = Quaternion.Euler(0, 90, 0) * transform.forward;
                    newPivot.Normalize();

                    normal = transform.position + newPivot * radio;
                    direction = -newPivot;
                }
            } else {
                if (!turnInPlace) {
                    Vector3 newPivot = Quaternion.Euler(0, -90, 0) * transform.forward;
                    newPivot.Normalize();

                    normal = transform.position + newPivot * radio;
                    direction = -newPivot;
                }
            }

            turning.rotationPivot = normal;
            turning.rotationDirection = direction;

            states.Change(turning);
            return true;
        }

        return false;
    }

    private void MoveToCover() {
        // Moves to a random connector of the current cover, which must have at least one.
        Cover connector = mCurrentCover.GetRandomConnector() as Cover;
        HdDebug.Assert(connector != null, " No connector cover to ennemy " + mCurrentCover.name); // Min. one own connector != null

        this.MoveToCover(connector);
    }

    private void MoveToCover(Cover cover) {
        // The old cover is read before mCurrentCover is replaced, because its TurnInPlace setting
        // decides how the turn away from it is made.
        HeavyEnemyCover currentCover = this.mCurrentCover as HeavyEnemyCover;

        FreeCurrentLocator();

        Vector3 direction = Vector3.Normalize(Util.ZeroY(cover.transform.position - transform.position));

        MovingToCover movingState = new MovingToCover(cover, cover.inside.position);

        // If a turn is needed, the move is planned to follow it; otherwise the move replaces the
        // current state at once.
        if (TryTurningTowardsTarget(direction, currentCover != null && currentCover.TurnInPlace)) {
            states.Plan(movingState);
        } else {
            states.Change(movingState);
        }

        // The new cover is marked occupied at once, before the tank arrives.
        mCurrentCover = cover;
        mCurrentCover.MarkAsOccupied = true;
    }

    private void FreeCurrentLocator() {
        if (mCurrentCover != null) {
            mCurrentCover.MarkAsOccupied = false;
        }
    }

    /// <summary>
    /// The tank's own explosion. For an aggressive tank it deals dps-based area damage around the
    /// weak spot, excluding itself, when a death effect is set, and it plays the explosion sound.
    /// It then optionally applies healthTotal explosion damage to itself and disables the animator.
    /// </summary>
    private void Blast(bool useDamage) {
        ExplosionInfo info = new ExplosionInfo(healthTotal, DamageInfo.Type.Explosion, WeaponData.AmmoType.Explosive, null, Vector3.zero, 0, 0, 0, gameObject.transform.position, 3.0f);

        if (!isNonAggressive) {
            if (CharacterData.deathEffect != null) {
                Util.ExplosionDealsDamage(data.dps, data.dps, 0, WeaponData.AmmoType.Explosive, mWeakSpot.transform.position, data.explosionRadius, 0, this, null, 1, (Character c) => (true && c != this), (Destructible d) => true);
            }

            using (var source = SoundManager.Instance.GetEffect("Tank_explosion")) {
                if (source != null) {
                    source.Play(transform.position);
                }
            }
        }

        if (useDamage) {
            OnDamage(info);
        }

        if (_animator != null) {
            _animator.enabled = false;
        }
    }

    /// <summary>
    /// Picks the aim point. For a covered human it is a point on the cover's first destructible,
    /// swept over time by Util.PingPong. A covered human with no destructibles gets a point at a
    /// varying height. Any other case gets 0.7 of the character's height, and no target gives
    /// Vector3.zero.
    /// </summary>
    private Vector3 ShootingTo(Character character) {
        if (character != null) {
            Cover cover = null;

            if (character is Human && (character as Human).IsCoveredIn()) {
                cover = (character as Human).GetCover();

                if (cover != null && cover.GetDestructibles().Count > 0) {
                    var destructible = cover.GetDestructibles().FirstOrDefault();
                    if (destructible) {
                        if (destructible is DestructibleObject) {
                            // For a DestructibleObject the point is the centre of its remaining
                            // elements, raised by a PingPong offset.
                            return (destructible as DestructibleObject).GetRemainingElementsCenter() + (Vector3.up * Util.PingPong(Time.time, 6, -0.2f, 0.4f));
                        } else {
                            // Otherwise the point slides between the character's centre and the
                            // destructible's centre, at the character's centre height.
                            var center = character.Center();
                            var point2 = destructible.center;
                            point2.y = center.y;
                            return center + (point2 - center) * Util.PingPong(Time.time, 6, 0f, 1f);
                        }
                    }
                } else {
                    return character.PartialHeight(Util.PingPong(Time.time, 6, 0.3f, 0.65f));
                }
            }
            return character.PartialHeight(0.7f);
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Effects spawned here are stored in mEffects so Destroy can remove them.
    /// </summary>
    protected override void OnDyingEffectsHandler() {
        if (!this.isNonAggressive) {
            GameObject miniBlastFx = Util.AttachInstantiated(gameObject, "FxExplosion_HKTank_MiniBlast");
            MiniScript script = miniBlastFx.AddComponent<MiniScript>();
            script.Charge(3, null, null, null, ((MiniScript s) => GameObject.Destroy(s.gameObject)));

            GameObject dyingFx = Util.AttachInstantiated(gameObject, "DroneDying");

            this.mEffects.Add(miniBlastFx);
            this.mEffects.Add(dyingFx);

            using (var effect = SoundManager.Instance.GetEffect("HKA_explosion")) {
                if (effect != null) effect.Play(this.transform.position);
            }
        }
    }

    public virtual void OnWeaponShot() { }

    /// <summary>
    /// Weapons fire only when the logic wants to shoot and the aim blend is ready.
    /// </summary>
    public bool IsActuallyShooting(Weapon weapon) {
        return isShooting && procAimingReadyToShoot;
    }

    public Vector3 ShootingTo() {
        return shootingTo;
    }

    /// <summary>
    /// The barrel index is ignored, and any weapon other than the left one gets the right muzzle.
    /// </summary>
    public Transform GetMuzzle(Weapon weapon, int barrel) {
        return weapon == mWeaponLeft ? mMuzzleLeft.transform : mMuzzleRight.transform;
    }

    public bool IsTurning() {
        return this.state is Turning;
    }

    public bool IsInCover() {
        return false;
    }

    /// <summary>
    /// Applies the same accuracy modifiers to both guns, plus the current mission's enemy accuracy
    /// modifier.
    /// </summary>
    private void SetAccuracy(float multiplier, float additive, float postMultiplier) {
        mWeaponLeft.accuracyMod = multiplier;
        mWeaponLeft.accuracyAdd = additive;
        mWeaponLeft.accuracyPostMod = postMultiplier;
        mWeaponLeft.missionspecificAccuracyMod = Singleton<MissionManager>.Instance.CurrentMission.EnemyAccuracyModifier;

        mWeaponRight.accuracyMod = multiplier;
        mWeaponRight.accuracyAdd = additive;
        mWeaponRight.accuracyPostMod = postMultiplier;
        mWeaponRight.missionspecificAccuracyMod = Singleton<MissionManager>.Instance.CurrentMission.EnemyAccuracyModifier;
    }
}
