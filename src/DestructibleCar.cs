/*
 * Makes a car that splits incoming damage between its wheels, windows, doors and headlights, takes
 * the rest off its own hit points, and blows apart once those reach zero. Start gathers the
 * rigidbodies, hides the broken-window models, starts an optional alarm and sets a heavy drag.
 * Update then eases that drag back to each body's own value over two seconds and adds a FixedJoint
 * to the chassis. OnDamage sends HitInfo and ExplosionInfo to the two Damage overloads. Explode
 * frees the parts, pushes them, swaps the models and schedules OnAfterExplosion. SetDelegates must
 * be called for the stage-start and cover events to reach this car, and OnStageStarted uses the
 * player distances gathered from those events to decide whether to remove the car.
 */
using UnityEngine;
using Zenmetor.SoundManager;

public class DestructibleCar : Destructible
{
    /// <summary>
    /// Breakable glass. Once hitPoints drops to zero or below, the unbroken object is hidden and
    /// the broken one is shown.
    /// </summary>
    [System.Serializable]
    public class Window
    {
        public int hitPoints;
        public GameObject unbroken;
        public GameObject broken;
    }

    /// <summary>
    /// Wheel hit points. The crossing hit shrinks the SphereCollider on gameObject to 75% of its
    /// radius.
    /// </summary>
    [System.Serializable]
    public class Wheel
    {
        public int hitPoints;
        public GameObject gameObject; // tire with collider
    }

    /// <summary>
    /// lockHitPoints guards the door's FixedJoint. At zero the joint is destroyed and the
    /// HingeJoint limits are widened by the two deltas; if both deltas are zero, the limits are
    /// left alone.
    /// </summary>
    [System.Serializable]
    public class Door
    {
        public int lockHitPoints;
        public float jointMinLimitDelta;
        public float jointMaxLimitDelta;
        public GameObject gameObject;
    }

    public GameObject chassis;
    public Door[] doors;
    public Window[] windows;
    public Wheel[] wheels;
    public GameObject[] headlights;
    public GameObject emergencyLights;
    public GameObject baseModel;
    public GameObject destroyedModel;
    public GameObject lampsModel;

    public GameObject fxEngineSmokePrefab;
    public GameObject fxExplosionPrefab;
    /// <summary>
    /// SetCover can override these two values. Explode passes their midpoint and half-range; for
    /// example, min 0 and max 100 give 50 and 50.
    /// </summary>
    public float explosionDamageMax = 100.0f;
    public float explosionDamageMin = 0.0f;
    /// <summary>
    /// Start adds this padding to each half-extent of the car's bounds, so 1.0 grows every side of
    /// the box by one unit.
    /// </summary>
    public float explosionNeigborehoodZone = 1.0f;
    public float explosionForce = 0.0f;

    /// <summary>
    /// _isExploded stops Explode from running twice and stops the emergency lights from flashing.
    /// _isFullyBroken is what IsDestroyed reports.
    /// </summary>
    private bool _isExploded;
    private bool _isFullyBroken;

    private Rigidbody[] _rigidbodies;
    /// <summary>
    /// Holds each body's original drag at the same index as in _rigidbodies, so the startup blend
    /// can return to it.
    /// </summary>
    private float[] _dragBuffer;
    private const float StartupDrag = 25.0f;
    private bool _startupDragEnabled = true;
    private const float StartupDragDuration = 2.0f;
    private float _startupDragTime;

    public bool destroyOnStageStart = true;
    /// <summary>
    /// Random.Range with int arguments excludes the max, so this is 10 or 11 rad/s.
    /// </summary>
    private float _emergencyOmega;

    /// <summary>
    /// Player-distance samples, all starting at zero. OnStageStarted acts only when the count is
    /// above zero, and it compares against the largest sampled distance.
    /// </summary>
    private int _playerDistanceMeasurements;
    private float _minPlayerDistance;
    private float _maxPlayerDistance;

    private bool _explosionBoundsCaptured;
    private Bounds _explosionBounds;

