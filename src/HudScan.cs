/*
 * Runs the HUD scan mode. Activate starts a timed color-correction wave that expands from the
 * player, attaches a Scanner to each nearby destructible and to every non-player character, and
 * Deactivate (called by Update when the duration ends) turns the effect off again. Each Scanner is
 * paired with a pooled ScanInfo (a line sprite plus a label) in _activeScanners. LateUpdate drives
 * every pair each frame, rotates the text channel between hint, name and health, and returns the
 * infos of finished scanners to _scanInfoCache. Each scanner reveals its info only after a delay
 * matched to the wave's distance, and character scanners also outline their target and scan it.
 * When the player's costume allows autoscan, characters entering the scene are scanned even
 * outside scan mode.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Zenmetor.SoundManager;

public class HudScan : HudComponent
{
	/// <summary>
	/// How many ScanInfo clones Precache builds up front, so early scans take them from the pool
	/// instead of instantiating.
	/// </summary>
	public int PRECACHED_COUNT = 10;

	private bool _isRunning;
	private float _scanRealTime;

	private ISoundEffect _activationEffect;
	private ISoundEffect _deactivationEffect;

	/// <summary>
	/// The wave's radius goes from ScanDistance0 at ScanTime0 to ScanDistance1 at ScanTime1, in
	/// seconds of unpaused real time since Activate. Activate resets these and places the times at
	/// 10% and 50% of the given duration. StartScan reads the same mapping backwards to get each
	/// target's reveal delay.
	/// </summary>
	private float ScanDuration =  3.00f;
	private float ScanDistance0 =  1.00f;
	private float ScanTime0     =  0.50f;
	private float ScanDistance1 = 25.00f;
	private float ScanTime1     =  2.00f;
	/// <summary>
	/// Activate scans only destructibles within this radius of the player; characters are not
	/// filtered by distance.
	/// </summary>
	private float MaxScanInfoDistance = 15.00f;
	private float _weakSpotDamageModifier = 1.00f;

	private ScanInfo       _scanInfoTemplate;
	/// <summary>
	/// Pool of hidden ScanInfo instances; GetCachedScanInfo takes from the front, and infos are
	/// appended when their scanner ends.
	/// </summary>
	private List<ScanInfo> _scanInfoCache = new List<ScanInfo>();

	/// <summary>
	/// Scratch list so finished scanners can be removed after enumerating _activeScanners, since a
	/// Dictionary cannot be modified while it is enumerated.
	/// </summary>
	private List<Scanner>                        _inactiveScanners = new List<Scanner>();
	private Dictionary<Scanner, ScanInfo>        _activeScanners   = new Dictionary<Scanner, ScanInfo>();
	/// <summary>
	/// Channel shown at the next rotation. It starts at Hint, the enum's first value, and cycles
	/// Hint, Name, Health every Scanner.ScanTextTimeout seconds.
	/// </summary>
	private Scanner.Channel                      _currentChannel;
	private GTCountdownTimer _currentChannelTimeout = new GTCountdownTimer();

	/// <summary>
	/// Outline colors applied by CharacterScanner, given as byte components 0–255.
	/// </summary>
	public static Color EnemyOutlineColor        = Util.ColorFromBytes(180, 180, 180, 255);
	public static Color InformantOutlineColor    = Util.ColorFromBytes(180, 101,   0, 255);
	public static Color HostageOutlineColor      = Util.ColorFromBytes(101, 180,   0, 255);
	public static Color ExplosiveOutlineColor    = Util.ColorFromBytes(255,   4,   4, 255);

	#region Initialization
	private void Awake()
	{
		enabled = true;
		// ScanInfo's constructor finds and hides this object's children. The template is only
		// cloned and is never handed to a scanner.
		var hudScanInfo = Util.CreateGameObject("HudScanInfo");
		Util.SetParentAndReset(hudScanInfo.transform, transform);
		_scanInfoTemplate = new ScanInfo(hudScanInfo);
	}

	public void Init(HudPointShooting pointShooting)
	{
		// Lets character scanners clear their outlined flag when point shooting ends, so the
		// outline is applied again on their next update.
		pointShooting.onDeactivate += OnDeactivatePointShooting;
	}

	private void Start()
	{
		// A task change ends any running scan (see OnTaskChanged).
		Main.Instance.Events.onTaskChanged += OnTaskChanged;

		Precache();
	}

	private void Precache()
	{
		// Clones are gathered in an array and added to the pool only at the end. Adding each one
		// at once would let the next GetCachedScanInfo take it back out, leaving a single
		// instance.
		var scanInfos = new ScanInfo[PRECACHED_COUNT];

		for(var i = 0; i < PRECACHED_COUNT; i++)
		{
			scanInfos[i] = GetCachedScanInfo();
			// The copy constructor has already hidden the clone; this keeps the rule that pooled
			// infos are inactive.
			scanInfos[i].isActive = false;
		}

		_scanInfoCache.AddRange(scanInfos);
	}
	#endregion Initialization

	#region Running
	/// <summary>
	/// Runs every frame, not only while scanning, so scanners left over from an ended scan and
	/// autoscan scanners keep updating.
	/// </summary>
	private void LateUpdate()
	{
		UpdateScanners();
	}

	private void Update()
	{
		if (!_isRunning)
		{
			return;
		}

		// Scan time advances by real time, so time scaling does not affect it, and it stops while
		// the game is paused.
		_scanRealTime += !TimeControl.IsPaused() ? TimeControl.realTimeDelta : 0.00f;

		// ms is not clamped. With a 3 s scan (ScanTime0 0.3, ScanTime1 1.5), t = 0.9 gives ms 0.5
		// and d = 13, while t = 3 gives ms 2.25 and d = 55, so the radius keeps growing past
		// ScanDistance1 after ScanTime1.
		var ms = (_scanRealTime - ScanTime0) / (ScanTime1 - ScanTime0);
		var d  = ScanDistance0 * (1.00f - ms) + ScanDistance1 * ms;

		Main.Instance.Visual.SetColorCorrectionDistance(d);
		// Passes 5 times the fractional part of the level time, a value in [0, 5) that repeats
		// every second.
		Main.Instance.Visual.SetColorCorrectionAnimation(5.00f * (Time.timeSinceLevelLoad - Mathf.Floor(Time.timeSinceLevelLoad)));

		if (_scanRealTime >= ScanDuration)
		{
			Deactivate();
		}
	}

	private void OnDestroy()
	{
		// Main may already be torn down when this object is destroyed.
		if (Main.Exists)
		{
			Main.Instance.Events.onTaskChanged -= OnTaskChanged;
		}

		// Activate and Deactivate create the sound effects lazily, so either may still be null
		// here.
		if(_activationEffect != null)
		{
			_activationEffect.Dispose();
		}

		if(_deactivationEffect != null)
		{
			_deactivationEffect.Dispose();
		}
	}

	private void OnTaskChanged(Task task)
	{
		if (isRunning)
		{
			Deactivate();
		}
	}
	#endregion

	#region Activation/Deactivation
	public bool isRunning
	{
		get { return _isRunning; }
	}

	public void Activate(
		float accuracyModifier, 
		float speed, 
		float damageModifier, 
        float weakSpotDamageModifier,
		float scanDuration, 
		float modifierDuration)
	{
		// A second call while running is ignored, so the first call's duration and modifiers stay
		// in effect.
		if (_isRunning)
		{
			return;
		}

		// Set before the StartScan calls below, so each CharacterScanner is created with autoscan
		// false and follows the manual rules for what to scan.
		_isRunning                = !_isRunning;
		ScanDuration              = scanDuration;
		ScanDistance0             = 1.00f;
		// Example: scanDuration 3 gives ScanTime0 0.3 and ScanTime1 1.5. The distances and the
		// info radius are reset to fixed values on every activation.
		ScanTime0                 = ScanDuration * 0.1f;
		ScanDistance1             = 25.00f;
		ScanTime1                 = ScanDuration * 0.5f;
		MaxScanInfoDistance       = 15.00f;
        _weakSpotDamageModifier   = weakSpotDamageModifier;
        _scanRealTime             = 0.00f;
		if (_activationEffect == null)
		{
			// Fetched once and kept for reuse; OnDestroy disposes it.
			_activationEffect = SoundManager.Instance.GetEffect("scan_mode");
		}
		_activationEffect.Play();

		Main.Instance.Visual.EnableColorCorrection("Textures/ColorRamp01");

		// Objects spawned during the scan are picked up too; Deactivate removes these handlers.
		Scene.OnDestructibleAdded += OnDestructibleAddedToScene;
		Scene.OnCharacterAdded    += OnCharacterAddedToScene;

		foreach (var weapon in _player.inventory.weapons)
		{
			// Adds the component on first use and re-initialises the existing one on later scans,
			// for each weapon.
			Util.GetOrAddComponent<ScanModifier>(weapon.gameObject).Init(damageModifier, accuracyModifier, modifierDuration);
		}

		// Infos still held from the previous scan or from autoscan go back to the pool before new
		// scanners are added.
		CleanupScanners();

		// Distances are compared squared to avoid a square root per destructible; 15 gives 225.
		var sqrMaxScanInfoDistance = MaxScanInfoDistance * MaxScanInfoDistance;

		foreach (var destructible in Scene.Destructibles)
		{
			if ((destructible.center - Scene.Player.Center()).sqrMagnitude > sqrMaxScanInfoDistance)
				continue;

			// Only these three kinds are scanned, matching OnDestructibleAddedToScene.
			if (destructible is DestructibleProxy   ||
			    destructible is DestructibleCar     ||
			    destructible is DestructibleBarrel)
			{
				StartScan(destructible);
			}
		}

		foreach (var chr in Scene.Chars)
		{
			if (chr is Player)
			{
				continue;
			}
			// Characters are passed as their CharacterData component, which is the type StartScan
			// branches on.
			StartScan(chr.CharacterData);
		}

		Main.Instance.Events.onScanModeStarted(0.00f);
	}

	public void Deactivate()
	{
		if (!_isRunning)
		{
			return;
		}

		// Scanners and their infos stay in _activeScanners and keep updating through LateUpdate.
		// They return to the pool when they become inactive or at the next Activate.
		_isRunning = !_isRunning;
		if (_deactivationEffect == null)
		{
			_deactivationEffect = SoundManager.Instance.GetEffect("scan_mode_leave");
		}
		_deactivationEffect.Play();

		var isImmediately = true;
		// Color correction is removed at once rather than faded.
		Main.Instance.Visual.DisableColorCorrection(isImmediately);

		Scene.OnDestructibleAdded -= OnDestructibleAddedToScene;
		Scene.OnCharacterAdded    -= OnCharacterAddedToScene;

        // Stops every coroutine on this component, not only ones started by the scan.
        StopAllCoroutines();

		// Reports how long the scan ran in unpaused real seconds; this is less than the duration
		// when the scan ends early.
		Main.Instance.Events.onScanModeStopped(_scanRealTime);
	}
	#endregion Activation/Deactivation

	private void CleanupScanners()
	{
		// Each info is hidden before pooling so a reused one starts invisible.
		foreach (var keyValue in _activeScanners)
		{
			keyValue.Value.isActive = false;
			_scanInfoCache.Add(keyValue.Value);
		}
		_activeScanners.Clear();
	}

	/// <summary>
	/// Rewrites the labels with the channel UpdateScanners displayed last. That method shows
	/// _currentChannel and then advances it, so this maps back one step: a current Name means Hint
	/// was shown, Hint means Health, and Health means Name.
	/// </summary>
	public void UpdateActiveScanners()
	{
		if (_activeScanners != null && _activeScanners.Count > 0)
		{
			Scanner.Channel channel = _currentChannel;
			switch (_currentChannel)
			{
				case Scanner.Channel.Hint: 	 	channel = Scanner.Channel.Health; 	break;
				case Scanner.Channel.Name: 	 	channel = Scanner.Channel.Hint; 	break;
				default:					 	channel = Scanner.Channel.Name; 	break;
			}

			foreach(var keyValue in _activeScanners)
			{
				if (keyValue.Key.IsActive())
				{
					keyValue.Key.UpdateText(keyValue.Value, channel);
				}
			}
		}
	}

	#region Updates
	private void UpdateScanners()
	{
		// The shared overlap table is emptied each frame, so labels only avoid others placed in
		// this same frame, in the dictionary's enumeration order.
		ScanInfo.CleanupOccupiedPositions();

		// When the timer has run out, every active label is rewritten with the current channel and
		// the channel advances. The timer then restarts for ScanTextTimeout seconds, so each
		// channel stays on screen for 2 s.
		if (!_currentChannelTimeout.IsRunning())
		{
			foreach (var keyValue in _activeScanners)
			{
				if (keyValue.Key.IsActive())
				{
					keyValue.Key.UpdateText(keyValue.Value, _currentChannel);
				}
			}

			switch (_currentChannel)
			{
				case Scanner.Channel.Hint: 	 	_currentChannel = Scanner.Channel.Name; 	break;
				case Scanner.Channel.Name: 	 	_currentChannel = Scanner.Channel.Health; 	break;
				default:					 	_currentChannel = Scanner.Channel.Hint; 	break;
			}
			
			_currentChannelTimeout.Run(Scanner.ScanTextTimeout);
		}

		// Active scanners move and reveal their info. Inactive ones, such as a vanished character
		// or a destroyed destructible, are collected for removal.
		foreach (var keyValue in _activeScanners)
		{
			if (keyValue.Key.IsActive())
			{
				keyValue.Key.Update(keyValue.Value);
			}
			else
			{
				_inactiveScanners.Add(keyValue.Key);
			}
		}

		// Removal waits until after the loop above because the dictionary cannot change while it
		// is enumerated.
		foreach (var inactiveScanner in _inactiveScanners)
		{
			var scanInfo = _activeScanners[inactiveScanner];
			scanInfo.isActive = false;
			_scanInfoCache.Add(scanInfo);
			_activeScanners.Remove(inactiveScanner);
		}
		_inactiveScanners.Clear();
	}
	#endregion Updates

	/// <summary>
	/// Takes the oldest pooled info, or clones the template when the pool is empty; the caller
	/// holds it until it is added back.
	/// </summary>
	private ScanInfo GetCachedScanInfo()
	{
		ScanInfo scanInfo = null;
		if (_scanInfoCache.Count > 0)
		{
			scanInfo = _scanInfoCache[0];
			_scanInfoCache.RemoveAt(0);
		}
		else
		{
			scanInfo = new ScanInfo(_scanInfoTemplate);
		}
		return scanInfo;
	}

	/// <summary>
	/// The delay is the time the wave needs to reach the target's distance, clamped to the
	/// ScanTime0..ScanTime1 range. With a 3 s scan, a target 13 m away gives m = 12/24 = 0.5 and
	/// scanTime 0.9, the moment Update's radius reaches 13. Targets within 1 m wait 0.3 s, and
	/// targets beyond 25 m wait 1.5 s.
	/// </summary>
	private void StartScan<T>(T target) where T : Component
	{
		if (!target)
		{
			return;
		}

		var targetPosition = target.transform.position;
		// Distance is measured from the world origin when no scene or player exists.
		var playerPosition = Scene.Exists() && Scene.Player != null ? Scene.Player.transform.position : Vector3.zero;
		var delta          = targetPosition - playerPosition;
		var distance       = delta.magnitude;
		var m              = Mathf.Clamp01((distance - ScanDistance0) / (ScanDistance1 - ScanDistance0));
		var scanTime       = ScanTime0 * (1.00f - m) + ScanTime1 * m;

		if (target is CharacterData)
		{
			var character = (target as CharacterData).Owner;
            // !_isRunning marks scanners started outside scan mode (the autoscan path); those
            // follow the costume's autoscan settings.
            _activeScanners.Add(new CharacterScanner(character, scanTime, _weakSpotDamageModifier, !_isRunning), GetCachedScanInfo());

			// In the tutorial, Chicken characters also get a second scanner that labels their weak
			// spot.
			if (Tutorial.IsRunning() && character is Chicken)
			{
				_activeScanners.Add(new WeakSpotScanner(character), GetCachedScanInfo());
			}
		}
		else if (target is Destructible)
		{
			_activeScanners.Add(new DestructibleScanner(target as Destructible, scanTime), GetCachedScanInfo());
		}
		else
		{
			_scanInfoCache.Add(GetCachedScanInfo());
		}
	}

	#region Event Handling

	/// <summary>
	/// Same type filter as Activate, but without the distance limit.
	/// </summary>
	private void OnDestructibleAddedToScene(Destructible destructible)
	{
		if (destructible is DestructibleProxy ||
		    destructible is DestructibleCar ||
		    destructible is DestructibleBarrel)
		{
			StartScan(destructible);
		}
	}

	private void OnCharacterAddedToScene(Character character)
	{
		if (!(character is Player))
		{
			StartScan(character.CharacterData);
		}
	}

	/// <summary>
	/// Only CharacterScanner reacts; the base implementation does nothing.
	/// </summary>
	private void OnDeactivatePointShooting()
	{
		foreach (var kv in _activeScanners)
		{
			if (kv.Key != null)
			{
				kv.Key.OnDeactivatePointShooting();
			}
		}
	}

	/// <summary>
	/// Autoscan path, hooked up while a player is registered. It runs even outside scan mode, and
	/// only when the player's costume enables autoscan.
	/// </summary>
	private void OnAutoscanCharacterAddedToScene(Character character)
	{
		if (!Scene.Exists())
		{
			return;
		}
		if (Scene.Player == null)
		{
			return;
		}
		if (!Scene.Player.costumeData.autoscan)
		{
			return;
		}
		if (!(character is Player))
		{
			StartScan((character as Character).CharacterData);
		}
	}

	#endregion Event Handling

	#region HudComponent implementation
	protected override void OnPlayerRegistered()
	{
		// Tied to player registration, independent of Activate and Deactivate.
		Scene.OnCharacterAdded += OnAutoscanCharacterAddedToScene;
	}

	protected override void OnPlayerUnregistered()
	{
		// The scene may already be gone when the player is unregistered.
		if (Scene.Exists())
		{
			Scene.OnCharacterAdded -= OnAutoscanCharacterAddedToScene;
		}
	}
    #endregion

	/// <summary>
	/// One on-screen marker: a line sprite from the target point and a label at its far end. Each
	/// is a separate GameObject, and the pair is shown, hidden and pooled together.
	/// </summary>
	private class ScanInfo
	{
		public enum PointerOrientation
		{
			Auto, Up, Down, Left, Right
		};

		/// <summary>
		/// Labels closer than 24 units vertically and 192 horizontally count as overlapping; 24 is
		/// also the step by which a line is lengthened.
		/// </summary>
		private const float IntersectionDistanceY = 24.00f;
		private const float IntersectionDistanceX = 192.00f;
		private const int   MaxOccupiedPositions = 64;

		private Transform _lineTransform;
		private Transform _labelTransform;
		private GameObject _lineGameObject;
		private GameObject _labelGameObject;
		private UISprite _lineSprite;
		private UILabel  _label;

		public ScanInfo(GameObject hudScanInfo)
		{
			// Expects children named DotAndLine and Label, carrying a UISprite and a UILabel; both
			// start hidden.
			_lineTransform    = hudScanInfo.transform.FindChild("DotAndLine");
			_labelTransform   = hudScanInfo.transform.FindChild("Label");
			_lineGameObject   = _lineTransform.gameObject;
			_labelGameObject  = _labelTransform.gameObject;
			_lineSprite       = _lineGameObject.GetComponent<UISprite>();
			_label            = _labelGameObject.GetComponent<UILabel>();
			_lineGameObject.SetActive(false);
			_labelGameObject.SetActive(false);
		}

		/// <summary>
		/// Clones the template's two objects under the same parents. SetParent keeps world
		/// transforms by default, which changes local scale, so the template's local scale is
		/// copied back afterwards.
		/// </summary>
		public ScanInfo(ScanInfo scanInfo)
		{
			_lineGameObject       = UnityEngine.Object.Instantiate(scanInfo._lineGameObject) as GameObject;
			_labelGameObject      = UnityEngine.Object.Instantiate(scanInfo._labelGameObject) as GameObject;
			_lineTransform        = _lineGameObject.transform;
			_labelTransform       = _labelGameObject.transform;
			_lineTransform.SetParent(scanInfo._lineTransform.parent);
			_labelTransform.SetParent(scanInfo._labelTransform.parent);
			_lineTransform.localScale  = scanInfo._lineTransform.localScale;
			_labelTransform.localScale = scanInfo._labelTransform.localScale;
			_lineSprite       = _lineGameObject.GetComponent<UISprite>();
			_label            = _labelGameObject.GetComponent<UILabel>();
			_lineGameObject.SetActive(false);
			_labelGameObject.SetActive(false);
		}

		public bool isActive
		{
			// Only the line object's state is read; the setter keeps both objects in step.
			get { return _lineGameObject.activeSelf; }
			set 
            {
				_lineGameObject.SetActive (value);
				_labelGameObject.SetActive(value);
			}
		}

		private static Vector3 LocalScaleCorrection = new Vector3(IntersectionDistanceY, 0.00f, 0.00f);
		private static Vector3 BaseScale = new Vector3(64.00f, 32.00f, 1.00f);

		/// <summary>
		/// Static, so every ScanInfo sees the labels already placed this frame. Up to 64 are
		/// recorded; labels beyond that are placed but not remembered.
		/// </summary>
		private static int     _numOccupiedPositions = 0;
		private static Vector3[] _occupiedPositions = new Vector3[MaxOccupiedPositions];
		private static float[]   _occupiedAngles 	= new float[MaxOccupiedPositions];

		public static void CleanupOccupiedPositions()
		{
			_numOccupiedPositions = 0;
		}

		/// <summary>
		/// Pushes this label outward along its line until it clears every label recorded this frame
		/// whose angle is within 45 degrees, then records it. Angles are first moved into 0..360,
		/// so -30 becomes 330. Each push lengthens the line's x scale by 24 and puts the label at
		/// the new end. After a push the check restarts from the first recorded label, since the
		/// new spot may hit another. Example: a recorded angle of 80 and this 100 differ by 20, so
		/// their positions are compared.
		/// </summary>
		private void CorrectPosition(float angle)
		{
			if (angle < 0.00f)
			{
				angle = 360.00f + angle;
			}
			while(true)
			{
				var freePlace = true;
				for (var i = 0; i < _numOccupiedPositions; ++i)
				{
					var angleDiff = Mathf.Max(angle, _occupiedAngles[i]) - Mathf.Min(angle, _occupiedAngles[i]);
					if (angleDiff >= 45.00f) // 360 / 8sides = 45
						continue;

					var busyPos     = _occupiedPositions[i];
					var stepCount   = 0;
					var localScale  = _lineTransform.localScale;
					var localPos    = _lineTransform.localPosition;
					var localRightAxis = _lineTransform.right;
					var labelLocalPos = _labelTransform.localPosition;
					while ( Mathf.Abs(labelLocalPos.y - busyPos.y) <= IntersectionDistanceY &&
					        Mathf.Abs(labelLocalPos.x - busyPos.x) <= IntersectionDistanceX )
					{
						localScale     += LocalScaleCorrection;
						labelLocalPos   = localPos + localRightAxis * localScale.x;
						++stepCount;
					}
					// A label already clear of this entry needs no change, so the check moves on
					// to the next entry.
					if(stepCount > 0)
					{
						_lineTransform.localScale = localScale;
						_labelTransform.localPosition = labelLocalPos;
						freePlace = false;
						break;
					}
				}

				if (freePlace)
				{
					// When the table is full, the label keeps its place, but later labels cannot
					// avoid it.
					if (_numOccupiedPositions < MaxOccupiedPositions)
					{
						_occupiedPositions[_numOccupiedPositions] = _labelTransform.localPosition;
						_occupiedAngles[_numOccupiedPositions]    = angle;
						_numOccupiedPositions++;
					}
					break;
				}
			}
		}

		public void SetPosition(Vector3 worldPos, PointerOrientation pointerOrientation)
		{
			// Viewport coordinates run 0..1 across the screen. Subtracting one half puts the
			// centre at 0, so visible points lie in -0.5..0.5.
			var viewportPos = Scene.Camera.camera.WorldToViewportPoint(worldPos);
			var shiftedPos  = new Vector2(viewportPos.x, viewportPos.y);
			shiftedPos -= OneHalf;

			var angle = 0.00f;
			
			var cameraDir = Scene.Camera.transform.forward;
			// A negative dot means the point is behind the camera, where its projected position
			// can still land inside the screen; such points are hidden too.
			var dot = Vector3.Dot(cameraDir.normalized, (worldPos - Scene.Camera.transform.position).normalized);
			if(shiftedPos.x < -0.5f || shiftedPos.x > 0.5f || 
			   shiftedPos.y < -0.5f || shiftedPos.y > 0.5f || 
			   dot < 0.00f) 
			{
				if (isActive)
				{
					isActive = false;
				}
				return;
			}

			if (!isActive)
			{
				isActive = true;
			}

			// Offset from the screen centre in screen units; for example, viewport x 0.75 on a
			// 1024-wide screen gives 256 to the right.
			_lineTransform.localPosition = new Vector3(shiftedPos.x * UIUtil.ScreenWidth(), shiftedPos.y * UIUtil.ScreenHeight(), -5.00f);

			// Fixed orientations map to angles measured counter-clockwise from the right. Auto
			// points the line away from the screen centre, computed in the XZ plane with the y
			// offset placed in z.
			switch (pointerOrientation)
			{
				case PointerOrientation.Down 	: angle = 270.00f; break;
				case PointerOrientation.Left 	: angle = 180.00f; break;
				case PointerOrientation.Up   	: angle =  90.00f; break;
				case PointerOrientation.Right	: angle =   0.00f; break;

				default 						:
					var direction = new Vector3(shiftedPos.x, 0.00f, shiftedPos.y);
					direction.Normalize();
					angle = Util.SignedAngleXZ(direction, Vector3.right);
					break;
			}
			_lineTransform.localRotation = Quaternion.Euler(0f, 0f, angle);
			
			// Each call resets the line to its base length of 64, so lengthening by
			// CorrectPosition does not accumulate across frames; the label starts at the line's
			// end.
			_lineTransform.localScale    = BaseScale;
			_labelTransform.localPosition = _lineTransform.localPosition + _lineTransform.right * _lineTransform.localScale.x;

			// Left and Right pointers skip overlap handling and are not recorded, so they neither
			// move nor block other labels.
			switch (pointerOrientation)
			{
				case PointerOrientation.Auto:
				case PointerOrientation.Up:
				case PointerOrientation.Down:
					CorrectPosition(angle);
					break;
			}

			// The pivot sets which edge of the label sits at the line end. An angle of 0 (Right)
			// anchors on the left edge, 90 (Up) on the bottom so the text sits above, and 180 on
			// the right; any other angle anchors on the top. The pivot is only assigned when it
			// differs.
			if(angle > -45.00f && angle <= 45.00f)
			{
				if(_label.pivot != UIWidget.Pivot.Left)
				{
					_label.pivot = UIWidget.Pivot.Left;
				}
			}
			else if(angle > 45.00f && angle <= 135.00f)
			{
				if(_label.pivot != UIWidget.Pivot.Bottom)
				{
					_label.pivot = UIWidget.Pivot.Bottom;
				}
			}
			else if(angle > 135.00f && angle <= 225.00f)
			{
				if(_label.pivot != UIWidget.Pivot.Right)
				{
					_label.pivot = UIWidget.Pivot.Right;
				}
			}
			else
			{
				if(_label.pivot != UIWidget.Pivot.Top)
				{
					_label.pivot = UIWidget.Pivot.Top;
				}
			}
		}

		public void SetText(string text)
		{
			_label.text = text;
		}

		public void SetAlpha(float alpha)
		{
			_lineSprite.alpha = alpha;
			_label.alpha      = alpha;
		}

		private static Vector2 OneHalf = Vector2.one * 0.5f;
	}

	/// <summary>
	/// Base for what a marker shows. IsActive decides whether HudScan keeps the pair, Update
	/// positions and reveals the info each frame, and UpdateText fills it for one channel.
	/// </summary>
	private abstract class Scanner
	{
		public enum Channel
		{
			Hint, Name, Health
		}

		/// <summary>
		/// Seconds each text channel stays on screen before UpdateScanners rotates it.
		/// </summary>
		public const float    ScanTextTimeout   = 2.00f;

		/// <summary>
		/// Label colour markup in hex RGB; every text that opens one closes it with [-].
		/// </summary>
		public const string   GrayColor         = "[7F7F7F]";
		public const string   GreenColor        = "[4CA44C]";
		public const string   RedColor          = "[BA1919]";
		public const string   YellowColor       = "[CCB935]";

		public abstract bool IsActive();
		public abstract void Update(ScanInfo scanInfo);
		public abstract void UpdateText(ScanInfo scanInfo, Channel channel);

		public virtual void OnDeactivatePointShooting()
		{ 
		}
	}

	/// <summary>
	/// Reveals a character after its scan delay, scans it once, outlines it, and keeps the marker
	/// above its head.
	/// </summary>
	private class CharacterScanner : Scanner
	{
		private Character  _character;

		private Hostage    _characterAsHostage;
		private Bot        _characterAsBot;
		private Drone      _characterAsDrone;
		
		private float      _scanTimeLeft;
		private float      _damageModifier;
		/// <summary>
		/// True when created outside scan mode; the player's costume settings then decide what the
		/// scan covers.
		/// </summary>
		private bool       _autoscan;
		/// <summary>
		/// Makes the outline apply only once. OnDeactivatePointShooting clears it so the outline is
		/// applied again.
		/// </summary>
		private bool       _isOutlined;


		public CharacterScanner(Character character, float scanDuration, float damageModifier, bool autoscan)
		{
			_character         = character;
			_scanTimeLeft      = scanDuration;
			_damageModifier    = damageModifier;
			_autoscan          = autoscan;
			_isOutlined        = false;

			if (_character != null)
			{
				// Casts are done once here; each field is null when the character is not of that
				// type.
				_characterAsHostage = _character as Hostage;
				_characterAsBot     = _character as Bot;
				_characterAsDrone   = _character as Drone;
			}
		}

		public override void OnDeactivatePointShooting()
		{
			_isOutlined = false;
		}

		public override bool IsActive()
		{
			return _character != null;
		}

		public override void Update(ScanInfo scanInfo)
		{
			if (_character == null)
			{
				return;
			}

			// Counts down unpaused real time, like HudScan.Update, so the reveal lines up with the
			// wave.
			_scanTimeLeft -= !TimeControl.IsPaused() ? TimeControl.realTimeDelta : 0.00f;
			if (_scanTimeLeft < 0.00f)
			{
				// The first frame after the delay shows the info and, if the character is not
				// already scanned, scans it; later frames only move the marker.
				if (!scanInfo.isActive)
				{
					scanInfo.isActive = true;
					scanInfo.SetAlpha(1.00f);
					UpdateText(scanInfo, HudScan.Scanner.Channel.Hint);

					if (!_character.IsScanned())
					{
						// Manual scans always cover weak spots and surrender and never
						// destruction; autoscan takes each setting from the costume.
						var shouldScanWeakSpots   = _autoscan? Scene.Player.costumeData.autoscanWeakPoints  :  true;
						var shouldScanSurrender   = _autoscan? Scene.Player.costumeData.autoscanSurrenderPoints : true;
						var shouldScanDestruction = _autoscan? Scene.Player.costumeData.autoscanDestructPoints :  false;

						// An informant bot is not weak-spot scanned unless surrender scanning is
						// on.
						if (_characterAsBot != null && _characterAsBot.IsInformant() && !shouldScanSurrender)
						{
							shouldScanWeakSpots = false;
						} 
						
						if (shouldScanWeakSpots)
						{
                            _character.Scan(_damageModifier, shouldScanDestruction);
							
							if (_character.GetWeakSpot() && _character.IsEnemy())
							{
								// A HudWeakSpot marker is created for enemies with a weak spot.
								// Informants get green, explosive weak spots red, and others keep
								// the marker's default colour.
								var weakSpotHint = Util.CreateGameObject("HudWeakSpot").GetComponent<HudWeakSpot>();
								weakSpotHint.targetCollider = !_character.GetWeakSpot() ? null : _character.GetWeakSpot().collider;

								if (_characterAsBot != null)
								{
									if (_characterAsBot.IsInformant())
									{
										weakSpotHint.spriteColor = Color.green;
									}
									else if(_character.WeakSpotIsExplosive())
									{
										weakSpotHint.spriteColor = Color.red;
									}
								}
							}
						}    
                    }
				}

				// Hostages, bots and drones get an outline; a bot uses the informant colour only
				// when it is an informant.
				if (!_isOutlined && _character != null && _character.IsAlive())
				{
					_isOutlined = true;
					if (_characterAsHostage != null)
					{
						Main.Instance.Visual.HideOverlaysCharacter(_character);
						Main.Instance.Visual.ShowOutlineCharacter(_character, HudScan.HostageOutlineColor, false); 
					}
					if (_characterAsBot != null)
					{
						Main.Instance.Visual.HideOverlaysCharacter(_character);
						Main.Instance.Visual.ShowOutlineCharacter(_character, _characterAsBot == null || !_characterAsBot.IsInformant() ? HudScan.EnemyOutlineColor : HudScan.InformantOutlineColor, false);
					}
					if (_characterAsDrone != null)
					{
						Main.Instance.Visual.HideOverlaysCharacter(_character);
						Main.Instance.Visual.ShowOutlineCharacter(_character, HudScan.EnemyOutlineColor, false);
					}
				}

				// Uses the head bone when present, otherwise the character's root position;
				// pointer Up puts the label above it.
				scanInfo.SetPosition(!_character.headBone ? _character.transform.position : _character.headBone.position, HudScan.ScanInfo.PointerOrientation.Up);
			}
		}

		public override void UpdateText(ScanInfo scanInfo, Channel channel)
		{
			if (_character == null)
			{
				scanInfo.SetText(string.Empty);
				return;
			}

			switch (channel)
			{
				case HudScan.Scanner.Channel.Hint:
					// Alive and dead characters get different hints. A bot shows capture or
					// captured only once it is scanned and is an informant.
					if (_character.IsAlive())
					{
						if (_characterAsHostage != null)
						{
							scanInfo.SetText(GreenColor + Singleton<HdLocalizationManager>.Instance.Localize("RESCUE") + "[-]");
						}
						else if (_characterAsBot != null)
						{
							scanInfo.SetText(!_characterAsBot.IsScanned() || !_characterAsBot.IsInformant() ? RedColor + Singleton<HdLocalizationManager>.Instance.Localize("NEUTRALIZE") + "[-]" : GreenColor + Singleton<HdLocalizationManager>.Instance.Localize("CAPTURE") + "[-]");
						}
						else if (_characterAsDrone != null && !_characterAsDrone.IsFriend())
						{
							scanInfo.SetText(RedColor + Singleton<HdLocalizationManager>.Instance.Localize("NEUTRALIZE") + "[-]");
						}
						else
						{
							scanInfo.SetText(string.Empty);
						}
					}
					else
					{
						if (_characterAsHostage != null)
						{
							scanInfo.SetText(RedColor + Singleton<HdLocalizationManager>.Instance.Localize("DECEASED") + "[-]");
						}
						else if (_characterAsBot != null)
						{
							scanInfo.SetText(!_characterAsBot.IsScanned() || !_characterAsBot.IsInformant() ? GrayColor + Singleton<HdLocalizationManager>.Instance.Localize("NEUTRALIZED") + "[-]" : GreenColor + Singleton<HdLocalizationManager>.Instance.Localize("CAPTURED") + "[-]");
						}
						else if (_characterAsDrone != null && !_characterAsDrone.IsFriend())
						{
							scanInfo.SetText(GrayColor + Singleton<HdLocalizationManager>.Instance.Localize("NEUTRALIZED") + "[-]");
						}
						else
						{
							scanInfo.SetText(string.Empty);
						}
					}
				break;

				case HudScan.Scanner.Channel.Name: 
					scanInfo.SetText(Singleton<HdLocalizationManager>.Instance.Localize(_character.GetName()).ToUpper()); 
				break;

				case HudScan.Scanner.Channel.Health:
					// Living characters never show below 1%, while dead ones can show 0%. For
					// example, 0.3 of 100 health gives 0.003, which clamps to 0.01 and prints as 1
					// percent under P0.
					float health = Mathf.Clamp (
						_character.health / _character.healthTotal,
						_character.IsAlive () ? 0.01f : 0.00f,
						1.00f);

                    scanInfo.SetText (health.ToString ("P0"));
                    break;
			}
		}
	}

	/// <summary>
	/// Tutorial-only marker for a chicken's weak spot. It stays hidden until the character has been
	/// scanned and has a weak spot, then follows the weak spot's bounds centre.
	/// </summary>
	private class WeakSpotScanner : Scanner
	{
		private Character _character;

		public WeakSpotScanner(Character character)
		{
			_character = character;
		}

		public override bool IsActive()
		{
			return _character != null;
		}

		public override void Update(ScanInfo scanInfo)
		{
			if (_character == null)
			{
				return;
			}

			if (!_character.IsScanned())
			{
				return;
			}

			if (!_character.GetWeakSpot())
			{
				return;
			}

			if (!scanInfo.isActive)
			{
				scanInfo.isActive = true;
				scanInfo.SetAlpha(1.00f);
				UpdateText(scanInfo, Channel.Hint);
			}

			// Pointer Right keeps this label out of CorrectPosition, so it does not push other
			// labels.
			scanInfo.SetPosition(_character.GetWeakSpot().bounds.center, HudScan.ScanInfo.PointerOrientation.Right);
		}

		public override void UpdateText(ScanInfo scanInfo, Channel channel)
		{
			if (_character == null || !_character.IsScanned() || !_character.GetWeakSpot())
			{
				scanInfo.SetText(string.Empty);
				return;
			}

			// Same text for every channel, so the rotation never changes it.
			scanInfo.SetText("[FFFFFF]" + Singleton<HdLocalizationManager>.Instance.Localize("WEAK SPOT") + "[-]");
		}
	}

	/// <summary>
	/// Reveals a destructible after its scan delay and labels it; HudScan drops it once it is
	/// destroyed.
	/// </summary>
	private class DestructibleScanner : Scanner
	{
		private Destructible        _destructible;
		private DestructibleObject  _destructibleObject;
		private DestructibleBox     _destructibleBox;
		private DestructibleCar     _destructibleCar;
		private DestructibleProxy   _destructibleProxy;
		private DestructibleBarrel  _destructibleBarrel;

		private float               _scanTimeLeft;
		private bool                _isOutlined;

		public DestructibleScanner(Destructible destructible, float scanDuration)
		{
			_destructible     = destructible;
			_scanTimeLeft     = scanDuration;
			_destructibleObject  = null;
			_destructibleBox     = null;
			_destructibleCar     = null;
			_destructibleProxy   = null;
			_destructibleBarrel  = null;

			if (_destructible)
			{
				_destructibleObject  = _destructible as DestructibleObject;
				_destructibleBox     = _destructible as DestructibleBox;
				_destructibleCar     = _destructible as DestructibleCar;
				_destructibleProxy   = _destructible as DestructibleProxy;
				_destructibleBarrel  = _destructible as DestructibleBarrel;
			}
		}

		public override bool IsActive()
		{
			return _destructible != null && !_destructible.IsDestroyed();
		}

		public override void Update(ScanInfo scanInfo)
		{
			if (!_destructible)
			{
				return;
			}

			// A disabled object hides its info and pauses the countdown until the object is
			// enabled again.
			if (!_destructible.gameObject.activeSelf)
			{
				scanInfo.isActive = false;
				scanInfo.SetAlpha(0.00f);
				return;
			}

			_scanTimeLeft -= !TimeControl.IsPaused() ? TimeControl.realTimeDelta : 0.00f;
			if (_scanTimeLeft <= 0.00f)
			{
				if (!scanInfo.isActive)
				{
					scanInfo.isActive = true;
					scanInfo.SetAlpha(1.00f);
					UpdateText(scanInfo, HudScan.Scanner.Channel.Hint);
				}
				if (!_isOutlined)
				{
					if (_destructibleCar)
					{
						_isOutlined = true;
					}
					else if (_destructibleProxy)
					{
						_isOutlined = true;
					}
					else if (_destructibleBarrel)
					{
						_isOutlined = true;
					}
				}
				scanInfo.SetPosition(_destructible.center, HudScan.ScanInfo.PointerOrientation.Up);
			}
		}

		public override void UpdateText(ScanInfo scanInfo, Channel channel)
		{
			if (!_destructible)
			{
				scanInfo.SetText(string.Empty);
				return;
			}

			switch (channel)
			{
				case HudScan.Scanner.Channel.Hint:
					// Types are checked in this order, so a destructible matching several types
					// takes the first match's text.
					if (_destructibleObject)
					{
						scanInfo.SetText(YellowColor + Singleton<HdLocalizationManager>.Instance.Localize("DESTRUCTIBLE") + "[-]");
					}
					else if (_destructibleBox)
					{
						scanInfo.SetText(GreenColor + Singleton<HdLocalizationManager>.Instance.Localize("DESTRUCTIBLE") + "[-]");
					}
					else if (_destructibleCar)
					{
						scanInfo.SetText(RedColor + Singleton<HdLocalizationManager>.Instance.Localize("EXPLOSIVE") + "[-]");
					}
					else if (_destructibleProxy)
					{
						scanInfo.SetText(RedColor + Singleton<HdLocalizationManager>.Instance.Localize("EXPLOSIVE") + "[-]");
					}
					else if (_destructibleBarrel)
					{
						scanInfo.SetText(RedColor + Singleton<HdLocalizationManager>.Instance.Localize("EXPLOSIVE") + "[-]");
					}
					else
					{
						scanInfo.SetText(string.Empty);
					}
				break;

				case HudScan.Scanner.Channel.Name:
					if (_destructibleObject)
					{
						scanInfo.SetText(Singleton<HdLocalizationManager>.Instance.Localize("COVER"));
					}
					else if (_destructibleBox)
					{
						scanInfo.SetText(Singleton<HdLocalizationManager>.Instance.Localize("CRATE"));
					}
					else if (_destructibleCar)
					{
						scanInfo.SetText(Singleton<HdLocalizationManager>.Instance.Localize("CAR"));
					}
					else if (_destructibleProxy)
					{
						scanInfo.SetText(Singleton<HdLocalizationManager>.Instance.Localize("CAR"));
					}
					else if (_destructibleBarrel)
					{
						scanInfo.SetText(Singleton<HdLocalizationManager>.Instance.Localize("BARREL"));
					}
					else
					{
						scanInfo.SetText(string.Empty);
					}
				break;

				case HudScan.Scanner.Channel.Health:
					if (_destructibleObject)
					{
						// Ratio of current to maximum hit points shown as a whole percent; proxies
						// always read 100%.
						scanInfo.SetText((_destructibleObject.hitPoints / _destructibleObject.maxHitPoints).ToString("P0"));
					}
					else if (_destructibleBox)
					{
						scanInfo.SetText((_destructibleBox.hitPoints / _destructibleBox.maxHitPoints).ToString("P0"));
					}
					else if (_destructibleCar)
					{
						scanInfo.SetText((_destructibleCar.hitPoints / _destructibleCar.maxHitPoints).ToString("P0"));
					}
					else if (_destructibleProxy)
					{
						scanInfo.SetText("100%");
					}
					else if (_destructibleBarrel)
					{
						scanInfo.SetText((_destructibleBarrel.hitPoints / _destructibleBarrel.maxHitPoints).ToString("P0"));
					}
					else
					{
						scanInfo.SetText(string.Empty);
					}
				break;
			}
		}
	}
}
