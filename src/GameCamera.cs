/*
 * Places and aims a third-person follow camera once per LateUpdate. It first classifies the
 * registered player into a CharacterState, then looks up per-state tuning through
 * StateDependentParam and eases the current distance, height, side offset, field of view and pitch
 * limits toward it. It then turns input and recoil into yaw and pitch, applies cover yaw limits,
 * timed effects and collision, and writes the final pose and field of view. Init must run before
 * LateUpdate reaches the HUD. RegisterPlayer supplies the transform without which LateUpdate
 * returns early. Robot players take a separate set of distances, heights, fields of view and
 * sensitivities held in the mArnold fields.
 */
using UnityEngine;
using System;

public class GameCamera : MonoBehaviourExt
{
	[System.Serializable]
	public class StateDependentParam
	{
		/// <summary>
		/// Copies one value into the five constructor-set states: new StateDependentParam(0.5f)
		/// gives stand = run = coverIn = aim = zoomMode = 0.5.
		/// </summary>
		public StateDependentParam(float param) : this(param, param, param, param, param) {}

		/// <summary>
		/// Argument order is stand, run, coverIn, aim, zoomMode, unlike the field order below;
		/// fov's (50, 50, 50, 50, 33.3) therefore gives zoomMode 33.3.
		/// </summary>
		public StateDependentParam(float stand_, float run_, float coverIn_, float aim_, float zoomMode_)
		{
			stand = stand_;
			coverIn = coverIn_;
			aim = aim_;
			run = run_;
			zoomMode = zoomMode_;
		}

		/// <summary>
		/// Maps each of the eight named states to its own field; the default arm returns zoomMode
		/// for any other enum value.
		/// </summary>
		internal float GetValue(GameCamera.CharacterState state)
		{
			switch (state)
			{
				case CharacterState.Stand:
					return stand;

				case CharacterState.Run:
					return run;

				case CharacterState.CoverIn:
					return coverIn;

				case CharacterState.Aim:
					return aim;

				case CharacterState.Sniper:
					return sniper;

				case CharacterState.FirstPerson:
					return firstPerson;
				
				case CharacterState.ZoomMode:
					return zoomMode;

				case CharacterState.Dead:
					return dead;

				default:
					return this.zoomMode;
			}
		}

		public float stand;
		public float run;
		public float coverIn;
		public float aim;
		public float zoomMode;
		public float sniper = 0.0f;
		public float firstPerson;
		public float dead;

		/// <summary>
		/// Smallest of stand, run, coverIn, aim, sniper and zoomMode; firstPerson and dead are not
		/// part of the comparison.
		/// </summary>
		public float Min()
		{
			return Mathf.Min(new float[] { stand, run, coverIn, aim, sniper, zoomMode });
		}

		/// <summary>
		/// Largest over the same six fields as Min.
		/// </summary>
		public float Max()
		{
			return Mathf.Max(new float[] { stand, run, coverIn, aim, sniper, zoomMode });
		}
	}

	/// <summary>
	/// Given in the player's local space; LateUpdate turns it with TransformDirection before adding
	/// it to the follow point, so it rotates with the player.
	/// </summary>
	public Vector3 targetCenterOffset = Vector3.zero;

	/// <summary>
	/// The distance property scales this by (1 + relativeSpeed * distanceFromSpeedCoeff); with 1.1
	/// and coeff 1 at full run the target distance is 2.2.
	/// </summary>
	public StateDependentParam baseDistance = new StateDependentParam(1.1f);
	/// <summary>
	/// Scaled like baseDistance by the height property: 0.25 at half speed with coeff 1 gives
	/// 0.375.
	/// </summary>
	public StateDependentParam baseHeight = new StateDependentParam(0.25f);
	/// <summary>
	/// Additional height in relation to speed: height = baseHeight*(1+relativeSpeed*coeff), where relativeSpeed goes from 0(stand) to 1(full run speed)
	/// </summary>
	public StateDependentParam heightFromSpeedCoeff = new StateDependentParam(1, 1, 1, 1, 1);
	/// <summary>
	/// Additional distance in relation to speed: distance = baseDistance*(1+relativeSpeed*coeff), where relativeSpeed goes from 0(stand) to 1(full run speed)
	/// </summary>
	public StateDependentParam distanceFromSpeedCoeff = new StateDependentParam(1, 1, 1, 1, 1);

	/// <summary>
	/// GetCurrentFov overrides this for Aim on tablets, for Sniper and for robot Run, so these
	/// values only partly decide the field of view.
	/// </summary>
	public StateDependentParam fov = new StateDependentParam(50f, 50f, 50f, 50f, 33.3f);
	/// <summary>
	/// Shift along the camera's right axis. UpdateCharacterInfo rewrites the signs of coverIn, aim
	/// and sniper each frame from the cover side.
	/// </summary>
	public StateDependentParam rightOffset = new StateDependentParam(0.5f);
	/// <summary>
	/// Pitch limits in degrees; LateUpdate eases _maxPitchAngle and _minPitchAngle toward them and
	/// clamps _cameraAngleX between the eased values.
	/// </summary>
	public StateDependentParam maxPitchAngle = new StateDependentParam(15f, 15f, 15f, 15f, 15f);
	public StateDependentParam minPitchAngle = new StateDependentParam(-25f, -10f, -10f, -10f, -10f);
	/// <summary>
	/// Height is multiplied by 1 + modifier * pitch / 90, so the sign of the pitch decides whether
	/// height grows or shrinks.
	/// </summary>
	public StateDependentParam pitchHeightModifier = new StateDependentParam(0);
	/// <summary>
	/// Distance is multiplied by 1 + modifier * |pitch| / 90, so looking up and looking down act
	/// alike.
	/// </summary>
	public StateDependentParam pitchDistanceModifier = new StateDependentParam(0);
	/// <summary>
	/// Multiplies raw horizontal input; replaced by a zoom-based value while the scope is visible
	/// and by the robot overrides in Aim and Sniper.
	/// </summary>
	public StateDependentParam sensivityX = new StateDependentParam(0.33f);
	public StateDependentParam sensivityY = new StateDependentParam(0.33f);
	/// <summary>
	/// The damping rates are used as Lerp t = deltaTime * rate, clamped to 1 by Lerp; at 60 fps a
	/// rate of 15 covers a quarter of the remaining gap per frame.
	/// </summary>
	public float distanceDamping = 15.0f;
	public float fovDamping = 15.0f;
	public float pitchAngleClampDamping = 10.0f;
	public float pitchHeightDamping = 10.0f;
	public float characterRotationDamping = 20.0f;
	public float angleYOffset = -10.0f; //is applied when the character rotation is following the camera
	public float targetedRotationDamping = 10.0f;
	public float angleConstraintsDamping = 10.0f;
	public float playerPositionDamping = 10.0f;
	public float collidedMovementDamping = 2.0f;

	public float sightSpreadScaleCoeff = 4;
	public float sightSize = 15;
	public float sightThickness = 2;
	public float sightLength = 7.5f;
	/// <summary>
	/// OnWeaponShot sets _sightAdditionalSpreadCoeff to this, and LateUpdate eases it back to 1 at
	/// sightOnShootScaleCoeffDamping.
	/// </summary>
	public float sightOnShootScaleCoeff = 5;
	public float sightOnShootScaleCoeffDamping = 7;
	public Color sightColorBase = new Color(1, 1, 1, 0.5f);
	public Color sightColorWantToShoot = new Color(1, 1, 1, 0.5f);
	public Color sightColorAimed = new Color(1, 0, 0, 0.5f);
	public Color sightColorInfo = new Color(0.4f, 0.4f, 0.4f, 1.0f);
	public Material sightMaterial;

	public float circleSightRadius = 50;
	public int circleSightVertexCount = 60;

	public float circleGapAngle = 1;
	public int circleGapsCount = 5;

	public float pointShootingFov = 60;
	public float pointShootingHeight = 2;
	public float pointShootingDistance = 4;

	public float tabletSensitivityCoeff = 1f;
	public float tabletAimFov = 30f;

	/// <summary>
	/// Seconds the collision damping timer runs after AdjustLineOfSight had to move the camera off
	/// its requested spot.
	/// </summary>
	public const float collidedMovementDampingDuration = 2f;
	/// <summary>
	/// Compared squared (25) against the jump from the current to the target position; a larger
	/// jump calls Reset on the collision damping timer.
	/// </summary>
	public const float maxMovementDampingDistance = 5f;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy; when several cameras wake, the last one is kept.
	/// </summary>
	public static GameCamera instance;

    

    /// <summary>
    /// Added to distance only while the player is not alive; being 0, that term adds nothing.
    /// </summary>
    private const float addDistanceForDying = 0f;

    [HideInInspector]
	public float onEnableCurveSlopeFactor = 1;
    float mArnoldDistanceRun;

    /// <summary>
    /// While running, LateUpdate rate-limits rotation and movement and treats smoothed values as
    /// instant. UpdateCharacterInfo starts it for 1 s when the player runs close to cover.
    /// </summary>
    private CountdownTimer _onEnableDampingTimer = new CountdownTimer();
	/// <summary>
	/// Smoothed follow point; RegisterPlayer seeds it so the first Lerp does not start from the
	/// origin.
	/// </summary>
	private Vector3 _playerPosition = Vector2.zero;
	/// <summary>
	/// Set from cover.CameraForward(); while the on-enable timer runs and this is non-zero, yaw and
	/// pitch are pulled toward it.
	/// </summary>
	private Vector3 _coverOutDirection = Vector2.zero;
	/// <summary>
	/// Cap on distance taken from the cover's cameraMaxDistance; float.MaxValue when out of cover
	/// means no cap.
	/// </summary>
	private float _maxDistance = float.MaxValue;
	/// <summary>
	/// Spread multiplier set high by OnWeaponShot and eased back to 1 each frame.
	/// </summary>
	private float _sightAdditionalSpreadCoeff = 1;

