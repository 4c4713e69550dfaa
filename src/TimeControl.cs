/*
 * Manages game-wide time along with camera and effect behaviours that depend on it. TimeControl
 * keeps the pause mask and requested time scale in static fields and writes them to Unity's Time
 * in LateUpdate. Its instance Update counts real and game time and drives bullet-time ramps.
 * BulletCamera starts bullet time for a kill shot and stops it on destroy.
 * CharacterCameraFreeLookAt raises onCameraLateUpdate after moving the camera, and CameraFollower
 * and DisplacementCameraController subscribe to that event so they track the final camera pose.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TimeControl {
	/// <summary>
	/// Each value is a bit index in _pauseMask, so Dialog sets bit 1 (value 2) and Misc sets bit 4
	/// (value 16); bit 0 is never used.
	/// </summary>
	public enum PauseTypes {
		Dialog		= 1,
		Loading		= 2,
		CutScene	= 3,
		Misc		= 4,
	}


	const float					bulletTimeDelay						= 20.0f;

	/// <summary>
	/// Pausing uses this tiny scale rather than zero, which keeps Time.timeScale nonzero for the
	/// division in Update; LateUpdate also scales fixedDeltaTime by it while paused.
	/// </summary>
	const float					PAUSE_TIME_SCALE					= 0.001f;
	const float					minRangeForIdleEnemyForSlowMotion	= 10f;

	const float					defaultBulletTimeDuration			= 1.25f;
	const float					defaultBulletTimeFadeOutDuration	= 0.5f;
	const float					defaultBulletTimeFadeInDuration		= 0.25f;

	const float					bulletTimeDefaultTimeScale			= 0.1f;
	const float					defaultTimeScale					= 1.0f;
	const bool					defaultSounding						= true;

	/// <summary>
	/// _updateScale and _updateFixedDeltaTime are dirty flags: setters only record the request, and
	/// LateUpdate pushes it to Unity's Time.
	/// </summary>
	static bool					_updateScale						= false;
	static bool					_updateFixedDeltaTime				= false;
	static int					_pauseMask							= 0;
	/// <summary>
	/// Bullet-time state holds the plateau scale, the scales ramped from and to, and a countdown in
	/// real seconds through the fade-in, plateau and fade-out phases.
	/// </summary>
	float						_bulletTimeTimeScale				= bulletTimeDefaultTimeScale;
	float						_bulletTimeStartTimeScale			= defaultTimeScale;
	float						_bulletTimeEndTimeScale				= defaultTimeScale;
	float						_bulletTimeLeft						= 0.0f;
	float						_bulletTimeDuration					= 0.0f;
	float						_bulletTimeFadeOutDuration			= 0.0f;
	float						_bulletTimeFadeInDuration			= 0.0f;
	Zenmetor.SoundManager.ISoundEffect	_slomoEnterEffect						= null;
		

	public event Action onUpdate;

	/// <summary>
	/// Several systems can pause at once, each through its own bit, and the game stays paused until
	/// every bit is cleared. Example: Dialog and Loading give mask 2|4 = 6; releasing Dialog leaves
	/// 4, so the pause scale is still applied.
	/// </summary>
	public static void Pause (bool pause, PauseTypes type) {
		if (pause) {
			Scene.ClearDeadChars ();
			_pauseMask |= 1 << (int)type;
		} else
			_pauseMask &= ~(1 << (int)type);
		Pause (_pauseMask > 0);
	}

	/// <summary>
	/// Unpausing does not restore a previously requested scale: it picks 0.5 while the player is in
	/// melee and 1.0 otherwise. Both flags are set so that LateUpdate also rescales fixedDeltaTime.
	/// </summary>
	static void Pause (bool pauseOrNot) {
		if (pauseOrNot)
			_timeScale = PAUSE_TIME_SCALE;
		else {
			if ((Scene.Exists () && (Scene.Player != null) && Scene.Player.IsInMelee))
				_timeScale = 0.5f;
			else
				_timeScale = defaultTimeScale;
		}
		_updateScale = true;
		_updateFixedDeltaTime = true;
	}

	public static bool IsPaused () {
		return ((_pauseMask > 0));
	}

	/// <summary>
	/// Tests only this type's bit, so it can return false while IsPaused() is true because of
	/// another type.
	/// </summary>
	public static bool IsPaused (PauseTypes type) {
		return (((_pauseMask & (1 << (int)type)) > 0));
	}

	static float _timeScale = 1.0f;
	static float _physicsFixedTimestep = -1.0f;
	/// <summary>
	/// Sets only _updateScale, so fixedDeltaTime is left unchanged; bullet-time ramps call this
	/// every frame.
	/// </summary>
	public static void TimeScale (float scale) {
		_timeScale = scale;
		_updateScale = true;
	}
	public static float Scale { 
		get { return _timeScale; } 
	}

	/// <summary>
	/// The -1 sentinel makes the first read capture Unity's current fixedDeltaTime. LateUpdate
	/// always scales from this cached base, so repeated pauses do not shrink the step again and
	/// again.
	/// </summary>
	public static float PhysicsFixedTimestep {
		// Returns the fixed timestep value that was set by Unity natively
		get {
			if (_physicsFixedTimestep < 0.0f)
				_physicsFixedTimestep = Time.fixedDeltaTime;
			return _physicsFixedTimestep;
		}
		set {
			_physicsFixedTimestep = value;
			_updateScale = true;
			_updateFixedDeltaTime = true;
		}
	}

	/// <summary>
	/// realTime and gameTime accumulate in Update from unscaled frame deltas; gameTime stops
	/// advancing while any pause bit is set.
	/// </summary>
	public static float realTime {
		get;
		private set;
	}

	public static float realTimeDelta {
		get;
		private set;
	}

	public static float gameTime {
		get;
		private set;
	}

	public static float gameTimeDelta {
		get;
		private set;
	}

	public static float unityTime {
		get { return Time.time; }
	}

	//
	// Instance methods

	public void LateUpdate () {
		// Nothing is written to the engine unless a setter has marked the scale dirty since the
		// last successful write.
		if (!_updateScale)
			return;

		Time.timeScale = _timeScale;

		if (_updateFixedDeltaTime) {
			// fixedDeltaTime shrinks with the pause scale so that physics steps per real second
			// stay the same. Example: a base of 0.02 becomes 0.00002 while paused, which at time
			// scale 0.001 is still 50 steps per real second.
			Time.fixedDeltaTime = PhysicsFixedTimestep * (!IsPaused () ? 1.0f : PAUSE_TIME_SCALE);
			_updateFixedDeltaTime = false;
		}

		// The flag is cleared only when the engine holds the requested value; otherwise the write
		// is repeated on the next LateUpdate.
		if (Mathf.Abs (Time.timeScale - _timeScale) < 0.0001f)
			_updateScale = false;
	}

	// BULLETTIME!
	public bool IsBulletTime () {
		return (_bulletTimeLeft > 0.0f);
	}

	public void Destroy () {
		if (_slomoEnterEffect != null)
			_slomoEnterEffect.Dispose ();
	}

	/// <summary>
	/// Runs once per frame. It advances the bullet-time countdown first, then the real and game
	/// clocks, and then raises onUpdate so that subscribers see this frame's values.
	/// </summary>
	public void Update () {
		// Offset the TimeScale by tapping into the current TimeScale. 
		// In our case this means the final real-time deltaTime value will be correctly scaled with the current TimeScale.
		float rDeltaTime = Time.deltaTime / Time.timeScale;

		// The countdown is frozen while paused. With the defaults (total 2.0), time left above
		// 1.75 ramps from the start scale toward the plateau, below 0.5 ramps toward the end
		// scale, and otherwise the plateau holds. Example: 1.875 left gives t = 0.5, halfway
		// between 1.0 and 0.1, i.e. 0.55.
		if (_bulletTimeLeft > 0.0f && !IsPaused ()) {
			_bulletTimeLeft -= rDeltaTime;
			// Clamping to zero lets the last frame compute t = 0 in the fade-out branch, landing
			// exactly on the end scale before IsBulletTime turns false.
			if (_bulletTimeLeft < 0.0f)
				_bulletTimeLeft = 0.0f;
			if (_bulletTimeLeft > _bulletTimeDuration + _bulletTimeFadeOutDuration) {
				float t = (_bulletTimeLeft - _bulletTimeDuration - _bulletTimeFadeOutDuration) / _bulletTimeFadeInDuration;
				TimeScale (Mathf.Lerp (_bulletTimeTimeScale, _bulletTimeStartTimeScale, t));
			} else if (_bulletTimeLeft < _bulletTimeFadeOutDuration) { 
				float t = _bulletTimeLeft / _bulletTimeFadeOutDuration;
				TimeScale (Mathf.Lerp (_bulletTimeEndTimeScale, _bulletTimeTimeScale, t));
			} else {
				TimeScale (_bulletTimeTimeScale);
			}
		}

		realTimeDelta = rDeltaTime;
		realTime += realTimeDelta;
		gameTimeDelta = !IsPaused () ? realTimeDelta : 0.0f;
		gameTime += gameTimeDelta;

		if (onUpdate != null)
			onUpdate ();
	}

	/// <summary>
	/// The overloads fill in defaults step by step: duration 1.25 s, plateau 0.1, fade-in 0.25 s,
	/// fade-out 0.5 s, a ramp from the current requested scale to 1.0, and sound on.
	/// </summary>
	public void RunBulletTime () { RunBulletTime(defaultBulletTimeDuration, 				bulletTimeDefaultTimeScale); 				}
	public void RunBulletTime (float duration) { RunBulletTime(duration, 					bulletTimeDefaultTimeScale); 				}
	public void RunBulletTime (float duration, float timeScale) { 
		RunBulletTime (duration, timeScale, defaultBulletTimeFadeInDuration, 				defaultBulletTimeFadeOutDuration);			
	}

	public void RunBulletTime (float duration, float timeScale, float fadeInDuration, float fadeOutDuration) {
		RunBulletTime (duration, timeScale, fadeInDuration, fadeOutDuration, _timeScale, defaultTimeScale, defaultSounding);
	}
	
	public void RunBulletTime (float duration, float timeScale, float fadeInDuration, float fadeOutDuration, bool playSound) {
		RunBulletTime (duration, timeScale, fadeInDuration, fadeOutDuration, _timeScale, defaultTimeScale, playSound);
	}

	/// <summary>
	/// Calling this during bullet time restarts the countdown from its full length, and the entry
	/// sound plays only when bullet time is not already running. The effect is cached after the
	/// first successful lookup and disposed in Destroy.
	/// </summary>
	public void RunBulletTime (float duration, float timeScale, float fadeInDuration, float fadeOutDuration, float startTimeScale, float endTimeScale, bool playSound = defaultSounding) {
		if (playSound && !IsBulletTime()) {
			if (_slomoEnterEffect == null) {
				_slomoEnterEffect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("slow_mo_simple");
			}

			if (_slomoEnterEffect != null)
				_slomoEnterEffect.Play();

		}
	
		_bulletTimeDuration = duration;
		_bulletTimeFadeInDuration = fadeInDuration;
		_bulletTimeFadeOutDuration = fadeOutDuration;

		// Total real seconds left, e.g. 1.25 + 0.5 + 0.25 = 2.0 with the defaults.
		_bulletTimeLeft = (_bulletTimeDuration + _bulletTimeFadeOutDuration) + _bulletTimeFadeInDuration;

		_bulletTimeTimeScale = timeScale;
		_bulletTimeStartTimeScale = startTimeScale;
		_bulletTimeEndTimeScale = endTimeScale;

	}

	/// <summary>
	/// Changes the plateau from the next Update on, including the fade-in target and the fade-out
	/// source.
	/// </summary>
	public void ModifyCurrentBulletTimeScale (float timeScale)
	{
		_bulletTimeTimeScale = timeScale;
	}

	/// <summary>
	/// Skips ahead to the start of the fade-out, so the scale ramps from the plateau to the end
	/// scale over the fade-out duration instead of ending at once.
	/// </summary>
	public void StopBulletTime ()
	{
		if (IsBulletTime ()) {
			_bulletTimeLeft = _bulletTimeFadeOutDuration;
		}
	}

	public void StopBulletTime (float endTimeScale)
	{
		_bulletTimeEndTimeScale = endTimeScale;
		StopBulletTime ();
	}

	public void ThisIsMassEffect () {
		// no critical logic
	}


	void OnLevelWasLoaded (int level) {
		Util.DoRarely (this, "bullet_time_delay", bulletTimeDelay);
	}

	public void ThisIsSparta (float distanceToEvent) {
		// no critical logic
	}

	/// <summary>
	/// Resets static state only; the bullet-time fields belong to the instance and are untouched.
	/// Because _updateScale is cleared, LateUpdate writes nothing to the engine until the next
	/// Pause, TimeScale or PhysicsFixedTimestep set.
	/// </summary>
	public static void Restart () {
		_updateScale = false;
		_timeScale = 1.0f;
		_pauseMask = 0;
		_physicsFixedTimestep = -1.0f;

		realTime = 0.0f;
		gameTime = 0.0f;
	}
}



/// <summary>
/// Registers a blast with the scene post effects for the lifetime of this object; Start and
/// OnDestroy form an add/remove pair, and each is skipped when the scene or its post effects are
/// absent.
/// </summary>
public class BlastWaveInstance : MonoBehaviour
{
	void Start()
	{
		if(Scene.Exists() && Scene.PostEffects != null)
		{
			Scene.PostEffects.AddBlast();
		}
	}

	void OnDestroy()
	{
		if(Scene.Exists() && Scene.PostEffects != null)
		{
			Scene.PostEffects.RemoveBlast();
		}
	}
}
/// <summary>
/// Renders the Displacement layer with a separate camera that mirrors the main camera, optionally
/// into a render texture. Until Init subscribes it to onCameraLateUpdate, it refreshes from its own
/// LateUpdate.
/// </summary>
public class DisplacementCameraController : MonoBehaviourExt
{	
	public static readonly Color CLEAR_COLOR = new Color(0.5019608f, 0.5019608f, 1.0f, 0.0f);

	[SerializeField]
	private float _cameraDepth = -10.0f;

	private Camera _camera;
	private bool _hasRegisteredInGameCamera;
	private int _layer;
	private RenderTexture _targetTexture;

	/// <summary>
	/// Within this class, camera is the created displacement camera, while base.camera is the
	/// camera on this object.
	/// </summary>
	public Camera camera
	{
		get { return _camera; }
	}

	public float cameraDepth 
	{
		get { return _cameraDepth; }
		// Updates the live camera at once; SetupCamera also reapplies _cameraDepth on every
		// refresh.
		set { if (_camera != null) { _camera.depth = value; } _cameraDepth = value; }
	}


	private void Awake ()
	{
		// _layer holds a mask bit, not a layer index. It is used both to strip the layer from the
		// host camera and as the entire culling mask of the new camera.
		_layer = 1 << LayerMask.NameToLayer("Displacement");
		// Don't render displacement layer with regular camera
		base.camera.cullingMask = base.camera.cullingMask & (~_layer);

		GameObject cameraObject = new GameObject("DisplacementCamera");
		_camera = cameraObject.AddComponent<Camera>();

		SetupCamera(base.camera, _camera);
	}

	/// <summary>
	/// Removing the handler is harmless if Init never ran, since unsubscribing a delegate that was
	/// never added does nothing.
	/// </summary>
	private void OnDestroy ()
	{
		if (Main.Exists && Main.Instance.Events != null)
		{
			Main.Instance.Events.onCameraLateUpdate -= this.OnLateUpdate;
		}
	}
	
	private void SetupCamera(Camera source, Camera dest)
	{
		// CopyFrom copies every setting of the source, including pose and field of view, so the
		// overrides must come after it or they would be overwritten.
		dest.CopyFrom(source);
		dest.clearFlags = CameraClearFlags.SolidColor;
		dest.backgroundColor = CLEAR_COLOR;
		dest.cullingMask = _layer;
		dest.depth = _cameraDepth;
		dest.targetTexture = _targetTexture;
	}

	private void OnLateUpdate()
	{
		if(!Scene.Exists())
		{
			return;
		}
		// Copying from Scene.MainCamera each frame keeps the displacement view aligned with the
		// main view after that view has moved.
		SetupCamera(Scene.MainCamera, _camera);
	}
	
	private void LateUpdate()
	{
		// Checking for this manually because playmaker would otherwise call the camera's
		// LateUpdate event after ours.
		if(_hasRegisteredInGameCamera)
			return;

		OnLateUpdate();
	}

	/// <summary>
	/// Takes effect on the next refresh, when SetupCamera assigns it to the camera.
	/// </summary>
	public void SetTarget(RenderTexture rt) {
		_targetTexture = rt;
	}

	public void SetActive(bool active) {
		if(_camera != null)
			_camera.enabled = active;
	}

	/// <summary>
	/// Requires Main.Instance.Events. Afterwards, refreshes follow the camera event and the local
	/// LateUpdate stops performing them.
	/// </summary>
	public void Init()
	{
		Main.Instance.Events.onCameraLateUpdate += this.OnLateUpdate;
		_hasRegisteredInGameCamera = true;
	}
}


////////////////////////////////////////////////////////////////////////////////////////////////////
// BloodSplashAttenuation.cs
//
// The class handles the attenuation of a blood splatter.
//
// @note: This MUST be attached in the editor to a scene object with a PROJECTOR component.

public class BloodSplashAttenuation : MonoBehaviour
{
	public float		AttenuationTime = 10f;

	private Vector3		_splashCenter = Vector3.zero;
	private float		_splashRadius;
	
	private	Projector	_projector;
	private float		_lifeTime;
	private float       _initialFarClipPlane;
	
	/// <summary>
	/// _numActiveSplashes counts live components, and _globallyAffectedObjects counts, per object,
	/// how many live splashes have registered it; both are shared by all splashes.
	/// </summary>
	private static int	_numActiveSplashes;
	private static Dictionary<GameObject, int> _globallyAffectedObjects;
	/// <summary>
	/// Holds one entry per increment this splash made to the global counts, duplicates included, so
	/// OnDestroy undoes exactly what SetSplashSphere added.
	/// </summary>
	private List<GameObject> _locallyAffectedObjects;


	private void SetLayerForHierarchy(GameObject gameObject, int layer)
	{
		gameObject.layer = layer;

		int numChildren = gameObject.transform.childCount;

		for(int i = 0; i < numChildren; ++i)
		{
			SetLayerForHierarchy(gameObject.transform.GetChild(i).gameObject, layer);
		}
	}

	private void Awake()
	{
		// init global dictionary if this is the first splash
		if (_globallyAffectedObjects == null) {
			_globallyAffectedObjects = new Dictionary<GameObject, int>();
		}
		
		++_numActiveSplashes;
		
		_projector = gameObject.GetComponent<Projector>();

		if (_projector)
		{
			_initialFarClipPlane = _projector.farClipPlane;
		}
		else
		{
			// Only this component is removed; OnDestroy still runs and decrements the counter that
			// was just incremented, keeping it balanced.
			Destroy(this);
		}
	}
	
	private void OnDestroy()
	{
		--_numActiveSplashes;
		
		//When destroyed, disable pseudo see thru for affected objects if needed
		if (_locallyAffectedObjects != null)
		{
			foreach (GameObject gameObject in _locallyAffectedObjects)
			{
				if (gameObject)		// the affected object may have been deleted
				{
					// Each entry gives back one count; the last splash to release an object
					// removes its entry and resets that object's whole hierarchy to
					// Const.LayerDefault.
					int cnt = _globallyAffectedObjects[gameObject];
					--cnt;
					if (cnt == 0) {
						_globallyAffectedObjects.Remove(gameObject);
						// restore to default layer
						SetLayerForHierarchy(gameObject, Const.LayerDefault);
					}
					else {
						_globallyAffectedObjects.Remove(gameObject);
						_globallyAffectedObjects.Add(gameObject, cnt);
					}
				}
			}
		}
	}
	
	private void Update()
	{
		// Uses scaled time, so the fade slows during bullet time and nearly stops while paused.
		_lifeTime += Time.deltaTime;

		if (_lifeTime > AttenuationTime)
			_lifeTime = AttenuationTime;

		// Linear fade of the projector's reach. Example: AttenuationTime 10 and 4 s lived give
		// alpha 0.6, so farClipPlane is 60% of its starting value.
		float alpha = 1.0f - _lifeTime / AttenuationTime;

		_projector.farClipPlane = _initialFarClipPlane * alpha;

		// The clamp above makes this exact equality reachable, so the object is destroyed on the
		// first frame past AttenuationTime.
		if (_lifeTime == AttenuationTime)
			Destroy(gameObject);
	}
	
	/// <summary>
	/// Agents are recorded by their Context.Reference object, so several colliders of one agent add
	/// several entries and several counts.
	/// </summary>
	public void SetSplashSphere(Vector3 center, float radius)
	{
		_splashCenter = center;
		_splashRadius = radius;
		
		Collider[] colliders = Physics.OverlapSphere(center, radius, Const.MaskObstacles);
		
		foreach (Collider collider in colliders)
		{
			GameObject colliderGameObject;	// In case we need to collect parent
			
			if (collider.gameObject.GetComponent<Context>() != null)	// For agent
			{
				colliderGameObject = collider.gameObject.GetComponent<Context>().Reference;
			}
			else
			{
				colliderGameObject = collider.gameObject;
			}
			
			// init local list if this is the first object
			if (_locallyAffectedObjects == null) {
				_locallyAffectedObjects = new List<GameObject>();
			}
	
			_locallyAffectedObjects.Add(colliderGameObject);
			
			if (_globallyAffectedObjects.ContainsKey(colliderGameObject))
			{
				int cnt = _globallyAffectedObjects[colliderGameObject];
				_globallyAffectedObjects.Remove(colliderGameObject);
				_globallyAffectedObjects.Add(colliderGameObject, cnt + 1);
			}
			else
			{
				// On first registration an agent's whole hierarchy moves to Const.LayerDefault,
				// while any other object changes only its own layer.
				_globallyAffectedObjects.Add(colliderGameObject, 1);
				// Agent situation handled
				if (collider.gameObject.GetComponent<Context>() != null)	 
				{
					SetLayerForHierarchy(colliderGameObject, Const.LayerDefault);
				}
				else
				{
					colliderGameObject.layer = Const.LayerDefault;
				}
				
			}
		}
	}
	
	public Vector3 GetSplashSphereCenter()
	{
		return _splashCenter;
	}

	public float GetSplashSphereRadius()
	{
		return _splashRadius;
	}

	public static int GetNumActiveSplashes()
	{
		return _numActiveSplashes;
	}
}
/// <summary>
/// Kill camera: flies a camera from the shooter toward the target during bullet time with the scene
/// camera and HUD off, then restores both and stops bullet time when it ends.
/// </summary>
public class BulletCamera : MonoBehaviour
{
	private Vector3 _startPos;
	private Vector3 _endPos;
	private Vector3 direction = Vector3.zero;
	float _lifeTimeLeft = 0.0f;
	float _lifeTime = 0.0f;
	float _timeScale = 0.0f;
	float _fadeInTime = 0.0f;
	float _fadeOutTime = 0.0f;
	float _fov = 50f;
	float _fovChangeSpeed = 20f;

	private static bool _isBulletCameraExists = false;
	public static bool isBulletCameraExists {
		get {
			return _isBulletCameraExists;
		}
	}

	/// <summary>
	/// Stops short of the target by a fraction: EMP or grenade 0.35, a HunterKillerAerial boss
	/// 0.45, any other boss 0.55, otherwise 0.65. Example: start (0,0,0), end (0,0,10), no boss and
	/// other ammo give _endPos (0,0,6.5).
	/// </summary>
	public void InitKillCam (Vector3 startPos, Vector3 endPos, Character boss, DamageInfo damageInfo) 
	{
		direction = endPos - startPos;
	
		float fraction = 1f;
		
		if(damageInfo.ammoType == WeaponData.AmmoType.EMP || damageInfo.ammoType == WeaponData.AmmoType.Grenade) {
			fraction = 0.35f;
		}
		else if(boss != null){
			if(boss is HunterKillerAerial) {
				fraction = 0.45f;
			}
			else {
				fraction = 0.55f;
			}
		}
		else {
			fraction = 0.65f;
		}
		
		_endPos = startPos + direction * fraction;
		// Bullet time runs for 2.75 + 1.5 + 0.25 = 4.5 s, but the camera lives only 2.75 real
		// seconds. After that, OnDestroy calls StopBulletTime, which starts the 1.5 s fade-out.
		Init (startPos, _endPos, boss, 2.75f, 0.25f, 0.25f, 1.5f);
	}
	
	public void Init (Vector3 startPos, Vector3 endPos, Character boss, float lifeTime, 
		float timeScale, float fadeInTime, float fadeOutTime)
	{
		Scene.Player.TryCoverIn();
		_lifeTime = lifeTime;
		_timeScale = timeScale;
		_fadeInTime = fadeInTime;
		_fadeOutTime = fadeOutTime;

		Scene.Camera.enabled = false;
		Main.Instance.TimeControl.RunBulletTime(_lifeTime, _timeScale, _fadeInTime, _fadeOutTime, true);

		_lifeTimeLeft = _lifeTime;

		_startPos = startPos;
		_endPos = endPos;
		
		_isBulletCameraExists = true;
		Main.Instance.Nui.hud.Show(false, this);
	}
	
	void LateUpdate ()
	{
		// The HUD is forced hidden every frame in case something shows it in the meantime.
		if (Main.Instance.Nui.hud.hidden == false) {
			Main.Instance.Nui.hud.hidden = true;
		}
		
		// Real time is used so that the flight lasts its full length regardless of the slowed
		// scale.
		_lifeTimeLeft -= TimeControl.realTimeDelta;
				
		if (_lifeTimeLeft <= 0.0f
			|| Scene.Camera.IsDoingBehaviour		// OutroWin.cs or OutroFailed play camera animation
			)
		{
			Main.Instance.Nui.hud.Show(true, this);
			Destroy(this);
			return;
		}
		
		// The second term pulls the camera back toward the start by up to 2 units, growing as
		// progress^1.5. Example: at progress 0.5 the base is the midpoint, backed off by about
		// 0.71 units. The pull points away from _endPos, so the look direction stays nonzero
		// whenever start and end differ.
		float progress = Mathf.Clamp01(1f - _lifeTimeLeft / _lifeTime);
		
		float dirFactor = 1f;
		float easeFactor = 1.5f;
		float overshootFactor = 2f;
		
		transform.position = Vector3.Lerp(_startPos, _endPos, Mathf.Pow(progress, dirFactor));
		transform.position += Vector3.Lerp(Vector3.zero, overshootFactor * (_startPos - _endPos).normalized, Mathf.Pow(progress, easeFactor));
		
		transform.rotation = Quaternion.LookRotation((_endPos - transform.position).normalized);

		// The field of view eases toward 50 at 20 degrees per real second, because the time scale
		// is divided out.
		Scene.Camera.camera.fieldOfView = Mathf.MoveTowardsAngle(Scene.Camera.camera.fieldOfView, _fov, Time.deltaTime / Time.timeScale * _fovChangeSpeed);
	}
	
	void OnDestroy()
	{
		_isBulletCameraExists = false;

		if (Scene.Exists()) {
			Scene.Camera.enabled = true;
			Scene.Camera.ResetOnEnableDamping();
		}
		Main.Instance.TimeControl.StopBulletTime();

	}
}
/// <summary>
/// Copies FollowTarget's position after the camera has moved. It uses onCameraLateUpdate when Main
/// exists at Start and otherwise falls back to its own LateUpdate.
/// </summary>
public class CameraFollower : MonoBehaviourExt
{
	public Transform FollowTarget;

	private bool _hasRegisteredInCamera;

	private void Start()
	{
		// With no target at Start the component removes itself; a target lost later only makes
		// OnLateUpdate skip its work.
		if (FollowTarget == null)
		{
			Destroy(this);
			return;
		}
		
		if (Main.Exists)
		{
			Main.Instance.Events.onCameraLateUpdate += this.OnLateUpdate;

			_hasRegisteredInCamera = true;
		}
	}

	private void OnDestroy()
	{
		if (_hasRegisteredInCamera && Main.Exists && Main.Instance.Events != null)
		{
			Main.Instance.Events.onCameraLateUpdate -= this.OnLateUpdate;
		}
	}

	private void OnLateUpdate()
	{
		if(FollowTarget == null)
		{
			return;
		}

		transform.position = FollowTarget.position;
	}
	
	private void LateUpdate()
	{
		// Checking for this manually because playmaker would otherwise call the camera's
		// LateUpdate event after ours.
		if(_hasRegisteredInCamera)
			return;
		
		OnLateUpdate();
	}
}
/// <summary>
/// Plays an instantiated camera path in phases held in m_direction: 1 travels along the path over
/// its Time, 0 holds on the focus for m_holdTime, and -1 returns over half the path Time. m_t is -1
/// when idle and 0..1 within a phase. Without a focus it makes a single forward pass.
/// </summary>
public class CameraPathBehaviour
{
	private HdCameraPath	m_camPath = null;
	private CountdownTimer	m_holdTimer = null;
	private System.Action	m_camPathFinishedCallback = null;
	private float			m_t = -1f;
	private float			m_direction = 1f;
	private bool			m_blendingIntoCamPath = false;
	private Vector3			m_startPos, m_startLookAtPos;
	private Vector3			m_endPos, m_endLookAtPos;

	private Transform		m_focus;
	private bool			m_jumpOnwards;
	private bool			m_jumpReturn;
	private float			m_holdTime;

	private bool			m_SwitchToThirdPersonCamOnHold;



	// Call this method if you want the camera path to blend in from current camera pose to the beginning of the camera path
	public void StartBlendIn(Camera camera, Transform focus, GameObject camPathPrefab, bool jumpOnwards, bool jumpReturn, float holdTime, bool switchToThirdPersonCamOnHold, System.Action onFinishedCallback = null)
	{
		Debug.Log("Blending into camera path " + camPathPrefab.name);

		m_blendingIntoCamPath = true;
		m_startPos = camera.transform.position;
		// The look-at point lies along the camera's current forward at the distance to the focus,
		// so blending starts from the current aim.
		m_startLookAtPos = camera.transform.position + camera.transform.forward * (focus.position - camera.transform.position).magnitude;
		m_SwitchToThirdPersonCamOnHold = switchToThirdPersonCamOnHold;

		StartPrivate(focus, camPathPrefab, jumpOnwards, jumpReturn, holdTime, onFinishedCallback);
	}

	public void Start(Transform focus, GameObject camPathPrefab, bool jumpOnwards, bool jumpReturn, float holdTime, bool switchToFirstPersonCamOnHold, System.Action onFinishedCallback = null)
	{
		m_blendingIntoCamPath = false;
		m_SwitchToThirdPersonCamOnHold = switchToFirstPersonCamOnHold;

		StartPrivate(focus, camPathPrefab, jumpOnwards, jumpReturn, holdTime, onFinishedCallback);
	}

	private void StartPrivate(Transform focus, GameObject camPathPrefab, bool jumpOnwards, bool jumpReturn, float holdTime, System.Action onFinishedCallback = null)
	{
		m_focus = focus;
		CharacterData fData = m_focus.gameObject.GetComponent<CharacterData>();
		// When a human character has a head bone, the head becomes the focus instead of the object
		// root.
		if(fData != null && fData.Owner is Human &&  fData.Owner.headBone != null) {
			m_focus = fData.Owner.headBone;
		}
		m_jumpOnwards = jumpOnwards;
		m_jumpReturn = jumpReturn;
		m_holdTime = holdTime;

		Debug.Log("Starting camera path " + camPathPrefab.name);
		m_camPathFinishedCallback = onFinishedCallback;

		if (m_camPath != null) {
			HdDebug.Warning(string.Format("Trying to play {0}, but already executing camera path {1}. Camera path being executed will be aborted. If you need queueing camera paths, it should be implemented.", camPathPrefab.name, m_camPath.name));

			// Stop clears m_blendingIntoCamPath, so the caller's value is saved before it and
			// restored after it.
			bool blendingIntoCamPath = m_blendingIntoCamPath;

			Stop ();

			m_blendingIntoCamPath = blendingIntoCamPath;
		}

		HdCameraPath camPath = (UnityEngine.Object.Instantiate(camPathPrefab) as GameObject).GetComponent<HdCameraPath>();
		camPath.Init();

		m_camPath = camPath;
		HdDebug.Assert(m_camPath);

		if (m_blendingIntoCamPath == false) {
			m_startPos = m_camPath.GetPointAt(0.0f);
			// This equals the focus position, so the camera starts aimed at the focus.
			m_startLookAtPos = m_startPos + (m_focus.position - m_startPos);	// base camera height
		}

		m_t = 0f;
		m_direction = 1f;
	}

	/// <summary>
	/// Acts only while a path is active. In the forward phase the next Update reaches 1 and starts
	/// the hold; in the return phase the next Update ends the path.
	/// </summary>
	public void JumpToEndOfPath() {
		if(m_t != -1f)
			m_t = 1f;
	}

	private bool IsPlaying()
	{
		return m_camPath != null && m_t >= 0f;
	}
	

	/// <summary>
	/// Stores the end pose; the one-argument overload reuses the last stored pose.
	/// </summary>
	virtual public void Update(Camera camera, Vector3 endPos, Vector3 endLookAtPos)
	{
		m_endPos = endPos;
		m_endLookAtPos = endLookAtPos;
		Update(camera);
	}
	
	virtual public void Update(Camera camera)
	{
		if (!IsPlaying()) 
			return;

		if (m_focus != null) {

			if (m_direction == 1f) {
				m_t = Mathf.Clamp01(m_t + m_direction * Time.deltaTime / m_camPath.Time);
				BlendPosAndLookAt (camera, m_startPos, m_camPath.GetPointAt(m_t), m_startLookAtPos, m_focus.position, m_t);
				
				// m_jumpOnwards ends the forward phase after its first frame.
				if (m_t == 1.0f || m_jumpOnwards) {
					m_direction = 0.0f;
					m_holdTimer = new CountdownTimer(m_holdTime);
				}
			}
			else if (m_direction == 0.0f) {
				if (!m_holdTimer.IsRunning()) {
					camera.transform.LookAt(m_focus.position);
					m_direction = -1f;
					m_holdTimer = null;
					m_t = 0f;
				} 
				else {
					if (m_SwitchToThirdPersonCamOnHold) {
						camera.transform.LookAt(m_focus.position + new Vector3(0.0f, 1.0f, 0.0f));
						// Third-person hold: the camera sits 1.4 units behind and 1 unit above the
						// focus, aimed 1 unit above it.
						camera.transform.position = m_focus.position + m_focus.forward.normalized * (-1.4f) + m_focus.up.normalized * 1.0f;
					}
					else {
						camera.transform.LookAt(m_focus.position);
					}
				}
			}
			else if (m_direction == -1f) {
				// The return takes half the forward time, e.g. 1 s for a 2 s path; m_jumpReturn
				// stops the path after the return's first frame.
				m_t = Mathf.Clamp01(m_t + (Time.deltaTime) / (m_camPath.Time/2f));
				BlendPosAndLookAt (camera, m_camPath.GetPointAt(1.0f - m_t), m_endPos, m_focus.position, m_endLookAtPos, m_t);

				if (m_t == 1.0f || m_jumpReturn) {
					Stop ();
				}
			}
		} 
		else {
			m_t = Mathf.Clamp01(m_t + Time.deltaTime / m_camPath.Time);
			BlendPosAndLookAt (camera, m_camPath.GetPointAt(m_t), m_endPos, m_camPath.GetLookAt().position, m_endLookAtPos, m_t);
			
			if (m_t == 1.0f) {
				Stop ();
			}
		}
	}
	
	void BlendPosAndLookAt (Camera camera, Vector3 startPos, Vector3 endPos, Vector3 startLookAt, Vector3 endLookAt, float t)
	{
		// Without blend-in, t is forced to 1, so the camera sits exactly on the end values: the
		// path point in the forward phase, and m_endPos in the return phase and in the no-focus
		// pass.
		if (m_blendingIntoCamPath == false) {
			t = 1f;
		}
		
		camera.transform.position = Vector3.Lerp (startPos, endPos, t);
		camera.transform.LookAt (Vector3.Lerp(startLookAt, endLookAt, t));
	}
	
	/// <summary>
	/// Returns early if already stopped. The path instance is destroyed and the scene camera
	/// notified before the callback, which runs last so it can start another path without that path
	/// being reset.
	/// </summary>
	public void Stop()
	{
		if (m_t == -1.0f)
			return;
				
		m_t = -1f;
		m_direction = 1f;

		System.Action callback = m_camPathFinishedCallback;
		m_camPathFinishedCallback = null; // Clear callback in case Stop is called when Update calls the callback

		m_blendingIntoCamPath = false;

		if (m_camPath != null) {
			string name = m_camPath.name;
			GameObject.Destroy(m_camPath.gameObject);
			m_camPath = null;
			
			Debug.Log("Ended camera path " + name);
		} else {
			Debug.Log("Fix it Ended CameraPathBehavious with out path  ");
		}
		
		Scene.Camera.OnCameraPathEnded();

		if (callback != null)
			callback();
	}
}
/// <summary>
/// Base class for cameras that replace the scene camera for a character. Init disables
/// Scene.Camera; the component removes itself once the scene camera is enabled again or the
/// character is gone, and OnDestroy re-enables the scene camera.
/// </summary>
public abstract class CharacterCamera : MonoBehaviour
{
	protected Character _character;
	protected Camera _camera;
	public float fov;
	
	protected void Init (Character character)
	{
		_character = character;
		_camera = GetComponent<Camera> ();
		Scene.Camera.enabled = false;
	}
	
	protected virtual void LateUpdate()
	{
		// && binds tighter than ||, so this reads as (scene camera exists and is enabled) or
		// character is null. Destroy takes effect at the end of the frame, so the rest of this
		// method and any derived LateUpdate still run.
		if (Scene.inst != null && Scene.Camera != null && Scene.Camera.enabled || _character == null)
		{
			Destroy(this);
		}
		
		float realTimeDelta = TimeControl.realTimeDelta;
		
		// Eases the field of view toward fov by ten times the real delta per frame, unaffected by
		// bullet time.
		_camera.fieldOfView = Mathf.Lerp(_camera.fieldOfView, fov, realTimeDelta * 10f);
	}
	
	private void OnDestroy()
	{
		if (Scene.Exists())
		{
			Scene.Camera.enabled = true;
		}
		
		_character = null;
	}
	
	/// <summary>
	/// Hands the time and a callback to the parameterless Finish to an RTMiniScript added to this
	/// object.
	/// </summary>
	public void Finish (float time)
	{
		gameObject.AddComponent<RTMiniScript>().Charge(time, null, null, null, (MiniScript s) => Finish ());
	}
	
	public virtual void Finish ()
	{
		Destroy(this);
	}
}
/// <summary>
/// Moves the camera toward a fixed point and aim with damping, then raises onCameraLateUpdate so
/// that followers read the final pose.
/// </summary>
public class CharacterCameraFreeLookAt : CharacterCamera
{
	public Vector3 posLocal;
	public Vector3 lookAtLocal;
	public float posDamping = 5f;
	public float rotationDamping = 5f;
	
	protected override void LateUpdate()
	{
		base.LateUpdate();

		var realTimeDelta = TimeControl.realTimeDelta;

		// posLocal and lookAtLocal are used directly as world-space points.
		var absolutePos = posLocal;

		var absoluteRotation = Quaternion.LookRotation(lookAtLocal - absolutePos);


		// Each frame covers realTimeDelta × damping of the remaining gap; at 60 fps with damping 5
		// that is about 8% per frame.
		transform.position = Vector3.Lerp(transform.position,
		                                               absolutePos,
		                                               realTimeDelta * posDamping);
		
		transform.rotation = Quaternion.Lerp(transform.rotation,
		                                  	 absoluteRotation,
		                                     realTimeDelta * rotationDamping);

		if (Main.Exists)
		{
			Main.Instance.Events.onCameraLateUpdate();
		}
	}

	/// <summary>
	/// Adds the component to the scene camera's object, so _camera is that object's Camera; Init
	/// disables Scene.Camera so that only this component moves it.
	/// </summary>
	public static CharacterCameraFreeLookAt Run(Character character, Vector3 posLocal, Vector3 lookAtLocal, float fov)
	{
		var c = Scene.Camera.gameObject.AddComponent<CharacterCameraFreeLookAt>();
		c.Init(character);

		c.posLocal = posLocal;
		c.lookAtLocal = lookAtLocal;
		c.fov = fov;

		return c;
	}
}
