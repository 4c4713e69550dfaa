/*
 * Popup with details about a VIP event. It is never cached, plays a notification sound when shown
 * and fills two labels with localized texts.
 */
using Zenmetor.SoundManager;

public class PVEEventsError : NUIPopup
{
	public UILabel mTitle1;

	public UILabel mTitle5;

	public UIMainButton mButton;

	public static bool _isPVEDetailsPopup;

	public bool UseAnimation
	{
		get;
		set;
	}

	public static PVEEventsError Open()
	{
		return NUIWindow.Open<PVEEventsError>();
	}

	public override bool IsCached()
	{
		return false;
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		// Checks SoundManager.Instance for null before asking it for the effect.
		if (SoundManager.Instance != null)
		{
			ISoundEffect effect = SoundManager.Instance.GetEffect("notification");
			if (effect != null)
			{
				effect.Play();
				effect.Dispose();
			}
		}
		mTitle1.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_vip_event_details");
		// The message includes the hard-currency icon text from UIUtil.FormatCurrencyIconFromFont.
		mTitle5.text = Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_earn_exclusive_prizes", UIUtil.FormatCurrencyIconFromFont("hard"));
	}
}