	/// <summary>
	/// Chosen each frame by UpdateCharacterInfo, and used as the key into every
	/// StateDependentParam.
	/// </summary>
	internal enum CharacterState
	{
		Stand,
		Run,
		CoverIn,
		Aim,
		Sniper,
		ZoomMode, // free camera (in Q mode)
		FirstPerson,
		Dead
	}

    public enum Effect
    {
		Normal,
		Dying,
		Resurrect,
		Charger,
		Bomber,
		DamageBoost,
		LowHealth,
		Count
	}

    private CharacterState _characterState = CharacterState.Run;
	private CharacterState _prevState = CharacterState.Run;

	/// <summary>
	/// Degrees-per-second cap during on-enable damping: Lerp(0, 130, progress^slope). Progress 0.5
	/// gives 65 with slope 1 and 32.5 with slope 2.
	/// </summary>
	private float onEnableSmoothedRotationSpeed
    {
        get
        {
			return Mathf.Lerp(0, 130f, Mathf.Pow(_onEnableDampingTimer.Progress(), onEnableCurveSlopeFactor));
		}
    }

	/// <summary>
	/// Units-per-second cap for on-enable movement, built the same way with a top of 15; progress
	/// 0.5 and slope 1 give 7.5.
	/// </summary>
	private float onEnableSmoothedMoveSpeed
    {
		get
        {
			return Mathf.Lerp(0, 15f, Mathf.Pow(_onEnableDampingTimer.Progress(), onEnableCurveSlopeFactor));
		}
	}

	/// <summary>
	/// Set by SwitchToFirstPersonCam; while the switch timer runs, LateUpdate turns the camera
	/// toward it from the cover's outside point.
	/// </summary>
	public Character FPSTarget { get; set; }

	/// <summary>
	/// For a robot with an Arnold-exclusive weapon this returns a robot-specific modifier. In Aim
	/// the choice depends on IsShortRange (shotgun field if short, minigun field if not); in Sniper
	/// it returns the RPG field. Everything else reads pitchHeightModifier for the current state.
	/// </summary>
	public float pitchHeightMod
	{
		get
		{
            if (_characterState == CharacterState.Aim && _player != null && _player.isRobot)
            {
                if (IsArnold() && _player.inventory.weapon.exclusiveTo == WeaponData.Exclusivity.Arnold)
                {
                    if (_player.inventory.weapon.data.IsShortRange())
                    {
                        return mArnoldShotgunPitchHeightModifier;
                    }
                    else
                    {
                        return mArnoldMinigunPitchHeightModifier;
                    }
                }
            }
            else if (_characterState == CharacterState.Sniper && _player != null && _player.isRobot)
            {
                if (IsArnold() && _player.inventory.weapon.exclusiveTo == WeaponData.Exclusivity.Arnold)
                {
                    return mArnoldRPGPitchHeightModifier;
                }
            }

            return pitchHeightModifier.GetValue(_characterState);
		}
	}

	/// <summary>
	/// Target camera distance. ZoomMode gives 0. Aim, FirstPerson, scoped Sniper and robot Run may
	/// take robot bases, and everything else uses baseDistance, each scaled by speed. Worked case:
	/// Aim, non-robot, base 1.1, relative speed 0.5, coeff 1 gives 1.65, and cover cap 1.2 makes it
	/// 1.2. The robot Run branch returns before the Mathf.Min, so _maxDistance does not bound it.
	/// </summary>
	public float distance
	{
		get
		{
			float newDistance = 0;
			if (_characterState == CharacterState.ZoomMode)
			{
				newDistance = 0;
			}
            else if (_characterState == CharacterState.Aim)
            {
                // A missing or non-robot player takes the per-state base; only a registered robot
                // takes mArnoldBaseDistanceAim.
                float baseDistance = (_player == null || (_player != null && !_player.isRobot)) ? this.baseDistance.GetValue(_characterState) : mArnoldBaseDistanceAim;
                newDistance =
                    baseDistance * (1 + _characterRelativeMoveSpeed * distanceFromSpeedCoeff.GetValue(_characterState)) +
                    (_player == null || (_player != null && !_player.IsNotAlive()) ? 0 : 1) * addDistanceForDying;
            }
            else if (_characterState == CharacterState.FirstPerson)
            {
                // The robot first-person base is used only for a registered robot whose weapon
                // data is Arnold-exclusive; every other case reads baseDistance.
                float baseDistance = (_player == null || (_player != null && !_player.isRobot ||  (_player != null && _player.isRobot && _player.inventory.weapon.data.exclusiveTo != WeaponData.Exclusivity.Arnold))) ? this.baseDistance.GetValue(_characterState) : mArnoldBaseDistanceFirstPerson;
                newDistance =
                    baseDistance * (1 + _characterRelativeMoveSpeed * distanceFromSpeedCoeff.GetValue(_characterState)) +
                    (_player == null || (_player != null && !_player.IsNotAlive()) ? 0 : 1) * addDistanceForDying;
            }
            else if (_characterState == CharacterState.Sniper && this._hud.SniperHUD.ScopeVisible)
            {
                // Reached only when the sniper scope is visible; an unscoped Sniper state falls
                // through to the final else branch.
                bool isArnold = _player != null && _player.isRobot && (_player != null && _player.inventory.weapon.exclusiveTo == WeaponData.Exclusivity.Arnold);
                float baseDistance = (isArnold == false) ? this.baseDistance.GetValue(_characterState) : mArnoldBaseDistanceSniper;
                newDistance =
                 baseDistance * (1 + _characterRelativeMoveSpeed * distanceFromSpeedCoeff.GetValue(_characterState)) +
                 (_player == null || (_player != null && !_player.IsNotAlive()) ? 0 : 1) * addDistanceForDying;
            }
            else if (_characterState == CharacterState.Run && _player != null && _player.isRobot)
            {
                return mArnoldDistanceRun * (1 + _characterRelativeMoveSpeed * distanceFromSpeedCoeff.GetValue(_characterState)) +
                    (_player == null || (_player != null && !_player.IsNotAlive()) ? 0 : 1) * addDistanceForDying;
            }
            else
            {
                newDistance = this.baseDistance.GetValue(_characterState) * (1 + _characterRelativeMoveSpeed * distanceFromSpeedCoeff.GetValue(_characterState)) +
                (_player == null || (_player != null && !_player.IsNotAlive()) ? 0 : 1) * addDistanceForDying;
            }

			return Mathf.Min(newDistance, _maxDistance);
		}
	}

	public bool IsDoingBehaviour
	{
		// True from DoCameraZoom until OnCameraPathEnded clears the path behaviour; during that
		// time LateUpdate hands positioning to the path.
		get { return m_cameraPathBehaviour != null; }
	}

    /// <summary>
    /// ZoomMode gives a fixed 0.5. Sniper with an Arnold-exclusive robot weapon returns
    /// mArnoldRPGBaseHeight without speed scaling. Robot Run scales mArnoldHeightRun. All other
    /// cases scale baseHeight by (1 + speed * coeff).
    /// </summary>
    public float height
	{
		get
		{
			if (_characterState == CharacterState.ZoomMode)
			{
				return 0.5f;
			}
            if (_characterState == CharacterState.Sniper)
            {
                bool isArnold = _player != null && _player.isRobot && _player.inventory.weapon.exclusiveTo == WeaponData.Exclusivity.Arnold;
                if (isArnold)
                {
                    return mArnoldRPGBaseHeight;
                }
            }
            else if (_characterState == CharacterState.Run && _player != null && _player.isRobot)
            {
                return mArnoldHeightRun * (1 + _characterRelativeMoveSpeed * heightFromSpeedCoeff.GetValue(_characterState));
            }

            return baseHeight.GetValue(_characterState) * (1 + _characterRelativeMoveSpeed * heightFromSpeedCoeff.GetValue(_characterState));
		}
	}

	/// <summary>
	/// Robot Run uses a fixed offset; everything else reads rightOffset, whose cover-related signs
	/// UpdateCharacterInfo maintains.
	/// </summary>
	public float rightOffsetValue
	{
		get
		{
            if (_characterState == CharacterState.Run && _player != null && _player.isRobot)
            {
                return mArnoldRightOffsetRun;
            }
            return rightOffset.GetValue(_characterState);
		}
	}



    /// <summary>
    /// Defaults for the robot tuning; Init overwrites them from Main.Instance.Data.common when that
    /// data exists.
    /// </summary>
    float mArnoldBaseDistanceAim = 2.12f;
    float mArnoldFOVAim = 30f;
    float mArnoldFOVRun = 40f;
    float mArnoldBaseDistanceSniper = 2.5f;
    float mArnoldBaseDistanceFirstPerson = 0.75f;

    /// <summary>
    /// Replace both sensitivities in LateUpdate: the minigun value in Aim with a Minigun weapon,
    /// the RPG value in Sniper with an Arnold-exclusive weapon.
    /// </summary>
    float mArnoldMiniGunShootingSensitivityOverride = 1.25f;
    float mArnoldRPGShootingSensitivityOverride = 1.25f;

    //pitch modifiers are applied on the height of the camera when looking up or down
    float mArnoldRPGPitchHeightModifier = 5f;
    /// <summary>
    /// Returned by pitchHeightMod in Aim for a robot with an Arnold-exclusive weapon, chosen by
    /// whether the weapon is short range.
    /// </summary>
    float mArnoldMinigunPitchHeightModifier = 5f;
    float mArnoldShotgunPitchHeightModifier = 5f;

    float mArnoldRPGBaseHeight = 1f;

    float mArnoldHeightRun = 1;
    /// <summary>
    /// Build the robot run offset in LateUpdate as offset * distance coefficient + camera up *
    /// height coefficient.
    /// </summary>
    float mArnoldPitchDistanceCoeffiecientRun = 1.5f;
    float mArnoldPithcHeightCoeffiecientRun = 1.5f;

    /// <summary>
    /// Amplitude and frequency of the forward bob and the roll applied in Run when IsArnold is
    /// true.
    /// </summary>
    float mArnoldAmplitudeRun = 0.1f;
    float mArnoldFrequencyRun = 10f;
    float mArnoldRollAmplitudeRun = 1f;
    float mArnoldRollFrequencyRun = 10f;

