/*
 * Shows a popup for buying one ammo upgrade node for a weapon with hard currency or rp. The caller
 * sets UpgradeNode and WeaponEntityId, then calls Init, which fills the labels, price buttons and
 * ammo background from the shop item found by the node's weaponModelId. Button presses go to
 * TryRunUpgradeUsingHC or TryRunUpgradeUsing3C, which check funds, spend and call RunUpgrade.
 * PurchaseSuccess then swaps owned weapons of the same range to the upgraded model, saves,
 * refreshes an open UpgradeScreen and closes. An rp shortfall can be covered with hard currency
 * through a confirmation callback that ends in the same PurchaseSuccess.
 */
using Zenmetor.Localization;
using UnityEngine;

public class AmmoUpgradePopUp : NUIPopup
{
    public UIMainButton closeButton;
    public UIMainButton hcButton;
    public UIMainButton rpButton;
    public UILabel attackValue;
    public UILabel upgradeValue;
    public UILabel ammoTypeLabel;
    public UILabel ammoTipLabel;
    public UISimpleButton specOpButton;
    public Transform Plasma2_BG;
    public Transform HEI_BG;
    public Transform HV_Bg;
    public UITexture weaponTexture;
    public Transform weaponTextureTransform;

    /// <summary>
    /// The popup still needs UpgradeNode and WeaponEntityId set, and Init called, before it shows
    /// anything meaningful.
    /// </summary>
    public static AmmoUpgradePopUp Open()
    {
        return Open<AmmoUpgradePopUp>();
    }
    
    public override bool IsCached()
    {
        return false;
    }
    
    private void Awake()
    {
    }

    private void Start()
    {
        // Init assigns the same handler, so the close button works whichever of Start and Init
        // runs first.
        closeButton.onClick = OnClosePopup;
    }

    protected override void OnActivate()
    {
        base.OnActivate();
    }

    /// <summary>
    /// The node being bought; Init, both purchase paths and PurchaseSuccess all read it, so it must
    /// be set before Init.
    /// </summary>
    private UpgradeTreeData.WeaponNodeData mUpgradeNode;
    public UpgradeTreeData.WeaponNodeData UpgradeNode
    {
        get { return mUpgradeNode; }
        set { mUpgradeNode = value; }
    }

    /// <summary>
    /// Entity id of the weapon currently owned; it keys Main.Instance.Data.weapons, builds the
    /// spend tag and is matched against each costume's equipped weapon.
    /// </summary>
    private string mWeaponEntity;
    
    public string WeaponEntityId
    {
        get { return mWeaponEntity; }
        set
        {
            mWeaponEntity = value;
        }
    }