    /// <summary>
    /// Alarm instance owned by this car. It is stopped and disposed on explosion or destroy.
    /// </summary>
    private ISoundEffectInstance _iAlarmSound;

    private ISoundEffect _explosionSound;
    private ISoundEffect _windowCrashSound;

    /// <summary>
    /// Makes every enabled collider in the hierarchy ignore every other one, so wheels, doors and
    /// body don't push each other apart. Start runs this before the wheel colliders are toggled, so
    /// only colliders enabled at that moment are paired.
    /// </summary>
    private void DisableLocalCollisions()
    {
        Collider[] colliders = GetComponentsInChildren<Collider>();

        // Ignore all collisions between wheels and car body
        foreach (Collider collider1 in colliders)
            if (collider1.enabled)
                foreach (Collider collider2 in colliders)
                    if (collider2.enabled)
                        if (collider2 != collider1)
                            Physics.IgnoreCollision(collider1, collider2);
    }

    /// <summary>
    /// GetComponentsInChildren also returns the wheel's own collider, so it is skipped. The method
    /// disables the other colliders and returns true if at least one existed.
    /// </summary>
    private bool DisableConvexColliders(Wheel wheel)
    {
        bool result = false;

        Collider[] colliders = wheel.gameObject.GetComponentsInChildren<Collider>();
        Collider wheelCollider = wheel.gameObject.collider;

        foreach (Collider collider in colliders)
            if (collider != wheelCollider)
            {
                collider.enabled = false;
                result = true;
            }

        return result;
    }

    /// <summary>
    /// Mirror of DisableConvexColliders. Start uses the return value as a probe before disabling
    /// the colliders again, and Explode enables them for good.
    /// </summary>
    private bool EnableConvexColliders(Wheel wheel)
    {
        bool result = false;

        Collider[] colliders = wheel.gameObject.GetComponentsInChildren<Collider>();
        Collider wheelCollider = wheel.gameObject.collider;

        foreach (Collider collider in colliders)
            if (collider != wheelCollider)
            {
                collider.enabled = true;
                result = true;
            }

        return result;
    }

    /// <summary>
    /// Saves each body's drag and replaces it with StartupDrag. With no rigidbodies, _dragBuffer
    /// stays null, which UpdateStartupDrag checks.
    /// </summary>
    private void InitStartupDrag()
    {
        int length = _rigidbodies.Length;

        if (length > 0)
        {
            _dragBuffer = new float[length];

            for (int i = 0; i < length; i++)
            {
                _dragBuffer[i] = _rigidbodies[i].drag;
                _rigidbodies[i].drag = StartupDrag;
            }
        }
    }

    /// <summary>
    /// Blends drag linearly from 25 toward the saved value. For example, with an original drag of
    /// 0.5 after one second, k is 0.5 and drag is 25*0.5 + 0.5*0.5 = 12.75. At two seconds the
    /// blend ends for good and the chassis gets its FixedJoint.
    /// </summary>
    private void UpdateStartupDrag()
    {
        if (_startupDragEnabled && _rigidbodies != null && _rigidbodies.Length > 0 && _dragBuffer != null)
        {
            _startupDragTime += Time.deltaTime;
            // Clamping lets k reach exactly 1, so the last step restores the original drag
            // precisely.
            _startupDragTime = _startupDragTime > StartupDragDuration ? StartupDragDuration : _startupDragTime;

            float k = Mathf.Clamp01(_startupDragTime / StartupDragDuration);

            for (int i = 0, length = _rigidbodies.Length; i < length; i++)
                _rigidbodies[i].drag = StartupDrag * (1 - k) + _dragBuffer[i] * k;

            _startupDragEnabled = _startupDragTime < StartupDragDuration;

            if (!_startupDragEnabled && chassis)
                chassis.AddComponent<FixedJoint>();
        }
    }

