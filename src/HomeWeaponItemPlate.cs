/*
 * Shows the equipped weapon on the home screen with its name, firepower, image and tier icon. It
 * offers an upgrade button and a swap button that opens the weapons shop. Refresh runs when a
 * weapon is equipped, when the shop config reloads and when an upgrade completes. The
 * subscriptions are added in Awake and removed in OnDestroy while Main still exists.
 */
using UnityEngine;

public class HomeWeaponItemPlate : HomeItemPlate
{
	public UISprite tierIcon;

	void Awake()
	{
		Main.Instance.PlayerInfo.weapons.onWeaponEquipped += OnWeaponEquipped;
		Main.Instance.ShopData.onConfigReload += Refresh;
		Main.Instance.Events.onUpgradeCompleted += OnUpgradeCompleted;
	}

	void Start()
	{
		button1.SetText(HdLocalizationManager.Instance.Localize("UPGRADE"));
		button2.SetText(HdLocalizationManager.Instance.Localize("SWAP"));
		Refresh();
	}

	void OnDestroy()
	{
		if (Main.Exists)
		{
			Main.Instance.PlayerInfo.weapons.onWeaponEquipped -= OnWeaponEquipped;
			Main.Instance.ShopData.onConfigReload -= Refresh;
			Main.Instance.Events.onUpgradeCompleted -= OnUpgradeCompleted;
		}
	}

	void OnUpgradeCompleted(string entityId, UpgradesSave.Upgrade u)
	{
		Refresh();
	}

	void OnWeaponEquipped(string weapon)
	{
		Refresh();
	}

	void Refresh()
	{
		StopAllAnimations();
		string weapon = Main.Instance.PlayerInfo.weapons.GetEquippedWeapon();
		var shopItem = Main.Instance.ShopData.GetWeaponShopItemByWeapon(weapon);

		nameLabel.text = shopItem.name;
		statLabel.text = HdLocalizationManager.Instance.Localize("FIREPOWER:");
		statValueLabel.text = UIUtil.FpSymbol + shopItem.formattedPower;

		// The click handlers are reassigned on every Refresh so they capture the shop item that is
		// current now, and OpenHomeScreen is passed as a callback to the upgrade screen.
		button1.onClick = () => Main.Instance.Nui.OpenUpgradeScreen(shopItem, Main.Instance.Nui.OpenHomeScreen);
		button2.onClick = () => Main.Instance.Nui.OpenShopScreenWeapons();

		UIUtil.SetTexture(icon, shopItem.imageTexture);
		UIUtil.SetupTierIcon(tierIcon, shopItem.tier);
	}
}