    public void Init()
    {
        // The lookup is cast with as and not checked for null, so weaponModelId is expected to
        // name a WeaponShopItem.
        WeaponShopItem weaponShopItem = Main.Instance.ShopData.storeConfig.FindItemById(mUpgradeNode.weaponModelId) as WeaponShopItem;

        WeaponData weaponData = weaponShopItem.GetWeaponData();
        WeaponData.AmmoType weaponBaseAmmoType = weaponData.ammunitionBase;
        string colorAmmo = UIUtil.ToNGUIString(Main.Instance.Nui.colors.GetAmmoColor(weaponBaseAmmoType));
        string nameAmmo = UIUtil.GetAmmoName(weaponBaseAmmoType);
        // The colour prefix opens an NGUI colour and "[-]" restores the previous one, so only the
        // ammo name is tinted.
        string ammoType = colorAmmo + nameAmmo + "[-]";
        ammoTypeLabel.text = ammoType;
        
        ammoTipLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_ammo_upgrade");

        string color = UIUtil.ToNGUIString(Main.Instance.Nui.colors.fontPositive);
        string powerAdd = color + "+" + mUpgradeNode.powerAdd.ToString() + "[-]";
        upgradeValue.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_adds") + " " + powerAdd + " " + Singleton<HdLocalizationManager>.Instance.Localize("loc_damage");
        
        // Shows base attack then the addition in the positive colour, e.g. attackPower 40 and
        // powerAdd 5 give "40 + 5".
        attackValue.text = weaponShopItem.attackPower.ToString() + color + " + " + mUpgradeNode.powerAdd.ToString();

        HdDebug.Assert(!string.IsNullOrEmpty(mUpgradeNode.weaponModelId),
            string.Format("Mention weapon model id for {0} tree , node {1}", mUpgradeNode.treeId, mUpgradeNode.nodeId));
        
        StoreConfigItem item = Main.Instance.ShopData.storeConfig.FindItemById(mUpgradeNode.weaponModelId) as WeaponShopItem;
        ItemTextureDownload.SetTexture(item, weaponTexture, weaponTexture.gameObject.GetParent());

        closeButton.onClick = OnClosePopup;
        hcButton.onClick = OnHcButtonPressed;
        // Both price buttons start hidden and each is shown only when its price is above zero, so
        // a node may show one, both or neither.
        hcButton.gameObject.SetActive(false);
        rpButton.gameObject.SetActive(false);

        // Until the spec ops tutorial flag is set, the rp button leads to spec ops (which sets the
        // flag); only later Init calls wire it to a purchase.
        if (Main.Instance.PlayerInfo.stats.thirdCurrecyToSpecOpsTutorialShown)
        {
            rpButton.onClick = OnRpButtonPressed;
        }
        else
        {
            rpButton.onClick = delegate { GoToSpecOps(); }; 
        }

        if (mUpgradeNode.hardCurrency > 0)
        {
            hcButton.gameObject.SetActive(true);
            hcButton.SetText(UIUtil.FormatCurrencyIconFromFont("hard"), UIUtil.FormatValueForCurrency(mUpgradeNode.hardCurrency, "hard"));
        }

        if (mUpgradeNode.thirdCurrency > 0)
        {
            rpButton.gameObject.SetActive(true);
            rpButton.SetText(UIUtil.FormatCurrencyIconFromFont("rp"), UIUtil.FormatValueForCurrency(mUpgradeNode.thirdCurrency, "rp"));
        }
        
        // All backgrounds are hidden first so exactly one shows for PLP, HEI or HV and none for
        // any other ammo type; the spec op button appears only for HEI.
        Plasma2_BG.gameObject.SetActive(false);
        HEI_BG.gameObject.SetActive(false);
        HV_Bg.gameObject.SetActive(false);
        specOpButton.gameObject.SetActive(false);
        
        specOpButton.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_unlock_spec_op_tip") + " : " + Singleton<HdLocalizationManager>.Instance.Localize("tier_name_" + weaponShopItem.tier));

        switch (weaponBaseAmmoType)
        {
                case WeaponData.AmmoType.PLP:        
                    Plasma2_BG.gameObject.SetActive(true);
                    break;
                case WeaponData.AmmoType.HEI:
                    HEI_BG.gameObject.SetActive(true);
                    specOpButton.gameObject.SetActive(true);
                    break;
                case WeaponData.AmmoType.HV:
                    HV_Bg.gameObject.SetActive(true);
                    break;
        }
    }
    
    /// <summary>
    /// Sets the flag so the next Init wires the rp button to a purchase, then opens the missions
    /// screen.
    /// </summary>
    private void GoToSpecOps()
    {
        Close();
		Main.Instance.PlayerInfo.stats.thirdCurrecyToSpecOpsTutorialShown = true;
		MissionsScreen.IgnoreArnoldTrial = true;
		Main.Instance.Nui.OpenMissionsScreenSelectLTM();
    }

    private void OnClosePopup()
    {
        // The as cast yields null when the current screen is not an UpgradeScreen, so the button
        // is re-shown only there.
        UpgradeScreen upgradeScreen = Main.Instance.Nui.screen as UpgradeScreen;
		
		if (upgradeScreen != null)
		{
			upgradeScreen.upgradeUsingThirdCurrencyButton.gameObject.SetActive(true);
		}

        Close();
    }

