/*
 * Shows a yes/no popup for when the player lacks currency, built from the "NoCurrencyPopup" prefab
 * placed over the base popup. OnActivate attaches the prefab to mPopupWindow. Each Init overload
 * then looks up the buttons and labels inside mPopupWindow, so Init relies on activation having
 * already run. ActivateSpecOpButton uses the components Init found to show an optional third
 * button that leads to the missions screen. OnDeactivate restores the base visuals and hides that
 * third button again.
 */
using System;
using Zenmetor.SoundManager;

public class NotEnoughCurrencyPopup : BasePopup
{
	private UIPanel mPopupWindow;

	private UILabel mTitle;

	private UILabel mHintText;

	private UILabel mPrice;

	private UISprite mCurrencyIcon;

	private UIMainButton mConfirmButton;

	private UIMainButton mCancelButton;

	private UIMainButton mSpecOpButton;

	public static NotEnoughCurrencyPopup Open()
	{
		return NUIWindow.Open<NotEnoughCurrencyPopup>(null);
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		// Turns off the base popup's background and inner fill while the prefab is shown.
		// OnDeactivate switches both back on.
		base.closeButtonEnabled = false;
		UIUtil.SetActive(_background, false);
		UIUtil.SetActive(mInnerFill, false);
		mPopupWindow = AttachPrefab<UIPanel>("NoCurrencyPopup", base.transform);
		SetZOrder(mPopupWindow, -1);
		LayoutAbsolute(mPopupWindow, UIAnchorCustom.Side.Center, 0f, 0f, _background);
		// The effect is disposed right after Play is called, and is skipped when no "notification"
		// effect is returned.
		ISoundEffect effect = SoundManager.Instance.GetEffect("notification");
		if (effect != null)
		{
			effect.Play();
			effect.Dispose();
		}
	}

