/*
 * Shows one consumable as a HUD ability button. Init sets the icon and hooks the click and press
 * events. ActivateAbility raises onActivateAbility and then tints the button cyan. In hold mode
 * only a release activates it; otherwise only a click does. Update fades the color back to white
 * or grey once the color tween has stopped.
 */
using System;
using UnityEngine;


public class HudAbilityButton : MonoBehaviour
{
	public Consumable consumable { get; private set; }

	public Action onActivateAbility;

	private UITexture _texture;
	private UIBaseButton _button;
	private bool _enabled;

	void Awake()
	{
		_texture = GetComponentInChildren<UITexture>();
		_button = GetComponent<UIBaseButton>();
	}

	/// <summary>
	/// Must run after Awake, because it uses the button and texture found there.
	/// </summary>
	public void Init(Consumable consumable_)
	{
		consumable = consumable_;
		_button.onClick += OnButtonClick;
		_button.onPress += OnButtonPress;
		_texture.mainTexture = consumable.hudIconTexture;
		_enabled = true;
	}

	private void OnButtonClick()
	{
		if (!Main.Instance.RobocopSettings.HoldToUseActivePause) {
			ActivateAbility();
		}
	}

	private void OnButtonPress(bool isPressed)
	{
		if (Main.Instance.RobocopSettings.HoldToUseActivePause && !isPressed) {
			ActivateAbility();
		}
	}

	public void ActivateAbility()
	{
		if (onActivateAbility != null)
			onActivateAbility();

		if (_enabled) {
			TweenColor.Begin(gameObject, 0.2f, Color.cyan);
		}
	}

	void OnEnable()
	{
		TweenColor.Begin(gameObject, 0, _enabled ? Color.white : Color.grey);
	}

	void Update()
	{
		var tweenColor = GetComponent<TweenColor>();
		// Ability color doesn't get updated when the button is disabled.
		// Explicitly specifying color values here.
		if (tweenColor != null && !tweenColor.enabled) {
			TweenColor.Begin(gameObject, 0.2f, _enabled ? Color.white : Color.grey);
		}
	}
}
