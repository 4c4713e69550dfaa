/*
 * Builds a shop plate for a real-money gold pack and keeps it in step with the pack's purchase
 * state. Awake finds the child widgets and wires the button, Init binds the item and fills the
 * labels, and Update polls every frame. Each frame it shows or closes a shared no-network popup,
 * spins the loading circle while it is visible, and calls UpdateState. UpdateState shows the
 * loading overlay until the item becomes available for purchase, then hides it and refills the
 * labels.
 */
using UnityEngine;

public class IAPShopItemPlate : BaseShopItemPlate
{
	private IAPShopItem _item;

	private UILabel _countLabel;

	private UILabel _countLabelText;

	private UITexture _icon;

	private UILabel _cornerBadgeLabel;

	private UILabel _topBadgeLabel;

	private UILabel _itemName;

	private UITexture _loadingFade;

	private UITexture _loadingCircle;

	private IAPShopItem.State _cachedState;

	private UIMainButton _button;

	private string mNonetworkString;

	private string mNonetworkTitleString;

	/// <summary>
	/// Starts true so that the first Update runs UpdateState even when the item's state equals the
	/// default cached state; Update then clears it.
	/// </summary>
	private bool _forceUpdate = true;

	/// <summary>
	/// Static, so every plate shares one no-network popup instead of each opening its own.
	/// </summary>
	private static InfoPopup mInfoPopup;

	private UILabel _priceLabel
	{
		get
		{
			return _button.label1;
		}
	}

	private UILabel _bonusLabel
	{
		get
		{
			return _button.label2;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		GetComponent(ref _countLabel, "CountLabel");
		GetComponent(ref _countLabelText, "CountLabelText");
		GetComponent(ref _icon, "Icon/Image");
		GetComponent(ref _cornerBadgeLabel, "BadgeCorner/Label");
		GetComponent(ref _topBadgeLabel, "BadgeTop/Label");
		GetComponent(ref _itemName, "ItemName");
		GetComponent(ref _loadingFade, "LoadingFade");
		GetComponent(ref _loadingCircle, "LoadingCircle");
		_button = GetComponent<UIMainButton>();
		// Forwards the click with the bound item, so listeners learn which pack was chosen.
		_button.onClick += delegate
		{
			if (this.onClick != null)
			{
				this.onClick(_item);
			}
		};
		// Grows the button by 0.05 on press and shrinks it by the same amount on release,
		// returning it to its starting scale.
		_button.onPress = delegate(bool pressed)
		{
			if (pressed)
			{
				_button.transform.localScale += new Vector3(0.05f, 0.05f, 0f);
			}
			else
			{
				_button.transform.localScale -= new Vector3(0.05f, 0.05f, 0f);
			}
		};
		_cornerBadgeLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_iap_more_gold_free");
	}

	private void Start()
	{
	}

	public override void Init(BaseShopItem item)
	{
		_item = item as IAPShopItem;
		if (_icon != null)
		{
			_icon.mainTexture = _item.imageTexture;
		}
		UpdateData();
		// Read by Update when it builds the no-network popup.
		mNonetworkString = Singleton<HdLocalizationManager>.Instance.Localize("loc_iap_unable_to_connect_store");
		mNonetworkTitleString = Singleton<HdLocalizationManager>.Instance.Localize("loc_info_title");
	}

	private void ShowLoading()
	{
		_loadingFade.gameObject.SetActive(true);
		_loadingCircle.gameObject.SetActive(true);
		_priceLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("loading_message_4");
	}

	private void HideLoading()
	{
		_loadingFade.gameObject.SetActive(false);
		_loadingCircle.gameObject.SetActive(false);
	}

	private void UpdateData()
	{
		_countLabel.text = _item.amount.ToString();
		_countLabelText.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_gold");
		_priceLabel.text = _item.GetPrice().ToString();
		// The bonus line stays blank unless the pack gives a positive bonus percent.
		_bonusLabel.text = ((_item.bonusPercent <= 0) ? string.Empty : Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_iap_more_gold_free", _item.bonusPercent));
		_itemName.text = Singleton<HdLocalizationManager>.Instance.Localize(_item.id);
		// The corner badge shows for most-popular or one-time-offer packs, and most-popular text
		// takes priority when both are set.
		bool flag = _item.mostPopular || _item.availableOnlyIfFirst;
		_cornerBadgeLabel.cachedTransform.parent.gameObject.SetActive(flag);
		_cornerBadgeLabel.text = Singleton<HdLocalizationManager>.Instance.Localize((!_item.mostPopular) ? ((!_item.availableOnlyIfFirst) ? string.Empty : "loc_iap_one_time_offer") : "loc_iap_most_popular");
		if (_icon != null)
		{
			_icon.mainTexture = _item.imageTexture;
		}
		bool flag2 = _item.discountPercent > 0;
		_topBadgeLabel.cachedTransform.parent.gameObject.SetActive(flag2);
		if (flag2)
		{
			_topBadgeLabel.text = Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_iap_sale", _item.discountPercent);
		}
	}

	private void UpdateState(bool force)
	{
		// Returns early when the state has not changed since the last call, unless force is set.
		if (_item == null || (_cachedState == _item.state && !force))
		{
			return;
		}
		_cachedState = _item.state;
		switch (_cachedState)
		{
		// UpdateData also restores the price text that ShowLoading replaced.
		case IAPShopItem.State.AvailableForPurchase:
			HideLoading();
			UpdateData();
			break;
		case IAPShopItem.State.Undefined:
		case IAPShopItem.State.UnavailableForPurchase:
			ShowLoading();
			break;
		}
	}

	private void Update()
	{
		if (_item != null)
		{
			// Opens the popup once, guarded by the App flag, and only while no popup is active.
			// The next check closes it once the network is back.
			if (App.Instance.GetNetworkReachability() == NetworkReachability.NotReachable && !App.NoNetworkWarningWasShown && (mInfoPopup == null || !mInfoPopup.isActivated))
			{
				mInfoPopup = InfoPopup.Open();
				mInfoPopup.Init(mNonetworkTitleString, mNonetworkString);
				mInfoPopup.AddButton(Singleton<HdLocalizationManager>.Instance.Localize("loc_ok"));
				App.NoNetworkWarningWasShown = true;
			}
			if (App.Instance.GetNetworkReachability() != NetworkReachability.NotReachable && mInfoPopup != null && mInfoPopup.isActivated)
			{
				mInfoPopup.Close();
			}
		}
		if (_loadingCircle.gameObject.activeSelf)
		{
			// Turns in 30-degree steps, 12 per unit of gameTime. At gameTime 0.1, -0.1*360/30 =
			// -1.2 truncates to -1, giving -30 degrees.
			_loadingCircle.cachedTransform.localRotation = Quaternion.Euler(0f, 0f, (int)((0f - TimeControl.gameTime) * 360f / 30f) * 30);
		}
		UpdateState(_forceUpdate);
		_forceUpdate = false;
	}
}
