/*
 * Drives the home-screen overlay: the currency, RP, XP, energy and fury readouts, the back button,
 * the bank and side buttons, the Facebook button and a timed special-pack offer. Awake looks up
 * child widgets by path and wires their clicks. OnActivate subscribes to stat events and refreshes
 * the labels, and OnDeactivate unsubscribes. Update runs each frame to animate the energy bar,
 * tick the timers, trigger the one-time starter-pack popup and surface finished upgrades.
 * Back-button behaviour is a stack of actions that other screens push; pressing the button pops
 * and runs the top one, and the button shows only while the stack is non-empty.
 */
using Zenmetor.Plugins.AInAppPurchase;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class HomeOverlay : NUIWindow {
	private const float sideMargin = 128f; //px
	private const float xpBarRightMargin = 49.2f;//px
	private const float xpBarLeftMargin = 250f;//px
	private const float levelLabelMargin = 65f;//px
	
	private const float energyBlockLeftMargin = 130f; //px
	private const float energyBlockRightMargin = 832f; //px
	private const float energyBlockMarginLeft = 36f; //px
	private const float energyBlockMarginRight = 56f; //px
	private const float energyLabelSpace = 228f; // px
	
	private const float hcLabelOffset = 400f; // px
	private const float scLabelOffset = 400f; // px
	private const float rpLabelOffset = 420f; // px
	private const float plusButtonOffset = 78f; // px
	
	private const float energyButtonOffset = 108f; //px
	
	
	/// <summary>
	/// Pending back actions, newest on top; RefreshBackButton ties the back button's visibility to
	/// this stack's count.
	/// </summary>
	private Stack<Action> _onBackButtonStack = new Stack<Action>(4);
	
	public static HomeOverlay Open() {
		return NUIWindow.Open<HomeOverlay>();
	}
	
	public override bool IsBlockingInput() {
		return false;
	}
	
	/// <summary>
	/// Set before the popped action is invoked, so the action itself can read which back action is
	/// running.
	/// </summary>
	public Action lastBackButtonAction { get; private set; }
	
	public Transform backButtonTransform {
		get {
			return _backButton == null ? null : _backButton.transform;
		}
	}
	
	public UILabel hcLabel { get { return _hcLabel; } }
	
	public override bool IsCached() {
		return true;
	}
	
	public Material distortionMaterial;
	
	private UISimpleButton _backButton;
	private UISimpleButton _dailyBonusButton;
	private Transform _energyBlock;
	private DiscreteProgressBar _maxEnergyBar;
	private DiscreteProgressBar _energyBar;
	private UILabel _energyLabel;
	private UILabel _energyTitleLabel;
	private	UISprite _energyLine;
	private UILabel _energyTimeLabel;
	private UISimpleButton _plusButton;
	private UISimpleButton _addEnergyButton;
	private UISprite _furyEnergyIcon;
	private UISimpleButton _addFuryButton;
	private Transform _xpTransform;
	private XPProgressBar _xpBar;
	private UISprite _xpLine;
	private UISprite _topMenuBackLeft;
	private UISprite _topMenuBackRight;
	private UILabel _levelLabel;
	private UILabel _rpLabel;
	private UILabel _rpMaxLabel;
	private UILabel _scLabel;
	private UILabel _hcLabel;
	private UILabel _rpLabelIcon;
	private UILabel _scLabelIcon;
	private UILabel _hcLabelIcon;
	private UISlider _rpProgressBar;
	
	private UISimpleButton _getMoreGoldButton;
	
	private UISimpleButton _getMoreGamesButton;
	private UILabelCustom _moreGamesBadgeLabel;
	private GameObject _moreGamesBadge;
	private bool _weaponUpgradePopupActive = false;
	
	private Transform _timeErrorBlock;
	
	public UIAnimation energySpendAnim;
	
	private UnityEngine.Transform _topMenu;
	private bool _topMenuOnPlace = false;
	private Vector3 _topMenuPosition = Vector3.zero;
	
	private UISlider furyEnergyBar;
	private UILabel furyTimer;
	private GameObject furyEnergyBarRoot;

	private UISimpleButton _fbLoginButton;

	[SerializeField] private UISimpleButton specialPack;

	[SerializeField] private UILabel specialPackTimer;
	
	[SerializeField] private UILabel specialPackTitle;

	[SerializeField] private UITexture specialPackTexture;

	private bool isSpecialPackActive;

	private PackShopItem _activeSpecialPack;

	private TimeSpan _cachedTime;

	/// <summary>
	/// Holds the fury button colour captured when it was greyed out; SetFuryEnergy later restores
	/// alpha to 1 from this copy when un-greying.
	/// </summary>
	private Color c;
	private bool _animatingEnergyBarFillup;
	private float _animTimer;
	private float _animTime = .4f;
	private float _startEnergyValue;
	/// <summary>
	/// Energy value last drawn on the bar; starting at -1 makes the first Update see a difference
	/// and animate from there to the real energy.
	/// </summary>
	private float _cachedEnergy = -1f;

	public void ShowBlackSuitInfo(bool show) {
	}

	/// <summary>
	/// The fury bar and the energy block are shown mutually exclusively; the energy block also
	/// needs energy enabled in common data, so it can stay hidden when the fury bar is hidden.
	/// </summary>
	public void SetVisibilityOfFuryEnergyBar(bool visible) {
		furyEnergyBarRoot.SetActive(visible);
		_energyBlock.gameObject.SetActive(!visible && Main.Instance.Data.common.enabledEnergy);
	}

	/// <summary>
	/// Replaces the whole stack with at most one action; passing null empties it and hides the back
	/// button.
	/// </summary>
	public void SetBackButtonAction(Action action) {
		_onBackButtonStack.Clear();
		if (action != null) {
			_onBackButtonStack.Push(action);
		}
		RefreshBackButton();
	}

	/// <summary>
	/// Pushes on top of any existing actions, so the next back press runs this one first.
	/// </summary>
	public void AddBackButtonAction(Action action) {
		_onBackButtonStack.Push(action);
		RefreshBackButton();
	}

	public void SetBankButtonStatus(bool status) {
		// While a tutorial is running the bank button stays disabled even when status is true.
		_plusButton.isDisabled = !status || Tutorial.IsRunning();
	}

	/// <summary>
	/// The refresh comes after the action runs because the action may itself push or clear actions;
	/// with an empty stack the press only hides the button.
	/// </summary>
	public void PopAndExecuteBackButtonAction() {
		if (_onBackButtonStack.Count > 0) {
			lastBackButtonAction = _onBackButtonStack.Pop();
			lastBackButtonAction();
		}
		RefreshBackButton();
	}

	private void RefreshBackButton() {
		_backButton.gameObject.SetActive(_onBackButtonStack.Count > 0);
	}

	private void Awake() {
		// Each call resolves a child by its hierarchy path into the given field; the paths must
		// match the overlay prefab for the wiring below to work.
		GetComponent (ref _backButton, "TopLeft/BackButton");
		GetComponent (ref _dailyBonusButton, "TopLeft/DailyBonusButton");
		GetComponent (ref _energyBlock, "TopLeft/Energy");
		GetComponent (ref _energyBar, "TopLeft/Energy/ProgressBar");
		GetComponent (ref _maxEnergyBar, "TopLeft/Energy/MaxProgressBar");
		GetComponent (ref _energyLabel, "TopLeft/Energy/Label");
		GetComponent (ref _energyTitleLabel, "TopLeft/Energy/LabelSTm");
		GetComponent (ref _energyLine, "TopLeft/Energy/Line");
		GetComponent (ref _energyTimeLabel, "TopLeft/Energy/TimeLabel");
		GetComponent (ref _plusButton, "TopRight/PlusButton");
		GetComponent (ref _addEnergyButton, "TopLeft/Energy/AddEnergyButton");
		GetComponent (ref _addFuryButton,"TopLeft/FuryEnergy/AddFuryButton");
		GetComponent (ref _furyEnergyIcon,  "TopLeft/FuryEnergy/energyIcon");
		GetComponent (ref _xpTransform, "TopLeft/XP");
		GetComponent (ref _xpBar, "TopLeft/XP/ProgressBar");
		GetComponent (ref _xpLine, "TopLeft/XP/Line");
		GetComponent (ref _levelLabel, "TopLeft/XP/LevelLabel");
		GetComponent (ref _rpLabel, "TopRight/Stats/VaultProgressBar/RPLabel");
		GetComponent (ref _rpMaxLabel, "TopRight/Stats/RPMaxLabel");
		GetComponent (ref _rpLabelIcon, "TopRight/Stats/RPLabelIcon");
		GetComponent (ref _rpProgressBar, "TopRight/Stats/VaultProgressBar");
		GetComponent (ref _scLabel, "TopRight/Stats/SCLabel");
		GetComponent (ref _hcLabel, "TopRight/Stats/HCLabel");
		GetComponent (ref _scLabelIcon, "TopRight/Stats/SCLabelIcon");
		GetComponent (ref _hcLabelIcon, "TopRight/Stats/HCLabelIcon");
		GetComponent (ref _topMenuBackLeft, "TopMenu/BackgroundLeft");
		GetComponent (ref _topMenuBackRight, "TopMenu/BackgroundRight");
		GetComponent (ref _topMenu, "TopMenu");
		GetComponent (ref _timeErrorBlock, "TopLeft/TimeErrorBlock");
		GetComponent (ref furyEnergyBar, "TopLeft/FuryEnergy/ProgressBar");
		GetComponent (ref furyTimer, "TopLeft/FuryEnergy/Time");

		// Root of the fury bar, used by SetVisibilityOfFuryEnergyBar to show or hide it as a
		// whole.
		furyEnergyBarRoot = HdGameObjectUtils.FindChildRecursively(gameObject, "FuryEnergy");
		
		UISimpleButton button = _timeErrorBlock.GetComponent<UISimpleButton>();
		if (button != null) {
			button.onClick += ShowTimerErrorPopUp;
		}

	
		_backButton.onClick += () => {
			PopAndExecuteBackButtonAction();
		};
		
		// Assigned with = rather than +=, so this replaces any earlier daily-bonus handler; the
		// home screen is passed as what to open afterwards.
		_dailyBonusButton.onClick = () => {
			Main.Instance.Nui.OpenDailyBonusScreen(Main.Instance.Nui.OpenHomeScreen);
		};
		
		RefreshBackButton();

		_plusButton.onClick += () => {
			ShowBank();
		};

		_addEnergyButton.onClick += () => {
			OnAddEnergyButtonClicked();
		};

		_addFuryButton.onClick += () => {
			OnAddFuryButtonClicked();
		};

		GetComponent (ref _getMoreGamesButton, "Left/Objects/GetMoreGamesButton");
		GetComponent (ref _moreGamesBadgeLabel, "Left/Objects/GetMoreGamesButton/Badge/BadgeLabel");
		// The badge object is the label's parent, so showing or hiding it hides the label too.
		_moreGamesBadge = _moreGamesBadgeLabel == null ? null : _moreGamesBadgeLabel.transform.parent.gameObject;
		if(_getMoreGamesButton) {
			// Visibility is first set from the quality flag; the marketplace check below can then
			// only hide it, never show it.
			_getMoreGamesButton.gameObject.SetActive(QualitySetter.PlayHavenEnabled);
			_getMoreGamesButton.onClick += () => {
				App.Instance.GetMoreGames();
			};

			if(!Marketplace.IsSupported(StoreCapability.CUSTOM_MARKETPLACE)) {
				_getMoreGamesButton.gameObject.SetActive(false);
			}

			String badgeNumber = Zenmetor.PlayHavenInterface.GetBadgeNumber();
			// A null or empty badge number hides the badge; any other string is shown as is.
			if(!string.IsNullOrEmpty(badgeNumber) && _moreGamesBadge != null) {			
				_moreGamesBadge.SetActive(true);
				_moreGamesBadgeLabel.text = badgeNumber.ToString();
			}
			else if (_moreGamesBadge != null) {
				_moreGamesBadge.SetActive(false);
			}
		}

		GetComponent (ref _getMoreGoldButton, "Left/Objects/GetMoreGoldButton");
		if(_getMoreGoldButton) {
			_getMoreGoldButton.gameObject.SetActive(true);
			_getMoreGoldButton.onClick += () => {
				App.Instance.GetFreeGold();
			};
		}
		
		GetComponent(ref _fbLoginButton, "TopLeft/FbLoginButton");
		PluginFacebook facebook = Singleton<PluginManager>.Instance.Facebook;
		_fbLoginButton.gameObject.SetActive(facebook.Enabled);
		UpdateFbButtonState();
		if (facebook.Enabled)
		{
			FacebookManager fbmngr = FacebookManager.instance;
			// When logged in, the button invites friends: on the global assault screen it sends a
			// PVE event challenge, elsewhere a game invite, and each grants its reward only when
			// the callback reports success. When logged out it starts a login instead.
			_fbLoginButton.onClick = () => {
				if (facebook.IsLoggedIn)
				{
					if (Main.Instance.Nui.screen is GlobalAssaultScreen) {
						facebook.ChallengeFriends(Singleton<HdLocalizationManager>.Instance.Localize("loc_fb_invite_pve_title"), "pve_event", string.Empty, string.Empty, delegate(bool success) {
							if (success) {
							    fbmngr.RewardForFriendInviteToPVEEvent();
						    }
						});
					} else {
						facebook.InviteFriends(Singleton<HdLocalizationManager>.Instance.Localize("loc_fb_invite_game_title"), delegate(bool success) {
						    if (success) {
							    fbmngr.RewardForFriendInviteToGame();
						    }
						});
					}
				}
				else
				{
					facebook.Login(PluginFacebook.DefaultScopes, delegate(bool bError) {
						// Runs on every login callback; a successful login runs the first-login
						// reward check, while an error without a login opens an OK-only info popup
						// with its speaker image hidden.
						UpdateFbButtonState();
						if (facebook.IsLoggedIn)
						{
							OnFacebookLogin();
						}
						else if (bError)
						{
							var confirmation = InfoPopup.Open();
							confirmation.Init(Singleton<HdLocalizationManager>.Instance.Localize("Facebook"), Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_fb_login_failed_text"));
							
							GameObject speaker = Util.FindChild(confirmation, "SpeakerTexture");
							if(speaker != null)
							    speaker.SetActive(false);
							
							confirmation.AddButton(Singleton<HdLocalizationManager>.Instance.Localize("generic_ok"));
						}
					});
				}
			};
		}

		// Covers a session that is already logged in when the overlay wakes, so the first-login
		// reward check also runs without a button press.
		if (facebook.IsLoggedIn)
		{
			HdDebug.Log("Facebook user is logged in");
			OnFacebookLogin();
		}
	}
	
	public void UpdateFbButtonState()
	{
	}
	
	private void OnFacebookLogin()
	{
		FacebookManager.instance.CheckRewardForFirstLogin();
	}

	private void OnAddEnergyButtonClicked() {
		// At full energy the button does nothing; below max it opens the not-enough-energy popup
		// with the energy title.
		if (Main.Instance.PlayerInfo.stats.energy < Main.Instance.PlayerInfo.stats.maxEnergy) {
			NotEnoughEnergyPopup popup = NotEnoughEnergyPopup.Open();
			popup.SetTitle(Singleton<HdLocalizationManager>.Instance.Localize("loc_energy"));
		}
	}
	
	private void OnAddFuryButtonClicked() {
		// Same rule as the energy button, applied to fury energy and its own popup.
		if (Main.Instance.PlayerInfo.stats.furyEnergy < Main.Instance.PlayerInfo.stats.maxFuryEnergy) {
			NotEnoughFuryEnergyPopup popup = NotEnoughFuryEnergyPopup.Open();
			popup.SetTitle(Singleton<HdLocalizationManager>.Instance.Localize("loc_fury"));
		}
	}

	private void ShowBank() {
		// Ignored during a tutorial; otherwise it logs the click with the "home" source before
		// opening the bank on its first tab index.
		if (!Tutorial.IsRunning()) {
			GameAnalytics.LogAddCurrencyClicked("home");
			BankPopup.Open(0);
		}
	}

	private void ShowTimerErrorPopUp() {
		// The time-error popup is held back until the menu tutorial is finished, matching the
		// condition under which Update shows the error block.
		if (Tutorial.IsMenuTutorialFinished()) {
			Main.Instance.Nui.ShowTimeErrorPopup();
		}
	}

	private void Start() {
		UpdatePlayerInfo();
		
		Singleton<PluginManager>.Instance.VideoAds.AndroidPreloadVideos();
	}
	
	public void PlayAppearAnimation() {
		if (_getMoreGamesButton) {
			Util.GetOrAddComponent<UIAnimationMoveHere>(_getMoreGamesButton.gameObject).Setup(-500f, 0f, 0f, 1.2f, Interpolators.EasingType.QuinticOut).Play();
		}
		if (_getMoreGoldButton) {
			Util.GetOrAddComponent<UIAnimationMoveHere>(_getMoreGoldButton.gameObject).Setup(-500f, 0f, 0f, 1.2f, Interpolators.EasingType.QuinticOut).Play();
		}
	}
	
	public void PlayCloseAnimation() {
		// Guarded by the flag so the top menu is sent upward once from its stored position; the
		// flag is cleared right after so a second call does nothing.
		if (_topMenuOnPlace) {
			_topMenu.gameObject.AddComponent<UIAnimationMoveAbsolute> ().Setup (_topMenuPosition, _topMenuPosition + new Vector3 (0f, 500f, 0f), 0f, 1.2f, Interpolators.EasingType.QuinticOut).Play ();
			_topMenuOnPlace = false;	
		}
	}
	
	protected override void OnLayout() {
	}

	/// <summary>
	/// Subscriptions here are paired with the removals in OnDeactivate; every activate adds
	/// handlers again, so each activate must be matched by a deactivate to avoid double updates.
	/// </summary>
	protected override void OnActivate() {
		PlayAppearAnimation();

		Main.Instance.Events.onSoftCurrencyChanged += OnStatsChange;
		Main.Instance.Events.onHardCurrencyChanged += OnStatsChange;
		Main.Instance.Events.onRpChanged += OnStatsChange;
		Main.Instance.Events.onUpgradeCompleted += OnUpgradeCompleted;
		Main.Instance.perkManager.OnRpMaxChanged += UpdatePlayerInfo;

		_energyBlock.gameObject.SetActive(Main.Instance.Data.common.enabledEnergy);

		_weaponUpgradePopupActive = false;
		
		UpdatePlayerInfo();
		
		// Each activation starts with the energy block showing (if energy is enabled) and the fury
		// bar hidden; the daily bonus icon is hidden until ShowDailyBonusIcon is called.
		SetVisibilityOfFuryEnergyBar(false);
		
		_dailyBonusButton.gameObject.SetActive (false);

		_plusButton.isDisabled = Tutorial.IsRunning();

		_addEnergyButton.isDisabled = Tutorial.IsRunning();
		
		UpdateFbButtonState();
		
		CheckAndInitialiseSpecialPack();
	}

	/// <summary>
	/// Returns the first special pack, in store list order, that reports itself as special-active
	/// and still has time left; with none it returns null.
	/// </summary>
	private PackShopItem GetAvailableSpecialPack() {
		PackShopItem specialPack = null;
		var specialPackList = Main.Instance.ShopData.storeConfig.AllPackItemsList.Where(m => m.isSpecialPack).ToList();
		// ToList never returns null, so in practice only the count matters here.
		if (specialPackList != null && specialPackList.Count  >= 1) {
			foreach (var pack in specialPackList)
			{
				if (pack.IsOnSpecialActive () && pack.overrideTimeLeft > TimeSpan.Zero) {
					specialPack = pack;
					break;
				}
			}
		}
		return specialPack;
	}

	public void ShowDailyBonusIcon (bool show){
		_dailyBonusButton.gameObject.SetActive (show && !Tutorial.IsRunning());
	}

	public void SetButtonsEnableStates(bool enabled)
	{
		_plusButton.isDisabled = !enabled;
		_addEnergyButton.isDisabled = !enabled;
	}

	protected override void OnDeactivate() {
		// Main may already be gone during teardown; then there is nothing left to unsubscribe
		// from.
		if (Main.Exists) {
			Main.Instance.Events.onSoftCurrencyChanged -= OnStatsChange;
			Main.Instance.Events.onHardCurrencyChanged -= OnStatsChange;
			Main.Instance.Events.onRpChanged -= OnStatsChange;
			Main.Instance.Events.onUpgradeCompleted -= OnUpgradeCompleted;
			Main.Instance.perkManager.OnRpMaxChanged -= UpdatePlayerInfo;
		}
	}

	/// <summary>
	/// Two overloads let the same refresh subscribe to both integer and float stat events; the
	/// before and after values are ignored and all labels are rebuilt from current stats.
	/// </summary>
	private void OnStatsChange(int before, int now) {
		UpdatePlayerInfo();
	}

	private void OnStatsChange(float before, float now) {
		UpdatePlayerInfo();
	}
	
	private void ShowUpgradePopupIfAny() {
		// Called every frame from Update, so a completed upgrade that could not be shown earlier
		// is retried until OnUpgradeCompleted gets past its popup check.
		UpgradesSave.Upgrade upgradeData = Main.Instance.PlayerInfo.upgrades.GetUpgradeCompletedButNotInformedToUser();
		if (upgradeData != null) {
			OnUpgradeCompleted(upgradeData.GetNodeData().treeId, upgradeData);
		}
	}

	private void OnUpgradeCompleted(string entityId, UpgradesSave.Upgrade upgradeData) {
		// Returning before marking upgrades as informed keeps them pending, so the per-frame check
		// retries once all popups are closed.
		if (Main.Instance.Nui.GetActivePopupsCount() > 0) {
			return;
		}
		

		// Marks all completed upgrades, not just this one, so at most one notice is produced per
		// batch.
		Main.Instance.PlayerInfo.upgrades.MarkAllCompletedUpgradesInfromedToUser();
		
		if (Main.Instance.Nui.screen is UpgradeScreen) {
			return;
		}
		else if (upgradeData.GetNodeData() is UpgradeTreeData.WeaponNodeData) {
			// Blocks a second weapon popup while one is open; both buttons clear the flag, and the
			// close button is disabled, leaving only those two buttons.
			if (_weaponUpgradePopupActive) {
				return;
			}
			_weaponUpgradePopupActive = true;
			
			var popup = InfoPopup.Open();
			popup.Init(Singleton<HdLocalizationManager>.Instance.Localize ("loc_weapon_upgrade_complete_title"), Singleton<HdLocalizationManager>.Instance.Localize ("loc_weapon_upgrade_complete_message"));
			
			popup.AddButton (Singleton<HdLocalizationManager>.Instance.Localize("loc_upgrade"), UIMainButton.Style.Positive, () => {
				Main.Instance.Nui.OpenUpgradeScreenForWeapon(upgradeData.GetNodeData().treeId,  Main.Instance.Nui.OpenShopScreenWeapons);
				_weaponUpgradePopupActive = false;
			}, true);
			popup.AddButton (Singleton<HdLocalizationManager>.Instance.Localize("loc_continue"), UIMainButton.Style.Normal, () => {
				// When continuing on the missions screen, it repopulates the current tier so the
				// missions reflect the finished upgrade.
				if (Main.Instance.Nui.screen is MissionsScreen) {
					var screen = Main.Instance.Nui.screen as MissionsScreen;
					screen.Populate(MissionsScreen.CurrentTier, false);
				}
				_weaponUpgradePopupActive = false;
			}, true);
			popup.closeButtonEnabled = false;
		}
	}

	private void UpdatePlayerInfo() {
		var stats = Main.Instance.PlayerInfo.stats;
		
		_levelLabel.text = string.Format("{0} {1}", Singleton<HdLocalizationManager>.Instance.Localize("loc_rank"), stats.level);

		_scLabel.text = stats.softCurrency.ToString();
		_hcLabel.text = stats.hardCurrency.ToString();
		
		var maxRp = Main.Instance.perkManager.rpMax;
		
		_rpLabel.text =  stats.rp.ToString();
		_rpMaxLabel.text = string.Format("{0} {1}", Singleton<HdLocalizationManager>.Instance.Localize("loc_max"), maxRp);
		// The cast makes this a floating-point division: for example rp 30 with max 120 gives
		// 0.25, which integer division would truncate to 0.
		_rpProgressBar.sliderValue = (float)stats.rp / maxRp;
		_rpLabelIcon.text = UIUtil.FormatCurrencyIconFromFont ("rp");
		_scLabelIcon.text = UIUtil.FormatCurrencyIconFromFont ("soft");
		_hcLabelIcon.text = UIUtil.FormatCurrencyIconFromFont ("hard");

		// Energy is not refreshed here; Update's fill-up animation owns the energy bar and label.
		_xpBar.progressValue = stats.levelProgress;

		SetFuryEnergy();
	}
	
	private void SetFuryEnergy(float beforeEnergy = 0f, float currentEnergy = 0f) {
		var stats = Main.Instance.PlayerInfo.stats;
		float timeDiff = stats.maxFuryEnergy - stats.furyEnergy;
		// Fill is the current-to-max ratio, for example 3 of 5 fury gives 0.6; the grey state
		// below is switched only when it differs from the wanted one, so the alpha is halved once
		// per change rather than every frame.
		furyEnergyBar.sliderValue = stats.furyEnergy / stats.maxFuryEnergy;
		
		if(timeDiff > 0f) {
			furyTimer.text = stats.MinutesLeftTillNextFuryEnergyPip().ToString("HH:mm:ss");
			if(_addFuryButton.background.DrawnInGrey) {
				_addFuryButton.background.DrawnInGrey = false;
				_furyEnergyIcon.DrawnInGrey = false;
				c.a = 1f;
				_addFuryButton.background.color = c;
			}
		}
		else {
			furyTimer.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_full");
			if(!_addFuryButton.background.DrawnInGrey) {
				_addFuryButton.background.DrawnInGrey = true;
				_furyEnergyIcon.DrawnInGrey = true;
				c = _addFuryButton.background.color;
				// Halving the captured alpha dims the button, for example from 1 to 0.5, while
				// fury is full.
				c.a = c.a / 2f;
				_addFuryButton.background.color = c;
			}
		}
	}

	private void CheckAndInitialiseSpecialPack() {
		// The offer is hidden first and shown again only for an available pack that is not yet
		// bought; isSpecialPackActive still becomes true for a bought pack, which Update then
		// treats as ended.
		specialPack.gameObject.SetActive(false);
		isSpecialPackActive = false;
		_activeSpecialPack = GetAvailableSpecialPack();
		isSpecialPackActive = (_activeSpecialPack == null) ? false : true;
		if (isSpecialPackActive && !_activeSpecialPack.IsBought()) {
			specialPack.gameObject.SetActive(true);
			UIUtil.SetActive(specialPackTimer, true);
			_cachedTime = _activeSpecialPack.overrideTimeLeft;
			// Days, hours, minutes and seconds, each padded to two digits: 1 day 2 h 3 min 4 s
			// shows as 01:02:03:04.
			specialPackTimer.text = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", _cachedTime.Days, _cachedTime.Hours, _cachedTime.Minutes, _cachedTime.Seconds);
			specialPackTitle.text = _activeSpecialPack.nameId;
			SetStarterPackTexture(_activeSpecialPack);
			specialPack.onClick = delegate {
				var popup = SpecialPackPopup.Open();
				popup.Init(_activeSpecialPack.id);
			};
		}
	}

	private void SetEnergy(float energy, float maxEnergy, float maxPossibleEnergy) {
		
		// Both numbers are floored for the label, so energy 4.6 of 10 reads 4/10, while the bar
		// uses the exact ratio 0.46.
		_energyLabel.text = string.Format("{0:0}/{1}", UnityEngine.Mathf.FloorToInt(energy), UnityEngine.Mathf.FloorToInt(maxEnergy));
		_energyBar.progressValue = energy / maxEnergy;
		// The second bar shows the current cap as a share of the highest possible cap.
		_maxEnergyBar.progressValue = maxEnergy / maxPossibleEnergy;
	}

	private void UpdateEnergyTimerText() {
		var stats = Main.Instance.PlayerInfo.stats;
		
		var inMinutes = stats.MinutesLeftTillMaxEnergy();
		// Defaults to the localized full-energy text; it is replaced only while minutes remain.
		string localizedMaxEnergyTime = Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_full_energy", stats.level);
		if (inMinutes > 0f)
		{
			var timeFormat = TimeSpan.FromMinutes(inMinutes);
			// The remaining span is turned into a clock time from ticks so it can be formatted:
			// 90.5 minutes becomes 1:30:30.
			var time = new DateTime(timeFormat.Ticks);
			localizedMaxEnergyTime = time.ToString("H:mm:ss");
		}
		_energyTimeLabel.text = localizedMaxEnergyTime;
	}

	void SetStarterPackTexture(BaseShopItem item) {
		ItemTextureDownload.SetTexture(item, specialPackTexture, Util.GetParent(specialPackTexture.gameObject), true, string.Empty);
	}

	public void PlayEnergySpend(System.Action onFinish) {
		energySpendAnim.onFinish = onFinish;
		energySpendAnim.Play();
	}
	
	private void Update() {
		// While bundles are loading or data is incomplete, all per-frame work below is skipped,
		// including timers and popups.
		if (BundleManager.Instance.IsBusy () || !Main.Instance.Data.IsFullyLoaded) {
			return;	
		}
		var stats = Main.Instance.PlayerInfo.stats;
		// A new fill-up starts only when none is running; a change during a running one is not
		// restarted but is still reached, because the lerp target reads live energy each frame.
		if (Mathf.Abs(_cachedEnergy - stats.energy) > float.Epsilon && !_animatingEnergyBarFillup)
		{
			_animatingEnergyBarFillup = true;
			_startEnergyValue = _cachedEnergy;
			_animTimer = 0f;
		}
		if(!Main.Instance.PlayerInfo.stats.isStarterPackPopupShown) {
			// The starter pack popup requires this mission completed, no open popups and the base
			// tutorial in its final state.
			bool isMissionPVPMedicationsCompleted = Main.Instance.PlayerInfo.missions.IsMissionCompleted("T1_PC01_Med02_Normal_02");
			var isFinalStateName = Main.Instance.PlayerInfo.stats.resistanceBaseTutorialState == Tutorial.FinalStateName;
			int activePopup = Main.Instance.Nui.GetActivePopupsCount();
			if(isMissionPVPMedicationsCompleted && activePopup == 0) {
				if (isFinalStateName) {
					CutsceneScreen cutsceneScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<CutsceneScreen>();
					MissionsScreen missionScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<MissionsScreen>();
					HomeScreen homeScreen = Main.Instance.Nui.windowManager.FindActiveWindowOfType<HomeScreen>();
					// It fires on the home screen, or on an idle missions screen (not walking or
					// tweening) with no cutscene playing.
					if(homeScreen || (missionScreen && !missionScreen.IsWalkingThrough() && !missionScreen.IsMapTweening() && (!cutsceneScreen || !cutsceneScreen.IsPlaying()))) {
						// The shown flag is set before the pack is opened, so this branch never
						// runs again and later frames go to the timer branch below.
						Main.Instance.PlayerInfo.stats.staterPackBeginTime = DateTime.UtcNow;
						Main.Instance.PlayerInfo.stats.isStarterPackPopupShown = true;
						CheckAndInitialiseSpecialPack();
						if (isSpecialPackActive && !_activeSpecialPack.IsBought()) {
							var popup = SpecialPackPopup.Open ();
							popup.Init (_activeSpecialPack.id);
						}
					}
				}
			}
		}
		else
		{
			if (isSpecialPackActive) {	
				// Refreshes the countdown each frame; once time runs out or the pack is bought,
				// the offer is hidden and no longer tracked.
				if (_activeSpecialPack.overrideTimeLeft > TimeSpan.Zero && !_activeSpecialPack.IsBought()) {
					_cachedTime = _activeSpecialPack.overrideTimeLeft;
					specialPackTimer.text = string.Format("{0:00}:{1:00}:{2:00}:{3:00}", _cachedTime.Days, _cachedTime.Hours, _cachedTime.Minutes, _cachedTime.Seconds);
				}else {
					isSpecialPackActive = false;
					specialPack.gameObject.SetActive(false);
				}
			}
		}
		
		if (_animatingEnergyBarFillup)
		{
			_animTimer += Time.deltaTime;
			if (_animTimer <= _animTime)
			{
				// Linear fill over _animTime: from 3 to 5 energy, at 0.2 of 0.4 seconds the bar
				// shows 4.
				_cachedEnergy = Mathf.Lerp(_startEnergyValue, stats.energy, _animTimer / _animTime);
				SetEnergy(_cachedEnergy, stats.maxEnergy, stats.maxPossibleEnergy);
			}
			else
			{
				// Past the duration it snaps to the real value, so the next frame sees no
				// difference and no new animation starts.
				_animatingEnergyBarFillup = false;
				_cachedEnergy = stats.energy;
				SetEnergy(_cachedEnergy, stats.maxEnergy, stats.maxPossibleEnergy);
			}
		}
		
		UpdateEnergyTimerText();
		
		SetFuryEnergy();
		// The error block appears only when server time is unavailable and the menu tutorial is
		// finished.
		_timeErrorBlock.gameObject.SetActive(!Util.IsServerTimeAvailable() && Tutorial.IsMenuTutorialFinished());
		
		ShowUpgradePopupIfAny();
	}

	public void SetPRButtonsVisible(bool visible)
	{
		if (_getMoreGoldButton != null)
		{
			_getMoreGoldButton.gameObject.SetActive(visible);
		}
		if (_getMoreGamesButton != null)
		{
			_getMoreGamesButton.gameObject.SetActive(visible);
		}
	}

	public Vector3 GetRPlabelIconPos()
	{
		return _rpLabelIcon.transform.position;
	}

	public void SetStatusOfStarterPack(bool enabled)
	{
		// The collider is toggled only while the offer is shown in the hierarchy; a hidden offer
		// keeps its collider state.
		if(specialPack.gameObject.activeSelf && specialPack.gameObject.activeInHierarchy) {
			specialPack.collider.enabled = enabled;
		}
	}

}
