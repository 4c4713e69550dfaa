/*
 * Runs a tracked, turreted enemy on a state machine: it sleeps, wakes, then loops between driving
 * to ChickenPlace points and shot cycles of PreShoot, Shoot, PostShoot and Waiting. The
 * constructor finds the turret parts, track materials, lasers and sound loops, and Init attaches
 * one weapon per barrel and queues the opening states. OnEnter, OnUpdate and OnLeave switch on the
 * state's type. OnUpdate steers the turret and gun toward shootingTo, drives the hull and scrolls
 * the tracks while Walking, plans the next walk or shot when a zero-length Waiting runs, and feeds
 * damage planning. Scan marks the main turret collider as a weak spot, and ModifyDamage multiplies
 * hits on it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Zenmetor;
using Zenmetor.SoundManager;

public class Chicken : Character, IShooter
{
    /// <summary>
    /// Nested state types carry almost no data. The hooks below tell them apart by runtime type,
    /// and the timed ones end in OnUpdate once their progress reaches 1.
    /// </summary>
    protected class Sleeping : Staying
    {
        public Sleeping() { }
    }
    protected class WakingUp : Staying
    {
        public WakingUp() { }
    }
    protected class Walking : Moving
    {
        /// <summary>
        /// Destination place. OnEnter copies it into the place field when the walk starts.
        /// </summary>
        public ChickenPlace to;

        public Walking(ChickenPlace to) : base(to.transform.position) { this.to = to; }
    };
    protected class Waiting : Staying
    {
        public Waiting() { }
    }
    protected class PreShoot : Staying
    {
        public PreShoot() { }
    }
    protected class Shoot : Staying
    {
        /// <summary>
        /// Member names are compared as text with weapon names in IsActuallyShooting, so renaming
        /// one breaks that match.
        /// </summary>
        public enum With
        {
            Machinegun,
            Cannon,
            RocketLauncher
        }
        public With with;

        public Shoot(With with) { this.with = with; }
    }
    protected class PostShoot : Staying
    {
        public PostShoot() { }
    }

    public const float TankDisappearanceTime = 2.0f;
    public const float TankDisappearanceDelay = 0.5f;

    /// <summary>
    /// Every ChickenPlace in the level, collected in Init. Walk targets are picked from this list.
    /// </summary>
    private List<ChickenPlace> places;
    /// <summary>
    /// Place of the most recently started walk. It stays null until the first walk, which makes
    /// Waiting drive to the nearest place first.
    /// </summary>
    ChickenPlace place;

    Visual.Laser _laserRocket;
    Visual.Laser _laserGun;

    /// <summary>
    /// Hull turning speed from the previous frame, in degrees per second. It lets the turn rate
    /// ramp up and down instead of jumping.
    /// </summary>
    float _lastTargetRotationVelocity;

    /// <summary>
    /// Set when a shot cycle is planned. It is true for any weapon but the machinegun, and it gates
    /// the lasers and the snipering calls.
    /// </summary>
    bool _useLaserAiming = false;

    /// <summary>
    /// Point the lasers home in on. It is cleared when PreShoot or PostShoot is entered, and it is
    /// set only while the target is a Human in cover.
    /// </summary>
    private Vector3? _aimPoint;
    /// <summary>
    /// Lags behind _aimPoint through a per-frame lerp, so the aim sweeps onto the target instead of
    /// snapping.
    /// </summary>
    private Vector3 _aimPointSmoothed;

    public Texture laserRedTrail;

    public PhysicMaterial physicMaterial;

    /// <summary>
    /// Weapon chosen for the current shot cycle when it was planned.
    /// </summary>
    Shoot.With _selectedWeapon;

    float _pitchAngleSmoothed;

    /// <summary>
    /// Maps each created weapon to the barrel object it hangs from. GetMuzzle reads it, and OnEnter
    /// finds the launcher by its barrel's name.
    /// </summary>
    Dictionary<Weapon, GameObject> weapons = new Dictionary<Weapon, GameObject>();

    public Transform mainTurret;
    public Transform mainGun;
    public Transform mgTurret;
    public Transform chassis;
    public GameObject leftTrack;
    public GameObject rightTrack;
    public GameObject leftLeadWheel;
    public GameObject rightLeadWheel;

    /// <summary>
    /// Radii turn the distance the tracks travel into wheel spin angles in OnUpdate.
    /// </summary>
    public float leadWheelRadius = 0.3f;
    public float supportWheelRadius = 0.475f - 0.05f;

    public bool isAPC;

    /// <summary>
    /// Length of tank tracks (assume along Z axis). Necessary for animations.
    /// </summary>
    public float trackTextureLength = 1.44f;

    public float mainTurretRotationVelocity = 15; // degrees per second
    public float mainGunRotationVelocity = 10; // degrees per second
    public float mgTurretRotationVelocity = 30; // degrees per second

    /// <summary>
    /// Collider that counts as the weak spot, picked on the first Scan. Its damage multiplier and
    /// the number of hits on it are kept alongside.
    /// </summary>
    Collider weakSpot = null;
    float weakSpotDamageModifier = 1.0f;
    int weakSpotHits = 0;

    /// <summary>
    /// Lead wheel positions from the last Walking frame. The difference to this frame gives each
    /// track's speed.
    /// </summary>
    Vector3 leftLeadWheelPrevPos;
    Vector3 rightLeadWheelPrevPos;

    /// <summary>
    /// Hull velocity while Walking. It keeps its value between frames so speed changes build up
    /// over time.
    /// </summary>
    Vector3 _velocity = Vector3.zero;
    /// <summary>
    /// These arrays come from GetComponentsInChildren, so they also hold the track root itself,
    /// which the wheel loop skips.
    /// </summary>
    Transform[] leftTrackWheels;
    Transform[] rightTrackWheels;

    /// <summary>
    /// Each track renderer gets its own material copy, so scrolling the texture offset moves only
    /// this tank's tracks.
    /// </summary>
    Material leftTrackMaterial;
    Material rightTrackMaterial;

    /// <summary>
    /// Shot cycles planned so far. The first cycle is forced to use the machinegun.
    /// </summary>
    int numShots = 0;

    Zenmetor.SoundManager.ISoundEffectInstance _iEngineSound = null;
    Zenmetor.SoundManager.ISoundEffectInstance _iMovementSound = null;

    /// <summary>
    /// World point that the main turret and gun turn toward, which the lasers also draw to.
    /// </summary>
    public Vector3 shootingTo { get; protected set; }

    /// <summary>
    /// Cleared at the start of each OnUpdate and set only when the main gun is within 0.5 degrees
    /// of shootingTo. Cannon fire waits for it.
    /// </summary>
    bool _isMainGunAimed = false;

    public Chicken(GameObject gameObject, LODObject characterPoolObject)
        : base(gameObject, characterPoolObject)
    {
        // The turret parts are the model's children of the same names.
        mainTurret = Util.FindChildInHierarchy(gameObject, "MainTurret").transform;
        mainGun = Util.FindChildInHierarchy(gameObject, "MainGun").transform;
        mgTurret = Util.FindChildInHierarchy(gameObject, "MGTurret").transform;
        chassis = Util.FindChildInHierarchy(gameObject, "Chassis").transform;
        // CreateLasers needs the model's LaserPos child, so it runs once the model parts are
        // found.
        CreateLasers();
        
        if (leftTrack)
        {
            leftTrackWheels = leftTrack.GetComponentsInChildren<Transform>();

            // setup visualia material instance
            if (leftTrack.renderer)
            {
                // The copy is assigned back to the renderer, so later texture offset changes
                // affect this instance only.
                leftTrackMaterial = GameObject.Instantiate(leftTrack.renderer.material) as Material;
                leftTrack.renderer.material = leftTrackMaterial;
            }
        }
        
        if (rightTrack)
        {
            rightTrackWheels = rightTrack.GetComponentsInChildren<Transform>();

            // setup visual via material instance
            if (rightTrack.renderer)
            {
                rightTrackMaterial = GameObject.Instantiate(rightTrack.renderer.material) as Material;
                rightTrack.renderer.material = rightTrackMaterial;
            }
        }
        
        if (leftLeadWheel)
        {
            // Seeding the previous positions with the current ones keeps the first Walking frame
            // from seeing a jump from the origin.
            leftLeadWheelPrevPos = leftLeadWheel.transform.position;
        }

        if (rightLeadWheel)
        {
            rightLeadWheelPrevPos = rightLeadWheel.transform.position;
        }

        // create sounds
        using (Zenmetor.SoundManager.ISoundEffect effect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("tank_idle_loop"))
        {
            // The effect is disposed when the using block ends, but the spawned instance is kept
            // until Destroy stops and disposes it.
            _iEngineSound = effect.SpawnInstance();
        }

        using (Zenmetor.SoundManager.ISoundEffect effect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("tank_rev"))
        {
            _iMovementSound = effect.SpawnInstance();
        }
    }

    /// <summary>
    /// Reports the weapon picked for the current or last planned cycle, whatever state the tank is
    /// in.
    /// </summary>
    public bool IsShootingCannon() { return _selectedWeapon == Shoot.With.Cannon; }

    /// <summary>
    /// Stops and releases both sound loops before the base class tears the character down.
    /// </summary>
    public override void Destroy()
    {
        if (_iEngineSound != null)
        {
            _iEngineSound.Stop();
            _iEngineSound.Dispose();
        }

        if (_iMovementSound != null)
        {
            _iMovementSound.Stop();
            _iMovementSound.Dispose();
        }

        base.Destroy();
    }

    /// <summary>
    /// Sets movement parameters and then runs base.Init. It then builds the weapons and lamp,
    /// queues the opening states and starts the engine loop.
    /// </summary>
    public override void Init(Hive.EnemyInfo newEnemyInfo)
    {
        _rotationSpeed = 90;
        _minDistanceToReachPoint = 2.0f;
        _isRotatedByAnimation = true;
        _minAbsAngleToAutorotate = float.PositiveInfinity;
        _movementType = MovementType.AgentAnimator;

        base.Init(newEnemyInfo);

        // The places it walks between are the level's.
        places = Util.FindObjectsOfType<ChickenPlace>().ToList();

        // creating turret gun
        var bindings = new Dictionary<string, string>
        {
            {"MGBarrel", "TankMachinegun"},
            {"GunBarrel", isAPC ? "APCCannon" : "TankCannon"},
            {"RocketLauncher", "ChickenRocketLauncher"},
        };
        // For each barrel name, a weapon is created from its data entry, parented and reset onto
        // that barrel, given this tank as owner, and recorded. For example, with isAPC set,
        // GunBarrel gets APCCannon.
        foreach (var binding in bindings)
        {
            var barrelName = binding.Key;
            var weaponName = binding.Value;
            var barrelGameObject = Util.FindChildInHierarchy(gameObject, barrelName);
            Weapon weapon = Main.Instance.Data.weapons[weaponName].Create();
            Util.SetParentAndReset(weapon.transform, barrelGameObject.transform);
            weapon.SetOwner(this);
            weapons[weapon] = barrelGameObject;
        }

        // creating turret light
        Util.MoveToLocal(Util.SetParent(new GameObject("LampGlowPos"), Util.FindChildInHierarchy(gameObject, "LaserPos")), new Vector3(0, 0, 0), Quaternion.Euler(90f, 0f, 0f));
        
        // Sleeping runs for 1 second and WakingUp for 3. The Waiting after them has zero duration,
        // so OnUpdate sends the tank to its nearest place before any shooting.
        states.Change(
            new Sleeping() {duration = 1},
            new WakingUp() {duration = 3},
            new Waiting()
            );

        // The engine loop starts at spawn. The movement sound is only positioned here and is
        // played in OnUpdate while the tank actually drives.
        if (_iEngineSound != null)
        {
            _iEngineSound.position = transform.position;
            _iEngineSound.Play();
        }

        if (_iMovementSound != null)
        {
            _iMovementSound.position = transform.position;
        }
        
        PostInit();
    }

    /// <summary>
    /// Creates two laser anchors, one for rockets and one for the cannon, as new children of the
    /// model's LaserPos. Each laser's barrel is its own anchor.
    /// </summary>
    void CreateLasers()
    {
        var posRocket = Util.SetParentAndReset(new GameObject("LaserPos"), Util.FindChildInHierarchy(gameObject, "LaserPos")).transform;
        _laserRocket = Visual.CreateLaser(posRocket.gameObject, Color.red, false);
        _laserRocket.barrel = posRocket;

        var posGun = Util.SetParentAndReset(new GameObject("LaserPos"), Util.FindChildInHierarchy(gameObject, "LaserPos")).transform;
        _laserGun = Visual.CreateLaser(posGun.gameObject, Color.red, false);
        _laserGun.barrel = posGun;

        EnableLamps(false);
    }

    protected override void PostInit()
    {
        base.PostInit();
    }

    /// <summary>
    /// Only an exact Staying is turned into Waiting, so the tank's wait logic runs for it.
    /// Subclasses such as Sleeping pass through unchanged.
    /// </summary>
    protected override Character.CharState Specify(CharState state)
    {
        if (state.GetType() == typeof(Staying))
        {
            return new Waiting();
        }

        return base.Specify(state);
    }

    protected override void OnEnter(CharState state)
    {
        if (state is Walking)
        {
            // The destination is recorded on entry, so it already counts as the current place
            // while the tank is still driving there.
            place = (state as Walking).to;
        }

        var s = state as Shoot;
        // Each rocket Shoot adds launches to the launcher found under the RocketLauncher barrel.
        // It also scales damage so the launches add up to a tuned total.
        if (s != null && s.with == Shoot.With.RocketLauncher)
        {
			int osh_times_to_shoot = 4;
			Launcher launcher = weapons.First(w => w.Value.name == "RocketLauncher").Key.GetComponent<Launcher>();
			// Parameter 5 of the chicken data is the total damage wanted. It defaults to the
			// launcher's own damage.
			float chicken_tank_damage = data.GetParam<float>("chicken", 5, launcher.data.damage);

			// For example, a wanted total of 80 with launcher damage 10 gives 80 / (4 × 2 × 10) =
			// 1.0.
			launcher.launches += osh_times_to_shoot;
			// damage modifier is relation of desired damage to 8 shots damage
			launcher.damageMod = chicken_tank_damage / (osh_times_to_shoot * 2.0f * launcher.data.damage);
        }
		
        // An uninterrupted PreShoot clears any old aim point. It starts snipering for the state's
        // duration only when the cycle uses laser aiming.
        if (state is PreShoot && !state.interrupted)
        {
            _aimPoint = null;

            if (_useLaserAiming)
            {
                Scene.Hive.StartSnipering(this, state.duration);
            }
        }

        if (state is PostShoot)
        {
            _aimPoint = null;
        }

        // On death, renderers switch to the dissolve shader, the turret is thrown off as a physics
        // body, the sounds stop, and the state lasts 3 seconds.
        if (state is Dying)
        {
            PlayDeathEffect();

            var shaders = gameObject.GetComponentsInChildren<Renderer>();

            foreach (var shader in shaders)
            {
                // The dissolve is timed to run from now until 2 seconds later.
                shader.material.shader = Main.Instance.Visual.characterDissolveShader;
                // pre-init shaders values
                shader.material.SetFloat("_Time0", Time.timeSinceLevelLoad);
                shader.material.SetFloat("_Time1", Time.timeSinceLevelLoad + 2.0f);
                shader.material.SetTexture("_Noise", Main.Instance.Visual.noiseTexture);
            }

            // throw off turret and gun

            var body = mainTurret.gameObject;
            // Detaching the turret lets it fly free of the hull.
            body.transform.parent = null;
            Util.SetLayer(body, Const.LayerRagdoll);
            // change layer before switching to kinematic
            // to make OnCollider** work
            body.layer = Const.LayerDynamic;

            var rigidBody = body.GetComponent<Rigidbody>();
            rigidBody.isKinematic = false;
            rigidBody.mass = 10.0f;
            // Upward launch speed is a random 2.5 to 3.5 times 4, which gives 10 to 14 units per
            // second, plus a random spin.
            rigidBody.velocity = Vector3.up * Util.Range(2.5f, 3.5f) * 4;
            rigidBody.maxAngularVelocity = 180.0f;
            rigidBody.angularDrag = 0.01f;
            rigidBody.AddRelativeTorque(Util.RandomVector(Vector3.one) * Util.Range(25.0f, 55.0f), ForceMode.VelocityChange);

            // The effects manager removes the flying turret after 2.5 seconds.
            Scene.EffectsManager.Kill(rigidBody, 2.5f);

            // A script on the turret keeps calling the spark chance for as long as the turret
            // exists.
            body.AddComponent<MiniScript>().Charge(float.MaxValue, null, null, script =>  { 
				Util.ChancePerTime(10, script, "spark", 0.2f);
			}, null);

            // The hull goes back to the default layer once the turret has left it.
            Util.SetLayer(gameObject, Const.LayerDefault);

            if (_iEngineSound != null)
            {
                _iEngineSound.Stop();
            }

            if (_iMovementSound != null)
            {
                _iMovementSound.Stop();
            }

            // This overrides whatever duration the Dying state arrived with.
            state.duration = 3.0f;
        }

        if (state is Dying)
        {
            EnableLamps(false);
        }

        base.OnEnter(state);
    }

    protected override void OnUpdate (CharState state)
    {
        if (_iEngineSound != null)
        {
            _iEngineSound.position = transform.position;
        }

        if (_iMovementSound != null)
        {
            _iMovementSound.position = transform.position;
        }

        // The target is fetched every frame. Aiming and turret rotation are skipped when there is
        // none.
        var target = Hive.GetTarget(this);
        var cDrone = target is Drone;

        _isMainGunAimed = false;

        if (state is Alive && target != null)
        {
            #region rotations
            
            // rotation of turret (hor)
            if (mainTurret)
            {
                // Turret yaw follows only the horizontal direction to shootingTo. RotateTowards
                // caps each frame's turn, so 15 degrees per second at 60 fps is 0.25 degrees per
                // frame.
                var dir = Util.ZeroY(shootingTo - mainTurret.transform.position);

                Vector3 dir1 = dir.normalized;
                Quaternion start = Quaternion.LookRotation(mainTurret.transform.forward, mainTurret.transform.up);
                Quaternion stop = Quaternion.LookRotation(dir1, Vector3.up);
                mainTurret.transform.rotation = Quaternion.RotateTowards(start, stop, mainTurretRotationVelocity * Time.deltaTime);
            }

            // rotation of main gun barrel (up\down)
            if (mainGun)
            {
                var dir = Util.ZeroY(shootingTo - mainTurret.transform.position);
                // Angle is how far the turret still is from facing shootingTo horizontally.
                var angle = Mathf.Abs(Firearm.GetAngle(dir.normalized, Util.ZeroY(mainTurret.transform.forward).normalized, Vector3.up));

                // The gun aims above shootingTo by angle / 30 units, so 60 degrees off lifts it 2
                // units. It drops back as the turret lines up.
                var target1 = shootingTo + Vector3.up * angle / 30.0f;
                Vector3 dir2 = (target1 - mainGun.transform.position).normalized;
                
                // Projecting onto the turret's forward and up axes removes any sideways part, so
                // the barrel only pitches within the turret's plane.
                dir2 = mainTurret.transform.forward * Vector3.Dot(mainTurret.transform.forward, dir2) +
                            mainTurret.transform.up * Vector3.Dot(mainTurret.transform.up, dir2);

                Quaternion start = Quaternion.LookRotation(mainGun.transform.forward, mainGun.transform.up);
                Quaternion stop = Quaternion.LookRotation(dir2, Vector3.up);
                mainGun.transform.rotation = Quaternion.RotateTowards(start, stop, mainGunRotationVelocity * Time.deltaTime);

                // The result is projected again after the rotation, so the barrel cannot drift
                // sideways out of the turret's plane.
                mainGun.transform.forward = mainTurret.transform.forward * Vector3.Dot(mainTurret.transform.forward, mainGun.transform.forward) +
                            mainTurret.transform.up * Vector3.Dot(mainTurret.transform.up, mainGun.transform.forward);

                // The main gun counts as aimed when it is within 0.5 degrees of the true direction
                // to shootingTo.
                _isMainGunAimed = (Mathf.Abs(Firearm.GetAngle(mainGun.transform.forward, (shootingTo - mainGun.transform.position).normalized, Vector3.Cross(mainGun.transform.forward, dir2))) < 0.5f); 
            }

            // rotation of additional turret (free)
            if (mgTurret)
            {
				// The machinegun turret turns freely toward the target's center, not toward
				// shootingTo.
				Vector3 target1 = target.Center() - mgTurret.transform.position;
                Vector3 dir1 = target1.normalized;
                Quaternion start = Quaternion.LookRotation(mgTurret.transform.forward, mgTurret.transform.up);
                Quaternion stop = Quaternion.LookRotation(dir1, Vector3.up);
                mgTurret.transform.rotation = Quaternion.RotateTowards(start, stop, mgTurretRotationVelocity * Time.deltaTime);
            }

            #endregion
        }

        // drive is true when the hull moves forward and false when it reverses. tracksAligned lets
        // the hull advance only once it faces the way it will move.
        bool drive = true;
        bool tracksAligned = false;

        {
            var walking = state as Walking;
            if (walking != null)
            {
                var dir = (walking.to.transform.position - transform.position);
                var dir1 = dir.normalized;
                // Direction to the destination, projected onto the hull's horizontal plane. Its
                // signed angle from forward is how far the hull must turn to drive forward.
                var forward = Vector3.Dot(transform.forward, dir1) * transform.forward + Vector3.Dot(transform.right, dir1) * transform.right;
                var forwardNormalized = forward.normalized;
                var forwardAngle = -Firearm.GetAngle(forwardNormalized, transform.forward, transform.up);
                // Same as above measured from the rear, giving the turn needed to reverse onto the
                // destination.
                var backward = Vector3.Dot(-transform.forward, dir1) * -transform.forward + Vector3.Dot(transform.right, dir1) * transform.right;
                var backwardNormalized = backward.normalized;
                var backwardAngle = -Firearm.GetAngle(backwardNormalized, -transform.forward, transform.up);

                var angle = 0.0f;
                // which way is faster to get?
                if (Mathf.Abs(forwardAngle) < Mathf.Abs(backwardAngle))
                {
                    angle = forwardAngle;
                    drive = true;
                }
                else
                {
                    angle = backwardAngle;
                    drive = false;
                }

                // only resolutely move forward (or back) if we are rotated enough
                tracksAligned = (Mathf.Abs(angle) < 1.0f);

                // Target turn speed runs from 0 at 0 degrees to 45 degrees per second at 15
                // degrees or more. A 6 degree error gives 0.4 × 45 = 18.
                var adapt = Mathf.Clamp01(Mathf.Abs(angle) / 15.0f);
                var hardTargetRotationVelocity = 0 * (1 - adapt) + 45 * adapt;
                var acceleration = hardTargetRotationVelocity - _lastTargetRotationVelocity;
                // Turn speed changes by at most 225 / 20 = 11.25 degrees per second, each second,
                // toward the target. The hull eases into and out of turns.
                hardTargetRotationVelocity = _lastTargetRotationVelocity + Mathf.Sign(acceleration) * 225 / 20 * Time.deltaTime;
                _lastTargetRotationVelocity = hardTargetRotationVelocity;

                var rotangle = Mathf.Sign(angle) * hardTargetRotationVelocity * Time.deltaTime;
                // restrict based on final value
                rotangle = Mathf.Abs(rotangle) > Mathf.Abs(angle) ? angle : rotangle;
                transform.Rotate(transform.up, rotangle);

                // update tracks
                if (leftLeadWheel && rightLeadWheel)
                {
                    // Track speed is each lead wheel's movement since the last Walking frame
                    // divided by the frame time.
                    var leftSpeed = (leftLeadWheel.transform.position - leftLeadWheelPrevPos) / Time.deltaTime;
                    var rightSpeed = (rightLeadWheel.transform.position - rightLeadWheelPrevPos) / Time.deltaTime;

                    leftLeadWheelPrevPos = leftLeadWheel.transform.position;
                    rightLeadWheelPrevPos = rightLeadWheel.transform.position;

                    // The sign tells whether each track is rolling forward or backward relative to
                    // the hull.
                    var sLeftSpeed = Mathf.Sign(Vector3.Dot(leftSpeed, transform.forward));
                    var sRightSpeed = Mathf.Sign(Vector3.Dot(rightSpeed, transform.forward));

                    // recalc uvmap offset
                    if (leftTrackMaterial && rightTrackMaterial)
                    {
                        var leftOffset = leftTrackMaterial.GetTextureOffset("_MainTex");
                        var rightOffset = rightTrackMaterial.GetTextureOffset("_MainTex");
                        // The offset advances by the distance moved over trackTextureLength, so
                        // moving 1.44 units scrolls one full texture repeat.
                        leftOffset.x += leftSpeed.magnitude * sLeftSpeed * Time.deltaTime * 1 / trackTextureLength;
                        rightOffset.x += rightSpeed.magnitude * sRightSpeed * Time.deltaTime * 1 / trackTextureLength;
                        leftTrackMaterial.SetTextureOffset("_MainTex", leftOffset);
                        rightTrackMaterial.SetTextureOffset("_MainTex", rightOffset);
                    }

                    // rotate driving wheels
                    if (leftTrackWheels != null && leftTrackWheels.Length > 0)
                    {
                        foreach (var w in leftTrackWheels)
                        {
                            if (w == leftTrack.transform) continue; // don't rotate parent

                            var r = w == leftLeadWheel.transform ? leadWheelRadius : supportWheelRadius;
                            // Spin equals distance over circumference times 360. With radius 0.3,
                            // moving 0.1 units turns the wheel 36 / 1.885 ≈ 19.1 degrees.
                            var angleRot = 360.0f * leftSpeed.magnitude * Time.deltaTime / (2.0f * Mathf.PI * r);
                            w.Rotate(Vector3.right, sLeftSpeed * angleRot, Space.Self);
                        }
                    }

                    if (rightTrackWheels != null && rightTrackWheels.Length > 0)
                    {
                        foreach (var w in rightTrackWheels)
                        {
                            if (w == rightTrack.transform) continue; // don't rotate parent

                            var r = w == rightLeadWheel.transform ? leadWheelRadius : supportWheelRadius;
                            var angleRot = 360.0f * rightSpeed.magnitude * Time.deltaTime / (2.0f * Mathf.PI * r);
                            w.Rotate(Vector3.right, sRightSpeed * angleRot, Space.Self);
                        }
                    }
                }
            }
        }
            
        if (state is Walking)
        {
            // The hull only moves forward or back once tracksAligned has been set, meaning it is
            // within 1 degree of its chosen heading.
            if (tracksAligned)
            {
                var w = state as Walking;
                var dir = w.to.transform.position - transform.position;
                // Target speed is 0 within 2 units of the place and rises to 5 at 7 units or more.
                // At 4.5 units it is 2.5.
                var adapt = Mathf.Clamp01((dir.magnitude - 2.0f) / 5.0f);
                var hardVelocity = 0 * (1 - adapt) + 5 * adapt;
                var acceleration = hardVelocity - _velocity.magnitude;
                // Acceleration scales from 0 to 5 with the speed gap, reaching full at a gap of
                // 2.5. A gap of 1 gives 2.
                adapt = Mathf.Clamp01(Mathf.Abs(acceleration) / 2.5f);
                var hardAcceleration = Mathf.Sign(acceleration) * (0.0f * (1 - adapt) + 5 * adapt);

                _velocity += (drive ? transform.forward : -transform.forward) * hardAcceleration * Time.deltaTime;

                // Velocity is pointed straight at the destination with its magnitude kept.
                _velocity = dir.normalized * _velocity.magnitude; // avoid sliding

                if (_velocity.magnitude < float.Epsilon) // prevent jittering
                {
                    hardAcceleration = 0;
                }

                var posdelta = _velocity * Time.deltaTime;

                // The step is capped at the remaining distance, so the hull stops on the place.
                if (posdelta.magnitude > dir.magnitude)
                {
                    posdelta = dir; // prevent overlapping
                    hardAcceleration = 0;
                }

                transform.position += posdelta;
                
                if (chassis)
                {
                    // The chassis pitches by minus the acceleration in degrees, tilting on
                    // speed-up and braking at 5 × |acceleration| degrees per second.
                    chassis.transform.localRotation = Quaternion.RotateTowards(chassis.transform.localRotation, Quaternion.AngleAxis(-hardAcceleration, Vector3.right), 5 * Mathf.Abs(hardAcceleration) * Time.deltaTime);
                }

                if (_iMovementSound != null)
                {
                    // Play is called on every moving frame.
                    _iMovementSound.Play();
                }
            }
        }
        else
        {
            if (chassis)
            {
                var dir = chassis.transform.forward;
                var angle = Firearm.GetAngle(dir.normalized, Util.ZeroY(chassis.transform.forward).normalized, chassis.transform.right.normalized);
                // Outside Walking the chassis eases back to level at a rate proportional to its
                // current tilt, slowing as it flattens.
                chassis.transform.localRotation = Quaternion.RotateTowards(chassis.transform.localRotation, Quaternion.AngleAxis(0, Vector3.right), 5 * Mathf.Abs(angle) * Time.deltaTime);
            }
        }

        // A tank that has not reached a place yet walks to the nearest one first. This branch also
        // stops the timed Waiting branch below from running.
        if (state is Waiting && place == null)
        {
            // With no places in the level the tank stays in this Waiting state, and the branch
            // below does not run.
            if (places.Any())
            {
                // This local shadows the field. The field is set when OnEnter sees the new
                // Walking.
                var place = places.OrderBy(c => Vector3.Distance(c.transform.position, transform.position)).First();
                states.Change(new Walking(place));
                return;
            }
        }
        else
        if (state is Waiting && state.duration == 0)
        {
            // Movement requires that the first entry of states.xhistory is not a Walking and that
            // a roll on data.recoverChance succeeds. Otherwise a shot cycle is planned.
            if (!(states.xhistory.FirstOrDefault() is Walking) &&
                Util.Chance(data.recoverChance))
            {
                // find own place
                var current = places.OrderBy(c => Vector3.Distance(c.transform.position, transform.position)).First();
                // if other place if closer then mark it
                if (current != place && current.AdjacentPoints.Length == 1 && current.AdjacentPoints[0] == place)
                    current = place;
                // A place with neighbours sends the tank to a random neighbour other than its
                // current place. A place without neighbours picks any other place.
                if (current.AdjacentPoints.Length > 0)
                {
                    // anything is available near this place
                    var next = current.AdjacentPoints.ToList().Where(p => p != place);
                    states.Plan(new Walking(Util.RandomFrom(next)));
                }
                else
                {
                    // need to move away, anything will do, but we'll go away
                    var next = places.Where(p => p != place);
                    states.Plan(new Walking(Util.RandomFrom(next)));
                }
            }
            else
            {
                // Parameters 0 and 1 weight the machinegun and the cannon. Both default to 1,
                // which gives an even choice.
                var weights = new Dictionary<Shoot.With, float>
                {
                    {Shoot.With.Machinegun, data.GetParam<float>("chicken", 0, 1f)},
                    {Shoot.With.Cannon, data.GetParam<float>("chicken", 1, 1f)},
                };
                var which = Util.RandomByWeights(weights);
                // The very first cycle, and any cycle against a Drone, uses the machinegun
                // whatever the roll says.
                if (numShots == 0 || cDrone)
                    which = Shoot.With.Machinegun;

                _selectedWeapon = which;

                _useLaserAiming = which != Shoot.With.Machinegun; // with machinegun we don't use laser

                // PreShoot's randomized time is stretched by the mission's pre-shoot modifier. The
                // closing Waiting has a nonzero duration, so it ends on progress instead of
                // replanning at once.
                states.Plan(
                    new PreShoot() {duration = Util.ApplyRandomness (data.tPreShoot, data.rPreShoot) * (1.0f + Scene.Mission.PreShootTimeMod (false))},
                    new Shoot (which) { duration = Util.ApplyRandomness(data.tShoot, data.rShoot)},
                    new PostShoot() {duration = Util.ApplyRandomness(data.tPostShoot, data.rPostShoot)},
                    new Waiting() {duration = Util.ApplyRandomness(data.tCovered, data.rCovered)}
                    );
                numShots++;
            }

            // Done ends the current zero-length Waiting so the planned states can follow, and the
            // return skips the rest of this frame.
            states.Done();
            return;
        }
        
        #region Aiming
        // The aim point is taken once per cycle. With the rocket launcher it is refreshed every
        // frame.
        if (_aimPoint == null || _selectedWeapon == Shoot.With.RocketLauncher)
        {
            if (_useLaserAiming && 
                (state is PreShoot ||
                state is Shoot))
            {
                if (target is Human && (target as Human).IsInCoverAny())
                {
                    // A new aim point starts the smoothed point up to 3 units off the target, so
                    // the laser visibly sweeps in.
                    if (_aimPoint == null)
                    {
                        _aimPointSmoothed = target.Center() + Util.RandomInCircle() * 3.0f;
                    }
                    _aimPoint = target.Center();

                }
            }
        }

        if (_aimPoint != null)
        {
            // Lerp factor 5 × deltaTime closes about 8 percent of the gap per frame at 60 fps.
            _aimPointSmoothed = Vector3.Lerp(_aimPointSmoothed, (Vector3)_aimPoint, Time.deltaTime * 5);
        }

        if (state is PreShoot && _aimPoint != null && target != null)
        {
            // adding random waving
            Vector3 ampl = (1.0f - state.progress) * 0.5f * (Quaternion.LookRotation(target.Center() - Center()) * new Vector3(Mathf.Sin(5.0f * Time.time / 0.75f + Mathf.PI * 0.5f), Mathf.Cos(4.0f * Time.time / 0.75f))); 
            shootingTo = (Vector3)_aimPoint + ampl;
            // A Player in cover whose cover has destructibles is aimed at through the first
            // destructible's bounds center.
            if (target is Player && (target as Player).IsCoveredIn())
            {
                if ((target as Player).GetCover().GetDestructibles().Count > 0)
                {
                    shootingTo = (target as Player).GetCover().GetDestructibles().First().GetBounds().center + ampl;
                }
            }
        }

        var shoot = state as Shoot;
        if (shoot != null)
        {
			// Cannon shots wait until the main gun is aimed. The other weapons fire whenever Shoot
			// runs.
			if (shoot.with != Shoot.With.Cannon || _isMainGunAimed) {

				// Damage rate comes from parameter 3, 4 or 5 for machinegun, cannon or rockets,
				// and defaults to 300.
				int data_index = (shoot.with == Shoot.With.Machinegun) ? 3 : ((shoot.with == Shoot.With.Cannon) ? 4 : 5);
				float timesPercent = data.GetParam<float>("chicken", data_index, 300f);
				float current_damage = plannedDamage;
			
				// time takes to finish current shoot stage
				float remaining_time = 0;
				// Remaining time is the length of one full cycle. With no Shoot in the history it
				// counts from the start: 3 seconds plus before, pre-shoot and shoot times.
				if (Util.FirstOfType<Shoot, FullState>(states.xhistory) == null)
				{
					remaining_time = 3.0f + data.tBeforeShoot + data.tPreShoot * (1.0f + Scene.Mission.PreShootTimeMod(false)) + data.tShoot;
				} else {
					remaining_time = data.tPostShoot + data.tAfterShoot + data.tCovered + data.tBeforeShoot + data.tPreShoot * (1.0f + Scene.Mission.PreShootTimeMod(false)) + data.tShoot;
				}

				// damage per second adjusted for shoot state
				float timesDamage = timesPercent * remaining_time;

				// damage that should be finally planned to get to shoot1 state
				// burst damage or 50%
				var toPlan = Math.Min(timesDamage * 0.5f, current_damage);

				// For example, a rate of 10 over 6 seconds gives 60, so at most 30 is planned now.
				// Only weapons that IsActuallyShooting approves take part.
				PlanShooting (timesDamage, toPlan, weapons.Keys.Where(w => IsActuallyShooting(w)).ToArray());

				// update _shootingTo in case of aiming lost or interruption
				if (_aimPoint != null && target != null)
				{
					// The shot moves from the smoothed aim point toward the target center and
					// covers 80 percent of the way by the end of Shoot.
					shootingTo = Vector3.Lerp(_aimPointSmoothed, target.Center(), state.progress * 0.8f);
					if (target is Player && (target as Player).IsCoveredIn())
					{
						if ((target as Player).GetCover().GetDestructibles().Count > 0)
						{
							shootingTo = (target as Player).GetCover().GetDestructibles().First().GetBounds().center;
						}
					}
				} else if (target != null) {
					shootingTo = target.Center();
					if (target is Player && (target as Player).IsCoveredIn())
					{
						if ((target as Player).GetCover().GetDestructibles().Count > 0)
						{
							shootingTo = (target as Player).GetCover().GetDestructibles().First().GetBounds().center;
						}
					}
				}
			}
        }
        #endregion

        if (_laserRocket != null)
        {
            // The rocket laser shows through PreShoot and Shoot when rockets are selected with
            // laser aiming.
            Visual.UpdateLaser(_laserRocket, (state is PreShoot || state is Shoot) && _useLaserAiming && _selectedWeapon == Shoot.With.RocketLauncher, state.progress, ShootingTo());
        }

        if (_laserGun != null)
        {
            // The cannon laser shows only during PreShoot.
            Visual.UpdateLaser(_laserGun, (state is PreShoot) && _useLaserAiming && _selectedWeapon == Shoot.With.Cannon, state.progress, ShootingTo());
        }

        // Timed states finish when their progress reaches 1. A zero-length Waiting is excluded
        // because the planning branch above ends it.
        if (state is Sleeping || 
            state is WakingUp ||
            state is PreShoot || 
            state is Shoot ||
            state is PostShoot ||
            state is Waiting && state.duration != 0)
        {
            if (state.progress >= 1)
            {
                states.Done();
                return;
            }
        }
        
		base.OnUpdate(state);
	}

    /// <summary>
    /// The lamps turn on as waking finishes, and the snipering started on entering PreShoot with
    /// laser aiming is stopped on leaving it.
    /// </summary>
    protected override void OnLeave(CharState state)
    {
        if (state is WakingUp)
        {
            EnableLamps(true);
        }

        if (state is PreShoot && _useLaserAiming)
        {
            Scene.Hive.StopSnipering(this);
        }

        base.OnLeave(state);
    }

    protected override void OnHurt()
    {
        base.OnHurt();
    }
    
    /// <summary>
    /// The pain integer is reset to 0 once an animator transition named pain begins.
    /// </summary>
    void SetPain(int pain)
    {
        _animator.SetInteger(Animator.StringToHash("pain"), pain);
    }

    /// <summary>
    /// Non-aggressive tanks take no damage. A hit on the scanned weak spot is multiplied, counted
    /// here and in mission statistics, and announced with a sound and a status message.
    /// </summary>
    protected override float ModifyDamage (float damage, DamageInfo info)
    {
        if (IsNonAggressive())
            return 0;

        if (info is HitInfo)
        {
            var hit = info as HitInfo;
            if (hit.hitObject && IsWeakSpotHit(weakSpot, hit.hitPoint, hit.weakSpotDistance))
            {
                damage *= weakSpotDamageModifier;
                weakSpotHits++;
                Main.Instance.Statistics.missionStatistics.weakSpotHits++;
                Scene.EffectsManager.PlayCachedSound("weak_spot",Vector3.zero);
                if (_status != null)
					_status.ReportQuick(UIUtil.ToNGUIString(Color.red) + Singleton<HdLocalizationManager>.Instance.Localize("Critical Hit!"));
            }
        }

        return base.ModifyDamage (damage, info);
    }

    protected override void OnBaseLayerTransitionStarted(AnimatorTransitionInfo transitionInfo)
    {
        if (transitionInfo.userNameHash == Animator.StringToHash("pain"))
        {
            SetPain(0);
        }
    }

    /// <summary>
    /// Shows or hides every descendant named LampGlowPos.
    /// </summary>
    public void EnableLamps(bool enable)
    {
        Util.FindCustomChildren(this.gameObject, o => o.name == "LampGlowPos").ToList(). ForEach(o => 
        {
            o.SetActive(enable);
		});
    }

    /// <summary>
    /// Empty override: the base class's collider resizing is not done for this character.
    /// </summary>
    protected override void UpdateColliderSizes()
    {
    }

    #region IWeakSpot
    /// <summary>
    /// An invulnerable tank returns before anything else, including the base Scan. The first scan
    /// picks the turret's collider, or a child collider if it has none, and stores the damage
    /// multiplier.
    /// </summary>
    public override void Scan(float damageModifier, bool scanExplosivePoints)
    {
		if (isInvulnerable) {
			return;
		}
		if (!IsScanned())
        {
            // workaround, because main box is overlapping with this one...
            weakSpot = mainTurret.GetComponent<Collider>();
            if (!weakSpot)
            {
                weakSpot = mainTurret.GetComponentInChildren<Collider>();
            }
            weakSpotDamageModifier = damageModifier;
        }
        base.Scan(damageModifier, scanExplosivePoints);
    }

    /// <summary>
    /// No weak spot is reported until the tank has been scanned.
    /// </summary>
    public override Collider GetWeakSpot()
    {
        return IsScanned() ? weakSpot : null;
    }

    public override int GetWeakSpotHits()
    {
        return weakSpotHits;
    }
    #endregion

    #region IShooter
    public virtual void OnWeaponShot()
    {
    }

    public bool WantToShoot() { return state is PreShoot; }

    public bool IsShooting() { return state is Shoot; }

    public bool IsShootingWithMachinegun() { return state is Shoot && (state as Shoot).with == Shoot.With.Machinegun; }
    public bool IsShootingWithCannon() { return state is Shoot && (state as Shoot).with == Shoot.With.Cannon; }
    public bool IsShootingWithRockets() { return state is Shoot && (state as Shoot).with == Shoot.With.RocketLauncher; }

    /// <summary>
    /// A null weapon asks whether any Shoot is running. Otherwise the weapon's name, without a Tank
    /// or APC prefix, must equal the selected With name, so TankCannon matches Cannon.
    /// </summary>
    public bool IsActuallyShooting(Weapon weapon)
    {
        var s = state as Shoot;
        if (weapon == null)
            return s != null;

        if (s == null)
            return false;

        // specific part must be related to weapon type being enabled
        if (Util.WithoutPrefix (weapon.name, "Tank") != s.with.ToString() && Util.WithoutPrefix (weapon.name, "APC") != s.with.ToString()) {
            return false;
        }

        // Weapons named with Cannon, and every weapon on an APC, also wait for the main gun to be
        // aimed.
        return !(weapon.name.Contains("Cannon") || isAPC) || _isMainGunAimed;
    }

    public Character ShootingToCharacter() { return Hive.GetTarget(this); }
    public Vector3 ShootingTo() { return shootingTo; }

    /// <summary>
    /// The barrel index is ignored. Each weapon fires from the barrel it was attached to in Init.
    /// </summary>
    public Transform GetMuzzle(Weapon weapon, int barrel)
    {
        return weapons[weapon].transform;
    }

    public bool IsInCover() { return false; }
    #endregion

    /// <summary>
    /// True while the tank is asleep, waking or driving to a place.
    /// </summary>
    public bool IsMovingToPlace()
    {
        return state is Walking ||
               state is WakingUp ||
               state is Sleeping;
    }
}
