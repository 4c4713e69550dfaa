/*
 * Moves a rigidbody projectile each physics step, applying optional custom gravity, destroying it
 * after MaxLifeTime, and detecting hits in three ways. The three ways are Unity's OnCollisionEnter
 * contacts, a raycast along the path since _prevPos, and a backwards raycast when the velocity
 * flips direction without a detected hit. Every detected hit overwrites the shared hit fields,
 * bumps the counters and is reported through the virtual OnCollision hook, which subclasses
 * override and which may clear Active to stop further handling. Create instantiates a prefab with
 * a velocity and makes it ignore the owner's enabled colliders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Base Projectile with fast collision detection.
/// </summary>
public class AbstractProjectile : MonoBehaviourExt
{
    /// <summary>
    /// When nonzero, Start turns off built-in gravity and FixedUpdate adds CustomGravity times mass
    /// as a vertical force each step, so negative values pull down; for example -9.81 with mass 2
    /// gives a force of (0, -19.62, 0).
    /// </summary>
    public float CustomGravity = 0.0f;
    /// <summary>
    /// Seconds of active fixed-step time, summed in _lifeTime, after which the object destroys
    /// itself.
    /// </summary>
    public float MaxLifeTime = 60.0f;
    
    // #collisions used to determine after fixedupdate if there was a collision in the previous update.
    private float _lifeTime = 0;
    /// <summary>
    /// Counts FixedUpdateCollision runs; while it is zero the trajectory raycast is skipped.
    /// </summary>
    private int _numUpdateFrames = 0;
    /// <summary>
    /// Incremented by all three detection modes; FixedUpdateCollision snapshots it to tell whether
    /// the trajectory pass found a hit in this step.
    /// </summary>
    private int _numCollisions = 0;
    /// <summary>
    /// Counts hits on layers in Const.MaskAllHitable; only the first of these zeroes a
    /// non-kinematic rigidbody's velocity.
    /// </summary>
    private int _numHitableCollisions = 0;
    private Vector3 _prevVel = Vector3.zero, _prevPos = Vector3.zero;

    // Ignore multiple collision hits.
    private HashSet<Collider> _ignoreCollisions = new HashSet<Collider>();

    // Collider variables.
    private Vector3 _hitPoint = Vector3.zero, _hitNormal = Vector3.up;
    private Rigidbody _rigidbody;
    /// <summary>
    /// First collider on this object or its children; its bounds and physic material drive the
    /// trajectory-hit response.
    /// </summary>
    private Collider _collider;
    private GameObject _hitObject;

    public float LifeTime { get { return _lifeTime; } }
    public int NumUpdateFrames { get { return _numUpdateFrames; } }
    public int NumCollisions { get { return _numCollisions; } }
    public int NumHitableCollisions { get { return _numHitableCollisions; } }
    /// <summary>
    /// Returns the live set, so callers can add to it; both raycast passes skip colliders it
    /// contains.
    /// </summary>
    public HashSet<Collider> IgnoreCollisions { get { return _ignoreCollisions; } }
    public Vector3 PrevPos { get { return _prevPos; } }
    public Vector3 PrevVel { get { return _prevVel; } }
    public Character Source { get; set; }
    public Consumable Consumable { get; set; }    
    /// <summary>
    /// Set true in Start; while false, FixedUpdate and OnCollisionEnter do nothing.
    /// </summary>
    public bool Active { get; set; }

    protected enum CollisionMode
    {
        Primitive,   // A despawning collision that has detected a hit via an OnCollisionEnter.
        Trajectory,  // A despawning collision that has detected a hit via a raycast between the previous, and current position.
        Velocity     // A despawning collision that has detected a hit via velocity.

    }
    /// <summary>
    /// Collision Event.
    /// </summary>
    protected virtual void OnCollision(GameObject hitObject, Vector3 hitPoint, Vector3 hitNormal, CollisionMode collisionMode)
    {

    }

    /// <summary>
    /// Setup.
    /// </summary>
    protected virtual void Awake()
    {
        LogTo("Other.Projectile");

        // Caching.
        _rigidbody = rigidbody;
        // Searches this object first, then its children.
        _collider = GetComponentInChildren<Collider>();
    }

    /// <summary>
    /// Init.
    /// </summary>
    protected virtual void Start()
    {
        // Disable gravity, we'll use attraction simulation instead. Note, I don't have to do this every frame because I can apply this value.
        if (CustomGravity != 0.0f)
            _rigidbody.useGravity = false;

        // Constructor.
        _prevPos = transform.position;
        // Contacts arriving before Start are ignored because Active is still false.
        Active = true;
    }

    /// <summary>
    /// Update.
    /// </summary>
    protected virtual void Update()
    {

    }

    /// <summary>
    /// Update.
    /// </summary>
    protected virtual void FixedUpdate()
    {
        if (!Active)
            return;

        // Lifetime only advances while Active.
        _lifeTime += Time.fixedDeltaTime;

        // Max life-time.
        if (_lifeTime >= MaxLifeTime)
        {
            // Deactivate and clean up.
            Active = false;
            // The return keeps a destroyed projectile from running collision checks in the same
            // step.
            UnityEngine.Object.Destroy(gameObject);
            return;
        }

        // Apply gravity.
        if (CustomGravity != 0.0f && _rigidbody)
            _rigidbody.AddForce(new Vector3(0, CustomGravity, 0) * _rigidbody.mass);    

        // Runs after the gravity force is added.
        FixedUpdateCollision();
    }

    /// <summary>
    /// OnCollisionEnter Event.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {
        if (!Active || !enabled)
            return;

        // A collision without contact points is dropped entirely, with no counters changed.
        if (collision.contacts.Length > 0)
        {
            _hitObject = collision.collider.gameObject;
            _hitPoint = collision.contacts[0].point;
            _hitNormal = collision.contacts[0].normal;
            ++_numCollisions;

            OnCollision(_hitObject, _hitPoint, _hitNormal, CollisionMode.Primitive);

            // Bit test of the hit layer against the mask; layer 8 gives 1 << 8 = 256.
            if ((1 << collision.collider.gameObject.layer & Const.MaskAllHitable) != 0)
            {
                if (_numHitableCollisions == 0 && !_rigidbody.isKinematic)
                    _rigidbody.velocity = Vector3.zero;
                ++_numHitableCollisions;
            }
        }        
    }

    /// <summary>
    /// Static Fast Collision 3D.
    /// </summary>
    private void FixedUpdateCollision()
    {
        // Fast collision detection using trajectory only.
        int prevColl = _numCollisions;

        // Delayed update.
        if (_numUpdateFrames > 0)
        { 
            // Skips the raycast when the object has not moved or sits on the "Ignore Raycast"
            // layer.
            if ((transform.position - _prevPos).magnitude > float.Epsilon && gameObject.layer != LayerMask.NameToLayer("Ignore Raycast"))
            {                
                Ray ray = new Ray(_prevPos, transform.position - _prevPos);
                float distTraveled = (transform.position - _prevPos).magnitude;
                Vector3 dir = ray.direction;
                dir.Normalize();
                // RaycastAll returns hits in no guaranteed order, so the loop below picks the
                // nearest one itself.
                RaycastHit[] hits = Physics.RaycastAll(ray, distTraveled, Const.MaskHitByProjectile);
                bool foundHit = false;
                RaycastHit bestHit = default(RaycastHit);
                bestHit.distance = float.PositiveInfinity;

                foreach (RaycastHit hit in hits)
                {
                    // Hits whose root object is this projectile's object, and colliders in the
                    // ignore set, are not counted.
                    if (hit.collider.transform.root.gameObject != gameObject && !_ignoreCollisions.Contains(hit.collider))
                    {
                        foundHit = true;
                        if (bestHit.distance > hit.distance)
                        {
                            bestHit = hit;
                        }
                    }
                }

                if (foundHit)
                {
                    _hitObject = bestHit.collider.gameObject;
                    _hitPoint = bestHit.point;
                    _hitNormal = bestHit.normal;

                    // Moves the projectile back out along the surface normal by its collider's
                    // half-diagonal, e.g. extents (0.1, 0.1, 0.1) give about 0.173 units.
                    transform.position = bestHit.point + bestHit.normal * _collider.bounds.extents.magnitude;

                    OnCollision(_hitObject, _hitPoint, _hitNormal, CollisionMode.Trajectory);

                    // Rechecked because the OnCollision override may have deactivated the
                    // projectile.
                    if (Active)
                    {
                        float idealBounciness = _collider.material.bounciness;
                        float bounciness = bestHit.collider.material.bounciness;
                        // Average is the default; the switch replaces it for the other combine
                        // modes. With 0.6 and 0.2: average 0.4, maximum 0.6, minimum 0.2, multiply
                        // 0.12.
                        float curBounciness = (idealBounciness + bounciness) / 2;

                        switch (_collider.material.bounceCombine)
                        {
                            case PhysicMaterialCombine.Maximum:
                                curBounciness = Mathf.Max(idealBounciness, bounciness);
                                break;

                            case PhysicMaterialCombine.Minimum:
                                curBounciness = Mathf.Min(idealBounciness, bounciness);
                                break;

                            case PhysicMaterialCombine.Multiply:
                                curBounciness = idealBounciness * bounciness;
                                break;
                        }// end switch

                        float idealDynFriction = _collider.material.dynamicFriction;
                        float dynFriction = bestHit.collider.material.dynamicFriction;
                        // Friction is combined by the same rules, using the projectile's
                        // frictionCombine setting.
                        float curDynFriction = (idealDynFriction + dynFriction) / 2;

                        switch (_collider.material.frictionCombine)
                        {
                            case PhysicMaterialCombine.Maximum:
                                curDynFriction = Mathf.Max(idealDynFriction, dynFriction);
                                break;

                            case PhysicMaterialCombine.Minimum:
                                curDynFriction = Mathf.Min(idealDynFriction, dynFriction);
                                break;

                            case PhysicMaterialCombine.Multiply:
                                curDynFriction = idealDynFriction * dynFriction;
                                break;
                        }// end switch

                        // Velocity is split into parts along and across the normal. The normal
                        // part is reversed and scaled by bounciness, and the tangent part is
                        // scaled by one minus the clamped friction. For example, (3, -4, 0)
                        // against normal (0, 1, 0) with bounciness 0.5 and friction 0.4 becomes
                        // (1.8, 2, 0).
                        Vector3 normalVel = bestHit.normal * Vector3.Dot(bestHit.normal, _rigidbody.velocity);
                        Vector3 tangentVel = _rigidbody.velocity - normalVel;

                        if (!_rigidbody.isKinematic)
                            _rigidbody.velocity = -normalVel * curBounciness + tangentVel * (1f - Mathf.Clamp01(curDynFriction));

                        ++_numCollisions;

                        // A first hitable hit zeroes the velocity just set above.
                        if ((1 << bestHit.collider.gameObject.layer & Const.MaskAllHitable) != 0)
                        {
                            if (_numHitableCollisions == 0 && !_rigidbody.isKinematic)
                                _rigidbody.velocity = Vector3.zero;
                            ++_numHitableCollisions;
                        }// end if
                    }// end if
                }// end if
            }// end if
        } // end if

        // Fast collision detection again, but using velocity predictions.
        if (Active && prevColl == _numCollisions && Vector3.Dot(_rigidbody.velocity, _prevVel) < 0)
        {
            // Reached only when the trajectory pass added no hit this step and velocity reversed.
            // For example, a previous velocity of (0, -5, 0) and a current one of (0, 3, 0) give a
            // dot product of -15. The ray points back along the reversed motion.
            Ray ray = new Ray(transform.position, -_rigidbody.velocity.normalized);
            // Looks back twice one step's travel: 10 units per second with a 0.02 step gives 0.4
            // units.
            float t = _rigidbody.velocity.magnitude * Time.fixedDeltaTime * 2;
            RaycastHit[] hits = Physics.RaycastAll(ray, t, Const.MaskHitByProjectile);
            bool foundHit = false;
            RaycastHit bestHit = default(RaycastHit);
            bestHit.distance = float.PositiveInfinity;

            foreach (RaycastHit hit in hits)
            {
                if (hit.collider.transform.root.gameObject != gameObject && !_ignoreCollisions.Contains(hit.collider))
                {
                    foundHit = true;
                    if (bestHit.distance > hit.distance)
                    {
                        bestHit = hit;
                    }
                }
            }

            if (foundHit)
            {
                ++_numCollisions;

                _hitObject = bestHit.collider.gameObject;
                _hitPoint = bestHit.point;
                _hitNormal = bestHit.normal;
                // Unlike the trajectory pass, the projectile is placed on the hit point with no
                // offset and its velocity is left as is.
                transform.position = _hitPoint;

                OnCollision(_hitObject, _hitPoint, _hitNormal, CollisionMode.Velocity);
            }
        }
        // Stored after any bounce response, so the next reversal test compares against the
        // post-collision velocity.
        _prevVel = _rigidbody.velocity;

        {
            // Update _prevPos, but only limit the range to 1.0f. 
            // This becomes am issue once the character has been blocked & is unable to move, 
            // causing a gunshot to trace back to their previous location.
            Vector3 trajectoryVec = transform.position - _prevPos;
            // _prevPos only advances enough to stay at most 1 unit behind. After moving 3 units it
            // advances 2, while after moving 0.5 it stays put, so the next ray also covers earlier
            // travel.
            if (trajectoryVec.magnitude > 1.0f)
                _prevPos += trajectoryVec.normalized * (trajectoryVec.magnitude - 1.0f);

            ++_numUpdateFrames;
        }
    }

    /// <summary>
    /// Deal Impact Damage.
    /// </summary>
    private void ImpactDamage(GameObject obj, Vector3 hitPoint)
    {
        CharacterData cData = Util.FindComponentUpwards<CharacterData>(obj);
        if (cData != null && cData.Owner != null)
        {
            cData.Owner.DeferredDamage(new HitInfo(rigidbody.velocity.magnitude, DamageInfo.Type.Bullet, WeaponData.AmmoType.Jacketed,
                Source, rigidbody.velocity, 0, 0, 100.0f, 1.0f, hitPoint, obj, 50f, 0f, Source is Human ? (Source as Human).inventory.weapon : null));
        }
    }

    /// <summary>
    /// Creates Probject.
    /// </summary>
    public static GameObject Create(GameObject prefab, Vector3 position, Vector3 velocity, Character owner, Consumable consumable)
    {
        // Create object.
        GameObject newObj = UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity) as GameObject;

        // Attach object to projectiles group.
        newObj.transform.parent = Scene.Groups.Projectiles;
        // Set again after reparenting.
        newObj.transform.position = position;
        newObj.rigidbody.velocity = velocity;

        AbstractProjectile proj = newObj.GetComponent<AbstractProjectile>();
        // A prefab without this component is returned without any ignore setup.
        if (proj)
        {
            // Ignore collisions with its host object.
            foreach (Collider c in owner.gameObject.GetComponentsInChildren<Collider>(false).Where(c => c.enabled))
            {
                // The set makes both raycast passes skip the owner's colliders, while
                // Physics.IgnoreCollision stops contact events with them.
                proj.IgnoreCollisions.Add(c);
                Physics.IgnoreCollision(newObj.collider, c);
            }

            proj.Source = owner;
            proj.Consumable = consumable;
        }

        return newObj;
    }
}
