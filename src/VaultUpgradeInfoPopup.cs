/*
 * Shows what a vault upgrade grants and lets the player claim it. Callers use Open and then Init,
 * which fills three labels from perk values and installs the continue handler.
 */
using UnityEngine;
public class VaultUpgradeInfoPopup : NUIPopup
{
	#region Data Fields

	[SerializeField]
	private UIMainButton continueButton;
	[SerializeField]
	private UILabel vaultSizeLabel;
	[SerializeField]
	private UILabel supplySizeLabel;
	[SerializeField]
	private UILabel plasmaPerHourLabel;

	#endregion //Data fields

	#region properties
	#endregion //properties

	#region events and delegates
	#endregion //events and delegates

	#region Functions

	public static VaultUpgradeInfoPopup Open()
	{
		VaultUpgradeInfoPopup window = NUIWindow.Open<VaultUpgradeInfoPopup>();

		return window;
	}

	public void Init(BaseDefenseUpgradeNode upgradeNode, System.Action onPurchaseSucessfull)
	{
		IPerk perk = Main.Instance.perkManager.GetPerk(PerkPropsTableData.ePerkTypes.BANK_VAULT_LIMIT, true);
		if (perk != null && perk is PerkBankVaultLimit)
		{
			// The shown vault size is the configured starting value plus the perk's bonus, e.g.
			// 1000 + 500 shows 1500. If the perk is missing or of another type, the label keeps
			// its previous text.
			int baseLimit = Main.Instance.Data.common.bankVaultInitialValue + (perk as PerkBankVaultLimit).GetBankVaultLimitValue();
			vaultSizeLabel.text = baseLimit.ToString();
		}

		perk = Main.Instance.perkManager.GetPerk(PerkPropsTableData.ePerkTypes.CURRENCY_3C_SUPPLY_LIMIT, false);
		if (perk != null && perk is Perk3CVaultSize)
		{
			int limitIncrease = (perk as Perk3CVaultSize).GetVaultIncrement();
			supplySizeLabel.text = limitIncrease.ToString();
		}

		perk = Main.Instance.perkManager.GetPerk(PerkPropsTableData.ePerkTypes.CURRENCY_3C_SUPPLY_FILL_RATE, false);
		if (perk != null && perk is Perk3CVaultRefillRate)
		{
			int refillIncrease = (perk as Perk3CVaultRefillRate).GetVaultRefillIncrement();
			plasmaPerHourLabel.text = refillIncrease.ToString();
		}

		// This assignment replaces any earlier handler. The node is given only if it has not been
		// rewarded yet, and then the callback runs and the popup closes.
		this.continueButton.onClick = delegate()
		{
			if (upgradeNode != null && !upgradeNode.IsRewardedAlready())
				upgradeNode.Give();

			if (onPurchaseSucessfull != null)
				onPurchaseSucessfull();

			this.Close();

		};
	}
	#endregion //Functions
}
