/*
 * Lets the player type a promo code and redeem it once against the codes in the game data.
 * OnActivate builds the title, an upper-casing input field and an enter button wired to
 * CheckEnterCode. CheckEnterCode looks the code up, shows the result and, on success, records the
 * code and credits each currency it grants.
 */
using System;
using System.Collections.Generic;
using Zenmetor.Localization;

public class MGMCodePopup : BasePopup
{
	UIInput _input;
	List<MGMCode> _allCodes;
	
    public static MGMCodePopup Open()
    {
        return NUIWindow.Open<MGMCodePopup>((string)null);
    }
	

    protected override void OnActivate()
    {
        base.OnActivate();
		
		Util.SetLocalY(transform, 91);
		UIUtil.SetSize(_background, 1100, 600);
		
		UILabel label = AttachLabel(46, 900);
		SetZOrder(label, -1);
		LayoutAbsolute(label, UIAnchorCustom.Side.Top, 0, -100, _background);
		label.text = Singleton<HdLocalizationManager>.Instance.Localize("ENTER THE PROMO CODE");
		
        _input = AttachPrefab<UIInput>("InputText", transform);
        SetZOrder(_input, -2);
        LayoutAbsolute(_input, UIAnchorCustom.Side.Top, 0f, -250, _background);
		_input.validator = new UIInput.Validator(this.InputValidator);
		_input.selected = true;
		
        UISimpleButton button = AttachPrefab<UISimpleButton>("PopupButton", transform);
        SetZOrder(button, -1);
        LayoutAbsolute(button, UIAnchorCustom.Side.Bottom, 0, 150, _background);
        button.onClick = CheckEnterCode;
        button.SetText(Singleton<HdLocalizationManager>.Instance.Localize("ENTER"));
		
		_allCodes = Main.Instance.Data.mgmCodes.codes;
    }
	
	/// <summary>
	/// Upper-cases each typed character, so typing a gives A.
	/// </summary>
	char InputValidator(string currentText, char nextChar)
	{
		return nextChar.ToString().ToUpper().ToCharArray()[0];
	}

	
    protected override void OnDeactivate()
    {
        base.OnDeactivate();
    }
	
	void CheckEnterCode()
	{
		_input.text = _input.text.ToUpper();
		bool inputRight = false;
		MGMCode code = null;
		// Matching compares the input and each id in upper case, so abc12 matches an id stored as
		// Abc12; a code already in the player's list counts as wrong, so each code pays out once
		// per player.
		if(_allCodes != null && _input.text != string.Empty)
		{
			code = _allCodes.Find(candidate => {return candidate.id.ToUpper() == _input.text;});
			if(code != null && !Main.Instance.PlayerInfo.mgmCodes.HasCode(code.id.ToUpper()))
			{
				inputRight = true;
			}
		}
		
		if(inputRight)
		{
			string message = Singleton<HdLocalizationManager>.Instance.Localize("YOU HAVE RECIEVED:");
			// Only currencies with an amount above zero are listed in the message and credited
			// below.
			if(code.sc > 0)
			{
				message += "\n" + UIUtil.FormatScCurrencyString(code.sc, true);
			}
			if (code.hc > 0)
			{
				message += "\n" + UIUtil.FormatHcCurrencyString(code.hc, true);
			}
			if (code.rp > 0)
			{
				message += "\n" + UIUtil.FormatRpCurrencyString(code.rp, true);
			}
			Main.Instance.Nui.ShowInfoPopup(Singleton<HdLocalizationManager>.Instance.Localize("CONGRATULATIONS!"), message, false);
			Main.Instance.PlayerInfo.mgmCodes.AddCode(code.id.ToUpper());
			
			StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
			if(code.rp > 0)
			{
				stats.EarnMoney("rp", code.rp, "MGMCode", "Reward");
			}
            if (code.sc > 0)
            {
				stats.EarnMoney("soft", code.sc, "MGMCode", "Reward");
            }
			if (code.hc > 0)
			{
				stats.EarnMoney("hard", code.hc, "MGMCode", "Reward");
			}
		}
		else
		{
			// Unknown, empty and already redeemed codes all get the same message.
			Main.Instance.Nui.ShowInfoPopup(string.Empty, Singleton<HdLocalizationManager>.Instance.Localize("THE CODE IS WRONG!"), false);
		}
	}
}
