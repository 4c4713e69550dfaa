/*
 * Shows the in-game bank where the player buys hard currency, and keeps it in sync with currency
 * changes, purchases and store validation. Open records how much currency the player still lacks,
 * OnActivate subscribes to events and builds the plate list, and AddItem marks the first plate
 * that covers that shortfall. Update then scrolls the selected plate toward the horizontal centre
 * until it gets there, hits a panel edge or the user drags. OnDeactivate and OnCloseBank undo the
 * subscriptions and the shown flag.
 */
using UnityEngine;
using System.Collections.Generic;

public class BankPopup : NUIPopup {
    [SerializeField]
    private UISprite _back;
    [SerializeField]
    private Color bgColor = new Color(0f, 0f, 0f, 0.98f);
    [SerializeField]
    private UIMainButton _freeGoldButton;
    [SerializeField]
    private UIMainButton _watchVideoButton;
    [SerializeField]
    private UIMainButton _closeButton;
    private UIGrid _shopGrid;
    private UIDraggablePanel _dragPanel;
    private List<NUIElement> _shopItems = new List<NUIElement>();
    [SerializeField]
    private UILabel _hcLabel;
    [SerializeField]
    private UILabel _scLabel;
    [SerializeField]
    private UILabel _tcLabel;
	
	[SerializeField]
	private Transform helperPos;

	[SerializeField]
	private Transform itemList;

	/// <summary>
	/// Shortfall of hard currency that the next activation uses to pick and scroll to a plate; it
	/// is static because Open sets it before the window instance exists.
	/// </summary>
	private static int _needMoneyCount;

	/// <summary>
	/// Set in OnActivate and cleared by Update once the scroll ends, so the automatic scroll runs
	/// only once per activation.
	/// </summary>
	private bool _scrollToSelectedPlate;
	private NUIElement _selectedPlate;

	public static BankPopup Open(int count) {
		// Example: a cost of 100 with 30 hard currency owned gives 70, and a shortfall of zero or
		// less disables the automatic scroll.
		_needMoneyCount = count - Main.Instance.PlayerInfo.stats.hardCurrency;
		return NUIWindow.Open<BankPopup>();
	}

	private void Awake() {
		GetComponent(out _dragPanel, "Items/List");
		GetComponent(out _shopGrid, "Items/List/Grid");
		GetComponent(out _back, "Back");
        _closeButton.onClick += OnCloseBank;
        _freeGoldButton.onClick += OnFreeGoldButton;
        _watchVideoButton.onClick += OnAdColonyButtonClick;
		// The back sprite is sized first because the clip range below reads its width, so the list
		// area follows the screen width less 20.
		UIUtil.SetWidth(_back, UIUtil.ScreenWidth() - 20f);
		_dragPanel.GetComponent<UIPanel>().clipRange = new Vector4(0f, -30f, UIUtil.GetWidth(_back), 680f);
        UpdateNoAdsFrame();
        // Builds matched by this check hide the video button and skip preloading video ads.
        if(AJavaTools.Properties.IsBuildAmazon()){
        	_watchVideoButton.gameObject.SetActive(false);
        } else {
        	Zenmetor.Plugins.AAds.VideoAds.Preload("videoads");
        }
	}

    private void Start()
    {

        _closeButton.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_close"));
        string videoTitle = Singleton<HdLocalizationManager>.Instance.Localize("loc_bank_watch_video_title") + " " +
                       Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_bank_get_free_gold",
                              UIUtil.FormatHcCurrencyString(1, true) + UIUtil.ToNGUIString(Color.white));

        if (!AJavaTools.Properties.IsBuildAmazon())
        {
            _watchVideoButton.SetText(videoTitle);
        }

        string buttonText = string.Concat(Singleton<HdLocalizationManager>.Instance.Localize("loc_bank_get_more_gold_1"), " ",
                                            Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_bank_get_more_gold_2", string.Format("{0}{1}{2}",UIUtil.ToNGUIString(UIUtil.HcColor), UIUtil.HcSymbol, UIUtil.ToNGUIString(Color.white))));
        _freeGoldButton.SetText(buttonText);

    }
		
