/*
 * Displays a reward popup for weapon, helmet or costume parts, showing how many parts were just
 * received and a collected-over-required count. A caller opens it, may set the craft button's
 * label and action, and then calls OnItemPartAquired with the item and the reward count. The three
 * item kinds share one layout and differ mainly in title text and texture placement. When every
 * part is collected and the craft message is not overridden, the craft button shows instead of the
 * continue button. OnActivate clears the override on each activation.
 */
using System;
using UnityEngine;

public class RewardPopup : BasePopup
{
	[SerializeField]
	private UILabel _WeaponPartsTitle;
	
	[SerializeField]
	private UILabel _WeaponPartsCount;
	
	[SerializeField]
	private UILabel _WeaponPartsLabel;
	
	[SerializeField]
	private UITexture _WeaponPartsTexture;
	
	[SerializeField]
	private Transform _WeaponTextureTransform;
	
	[SerializeField]
	private Transform _WeaponPartsIcon;
	
	[SerializeField]
	private UILabel _partsRewarded;
	
	[SerializeField]
	private UIMainButton _WeaponPartOkButton;
	
	[SerializeField]
	private UILandingGlowButton _WeaponPartCraftButton;
	
	/// <summary>
	/// Reward count from the latest OnItemPartAquired call, shown as "x N" in the partial-parts
	/// layout. It is set for every item kind, not only weapons.
	/// </summary>
	private int weaponPartsRewarded;
	
	/// <summary>
	/// When true, the partial-parts layout is used even if every part is collected. OnActivate
	/// clears it.
	/// </summary>
	private bool bOverrideCraftMessage;
	
	public Vector3 textureScale = Vector3.one;
	
	public static RewardPopup Open()
	{
		return NUIWindow.Open<RewardPopup>();
	}
	
	public override bool IsCached()
	{
		return false;
	}
	
	private void Awake()
	{
		// This is the default craft label; SetCraftButon can overwrite it later.
		this._WeaponPartCraftButton.textLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_craft");
	}
	
