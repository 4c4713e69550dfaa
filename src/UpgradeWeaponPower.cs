/*
 * Drives a weapon-power requirement panel. Init records the current and required power, then shows
 * the locked presentation (negative-colored badge) or the unlocked one (positive-colored badge).
 * OnWeaponPowerUpgrade is then fed new power values; it either pulses the required-power label or
 * switches the panel to unlocked once. Init must run before OnWeaponPowerUpgrade, because it sets
 * the required power, the counters and the back-button callback.
 */
using System;
using UnityEngine;

public class UpgradeWeaponPower : MonoBehaviour
{
	public void Init(float currentPower, float requiredPower, Action backAction)
	{
		this._currentPower = currentPower;
		this._requiredPower = requiredPower;
		this._lockAnimationCounter = 0;
		this._unlockAnimationCounter = 0;
		this._missionUnlocked = false;
		// Each time the scale animation finishes, LockAnimationSequence runs. Because
		// PlayLockAnimation already ran it once, later finishes in the locked state only raise the
		// counter.
		this._scaleInfoAnimation.onFinish = new Action(this.LockAnimationSequence);
		if (this._currentPower < this._requiredPower)
		{
			this.PlayLockAnimation();
		}
		else
		{
			this.PlayUnlockAnimation();
			this._missionUnlocked = true;
		}
		// Back only works once the mission is unlocked, either here in Init or later through
		// OnWeaponPowerUpgrade.
		this._backButton.onClick = delegate()
		{
			if (this._currentPower >= this._requiredPower && this._missionUnlocked)
			{
				backAction();
			}
		};
	}

	/// <summary>
	/// Power that rises but is still short gets a highlight pulse. Reaching the requirement unlocks
	/// once. If power drops afterwards, the unlock flag stays set, but the back callback rechecks
	/// power.
	/// </summary>
	public void OnWeaponPowerUpgrade(float currentPower)
	{
		float previousPower = this._currentPower;
		this._currentPower = currentPower;
		if (this._currentPower < this._requiredPower && previousPower < this._currentPower)
		{
			this.HighlightRequiredPower();
		}
		else if (this._currentPower >= this._requiredPower && !this._missionUnlocked)
		{
			this.PlayUnlockAnimation();
			this._missionUnlocked = true;
		}
	}

	private void OnMissionUnlock()
	{
	}

	private void LockAnimationSequence()
	{
		// The typing and blink effects start only on the first call after Init.
		if (this._lockAnimationCounter == 0)
		{
			this._powerTitleLabel.GetComponent<UIAnimationTypingText>().Play();
			this._badgePowerLabel.GetComponent<UIAnimationTypingText>().Play();
			this._blinkAnimation.Play();
		}
		this._lockAnimationCounter++;
	}

	private void UnlockAnimationSequence()
	{
		if (this._unlockAnimationCounter == 0)
		{
			// Stops the locked-state blink before the unlocked effects and the highlight pulse
			// play.
			this._blinkAnimation.Stop();
			this._powerTitleLabel.GetComponent<UIAnimationTypingText>().Play();
			this._badgePowerLabel.GetComponent<UIAnimationTypingText>().Play();
			this._colorChangeAnimationBadge.Play();
			this._colorChangeAnimationBg.Play();
			this.HighlightRequiredPower();
		}
	}

	private void HighlightRequiredPower()
	{
		// Skips if an outline pulse is still running, so repeated upgrades don't stack tweens.
		if (TweenLabelOutline.IsRunning(this._badgePowerLabel.gameObject))
		{
			return;
		}
		// Fades the label over 0.25 s toward alpha 0.15, using a curve that rises to 1 at the
		// midpoint and returns to 0, so the label dips and recovers.
		TweenAlpha tweenAlpha = TweenAlpha.Begin(this._badgePowerLabel.gameObject, 0.25f, 0.15f);
		tweenAlpha.from = this._badgePowerLabel.color.a;
		tweenAlpha.animationCurve = new AnimationCurve(new Keyframe[]
		{
			new Keyframe(0f, 0f),
			new Keyframe(0.5f, 1f, 1f, 1f),
			new Keyframe(1f, 0f)
		});
		Color color = Util.SetA(this._badgePowerLabel.color, 0.2f);
		// A 0.35 s one-shot outline pulse in the label's color at alpha 0.2, with a curve that
		// also peaks at the midpoint.
		TweenLabelOutline tweenLabelOutline = TweenLabelOutline.Begin(this._badgePowerLabel.gameObject, 0.35f, new Vector2(50f, 0f), color, null);
		tweenLabelOutline.animationCurve = new AnimationCurve(new Keyframe[]
		{
			new Keyframe(0f, 0f),
			new Keyframe(0.5f, 1f),
			new Keyframe(1f, 0f)
		});
		tweenLabelOutline.style = UITweener.Style.Once;
		tweenLabelOutline.method = UITweener.Method.EaseOut;
	}

	private void PlayLockAnimation()
	{
		this._powerTitleLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_attack_required");
		// The locked state uses the negative color for the badge and border, but the required
		// power is written in normal text color.
		this._badge.color = Main.Instance.Nui.colors.fontNegative;
		this._badgeBorder.color = Main.Instance.Nui.colors.fontNegative;
		this._badgeBorder.alpha = 0.398f;
		this._badgePowerLabel.text = this._requiredPower.ToString();
		this._badgePowerLabel.color = Main.Instance.Nui.colors.fontText;
		this.LockAnimationSequence();
	}

	private void PlayUnlockAnimation()
	{
		this._powerTitleLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_mission_unlocked");
		// The unlocked state uses the positive color for the badge, the border and the
		// required-power text.
		this._badge.color = Main.Instance.Nui.colors.fontPositive;
		this._badgeBorder.color = Main.Instance.Nui.colors.fontPositive;
		this._badgeBorder.alpha = 0.398f;
		this._badgePowerLabel.text = this._requiredPower.ToString();
		this._badgePowerLabel.color = Main.Instance.Nui.colors.fontPositive;
		this.UnlockAnimationSequence();
	}

	[SerializeField]
	private UILabel _powerTitleLabel;

	[SerializeField]
	private UILabel _badgePowerLabel;

	[SerializeField]
	private GameObject _powerIcon;

	[SerializeField]
	private UISprite _badge;

	[SerializeField]
	private UISprite _badgeBorder;

	[SerializeField]
	private UIBaseButton _backButton;

	[SerializeField]
	private UIAnimation _blinkAnimation;

	[SerializeField]
	private UIAnimation _scaleInfoAnimation;

	[SerializeField]
	private UIAnimation _powerTitleLabelAnimation;

	[SerializeField]
	private UIAnimation _colorChangeAnimationBadge;

	[SerializeField]
	private UIAnimation _colorChangeAnimationBg;

	[SerializeField]
	private UIAnimation _colorChangeAnimationText;

	private float _currentPower;

	private float _requiredPower;

	private int _lockAnimationCounter;

	private int _unlockAnimationCounter;

	private bool _missionUnlocked;
}
