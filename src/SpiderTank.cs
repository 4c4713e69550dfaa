/*
 * Drives a heavy enemy through a state machine. Its states cover moving between covers, timed
 * shooting bursts, stuns, a drop-in spawn, a leaping melee attack and an explosive death, and each
 * one is turned into animator parameters. OnEnter plans follow-up states: Waiting queues PreShoot,
 * Shoot, PostShoot and another Waiting. OnUpdate advances states by progress, distances and the
 * animator state names, and OnLeave restores animator speed, flags and the vignette effect. Jump
 * and drop arcs come from an upward speed and a gravity value, then animator target matching
 * finishes them once the landing animation plays. LateUpdate runs after animation to aim the neck
 * and left elbow at the target, and the two weapons attached by GiveWeapons have this tank as
 * their IShooter owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenmetor.SoundManager;

public class SpiderTank : Character, IShooter
{
    /// <summary>
    /// Collider of the data's weak spot object, cached in Init and returned by GetWeakSpot; Blast
    /// also uses its position as the explosion origin.
    /// </summary>
    protected Collider mWeakSpot;
    /// <summary>
    /// Character being aimed at, picked through Hive.GetTargetPlayers in Init and picked again
    /// whenever it is null or no longer alive.
    /// </summary>
    protected Character mTarget;
    /// <summary>
    /// Cover the tank is at or heading to; MoveToCover marks it occupied, and FreeCurrentLocator
    /// clears that mark before it is replaced or when the tank dies.
    /// </summary>
    protected Cover mCurrentCover;
    private GameObject mMuzzleLeft;
    private GameObject mMuzzleRight;
    private Weapon mWeaponLeft;
    private Weapon mWeaponRight;
    private SpiderTankData mSpiderTankData;
    /// <summary>
    /// Distance to the current move destination, measured on each MovingToCover update; it holds
    /// the largest float until the first measurement.
    /// </summary>
    protected float mDistanceToCover = System.Single.MaxValue;
    /// <summary>
    /// True only while walking at the target for a melee leap; MoveToPlayer sets it and MoveToCover
    /// clears it.
    /// </summary>
    private bool mIsMovingForMelee;
    /// <summary>
    /// Set by UpdateProceduralAimingAnimation; IsActuallyShooting needs both this and isShooting
    /// before the weapons count as firing.
    /// </summary>
    protected bool procAimingReadyToShoot;
    /// <summary>
    /// Blend weight of the procedural aim, kept between 0 and 1, moved toward 1 during PreShoot or
    /// Shoot and toward 0 otherwise.
    /// </summary>
    private float _procAimingAnimWeight;
    private float _procAimingAnimWeightH;
    private float mVerticalRotation;
    /// <summary>
    /// Ordered pairs of state type and animator "state" integer, rebuilt in Init; OnEnter uses the
    /// first pair whose type equals the entered state or is one of its bases.
    /// </summary>
    private static List<KeyValuePair<System.Type, int>> statesMap;
    /// <summary>
    /// Whether the guns should fire now; cleared on every state entry, then set during Shoot or
    /// while moving with shootOMove.
    /// </summary>
    protected bool isShooting{get; set;}
    /// <summary>
    /// World point the weapons aim at, recomputed from ShootingTo(mTarget) during PreShoot and
    /// Shoot and returned by the parameterless ShootingTo.
    /// </summary>
    public Vector3 shootingTo{get; protected set;}
    /// <summary>
    /// Animator parameter hashes are computed once, so the per-frame animator calls need no string
    /// hashing.
    /// </summary>
    private static int _stateHash = Animator.StringToHash("state");
    private static int _makeShotHash = Animator.StringToHash("makeShot");
    private static int _isAimingHash = Animator.StringToHash("isAiming");

    private static int _dropHash = Animator.StringToHash("drop");
    private static int _dropRangeHash = Animator.StringToHash("dropRange");
    /// <summary>
    /// Full state path hashes, compared with AnimatorStateInfo.nameHash to follow the drop
    /// animation.
    /// </summary>
    private static int _droppingEndHash = Animator.StringToHash("Dropping.End");
    private static int _droppingMiddleHash = Animator.StringToHash("Dropping.Middle");

    /// <summary>
    /// Full path hashes of the melee leap states; once flight begins, any base layer state outside
    /// these four counts as having left the leap.
    /// </summary>
    private static int _meleeJumpingPrepareHash = Animator.StringToHash("Melee.JumpPrepare");
    private static int _meleeJumpingStartHash = Animator.StringToHash("Melee.JumpStart");
    private static int _meleeJumpingEndHash = Animator.StringToHash("Melee.JumpEnd");
    private static int _meleeJumpingMiddleHash = Animator.StringToHash("Melee.JumpMiddle");
    private static int _meleeJumpRangeHash = Animator.StringToHash("jumpRange");

    private static int _meleeAttackHash = Animator.StringToHash("meleeAttack");
    private static int _isHurtHash = Animator.StringToHash("isHurt");
    /// <summary>
    /// These are compared with state tagHash and with transition userNameHash in the base layer
    /// callbacks.
    /// </summary>
    private static int _stunHash = Animator.StringToHash("Stun");
    private static int _meleeDoneHash = Animator.StringToHash("MeleeDone");
    private static int _smashHash = Animator.StringToHash("Smash");

    private static int _enterDirectionHash = Animator.StringToHash("enterDirection");
    private static int _isTurningInPlaceHash = Animator.StringToHash("isTurningInPlace");
    private static int _turnedHash = Animator.StringToHash("turned");
    private static int _idleStateHash = Animator.StringToHash("IdleState");

    /// <summary>
    /// Selects the AgentAnimator movement type; the rest of the setup waits for Init.
    /// </summary>
    public SpiderTank(GameObject gameObject, LODObject characterPoolObject): base(gameObject, characterPoolObject)
    {
        _movementType = MovementType.AgentAnimator;

    }

    /// <summary>
    /// Sets a turn rate of 500 and logs the spider-tank tutorial step when Tutorial02 runs as the
    /// tutorial, then runs base setup; Init calls this after the weapons are attached.
    /// </summary>
    protected override void PostInit()
    {
        _rotationSpeed = 500.0f;

        if (Tutorial.IsRunning() && Singleton<MissionManager>.Instance.CurrentMissionData.id == "Tutorial02")
        {
			GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.SpiderTank);
        }

        base.PostInit();
    }

    /// <summary>
    /// Only an exact Staying is swapped for a fresh Staying instance; subclasses such as Waiting,
    /// and every other state, go through the base mapping.
    /// </summary>
    protected override CharState Specify(CharState state)
    {
        if (state.GetType() == typeof(Staying))
        {
            return new Staying();
        }

        return base.Specify(state);
    }

    /// <summary>
    /// Runs once per state entry. Shooting is reset first so no state inherits firing from the
    /// previous one, and the animator state integer is written last, just before base handling.
    /// </summary>
    protected override void OnEnter(CharState state)
    {
        isShooting = false;

        // A stun flagged on the damage freezes the animator (speed 0) for the stun time, and any
        // other stun is a 0.5 second flinch; OnUpdate leaves speed alone during Stunned and
        // OnLeave restores it to 1.
        if (state is Stunned)
        {
            if (lastDamageInfo.stunned)
            {
                state.duration = lastDamageInfo.stunTime;
                _animator.speed = 0f;
                OnEmpStun(lastDamageInfo.stunTime);
            }
            else
            {
                state.duration = 0.5f;
            }
        }

        // Waiting is the hub of the combat loop; an interrupted entry plans nothing.
        if (state is SpiderTank.Waiting && !state.interrupted)
        {
            // A non-aggressive tank never shoots: it walks to a free connected cover, or it dies
            // without a killer when it has no cover or none is free.
            if (isNonAggressive)
            {
                if (mCurrentCover != null && mCurrentCover.HasFreeConnectors())
                {
                    MoveToCover();
                }
                else
                {
                    AutoDieWithOutKiller();
                }

                return;
            }

            // Retargets with about even odds when the override percentage is between 0 and 90:
            // with 40, a random float in 0..40 must exceed 20. If the new target needs a neck
            // turn, a Scaning state replaces this one and no burst is planned.
            if (mTargetOverrridePercentage > 0.0f && mTargetOverrridePercentage < 90 && UnityEngine.Random.Range(0, mTargetOverrridePercentage) > mTargetOverrridePercentage / 2.0f)
            {
                Character target = Hive.GetTargetPlayers(this, mTargetOverrridePercentage);
                if (target != null && target != mTarget)
                {
                    mTarget = target;
                    if (IsNeckAwayFromTarget())
                    {
                        return;
                    }
                }
            }

            // Queues one firing burst whose three phases are each timed from data with randomness;
            // the Waiting below is planned even when war state is off, so the loop keeps cycling.
            if (Scene.WarStateEnabled && !isNonAggressive)
            {
                SpiderTank.PreShoot preShoot = new PreShoot();
                preShoot.duration = Util.ApplyRandomness(data.tPreShoot, data.rPreShoot);
                SpiderTank.Shoot shoot = new SpiderTank.Shoot();
                shoot.duration = Util.ApplyRandomness(data.tShoot, data.rShoot);
                SpiderTank.PostShoot postShoot = new SpiderTank.PostShoot();
                postShoot.duration = Util.ApplyRandomness(data.tPostShoot, data.rPostShoot);
                states.Plan(preShoot, shoot, postShoot);
            }

            SpiderTank.Waiting waiting = new Waiting();
            waiting.duration = Util.ApplyRandomness(data.tCovered, data.rCovered);
            states.Plan(waiting);
        }

        if (state is SpiderTank.PreShoot && !state.interrupted)
        {
            shootingTo = ShootingTo(mTarget);
            isShooting = false;
        }

        if (state is SpiderTank.Shoot && !state.interrupted)
        {
            shootingTo = ShootingTo(mTarget);

            float dmg = plannedDamage;
            float shootTime = 0f;
            // A Shoot missing from states.xhistory marks the first burst, whose time span is
            // pre-shoot plus shoot plus 3 seconds; later bursts span post-shoot, covered,
            // pre-shoot and shoot.
            if (Util.FirstOfType<SpiderTank.Shoot, FullState>(states.xhistory) == null)
            {
                // first time
                shootTime = data.tPreShoot + data.tShoot + 3f;
            }
            else
            {
                shootTime = data.tPostShoot + data.tCovered + data.tPreShoot + data.tShoot;
            }
            // Despite its name this is a total for the span: dps 10 with tPreShoot 1 and tShoot 2
            // on the first burst gives 10 × 6 = 60, so the shot damage is the lesser of 30 and
            // plannedDamage.
            float totalDamagePerSecond = data.dps * shootTime;
            float shootDamage = Mathf.Min(totalDamagePerSecond * 0.5f, dmg);
            PlanShooting(totalDamagePerSecond, shootDamage, mWeaponLeft, mWeaponRight);
        }

        // Dying lasts 3 seconds, matching GetDyingDuration.
        if (state is Dying)
        {
            state.duration = 3f;
        }

        // Tells the animator to turn in place and which side to turn to; LateUpdate applies the
        // yaw itself.
        if (state is Turning && !state.interrupted)
        {
            _animator.SetBool(_isTurningInPlaceHash, true);
            _animator.SetInteger(_enterDirectionHash, (state as Turning).enterDirection);
        }

        // Frees the cover. An aggressive tank then spawns its death effect, shakes the camera,
        // applies a zero-damage explosion of radius 10 and power 3 whose filter accepts every
        // character, and plays the explosion sound.
        if (state is Dead)
        {
            FreeCurrentLocator();
            if (!isNonAggressive)
            {
                GameObject explodeObject = (CharacterData as SpiderTankData).deathEffect;
                if (explodeObject != null)
                {
                    // Parenting to null keeps the effect from following the tank's transform;
                    // MiniScript.Charge gets 3 seconds and a callback that destroys the effect
                    // object.
                    MiniScript destructionScript = Util.SetParent(Util.AttachInstantiated(transform.gameObject, explodeObject), null).AddComponent<MiniScript>();
                    float time = 3f;
                    destructionScript.Charge(time, null,null,null, (s) => {
                        GameObject.Destroy(s.gameObject);
                    });
                }

                Scene.Camera.Shake(1.0f, 0.1f, 50.0f, 3.0f);

                const float radius = 10.0f;
                const float shotDmg = 0;
                const float shotDmgRandomness = 0.1f;
                const int action = 0;
                Vector3 explosivePosition = Center();
                const float power = 3.0f;
                const float rayPosOffset = 0;
                Character that = this;
                const float armage = 100;
                Util.ExplosionDealsDamage(radius, shotDmg, shotDmgRandomness, (WeaponData.AmmoType)action, explosivePosition, power, rayPosOffset, that, null, armage, (Character c)=>{return true;});

                ISoundEffect sfx = SoundManager.Instance.GetEffect("Tank_explosion");
                if (sfx != null)
                {
                    sfx.Play(transform.position);
                    // The sound effect is disposed right after Play, as in Blast.
                    sfx.Dispose();
                }
            }
        }

        // Clears the hurt flag as the melee animation starts; OnLeave resets meleeAttack.
        if (state is MeleeAttack && !state.interrupted)
        {
            _animator.SetBool(_isHurtHash, false);
            _animator.SetBool(_meleeAttackHash, true);
        }

        // Dying is blocked for the whole drop, and OnLeave of a Jumping state turns it back on.
        // Movement waits until the animator reaches Dropping.Middle, the tank faces the landing
        // point on the flat, and dropRange holds the float maximum until OnDropping measures the
        // real height.
        if (state is Dropping)
        {
			_dyingEnabled = false;

            Dropping dropping = state as Dropping;
            dropping.move = false;
            transform.forward = Util.ZeroY(dropping.to - transform.position);

            _animator.SetBool(_dropHash, true);
            _animator.SetFloat(_dropRangeHash, float.MaxValue);
        }

        // The leap follows the same pattern: it cannot move until OnMeleeJumpStart, and its start
        // and end rotations are saved so OnMeleeJumpUpdate can slerp the body toward the landing
        // point.
        if (state is MeleeJump)
        {
            MeleeJump jumping = state as MeleeJump;

            _dyingEnabled = false;

            jumping.move = false;

            _animator.SetFloat(_meleeJumpRangeHash, float.MaxValue);

            jumping.startRotation = transform.rotation;
            jumping.endRotation = Quaternion.LookRotation(Util.ZeroY( jumping.to - transform.position).normalized);
            jumping.rotateTimer = 0.0f;
        }

        // For a FullState, MovingToCover matches Moving and sends 2, Dropping and MeleeJump match
        // Jumping and send 3, and Waiting matches Standing and sends 1; the loop stops at the
        // first match, so list order decides.
        if (state is Character.FullState)
        {
            foreach (var statesPair in statesMap)
            {

                if (state.GetType() == statesPair.Key || state.GetType().IsSubclassOf(statesPair.Key))
                {
                    _animator.SetInteger(_stateHash, statesPair.Value);
                    break;
                }
            }

        }

        base.OnEnter(state);
    }

    /// <summary>
    /// Per-frame logic for a living tank that is not ragdolled. Branches that change state return
    /// at once, which skips the animator flag writes at the bottom and base.OnUpdate for that
    /// frame.
    /// </summary>
    protected override void OnUpdate(CharState state)
    {
        if (state is Alive && !ragdolled)
        {
            // A retreat from a melee cover plays 10% faster. Otherwise speed goes back to 1,
            // except during a stun, which may be holding it at 0.
            if (state is SpiderTank.MovingToCover && (state as SpiderTank.MovingToCover).movingBack)
            {
                _animator.speed = 1.1f;
            }
            else if (!(state is Stunned))
            {
                _animator.speed = 1.0f;
            }

            // Picks a new target whenever the current one is gone; if that target needs a neck
            // turn, this frame ends right after switching to Scaning.
            if (mTarget == null || mTarget.IsNotAlive())
            {
                mTarget = Hive.GetTargetPlayers(this, mTargetOverrridePercentage);

                if (mTarget != null && IsNeckAwayFromTarget())
                {
                    // Resposne animation is fired
                    return;
                }
            }

            if (state is SpiderTank.MovingToCover)
            {
                SpiderTank.MovingToCover moving = state as SpiderTank.MovingToCover;
                mDistanceToCover = Vector3.Distance(transform.position, moving.position);
                Debug.DrawLine(transform.position, moving.position, Color.cyan);

                // The tank fires on the move only when shootOMove is set, and the MovingToCover
                // constructor sets it false.
                isShooting = mTarget != null && moving.shootOMove;

                // A melee approach ends in the leap once the tank is within the
                // spider_melee_walk_dist setting; otherwise, coming within 0.5 units ends the move
                // in a new Waiting.
                if (mIsMovingForMelee && mDistanceToCover < Main.Instance.Settings.GetFloat("spider_melee_walk_dist").Value)
                {
                    StartMeleeJump();
                    return;
                }

                if (mDistanceToCover < 0.5f)
                {
                    states.Change(new Waiting());
                    return;
                }
            }

            // Scaning and Turning end by progress. Turning also clears the in-place flag, and
            // OnBaseLayerTransitionStarted can finish it earlier on the "turned" transition.
            if (state is Scaning)
            {
                if (state.progress >= 1.0f)
                {
                    states.Change(new Waiting());
                    return;
                }
            }
            else if (state is Turning)
            {
                if (!ragdolled && state.progress >= 1.0f)
                {
                    _animator.SetBool(_isTurningInPlaceHash, false);
                    states.Done();
                }
            }

            Debug.DrawLine(transform.position, transform.position + (transform.forward * 3.0f), Color.magenta);

            if (state is Dropping)
            {
                Dropping dropping = state as SpiderTank.Dropping;
                OnDropping(dropping);
            }
            // The remaining branches form one chain keyed on the state; Dropping is handled just
            // above, outside that chain.
            if (state is MeleeJump)
            {
                MeleeJump jumping = state as SpiderTank.MeleeJump;
                OnMeleeJumpUpdate(jumping);

            }
            else if (state is Shoot)
            {
                // Shoot keeps firing and tracking the target until its duration is used up, then
                // hands over to the planned PostShoot.
                isShooting = mTarget != null;
                shootingTo = ShootingTo(mTarget);

                if (state.progress >= 1.0f)
                {
                    states.Done();
                    return;
                }
            }
            else if (state is PreShoot)
            {
                isShooting = false;
                shootingTo = ShootingTo(mTarget);
            }
            else if (state is Waiting)
            {
                // While waiting at a melee-capable heavy cover with a Player target that is not in
                // melee, the tank walks at the player instead of shooting. Otherwise it may change
                // cover unless it just arrived from a move, has the steadfast mod or sees no free
                // connector, and that strafechance roll repeats on every waiting update.
                if (mCurrentCover is HeavyEnemyCover && (mCurrentCover as HeavyEnemyCover).CanDoMelee && mTarget is Player && !Scene.Player.IsInMelee)
                {
                    isShooting = false;
                    MoveToPlayer();
                    return;
                }
                else if (!((states.xhistory.FirstOrDefault() as SpiderTank.MovingToCover) != null) && !data.HasMod("steadfast") && mCurrentCover.HasFreeConnectors())
                {
                    float chanceToMove = data.GetParam<float>("strafechance", 0, 100.0f);
                    if (Util.Chance(chanceToMove))
                    {
                        isShooting = false;
                        MoveToCover();
                        return;
                    }
                }
            }
            else if (state is Stunned)
            {
                if (state.progress >= 1.0f)
                {
                    states.Done();
                    return;
                }
            }
            else if (state is Exploding)
            {
                // Exploding ends with Blast applying the tank's own health as damage to itself.
                if (state.progress >= 1.0f)
                {
                    Blast(true);
                    states.Done();
                }
            }

            // Waiting, PreShoot and PostShoot all end on full progress and hand over to the next
            // planned state.
            if (state is Waiting || state is PreShoot || state is PostShoot )
            {
                if (state.progress >= 1f)
                {
                    states.Done();
                    return;
                }
            }

            // isAiming is already on during PreShoot, before makeShot turns on in Shoot.
            _animator.SetBool(_makeShotHash, isShooting);
            _animator.SetBool(_isAimingHash, isShooting || state is PreShoot);
        }

        base.OnUpdate(state);
    }

    protected override void OnLeave(CharState state)
    {
        // Leaving any jump or the melee attack resets the leap range and the melee flag, and lets
        // the tank die again.
        if (state is Jumping || state is SpiderTank.MeleeAttack)
        {
            _animator.SetFloat(_meleeJumpRangeHash, 0.0f);
            _animator.SetBool(_meleeAttackHash, false);
            _dyingEnabled = true;
        }

        // Stun and melee both end by restoring animator speed 1 and calling OnEmpStunFinish, which
        // pairs with OnEmpStun in OnEnter.
        if (state is Stunned || state is SpiderTank.MeleeAttack)
        {
            _animator.speed = 1.0f;
            _animator.SetBool(_isHurtHash, false);

            OnEmpStunFinish();
        }

        // Releases the player from melee after the common exit delay and switches the vignette
        // off.
        if (state is MeleeAttack)
        {
            if (Scene.Player.IsInMelee)
            {
                Scene.Player.StopMeleeAttack(Main.Instance.Data.common.meleeSpiderBotKillExitDelay);
            }

            VignettingPostEffectSettings effect = Singleton<MissionManager>.Instance.CurrentSceneInfo.PostProcessConfig.GetComponent<VignettingPostEffectSettings>();

            if (effect != null)
            {
                effect.enabled = false;
                effect.AlwaysEnable = false;
            }
        }

        base.OnLeave(state);
    }

    protected override void OnDying()
    {
        Scene.EffectsManager.PlayCachedSound("SpT_Die", gameObject.transform.position);
        base.OnDying();
    }

    /// <summary>
    /// Starts a 1.2 second Scaning state and returns true when the signed neck angle exceeds 5
    /// degrees; negative angles of any size return false. The end rotation is found by rotating the
    /// neck about its right axis, reading the result and restoring the start within this call, so
    /// nothing visibly moves until LateUpdate lerps between the two.
    /// </summary>
    private bool IsNeckAwayFromTarget()
    {
        float angle = GetNeckAngleToTarget();

        if (angle > 5.0f)
        {
            Scaning ResponceState = new Scaning();
            ResponceState.duration = 1.2f;

            Transform neck = mSpiderTankData.m_neck.transform;
            ResponceState.startNeckRotation = neck.rotation;
            neck.Rotate(neck.right, angle, Space.World);
            ResponceState.endNeckRotation = neck.rotation;
            neck.rotation = ResponceState.startNeckRotation;

            this.states.Change(ResponceState);

            // State is changed
            return true;
        }

        return false;
    }

    /// <summary>
    /// Acts only when the current state is a MeleeJump still in Start, and any other call does
    /// nothing. It switches the leap to Middle, lets it move, and sets a velocity, a gravity and a
    /// duration that ends 2 seconds after the expected landing.
    /// </summary>
    public void OnMeleeJumpStart()
    {
        if (state is MeleeJump)
        {
            MeleeJump jumpState = state as MeleeJump;
            if (jumpState.state == Jumping.State.Start)
            {
                jumpState.state = Jumping.State.Middle;
                jumpState.move = true;

                // velocity
                Vector3 tv = jumpState.to - transform.position;
                float h = tv.y;
                tv.y = 0.0f;

                jumpState.jumpVelocityUpwards = Main.Instance.Settings.GetFloat("spider_melee_jump_velocity").Value;

                float uv = jumpState.jumpVelocityUpwards;
                float g = Main.Instance.Settings.GetFloat("spider_melee_jump_gravity").Value;

                // t0 is the rise time to the apex and h0 = uv·t0 is twice the apex height; the
                // fall from the apex to |h| below the start is then added, so a target above the
                // start is timed as if it were below. With uv 10, g 30, h −2 and 12 flat units: t0
                // ≈ 0.333, time ≈ 0.83, horizontal speed ≈ 14.5.
                float t0 = uv / g;
                float h0 = uv * t0;

                float time = Mathf.Sqrt((2.0f * Mathf.Abs(h) + h0) / g) + t0;

                float vv = tv.magnitude / time;

                jumpState.gravity = -g;
                jumpState.velocity = vv * tv.normalized + (uv * Vector3.up);
                state.duration = state.time + time + 2.0f;

                Debug.Log("SpiderTank gravity = " + time + "  velocity x  =" + vv);
            }
        }
    }

    /// <summary>
    /// Per-frame leap handling: it tints the vignette, turns the body toward the landing point,
    /// brings the player into melee, and decides when the leap ends.
    /// </summary>
    private void OnMeleeJumpUpdate(MeleeJump jumping)
    {

        VignettingPostEffectSettings effect = Singleton<MissionManager>.Instance.CurrentSceneInfo.PostProcessConfig.GetComponent<VignettingPostEffectSettings>();
        if (effect != null)
        {
            Color col = new Color(103.0f / 255.0f, 113.0f / 255.0f, 126.0f / 255.0f);
            effect.BlendColor(col, col, -1.0f);
        }

        if (jumping.state == Jumping.State.Middle)
        {
            float dist = Vector3.Distance(transform.position, jumping.to);

            // rotateTimer rises at 2 per second, so the body finishes turning about 0.5 seconds
            // into the flight.
            jumping.rotateTimer = Mathf.Clamp01(jumping.rotateTimer + Time.deltaTime * 2.0f);
            transform.rotation = Quaternion.Slerp(jumping.startRotation, jumping.endRotation, jumping.rotateTimer);

            // Starts the player's side of the melee once the tank is inside the trigger distance
            // and the player is standing still and not already in melee.
            if (dist < Main.Instance.Settings.GetFloat("Player_spidermelee_trigger_dist").Value && !Scene.Player.IsInMelee && !Scene.Player.IsMoving())
            {
                Scene.Player.StartMeleeAttak(this);
            }

            // jumpRange gets the current height above the landing point, replacing the float
            // maximum set in OnEnter.
            _animator.SetFloat(_meleeJumpRangeHash, transform.position.y - jumping.to.y);

            AnimatorStateInfo anim = _animator.GetCurrentAnimatorStateInfo(_animatorHelper.baseLayerIndex);
            // Reaching Melee.JumpEnd lands the leap. The root is matched to the landing point over
            // the first 20% of that animation, effects fire, and duration is set to the elapsed
            // time so progress reaches 1.
            if (anim.nameHash == _meleeJumpingEndHash)
            {
                jumping.state = Jumping.State.End;
                jumping.move = false;

                _animator.MatchTarget(jumping.to, Quaternion.identity, AvatarTarget.Root,
                    new MatchTargetWeightMask(Vector3.one, 0f), 0f, 0.2f);

                Scene.Camera.Shake(1.0f, 0.1f, 50.0f, 3.0f);
                Scene.EffectsManager.PlayCachedSound("ED290_step", transform.position);
                ParticlePoolObject part = Singleton<ParticlePool>.Instance.GetParticleObject("FxLandingSmoke_SpiderTank");
                part.transform.position = jumping.to;
                part.gameObject.SetActive(true);
                part.Emit(50);

                state.duration = state.time;
            }
        }

        // The leap is over when the base layer has left all four leap states after flight began,
        // or when progress passes 1; a hurt leap retreats to cover instead of running the planned
        // MeleeAttack.
        bool jumpAnimationLeft = false;
        if (jumping.state == Jumping.State.Middle || jumping.state == Jumping.State.End)
        {

            AnimatorStateInfo anim = _animator.GetCurrentAnimatorStateInfo(_animatorHelper.baseLayerIndex);
            jumpAnimationLeft = anim.nameHash != _meleeJumpingPrepareHash && anim.nameHash != _meleeJumpingStartHash && anim.nameHash != _meleeJumpingMiddleHash &&
                anim.nameHash != _meleeJumpingEndHash;
        }

        if (jumpAnimationLeft || state.progress > 1.0f)
        {
            if (jumping.isHurt)
            {
                if (Scene.Player.IsInMelee)
                {
                    Scene.Player.StopMeleeAttack(Main.Instance.Data.common.meleeSpiderBotKillExitDelay);
                }

                if (effect != null)
                {
                    effect.enabled = false;
                    effect.AlwaysEnable = false;
                }

                MoveToCover();
            }
            else
            {
                states.Done();
            }
        }
    }

    /// <summary>
    /// Advances the spawn drop through Start, Middle and End by watching the base layer animator
    /// state.
    /// </summary>
    private void OnDropping(Dropping dropping)
    {
        if (dropping.state == Jumping.State.Start)
        {

                // In Start, the drop flag is cleared once Dropping.Middle plays.
                AnimatorStateInfo anim = _animator.GetCurrentAnimatorStateInfo(_animatorHelper.baseLayerIndex);
                if (anim.nameHash == _droppingMiddleHash)
                {
                    _animator.SetBool(_dropHash, false);
                }
        }

        if (dropping.state == Jumping.State.Start)
        {

                // The same Middle check launches the arc. It uses the drop's own upward speed, a
                // fixed gravity of 30 and the time formula from OnMeleeJumpStart, and it adds the
                // spawn's extra horizontal speed to the speed derived from distance.
                AnimatorStateInfo anim = _animator.GetCurrentAnimatorStateInfo(_animatorHelper.baseLayerIndex);
                if (anim.nameHash == _droppingMiddleHash)
                {
                    dropping.state = Jumping.State.Middle;
                    dropping.move = true;

                    // velocity
                    Vector3 tv = dropping.to - transform.position;
                    float h = tv.y;
                    tv.y = 0.0f;

                    float uv = dropping.jumpVelocityUpwards;
                    float g = 30.0f;

                    float t0 = uv / g;
                    float h0 = uv * t0;

                    float time = Mathf.Sqrt((2.0f * Mathf.Abs(h) + h0) / g) + t0;

                    float vv = tv.magnitude / time + dropping.jumpVelocityHorizontal;

                    dropping.gravity = -g;
                    dropping.velocity = vv * tv.normalized + (uv * Vector3.up);
                    state.duration = state.time + time + 2.0f;

                    Debug.Log("gravity = " + time + "  velocity x  =" + vv);
                }
        }

        if (dropping.state == Jumping.State.Middle)
        {
            
            // Lands when the vertical gap left is smaller than one frame's travel or the time is
            // spent. The tank snaps to the landing height at its current x and z, and the landing
            // point moves there too, so the later target match keeps that spot.
            float distanceLeft = Math.Abs(transform.position.y - dropping.to.y);
            _animator.SetFloat(_dropRangeHash, distanceLeft);
            float distanceToGo = dropping.velocity.magnitude * Time.deltaTime;

            if (state.progress >= 1.0f || distanceLeft < distanceToGo)
            {
                dropping.move = false;

                Vector3 pos = transform.position;
                pos.y = dropping.to.y;
                dropping.to = pos;
                transform.position = pos;
                _animator.SetFloat(_dropRangeHash, 0.0f);
            }
            else
            {
                _animator.SetFloat(_dropRangeHash, distanceLeft);
            }
        }

        if (dropping.state == Jumping.State.Middle)
        {
            AnimatorStateInfo anim = _animator.GetCurrentAnimatorStateInfo(_animatorHelper.baseLayerIndex);
            // Once Dropping.End plays, movement stops and the neck's end rotation toward the
            // target is captured as in IsNeckAwayFromTarget. The root is then matched to the
            // landing point, and landing smoke at 4 times scale, a camera shake and a sound
            // follow.
            if (anim.nameHash == _droppingEndHash)
            {
                dropping.state = Jumping.State.End;
                dropping.move = false;

                Transform neck = mSpiderTankData.m_neck.transform;
                float neckAngle = GetNeckAngleToTarget();

                dropping.startNeckRotation = neck.rotation;
                neck.Rotate(neck.right, neckAngle, Space.World);
                dropping.endNeckRotation = neck.rotation;
                neck.rotation = dropping.startNeckRotation;

                _animator.MatchTarget(dropping.to, Quaternion.identity, AvatarTarget.Root,
                    new MatchTargetWeightMask(Vector3.one, 0f), 0f, 0.2f);

                ParticlePoolObject part = Singleton<ParticlePool>.Instance.GetParticleObject("FxLandingSmoke_SpiderTank02");
                part.transform.localScale *= 4f;
                part.SetPosition(dropping.to);
                part.gameObject.SetActive(true);
                part.Emit(50);

                Scene.Camera.Shake(1.0f, 0.1f, 50.0f, 3.0f);
                Scene.EffectsManager.PlayCachedSound("SpT_Drop", transform.position);
            }

        }

        bool dropAnimationLeft = false;
        if (dropping.state == Jumping.State.Middle || dropping.state == Jumping.State.End)
        {

            AnimatorStateInfo anim = _animator.GetCurrentAnimatorStateInfo(_animatorHelper.baseLayerIndex);
            dropAnimationLeft = anim.nameHash != _droppingMiddleHash && anim.nameHash != _droppingEndHash;
        }

        // The drop ends once the animator has left both Middle and End after launch, or half a
        // second after a non-zero duration has run out.
        if (dropAnimationLeft || (state.duration != 0.0f && state.timeLeft < -0.5f))
        {
            states.Done();
        }
    }

    /// <summary>
    /// Attaches two copies of one weapon type to the left and right front muzzles. The type is the
    /// first name in data.weapons, or DroneGun when that string is empty, and each weapon gets this
    /// tank as its owner.
    /// </summary>
    public void GiveWeapons()
    {
        string wepStr = "DroneGun";
        if (data.weapons != string.Empty)
        {
            List<string> wepNames = Util.HumanListToList(data.weapons);
            wepStr = wepNames[0];
        }

        mMuzzleLeft = Util.FindChildInHierarchy(gameObject, "muzzle_front_left");
        mMuzzleRight = Util.FindChildInHierarchy(gameObject, "muzzle_front_right");
        mWeaponLeft = Main.Instance.Data.weapons[wepStr].Create();
        Util.SetParentAndReset(mWeaponLeft.transform, mMuzzleLeft.transform);
        mWeaponLeft.SetOwner(this);

        mWeaponRight = Main.Instance.Data.weapons[wepStr].Create();
        Util.SetParentAndReset(mWeaponRight.transform, mMuzzleRight.transform);
        mWeaponRight.SetOwner(this);
    }

    /// <summary>
    /// Draws gizmos only in play mode.
    /// </summary>
    public override void OnDrawGizmos()
    {
        if (!Application.isPlaying)
        {
            return;
        }
        base.OnDrawGizmos();
    }

    protected override float GetDyingDuration()
    {
        return 3.0f;
    }

    protected override void OnHurt()
    {
        // Player damage during a leap marks it hurt, which later sends the tank to cover instead
        // of into melee, and raises animator layer 1 to full weight.
        if (state is MeleeJump && lastDamageInfo.source is Player)
        {
            MeleeJump jumpState = state as MeleeJump;
            if (!jumpState.isHurt && jumpState.state == Jumping.State.Middle)
            {
                // Farther than 0.75 units from landing in flight, the arc is cancelled. The
                // landing point becomes 3 units back along the flat reverse of the velocity from
                // the current x and z, snapped by SamplePosition, and with zero velocity and world
                // gravity the tank simply falls.
                float dist = Vector3.Distance(transform.position, jumpState.to);
                if (dist > 0.75)
                {
                    // take back velocity a bit 
                    Vector3 takeBackV = -jumpState.velocity;
                    takeBackV.y = 0;

                    jumpState.to.x = transform.position.x;
                    jumpState.to.z = transform.position.z;
                    jumpState.to += takeBackV.normalized * 3.0f;

                    Util.SamplePosition(ref jumpState.to);

                    float hor = 0.0f;
                    jumpState.gravity = Physics.gravity.y;
                    Vector3 toXZ = jumpState.to - transform.position;
                    float up = 0.0f;
                    jumpState.velocity = hor * toXZ.normalized + (up * Vector3.up);
                }
            }

            _animator.SetBool(_isHurtHash, true);
            _animator.SetBool(_meleeAttackHash, false);
            jumpState.isHurt = true;
            _animatorHelper.secondLayerWeight = 1.0f;

            Scene.EffectsManager.PlayCachedSound("E_take_damage", gameObject.transform.position);
        }
        else if (state is MeleeAttack && lastDamageInfo.source is Player)
        {
            _animator.SetBool(_isHurtHash, true);
        }
        else if (CanBeStunned(lastDamageInfo))
        {
            // A repeat stun extends the current one by the stun time or by 0.5 seconds. A fresh
            // stun with a known source interrupts the current state, and a stun during melee first
            // switches to a cover move that the stun then interrupts.
            if (state is SpiderTank.Stunned)
            {
                state.duration += lastDamageInfo.stunned ? lastDamageInfo.stunTime : 0.5f;
            }
            else if (lastDamageInfo.source != null)
            {
                if (state is MeleeAttack)
                {
                    MoveToCover();
                }

                states.Interrupt(new Stunned());
                _animator.SetBool(_isHurtHash, true);
            }
        }

        base.OnHurt();
    }

    /// <summary>
    /// Damage not flagged as a stun never stuns when it is a bullet, or while the tank is turning,
    /// scanning or jumping; flagged stuns and all other cases follow the base rule.
    /// </summary>
    protected override bool CanBeStunned(DamageInfo info)
    {
        if (!info.stunned)
        {
            if (info.type == DamageInfo.Type.Bullet || state is Turning || state is Scaning || state is Jumping)
            {
                return false;
            }
        }

        return base.CanBeStunned(info);
    }

    /// <summary>
    /// Hits the player with the data's melee damage and a randomised vector argument, then shakes
    /// the camera along the tank's right axis. It also asks the vignette to blend from red toward
    /// the leap's grey with 0.6 and plays the player damage sound.
    /// </summary>
    public override void OnMeleeAttack(string arg)
    {
        Character player = Scene.Player;
        HitInfo hitInfo = new HitInfo(data.meleeAttackDamage, DamageInfo.Type.Melee, WeaponData.AmmoType.Jacketed,
           this, Util.Range(20.0f, 800.0f)*Util.RandomInCircle(), 0f,
            1.0f, 100f, 1f, player.Center(), null, 80.0f, 10.0f, null);
        player.OnDamage(hitInfo);

        float camShakeAmplitude = Main.Instance.Settings.GetFloat("melee_attack_cam_shake_amplitude").Value;
        Scene.Camera.Shake(transform.right, 0.15f, camShakeAmplitude, 50.0f, 2.5f);

        VignettingPostEffectSettings effect = Singleton<MissionManager>.Instance.CurrentSceneInfo.PostProcessConfig.GetComponent<VignettingPostEffectSettings>();
        if (effect != null)
        {
            effect.BlendColor(new Color(221.0f / 255.0f, 0f , 0f), new Color(103.0f / 255.0f, 113.0f / 255.0f, 126.0f / 255.0f), 0.6f);
        }

        Scene.EffectsManager.PlayCachedSound("P_take_damage", Scene.Player.transform.position);
    }

    public override  void Destroy()
    {
        base.Destroy();
    }

    /// <summary>
    /// The neck and arm are posed here, after animation, so they override the animated pose each
    /// frame; this happens only with a target and an aggressive tank.
    /// </summary>
    public override void LateUpdate()
    {
        if (mTarget != null && !isNonAggressive)
        {
            Transform neck = mSpiderTankData.m_neck.transform;

            if (state is SpiderTank.Dropping)
            {
                Dropping dropping = state as SpiderTank.Dropping;

                if (dropping.state == Jumping.State.End)
                {
                    // After landing, the neck swings to the target over about one second, and
                    // Quaternion.Lerp clamps the timer once it passes 1.
                    dropping.rotateTimer += Mathf.Clamp01(Time.deltaTime * 1.0f);
                    neck.rotation = Quaternion.Lerp(dropping.startNeckRotation, dropping.endNeckRotation, dropping.rotateTimer);
                }
            }
            else if (state is Scaning)
            {
                Scaning scaning = state as Scaning;

                // Scaling progress by 1.1 makes Scaning finish its neck turn at about 91% of its
                // 1.2 seconds, roughly 1.09 seconds.
                float t = Mathf.Clamp01(state.progress*1.1f);
                neck.rotation = Quaternion.Lerp(scaning.startNeckRotation, scaning.endNeckRotation, t);
            }
            else
            {
                // Update neck rotation
                float angle = GetNeckAngleToTarget();
                // The full signed angle is applied each frame, so outside drops and scans the neck
                // faces the target at once.
                neck.Rotate(neck.right, angle, Space.World);
            }
            Debug.DrawLine(neck.position, mTarget.Center(), Color.red);
            Debug.DrawLine(neck.position, neck.position + neck.up * 3.0f, Color.black);
            if (state is Alive)
            {
                UpdateProceduralAimingAnimation();
            }
        }

        // Applies an in-place turn. Each frame adds targetAngle × deltaTime ÷ (blendDuration ×
        // timeScale), so at time scale 1 the full targetAngle takes blendDuration seconds; within
        // 1 degree of the target direction the facing eases in directly.
        if (state is Turning)
        {
            Turning currentTurning = state as Turning;

            float a = currentTurning.targetAngle * Time.deltaTime / (currentTurning.blendDuration * Time.timeScale);
            currentTurning.rotatedAngle += a;

            float angle = Vector3.Angle(transform.forward, currentTurning.targetDirection);

            if (angle > 1.0f)
            {
                transform.Rotate(Vector3.up, a);
            }
            else
            {
                transform.rotation = Quaternion.LookRotation(Vector3.MoveTowards(transform.forward, currentTurning.targetDirection, 10.0f * Time.deltaTime));
            }
        }

        base.LateUpdate();
    }

    /// <summary>
    /// Signed yaw between the flattened neck up axis and the flattened direction to the target.
    /// Vector3.Angle gives 0 to 180, and a negative cross product y flips the sign, so a target 30
    /// degrees off yields 30 or −30 depending on its side.
    /// </summary>
    private float GetNeckAngleToTarget()
    {
        Transform neck = mSpiderTankData.m_neck.transform;

        Vector3 neckDir = Util.ZeroY(mTarget.transform.position - neck.position).normalized;
        Vector3 neckUp = Util.ZeroY(neck.up);

        Vector3 axis = Vector3.Cross(neckDir, neckUp);
        float angle = Vector3.Angle(neckDir, neckUp);

        if (axis.y < 0)
        {
            angle *= -1.0f;
        }
        return angle;
    }

    /// <summary>
    /// The data object must be set before anything reads the neck, the elbow or the weak spot, and
    /// base Init runs before any state is planned. A jump spawn starts a Dropping toward a point
    /// sampled from the first cover, followed by Waiting; otherwise the tank walks to that cover.
    /// </summary>
    public override void Init(Hive.EnemyInfo newEnemyInfo)
    {
        mSpiderTankData = CharacterData as SpiderTankData;
        mWeakSpot = mSpiderTankData.m_weakSpot.collider;

        // Static and rebuilt on every Init; the order of the list decides which entry wins when a
        // state matches more than one type.
        statesMap = new Dictionary<System.Type, int>()
        {
            { typeof(Standing), 1 },
            { typeof(Moving), 2 },
            { typeof(Jumping), 3 },
            { typeof(MeleeAttack), 4 },
            { typeof(NotAlive), 5 }
        }.ToList();

        base.Init(newEnemyInfo);

        HdDebug.Assert(newEnemyInfo.firstCover != null, " No cover are assigned to ennemy " + data.id);

        if (newEnemyInfo.spawn.jump)
        {
            mCurrentCover = enemyInfo.firstCover;
            Vector3 coverPosition = mCurrentCover.transform.position;

            Vector3 landingPosition = Util.SamplePosition(coverPosition);
            Dropping dropping = new Dropping(landingPosition, enemyInfo.spawn.jumpVelocityUpwards, newEnemyInfo.spawn.jumpVelocityHorizontal);

            dropping.move = true;

            states.Change(dropping);
            states.Plan(new Waiting());
        }
        else
        {
            MoveToCover(newEnemyInfo.firstCover);
        }

        GiveWeapons();

        PostInit();

        // With a target and an aggressive tank, the tank faces the target as seen from the first
        // cover, so it arrives already turned; otherwise it faces that cover.
        mTarget = Hive.GetTargetPlayers(this, mTargetOverrridePercentage);
        if (mTarget != null && !isNonAggressive)
        {
            transform.rotation = Quaternion.LookRotation(Util.ZeroY(mTarget.transform.position - newEnemyInfo.firstCover.transform.position).normalized);
        }
        else
        {
            transform.rotation = Quaternion.LookRotation(Util.ZeroY(newEnemyInfo.firstCover.transform.position - transform.position).normalized);
        }

        // Layer 1 starts at weight 0; OnHurt raises it to 1 for a hurt leap.
        _animatorHelper.baseLayerIndex = 0;
        _animatorHelper.secondLayerIndex = 1;
        _animatorHelper.secondLayerWeight = 0f;
        _isStrafe = true;

    }

    public override Collider GetWeakSpot()
    {
        return mWeakSpot;
    }

    /// <summary>
    /// During a drop the animator's root rotation is applied directly, except once Dropping.End
    /// plays, where target matching takes over.
    /// </summary>
    public override void OnAnimatorMove()
    {
        if (state is Dropping)
        {
            AnimatorStateInfo anim = _animator.GetCurrentAnimatorStateInfo(_animatorHelper.baseLayerIndex);
            if (anim.nameHash != _droppingEndHash)
            {
                transform.rotation = _animator.rootRotation;
            }
        }

        base.OnAnimatorMove();
    }

    /// <summary>
    /// No navmesh placement while exploding. Otherwise the position may be set only while moving,
    /// turning or in melee, whatever the caller passed.
    /// </summary>
    protected override void PlaceOnNavMesh(bool canSetPos)
    {
        if (state is SpiderTank.Exploding)
        {
            return;
        }

        base.PlaceOnNavMesh(state is Moving || state is SpiderTank.Turning || state is SpiderTank.MeleeAttack);
    }

    /// <summary>
    /// Entering a stun-tagged state clears isHurt, so one hurt flag leads to one stun. In melee, a
    /// Smash-tagged state calls RunBulletTime, and leaving a MeleeDone-tagged state or reaching
    /// IdleState calls it again and retreats to cover.
    /// </summary>
    protected override void OnBaseLayerStateChanged(AnimatorStateInfo from, AnimatorStateInfo to)
    {
        if (to.tagHash == _stunHash)
        {
            _animator.SetBool(_isHurtHash, false);
        }

        if (state is MeleeAttack)
        {
            if (to.tagHash == _smashHash)
            {
                Main.Instance.TimeControl.RunBulletTime(0.0f, 1.0f, 0.0f, 0.0f, 1.0f, 1.0f);
            }
            else if (from.tagHash == _meleeDoneHash || to.tagHash == _idleStateHash)
            {
                Main.Instance.TimeControl.RunBulletTime(0.0f, 1.0f, 0.0f, 0.0f, 1.0f, 1.0f);
                MoveToCover();
            }

        }

        base.OnBaseLayerStateChanged(from, to);
    }

    /// <summary>
    /// Named transitions act before the state change lands: MeleeDone retreats from melee, turned
    /// finishes an in-place turn, Smash calls RunBulletTime, and Stun clears isHurt.
    /// </summary>
    protected override void OnBaseLayerTransitionStarted(AnimatorTransitionInfo transitionInfo)
    {
        if (transitionInfo.userNameHash == _meleeDoneHash && state is MeleeAttack)
        {
            MoveToCover();
        }
        else if (transitionInfo.userNameHash == _turnedHash && state is Turning)
        {
            _animator.SetBool(_isTurningInPlaceHash, false);
            states.Done();
        }

        if (transitionInfo.userNameHash == _smashHash && state is MeleeAttack)
        {
            Main.Instance.TimeControl.RunBulletTime(0.0f, 1.0f, 0.0f, 0.0f, 1.0f, 1.0f);
        }

        if (transitionInfo.userNameHash == _stunHash)
        {
            _animator.SetBool(_isHurtHash, false);
        }

        base.OnBaseLayerTransitionStarted(transitionInfo);
    }

    /// <summary>
    /// Plans an in-place turn when the target is more than 5 degrees off. At 100 degrees,
    /// targetAngle is 100 − 45 = 55, negated to −55 when the cross product's y is positive
    /// (enterDirection 1).
    /// </summary>
    protected void TryTurningTowardsTarget()
    {
        Vector3 targetDir = GetTargetDirection();
        float angle = Vector3.Angle(targetDir, transform.forward);

        if (angle > 5.0f)
        {
            const float turnRight = 45.0f;

            Vector3 axis = Vector3.Cross(targetDir, transform.forward);

            Turning turning = new Turning();
            turning.initialDirection = transform.forward;
            turning.targetDirection = targetDir;
            turning.rotatedAngle = 0.0f;
            turning.differenceAngle = angle;
            turning.enterDirection = axis.y > 0 ? 1 : 0;
            turning.duration = 2.5f;

            turning.blendDuration = 1.14f;
            turning.targetAngle = angle - turnRight;

            if (turning.enterDirection%2  != 0)
            {
                turning.targetAngle *= -1.0f;
            }

            states.Plan(turning);
        }
    }

    /// <summary>
    /// Flat unit direction from the tank to the target.
    /// </summary>
    protected Vector3 GetTargetDirection()
    {
        Vector3 targetDir = Vector3.Normalize(Util.ZeroY(mTarget.transform.position - transform.position));
        return targetDir;
    }

    /// <summary>
    /// The aim weight moves at 5 per second, so a full blend takes 0.2 seconds and readiness at 0.9
    /// comes after about 0.18 seconds in PreShoot or Shoot; in any other state the tank always
    /// counts as ready.
    /// </summary>
    private void UpdateProceduralAimingAnimation()
    {
        bool animating = state is Shoot || state is PreShoot;

        _procAimingAnimWeight = Mathf.MoveTowards(_procAimingAnimWeight, animating ? 1 : 0, (animating ? 1.0f / 0.20f : 1.0f / 0.2f) * Time.deltaTime);

        if (state is Alive && _procAimingAnimWeightH > 0 && mWeaponLeft != null && mWeaponRight != null)
        {
            Vector3 target = mTarget.Center();
            Transform lBone = mSpiderTankData.m_leftElbow.transform;
            Vector3 toTargetDir = (target - lBone.position).normalized;

            // Turns the left elbow about its up axis by the signed angle between the direction to
            // the target and the bone's negative right axis, scaled by the blend weight.
            Vector3 axis = -lBone.right;

            Vector3 supInAngleDir = Vector3.Cross(toTargetDir, axis);
            mVerticalRotation = Vector3.Angle(toTargetDir, axis);

            if (supInAngleDir.y > 0.0f)
            {
                mVerticalRotation *= -1.0f;
            }

            lBone.Rotate(lBone.up, mVerticalRotation * _procAimingAnimWeight, Space.World);
            Debug.DrawLine(lBone.position, lBone.position + lBone.right * -1.0f * 5.0f, Color.magenta);
            Debug.DrawLine(lBone.position, lBone.position + toTargetDir * 5.0f, Color.red);
        }

        procAimingReadyToShoot = (!animating) || (_procAimingAnimWeight >= 0.9f);
    }

    /// <summary>
    /// Lands 5.5 units short of the target along the flat line from the tank: tank at the origin
    /// and target at (10,0,0) gives (4.5,0,0). The leap and a MeleeAttack are queued, then Done
    /// ends the current move.
    /// </summary>
    private void StartMeleeJump()
    {
        Vector3 toTargetXZ = Util.ZeroY(mTarget.transform.position - transform.position).normalized;
        Vector3 landPoint = mTarget.transform.position + toTargetXZ * -5.5f;

        states.Plan(new MeleeJump(landPoint), new MeleeAttack());
        states.Done();
    }

    /// <summary>
    /// Picks a random connector of the current cover; the assert reports a cover that has none.
    /// </summary>
    private void MoveToCover()
    {
        Cover target = mCurrentCover.GetRandomConnector() as Cover;
        HdDebug.Assert(target != null, " No connector cover to ennemy " + mCurrentCover.name);
        MoveToCover(target);
    }

    /// <summary>
    /// The old cover is captured first: if it is a melee-capable heavy cover, the move is flagged
    /// movingBack, which OnUpdate plays at speed 1.1. The old cover is freed before the new one is
    /// marked occupied.
    /// </summary>
    private void MoveToCover(Cover cover)
    {
        HeavyEnemyCover currentCover = mCurrentCover as HeavyEnemyCover;

        FreeCurrentLocator();

        SpiderTank.MovingToCover moving = new MovingToCover(cover, cover.inside.position);
        states.Change(moving);

        mCurrentCover = cover;
        mCurrentCover.MarkAsOccupied = true;
        mIsMovingForMelee = false;
        if (currentCover && currentCover.CanDoMelee)
        {
            moving.movingBack = true;
        }
    }

    /// <summary>
    /// Reuses MovingToCover with the target's position at this moment and keeps the current cover;
    /// mIsMovingForMelee turns arrival into StartMeleeJump in OnUpdate.
    /// </summary>
    private void MoveToPlayer()
    {
        SpiderTank.MovingToCover moving = new MovingToCover(mCurrentCover, mTarget.transform.position);
        states.Change(moving);

        mIsMovingForMelee = true;
    }

    private void FreeCurrentLocator()
    {
        // Does nothing when no cover is held.
        if (mCurrentCover != null)
        {
            mCurrentCover.MarkAsOccupied = false;
        }
    }

    /// <summary>
    /// Builds an explosion hit worth the tank's total health for use on itself. An aggressive tank
    /// with a death effect also deals area damage from the weak spot whose filter skips this tank,
    /// and plays the explosion sound; the animator is disabled at the end.
    /// </summary>
    private void Blast(bool useDamage)
    {
        ExplosionInfo explosionInfo = new ExplosionInfo(healthTotal, DamageInfo.Type.Explosion, WeaponData.AmmoType.Explosive, null, Vector3.zero, 0f, 0f, 0f, gameObject.transform.position, 3f, null, null);

        if (!isNonAggressive)
        {
            if (CharacterData.deathEffect != null)
            {
                float radius = data.dps;
                float shotDmg = data.dps;
                const float shotDmgRandomness = 0f;
                const int action = 5;
                Vector3 explosivePosition = mWeakSpot.transform.position;
                float power = data.explosionRadius;
                const float rayPosOffset = 0f;
                Character that = this;
                const float armage = 1f;
                Util.ExplosionDealsDamage(radius, shotDmg, shotDmgRandomness, (WeaponData.AmmoType)action, explosivePosition, power, rayPosOffset, that, null, armage,
                    (Character c) => { return c != this; }, (Destructible d) => { return true; }, false);
            }

            ISoundEffect sfx = SoundManager.Instance.GetEffect("Tank_explosion");
            if (sfx != null)
            {
                sfx.Play(transform.position);
                sfx.Dispose();
            }
        }

        if (useDamage)
        {
            OnDamage(explosionInfo);
        }

        if (_animator != null)
        {
            _animator.enabled = false;
        }
    }

    /// <summary>
    /// For a Human in cover with destructibles, the aim is a point near the first destructible,
    /// built from its remaining elements' center or from the span between the character's center
    /// and the destructible's center at the same height. A Human in cover without destructibles
    /// gets a height fraction from Util.PingPong bounded by 0.3 and 0.65; everyone else gets 70% of
    /// height, and a null character gives Vector3.zero.
    /// </summary>
    private Vector3 ShootingTo(Character character)
    {
        if (character != null)
        {
            Cover cover = null;
            if (character is Human && (character as Human).IsCoveredIn())
            {
                cover = (character as Human).GetCover();
                if (cover != null && cover.GetDestructibles().Count > 0)
                {
                    Destructible destructible = cover.GetDestructibles().FirstOrDefault();
                    if (destructible)
                    {
                        if (destructible is DestructibleObject)
                        {
                            return (destructible as DestructibleObject).GetRemainingElementsCenter() + Vector3.up * Util.PingPong(Time.time, 6f, -0.2f, 0.4f, true);
                        }

                        Vector3 center = character.Center();
                        Vector3 destructibleCenter = destructible.center;
                        destructibleCenter.y = center.y;
                        return center + (destructibleCenter - center) * Util.PingPong(Time.time, 6f, 0f, 1f, true);
                    }
                }
                else
                {
                    return character.PartialHeight(Util.PingPong(Time.time, 6f, 0.3f, 0.65f, true));
                }
            }

            return character.PartialHeight(0.7f);
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Most of these states derive from Standing, so statesMap sends animator state 1 for them;
    /// Exploding and MeleeAttack derive from Staying instead.
    /// </summary>
    protected class Standing : Staying
    {
    }

    protected class Exploding : Staying
    {
    }

    protected class Waiting : Standing
    {
    }

    protected class Stunned : Standing
    {
    }

    protected class PreShoot : Standing
    {
    }

    protected class Shoot : Standing
    {
    }

    protected class PostShoot : Standing
    {
    }

    protected class Scaning : Standing
    {
        /// <summary>
        /// The start and end neck rotations that LateUpdate lerps between during Scaning.
        /// </summary>
        public Quaternion startNeckRotation;
        public Quaternion endNeckRotation;
    }

    protected class Turning : Standing
    {
        /// <summary>
        /// LateUpdate adds to rotatedAngle each frame; TryTurningTowardsTarget stores
        /// initialDirection and differenceAngle.
        /// </summary>
        public Vector3 initialDirection;
        public Vector3 targetDirection;
        public float targetAngle;
        public int enterDirection;

        public float differenceAngle;
        public float rotatedAngle;

        public float blendDuration;
    }

    protected class MeleeAttack : Staying
    {
    }

    protected class Dropping : Jumping
    {
        /// <summary>
        /// Neck rotations captured at Dropping.End, with rotateTimer driving the lerp between them
        /// after landing.
        /// </summary>
        public Quaternion startNeckRotation;
        public Quaternion endNeckRotation;
        public float rotateTimer = 0.0f;

        public Dropping(Vector3 to) : base(to)
        {
        }
        public Dropping(Vector3 to, float upVelocity, float horVelocity) : base(to, upVelocity, horVelocity)
        {
        }
    }

    protected class MeleeJump : Jumping
    {
        /// <summary>
        /// isHurt sends the leap's end to cover, and the two rotations with rotateTimer turn the
        /// body during flight.
        /// </summary>
        public bool isHurt = false;
        public Quaternion startRotation;
        public Quaternion endRotation;
        public float rotateTimer = 0.0f;
        public MeleeJump(Vector3 to) : base(to)
        {
        }
    }

    protected class MovingToCover : Moving
    {
        /// <summary>
        /// OnUpdate measures arrival against position; cover is the cover this move belongs to,
        /// even when the move heads for the player.
        /// </summary>
        public Cover cover;
        public Vector3 position;
        public bool shootOMove;

        public bool movingBack;

        public MovingToCover(Cover cover, Vector3 position)
            : base(position, false, -1)
        {
            this.cover = cover;
            this.position = position;
            this.shootOMove = false;
        }
    }

    /// <summary>
    /// Writes the same accuracy settings, plus the mission's enemy accuracy modifier, to both
    /// weapons.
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

    public virtual void OnWeaponShot(){}

    /// <summary>
    /// The weapon argument is not used, so both guns follow one rule: firing is wanted and the aim
    /// blend is ready.
    /// </summary>
    public bool IsActuallyShooting(Weapon weapon)
    {
        return isShooting && procAimingReadyToShoot;
    }

    public Vector3 ShootingTo()
    {
        return shootingTo;
    }

    /// <summary>
    /// Any weapon other than the left one gets the right muzzle, and barrel is not used.
    /// </summary>
    public Transform GetMuzzle(Weapon weapon, int barrel)
    {
        return (weapon == mWeaponLeft) ? mMuzzleLeft.transform : mMuzzleRight.transform;
    }

    /// <summary>
    /// Always reports not being in cover.
    /// </summary>
    public bool IsInCover()
    {
        return false;
    }
}
