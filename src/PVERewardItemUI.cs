using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One milestone row of the event rewards: the victory points it needs, its rewards, a tick once
/// reached and a badge on the top reward. Data and isRewardAchieved must be set before Start.
/// </summary>
public class PVERewardItemUI : MonoBehaviour
{
	public GameObject BgRare;

	public GameObject BgNormal;

	public UICheckbox checkBox;

	public UILabel amount;

	public GameObject itemsPivot;

	public GameObject consumable;

	public GameObject currency;

	public GameObject topRewardRoot;

	public UILabel topRewardLabel;

	public bool isRewardAchieved;

	private PVERewardData mData;

	protected virtual void Start()
	{
		if (this.mData != null)
		{
			this.amount.text = this.GetAmountText();
		}
		this.PopulateRewards();
		if (this.checkBox != null)
		{
			this.checkBox.isChecked = this.isRewardAchieved;
			this.checkBox.collider.enabled = false;
		}
	}

	protected virtual string GetAmountText()
	{
		return this.mData.targetVP.ToString();
	}

	/// <summary>
	/// Rewards that are not shop items are currency, shown with its symbol; each kind has its own
	/// slot width: currency 350, items 190.
	/// </summary>
	public void PopulateRewards()
	{
		if (this.mData == null)
		{
			return;
		}
		Vector3 position = Vector3.zero;
		foreach (KeyValuePair<string, int> current in this.mData.GetRewards())
		{
			CommonShopItem commonShopItem = Main.Instance.ShopData.GetStoreItem(current.Key) as CommonShopItem;
			GameObject template = (commonShopItem != null) ? this.consumable : this.currency;
			if (template == null)
			{
				continue;
			}
			GameObject gameObject = UnityEngine.Object.Instantiate(template) as GameObject;
			gameObject.SetActive(true);
			gameObject.transform.parent = this.itemsPivot.transform;
			gameObject.transform.localPosition = position;
			gameObject.transform.localScale = Vector3.one;
			if (commonShopItem == null)
			{
				GameObject icon = HdGameObjectUtils.FindChildRecursively(gameObject, "icon");
				if (icon != null && icon.GetComponentInChildren<UILabel>() != null)
				{
					icon.GetComponentInChildren<UILabel>().text = UIUtil.FormatCurrencyIconFromFont(current.Key);
				}
				GameObject name = HdGameObjectUtils.FindChildRecursively(gameObject, "Name");
				if (name != null && name.GetComponentInChildren<UILabel>() != null)
				{
					name.GetComponentInChildren<UILabel>().text = current.Value.ToString();
				}
				position.x += 350f;
			}
			else
			{
				UITexture texture = gameObject.GetComponentInChildren<UITexture>();
				if (texture != null && !string.IsNullOrEmpty(commonShopItem.imageTexturePath))
				{
					ItemTextureDownload.SetTexture(commonShopItem, texture, Util.GetParent(texture.gameObject), true, string.Empty);
				}
				UILabel label = gameObject.GetComponentInChildren<UILabel>();
				if (label != null)
				{
					// The count shows as "x3"; zero or less leaves it blank.
					label.text = (current.Value <= 0) ? string.Empty : string.Format("x{0}", current.Value);
				}
				position.x += 190f;
			}
		}
	}

	public void SetVisibilityOfTopRewardBadge(bool visibility)
	{
		this.topRewardRoot.SetActive(visibility);
		this.BgRare.SetActive(visibility);
		this.BgNormal.SetActive(!visibility);
		this.topRewardLabel.text = visibility ? Singleton<HdLocalizationManager>.Instance.Localize("top_reward") : string.Empty;
	}

	public PVERewardData Data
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
