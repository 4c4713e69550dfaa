/*
 * Draws the aiming reticle: a circle sized by weapon spread, crosshair and hit markers, and an
 * overheat label with a cooldown time. LateUpdate runs auto-snap, which finds the enemy nearest
 * the screen center within a radius and eases the sight's viewport position toward it, or back to
 * center. Update reads that position, so the reticle follows the value eased in the previous
 * frame. Update also swaps between crosshair and overheat labels, scales the circle, and passes
 * smoothed heat into the circle material's _Threshold and _Sharpness vectors. Global damage events
 * play hit animations, and the player's shot event plays a scale pulse while a player is
 * registered.
 */
using UnityEngine;

public class HudOverheatIndicator : HudComponent
{
  UITexture _circleBar;
  UISprite _cross;
  UISprite _cross2;
  Transform _aim;
  UILabel _timeLabel;
  UILabel _overheatLabel;
  /// <summary>
  /// Starting true keeps auto-snap off until the first Update syncs it with the weapon. That first
  /// Update also applies the non-overheated visibility if the weapon is cool.
  /// </summary>
  bool _cachedIsOverheat = true;
  float _heatValue = 0;
  Vector3 _screenSize;
  Vector4 _sharpness;
  Vector4 _threshold;
  Vector2 _sightViewportPosition = Vector2.zero;
  GameObject _snappedTarget;
  float _barSizeSmoothed;
  UIAnimation _onShotAnimation;
  UIAnimationList _onHitAnimations = new UIAnimationList(4);
  public float autoSnapSqrDist = 0.005f;
  public float autoSnapInCoverSqrFactor = 0.25f;
  public float autoSnapExitFactor = 1f;
  public float autoSnapSightDamping = 10f;

  public Vector2 GetSightViewportPosition()
  {
    return _sightViewportPosition;
  }

  void Awake()
  {
    Util.GetComponent(this, ref _aim, "Aim");
    Util.GetComponent(_aim, ref _circleBar, "Circle");
    Util.GetComponent(_aim, ref _cross, "Cross");
    Util.GetComponent(_aim, ref _cross2, "Cross2");
    Util.GetComponent(this, ref _timeLabel, "TimeLabel");
    Util.GetComponent(this, ref _overheatLabel, "OverheatLabel");

    // This subscription lives as long as the component and is removed in OnDestroy, where the
    // check skips removal if Main no longer exists.
    Main.Instance.Events.onDamage += OnDamage;

    _onShotAnimation = _cross.gameObject
      .AddComponent<UIAnimationScaleRelative>().Setup(1.2f, 1f, 0, 0.2f, Interpolators.EasingType.Linear);
    _onShotAnimation.destroyOnFinish = false;

    _onHitAnimations.PopulateFrom(_cross2.gameObject);
  }

  void OnDestroy()
  {
    if (Main.Exists)
      Main.Instance.Events.onDamage -= OnDamage;
  }

  public override void OnLayout()
  {
    // Until OnLayout runs, the screen size is zero and the reticle stays at the parent's origin.
    _screenSize = new Vector3(UIUtil.ScreenWidth(), UIUtil.ScreenHeight(), 0);
  }

  void OnDamage(Character damager, Character victim, DamageInfo info)
  {
    // Hits by the player start the hit markers only while the crosshair is visible and no hit
    // animation is already playing, so rapid hits do not restart them.
    if (damager is Player && _cross.gameObject.activeSelf && !_onHitAnimations.IsPlaying())
    {
      _onHitAnimations.Play();
    }
  }

