/*
 * Presents the weapon tied to the saved PvE event at a sale price and lets the player buy it.
 * OnActivate fills the labels from the event data and shop item. It also stores the item and the
 * discounted price in fields that the buy flow reads later. Both buying and closing go through a
 * confirmation popup first.
 */
using UnityEngine;

public class WeaponTrialPopup : NUIPopup
{
	#region Data Fields
	[SerializeField]
	private UILabel _WeaponNameLabel;
	[SerializeField]
	private UILabel _WeaponStatLabel1;
	[SerializeField]
	private UILabel _WeaponStatLabel2;
	[SerializeField]
	private UILabel _attack1Label;
	[SerializeField]
	private UILabel _attack2Label;
	[SerializeField]
	private UITexture _WeaponTexture;
	[SerializeField]
	private UITexture _WeaponIconTexture;
    [SerializeField]
	private Transform _WeaponTextureTransform;
	[SerializeField]
	private UISimpleButton _buyButton;
    [SerializeField]
    private UISimpleButton _closeButton;
    [SerializeField]
    private UILabel _oldPrice;
    [SerializeField]
    private UILabel _newPrice;

    /// <summary>
    /// Set only by SetPriceDetails; used both as the confirmation amount and as the amount charged.
    /// </summary>
    private int discountedPrice;
	private WeaponShopItem weaponItem;

	#endregion //Data fields

	#region Functions
    
    void Awake()
    {
        _closeButton.onClick += delegate
        {
            Main.Instance.Nui.ShowConfirmationPopup("none", 0, this.Close, null, "loc_wt_are_you_sure");

        };
    }
	
    public static WeaponTrialPopup Open()
	{
		WeaponTrialPopup window = NUIWindow.Open<WeaponTrialPopup>();

		return window;
	}

    public override bool IsCached()
    {
        return false;
    }

	protected override void OnActivate()
	{
		base.OnActivate();
		
		GlobalAssaultEventData eventData = Singleton<MissionManager>.Instance.GetSavedPVEEventData();
		// Without saved event data, no label is filled and the buy button gets no handler.
		if (eventData != null)
		{
			//Get item info by id
			weaponItem = Main.Instance.ShopData.GetWeaponShopItemByWeapon( eventData.eventWeapon );
			WeaponData weapondata = weaponItem.GetWeaponData();
			ItemTextureDownload.SetTexture(weaponItem, _WeaponTexture, Util.GetParent(_WeaponTexture.gameObject), false, string.Empty);
			SetBulletIcon(weapondata);
			// The name label shows the ammunition in parentheses after the name, e.g. "Rifle
			// (Heavy)". The icon uses ammunitionBase instead.
			string ammotype = string.Format("({0})", weapondata.ammunition.ToString());
			_WeaponNameLabel.text = string.Format("{0} {1}", weaponItem.name, ammotype);
			// Attack is split across two labels, e.g. values 40 and 60 display as "40/" and "60".
			_attack1Label.text = string.Format("{0}/", weaponItem.attackPower.ToString());
			_attack2Label.text = weaponItem.powerMax.ToString();
			SetPriceDetails(eventData.eventWeapon);

			_WeaponStatLabel1.text = string.Format("[f9BC3E]{0}X[-] {1}", eventData.weaponMod.ToString(), Singleton<HdLocalizationManager>.Instance.Localize("loc_wt_bonus1"));
			_WeaponStatLabel2.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_wt_bonus2");

			_buyButton.onClick = delegate
			{
				Main.Instance.Nui.ShowConfirmationPopup("hard", discountedPrice, OnPurchaseConfirmation, this.Close , string.Empty);
			};
		}
	}

	private void OnPurchaseConfirmation()
	{
		bool success = false;
		// Spending is tried only when funds suffice. If the check or the spend fails, the
		// not-enough-money screen is shown and the popup stays open.
		if (Main.Instance.PlayerInfo.stats.IsEnoughMoney(weaponItem.currency, discountedPrice))
		{
			success = Main.Instance.PlayerInfo.stats.SpendMoney(weaponItem.currency, discountedPrice, weaponItem.id, weaponItem.GetCategory());
		}
		if (!success)
		{
            // go to in App
            Main.Instance.Nui.ShowNotEnoughMoney(weaponItem.currency, discountedPrice);
        }
		else
		{
			weaponItem.Give(true , 0);
			Main.Instance.Events.onItemPurchased(weaponItem.id);
			weaponItem.onStateChange();
			weaponItem.onActualPurchase();
			MissionsScreen.RefreshIcons = true;
			this.Close();
		}
	}

	private void SetPriceDetails(string weaponID)
	{
		bool saleFlag = true;
		foreach(SaleItemData item in Main.Instance.Data.saleItemAllData.Values)
		{
			if(item.weaponId == weaponID)
			{
				saleFlag = false;
				// Discount is the percentage charged, and integer division truncates: price 250
				// with Discount 40 gives 100, and price 99 with Discount 50 gives 49.
				discountedPrice = item.price * item.Discount / 100;
				_oldPrice.text = UIUtil.FormatHcCurrencyString(item.price, true);
				_newPrice.text = UIUtil.FormatHcCurrencyString(discountedPrice, true);
				break;
			}
		}
		// Only the first matching entry is used. With no match, discountedPrice and the price
		// labels keep their previous values.
		if (saleFlag) Debug.LogError("Sale data not setup in SaleItems.xml for " + weaponID);
	}
	
    private void SetBulletIcon(WeaponData weaponData)
    {
        if (  weaponData == null )
        {
            UIUtil.SetActive( _WeaponIconTexture, false );
            return;
        }
        
		WeaponData.AmmoType ammoType = weaponData.ammunitionBase;
        // The icon is shown only when a texture for the ammo type was set.
        bool success = UIUtil.SetAmmoTexture( _WeaponIconTexture, ammoType );
        UIUtil.SetActive( _WeaponIconTexture, success );
    }
    #endregion //Functions
}
