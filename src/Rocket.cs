/*
 * Drives a homing rocket that accelerates toward a target delegate, weaving around the line of
 * sight, and explodes on arrival, on contact or after drifting away from the target. Start fills
 * in any weapon data, target or damage left unset by the spawner and estimates the flight time.
 * Each Update steers and moves the rocket by hand. Collisions only raise a flag, and the explosion
 * happens at the start of the next Update. Explode deals area damage, spawns effects and destroys
 * the rocket.
 */
using Zenmetor.SoundManager;
using System;
using System.Linq;
using UnityEngine;

public class Rocket : MonoBehaviourExt
{
    public AnimationCurve randomRatioFromTime;
    public AnimationCurve rotationSpeedFromTime;
    public float randomRotationSpeed = 40.0f;
    public float acceleration = 5.0f;
    public float maxSpeed = 7.0f;

    public LauncherData data { get; set; }
    public Character source { get; set; }
    public Func<Vector3> target { get; set; }
    public float damage { get; set; }

    public Func<Character, bool> charFilter { get; set; }
    public Func<Destructible, bool> destructibleFilter { get; set; }

    private Vector3 velocity = Vector3.zero;
    /// <summary>
    /// Random value in [0, 1000) set in Awake; its fractional part scales speeds and its value
    /// modulo 2 picks the spin direction.
    /// </summary>
    private float seed;
    /// <summary>
    /// Closest distance reached so far; it starts at float.MaxValue so the first frame never counts
    /// as moving away.
    /// </summary>
    private float _bestRange = float.MaxValue;
    /// <summary>
    /// Seconds spent continuously farther than the best distance; it resets to zero whenever the
    /// rocket closes in again.
    /// </summary>
    private float _missingTime = 0.0f;

    private float _expectedTime;
    private float _lifeTime;

    private bool _shouldExplodeOnNextUpdate = false;

    void Awake()
    {
        // Awake runs before any spawner can set properties, so only per-rocket randomness and
        // visuals are set up here.
        seed = Util.Range(0.0f, 1000.0f);

        GameObject nozzle = Util.FindChildInHierarchy(this, "Nozzle");

        Util.AttachInstantiated(nozzle, "FlashEffect");
        Util.AttachInstantiated(nozzle, "FireStretchEffect");
        Util.AttachInstantiated(nozzle, "SmokeLightEffect");
    }

    // Use this for initialization
    void Start()
    {
        // Each default below applies only if the spawner left the property unset between
        // instantiation and Start.
        if (data == null)
        {
            data = Util.RandomFrom(Main.Instance.Data.weapons.Values.OfType<LauncherData>());
        }

        if (target == null)
        {
            target = () => {
                return Scene.Player.Center();
            };
        }

        // Zero damage means "not set", so a deliberate zero-damage rocket gets the launcher's
        // damage instead.
        if (damage == 0.0f)
        {
            damage = data.damage;
        }

        velocity = transform.forward * 1.0f;
        float distanceToTarget = Vector3.Distance(transform.position, target());
        // This is the root of d = t + a·t²/2 (start speed 1, constant acceleration, no speed cap),
        // so the time is an estimate. For a = 5 and d = 10, it gives (-1 + √101)/5 ≈ 1.81 s. The
        // animation curves are sampled against it.
        _expectedTime = (-1 + Mathf.Sqrt(1 + 2 * acceleration * distanceToTarget)) / acceleration;
    }

