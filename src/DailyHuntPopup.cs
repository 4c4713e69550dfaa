/*
 * Shows a Daily Hunt weapon offer with one or two buttons. Init hides each button whose text is
 * empty, and the presence of a second button switches the layout. Two buttons sit side by side at
 * 350 wide, with a price block and sale badge. One button is centered at 755 wide, with the
 * experimental label. SetPower and SetTier fill in the weapon's power and tier icon.
 */
using UnityEngine;

public class DailyHuntPopup : NUIPopup
{
	public UIPopupTitle Title;
	public UILabel TextLabel;
	public UIMainButton Button1;
	public UIMainButton Button2;
	public UITexture WeaponTexture;
	public UISprite TierIcon;
	public UILabel PowerLabel;
	public UILabel ExperimentalLabel;
	public GameObject PricesBlock;
	public UILabel PriceHardLabel;
	public GameObject SaleBlock;
	public UILabel PriceHardPrevLabel;
	public UISprite SaleLine;
	public UILabel SaleLabel;

	public static DailyHuntPopup Open()
	{
		return NUIWindow.Open<DailyHuntPopup>();
	}

	private void Awake()
	{
		Button1.pressSound = "generic_button_tap";
		Button2.pressSound = "generic_button_tap";
	}

	public void Init(string title, string text, WeaponShopItem weapon, string buttonText, UIMainButton.Style buttonStyle, System.Action onClick)
	{
		// The one-button form passes an empty second text and zero discount, which selects the
		// single-button layout.
		Init(title, text, weapon, buttonText, buttonStyle, onClick, string.Empty, UIMainButton.Style.Disabled, null, 0f);

	}

	public void Init(string title, string text, WeaponShopItem weapon, string buttonText1, UIMainButton.Style buttonStyle1, System.Action onClick1, string buttonText2, UIMainButton.Style buttonStyle2, System.Action onClick2, float discount)
	{
		Title.SetText(title);
		TextLabel.text = text;

		Button1.gameObject.SetActive(!string.IsNullOrEmpty(buttonText1));
		if (Button1.gameObject.activeSelf)
		{
			Button1.SetText(buttonText1);
			Button1.SetStyle(buttonStyle1);
			Button1.onClick = onClick1;
            Util.SetLocalX (Button1.transform, -200);
            Button1.SetWidth(350);
		}

		Button2.gameObject.SetActive(!string.IsNullOrEmpty(buttonText2));
        if (Button2.gameObject.activeSelf)
        {
            Button2.SetText(buttonText2);
            Button2.SetStyle(buttonStyle2);
            Button2.onClick = onClick2;
            // In the two-button layout only Button2 closes the popup; Button1 runs just onClick1.
            Button2.onClick += Close;
            Util.SetLocalX(Button2.transform, 200);
            Button2.SetWidth(350);
        }
        else
        {
            // This branch runs whenever Button2 is hidden, even if Button1 is hidden too, and
            // Button1 then closes the popup after onClick1.
            Button1.onClick += Close;
            Util.SetLocalX(Button1.transform, 0);
            Button1.SetWidth(755);
        }

        SetPower(weapon.attackPower);
        SetTier(weapon.tier);

        ExperimentalLabel.gameObject.SetActive(string.IsNullOrEmpty(buttonText2));

		WeaponTexture.mainTexture = weapon.imageTexture;
        //Make all the Daily Hunt popups render in the same spot.
        Util.SetLocalY (WeaponTexture.transform, !string.IsNullOrEmpty (buttonText2) ? 40 : 0);

        PricesBlock.SetActive(!string.IsNullOrEmpty(buttonText2));
        if (!string.IsNullOrEmpty(buttonText2))
        {
            // Discount is a fraction. For example, 0.25 shows 25%, and with a base price of 100
            // the current price is (int)(100 * 0.75) = 75 while the old price stays 100. The sale
            // badge shows only when discount is above 0.
            SaleLabel.text = Singleton<HdLocalizationManager>.Instance.LocalizeFormat("Sale!\n{0}%", (int)(100 * discount));
            PriceHardLabel.text = UIUtil.FormatCurrencyString((int)(weapon.basePrice * (1f - discount)), weapon.currency);
            PriceHardPrevLabel.text = UIUtil.FormatCurrencyString(weapon.basePrice, weapon.currency);
            SaleBlock.SetActive(discount > 0f);
        }
	}

	public void SetPower(float power)
	{
        PowerLabel.text = Singleton<HdLocalizationManager>.Instance.LocalizeFormat("POWER: {0}", UIUtil.FpSymbol + power);
	}

	public void SetTier(int tier)
	{
        // A negative tier hides the icon, but SetupTierIcon still receives it.
        TierIcon.gameObject.SetActive(tier >= 0);
        UIUtil.SetupTierIcon(TierIcon, tier);
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        Zenmetor.SoundManager.ISoundEffect popupSound = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("notification");
        if (popupSound != null)
        {
            popupSound.Play();
            (popupSound as System.IDisposable).Dispose();
        }
    }
}
