/*
 * Expanding ring that damages whatever its edge passes over. Init stores the parameters. Run
 * resets the ring, collects enemy-cover destructibles and the other scene destructibles, switches
 * on depth rendering and activates the object. Each Update then grows the radius with acceleration
 * and hits every target whose distance from the centre falls in the band between last frame's
 * radius and this frame's. It then refreshes the material and stops once the radius reaches the
 * maximum. Stop deactivates the object and turns depth rendering off.
 */
using UnityEngine;
using System.Collections.Generic;

public class PulseWall : MonoBehaviourExt
{
	/// <summary>
	/// Multiplier for the push vector sent with each hit; see the damage loops in UpdateRunning.
	/// </summary>
	protected const float MOMENTUM = 50f;
	
	public float Acceleration = 10f;
	public bool RecalculateUVs = true;
	/// <summary>
	/// Sets where the material fades out: with max radius 20 and factor 0.9, alpha is 1 up to
	/// radius 17, 0.5 at 17.5 and 0 from 18 on.
	/// </summary>
	public float DisappearDistanceFactor = 0.9f;
	public Color[] Colors = new Color[0];
	public Transform visualTransform;

	#region RESOURCES
	protected Vector3 _initialScale = Vector3.one;
	#endregion
	
	#region EXTERNAL VARIABLES
	protected float _baseRadius;
	protected float _speed;
	protected float _maxRadius;
	protected float _damageToCovers;
	protected float _damageToEnemies;
	protected float _damageToLoneDestructibles;
	protected int _colorIndex;
	protected bool _isRunning;
	#endregion

	#region INTERNAL VARIABLES
	protected float _currentRadius;
	protected float _currentSpeed;
	/// <summary>
	/// Instance material of the first child MeshRenderer; it stays null if there is none, and
	/// UpdateMaterial then does nothing.
	/// </summary>
	protected Material _activeMaterial;
	protected Vector2 _originalUVScale;
	protected Transform _mainCameraTransform;
	/// <summary>
	/// Both lists are cleared and refilled on every Run.
	/// </summary>
	protected List<Destructible> _coversDestructibles = new List<Destructible>();
	protected List<Destructible> _nonCoverDestructibles = new List<Destructible>();
	#endregion

	#region ACCESSORS
	public bool isRunning
	{
		get { return _isRunning; }
	}
	#endregion

	#region SETTING
	protected virtual void Awake()
	{
		_initialScale = transform.localScale;
		MeshRenderer[] meshRenderers = gameObject.GetComponentsInChildren<MeshRenderer>();
		if (meshRenderers != null && meshRenderers.Length > 0)
		{
			// Reading .material gives this renderer its own material instance, so UV scale and
			// alpha changes do not reach other users of the shared material.
			_activeMaterial = meshRenderers[0].material;
			_activeMaterial.hideFlags = HideFlags.DontSave;
			_originalUVScale = _activeMaterial.mainTextureScale;
		}
		_mainCameraTransform = Scene.MainCamera.transform;
	}
	