    /// <summary>
    /// Removes the car when the player is more than 0.5 beyond the largest sampled distance. For
    /// example, with a max of 8, a current distance of 9 destroys the car. At 8.4 the car is kept
    /// and its emergency lights are switched off for good.
    /// </summary>
    void OnStageStarted(int index)
    {
        if (_playerDistanceMeasurements > 0)
        {
            Vector3 v = Scene.Player.transform.position - transform.position;
            float d = v.magnitude;

            bool destroyThis = (d > _maxPlayerDistance + 0.5f);

            if (destroyOnStageStart && gameObject && destroyThis == true)
            {
                Destroy(gameObject);
            }
            else
            {
                if (emergencyLights)
                {
                    emergencyLights.SetActive(false);
                    // Clearing the field makes Update and Start's later checks skip the lights.
                    emergencyLights = null;
                }
            }
        }
    }

    /// <summary>
    /// Overload matching the cover-change event signature.
    /// </summary>
    void OnPlayerCoverStateChange(Character character)
    {
        OnPlayerCoverStateChange(character, false);
    }

    /// <summary>
    /// Records a distance only for the Player, and only while the player is in cover or when forced
    /// by Update's first measurement.
    /// </summary>
    void OnPlayerCoverStateChange(Character character, bool forceMeasurement)
    {
        Player p = character as Player;

        if (p != null)
        {
            if (p.IsCoveredIn() || forceMeasurement)
            {
                Vector3 v = p.transform.position - transform.position;
                float d = v.magnitude;

                _minPlayerDistance = Mathf.Min(d, _minPlayerDistance);
                _maxPlayerDistance = Mathf.Max(d, _maxPlayerDistance);

                _playerDistanceMeasurements++;
            }
        }
    }

    /// <summary>
    /// Copies each explosion setting from cover data only when it is non-negative, so negative
    /// values keep the inspector values. The center value feeds Min and the borders value feeds
    /// Max.
    /// </summary>
    protected override void SetCover()
    {
        base.SetCover();

        if (_coverData != null)
        {
            if (_coverData.explosionDamageCenter >= 0.0f)
                explosionDamageMin = _coverData.explosionDamageCenter;

            if (_coverData.explosionDamageBorders >= 0.0f)
                explosionDamageMax = _coverData.explosionDamageBorders;

            if (_coverData.explosionRadius >= 0.0f)
                explosionNeigborehoodZone = _coverData.explosionRadius;

            if (_coverData.explosionImpulse >= 0.0f)
                explosionForce = _coverData.explosionImpulse;
        }
    }

    /// <summary>
    /// Releases the sounds and unsubscribes the event handlers, skipping each unsubscribe when its
    /// owner no longer exists. The base teardown runs last.
    /// </summary>
    protected override void OnDestroy()
    {
        if (_windowCrashSound != null)
            _windowCrashSound.Dispose();

        if (_explosionSound != null)
            _explosionSound.Dispose();

        if (_iAlarmSound != null)
        {
            _iAlarmSound.Stop();
            _iAlarmSound.Dispose();
        }

        if (Main.Exists)
            Main.Instance.Events.onStageStarted -= OnStageStarted;

        if (Scene.Exists())
            Scene.Player.onCoverStateChange -= OnPlayerCoverStateChange;

        base.OnDestroy();
    }

