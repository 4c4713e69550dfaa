/*
 * Drives a flying enemy through a state machine of flight, hover, shoot and death states. Init and
 * PostInit set up movement, engine sound, weapons, effects and weak-spot colliders, then start a
 * first move. OnEnter chooses where to fly next between HKAerialPen nodes and builds a travel
 * path, or plans a timed PreShoot/Shoot/PostShoot cycle when the pen allows hovering and shooting.
 * OnUpdate steers along that path or orbits the pen, sets speed, roll and pitch, decides when the
 * weapons fire, and switches to a new pen after enough damage. ModifyDamage and OnHurt turn
 * weak-spot hits into part damage, smoke, stuns or a Blasting fall.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenmetor.SoundManager;
using UnityEngine;

/// <summary>
/// Implements IShooter so both attached weapons can ask it whether to fire, where to aim and which
/// muzzle to use.
/// </summary>
public class HunterKillerAerial : Character, IShooter
{

    // the weapon bone of the HKA Left and Right
    private GameObject muzzleLeft;
    private GameObject muzzleRight;

    // the attached weapon object of HKA Left and Right
    private Weapon weaponLeft;
    private Weapon weaponRight;



    // Rotation Speed in degree per second when rolling
    protected float mRollSpeed = 10f;

    // Rotation Speed in degree per second of propeller
    protected float mPropellerRotateSpeed = 20f;

    /// <summary>
    /// Cap for speed. Init sets it from data.speed, and OnUpdate switches it between floatingSpeed
    /// and data.speed while moving; DoRoll and DoPitch also scale by it.
    /// </summary>
    private float speedLimit = 20f;

    /// <summary>
    /// Speed cap used on HKAerialPath routes that allow shooting, so the craft drifts slowly while
    /// firing.
    /// </summary>
    private float floatingSpeed = 6f;

    /// <summary>
    /// Speed target while still far from the goal but not yet facing the aim direction. It is
    /// reached at half its value per second, so 5 units per second.
    /// </summary>
    private float rotatingSpeedLimit = 10f;

    /// <summary>
    /// Distance below which speed stops ramping and follows distance instead. OnUpdate resets it to
    /// 2 on shootable paths and 19 otherwise.
    /// </summary>
    private float decelRange = 19f;

    /// <summary>
    /// Inside decelRange, speed is set to distance / decelTime, so 4 units away gives speed 4.
    /// </summary>
    private float decelTime = 1f;

    /// <summary>
    /// Own speed value, copied to base.speed each frame and reset to 0 on entering Waiting.
    /// </summary>
    private float speed;

    /// <summary>
    /// Distance to the goal at which a move counts as arrived and Waiting is planned.
    /// </summary>
    private float pinRange = 0.5f;

    /// <summary>
    /// Health snapshot taken at the last target change. Damage taken since then, as a share of
    /// healthTotal, decides when to fly to a new pen.
    /// </summary>
    private float mHealthOnTargetChange;


    protected bool shootOnMove;

    /// <summary>
    /// Recomputed every update and returned by IsActuallyShooting to both weapons.
    /// </summary>
    protected bool isShooting;

    /// <summary>
    /// Aim point returned by ShootingTo(); refreshed from ShootingTo(mTarget) while firing.
    /// </summary>
    protected Vector3 shootingTo;

    // current attacking target player
    protected Character mTarget;

    // current residing locator
    protected HKAerialPen mCurrentPen;

    // Velocity (All Components 
    private Vector3 velocity;

    /// <summary>
    /// Set by the collision callbacks only while Dying. OnUpdate reads it to end the fall and then
    /// clears it.
    /// </summary>
    private bool collidedWithSomething;

    // The Engine Sound
    private ISoundEffectInstance _iEngineSound;

    // Effect Objects
    protected List<GameObject> mEffects;


    // last travel and pen used for escaping

    protected HdPath mLastEscapeTravelPath;

    /// <summary>
    /// Pen last escaped to without shooting. It is passed to GetRandomConnectorHkPen when the next
    /// connector pen is picked.
    /// </summary>
    protected HKAerialPen mLastEscapePen;

    // Weak spots
    private Collider[] _weakSpots;

    /// <summary>
    /// Number of damage events judged weak-spot hits; returned by GetWeakSpotHits.
    /// </summary>
    private int _weakSpotHits;

    /// <summary>
    /// Set by Scan with a 15 percent chance when explosive points are scanned.
    /// </summary>
    private bool _weakSpotIsExplosive;

    /// <summary>
    /// Damage multiplier for weak-spot hits; Scan replaces the default 3.
    /// </summary>
    private float _weakSpotDamageModifier = 3f;

    // Parts from HunterKillerData
    public Transform _leftPropeller;

    public Transform _rightPropeller;

    public Transform _backPropeller;

    public Transform _head;

    public Transform _leftWeapon;

    public Transform _rightWeapon;

    /// <summary>
    /// acceleration starts at 30 but Init replaces it with half of data.speed. mEffects is created
    /// here because SetEffects and OnDyingEffectsHandler add to it and Destroy walks it.
    /// </summary>
    public HunterKillerAerial(GameObject gameObject, LODObject characterPoolObject) : base(gameObject, characterPoolObject) 
	{
		acceleration = 30;
        mEffects = new List<GameObject>();
	}

    /// <summary>
    /// Common base of every state of this class. It derives from Character.Moving, so each of them
    /// also passes a "state is Moving" test.
    /// </summary>
    protected class Flying : Character.Moving
    {
        public Flying() : base(Vector3.zero)
        {
        }
    }

    /// <summary>
    /// Move state carrying the destination, an optional mid point, the facing directions and the
    /// path that OnUpdate follows.
    /// </summary>
    protected class MovingToCover : Flying
    {
        /// <summary>
        /// When set, OnEnter ignores pens and targets GetFlyAwayPosition instead.
        /// </summary>
        public bool flyAway;

        /// <summary>
        /// Set at construction but recomputed in OnEnter from the chosen path's CanShoot when
        /// moving between pens.
        /// </summary>
        public bool shootOnMove;

        public bool hasMidPoint;

        public Vector3 targetPosition;

        public Vector3 midPosition;

        public Vector3 midPointDirection;

        public Vector3 targetPointDirection;

        public HdPath travelPath;

        /// <summary>
        /// Progress along travelPath. It is fed to GetNextPointByTimeAndDistance and replaced with
        /// the returned value each frame; DoRoll eases the roll out once it passes 0.85.
        /// </summary>
        public float mTime = 0;

        public MovingToCover(bool shootOnMove)
        {
            this.shootOnMove = shootOnMove;
        }

        public MovingToCover(Vector3 position)
        {
            targetPosition = position;
        }
    }

    /// <summary>
    /// Stands in for the base Staying state (see Specify). Entering it decides whether to shoot
    /// from the pen or move on.
    /// </summary>
    protected class Waiting : Flying
    {
        public Waiting()
        {
        }
    }

    /// <summary>
    /// First step of the planned hover-and-shoot cycle; its duration comes from data.tPreShoot
    /// randomized by data.rPreShoot.
    /// </summary>
    protected class PreShoot : Flying
    {
        public PreShoot()
        {
        }
    }

    /// <summary>
    /// Firing phase of the cycle. Entering it plans damage output for both weapons.
    /// </summary>
    protected class Shoot : Flying
    {
        public Shoot()
        {
        }
    }

    /// <summary>
    /// Last phase of the cycle; a Waiting planned after it restarts the decision.
    /// </summary>
    protected class PostShoot : Flying
    {
        public PostShoot()
        {
        }
    }

    protected class Vanishing : Flying
    {
        public Vanishing()
        {
        }
    }

    /// <summary>
    /// Entered when the head part's HP reaches zero. OnUpdate forces Dead if it lasts more than 5
    /// seconds.
    /// </summary>
    protected class Blasting : Flying
    {
        public Blasting()
        {
        }
    }

    /// <summary>
    /// Entered by interrupt from OnHurt. Its duration is the stun time, extended by further
    /// stunning hits.
    /// </summary>
    protected class Stunned : Flying
    {
        public Stunned()
        {
        }
    }

    /// <summary>
    /// Same test as IsMovingToPlace; false when there is no state.
    /// </summary>
    public bool IsMovingToCover
    {
        get
        {
            return state != null && state is MovingToCover;
        }
    }

    /// <summary>
    /// The movement type is set before base.Init and gravity is cleared after it, so the controller
    /// moves without falling while alive.
    /// </summary>
    public override void Init(Hive.EnemyInfo newEnemyInfo)
    {
        _movementType = MovementType.CharController;

        base.Init(newEnemyInfo);

        affectedByGravity = Vector3.zero;

        _rotationSpeed = 80f;

        speedLimit = data.speed;
        // Acceleration is half the cap, so data.speed 20 gives 10 units per second squared;
        // OnUpdate keeps this ratio when it changes the cap.
        acceleration = speedLimit / 2f;

        Util.SetParentAndReset(new GameObject("LampGlowPos"), Util.FindChildInHierarchy(gameObject, "LocatorLaser"));

        // The effect handle is disposed when the using block ends. Only the spawned instance is
        // kept; PostInit starts it, Dying stops it and Destroy disposes it.
        using (ISoundEffect ise = SoundManager.Instance.GetEffect("HKA_Engine"))
        {
            if (ise != null)
            {
                _iEngineSound = ise.SpawnInstance();
			}
		}

        // The spawn pen is the first node; the first MovingToCover uses enemyInfo.firstPen to
        // enter the map.
        mCurrentPen = newEnemyInfo.firstPen as HKAerialPen;

		HdDebug.Assert(mCurrentPen != null , " no locator assigned ");

        mTarget = Hive.GetTargetPlayers(this, mTargetOverrridePercentage);

        // First move, not shooting on the way.
        states.Change(new MovingToCover(false));

        PostInit();

        // Rotor Stuff from HunterKillerData
        HunterKillerData hunterKillerData = this.gameObject.GetComponent<HunterKillerData>();

        _leftPropeller = hunterKillerData._leftPropeller.transform;

        _rightPropeller = hunterKillerData._rightPropeller.transform;

        _backPropeller = hunterKillerData._backPropeller.transform;

        _head = hunterKillerData._head.transform;

        _leftWeapon = hunterKillerData._leftWeapon.transform;

        _rightWeapon = hunterKillerData._rightWeapon.transform;

        // Index 0 is the left propeller, 1 the right propeller and 2 the head. GetWeakSpot returns
        // index 2. This order is independent of the body-part HP indices used in OnHurt.
        _weakSpots = new Collider[3];

        _weakSpots[0] = hunterKillerData._leftPropeller.GetComponent<Collider>();

        _weakSpots[1] = hunterKillerData._rightPropeller.GetComponent<Collider>();

        _weakSpots[2] = hunterKillerData._head.GetComponent<Collider>();

        _headCollider = _head.collider;
		// First snapshot for the damage-based target change in OnUpdate.
		mHealthOnTargetChange = health;
    }

    /// <summary>
    /// Runs after Init has chosen the first state. It starts the engine loop, attaches weapons and
    /// engine effects, and logs a tutorial step.
    /// </summary>
    protected override void PostInit()
    {
        base.PostInit();

        if (_iEngineSound != null)
        {
            _iEngineSound.Play();
        }

        // give weapons to the HunterKiller 
        GiveWeapons();

        // give effects to HunterKiller
        SetEffects();

        // Logged only while the tutorial runs in the mission with id "Tutorial02".
        if (Tutorial.IsRunning() && MissionManager.Instance.CurrentMissionData.id == "Tutorial02")
        {
            GameAnalytics.LogTutorialStepCompleted(Tutorial.Step.HKAerial);
        }
    }

    /// <summary>
    /// Attaches one engine effect to each of the three propeller effect points. The side ones are
    /// turned -90 degrees on X, and all three go into mEffects so Destroy removes them.
    /// </summary>
    protected virtual void SetEffects()
    {
        GameObject pump1 = Util.AttachInstantiated(Util.FindChildInHierarchy(gameObject, "Propeller_Left_Fx"), "Effects/Hk_EngineEffect_01");
        pump1.transform.localRotation  = Quaternion.Euler (-90,0,0);

        GameObject pump2 = Util.AttachInstantiated(Util.FindChildInHierarchy(gameObject, "Propeller_Right_Fx"), "Effects/Hk_EngineEffect_01");
        pump2.transform.localRotation = Quaternion.Euler(-90, 0, 0);

        GameObject pump3 = Util.AttachInstantiated(Util.FindChildInHierarchy(gameObject, "Propeller_Back_Fx"), "Effects/Hk_EngineEffect_01");

        mEffects.Add(pump1);
        mEffects.Add(pump2);
        mEffects.Add(pump3);

    }

    /// <summary>
    /// Uses "DroneGun" unless data.weapons is non-empty, in which case the first name in that list
    /// is used. Each barrel gets its own instance of the same weapon, parented to the barrel and
    /// owned by this shooter.
    /// </summary>
    protected virtual void GiveWeapons()
    {
        string weaponName = "DroneGun";
        if ( data.weapons != string.Empty)
        {
            List<string> weapons = Util.HumanListToList(data.weapons);
            weaponName = weapons[0];
        }

        muzzleLeft = Util.FindChildInHierarchy(gameObject, "barrel_left");
        muzzleRight = Util.FindChildInHierarchy(gameObject, "barrel_right");

        weaponLeft = Main.Instance.Data.weapons[weaponName].Create();
        Util.SetParentAndReset(weaponLeft.transform, muzzleLeft.transform);
        weaponLeft.SetOwner(this);

        weaponRight = Main.Instance.Data.weapons[weaponName].Create();
        Util.SetParentAndReset(weaponRight.transform, muzzleRight.transform);
        weaponRight.SetOwner(this);

    }

    /// <summary>
    /// The engine sound is stopped and disposed before the effects are removed. Effects already
    /// destroyed compare equal to null in Unity and are skipped.
    /// </summary>
    public override void Destroy()
    {
        if (_iEngineSound != null)
        {
            _iEngineSound.Stop();
            _iEngineSound.Dispose();
        }

        foreach (GameObject effect in mEffects)
        {
            if (effect != null)
            {
                UnityEngine.Object.Destroy(effect);
			}
        }

        base.Destroy();
    }

    /// <summary>
    /// Swaps the generic Staying state for Waiting so idle time runs through this class's pen
    /// logic. The test is an exact type match, so subclasses of Staying go to the base.
    /// </summary>
    protected override CharState Specify(CharState state)
    {
        if (state.GetType() == typeof(Staying))
        {
            return new Waiting();
        }
        else
        {
            return base.Specify(state);
        }
    }

    protected override void OnEnter(CharState state)
    {
        // Cleared on every state entry; OnUpdate decides again whether to fire.
        isShooting = false;

        // When entering waiting state we select the new point and move there
        if (state is Waiting && state.interrupted == false)
        {
            // Non-aggressive craft never shoot. They move to the next pen at once if it has no
            // wait time, otherwise they wait waitTime seconds first, and they die without a killer
            // when the pen has no free connectors. The return skips base.OnEnter.
            speed = 0;
            // if non-agrressive directly go to a new position
            if (isNonAggressive && states != null)
            {
                if (mCurrentPen != null && mCurrentPen.HasFreeConnectors())
                {
                    if (mCurrentPen.waitTime <= 0f)
                    {
                        states.Change(new MovingToCover(false));
                    }
                    else
                    {
                        state.duration = mCurrentPen.waitTime;
                        states.Plan(new MovingToCover(false));
                    }

                }
                else
                {
                    AutoDieWithOutKiller();
                }
                return;
            }
            else // asume targeted
            {
                // Aggressive craft at a pen that allows hovering and shooting plan PreShoot, Shoot
                // and PostShoot with randomized durations, then Waiting, so the decision repeats
                // after each cycle. Other pens make them move on, shooting on the way. Without a
                // current pen nothing is planned.
                if (mCurrentPen != null)
                {
                    // can shoot...
                    if (mCurrentPen.CanHoverAndShoot)
                    {
                        speedBase = 10f;

                        PreShoot preShootState = new PreShoot();
                        preShootState.duration = Util.ApplyRandomness(data.tPreShoot, data.rPreShoot);

                        Shoot shootState = new Shoot();
                        shootState.duration = Util.ApplyRandomness(data.tShoot, data.rShoot);

                        PostShoot postShootState = new PostShoot();
                        postShootState.duration = Util.ApplyRandomness(data.tPostShoot, data.rPostShoot);

                        states.Plan(new CharState[]{ preShootState, shootState, postShootState });

                        states.Plan(new Waiting() );
                    }
                    else
                    {
                        states.Change(new MovingToCover(!isNonAggressive));
                        return;
                    }
                }
            }
        }

        if (state is MovingToCover && state.interrupted == false)
        {
            MovingToCover mtc = state as MovingToCover;

            // Movement speed base for any move; hovering uses 10.
            speedBase = 25f;

            // Fly-away uses a direct generated path with no mid point and no shooting, and returns
            // before base.OnEnter.
            if (mtc.flyAway)
            {
               mtc.hasMidPoint = false;
               mtc.shootOnMove = false;
               mtc.targetPosition = GetFlyAwayPosition();
               mtc.travelPath = CreatePathToTravel(mtc);
               return;
            }
            else // for other
            {
                // First entry into the map: the position comes from the spawn pen. On arrival the
                // craft faces the target player, or its travel direction when there is none.
                // Clearing firstPen makes later moves go through connector pens.
                if (enemyInfo.firstPen != null)
                {

                    mCurrentPen = enemyInfo.firstPen as HKAerialPen;
                    // pick position from spawn pen

                    Vector3 targetPos = enemyInfo.firstPen.AddCharacterToFlyPen(this);

                    mtc.targetPosition = targetPos;

	                if( mTarget == null)
	                {
	                	mtc.targetPointDirection = (mtc.targetPosition - transform.position).normalized;
	                }
	                else
	                {
	                	mtc.targetPointDirection = (mTarget.transform.position - mtc.targetPosition).normalized;
	                }

                    mtc.hasMidPoint = false;

                    // this character enter the map
                    enemyInfo.firstPen = null;

                    mtc.travelPath = CreatePathToTravel(mtc);
                }
                else
                {
					// A later move: the craft leaves its pen, picks a random connected pen while
					// avoiding mLastEscapePen, and stays in Waiting when none is available.
					HdDebug.Assert(mCurrentPen != null, "  no current locator ");

                    // remove current character
                    mCurrentPen.RemoveCharacter(this);

                    // pick random
                    HKAerialPen pen = mCurrentPen.GetRandomConnectorHkPen(mLastEscapePen, mtc.shootOnMove);

                    if( pen == null)
                    {
                        // otherwise wait...
                        states.Change(new Waiting());
                        return;
                    }

                    // record the pen escaped from 
                    if(mtc.shootOnMove == false)
                    {
                        mLastEscapePen = pen;
                    }

                    bool isTargetMid = pen.CanHoverAndShoot;

                    bool isCurrentMid = mCurrentPen.CanHoverAndShoot;

                    Vector3 picked = pen.AddCharacterToFlyPen(this);

                    mtc.targetPosition = picked;

                    // The path bends through a mid point chosen from the player's position and
                    // whether each end pen is a hover-and-shoot pen.
                    mtc.midPosition = GetMidPosition(picked,isCurrentMid,isTargetMid);

                    mtc.midPointDirection = (mtc.midPosition - transform.position).normalized;

                    mtc.targetPointDirection = (mtc.targetPosition - mtc.midPosition).normalized;

                    mtc.hasMidPoint = true;

                    mtc.travelPath = CreatePathToTravelByPaths(mtc, pen);
					
                    // The chosen path decides shootOnMove, whatever the constructor set. When the
                    // target pen allows neither moving nor hovering fire, the path is kept as
                    // mLastEscapeTravelPath and handed to GetPathToTargetPen on the next move.
                    if(mtc.travelPath is HKAerialPath && (mtc.travelPath as HKAerialPath).CanShoot )
                    {
                        mtc.shootOnMove = !isNonAggressive;
                    }
                    else
                    {
                        mtc.shootOnMove = false;
                        if (pen.CanMoveAndShoot == false && pen.CanHoverAndShoot == false)
                        {
                            mLastEscapeTravelPath = mtc.travelPath;
                        }
                    }
                    mCurrentPen = pen;

                    // then this has touchpoint
                    if(mtc.shootOnMove )
                    {
                        // Damage for one move-and-shoot. With tPostShoot 1, tCovered 2, tPreShoot
                        // 1, tShoot 2 and dps 10, capacity is 60, and the shot damage is min(30,
                        // plannedDamage).
                        float remainingDamage = plannedDamage;

                        float moveAndShootDuration = data.tPostShoot + data.tCovered + data.tPreShoot + data.tShoot;
                        float estimedDamageCapacity = data.dps * moveAndShootDuration;
                        float sdam = Mathf.Min(estimedDamageCapacity * 0.5f, remainingDamage);



                        PlanShooting( estimedDamageCapacity , sdam , weaponLeft , weaponRight );

                        if( mTarget == null )
                        {
                            mTarget = Hive.GetTargetPlayers(this, mTargetOverrridePercentage);
                        }

                        shootingTo = ShootingTo(mTarget);
                    }

                }
               
            }
        }

        // Runs only when the last hit actually stunned; the state lasts the stun time.
        if (state is Stunned && lastDamageInfo.stunned)
        {
            state.duration = lastDamageInfo.stunTime;
            OnEmpStun(lastDamageInfo.stunTime);
        }

        if (state is PreShoot && state.interrupted == false)
        {
            isShooting = false;
        }

        // The first Shoot (none in history yet) budgets 3 + tPreShoot + tShoot seconds; later ones
        // a full cycle. With tPreShoot 1 and tShoot 2 that is 6 seconds, and dps 10 gives capacity
        // 60 and at most 30 damage.
        if (state is Shoot && state.interrupted == false)
        {
            float remainingDamage = plannedDamage;
            float duration;
            if (Util.FirstOfType<Shoot, FullState>(states.xhistory) == null)
            {
                duration = 3f + data.tPreShoot + data.tShoot;
            }
            else
            {
                duration = data.tPostShoot + data.tCovered + data.tPreShoot + data.tShoot;
            }

            float estimedDamageCapacity = data.dps * duration;
            float sdam = Mathf.Min(estimedDamageCapacity * 0.5f, remainingDamage);
            PlanShooting(estimedDamageCapacity, sdam , weaponLeft, weaponRight);
        }

        // The target is dropped and the engine stopped; disposal waits for Destroy.
        if (state is Dying)
        {
            mTarget = null;
            if (_iEngineSound != null)
            {
                _iEngineSound.Stop();
            }
        }

        // Part smokes are removed. Aggressive craft also leave a detached death effect whose
        // MiniScript callback destroys it, play an explosion sound, shake the camera and deal area
        // damage around Center() to every character the predicate accepts, which is all of them.
        if (state is Dead)
        {
			if( mHeadDyingSmoke != null ) { UnityEngine.Object.Destroy( mHeadDyingSmoke );}
			if( mLeftDyingSmoke != null ) { UnityEngine.Object.Destroy( mLeftDyingSmoke );}
            if (mRightDyingSmoke != null) { UnityEngine.Object.Destroy(mRightDyingSmoke); }

            if(isNonAggressive == false )
            {
                GameObject dyingSmoke = (this.CharacterData as HunterKillerData).deathEffect;
                if (dyingSmoke != null)
                {
                    Util.SetParent(Util.AttachInstantiated(transform.gameObject, dyingSmoke), null).AddComponent<MiniScript>().Charge(3f, null, null, null, (MiniScript s) =>
                    {
                        UnityEngine.Object.Destroy(s.gameObject);
                    }
                    );
                }


                using (ISoundEffect ise = SoundManager.Instance.GetEffect("Gre_explosion"))
                {
                    if (ise != null)
                    {
                        ise.Play(transform.position);
                    }
                }
                Scene.Camera.Shake(1f, 0.1f, 50f, 3f);
                Util.ExplosionDealsDamage(10f, 0, 0.1f, WeaponData.AmmoType.Jacketed, Center(), 3f, 0f, this, null, 100f, (Character c) => true, null, false);
            }
        }

        base.OnEnter(state);
    }

    /// <summary>
    /// Each frame while alive: choose a goal point, set speed from distance and aim, roll and turn,
    /// end timed states, check the damage threshold and aim the weapons. After death it applies the
    /// falling motion.
    /// </summary>
    protected override void OnUpdate(CharState state)
    {
        if (state is Alive)
        {
            bool canShoot = true;

            // A missing or dead target is replaced before the facing direction is chosen.
            if (mTarget == null || mTarget.IsNotAlive())
            {
                mTarget = Hive.GetTargetPlayers(this, mTargetOverrridePercentage);
            }

            // The craft faces forward by default and faces the target's center when aggressive and
            // a target exists.
            Vector3 fpos = transform.forward;

            if ( mTarget != null && isNonAggressive == false )
            {
                Vector3 targetDir = mTarget.Center() - transform.position;
                fpos = targetDir.normalized;
            }

            // Distance to the current goal; compared with decelRange and pinRange below.
            float usedDecelRange = 0f;

            if (state is MovingToCover)
            {
                MovingToCover mtc = state as MovingToCover;

                // The timer gives the firing rhythm while moving. Firing is allowed while it is at
                // or above 0, and past tShoot it jumps to -(tPreShoot + tPostShoot). With tShoot
                // 2, tPreShoot 1 and tPostShoot 1 that is 2 seconds of fire and 2 seconds of
                // pause.
                mMoveShootTimer += Time.deltaTime;

                Vector3 vectorToTarget = mtc.targetPosition - transform.position;

                usedDecelRange = vectorToTarget.magnitude;

                // Distance this frame at the current speed; the path advances its point by this
                // amount.
                float mSpeedTillNow = speed * Time.deltaTime;

                float mTime = mtc.mTime;
                // calculate the travel point

                float rTime;
                // The returned progress is stored in mtc.mTime so the next frame continues from
                // there.
                Vector3 nextPoint = mtc.travelPath.GetNextPointByTimeAndDistance(transform.position, mTime , mSpeedTillNow , out rTime);

				mtc.mTime = rTime;

                direction = (nextPoint - transform.position).normalized;

                // only look positions controlled by AI
                if (mtc.shootOnMove == false)
                {
                    fpos = direction;
                }

                isShooting = Scene.WarStateEnabled && mtc.shootOnMove && mTarget != null && mMoveShootTimer >= 0;

                if (mMoveShootTimer > data.tShoot)
                {
                    mMoveShootTimer = (data.tPreShoot + data.tPostShoot) * (-1f);
                }

                // if it's flyable, then float around, otherwise, fly nomally


                if (mtc.travelPath is HKAerialPath && (mtc.travelPath as HKAerialPath).CanShoot)
                {
                    canShoot = true;

                    speedLimit = floatingSpeed;

                    decelRange = 2f;
                }
                else
                {

                    canShoot = false;

                    speedLimit = data.speed;

                    decelRange = 19f;
                }

                acceleration = speedLimit / 2f;
            }
            else
            {
                // While stunned the craft rocks around its forward axis, flipping direction as the
                // sine changes sign. It does not fire, and the state ends when its progress
                // reaches 1.
                if (state is Stunned)
                {
                    this.transform.RotateAround(transform.forward, ( Mathf.Sin( 1000 / 180f * Mathf.PI * state.time * 2.5f ) > 0 ? 1 : -1) * 2 * Time.deltaTime );

                    isShooting = false;

                    if (state.progress >= 1)
                    {
                        states.Done();
                        return;
                    }

                }
                else
                {
                    // keep on a small circle 
                   
                    float pulseFactor = Mathf.Abs(GetHashCode())* 677 % 100/ 100f;

                    // The orbit for hover states is a figure-eight around the pen: x = radius *
                    // cos(a), z = radius / 2 * sin(2a), and y bobs by sin(2a). The hash code gives
                    // each instance its own phase, period length and direction. The radius is
                    // (scale.x + scale.y) / 2.5, so a pen scaled 5 by 5 gives 4.
                    Vector3 sc = mCurrentPen.transform.localScale;

                    float radius = (sc.x + mCurrentPen.transform.localScale.y) / 2.5f;

                    float period = (Mathf.Abs(GetHashCode())%2 == 0 ? 1 : -1 ) * 10 * (1f + pulseFactor * 0.7f);

                    float progressingAngle =(Time.time / period) * 2 * Mathf.PI;

                    float startingAngle = pulseFactor * 2 * Mathf.PI;

                    Vector3 targetPoint = mCurrentPen.transform.position + new Vector3(radius * Mathf.Cos( progressingAngle + startingAngle), Mathf.Sin(2*progressingAngle + startingAngle), radius/2f *  Mathf.Sin(2 *progressingAngle + startingAngle));

                    Vector3 targetVector = targetPoint - transform.position;
                    usedDecelRange = targetVector.magnitude;

                    direction = targetVector.normalized;

                    Debug.DrawLine(transform.position, targetPoint, Color.white);

                    // shoot around a circle at the pen

                    isShooting = state is Shoot && mTarget!=null;
                }
            }

            // Blue shows the current facing, red the wanted one.
            Debug.DrawLine(transform.position, transform.position + 10 * transform.forward, Color.blue);
            Debug.DrawLine(transform.position, transform.position + 10*fpos, Color.red);

            Vector3 fwd = transform.forward;
            Vector3 dd = fpos;
            dd.y = 0f;
            fwd.y = 0f;

            // Firing requires horizontal facing within about 20 degrees of the aim, since 0.94 is
            // roughly cos 20°.
            bool isAiming = Vector3.Dot(fwd.normalized, dd.normalized) > 0.94f;

            isShooting &= isAiming;


            // the decelerate position 
            bool isAccelerating = usedDecelRange > decelRange;

            if (isAccelerating)
            {
                if (isAiming)
                {
                    speed = Mathf.MoveTowards(speed, speedLimit, acceleration * Time.deltaTime);
                }
                else
                {
                    speed = Mathf.MoveTowards(speed, rotatingSpeedLimit , rotatingSpeedLimit/2 * Time.deltaTime);
                }
            }
            else
            {
                speed = Mathf.MoveTowards(speed, usedDecelRange / decelTime, float.MaxValue);

                if (usedDecelRange <= pinRange && !(state is Blasting) && !(state is Stunned) && !(state is Waiting) )
                {
                    Waiting ws = new Waiting();

					states.Plan(ws);

                    states.Done();

                    return;
                }
            }


            // rotation precess
            // Rotate towards direction

            // Roll propeller and body to 
            base.speed = speed;

            DoRoll(fpos);
            DoPitch();


            // Pitch and roll come from DoPitch and DoRoll, and yaw from the facing direction. The
            // turn per frame is limited by _rotationSpeed, which Init sets to 80.
            Quaternion rotation = Quaternion.Euler(mAngleX, Quaternion.LookRotation(fpos).eulerAngles.y, mAngleZ);

            transform.rotation = Util.MoveTowards(transform.rotation, rotation, _rotationSpeed * Time.deltaTime);


            // just loop if 
            if ( state is PreShoot || state is Shoot || state is PostShoot || state is Waiting)
            {
                canShoot = true;
                if (state.progress >= 1)
                {
                    states.Done();
                    return;
                }
            }

            // if canshoot, check hp to see if we should trigger target change

            if (canShoot && !(state is Stunned))
            {
                float pHpTakehitComparedToMax = ( mHealthOnTargetChange - health)/healthTotal;

                if (pHpTakehitComparedToMax * 100f >= data.percentageDamageToChangeTarget)
                {
                    states.Change(new MovingToCover(false));

                    mHealthOnTargetChange = health;

                    return;
                }
            }

			// if is dying but stuck somewhere, then backup plan revenue after 5s ... 
			if( state is Blasting && state.time > 5) 
			{
				if( mCurrentPen != null )
				{
					mCurrentPen.RemoveCharacter( this );
				}
				
				states.Change( new Dead() );
			}


            // The last factor is sqrt(1 - progress), so accuracy tightens as the state runs:
            // progress 0.75 gives 0.5. Every state of this class derives from Moving, so the
            // shoot-on-move penalty branch is the one used here.
            if(isShooting && mTarget != null )
            {
                shootingTo = ShootingTo(mTarget);
                // correct shooting to actual aim 
                SetAccuracy(1,state is Moving ?  EnemyOption.shootOnMoveAccuracyPenalty : 2f , Mathf.Pow( Mathf.Max( 0 , (1 - state.progress)) , 0.5f));
            }

            if (_iEngineSound != null)
            {
                _iEngineSound.position = transform.position;
            }


        }

        // The fall lasts until a collision is flagged, which finishes Dying. Until then the craft
        // spins 45 degrees per second around an axis from Util.InCircle and falls with a fifth of
        // gravity added to velocity each second. The capsule is enabled so collisions can end the
        // fall.
        if (state is NotAlive)
        {
            
            // Solution until a good dying animation
            // When no ragdoll is put on HKA the drop it the most similar to giving more gravity to the following code
            // When ragdolled, this block updates also the ragdoll position.
            if (state is Dying && collidedWithSomething)
            {
                states.Done();
                collidedWithSomething = false;
                return;
            }
            else
            {
                if (state is Dying)
                {
                    transform.rotation = Quaternion.AngleAxis(Time.deltaTime * 45f, Util.InCircle(Util.ZeroY(transform.position).magnitude / 0.5f % 360f)) * transform.rotation;
                }
                _capsuleCollider.enabled = true;
                velocity += 0.2f * Physics.gravity * Time.deltaTime;
                transform.position += velocity * Time.deltaTime;
            }

        }

        base.OnUpdate(state);
    }

    /// <summary>
    /// Frees the pen slot before the ragdoll starts.
    /// </summary>
    protected override void OnDying()
    {
		if( mCurrentPen != null )
		{
			mCurrentPen.RemoveCharacter( this );
		}
		
		ActivateRagdoll(Vector3.zero, 0f, string.Empty);

        base.OnDying();
    }

    /// <summary>
    /// Both weapons get the same modifiers, plus the current mission's enemy accuracy modifier.
    /// </summary>
    private void SetAccuracy(float multiplier, float additive, float postMultiplier)
    {
        weaponLeft.accuracyMod = multiplier;
        weaponLeft.accuracyAdd = additive;
        weaponLeft.accuracyPostMod = postMultiplier;
        weaponLeft.missionspecificAccuracyMod = MissionManager.Instance.CurrentMission.EnemyAccuracyModifier;

        weaponRight.accuracyMod = multiplier;
        weaponRight.accuracyAdd = additive;
        weaponRight.accuracyPostMod = postMultiplier;
        weaponRight.missionspecificAccuracyMod = MissionManager.Instance.CurrentMission.EnemyAccuracyModifier;
    }

    /// <summary>
    /// Picks where to aim at a character. Against a human in cover with destructibles, a
    /// DestructibleObject is aimed at its remaining elements, bobbing up and down over time. Any
    /// other destructible gets a sweep between the character's center and the destructible at the
    /// character's height. Otherwise the aim moves between 30 and 65 percent of the character's
    /// partial height. A null character gives Vector3.zero.
    /// </summary>
    private Vector3 ShootingTo(Character character)
    {
        if (character != null)
        {
            Cover cover = null;
            if (character is Human && ((character as Human).IsCoveredIn()))
            {
                cover = (character as Human).GetCover();
                if (cover != null && cover.GetDestructibles().Count > 0)
                {
                    Destructible destructible = cover.GetDestructibles().FirstOrDefault();
                    if (destructible)
                    {
                        if (destructible is DestructibleObject)
                        {
                            return (destructible as DestructibleObject).GetRemainingElementsCenter() + Vector3.up * Util.PingPong(Time.time, 6, -0.2f, 0.4f, true);
                        }
                        else
                        {
                            Vector3 mcenter = character.Center();
                            Vector3 tcenter = destructible.center;
                            tcenter.y = mcenter.y;

                            return mcenter + (tcenter - mcenter) * Util.PingPong(Time.time, 6, 0, 1, true);
                        }
                    }
                }
                else
                {
                    return character.PartialHeight(Util.PingPong(Time.time, 6, 0.3f, 0.65f, true));
                }
            }
            return character.PartialHeight(Util.PingPong(Time.time, 6, 0.3f, 0.65f, true));
        }
        else
        {
            return Vector3.zero;
        }
    }

    /// <summary>
    /// Only aggressive craft get the blast and smoke. Both go into mEffects so Destroy can remove
    /// them; the blast also removes itself through its MiniScript callback.
    /// </summary>
    protected override void OnDyingEffectsHandler()
    {
        if ( isNonAggressive == false )
        {
            GameObject dyingSmoke = Util.AttachInstantiated(this.gameObject, "FxExplosion_HKAerial_MiniBlast_Updated");

            dyingSmoke.AddComponent<MiniScript>().Charge(3f, null, null, null, (MiniScript s) =>
            {
                UnityEngine.Object.Destroy(s.gameObject);
            }
            );

            GameObject dyingSmoke2 = Util.AttachInstantiated(this.gameObject, "DroneDying");

            mEffects.Add(dyingSmoke);
            mEffects.Add(dyingSmoke2);

            using (ISoundEffect ise = SoundManager.Instance.GetEffect("HKA_explosion"))
            {
                if (ise != null)
                {
                    ise.Play(transform.position);
                }
            }
        }
        

    }

    /// <summary>
    /// Full capsule height, twice its vertical extent.
    /// </summary>
    public override float Height()
    {
        return _capsuleCollider.bounds.extents.y * 2f;
    }

    /// <summary>
    /// Routes owned by pens only lose the points added for this trip, so they can be used again.
    /// Generated paths are destroyed with their GameObject. Leaving Stunned ends the EMP stun.
    /// </summary>
    protected override void OnLeave(CharState state)
    {


        if (state is MovingToCover && state.interrupted == false)
        {
            MovingToCover mtc = state as MovingToCover;
            if (mtc.travelPath != null)
            {

                if (mtc.travelPath is HKAerialPath)
                {
                    // keep the first point 
                    mtc.travelPath.RemoveAddedPathPoints();
                }
                else
                {
                    UnityEngine.Object.Destroy(mtc.travelPath.gameObject);
                }
            }
        }

        if (state is Stunned)
        {
            OnEmpStunFinish();
        }

        base.OnLeave(state);
    }

    /// <summary>
    /// Tilts the propellers by speed: 45 * speed / speedLimit, so speed 10 with cap 20 gives 22.5
    /// degrees.
    /// </summary>
    private void DoRoll(Vector3 targetDirection)
    {
        float rightAngle = 45f * speed / speedLimit;
        float leftAngle = rightAngle;

        MovingToCover mtc = (state as MovingToCover);

        // On a non-shooting move the roll leans into the turn: 40 * clamp(-angle / 10) scaled by
        // (0.9 - mTime). An angle of -5 at mTime 0.4 gives 20 * 0.5 = 10 degrees. From mTime 0.85
        // on the roll levels out.
        if (mtc != null && mtc.shootOnMove == false) // ease out, as though it's flying to target 
        {
            targetDirection.y = 0f;
            Vector3 fwd = this.transform.forward;
            fwd.y = 0f;

            float angle = Firearm.GetAngle(fwd, targetDirection, Vector3.up);

            float targetRollAngle = 40 * Mathf.Clamp(-angle / 10f, -1, 1);

            if (mtc.mTime < 0.85f)
            {
                mAngleZ = Mathf.MoveTowards(mAngleZ, targetRollAngle * (0.9f - mtc.mTime), mRollSpeed * 2 * Time.deltaTime);
            }
            else
            {
                mAngleZ = Mathf.MoveTowards(mAngleZ, 0, mRollSpeed * 2 * Time.deltaTime);
            }

        }
        else
        {
            // Otherwise the roll follows the sign of cross.y, up to speed * 15 degrees (at most
            // 25, or 5 when non-aggressive). Inside the ±0.1 band it returns to level.
            Vector3 cross = Vector3.Cross(transform.forward, direction);

            float rollMax = Mathf.Clamp(speed * 15f, 0f, 25f);

            if (isNonAggressive)
            {
                rollMax = 5f;
            }

            if (cross.y > 0.1f)
            {
                mAngleZ = Mathf.MoveTowards(mAngleZ, rollMax, mRollSpeed * Time.deltaTime);
            }
            else if (cross.y < -0.1f)
            {
                mAngleZ = Mathf.MoveTowards(mAngleZ, -rollMax, mRollSpeed * Time.deltaTime);
            }
            else
            {
                mAngleZ = Mathf.MoveTowards(mAngleZ, 0f, mRollSpeed * Time.deltaTime);
            }
        }

        // With a positive roll the right propeller tilts less: mAngleZ 10 and rightAngle 22.5 give
        // 17.5.
        if (mAngleZ < 0f)
        {
            leftAngle = Mathf.Clamp(leftAngle - (mAngleZ / 2f), 0f, leftAngle);
        }
        else
        {
            rightAngle = Mathf.Clamp(rightAngle - (mAngleZ / 2f), 0f, rightAngle);
        }

        // Rotate propeller
        mLeftPropellerAngle = Mathf.MoveTowards(mLeftPropellerAngle, leftAngle, mPropellerRotateSpeed * Time.deltaTime);
        mRightPropellerAngle = Mathf.MoveTowards(mRightPropellerAngle, rightAngle, mPropellerRotateSpeed * Time.deltaTime);

        _leftPropeller.transform.localRotation = Quaternion.Euler(mLeftPropellerAngle, 0f, 0f);

        _rightPropeller.transform.localRotation = Quaternion.Euler(mRightPropellerAngle, 0f, 0f);
    }

    /// <summary>
    /// Nose-down pitch grows with speed up to 5 degrees at the speed cap and approaches that target
    /// at mRollSpeed degrees per second.
    /// </summary>
    private void DoPitch()
    {
        // Apply Pitch
        mAngleX = Mathf.MoveTowards(mAngleX, 5f * Mathf.Clamp01(speed / speedLimit), mRollSpeed * Time.deltaTime);

        // Draws the result of X-Axis rotation 
        Debug.DrawLine(transform.position, transform.position + 5 * transform.right, Color.magenta);

    }


    /// <summary>
    /// Euler angles for the body's pitch and roll and the current propeller tilts. DoPitch and
    /// DoRoll ease them each frame.
    /// </summary>
    protected float mAngleX = 0;
    protected float mAngleY = 0;
    protected float mAngleZ = 0;
    protected float mLeftPropellerAngle = 0;
    protected float mRightPropellerAngle = 0f;

    /// <summary>
    /// Move-and-shoot rhythm timer; see OnUpdate.
    /// </summary>
    private float mMoveShootTimer = 0;


    public virtual void OnWeaponShot()
    {

    }


    /// <summary>
    /// Smoke per destroyed part. The null checks in OnHurt attach each one at most once; entering
    /// Dead destroys them.
    /// </summary>
    GameObject mHeadDyingSmoke;

    GameObject mLeftDyingSmoke;

    GameObject mRightDyingSmoke;



    /// <summary>
    /// Both weapons fire or hold together.
    /// </summary>
    public bool IsActuallyShooting(Weapon weapon)
    {
        return isShooting;
    }

    public Vector3 ShootingTo()
    {
        return shootingTo;
    }


    /// <summary>
    /// weaponLeft uses the left barrel and any other weapon the right one; the barrel index is
    /// ignored.
    /// </summary>
    public Transform GetMuzzle(Weapon weapon, int barrel)
    {
        return (weapon == weaponLeft ? muzzleLeft : muzzleRight).transform;
    }

    public bool IsInCover()
    {
        return false;
    }

    public bool IsMovingToPlace()
    {
        return state is MovingToCover;
    }

    /// <summary>
    /// Only aggressive craft react. Body-part index 0 is the head, which triggers Blasting and head
    /// smoke. Indices 1 and 2 are the propellers, which only add smoke. Stunning hits extend a
    /// running stun or interrupt into a new one.
    /// </summary>
    protected override void OnHurt()
    {
       if( isNonAggressive == false )
       {
            HunterKillerData data = this.CharacterData as HunterKillerData;

            /* Head - 0 */
            if (!(state is Blasting) && mAllBodyPartsCurrentHP[0] <= 0 && mHeadDyingSmoke == null)
            {
                // head smoke and shoot to stupid
                mCurrentPen.RemoveCharacter(this);
                states.Change(new Blasting());

                GameObject dyingSmoke = data._dyingSmoke;

                if ( dyingSmoke != null )
                {
                    mHeadDyingSmoke = Util.AttachInstantiated(_head.gameObject, dyingSmoke);
                }
            }

            /* Left Propeller - 1 */
            if (mAllBodyPartsCurrentHP[1] <= 0 && mLeftDyingSmoke == null)
            {
                // left propeller smoke
                GameObject dyingSmoke = data._dyingSmoke;

                if ( dyingSmoke != null )
                {
                    mLeftDyingSmoke = Util.AttachInstantiated(data._leftSmokePoint.gameObject, dyingSmoke);
                }
            }

            /* Right Propeller - 2 */
            if (mAllBodyPartsCurrentHP[2] <= 0 && mRightDyingSmoke == null)
            {
                // right propeller smoke
                GameObject dyingSmoke = (this.CharacterData as HunterKillerData)._dyingSmoke;

                if ( dyingSmoke != null )
                {
                    mRightDyingSmoke = Util.AttachInstantiated(data._rightSmokePoint.gameObject, dyingSmoke);
                }
            }

            if (CanBeStunned(lastDamageInfo) && lastDamageInfo.stunned)
            {
                if (state is Stunned)
                {
                    state.duration += lastDamageInfo.stunTime;
                }
                else
                {
                    states.Interrupt(new Stunned());
                }
            }
       }
        

        base.OnHurt();
    }

    /// <summary>
    /// isNonAggressive is cleared first so entering Dead plays the explosion, sound and area
    /// damage.
    /// </summary>
    public void BlastAndExplode()
    {
		if( mCurrentPen != null )
		{
			mCurrentPen.RemoveCharacter( this );
		}
		isNonAggressive = false;
        states.Change(new Dead());
    }

    protected override float GetDyingDuration()
    {
        return 5f;
    }

    /// <summary>
    /// True when a Shoot is still planned or is the first entry of the state history.
    /// </summary>
    public bool WillShoot()
    {

        return Util.FirstOfType<Shoot, FullState>(states.xplan) != null || Util.FirstOfType<Shoot, FullState>(states.xhistory.Take(1)) != null;
    }
    
    #region Weakspot Scanning

    /// <summary>
    /// Runs once per craft; later scans are ignored.
    /// </summary>
    public override void Scan(float damageModifier, bool scanExplosivePoints)
    {
        if (IsScanned())
        {
            return;
        }

        _weakSpotDamageModifier = damageModifier;

        if (scanExplosivePoints && Util.Chance(15f))
        {
            _weakSpotIsExplosive = true;
        }

        base.Scan(damageModifier, scanExplosivePoints);
    }
    
    /// <summary>
    /// progressToTop 1 reaches the vertical extent above the pivot, which is half of Height().
    /// </summary>
    public override Vector3 PartialHeight(float progressToTop)
    {
        return transform.position + Vector3.up * _capsuleCollider.bounds.extents.y * progressToTop;
    }

    public override Collider GetWeakSpot()
    {
        return _weakSpots[2];
    }

    public override int GetWeakSpotHits()
    {
        return _weakSpotHits;
    }

    public override bool WeakSpotIsExplosive()
    {
        return _weakSpotIsExplosive;
    }
        
    /// <summary>
    /// Non-aggressive craft take no damage. The min-health floor is applied before the weak-spot
    /// multiplier. Example: healthTotal 100, minHealthPercent 0.2, health 30 and damage 25 give 30
    /// - 20 = 10 damage.
    /// </summary>
    protected override float ModifyDamage(float damage, DamageInfo info)
    {
        if (IsNonAggressive())
        {
            return 0f;
        }

        damage = ModifyDamageBasedOnPerks(damage, info);
        damage = ModifyDamageBasedOnRange(damage, info);

        if (minHealthPercent != 0f && health - damage < minHealthPercent * healthTotal)
        {
            damage = health - minHealthPercent * healthTotal;
        }

        if (info is HitInfo)
        {
            HitInfo hitInfo = info as HitInfo;
            if (hitInfo.hitObject)
            {
                // A hit near any of the three part colliders counts as a weak spot.
                bool isWeakSpot = IsWeakSpotHit(_weakSpots[0], hitInfo.hitPoint, 20f) ||
                                  IsWeakSpotHit(_weakSpots[1], hitInfo.hitPoint, 20f) ||
                                  IsWeakSpotHit(_weakSpots[2], hitInfo.hitPoint, 20f);

                if (isWeakSpot)
                {
                    damage *= _weakSpotDamageModifier;
                    ++_weakSpotHits;
                    ++Main.Instance.Statistics.missionStatistics.weakSpotHits;

                    Scene.EffectsManager.PlayCachedSound("weak_spot", new Vector3(0.0f, 0.0f, 0.0f));
                    if (_status != null)
                    {
                        _status.ReportQuick(UIUtil.ToNGUIString(Color.red) + Singleton<HdLocalizationManager>.Instance.Localize("Critical Hit!"));
                    }
					
					// Only weak-spot hits lower part HP; the part index comes from the
					// DismembermentObject type. A part already at zero is left unchanged.
					DismembermentObject part = hitInfo.hitObject.GetComponent<DismembermentObject>();
                    if (part != null)
                    {
                        int partIndex = (int)part.mType;
                        if (mAllBodyPartsCurrentHP[partIndex] > 0)
                        {
                            mAllBodyPartsCurrentHP[partIndex] -= damage;
                        }
                    }
                }
            }
        }

        return damage;
    }

    #endregion

    public override void OnControllerColliderHit(ControllerColliderHit hit)
    {
        // Obstacles and hittable objects stop blocking the capsule after first contact. While
        // Dying, any contact flags the fall as finished.
        if ((1 << hit.collider.gameObject.layer & (Const.MaskObstacles | Const.MaskAllHitable)) != 0)
        {
            Physics.IgnoreCollision(_capsuleCollider, hit.collider);
        }

        if (state is Dying)
        {
            collidedWithSomething = true;
        }
    }

    /// <summary>
    /// Physics collisions end the fall the same way.
    /// </summary>
    public override void OnCollisionEnter(Collision collision)
    {
        if (state is Dying)
        {
            collidedWithSomething = true;
        }
    }



    // travel and the target pen for a moving to 

    private HdPath CreatePathToTravelByPaths(MovingToCover moving, HKAerialPen targetPen)
    {
        // if no curren pen, ^
        if (mCurrentPen == null)
        {
            return CreatePathToTravel(moving);
        }

        // Prefers the pen network's route to the target pen, with the last escape path passed
        // along. It falls back to a generated path when no route exists.
        HKAerialPath pathToTarget = mCurrentPen.GetPathToTargetPen(mLastEscapeTravelPath as HKAerialPath, targetPen);

        if (pathToTarget == null) // no direct path to target, get back to our default :)
        {
            return CreatePathToTravel(moving);
        }

        // Add two points at starting and end
        pathToTarget.AddPathPoint(transform.position, transform.forward, 3f, "__0");

        // The current position and the destination are added as end points, and the route is
        // rebuilt. OnLeave removes these added points again.
        pathToTarget.AddPathPoint(moving.targetPosition, moving.targetPointDirection, 1f, "zend", true);

        pathToTarget.Init();

        return pathToTarget;
    }

    /// <summary>
    /// Builds a throwaway path from here to the destination, through the mid point when there is
    /// one. Control lengths are dist/4 at the start (dist/5 with a mid point), dist/4 at the mid
    /// point and dist/5 at the end, so dist 20 gives 5 and 4.
    /// </summary>
    private HdPath CreatePathToTravel(MovingToCover moving)
    {
        float dist = Vector3.Distance(transform.position, moving.targetPosition);

        GameObject pathGo = new GameObject("Path");

        HdPath path = pathGo.AddComponent<HdPath>();

        GameObject pt1Go = new GameObject("point1");

        HdPathPoint pt1 = pt1Go.AddComponent<HdPathPoint>();

        pt1Go.transform.parent = path.transform;

        pt1Go.transform.position = transform.position;

		if( moving.hasMidPoint == false)
		{
        	pt1.SetControlPointsMagnitudeAndDirection(dist/4f , moving.targetPointDirection);
		}
		else
		{
			pt1.SetControlPointsMagnitudeAndDirection(dist/5f , moving.midPointDirection);
		}
        GameObject pt2Go = null;

        HdPathPoint pt2 = null;

        if (moving.hasMidPoint == true )
        {
            pt2Go = new GameObject("point2");

            pt2 = pt2Go.AddComponent<HdPathPoint>();

            pt2Go.transform.parent = path.transform;

            pt2Go.transform.position = moving.midPosition;

            pt2.SetControlPointsMagnitudeAndDirection(dist / 4f, moving.targetPointDirection + moving.midPointDirection);
        }

        GameObject pt3Go = new GameObject("point3");

        HdPathPoint pt3 = pt3Go.AddComponent<HdPathPoint>();

        pt3Go.transform.parent = path.transform;

        pt3Go.transform.position = moving.targetPosition;

        pt3.SetControlPointsMagnitudeAndDirection(dist/5f, moving.targetPointDirection);

        path.mColor = Color.yellow;

        path.Init();

        return path;
    }

    /// <summary>
    /// Mid point for a pen-to-pen move. From a hover-and-shoot pen it lies toward the player
    /// horizontally, at 1.2 times the player's distance. From other pens it goes sideways (travel
    /// direction turned ±90 degrees by the turn side) plus forward, each 0.8 of the target distance
    /// (hover target) or 0.5. A target 10 away gives 5 sideways and 5 forward.
    /// </summary>
    private Vector3 GetMidPosition(Vector3 targetPosition,bool isCurrentMid,bool isTargetMid)
    {
		// diff of player and enemy
		Vector3 subDif = Scene.Player.transform.position - transform.position;
		
		float mag = subDif.magnitude;
		
		subDif.y = 0;
		
		subDif.Normalize();
		
		// diff of enemy and target
        Vector3 dif = targetPosition - transform.position;

        float mag2 = dif.magnitude;

        dif.Normalize() ;

        Vector3 midPoint = transform.position;

        Vector3 cross = Vector3.Cross(dif, subDif).normalized;

        if(isCurrentMid == true)
        {
			midPoint += 1.2f * mag * subDif;
        }
        else
        {
        	// Keeps the unrotated travel direction for the forward part.
        	Vector3 crossCross = dif;
			
			if( cross.y < 0)
			{
				dif = Quaternion.Euler(0,90,0) * dif;
			}
			else
			{
				dif = Quaternion.Euler(0,-90,0) * dif;
			}
            
			if( isTargetMid == true)
			{
                // now set midpoint as normal to dif
                midPoint += mag2 * 0.8f * dif;

                // to diff+subDif
                midPoint += mag2 * 0.8f * crossCross;
            }
			else
			{
                // now set midpoint as normal to dif
                midPoint += mag2 * 0.5f * dif;

                // to diff+subDif
                midPoint += mag2 * 0.5f * crossCross;
            }
        }

        return midPoint;
    }

    /// <summary>
    /// when requested flyaway
    /// </summary>
    /// <returns></returns>
    private Vector3 GetFlyAwayPosition()
    {
        // Heads toward the player horizontally, at 1.5 times the current distance. A player 20
        // away at the same height gives a point 30 away, 10 beyond the player.
        Vector3 subDif = Scene.Player.transform.position - transform.position;

        float mag = subDif.magnitude;

        subDif.y = 0;

        subDif.Normalize();

        return transform.position + 1.5f * mag * subDif;
    }
}