    private void OnRpButtonPressed()
    {
        if (TryRunUpgradeUsing3C())
        {
            PurchaseSuccess();
        }
    }
    
    private void SetTexture(BaseShopItem item)
    {
    }

    private void OnHcButtonPressed()
    {
        if (TryRunUpgradeUsingHC())
        {
            PurchaseSuccess();
        }
    }

    /// <summary>
    /// Range comes from the old weapon; the equipped costume's weapon of that range is replaced
    /// unconditionally, then other owned costumes are updated below.
    /// </summary>
    private void PurchaseSuccess()
    {
        // WeaponEntityId must be a key of Main.Instance.Data.weapons.
        WeaponData wd = Main.Instance.Data.weapons[WeaponEntityId];
        WeaponData.RangeType range = wd.GetRange();
        
        HdDebug.Assert(!string.IsNullOrEmpty(mUpgradeNode.weaponModelId), 
            string.Format("Missing weaponModelId for tree id {0} 3rd Currency node {1}", mUpgradeNode.treeId, mUpgradeNode.nodeId));
        
        // Forcibly update user inventory with new weapon
        CostumeData costume = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();
        Main.Instance.PlayerInfo.weapons.RemoveWeaponInInventoryOfRange(range, costume.CostumeType);
        Main.Instance.PlayerInfo.weapons.AddWeaponToInventory(mUpgradeNode.weaponModelId, costume.CostumeType);
        
		string[] ownedCostumeEntities = Main.Instance.PlayerInfo.costumes.Enumeratecostumes();
        
        // E.g. costumes A (equipped) and B both hold the old weapon in this range: A was replaced
        // above, B here; a costume holding another weapon, or already holding the new model, is
        // untouched.
        foreach (string costumeEntity in ownedCostumeEntities)
        {
            CostumeData costumeData = Main.Instance.Data.costumes[costumeEntity];
			string weaponId = Main.Instance.PlayerInfo.weapons.GetWeaponNameAccordingToRange(range, costumeData.CostumeType);
			
			if (weaponId == WeaponEntityId)
			{
				if (!Main.Instance.PlayerInfo.weapons.HasWeaponInInventory(mUpgradeNode.weaponModelId, costumeData.CostumeType))
				{
					// if they're using the same blue ammo weapon then update their weapon
					Main.Instance.PlayerInfo.weapons.RemoveWeaponInInventoryOfRange(range, costumeData.CostumeType);
					Main.Instance.PlayerInfo.weapons.AddWeaponToInventory(mUpgradeNode.weaponModelId, costumeData.CostumeType);
				}
			}
        }
        
        // Persists the swapped inventory and the spent currency at once.
        Main.Instance.PlayerInfo.SaveImmediate();

        // Refreshes the open upgrade screen's model, selection and connector lines for the node's
        // tree.
        if(Main.Instance.Nui.screen is UpgradeScreen)
        {
            (Main.Instance.Nui.screen as UpgradeScreen).SetWeaponModel();
            (Main.Instance.Nui.screen as UpgradeScreen).SelectNodeAfterThirdCurrencyUpdate(mUpgradeNode);
            (Main.Instance.Nui.screen as UpgradeScreen).RefreshNodeData();
            (Main.Instance.Nui.screen as UpgradeScreen).ClearConnectors();
            (Main.Instance.Nui.screen as UpgradeScreen).DrawConnectedLines(mUpgradeNode.treeId);
        }

        Close();
    }