    protected override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// Order matters here: the rigidbodies must be gathered before InitStartupDrag, and local
    /// collisions are paired before the wheel colliders are switched off.
    /// </summary>
    protected override void Start()
    {
        _emergencyOmega = Random.Range(10, 12);
        _hitPoints = maxHitPoints;
        _rigidbodies = GetComponentsInChildren<Rigidbody>();

        DisableLocalCollisions();

        // Broken windows are hidden by default
        foreach (var window in windows)
            window.broken.SetActive(false);

        // Each wheel has 2 colliders: one is convex and another is normal
        foreach (var wheel in wheels)
            if (EnableConvexColliders(wheel) == true)
                DisableConvexColliders(wheel);

        // The destroyed model stays hidden until Explode.
        if (destroyedModel)
            destroyedModel.SetActive(false);

        if (lampsModel)
            lampsModel.SetActive(true);

        if (emergencyLights)
        {
            // Looks for the Projector on the lights object first, then in its children. The
            // material is instantiated so that setting the light direction and position changes
            // only this car's copy.
            Projector p = emergencyLights.GetComponent<Projector>();
            p = p ? p : emergencyLights.GetComponentInChildren<Projector>();

            if (p)
            {
                p.material = Instantiate(p.material) as Material;
                p.material.SetVector("_LightDir", p.transform.forward);
                p.material.SetVector("_LightPos", p.transform.position);
            }

            // The effect handle is disposed after spawning, while the spawned instance is kept in
            // _iAlarmSound.
            ISoundEffect effect = SoundManager.Instance.GetEffect("car_alarm");

            if (effect != null)
            {
                _iAlarmSound = effect.SpawnInstance();

                if (_iAlarmSound != null)
                {
                    _iAlarmSound.position = transform.position;
                    _iAlarmSound.Play();
                }

                effect.Dispose();
            }
        }

        // Projected textures are disabled by performance settings (bad graphics card or toggled in options)
        if (emergencyLights && Main.Instance.QualitySetter != null && Main.Instance.QualitySetter.ProjectedTexturesEnabled == false)
        {
            // This runs after the alarm has started, so the alarm keeps playing without the
            // lights.
            Destroy(emergencyLights.gameObject);
            emergencyLights = null;
        }

        InitStartupDrag();

        // The padded bounds are captured once, so later movement of the car does not shift the
        // area passed to Explode.
        _explosionBounds = GetBounds();
        _explosionBounds.extents += Vector3.one * explosionNeigborehoodZone;
        _explosionBoundsCaptured = true;

        base.Start();
    }

    /// <summary>
    /// Flashes the emergency lights and, while destroyOnStageStart is set and no sample exists yet,
    /// forces one distance measurement so OnStageStarted has a baseline.
    /// </summary>
    protected override void Update()
    {
        UpdateStartupDrag();

        if (emergencyLights && Main.Instance.QualitySetter != null && Main.Instance.QualitySetter.ProjectedTexturesEnabled == true)
        {
            // Lights are on during the positive half of the sine. With omega 10, the period is
            // about 0.63 s, so they stay on for about 0.31 s.
            bool b = Mathf.Sin(_emergencyOmega * Time.time) > 0 && _isExploded == false;

            if (b)
            {
                if (emergencyLights.activeSelf == false)
                    emergencyLights.SetActive(true);
            }
            else
            {
                if (emergencyLights.activeSelf == true)
                    emergencyLights.SetActive(false);
            }
        }

        // Delayed intialization: at OnEnable signal can be not yet fully set (not all delegates can be self-assigned)
        if (destroyOnStageStart)
            if (_playerDistanceMeasurements == 0)
                OnPlayerCoverStateChange(Scene.Player, true);

        base.Update();
    }

    /// <summary>
    /// Must be called for OnStageStarted and the cover samples to work; OnDestroy removes both
    /// handlers.
    /// </summary>
    public void SetDelegates()
    {
        Main.Instance.Events.onStageStarted += OnStageStarted;
        Scene.Player.onCoverStateChange += OnPlayerCoverStateChange;
    }

    public override bool IsExplosive()
    {
        return true;
    }

    public override Destructible.Priority GetDestructiblePriority()
    {
        return Destructible.Priority.BeforeEffects;
    }

    /// <summary>
    /// Each caller passes damage only while hitPoints is above zero, so the collider shrinks once,
    /// on the hit that crosses zero. The wheel object needs a SphereCollider.
    /// </summary>
    private void DamageWheel(Wheel wheel, int damage)
    {
        wheel.hitPoints -= damage;

        if (wheel.hitPoints <= 0)
            wheel.gameObject.GetComponent<SphereCollider>().radius *= 0.75f;
    }

    /// <summary>
    /// Callers gate on hitPoints above zero, so each window breaks once. The crash sound is fetched
    /// on the first break, cached, and disposed in OnDestroy.
    /// </summary>
    private void DamageWindow(Window window, int damage)
    {
        window.hitPoints -= damage;

        if (window.hitPoints <= 0)
        {
            Scene.EffectsManager.HideDecals(window.unbroken);
            window.unbroken.SetActive(false);
            window.broken.SetActive(true);

            if (_windowCrashSound == null)
                _windowCrashSound = SoundManager.Instance.GetEffect("car_window");

            if (_windowCrashSound != null)
                _windowCrashSound.Play(window.broken.transform.position);
        }
    }

