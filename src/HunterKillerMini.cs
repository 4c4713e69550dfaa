/*
 * Drives a small flying enemy that hops between fly pens, hovers around a waiting point, runs
 * timed pre-shoot, shoot and post-shoot phases, can be stunned, and breaks apart when it dies.
 * Control runs through the state machine: PostInit starts a MovingToCover into the first pen,
 * OnEnter reacts once per state (claims pens, plans damage, spawns debris), OnUpdate flies and
 * orients the body every frame and plans the next cycle when a Waiting ends, and OnLeave undoes
 * per-state setup. mCurrentPen, place, speed, velocity, the acceleration window and
 * aimSaved/shootingTo are shared across these handlers. Init must run first because it ends by
 * calling PostInit, and PostInit gives weapons before SetMissionAccuracy reads mWeapon.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Zenmetor.SoundManager;
/// <summary>
/// The IShooter members further down answer from isShooting, shootingTo and the single barrel
/// transform.
/// </summary>
public class HunterKillerMini : Character, IShooter {
    /// <summary>
    /// Base of every drone-specific state below; each passes Vector3.zero to the Moving
    /// constructor.
    /// </summary>
    protected class Flying : Moving {
        public Flying(): base(Vector3.zero) { }
    }
    /// <summary>
    /// The pen constructor records the pen so OnEnter claims it, and picks a random XY point inside
    /// it; the position constructor leaves pen null, so OnEnter only updates place.
    /// </summary>
    protected class MovingToCover : Flying {
		public HdPen pen;
        public Vector3 position;
        public MovingToCover(HdPen pen) { this.pen = pen; position = pen.GetRandomXYPositionInPen(); }
        public MovingToCover(Vector3 position) { this.position = position;}
    }
    /// <summary>
    /// These states carry no data; their durations are set when OnUpdate plans them, or in OnEnter
    /// for Stunned.
    /// </summary>
    protected class Waiting : Flying { }
    protected class PreShoot : Flying { }
    protected class Shoot : Flying { }
    protected class PostShoot : Flying { }
    protected class Vanishing : Flying { }
    protected class Stunned : Flying { }
	

    
    /// <summary>
    /// Scalar flight speed eased each frame in OnUpdate and copied to base.speed; on a normal exit
    /// from MovingToCover it is turned into velocity.
    /// </summary>
    float speed = 0;
    /// <summary>
    /// When true and data.weapons lists more than one weapon, GiveWeapons takes the second entry.
    /// </summary>
    bool useSecondaryWeapon;
    /// <summary>
    /// Multiplier applied to data.dps when the Shoot state plans its damage.
    /// </summary>
    float dpsFactor = 1;
    /// <summary>
    /// Pen the drone currently occupies; released by MarkPenAsFree and by MoveToCover before
    /// switching pens.
    /// </summary>
    HdPen mCurrentPen;
    /// <summary>
    /// Goal point set when a MovingToCover is entered; OnUpdate reads place.Value in every Alive
    /// state.
    /// </summary>
    Vector3? place;
    /// <summary>
    /// Cleared on entering PreShoot and set once shootingTo has been captured; while set, the body
    /// faces shootingTo instead of the live aim point.
    /// </summary>
    bool aimSaved;
    protected bool isShooting;
    protected Vector3 shootingTo;
    GameObject mMuzzle;
    Weapon mWeapon;
    /// <summary>
    /// Rolling window of the last 10 per-frame accelerations; its average tilts the body in
    /// OnUpdate.
    /// </summary>
    private Queue<float> accelerations = new Queue<float>();
    /// <summary>
    /// Drift used for the manual fall while not alive and as the base launch speed of propeller
    /// debris.
    /// </summary>
    Vector3 velocity;
    List<Character> enemies;
    /// <summary>
    /// Set by a controller hit during Dying; OnUpdate then ends Dying early and clears it.
    /// </summary>
    bool collidedWithSomething;
    ISoundEffectInstance _iEngineSound;
    bool _flyAway;
    /// <summary>
    /// Weak-spot data filled in by Scan and used by ModifyDamage and the weak-spot getters.
    /// </summary>
    Collider _weakSpot;
    int _weakSpotHits;
    bool _weakSpotIsExplosive;
    float _weakSpotDamageModifier = 1;

    /// <summary>
    /// mEffects is created here because SetEffects and OnDyingEffectsHandler add to it later.
    /// </summary>
    public HunterKillerMini(GameObject gameObject, LODObject characterPoolObject) : base(gameObject, characterPoolObject)
    {
        mEffects = new List<GameObject>();
    }

	public Transform _leftFrontPropeller;
    public Transform _rightFrontPropeller;
    public Transform _leftBackPropeller;
    public Transform _rightBackPropeller;

    protected List<GameObject> mEffects;


    /// <summary>
    /// The movement type is set before base.Init, and gravity is zeroed because OnUpdate moves the
    /// drone itself. The engine instance outlives the using block that disposes its effect and is
    /// stopped and disposed in Destroy.
    /// </summary>
    public override void Init(Hive.EnemyInfo newEnemyInfo)
    {
        _movementType = MovementType.CharController;
        base.Init(newEnemyInfo);
        affectedByGravity = Vector3.zero;
        using (ISoundEffect engineSoundEffect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("HK_Mini_Engine"))
            if (engineSoundEffect != null){
                _iEngineSound = engineSoundEffect.SpawnInstance();
        
            }
        // The capsule collider also serves as the head collider.
        _headCollider = _capsuleCollider;
        _flyAway = false;

       
    
        PostInit();

    }

    /// <summary>
    /// Starts the engine loop, then sends the drone toward a random point in its first pen.
    /// </summary>
    protected override void PostInit()
    {
        base.PostInit();
   
        if (_iEngineSound != null)        {
              _iEngineSound.Play();
        }
        
        
        mCurrentPen = enemyInfo.firstPen;
        // The first pen must exist and be of type Fly.
        HdDebug.Assert(mCurrentPen != null && mCurrentPen.Type == HdPen.eType.Fly, " Pen not assigned to Hkmini pen  ");
        states.Change(new MovingToCover(mCurrentPen));

        // Order matters: SetMissionAccuracy needs the weapon created by GiveWeapons and logs an
        // error if it is null.
        GiveWeapons();
        SetEffects();
        SetMissionAccuracy();
    }
    /// <summary>
    /// Attaches one engine effect under each of the four propeller fx children and keeps them in
    /// mEffects so DestroyEffects can remove them.
    /// </summary>
    protected virtual void SetEffects()
    {
        
        GameObject leftExhaust = Util.AttachInstantiated(
           Util.FindChildInHierarchy(gameObject, "propeller_front_left_fx"), "HkMini_EngineEffect");
        GameObject rightExhaust = Util.AttachInstantiated(
            Util.FindChildInHierarchy(gameObject, "propeller_front_right_fx"), "HkMini_EngineEffect");
        GameObject leftExhaust2 = Util.AttachInstantiated(
            Util.FindChildInHierarchy(gameObject, "propeller_back_left_fx"), "HkMini_EngineEffect");
        GameObject rightExhaust2 = Util.AttachInstantiated(
           Util.FindChildInHierarchy(gameObject, "propeller_back_right_fx"), "HkMini_EngineEffect");


        mEffects.Add(leftExhaust);
        mEffects.Add(rightExhaust);
        mEffects.Add(leftExhaust2);
        mEffects.Add(rightExhaust2);
    }

    /// <summary>
    /// Falls back to DroneGun when data.weapons is empty; otherwise parses the list, e.g. "A, B"
    /// gives A, or B when useSecondaryWeapon is set, while a single entry always gives A.
    /// </summary>
    protected virtual void GiveWeapons()
    {
        string weaponName = "DroneGun";

        // use weapon assigned in scene
        if (data.weapons != string.Empty)
        {
            var weapons = Util.HumanListToList(data.weapons);
            weaponName = weapons[useSecondaryWeapon && weapons.Count > 1 ? 1 : 0];
        }

        mMuzzle = Util.FindChildInHierarchy(gameObject, "barrel");

        // The weapon is created from the global weapon data and parented to the barrel child with
        // a reset transform, so it fires from the muzzle.
        mWeapon = Main.Instance.Data.weapons[weaponName].Create();

        Util.SetParentAndReset(mWeapon.transform, mMuzzle.transform);
        mWeapon.SetOwner(this);
    }

    /// <summary>
    /// Null entries are skipped; the list itself is not cleared.
    /// </summary>
    protected void DestroyEffects()
    {
        foreach (GameObject effect in mEffects)
        {
            if (effect != null)
                UnityEngine.Object.Destroy(effect);
        }
    }

    /// <summary>
    /// Re-enables the four propeller children hidden when dying spawned physics copies, then stops
    /// and disposes the engine sound before base cleanup.
    /// </summary>
    public override void Destroy()
    {
        DestroyEffects();
        new List<string>()
        {
            "propeller_front_right",
            "propeller_front_left", "propeller_back_left", "propeller_back_right"
        }.ForEach(r =>
        {
            GameObject go = Util.FindChildInHierarchy(gameObject, r);
            if (go != null)
                go.SetActive(true);

        });
        if (_iEngineSound != null)
            {
                _iEngineSound.Stop();
                _iEngineSound.Dispose();
            }
        base.Destroy();

        
    }

    /// <summary>
    /// Only an exact Staying is replaced by Waiting, so the drone keeps hovering; other states,
    /// including Staying subclasses, go to the base.
    /// </summary>
    protected override Character.CharState Specify(CharState state)
    {
        if (state.GetType() == typeof(Character.Staying))
            return new Waiting();
        return base.Specify(state);
    }


    protected override void OnEnter(CharState state)
    {
        // A non-aggressive drone never fights: when a Waiting starts it either moves on to a
        // connected pen or dies without a killer if none is free.
        if (state is Waiting && !state.interrupted && isNonAggressive && states != null)
        {
            if (mCurrentPen != null && mCurrentPen.HasFreeConnectors())
            {
                MoveToCover();
            }
            else
            {
                AutoDieWithOutKiller();
            }
        }
        else if (state is MovingToCover && !state.interrupted)
        {
            var movingTo = state as MovingToCover;
            if (movingTo.pen != null)
            {
                mCurrentPen = movingTo.pen;
                mCurrentPen.AddCharacterToFlyPen(this);//mark the pen as busy.
            }
            // Sets the goal for both constructors, including the position-only one that claims no
            // pen.
            place = movingTo.position;
        }
        if (state is PreShoot && !state.interrupted)
        {
            aimSaved = false;
            // Snipering is started for the planned PreShoot duration and stopped in OnLeave.
            Scene.Hive.StartSnipering(this, state.duration);
        }
        if (state is Stunned)
        {
            // Stun duration comes from the hit that caused it; OnHurt may extend it while stunned.
            if (lastDamageInfo.stunned)
            {
                state.duration = lastDamageInfo.stunTime;
                OnEmpStun(lastDamageInfo.stunTime);
            }
        }
        if (state is Shoot && !state.interrupted)
        {
            // The planned damage covers the time window this volley stands for. With no Shoot in
            // history it is the opening window, 3 + tBeforeShoot + tPreShoot*(mod+1) + tShoot;
            // later volleys cover a whole cycle. Example: dps 10, dpsFactor 1, window 4 gives
            // recommended 40 and minimum min(20, plannedDamage).
            float maxDamage = this.plannedDamage;
            float weaponCalculation = 0;
            if (Util.FirstOfType<Shoot, FullState>(states.xhistory) == null)
            {//if not shooting earlier, it is actually a preshoot
                weaponCalculation = 3 + data.tBeforeShoot + data.tPreShoot * (Scene.Mission.PreShootTimeMod(true) + 1) + data.tShoot;
            }
            else
            {//post and covered
                weaponCalculation = data.tPostShoot + data.tAfterShoot + data.tCovered + data.tBeforeShoot
                + data.tPreShoot * (Scene.Mission.PreShootTimeMod(true) + 1) + data.tShoot;
            }
            float recommendedDamage = data.dps * dpsFactor * weaponCalculation;
            float minDamage = Mathf.Min(recommendedDamage * 0.5f, maxDamage);
            PlanShooting(recommendedDamage, minDamage, new[] { mWeapon });
        }
        if (state is Dying)
        {
            // Lens flares are destroyed with the drone on entering Dying.
            foreach (KeyValuePair<LensFlare, float> pair in flares)
                UnityEngine.Object.Destroy(pair.Key.gameObject);
            flares.Clear();

            if (!isNonAggressive)
            {
                // Each propeller is copied, the original hidden, and the copy detached, given a
                // rigidbody, a sphere collider and the ragdoll layer, then launched and later
                // destroyed by its MiniScript callback.
                new List<string>() {
                
                "propeller_front_right",
                "propeller_front_left", "propeller_back_left", "propeller_back_right"}.ForEach(r =>
                {
                    GameObject go = Util.FindChildInHierarchy(gameObject, r);
                    if (go != null)
                    {
                        GameObject prop = Object.Instantiate(go) as GameObject;
                        go.SetActive(false);
                        prop.transform.position = go.transform.position;
                        prop.transform.rotation = go.transform.rotation;
                        Util.SetParent(prop, null);
                        prop.AddComponent<MiniScript>().Charge(3, null, null, null, (s) => UnityEngine.Object.Destroy(s.gameObject));
                        var rb = prop.AddComponent<Rigidbody>();
                        rb.mass = 30;
                        rb.drag = 0.1f;
                        rb.angularDrag = 2;
                        prop.AddComponent<SphereCollider>();
                        prop.layer = Const.LayerRagdoll;
                        // Up is tilted 0 to 90 degrees about X and then given a random yaw, so the
                        // 5-unit kick points anywhere from straight up to sideways, added to the
                        // drone's drift.
                        rb.velocity = velocity + Quaternion.Euler(Util.Range(0, 90), Util.PlusMinus(180), 0) * Vector3.up * 5;
                        rb.angularVelocity = 180 * Random.insideUnitSphere;
                    }
                });
            }
            DestroyEffects();
            // Dying releases the pen and stops the engine sound, so the pen is not held by a
            // falling drone.
            MarkPenAsFree();
            if (_iEngineSound != null)
            {
                _iEngineSound.Stop();
            }
            
        }

        if (state is Dead && !isNonAggressive)
        {
            // The death effect is detached from the drone so it stays where the drone died.
            GameObject dieLook = this.CharacterData.deathEffect;
            if (dieLook != null)
            {
                GameObject dl = Util.AttachInstantiated(transform.gameObject, dieLook);
                Util.SetParent(dl, null);
                dl.AddComponent<MiniScript>().Charge(3, null, null, null, (s) => UnityEngine.Object.Destroy(s.gameObject));
            }
            Scene.Camera.Shake(0.5f, 0.055f, 20, 3);

            // Explosion damage around the drone's center; the filter accepts every character.
            Util.ExplosionDealsDamage(10, 0, 0.1f, WeaponData.AmmoType.Jacketed, Center(), 3f, 0, this, null, 100, (Character c) => { return true; });
        }
        if (state is Vanishing)
        {
            MarkPenAsFree();
            // Vanishing releases the pen and destroys the GameObject at once; base.OnEnter still
            // runs afterwards.
            UnityEngine.Object.Destroy(gameObject);
        }

        base.OnEnter(state);
    }


    /// <summary>
    /// Runs every frame: plans the next cycle when Waiting ends, flies and orients the body while
    /// alive, ends timed states, and handles falling and aiming.
    /// </summary>
    protected override void OnUpdate(CharState state)
    {
        if (states == null) return;
        if (_iEngineSound != null)
        {
            _iEngineSound.position = this.transform.position;
        }


        // After Waiting the drone moves on if the pen has free connectors and either war state is
        // off, the pen is a patrol pen, or the last state was not a MovingToCover and a random
        // draw exceeds 7.
        if (state is Waiting && 1 <= state.progress)
        {
            if (mCurrentPen.HasFreeConnectors() &&
                (!Scene.WarStateEnabled || mCurrentPen.IsPatrol ||
                (!(states.xhistory.FirstOrDefault() is MovingToCover) && Util.Range(0, 10) > 7)))
            {
                MoveToCover();
                return;
            }
            if (!isNonAggressive)    // Plan shooting only if there is no more free pens available
            {
                var preShoot = new PreShoot();
                // Pre-shoot time is scaled by the mission modifier plus one, matching the window
                // used for damage planning in OnEnter.
                preShoot.duration = Util.ApplyRandomness(data.tPreShoot, data.rPreShoot) * (Scene.Mission.PreShootTimeMod(true) + 1);
                var shoot = new Shoot();
                shoot.duration = Util.ApplyRandomness(data.tShoot, data.rShoot);
                var postShoot = new PostShoot();
                postShoot.duration = Util.ApplyRandomness(data.tPostShoot, data.rPostShoot);

                states.Plan(preShoot, shoot, postShoot);
            }

            // A new Waiting is always queued after the plan, then Done ends the current Waiting so
            // the plan proceeds.
            var waiting = new Waiting();
            waiting.duration = Util.ApplyRandomness(data.tCovered, data.rCovered);
            states.Plan(waiting);
          
            states.Done();
            return;
        }
        else if (state is MovingToCover && 10 < state.duration)
        {
            // not reaching the goal on time
            states.Change(new Staying());
            return;
        }

        // Flight controller for every alive state: pick a goal point, ease speed toward it, then
        // tilt and turn the body.
        if (state is Alive)
        {
            const float maxSpeed = 2.0f;
            float cruiseSpeed = 7.0f;
            float slowingDown = 4.0f;//slowdown/Stop = SD = acc ^ 2 / 2
            float b;




            if (states.xplan.Skip(1).FirstOrDefault() is MovingToCover) // have nearest waiting place
                b = 0.3f; // 0.3 makes it faster. because we dont have to do enemy movement while moving to covers as these covers are determined in the Fly mechanic methded.s
            else
                b = 0.5f;

            // Stunned replaces the goal with the current position, so the drone only drifts and
            // stops shooting until progress reaches 1.
            var location = place.Value;
            if (state is Stunned)
            { //Hover randomly while stunned
                location = transform.position;
                isShooting = false;

                if (1f <= state.progress)
                {
                    states.Done();
                    return;
                }
            }
            else if (!(state is MovingToCover))
            { //circling around the waiting place
                // While hovering, the goal traces a figure-eight around place: 1.5 units sideways
                // and 0.3 vertically at double frequency. offset = |hash|*77%100/400 lies in
                // 0..0.2475, the period is 10*(1+0.7*offset) and the hash parity picks the
                // direction. The pattern is rotated to the drone's facing and fades in over one
                // second after the last MovingToCover ended.
                cruiseSpeed = 3.0f;
                slowingDown = 1.0f;
                var offset = Mathf.Abs(this.GetHashCode()) * 77 % 100 / 400f;
                var time = 10 * (Mathf.Abs(this.GetHashCode()) % 2 == 0 ? 1 : -1) * (1 + 0.7f * offset);
                var a1 = Time.time / time * 2 * Mathf.PI;
                var a2 = offset * 2 * Mathf.PI;

                location += Quaternion.FromToRotation(Vector3.forward, transform.forward) *
                    (Mathf.Clamp01((Time.time - Util.FirstOfType<MovingToCover, FullState>(states.xhistory).endTime) / 1f) *
                    new Vector3(1.5f * Mathf.Cos(a1 + a2),
                    0.3f * Mathf.Sin(2 * a1 + a2),
                    0));
            }
            Debug.DrawLine(transform.position, location, Color.green);

            var travel = location - transform.position;
            direction = travel.normalized;
            // Beyond 2 units the drone cruises; closer in, speed tracks distance.
            bool isFarFromPlace = maxSpeed < travel.magnitude;
            var oldSpeed = speed;

            // Far: speed moves toward cruiseSpeed by slowingDown per second. Near: MoveTowards
            // with float.MaxValue simply sets speed to distance/b, e.g. 1.5 units with b 0.5 gives
            // 3, so speed shrinks as the goal nears.
            if (isFarFromPlace)
                speed = Mathf.MoveTowards(speed, cruiseSpeed, slowingDown * Time.deltaTime);
            else
            {
                speed = Mathf.MoveTowards(speed, travel.magnitude / b, float.MaxValue);
                // Arrival within 0.05 units ends only a MovingToCover; hovering states keep
                // circling.
                if (travel.magnitude <= 0.05f && (state is MovingToCover && !(state is Stunned)))
                {//arrive the place
                    states.Done();
                    return;
                }
            }
            base.speed = speed;
            float dSpeed = speed - oldSpeed;
            // Acceleration sample for the tilt; the queue is capped at the 10 newest values.
            accelerations.Enqueue(dSpeed / Time.deltaTime);
            if (10 < accelerations.Count)
                accelerations.Dequeue();



            //turn toward the target
            var toTargetDir = (AimTo() - location) + Height() * Vector3.up;



            // Default facing is from the goal toward the aim point, raised by the drone's height.
            Vector3 turnDir = toTargetDir.normalized;

            // Once aim is saved, shooting phases face the stored shootingTo so the body stays
            // steady.
            if (state is PreShoot || state is Shoot || state is PostShoot)
            {
                if (aimSaved)
                {
                    var srDir = shootingTo - location + Height() * Vector3.up;
                    turnDir = srDir.normalized;
                }
            }
            // Beyond 3 units the drone faces its travel direction, otherwise its target.
            var lookDir = travel.magnitude > 3f ? travel.normalized : turnDir;
            Debug.DrawRay(transform.position, Quaternion.LookRotation(lookDir)*Vector3.forward, Color.red);
            Vector3 planNorm = Vector3.up;


            // Average acceleration over slowingDown, clamped to ±1, tilts the up vector along the
            // horizontal heading; e.g. average 2 with slowingDown 4 adds 0.75 of the heading to
            // up.
            Vector3 accVec = (Util.ZeroY(this.direction)).normalized * Mathf.Clamp(accelerations.Average() / slowingDown / 1f, -1, 1);
            Debug.DrawRay(transform.position, accVec, Color.magenta);
            planNorm += 1.5f * accVec;
            Debug.DrawRay(transform.position, planNorm, Color.white);
            // Forward comes from turning that tilted normal 80 degrees about its cross with the
            // look direction.
            var planRot = Quaternion.LookRotation(Quaternion.AngleAxis(80, Vector3.Cross(planNorm, lookDir)) * planNorm, planNorm);
            Debug.DrawRay(transform.position, planRot * Vector3.forward, Color.black);

            float wing = 9;
            // Small wobble of up to 9 degrees in pitch and roll at slightly different rates.
            var wingRot = Quaternion.Euler(wing * Mathf.Sin(5 * Time.time / 1.5f + 0.5f * Mathf.PI), 0, wing * Mathf.Cos(4 * Time.time / 1.5f));
            Debug.DrawLine(transform.position, transform.position + wingRot * transform.forward, Color.gray);
            // Turns at 90 degrees per second while moving to cover and 45 otherwise.
            float wh = state is MovingToCover ? 90 : 45;
            if (state is Stunned)
            {
                // Stunned drones rock about their forward axis, the direction flipping with the
                // sign of a fast sine of state time.
                transform.RotateAround(transform.forward, ((Mathf.Sin(Mathf.Deg2Rad * state.time * 2500) > 0) ? 1 : -1) * 2 * Time.deltaTime);
            }
            else
            {
                // Pitch follows the look direction when nearly stopped and the tilted frame
                // otherwise; yaw comes from the look direction, roll from the tilted frame, and
                // the wobble is applied on top.
                transform.rotation = Util.MoveTowards(transform.rotation, wingRot * Quaternion.Euler(speed < 0.1f ? Quaternion.LookRotation(lookDir).eulerAngles.x : (planRot).eulerAngles.x, Quaternion.LookRotation(lookDir).eulerAngles.y, planRot.eulerAngles.z), wh * Time.deltaTime);

            }
        }

        System.Func<Character, bool> filter = (c) => Scene.FilterChar(c, true);
        // The enemies list is rebuilt only when one of its members fails the scene filter.
        if (enemies != null && enemies.Any((e) => !filter(e)))
        {
            enemies = enemies.Where((e) => filter(e)).ToList();
        }

        // Timed states end once their progress reaches 1.
        if (state is PreShoot || state is Shoot || state is PostShoot || state is Waiting)
        {
            if (state.progress >= 1)
            {
                states.Done();
                return;
            }
        }

        

        if (state is Dying && collidedWithSomething)
        {
            states.Done();
            collidedWithSomething = false;
            return;
        }
     
        // Not alive: the capsule is re-enabled so controller hits register, and the drone falls
        // under one fifth of gravity, integrated manually.
        if (state is NotAlive)
        {
           
            if (state is Dying)
            {
                // Spins at 45 degrees per second about an axis derived from the horizontal
                // distance to the origin.
                transform.rotation = Quaternion.AngleAxis(Time.deltaTime * 45, Util.InCircle(Util.ZeroY(transform.position).magnitude / 0.5f % 360)) * transform.rotation;
               
            }
            _capsuleCollider.enabled = true;

            velocity += 0.2f * Physics.gravity * Time.deltaTime;
            transform.position += velocity * Time.deltaTime;
        }

        if (state is PreShoot || state is Shoot || state is PostShoot)
        {
            var target = GetTarget();
            // The weapon only counts as firing during Shoot and only with a target.
            isShooting = (target != null && state is Shoot);
            
            // Enemy drones keep refreshing shootingTo through PreShoot and keep it fixed
            // afterwards; if the target is a human out of any cover, PreShoot is cut short. Other
            // drones track the aim live in all three phases.
            if (IsEnemy())
            {
                if (state is PreShoot)
                {
                    shootingTo = AimTo();
                    aimSaved = true;
                }
                if (state is PreShoot && aimSaved && target is Human && !(target as Human).IsInCoverAny())
                    state.duration = 0;

            }
            else
                shootingTo = AimTo();
        }
        else
        {
            isShooting = false;

        }

		// When _flyAway is set, FlyAway runs instead of base.OnUpdate.
		if (_flyAway)
		{
			FlyAway();
			return;
		}

        base.OnUpdate(state);
    }
    /// <summary>
    /// Only aggressive drones spawn the explosion and dying effects; both go into mEffects so
    /// DestroyEffects removes them, and the explosion sound plays at the drone.
    /// </summary>
    protected override void OnDyingEffectsHandler()
    {

        if (!isNonAggressive)
        {
            GameObject go1 = Util.AttachInstantiated(gameObject, "FxExplosion_HKMini_Explosion");
            go1.AddComponent<MiniScript>().Charge(3, null, null, null, (s) => UnityEngine.Object.Destroy(s.gameObject));
            GameObject go2 = Util.AttachInstantiated(gameObject, "DroneDying");
            mEffects.Add(go1);
            mEffects.Add(go2);
            using (ISoundEffect explosionoSoundEffect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("HKA_explosion"))
                if (explosionoSoundEffect != null)
                    explosionoSoundEffect.Play(transform.position);
            

        }
       
    }

    /// <summary>
    /// A normal exit from MovingToCover turns speed into velocity, or into a random in-circle
    /// vector when it is zero, so a later fall still drifts. Leaving PreShoot pairs StopSnipering
    /// with the start in OnEnter.
    /// </summary>
    protected override void OnLeave(CharState state)
    {
        if (state is MovingToCover && !state.interrupted)
        {
            this.velocity = this.speed * this.direction;
            this.velocity = (this.velocity.magnitude != 0f) ? this.velocity : 1f * Util.RandomInCircle();
        }
        isShooting = false;

        if (state is PreShoot)
        {
            Scene.Hive.StopSnipering(this);
        }

        if (state is Stunned)
        {
            OnEmpStunFinish();
        }

        base.OnLeave(state);
    }
    /// <summary>
    /// For a covered human with destructible cover it aims at the remaining elements of a
    /// DestructibleObject, or sweeps between target and destructible at the target's height. Cover
    /// without destructibles gives body heights 0.3 to 0.65, an uncovered target 0.5 to 0.85, and
    /// no target the mission fighting position raised 0.9.
    /// </summary>
    Vector3 AimTo()
    {
        Character target = GetTarget();
        if (target != null)
        {
            Cover cover = null;
            if (target is Human && (target as Human).IsCoveredIn())
            {
                cover = (target as Human).GetCover();
                //aim to cover if he covered
                if (cover != null && cover.GetDestructibles().Count > 0)
                {
                    Destructible destructible = cover.GetDestructibles().FirstOrDefault();
                    if (destructible)
                    {
                        if (destructible is DestructibleObject)
                        {//aim to cluster
                            return ((DestructibleObject)destructible).GetRemainingElementsCenter() + Vector3.up * Util.PingPong(Time.time, 6, -0.2f, 0.4f);
                        }
                        else
                        {//aim to random position inside the destructible
                            var ta = target.Center();
                            var tb = destructible.center;
                            tb.y = ta.y;
                            return ta + (tb - ta) * Util.PingPong(Time.time, 6, 0, 1);
                        }
                    }
                }
                else
                {
                    return target.PartialHeight(Util.PingPong(Time.time, 6, 0.3f, 0.65f));
                }

            }
            return target.PartialHeight(Util.PingPong(Time.time, 6, 0.5f, 0.85f));

        } //fighting pos on cover
        return Scene.Mission.FightingPos(IsEnemy() ? Mission1.CoverFilter.Enemy : Mission1.CoverFilter.Player) + Vector3.up * 0.9f;

    }
    Character GetTarget()
    {
        return Hive.GetTargetPlayers(this, mTargetOverrridePercentage);
    }


   

    public virtual void OnWeaponShot()
    {
    }


    /// <summary>
    /// The weapon argument is ignored; the answer comes from the per-frame flag set in OnUpdate.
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
    /// Every barrel maps to the same muzzle.
    /// </summary>
    public Transform GetMuzzle(Weapon weapon, int barrel)
    {
        return mMuzzle.transform;
    }

    public bool IsInCover() { return false; }

    public bool IsMovingToPlace() { return state is MovingToCover; }

    /// <summary>
    /// A stunning hit extends an ongoing stun by its stun time or interrupts into Stunned; other
    /// hits go to the base.
    /// </summary>
    protected override void OnHurt()
    {
        if (CanBeStunned(lastDamageInfo) && lastDamageInfo.stunned)
        {
            if (state is Stunned)
                state.duration += lastDamageInfo.stunTime;
            else
                states.Interrupt(new Stunned());
        }
        else
            base.OnHurt();
    }
    /// <summary>
    /// Collisions with obstacle or hitable layers are ignored from then on for the capsule; during
    /// Dying any hit flags the collision.
    /// </summary>
    public override void OnControllerColliderHit(ControllerColliderHit hit)
    {
        // ignore collisions with stuff
        if (((1 << hit.collider.gameObject.layer)
            & (Const.MaskObstacles | Const.MaskAllHitable)) != 0)
            Physics.IgnoreCollision(_capsuleCollider, hit.collider);
        if (state is Dying)
            collidedWithSomething = true;
    }


    void OnStageCompleted(int stage)
    {
    }

    /// <summary>
    /// For each player cover, the direction from head height above the cover to the position must
    /// lie inside the cover's yaw limits and inside the camera pitch range narrowed by 5 degrees at
    /// each end. Any failure returns false; with no covers it returns true.
    /// </summary>
    bool IsWithinShooting(Vector3 position)
    {
        var headAt = 1.5f * Vector3.up;
        foreach (PlayerCover cover in
            Singleton<MissionManager>.Instance.CurrentSceneInfo.GetCovers(Mission1.CoverFilter.Player))
        {
            Quaternion toTarget = Quaternion.FromToRotation(
                Quaternion.Euler(0, cover.angleConstraintDirection, 0) * cover.outside.forward,
                position - (cover.outside.position + headAt));

            Vector2 yAngles = cover.GetAngleYConstraints(false);
            Quaternion minYRotation = Quaternion.Euler(0, yAngles.x, 0);
            var afterMinY = toTarget * Quaternion.Inverse(minYRotation);
            if (Util.NormAngle(afterMinY.eulerAngles.y) < 0)
                return false;

            Quaternion maxYRotation = Quaternion.Euler(0, yAngles.y, 0);
            var beforeMaxY = toTarget * Quaternion.Inverse(maxYRotation);
            if (Util.NormAngle(beforeMaxY.eulerAngles.y) > 0)
                return false;

            Quaternion minPitchRotation = Quaternion.Euler(Scene.Camera.minPitchAngle.Min() + 5, 0, 0);
            Quaternion maxPitchRotation = Quaternion.Euler(Scene.Camera.maxPitchAngle.Max() - 5, 0, 0);
            var afterMinPitch = toTarget * Quaternion.Inverse(minPitchRotation);
            if (Util.NormAngle(afterMinPitch.eulerAngles.x) < 0)
                return false;

            var beforeMaxPitch = toTarget * Quaternion.Inverse(maxPitchRotation);
            if (Util.NormAngle(beforeMaxPitch.eulerAngles.x) > 0)
                return false;
        }
        return true;
    }
	
	/*
	* Mark pen free method when it is dies or destroyed
	*/
	protected void MarkPenAsFree()
	{
		if(mCurrentPen != null)
			mCurrentPen.RemoveCharacter(this);
	}
    /// <summary>
    /// Picks a random connected pen, releases the current one, and flies to a random point in the
    /// new pen, which OnEnter then claims.
    /// </summary>
    void MoveToCover()
    {
        var connector = mCurrentPen.GetRandomConnector() as HdPen;
        HdDebug.Assert(connector != null, " no connector to current pen" + mCurrentPen.name);
        mCurrentPen.RemoveCharacter(this);
        states.Change(new MovingToCover(connector));
    }
    void FlyAway()
    {
    }
	/// <summary>
	/// Fixed five-unit dying duration; Dying can also end earlier through a collision.
	/// </summary>
	protected override float GetDyingDuration()
	{
		return 5.0f;
	}
	
    /// <summary>
    /// True if a Shoot is still planned or the most recent history entry is a Shoot.
    /// </summary>
    public bool WillShoot()
    {
        return Util.FirstOfType<Shoot, FullState>(states.xplan) != null ||
            Util.FirstOfType<Shoot, FullState>(states.xhistory.Take(1)) != null;
    }

    /// <summary>
    /// Runs once per drone: the first BoxCollider found among the children becomes the weak spot,
    /// and with explosive points requested it has a 15 percent chance to be explosive.
    /// </summary>
    public override void Scan(float damageModifier, bool scanExplosivePoints)
    {
        if (IsScanned())
            return;

        _weakSpot = gameObject.GetComponentInChildren<BoxCollider>();
        _weakSpotDamageModifier = damageModifier;
        if (scanExplosivePoints && Util.Chance(15f))
            _weakSpotIsExplosive = true;

        base.Scan(damageModifier, scanExplosivePoints);
    }

    public override Collider GetWeakSpot()
    {
        return _weakSpot;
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
    /// Non-aggressive drones take no damage. A hit on the weak spot is scaled by the scan modifier,
    /// counted for this drone and the mission, and announced with a sound and a localized Critical
    /// Hit message before base scaling.
    /// </summary>
    protected override float ModifyDamage(float damage, DamageInfo info)
    {
        if (IsNonAggressive())
            return 0f;

        if (info is HitInfo)
        {
            HitInfo hitInfo = info as HitInfo;
            if (hitInfo.hitObject && IsWeakSpotHit(_weakSpot, hitInfo.hitPoint, hitInfo.weakSpotDistance))
            {
                damage *= _weakSpotDamageModifier;
                ++_weakSpotHits;
                ++Main.Instance.Statistics.missionStatistics.weakSpotHits;
                Scene.EffectsManager.PlayCachedSound("weak_spot", Vector3.zero);
                if (_status != null)
                {
                    _status.ReportQuick(UIUtil.ToNGUIString(Color.red)+
                        Singleton<HdLocalizationManager>.Instance.Localize("Critical Hit!"));
                }
            }
        }

        return base.ModifyDamage(damage, info);;
    }

    /// <summary>
    /// Applies the current mission's enemy accuracy modifier to the weapon.
    /// </summary>
    private void SetMissionAccuracy()
    {
        if (mWeapon != null)
            mWeapon.missionspecificAccuracyMod =
                Singleton<MissionManager>.Instance.CurrentMission.EnemyAccuracyModifier;
        else
            HdDebug.Error("Weapon should not be null !!! ");

    }
}
