/*
 * Drives the heart-pulse widgets and the heart's status animations. Awake resolves the pulse
 * textures, four animations, the damage feedback and HudTouch from child paths. Init runs once: it
 * hides both pulses, sets the heart to red and replays the controlling animation on each
 * directional-zone press. The heart colour doubles as state, so SetLootAccess only switches
 * between red and blue while the heart shows one of those two colours. PlayDamage scales a yellow
 * pulse by the hit intensity.
 */
using UnityEngine;

public class HudDynamics : HudComponent
{
    private static Color PULSE_NORMAL = Color.red;
    private static Color PULSE_DAMAGED = Color.yellow;
    private static Color PULSE_HACK = Color.blue;
    private static Vector3 PULSE_DAMAGE_SCALE = new Vector3(20, 17.8f, 1);

    private UITexture _pulseHeart;
    private UITexture _pulseDamage;

    private UIAnimation _animThreat;
    private UIAnimation _animLooking;
    private UIAnimation _animAiming;
    private UIAnimation _animaControlling;

    private HudDamageFeedback _damageFeedback;
    private HudHealthBar _healthBar;
    private HudTouch _hudTouch;

    private bool _initialized;

    public void Init()
    {
        // HudScreen calls Init on every visibility-controller lookup, so this guard keeps the
        // zone-press handler from being subscribed more than once.
        if (_initialized)
        {
            return;
        }

        _initialized = true;

        // Both pulses start hidden until a pulse is played; the heart starts in its NORMAL state
        // colour.
        _pulseHeart.enabled = false;
        _pulseDamage.enabled = false;

        _pulseHeart.SetWhite();
        _pulseDamage.SetWhite();
        _pulseHeart.color = PULSE_NORMAL;

        _hudTouch.OnDirectionalZonePressed += OnDirectionalZonePressed;

        _healthBar = Util.FindFirstObjectOfType<HudHealthBar>();
    }

    private void Awake()
    {
        GetComponent(out _pulseHeart, "Pulse/Heart");
        GetComponent(out _pulseDamage, "Pulse/Damage");
        GetComponent(out _animThreat, "Pulse/Heart/ThreatWarning");
        GetComponent(out _animLooking, "Pulse/Heart/Looking");
        GetComponent(out _animAiming, "Pulse/Heart/Aiming");
        GetComponent(out _animaControlling, "Pulse/Heart/Controlling");

        GetComponent(out _damageFeedback, "Center/DamageFeedback");

        GetComponent(out _hudTouch);
    }

    public void PlayDamage(float intensity)
    {
        // Intensity 0.5 gives scale (30, 26.7, 1), a second vector of 1.5 on every axis and a last
        // argument of 0.75; intensity 0 leaves the base scale, 1 and 0.5.
        PlayPulse(_pulseDamage, PULSE_DAMAGE_SCALE * (1f + intensity), Vector3.one * (1f + intensity), PULSE_DAMAGED, 0.5f + intensity * 0.5f);
    }

    public void PlayAppear()
    {
        _animaControlling.Play();
    }

    public void SetLootAccess(GameObject go)
    {
        if (_pulseHeart.color != PULSE_NORMAL && _pulseHeart.color != PULSE_HACK)
        {
            return;
        }

        if (go == null)
        {
            _pulseHeart.color = PULSE_NORMAL;
        }
        else
        {
            _pulseHeart.color = PULSE_HACK;
        }
    }

    public void PlayThreat(bool active)
    {
    }

    public void OnDirectionalZonePressed(Vector2 position)
    {
        if (!_animaControlling.isPlaying)
        {
            _animaControlling.Play();
        }
    }
}
