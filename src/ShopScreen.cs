/*
 * Runs the in-game shop screen. It builds a horizontal strip of item plates for one store group: a
 * weapon range group, "consumables", "packs" or "costumePack". It keeps one plate selected and
 * fills the detail area for that item: the 3D model through ShopModelCamera, the stats grid, the
 * name and info labels, and the buy, equip and upgrade buttons. Control runs from the range
 * buttons, or from callers of Populate(group, itemId), through Clear. A group-specific Populate*
 * method then filters store config items and calls AddItem for each plate. After that, SelectPlate
 * dispatches to a SelectItem overload, which drives the Set* helpers. The plate lists, the _gridX
 * layout cursor, the selectedPlate subscription and the static lastGroupName are state shared
 * across these calls. The landing view built by PopulateWithWeaponTypes shows a rotating featured
 * weapon, which Update re-checks every frame while the range buttons are visible.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Zenmetor.SoundManager;
using RangeType = WeaponData.RangeType;

/// <summary>
/// Window for the home shop. Awake resolves every child widget by hierarchy path and creates the
/// two main action buttons. OnActivate and OnDeactivate pair the window-manager subscriptions and
/// reset per-visit state.
/// </summary>
public sealed class ShopScreen : BaseHomeScreen
{
	public float logoRotateSpeed = 1.5f;
	public int logoRotatesCount = 3;

	private const float _baseButton2XPos = -292f;
	/// <summary>
	/// Horizontal gap added to the layout cursor after each plate or separator in both grids.
	/// </summary>
	private const float ItemsMargin = 8f;
	/// <summary>
	/// Duration passed to the typing-text and alpha animations so that labels and separators appear
	/// together.
	/// </summary>
	private const float BottomAppearDuration = 0.4f;
	private const int WeaponTypesCount = 6;

	private UISimpleButton _shortRangeButton;
	private UISimpleButton _mediumRangeButton;
	private UISimpleButton _longRangeButton;
	private UISimpleButton _secondaryFireButton;
	private Transform _buttonBottomLines;
	private Transform _shopGrid;
	private UIDraggablePanel _dragPanel;
	private UIPanel _itemsClipPanel;
	private UIPanelOffscreenDisabler _panelOffscreenDisabler;
	private UILabel _titleLabel;
	private UILabel _nameLabel;
	private GameObject storeItemInfoParent;
	private UILabel _storeItemInfoLabel;
	private UISprite _lineSprite;
	private UITexture mBulletIcon;
	private Transform mEventInfo;
	private UILabel _descriptionLabel;
	private UILabel _descriptionLabel1;
	private GameObject _mysteryBoxContent;
	private UITexture _mysteryBoxWeaponTexture;
	private UITexture _mysteryBoxHCIcon;
	private UITexture _mysteryBoxSCIcon;
	private UITexture _mysteryBoxRPIcon;
	private UITexture _mysteryBoxItemIcon1;
	private UITexture _mysteryBoxItemIcon2;
	private UITexture _secondaryAmmoIcon;
	private UILabel _secondaryAmmoTitle;
	private UILabel _secondaryAmmoCount;
	private UIPanel _secondaryAmmoBox;
	private UITexture _modelImage;
	private ShopScreenPackPlates _packPlates;
	private GameObject packItemsRoot;
	private Transform _powerInfoPanel;
	private UILabel _powerTitle;
	private UILabel _powerValue;
	private UILabel _powerMax;
	private UILabel _orLabel;
	private UIMainButton _button1;
	private UIMainButton _button2;
	private UIMainButton _packButton;
	private UISprite _packLine;
	private GameObject weaponPartsRoot;
	private UILabel weaponPartsInfo;
	private UILabel weaponPartsTitle;
	private UIImageButton goToSupplyCrateButton;
	private UILabel helpInfo;
	private UILabel buttonText;
	private UISprite weaponPartIcon;
	private UIMainButton specOpButton;
	private UIImageButton pveButtonRoot;
	private UILabel pveHelpText;
	private UILabel pveButtonText;

	private SaleBadge _shortRangeSaleTag;
	private SaleBadge _medRangeSaleTag;
	private SaleBadge _longRangeSaleTag;
	private SaleBadge _secondarySaleTag;

	private NewBadge _newShortRangeWeaponsTag;
	private NewBadge _newMediumRangeWeaponsTag;
	private NewBadge _newLongRangeWeaponsTag;
	private NewBadge _newSecondaryWeaponsTag;

	public GameObject rewardTransform;

	public GameObject rewardEffect;
	private GameObject _rewardAnimation;

	private GameObject costumePageRoot;

	private CostumesPageUI costumePage;

	private ShopModelCamera _modelCamera;

	private Transform _welcomeBlock;

	/// <summary>
	/// Every element attached to _shopGrid. Its Count numbers each new plate and sets its appear
	/// delay. Clear calls Remove on each element and then empties the list.
	/// </summary>
	private List<NUIElement> _shopElements = new List<NUIElement>();
	/// <summary>
	/// X cursor in _shopGrid local space where the next plate's left edge goes. AddItem and
	/// AddVerticalSeparator advance it; Clear and the consumable SelectItem reset it to 0.
	/// </summary>
	private float _gridX;

	private Transform _rightAnchor;
	private Transform _bottomAnchor;
	private Transform _downloadPivot;
	private Transform bottomRightAnchor;

	/// <summary>
	/// Plates of the current group, walked by UpdatePlatesWithType. Populate empties it before
	/// rebuilding.
	/// </summary>
	private List<BaseShopItemPlate> _shopPlates = new List<BaseShopItemPlate>();
	private StatsGrid _statsGrid;
	private Transform _consumableGrid;
	private UIDraggablePanel _consumableDragPanel;
	private UIPanelOffscreenDisabler _consumablePanelOffscreenDisabler;
	/// <summary>
	/// Plates in the centre consumable grid. AddConsumableItemPack repositions all of them each
	/// time one is added, so the row stays centred.
	/// </summary>
	private List<NUIElement> _consumableElements = new List<NUIElement>();
	private List<BaseShopItemPlate> _consumablePlates = new List<BaseShopItemPlate>();
	/// <summary>
	/// Used only to centre a strip of three or fewer plates. For example, with 3 plates the offset
	/// is -(3*560 + 2*10)/2 = -850.
	/// </summary>
	float plateWidth = 560f;
	float plateGap = 10f;
	private GameObject featuredWeaponRoot;
	private GameObject weaponModRoot;
	private GameObject ammoModRoot;

	private GameObject bracket1;
	private GameObject bracket2;
	private Transform specialWeaponGrp;
	private UILabel specialWeaponHeadingLabel;
	private UILabel specialWeaponLabel2;
	private UILabel specialWeaponLabel3;
	private Transform eventWeaponGrp;
	private UILabel eventWeaponHeading;
	private UILabel eventWeaponLabel1;
	private UILabel eventWeaponLabel2;
	private UILabel eventWeaponLabel3;
	private UILabel eventWeaponLabel4;
	private UILabel eventWeaponEventTimeMins;
	private UILabel eventWeaponEventTimeSecs;
	private UILabel pveEventName;
	private UILabel vpAmount;
	private UILabel ammoUpgradeInfo1;

	private UILabel ammoUpgradeInfo3;
	private UILabel _button1Label1;
	private UILabel _button1Label2;
	private UIMainButton _moreInfoButton;
	private UILabel featuredWeaponAttackLabel1;
	private UILabel featuredWeaponAttackLabel2;

	/// <summary>
	/// Armed whenever the selection changes. Update then scrolls the drag panel until the selected
	/// plate sits inside the 0.2–0.8 viewport band, or until the user drags.
	/// </summary>
	private bool _scrollToSelectedPlate;
	/// <summary>
	/// Box item whose popup is open. OnDeactivate, SetMysteryBoxContent(false) and the consumable
	/// selection close that popup and forget the box.
	/// </summary>
	private BoxShopItem _mysteryBoxItem;
	private CommonShopItemPlate _selectedPlate;

	public static ShopScreen Open()
	{
		return NUIWindow.Open<ShopScreen>();
	}

	/// <summary>
	/// Static, so it outlives a single screen instance. Refresh re-populates this group, and
	/// SelectItem(WeaponShopItem) queries it to find the equipped and bought weapons of the same
	/// group.
	/// </summary>
	public static string lastGroupName { get; private set; }

	/// <summary>
	/// The only place the selected flag and the onStateChange subscription change, so at most one
	/// plate notifies OnItemStateChange. Assigning the current plate again does nothing, so it
	/// neither re-subscribes nor re-arms the auto-scroll. DisableSpring stops the panel's spring
	/// from fighting the scroll that Update performs.
	/// </summary>
	private CommonShopItemPlate selectedPlate
	{
		get { return _selectedPlate; }
		set
		{
			if (_selectedPlate != value)
			{
				if (_selectedPlate != null)
				{
					_selectedPlate.selected = false;
					_selectedPlate.onStateChange -= OnItemStateChange;
				}
				_selectedPlate = value;
				if (_selectedPlate != null)
				{
					_selectedPlate.selected = true;
					_selectedPlate.onStateChange += OnItemStateChange;
					_scrollToSelectedPlate = true;
					_dragPanel.DisableSpring();
				}
			}
		}
	}

	/// <summary>
	/// Finds child widgets by path, wires the bottom range buttons, loads fixed textures and builds
	/// _button1 and _button2 at runtime. The sale and new tags are initialised only after all four
	/// have been looked up, and _itemsClipPanel is read from _dragPanel, so _dragPanel must be
	/// resolved first.
	/// </summary>
	private void Awake()
	{
		this.GetComponent(ref _shortRangeButton, "BottomButtons/ShortRangeButton");
		this.GetComponent(ref _mediumRangeButton, "BottomButtons/MediumRangeButton");
		this.GetComponent(ref _longRangeButton, "BottomButtons/LongRangeButton");
		this.GetComponent(ref _secondaryFireButton, "BottomButtons/SecondaryFireButton");
		this.GetComponent(ref _buttonBottomLines, "BottomButtons/BottomLine");
                
		// New items tags
		this.GetComponent(ref _newShortRangeWeaponsTag, "BottomButtons/ShortRangeButton/NewTag");
		this.GetComponent(ref _newMediumRangeWeaponsTag, "BottomButtons/MediumRangeButton/NewTag");
		this.GetComponent(ref _newLongRangeWeaponsTag, "BottomButtons/LongRangeButton/NewTag");
		this.GetComponent(ref _newSecondaryWeaponsTag, "BottomButtons/SecondaryFireButton/NewTag");

		// Sale tags
		this.GetComponent(ref _shortRangeSaleTag, "BottomButtons/ShortRangeButton/SaleTag");
		this.GetComponent(ref _medRangeSaleTag, "BottomButtons/MediumRangeButton/SaleTag");
		this.GetComponent(ref _longRangeSaleTag, "BottomButtons/LongRangeButton/SaleTag");
		this.GetComponent(ref _secondarySaleTag, "BottomButtons/SecondaryFireButton/SaleTag");

		// Each sale badge is given one group name, the same string its range button passes to
		// Populate.
		_shortRangeSaleTag.Init(new List<string>() { "WeaponShortRange" });
		_medRangeSaleTag.Init(new List<string>() { "WeaponMediumRange" });
		_longRangeSaleTag.Init(new List<string>() { "WeaponLongRange" });
		_secondarySaleTag.Init(new List<string>() { "WeaponSecondaryFire" });
		
		// New Tag
		_newShortRangeWeaponsTag.Init();
		_newMediumRangeWeaponsTag.Init();
		_newLongRangeWeaponsTag.Init();
		_newSecondaryWeaponsTag.Init();
		
		// Each range button fills the strip for its group and registers PopulateWeaponTypes as the
		// back action, so Back returns to the landing view. The secondary-fire button opens the
		// "consumables" group.
		_shortRangeButton.onClick += () =>
		{
			Populate("WeaponShortRange");
			AddBackButtonAction(PopulateWeaponTypes);
		};
		_mediumRangeButton.onClick += () =>
		{
			Populate("WeaponMediumRange");
			AddBackButtonAction(PopulateWeaponTypes);
		};
		_longRangeButton.onClick += () =>
		{
			Populate("WeaponLongRange");
			AddBackButtonAction(PopulateWeaponTypes);
		};
		_secondaryFireButton.onClick += () =>
		{
			Populate("consumables");
			AddBackButtonAction(PopulateWeaponTypes);
		};

		this.GetComponent(ref _rightAnchor, "Right");
		this.GetComponent(ref _bottomAnchor, "Bottom");
		this.GetComponent(ref bottomRightAnchor, "BottomRight");
		this.GetComponent(ref _shopGrid, "Bottom/Items/List/Grid");
		this.GetComponent(ref _dragPanel, "Bottom/Items/List");
		// Added at runtime rather than found in the hierarchy. Clear and OnDeactivate both clear
		// it.
		_panelOffscreenDisabler = _dragPanel.gameObject.AddComponent<UIPanelOffscreenDisabler>();
		this.GetComponent(ref _consumableGrid, "Center/Consumables/List/Grid");
		this.GetComponent(ref _titleLabel, "TitleLabel");
		this.GetComponent(ref _descriptionLabel, "Right/Description/Label");
		this.GetComponent(ref _descriptionLabel1, "Right/Description/Label1");
		weaponPartsRoot = HdGameObjectUtils.FindChildRecursively(gameObject, "WeaponParts");
		this.GetComponent(ref weaponPartsInfo, "WeaponParts/LeftBottom/Icons/Data");
		this.GetComponent(ref weaponPartsTitle, "WeaponParts/LeftBottom/Icons/Title");
		this.GetComponent(ref goToSupplyCrateButton, "WeaponParts/RightBottom/SupplyCrateButton");
		this.GetComponent(ref helpInfo, "WeaponParts/RightBottom/HelpInfo");
		this.GetComponent(ref specOpButton, "WeaponParts/RightBottom/SpecOpButton");
		this.GetComponent(ref pveButtonRoot, "BottomRight/PvEButtons");
		this.GetComponent(ref pveHelpText, "BottomRight/HelpInfo");
		this.GetComponent(ref pveButtonText, "BottomRight/PvEButtons/ButtonText");
		specOpButton.gameObject.SetActive(false);
		this.GetComponent(ref buttonText, "WeaponParts/RightBottom/SupplyCrateButton/ButtonText");
		this.GetComponent(ref weaponPartIcon, "WeaponParts/RightBottom/SupplyCrateButton/Icon");
		// The data string given here is handed back to OnPressGoToSupplyButton and parsed with
		// bool.Parse, so it and the later userData values must stay "true" or "false".
		goToSupplyCrateButton.SetDelegateForButtonClicked(OnPressGoToSupplyButton, "false");

		_mysteryBoxContent = Util.FindChild(this, "Right/MysteryBoxContent");
		this.GetComponent(ref _mysteryBoxWeaponTexture, "Right/MysteryBoxContent/MysteryWeaponTexture");
		this.GetComponent(ref _mysteryBoxHCIcon, "Right/MysteryBoxContent/HCCurrencyIcon");
		this.GetComponent(ref _mysteryBoxSCIcon, "Right/MysteryBoxContent/SCCurrencyIcon");
		this.GetComponent(ref _mysteryBoxRPIcon, "Right/MysteryBoxContent/RPCurrencyIcon");
		this.GetComponent(ref _mysteryBoxItemIcon1, "Right/MysteryBoxContent/ItemIcon1");
		this.GetComponent(ref _mysteryBoxItemIcon2, "Right/MysteryBoxContent/ItemIcon2");
		this.GetComponent(ref _secondaryAmmoBox, "Bottom/SecondaryAmmo");
		this.GetComponent(ref _secondaryAmmoTitle, "Bottom/SecondaryAmmo/Title");
		this.GetComponent(ref _secondaryAmmoCount, "Bottom/SecondaryAmmo/Count");
		this.GetComponent(ref _secondaryAmmoIcon, "Bottom/SecondaryAmmo/Ammo/Icon");

		this.GetComponent(ref _modelImage, "Left/ModelImage");
		this.GetComponent(ref _downloadPivot, "Left/DownloadPivot");
		this.GetComponent(ref _packButton, "PackItems/PackButton");
		this.GetComponent(ref _packLine, "BottomLine/Line");

		this.GetComponent(ref costumePage, "AvatarPack");
		costumePageRoot = costumePage.gameObject;
		costumePageRoot.SetActive(false);

		_packButton.gameObject.SetActive(false);
		_packLine.gameObject.SetActive(false);

		packItemsRoot = HdGameObjectUtils.FindChildRecursively(gameObject, "PackItems");
		// The `as Texture` cast yields null if a resource is missing, which leaves that icon
		// without a texture.
		_mysteryBoxSCIcon.mainTexture = Resources.Load("IAPs/cash_mistery_box") as Texture;
		_mysteryBoxRPIcon.mainTexture = Resources.Load("IAPs/rp_mistery_box") as Texture;
		_mysteryBoxHCIcon.mainTexture = Resources.Load("IAPs/gold_01") as Texture;
		_mysteryBoxItemIcon1.mainTexture = Resources.Load("Consumables/tex_icon_emp") as Texture;
		_mysteryBoxItemIcon2.mainTexture = Resources.Load("Consumables/tex_icon_med") as Texture;

		_secondaryAmmoTitle.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_secondary");

		this.GetComponent(ref _nameLabel, "Top/NameLabel");
		this.GetComponent(ref _storeItemInfoLabel, "Top/StoreItemInfo/StoreItemInfoText");
		this.GetComponent(ref mBulletIcon, "Top/BulletIcon");
		UIUtil.SetActive(mBulletIcon, false);
		
		this.GetComponent(ref _packPlates, "Right/Pack");
		this.GetComponent(ref _powerInfoPanel, "TopRight/PowerInfo");
		this.GetComponent(ref _powerTitle, "TopRight/PowerInfo/PowerTitle");
		this.GetComponent(ref _powerValue, "TopRight/PowerInfo/PowerValue");
		this.GetComponent(ref _powerMax, "TopRight/PowerInfo/PowerMax");
		this.GetComponent(ref _lineSprite, "TopRight/Line");
		this.GetComponent(ref mEventInfo, "EventInfo");

		this.GetComponent(ref _orLabel, "Top/OrLabel");
		this.GetComponent(ref _statsGrid, "TopRight/StatsGrid");
		this.GetComponent(ref _modelCamera, "Left/ModelCamera");
		this.GetComponent(ref _welcomeBlock, "WelcomeBlock");
		_itemsClipPanel = _dragPanel.GetComponent<UIPanel>();

		featuredWeaponRoot = HdGameObjectUtils.FindChildRecursively(gameObject, "FeaturedWeaponPivot");
		weaponModRoot = HdGameObjectUtils.FindChildRecursively(featuredWeaponRoot, "WeaponModRoot");
		ammoModRoot = HdGameObjectUtils.FindChildRecursively(featuredWeaponRoot, "AmmoModRoot");

		bracket1 = HdGameObjectUtils.FindChildRecursively(featuredWeaponRoot, "Bracket1");
		bracket2 = HdGameObjectUtils.FindChildRecursively(featuredWeaponRoot, "Bracket2");
		storeItemInfoParent = HdGameObjectUtils.FindChild(gameObject, "Top/StoreItemInfo");

		this.GetComponent(ref specialWeaponGrp, "Top/FeaturedWeaponPivot/SpecialGun");
		this.GetComponent(ref specialWeaponHeadingLabel, "Top/FeaturedWeaponPivot/SpecialGun/Heading");
		this.GetComponent(ref specialWeaponLabel2, "Top/FeaturedWeaponPivot/SpecialGun/Label1");
		this.GetComponent(ref specialWeaponLabel3, "Top/FeaturedWeaponPivot/SpecialGun/BottomLeft/Label2");


		this.GetComponent(ref eventWeaponGrp, "Top/FeaturedWeaponPivot/EventGun");
		this.GetComponent(ref eventWeaponHeading, "Top/FeaturedWeaponPivot/EventGun/Heading");
		this.GetComponent(ref eventWeaponLabel1, "Top/FeaturedWeaponPivot/EventGun/WeaponModCountText");
		this.GetComponent(ref eventWeaponLabel2, "Top/FeaturedWeaponPivot/EventGun/EventTypeText");
		this.GetComponent(ref eventWeaponLabel3, "Top/FeaturedWeaponPivot/EventGun/LeftBottom/AmmoModCountText");
		this.GetComponent(ref eventWeaponLabel4, "Top/FeaturedWeaponPivot/EventGun/LeftBottom/RequiredAmmoUpgradeTypeText");
		this.GetComponent(ref eventWeaponEventTimeMins, "Top/FeaturedWeaponPivot/EventGun/TimeAnchor/EventTimeInMins");
		this.GetComponent(ref eventWeaponEventTimeSecs, "Top/FeaturedWeaponPivot/EventGun/TimeAnchor/EventTimeInSecs");

	    this.GetComponent(ref featuredWeaponAttackLabel1, "Top/FeaturedWeaponPivot/BottomLeft/Label1");
        this.GetComponent(ref featuredWeaponAttackLabel2, "Top/FeaturedWeaponPivot/BottomLeft/Label2");

        this.GetComponent(ref pveEventName, "Top/FeaturedWeaponPivot/PVEText");
		this.GetComponent(ref vpAmount, "Top/FeaturedWeaponPivot/WeaponModRoot/VPAmount");
		this.GetComponent(ref ammoUpgradeInfo1, "Top/FeaturedWeaponPivot/AmmoModRoot/AmmoUpgradeInfo1");
		this.GetComponent(ref ammoUpgradeInfo3, "Top/FeaturedWeaponPivot/AmmoModRoot/AmmoUpgradeInfo3");

		this.GetComponent(ref _moreInfoButton, "Top/FeaturedWeaponPivot/BottomRight/MoreInfoButton");

		var clipRange = _itemsClipPanel.clipRange;
		// Keeps the clip height (w) and widens the clip to the full screen width, so plates are
		// visible across the whole bottom strip.
		_itemsClipPanel.clipRange = new Vector4(0, 0, UIUtil.ScreenWidth(), clipRange.w);

		UIUtil.SetActive(_modelImage, false);

		// Both buttons are parented to the bottom-right anchor at the same x. They sit 150 units
		// apart vertically and are 120 tall, which leaves a 30-unit gap.
		_button1 = Util.CreateGameObject("MainButton").GetComponent<UIMainButton>();
        
		Util.SetParentAndReset(_button1.cachedTransform, bottomRightAnchor);
		Util.SetLocal(_button1.cachedTransform, -446f, 550f, -5f);
		_button1.SetSize(470, 120);

		// These inner labels are moved in SetBuyButtonStatus so the currency icon and the price
		// line up.
		Util.GetComponent(_button1, ref _button1Label1, ("Label2"));
		Util.GetComponent(_button1, ref _button1Label2, ("Label3"));

		_button2 = Util.CreateGameObject("MainButton").GetComponent<UIMainButton>();
		Util.SetParentAndReset(_button2.cachedTransform, bottomRightAnchor);
		Util.SetLocal(_button2.cachedTransform, -446f, 400f, -5f);
		_button2.SetSize(470, 120);

		specOpButton.onClick = GoToSpecOp;
		_orLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("generic_or");
		
		// Sized for five rows. The SelectItem weapon overload adds at most four.
		_statsGrid.Init(5);

		// The touch collider for rotating the model covers the screen width minus 850 and a height
		// of 770. Sizes are divided by the camera's local scale because the box lives in its local
		// space. For example, a 2048 screen width gives a 1198-unit-wide box. Its centre is
		// shifted left by 425, half of 850, and up by 150.
		var boxCollder = _modelCamera.collider as BoxCollider;
		if (boxCollder != null)
		{
			float width = UIUtil.ScreenWidth() - 850; // Exceptional values for new layout
			float height = 770; // Exceptional values for new layout

			var inverseTransformPoint = -transform.InverseTransformPoint(_modelCamera.transform.position);

			boxCollder.size = new Vector3(width / _modelCamera.transform.localScale.x,
				height / _modelCamera.transform.localScale.y, 0);
			boxCollder.center = new Vector3((inverseTransformPoint.x - 425) / _modelCamera.transform.localScale.x,
				(inverseTransformPoint.y + 150) / _modelCamera.transform.localScale.y, -0.05f);
		}

		// Hides the "Hidden" container through the tutorial property setter.
		areTutorialBlindBoxesOpened = true;
	}

	/// <summary>
	/// Used as a back action, so it looks up the active ShopScreen rather than using this instance.
	/// If no shop window is active any more, Back opens the home screen instead.
	/// </summary>
	void PopulateWeaponTypes()
	{
		ShopScreen shopScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<ShopScreen>();
		if (shopScreen)
		{
			shopScreen.PopulateWithWeaponTypes();
		}
		else
		{
			Main.Instance.Nui.OpenHomeScreen();
		}        
	}

	private void Start() {}

	/// <summary>
	/// The window-event handlers added here are removed in OnDeactivate. Anti-aliasing is raised to
	/// 8 only when the quality setter allows it, and OnDeactivate always sets it back to 0.
	/// </summary>
	protected override void OnActivate()
	{
		base.OnActivate();

		Home.instance.robocopView.bgTexture.color = new Color(41f, 41f, 41f, 41f);

		// Opening or closing any window re-evaluates whether the model camera may render; see
		// UpdateModelVisibility.
		Main.Instance.Nui.windowManager.onWindowOpen += OnWindowOpen;
		Main.Instance.Nui.windowManager.onWindowClose += OnWindowClose;
		Home.instance.SwitchView(Home.Views.OnlyBack);
		
		if (Main.Instance.QualitySetter.canSetMaxAntiAliasingOnMenu)
		{
			QualitySettings.antiAliasing = 8;
		}

		// Parts, PvE and secondary-ammo widgets start hidden each visit. SetBuyButtonStatus and
		// SetSecondary turn them on per selected item.
		weaponPartsRoot.SetActive(false);
		pveButtonRoot.gameObject.SetActive(false);
		pveHelpText.text = string.Empty;
		_secondaryAmmoBox.gameObject.SetActive(false);
		SetStoreInfoText(null);
	}

	/// <summary>
	/// Main.Exists guards the unsubscription during shutdown. SelectPlate(null) detaches the
	/// plate's state handler and clears the detail UI before the plate lists are dropped.
	/// </summary>
	protected override void OnDeactivate()
	{
		base.OnDeactivate();

		if (Main.Exists)
		{
			Main.Instance.Nui.windowManager.onWindowOpen -= OnWindowOpen;
			Main.Instance.Nui.windowManager.onWindowClose -= OnWindowClose;
		}

		SelectPlate(null);
		_shopElements.Clear();
		_shopPlates.Clear();
		_panelOffscreenDisabler.Clear();

		// A box popup opened by this screen would outlive it, so it is closed here.
		if (_mysteryBoxItem != null)
		{
			if (_mysteryBoxItem.popup != null)
			{
				_mysteryBoxItem.popup.Close();
			}
			_mysteryBoxItem = null;
		}

		_consumableElements.Clear();
		_consumablePlates.Clear();
		QualitySettings.antiAliasing = 0;
	}

	/// <summary>
	/// An item can opt out of UI refreshes through IsUIUpdateRequiredOnStateChange. Otherwise every
	/// plate of the same item type is re-set up, and SelectPlate runs again with the same plate.
	/// The property setter ignores that re-assignment, so only the detail area is rebuilt.
	/// </summary>
	private void OnItemStateChange()
	{
		var canUpdatePlate = true;
		if (selectedPlate != null && selectedPlate.item != null)
		{
			canUpdatePlate = selectedPlate.item.IsUIUpdateRequiredOnStateChange();
		}

		if (canUpdatePlate)
		{
			UpdatePlatesWithType(selectedPlate.item);
			SelectPlate(selectedPlate);
		}
	}

	/// <summary>
	/// Returns _button2, which SetBuyButtonStatus turns into the Upgrade button once a weapon is
	/// bought.
	/// </summary>
	public UIBaseButton GetUpgradeButton()
	{
		return _button2;
	}

	public UIBaseButton GetSecondaryAmmoButton()
	{
		return _secondaryAmmoBox.GetComponent<UIBaseButton>();
	}

	public Transform GetDownloadPivot()
	{
		return _downloadPivot;
	}

	/// <summary>
	/// Maps a range to its bottom-bar button; any other range value gives null.
	/// </summary>
	public UIBaseButton GetButtonByRangeType(WeaponData.RangeType rangeType)
	{
		switch (rangeType)
		{
			case RangeType.Short: return _shortRangeButton;
			case RangeType.Medium: return _mediumRangeButton;
			case RangeType.Long: return _longRangeButton;
			case RangeType.Secondary: return _secondaryFireButton;
		}

		return null;
	}

	/// <summary>
	/// Matches plates by the item's runtime type, not by identity, so a state change on one weapon
	/// re-runs SetupShopPlate for every plate holding the same item class.
	/// </summary>
	public void UpdatePlatesWithType(BaseShopItem item)
	{
		if (item != null && _shopPlates != null)
		{
			for (int i = 0; i < _shopPlates.Count; i++)
			{
				var plate = _shopPlates[i] as CommonShopItemPlate;
				if (plate != null && plate.item != null && plate.item.GetType() == item.GetType())
				{
					plate.item.SetupShopPlate(plate);
				}
			}
		}
	}

	/// <summary>
	/// Entry point for the range buttons and Refresh. Compared with the two-argument overload it
	/// also hides the featured-weapon root and the background overlay lines, and it pre-selects
	/// nothing by id.
	/// </summary>
	public void Populate(string groupName)
	{
		featuredWeaponRoot.SetActive(false);
		mEventInfo.gameObject.SetActive(false);
		Home.instance.robocopView.bgOverlayLines.gameObject.SetActive(false);
		Home.instance.robocopView.bgTexture.color = new Color(0.33333334f, 0.33333334f, 0.33333334f, 1f);
		Populate(groupName, string.Empty);
	}

	/// <summary>
	/// Rebuilds the strip for groupName, lays it out and selects a plate. Clear must run before any
	/// plate is added, because it resets _gridX and unsubscribes old consumable handlers.
	/// SelectPlate runs only after layout, so the auto-scroll in Update sees final positions. When
	/// itemId is non-empty the matching plate is selected; otherwise each group's own rule picks
	/// it.
	/// </summary>
	public void Populate(string groupName, string itemId)
	{
		mEventInfo.gameObject.SetActive(false);
		weaponModRoot.SetActive(false);
		Home.instance.robocopView.bgTexture.color = new Color(0.33333334f, 0.33333334f, 0.33333334f, 1f);
		_shortRangeButton.gameObject.SetActive(false);
		_mediumRangeButton.gameObject.SetActive(false);
		_longRangeButton.gameObject.SetActive(false);
		_secondaryFireButton.gameObject.SetActive(false);
		_buttonBottomLines.gameObject.SetActive(false);
		
		costumePageRoot.SetActive(false);
		if (costumePage != null)
		{
			costumePage.DeActivate();
		}

		_homeOverlay.SetPRButtonsVisible(false);
		_welcomeBlock.gameObject.SetActive(false);
		lastGroupName = groupName;
		
		Clear();

		BaseShopItemPlate plateToSelect = null;

		SetVisibleDragPanel(true);
		EnableDragList(true);
		
		_shopPlates.Clear();
		_consumablePlates.Clear();
		featuredWeaponRoot.SetActive(false);

		// Three group names are special-cased; any other name is treated as a weapon range group.
		if (groupName == "consumables")
		{
			_modelCamera.gameObject.SetActive(false);
			PopulateConsumabesTypes(itemId, out plateToSelect);
		}
		else if (groupName == "packs")
		{
			_modelCamera.gameObject.SetActive(false);
			PopulatePacks(groupName, itemId, out plateToSelect);
		}
		else if (groupName == "costumePack")
		{
			_statsGrid.ClearStats();
			ClearUI();
			PopulateCostumePacks(groupName, itemId, out plateToSelect);
		}
		else
		{
			_modelCamera.gameObject.SetActive(true);
			PopulateWeapons(groupName, itemId, out plateToSelect);
		}
		_itemsClipPanel.clipSoftness = new Vector2(0, 0);
		_itemsClipPanel.Refresh();
		_dragPanel.ResetPosition();
		// With more than three plates the strip is draggable and anchored at the left screen edge.
		// With fewer it is fixed and centred. For example, 2 plates give -(2*560 + 1*10)/2 = -565.
		if (_shopGrid.childCount > 3)
		{
			_dragPanel.enabled = true;
			Util.SetLocalX(_dragPanel.transform, -UIUtil.ScreenWidth() / 2f); // Exceptional values for new layout
		}
		else
		{
			_dragPanel.enabled = false;
			Util.SetLocalX(_dragPanel.transform, -((this._shopGrid.childCount * plateWidth) + ((this._shopGrid.childCount - 1) * plateGap)) / 2);
		}

		SelectPlate(plateToSelect);

		// When a specific item was requested and the chosen plate holds a box, an already open
		// mystery box popup spins to that item.
		if (itemId != string.Empty && plateToSelect is CommonShopItemPlate && (plateToSelect as CommonShopItemPlate).item is BoxShopItem)
		{
			MysteryBoxPopup popup = Main.Instance.Nui.windowManager.FindActiveWindowOfType<MysteryBoxPopup>();
			if (popup != null) popup.SpinToItem(itemId);
		}

		_statsGrid.PlayAppearAnimation();
		Singleton<PluginManager>.Instance.PlayHaven.ShowPlacement("store_launch", true);
	}

	/// <summary>
	/// Builds the weapon strip in four steps. It filters and prices the group's weapons, tags each
	/// kept weapon, orders them by a tag priority list, and then creates plates. Upgrade-tree
	/// substitution and de-duplication happen in the last step. plateToSelect receives the
	/// requested plate, or else the one with the highest selection priority.
	/// </summary>
	public void PopulateWeapons(string groupName, string itemId, out BaseShopItemPlate plateToSelect)
	{
		plateToSelect = null;
		int currentTier = Main.Instance.PlayerInfo.missions.storyTier;
		List<StoreConfigGroupItem> items = Main.Instance.ShopData.storeConfig.FindGroupItems(groupName).ToList();
		// Sorted ascending by attackPowerBase. Later steps scan in list order, so this remains the
		// order inside each tag bucket.
		items = items.Where(x =>x != null && x.item != null && x.item is WeaponShopItem).OrderBy(x => (x.item as WeaponShopItem).attackPowerBase).ToList();

		if (items == null)
		{
			return;
		}

		List<string> tierSpenderWeaponIds = Singleton<MissionManager>.Instance.GetCurrentTierSpenderWeaponIDs();
		bool isVipEventOn = tierSpenderWeaponIds.Count > 0; //From this we determine the event is on or not. If it isn't then no weapon will be in the list
		List<string> pveAllWeapon;
		bool isPVEEventOn;
		string pveDefaultWeaponID;
		List<string> pveTopWeapons;

		GetPVEWeaponsData(out isPVEEventOn, out pveDefaultWeaponID, out pveAllWeapon, out pveTopWeapons);

		var weaponIdsWithParts = new List<string>();
		if (Main.Instance.PlayerInfo != null && Main.Instance.PlayerInfo.weapons != null)
		{
			weaponIdsWithParts = Main.Instance.PlayerInfo.weapons.GetWeaponsWithParts();
		}

		List<string> arnoldWeapnIds = GetArnoldWeapons();
		List<string> mysteryPackIds = GetAllMysteryPackWeapons();
		List<string> packIds = GetAllPackWeapons();

		// A missing "Arnold_enabled" setting counts as enabled, but a running tutorial always
		// turns it off.
		bool isArnoldOn = true;
		if (Main.Instance.Settings.GetBool("Arnold_enabled") != null)
		{
			isArnoldOn = Main.Instance.Settings.GetBool("Arnold_enabled").Value;
		}

		if (isArnoldOn)
		{
			if (Tutorial.IsRunning())
			{
				isArnoldOn = false;
			}
		}

		List<StoreConfigGroupItem> weapons = new List<StoreConfigGroupItem>();
		List<StoreConfigGroupItem> sortedWeapons = new List<StoreConfigGroupItem>();

		// Inclusion rules, checked in order. Owned weapons and weapons with collected parts are
		// always kept. Otherwise a weapon outside the current tier is skipped. Inside the tier it
		// is kept if it is visible for the tier, is shown in a sale for the tier, is the PvE
		// default weapon, or belongs to a mystery pack, a qualifying event list or a pack.
		// Arnold-exclusive weapons are then dropped when the feature is off.
		for (int i = 0; i < items.Count; i++)
		{
			bool addItem = false;
			SaleItemData saleItemData = null;

			var weaponShopItem = items[i].item as WeaponShopItem;
			if (weaponShopItem == null)
				continue;

			// Tags from a previous population are cleared for every weapon reached here, including
			// ones that end up skipped.
			weaponShopItem.ClearDynamicShopItemTags();

			if (items[i].IsWeaponOwned())
			{
				addItem = true; 
			}

			if (!addItem && weaponIdsWithParts != null && weaponIdsWithParts.Contains(weaponShopItem.id))
			{
				addItem = true;
			}

			// Check is the item part of this tier.
			if (!addItem && !items[i].IsInCurrentTier(currentTier))
			{
				continue; 
			}
			// Check is the item already visibile in this tier.
			if (!addItem && items[i].VisibleForCurrentTier(currentTier))
			{
				addItem = true;
			}

			// Check is it in the sale for this tier
			if (weaponShopItem.IsOnSaleShowCase() && weaponShopItem.IsSaleItemVisibleForTier(currentTier))
			{
				addItem = true;
			}

			// Use Sale price if it is on sale. Or else use original price.
			var canClearOriginalPrice = true;
			// Price is written onto the shared shop item, so each population resets it. Any weapon
			// not taking the sale branch, including one not yet kept, gets originalPrice back. A
			// sale price of 0 or less leaves the price as it was.
			if (addItem && weaponShopItem.IsOnSaleShowCase())
			{
				saleItemData = Main.Instance.ShopData.storeConfig.GetSaleItemWithWeaponID(weaponShopItem.weapon);
				if (saleItemData == null)
				{
					HdDebug.Assert(false, "Assert :PopulateWeapons:: Sale item not found. Shouldnt be here");
				}
                
				if(saleItemData != null && saleItemData.price > 0)
				weaponShopItem.price = saleItemData.price;
			}
			else
			{
				weaponShopItem.price = weaponShopItem.originalPrice;
			}

			// The PvE default weapon is re-priced to the event's weapon cost and kept, but only
			// when it belongs to the current tier.
			if (isPVEEventOn && pveDefaultWeaponID == weaponShopItem.id && !string.IsNullOrEmpty(pveDefaultWeaponID))
			{
				HdDebug.Assert(!tierSpenderWeaponIds.Contains(weaponShopItem.id) && !pveAllWeapon.Contains(weaponShopItem.id), "PVE Event Default weapon should never be a tierspender or PVE reward Weapon");
				if (items[i].IsInCurrentTier(currentTier)) // Is weapon visible in this tier
				{
					weaponShopItem.price = Singleton<MissionManager>.Instance.GetCurrentActiveGlobalAssaultEventData().eventWeaponCost;
					addItem = true;
				}
			}

			if (!addItem && mysteryPackIds != null && mysteryPackIds.Contains(weaponShopItem.id))
			{
				addItem = true;
			}

			// A zero-price weapon not kept so far enters only through the PvE reward list or the
			// tier-spender list while either event is on. Only weapons added here face the level
			// gate. If the player's level is below unlockAtPlayerLevel, the weapon is skipped
			// entirely, including the pack check further down.
			if (!addItem && weaponShopItem.price == 0)
			{
				if (isVipEventOn || isPVEEventOn)
				{
					if (!addItem && pveAllWeapon != null && pveAllWeapon.Contains(weaponShopItem.id))
					{
						addItem = true;
					}
					if (!addItem && tierSpenderWeaponIds != null && tierSpenderWeaponIds.Contains(weaponShopItem.id))
					{
						addItem = true;
					}
				}

				//Level restrictions
				if (addItem)
				{
					int playerLevel = Main.Instance.PlayerInfo.stats.level;

					WeaponData currentWeaponData = null;
					Main.Instance.Data.weapons.TryGetValue(weaponShopItem.weapon, out currentWeaponData);

					if (currentWeaponData != null && currentWeaponData.unlockAtPlayerLevel > playerLevel)
					{
						continue;
					}
				}
			}

			//IAP
			if (!addItem && packIds != null && packIds.Contains(weaponShopItem.id))
			{
				addItem = true;
			}

			// With the feature off, Arnold-exclusive weapons are removed even if owned.
			if (!isArnoldOn)
			{
				if (addItem && arnoldWeapnIds != null && arnoldWeapnIds.Count > 0)
				{
					if (arnoldWeapnIds.Contains(weaponShopItem.id))
					{
						addItem = false;
					}
				}
			}
			if (addItem)
			{
				weapons.Add(items[i]);
			}
		}
		// Second pass over kept weapons. It adds dynamic tags that drive both the sort order below
		// and the button logic in SetBuyButtonStatus.
		for (int i = 0; i < weapons.Count; i++)
		{
			var weaponShopItem = weapons[i].item as WeaponShopItem;

			if (weaponShopItem.IsOwned())
			{
				weaponShopItem.AddDynamicShopItemTag("Owned");
			}

			if (weaponShopItem.shopTag == "LTM")
			{
				weaponShopItem.AddDynamicShopItemTag("LTM");
			}

			if (weaponShopItem.shopTag == "PackItem" || (packIds != null && packIds.Contains(weaponShopItem.id)))
			{
				weaponShopItem.AddDynamicShopItemTag("Pack");
			}
			if (arnoldWeapnIds != null && arnoldWeapnIds.Contains(weaponShopItem.id))
			{
				weaponShopItem.AddDynamicShopItemTag("Arnold");
			}

			if (((weaponIdsWithParts != null && weaponIdsWithParts.Contains(weaponShopItem.id))) || weaponShopItem.IsPartsWeapon())
			{
				weaponShopItem.AddDynamicShopItemTag("Parts");
			}

			if (isPVEEventOn && pveDefaultWeaponID == weaponShopItem.id && !string.IsNullOrEmpty(pveDefaultWeaponID))
			{
				weaponShopItem.AddDynamicShopItemTag("PVE");
				weaponShopItem.AddDynamicShopItemTag("PVEF");
			}

			if (mysteryPackIds != null && mysteryPackIds.Contains(weaponShopItem.id))
			{
				weaponShopItem.AddDynamicShopItemTag("Mys");
			}

			// A sale showcase is tagged "Sale" while the sale is running and "SaleShow" otherwise.
			if (weaponShopItem.IsOnSaleShowCase())
			{
				if (weaponShopItem.IsOnSale())
				{
					weaponShopItem.AddDynamicShopItemTag("Sale");
				}
				else
				{
					weaponShopItem.AddDynamicShopItemTag("SaleShow");
				}
			}

			if (weaponShopItem.price == 0)
			{
				if (pveAllWeapon != null && pveAllWeapon.Contains(weaponShopItem.id))
				{
					weaponShopItem.AddDynamicShopItemTag("PVE");
					// Rank tags are given only when at least two top weapons exist.
					// pveTopWeapons[0] comes from the best-ranked prize, so it gets "PVE1".
					if (pveTopWeapons != null && pveTopWeapons.Count > 1)
					{
						if (pveTopWeapons[0] == weaponShopItem.id)
						{
							weaponShopItem.AddDynamicShopItemTag("PVE1");
						}
						else if (pveTopWeapons[1] == weaponShopItem.id)
						{
							weaponShopItem.AddDynamicShopItemTag("PVE2");
						}
					}
				}
				if (tierSpenderWeaponIds != null && tierSpenderWeaponIds.Contains(weaponShopItem.id))
				{
					weaponShopItem.AddDynamicShopItemTag("VIP");
				}
			}
		}
		
		// Tag order comes from an A/B parameter split on ';'; a null parameter gives no buckets.
		// Each weapon lands in the first bucket whose tag it has, because it is removed from
		// weapons on the first match. For example, "Sale;Owned" puts all sale weapons first, then
		// owned ones not already taken, and then the rest in attack-power order.
		string[] orderPriority = ABTestingParameters.mStoreWeaponSortingTagsOrder == null ? new string[0] : ABTestingParameters.mStoreWeaponSortingTagsOrder.Split(';');
		sortedWeapons.Clear();
		for (int i = 0; i < orderPriority.Length; i++)
		{
			if (String.IsNullOrEmpty(orderPriority[i]))
			{
				continue;
			}
			for (int j = 0; j < weapons.Count; j++)
			{
				WeaponShopItem wItem = weapons[j].item as WeaponShopItem;
				if (wItem == null)
				{
					//This should only happen when StoreConfig.xml has empty item Tag. Remove those
					weapons.Remove(weapons[j]);
					// Decrementing j after a removal re-examines the element that shifted into
					// slot j.
					j--;
					continue;
				}

				if (wItem.IsDynamicShopItemTagPresent(orderPriority[i]))
				{
					sortedWeapons.Add(weapons[j]);
					weapons.Remove(weapons[j]);
					j--;
				}
			}
		}

		//Now Add Remaining 
		for (int i = 0; i < weapons.Count; i--, i++ )
		{
			sortedWeapons.Add(weapons[i]);
			weapons.Remove(weapons[i]);
		}

		// Holds the ids of items that already have a plate, so two weapons resolving to the same
		// displayed item produce one plate.
		List<string> weaponsAdded = new List<string>();
        for (int i=0;i < sortedWeapons.Count; i++)
        {
        	WeaponShopItem item = sortedWeapons[i].item as WeaponShopItem;
        	BaseShopItem shopItem = sortedWeapons[i].item;

        	
        	 //Upgradetree weapon Check
        	 string treeId = item.GetUpgradeTreeId();
        	 // If a completed, non-block third-currency node of the weapon's upgrade tree names a
        	 // weaponModelId, the plate shows that model's store item instead. When several nodes
        	 // qualify, the last one in the list wins.
        	 List<UpgradeTreeData.NodeData> nodeDatas = Main.Instance.Data.nodesList[treeId];
		     if(nodeDatas != null)
		     {
				for(int j = 0;j < nodeDatas.Count; j++)
				{
					if(nodeDatas[j].isThirdCurrencyNode && nodeDatas[j].IsCompleted(item.weapon) && !nodeDatas[j].isBlockNode)
					{
						UpgradeTreeData.WeaponNodeData data = nodeDatas[j] as UpgradeTreeData.WeaponNodeData;
						
						if(!string.IsNullOrEmpty(data.weaponModelId))
						{
							shopItem = Main.Instance.ShopData.storeConfig.FindItemById(data.weaponModelId) as WeaponShopItem;
						}
					}
				}
		     }
		     
		     if(weaponsAdded.Contains(shopItem.id))
		     	continue;
		     
		     // During the tutorial, unowned LTM guns are left out.
		     if(Tutorial.IsRunning() && !item.IsOwned() && item.isLTMGun)
		     {
		     	continue;
		     }
		     
		     weaponsAdded.Add(shopItem.id);
    		
        	BaseShopItemPlate plate = AddItem(shopItem);
        	if(plate != null)
        		_shopPlates.Add(plate);
        	// The first plate is the default. With an itemId, a later plate replaces it only when
        	// the weapon's own, unsubstituted id matches; if nothing matches, the first plate
        	// stays. Without an itemId, a plate replaces it only with a strictly higher selection
        	// priority, so ties keep the earlier plate.
        	if(plateToSelect == null) 
        		plateToSelect = plate;
        	var selectedPriority = plateToSelect != null ? plateToSelect.GetSelectionPriority() : -1;
        	if (itemId != string.Empty)
        	{
        		if (sortedWeapons[i].item.id == itemId)
        		{
        			plateToSelect = plate;
        		}
        	}
        	else if (plate.GetSelectionPriority() > selectedPriority)
        	{
        		plateToSelect = plate;
        	}
        }
	}

	/// <summary>
	/// The PvE event counts as available exactly when the current PvE weapon list is non-empty;
	/// only then is the default weapon read. Leaderboard prizes are sorted ascending by minRank,
	/// and their reward weapons are collected without duplicates. The result is ordered from the
	/// best-ranked prize down.
	/// </summary>
	private void GetPVEWeaponsData(out bool isPVEEventAvailable, out string pveDefaultWeaponID, out List<string> pveAllWeapons, out List<string> pveTopWeapons)
	{
		pveAllWeapons = Singleton<MissionManager>.Instance.GetCurrentPVEWeaponIDs(); //If the list have any element, that denotes pve is on
		var currentActivePveEventData = Singleton<MissionManager>.Instance.GetCurrentActiveGlobalAssaultEventData();
		isPVEEventAvailable = pveAllWeapons.Count > 0;
		pveDefaultWeaponID = !isPVEEventAvailable ? string.Empty : currentActivePveEventData.eventWeapon; //This is the default weapon that we will show in store if the event is on.
		pveTopWeapons = new List<string>();
		List<PVERewardData> leaderboardData = null; //This is needed for getting top two pve weapons to show the rank icon
		if (isPVEEventAvailable)
		{
			leaderboardData = currentActivePveEventData.GetLeaderboardPrizes().Values.ToList();
			leaderboardData.Sort((PVERewardData a, PVERewardData b) => a.minRank.CompareTo(b.minRank));
		}

		if (leaderboardData != null)
		{
			foreach (PVERewardData lbData in leaderboardData)
			{
				var rewardItemId = lbData.rewardItemID;
				RewardTableData rewardData = null;
				Main.Instance.Data.rewardTableData.TryGetValue(rewardItemId, out rewardData);
				if (rewardData != null && !string.IsNullOrEmpty(rewardData.weaponID) && !pveTopWeapons.Contains(rewardData.weaponID))
				{
					pveTopWeapons.Add(rewardData.weaponID);
				}
			}
		}
	}

	/// <summary>
	/// Ids of every weapon whose data marks it exclusive to Arnold; empty when none are.
	/// </summary>
	private List<string> GetArnoldWeapons()
	{
		var idToData = Main.Instance.Data.weapons.Where(m => m.Value != null && m.Value.exclusiveTo == WeaponData.Exclusivity.Arnold).ToDictionary(m => m.Key, m => m.Value);
		if (idToData != null)
		{
			return idToData.Keys.ToList();
		}
		return new List<string>();
	}

	/// <summary>
	/// Collects the weapon ids inside every box in "packs" that is visible for the tier and
	/// currently in show time. The same id can appear more than once if several boxes contain it.
	/// </summary>
	private List<string> GetAllMysteryPackWeapons()
	{
		List<string> weapons = new List<string>();
		int currentTier = Main.Instance.PlayerInfo.missions.storyTier;
		List<StoreConfigGroupItem> items = Main.Instance.ShopData.storeConfig.FindGroupItems("packs").Where(m => m.VisibleForCurrentTier(currentTier)).ToList();

		if (items != null)
		{
			for (int i = 0; i < items.Count; i++)
			{
				if (items[i].item is BoxShopItem)
				{
					BoxShopItem boxItem = items[i].item as BoxShopItem;

					if (!boxItem.VisibleForCurrentTier() || !boxItem.IsShowTime())
					{
						continue;
					}

					var boxDataCollection = BoxData.AllInBox(boxItem.id);
					foreach (BoxData box in boxDataCollection)
					{
						BaseShopItem item = Main.Instance.ShopData.GetStoreItem(box.item);
						if (item is WeaponShopItem)
						{
							WeaponShopItem weaponShop = item as WeaponShopItem;
							weapons.Add(weaponShop.id);
						}
					}
				}
			}
		}
		return weapons;
	}

	/// <summary>
	/// Same walk as GetAllMysteryPackWeapons but for costumes. Here the group items are not
	/// pre-filtered by story tier; only the box's own visibility and show-time checks apply.
	/// </summary>
	private List<string> GetAllMysteryPackCostumeItems()
	{
		List<string> costumes = new List<string>();
		List<StoreConfigGroupItem> items = Main.Instance.ShopData.storeConfig.FindGroupItems("packs");

		if (items != null)
		{
			for (int i = 0; i < items.Count; i++)
			{
				if (items[i].item is BoxShopItem)
				{
					BoxShopItem boxItem = items[i].item as BoxShopItem;

					if (!boxItem.VisibleForCurrentTier() || !boxItem.IsShowTime())
					{
						continue;
					}

					var boxDataCollection = BoxData.AllInBox(boxItem.id);
					foreach (BoxData box in boxDataCollection)
					{
						BaseShopItem item = Main.Instance.ShopData.GetStoreItem(box.item);
						if (item is CostumeShopItem)
						{
							CostumeShopItem costumeShop = item as CostumeShopItem;
							costumes.Add(costumeShop.id);
						}
					}
				}
			}
		}
		return costumes;
	}

	/// <summary>
	/// Same walk again, collecting helmet ids from visible, in-show-time boxes.
	/// </summary>
	private List<string> GetAllMysteryPackHelmetItems()
	{
		List<string> helmets = new List<string>();
		List<StoreConfigGroupItem> items = Main.Instance.ShopData.storeConfig.FindGroupItems("packs");

		if (items != null)
		{
			for (int i = 0; i < items.Count; i++)
			{
				if (items[i].item is BoxShopItem)
				{
					BoxShopItem boxItem = items[i].item as BoxShopItem;

					if (!boxItem.VisibleForCurrentTier() || !boxItem.IsShowTime())
					{
						continue;
					}

					var boxDataCollection = BoxData.AllInBox(boxItem.id);
					foreach (BoxData box in boxDataCollection)
					{
						BaseShopItem item = Main.Instance.ShopData.GetStoreItem(box.item);
						if (item is HelmetShopItem)
						{
							HelmetShopItem helmetShop = item as HelmetShopItem;
							helmets.Add(helmetShop.id);
						}
					}
				}
			}
		}
		return helmets;
	}

	/// <summary>
	/// Unique reward item ids across the whole mission reward table.
	/// </summary>
	private List<string> GetMissionRewardItemIDs()
	{
		List<string> itemIds = new List<string>();
		var itemList = Main.Instance.Data.missionRewardTableData;
		foreach (MissionRewardData data in itemList.Values)
		{
			if (!itemIds.Contains(data.rewardItemId))
			{
				itemIds.Add(data.rewardItemId);
			}
		}
		return itemIds;
	}

	/// <summary>
	/// Looks only at IAP items whose currency is "item" and whose target is a costume pack. It
	/// gathers the ids of everything in those packs without duplicates.
	/// </summary>
	private List<string> GetAllIAPPackItems()
	{
		List<string> iapItems = new List<string>();
		List<StoreConfigGroupItem> items = Main.Instance.ShopData.storeConfig.FindGroupItems("iaps");
		if (items != null)
		{
			for (int i = 0; i < items.Count; i++)
			{
				if (items[i].item is IAPShopItem)
				{
					IAPShopItem iapItem = items[i].item as IAPShopItem;
					if (iapItem == null)
					{
						continue;
					}

					CommonShopItem item = null;
					if (iapItem.currency.Equals("item"))
					{
						item = Main.Instance.ShopData.GetStoreItem(iapItem.itemId) as CommonShopItem;
					}
					if (item == null)
					{
						continue;
					}
					else if (item is CostumePackShopItem)
					{
						CostumePackShopItem shopItem = item as CostumePackShopItem;
						List<ShopPackData> packItem = ShopPackData.GetPackById(shopItem.id);
						if (packItem != null)
						{
							for (int j = 0; j < packItem.Count; j++)
							{
								ShopPackData data = packItem[j];
								if (data != null && !iapItems.Contains(data.item))
								{
									iapItems.Add(data.item);
								}
							}
						}
					}
				}
			}
		}
		return iapItems;
	}

	/// <summary>
	/// Weapon ids inside packs that are visible for the tier, pass IsHavingUniqueShopItem and are
	/// unlocked at the player's story tier. Both PopulateWeapons and the landing screen use it to
	/// decide when a weapon is sold through a pack.
	/// </summary>
	private List<string> GetAllPackWeapons()
	{
		List<string> weapons = new List<string>();
		int currentTier = Main.Instance.PlayerInfo.missions.storyTier;
		List<StoreConfigGroupItem> items = Main.Instance.ShopData.storeConfig.FindGroupItems("packs").Where(m => m.VisibleForCurrentTier(currentTier)).ToList();

		if (items != null)
		{
			for (int i = 0; i < items.Count; i++)
			{
				if (items[i].item is PackShopItem)
				{
					PackShopItem packItem = items[i].item as PackShopItem;

					if (!packItem.VisibleForCurrentTier())
					{
						continue;
					}

					if (!packItem.IsHavingUniqueShopItem())
					{
						continue;
					}
					
					if (Main.Instance.PlayerInfo.missions.storyTier < packItem.unlockTier)
					{
						continue;
					}

					var dataCollection = ShopPackData.GetPackById(packItem.id);
					if (dataCollection != null)
					{
						for (int j = 0; j < dataCollection.Count; j++)
						{
							CommonShopItem item = Main.Instance.ShopData.GetStoreItem(dataCollection[j].item) as CommonShopItem;
							if (item != null && item is WeaponShopItem)
							{
								WeaponShopItem weaponShop = item as WeaponShopItem;
								weapons.Add(weaponShop.id);
							}
						}
					}
				}
			}
		}
		return weapons;
	}

	/// <summary>
	/// PackShopItems must pass the uniqueness, unlock-tier and visibility checks, and special packs
	/// must also have their special offer active. Boxes must be visible and in show time. Any other
	/// item type in the group is added without checks. Selection follows the same rules as in
	/// PopulateWeapons.
	/// </summary>
	public void PopulatePacks(string groupName, string itemId, out BaseShopItemPlate plateToSelect)
	{
		plateToSelect = null;
		int currentTier = Main.Instance.PlayerInfo.missions.storyTier;
		List<StoreConfigGroupItem> items = Main.Instance.ShopData.storeConfig.FindGroupItems(groupName).Where(m => m.VisibleForCurrentTier(currentTier)).ToList();

		if (items != null)
		{
			for (int i = 0; i < items.Count; i++)
			{

				BaseShopItem packItem = items[i].item;
				if (packItem is PackShopItem)
				{
					PackShopItem pack = packItem as PackShopItem;
					if (!pack.IsHavingUniqueShopItem())
					{
						continue;
					}
					
					if (Main.Instance.PlayerInfo.missions.storyTier < pack.unlockTier)
					{
						continue;
					}
					if (!pack.VisibleForCurrentTier())
					{
						continue;
					}
					if (pack.isSpecialPack)
					{
						if (!pack.IsOnSpecialActive())
						{
							continue;
						}
					}
				}
				else if (packItem is BoxShopItem)
				{
					BoxShopItem box = packItem as BoxShopItem;

					if (!box.VisibleForCurrentTier() || !box.IsShowTime())
					{
						continue;
					}
				}

				BaseShopItemPlate plate = AddItem(packItem);
				if (plate != null)
					_shopPlates.Add(plate);
				if (plateToSelect == null)
					plateToSelect = plate;
				int selectedPriority = plateToSelect != null ? plateToSelect.GetSelectionPriority() : -1;
				if (itemId != string.Empty)
				{
					// For a box plate, itemId may name something inside a box. It is mapped
					// through GetMysteryBoxId, so asking for a box's content selects the box that
					// holds it.
					if (packItem is BoxShopItem)
					{
						CommonShopItem box = Main.Instance.ShopData.GetStoreItem(itemId) as CommonShopItem;
						if (box != null && box.VisibleForCurrentTier())
						{
							string boxItemId = box.GetMysteryBoxId();
							if (items[i].item.id == boxItemId)
							{
								plateToSelect = plate;
							}
						}
					}
					else if (items[i].item.id == itemId)
					{
						plateToSelect = plate;
					}
				}
				else if (plate.GetSelectionPriority() > selectedPriority)
				{
					plateToSelect = plate;
				}
			}
		}
	}

	/// <summary>
	/// One plate per consumable key in the data table, built from that consumable's first store
	/// item. The other store items of the same consumable forward their onStateChange to that
	/// plate's RefreshState, and Clear removes those subscriptions again. itemId is matched against
	/// the consumable key, not the store item id.
	/// </summary>
	public void PopulateConsumabesTypes(string itemId, out BaseShopItemPlate plateToSelect)
	{
		plateToSelect = null;
		string[] types = Main.Instance.Data.consumables.Keys.ToArray();
		var items = Main.Instance.ShopData.storeConfig.FindGroupItems("consumables").ToList();

			foreach (var consumable in types)
			{
				var consumableItems = items.FindAll(a => a.item is ConsumableShopItem && (a.item as ConsumableShopItem).consumable == consumable);
				HdDebug.Assert(consumableItems.Count > 0, " No consumable shop items for consumable " +  consumable);

				BaseShopItemPlate plate = null;
				var item = consumableItems[0];
				if (item != null)
				{
					var shopItem = item.item;
					plate = AddItem(shopItem);
					if (plate != null)
						_shopPlates.Add(plate);
					if (plateToSelect == null)
						plateToSelect = plate;
					// A consumable key such as the one ShowSecondaryScreen passes selects that
					// consumable's plate.
					if (itemId != string.Empty && (shopItem is ConsumableShopItem && itemId == (shopItem as ConsumableShopItem).consumable))
					{
						plateToSelect = plate;
					}

					for (int i = 1; i < consumableItems.Count; i++)
					{
						consumableItems[i].item.onStateChange += (plate as CommonShopItemPlate).RefreshState;
					}
				}
			}
	}



	/// <summary>
	/// Without validity checks, returns every costume of the type. With them, it keeps owned or
	/// tagged costumes. When canCostumeBeBought is set it also keeps costumes with a positive first
	/// or second price.
	/// </summary>
	private List<CostumeShopItem> GetCostumesForCostumeType(CostumeData.eCostumeType costumeType, bool checkForValidity,
		bool canCostumeBeBought)
	{
		List<CostumeShopItem> costs = new List<CostumeShopItem>();
		foreach (var kvp in Main.Instance.Data.costumes)
		{
			if (kvp.Value.CostumeType == costumeType)
			{
				var costDataItem = Main.Instance.ShopData.GetCostumeShopItemByCostume(kvp.Value.id);
				if (checkForValidity)
				{
					if (costDataItem.IsOwned() || costDataItem.IsTagged())
					{
						costs.Add(costDataItem);
					}
					else if (canCostumeBeBought)
					{
						if (costDataItem.price > 0 || costDataItem.price2 > 0)
						{
							costs.Add(costDataItem);
						}
					}
				}
				else
				{
					costs.Add(costDataItem);
				}
			}
		}
		return costs;
	}

	/// <summary>
	/// Builds the costume strip. A settings flag may hide the drag panel, and the Arnold setting
	/// enables or disables dragging and plate colliders. Per costume type it keeps the owned
	/// costume that needs the highest suit level, tags store costumes and helmets by where they can
	/// be obtained, and adds a plate for each kept costume that is owned or tagged. It then appends
	/// either two coming-soon plates or the group's pack plates.
	/// </summary>
	public void PopulateCostumePacks(string groupName, string itemId, out BaseShopItemPlate plateToSelect)
	{
		plateToSelect = null;
		_modelCamera.gameObject.SetActive(true);
		bool isConfigOn = false;
		if (Main.Instance.Settings.GetBool("Enable_Costumes_Shop_Item_Panel") != null && Main.Instance.Settings.GetBool("Enable_Costumes_Shop_Item_Panel").Value)
		{
			isConfigOn = true;
		}
		if (!isConfigOn)
		{
			SetVisibleDragPanel(false);
		}

		bool isArnoldOn = true;
		if (Main.Instance.Settings.GetBool("Arnold_enabled") != null)
		{
			isArnoldOn = Main.Instance.Settings.GetBool("Arnold_enabled").Value;
		}

		EnableDragList(isArnoldOn);

		string[] entries = Main.Instance.PlayerInfo.costumes.Enumeratecostumes();
		Dictionary<CostumeData.eCostumeType, CostumeData> availableCostumes = new Dictionary<CostumeData.eCostumeType, CostumeData>();
		List<StoreConfigItem> storeConfigCostumeList = new List<StoreConfigItem>();
		List<StoreConfigItem> storeConfigHelmetList = new List<StoreConfigItem>();
		for (int i = 0; i < entries.Count(); i++)
		{
			// Example: if the owned costumes A (level 2) and B (level 5) share a type, B replaces
			// A.
			CostumeData data = Main.Instance.Data.costumes[entries[i]];
			if (availableCostumes.ContainsKey(data.CostumeType))
			{
				if (data.statsSuitLevelToUnlock > availableCostumes[data.CostumeType].statsSuitLevelToUnlock)
				{
					availableCostumes[data.CostumeType] = data;
				}
			}
			else
			{
				// Arnold and T800 types are skipped before they are ever added. Every later
				// costume of those types also reaches this branch and is skipped.
				if (!isArnoldOn && (data.CostumeType == CostumeData.eCostumeType.Arnold || data.CostumeType == CostumeData.eCostumeType.T800))
				{
					continue;
				}

				availableCostumes.Add(data.CostumeType, data);

				// Store lists are gathered only for the first owned costume of each type, so each
				// type contributes its items once.
				storeConfigCostumeList.AddRange(Main.Instance.ShopData.GetCostumeShopItemByCostumeType(data.costumeType));
				storeConfigHelmetList.AddRange(Main.Instance.ShopData.GetHelmetShopItemByCostumeType(data.costumeType));
			}
		}
		string equippedCostumeId = Main.Instance.PlayerInfo.costumes.GetEquippedCostume();
		List<string> costumesInCommon = GetAllMysteryPackCostumeItems();
		List<string> helmetsInCommon = GetAllMysteryPackHelmetItems();
		List<string> iapItems = GetAllIAPPackItems();
		List<string> missRewardItems = GetMissionRewardItemIDs();

		// b records whether any source (mystery box, IAP pack, daily bonus or mission reward)
		// gives the item; an item with none is only logged.
		bool b = false;
		for (int i = 0; i < storeConfigCostumeList.Count; i++)
		{
			CostumeShopItem costumeitem = storeConfigCostumeList[i] as CostumeShopItem;
			b = false;
			costumeitem.ClearDynamicShopItemTags();
			if (costumesInCommon.Contains(costumeitem.id))
			{
				b = true;
				costumeitem.AddDynamicShopItemTag("Mys");
			}
			if (iapItems.Contains(costumeitem.id))
			{
				b = true;
				costumeitem.AddDynamicShopItemTag("iap");
			}
			if (DailyBonusManager.Instance != null && DailyBonusManager.Instance.IsRewardAvailable(costumeitem.id))
			{
				b = true;
				costumeitem.AddDynamicShopItemTag("DB");
			}
			if (missRewardItems.Contains(costumeitem.id))
			{
				b = true;
				costumeitem.AddDynamicShopItemTag("MissionReward");
			}

			if (!b)
			{
				HdDebug.Log("Warning: CostumeItem part is not given anywhere");
			}
		}
		b = false;
		for (int i = 0; i < storeConfigHelmetList.Count; i++)
		{
			HelmetShopItem helmetitem = storeConfigHelmetList[i] as HelmetShopItem;
			b = false;
			helmetitem.ClearDynamicShopItemTags();

			if (helmetsInCommon.Contains(helmetitem.id))
			{
				b = true;
				helmetitem.AddDynamicShopItemTag("Mys");
			}
			if (iapItems.Contains(helmetitem.id))
			{
				b = true;
				helmetitem.AddDynamicShopItemTag("iap");
			}
			if (DailyBonusManager.Instance != null && DailyBonusManager.Instance.IsRewardAvailable(helmetitem.id))
			{
				b = true;
				helmetitem.AddDynamicShopItemTag("DB");
			}
			if (missRewardItems.Contains(helmetitem.id))
			{
				b = true;
				helmetitem.AddDynamicShopItemTag("MissionReward");
			}
			if (!b)
			{
				HdDebug.Log("Warning : Helmet part is not given anywhere");
			}
		}
		// With an itemId the plate for that costume is selected; without one, the equipped
		// costume's plate.
		bool isFocus = string.IsNullOrEmpty(itemId) ? false : true;
		foreach (var activeCostume in availableCostumes)
		{
			var costShopItem = Main.Instance.ShopData.GetCostumeShopItemByCostume(activeCostume.Value.id);
			if (costShopItem.IsOwned() || costShopItem.IsTagged())
			{
				var plate = AddItem(costShopItem);
				if (plate != null)
					_shopPlates.Add(plate);
				if (plateToSelect == null)
					plateToSelect = plate;
				if ((!isFocus && activeCostume.Value.id == equippedCostumeId) || (isFocus && activeCostume.Value.id == itemId))
				{
					plateToSelect = plate;
				}
			}
		}

		bool isEnable = false;
		if (Main.Instance.Settings.GetBool("Enable_Costumes_Common_Soon") != null)
		{
			if (Main.Instance.Settings.GetBool("Enable_Costumes_Common_Soon").Value)
			{
				isEnable = true;
			}
		}
		if (isEnable)
		{
			for (int i = 0; i < 2; i++)
			{
				var plate = AddComingSoonItem();
				if (plate != null)
					_shopPlates.Add(plate);
			}
		}
		else
		{
			int currentTier = Main.Instance.PlayerInfo.missions.storyTier;
			// While the trial-purchase flag is set, pack plates are not auto-selected. The flag is
			// cleared and saved right away, so this holds for a single population.
			var popupShown = Main.Instance.PlayerInfo.stats.show_arnoldTrialPurcasePopup;
			List<StoreConfigGroupItem> items = Main.Instance.ShopData.storeConfig.FindGroupItems(groupName).Where(m => m.VisibleForCurrentTier(currentTier)).ToList();
			if (items != null)
			{
				for (int i = 0; i < items.Count; i++)
				{
					var packItem = items[i].item;
					var pack = packItem as CostumePackShopItem;
					if (pack != null && !pack.IsHavingUniqueShopItem())
					{
						continue;
					}

					// Only the active variant of a costume pack gets a plate.
					if (pack != null && !pack.IsActivePackVariant())
					{
						continue;
					}
					var plate = AddItem(packItem);
					if (plate != null)
						_shopPlates.Add(plate);
					if (plateToSelect == null && !popupShown)
						plateToSelect = plate;
					if (!string.IsNullOrEmpty((itemId)) && itemId == packItem.id)
					{
						plateToSelect = plate;
					}
				}
			}
			if (popupShown)
			{
				Main.Instance.PlayerInfo.stats.show_arnoldTrialPurcasePopup = false;
				Main.Instance.PlayerInfo.SaveImmediate();
			}
		}
	}

	/// <summary>
	/// Switches to the landing view: range buttons, welcome block and featured weapon.
	/// SelectPlate(null) runs ClearUI, which hides the event info and overlay lines, so both are
	/// switched back on afterwards.
	/// </summary>
	public void PopulateWithWeaponTypes()
	{
		_shortRangeButton.gameObject.SetActive(true);
		_mediumRangeButton.gameObject.SetActive(true);
		_longRangeButton.gameObject.SetActive(true);
		_secondaryFireButton.gameObject.SetActive(true);
		_buttonBottomLines.gameObject.SetActive(true);
		
		weaponPartsRoot.gameObject.SetActive(false);
		pveButtonRoot.gameObject.SetActive(false);
		pveHelpText.text = string.Empty;
		_modelCamera.Clear();
		_homeOverlay.SetPRButtonsVisible(false);
		_welcomeBlock.gameObject.SetActive(true);

		Clear();
		SelectPlate(null);

		mEventInfo.gameObject.SetActive(true);
		Home.instance.robocopView.bgOverlayLines.gameObject.SetActive(true);
		ShowWeaponOnLandingScreen();
		Home.instance.robocopView.bgTexture.color = new Color(1f,1f,1f,1f);
		
		_itemsClipPanel.clipSoftness = new Vector2(0, 0);
		_itemsClipPanel.Refresh();
		_dragPanel.ResetPosition();
		Util.SetLocalX(_dragPanel.transform, -UIUtil.ScreenWidth() / 2f);
	}

	/// <summary>
	/// Chooses and shows the featured weapon. While a valid one is already loaded, it only
	/// refreshes the event countdown, which is why Update can call it every frame. When the last
	/// weapon expired or none was set, it rebuilds the candidate list and rotates past the last one
	/// shown. The active event weapon is put first.
	/// </summary>
	public void ShowWeaponOnLandingScreen()
	{
		float lastWeaponSpawnTimestamp = Main.Instance.PlayerInfo.lastWeaponChangedTime;
		string lastWeaponId = Main.Instance.PlayerInfo.lastSpecialWeaponId;
		string specialGunId = string.Empty;
		bool isSpecialweaponExpired = false;
		bool isFirstTime = false;

		if (lastWeaponSpawnTimestamp != 0 && !string.IsNullOrEmpty(lastWeaponId))
		{
			specialGunId = lastWeaponId;
			SpecialGunData lastWeaponData = Main.Instance.Data.specialGunData[lastWeaponId];
			// Expiry uses time since app start. Example: changed at 100 s with a data time of 30
			// s, and now 140 s, gives an excess of 10 s, so the weapon is expired.
			float secondsSinceLastWeaponReset = Time.realtimeSinceStartup - lastWeaponSpawnTimestamp;
			float excessTime = secondsSinceLastWeaponReset - lastWeaponData.time;
			if (excessTime > 0)
			{
				isSpecialweaponExpired = true;
				isFirstTime = false;
			}
		}
		else
		{
			isSpecialweaponExpired = true;
			isFirstTime = true;
		}

		if (isSpecialweaponExpired)
		{
			// Drops previously injected event guns from the shared special-gun data, then
			// re-injects the current event weapon with a 10-second time at the front of the list.
			Main.Instance.Data.specialGunData = Main.Instance.Data.specialGunData.Where(m => m.Value.isThisEventGun == false).ToDictionary(m => m.Key, m => m.Value);
			List<string> weaponIds = Main.Instance.Data.specialGunData.Keys.ToList();

			if (Singleton<MissionManager>.Instance.GetCurrentActiveGlobalAssaultEventData() != null)
			{
				GlobalAssaultEventData activeEventData = Singleton<MissionManager>.Instance.GetCurrentActiveGlobalAssaultEventData();
				if(!Main.Instance.Data.specialGunData.ContainsKey(activeEventData.eventWeapon))
				{
					SpecialGunData sgData = new SpecialGunData();
					sgData.id = activeEventData.eventWeapon;
					sgData.header = activeEventData.header;
					sgData.text1 = activeEventData.text1;
					sgData.text2 = activeEventData.text2;
					sgData.eventWeaponMod = activeEventData.weaponMod;
					sgData.eventType = activeEventData.eventType;
					sgData.eventWeaponAmmoMod = activeEventData.ammoMod;
					sgData.eventAmmoUpgradeType = activeEventData.ammoUpgradeEnumType.ToString();
					sgData.time = 10;
					sgData.position = activeEventData.position;
					sgData.isThisEventGun = true;
					Main.Instance.Data.specialGunData[activeEventData.eventWeapon] = sgData;
					weaponIds.Insert(0, activeEventData.eventWeapon);
				}
			}

			bool shouldProcessPreviousId = !isFirstTime;

			if (shouldProcessPreviousId)
			{
				// Rotates the list left by (index + 1) so the entry after the last shown one comes
				// first. Example: [A, B, C] with B last gives two rotations, [C, A, B]. After C it
				// wraps to A. Nothing rotates when only one candidate exists.
				int previousIdIndexInTheList = weaponIds.FindIndex(x => x == lastWeaponId);
				if (previousIdIndexInTheList != -1 && weaponIds.Count > 1)
				{
					for (; previousIdIndexInTheList >= 0; previousIdIndexInTheList--)
					{
						string id = weaponIds[0];
						weaponIds.RemoveAt(0);
						weaponIds.Add(id);
					}
				}
			}

			for (int i = 0; i < weaponIds.Count; i++)
			{
				var shopItem = Main.Instance.ShopData.GetWeaponShopItemByWeapon(weaponIds[i]);
				//One special condition to avoid TSA item in offline mode.
				if (!BundleManager.Instance.IsBundlePresentForAsset(shopItem.GetWeaponData().modelPath + ".fbx") && Singleton<CacheManager>.Instance.OfflineMode)
				{
					continue;
				}
				if (weaponIds[i] != null)
				{
					specialGunId = weaponIds[i];
					break;
				}
				HdDebug.Assert(false, "Should we be here ?? ");
			}
		}

		// Same weapon still loaded: on expiry only the timestamp restarts, as with a single
		// candidate. The countdown is then updated and the method returns.
		if (specialGunId == lastWeaponId && _modelCamera.HasCurrentWeapon(specialGunId))
		{
			if (isSpecialweaponExpired)
			{
				Main.Instance.PlayerInfo.lastWeaponChangedTime = Time.realtimeSinceStartup;
			}
			if (eventWeaponGrp.gameObject.activeSelf) // Mentioned to update the Timer
			{
				if (Singleton<MissionManager>.Instance.GetCurrentActiveGlobalAssaultEventData() != null)
				{
					TimeSpan remainingTime = Singleton<MissionManager>.Instance.GetCurrentActiveGlobalAssaultEventData().GetRemainingTime();
					// Shows days, hours and minutes, then seconds separately. Example: 1 d 2 h 5
					// min 9 s gives "01:02:05" and "09".
					eventWeaponEventTimeMins.text = string.Format("{0:00}:{1:00}:{2:00}", remainingTime.Days,  remainingTime.Hours, remainingTime.Minutes);
					eventWeaponEventTimeSecs.text = string.Format("{0:00}", remainingTime.Seconds);
				}
			}
			return;
		}

		HdDebug.Assert(!string.IsNullOrEmpty(specialGunId), " No weapon to show on landing screen");

		Main.Instance.PlayerInfo.lastWeaponChangedTime = Time.realtimeSinceStartup;
		Main.Instance.PlayerInfo.lastSpecialWeaponId = specialGunId;

		string specialWeaponId = Main.Instance.PlayerInfo.lastSpecialWeaponId;
		SpecialGunData sgunData = Main.Instance.Data.specialGunData[specialGunId];
		featuredWeaponRoot.SetActive(false);
		if (!string.IsNullOrEmpty(specialWeaponId))
		{
			featuredWeaponRoot.SetActive(true);
			var weaponItem = Main.Instance.ShopData.GetWeaponShopItemByWeapon(specialWeaponId);
			var weaponData = weaponItem.GetWeaponData();
			var starRatingScript = Util.FindChildInHierarchy(featuredWeaponRoot, "StarRating").GetComponent<StarRatingScript>();
			if (starRatingScript != null)
			{
				var stars = weaponData.stars;
				var isPrecisionGun = weaponData.ammunition == WeaponData.AmmoType.PLM || weaponData.ammunition == WeaponData.AmmoType.PLP;

				starRatingScript.gameObject.SetActive(stars > 0);
				starRatingScript.SetStarRating(isPrecisionGun, stars, false);
				featuredWeaponAttackLabel1.text = weaponData.attackPower.ToString();
				featuredWeaponAttackLabel2.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_attack");
			}
			SetNameText(weaponItem.name);
			SetStoreInfoText(null);
			SetBulletIcon(weaponData);

			var needSeeAllPlayersButton = false;
			var packInLandingScreen = GetAllPackWeapons();
			if (packInLandingScreen != null && packInLandingScreen.Contains(weaponItem.id))
			{
				needSeeAllPlayersButton = true;
			}

			// An unbought pack weapon offers "buy pack", which opens the pack and returns to the
			// landing view. Any other weapon opens its range group with itself selected.
			if (needSeeAllPlayersButton && !weaponItem.IsBought())
			{
				string packId = weaponItem.GetPackId();
				_moreInfoButton.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_buy_pack"));
				_moreInfoButton.onClick = () =>
				{
					ShowPackScreenForWeapon(packId, PopulateWithWeaponTypes);
				};
			}
			else
			{
				_moreInfoButton.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_more_info"));
				_moreInfoButton.onClick = () =>
				{
					Populate(weaponItem.GetWeaponRangeGroup(), weaponItem.id);
					AddBackButtonAction(PopulateWithWeaponTypes);
				};
			}


			if (_modelCamera != null)
			{
				_modelCamera.gameObject.SetActive(true);
				_modelCamera.SetModelForShopLandingScreen(weaponItem.GetWeaponData(), sgunData);
			}

			// An event gun shows the event group with its header, weapon mod and event type; any
			// other gun shows the special group with its two texts.
			if (sgunData.isThisEventGun)
			{
				eventWeaponHeading.text = sgunData.header;
				eventWeaponLabel1.text = sgunData.eventWeaponMod.ToString();
				eventWeaponLabel2.text = sgunData.eventType;
				specialWeaponGrp.gameObject.SetActive(false);
				eventWeaponGrp.gameObject.SetActive(true);
			}
			else
			{
				specialWeaponHeadingLabel.text = sgunData.header;
				specialWeaponLabel2.text = sgunData.text1;
				specialWeaponLabel3.text = sgunData.text2;
				specialWeaponGrp.gameObject.SetActive(true);
				eventWeaponGrp.gameObject.SetActive(false);
			}
			bracket1.SetActive(true);
			weaponModRoot.SetActive(false);
			ammoModRoot.SetActive(false);
			pveEventName.text = string.Empty;
			bracket2.SetActive(false);


			SetStoreInfoText(!string.IsNullOrEmpty(weaponItem.GetWeaponData().storeText) ? Singleton<HdLocalizationManager>.Instance.Localize(weaponItem.GetWeaponData().storeText) : null);
		}
	}

	public void TweenPlaceFromTo(Vector3 from, Vector3 to)
	{
		if (_modelCamera != null)
		{
			_modelCamera.TweenPlaceFromTo(from, to);
		}
	}

	public void TweenModelRotationFromTo(Vector3 from, Vector3 to)
	{
		if (_modelCamera != null)
		{
			_modelCamera.TweenModelRotationFromTo(from, to);
		}
	}

	private void SetVisibleDragPanel(bool visible)
	{
		_dragPanel.gameObject.SetActive(visible);
	}

	/// <summary>
	/// Also toggles every collider under the panel, so plates stop reacting to touches when
	/// dragging is disabled.
	/// </summary>
	public void EnableDragList(bool enable)
	{
		_dragPanel.enabled = enable;
        
		Collider[] colliders = _dragPanel.GetComponentsInChildren<Collider>();
		foreach (Collider c in colliders)
		{
			c.enabled = enable;
		}

	}

	/// <summary>
	/// Re-populates the last group without any item id, so the group's default selection rule
	/// applies.
	/// </summary>
	public void Refresh()
	{
		Populate(lastGroupName);
	}

	/// <summary>
	/// Removes the RefreshState forwarding that PopulateConsumabesTypes added. It matches every
	/// consumable store item of the same consumable and includes inactive plates. It then removes
	/// all strip and consumable elements and resets the cursor. _shopPlates is emptied separately
	/// by Populate and OnDeactivate.
	/// </summary>
	private void Clear()
	{
		List<StoreConfigGroupItem> consumables = Main.Instance.ShopData.storeConfig.FindGroupItems("consumables").ToList();
		foreach (CommonShopItemPlate activePlate in base.GetComponentsInChildren<CommonShopItemPlate>(true))
		{
			if (activePlate.item is ConsumableShopItem)
			{
				var consumabelGroupItem = consumables.FindAll(a => a.item is ConsumableShopItem && (a.item as ConsumableShopItem).consumable == (activePlate.item as ConsumableShopItem).consumable);
				for (int i = 0; i < consumabelGroupItem.Count; i++)
				{
					consumabelGroupItem[i].item.onStateChange -= activePlate.RefreshState;
				}
			}
		}
		_panelOffscreenDisabler.Clear();
		_shopElements.ForEach(e => e.Remove());
		_shopElements.Clear();
		_gridX = 0;
		_consumableElements.ForEach(e => e.Remove());
		_consumableElements.Clear();
	}

	/// <summary>
	/// Adds an empty texture element at a given position. It does not move _gridX, but Clear still
	/// removes it.
	/// </summary>
	private void AddExtender(Vector3 pos)
	{
		NUIElement extender = this.AttachElement<NUIElement>(null, _shopGrid);
        extender.name = "Extender";
        extender.cachedTransform.localPosition = pos;
		extender.gameObject.layer = Const.LayerGui;
		extender.gameObject.AddComponent<UITexture>();
		
		_shopElements.Add(extender);
	}

	/// <summary>
	/// Places the separator at the cursor and advances by the margin plus the separator's x scale.
	/// The advance uses the prefab's scale before SetScale sets it to 5. Its alpha then animates
	/// from 0 to the requested value.
	/// </summary>
	private void AddVerticalSeparator(float height, float alpha)
	{
		NUIElement separator = this.AttachElement<NUIElement>("VerticalSeparator", _shopGrid);
		Util.SetLocal(separator.cachedTransform, _gridX, 0, 0);
		_gridX += ItemsMargin + separator.cachedTransform.localScale.x;
		Util.SetScale(separator.cachedTransform, 5, height, 1);
		var animation = Util.GetOrAddComponent<UIAnimationAlpha>(separator.gameObject);
		animation.Setup(0f, alpha, 0.3f, BottomAppearDuration, Interpolators.EasingType.Linear).Play();

		_shopElements.Add(separator);
	}

	/// <summary>
	/// Instantiates the prefab named by the item under "Plates/" and wires clicks to select the
	/// plate. It numbers the plate, places it at the cursor and plays an appear animation for the
	/// first three.
	/// </summary>
	private BaseShopItemPlate AddItem(BaseShopItem item)
	{
		BaseShopItemPlate plate = this.AttachElement<BaseShopItemPlate>("Plates/" + item.GetShopPrefabPath(), _shopGrid);
		plate.Init(item);
		plate.onClick = (BaseShopItem item_) =>
		{
			if (selectedPlate != plate)
			{
				SelectPlate(plate);
			}
		};
		
		// The number is Count/2 + 1, so with only plates in the strip the counts 0, 1, 2, 3 give
		// numbers 1, 1, 2, 2.
		plate.SetNumber(_shopElements.Count / 2 + 1);

		const float startDelay = 0.2f;
		const float delayStep = 0.35f;

		float itemWidth = plate.GetWidth();
		// The plate's centre is the cursor plus half its width. Example: 560-wide plates with an 8
		// margin give centres at 280 and 848, and the cursor ends at 1136.
		Util.SetLocal(plate.cachedTransform, _gridX + itemWidth / 2, 0, -10);
		_gridX += itemWidth + ItemsMargin;
		// Only the first three elements animate, with delays 0.2, 0.55 and 0.9 s.
		if (_shopElements.Count < 3)
		{ 
			plate.PlayAppearAnimation(startDelay + _shopElements.Count * delayStep);      
		}
		
		_shopElements.Add(plate);
		return plate;
	}

	/// <summary>
	/// Builds a placeholder plate whose two labels show localized settings texts. It returns null
	/// when either label or either setting is missing. Placement and numbering follow AddItem,
	/// without the click handler or the animation.
	/// </summary>
	private BaseShopItemPlate AddComingSoonItem()
	{
		BaseShopItemPlate plate = this.AttachElement<BaseShopItemPlate>("Plates/ComingSoonShopItemPlate", _shopGrid);
		GameObject mainDescription = Util.FindChild(plate.gameObject, "DescriptionsBlock/MainDescription");
		GameObject defaultDescription = Util.FindChild(plate.gameObject, "DescriptionsBlock/DefaultDescription");
		if (mainDescription == null || defaultDescription == null)
		{
			HdDebug.Assert(false);
			return null;
		}
		UILabel mainLabel = mainDescription.GetComponent<UILabel>();
		UILabel defaultLabel = defaultDescription.GetComponent<UILabel>();
		if (mainLabel == null || defaultLabel == null)
		{
			HdDebug.Assert(false);
			return null;
		}
		mainLabel.text = string.Empty;
		defaultLabel.text = string.Empty;
		if (Main.Instance.Settings.GetString("Skins_Comming_Soon_Text_1") == null || Main.Instance.Settings.GetString("Skins_Comming_Soon_Text_2") == null)
		{
			HdDebug.Assert(false);
			return null;
		}
		mainLabel.text = Singleton<HdLocalizationManager>.Instance.Localize(Main.Instance.Settings.GetString("Skins_Comming_Soon_Text_1").Value);
		defaultLabel.text = Singleton<HdLocalizationManager>.Instance.Localize(Main.Instance.Settings.GetString("Skins_Comming_Soon_Text_2").Value);

		plate.SetNumber(_shopElements.Count / 2 + 1);

		float itemWidth = plate.GetWidth();
		Util.SetLocal(plate.cachedTransform, _gridX + itemWidth / 2, 0, -10);
		_gridX += itemWidth + ItemsMargin;

		_shopElements.Add(plate);
		return plate;
	}

	/// <summary>
	/// Consumable plates are scaled to 1.2 when the screen is taller than 2.7 inches (pixel height
	/// divided by dpi). All plates are re-centred on each add. Example: width 300 and margin 8 give
	/// a spacing of 308; with two plates posX is -308, so the centres are -154 and 154.
	/// </summary>
	private BaseShopItemPlate AddConsumableItemPack(BaseShopItem item)
	{
		BaseShopItemPlate plate = this.AttachElement<BaseShopItemPlate>("Plates/ConsumableShopItemPlate", _consumableGrid);
		float scale = 1f;
		if (Screen.height / Screen.dpi > 2.7f)
		{
			scale = 1.2f;
		}
		plate.gameObject.transform.localScale = new Vector3(scale, scale, 1f);
		plate.Init(item);
		plate.onClick = (BaseShopItem item_) =>
		{
			if (selectedPlate != plate)
			{
				SelectPlate(plate);
			}
		};
		
		plate.SetNumber(_consumableElements.Count / 2 + 1);

		float itemWidth = plate.GetWidth() * scale;
		_consumableElements.Add(plate);

		var listCount = _consumableElements.Count;
		var distSinglePlate = itemWidth + ItemsMargin; //Distance between center of two plates
		var posX = -(listCount / 2f) * distSinglePlate; //Left most plate, will be negative

		for (var i = 0; i < _consumableElements.Count; i++)
		{
			
			var cachedTransform = _consumableElements[i].cachedTransform;
			Util.SetLocal(cachedTransform, posX + i * distSinglePlate + distSinglePlate / 2, 0, -10);    
		}

		if (_consumableElements.Count < 3)
		{

			plate.PlayAppearAnimation(0.2f + (_consumableElements.Count * 0.35f));
		}
		return plate;
	}

	/// <summary>
	/// Resets the whole detail area: model, labels, description, box and pack content, power,
	/// secondary ammo, both buttons, costume page and event info.
	/// </summary>
	private void ClearUI()
	{
		SetModel((WeaponData)null);
		SetNameText(null);
		SetStoreInfoText(null);
		SetBulletIcon((WeaponData)null);
		SetTitleText(null);
		SetDescription((string)null);
		SetMysteryBoxContent(false, null);
		SetPackContent(false, null);
		SetPower(null);
		SetSecondary(null);
		_button1.gameObject.SetActive(false);
		_button2.gameObject.SetActive(false);
		costumePageRoot.SetActive(false);
		if (costumePage != null)
		{
			costumePage.DeActivate();
		}
		mEventInfo.gameObject.SetActive(false);
		Home.instance.robocopView.bgOverlayLines.gameObject.SetActive(false);
	}

	/// <summary>
	/// Non-common plates cast to null, so selecting them just clears the detail UI.
	/// </summary>
	private void SelectPlate(BaseShopItemPlate plate)
	{
		SelectPlate(plate as CommonShopItemPlate);
	}

	/// <summary>
	/// Assigns the property first so the subscription and scroll flag follow the new plate. It then
	/// clears stats and dispatches on the item's runtime type. Weapon selection leaves both buttons
	/// hidden; SetBuyButtonStatus fills them once OnWeaponModelDownloaded reports the model.
	/// </summary>
	private void SelectPlate(CommonShopItemPlate plate)
	{
		BaseShopItem item = plate != null ? plate.item : null;
		selectedPlate = plate;

		_statsGrid.ClearStats();
		if (item == null)
		{
			ClearUI();
		}
		else if (item is WeaponShopItem)
		{
			SelectItem(item as WeaponShopItem);
		}
		else if (item is CostumeShopItem)
		{
			SelectItem(item as CostumeShopItem);
		}
		else if (item is ConsumableShopItem)
		{
			SelectItem(item as ConsumableShopItem);
		}
        else if (item is PackShopItem)
        {
            SelectItem(item as PackShopItem);
        }

		_orLabel.gameObject.SetActive(false);

		RefreshPanel();
	}

	/// <summary>
	/// "true" means every part is collected, so the weapon is bought and the parts panel hidden.
	/// Otherwise the mystery box screen opens to pick this weapon, and its callback returns to the
	/// weapon's range group. The group name is rebuilt as "Weapon" + range + "Range"; for example
	/// Short gives "WeaponShortRange".
	/// </summary>
	public void OnPressGoToSupplyButton(UIImageButton button, string buttonID, string data)
	{
		bool enoughWeapons = bool.Parse(data);
		if (enoughWeapons)
		{
			selectedPlate.item.Purchase();
			weaponPartsRoot.SetActive(false);
			GameAnalytics.LogItemUsed(selectedPlate.item.nameId, "Weapon", "Store", "Store");
		}
		else
		{
			string id = selectedPlate.item.id;
			string weaponGroup = "Weapon" + ((selectedPlate.item as WeaponShopItem).GetWeaponData().GetRange()).ToString() + "Range";
			string weaponName = selectedPlate.item.id;


			Main.Instance.Nui.OpenShopScreenMysteryBoxAndPickItem(id, () =>
			{
				Main.Instance.Nui.OpenShopScreenAndSelectItem(weaponGroup, weaponName, null);
			});
		}
	}

	/// <summary>
	/// Each of these three route handlers passes OpenShopScreenWeapons as the way back.
	/// </summary>
	public void OnPressGoToPVE(UIImageButton button, string buttonID, string data)
	{
		Main.Instance.Nui.OpenPvEScreen(Main.Instance.Nui.OpenShopScreenWeapons);
	}

	public void OnPressGoToVIP(UIImageButton button, string buttonID, string data)
	{
		Main.Instance.Nui.OpenTierSpenderScreen(Main.Instance.Nui.OpenShopScreenWeapons);
	}

	public void OnPressGoToSkins(UIImageButton button, string buttonID, string data)
	{
		Main.Instance.Nui.OpenShopScreenCostumes(Main.Instance.Nui.OpenShopScreenWeapons, string.Empty);
	}

	/// <summary>
	/// Shows a weapon's model, name and stats. If the player's upgrade summary names a different
	/// weapon model, that model and its data are shown. Stats are compared against a baseline: the
	/// equipped weapon of the same group, else the bought weapon with the highest attackPowerBase,
	/// else the item itself, in which case every stat matches.
	/// </summary>
	private void SelectItem(WeaponShopItem item)
	{
		var currentWeaponUpgrade = Main.Instance.PlayerInfo.upgrades;
		var upgradedWeaponItem = currentWeaponUpgrade.GetSummaryWeaponUpgrade(item.GetWeaponData().id);
		
		WeaponData weaponData;
		if (upgradedWeaponItem.weaponModelId == String.Empty)
		{
			SetModel(item.GetWeaponData());
			weaponData = item.GetWeaponData();
		}
		else
		{
			weaponData = Main.Instance.Data.weapons[upgradedWeaponItem.weaponModelId];
			HdDebug.Assert(weaponData != null, string.Format("{0} is not present in Firearms.xml", upgradedWeaponItem.weaponModelId));
			SetModel(weaponData);
		}

		SetTitleText(null);

		SetSecondary(null);

		string ammoSuffix = string.Empty;
		// PLM and PLP guns get a coloured ammo-name suffix after their name, the same pair of ammo
		// types the landing screen treats as precision guns.
		if(weaponData.ammunition == WeaponData.AmmoType.PLM || weaponData.ammunition == WeaponData.AmmoType.PLP)
		{
			ammoSuffix = String.Format("{0}",UIUtil.ToNGUIString(UIUtil.GetAmmoColor(weaponData.ammunition)) + " (" + UIUtil.GetAmmoName(weaponData.ammunition) + ")");
		}
		SetNameText(item.name + ammoSuffix);
		SetStoreInfoText(!string.IsNullOrEmpty(item.GetWeaponData().storeText) ? Singleton<HdLocalizationManager>.Instance.Localize(item.GetWeaponData().storeText) : null);
		SetBulletIcon(item.GetWeaponData());

		SetDescription(null);
		SetMysteryBoxContent(false, null);
		SetPackContent(false, null);

		_button1.gameObject.SetActive(false);
		_button2.gameObject.SetActive(false);

		weaponPartsRoot.SetActive(false);
		pveButtonRoot.gameObject.SetActive(false);
		pveHelpText.text = string.Empty;
		
		StoreConfigGroupItem equippedGroupItem = Main.Instance.ShopData.storeConfig.FindGroupItems(lastGroupName).Find(r => r.item is WeaponShopItem && (r.item as WeaponShopItem).IsEquipped());
		WeaponShopItem equippedItem = equippedGroupItem == null ? null : equippedGroupItem.item as WeaponShopItem;
		
		
		IEnumerable<WeaponShopItem> weaponsBought = Main.Instance.ShopData.storeConfig.FindGroupItems(lastGroupName).Where(r => r.item is WeaponShopItem && (r.item as WeaponShopItem).IsBought()).Select(i => i.item as WeaponShopItem);
		bool weaponsAreBought = weaponsBought.Count() > 0;
		WeaponShopItem bestWeaponAlreadyBought = null;
		
		if(weaponsAreBought)
		{
			foreach(var weapon in weaponsBought)
			{
					if(bestWeaponAlreadyBought == null || weapon.attackPowerBase > bestWeaponAlreadyBought.attackPowerBase)
						bestWeaponAlreadyBought = weapon;
			}
		}
		
		float weaponBaseAttackPower = item.attackPowerBase;
		float maxAmmoModCount = equippedItem == null ? (!weaponsAreBought ? item.ammoClip : bestWeaponAlreadyBought.ammoClip) : equippedItem.ammoClip;
		float maxPowerDmgMod = equippedItem == null ? (!weaponsAreBought ? item.damage : bestWeaponAlreadyBought.damage) : equippedItem.damage;
		string secondaryWeaponId = item.GetWeaponData().secondaryWeaponId;
		WeaponData weaponsData = null;
		
		Main.Instance.Data.weapons.TryGetValue(secondaryWeaponId, out weaponsData);
		
		
		float maxPowerReloadMod = equippedItem == null ? (!weaponsAreBought ? item.reloadTime : bestWeaponAlreadyBought.reloadTime) : equippedItem.reloadTime;
		float maxPowerROFMod = equippedItem == null ? (!weaponsAreBought ? item.rateOfFire : bestWeaponAlreadyBought.rateOfFire) : equippedItem.rateOfFire;
		float maxPowerCritDmgMod = equippedItem == null ? (!weaponsAreBought ? item.criticalDamage : bestWeaponAlreadyBought.criticalDamage) : equippedItem.criticalDamage;
		float maxPowerCritChanceMod = equippedItem == null ? (!weaponsAreBought ? item.criticalDamageProbability : bestWeaponAlreadyBought.criticalDamageProbability) : equippedItem.criticalDamageProbability;
		
		float maxPowerInWeaponCat = equippedItem == null ? (!weaponsAreBought ? item.attackPowerBase : bestWeaponAlreadyBought.attackPowerBase) : equippedItem.attackPowerBase;
		
		// Green highlighting is decided once from attack power alone and is applied to every stat
		// row.
		bool dynamicColorGreen = (item.attackPowerBase > maxPowerInWeaponCat);
		
		// Per weapon type, the values used as each stat bar's maximum.
		var currentTierStats = Main.Instance.ShopData.maxShopWeaponStatsByType[item.GetWeaponData().type];
		StatsInfoElement.Mode mode = StatsInfoElement.Mode.Override;
	
		var weaponData1 = item.GetWeaponData();
		if (weaponData1.GetRange() == RangeType.Medium)
		{
			_statsGrid.AddStat(Singleton<HdLocalizationManager>.Instance.Localize("loc_damage"), maxPowerDmgMod,
			                   item.damage, currentTierStats.damage, mode, dynamicColorGreen);
			if (weaponData1.exclusiveTo == WeaponData.Exclusivity.Arnold)
			{
				// Percentages of the item's maximum cooling. Example: usual 6, base 4 and max 8
				// give 75 for the current value and 50 for the baseline.
				float coolBaseArnold = (weaponData1.heatReduceSpeedUsual * 100) / item.heatReduceSpeedMax;
				float coolEfficiencyArnold = (weaponData1.heatReduceSpeedUsualBase * 100) / item.heatReduceSpeedMax;
				_statsGrid.AddStat(Singleton<HdLocalizationManager>.Instance.Localize("loc_cooling_efficiency"), coolEfficiencyArnold,
					coolBaseArnold, 100f, mode, dynamicColorGreen);

				// Heat per shot as a percentage of the base value. Example: 8 per shot against a
				// base of 10 shows 80 against 100.
				float heatPerShotReductionFactor = (weaponData1.heatPerShot * 100) /
				                                   (weaponData1.heatPerShotBase);
				_statsGrid.AddStat(Singleton<HdLocalizationManager>.Instance.Localize("loc_heat_per_shot"), 100f,
					heatPerShotReductionFactor,
					100f, mode, true); // Always green

			}
			else {
				_statsGrid.AddStat(Singleton<HdLocalizationManager>.Instance.Localize("loc_clip_size"), maxAmmoModCount,
					item.ammoClip, currentTierStats.ammoClip, mode, dynamicColorGreen);
				_statsGrid.AddStat(Singleton<HdLocalizationManager>.Instance.Localize("loc_rate_of_fire"), maxPowerROFMod,
					item.rateOfFire, currentTierStats.rateOfFire, mode, dynamicColorGreen);
			}
			_statsGrid.AddStat(Singleton<HdLocalizationManager>.Instance.Localize("loc_critical_chance"), maxPowerCritChanceMod, 
                item.criticalDamageProbability, currentTierStats.criticalDamageProbability, mode, dynamicColorGreen);
		}
		else if (weaponData1.GetRange() == RangeType.Long)
		{
			_statsGrid.AddStat(Singleton<HdLocalizationManager>.Instance.Localize("loc_damage"), maxPowerDmgMod,
				item.damage, currentTierStats.damage, mode, dynamicColorGreen);
			
			_statsGrid.AddStat(Singleton<HdLocalizationManager>.Instance.Localize("loc_reload"), maxPowerReloadMod,
				item.reloadTime, currentTierStats.reloadTime, mode, dynamicColorGreen);
			_statsGrid.AddStat(Singleton<HdLocalizationManager>.Instance.Localize("loc_rate_of_fire"), maxPowerROFMod,
				item.rateOfFire, currentTierStats.rateOfFire, mode, dynamicColorGreen);
			_statsGrid.AddStat(Singleton<HdLocalizationManager>.Instance.Localize("loc_clip_size"), maxAmmoModCount,
				item.ammoClip, currentTierStats.ammoClip, mode, dynamicColorGreen);
		}
		else if (weaponData1.GetRange() == RangeType.Short)
		{
			_statsGrid.AddStat(Singleton<HdLocalizationManager>.Instance.Localize("loc_damage"), maxPowerDmgMod,
				item.damage, currentTierStats.damage, mode, dynamicColorGreen);
			
			_statsGrid.AddStat(Singleton<HdLocalizationManager>.Instance.Localize("loc_reload"), maxPowerReloadMod,
				item.reloadTime, currentTierStats.reloadTime, mode, dynamicColorGreen);
			_statsGrid.AddStat(Singleton<HdLocalizationManager>.Instance.Localize("loc_rate_of_fire"), maxPowerROFMod,
				item.rateOfFire, currentTierStats.rateOfFire, mode, dynamicColorGreen);
			_statsGrid.AddStat(Singleton<HdLocalizationManager>.Instance.Localize("loc_critical_damage"), maxPowerCritDmgMod,
				item.criticalDamage, currentTierStats.criticalDamage, mode, dynamicColorGreen);
		}
		
		// Attack value and maximum. The colour compares the current attack with the item's own
		// base attack.
		SetPower(item.attackPower, item.powerMax, weaponBaseAttackPower);
	}

	/// <summary>
	/// Sets up the action buttons for a weapon in priority order. An unbought pack item offers "buy
	/// pack". A buyable weapon shows its price buttons. A bought weapon offers Equip and Upgrade.
	/// Anything else shows Locked. For unbought weapons, event, Arnold and parts rules then
	/// override the buttons and show a route to where the weapon can be obtained.
	/// </summary>
	private void SetBuyButtonStatus(WeaponShopItem item)
	{
		bool availableToBuy = item.CanBeBought();
		bool isPveRelatedEvent = item.IsDynamicShopItemTagPresent("PVE");
		bool isVIPRelatedEvent = item.IsDynamicShopItemTagPresent("VIP");
		bool isMysteryRelatedItem = item.IsDynamicShopItemTagPresent("Mys");
		bool isLTMRelatedItem = item.IsDynamicShopItemTagPresent("LTM");
		bool isPackRelatedItem = item.IsDynamicShopItemTagPresent("Pack");
		bool isArnoldRelated = item.IsDynamicShopItemTagPresent("Arnold");
		bool isDefaultPriceAvailable = item.IsDefaultPriceAvailable();
       
		if (isPackRelatedItem && !item.IsBought())
		{
			string packExclusive = item.GetPackId();
			_button1.gameObject.SetActive(true);
			_button1.SetStyle(UIMainButton.Style.Gold);
			_button1.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_buy_pack"));
			_button1.SetUpgradeIcon(false);
			_button1.pressSound = "menu_upgrade_item";
			_button1.onClick = delegate() {
					ShowPackScreenForWeapon(packExclusive, () =>
				{
					OpenLastSelectedWeapon(item.GetWeaponRangeGroup(), item.id);
				});
				};
			_button2.gameObject.SetActive(false);
		}
		else if (availableToBuy)
		{
			// The first button appears only with a default price, the second only with a second
			// price, so either can show alone.
			_button1.gameObject.SetActive(isDefaultPriceAvailable);
			_button1.SetStyle(UIMainButton.Style.Positive);
			if (item.IsOnSale())
			{
				_button1.SetText(UIUtil.FormatCurrencyIconFromFont(item.currency),
				                 UIUtil.FormatValueForCurrency(item.price, item.currency),
				                 UIUtil.FormatValueForCurrency(item.SalePrice, item.currency));
				// The same label offsets are used with and without a sale price.
				Util.SetLocalX(_button1Label1.cachedTransform, -55f);
				Util.SetLocalX(_button1Label2.cachedTransform, 85f);
			}
			else
			{
				_button1.SetText(UIUtil.FormatCurrencyIconFromFont(item.currency),
				                 UIUtil.FormatValueForCurrency(item.price, item.currency));
				Util.SetLocalX(_button1Label1.cachedTransform, -55f);
				Util.SetLocalX(_button1Label2.cachedTransform, 85f);
			}
			_button1.SetUpgradeIcon(false);
			_button1.pressSound = "menu_upgrade_purchased";
			_button1.onClick = () => item.Purchase();
			_button2.gameObject.SetActive(item.IsSecondPriceAvailable());
			_button2.SetStyle(UIMainButton.Style.Normal);
			_button2.SetText(UIUtil.FormatCurrencyIconFromFont(item.currency2),
				UIUtil.FormatValueForCurrency(item.price2, item.currency2));
			_button2.SetUpgradeIcon(false);
			_button2.pressSound = "menu_upgrade_purchased";
			_button2.onClick = () => item.PurchaseForSecondPrice();
		}
		else if (item.IsBought())
		{
			bool weaponCanBeEquiped = item.CanBeEquipped();
			CostumeData cd = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();
			// A holster the equipped costume cannot use hides both Equip and Upgrade. If the
			// weapon could otherwise be equipped, a packs button leading to skins is shown
			// instead.
			bool equippedCostumeHasCompatibleWeaponHolster = cd.CanEquipWeapon(item.GetWeaponData());
			_button1.gameObject.SetActive(weaponCanBeEquiped && equippedCostumeHasCompatibleWeaponHolster);
			_button1.SetStyle(UIMainButton.Style.Normal);
			_button1.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_equip"));
			_button1.pressSound = "menu_item_equipped";
			_button1.SetUpgradeIcon(false);
			_button1.onClick = () => item.Equip();

			_button2.gameObject.SetActive(item.CanBeUpgraded() && equippedCostumeHasCompatibleWeaponHolster);
			_button2.SetStyle(UIMainButton.Style.Positive);
			_button2.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_upgrade"));
			_button2.SetUpgradeIcon(true);
			_button2.pressSound = "menu_upgrade_item";
			_button2.onClick = () => Main.Instance.Nui.OpenUpgradeScreen(item, Main.Instance.Nui.OpenShopScreenLastGroup);
			weaponPartsRoot.SetActive(false);
			pveButtonRoot.gameObject.SetActive(false);
			pveHelpText.text = string.Empty;
			
			SetSecondary(item);

			if (weaponCanBeEquiped && !equippedCostumeHasCompatibleWeaponHolster)
			{
				pveButtonRoot.SetDelegateForButtonClicked(OnPressGoToSkins, "false");
				pveButtonRoot.gameObject.SetActive(true);
				pveButtonText.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_packs");
				pveHelpText.text = string.Empty;
			}

		}
		else
		{
			_button1.gameObject.SetActive(true);
			_button1.SetStyle(UIMainButton.Style.Disabled);
			_button1.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_locked"));
			_button1.pressSound = "menu_upgrade_item";
			_button1.onClick = null;
			_button2.gameObject.SetActive(false);
		}

		// Set when a PvE or VIP route has been shown, so the final else below does not hide that
		// route again.
		var weaponAccuired = false;

		if (!item.IsBought())
		{
			if (!isPackRelatedItem && !isMysteryRelatedItem)
			{
				// PvE and VIP tags block buying only when no default price exists, while the
				// Arnold tag always blocks it. Pack and mystery items skip this block.
				if ((isPveRelatedEvent && !isDefaultPriceAvailable) || (isVIPRelatedEvent && !isDefaultPriceAvailable) || isArnoldRelated)
				{
					if ((isPveRelatedEvent && !isDefaultPriceAvailable) || (isVIPRelatedEvent && !isDefaultPriceAvailable))
					{
						weaponAccuired = true;
					}
					weaponPartsRoot.SetActive(false);
					_button1.gameObject.SetActive(false);
					_button2.gameObject.SetActive(false);

					if (isArnoldRelated)
					{
						pveButtonRoot.SetDelegateForButtonClicked(OnPressGoToSkins, "false");
						pveButtonRoot.gameObject.SetActive(true);
						pveButtonText.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_packs");
						pveHelpText.text = string.Empty;
					}
					else if (isPveRelatedEvent && !isDefaultPriceAvailable)
					{
						if (Singleton<MissionManager>.Instance.GetCurrentActiveGlobalAssaultEventData() != null)
						{
							pveButtonRoot.SetDelegateForButtonClicked(OnPressGoToPVE, "false");
							pveButtonRoot.gameObject.SetActive(true);
							pveButtonText.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_pve_events");
							pveHelpText.text = string.Empty;
						}
						else
						{
							pveButtonRoot.gameObject.SetActive(false);
							pveHelpText.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_get_from_pve_events");
						}
					}
					else if (isVIPRelatedEvent && !isDefaultPriceAvailable)
					{
						if (Singleton<MissionManager>.Instance.GetCurrentActiveVIPEventData() != null)
						{
							pveButtonRoot.SetDelegateForButtonClicked(OnPressGoToVIP, "false");
							pveButtonRoot.gameObject.SetActive(true);
							pveButtonText.text = Singleton<HdLocalizationManager>.Instance.Localize("vip_events");
							pveHelpText.text = string.Empty;
						}
						else
						{
							pveButtonRoot.gameObject.SetActive(false);
							pveHelpText.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_get_from_vip_events");
						}
					}
				}
			}

			// A buyable weapon made from parts overrides everything above with the parts panel
			// showing collected/required, for example "3 / 10".
			if (availableToBuy && item.GetWeaponData().weaponParts > 0)
			{
				var partsCollected = Main.Instance.PlayerInfo.weapons.GetWeaponPartsCollected(item.GetWeaponData().id);
				weaponPartsRoot.SetActive(true);
				pveButtonRoot.gameObject.SetActive(false);
				pveHelpText.text = string.Empty;
				weaponPartsInfo.text = string.Format("{0} / {1}",partsCollected , item.GetWeaponData().weaponParts);
				_button1.gameObject.SetActive(false);
				_button2.gameObject.SetActive(false);
				specOpButton.gameObject.SetActive(false);
				goToSupplyCrateButton.gameObject.SetActive(false);
				// With parts still missing, the route shown follows this precedence: LTM gives
				// spec op, then Mys gives supply crates with userData "false", then PvE, then VIP.
				if(partsCollected < item.GetWeaponData().weaponParts)
				{
					if (isLTMRelatedItem)
					{
						goToSupplyCrateButton.gameObject.SetActive(false);
						specOpButton.gameObject.SetActive(true);
						specOpButton.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_spec_op"));
					}
					else if (isMysteryRelatedItem)
                    {
                        goToSupplyCrateButton.gameObject.SetActive(true);
                        weaponPartsTitle.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_parts_required");
						buttonText.text = Singleton<HdLocalizationManager>.Instance.Localize("find_in_crates");
						goToSupplyCrateButton.userData = "false";
                        weaponPartIcon.spriteName = "m_box";
                        weaponPartIcon.MakePixelPerfect();
                    }
                    else if (isPveRelatedEvent)
					{
						pveButtonRoot.SetDelegateForButtonClicked(OnPressGoToPVE, "false");
						pveButtonRoot.gameObject.SetActive(true);
						pveButtonText.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_pve_events");
						pveHelpText.text = string.Empty;
					}
                    else if (isVIPRelatedEvent)
					{
						pveButtonRoot.SetDelegateForButtonClicked(OnPressGoToVIP, "false");
						pveButtonRoot.gameObject.SetActive(true);
						pveButtonText.text = Singleton<HdLocalizationManager>.Instance.Localize("vip_events");
						pveHelpText.text = string.Empty;
					}
					helpInfo.text = string.Format("{0} {1} {2} {3}  {4} ", UIUtil.ToNGUIString(Color.grey) + Singleton<HdLocalizationManager>.Instance.Localize("loc_collect"),  UIUtil.ToNGUIString(Color.white) + Singleton<HdLocalizationManager>.Instance.Localize("loc_all"),
                        item.GetWeaponData().weaponParts.ToString(),
                        Singleton<HdLocalizationManager>.Instance.Localize("loc_parts"),
						UIUtil.ToNGUIString(Color.grey) + "\n" + Singleton<HdLocalizationManager>.Instance.Localize("to_own_this_weapon")
					);
				}
				else
				{
					// userData "true" makes the crate button purchase, or craft, the weapon.
					goToSupplyCrateButton.gameObject.SetActive(true);
					weaponPartsTitle.text = Singleton<HdLocalizationManager>.Instance.Localize("all_collected");
					helpInfo.text = Singleton<HdLocalizationManager>.Instance.Localize("you_have_collected_all_parts");
					goToSupplyCrateButton.userData = "true";
					weaponPartIcon.spriteName = "Forge_icon";
					weaponPartIcon.MakePixelPerfect();
					buttonText.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_craft");
				}
			}
			else if(!weaponAccuired)
			{
				weaponPartsRoot.SetActive(false);
				pveButtonRoot.gameObject.SetActive(false);
				pveHelpText.text = string.Empty;
			}
		}

		// The second button appears 0.2 s after the first.
		if (_button1.gameObject.activeSelf)
		{
			_button1.PlayAppearAnimation(0f);
		}
		if (_button2.gameObject.activeSelf)
		{
			_button2.PlayAppearAnimation(0.2f);
		}
	}

	/// <summary>
	/// Clears the main detail area and rebuilds the centre consumable grid with one plate per
	/// tier-visible store item of this consumable. A box item instead calls Give(true) and keeps
	/// the detail area empty.
	/// </summary>
	private void SelectItem(ConsumableShopItem item)
	{
		SetModel((WeaponData)null);
		SetPower(null);
		SetTitleText(null);

		if (_mysteryBoxItem != null && _mysteryBoxItem.popup != null)
		{
			_mysteryBoxItem.popup.Close();
		}
		_mysteryBoxItem = null;
		int currentTier = Main.Instance.PlayerInfo.missions.storyTier;
		List<StoreConfigGroupItem> items = Main.Instance.ShopData.storeConfig.FindGroupItems("consumables").Where(m => m.VisibleForCurrentTier(currentTier)).ToList();
		items = items.FindAll(a => a.item is ConsumableShopItem && (a.item as ConsumableShopItem).consumable == item.consumable);

		_gridX = 0;
		_consumableElements.ForEach(e => e.Remove());
		_consumableElements.Clear();
		_consumablePlates.Clear();

		if (item is BoxShopItem)
		{
			SetNameText(null);
			_mysteryBoxItem = item as BoxShopItem;
			_mysteryBoxItem.Give(true);
			SetPackContent(false, null);
			SetDescription(null);
			_button1.gameObject.SetActive(false);
			_button2.gameObject.SetActive(false);
			UIUtil.SetActive(_modelImage, false);
		}
		else
		{
			ConsumableData data = Main.Instance.Data.consumables[item.consumable];
			// The localization key is built from the consumable's type name between "loc_" and
			// "_packs".
			string typeName = Singleton<HdLocalizationManager>.Instance.Localize(typeName = "loc_" + data.typeName + "_packs");
			SetNameText(typeName);
			SetStoreInfoText(null);
			SetBulletIcon(Main.Instance.Data.consumables[item.consumable].shopIcon);

			foreach (StoreConfigGroupItem groupItem in items)
			{
				AddConsumableItemPack(groupItem.item as ConsumableShopItem);
			}
		}

		_button1.gameObject.SetActive(false);
		_button2.gameObject.SetActive(false);
	}

	/// <summary>
	/// Called when a weapon model finishes downloading; only then are the buy, equip and upgrade
	/// buttons shown.
	/// </summary>
	public void OnWeaponModelDownloaded(string itemId)
	{
		var weaponShopItem = Main.Instance.ShopData.GetWeaponShopItemByWeapon(itemId);
		SetBuyButtonStatus(weaponShopItem);
	}

	/// <summary>
	/// These three callbacks forward only while the costume page is active.
	/// </summary>
	public void OnCostumePackModelDownloaded(string costumePackId)
	{
		if (costumePage != null && costumePage.IsActive())
		{
			costumePage.OnCostumePackModelLoaded(costumePackId);
		}
	}

	public void OnCostumeModelDownloaded(string costumeId)
	{
		if (costumePage != null && costumePage.IsActive())
		{
			costumePage.OnCostumeHelmetModelLoaded(costumeId);
		}
	}

	public void OnHelmetModelDownloaded(string helmetId)
	{
		if (costumePage != null && costumePage.IsActive())
		{
			costumePage.OnHelmetModelDownloaded(helmetId);
		}
	}

	public bool IsWeaponLoaded()
	{
		return _modelCamera.IsModelLoaded();
	}

	/// <summary>
	/// Opens the costume page with every owned, tagged or buyable costume of the selected costume's
	/// type. SetModel and SetHelmetModel are passed as the page's model callbacks.
	/// </summary>
	private void SelectItem(CostumeShopItem item)
	{
		CostumeData costumeData = item.GetCostumeData();
		SetPower(null);
		SetTitleText(null);
		string costumeName = string.Empty;

		costumeName = Singleton<HdLocalizationManager>.Instance.Localize(item.playerNameId);

		SetNameText(costumeName);
		SetStoreInfoText(null);
		_button1.gameObject.SetActive(false);
		_button2.gameObject.SetActive(false);

		costumePage.Activate(GetCostumesForCostumeType(costumeData.CostumeType, true, true), SetModel, SetHelmetModel);

		if (costumeData.CostumeType == CostumeData.eCostumeType.Arnold)
			App.Instance.PlayArnoldUIVoice("BeTheTerminator", App.VOPlayMethod.Normal);
	}

	/// <summary>
	/// Costume packs go to the costume page; any other pack shows its contents and buy button.
	/// </summary>
	private void SelectItem(PackShopItem item)
	{
		if (item is CostumePackShopItem)
		{
			SelectCostumePack(item as CostumePackShopItem);
		}
		else
		{
			SelectWeaponPack(item);
		}
	}

	private void SelectCostumePack(CostumePackShopItem item)
	{
		SetPower(null);
		SetTitleText(null);
		string costumeName = string.Empty;
		costumeName = Singleton<HdLocalizationManager>.Instance.Localize(item.nameId);

		SetNameText(costumeName);
		SetStoreInfoText(null);
		SetDescription(null);
		SetMysteryBoxContent(false, null);
		
		costumePage.Activate(item, SetModel);

		_button1.gameObject.SetActive(false);
		_button2.gameObject.SetActive(false);
		_packButton.gameObject.SetActive(false);
		_packLine.gameObject.SetActive(false);

		// The voice line plays when the pack's name id contains "arnold" in any letter case.
		if (item.nameId.ToLower().Contains("arnold"))
			App.Instance.PlayArnoldUIVoice("BeTheTerminator", App.VOPlayMethod.Normal);
	}

	private void SelectWeaponPack(PackShopItem item)
	{

		SetPower(null);
		SetTitleText(null);
		string packName = UIUtil.ToNGUIString(Main.Instance.Nui.colors.fontGold) + Singleton<HdLocalizationManager>.Instance.Localize(item.nameId);
		SetNameText(packName);
		SetStoreInfoText(null);
		SetDescription(null);
		SetMysteryBoxContent(false, null);
		SetPackContent(true, item);

		_button1.gameObject.SetActive(false);
		_button2.gameObject.SetActive(false);
		_button1.gameObject.SetActive(false);
		_button2.gameObject.SetActive(false);
		_packLine.gameObject.SetActive(true);
		// Special packs with an IAP item use the store price and purchase flow. Other packs use
		// currency pricing, showing both prices during a sale.
		if (item.isSpecialPack && item.IAPItem != null)
		{
			_packButton.gameObject.SetActive(item.CanBeBought());
			IAPShopItem iap = item.IAPItem as IAPShopItem;
			_packButton.SetText(iap.GetPrice().ToString());
			_packButton.onClick = () => iap.Purchase();
		}
		else
		{
			_packButton.gameObject.SetActive(item.CanBeBought());
			if (item.IsOnSale())
			{
				_packButton.SetText(UIUtil.FormatCurrencyIconFromFont(item.currency),
					UIUtil.FormatValueForCurrency(item.price, item.currency),
					UIUtil.FormatValueForCurrency(item.SalePrice, item.currency));
			}
			else
			{
				_packButton.SetText(UIUtil.FormatCurrencyIconFromFont(item.currency),
					UIUtil.FormatValueForCurrency(item.price, item.currency));
			}
			_packButton.onClick = () => item.Purchase();
		}
	}

	/// <summary>
	/// Hides the label for null or empty text; otherwise it plays the typing animation.
	/// </summary>
	private void SetTitleText(string text)
	{
		_titleLabel.gameObject.SetActive(!string.IsNullOrEmpty(text));
		_titleLabel.text = text;
		if (!string.IsNullOrEmpty(text))
		{
			UIAnimation animation = Util.GetOrAddComponent<UIAnimationTypingText>(_titleLabel.gameObject).Setup(text, 0.3f, BottomAppearDuration, Interpolators.EasingType.Linear);
			animation.ForcePlay();
		}
	}

	private void SetBulletIcon(string path)
	{
		UIUtil.SetTexture(mBulletIcon, path);
		mBulletIcon.MakePixelPerfect();
		// Scaled to 0.59 of pixel-perfect size; for example a 64-pixel texture ends up about 37.8
		// units wide.
		mBulletIcon.cachedTransform.localScale = new Vector3(mBulletIcon.cachedTransform.localScale.x * 0.59f, mBulletIcon.cachedTransform.localScale.y * 0.59f, mBulletIcon.cachedTransform.localScale.z);
		UIUtil.SetActive(mBulletIcon, true);
	}

	private void SetBulletIcon(WeaponData weaponData)
	{
		if (weaponData == null)
		{
			UIUtil.SetActive(mBulletIcon, false);
		}
		else
		{
			var ammo = weaponData.ammunitionBase;
			// The icon stays hidden when no ammo texture could be set.
			var success = UIUtil.SetAmmoTexture(mBulletIcon, ammo);
			UIUtil.SetActive(mBulletIcon, success);
			if (success)
			{
				mBulletIcon.MakePixelPerfect();
				mBulletIcon.cachedTransform.localScale = new Vector3(mBulletIcon.cachedTransform.localScale.x * 0.59f, mBulletIcon.cachedTransform.localScale.y * 0.59f, mBulletIcon.cachedTransform.localScale.z);
			}
		}
	}

	/// <summary>
	/// Null hides the box and removes its click handler. Each range maps to a launcher consumable
	/// id and ammo icon, with a back action that reopens this weapon. The owned count is padded to
	/// three digits, for example 7 gives "007".
	/// </summary>
	private void SetSecondary(WeaponShopItem item)
	{
		UISimpleButton uiButton = _secondaryAmmoBox.GetComponent<UISimpleButton>();
		if (item == null)
		{
			_secondaryAmmoBox.gameObject.SetActive(false);
			uiButton.onClick = null;
			return;
		}

		WeaponData weaponData = item.GetWeaponData();
		_secondaryAmmoBox.gameObject.SetActive(true);
		if(weaponData.GetRange() == RangeType.Short)
		{
			UIUtil.SetAmmoTexture(_secondaryAmmoIcon, WeaponData.AmmoType.EMP);
			uiButton.onClick = (() => ShowSecondaryScreen("LAUNCHER_EMP", () => { OpenLastSelectedWeapon("WeaponShortRange", item.id); }));
		}
		else if (weaponData.GetRange() == RangeType.Medium)
		{
			UIUtil.SetAmmoTexture(_secondaryAmmoIcon, WeaponData.AmmoType.Grenade);
			uiButton.onClick = (() => ShowSecondaryScreen("LAUNCHER_G52", () => { OpenLastSelectedWeapon("WeaponMediumRange", item.id); }));
		}
		else if (weaponData.GetRange() == RangeType.Long)
		{
			UIUtil.SetAmmoTexture(_secondaryAmmoIcon, WeaponData.AmmoType.Rocket);
			uiButton.onClick = (() => ShowSecondaryScreen("LAUNCHER_R52", () => { OpenLastSelectedWeapon("WeaponLongRange", item.id); }));
		}
		var secondaryWeaponId = weaponData.secondaryWeaponId;
		var secondaryWeaponCount = Main.Instance.PlayerInfo.consumables.GetConsumableCount(secondaryWeaponId);
		_secondaryAmmoCount.text = secondaryWeaponCount.ToString("000");
	}

	public void SpecialPackOfferEnd()
	{
		// Repopulates packs with no item id once a special offer ends, which drops its plate.
		Populate("packs", string.Empty);
	}

	public void SelectSPecialPack(PackShopItem item)
	{

	}

	public void ShowSecondaryScreen(string itemId, System.Action action)
	{
		_secondaryAmmoBox.gameObject.SetActive(false);
		Main.Instance.Nui.OpenShopScreenAndSelectItem("consumables", itemId, action);
	}

	public void OpenLastSelectedWeapon(string groupId, string itemId)
	{
		Main.Instance.Nui.OpenShopScreenAndSelectItem(groupId, itemId, null);
	}

	public void ShowPackScreenForWeapon(string packId, System.Action action)
	{
		// Hides the model camera before switching to the packs group.
		_modelCamera.gameObject.SetActive(false);
		Main.Instance.Nui.OpenShopScreenAndSelectItem("packs", packId, action);
	}

	/// <summary>
	/// Replaces any previous reward effect with a fresh instance under rewardTransform and plays
	/// the "claim_fire" sound once.
	/// </summary>
	public void ShowReward()
	{
		if (_rewardAnimation != null)
		{
			Destroy(_rewardAnimation);
		}
		_rewardAnimation = Instantiate(rewardEffect) as GameObject;
		_rewardAnimation.SetActive(true);
		Util.SetParentAndReset(_rewardAnimation, rewardTransform.gameObject);
		Zenmetor.SoundManager.ISoundEffectInstance instance;
		using (Zenmetor.SoundManager.ISoundEffect effect = SoundManager.Instance.GetEffect("claim_fire"))
		{
			instance = effect.SpawnInstance();
			instance.Play();
		}
		if (instance != null)
		{
			instance.Dispose();
		}
	}
	
	/// <summary>
	/// Also toggles the label's parent object, so the info box disappears whenever the text is
	/// empty.
	/// </summary>
	private void SetStoreInfoText(string text)
	{
		if (_storeItemInfoLabel == null)
		{
			return;
		}
		bool isValid = !string.IsNullOrEmpty(text);
		_storeItemInfoLabel.gameObject.SetActive(isValid);
		storeItemInfoParent.SetActive(isValid);
		_storeItemInfoLabel.text = text;
	}

	/// <summary>
	/// Name label with typing animation. The line sprite follows the label's visibility.
	/// </summary>
	private void SetNameText(string text)
	{
		_nameLabel.gameObject.SetActive(!string.IsNullOrEmpty(text));
		_nameLabel.text = text;
		if (!string.IsNullOrEmpty(text))
		{
			UIAnimation animation = Util.GetOrAddComponent<UIAnimationTypingText>(_nameLabel.gameObject).Setup(text, 0.3f, BottomAppearDuration, Interpolators.EasingType.Linear);
			animation.ForcePlay();
		}
		_lineSprite.gameObject.SetActive(!string.IsNullOrEmpty(text)); //No need to have a Line over Null Things
	}

	private void SetDescription(string text1)
	{
		SetDescription(text1, null);
	}

	private void SetDescription(string text1, string text2)
	{
		SetDescription(text1, text2, null, null);
	}

	/// <summary>
	/// The description box is shown only when text1 is set, and text2 is shown only inside it. The
	/// title and icon arguments are not read.
	/// </summary>
	private void SetDescription(string text1, string text2, string title, Texture icon)
	{
		bool isEnabled = !string.IsNullOrEmpty(text1);
		_descriptionLabel.cachedTransform.parent.gameObject.SetActive(isEnabled);
		if (isEnabled)
		{
			_descriptionLabel.text = text1;
			Util.GetOrAddComponent<UIAnimationTypingText>(_descriptionLabel.gameObject).Setup(text1, 0.3f, BottomAppearDuration, Interpolators.EasingType.Linear).ForcePlay();

			if (!string.IsNullOrEmpty(text2))
			{
				UIUtil.SetActive(_descriptionLabel1, true);
				_descriptionLabel1.text = text2;
				Util.GetOrAddComponent<UIAnimationTypingText>(_descriptionLabel1.gameObject).Setup(text2, 0.3f, BottomAppearDuration, Interpolators.EasingType.Linear).ForcePlay();
			}
			else
			{
				UIUtil.SetActive(_descriptionLabel1, false);
			}
		}
	}

	/// <summary>
	/// Hiding the content also closes any open box popup and forgets the box. When shown, the first
	/// valuable item in the box supplies the texture. The HC icon appears for non-"hard" currency
	/// and the RP icon for "hard".
	/// </summary>
	private void SetMysteryBoxContent(bool visible, BoxShopItem boxShopItem)
	{
		_mysteryBoxContent.SetActive(visible);
		if (!visible && _mysteryBoxItem != null && _mysteryBoxItem.popup != null)
		{
			_mysteryBoxItem.popup.Close();
			_mysteryBoxItem = null;
		}
		if (visible && boxShopItem != null)
		{
			var dataItem =
				BoxData.AllInBox(boxShopItem.id)
				.Where(b => b.IsValuable()).FirstOrDefault();
			if (dataItem != null)
			{
				var item = Main.Instance.ShopData.GetStoreItem(dataItem.GetItem());
				_mysteryBoxWeaponTexture.mainTexture = item.imageTexture;
			} else {
				_mysteryBoxWeaponTexture.mainTexture = null;
			}
			_mysteryBoxHCIcon.gameObject.SetActive(boxShopItem.currency != "hard");
			_mysteryBoxRPIcon.gameObject.SetActive(boxShopItem.currency == "hard");
		}
		_mysteryBoxSCIcon.gameObject.SetActive(visible);
		_mysteryBoxItemIcon1.gameObject.SetActive(visible);
		_mysteryBoxItemIcon2.gameObject.SetActive(visible);
	}

	/// <summary>
	/// Showing pack content replaces the model with an empty resource. Pack items are scaled to 1.2
	/// on screens taller than 2.7 inches.
	/// </summary>
	private void SetPackContent(bool visible, PackShopItem packShopItem)
	{
		if (visible)
		{
			SetModelFromResource(string.Empty, Vector3.zero, Vector3.zero, Color.white);
		}

		_packPlates.SetPackContent(visible, packShopItem);
		_packLine.gameObject.SetActive(visible);
		if (Screen.height / Screen.dpi > 2.7f)
		{
			packItemsRoot.transform.localScale = new Vector3(1.2f, 1.2f, 1f);
		}
	}

	private void SetPower(float? power)
	{
		SetPower(power, 0, 0);
	}

	/// <summary>
	/// Null hides the panel. The value is green above comparePower, red below and white when equal,
	/// and NGUI's "[-]" closes the colour tag. Example: power 120, compare 100, max 200 gives a
	/// green "120[-]/" and "200".
	/// </summary>
	private void SetPower(float? power, float maxPower, float comparePower)
	{
		if (power != null)
		{
			_powerInfoPanel.gameObject.SetActive(true);
			_powerTitle.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_attack");
			float powerF = power == null ? 0f : power.Value;
			UIColors colours = Main.Instance.Nui.colors;
			Color col = powerF > comparePower ? colours.statsPositive : (powerF < comparePower ? colours.statsNegative : Color.white);
			_powerValue.text = UIUtil.ToNGUIString(col) + powerF.ToString() + "[-]/";
			_powerMax.text = maxPower.ToString();
		}
		else
		{
			_powerInfoPanel.gameObject.SetActive(false);
		}
	}

	private void SetModelFromResource(string resourcePath, Vector3 pos, Vector3 rot, Color color)
	{
		_modelCamera.SetModelFromResource(resourcePath, pos, rot, color);
	}

	/// <summary>
	/// A null weapon hides the model image but is still passed to the model camera.
	/// </summary>
	private void SetModel(WeaponData data)
	{
		if (data == null)
		{
			UIUtil.SetActive(_modelImage, false);
		}

		_modelCamera.SetModel(data);
	}

	private void SetHelmetModel(HelmetShopItem shopItem)
	{
		if (shopItem == null)
		{
			UIUtil.SetActive(_modelImage, false);
		}

		_modelCamera.SetModel(shopItem.GetHelmetData());
	}

	private void GoToSpecOp()
	{
		Main.Instance.Nui.OpenMissionsScreenSelectLTM();
	}

	private void SetModel(CostumeShopItem costumeItem, HelmetShopItem helmetItem)
	{
		if (costumeItem != null && helmetItem != null)
		{
			SetModel(costumeItem.GetCostumeData(), helmetItem.GetHelmetData());
		}
		else
		{
			UIUtil.SetActive(_modelImage, false);
		}
	}

	private void SetModel(CostumeData data, HelmetData helmetData)
	{
		if (data == null)
		{
			UIUtil.SetActive(_modelImage, false);
		}

		_modelCamera.SetModel(data, helmetData);
	}

	private void SetModel(HelmetShopItem shopItem)
	{
		if (shopItem == null)
		{
			UIUtil.SetActive(_modelImage, false);
		}

		_modelCamera.SetModel(shopItem.GetHelmetData());
	}

	private void SetModel(CostumePackShopItem shopItem)
	{
		if (shopItem == null)
		{
			UIUtil.SetActive(_modelImage, false);
		}

		_modelCamera.SetModel(shopItem);
	}

	private void OnWindowOpen(NUIWindow w)
	{
		UpdateModelVisibility();
	}

    private void OnWindowClose(NUIWindow w)
    {
        UpdateModelVisibility();
    }

	/// <summary>
	/// While any popup is open, the model camera and its collider are disabled. Costume pack
	/// selections are left to the costume page.
	/// </summary>
	private void UpdateModelVisibility()
	{
		var show = Main.Instance.Nui.GetActivePopupsCount() == 0;
		if (selectedPlate != null && !(selectedPlate.item is CostumePackShopItem))
		{
			_modelCamera.camera.enabled = show;
			_modelCamera.EnableCollider(show,true);
		}
        
	}

	/// <summary>
	/// Skips all work while bundles load or data is incomplete. Otherwise it auto-scrolls toward
	/// the selected plate, updates the event lock countdown and keeps the landing screen's featured
	/// weapon current.
	/// </summary>
	private void Update()
	{
		if (BundleManager.Instance.IsBusy() || !Main.Instance.Data.IsFullyLoaded)
		{
			return;
		}
		if (_selectedPlate != null && _scrollToSelectedPlate)
		{
			// Any horizontal momentum above 0.005 counts as the user scrolling, and the
			// auto-scroll stops.
			if (Mathf.Abs(_dragPanel.currentMomentum.x) > 5f * 0.001f)
			{
				//user scrolls panel so no need to scroll to selected plate
				_scrollToSelectedPlate = false;
			}
			else
			{
				var screenPoint = Main.Instance.Nui.uiCamera.cachedCamera.WorldToViewportPoint(_selectedPlate.transform.position);
				float deltaX = 0f;
				// deltaX is how far the plate lies outside the 0.2–0.8 viewport band. Example: x =
				// 0.9 gives 0.1. The step uses a frame time capped at 0.1 s and never exceeds that
				// distance in screen units. Scrolling stops once the distance falls below 0.05.
				if (screenPoint.x > 0.8f)
				{
					deltaX = screenPoint.x - 0.8f;
				}
				else if (screenPoint.x < 0.2f)
				{
					deltaX = screenPoint.x - 0.2f;
				}

				float maxDeltaX = Mathf.Abs(deltaX * UIUtil.ScreenWidth());
				float weight = Interpolators.cubicOut(Mathf.Clamp01(Mathf.Abs(deltaX) * 1.3f), 40f, 4960f, 1f);
				if (_dragPanel.enabled)
				{
					_dragPanel.MoveRelative(new Vector3(Mathf.Clamp(-Mathf.Sign(deltaX) * Mathf.Min(Time.deltaTime, 0.1f) * weight, -maxDeltaX, maxDeltaX), 0, 0));
				}
				if (Mathf.Abs(deltaX) < 0.05f)
				{
					_scrollToSelectedPlate = false;
				}
			}
		}

		if (_selectedPlate != null && _selectedPlate.item != null)
		{
			// Checked every 0.5 s: an item locked by an event shows Locked with the time until the
			// event starts.
			if (Util.DoRarely(this, "timer_check", 0.5f))
			{
				if (_selectedPlate.item.IsLockedByEvent())
				{
					_button1.SetText(Singleton<HdLocalizationManager>.Instance.Localize("loc_locked"), 
					                 Util.ToRBCStyleString(Main.Instance.Data.missionEvent.timeTillStart, true));
				}
			}
		}
		
		// Runs every frame while the landing view's range buttons are visible, so the featured
		// weapon rotates as soon as it expires.
		if(_shortRangeButton.gameObject.activeSelf)
			ShowWeaponOnLandingScreen();
	}

	#region For Tutorial

	/// <summary>
	/// The "Hidden" child's active state is what the property below reads and writes.
	/// </summary>
	GameObject tutorialBlindBoxes
	{
		get
		{
			Transform container = transform.Find("Hidden");
			return container.gameObject;
		}
	}

	public bool areTutorialBlindBoxesOpened
	{
		get
		{
			return !tutorialBlindBoxes.activeSelf;
		}

		set
		{
			tutorialBlindBoxes.SetActive(!value);
		}
	}

	#endregion

	/// <summary>
	/// Sorts ascending by attackPowerBase and writes back a new list through the ref parameter.
	/// Pairs where either entry is not a weapon are never swapped. isSwapped is true after a pass
	/// that made no swap, which ends the loop.
	/// </summary>
	private void BubbleSortWeapons(ref List<StoreConfigGroupItem> unsortedItems)
	{
		if (unsortedItems == null || (unsortedItems != null && unsortedItems.Count <= 1))
		{
			return;
		}

		StoreConfigGroupItem[] sortedArray = unsortedItems.ToArray();
		bool isSwapped = false;

		while (!isSwapped)
		{
			isSwapped = true;
			StoreConfigGroupItem swapTemp = null;

			for (int i = 0 ; i < sortedArray.Length - 1 ; ++ i)
			{
				if (
					sortedArray[i].item != null		&& sortedArray[i].item is WeaponShopItem &&
					sortedArray[i+1].item != null	&& sortedArray[i+1].item is WeaponShopItem && 
					(sortedArray[i].item as WeaponShopItem).attackPowerBase > 
					(sortedArray[i+1].item as WeaponShopItem).attackPowerBase)
				{
					swapTemp = sortedArray[i];
					sortedArray[i] = sortedArray[i+1];
					sortedArray[i+1] = swapTemp;
					swapTemp = null;

					isSwapped = false;
				}
			}
		}

		unsortedItems = sortedArray.ToList();
	}
}