    // Update is called once per frame
    void Update()
    {
        // The explosion is delayed by one frame so that it runs from Update and not inside the
        // physics callback.
        if (_shouldExplodeOnNextUpdate)
        {
            Explode();
            return;
        }

        float dt = Time.deltaTime;

        var distanceToTarget = Vector3.Distance(transform.position, target());
        if (Scene.Player.IsDefenseFieldActive())
        {
            // While the player's defense field is active, the rocket counts as having arrived one
            // blast radius earlier.
            distanceToTarget -= data.radius;
        }

        // The ratio is taken before this frame's time is added and clamped to [0, 1], so the
        // curves hold their last value once the estimate is exceeded.
        var normalizedLifeTime = Mathf.Clamp01(_lifeTime / _expectedTime);
        _lifeTime += dt;

        // seed % 1 lies in [0, 1), so each rocket gets up to 30% more top speed. For example, seed
        // 123.5 gives 7 × 1.15 = 8.05.
        var currentMaxSpeed = maxSpeed * (1.0f + 0.3f * (seed % 1.0f));
        float currentRandomSpeed = randomRotationSpeed * 100.0f * (1.0f + 0.8f * (seed % 1.0f));

        var toTarget = target() - transform.position;
        toTarget = toTarget.normalized;
        Debug.DrawRay(transform.position, toTarget);

        float timeFactor = Time.time + seed;
        // Rockets whose seed modulo 2 is above 1 spin the other way, so a salvo spreads out in
        // both directions.
        timeFactor = (seed % 2.0f <= 1.0f) ? timeFactor : -timeFactor;
        float randomRatio = randomRatioFromTime.Evaluate(normalizedLifeTime);
        // The wobble is the rocket's right vector rotated about the line of sight by a time-driven
        // angle and scaled by the curve. Adding it to the aim direction makes the rocket spiral
        // around its path.
        var _take2 = randomRatio * (Quaternion.AngleAxis(timeFactor * currentRandomSpeed, toTarget) * transform.right);

        var currentSpeed = Mathf.MoveTowards(velocity.magnitude, currentMaxSpeed, acceleration * dt);
        // The turn per frame is limited to the curve's degrees per second. Both vectors are unit
        // length, so the magnitude argument has no effect.
        toTarget = Vector3.RotateTowards(velocity.normalized, (toTarget + _take2).normalized, rotationSpeedFromTime.Evaluate(normalizedLifeTime) * Mathf.Deg2Rad * dt, 1.0f);

        velocity = toTarget * currentSpeed;

        transform.position += velocity * dt;
        transform.forward = velocity;

        // Distance is measured before this frame's move, and _bestRange still holds last frame's
        // minimum.
        _missingTime = (distanceToTarget > _bestRange) ? _missingTime + dt : 0;

        // After 1.5 s without getting closer than its best distance, the rocket gives up and
        // detonates.
        if (_missingTime > 1.5f)
        {
            Explode();
        }

        // The rocket detonates when it is within 0.1, or when it starts moving away while within
        // 1.0, which catches a near miss.
        if (distanceToTarget < 0.1f || (distanceToTarget > _bestRange && distanceToTarget <= 1.0f))
        {
            Explode();
        }

        _bestRange = Mathf.Min(distanceToTarget, _bestRange);
    }

    private void Explode()
    {
        // A null character filter is replaced with one that accepts every character.
        Util.ExplosionDealsDamage(damage, 0f, 0f, WeaponData.AmmoType.Rocket, transform.position, data.radius, data.innerRadius, source, null, 20.0f, charFilter != null ? charFilter : (c) => { return true; }, destructibleFilter);

        if (data.explosionEffect != string.Empty)
        {
            GameObject go = Instantiate(Resources.Load(data.explosionEffect), transform.position, Quaternion.identity) as GameObject;
            // The effect object gets a MiniScript charged for 3 s, whose last callback destroys
            // it.
            go.AddComponent<MiniScript>().Charge(3f, null, null, null, delegate(MiniScript s) { Destroy(s.gameObject); } );
        }

        if (data.explosionSound != string.Empty)
        {
            // The sound is disposed right after Play, so the rocket does not keep the handle.
            ISoundEffect sound = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("Gre_explosion");
            sound.Play(transform.position);
            sound.Dispose();
        }

        Scene.Camera.OnExplosion(transform.position, 0.5f);
        _shouldExplodeOnNextUpdate = false;
        Destroy(gameObject);
    }

    private void OnCollisionEnter(Collision collision)
    {
        // The rocket never detonates on the character that fired it.
        var cd = Util.FindComponentUpwards<CharacterData>(collision.gameObject);
        if (cd != null && cd.Owner != null && cd.Owner == source)
            return;

        if (source is Player)
        {
            // Player rockets ignore anything without CharacterData, as well as friendly drones, so
            // they only detonate by collision on hostile characters.
            var cdCollision = Util.FindComponentUpwards<CharacterData>(collision.gameObject);
            if (cdCollision == null)
                return;

            var drone = cdCollision.Owner as Drone;
            if (drone != null && drone.IsFriend())
            {
                return;
            }
        }

        // Rockets in a salvo can touch each other without detonating.
        if (collision.gameObject.GetComponent<Rocket>() != null)
            return;

        _shouldExplodeOnNextUpdate = true;
    }
}
