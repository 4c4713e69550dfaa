/*
 * Each frame, shows the registered player's health as a bar fill and a rounded number. Below a
 * third of health, the bar pulses and a low-health color correction is driven on the scene post
 * effects. The label is rewritten only when the health value changes.
 */
using UnityEngine;

public sealed class HudHealthBar : HudComponent
{
  UIProgressBarWithBack _bar;
  UILabel _label;
  UIAnimationColor _barAnimation;
  float _blinkTime;
  float _healthCached = -1f;

  void Awake()
  {
    Util.GetComponent(this, ref _bar, "Bar");
    Util.GetComponent(this, ref _label, "Label");
    Util.GetComponent(this, ref _barAnimation, "Bar/Bar");
    // Starting at −π/2 makes sin equal −1, so each low-health episode begins with blink at 0 and a
    // fully opaque bar.
    _blinkTime = -Mathf.PI / 2;
  }

  void Start()
  {
    RefreshLayout();
  }

  public override void OnLayout()
  {
    RefreshLayout();
  }

  public void RefreshLayout()
  {
  }

  void Update()
  {
    if (_player == null) return;

    var h = Mathf.Max(0, _player.health);
    // A dead player shows an empty bar whatever health reads, and negative health is clamped to 0
    // before dividing by healthTotal.
    var progress = !_player.IsAlive() ? 0f : h / _player.healthTotal;

    _bar.progressValue = progress;
    var alphaFactor = 1f - (Mathf.InverseLerp(0.33f, 0.33f + 0.2f, progress));
    var alpha = Mathf.Lerp(0.5f, 1f, alphaFactor);

    // low blood alpha update
    var cycle = (int)((_blinkTime + Mathf.PI / 2) / (2 * Mathf.PI));
    // The cycle computed above counts whole blink periods since low health began. At 4π rad/s
    // there are two periods per second.
    var blink = (Mathf.Sin(_blinkTime) + 1) / 2;
    var isLow = progress < 0.33f;
    if (isLow)
    {
      _blinkTime += Time.deltaTime * Mathf.PI * 4;
      alpha = Mathf.Lerp(alpha, 0.5f, blink);
      // The color correction follows the blink for periods 0–2 of every 7 and is 0 for periods
      // 3–6. For example, after 1.5 s the cycle count is 3, so the effect is off.
      Scene.PostEffects.SetLowHealthColorCorrectionFactor(!isLow || cycle % 7 >= 3 ? 0 : blink);
    }
    else
    {
      // Resetting here means every new drop below a third restarts the blink phase and the
      // 7-period pattern.
      _blinkTime = -Mathf.PI / 2;
      alpha = 1f;
      Scene.PostEffects.SetLowHealthColorCorrectionFactor(0);
    }

    _bar.bar.alpha = alpha;

    // active label
    if (h != _healthCached)
    {
      // Because _healthCached starts at −1 and h is never negative, the label is written on the
      // first update.
      _label.text = Mathf.RoundToInt(h).ToString();
      _healthCached = h;
    }
  }

  public void SetBarAnimation(bool shouldAnimate)
  {
    // The animated child "Bar/Bar" may not be resolved, in which case the call does nothing.
    if (_barAnimation == null)
      return;

    if (shouldAnimate)
    {
      _barAnimation.looped = true;
      _barAnimation.loopsCount = -1;
      _barAnimation.Play();
    }
    else
    {
      _barAnimation.Stop();
    }
  }
}