    /// <summary>
    /// Destroys the lock joint, then widens the hinge limits. For example, limits of 0..0 with
    /// deltas of -10 and 80 become -10..80.
    /// </summary>
    private void DamageDoor(Door door, int damage)
    {
        door.lockHitPoints -= damage;

        if (door.lockHitPoints <= 0)
        {
            FixedJoint j = door.gameObject.GetComponent<FixedJoint>();

            if (j)
                Destroy(j);

            if (door.jointMinLimitDelta != 0.0f || door.jointMaxLimitDelta != 0.0f)
            {
                HingeJoint hj = door.gameObject.GetComponent<HingeJoint>();

                if (hj)
                {
                    JointLimits v = hj.limits;
                    v.min += door.jointMinLimitDelta;
                    v.max += door.jointMaxLimitDelta;

                    hj.limits = v;
                }
            }
        }
    }

    /// <summary>
    /// The damage value is ignored; any call hides the headlight and its decals.
    /// </summary>
    private void DamageHeadlight(GameObject headlight, int damage)
    {
        if (headlight)
        {
            Scene.EffectsManager.HideDecals(headlight);
            headlight.SetActive(false);
        }
    }

    /// <summary>
    /// Runs once. It damages the surroundings, swaps the model and layers, frees and pushes all
    /// loose parts, hands doors and wheels to the effects manager, and ends with sound and bullet
    /// time.
    /// </summary>
    private void Explode(DamageInfo damageInfo)
    {
        if (_isExploded)
            return;

        _isExploded = true;

        // Maps a body's speed to drag. At speed 1 or less, drag is 0.05; at 10 or more, it is 1.0.
        // At 5.5, t is 0.5, t^4 is 0.0625, and drag is about 0.109.
        System.Action<Rigidbody> bodyIterator = delegate(Rigidbody body)
        {
            float v = body.velocity.magnitude;
            float t = Mathf.Clamp01((v - 1.0f) / 9.0f);

            t = Mathf.Pow(t, 4.0f);

            const float dt = 0.05f;
            const float db = 1.0f;

            float d = dt * (1 - t) + db * t;

            body.drag = d;
        };

        // Remove drag from all parts affected by explosion forces

        FixedJoint j = chassis.GetComponent<FixedJoint>();

        // Removing the joint added when the startup blend ended frees the chassis to move.
        if (j)
            Destroy(j);

        // Falls back to the car root when there is no FxExplosion child.
        GameObject fxEpicenter = Util.FindChildInHierarchy(gameObject, "FxExplosion");

        if (!fxEpicenter)
            fxEpicenter = gameObject;

        // Passes the midpoint and half-range of the damage settings together with the padded
        // bounds captured in Start. The Destructible filter matches only this car.
        Util.ExplosionDealsDamage(explosionDamageMin + (explosionDamageMax - explosionDamageMin) / 2.0f,
                                  (explosionDamageMax - explosionDamageMin) / 2.0f,
                                  damageInfo.ammoType,
                                  _explosionBounds, null, null,
                                  StartupDrag,
				  delegate (Character c) { return true; },
                                  delegate(Destructible d) { return d == this; },
                                  false);

        // Switch the car off the Dynamic layer that receives explosions
        Util.SetLayer(gameObject, false, Const.LayerRagdoll);

        GameObject fxEngineSmoke = Util.FindChildInHierarchy(gameObject, "FxEngineSmoke");

        if (fxEngineSmoke)
            Util.SetLayer(fxEngineSmoke, Const.LayerTransparentFX);

        // Add additional explosion effects
        GameObject fxExplosion = (GameObject) Instantiate(fxExplosionPrefab, fxEpicenter.transform.position, fxEpicenter.transform.rotation);
        // Clearing the prefab makes the hitPoints checks in both Damage overloads skip Explode
        // afterwards.
        Destroy(fxExplosion, 5.0f);
        fxExplosionPrefab = null;

        // Add directional forces
        chassis.rigidbody.AddExplosionForce(explosionForce, fxEpicenter.transform.position, 0.0f, Random.Range(0.0f, 0.3f));

        int i;

        for (i = 0; i < wheels.Length; i++)
        {
            if (wheels[i].hitPoints > 0)
                DamageWheel(wheels[i], wheels[i].hitPoints);

            var hj = wheels[i].gameObject.GetComponent<HingeJoint>();
            // Sets break force and torque to twice the wheel's mass, so the hinges give way under
            // small loads. Each wheel needs a HingeJoint and a rigidbody.
            hj.breakForce = wheels[i].gameObject.rigidbody.mass * 2.0f;
            hj.breakTorque = wheels[i].gameObject.rigidbody.mass * 2.0f;
        }

        for (i = 0; i < windows.Length; i++)
            if (windows[i].hitPoints > 0)
                DamageWindow(windows[i], windows[i].hitPoints);

        for (i = 0; i < doors.Length; i++)
        {
            if (doors[i].lockHitPoints > 0)
                DamageDoor(doors[i], doors[i].lockHitPoints);

            doors[i].gameObject.rigidbody.AddExplosionForce(explosionForce, fxEpicenter.transform.position, 0.0f, Random.Range(0.0f, 0.3f));

            // Each copy is made from the instance just spawned, because the prefab field was
            // cleared above. Each copy is removed after five seconds.
            fxExplosion = (GameObject) Instantiate(fxExplosion, doors[i].gameObject.transform.position, doors[i].gameObject.transform.rotation);
            Destroy(fxExplosion, 5.0f);

            Scene.EffectsManager.Kill(doors[i].gameObject.rigidbody, bodyIterator);
        }

	// On a 50% roll, the wheel nearest the camera, by squared distance, is launched toward a point
	// just above the camera with an impulse of 20 times its mass. t stays -1 otherwise, or when
	// there are no wheels.
	bool b = Util.Chance(50.0f);
	int t = -1;

        if (b)
        {
            Vector3 v = Scene.Camera.transform.position;

            float d = float.MaxValue;

            for (i = 0; i < wheels.Length; i++)
            {
                Vector3 m = wheels[i].gameObject.transform.position - v;
                float r = m.sqrMagnitude;

                if (r < d)
                {
                    t = i;
                    d = r;
                }
            }

            if (t >= 0)
            {
                Wheel wheel = wheels[t];
                float mass = wheel.gameObject.rigidbody.mass;

                wheel.gameObject.rigidbody.AddForce((v + Vector3.up + Random.onUnitSphere * 0.3f - wheel.gameObject.transform.position).normalized * mass * 20.0f, ForceMode.Impulse);
            }
        }

        // The launched wheel skips the explosion force. Every wheel then switches to its secondary
        // colliders, losing its main collider if it has any, and is handed to the effects manager.
        for (i = 0; i < wheels.Length; i++)
        {
            if (i != t)
            { 
                wheels[i].gameObject.rigidbody.AddExplosionForce(explosionForce, fxEpicenter.transform.position, 0.0f, Random.Range(0.0f, 0.3f));
            }

            if (EnableConvexColliders(wheels[i]) == true)
                Destroy(wheels[i].gameObject.collider);

            Scene.EffectsManager.Kill(wheels[i].gameObject.rigidbody, bodyIterator);
        }

        for (i = 0; i < headlights.Length; i++)
            DamageHeadlight(headlights[i], int.MaxValue);

        if (baseModel)
            baseModel.SetActive(false);

        if (destroyedModel)
            destroyedModel.SetActive(true);

        if (lampsModel)
            lampsModel.SetActive(false);

        // Door hinges are removed 0.125 s later, after the explosion forces have acted on them.
        Invoke("OnAfterExplosion", 0.125f);

        // Pushing the timer past the end makes any running startup blend jump to its final step on
        // the next Update.
        _startupDragTime = StartupDragDuration + 1.0f;

        _explosionSound = SoundManager.Instance.GetEffect("Gre_explosion");

        if (_explosionSound != null)
            _explosionSound.Play(fxEpicenter.transform.position);

        if (_iAlarmSound != null)
        {
            _iAlarmSound.Stop();
            _iAlarmSound.Dispose();
            _iAlarmSound = null;
        }

        _isFullyBroken = true;
    }