  void AutoSnapUpdate()
  {
    var screenCenter = new Vector2(0.5f, 0.5f);
    var newTargetPosition = screenCenter;
    var newTargetObj = default(GameObject);

    if (Main.Instance.RobocopSettings.AutoSnap && !_cachedIsOverheat)
    {
      var nearestSqrDist = float.MaxValue;
      foreach (var e in Scene.Enemies)
      {
        // Enemies are tested at 70% of their height, and the distance is measured on the viewport
        // plane from the screen center.
        var eScreenPos = Scene.MainCamera.WorldToViewportPoint(e.PartialHeight(0.7f));

        var sqrDist = Vector2.SqrMagnitude(screenCenter - new Vector2(eScreenPos.x, eScreenPos.y));
        if (_snappedTarget == e.gameObject)
          sqrDist /= autoSnapExitFactor * autoSnapExitFactor;

        // For covered humans the radius shrinks. With the defaults, 0.005 × 0.25 gives a viewport
        // distance of about 0.035 instead of about 0.071.
        var sqrDistFactor = e is Human && (e as Human).IsCoveredIn() ? autoSnapInCoverSqrFactor : 1f;

        if (sqrDist < autoSnapSqrDist * sqrDistFactor && sqrDist < nearestSqrDist)
        {
          newTargetPosition = eScreenPos;
          newTargetObj = e.gameObject;
          nearestSqrDist = sqrDist;
        }
      }
    }

    // With no qualifying enemy the target stays at the screen center, so the sight eases back
    // there.
    _sightViewportPosition = Vector2.Lerp(_sightViewportPosition, newTargetPosition, Time.deltaTime * autoSnapSightDamping);
    _snappedTarget = newTargetObj;
  }

  void LateUpdate()
  {
    AutoSnapUpdate();
  }

  void Update()
  {
    if (_player == null) return;
    var w = _player.inventory.weapon;

    var sightVP = GetSightViewportPosition();
    sightVP.x = sightVP.x - 0.5f;
    sightVP.y = sightVP.y - 0.5f;

    // The offset from the viewport center is scaled to pixels. For example, x at 0.6 on a
    // 1920-wide screen gives 192.
    _aim.localPosition = Vector3.Scale((Vector3)sightVP, _screenSize);

    if (_cachedIsOverheat != w.IsOverheat())
    {
      _cachedIsOverheat = w.IsOverheat();
      _overheatLabel.gameObject.SetActive(_cachedIsOverheat);
      _timeLabel.gameObject.SetActive(_cachedIsOverheat);
      _cross.gameObject.SetActive(!_cachedIsOverheat);
    }

    // Spread is doubled, taken as a fraction of the vertical FOV, converted to pixels and then
    // doubled again by /0.5. For example, 3° at FOV 60 on a 1080 screen gives 216. An overheated
    // weapon uses a fixed 300.
    var barSize = !_cachedIsOverheat ? w.GetSpreadAngle() * 2 / Scene.MainCamera.fieldOfView * UIUtil.ScreenHeight() / 0.5f : 300;
    _barSizeSmoothed = Mathf.Lerp(_barSizeSmoothed, barSize, Time.deltaTime * 10);

    var relScale = _barSizeSmoothed / UIUtil.GetWidth(_circleBar);
    _aim.localScale = new Vector3(relScale, relScale, 1f);

    _heatValue = Mathf.Lerp(_heatValue, Mathf.Clamp01(w.GetHeatFactor()), Time.deltaTime * 10);
    // Heat is scaled by 1.05. Threshold.x falls as heat rises, and sharpness.x ramps from 9 to 100
    // as adjusted heat goes from 0.6 to 0.7.
    var adjustedHeatValue = _heatValue * 1.05f;
    _threshold.x = 1 - adjustedHeatValue;
    _sharpness.x = Mathf.Lerp(9, 100, Mathf.Clamp01((adjustedHeatValue - 0.6f) * 10));

    // Threshold.y eases to 0.97 normally and to 0 while overheated.
    _threshold.y = Mathf.Lerp(_threshold.y, !_cachedIsOverheat ? 0.97f : 0, Time.deltaTime * 10);
    _sharpness.y = 100;

    _circleBar.material.SetVector("_Threshold", _threshold);
    _circleBar.material.SetVector("_Sharpness", _sharpness);

    if (_cachedIsOverheat)
    {
      _timeLabel.text = w.GetOverheatReduceTimeLeft().ToString("0.0");
    }
  }

  void OnWeaponShot(Character c)
  {
    _onShotAnimation.ForcePlay();
  }

  protected override void OnPlayerRegistered()
  {
    if (_player != null)
    {
      // The shot handler is tied to player registration so that it is removed from the same player
      // in OnPlayerUnregistered.
      _player.onWeaponShot += OnWeaponShot;
    }
  }

  protected override void OnPlayerUnregistered()
  {
    if (_player != null)
    {
      _player.onWeaponShot -= OnWeaponShot;
    }
  }
}
