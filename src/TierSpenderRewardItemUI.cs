/*
 * Builds one row of a spending-tier reward list from the TierSpenderData set through Data. Start
 * shows the target amount, adds a details button when a reward is a weapon, lays out the reward
 * visuals, and ticks the checkbox when the player's hard currency spend reaches the target.
 * PopulateRewards clones a template per reward under itemsPivot, and SetConsumableTexture fills in
 * images and counts. The details button opens a popup for the first weapon reward, and the
 * mysteryBoxSpin reward key is skipped in every loop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TierSpenderRewardItemUI : MonoBehaviour
{
	public GameObject BgRare;

	public GameObject BgNormal;

	public UIImageButton detailButton;

	public UICheckbox checkBox;

	public UILabel amount;

	public GameObject itemsPivot;

	public GameObject buttonRoot;

	public GameObject consumable;

	public GameObject weapon;

	public GameObject weaponParts;

	public GameObject currency;

	public GameObject topRewardRoot;

	public GameObject vipExclusiveEventRoot;

	public UILabel weaponName;

	public StarRatingScript vipStarRating;

	public UILabel topRewardLabel;

	private TierSpenderData mData;

	private BundleHandle mBundleHandle;

	/// <summary>
	/// One entry per shop item visual, including items whose image path is empty.
	/// </summary>
	private List<ImageData> mAllItemImages;

	/// <summary>
	/// Reads mData, so Data must be assigned before Start runs.
	/// </summary>
	private void Start()
	{
		this.mAllItemImages = new List<ImageData>();
		if (this.mData != null)
		{
			this.amount.text = this.mData.targetHC.ToString();
		}
		this.checkBox.onStateChange += new UICheckbox.OnStateChange(this.OnStateChange);
		if (this.mData != null)
		{
			Dictionary<string, int> rewards = this.mData.GetRewards();
			// Becomes true when any reward key resolves to a weapon shop item.
			bool flag = false;
			foreach (KeyValuePair<string, int> current in rewards)
			{
				if (!(current.Key == "mysteryBoxSpin"))
				{
					CommonShopItem commonShopItem = Main.Instance.ShopData.GetStoreItem(current.Key) as CommonShopItem;
					if (commonShopItem != null && commonShopItem is WeaponShopItem)
					{
						flag = true;
					}
				}
			}
			if (flag)
			{
				// detailButton is a template: a copy is placed at buttonRoot's position at 0.9
				// scale, its UIPanel removed, and its inner button wired to OnButtonClicked.
				GameObject gameObject = UnityEngine.Object.Instantiate(this.detailButton.gameObject) as GameObject;
				gameObject.SetActive(true);
				gameObject.transform.parent = base.gameObject.transform;
				gameObject.transform.localPosition = this.buttonRoot.transform.localPosition;
				gameObject.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
				UIPanel component = gameObject.GetComponent<UIPanel>();
				UnityEngine.Object.Destroy(component);
				UIImageButton componentInChildren = gameObject.GetComponentInChildren<UIImageButton>();
				componentInChildren.SetDelegateForButtonClicked(new UIImageButton.OnButtonClicked(this.OnButtonClicked), string.Empty);
				componentInChildren.AndroidFix(0.05f);
			}
		}
		this.PopulateRewards();
		// Checked when the player's hard currency spent is at least the target; the disabled
		// collider keeps the player from toggling it.
		if (Main.Instance.PlayerInfo.stats.hardCurrencySpend >= this.mData.targetHC)
		{
			this.checkBox.isChecked = true;
		}
		else
		{
			this.checkBox.isChecked = false;
		}
		this.checkBox.collider.enabled = false;
		// Removes every UIPanel under this object, including those in the cloned reward visuals.
		UIPanel[] componentsInChildren = base.GetComponentsInChildren<UIPanel>();
		if (componentsInChildren != null)
		{
			UIPanel[] array = componentsInChildren;
			for (int i = 0; i < array.Length; i++)
			{
				UIPanel uIPanel = array[i];
				if (uIPanel != null)
				{
					UnityEngine.Object.Destroy(uIPanel);
				}
			}
		}
	}

	/// <summary>
	/// Places one clone per reward left to right from itemsPivot's origin, advancing x by a fixed
	/// width for the kind just placed: 350 for currency, 600 for a whole weapon, 800 for weapon
	/// parts, 190 for other items.
	/// </summary>
	public void PopulateRewards()
	{
		if (this.mData == null)
		{
			return;
		}
		Dictionary<string, int> rewards = this.mData.GetRewards();
		Vector3 zero = Vector3.zero;
		float num = 0f;
		GameObject gameObject = null;
		foreach (KeyValuePair<string, int> current in rewards)
		{
			if (!(current.Key == "mysteryBoxSpin"))
			{
				CommonShopItem commonShopItem = Main.Instance.ShopData.GetStoreItem(current.Key) as CommonShopItem;
				// A key with no shop item is shown as a currency: its icon glyph comes from the
				// key and the name label shows the amount.
				if (commonShopItem == null)
				{
					gameObject = (UnityEngine.Object.Instantiate(this.currency) as GameObject);
					num = 350f;
					gameObject.SetActive(true);
					GameObject gameObject2 = HdGameObjectUtils.FindChildRecursively(gameObject, "icon");
					if (gameObject2 != null)
					{
						UILabel componentInChildren = gameObject2.GetComponentInChildren<UILabel>();
						if (componentInChildren != null)
						{
							componentInChildren.text = UIUtil.FormatCurrencyIconFromFont(current.Key);
						}
					}
					GameObject gameObject3 = HdGameObjectUtils.FindChildRecursively(gameObject, "Name");
					if (gameObject3 != null)
					{
						UILabel componentInChildren2 = gameObject3.GetComponentInChildren<UILabel>();
						if (componentInChildren2 != null)
						{
							componentInChildren2.text = current.Value.ToString();
						}
					}
					gameObject.SetActive(true);
					gameObject.transform.parent = this.itemsPivot.transform;
					gameObject.transform.localPosition = zero;
					gameObject.transform.localScale = Vector3.one;
				}
				if (commonShopItem != null)
				{
					gameObject = null;
					// A weapon reward with amount 0 is the whole weapon; a positive amount means
					// parts.
					if (commonShopItem is WeaponShopItem && current.Value == 0)
					{
						gameObject = (UnityEngine.Object.Instantiate(this.weapon) as GameObject);
						this.SetWeaponInfo(gameObject, commonShopItem as WeaponShopItem);
						num = 600f;
					}
					else if (commonShopItem is WeaponShopItem && current.Value > 0)
					{
						gameObject = (UnityEngine.Object.Instantiate(this.weaponParts) as GameObject);
						this.SetWeaponInfo(gameObject, commonShopItem as WeaponShopItem);
						num = 800f;
					}
					else
					{
						gameObject = (UnityEngine.Object.Instantiate(this.consumable) as GameObject);
						num = 190f;
					}
					gameObject.SetActive(true);
					gameObject.transform.parent = this.itemsPivot.transform;
					gameObject.transform.localPosition = zero;
					gameObject.transform.localScale = Vector3.one;
					this.SetConsumableTexture(gameObject, commonShopItem, current.Value);
				}
				// E.g. a currency then a consumable: the currency sits at x 0, the consumable at
				// 350, and the next would start at 540.
				zero.x += num;
			}
		}
	}

	public void UpdateState()
	{
	}

	private void Update()
	{
	}

	private void OnStateChange(bool state)
	{
	}

	private void OnButtonClicked(UIImageButton button, string buttonID, string data)
	{
		// Fills the popup from the first reward, in dictionary order, that is a weapon.
		TierSpenderDetailPopUp tierSpenderDetailPopUp = TierSpenderDetailPopUp.Open();
		Dictionary<string, int> rewards = this.mData.GetRewards();
		foreach (KeyValuePair<string, int> current in rewards)
		{
			if (!(current.Key == "mysteryBoxSpin"))
			{
				CommonShopItem commonShopItem = Main.Instance.ShopData.GetStoreItem(current.Key) as CommonShopItem;
				if (commonShopItem != null && commonShopItem is WeaponShopItem)
				{
					tierSpenderDetailPopUp.WeaponName = current.Key;
					tierSpenderDetailPopUp.SeWeapontTexture(commonShopItem as WeaponShopItem);
					break;
				}
			}
		}
	}

	public void SetConsumableTexture(GameObject go, BaseShopItem item, int count)
	{
		if (this.mAllItemImages == null)
		{
			this.mAllItemImages = new List<ImageData>();
		}
		// The entry is recorded before the empty-path check, so items without images are still
		// listed.
		this.mAllItemImages.Add(new ImageData(go, item.imageTexturePath, count, item));
		if (string.IsNullOrEmpty(item.imageTexturePath))
		{
			return;
		}
		UITexture componentInChildren = go.GetComponentInChildren<UITexture>();
		UILabel componentInChildren2 = go.GetComponentInChildren<UILabel>();
		ItemTextureDownload itemTextureDownload = ItemTextureDownload.SetTexture(item, componentInChildren, Util.GetParent(componentInChildren.gameObject), true, string.Empty);
		if (item is WeaponShopItem)
		{
			// Weapon images are moved to x -170 within their parent.
			itemTextureDownload.transform.localPosition = new Vector3(-170f, 0f, 0f);
		}
		if (componentInChildren2 != null)
		{
			// A count of 3 shows as "x3"; zero or negative counts leave the label empty.
			componentInChildren2.text = ((count <= 0) ? string.Empty : string.Format("x{0}", count));
		}
	}

	public void SetVisibilityOfTopRewardBadge(bool visibility)
	{
		// The badge and the rare background show together, and the normal background only when
		// they are hidden.
		this.topRewardRoot.SetActive(visibility);
		this.BgRare.SetActive(visibility);
		this.BgNormal.SetActive(!visibility);
		if (visibility)
		{
			this.topRewardLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("top_reward");
		}
		else
		{
			this.topRewardLabel.text = string.Empty;
		}
	}

	private void SetWeaponInfo(GameObject itemRoot, WeaponShopItem item)
	{
		UISprite component = Util.FindChildInHierarchy(itemRoot, "Icon").GetComponent<UISprite>();
		StarRatingScript component2 = Util.FindChildInHierarchy(itemRoot, "StarRating").GetComponent<StarRatingScript>();
		WeaponData weaponData = item.GetWeaponData();
		if (component != null)
		{
			component.spriteName = this.GetRangeSpriteName(weaponData.GetRange());
		}
		if (component2 != null)
		{
			float stars = weaponData.stars;
			// PLM and PLP ammunition mark a gas weapon for the star display; the rating is hidden
			// at zero stars.
			bool isGasWeapon = weaponData.ammunition == WeaponData.AmmoType.PLM || weaponData.ammunition == WeaponData.AmmoType.PLP;
			component2.gameObject.SetActive(stars > 0f);
			component2.SetStarRating(isGasWeapon, stars, false);
		}
	}

	private string GetRangeSpriteName(WeaponData.RangeType range)
	{
		// Ranges other than Short, Medium and Long fall back to the short-range icon.
		string result = "mission_shot_gun";
		if (range == WeaponData.RangeType.Short)
		{
			result = "mission_shot_gun";
		}
		else if (range == WeaponData.RangeType.Medium)
		{
			result = "mission_mid_gun";
		}
		else if (range == WeaponData.RangeType.Long)
		{
			result = "mission_long_gun";
		}
		return result;
	}

	public TierSpenderData Data
	{
		get
		{
			return this.mData;
		}
		set
		{
			this.mData = value;
		}
	}
}