    float mArnoldRightOffsetRun = 1f;

    /// <summary>
    /// FOV target per state. Aim uses tabletAimFov on tablets. Sniper returns the aim FOV while
    /// unscoped; with the scope up, a robot with an Arnold-exclusive weapon gets mArnoldFOVAim, and
    /// other players get a zoom-driven value. Robot Run uses mArnoldFOVRun unless a camera path is
    /// active.
    /// </summary>
    private float GetCurrentFov()
    {
        if (_characterState == CharacterState.Aim)
        {
            return Main.Instance.QualitySetter.isTablet ? this.tabletAimFov : this.fov.GetValue(_characterState);
        }
        else if (_characterState == CharacterState.Sniper)
        {
            float aimFov = Main.Instance.QualitySetter.isTablet ? this.tabletAimFov : this.fov.GetValue(CharacterState.Aim);
            if (this._hud.SniperHUD.ScopeVisible)
            {
                if (this._player != null)
                {
                    if (this._player.isRobot)
                    {
                        if(this._player.inventory.weapon.exclusiveTo == WeaponData.Exclusivity.Arnold)
                        {
                            return this.mArnoldFOVAim;
                        }
                    }

                    // Worked case with the primary fire mode: min 25, baseZoom 50, maxZoom 80.
                    // size1 = Lerp(3, 25, 0.5) = 14, so 25 - 14 = 11. size2 = Lerp(3, 25, 0.8) =
                    // 20.6, so 4.4. Zoom value 0.5 gives a FOV of 7.7. Secondary fire fixes both
                    // zooms at 25 with min 40, giving 27.75 at any zoom.
                    float sizeCoeff = 0.01f;
                    float max = 3;
                    float min = this._player.IsInSecondaryFireMode ? 40 : 25;
                    float firstZoom = this._player.IsInSecondaryFireMode ? 25 : this._player.inventory.weapon.data.baseZoom;
                    float lastZoom = this._player.IsInSecondaryFireMode ? 25 : this._player.inventory.weapon.data.maxZoom;

                    float size1 = Mathf.Lerp(max, min, firstZoom * sizeCoeff);
                    size1 = Mathf.Clamp(min - size1, max, min);
                    float size2 = Mathf.Lerp(max, min, lastZoom * sizeCoeff);
                    size2 = Mathf.Clamp(min - size2, max, min);
                    float sniperFov = Mathf.Lerp(size1, size2, this._hud.SniperHUD.GetSniperZoomValue());
                    return sniperFov;
                }
                else
                {
                    // With no registered player the scope FOV blends from the aim FOV to the
                    // Sniper entry by the HUD zoom value.
                    return Mathf.Lerp(aimFov, fov.GetValue(CharacterState.Sniper), this._hud.SniperHUD.GetSniperZoomValue());
                }
            }
            else
            {
                return aimFov;
            }
        }
        else if (_characterState == CharacterState.Run)
        {
            if ((_player != null && _player.isRobot) && (m_cameraPathBehaviour == null))
            {
                return mArnoldFOVRun;
            }
            return fov.GetValue(_characterState);
        }
        else
        {
            return fov.GetValue(_characterState);
        }
    }

	/// <summary>
	/// The on-enable damping timer starts again only through the UpdateCharacterInfo check or a Run
	/// call elsewhere; this just resets it.
	/// </summary>
	public void ResetOnEnableDamping()
	{
		_onEnableDampingTimer.Reset();
	}

	/// <summary>
	/// One-shot flag: LateUpdate reads it into instantly and clears it in the same frame, so only
	/// the next frame snaps.
	/// </summary>
	public void MomentallyMoveOnce()
	{
		_instantlyMove = true;
	}

	/// <summary>
	/// Registers the singleton, detaches from any parent so a former parent cannot drag the camera,
	/// and seeds the smoothed values from the current targets so the first frame does not ease up
	/// from zero. With no player yet, the properties take their null-player branches.
	/// </summary>
	void Awake()
	{
        instance = this;
        this.transform.parent = null;
        _targetedRotation.enabled = false;
		_distance = distance;
		_height = height;
		_rightOffset = rightOffsetValue;
		_fov = fov.GetValue(_characterState);
		_maxPitchAngle = maxPitchAngle.GetValue(_characterState);
		_minPitchAngle = minPitchAngle.GetValue(_characterState);
		_pitchHeightModifier = pitchHeightMod;
		_pitchDistanceModifier = pitchDistanceModifier.GetValue(_characterState);

		// Both run-blend timers must exist before LateUpdate reads their progress.
		_roadieRunBlendTimer = new CountdownTimer();
		_arnoldRunBLendTimer = new CountdownTimer();

        // The main camera stops drawing the Gui3d layer; a separate CameraGUI3D instance draws it
        // and is kept on this camera's pose and FOV by UpdateGUI3dCamera.
        HideCullingMaskWithLayerName("Gui3d");
		if (mCameraGUI3d == null)
		{
			mCameraGUI3d = HdResources.Instantiate<GameObject>("Prefabs/CameraGUI3D");
			mCameraGUI3d.transform.name = "CameraGUI3D";
		}
	}

	private GameObject mCameraGUI3d;

	/// <summary>
	/// The layer index is masked with 31 so the shift stays within the 32-bit mask; an unknown name
	/// (-1 from NameToLayer) becomes layer 31.
	/// </summary>
	private void ShowCullingMaskWithLayerName(string layer)
	{
		camera.cullingMask |= 1 << (LayerMask.NameToLayer(layer) & 31);
	}

	private void HideCullingMaskWithLayerName(string layer)
	{
		camera.cullingMask &= ~(1 << (LayerMask.NameToLayer(layer) & 31));
	}

	private void ToggleCullingMaskWithLayerName(string layer)
	{
		camera.cullingMask ^= 1 << (LayerMask.NameToLayer(layer) & 31);
	}