	protected override void OnActivate() {
		// Clearing this flag lets a missing-network warning be shown again after the bank opens.
		App.NoNetworkWarningWasShown = false;
		Main.Instance.Events.onSoftCurrencyChanged += OnStatsChange;
		Main.Instance.Events.onHardCurrencyChanged += OnStatsChange;
		Main.Instance.Events.onIapPurchased += OnIAPPurchased;
		_selectedPlate = null;
        // Asks the store to validate products; each validation update rebuilds the list through
        // Populate, so the plates can change after the first build.
        Main.Instance.ShopData.ValidateIAPs();
        Main.Instance.ShopData.onIAPsValidationUpdated += Populate;
		UpdatePlayerInfo();
		Populate();
        Main.Instance.IsBankPopupShown = true;
        PluginManager.Instance.PlayHaven.ShowPlacement("bank_launch");
		// Populate leaves _selectedPlate on the first plate whose amount exceeds the shortfall; if
		// none does, the last plate is chosen so the scroll still heads toward the largest offer.
		if (_needMoneyCount > 0 && _shopItems != null && _shopItems.Count > 0) {
			if (_selectedPlate == null) {
				_selectedPlate = _shopItems[_shopItems.Count - 1];
			}
			_scrollToSelectedPlate = true;
		}
        RefreshVideoButtonState();
        bgTintColor = bgColor;
		base.OnActivate();
	}

    public void RefreshVideoButtonState() {
    }

	
	protected override void OnDeactivate() {
		if (Main.Exists) {
			Main.Instance.Events.onSoftCurrencyChanged -= OnStatsChange;
			Main.Instance.Events.onHardCurrencyChanged -= OnStatsChange;
        	Main.Instance.Events.onIapPurchased -= OnIAPPurchased;
		}
        // Plates are only dropped from the tracking list here, not destroyed; Populate's Clear
        // removes them on the next build.
        Main.Instance.ShopData.onIAPsValidationUpdated -= Populate;
		_shopItems.Clear();
	}
	
    public void OnIAPPurchased(bool isHC, int count, decimal price) {
        Populate();
        UpdateNoAdsFrame();
    }

	/// <summary>
	/// Rebuilds every plate from the "iaps" store group and re-picks the selected plate, so it can
	/// run repeatedly: on activation, on validation updates and after purchases.
	/// </summary>
	private void Populate() {
		Clear();
		_selectedPlate = null;
        ShopData.m_subList.Clear();

		// When subscriptions are supported and recommended, each ready product gets its normal
		// plate plus at most one subscription variant, placed right after it.
		if (Zenmetor.Plugins.AInAppPurchase.Marketplace.IsSupported(Zenmetor.Plugins.AInAppPurchase.StoreCapability.Subscription) && GWalletHelper.IsSubscriptionRecommendationAvailable())
        {
			foreach (StoreConfigGroupItem item in Main.Instance.ShopData.storeConfig.FindGroupItems("iaps"))
            {
				if (item.item.readyToShow)
                {
                    AddItem(item.item);
                    IList<GWSubscriptionRecommendation_Unity> recommendations = GWalletHelper.GetSubscriptionRecommendations();
                    for (int i=0; i < recommendations.Count; i++)
                    {
                        GWSubscriptionRecommendation_Unity recommendedSubscription = recommendations[i];
                        // A recommendation matches when its SKU code starts with the product id;
                        // only the first match is used, because of the break.
                        if (recommendedSubscription.m_storeSkuCode.IndexOf( (item.item as IAPShopItem).productId) == 0 )
                        {
                            IAPShopItem iAPShopItem = item.item as IAPShopItem;
                            IAPShopItem dupeIAPShopItem = iAPShopItem.Clone() as IAPShopItem;
                            dupeIAPShopItem.subId = recommendedSubscription.m_storeSkuCode;
                            // The display field is read as the subscription amount; if it is not
                            // an integer, the amount is 1.5 times the base, using integer division
                            // (101 becomes 151).
                            if (!int.TryParse(recommendedSubscription.m_displayUrl, out dupeIAPShopItem.amount))
                            {
                                dupeIAPShopItem.amount = iAPShopItem.amount + iAPShopItem.amount/2;
                            }

                            // The bonus is measured against the amount without bonus: with amount
                            // 100 and bonus 25 the base is 80, and a variant amount of 150 gives
                            // 187.5, truncated to 187, so the bonus is 87.
                            dupeIAPShopItem.bonusPercent = (int)(dupeIAPShopItem.amount * 100f/(iAPShopItem.amount * 100f/(iAPShopItem.bonusPercent + 100)))- 100;

                            dupeIAPShopItem.RefreshState();

                            AddItem(dupeIAPShopItem);
                            ShopData.m_subList.Add(dupeIAPShopItem);
                            break;
                        }
                    }
				}
			}
		} else {
			foreach (StoreConfigGroupItem item in Main.Instance.ShopData.storeConfig.FindGroupItems("iaps")) {
				if (item.item.readyToShow) {
					AddItem(item.item);
				}
			}
		}
		
		// The panel refresh, grid reposition and drag reset must follow the plate changes, so the
		// new plates are laid out and the view starts at its rest position.
		_dragPanel.GetComponent<UIPanel>().Refresh();
		_shopGrid.Reposition();
        _dragPanel.ResetPosition();
	}

