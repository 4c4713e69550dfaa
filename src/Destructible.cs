/*
 * Models objects that take damage, break, and wake up the destructibles around them. Destructible
 * registers with the scene in Awake and reads per-tier cover settings. In Start it records nearby
 * destructibles, creates its status display and announces the spawn. Each OnDamage, immediate or
 * deferred, fires either the damage or the one-time destroy event, adds to the scene's damage
 * totals, and starts a timed wake-up wave that passes from neighbour to neighbour.
 * DestructibleBarrel and DestructibleBox subtract clamped damage from hit points before calling
 * the base OnDamage, so IsDestroyed is already current when the events fire.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Linq;

using UnityEngine;

// An object which can be damaged and eventually destroyed
public class Destructible: MonoBehaviourExt
{
	public enum Priority {
		AfterEffects,
		BeforeEffects
	}
	
	[SerializeField]
	string mTag;
	public string Tag {
		get { return mTag; }
		set { mTag = value; }
	}
	
	/// <summary>
	/// Starts with an empty handler, so raising it needs no null check.
	/// </summary>
	event Action<DamageInfo> _onDamage = (a) => {};
	public event Action<DamageInfo> OnDamageEvent {
	    [MethodImpl(MethodImplOptions.Synchronized)]
        add { _onDamage += value; }	   
	    [MethodImpl(MethodImplOptions.Synchronized)]     
		remove { _onDamage -= value; }       
	}
	
	event Action<DamageInfo> _onDestroy = (a) => {};
	public event Action<DamageInfo> OnDestroyEvent {
	    [MethodImpl(MethodImplOptions.Synchronized)]
        add { _onDestroy += value; }	   
	    [MethodImpl(MethodImplOptions.Synchronized)]     
		remove { _onDestroy -= value; }       
	}
	
	/// <summary>
	/// Delay before each wake-up hop, so a wave moves one neighbour further every third of a
	/// second.
	/// </summary>
	private const float WakeUpTimeout = 1.0f / 3.0f;
	
	public GameObject navMeshObstacleParent;
	
	// can be used to be damaged via bullets by the player
	public bool isVulnerableToPlayerWeapon = true;
	
	public int maxHitPoints = 1000;

	/// <summary>
	/// Neighbours found in Start, which this object may wake.
	/// </summary>
	List<Destructible> _wakeupList = new List<Destructible>();
	/// <summary>
	/// Set shared by every object in one wake-up wave; null means no wave is pending for this
	/// object.
	/// </summary>
	HashSet<Destructible> _wakeupSources;
		
	bool _onDestroyWasSent = false;
	bool _isInitialized = false;
	public bool isInitialized {get {return _isInitialized;}}
	DestructibleStatus _status = null;
	
	
	public bool TriggeredByPlayer {
		get {
			return mTriggeredByPlayer;
		}
		set {
			mTriggeredByPlayer = true;
		}
	}
	
	protected bool mTriggeredByPlayer;
	
	protected float _hitPoints;
	public float hitPoints {get {return _hitPoints;}}

	[NonSerialized]
	public Vector3 center;
	
	void WakeUp() 
	{
		// The set check means each object runs OnWakeUp at most once per wave, even if several
		// neighbours scheduled it.
		if(_wakeupSources != null && !_wakeupSources.Contains(this))
		{
			OnWakeUp();
			_wakeupSources.Add(this);
			foreach(var destructible in _wakeupList)
			{
				// wake up only those which'nt sleeping already and haven't recieved a WakeUp from somebody else before
				if(destructible && !_wakeupSources.Contains(destructible) && destructible._wakeupSources == null)
				{
					// Passing on the same set lets every later hop skip objects already woken.
					// Neighbours that already hold a set are left alone.
					destructible._wakeupSources = _wakeupSources;
					destructible.Invoke("WakeUp", WakeUpTimeout);
				}			
			}		
			// Dropping the reference lets a later OnDamage start a fresh wave.
			_wakeupSources = null;
		}		
	}
	
	IEnumerator DeferredDamage(KeyValuePair<float, DamageInfo> timeoutAndDamage)
	{
		// A positive timeout waits that many seconds; zero or negative waits until the end of the
		// current frame.
		if(timeoutAndDamage.Key > 0)
		{
			yield return new WaitForSeconds(timeoutAndDamage.Key);
		}	
		else
		{
			yield return new WaitForEndOfFrame();
		}
		OnDamage(timeoutAndDamage.Value);
	}

	protected CoverTierData _coverData = null;
		
	protected virtual void SetCover() {
		// Looks up data only when none is set yet. SetCoverData supplies data first, so in the
		// base class that call skips the lookup.
		if (Main.Instance != null && Main.Instance.AppGame != null && Main.Instance.AppGame.lastMission != null && _coverData == null)
		{
			var mission_tier = Main.Instance.AppGame.lastMission.tier;
			
			
			// Tier 0 falls back to the player's story tier.
			if (mission_tier == 0)
			{
				mission_tier = Main.Instance.PlayerInfo.missions.storyTier;
			}
			
			if(Main.Instance.Data.covers != null && Main.Instance.Data.covers.Values.Count > 0) {
				// Matches on both this GameObject's name and the tier, and uses the first match.
				var cover_by_tier = Main.Instance.Data.covers.Values.Where(w => w.coverName == name && w.tier == mission_tier).ToList();
				if (cover_by_tier != null && cover_by_tier.Count > 0) {
					_coverData = cover_by_tier[0];
					// A negative maxHitPoints in the data keeps the serialized default.
					if(_coverData.maxHitPoints >= 0) maxHitPoints = (int)_coverData.maxHitPoints;
				}
			}
		
		}	
	}
		
	public void SetCoverData(CoverTierData data)
	{
		_coverData = data;
		
		SetCover();
	}
		
	protected virtual void Awake()
	{	
		// Cleared so that SetCover performs the lookup on every Awake.
		_coverData = null;
		
		LogTo("Destructible");		
		
		SetCover();	
		
		Scene.AddDestructible(this);
	}
	
	protected virtual void Start()
	{
		var bounds = GetBounds();
		// The search radius is 2.2 times the bounds' half-diagonal. For extents of (0.5, 0.5, 0.5)
		// the magnitude is about 0.866, giving a radius of about 1.905.
		foreach(var collider in Physics.OverlapSphere(bounds.center, (bounds.extents.magnitude * 2) * 1.1f))
		{
			// Colliders on child objects are resolved to their Destructible, and this object
			// itself is skipped.
			var destructible = Util.FindComponentUpwards<Destructible>(collider.gameObject);
			if(destructible && destructible != this)
			{
				_wakeupList.Add(destructible);
			}
		}
		
		center = bounds.center;
		
		_isInitialized = true;
		
		SetNavMeshObstaclesStatus(false);
		
		// The status is created here, so Update relies on Start having run.
		if(_status == null)
			_status = new DestructibleStatus(this);
		_status.SetHealthBarWidth();
		
		if(Main.Exists && Main.Instance.Events != null) {
			Main.Instance.Events.onSpawnDestructible(this);
		}
	}
	
	protected virtual void Update()
	{
		_status.Update();
	}
	
	protected virtual void OnDestroy()
	{		
		Scene.RemoveDestructible(this);
	}
	
	protected virtual void OnWillRenderObject()
	{
		if(_status != null)
			_status.OnWillRenderObject();
	}
	
	public virtual bool IsExplosive() { return false; }
	public virtual bool IsDestroyed() { return false; }
	public virtual Priority GetDestructiblePriority() { return Priority.BeforeEffects; }
	public virtual bool CanBeDamaged(DamageInfo info)
	{
		if (info.source != null && info.source is Player)
		{
			// Damage from the player is refused for any destructible that belongs to one of the
			// player's covers in the current scene.
			if (Singleton<MissionManager>.Instance.CurrentSceneInfo.GetCovers(Mission1.CoverFilter.Player).Any(c => c.GetDestructibles().Contains(this)))
			{
				return false;
			}
		}
		
		return true;
	}
	public virtual void OnDamage(DamageInfo damageInfo) 
	{
		// The first damage starts a wave with a new set; damage while a wave is pending does not
		// reschedule it.
		if(_wakeupSources == null)
		{
			_wakeupSources = new HashSet<Destructible>();
			Invoke("WakeUp", WakeUpTimeout);					
		}
		
		// The destroy event is sent once; every other hit, including hits after destruction,
		// raises the damage event.
		if(!_onDestroyWasSent && IsDestroyed())
		{
			Main.Instance.Events.onDestroy(damageInfo.source, this, damageInfo);			
			_onDestroyWasSent = true;
			_onDestroy(damageInfo);
		}
		else
			_onDamage(damageInfo);
		
		if(damageInfo.source != null)
		{
			// Damage from enemies counts as real damage on covers; damage from anyone else counts
			// as dealt damage.
			if(damageInfo.source.IsEnemy())
				Scene.Hive.realDamageCover += damageInfo.actualDamage;
			else
				Scene.Hive.dealtDamageCover += damageInfo.actualDamage;
		
			if(damageInfo.source.IsEnemy())
				damageInfo.source.dealtDamageCover += damageInfo.actualDamage;
		}	
	}
	
	public virtual void OnWakeUp() {}
	
	public virtual void Reset()
	{
		_onDestroyWasSent = false;
		
		if(_status != null)
			_status.Reset();
	}
	
	public virtual void InstantDestroy() {}
	
	/// <summary>
	/// Merges all child collider bounds. It needs at least one collider, or indexing the first
	/// element fails.
	/// </summary>
	public Bounds GetBounds()
	{
		Collider[] colliders = GetComponentsInChildren<Collider>();
		Bounds bounds = colliders[0].bounds;
		
		for(int i = 1; i<colliders.Length; i++)
		{
			bounds.Encapsulate(colliders[i].bounds);
		}
		
		return bounds;
	}
	
	public virtual void RestructureHitPoints(float ratio) {}
	
	public void SetNavMeshObstaclesStatus(bool active)
	{
		if(navMeshObstacleParent != null && navMeshObstacleParent.activeSelf != active)
		{
			navMeshObstacleParent.SetActive(active);
		}
	}

	public void OnDeferredDamage(DamageInfo damageInfo, float timeout)
	{
		// The pair packs timeout and damage into the coroutine's single argument.
		StartCoroutine(DeferredDamage(new KeyValuePair<float, DamageInfo>(timeout, damageInfo)));
	}	
	
	public virtual void OnDrawGizmosSelected() {}
	
	
	public void SetTagInfo(bool showHealth, bool showNormalTag, bool showTargetTag, bool showFriendlyTag, bool showName)
	{
		if(_status != null)
			_status.UpdateTagInfo(showHealth, showNormalTag, showTargetTag, showFriendlyTag, showName);
	}
	
}

public class DestructibleBarrel: Destructible
{
	public float explosionDamageCenter = 1000;
	public float explosionDamageBorders;
	public float explosionRadius = 10;
	public float explosionImpulse = 1000;
	
	public GameObject fxExplosionPrefab;
	public ParticleEmitter fxFireEmitter;
	
	public GameObject debris = null;
	
	bool _isExploded = false;
	bool _willSlowmo = false;
	
	
	/// <summary>
	/// Overrides each explosion setting with the cover data, except where the data value is
	/// negative.
	/// </summary>
	protected override void SetCover() {
		
		base.SetCover();
		
		if(_coverData != null)
		{
			if(_coverData.explosionDamageCenter >= 0) explosionDamageCenter = _coverData.explosionDamageCenter;
			if(_coverData.explosionDamageBorders >= 0) explosionDamageBorders = _coverData.explosionDamageBorders;
			if(_coverData.explosionRadius >= 0) explosionRadius = _coverData.explosionRadius;
			if(_coverData.explosionImpulse >= 0) explosionImpulse = _coverData.explosionImpulse;
		}	
	}
	
	protected override void Start()
	{	
		// Set before base.Start and after Awake, where SetCover may have changed maxHitPoints.
		_hitPoints = maxHitPoints;
		
		base.Start();
	}
	
	public override bool IsDestroyed() { return _isExploded; }
	
	// explosive barrels should explode after other effects, like
	// gaslight or incendiary grenades
	public override Priority GetDestructiblePriority() { return Priority.AfterEffects;}
	public override bool IsExplosive() { return true; }
	
	void Damage(ExplosionInfo explosionInfo)
	{
		// Damage is clamped to the remaining hit points. With 30 left and 50 incoming,
		// actualDamage is 30, hit points reach 0 and the barrel explodes.
		explosionInfo.actualDamage = Mathf.Min(_hitPoints, explosionInfo.damage);
		_hitPoints -= explosionInfo.actualDamage;
		
		if(_hitPoints <= 0)
		{
			Explode(explosionInfo);
			
			gameObject.SetActive(false);			
			if(fxFireEmitter)
			{
				fxFireEmitter.emit = false;
			}
		}
	}
	
	void Damage(HitInfo hitInfo)
	{
		hitInfo.actualDamage = Mathf.Min(_hitPoints, hitInfo.damage);
		_hitPoints -= hitInfo.actualDamage;
		
		// Bullet hits light the fire emitter; explosion damage leaves it unchanged.
		if (fxFireEmitter) {
			fxFireEmitter.emit = true;
		}
		
		if (_hitPoints <= 0){		
			Explode(hitInfo);
			
			gameObject.SetActive(false);
			if(fxFireEmitter) {
				fxFireEmitter.emit = false;
			}
		}
	}
	
	public override void OnDamage(DamageInfo damageInfo)
	{
		// Hit points are updated before base.OnDamage, so the base sees IsDestroyed true on the
		// lethal hit and sends the destroy event.
		if(damageInfo is HitInfo)
		{
			Damage(damageInfo as HitInfo);
		}
		else if(damageInfo is ExplosionInfo)
		{
			Damage(damageInfo as ExplosionInfo);
		}
		
		base.OnDamage(damageInfo);
	}
	
	void Explode(DamageInfo damageInfo)
	{
		// Guard so that chained damage cannot explode the barrel twice.
		if(_isExploded)
			return;
		
		_isExploded = true;
		GameObject fxExplosion = Util.FindChildInHierarchy(this.gameObject, "FxExplosion");
		
		// Falls back to the barrel's own position when it has no "FxExplosion" child.
		if (!fxExplosion){
			fxExplosion = gameObject;
		}
		
		// deal damage to nearby characters and props
		Util.ExplosionDealsDamage(explosionDamageCenter, explosionDamageBorders, 0, damageInfo.ammoType, center, explosionRadius, 0, null, null, explosionImpulse, (c=>c != Scene.Player), (d=>d != this), mTriggeredByPlayer);
		
		
		// ignore ragdoll layer because it bugs when hitting crates
		Util.SetLayer(this.gameObject, false, Const.LayerRagdoll);
		
		// this reported some NullReferenceException, so make sure we're set
		if(fxExplosionPrefab == null) return;
		
		// create explosion
		GameObject fx = Instantiate(fxExplosionPrefab, fxExplosion.transform.position, fxExplosionPrefab.transform.rotation) as GameObject;		
		// The effect instance is removed after five seconds.
		Destroy(fx, 5.0f);
		
		Invoke("OnAfterExplosion", 0.125f);
		
		_willSlowmo = false;
				
		// shake camera		
		if (_willSlowmo){
			Scene.Camera.Shake(1.0f, 0.1f, 50, 3);
		}
		else{
			Scene.Camera.Shake(1.0f, 0.1f, 50, 3);
			
			// also zoom camera if player is seeing what happens
			Scene.Camera.OnExplosion(center);
		}
		
		Scene.EffectsManager.PlayCachedSound("Gre_explosion", transform.position);
	}
	
	
	private void OnAfterExplosion()
	{	
		// apply slow motion when physical explosion has finished
		if (_willSlowmo)
		{
			Main.Instance.TimeControl.RunBulletTime(2.5f, .05f, 0.25f, 0.25f);
		}
		
		if(debris != null) debris.SetActive(true);
	}
	
	public override void Reset()
	{
		base.Reset();
		
		// Reactivates the object hidden by a lethal hit and refills hit points, so the barrel can
		// explode again.
		gameObject.SetActive(true);
		
		_hitPoints = maxHitPoints;
		
		_isExploded = false;
	}
	
	public override void OnDrawGizmosSelected()
	{
		Vector3 center = GetComponent<Collider>().bounds.center;
		
		// Draws 20 spheres from radius 0 up to 95% of explosionRadius. Colour moves from full red
		// toward the borders/center damage ratio; with 1000 and 250, the outermost sphere is about
		// 29% red.
		for(float i = 0; i<1.0f; i+= 0.05f)
		{
			float r = Mathf.Lerp(0.0f, explosionRadius, i);
			Color c = Color.Lerp(Color.black, Color.red, Mathf.Lerp(1.0f, explosionDamageBorders / explosionDamageCenter, i));
			
			Gizmos.color = c;
			Gizmos.DrawWireSphere(center, r);
		}
	}
}

public class DestructibleBox: Destructible
{
	public GameObject fractureEffectPrefab;
	public GameObject fracturePhysicsPrefab;
	
	public GameObject fractureTrashPrefab;
	
	public float jointBreakForce = 1;
	public float jointBreakTorque = 1;
	
	public float breakForce = 1000;
	
	protected override void Awake()
	{
		// Components missing a prefab or a rigidbody remove themselves before base.Awake, so they
		// are never registered with the scene.
		if(!fractureEffectPrefab || !fracturePhysicsPrefab)
		{
			Destroy(this);
			return;
		}
		
		if(!rigidbody)
		{
			Destroy(this);
			return;
		}
		
		base.Awake();		

		// Set after base.Awake so that a cover tier's maxHitPoints applies.
		_hitPoints = maxHitPoints;
	}

	void OnCollisionEnter(Collision collision)
    {
		// Only collisions with objects that have no rigidbody count.
		if(collision.rigidbody == null)
		{
			// react only on static objects
			if(collision.relativeVelocity.magnitude > 1)
			{
				// Weakens the break: a breakForce of 1000 becomes about 31.6, and the joint limits
				// drop to a tenth, before the current hit points are dealt as explosion damage.
				breakForce = Mathf.Sqrt(breakForce);

				jointBreakForce *= 0.1f;
				jointBreakTorque *= 0.1f;

				OnDamage(new ExplosionInfo(_hitPoints, DamageInfo.Type.Explosion, WeaponData.AmmoType.Explosive, null, Vector3.zero, 0, 0, 0, transform.position, 1, null, null));
			}
		}
    } 
	
	bool _isDestroyed = false;
	public override bool IsDestroyed() { return _isDestroyed; }
	
	public override Priority GetDestructiblePriority() { return Priority.BeforeEffects;}

	public override void OnDamage(DamageInfo damageInfo)
	{
		if(damageInfo is HitInfo)
		{
			Damage(damageInfo as HitInfo);
		}
		else if(damageInfo is ExplosionInfo)
		{
			Damage(damageInfo as ExplosionInfo);
		}
		
		base.OnDamage(damageInfo);		
	}
	
	public override void OnWakeUp()
	{
		// Only a kinematic body is switched to physics, so a box already simulated is left as is.
		if(rigidbody.isKinematic)
		{
			rigidbody.isKinematic = false;
			rigidbody.WakeUp();
		}
		
		base.OnWakeUp();
	}
	
	public override void InstantDestroy()
	{
		LeaveDebris();
		Destroy(gameObject);
		
		base.InstantDestroy();
	}
	
	private void LeaveDebris()
	{
		var bounds = GetBounds();
		
		// Casts downward for twice the bounds' half-diagonal against obstacles, ignoring hits on
		// destructibles.
		var hits = Physics.RaycastAll(transform.position, Vector3.down, bounds.extents.magnitude * 2, Const.MaskObstacles);
		var num = 0;
		var nearestHit = new RaycastHit();
		foreach(var hit in hits)
		{
			if(Util.FindComponentUpwards<Destructible>(hit.collider.gameObject) == null)
			{
				if(num == 0 || (num > 0 && nearestHit.distance < hit.distance))
				{
					nearestHit = hit;
					++num;
				}
			}
		}
		
		// Debris spawns only if at least one hit qualified.
		if(num > 0)
		{
			var obj = Instantiate(fractureTrashPrefab, nearestHit.point, transform.rotation) as GameObject;
			Util.SetLayer(obj, Const.LayerRagdoll);
		}
	}
	
	private void Explode()
	{
		Scene.EffectsManager.PlayCachedSound("wood_box_collapse", transform.position);
		Util.SetLayer(gameObject, Const.LayerRagdoll);

		var bounds = GetBounds();
	  
        var fx1 = Instantiate(fractureEffectPrefab, transform.position, transform.rotation) as GameObject;			

		// Leave debris to point where we hit the ground.
		LeaveDebris();

        var fractured = Instantiate(fracturePhysicsPrefab, transform.position, transform.rotation) as GameObject;			
			
		Util.SetLayer(fractured, Const.LayerRagdoll);			
		
		// Copies the box's scale so the fractured pieces match its size.
		fractured.transform.localScale = transform.localScale;
		
		// set breaking forces for fixed joints
		var joints = fractured.GetComponentsInChildren<FixedJoint>();
		foreach(var joint in joints)
		{
			joint.breakForce = jointBreakForce;
			joint.breakTorque = jointBreakTorque;
		}
		
		// copy material
		var oldRenderer = renderer ? renderer : GetComponentInChildren<Renderer>();
		if(oldRenderer)
		{
			var renderers = fractured.GetComponentsInChildren<Renderer>();
			foreach(var r in renderers)
			{
				// Each piece receives the box's material, taken from its own renderer or else from
				// the first child renderer.
				r.material = oldRenderer.material;
			}
		}
		
		var rigidbodies = fractured.GetComponentsInChildren<Rigidbody>();						
		foreach (var rb in rigidbodies)
		{
			// The push radius is four times the bounds' half-diagonal, centred on the box's
			// bounds. Spin is random, up to ±90 on each axis.
			rb.AddExplosionForce(breakForce, bounds.center, (bounds.extents.magnitude * 2) * 2);
			
			rb.angularVelocity = new Vector3(UnityEngine.Random.Range(-90, 90), UnityEngine.Random.Range(-90, 90), UnityEngine.Random.Range(-90, 90));
			
			// Each piece is handed to the effects manager with a five-second delay.
			Scene.EffectsManager.Kill(rb, 5.0f);
		}
		
		// The fracture effect lives for its particle start lifetime.
		Destroy(fx1, fx1.particleSystem.startLifetime);
		Destroy(gameObject);
	}
	
	private void Damage(HitInfo hitInfo)
	{
		// limit damage
		hitInfo.actualDamage = Mathf.Min(_hitPoints, hitInfo.damage);
		_hitPoints -= hitInfo.actualDamage;
		
		// The flag makes sure Explode runs once, since it destroys this object.
		if(_hitPoints <= 0 && !_isDestroyed)
		{
			_isDestroyed = true;
			
			Explode();
		}	
	}
	
	private void Damage(ExplosionInfo explosionInfo)
	{
		// limit damage
		explosionInfo.actualDamage = Mathf.Min(_hitPoints, explosionInfo.damage);
		_hitPoints -= explosionInfo.actualDamage;
		
		if(_hitPoints <= 0 && !_isDestroyed)
		{
			_isDestroyed = true;
			
			Explode();
		}		
	}
}