    /// <summary>
    /// Removes the remaining door hinges, spins each freed door with a random impulse torque of 0.5
    /// times its mass, then starts bullet time.
    /// </summary>
    private void OnAfterExplosion()
    {
        for (int i = 0, length2 = doors.Length; i < length2; i++)
        {
            HingeJoint hj = doors[i].gameObject.GetComponent<HingeJoint>();

            if (hj)
            {
                Destroy(hj);

                Vector3 v = new Vector3(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f));
                doors[i].gameObject.rigidbody.AddTorque(v.normalized * doors[i].gameObject.rigidbody.mass * 0.5f, ForceMode.Impulse);
            }
        }

        Main.Instance.TimeControl.RunBulletTime(2.5f, 0.050f, 0.25f, 0.25f);
    }

    /// <summary>
    /// Spawns the smoke once under the FxEngineSmoke child and then clears the prefab. Without that
    /// child, the prefab is kept and the next hit tries again.
    /// </summary>
    private void ShowEngineSmoke()
    {
        if (fxEngineSmokePrefab)
        {
            GameObject fxEngineSmoke = Util.FindChildInHierarchy(gameObject, "FxEngineSmoke");

            if (fxEngineSmoke)
            {
                GameObject fxEngineSmokeObj = (GameObject) Instantiate(fxEngineSmokePrefab, fxEngineSmoke.transform.position, fxEngineSmoke.transform.rotation);
                fxEngineSmokeObj.transform.parent = fxEngineSmoke.transform;

                Util.SetLayer(fxEngineSmokeObj, Const.LayerTransparentFX);

                fxEngineSmokePrefab = null;
            }
        }
    }

    /// <summary>
    /// Wheel and window hits zero the damage so the body loses nothing. Door hits pass damage
    /// through while the lock holds, then zero it. Headlight hits still reach the body.
    /// </summary>
    private void Damage(HitInfo hitInfo)
    {
        // Check the car is hit to some parts
        for (int i = 0; i < wheels.Length; i++)
            if (hitInfo.hitObject == wheels[i].gameObject)
            {
                if (wheels[i].hitPoints > 0)
                    DamageWheel(wheels[i], (int) hitInfo.damage);

                hitInfo.damage = 0.0f;
            }

        for (int i = 0; i < windows.Length; i++)
            if (hitInfo.hitObject == windows[i].unbroken)
            {
                if (windows[i].hitPoints > 0)
                    DamageWindow(windows[i], (int) hitInfo.damage);

                hitInfo.damage = 0.0f;
            }

        // Doors are matched by the parent of the hit object, not the hit object itself.
        Transform p = hitInfo.hitObject == null ? null : hitInfo.hitObject.transform.parent;

        for (int i = 0; i < doors.Length; i++)
            if (p && p.gameObject == doors[i].gameObject)
                if (doors[i].lockHitPoints > 0)
                    DamageDoor(doors[i], (int) hitInfo.damage);
                else
                    hitInfo.damage = 0.0f;

        for (int i = 0; i < headlights.Length; i++)
            if (hitInfo.hitObject == headlights[i])
                DamageHeadlight(headlights[i], int.MaxValue);

        // Clamped to the remaining hit points; for example, 30 hit points and 50 damage give 30
        // actual damage and 0 left.
        hitInfo.actualDamage = Mathf.Min(_hitPoints, hitInfo.damage);
        _hitPoints -= hitInfo.actualDamage;

        // For example, with a max of 90, smoke starts once hit points fall below 60.
        if (_hitPoints < maxHitPoints * 2 / 3)
            ShowEngineSmoke();

        // Without a destroyed model, hit points never drop below 1, so the car cannot explode.
        if (destroyedModel == false)
            _hitPoints = Mathf.Max(_hitPoints, 1);

        if (_hitPoints <= 0.0f && fxExplosionPrefab)
            Explode(hitInfo);
    }

    /// <summary>
    /// Any explosion breaks every window and headlight. Doors and wheels get linear falloff: with
    /// radius 10 and distance 4, k is 0.6, so 100 damage becomes 60. Each part is pushed by the
    /// explosion's momentum, and the body takes the full damage.
    /// </summary>
    private void Damage(ExplosionInfo explosionInfo)
    {
        if (explosionInfo == null)
            return;

        for (int i = 0; i < windows.Length; i++)
            if (windows[i].hitPoints > 0)
                DamageWindow(windows[i], windows[i].hitPoints);

        for (int i = 0; i < headlights.Length; i++)
            if (headlights[i])
                DamageHeadlight(headlights[i], int.MaxValue);

        for (int i = 0; i < doors.Length; i++)
        {
            Vector3 v = doors[i].gameObject.transform.position - explosionInfo.epicenter;
            float d = v.magnitude;
            float k = 1.0f - Mathf.Clamp01(d / explosionInfo.radius);

            if (doors[i].lockHitPoints > 0)
                DamageDoor(doors[i], (int) (explosionInfo.damage * k));

            doors[i].gameObject.rigidbody.AddForce(explosionInfo.momentum, ForceMode.Impulse);
        }

        for (int i = 0; i < wheels.Length; i++)
        {
            float d = (wheels[i].gameObject.transform.position - explosionInfo.epicenter).magnitude;
            float k = 1.0f - Mathf.Clamp01(d / explosionInfo.radius);

            if (wheels[i].hitPoints > 0)
                DamageWheel(wheels[i], (int) (explosionInfo.damage * k));

            wheels[i].gameObject.rigidbody.AddForce(explosionInfo.momentum, ForceMode.Impulse);
        }

        explosionInfo.actualDamage = Mathf.Min(_hitPoints, explosionInfo.damage);
        _hitPoints -= explosionInfo.actualDamage;

        if (_hitPoints < maxHitPoints * 2 / 3)
            ShowEngineSmoke();

        if (destroyedModel == false)
            _hitPoints = Mathf.Max(_hitPoints, 1);

        if (_hitPoints <= 0.0f && fxExplosionPrefab)
            Explode(explosionInfo);
    }

    /// <summary>
    /// Damage is ignored before initialization and when the player hits a car not vulnerable to
    /// player weapons.
    /// </summary>
    public override void OnDamage(DamageInfo damageInfo)
    {
        if (isInitialized == false || damageInfo == null)
            return;

        if (damageInfo.source is Player && isVulnerableToPlayerWeapon == false)
            return;

        if (damageInfo is HitInfo)
            Damage(damageInfo as HitInfo);
        else if (damageInfo is ExplosionInfo)
            Damage(damageInfo as ExplosionInfo);

        base.OnDamage(damageInfo);
    }

    public override bool IsDestroyed()
    {
        return _isFullyBroken;
    }

    /// <summary>
    /// Scales part hit points with truncation; for example, 5 scaled by 0.5 gives 2. The car's own
    /// hit points are not changed here.
    /// </summary>
    public override void RestructureHitPoints(float ratio)
    {
        foreach (var data in doors)
            data.lockHitPoints = (int) (data.lockHitPoints * ratio);

        foreach (var data in windows)
            data.hitPoints = (int) (data.hitPoints * ratio);

        foreach (var data in wheels)
            data.hitPoints = (int) (data.hitPoints * ratio);
    }

	/// <summary>
	/// Before Start captures the bounds, the padded box is computed on the fly.
	/// </summary>
	public override void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;

        Bounds b = _explosionBoundsCaptured == false ? GetBounds() : _explosionBounds;

        if (_explosionBoundsCaptured == false)
            b.extents += Vector3.one * explosionNeigborehoodZone;

        Gizmos.DrawWireCube(b.center, b.extents * 2);
    }
}