	/// <summary>
	/// Hides the GUI3D camera along with this one; OnEnable shows it again.
	/// </summary>
	void OnDisable()
	{
        Debug.Log("Module is Disabled");
		if (mCameraGUI3d != null)
		{
			mCameraGUI3d.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Must run before LateUpdate, which reads _hud without a null check. It gives all 32 layers
	/// the far-plane cull distance, except decal and eye-candy layers, which take quality-setting
	/// distances. It also switches off the UI camera's AudioListener when there is one.
	/// </summary>
	public void Init()
    {
        this.camera.nearClipPlane = 0.1f;
		_hud = Main.Instance.Nui.hud;

		float[] layerCullDistances = new float[32];
		for (int i = 0; i < 32; i++)
		{
			layerCullDistances[i] = camera.farClipPlane;
		}
		layerCullDistances[Const.LayerDecal] = Main.Instance.QualitySetter.DecalLayerCullDistance;
		layerCullDistances[Const.LayerEyeCandy] = Main.Instance.QualitySetter.EyeCandyLayerCullDistance;
		camera.layerCullDistances = layerCullDistances;

        AudioListener al;
		if (Main.Instance != null && Main.Instance.Nui.uiCamera != null)
		{
			al = Main.Instance.Nui.uiCamera.GetComponent<AudioListener>();
			if (al != null)
			{
				al.enabled = false;			
			}
		}

		// Without common data the robot fields keep their inline defaults.
		var commonData = Main.Instance.Data.common;
		if (commonData != null)
        {
            mArnoldBaseDistanceAim = commonData.mArnoldBaseDistanceAim;
            mArnoldFOVAim = commonData.mArnoldFOVAim;
            mArnoldFOVRun = commonData.mArnoldFOVRun;
            mArnoldBaseDistanceSniper = commonData.mArnoldBaseDistanceSniper;
            mArnoldBaseDistanceFirstPerson = commonData.mArnoldBaseDistanceFirstPerson;
            mArnoldMiniGunShootingSensitivityOverride = commonData.mArnoldMiniGunShootingSensitivityOverride;
            mArnoldRPGShootingSensitivityOverride = commonData.mArnoldRPGShootingSensitivityOverride;

            mArnoldRPGPitchHeightModifier = commonData.mArnoldRPGPitchHeightModifier;

            mArnoldRPGBaseHeight = commonData.mArnoldRPGBaseHeight;

            mArnoldDistanceRun = commonData.mArnoldDistanceRun;
            mArnoldHeightRun = commonData.mArnoldHeightRun;
            mArnoldPitchDistanceCoeffiecientRun = commonData.mArnoldPitchDistanceCoeffiecientRun;
            mArnoldPithcHeightCoeffiecientRun = commonData.mArnoldPithcHeightCoeffiecientRun;

            mArnoldAmplitudeRun = commonData.mArnoldAmplitudeRun;
            mArnoldFrequencyRun = commonData.mArnoldFrequencyRun;
            mArnoldRollAmplitudeRun = commonData.mArnoldRollAmplitudeRun;
            mArnoldRollFrequencyRun = commonData.mArnoldRollFrequencyRun;
            mArnoldRightOffsetRun = commonData.mArnoldRightOffsetRun;
        }

        
    }

    /// <summary>
    /// Expects a player with a StartCover. It puts the camera 2 units behind and 2 above the player
    /// and takes yaw from the start cover's forward. Pitch comes from the current _cameraAngleX. It
    /// also takes the collision probe from this object's CharacterController.
    /// </summary>
    public void RegisterPlayer(Player player)
	{
		_playerTransform = player.transform;
		_collisionTester = GetComponent<CharacterController>();
		_player = player;

        //переносим камеру к игроку
        transform.position = _playerTransform.position + (-_playerTransform.forward * 2) + Vector3.up * 2f;
		//углы камер относительно стартового укрытия
		_cameraAngleY = Quaternion.LookRotation(player.StartCover.gameObject.transform.forward).eulerAngles.y;
		transform.rotation = Quaternion.Euler(_cameraAngleX, _cameraAngleY, 0);

        _playerPosition = _playerTransform.position;

		TogglePlayerVictoryLight(false);

		// With shadows on, the shadow tracker follows the player's parent and its ShadowLight is
		// set to view-dependent 1024 maps.
		if (Main.Instance.QualitySetter.ShadowsEnabled && Scene.Exists())
		{
			var shadowTrackerRendererBounds = Scene.inst.GetShadowTrackerRendererBounds();
			if (shadowTrackerRendererBounds != null)
			{
				shadowTrackerRendererBounds.trackedRoot = _playerTransform.parent;
				var shadowLight = shadowTrackerRendererBounds.GetComponent<ShadowLight>();
				if (shadowLight != null)
				{
					shadowLight.shadowMapProjection = ShadowLight.ShadowMapProjection.ViewDependent;
					shadowLight.shadowMapSize = ShadowLight.ShadowMapSize._1024;
					shadowLight.enabled = true;
				}
			}
		}
	}

	public Light _dirLightForPlayerVictoryStance;

	/// <summary>
	/// Does nothing when no victory light is assigned.
	/// </summary>
	public void TogglePlayerVictoryLight(bool on)
	{
		if (_dirLightForPlayerVictoryStance != null)
		{
			_dirLightForPlayerVictoryStance.gameObject.SetActive(on);
		}
	}

	/// <summary>
	/// Runs once per LateUpdate before anything reads _characterState. It works out the relative
	/// speed, picks the state by priority (dead, first person, covered out, in cover, then run
	/// versus cover), starts on-enable damping near cover and refreshes cover-dependent offsets and
	/// yaw limits.
	/// </summary>
	private void UpdateCharacterInfo()
	{
    
        CharacterState lastState = _characterState;
        if (_characterState == CharacterState.Run && _player != null && _player.isRobot)
        {
            // Robot Run eases the relative speed at one unit per unscaled second instead of
            // jumping to it, so robot speed-based distance and height change gradually.
            this._characterRelativeMoveSpeed = Mathf.MoveTowards(_characterRelativeMoveSpeed, Mathf.Clamp01(_player.speed / _player.speedBase), Time.deltaTime / Time.timeScale);
        }
        else
        {
            this._characterRelativeMoveSpeed = Mathf.Clamp01(_player.speed / _player.speedBase);
        }
        
		float runDistance = 1.5f;
		// && binds tighter than ||: covering out counts only outside melee, while IsCoveredOut
		// counts in any case.
		bool isInside =  _player.IsCoveredOut() || _player.IsCoveringOut() && !_player.IsInMelee;
		bool isInCover = _player.IsInCover();
		bool isOnSniper = this._hud != null && _hud.SniperHUD.ScopeVisible;
		// Compares against last frame's state, adding hysteresis: entering Run needs speed of at
		// least 0.75 and cover 1.5 or more away, while staying in Run needs only the distance.
		bool isRunReset = _characterState != CharacterState.Run && _characterRelativeMoveSpeed < 0.75f;

		if (_player.IsNotAlive() || _player.IsDeadInMelee)
		{
			_characterState = CharacterState.Dead;
		}
		else if (_player.IsFirstPerson)
		{
			_characterState = CharacterState.FirstPerson;
		}
		else if (isInside)
		{
			_characterState = isOnSniper? CharacterState.Sniper : CharacterState.Aim;
		}
        else if (isInCover)
        {
            _characterState = CharacterState.CoverIn;
        }
        else
        {
            _characterState = !isRunReset && _player.DistanceToCover >= runDistance ? CharacterState.Run : CharacterState.CoverIn;
        }

        if (_characterState != lastState)
        {
            OnCharacterStateChanged(lastState, _characterState);
        }

        if (!IsDoingBehaviour)
        {

            // Both branches give 3, so minDistance is 3; running within 3 units of cover starts 1
            // s of on-enable damping when it is not already running.
            var minDistance = Mathf.Max(runDistance, IsArnold() ? 3f : 3f);

            if (_characterState == CharacterState.Run && _player.DistanceToCover < minDistance && _onEnableDampingTimer != null && !_onEnableDampingTimer.IsRunning())
            {
                _onEnableDampingTimer.Run(1f);
            }
        }
        PlayerCover cover = _player.GetCoverAny() as PlayerCover;
		if (cover != null)
		{
			// меняем сторону камеры в покрытии
			rightOffset.coverIn = Mathf.Abs(rightOffset.coverIn) * (cover.side == Cover.Side.Right ? 1 : -1);
			rightOffset.aim = Mathf.Abs(rightOffset.aim) * (cover.side == Cover.Side.Right ? 1 : -1);
			// Sniper takes its magnitude from rightOffset.aim, so the sniper side offset tracks
			// aim's size.
			rightOffset.sniper = Mathf.Abs(rightOffset.aim) * (cover.side == Cover.Side.Right ? 1 : -1);
			// The sign is the opposite of the side: right cover makes -10 stay -10, left cover
			// turns it into 10.
			angleYOffset = Mathf.Abs(angleYOffset) * (cover.side == Cover.Side.Right ? 1 : -1) * -1;

			// устанавливаем ограничения на движение камеры по горизонтали
			Vector2 constraints = cover.GetAngleYConstraints(true);
			// The cover's yaw range feeds the per-frame step limits and the eased clamp in
			// LateUpdate.
			SetAngleYLock(true, constraints.x, constraints.y);

            
			// устанавливаем направление камеры при "входе" в выход в прикрытие
			_coverOutDirection = cover.CameraForward();

			// Caps the distance property while in cover.
			_maxDistance = cover.cameraMaxDistance;
        }
		else
		{
			// иначе сброс
			_maxDistance = float.MaxValue;
			SetAngleYLock(false);
		}
	}

	/// <summary>
	/// Snaps the FOV instead of easing it when entering or leaving ZoomMode.
	/// </summary>
	private void OnCharacterStateChanged(CharacterState before, CharacterState now)
    {
		if (before == CharacterState.ZoomMode || now == CharacterState.ZoomMode)
		{
			ChangeFovInstant();
		}
	}

	private void ChangeFovInstant()
	{
		_fov = GetCurrentFov();
	}

	public void SetCameraEnabled(bool enabled)
	{
		camera.enabled = enabled;
	}

    /// <summary>
    /// While a recoil timer exists, each frame yields step = deltaTime * mRecoilVertical * (1 -
    /// progress) * 25. 75% of each step is banked in mRecoilGathered until its absolute value
    /// reaches recoilMaxY. Example: vertical 2, progress 0, dt 0.016 gives a step of 0.8 and banks
    /// 0.6. Afterward, while covered out, the bank drains at 100 * recoilSettleSpeed per second as
    /// downward delta; otherwise both values are zeroed.
    /// </summary>
    private Vector2 GetRecoilDelta()
    {
        Vector2 recoil = Vector2.zero;

        if (_recoilTimer != null)
        {
            float maxGathered = this._player.inventory.weapon.data.recoilMaxY;
            if(Mathf.Abs(mRecoilGathered) >= maxGathered)
            {
                mRecoilGathered = Mathf.Clamp(mRecoilGathered, -this._player.inventory.weapon.data.recoilMaxY, this._player.inventory.weapon.data.recoilMaxY);
            }
            else
            {
                float coeff = (1f - _recoilTimer.Progress()) * 25f;
                float currentStep = Time.deltaTime * mRecoilVertical * coeff;
                mRecoilGathered += currentStep * 0.75f;
                recoil = new Vector2(0, currentStep);
            }

            // The frame in which the timer ends still returns its step; only after that is the
            // timer dropped.
            if (!_recoilTimer.IsRunning())
            {
                _recoilTimer = null;
            }
        }
        else if (this._player.IsCoveredOut() && this.mRecoilGathered > 0f)
        {
            float coeff = this._player.inventory.weapon.data.recoilSettleSpeed;
            float step = Time.deltaTime * (100f * coeff);
            this.mRecoilGathered -= step;
            recoil = new Vector2(0, -step);
        }
        else
        {
            this.mRecoilVertical = 0;
            this.mRecoilGathered = 0;
        }

        return recoil;
    }

    /// <summary>
    /// True for a robot player and also when no player is registered.
    /// </summary>
    private bool IsArnold()
    {
        return _player == null || (_player != null && _player.isRobot);
    }

    /// <summary>
    /// Per-frame pipeline whose order matters: state update, input and recoil, eased parameters,
    /// yaw step limits, angles, run tilt and flinch, rotation, follow point, offsets, collision,
    /// look-at, jolt, bob, shake, placement, FOV, and finally the event and GUI camera sync.
    /// </summary>
    void LateUpdate()
	{
		if (!Scene.Exists())
		{
			return;
		}

		// The probe is disabled while paused, which makes AdjustLineOfSight skip collision.
		if (_collisionTester != null)
		{
			_collisionTester.enabled = !TimeControl.IsPaused();
		}
		if (_playerTransform == null || TimeControl.IsPaused())
		{
			return;
		}

        // Captured before the update so the change check below sees this frame's transition.
        _prevState = _characterState;
		UpdateCharacterInfo();

        if (_prevState != _characterState)
        {
            // Robot blends take 1 s both ways; other players take 1.5 s into Run and 0.3 s out of
            // it, restarting the timer that drives the offset and tilt blends.
            if (IsArnold())
            {
                if (_characterState == CharacterState.Run)
                {
                    _arnoldRunBLendTimer.Run(1);
                }
                else if (_prevState == CharacterState.Run)
                {
                    _arnoldRunBLendTimer.Run(1);
                }
            }
            else
            {
                if (_characterState == CharacterState.Run)
                {
                    _roadieRunBlendTimer.Run(1.5f);
                }
                else if (_prevState == CharacterState.Run)
                {
                    _roadieRunBlendTimer.Run(0.3f);
                }
            }
        }

		// True when the player is turning the camera and no FPS switch is in progress; it
		// suppresses the cover yaw clamp and the on-enable pull.
		bool shouldKillFps = this._hud.IsCameraBeingRotated() && mFPSSwitchTimer == null;
		// Reading resets the accumulated HUD input, so input is consumed here even in frames that
		// discard it below.
		Vector2 rotationDelta = _hud.GetCameraRotationDeltaAndReset();

        Vector2 recoilDelta = GetRecoilDelta() * 0.5f;
		

		// Targeted rotation and the FPS switch own the angles, so player input and recoil are
		// dropped for those frames.
		if (_targetedRotation.enabled || mFPSSwitchTimer != null)
        {
            rotationDelta = Vector2.zero;
            recoilDelta = Vector2.zero;
        }

		// The user setting is a percentage: 100 gives 1.0, then the tablet coefficient is applied
		// on tablets.
		float sensitivityCoeff = Main.Instance.RobocopSettings.GetCameraSensitivity() * 0.01f * (Main.Instance.QualitySetter.isTablet ? tabletSensitivityCoeff : 1f);

		float horizontalSensitivity = sensivityX.GetValue(_characterState);
		float verticalSensitivity = sensivityY.GetValue(_characterState);

		if (this._hud.SniperHUD.ScopeVisible)
		{
			// Scoped sensitivity runs from the base value (4 in secondary fire) to the max value
			// as the zoom value goes 0 to 1.
			float minSensitivity = this._player.IsInSecondaryFireMode ? 4 : Main.Instance.Data.common.sniperBaseZoomSensitivity;
			float maxSensitivity = Main.Instance.Data.common.sniperMaxZoomSensitivity;
			horizontalSensitivity = Mathf.Lerp(minSensitivity, maxSensitivity, this._hud.SniperHUD.GetSniperZoomValue());
			verticalSensitivity = Mathf.Lerp(minSensitivity, maxSensitivity, this._hud.SniperHUD.GetSniperZoomValue());
		}


        if (_player != null && _player.isRobot)
        {
            if (_characterState == CharacterState.Aim)
            {
                if (_player.inventory.weapon.data.type == WeaponData.Type.Minigun)
                {
                    horizontalSensitivity = mArnoldMiniGunShootingSensitivityOverride;
                    verticalSensitivity = mArnoldMiniGunShootingSensitivityOverride;
                }
            }
            else if (_characterState == CharacterState.Sniper)
            {
                if (_player.inventory.weapon.data.exclusiveTo == WeaponData.Exclusivity.Arnold)
                {
                    horizontalSensitivity = mArnoldRPGShootingSensitivityOverride;
                    verticalSensitivity = mArnoldRPGShootingSensitivityOverride;
                }
            }
        }
        

        // Recoil is divided by sensitivity but added after the input is multiplied by it, so a low
        // sensitivity gives a stronger kick: 0.4 at sensitivity 0.33 becomes about 1.21 degrees.
        recoilDelta.x = recoilDelta.x / horizontalSensitivity;
		recoilDelta.y = recoilDelta.y / verticalSensitivity;

        float rotationDeltaX = rotationDelta.x * horizontalSensitivity * sensitivityCoeff + recoilDelta.x;
		float rotationDeltaY = rotationDelta.y * verticalSensitivity * sensitivityCoeff + recoilDelta.y;

        if (IsArnold())
        {
            // When IsArnold is true, a per-frame turn of 0.8 degrees or more on either axis plays
            // the side-bar animation, the scope variant when the scope is up.
            if (Math.Abs(rotationDeltaY) >= 0.8f || Math.Abs(rotationDeltaX) >= 0.8f)
            {
                if (this._hud.SniperHUD.ScopeVisible)
                {
                    this._hud.SniperHUD.PlayArnoldSideBarAnimLeft(true);
                }
                else
                {
                    this._hud.PlayArnoldSideBarAnimLeft();
                }
            }
        }

        

		// When set, distance, height, side offset and follow point jump straight to their targets
		// this frame.
		bool instantly = _characterState == CharacterState.ZoomMode || _onEnableDampingTimer.IsRunning() || _instantlyMove;
		_instantlyMove = false;

		// FOV easing rate by state: Run and Aim 30, CoverIn 5, Sniper 15 when IsArnold is true,
		// otherwise fovDamping. During a camera path the default is kept.
		float currentFovDamping = fovDamping;

		if (!IsDoingBehaviour)
        {
			if (IsArnold() && _characterState == CharacterState.Sniper)
            {
				currentFovDamping = 15;
            }
            if (_characterState == CharacterState.Run)
            {
                currentFovDamping = 30f;
            }
            else if (_characterState == CharacterState.Aim)
            {
                currentFovDamping = 30f;
            }
            else if (_characterState == CharacterState.CoverIn)
            {
                currentFovDamping = 5f;
            }
        }

        

		// Distance, height and side offset use deltaTime / timeScale so slow motion does not slow
		// their easing; FOV, pitch limits and modifiers use scaled deltaTime.
		_distance = instantly ? distance : Mathf.Lerp(_distance, distance, Time.deltaTime / Time.timeScale * distanceDamping);
		_height = instantly ? height : Mathf.Lerp(_height, height, Time.deltaTime / Time.timeScale * distanceDamping);
		_rightOffset = instantly ? rightOffsetValue : Mathf.Lerp(_rightOffset, rightOffsetValue, Time.deltaTime / Time.timeScale * distanceDamping);
		_fov = Mathf.Lerp(_fov, GetCurrentFov(), Time.deltaTime * currentFovDamping);
		_minPitchAngle = Mathf.Lerp(_minPitchAngle, minPitchAngle.GetValue(_characterState), Time.deltaTime *  pitchAngleClampDamping);
		_maxPitchAngle = Mathf.Lerp(_maxPitchAngle, maxPitchAngle.GetValue(_characterState), Time.deltaTime *  pitchAngleClampDamping);
		_pitchHeightModifier = Mathf.Lerp(_pitchHeightModifier, pitchHeightMod, Time.deltaTime *  pitchHeightDamping);
		_pitchDistanceModifier = Mathf.Lerp(_pitchDistanceModifier, pitchDistanceModifier.GetValue(_characterState), Time.deltaTime *  pitchHeightDamping);
		_sightAdditionalSpreadCoeff = Mathf.Lerp(_sightAdditionalSpreadCoeff, 1, Time.deltaTime *  sightOnShootScaleCoeffDamping);


		// ограничения камеры

		float fromConstraintBlendFactor = 1;

		// ограничения при входе в покрытие
		float toDistance = Mathf.DeltaAngle(_angleYLockTo, this._cameraAngleY);
		// toDistance is positive once yaw is past the upper bound, fromDistance once it is below
		// the lower bound. Both are measured before this frame's turn.
		float fromDistance = Mathf.DeltaAngle(_cameraAngleY, _angleYLockFrom);
		// These step caps run whether or not the lock is enabled. Inside the upper bound, a turn
		// toward it is limited to reaching 10 degrees past it: 4 degrees inside caps the step at
		// 14.
		if (toDistance <= 0.0f && rotationDeltaX > 0.0f)
        {
			float maxRot = Mathf.Abs(toDistance) + 10;
			if (rotationDeltaX > maxRot)
            {
				rotationDeltaX = maxRot;
            }
        }
		if (fromDistance <= 0.0f && rotationDeltaX < 0.0f)
		{
			float maxRot = -Mathf.Abs(fromDistance)-10;
			if (rotationDeltaX < maxRot)
			{
				rotationDeltaX = maxRot;
			}
		}

		// Past a bound and pushing further, the step is scaled by a factor falling from 1 at the
		// bound to 0 ten degrees beyond it. At 4 degrees past, the factor is 0.6 and maxRot is 6;
		// if the scaled step exceeds 6, a full 6-degree step brings yaw to 10 degrees past.
		if (_angleYLockEnabled)
        {
			if (toDistance > 0 && rotationDeltaX > 0)
            {
				fromConstraintBlendFactor = Mathf.Lerp(1, 0, toDistance * 0.1f);
				float maxRot = 10.0f - Mathf.Abs(toDistance);
				if (rotationDeltaX * fromConstraintBlendFactor > maxRot)
                {
					rotationDeltaX = maxRot;
					fromConstraintBlendFactor = 1;
				}
			}
			else if (fromDistance > 0.0f && rotationDeltaX < 0.0f)
            {
				fromConstraintBlendFactor = Mathf.Lerp(1, 0, fromDistance * 0.1f);
				// Mirror of the upper-bound case: at 4 degrees below the lower bound, maxRot is
				// -6.
				float maxRot = Mathf.Abs(fromDistance) - 10;
				if (rotationDeltaX * fromConstraintBlendFactor < maxRot)
				{
					rotationDeltaX = maxRot;
					fromConstraintBlendFactor = 1; ;
				}
			}
		}



		// Kept to compute _currentRotationSpeed after all angle changes below.
		float lastCameraAngleX = _cameraAngleX;
		float lastCameraAngleY = _cameraAngleY;

        // Subtracting the vertical delta makes positive input pitch the camera up, since positive
        // Euler X tilts down.
        _cameraAngleX -= rotationDeltaY;
		_cameraAngleX = Mathf.Clamp(_cameraAngleX, _minPitchAngle, _maxPitchAngle);
		_cameraAngleY += rotationDeltaX * fromConstraintBlendFactor;

        if (_angleXLockEnabled)
        {
			_cameraAngleX = Mathf.Clamp(_cameraAngleX, _angleXLockFrom, _angleXLockTo);
		}
		// Outside the cover range, yaw is eased back inside rather than snapped, unless the player
		// is actively turning.
		if (_angleYLockEnabled && !shouldKillFps)
        {
			if (toDistance > 0 || fromDistance > 0)
			{
				_cameraAngleY = Mathf.LerpAngle(_cameraAngleY, Mathf.Clamp(_cameraAngleY, _angleYLockFrom, _angleYLockTo), Time.deltaTime * angleConstraintsDamping);
			}
		}


		float currentY = _playerTransform.eulerAngles.y;



		// The pull toward the cover-out direction strengthens as the on-enable timer progresses,
		// through onEnableSmoothedRotationSpeed.
		bool onEnableDampingRunning = _onEnableDampingTimer.IsRunning() && !shouldKillFps;
		if (onEnableDampingRunning && _coverOutDirection != Vector3.zero)
		{
			var outDirectionEulerAngles = Quaternion.LookRotation(_coverOutDirection).eulerAngles;
			float resetDampingSpeed = onEnableSmoothedRotationSpeed;
            _cameraAngleY = Mathf.LerpAngle(_cameraAngleY, outDirectionEulerAngles.y, Time.deltaTime * resetDampingSpeed);
			_cameraAngleX = Mathf.LerpAngle(_cameraAngleX, outDirectionEulerAngles.x, Time.deltaTime * resetDampingSpeed);
		}

		if (_targetedRotation.enabled)
		{
			_cameraAngleY = Mathf.Lerp(_cameraAngleY, _targetedRotation.targetAngleY, Time.deltaTime * targetedRotationDamping);
			currentY = _cameraAngleY - angleYOffset;

			// Targeted rotation ends within 0.1 degrees of the target yaw, or within 10 degrees
			// when this frame's raw input has a squared magnitude above 10.01.
			if (Mathf.Abs(_cameraAngleY - _targetedRotation.targetAngleY) < 0.1f ||
				(Mathf.Abs(_cameraAngleY - _targetedRotation.targetAngleY) < 10 && rotationDelta.sqrMagnitude > 10.01f))
			{
				_targetedRotation.enabled = false;
			}

			if (_targetedRotation.targetTransform != null)
			{
				Vector3 camToPlayer = _targetedRotation.targetTransform.position - transform.position;
				Vector2 _camToPlayerXZ = new Vector2(camToPlayer.x, camToPlayer.z);
				// Signed yaw of the camera-to-target vector on the XZ plane: the angle from +Z,
				// negative when the target lies toward -X.
				float currentAng = Vector2.Angle(_camToPlayerXZ, Vector2.up) * Mathf.Sign(Vector3.Dot(_camToPlayerXZ.normalized, Vector2.right));
				float ang = Mathf.DeltaAngle(_cameraAngleY, currentAng);
				float sign = Mathf.Abs(ang);

				// Stops when the gap to the target is wider than in the previous frame or under 2
				// degrees.
				if (sign - _targetedRotation.lastAngleWithTarget > 0 || sign < 2)
				{
					_targetedRotation.enabled = false;
				}

				_targetedRotation.lastAngleWithTarget = sign;
			}
		}

		// character rotation
		if (_characterState == CharacterState.Aim || _characterState == CharacterState.ZoomMode || _characterState == CharacterState.FirstPerson)
		{
			if (!_player.isPointShooting)
				currentY = Mathf.LerpAngle(currentY, _cameraAngleY - angleYOffset, Time.deltaTime *  characterRotationDamping);
		}


		// Over the switch timer, yaw and pitch turn toward the direction from the player's cover
		// outside point to FPSTarget. Pitch is -10 for a SpiderTank and -1 otherwise. The player's
		// first-person blend follows the same progress, and at the end the angles snap and the
		// timer clears. This path needs GetCoverAny to be non-null.
		if (mFPSSwitchTimer != null)
		{
			if (FPSTarget != null && _characterState == CharacterState.FirstPerson && !shouldKillFps)
			{
				Vector3 dif = FPSTarget.transform.position - _player.GetCoverAny().outside.position;
				Vector3 dir = dif.normalized;
				Quaternion rot = Quaternion.LookRotation(dir);
				Vector3 ang = rot.eulerAngles;
                ang.x = FPSTarget is SpiderTank ? -10 : -1;
                
				this._cameraAngleY = Mathf.LerpAngle(this._cameraAngleY, ang.y, mFPSSwitchTimer.Progress());
				this._cameraAngleX = Mathf.LerpAngle(this._cameraAngleX, ang.x, mFPSSwitchTimer.Progress());
                Scene.Player.SetToFirstPerson(mFPSSwitchTimer.Progress());


                if (!mFPSSwitchTimer.IsRunning())
				{
					this._cameraAngleY = ang.y;
					this._cameraAngleX = ang.x;
					mFPSSwitchTimer = null;
                    Scene.Player.SetToFirstPerson(1f);
                }
			}
			else if (!mFPSSwitchTimer.IsRunning())
			{
				mFPSSwitchTimer = null;
			}
		}

		// Rebuilt from the stored angles with roll zeroed, so effects below act on a clean base
		// each frame.
		Quaternion rotation = transform.rotation;
		Vector3 rotationAngles = rotation.eulerAngles;
		rotationAngles.y = _cameraAngleY;
		rotationAngles.x = _cameraAngleX;
		rotationAngles.z = 0;

        // Degrees per second from this frame's change of the stored angles, before run tilt,
        // flinch and sway.
        this._currentRotationSpeed.x = (_cameraAngleX - lastCameraAngleX) / Time.deltaTime;
        this._currentRotationSpeed.y = (_cameraAngleY - lastCameraAngleY) / Time.deltaTime;

		// In Run, rotation is slerped toward the player's yaw with a fixed pitch: -2.5 when
		// IsArnold is true, 12 otherwise. The blend weight is SmoothDamp of the blend timer's
		// progress toward 1. Both paths share _roadieCamDampVelocity.
		if (!_onEnableDampingTimer.IsRunning())
		{
            if (IsArnold())
            {
                if (this._characterState == CharacterState.Run)
                {
                    var fromCamera = Quaternion.Euler(rotationAngles);
                    var rotationDown = -2.5f;
                    var toCameraBlended = Quaternion.Euler(new Vector3(rotationDown, this._playerTransform.eulerAngles.y, 0));
                    rotationAngles = Quaternion.Slerp(
                                fromCamera,
                                toCameraBlended,
                                Mathf.SmoothDamp(_arnoldRunBLendTimer.Progress(), 1f, ref _roadieCamDampVelocity, 1f))
                                .eulerAngles;
                }
            }
            else
            {
                if (this._characterState == CharacterState.Run)
                {
                    var rotationDown = 12;
                    var toCameraBlended = Quaternion.Euler(new Vector3(rotationDown, this._playerTransform.eulerAngles.y, 0));
                    rotationAngles = Quaternion.Slerp(
                                Quaternion.Euler(rotationAngles),
                                toCameraBlended,
                                Mathf.SmoothDamp(_roadieRunBlendTimer.Progress(), 1f, ref _roadieCamDampVelocity, 1f))
                                .eulerAngles;
                }
            }
        }

        
        


		// Flinch envelope rises linearly over the first 10% of the duration, then falls to 0:
		// progress 0.05 gives 0.5, progress 0.55 gives Lerp(1, 0, 0.5) = 0.5.
		if (_flinchTimer != null)
		{
			float progress = _flinchTimer.Progress();

			float power;
			if (progress < 0.1f)
			{
				power = progress / 0.1f;
			}
			else
			{
				power = Mathf.Lerp(1, 0,  (progress - 0.1f) / 0.9f);
			}
			rotationAngles += _flinchAngles * power;

			if (!_flinchTimer.IsRunning())
			{
				_flinchTimer = null;
			}
		}

		// 30 degrees of pitch gives 0.333; with a height modifier of 5, height is scaled by 2.67.
		float PPitch = Util.NormAngle(rotationAngles.x) / 90;
		float pitchHeightCoef = 1 + _pitchHeightModifier * PPitch;
		float pitchDistanceCoef = 1 + _pitchDistanceModifier * Mathf.Abs(PPitch);

		// Sway is added after the pitch coefficients, so it turns the view without moving the
		// camera.
		if (this._hud.SniperHUD.ScopeVisible)
		{
			rotationAngles += this._hud.SniperHUD.AimingBehaviour.SwayAngles;
		}

		if (_onEnableDampingTimer.IsRunning())
		{
            // During on-enable damping, rotation moves toward the target at most
            // onEnableSmoothedRotationSpeed degrees per second.
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.Euler(rotationAngles), Time.deltaTime * onEnableSmoothedRotationSpeed);
		}
		else
        {
            transform.eulerAngles = rotationAngles;
		}

		//character position
		if (_player != null && _player.isRobot)
        {
            bool isArnold = _player != null && _player.isRobot && _player.inventory.weapon.exclusiveTo == WeaponData.Exclusivity.Arnold;

            if (_characterState == CharacterState.Sniper && isArnold)
            {
                _playerPosition = Vector3.Lerp(_playerPosition, _playerTransform.position, instantly ? 1 : Time.deltaTime * playerPositionDamping);
            }
            else if (_characterState == CharacterState.Run)
            {
                _playerPosition = _playerTransform.position;
            }
            else
            {
                _playerPosition = Vector3.Lerp(_playerPosition, !_player.IsInCoverAny() ? _playerTransform.position : _player.GetCoverAny().outside.position, instantly ? 1 : Time.deltaTime * playerPositionDamping);
            }
        }
        else
        {
            _playerPosition = Vector3.Lerp(_playerPosition, !_player.IsInCoverAny() ? _playerTransform.position : _player.GetCoverAny().outside.position, instantly ? 1 : Time.deltaTime * playerPositionDamping);
        }
        

		//position corrections for kinematics
		Vector3 centerValue = _playerPosition + _playerTransform.TransformDirection(this.targetCenterOffset) + transform.right * _rightOffset;

        // When IsArnold is true in Run, the full backward vector is used so the camera swings with
        // pitch; otherwise the backward vector is flattened and normalized so height is handled
        // only by the up term.
        Vector3 offset; // camera offset from center (player)
        if (IsArnold() && _characterState == CharacterState.Run)
        {
            var forward = transform.forward;
            offset = -forward.normalized;
        }
        else
        {
            offset = Util.ZeroY(-transform.forward);
            
            offset = offset.normalized;
        }
        

        Vector3 targetPosition = centerValue;
		targetPosition += Vector3.up * _height * pitchHeightCoef;

        
        // Base distance vector, scaled by the eased distance and the pitch distance coefficient.
        var rasstCam = offset * _distance * pitchDistanceCoef;


        // When IsArnold is true, the offset blends toward a fixed run offset while in Run and back
        // after leaving it; 0.25 progress after leaving Run still keeps 75% of the run offset.
        // With the timer finished it is the plain distance vector.
        if (IsArnold())
        {
            if (this._characterState == CharacterState.Run)
            {
                var resePos = offset * 1f * mArnoldPitchDistanceCoeffiecientRun + transform.up * mArnoldPithcHeightCoeffiecientRun;
                targetPosition += Vector3.Lerp(rasstCam, resePos, _arnoldRunBLendTimer.Progress());
            }
            else if (_arnoldRunBLendTimer.Progress() < 1f)
            {
                var resePos = offset * 1f * mArnoldPitchDistanceCoeffiecientRun + transform.up * mArnoldPithcHeightCoeffiecientRun;
                targetPosition += Vector3.Lerp(rasstCam, resePos, 1 - _arnoldRunBLendTimer.Progress());
            }
            else
            {
                targetPosition += rasstCam;
            }
        }
        else if (this._characterState == CharacterState.Run)
        {
            // Non-robot run offset sits 1.8 (times the pitch coefficient) behind and 1.2 below the
            // camera's up axis, reached over the 1.5 s blend.
            var pos = offset * 1.8f * pitchDistanceCoef - transform.up * 1.2f;
            targetPosition += Vector3.Lerp(rasstCam, pos, this._roadieRunBlendTimer.Progress());
        }
        else if(this._roadieRunBlendTimer.Progress() < 1f)
        {
            // On leaving Run the blend returns from a point 1 unit back and wtf1 units down over
            // 0.3 s.
            float wtf1 = 1.2f;
            var pos = offset * 1f * pitchDistanceCoef - transform.up * wtf1;
            targetPosition += Vector3.Lerp(rasstCam, pos, 1 - this._roadieRunBlendTimer.Progress());
        }
        else
        {
            targetPosition += rasstCam;
        }

        

        // kinematics
        targetPosition = AdjustLineOfSight(targetPosition);


		// Look-at overrides the rotation set above: with a focus, the aim point slides from the
		// stored start point to the focus; with no focus, rotation slerps from the saved
		// orientation back to the computed one. After the blend, a focus is simply looked at.
		if (_lookAtBlendTimer.IsRunning())
        {
			if (_lookAtOverride != null)
            {
				transform.LookAt(Vector3.Lerp(_lookAtBlendStartPos, _lookAtOverride.transform.position, _lookAtBlendTimer.Progress()));
			}
            else
            {
				transform.rotation = Quaternion.Slerp(_lookAtBlendEndOrientation, Quaternion.Euler(rotationAngles), _lookAtBlendTimer.Progress());
			}
        }
        else if (_lookAtOverride != null)
        {
			transform.LookAt(_lookAtOverride.transform);
        }
		// The jolt lasts 0.1 s. Its weight rises to 1 at progress 0.3 (times 3.33), then falls to
		// 0 at 1 (times 1/0.7). It pushes the camera back along its forward axis plus a random
		// half-unit jitter, scaled by strength.
		if (_joltTimer != null)
        {
			float progress = _joltTimer.Progress();
			float joltPower = progress < 0.3f ? progress * 3.33f : 1 - (progress - 0.3f) * 1.42857f;
			targetPosition = Vector3.Lerp(targetPosition, targetPosition - (camera.transform.forward + UnityEngine.Random.onUnitSphere / 2.0f) * _joltStrength, joltPower);

			if (!_joltTimer.IsRunning())
			{
				_joltTimer = null;
			}
		}
        // Run bob: the position oscillates along forward by sin(time * freq) * amp, and the camera
        // rolls around its forward axis. The values come from the robot fields when IsArnold is
        // true and from m_amp and the related fields otherwise; a zero amplitude skips that part.
        if (_characterState == CharacterState.Run)
        {
            float mAmp = 0;
            float mRollAmp = 0;
            float mFreq = 0;
            float mRollFreq = 0;

            if (IsArnold())
            {
                mAmp = this.mArnoldAmplitudeRun;
                mRollAmp = this.mArnoldRollAmplitudeRun;
                mFreq = this.mArnoldFrequencyRun;
                mRollFreq = this.mArnoldRollFrequencyRun;
            }
            else
            {
                mAmp = this.m_amp;
                mRollAmp = this.m_rollAmp;
                mFreq = this.m_freq;
                mRollFreq = this.m_rollFreq;
            }



            if (Mathf.Abs(mAmp) > 0.0f)
            {
                targetPosition += camera.transform.forward * Mathf.Sin(Time.time * mFreq) * mAmp;
            }

            if (Mathf.Abs(mRollAmp) > 0.0f)
            {
                transform.RotateAround(transform.position, transform.forward, Mathf.Sin(Time.time * mRollFreq) * mRollAmp);
            }
        }
		
		if (_shakingTimer != null)
        {
			// Shake power decays as amplitude * (1 - progress)^decrease: amplitude 40, decrease 3
			// at progress 0.5 gives 5. The direction is in camera space and oscillates with
			// elapsed time.
			float power = _shakingAmplitude * Mathf.Pow(1 - _shakingTimer.Progress(), _shakingDecrease);
			targetPosition += transform.TransformDirection(_shakingDir) *
				power * Mathf.Sin(_shakingFrequency * (_shakingTimer.TotalTime() - _shakingTimer.LeftTime()));

			if (!_shakingTimer.IsRunning())
			{
				_shakingTimer = null;
			}
		}

        //Collision or long-distance teleportation
        // Starts soft movement to adapt the distance (the same way as when covering in/out)
		if ((transform.position - targetPosition).sqrMagnitude > maxMovementDampingDistance * maxMovementDampingDistance)
        {
			// A jump larger than 5 units, such as a teleport, calls Reset on the collision damping
			// timer.
			_moveDampingEnabledCountdownTimer.Reset();
		}

		// Placement priority: on-enable damping moves at a capped speed; collision damping eases;
		// a camera path places the camera; first person eases by switch progress; otherwise the
		// camera snaps to the target.
		if (_onEnableDampingTimer.IsRunning())
		{
            transform.position = Vector3.MoveTowards(transform.position, targetPosition, Time.deltaTime * onEnableSmoothedMoveSpeed);
		}
		else if (_moveDampingEnabledCountdownTimer.IsRunning())
		{
			// The easing factor grows from 1 to 6 with progress: at 0.5 it is 3.5, so t =
			// deltaTime * 2 * 3.5.
			float currentDistance = 1 + _moveDampingEnabledCountdownTimer.Progress() * 5;
			transform.position = Vector3.Lerp(transform.position, targetPosition, Time.deltaTime * collidedMovementDamping * currentDistance);
		}
		//cam path
		else if (m_cameraPathBehaviour != null)
        {
			m_cameraPathBehaviour.Update(camera, targetPosition, targetPosition + camera.transform.forward);
        }
		else if (_characterState == CharacterState.FirstPerson)
		{
			transform.position = mFPSSwitchTimer == null ? targetPosition : Vector3.Lerp(transform.position, targetPosition, mFPSSwitchTimer.Progress());
		}
		else
        {
            transform.position = targetPosition;
		}

        camera.fieldOfView = _fov;

		// Listeners run after the camera's pose and FOV are final for the frame.
		if (Main.Exists)
		{
			Main.Instance.Events.onCameraLateUpdate.Invoke();
		}

        UpdateGUI3dCamera();
	}

    /// <summary>
    /// Copies position, rotation and FOV to the GUI3D camera; relies on Awake having created
    /// mCameraGUI3d.
    /// </summary>
    private void UpdateGUI3dCamera()
	{
		mCameraGUI3d.transform.position = this.transform.position;
		mCameraGUI3d.transform.rotation = this.transform.rotation;
		var cameraGui3d = mCameraGUI3d.GetComponent<Camera>();
		if (cameraGui3d != null)
		{
			cameraGui3d.fieldOfView = this.camera.fieldOfView;
		}
	}

	/// <summary>
	/// Seeds _fov from what the camera shows now, so easing continues from it after re-enabling.
	/// </summary>
	void OnEnable()
	{
		if (mCameraGUI3d != null)
		{
			mCameraGUI3d.gameObject.SetActive(true);
		}
		_fov = camera.fieldOfView;
	}

    void OnDestroy()
    {
        instance = null;
    }

    /// <summary>
    /// Two probe moves: from 1 unit above the player toward the wanted point, which stops at walls,
    /// then from the camera's current spot to that reachable point. The probe lives on this
    /// GameObject, so its position is restored afterward. A result that differs from the request
    /// (Unity's approximate Vector3 equality) starts collision damping.
    /// </summary>
    Vector3 AdjustLineOfSight(Vector3 newPosition) //makes the camera closer to the character when collision is apeared
    {
		
		if (_collisionTester != null && _collisionTester.enabled)
		{
			Vector3 savedTransform = _collisionTester.transform.position;
            _collisionTester.transform.position = _playerTransform.position + Vector3.up;

            Vector3 delta = newPosition;
            _collisionTester.Move(delta - _collisionTester.transform.position);

			Vector3 finalPosition = _collisionTester.transform.position;
            _collisionTester.transform.position = transform.position;
            _collisionTester.Move(finalPosition - _collisionTester.transform.position);

			Vector3 resultPosition = _collisionTester.transform.position;

            //if collided
			if (resultPosition != newPosition)
			{
				_moveDampingEnabledCountdownTimer.Run(collidedMovementDampingDuration);
			}

            _collisionTester.transform.position = savedTransform;

            return resultPosition;
		}

		return newPosition;
    }

    //Reaction for camera when weapon shot
    public void OnWeaponShot()
    {
        // Widens the sight spread for a moment; LateUpdate eases it back.
        _sightAdditionalSpreadCoeff = sightOnShootScaleCoeff;
    }

    //Reaction for camera when some explosion came
    public void OnExplosion(Vector3 epicenter)
    {
        OnExplosion(epicenter, 1.0f);
    }

    //Reaction for camera when some explosion came, with explosion power
    public void OnExplosion(Vector3 epicenter, float power)
    {
        // w = clamp(distance / 25). Shake receives 0.5 s as duration, time * power as amplitude
        // and the local amplitude as frequency. At 10 units and power 1: w = 0.4, time = 0.192,
        // amplitude = 72.
        float distance = (epicenter - transform.position).magnitude;

        const float close = 25.0f;

        float w = Mathf.Clamp01(distance / close);

        float time = 0.3f * (1 - w) + 0.03f * w;
        float amplitude = 40.0f * (1 - w) + 120.0f * w;
        const float decrease = 3;

        Shake(0.5f, time * power, amplitude, decrease);
    }
    
	/// <summary>
	/// Random direction in the camera's XY plane, each component in -1..1 and not normalized.
	/// </summary>
	public void Shake(float time, float amplitude, float frequency, float decrease)
	{
		Shake(new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), 0), time, amplitude, frequency, decrease);
	}

	/// <summary>
	/// Replaces any shake in progress; LateUpdate clears the timer when it ends.
	/// </summary>
	public void Shake(Vector3 dir, float time, float amplitude, float frequency, float decrease)
    {
        _shakingTimer = new CountdownTimer(time);
        _shakingAmplitude = amplitude;
        _shakingFrequency = frequency;
        _shakingDecrease = decrease;
		_shakingDir = dir;
    }
	public bool IsShaking()
	{
		return _shakingTimer != null && _shakingTimer.IsRunning();
	}

	/// <summary>
	/// The angles are added to the Euler angles, weighted by the envelope in LateUpdate; a new call
	/// replaces the old flinch.
	/// </summary>
	public void Flinch(float time, Vector3 angles)
    {
        _flinchTimer = new CountdownTimer(time);
        _flinchAngles = angles;
    }
	public bool IsFlinching()
	{
		return _flinchTimer != null && _flinchTimer.IsRunning();
	}

	/// <summary>
	/// Fixed 0.1 s duration; only the strength varies.
	/// </summary>
	public void Jolt (float joltStrength)
    {
		_joltTimer = new CountdownTimer(0.1f);
		_joltStrength = joltStrength;
    }

	/// <summary>
	/// The 0.6 s switch blocks player input until LateUpdate finishes or drops it.
	/// </summary>
	public void SwitchToFirstPersonCam(Character target)  //  for Spidertank or APC_X 
    {
		mFPSSwitchTimer = new CountdownTimer(0.6f);
		FPSTarget = target;
	}

    /// <summary>
    /// Only the vertical component is used; each call restarts the 0.25 s recoil window and
    /// replaces the stored strength.
    /// </summary>
    public void Recoil(Vector2 recoil)
    {
        _recoilTimer = new CountdownTimer(0.25f);
        mRecoilVertical = recoil.y;
    }

	public bool IsRecoiling()
	{
		return _recoilTimer != null && _recoilTimer.IsRunning();
	}

    private void ShowHitFeedback(int numRays, float time)
    {
    }

    public void ShowHitFeedback(float damageRate, float time)
    {
        // The clamped damage rate maps to 3 to 7 rays: 0.5 gives 3 + 2 = 5.
        ShowHitFeedback(3 + (int)(Mathf.Clamp01(damageRate) * 4), time);
    }

    /// <summary>
    /// With a focus, the blend starts at a point along the current forward at the focus's distance,
    /// so the view turns smoothly. With null, the current rotation is saved to blend back from.
    /// </summary>
    public void SetLookAtOverride(GameObject focus, float blendTime)
    {
		_lookAtOverride = focus;
		_lookAtBlendTimer.Run(blendTime);
        if (focus != null)
        {
            _lookAtBlendStartPos = camera.transform.position + camera.transform.forward * (focus.transform.position - camera.transform.position).magnitude;
		}
        else
        {
			_lookAtBlendEndOrientation = camera.transform.rotation;
        }
    }

    public void SetPosition(GameObject targetObject)
    {
        if (targetObject != null)
        {
            transform.position = targetObject.transform.position;
        }
		else
        {
            transform.position = camera.transform.position;
		}
    }

    /// <summary>
    /// Disabling also resets both bounds to 0, which the unconditional step caps in LateUpdate
    /// still measure against.
    /// </summary>
    public void SetAngleYLock(bool enabled)
    {
        SetAngleYLock(enabled, 0.0f, 0.0f);
    }

    public void SetAngleYLock(bool enabled, float angleYFrom, float angleYTo)
    {
        _angleYLockEnabled = enabled;

        // Bounds are stored through Util.NormAngle so DeltaAngle comparisons use consistent
        // values.
        _angleYLockFrom = Util.NormAngle(angleYFrom);
        _angleYLockTo = Util.NormAngle(angleYTo);
    }
    /// <summary>
    /// Needs a registered player and a non-null focus. A stationary player first tries to cover in,
    /// and LateUpdate runs once so the pose is current before the path behaviour takes over.
    /// startFromPlayer chooses a blend from this camera rather than a plain start.
    /// </summary>
    public void DoCameraZoom(GameObject focus, GameObject cameraPathPrefab, bool jumpOnwards, bool jumpReturn, float holdTime, bool startFromPlayer, bool switchToThirdPersonCamOnHold, Action onFinishedCallback = null)
    {
        if (!_player.IsMoving())
        {
            _player.TryCoverIn();
        }

        LateUpdate();

        m_cameraPathBehaviour = new CameraPathBehaviour();

        if (startFromPlayer)
        {
            m_cameraPathBehaviour.StartBlendIn(camera, focus.transform, cameraPathPrefab, jumpOnwards, jumpReturn, holdTime, switchToThirdPersonCamOnHold, onFinishedCallback);
        }
        else
        {
            m_cameraPathBehaviour.Start(focus.transform, cameraPathPrefab, jumpOnwards, jumpReturn, holdTime, switchToThirdPersonCamOnHold, onFinishedCallback);
        }
    }


    /// <summary>
    /// Returns positioning to normal LateUpdate placement.
    /// </summary>
    public void OnCameraPathEnded()
    {
        m_cameraPathBehaviour = null;
    }

    private Transform _playerTransform;
    private Player _player;

    /// <summary>
    /// Eased values LateUpdate moves toward the state targets each frame.
    /// </summary>
    private float _distance;
    private float _height;
    private float _fov;
    private float _rightOffset;
    private float _maxPitchAngle;
    private float _minPitchAngle;
    private float _pitchHeightModifier;
    private float _pitchDistanceModifier;

    /// <summary>
    /// Stored pitch (X) and yaw (Y) in degrees; LateUpdate writes them back into the rotation each
    /// frame.
    /// </summary>
    private float _cameraAngleX;
    private float _cameraAngleY;

    /// <summary>
    /// Pitch lock, applied after the pitch limits when enabled.
    /// </summary>
    private bool _angleXLockEnabled;
    private float _angleXLockFrom;
    private float _angleXLockTo;

    /// <summary>
    /// Yaw range from the current cover, set through SetAngleYLock.
    /// </summary>
    private bool _angleYLockEnabled;
    private float _angleYLockFrom;
    private float _angleYLockTo;

    /// <summary>
    /// Player speed over base speed clamped to 0..1; scales distance and height and gates Run
    /// entry.
    /// </summary>
    private float _characterRelativeMoveSpeed;

    private HudScreen _hud;

    /// <summary>
    /// While enabled, yaw eases toward targetAngleY; with a target transform, lastAngleWithTarget
    /// holds the previous frame's gap for the stop test.
    /// </summary>
    struct TargetedRotation
    {
        public bool enabled;
        public float targetAngleY;
        public Transform targetTransform;
        public float lastAngleWithTarget;

    };

    private TargetedRotation _targetedRotation;
    private bool _instantlyMove = false;
    /// <summary>
    /// CharacterController on this object used only as a collision probe in AdjustLineOfSight.
    /// </summary>
    private CharacterController _collisionTester;
    /// <summary>
    /// Runs after a collision correction or a long jump, switching placement to eased movement.
    /// </summary>
    private CountdownTimer _moveDampingEnabledCountdownTimer = new CountdownTimer();

    private CountdownTimer _shakingTimer = null;
    private float _shakingAmplitude;
    private float _shakingFrequency;
    private float _shakingDecrease;
    private Vector3 _shakingDir = Vector3.zero;
    
    private CountdownTimer _flinchTimer = null;
    private Vector3 _flinchAngles;

    private CountdownTimer _roadieRunBlendTimer;
	/// <summary>
	/// SmoothDamp velocity shared by both run tilt blends.
	/// </summary>
	private float _roadieCamDampVelocity = 0f;

    private float _arnoldCamPosDampVel = 0f;
    private CountdownTimer _arnoldRunBLendTimer;

    private CountdownTimer _joltTimer = null;
    private float _joltStrength;

    /// <summary>
    /// Vertical recoil strength from Recoil and the amount banked so far, capped by recoilMaxY.
    /// </summary>
    private float mRecoilVertical;
    private float mRecoilGathered;
    private CountdownTimer _recoilTimer = null;

    private CountdownTimer mFPSSwitchTimer = null;

    private CountdownTimer _lookAtBlendTimer = new CountdownTimer();

    /// <summary>
    /// Non-null while a camera path from DoCameraZoom controls placement.
    /// </summary>
    private CameraPathBehaviour m_cameraPathBehaviour = null;

    /// <summary>
    /// Run bob and roll settings used when IsArnold is false.
    /// </summary>
    public float m_amp = 0.1f;
    public float m_freq = 10.0f;
    public float m_rollAmp = 1.0f;
    public float m_rollFreq = 10.0f;

    /// <summary>
    /// Written every LateUpdate in degrees per second, x for pitch and y for yaw.
    /// </summary>
    public Vector2 _currentRotationSpeed = Vector2.zero;

    private GameObject _lookAtOverride;
    private Vector3 _lookAtBlendStartPos;
    private Quaternion _lookAtBlendEndOrientation;


}   // GameCamera.cs