	protected override void OnDeactivate()
	{
		base.OnDeactivate();
		UIUtil.SetActive(_background, true);
		UIUtil.SetActive(mInnerFill, true);
		// Hides the third button so the next showing starts without it unless ActivateSpecOpButton
		// is called again.
		mSpecOpButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Sets fixed localized Yes/No texts and the go-to-shop message. Unlike the other overload, it
	/// leaves mHintText untouched and adds no Close handler, so the popup closes only if the given
	/// actions close it.
	/// </summary>
	public virtual void Init(string price, Action confirmAction, Action cancelAction)
	{
		Util.GetComponent<UIMainButton>(mPopupWindow, out mCancelButton, "CancelButton");
		Util.GetComponent<UIMainButton>(mPopupWindow, out mConfirmButton, "ConfirmButton");
		Util.GetComponent<UIMainButton>(mPopupWindow, out mSpecOpButton, "SpecOpButton");
		mSpecOpButton.gameObject.SetActive(false);
		Util.GetComponent<UILabel>(mPopupWindow, out mTitle, "Message");
		Util.GetComponent<UILabel>(mPopupWindow, out mHintText, "HintText");
		AddButton(mConfirmButton, Singleton<HdLocalizationManager>.Instance.Localize("loc_yes"), UIMainButton.Style.Positive, confirmAction);
		AddButton(mCancelButton, Singleton<HdLocalizationManager>.Instance.Localize("loc_no"), UIMainButton.Style.Negative, cancelAction);
		mTitle.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_not_enough_currency_goto_shop");
	}

	/// <summary>
	/// Sets caller-chosen message and button texts. An empty button text hides that button through
	/// AddButton. Close is appended after each action, so a click runs the caller's action first
	/// and then closes the popup. If an action is null, the button only closes the popup.
	/// </summary>
	public virtual void Init(string text, string buttonText1, string buttonText2, UIMainButton.Style buttonStyle1, UIMainButton.Style buttonStyle2, Action onClick1, Action onClick2)
	{
		Util.GetComponent<UIMainButton>(mPopupWindow, out mCancelButton, "CancelButton");
		Util.GetComponent<UIMainButton>(mPopupWindow, out mConfirmButton, "ConfirmButton");
		Util.GetComponent<UIMainButton>(mPopupWindow, out mSpecOpButton, "SpecOpButton");
		mSpecOpButton.gameObject.SetActive(false);
		Util.GetComponent<UILabel>(mPopupWindow, out mTitle, "Message");
		Util.GetComponent<UILabel>(mPopupWindow, out mHintText, "HintText");
		mHintText.text = string.Empty;
		AddButton(mConfirmButton, buttonText1, buttonStyle1, onClick1);
		AddButton(mCancelButton, buttonText2, buttonStyle2, onClick2);
		mConfirmButton.onClick += Close;
		mCancelButton.onClick += Close;
		mTitle.text = text;
	}

	private void AddButton(UIMainButton button, string text, UIMainButton.Style style, Action action)
	{
		// Null or empty text hides the button and returns before its handler is reset, so any old
		// onClick stays attached to the hidden button.
		if (string.IsNullOrEmpty(text))
		{
			button.gameObject.SetActive(false);
			return;
		}
		button.gameObject.SetActive(true);
		button.SetText(text);
		// Clears any handler left on this reused button. With a null action the button keeps no
		// handler here.
		button.onClick = null;
		button.SetStyle(style);
		button.FitSizeToText();
		if (action != null)
		{
			button.onClick = action;
		}
		button.PlayAppearAnimation(0.2f);
		button.pressSound = "generic_button_tap";
	}

	/// <summary>
	/// Needs an Init call first, because it uses mSpecOpButton, mHintText and the other buttons
	/// found there. Until the stats flag is set, a tutorial tip points at the third button and
	/// Yes/No stay disabled, so that button is the only way forward.
	/// </summary>
	public void ActivateSpecOpButton(NUIPopup _parentPopup)
	{
		mSpecOpButton.SetText(Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_spec_op"));
		mHintText.text = Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_get_in_spec_ops", UIUtil.FormatCurrencyIconFromFont("rp"));
		mSpecOpButton.gameObject.SetActive(true);
		mSpecOpButton.SetStyle(UIMainButton.Style.ThirdCurrency);
		mSpecOpButton.onClick = delegate
		{
			onSpecOpButtonPressed(_parentPopup);
		};
		mSpecOpButton.PlayAppearAnimation(0.2f);
		mSpecOpButton.pressSound = "generic_button_tap";
		if (!Main.Instance.PlayerInfo.stats.thirdCurrecyToSpecOpsTutorialShown)
		{
			Main.Instance.Tutorial.tip.SetTarget(mSpecOpButton.transform, TutorialTip.Side.Top);
			mCancelButton.isDisabled = true;
			mConfirmButton.isDisabled = true;
		}
	}

	/// <summary>
	/// When the stats flag is not yet set, pressing this button restores the Yes/No buttons, hides
	/// the tip and sets the flag so the tutorial path runs once. It then closes the parent popup
	/// (if one was given) and this popup before opening the missions screen with IgnoreArnoldTrial
	/// set.
	/// </summary>
	private void onSpecOpButtonPressed(NUIPopup _parentPopup)
	{
		if (!Main.Instance.PlayerInfo.stats.thirdCurrecyToSpecOpsTutorialShown)
		{
			Main.Instance.Tutorial.tip.Hide();
			mCancelButton.isDisabled = false;
			mConfirmButton.isDisabled = false;
			Main.Instance.PlayerInfo.stats.thirdCurrecyToSpecOpsTutorialShown = true;
		}
		if (_parentPopup != null)
		{
			_parentPopup.Close();
		}
		Close();
		MissionsScreen.IgnoreArnoldTrial = true;
		Main.Instance.Nui.OpenMissionsScreenSelectLTM();
	}

	/// <summary>
	/// Both getters return null until Init has looked the buttons up.
	/// </summary>
	public UIMainButton GetConfirmButton()
	{
		return mConfirmButton;
	}

	public UIMainButton GetCancelButton()
	{
		return mCancelButton;
	}
}