	protected override void OnActivate()
	{
		base.OnActivate();
		// Resets per-activation state: it hides the close button and the back panel and clears the
		// craft-message override, so the override never carries over from an earlier showing.
		this.closeButtonEnabled = false;
		this.bOverrideCraftMessage = false;
		this.mBackPanel.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Stores the override flag first, because the two-argument overload reads it when choosing the
	/// layout.
	/// </summary>
	public void OnItemPartAquired(CommonShopItem shopItem, int rewardParts, bool _bOverrideCraftMessage)
	{
		this.bOverrideCraftMessage = _bOverrideCraftMessage;
		this.OnItemPartAquired(shopItem, rewardParts);
	}
	
	/// <summary>
	/// Each handled item kind first resets the layout: it hides both buttons and the part icon and
	/// moves the texture back to x 0. It then picks the full-set layout (all-parts title and craft
	/// button only) or the partial layout (part title, "acquired" label, continue button that
	/// closes, the "x N" count, and a shifted, enlarged texture). An item of any other type skips
	/// all of this but still gets its texture and count.
	/// </summary>
	public void OnItemPartAquired(CommonShopItem shopItem, int rewardParts)
	{
		// Both stay 0 unless the item is one of the three handled types, so any other item reads
		// "0 / 0".
		int partsCollected = 0;
		int partsRequired = 0;
		if (shopItem is WeaponShopItem)
		{
			WeaponShopItem weaponShopItem = shopItem as WeaponShopItem;
			partsCollected = Main.Instance.PlayerInfo.weapons.GetWeaponPartsCollected(weaponShopItem.GetWeaponData().id);
			partsRequired = weaponShopItem.GetWeaponData().weaponParts;
			this.weaponPartsRewarded = rewardParts;
			this._WeaponPartOkButton.gameObject.SetActive(false);
			this._WeaponPartCraftButton.gameObject.SetActive(false);
			this._WeaponPartsIcon.gameObject.SetActive(false);
			// Only x is reset here, so the full-set layout doesn't keep the right shift from the
			// partial layout. Scale is left as it was.
			this._WeaponTextureTransform.localPosition = new Vector3(0f, this._WeaponTextureTransform.localPosition.y, this._WeaponTextureTransform.localPosition.z);
			// The full-set layout needs both conditions: the item reports all parts collected and
			// no override was requested.
			if (weaponShopItem.IsAllPartsCollected() && !this.bOverrideCraftMessage)
			{
				// The same all-parts title key is used for helmets and costumes below.
				string title = Singleton<HdLocalizationManager>.Instance.Localize("loc_received_all_weapon_parts");
				this._WeaponPartsTitle.text = title;
				this._WeaponPartCraftButton.gameObject.SetActive(true);
				this._WeaponPartsIcon.gameObject.SetActive(false);
				this._WeaponPartsTexture.gameObject.SetActive(true);
			}
			else
			{
				string title = Singleton<HdLocalizationManager>.Instance.Localize("loc_received_weapon_part");
				this._WeaponPartsTitle.text = title;
				this._WeaponPartsLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_acquired");
				this._WeaponPartOkButton.gameObject.SetActive(true);
				this._WeaponPartOkButton.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_continue"));
				this._WeaponPartOkButton.SetStyle(UIMainButton.Style.Positive);
				this._WeaponPartsIcon.gameObject.SetActive(true);
				// For example, rewardParts 3 shows "x 3".
				this._partsRewarded.text = string.Format("x {0}", this.weaponPartsRewarded);
				// The weapon partial layout moves the texture to x 345, keeps its y and scales it
				// 1.8 in x and y.
				this._WeaponTextureTransform.localPosition = new Vector3(345f, this._WeaponTextureTransform.localPosition.y, this._WeaponTextureTransform.localPosition.z);
				this._WeaponTextureTransform.localScale = new Vector3(1.8f, 1.8f, 1f);
				this._WeaponPartsTexture.gameObject.SetActive(true);
				this._WeaponPartsIcon.gameObject.SetActive(true);
				// The handler is assigned, not added, so repeated calls don't stack handlers on
				// the continue button.
				this._WeaponPartOkButton.onClick = new Action(this.OnOkButtonPressed);
			}
		}
		else if (shopItem is HelmetShopItem)
		{
			HelmetShopItem helmetShopItem = shopItem as HelmetShopItem;
			partsCollected = Main.Instance.PlayerInfo.helmets.GetHelmetPartsCollected(helmetShopItem.GetHelmetData().id);
			partsRequired = helmetShopItem.GetHelmetData().helmetParts;
			this.weaponPartsRewarded = rewardParts;
			this._WeaponPartOkButton.gameObject.SetActive(false);
			this._WeaponPartCraftButton.gameObject.SetActive(false);
			this._WeaponPartsIcon.gameObject.SetActive(false);
			this._WeaponTextureTransform.localPosition = new Vector3(0f, this._WeaponTextureTransform.localPosition.y, this._WeaponTextureTransform.localPosition.z);
			if (helmetShopItem.IsAllPartsCollected() && !this.bOverrideCraftMessage)
			{
				string title = Singleton<HdLocalizationManager>.Instance.Localize("loc_received_all_weapon_parts");
				this._WeaponPartsTitle.text = title;
				this._WeaponPartCraftButton.gameObject.SetActive(true);
				this._WeaponPartsIcon.gameObject.SetActive(false);
				this._WeaponPartsTexture.gameObject.SetActive(true);
			}
			else
			{
				string title = Singleton<HdLocalizationManager>.Instance.Localize("loc_received_helmet_part");
				this._WeaponPartsTitle.text = title;
				this._WeaponPartsLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_acquired");
				this._WeaponPartOkButton.gameObject.SetActive(true);
				this._WeaponPartOkButton.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_continue"));
				this._WeaponPartOkButton.SetStyle(UIMainButton.Style.Positive);
				this._WeaponPartsIcon.gameObject.SetActive(true);
				this._partsRewarded.text = string.Format("x {0}", this.weaponPartsRewarded);
				// Unlike the weapon branch, the helmet layout also fixes y at 60 and uses a
				// narrower x scale of 0.8.
				this._WeaponTextureTransform.localPosition = new Vector3(382f, 60f, this._WeaponTextureTransform.localPosition.z);
				this._WeaponTextureTransform.localScale = new Vector3(0.8f, 1.8f, 1f);
				this._WeaponPartsTexture.gameObject.SetActive(true);
				this._WeaponPartsIcon.gameObject.SetActive(true);
				this._WeaponPartOkButton.onClick = new Action(this.OnOkButtonPressed);
			}
		}
		else if (shopItem is CostumeShopItem)
		{
			CostumeShopItem costumeShopItem = shopItem as CostumeShopItem;
			partsCollected = Main.Instance.PlayerInfo.costumes.GetCostumePartsCollected(costumeShopItem.GetCostumeData().id);
			partsRequired = costumeShopItem.GetCostumeData().costumeParts;
			this.weaponPartsRewarded = rewardParts;
			this._WeaponPartOkButton.gameObject.SetActive(false);
			this._WeaponPartCraftButton.gameObject.SetActive(false);
			this._WeaponPartsIcon.gameObject.SetActive(false);
			this._WeaponTextureTransform.localPosition = new Vector3(0f, this._WeaponTextureTransform.localPosition.y, this._WeaponTextureTransform.localPosition.z);
			if (costumeShopItem.IsAllPartsCollected() && !this.bOverrideCraftMessage)
			{
				string title = Singleton<HdLocalizationManager>.Instance.Localize("loc_received_all_weapon_parts");
				this._WeaponPartsTitle.text = title;
				this._WeaponPartCraftButton.gameObject.SetActive(true);
				this._WeaponPartsIcon.gameObject.SetActive(false);
				this._WeaponPartsTexture.gameObject.SetActive(true);
			}
			else
			{
				string title = Singleton<HdLocalizationManager>.Instance.Localize("loc_received_armor_part");
				this._WeaponPartsTitle.text = title;
				this._WeaponPartsLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_acquired");
				this._WeaponPartOkButton.gameObject.SetActive(true);
				this._WeaponPartOkButton.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_continue"));
				this._WeaponPartOkButton.SetStyle(UIMainButton.Style.Positive);
				this._WeaponPartsIcon.gameObject.SetActive(true);
				this._partsRewarded.text = string.Format("x {0}", this.weaponPartsRewarded);
				// The costume layout matches the helmet one except that y is 66.53.
				this._WeaponTextureTransform.localPosition = new Vector3(382f, 66.53f, this._WeaponTextureTransform.localPosition.z);
				this._WeaponTextureTransform.localScale = new Vector3(0.8f, 1.8f, 1f);
				this._WeaponPartsTexture.gameObject.SetActive(true);
				this._WeaponPartsIcon.gameObject.SetActive(true);
				this._WeaponPartOkButton.onClick = new Action(this.OnOkButtonPressed);
			}
		}
		// The texture is requested after the type branches, so it runs for every item, including
		// unhandled types.
		ItemTextureDownload.SetTexture(shopItem, this._WeaponPartsTexture, Util.GetParent(this._WeaponPartsTexture.gameObject), false, string.Empty);
		// For example, 4 collected of 10 required reads "4 / 10".
		this._WeaponPartsCount.text = partsCollected.ToString() + " / " + partsRequired.ToString();
	}
	
	public void SetCraftButon(string titleText, Action action)
	{
		// Replaces the label set in Awake, then rebuilds the click handlers.
		this._WeaponPartCraftButton.textLabel.text = titleText;
		this.SetCraftButtonAction(action);
	}
	
	public void SetCraftButtonAction(Action action = null)
	{
		// Clears any earlier handlers so that repeated calls don't accumulate actions.
		this._WeaponPartCraftButton.onClick = null;
		if (action != null)
		{
			this._WeaponPartCraftButton.onClick = action;
		}
		// Close is always appended after the optional action, so a click runs the action first and
		// then closes. With a null action the button only closes.
		this._WeaponPartCraftButton.onClick += new Action(base.Close);
	}
	
	private void OnOkButtonPressed()
	{
		this.Close();
	}
}
