/*
 * A plate for a weapon shop item that shows "equipped" or "owned" in the soft-price label before
 * the base refresh runs.
 */
using UnityEngine;

public class WeaponShopItemPlate : CommonShopItemPlate
{
	private UILabel _powerLabel;

	public WeaponShopItem item { get; private set; }

	protected override void Awake()
	{
		base.Awake();
	}

	public override void Init(BaseShopItem item)
	{
		this.item = item as WeaponShopItem;
		base.Init(item);
	}

	public override void RefreshState()
	{
		// Equipped is checked first, so a weapon that is both bought and equipped shows as
		// equipped.
		if (item.IsEquipped())
		{
			priceSoftLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_equipped");
		}
		else if (item.IsBought())
		{
			priceSoftLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_owned");
		}
		else
		{
			priceSoftLabel.text = Singleton<HdLocalizationManager>.Instance.Localize(string.Empty);
		}
		base.RefreshState();
	}
}