    private void AddItem(BaseShopItem item) {
		IAPShopItem iapItem = item as IAPShopItem;
        BaseShopItemPlate plate = AttachElement<BaseShopItemPlate>("Plates/BankShopItemPlate", _shopGrid.transform);
		plate.Init(item);
		// Without a network connection the click only shows an error popup; otherwise it starts
		// the purchase and plays the purchase sound.
		plate.onClick = i => {
			if (App.Instance.GetNetworkReachability() == NetworkReachability.NotReachable) {
				InfoPopup popup = InfoPopup.Open();
				popup.Init(Singleton<HdLocalizationManager>.Instance.Localize("network_error"), Singleton<HdLocalizationManager>.Instance.Localize("loc_message_network_required"));
				popup.AddButton(Singleton<HdLocalizationManager>.Instance.Localize("generic_ok"));
			} else {
				i.Purchase();
				Zenmetor.SoundManager.ISoundEffect effect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("menu_upgrade_purchased");
				if (effect != null)
				{
					effect.Play();
					effect.Dispose();
				}
			}
		};
		_shopItems.Add(plate);
        // Only the first plate whose amount is strictly above the shortfall is selected; later
        // plates never replace it.
        if (iapItem.amount > _needMoneyCount && _selectedPlate == null)
        {
            _selectedPlate = plate;
        }
    }


    private void Clear()
    {
		_shopItems.ForEach(e => e.Remove());
		_shopItems.Clear();
	}

    private void UpdatePlayerInfo()
    {
        StatsSave.Controller _controller = Main.Instance.PlayerInfo.stats;
        _hcLabel.text = UIUtil.FormatHcCurrencyString(_controller.hardCurrency, true);
        _scLabel.text = UIUtil.FormatScCurrencyString(_controller.softCurrency, true);
        _tcLabel.text = UIUtil.FormatRpCurrencyString(_controller.rp, true);
    }

    private void OnStatsChange(int before, int now){
		UpdatePlayerInfo();
	}
	
    private void OnFreeGoldButton()
    {
        if ((bool)App.Instance )
        {
			App.Instance.GetFreeGold();
		}
    }

    private void OnAdColonyButtonClick()
    {
        if ((bool)App.Instance )
        {
			App.Instance.WatchVideo(null);
		}
    }

    private void OnCloseBank()
    {
        PluginManager.Instance.PlayHaven.ShowPlacement("bank_close");
        Close();
        Main.Instance.IsBankPopupShown = false;
    }
	
	private void Update() {
        // Moves the panel one step per frame toward centring the selected plate, until one of the
        // three stop conditions below is met.
        if (_selectedPlate != null && _scrollToSelectedPlate)
        {
            // Any remaining drag momentum means the user is scrolling, so the automatic scroll
            // gives up.
            if (Mathf.Abs(_dragPanel.currentMomentum.x) > 0.005f) {
				_scrollToSelectedPlate = false;
				return;
			}
			Vector3 viewportPoint = Main.Instance.Nui.uiCamera.cachedCamera.WorldToViewportPoint( _selectedPlate.transform.position );
			float delta = viewportPoint.x - 0.5f;
			// The step is capped at the on-screen pixel distance to the centre, so one frame never
			// overshoots it.
			float maxMove = Mathf.Abs(delta * UIUtil.ScreenWidth());
			// The speed comes from the normalised distance, scaled by 1.3 and clamped to 0..1,
			// passed through Interpolators.cubicOut.
			float move = Interpolators.cubicOut(Mathf.Clamp01(Mathf.Abs(delta) * 1.3f), 40f, 4960f, 1f);
			_dragPanel.MoveRelative(new Vector3(
				Mathf.Clamp(-Mathf.Sign(delta)* Mathf.Min(Time.deltaTime,0.1f) * move, -maxMove, maxMove),
				0f, 0f));
			Vector3 constrainOffset = _dragPanel.GetComponent<UIPanel>().CalculateConstrainOffset(
				_dragPanel.bounds.min, _dragPanel.bounds.max);
			// A non-zero offset means the panel went past its bounds; it is pulled back and the
			// scroll ends at that edge.
			if (constrainOffset.x != 0) {
				_dragPanel.MoveRelative(constrainOffset);
				_scrollToSelectedPlate = false;
			}
			if (Mathf.Abs(delta) < 0.01f){
				_scrollToSelectedPlate = false;
			}
		}
    }

    private void UpdateNoAdsFrame() {
        // Any recorded purchase hides the no-ads frame.
        bool noAds = Main.Instance.PlayerInfo.statistics.globalStatistics.iapsPurchased > 0;
        Util.FindChild(gameObject, "Bottom/NoAdsFrame").SetActive(!noAds);
    }
}
