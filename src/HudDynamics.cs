/*
 * Moves a set of HUD transforms away from their rest positions every frame by adding three
 * offsets: a damage push outward from screen center, a sway driven by the scene camera's rotation
 * speed, and a slide-in when the HUD appears. Each object's rest local position and its direction
 * from viewport center are captured once, when it is added. Update rebuilds localPosition from
 * that rest position each frame, so the offsets never accumulate. PlayDamage and PlayAppear only
 * reset the factors and timers that Update reads, and the whole effect is skipped when the
 * simplified HUD quality setting is on.
 */
using System.Collections.Generic;
using UnityEngine;

public class HudDynamics : HudComponent
{
  public Transform[] dynamicObjects;
  public AnimationCurve explosionCurve;
  public float explosionMaxShift = 100f;
  public float explosionDuration = 1f;
  public float explosionPercentAfterCanRestart = 0.23f;
  public float intertiaFactor = 1f;
  public float intertiaDamping = 10f;
  public float appearDuration = 3f;
  public float appearDelay = 3f;
  bool _initialized;
  List<DynamicObject> _objects = new List<DynamicObject>(8);
  float _explosionFactor;
  float _explosionTime;
  Vector2 _rotationSpeedSmoothed = Vector2.zero;
  CountdownTimer _appearTimer = new CountdownTimer();

  public Vector2 intertiaShift { get; set; }

  void Start()
  {
    Init();
  }

  public void Init()
  {
    // Guards against registering the inspector objects twice, since Init can be called from
    // outside as well as from Start.
    if (_initialized) return;

    _initialized = true;
    foreach (var t in dynamicObjects)
      AddDynamicObject(t);
  }

  public void AddDynamicObject(Transform t)
  {
    var o = new DynamicObject();
    o.obj = t;
    o.localPos = t.localPosition;

    // The direction is taken once from the current world position. It stays fixed even if the
    // object later moves, and an object exactly at viewport center gets a zero direction and so
    // never shifts.
    var viewportPos = Main.Instance.Nui.uiCamera.cachedCamera.WorldToViewportPoint(t.position);
    viewportPos -= new Vector3(0.5f, 0.5f, 0f);
    viewportPos.z = 0f;
    o.dirFromCenter = viewportPos.normalized;

    _objects.Add(o);
  }

  Vector3 GetExplosionShift(DynamicObject o)
  {
    // Curve input is elapsed time over duration. With explosionTime 0.5, duration 1, factor 0.8
    // and maxShift 100, the push is curve(0.5) × 80 along dirFromCenter.
    var factor = explosionCurve.Evaluate(_explosionTime / explosionDuration) * _explosionFactor * explosionMaxShift;
    var shift = o.dirFromCenter * factor;
    return shift;
  }

  Vector3 GetAppearAnimationShift(DynamicObject o)
  {
    // The factor stays 0 for the whole appearDelay and then rises to 1 over appearDuration. The
    // offset scales 350 by (1 − expOut(factor)).
    var factor = Mathf.Clamp01((_appearTimer.PastTime() - appearDelay) / appearDuration);
    var shift = (1f - Interpolators.expOut(factor)) * 350f;
    return o.dirFromCenter * shift;
  }

  Vector3 GetIntertiaShift(DynamicObject o)
  {
    // Vertical rotation speed moves the HUD vertically and horizontal speed moves it horizontally
    // in the opposite sense. For example, speed (0, 90) with factor 1 gives a shift of (−90, 0).
    var shift = new Vector3(-_rotationSpeedSmoothed.y * intertiaFactor, _rotationSpeedSmoothed.x * intertiaFactor);
    return shift;
  }

  void Update()
  {
    if (Main.Instance.QualitySetter.simplifiedHudUI)
      return;

    _explosionTime += Time.deltaTime;

    var speed = Scene.Exists() && Scene.Camera != null && Scene.Camera.enabled ? Vector2.ClampMagnitude(Scene.Camera._currentRotationSpeed, 180f) : Vector2.zero;
    // Speed is capped at magnitude 180 and then eased toward. At 60 fps with damping 10, each
    // frame covers about 16% of the remaining gap.
    _rotationSpeedSmoothed = Vector2.Lerp(_rotationSpeedSmoothed, speed, Time.deltaTime * intertiaDamping);

    for (int i = 0; i < _objects.Count; i++)
    {
      var o = _objects[i];
      o.obj.localPosition = o.localPos + GetExplosionShift(o) + GetIntertiaShift(o);
      if (_appearTimer.IsRunning())
        o.obj.localPosition += GetAppearAnimationShift(o);
    }
  }

  public void PlayDamage(float factor)
  {
    // With duration 1 and percent 0.23, a new hit restarts the push only after 0.23 s, unless it
    // is more than 1.5× stronger. For example, a running factor of 0.4 is overridden only by a
    // factor above 0.6.
    var canRestart = _explosionTime > explosionDuration * explosionPercentAfterCanRestart;
    var newFactorBigger = factor > _explosionFactor * 1.5f;
    if (canRestart || newFactorBigger)
    {
      _explosionFactor = factor;
      _explosionTime = 0f;
    }
  }

  public void PlayAppear()
  {
    // The timer spans delay plus duration, so Update applies the appear offset only during that
    // window.
    _appearTimer.Run(appearDuration + appearDelay);
  }

  struct DynamicObject
  {
    public Transform obj;
    public Vector3 localPos;
    public Vector3 dirFromCenter;
  }
}
