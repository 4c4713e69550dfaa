/*
 * Drives the active pause HUD. A hidden ability button is built for each consumable shown in
 * active pause. Activating starts bullet time and moves those buttons out from the pause button in
 * an arc. Deactivating stops bullet time and plays every tween backwards, and the finish handler
 * then hides the buttons again. The pause button either toggles on click, or in hold mode
 * activates on press and, on release, fires the ability button under the touch before
 * deactivating. _activated keeps both paths from starting or stopping twice.
 */
using System.Collections.Generic;
using UnityEngine;


public sealed class HudActivePause : HudComponent
{
	private UIBaseButton _activateButton;
	private Transform _buttonGroup;
	private List<GameObject> _abilityButtons = new List<GameObject>();
	private bool _activated;

	private const float animationDuration = 0.3f;

	void Awake()
	{
		gameObject.SetActive(false);
		_activateButton = transform.Find("ActivePauseButton").GetComponent<UIBaseButton>();
		_activateButton.onClick += OnActivateButtonClick;
		UIEventListener.Get(_activateButton.gameObject).onPress += OnActivateButtonPress;
		UIEventListener.Get(_activateButton.gameObject).onDrag += OnActivateButtonDrag;

		_buttonGroup = new GameObject("Buttons").transform;
		transform.AddChild(_buttonGroup);
		_buttonGroup.Reset();
	}

	protected override void OnPlayerRegistered()
	{
		UpdateLayout();
	}

	/// <summary>
	/// Destroys the previous buttons first, so registering a player again does not stack
	/// duplicates.
	/// </summary>
	private void UpdateLayout()
	{
		foreach (var abilityButton in _abilityButtons) {
			Destroy(abilityButton);
		}
		_abilityButtons.Clear();

		foreach (var consumable in _player.consumables.consumables) {
			if (!consumable.IsShownInActivePause())
				continue;

			var abilityButton = Util.CreateGameObject("HudAbilityButton").GetComponent<HudAbilityButton>();
			abilityButton.Init(consumable);
			abilityButton.transform.SetParent(_buttonGroup);
			abilityButton.transform.Reset();
			abilityButton.transform.localPosition = _activateButton.transform.localPosition;
			abilityButton.gameObject.SetActive(false);

			// Deactivate runs before Consume, so using an ability stops bullet time and retracts
			// the buttons.
			abilityButton.onActivateAbility += () => {
				Deactivate();
				abilityButton.consumable.Consume();
			};

			_abilityButtons.Add(abilityButton.gameObject);
		}
	}

	private void Activate()
	{
		if (_activated)
			return;

		Main.Instance.TimeControl.RunBulletTime(10000);

		int i = 0;
		int n = _abilityButtons.Count;
		foreach (var button in _abilityButtons) {
			button.gameObject.SetActive(true);
			button.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);

			// Traced for n = 3: i = 0 gives dx = -190 - 95 - 50 = -335 and dy = 480; i = 1 gives
			// dx = -45 and dy = 640; i = 2 gives dx = 145 and dy = 480.
			var dx = (i - (n - 1) / 2) * 190 - 95 + (i < n / 2 ? -1 : 1) * 50;
			var rowCount = Mathf.CeilToInt(Mathf.Abs(i - (n - 1) * 0.5f));
			var dy = 640 - rowCount * 160;
			var offset = new Vector3(dx, dy, 0);

			TweenPosition.Begin(button, animationDuration, _activateButton.transform.localPosition + offset).from = _activateButton.transform.localPosition;
			TweenAlpha.Begin(button, animationDuration, 1).from = 0;
			var tween = TweenScale.Begin(button, animationDuration, Vector3.one);
			// A forward finish keeps the button shown; the reversed finish played by Deactivate
			// hides it.
			tween.onFinished = (tween_) => tween_.gameObject.SetActive(tween_.direction == AnimationOrTween.Direction.Forward);
			i++;
		}

		if (Main.Instance.RobocopSettings.LimitedActivePauseTime) {
			// Only with limited pause time. The fourth callback destroys this script when the
			// pause has already ended, and the last callback ends the pause.
			gameObject.AddComponent<RTMiniScript>().Charge(3, null, null, s => {
				if (!_activated)
					Destroy(s);
			}, s => Deactivate());
		}

		_activated = true;
	}

	private void Deactivate()
	{
		if (!_activated)
			return;

		Main.Instance.TimeControl.StopBulletTime();

		foreach (var button in _abilityButtons) {
			foreach (var tween in button.GetComponents<UITweener>()) {
				tween.Play(false);
			}
		}

		_activated = false;
	}

	void Toggle()
	{
		if (_activated) {
			Deactivate();
		}
		else {
			Activate();
		}
	}

	private void OnActivateButtonClick()
	{
		if (!Main.Instance.RobocopSettings.HoldToUseActivePause) {
			Toggle();
		}
	}

	private void OnActivateButtonPress(GameObject go, bool isPressed)
	{
		if (Main.Instance.RobocopSettings.HoldToUseActivePause) {
			if (isPressed) {
				Activate();
			}
			else if (!isPressed) {
				// Either consume the ability if the currently pressed button is an ability button or just deactivate
				var touch = UICamera.currentTouch;
				if (touch != null && touch.current != null) {
					var abilityButton = touch.current.GetComponent<HudAbilityButton>();
					if (abilityButton != null) {
						abilityButton.ActivateAbility();
					}
				}
				// Harmless after an ability fired: its handler already deactivated, so this call
				// returns at the guard.
				Deactivate();
			}
		}
	}

	private void OnActivateButtonDrag(GameObject go, Vector2 delta)
	{
		// If the user is dragging, highlight the pressed button if it is an ability button
		var touch = UICamera.currentTouch;
		if (touch != null && touch.current != null) {
			var abilityButton = touch.current.GetComponent<HudAbilityButton>();
			if (abilityButton != null) {
				TweenColor.Begin(abilityButton.gameObject, 0.2f, Color.cyan);
			}
		}
	}
}