    /// <summary>
    /// Returns true only when rp is paid directly; every other path returns false, and the hard
    /// currency confirmation runs PurchaseSuccess itself.
    /// </summary>
    private bool TryRunUpgradeUsing3C()
    {
        var stats = Main.Instance.PlayerInfo.stats;
        string currency = "rp";
        
        int money = mUpgradeNode.thirdCurrency;
        int delta = stats.MoneyDelta(currency, money); // how much left after purchase
        bool realMoneyOk =  delta >= 0; // Do we have enough
        int vaultLimit = Main.Instance.perkManager.rpMax;

        // Checked before funds: a price above the rp cap can never be paid in rp, so a vault
        // upgrade is requested instead.
        if (vaultLimit < money)
        {
            var vaultPopup = VaultUpgradeRequiredPopup.Open();
            string message = "";
            message = Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_vault_upgrade_req_message", vaultLimit, money);
            vaultPopup.Init(message);
            return false;
        }

        if (!realMoneyOk)
        {
            Zenmetor.SoundManager.ISoundEffect sound2 = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("upgrade_break_failure");

            if (sound2 != null)
            {
                sound2.Play();
                sound2.Dispose();
            }

            WeaponShopItem weaponShopItem = Main.Instance.ShopData.GetWeaponShopItemByWeapon(mUpgradeNode.treeId);

            if (weaponShopItem != null)
            {
                int rp = stats.rp;
                // -delta is the shortfall, e.g. balance 30 and price 50 give delta -20, so 20 rp
                // is converted to hard currency by tier.
                int compensateWithHC = stats.GetConvertCurrencyToHC(currency, -delta, weaponShopItem.tier);

                // rp is read now, so confirming spends that whole balance (30 in the example) plus
                // the hard currency, then upgrades and completes.
                Main.Instance.Nui.ShowNotEnoughCurrencyButHC(currency, compensateWithHC, -delta, () =>
                {
                    if (stats.IsEnoughMoney("hard", compensateWithHC))
                    {
                        stats.SpendMoney(currency, rp, mWeaponEntity + "_node" + mUpgradeNode.nodeId, "ammo_upgrade");
                        stats.SpendMoney("hard", compensateWithHC, mWeaponEntity + "_node" + mUpgradeNode.nodeId, "ammo_upgrade");

                        mUpgradeNode.RunUpgrade(mWeaponEntity);
                        PurchaseSuccess();
                    }
                    else
                    {
                        Close();
                        Main.Instance.Nui.ShowNotEnoughMoney("hard", compensateWithHC);
                    }

                }, this);

                return false;
            }
            // Without a shop item no conversion can be priced, so only a plain shortage notice is
            // shown.
            Main.Instance.Nui.ShowNotEnoughMoney(currency, money);
            return false;
        }

        stats.SpendMoney("rp", mUpgradeNode.thirdCurrency, mWeaponEntity + "_node" + mUpgradeNode.nodeId, "ammo_upgrade");

        mUpgradeNode.RunUpgrade(mWeaponEntity);
        return true;
    }

    /// <summary>
    /// No conversion path here: on a shortfall the notice appears only if a shop item is found, and
    /// false is returned either way.
    /// </summary>
    private bool TryRunUpgradeUsingHC()
    {
        var stats = Main.Instance.PlayerInfo.stats;
        string currency = "hard";

        int money = mUpgradeNode.hardCurrency;
        int delta = stats.MoneyDelta(currency, money); // how much left after purchase
        bool realMoneyOk = delta >= 0; // Do we have enough

        if (!realMoneyOk)
        {
            Zenmetor.SoundManager.ISoundEffect sound2 = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("upgrade_break_failure");

            if (sound2 != null)
            {
                sound2.Play();
                sound2.Dispose();
            }

            WeaponShopItem weaponShopItem = Main.Instance.ShopData.GetWeaponShopItemByWeapon(mUpgradeNode.treeId);

            if (weaponShopItem != null)
            {
                Main.Instance.Nui.ShowNotEnoughMoney(currency, money);
            }

            return false;
        }

        // Money is spent before RunUpgrade, matching the rp path.
        stats.SpendMoney("hard", mUpgradeNode.hardCurrency, mWeaponEntity + "_node" + mUpgradeNode.nodeId, "ammo_upgrade");
        mUpgradeNode.RunUpgrade(mWeaponEntity);
        return true;
    }
}
