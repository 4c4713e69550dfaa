/*
 * Shows a detail popup for one weapon. The caller sets WeaponName and then calls SeWeapontTexture
 * with the shop item; that call loads the image and fills in the stats. The stats come from a
 * fresh store lookup by WeaponName, not from the item passed in, so the name must be set first.
 * The row is laid out left to right (name, range icon, ammo icon, attack power, max power), and
 * each element is placed from the measured width of the one before it. Activation sets the fixed
 * first title and plays a notification sound.
 */
using System;
using Zenmetor.SoundManager;
using UnityEngine;

public class TierSpenderDetailPopUp : NUIPopup
{
	public UILabel mTitle1;
	
	public UILabel mTitle2;
	
	public UILabel mAttackPowerLabel;
	
	public UILabel mMaxAttackPowerLabel;
	
	public UIMainButton mButton;
	
	public UITexture mWeaponImage;
	
	public UITexture mAmmoImage;
	
	public UISprite mCursorImage;
	
	public UISprite mStarRatingForeground;
	
	public StarRatingScript mStarRatingSc;
	
	private string mWeaponName;
	
	private BundleHandle mBundleHandle;
	
	public string WeaponName
	{
		get
		{
			return this.mWeaponName;
		}
		set
		{
			this.mWeaponName = value;
		}
	}
	
	public static TierSpenderDetailPopUp Open()
	{
		return NUIWindow.Open<TierSpenderDetailPopUp>();
	}
	
	public override bool IsCached()
	{
		return false;
	}
	
	public bool UseAnimation
	{
		get;
		set;
	}
	
	private void Awake()
	{
	}
	
	private void Start()
	{
		this.mButton.onClick = new Action(this.OnOkButtonPressed);
	}
	
	protected override void OnActivate()
	{
		base.OnActivate();
		this.mTitle1.text = Singleton<HdLocalizationManager>.Instance.Localize("vip_exclusive");
		// Checks the sound manager for null before fetching the effect.
		if (SoundManager.Instance != null)
		{
			ISoundEffect effect = SoundManager.Instance.GetEffect("notification");
			if (effect != null)
			{
				effect.Play();
				effect.Dispose();
			}
		}
	}
	
	public void SeWeapontTexture(WeaponShopItem item)
	{
		ItemTextureDownload.SetTexture(item, this.mWeaponImage, Util.GetParent(this.mWeaponImage.gameObject), true, string.Empty);
		this.SetStarRating();
	}
	
	private void SetStarRating()
	{
		// Nothing is updated when WeaponName does not resolve to a weapon item.
		CommonShopItem commonShopItem = Main.Instance.ShopData.GetStoreItem(this.mWeaponName) as CommonShopItem;
		if (commonShopItem != null && commonShopItem is WeaponShopItem)
		{
			WeaponShopItem weaponShopItem = commonShopItem as WeaponShopItem;
			float stars = weaponShopItem.GetWeaponData().stars;
			// The stars are hidden when the rating is zero or below.
			this.mStarRatingSc.gameObject.SetActive(stars > 0f);
			// The first argument is true only for PLM or PLP ammunition.
			this.mStarRatingSc.SetStarRating(weaponShopItem.GetWeaponData().ammunition == WeaponData.AmmoType.PLM || weaponShopItem.GetWeaponData().ammunition == WeaponData.AmmoType.PLP, stars, false);
			UIUtil.SetAmmoTexture(this.mAmmoImage, weaponShopItem.GetWeaponData().ammunitionBase);
			this.mTitle2.text = Singleton<HdLocalizationManager>.Instance.Localize(weaponShopItem.nameId);
			this.mTitle2.color = UIUtil.GetAmmoColor(weaponShopItem.GetWeaponData().ammunitionBase);
			Vector3 localPosition = this.mTitle2.gameObject.transform.localPosition;
			// The vector becomes the name label's right edge: its position plus its measured text
			// size. For example, a label at x 100 with width 150 gives x 250.
			Vector2 vector = new Vector2(localPosition.x, this.mTitle2.gameObject.transform.localPosition.y);
			vector += UIUtil.GetTextSize(this.mTitle2);
			WeaponData weaponData = weaponShopItem.GetWeaponData();
			// Defaults to the short-range sprite, which also covers any range other than the three
			// checked.
			string spriteName = "mission_shot_gun";
			if (weaponData.GetRange() == WeaponData.RangeType.Short)
			{
				spriteName = "mission_shot_gun";
			}
			else if (weaponData.GetRange() == WeaponData.RangeType.Medium)
			{
				spriteName = "mission_mid_gun";
			}
			else if (weaponData.GetRange() == WeaponData.RangeType.Long)
			{
				spriteName = "mission_long_gun";
			}
			this.mCursorImage.spriteName = spriteName;
			Vector3 localPosition2 = this.mCursorImage.gameObject.transform.localPosition;
			// The range icon sits 20 units past the end of the name, at 270 in the example.
			localPosition2.x = vector.x + 20f;
			this.mCursorImage.gameObject.transform.localPosition = localPosition2;
			localPosition2 = this.mAmmoImage.gameObject.transform.localPosition;
			Vector3 localPosition3 = this.mCursorImage.gameObject.transform.localPosition;
			// The ammo icon goes 10 units plus twice the range icon's x scale past that icon. With
			// a scale of 1 it lands at 282.
			localPosition2.x = localPosition3.x + 10f + this.mCursorImage.transform.localScale.x * 2f;
			this.mAmmoImage.gameObject.transform.localPosition = localPosition2;
			// NGUI color tags show the attack word in gray and the value in white, followed by a
			// slash.
			this.mAttackPowerLabel.text = string.Format("{0}  {1} /", UIUtil.ToNGUIString(Color.gray) + Singleton<HdLocalizationManager>.Instance.Localize("loc_attack"), UIUtil.ToNGUIString(Color.white) + weaponShopItem.attackPower);
			Vector3 localPosition4 = this.mAttackPowerLabel.gameObject.transform.localPosition;
			vector = new Vector2(localPosition4.x, this.mAttackPowerLabel.gameObject.transform.localPosition.y);
			// The max power label starts 10 units after the end of the attack label's text.
			vector.x += UIUtil.GetTextSize(this.mAttackPowerLabel).x + 10f;
			this.mMaxAttackPowerLabel.gameObject.transform.localPosition = vector;
			this.mMaxAttackPowerLabel.text = string.Format("{0}", weaponShopItem.powerMax);
		}
	}
	
	protected void OnOkButtonPressed()
	{
		this.Close();
	}
}