	protected virtual void Start()
	{
		// The wall stays hidden until Run activates it.
		if (gameObject.activeSelf)
		{
			gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Call this before Run, because Reset copies _baseRadius and _speed into the current radius
	/// and speed.
	/// </summary>
	public void Init(float baseRadius, float speed, float maxRadius, float damageToCovers, float damageToEnemies, float damageToLoneDestructibles, int colorIndex)
	{
		_baseRadius = baseRadius;
		_speed = speed;
		_damageToCovers = damageToCovers;
		_damageToEnemies = damageToEnemies;
		_damageToLoneDestructibles = damageToLoneDestructibles;
		_maxRadius = maxRadius;
		_colorIndex = colorIndex;
	}

	public void Run()
	{
		// Reset also calls Stop, so a wall that is already running restarts from the base radius
		// with fresh target lists.
		Reset();
		_isRunning = true;

		List<Cover> covers = Singleton<MissionManager>.Instance.CurrentSceneInfo.GetCovers(Mission1.CoverFilter.Enemy);
		int count = covers.Count;
		
		for (int i = 0; i < count; i ++)
		{
			Cover cover = covers[i];
			_coversDestructibles.AddRange(cover.GetDestructibles());
		}

		List<Cover> playerCovers = Singleton<MissionManager>.Instance.CurrentSceneInfo.GetCovers(Mission1.CoverFilter.Player);
		count = playerCovers.Count;
		
		List<Destructible> playerCoversDestructibles = new List<Destructible>(count * 2);
		for (int i = 0; i < count; i ++)
		{
			Cover playerCover = playerCovers[i];
			playerCoversDestructibles.AddRange(playerCover.GetDestructibles());
		}
		// Starts from every scene destructible and drops enemy-cover pieces, which are handled
		// with cover damage, and player-cover pieces, which the ring never damages.
		_nonCoverDestructibles = new List<Destructible>(Scene.Destructibles);
		_nonCoverDestructibles.RemoveAll(d => _coversDestructibles.Contains(d));
		_nonCoverDestructibles.RemoveAll(d => playerCoversDestructibles.Contains(d));

		// Needed because UpdateMaterial passes Scene.PostEffects.DepthTexture to the material's
		// _DepthTex.
		Scene.PostEffects.shouldRenderDepth = true;
		gameObject.SetActive(true);
	}

	public void Stop()
	{
		_isRunning = false;
		gameObject.SetActive(false);
		Scene.PostEffects.shouldRenderDepth = false;
	}
	#endregion

	#region INTERNAL
	/// <summary>
	/// Leaves the wall stopped and inactive, with radius and speed back at their Init values.
	/// </summary>
	public void Reset()
	{
		Stop();
		_nonCoverDestructibles.Clear();
		_coversDestructibles.Clear();
		_currentRadius = _baseRadius;
		_currentSpeed = _speed;
	}

	protected void DealDamage(Destructible destructible, Vector3 momentum, bool isCover)
	{
		// Cover pieces take _damageToCovers and other destructibles _damageToLoneDestructibles;
		// the hit is credited to the player's current weapon, or to no weapon when there is no
		// player.
		DamageInfo hitInfo = new HitInfo(isCover? _damageToCovers : _damageToLoneDestructibles, DamageInfo.Type.Bullet, WeaponData.AmmoType.Plasma, Scene.Player, momentum, 0f, 0f, 0f, 0f, destructible.center, null, 0f, 0f, Scene.Player == null ? null : Scene.Player.inventory.weapon);
		destructible.OnDamage(hitInfo);
	}
	
	protected void DealDamage(Character character, Vector3 momentum)
	{
		DamageInfo hitInfo = new HitInfo(_damageToEnemies, DamageInfo.Type.Bullet, WeaponData.AmmoType.Plasma, Scene.Player, momentum, 0f, 0f, 0f, 0f, character.Center(), null, 0f, 0f, Scene.Player == null ? null : Scene.Player.inventory.weapon);
		character.OnDamage(hitInfo);
	}

	protected virtual void UpdateMaterial()
	{
		if (_activeMaterial == null)
			return;

		if (RecalculateUVs)
			_activeMaterial.mainTextureScale = _originalUVScale * _currentRadius / _baseRadius;
		_activeMaterial.SetTexture("_DepthTex", Scene.PostEffects.DepthTexture);

		float _alpha = Mathf.Clamp01(_maxRadius * DisappearDistanceFactor - _currentRadius);

		_activeMaterial.SetFloat("_Alpha", _alpha);
	}
	
	protected virtual void UpdateForm(float oldRadius, float newRadius)
	{
		// The visual always has the full maximum diameter, and the current radius only moves it
		// along local Z; max 20 and radius 5 give scale 40 and offset -15, and the offset reaches
		// 0 at the maximum.
		float ringDiameter = _maxRadius * 2f;
		float cameraOffset = newRadius - _maxRadius;

		if (visualTransform != null)
		{
			visualTransform.localScale = new Vector3(ringDiameter, ringDiameter, ringDiameter);
			visualTransform.localPosition = new Vector3(0f, 0f, cameraOffset);
		}
	}

	protected virtual void UpdateRunning()
	{
		if (!_isRunning) return;
		
		if (_mainCameraTransform == null)
		{
			_mainCameraTransform = Scene.MainCamera.transform;
		}
		
		float _oldRadius = _currentRadius;
		
		// Speed grows first, then the radius moves by the new speed; with speed 5, Acceleration 10
		// and a 0.1 s frame, speed becomes 6 and the radius grows by 0.6.
		_currentSpeed += Acceleration * Time.deltaTime;

		_currentRadius += _currentSpeed * Time.deltaTime;

		UpdateForm(_oldRadius, _currentRadius);
		
		// Squared radii avoid square roots, and a target is struck in the frame in which the
		// ring's edge sweeps past it.
		float radiusSquared = _currentRadius * _currentRadius;
		float oldRadiusSquared = _oldRadius * _oldRadius;

		Vector3 cachedPosition = transform.position;

		int destrCount, destrIndex;
		
		for (destrCount = _coversDestructibles.Count, destrIndex = 0; destrIndex < destrCount; destrIndex ++)
		{
			Destructible dest = _coversDestructibles[destrIndex];
			Vector3 v = dest.center - cachedPosition;
			
			if (Util.InRange(v.sqrMagnitude, oldRadiusSquared, radiusSquared))
			{
				// Pushes away from the centre, weaker as the ring grows: at radius 10 a target 10
				// away gets a push of length 10 / 100 * 50 = 5.
				DealDamage(dest, v / radiusSquared * MOMENTUM, isCover: true);
			}
		}
		
		for (destrCount = _nonCoverDestructibles.Count, destrIndex = 0; destrIndex < destrCount; destrIndex ++)
		{
			Destructible dest = _nonCoverDestructibles[destrIndex];
			Vector3 v = dest.center - cachedPosition;
			
			if (Util.InRange(v.sqrMagnitude, oldRadiusSquared, radiusSquared))
			{
				DealDamage(dest, v / radiusSquared * MOMENTUM, isCover: false);
			}
		}

		int charCount;
		// Same band test for Scene.Enemies, reusing destrIndex as the counter.
		for (charCount = Scene.Enemies.Count, destrIndex = 0; destrIndex < charCount; destrIndex ++)
		{
			Character enemy = Scene.Enemies[destrIndex];
			Vector3 v = enemy.Center() - cachedPosition;
			
			if (Util.InRange(v.sqrMagnitude, oldRadiusSquared, radiusSquared))
			{
				DealDamage(enemy, v / radiusSquared * MOMENTUM);
			}
		}
		
		UpdateMaterial();
		
		// Stopping comes after the final frame's hits and material update, so targets out to the
		// maximum radius are still reached.
		if (_currentRadius >= _maxRadius)
		{
			Stop();
		}
	}
	#endregion
	#region MONOBEHAVIOR
	protected void Update()
	{
		UpdateRunning();
	}
	#endregion
}
