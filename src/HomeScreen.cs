/*
 * Runs the main home window. Awake looks up child widgets by hierarchy path and hides the optional
 * ones. It also places the achievements, leaderboards and gift buttons under the settings button,
 * sizes the character model area to the screen, and shows a pending penalty popup. OnActivate then
 * revalidates the VIP and PvE events, fills the tier spender progress, recomputes the 3c vault
 * limits from perks, and places the buttons. Update polls each frame for sign-in changes, a
 * pending daily bonus, events starting or ending, and 3c supply changes. Whenever Update or
 * OnActivate changes an event button's visibility, it calls UpdateButtonPositions, because where
 * buttons go depends on which ones are active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenmetor.Plugins.ACustomerSupport;
using Zenmetor.Plugins.AAds;
using Zenmetor.Plugins.ASocial;
using static AJavaTools;
using Zenmetor.SoundManager;

public class HomeScreen : BaseHomeScreen
{
	private const float buttonsSideOffset = 210f;
	
	//////////////////////////////////////////////////////////////////////////
	// TierSpender button
	
	public static bool isOneTimeOfferShowed;

	/// <summary>
	/// Shown only while a valid VIP event exists and no tutorial is running. Update and OnActivate
	/// toggle it, and UpdateButtonPositions reads its state through tierSpenderButton.
	/// </summary>
	private UILandingGlowButton _tierSpenderButton;
	public UILandingGlowButton TierSpenderButton { get { return _tierSpenderButton; } }
	/// <summary>
	/// OnActivate fills the progress bar and the two reward labels from hardCurrencySpend and the
	/// next reward target. Update rewrites the two time labels every frame while the event runs.
	/// </summary>
	private UISlider mProgressBar;
	private UILabel mTierSpenderTime;
	private UILabel mTierSpenderSecond;
	private UILabel mHCToReachTarget;
	private UILabel mAuxTextForReward;

	//////////////////////////////////////////////////////////////////////////
	// GlobalAssault Buttons	
	private UILandingGlowButton globalAssaultEventButton;
	public UILandingGlowButton GlobalAssaultEventButton { get { return globalAssaultEventButton; } }
	/// <summary>
	/// Shares one right-top slot with the global assault button. EnableArnoldPackButton can turn it
	/// on only after the global assault button has been hidden, and only if the setting and
	/// tutorial gates allow it.
	/// </summary>
	private UILandingGlowButton arnoldPackButton;
	public UILandingGlowButton ArnoldPackButton { get { return arnoldPackButton; } }
	/// <summary>
	/// Awake hides this button. Its click handler cycles the equipped costume through
	/// currCostumeIDsAvailable.
	/// </summary>
	private UISimpleButton mSwapCharacterButton;
	private UILabel mGlobalAssaultTime;
	private UILabel mGlobalAssaultSecond;

	/// <summary>
	/// Last sign-in state that Update has seen. Update recolors the icons only when
	/// PlayGameServices.IsSignedIn differs from this value. Because it starts false, a player who
	/// is already signed in gets the icons recolored on the first frame.
	/// </summary>
	private bool _isGoogleSignIn = false;
	/// <summary>
	/// Both buttons are built from resources in Awake and null-checked before they are wired.
	/// Update looks up their Icon children whenever the sign-in state changes.
	/// </summary>
	private UISimpleButton _pgsArchievementsButton;
	private UISimpleButton _pgsLeaderboardsButton;
	private UISimpleButton _settingsButton;
	/// <summary>
	/// Awake sets this once from the HelpShift notification count. Nothing shown here updates it
	/// later.
	/// </summary>
	private SimpleBadge _helpshiftBadge;
	private UISimpleButton _leaderboardsButton;

	private UISimpleButton _robocopButton;
	private UISimpleButton _robocopFullButton;


	[SerializeField]
	private UITexture mCharacterTexture;
	[SerializeField]
	private Transform mCharacter;
	private UILandingGlowButton mMovieLink;
	private UITexture mMovieTexUi;
	/// <summary>
	/// Holds the id of the equipped costume, written by ApplyCharacterTexture.
	/// OnSwapCharacterButtonClicked uses it to find the current position in
	/// currCostumeIDsAvailable.
	/// </summary>
	private string mCurrentCharacterTexture = string.Empty;
	/// <summary>
	/// Starts true so that Update can open the daily bonus screen. On the first frame where any of
	/// the bonus conditions fails, Update clears it, and this instance never checks for the bonus
	/// again.
	/// </summary>
	private bool _checkForDailyBonus = true;

	WeaponData.RangeType mSelectedWeaponRangeType;

	// Card Plates
	HomeWeaponItemPlate _weaponPlate;
	/// <summary>
	/// Awake hides all three plates. The weapon plate is still used by GetWeaponPlateWindow and by
	/// the upgrade and swap button properties at the end of the class.
	/// </summary>
	HomeSuitItemPlate _suitPlate;
	HomeSaleItemPlate _salePlate;

	// Screen objects
	private Transform _buttonsTransform;
	private Transform _leftObjectsTransform;
	private Transform _rightObjectsTransform;

	/// <summary>
	/// Local positions used by UpdateButtonPositions. The two TCLink positions hold the 3c group on
	/// the left while the tier spender is visible, and on the right otherwise. The global assault
	/// and pack buttons share one spot because at most one of them is made active.
	/// </summary>
	private Vector3 TCLink_LeftPos = new Vector3(-525, 442, -5);
	private Vector3 TCLink_RightBotPos = new Vector3(508, 442, -5);
	private Vector3 globalAssault_RightTopPos = new Vector3(507, 900, -5);
	private Vector3 Arnold_RightTopPos = new Vector3(507, 900, -5);

	/// <summary>
	/// Handle for the asynchronous load of the movie banner texture, which completes in
	/// OnAssetLoaded.
	/// </summary>
	private BundleHandle mBundleHandle;

	/// <summary>
	/// Filled by UpdateCostumeDetails from the player's highest-level costumes. Its order sets the
	/// cycle that the swap button follows.
	/// </summary>
	List<string> currCostumeIDsAvailable = new List<string>();

	/// <summary>
	/// Renders the equipped costume. Awake fits its box collider to the free screen area, and
	/// ApplyCharacterTexture sets its model.
	/// </summary>
	private ShopModelCamera _modelCamera;
	//-------------------------------------
	//Third Currency - UI
	GameObject m_3cGroup;
	UISlider m_3cProgressValue;
	UILabel m_3cRegenValue;
	UILabel m_3cFillValue;
	/// <summary>
	/// Last whole-number 3c supply shown in the labels. OnActivate resets it to -1, so the next
	/// Update rewrites the labels whenever the truncated supply differs from -1.
	/// </summary>
	int m_previous3cValue = -1;
	UISimpleButton m_3cClaimButton;
	Transform m_3cRegenRoot;
	UILabel m_3cIcon;
	/// <summary>
	/// Filled in the inspector. Tween3CIcons activates each entry and aims it at the rp icon, and
	/// On3CIconDone resets and hides it again.
	/// </summary>
	public TweenPosition[] ThridCurrencyTweenArray;
	//-------------------------------------
	//Create Back button animations
	private UIAnimationMoveAbsolute _backButtonAnimation;
	//-------------------------------------

	public static HomeScreen Open()
	{
		// Opens the window through the shared window system and returns the HomeScreen instance it
		// produces.
		return NUIWindow.Open<HomeScreen>();
	}

	/////////////////////////////////////////////////////////////////////////////
	// Awake
	private void Awake()
	{
		// Each path is relative to this window's object. The lookups must run before the handlers
		// and visibility setup below, because those use the fields directly.
		GetComponent(out _tierSpenderButton, "Buttons/TierSpender");
		GetComponent(out mProgressBar, "Buttons/TierSpender/ProgressBar");
		GetComponent(out mTierSpenderTime, "Buttons/TierSpender/TimerRoot/Time");
		GetComponent(out mTierSpenderSecond, "Buttons/TierSpender/TimerRoot/Second");
		GetComponent(out mHCToReachTarget, "Buttons/TierSpender/RewardLabel1");
		GetComponent(out mAuxTextForReward, "Buttons/TierSpender/RewardLabel2");

		GetComponent(out globalAssaultEventButton, "Buttons/GlobalAssault");
		GetComponent(out mGlobalAssaultTime, "Buttons/GlobalAssault/TimerRoot/Time");
		GetComponent(out mGlobalAssaultSecond, "Buttons/GlobalAssault/TimerRoot/Second");
		GetComponent(out arnoldPackButton, "Buttons/ArnoldPackButton");
		// Hides the pack button from the start. It only appears later, when an event check in
		// Update or OnActivate passes true.
		EnableArnoldPackButton(false);
		GetComponent(out mSwapCharacterButton, "Buttons/SwapCharacterButton");
		mSwapCharacterButton.gameObject.SetActive(false);

		GetComponent(out _robocopButton, "Right/Objects/RobocopButton");
		GetComponent(out _robocopFullButton, "RobocopFullButton");

		GetComponent(out _weaponPlate, "Right/Objects/WeaponShopItemPlate");
		GetComponent(out _suitPlate, "Right/Objects/SuitItemPlate");
		GetComponent(out _salePlate, "Right/Objects/SaleItemPlate");
		GetComponent (out _modelCamera, "Left/ModelCamera");


		//---------------------------------------------------
		//Third Currency - UI
		GetComponent (out m_3cProgressValue, "Buttons/3cCurrency/VaultProgressBar");
		GetComponent (out m_3cRegenValue, "Buttons/3cCurrency/RegenRateTxt");
		GetComponent (out m_3cFillValue, "Buttons/3cCurrency/VaultStatusTxt");
		GetComponent ( out m_3cClaimButton, "Buttons/3cCurrency/ClaimButton");
		GetComponent (out m_3cIcon, "Buttons/3cCurrency/3CLabelIcon");
		GetComponent ( out m_3cRegenRoot, "Buttons/3cCurrency");

		// The 3c group is fetched as a GameObject so it can be toggled and moved as a whole. The
		// claim button check below only shows it once the resistance base tutorial has reached its
		// final state and invasions are enabled.
		m_3cGroup = Util.FindChild (gameObject, "Buttons/3cCurrency");

		if( m_3cClaimButton != null){
			if(m_3cGroup != null){
				if((Main.Instance.PlayerInfo.stats.resistanceBaseTutorialState == Tutorial.FinalStateName) && (Singleton<InvasionManager>.Instance.IsInvasionEnabled()))
				{
					m_3cGroup.SetActive (true);
				}
				else{
					m_3cGroup.SetActive (false);
				}
			}
			else
			{
				HdDebug.Assert(false);
			}
			// Claiming moves the whole-number part of the supply into "rp", zeroes the supply and
			// saves. For example, a supply of 37.8 earns 37, and the 0.8 is cleared with the rest.
			// The icon tween runs only for a positive amount, but the sound plays on every click.
			m_3cClaimButton.onClick = () =>
				{
					if((int)Main.Instance.PlayerInfo.stats.currency3SupplyValue > 0)
					{
						Tween3CIcons();	
					}
					Main.Instance.PlayerInfo.stats.EarnMoney("rp",(int)Main.Instance.PlayerInfo.stats.currency3SupplyValue, "3rd Currency supply", "3rd Currency supply");
					Main.Instance.PlayerInfo.stats.ZeroCurrency3Value();
					Main.Instance.PlayerInfo.Save();
					// The using block disposes the sound effect handle as soon as Play has been
					// called.
					using(ISoundEffect soundLevelUp = SoundManager.Instance.GetEffect("mission_complete_reward_reveal"))
					{
						soundLevelUp.Play();
					}

				};

		}

		//---------------------------------------------------

		GetComponent(out mMovieLink, "Bottom/MovieLink");
		GetComponent(out mMovieTexUi, "Bottom/MovieLink/MovieTexture/Image");

		// An empty movie_link setting hides the link. When the setting is present, its value only
		// acts as a switch: the URL and banner come from the movieBanners entry "US". The click
		// lambda captures movieURL after it has been reassigned to that entry's url.
		string movieURL = Main.Instance.Settings.GetString("movie_link").Value;
		if (string.IsNullOrEmpty(movieURL))
		{
			mMovieLink.gameObject.SetActive (false);
		}
		else
		{
			var movieCountryData = Main.Instance.Data.movieBanners["US"];
			movieURL = movieCountryData.url;
			var bundlepath = "BundleData/UI/MovieLinkButton/" + movieCountryData.BannerTex;
			mBundleHandle = new BundleHandle(bundlepath);
			BundleManager.Instance.LoadAssetAsync(bundlepath + ".png", OnAssetLoaded, mBundleHandle, BundleJob.AssetType.Image);
			mMovieLink.onClick = () => { Application.OpenURL(movieURL); };
		}

		// Hover keeps scale 1 and press grows the button to 1.02, with zero duration so the change
		// is instant. UpdateButtonPositions hides the link on every call, and OnActivate always
		// calls it.
		var movieButtonScale = mMovieLink.gameObject.AddComponent<UIButtonScale>();
		movieButtonScale.hover = Vector3.one;
		movieButtonScale.pressed = new Vector3(1.02f, 1.02f, 1.02f);
		movieButtonScale.duration = 0;

		_weaponPlate.gameObject.SetActive(false);
		_suitPlate.gameObject.SetActive(false);
		_salePlate.gameObject.SetActive(false);

		// Plain assignment, so these handlers replace any onClick the buttons already had.
		_tierSpenderButton.onClick = OnTierSpenderButtonClicked;
		globalAssaultEventButton.onClick = OnGlobalAssaultButtonClicked;
		arnoldPackButton.onClick = OnArnoldPackButtonClicked;
		mSwapCharacterButton.onClick = OnSwapCharacterButtonClicked;

		// With enabledFullRobocop set, the small button is shown. The full-screen button's box
		// collider is stretched to the whole screen, but the button stays hidden. Without the
		// flag, both buttons are hidden.
		if (HomeRobocopView.enabledFullRobocop)
		{
			_robocopButton.onClick += () => {
			};

			if ((_robocopFullButton.collider as BoxCollider) != null)
			{
				(_robocopFullButton.collider as BoxCollider).size = new Vector3(UIUtil.ScreenWidth(), UIUtil.ScreenHeight());
			}

			_robocopButton.gameObject.SetActive(true);
			_robocopFullButton.gameObject.SetActive(false);
		}
		else
		{
			_robocopButton.gameObject.SetActive(false);
			_robocopFullButton.gameObject.SetActive(false);
		}

		GetComponent(out _settingsButton, "Left/Objects/SettingsButton");
		GetComponent(out _helpshiftBadge, "Left/Objects/SettingsButton/SimpleBadge");
		GetComponent(out _leaderboardsButton, "Left/Objects/LeaderboardsButton");

		int notificationCount = Singleton<PluginManager>.Instance.HelpShift.NotificationCount;
		_helpshiftBadge.SetNotification(notificationCount);

		// The settings button opens the shared pause popup.
		_settingsButton.onClick += () => {
			Main.Instance.Nui.ShowPausePopup();
		};
		
		if(_leaderboardsButton)
		{
			_leaderboardsButton.onClick += () => {
				 
			};
		}

		CustomerSupport.QueryNotifications();

		// The buttons are instantiated from prefabs under the Android resource folder. Each is
		// used only when its instantiation returned a button.
		_pgsArchievementsButton = HdResources.InstantiateAndGetComponent<UISimpleButton>("Android/PGS_Achievements");
		_pgsLeaderboardsButton = HdResources.InstantiateAndGetComponent<UISimpleButton>("Android/PGS_Leaderboards");

		if (_pgsArchievementsButton != null)
		{
			// The button is reparented next to the settings button and placed 150 world units
			// below it. The leaderboards button goes 300 below, and the gift button 150 below
			// that, so 450 below settings.
			_pgsArchievementsButton.transform.parent = _settingsButton.transform.parent;
			_pgsArchievementsButton.transform.position = _settingsButton.transform.position;
			_pgsArchievementsButton.transform.position += new Vector3(0, -150, 0);

			// When Properties.IsBuildAmazon() is true, achievements open directly. Otherwise a
			// signed-out tap only starts PlayGameServices.SignIn, and a second tap after sign-in
			// shows the achievements.
			_pgsArchievementsButton.onClick += () => {
				if(Properties.IsBuildAmazon())
				{
					Amazon.ShowAchievements();
				}
				else
				{
					if(PlayGameServices.IsSignedIn)
					{	
						PlayGameServices.ShowAchievements();			
					}
					else
					{	
						PlayGameServices.SignIn();
					}
				}

			};

			// Builds a copy of the icon's atlas with a single sprite that keeps the icon's current
			// sprite name and spans the whole loaded texture. The UISprite therefore keeps its
			// spriteName but draws the new texture. The atlas copy is parented under the icon.
			if(Properties.IsBuildAmazon())
			{
				var icon = Util.FindChild(_pgsArchievementsButton, "Icon").GetComponent<UISprite>();
				if(icon != null)
				{
					var atlasMaterial = new Material(Shader.Find("Unlit/Transparent Colored"));
					atlasMaterial.mainTexture = Resources.Load("Android/Button_GameCircle") as Texture;

					UIAtlas atlas = Instantiate(icon.atlas) as UIAtlas;
					atlas.gameObject.transform.parent = icon.transform;
	
					var list = new List<UIAtlas.Sprite>();

					list.Add(new UIAtlas.Sprite());							
					list[0].inner = new Rect(0, 0, atlasMaterial.mainTexture.width, atlasMaterial.mainTexture.height);
					list[0].outer = new Rect(0, 0, atlasMaterial.mainTexture.width, atlasMaterial.mainTexture.height);
					list[0].name = icon.spriteName;
					atlas.spriteList = list;
					atlas.spriteMaterial = atlasMaterial;

					icon.atlas = atlas;

				}
			}
			
		}

		if (_pgsLeaderboardsButton != null)
		{
			// The button is hidden for this build but still positioned, because the gift button
			// below is placed relative to it.
			if(Properties.IsBuildAmazon())
			{
				_pgsLeaderboardsButton.gameObject.SetActive(false);
			}

			_pgsLeaderboardsButton.transform.parent = _settingsButton.transform.parent;
			_pgsLeaderboardsButton.transform.position = _settingsButton.transform.position;
			_pgsLeaderboardsButton.transform.position += new Vector3(0, -300, 0);

			_pgsLeaderboardsButton.onClick += () => {
				if(PlayGameServices.IsSignedIn)
				{	
					PlayGameServices.ShowLeaderboards();					
				}
				else
				{	
					PlayGameServices.SignIn();
				}
			};
		}

		// The gift button is cloned from the leaderboards button, gets the same single-sprite
		// atlas swap with the gift texture, and launches Gifting on click.
		if(Gifting.Supported)
		{
			var giftButton = Instantiate(_pgsLeaderboardsButton) as UISimpleButton;

			var icon = Util.FindChild(giftButton, "Icon").GetComponent<UISprite>();
			if(icon != null)
			{
				var atlasMaterial = new Material(Shader.Find("Unlit/Transparent Colored"));
				atlasMaterial.mainTexture = Resources.Load("Android/Gift_Btn_Sq_200x200") as Texture;
				
				UIAtlas atlas = Instantiate(icon.atlas) as UIAtlas;
				atlas.gameObject.transform.parent = icon.transform;
				
				var list = new List<UIAtlas.Sprite>();
				
				list.Add(new UIAtlas.Sprite());							
				list[0].inner = new Rect(0, 0, atlasMaterial.mainTexture.width, atlasMaterial.mainTexture.height);
				list[0].outer = new Rect(0, 0, atlasMaterial.mainTexture.width, atlasMaterial.mainTexture.height);
				list[0].name = icon.spriteName;
				atlas.spriteList = list;
				atlas.spriteMaterial = atlasMaterial;
				
				icon.atlas = atlas;
				
			}

			giftButton.transform.parent = _pgsLeaderboardsButton.transform.parent;
			giftButton.transform.position = _pgsLeaderboardsButton.transform.position;
			giftButton.transform.position += new Vector3(0, -150, 0);

			giftButton.onClick += () => {
				Gifting.Launch();
			};
			
		}
		GetComponent(out _leftObjectsTransform, "Left/Objects");
		GetComponent(out _rightObjectsTransform, "Right/Objects");
		GetComponent(out _buttonsTransform, "Buttons");

		GameAnalytics.SetLoadingTime();

		// Scales the character relative to a 1280-pixel screen height. For example, a height of
		// 1920 gives 1125 × 1.5 = 1687.5, while heights up to 1280 keep 1125.
		float f = 1125f;
		if (UIUtil.ScreenHeight() > 1280f) {
			f *= UIUtil.ScreenHeight() / 1280f;
		}
		mCharacter.localScale = new Vector3(f, f, 1);
	
		// The collider covers the screen width minus 850 by 770 units, and its size is divided by
		// the camera's local scale to turn screen units into collider units. The center is shifted
		// left by 425, half of the removed 850, and up by 150. For example, a width of 2048 gives
		// a width of 1198 before scaling.
		var collider = _modelCamera.collider as BoxCollider;
		if (collider != null)
		{
			float width = UIUtil.ScreenWidth() - 850;
			float height = 770;
			Vector3 newPosition = - transform.InverseTransformPoint(_modelCamera.transform.position);
			collider.size = new Vector3(width / _modelCamera.transform.localScale.x, height / _modelCamera.transform.localScale.y, 0);
			collider.center = new Vector3((newPosition.x - 425f) / _modelCamera.transform.localScale.x, (newPosition.y + 150f) / _modelCamera.transform.localScale.y, -0.05f);
		}
		//-------------------------------------------------
		if(Singleton<InvasionManager>.Instance.mShowLateReturnPopup)
		{
			InfoPopup infopopup = InfoPopup.Open();
			int percentageToBeTaken = Singleton<InvasionManager>.Instance.GetPenalizeAmountPercentageForCurrentTier(true);
			int currencyValue = Main.Instance.PlayerInfo.stats.rp;
			int amountToBeDepricated = 	(int)(currencyValue * percentageToBeTaken/100f);
			percentageToBeTaken = Singleton<InvasionManager>.Instance.GetPenalizeAmountPercentageForCurrentTier(false);
			currencyValue = (int)Main.Instance.PlayerInfo.stats.currency3SupplyValue;
			amountToBeDepricated += (int)(currencyValue * percentageToBeTaken/100f);
			infopopup.Init(Singleton<HdLocalizationManager>.Instance.Localize("loc_penalty"), Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_you_have_lost_x", UIUtil.FormatRpCurrencyString(amountToBeDepricated, true)));
			UIMainButton backButton = infopopup.AddButton(Singleton<HdLocalizationManager>.Instance.Localize("loc_ok"));
			backButton.SetDelegateForButtonClicked(OnPenalizePopupOK, string.Empty);

			Singleton<InvasionManager>.Instance.mShowLateReturnPopup = false;
		}
		//-------------------------------------------------


	}
	//-------------------------------------------------
	private void OnPenalizePopupOK(UIBaseButton button, string buttonID, string data)
	{
		// Recomputes both amounts from the balances at click time rather than reusing the values
		// that were displayed. The rp goes through SpendMoney with tracking labels, and the 3c
		// amount is subtracted directly from the supply.
		int percentageToBeTaken = Singleton<InvasionManager>.Instance.GetPenalizeAmountPercentageForCurrentTier(true);
		int currencyValue = Main.Instance.PlayerInfo.stats.rp;
		int amountToBeDepricated = 	(int)(currencyValue * percentageToBeTaken/100f);
		Main.Instance.PlayerInfo.stats.SpendMoney("rp", amountToBeDepricated , "Mission_Fail", "BA_LOST");

		//Subtract 3C currency too
		percentageToBeTaken = Singleton<InvasionManager>.Instance.GetPenalizeAmountPercentageForCurrentTier(false);
		currencyValue = (int)Main.Instance.PlayerInfo.stats.currency3SupplyValue;
		amountToBeDepricated = 	(int)(currencyValue * percentageToBeTaken/100f);
		Main.Instance.PlayerInfo.stats.currency3SupplyValue -= amountToBeDepricated;
	}
	//-------------------------------------------------
	private void Start()
	{
	}


	private void OnDestroy()
	{

	}
	
	//************************************************************************************
	private void OnAssetLoaded(UnityEngine.Object asset, string filePath)
	{
		// The texture is applied even if the assert fails; in that case the cast passes null to
		// UIUtil.SetTexture.
		HdDebug.Assert(asset != null, string.Format("Cannot load object {0}", filePath));
		UIUtil.SetActive(mMovieTexUi, true);
		UIUtil.SetTexture(mMovieTexUi, asset as Texture2D);
	}
	
	//************************************************************************************
	private void Update()
	{
		// Runs only when Properties.IsBuildGoogle() is true. The icons turn green while signed in
		// and white otherwise, and they change only on the frame the sign-in state changes.
		if(Properties.IsBuildGoogle() && PlayGameServices.IsSignedIn != _isGoogleSignIn)
		{
			_isGoogleSignIn = PlayGameServices.IsSignedIn;

			var achievementsIcon = Util.FindChild(_pgsArchievementsButton, "Icon").GetComponent<UISprite>();
			var leaderboardsIcon = Util.FindChild(_pgsLeaderboardsButton, "Icon").GetComponent<UISprite>();

			if(achievementsIcon != null)
			{
				achievementsIcon.color = _isGoogleSignIn ? Color.green : Color.white;
			}

			if(leaderboardsIcon != null)
			{
				leaderboardsIcon.color = _isGoogleSignIn ? Color.green : Color.white;
			}
		}

		// While a bonus is pending, this opens the daily bonus screen with the home screen as its
		// return target and skips the rest of the frame.
		if (_checkForDailyBonus
		    && !Tutorial.IsRunning()
		    && DailyBonusManager.Exists()
		    && DailyBonusManager.Instance.CheckForDailyBonus())
		{
			Main.Instance.Nui.OpenDailyBonusScreen(Main.Instance.Nui.OpenHomeScreen);
			return;
		}
		else
		{
			_checkForDailyBonus = false;
		}

		//Tier spender Button 
		if( Singleton<MissionManager>.Instance.GetCurrentActiveVIPEventData() != null && Singleton<MissionManager>.Instance.CheckIfSavedVIPEventIsValid() )
		{
			if( !_tierSpenderButton.gameObject.activeSelf )
			{
				_tierSpenderButton.gameObject.SetActive( true && !Tutorial.IsRunning() );
				UpdateButtonPositions();
			}

			System.TimeSpan remainingTimeVIP = Singleton<MissionManager>.Instance.GetCurrentActiveVIPEventData().GetRemainingTime();
			mTierSpenderTime.text = string.Format("{0:00}:{1:00}:{2:00}",  remainingTimeVIP.Days , remainingTimeVIP.Hours, remainingTimeVIP.Minutes);
			mTierSpenderSecond.text = string.Format("{0:00}", remainingTimeVIP.Seconds);
		}
		else
		{

			// When the event ends while the button is visible, the VIP spend counters and reward
			// list are cleared. SetCurrentActiveVIPEventData is then called on every frame that
			// has no valid event, so a new event can be picked up.
			if( _tierSpenderButton.gameObject.activeSelf )
			{
				_tierSpenderButton.gameObject.SetActive( false );
				UpdateButtonPositions();
				Main.Instance.PlayerInfo.stats.hardCurrencySpend = 0;
				Main.Instance.PlayerInfo.stats.savedCurrentTierSpenderLevel = Main.Instance.PlayerInfo.stats.savedPrevTierSpenderLevel = 0;
				Main.Instance.PlayerInfo.stats.ClearVIPEventRewardList();
			}
			Singleton<MissionManager>.Instance.SetCurrentActiveVIPEventData();
		}
		
		//Global Assault Button
		GlobalAssaultEventData eventData =  Singleton<MissionManager>.Instance.GetSavedPVEEventData();
		if( eventData != null && Singleton<MissionManager>.Instance.CheckIfSavedPVEEventIsValidUnreliableTime() )
		{
			if( !globalAssaultEventButton.gameObject.activeSelf )
			{
				globalAssaultEventButton.gameObject.SetActive( true && !Tutorial.IsRunning() );
				EnableArnoldPackButton(false);
				UpdateButtonPositions();
			}

			if (globalAssaultEventButton.textLabel.text != eventData.eventType)
				globalAssaultEventButton.SetText( eventData.eventType );

			System.TimeSpan remainingTimeGlobalAssault = Singleton<MissionManager>.Instance.GetCurrentActiveGlobalAssaultEventData().GetRemainingTimeUnreliable();

			mGlobalAssaultTime.text = string.Format("{0:00}:{1:00}:{2:00}",  remainingTimeGlobalAssault.Days , remainingTimeGlobalAssault.Hours, remainingTimeGlobalAssault.Minutes);
			mGlobalAssaultSecond.text = string.Format("{0:00}", remainingTimeGlobalAssault.Seconds);
			
		}
		else
		{
			// When the event ends, the pack button is offered again, subject to the gates in
			// EnableArnoldPackButton.
			if( globalAssaultEventButton.gameObject.activeSelf )
			{
				globalAssaultEventButton.gameObject.SetActive( false );
				EnableArnoldPackButton(true);
				UpdateButtonPositions();
			}
		}

		//-------------------------------------
		//Third Currency - UI
		if(m_3cRegenRoot.gameObject.activeInHierarchy)
		{

			// The labels change only when the truncated supply changes. The rate label shows
			// currency3RegenPerMin × 60 rounded up. For example, a refill perk of 90 gives 1.5 per
			// minute in OnActivate, which displays as 90 again.
			if(m_previous3cValue != (int)Main.Instance.PlayerInfo.stats.currency3SupplyValue){
				m_previous3cValue = (int)Main.Instance.PlayerInfo.stats.currency3SupplyValue;
				if (m_3cRegenValue != null)
				{
					m_3cRegenValue.text = ((int)Mathf.Ceil(Main.Instance.PlayerInfo.stats.currency3RegenPerMin*60)).ToString();
				}
				if(m_3cFillValue != null)
				{
					m_3cFillValue.text = ((int)Main.Instance.PlayerInfo.stats.currency3SupplyValue).ToString() + "/" + ((int)Main.Instance.PlayerInfo.stats.maxCurrency3SupplyLimit).ToString();
				}

			}
			if(m_3cProgressValue != null)
			{
				// Eases the bar toward currency3Ratio by deltaTime of the remaining gap each
				// frame, which is about 1.7% per frame at 60 fps. The result is clamped to 0–1.
				float targetValue = Main.Instance.PlayerInfo.stats.currency3Ratio;
				m_3cProgressValue.sliderValue = Mathf.Clamp01 (Mathf.Lerp (m_3cProgressValue.sliderValue, targetValue, Time.deltaTime));
			}

		}
		//-------------------------------------


	}

	/// <summary>
	/// Ignores the costume argument and redraws from whatever costume is currently equipped.
	/// </summary>
	private void OnCostumeEquipped(string costume)
	{
		ApplyCharacterTexture();
	}

	/// <summary>
	/// The model changes only for an equipped costume with a non-empty mainScreenTexture. Otherwise
	/// both the model and mCurrentCharacterTexture keep their previous values. isHomeScreen is set
	/// before SetModel, so the camera knows the context when the model is built.
	/// </summary>
	private void ApplyCharacterTexture()
	{
		var CurrCostumeData = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();
		if(CurrCostumeData != null)
		{
			if(String.IsNullOrEmpty(CurrCostumeData.mainScreenTexture) == false)
			{
				if(mCurrentCharacterTexture != CurrCostumeData.id)
				{
					mCurrentCharacterTexture = CurrCostumeData.id;
				}

				var helmetData = Main.Instance.PlayerInfo.helmets.GetEquippedHelmetData(CurrCostumeData.CostumeType);

				_modelCamera.isHomeScreen = true;
				_modelCamera.SetModel(CurrCostumeData, helmetData);
			}
		}
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		HomeOverlay homeOverlay = Main.Instance.Nui.windowManager.FindActiveWindowOfType<HomeOverlay>();
		if ((bool)homeOverlay && !Tutorial.IsRunning()
		    && DailyBonusManager.Exists() && DailyBonusManager.Instance.IsValid())
		{
			homeOverlay.ShowDailyBonusIcon(true);
		}

		Home.instance.robocopView.bgTexture.color = new Color(255f, 255f, 255f, 255f);

		// Clears the back action for this screen and turns on the black suit info in the overlay.
		SetBackButtonAction(null);
		_homeOverlay.ShowBlackSuitInfo(true);

		Home.instance.SwitchView( Home.Views.Robocop );

		PlayAppearAnimation();

		// Antialiasing is raised only on menus where the quality setter allows it. OnDeactivate
		// sets it back to 0.
		if (Main.Instance.QualitySetter.canSetMaxAntiAliasingOnMenu)
			QualitySettings.antiAliasing = 8;

		//-------------------------------------
		if(!Singleton<MissionManager>.Instance.CheckIfSavedVIPEventIsValid())
		{
			Singleton<MissionManager>.Instance.SetCurrentActiveVIPEventData();
			if( Singleton<MissionManager>.Instance.GetCurrentActiveVIPEventData() != null )
			{
				Main.Instance.PlayerInfo.missions.VIPEventId = Singleton<MissionManager>.Instance.GetCurrentActiveVIPEventData().id;
			}
			else
			{
				Main.Instance.PlayerInfo.missions.VIPEventId = string.Empty;
			}
			Main.Instance.PlayerInfo.stats.hardCurrencySpend = 0;
			Main.Instance.PlayerInfo.stats.savedCurrentTierSpenderLevel = Main.Instance.PlayerInfo.stats.savedPrevTierSpenderLevel = 0;
			Main.Instance.PlayerInfo.stats.ClearVIPEventRewardList();

		}

		//Tier spender Button 
		if( Singleton<MissionManager>.Instance.GetCurrentActiveVIPEventData() == null )
		{
			_tierSpenderButton.gameObject.SetActive(false);
			UpdateButtonPositions();
		}
		else
		{
			_tierSpenderButton.gameObject.SetActive( true && !Tutorial.IsRunning() );
			UpdateButtonPositions();

			// Progress bar value
			int currentHC = Main.Instance.PlayerInfo.stats.hardCurrencySpend;
			
			VIPEventData vipEventData = Singleton<MissionManager>.Instance.GetCurrentActiveVIPEventData();
			List<TierSpenderData> rewardsList = vipEventData.GetAllRewards().Values.ToList();
			
			// Picks the next reward target for the bar. The bands assume rewardsList is in
			// ascending targetHC order. For example, with targets 100, 300 and 600, a spend of 150
			// falls in the first band, so the next target is 300, the bar shows 0.5 and the label
			// 150. A spend of 50 uses 100, giving 0.5 and 50.
			int nextTargetHC = 1;
			if (rewardsList.Count > 0)
			{
				nextTargetHC = Mathf.Max(1, currentHC < rewardsList[0].targetHC ? rewardsList[0].targetHC : rewardsList[rewardsList.Count - 1].targetHC);
			}
			for( int i=0; i<rewardsList.Count-1; ++i)
			{
				if( currentHC >= rewardsList[i].targetHC && currentHC < rewardsList[i+1].targetHC )
				{
					nextTargetHC = rewardsList[i+1].targetHC;
					break;
				}
			}
			
			// nextTargetHC is at least 1 so the division never hits zero. If currentHC fits no tier
			// band, the first target is used below it and the last target at or above the last one;
			// the bar is clamped and the label never goes below 0.
			mProgressBar.sliderValue = Mathf.Clamp01(((float)currentHC) / nextTargetHC);
			mHCToReachTarget.text = Mathf.Max(0, nextTargetHC - currentHC). ToString();
			
			mAuxTextForReward.text = Singleton<HdLocalizationManager>.Instance.Localize("vip_to_reward"); //HC to go to reach next tier !!
			
		}
		
		
		//Global Assault Button
		GlobalAssaultEventData eventDataPvE =  Singleton<MissionManager>.Instance.GetSavedPVEEventData();
		// Unlike Update, this branch checks only that saved PvE data exists, not that it is still
		// valid.
		if( eventDataPvE == null )
		{
			globalAssaultEventButton.gameObject.SetActive(false);
			EnableArnoldPackButton(true);
			
			UpdateButtonPositions();
		}
		else
		{
			globalAssaultEventButton.SetText( eventDataPvE.eventType );
			globalAssaultEventButton.gameObject.SetActive( true && !Tutorial.IsRunning() );
			EnableArnoldPackButton(false);

			UpdateButtonPositions();
		}
		
		UpdateCostumeDetails();
		
		// Claims any HC that the attribute manager holds.
		if(Singleton<PluginManager>.Instance.AttributeManager.IsHCAvailable())
		{
			Singleton<PluginManager>.Instance.AttributeManager.ClaimHC();
		}

/////////////////
		//Initialises Third Currency - UI

				m_previous3cValue = -1;

		// Both limits are zeroed first, so a missing perk leaves them at 0. The refill perk is
		// divided by 60 to give a per-minute rate.
		Main.Instance.PlayerInfo.stats.SetCurrency3CSupplyMaxLimit(0);
		Main.Instance.PlayerInfo.stats.SetCurrency3CRegenPerMin(0);
		IPerk perk3CVaultSupply = Main.Instance.perkManager.GetPerk(PerkPropsTableData.ePerkTypes.CURRENCY_3C_SUPPLY_LIMIT);
		if( perk3CVaultSupply != null && perk3CVaultSupply is Perk3CVaultSize)
		{
			int perkApplied = (perk3CVaultSupply as Perk3CVaultSize).GetVaultIncrement();
			Main.Instance.PlayerInfo.stats.SetCurrency3CSupplyMaxLimit((float)perkApplied);
		}

		IPerk perk3CVaultRefill = Main.Instance.perkManager.GetPerk(PerkPropsTableData.ePerkTypes.CURRENCY_3C_SUPPLY_FILL_RATE);
		if( perk3CVaultRefill != null && perk3CVaultRefill is Perk3CVaultRefillRate)
		{
			int perkApplied = (perk3CVaultRefill as Perk3CVaultRefillRate).GetVaultRefillIncrement();
			float minuteValue = (float)perkApplied/60f;
			Main.Instance.PlayerInfo.stats.SetCurrency3CRegenPerMin((float)minuteValue);
		}
		// Uses the same visibility rule for the 3c group as Awake, so a tutorial that finished
		// after Awake takes effect here.
		if( m_3cClaimButton != null){
			if(m_3cGroup != null){
				if((Main.Instance.PlayerInfo.stats.resistanceBaseTutorialState == Tutorial.FinalStateName) && (Singleton<InvasionManager>.Instance.IsInvasionEnabled()))
				{
					m_3cGroup.SetActive (true);
				}
				else{
					m_3cGroup.SetActive (false);
				}
			}
			else
			{
				HdDebug.Assert(false);
			}
		}
		
		//Invasion Popups
		if( Singleton<InvasionManager>.Instance != null)
		{
			Singleton<InvasionManager>.Instance.CheckAndDisplayInvasionPopups();
			
		}
		
		
/////////////////
	}
	
	//-------------------------------------
	private void EnableArnoldPackButton(bool enable)
	{
		// A missing Arnold_enabled setting counts as enabled. The button shows only if the caller
		// asked for it, the setting allows it, and no tutorial is running.
		bool resultCap = true;
		if(Main.Instance.Settings.GetBool("Arnold_enabled") != null)
		{	
			resultCap = (bool)Main.Instance.Settings.GetBool("Arnold_enabled");
		}
		enable = enable && resultCap && !Tutorial.IsRunning();
		arnoldPackButton.gameObject.SetActive(enable);
	}

	//-------------------------------------
	private void UpdateButtonPositions()
	{
		//Movie Link
		mMovieLink.gameObject.SetActive(false);

		//Right Buttons

		if (globalAssaultEventButton.gameObject.activeSelf){ 
			// Only one right-top button is placed, with global assault taking the slot first. The
			// 3c group then moves left while the tier spender is visible, and right otherwise.
			globalAssaultEventButton.transform.localPosition = globalAssault_RightTopPos;
		}
		else if(arnoldPackButton.gameObject.activeSelf){
			arnoldPackButton.transform.localPosition = Arnold_RightTopPos;
		}
		//Left Buttons
		if(!tierSpenderButton.gameObject.activeSelf ){
			m_3cGroup.transform.localPosition= TCLink_RightBotPos;
		}
		else{
			m_3cGroup.transform.localPosition= TCLink_LeftPos;
		}

	}
	
	//-------------------------------------
	public void UpdateCostumeDetails()
	{
		// Refreshes the list used by the swap button, then redraws the model.
		currCostumeIDsAvailable = Main.Instance.Data.GetPlayerHighestLevelCostumes();
		ApplyCharacterTexture();
	}
	
	protected override void OnDeactivate()
	{
		// Antialiasing is dropped before base deactivation, and the overlay's daily bonus icon is
		// hidden if the overlay is still active.
		QualitySettings.antiAliasing = 0;

		base.OnDeactivate();

		HomeOverlay homeOverlay = Main.Instance.Nui.windowManager.FindActiveWindowOfType<HomeOverlay>();
		if ((bool)homeOverlay)
		{
			homeOverlay.ShowDailyBonusIcon(false);
		}
	}
	
	void PlayAppearAnimation()
	{
	}
	
	protected override void OnLayout()
	{
	}

	private void CheckUpgradeRequired(MissionData lastMission)
	{
		// Marks the fail popup as shown. The upgrade prompt appears only for story missions or
		// when either difficulty value is above 1.
		Main.Instance.AppGame.missionFailPopupWasShown = true;
		
		int challengeInt = 1;
		int difficultyPower = (int)MissionRecommendations.DifficultyPower(lastMission, Main.Instance.AppGame.lastDifficulty);
		int difficultyStat = (int)MissionRecommendations.DifficultySuit(lastMission, Main.Instance.AppGame.lastDifficulty);

		if (lastMission.IsStory() || difficultyPower > challengeInt || difficultyStat > challengeInt)
		{
			Action callBack = () => {
				WeaponData weaponData = Main.Instance.PlayerInfo.weapons.GetEquippedWeaponData();
				var weaponTree = weaponData == null ? null : Main.Instance.Data.upgradeTrees[weaponData.upgradeTreeId];
				bool weaponHasUpgrades = weaponTree != null && weaponTree.HasUnlockedNode(weaponData.id);
				
				var statsTree = Main.Instance.Data.upgradeTrees["stats"];
				bool statsHaveUpgrades = statsTree != null && statsTree.HasUnlockedNode("player");

				CostumeData costumeData = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();
				var costumeTree = costumeData != null && !String.IsNullOrEmpty(costumeData.upgradeTreeId) ? Main.Instance.Data.upgradeTrees[costumeData.upgradeTreeId] : null;
				bool costumeHasUpgrades = costumeTree != null && costumeTree.HasUnlockedNode(costumeData.id);
				
				// Chooses the weapon upgrade screen when the weapon has unlocked nodes and power
				// difficulty is above 1, suit difficulty is at most 1, or neither stats nor
				// costume can upgrade. Otherwise it tries stats, then costume, then the weapon
				// shop. For example, power 1, suit 2, with weapon and stats upgrades available,
				// opens the stats screen.
				if (weaponHasUpgrades && (difficultyPower > challengeInt || difficultyStat <= challengeInt || (!statsHaveUpgrades && !costumeHasUpgrades)))
				{
					Main.Instance.Nui.OpenUpgradeScreenForCurrentWeapon(Main.Instance.Nui.OpenMissionsScreen);
				}
				else if (statsHaveUpgrades)
				{
					Main.Instance.Nui.OpenStatsUpgradeScreen(Main.Instance.Nui.OpenMissionsScreen);
				}
				else if (costumeHasUpgrades)
				{
					Action action = (Main.Instance.Nui.screen as BaseHomeScreen).GetLastBackAction();
					if (action == null)
						action = () => Main.Instance.Nui.OpenHomeScreen();
					CostumeShopItem costumeShopItem = Main.Instance.ShopData.GetCostumeShopItemByCostume(costumeData.id);
					Main.Instance.Nui.OpenUpgradeScreen(costumeShopItem, action);
				}
				else
				{
					Main.Instance.Nui.OpenShopScreenWeapons();
				}
			};

			TutorialInfoPopup.Open().Init(Singleton<HdLocalizationManager>.Instance.Localize("loc_test_failed"),
			                              Singleton<HdLocalizationManager>.Instance.Localize("loc_home_try_upgrade"),
			                              Singleton<HdLocalizationManager>.Instance.Localize("loc_upgrade"),
			                              string.Empty, UIMainButton.Style.Positive, UIMainButton.Style.Positive,
			                              Tutorial.Speakers.Kim, callBack, null);
		}
	}
		
	private void CheckHaveEnoughMoney()
	{
		// Offers, in order of priority, a newly available weapon, then a costume upgrade, a stats
		// upgrade and a weapon upgrade. The popup opens only when one of them was found.
		bool show = false;

		string headerString = string.Empty;
		string subHeaderString = string.Empty;
		string sShopItemGroup = string.Empty;
		int sTier = -1;
		string sNames = string.Empty;
		Action onPurchase = null;
		string buttonText = string.Empty;
		Texture miniIcon = null;

		WeaponShopItem newWeapon = Main.Instance.ShopData.GetNewAvailableWeaponToNotify();

		if (newWeapon != null)
		{
			show = true;
			
			headerString = Singleton<HdLocalizationManager>.Instance.Localize("loc_offer_weapon_available");
			subHeaderString = Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_offer_weapon_purchase_message", UIUtil.ToNGUIString(UIUtil.ScColor) + UIUtil.ScSymbol + UIUtil.ToNGUIString(Color.white));

			sShopItemGroup = newWeapon.image;
			sTier = newWeapon.tier;
			sNames = UIUtil.ToNGUIString(UIUtil.ScColor) + Singleton<HdLocalizationManager>.Instance.Localize(newWeapon.nameId);

			onPurchase = () => {
				Main.Instance.Nui.OpenShopScreenAndSelectItem(newWeapon.GetShopGroup().GroupId, newWeapon.id, Main.Instance.Nui.OpenHomeScreen);
			};

			buttonText = Singleton<HdLocalizationManager>.Instance.Localize("loc_buy");
		}
		else
		{
			// Falls back to reopening the home screen when the current screen has no back action
			// recorded.
			Action backAction = (Main.Instance.Nui.screen as BaseHomeScreen).GetLastBackAction();
			if (backAction == null)
				backAction = () => Main.Instance.Nui.OpenHomeScreen();
			
			CostumeData costumeData = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();
			CostumeShopItem costume = Main.Instance.ShopData.GetCostumeShopItemByCostume(costumeData.id);
			
			var costumeTree = string.IsNullOrEmpty(costumeData.upgradeTreeId) ? null : Main.Instance.Data.upgradeTrees[costumeData.upgradeTreeId];
			UpgradeTreeData.NodeData costumeUpgrade = costumeTree == null ? null : costumeTree.GetAvailableForBuyUpgradeNode(costumeData.id);
			if (costumeUpgrade != null && costume != null)
			{
				show = true;
				
				headerString = Singleton<HdLocalizationManager>.Instance.Localize("loc_upgrade_available");
				subHeaderString = Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_upgrade_value_available", UIUtil.ToNGUIString(UIUtil.ScColor) + UIUtil.ScSymbol + UIUtil.ToNGUIString(Color.white));
				
				sShopItemGroup = costume.image;
				sTier = -1;
				miniIcon = costume.miniIcon;
				sNames = UIUtil.ToNGUIString(UIUtil.ScColor) + costumeUpgrade.GetNodeDescription();
				
				onPurchase = () => {
					if (costume != null)
					{
						Main.Instance.Nui.OpenUpgradeScreen(costume, backAction);
						if (Main.Instance.Nui.screen is UpgradeScreen)
						{
							(Main.Instance.Nui.screen as UpgradeScreen).SelectPlate(costumeUpgrade, true);
						}
					}
				};
			}
			else
			{
				var statsTree = Main.Instance.Data.upgradeTrees["stats"];
				UpgradeTreeData.NodeData statsUpgrade = statsTree == null ? null : statsTree.GetAvailableForBuyUpgradeNode("player");
				if (statsUpgrade != null)
				{
					// The suit unlock level selects which costume image goes with the stats offer.
					int suitUnlockLevel = Main.Instance.Data.statsUpgradeSumNode.suitUnlock;
					show = true;
					
					headerString = Singleton<HdLocalizationManager>.Instance.Localize("loc_upgrade_available");
					subHeaderString = Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_upgrade_value_available", UIUtil.ToNGUIString(UIUtil.ScColor) + UIUtil.ScSymbol + UIUtil.ToNGUIString(Color.white));
					
					CostumeShopItem costumeShopItem = Main.Instance.ShopData.GetCostumeShopItemBySuitUnlockLevel(suitUnlockLevel);
					
					sShopItemGroup = costumeShopItem == null ? string.Empty : costumeShopItem.image;
					sTier = -1;
					sNames = UIUtil.ToNGUIString(Color.white) + UIUtil.SuitSymbol + UIUtil.ToNGUIString(UIUtil.ScColor) + " " + statsUpgrade.GetNodeDescription();
					
					onPurchase = () => {
						Main.Instance.Nui.OpenStatsUpgradeScreen(backAction);
						if (Main.Instance.Nui.screen is UpgradeScreen)
						{
							(Main.Instance.Nui.screen as UpgradeScreen).SelectPlate(statsUpgrade, true);
						}
					};
				}
				else
				{
					
					WeaponData weaponData = Main.Instance.PlayerInfo.weapons.GetEquippedWeaponData();
					WeaponShopItem weapon = Main.Instance.ShopData.GetWeaponShopItemByWeapon(weaponData.id);
					
					var weaponTree = Main.Instance.Data.upgradeTrees[weaponData.upgradeTreeId];
					UpgradeTreeData.NodeData weaponUpgrade = weaponTree == null ? null : weaponTree.GetAvailableForBuyUpgradeNode(weaponData.id);
					if (weaponUpgrade != null && weapon != null)
					{
						show = true;
						
						subHeaderString = Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_upgrade_value_available", UIUtil.ToNGUIString(UIUtil.ScColor) + UIUtil.ScSymbol + UIUtil.ToNGUIString(Color.white));

						sShopItemGroup = weapon.image;
						sTier = weapon.tier;
						sNames = Singleton<HdLocalizationManager>.Instance.Localize(weapon.nameId);

						// BreakThrough nodes show only the weapon name, without the node
						// description.
						if (weaponUpgrade.GetUpgradeType() != UpgradeTreeData.UpgradeType.BreakThrough)
						{
							sNames += UIUtil.ToNGUIString(UIUtil.ScColor) + " " + weaponUpgrade.GetNodeDescription();
						}
						
						onPurchase = () => {
							if (weapon != null)
							{
								Main.Instance.Nui.OpenUpgradeScreen(weapon, backAction);
								if (Main.Instance.Nui.screen is UpgradeScreen)
								{
									(Main.Instance.Nui.screen as UpgradeScreen).SelectPlate(weaponUpgrade, true);
								}
							}
						};
					}
				}
			}
			
			// Every branch under the else gets this header and button text, including the weapon
			// branch, which sets no header of its own.
			headerString = Singleton<HdLocalizationManager>.Instance.Localize("loc_upgrade_available");
			buttonText = Singleton<HdLocalizationManager>.Instance.Localize("loc_upgrade");
		}
		
		if (show)
		{
			EnoughCurrencyPopup popup = EnoughCurrencyPopup.Open();
			popup.Init(headerString, subHeaderString, sShopItemGroup, sTier, miniIcon, sNames, onPurchase, Singleton<HdLocalizationManager>.Instance.Localize("loc_deny_offer"), buttonText);
		}
	}
	
	private void ShowOneTimeOffer(MissionData lastMission)
	{
		// Daily battle missions
		int weaponsDone, weaponsTotal;
		// The offer appears only when every daily mission of the finished mission's tier is done.
		Main.Instance.PlayerInfo.missions.ProgressOf("daily", lastMission.tier, out weaponsDone, out weaponsTotal);
		if (weaponsDone != weaponsTotal) return;

		isOneTimeOfferShowed = true;

		// Weapon
		WeaponShopItem weaponItem = null;
		// The pool holds the finished mission's giveWeapon entries that the player does not own
		// yet.
		IEnumerable<WeaponData> weaponPool = Util.HumanListToList(lastMission.giveWeapon).Select(s => Main.Instance.Data.weapons[s]).
			Where(w => !Main.Instance.PlayerInfo.weapons.HasWeapon(w.name));
		if (weaponPool.Any())
		{
			// Wraps dailyMissionWeapon − 1 into the pool. With 3 weapons, a value of 0 gives index
			// 2, 5 gives index 0 and 2 gives index 1. Each purchase lowers the statistic, so the
			// next offer moves one step back.
			int weaponId = Main.Instance.Statistics.globalStatistics.dailyMissionWeapon - 1;
			
			if (weaponId > weaponPool.Count() - 1)
				weaponId = 0;
			else if (weaponId < 0)
				weaponId = weaponPool.Count() - 1;
			
			weaponItem = Main.Instance.ShopData.GetWeaponShopItemByWeapon(weaponPool.ElementAt(weaponId).id);
		}
		
		// Discount
		DailyMissionsDiscountData discountItem = (weaponItem != null) ? Main.Instance.Data.dailyDiscounts[weaponItem.id] : null;
		// The discount is a fraction, and the price is truncated. For example, a base price of
		// 1000 at 0.25 costs 750, and analytics log 25.
		float discount = (discountItem != null) ? discountItem.GetDiscount(lastMission.tier) : 0;

		if (weaponItem != null)
		{
			bool hasDiscount = discount > 0;
			string weaponItemName = Singleton<HdLocalizationManager>.Instance.Localize(weaponItem.nameId);

			DailyHuntPopup dailyPopup = DailyHuntPopup.Open();
			dailyPopup.Init(
				!hasDiscount ? Singleton<HdLocalizationManager>.Instance.Localize("loc_one_time_offer_header")
					         : Singleton<HdLocalizationManager>.Instance.Localize("loc_one_time_offer_title"),
				!hasDiscount ? Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_one_time_offer_purchase_message", UIUtil.ToNGUIString(Color.yellow) + weaponItemName + UIUtil.ToNGUIString(Color.white))
					         : Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_one_time_offer_discount_message", UIUtil.ToNGUIString(Color.yellow) + weaponItemName + UIUtil.ToNGUIString(Color.white)),
				weaponItem,
				Singleton<HdLocalizationManager>.Instance.Localize("loc_buy"), UIMainButton.Style.Positive, () => {

					int realPrice = (int)(weaponItem.basePrice * (1 - discount));

					bool bought = false;
					// Money is spent only after the balance check passes. A failed check or failed
					// spend shows the not-enough-money prompt instead of giving the weapon.
					if (Main.Instance.PlayerInfo.stats.IsEnoughMoney(weaponItem.currency, realPrice))
						bought = Main.Instance.PlayerInfo.stats.SpendMoney(weaponItem.currency, realPrice, weaponItem.id, weaponItem.GetCategory());
					
					if (!bought)
					{
						Main.Instance.Nui.ShowNotEnoughMoney(weaponItem.currency, realPrice);
					}
					else
					{
						weaponItem.Give(true);
						
						Main.Instance.Events.onItemPurchased.Invoke(weaponItem.id);
						weaponItem.onStateChange.Invoke();
						weaponItem.onActualPurchase.Invoke();
						
						dailyPopup.Close();

						Main.Instance.Statistics.globalStatistics.dailyMissionWeapon--;
						GameAnalytics.LogSpecialOffer((int)(discount*100), weaponItem.id, weaponItem.GetCategory(), true);
					}
					
				}, Singleton<HdLocalizationManager>.Instance.Localize("loc_deny_offer"), UIMainButton.Style.Negative, () => {
					GameAnalytics.LogSpecialOffer((int)(discount*100), weaponItem.id, weaponItem.GetCategory(), false);
				}, discount);
		}
	}

	#region Buttons Handlers
		
	#region CommonEvents

	//*************************** Home Screen Robocop Application Code Starts Here *************************
	
	private void OnTierSpenderButtonClicked()
	{
		// Opens the tier spender screen, which returns to the home screen when closed.
		Main.Instance.Nui.OpenTierSpenderScreen(Main.Instance.Nui.OpenHomeScreen);

	}

	private void OnGlobalAssaultButtonClicked()
	{
		Main.Instance.Nui.OpenPvEScreen(Main.Instance.Nui.OpenHomeScreen);
	}

	/// <summary>
	/// Tries the pack named by the A/B parameter first, then the highest-priced unbought active
	/// pack, then an Arnold-type costume, and finally the costume shop.
	/// </summary>
	private void OnArnoldPackButtonClicked()
	{
		CostumePackShopItem shopItem = null;
		shopItem = GetCostumePackItem(ABTestingParameters.ArnoldButtonRedirectToPack);
		if (shopItem == null)
		{
			shopItem = GetHighestCostumePackItem();
		}

		if(shopItem != null)
		{
			Main.Instance.Nui.OpenShopScreenAndSelectItem("costumePack", shopItem.id, Main.Instance.Nui.OpenHomeScreen);
		}
		else
		{
			CostumeShopItem costumeItem = GetHighestCostumeItem();
			if(costumeItem != null)
			{
				Main.Instance.Nui.OpenShopScreenAndSelectItem("costumePack", costumeItem.id, Main.Instance.Nui.OpenHomeScreen);
			}
			else
			{
				Main.Instance.Nui.OpenShopScreenCostumes(() => {
					Main.Instance.Nui.OpenHomeScreen();
				});
			}
		}
	}

	/// <summary>
	/// Returns the first unbought, active pack variant whose id matches, or null.
	/// </summary>
	private CostumePackShopItem GetCostumePackItem(string item)
	{
		var items = Main.Instance.ShopData.storeConfig.AllCostumePackItems;
		foreach (CostumePackShopItem costumeItem in items) 
		{
			if (!costumeItem.IsBought ()
			    && costumeItem.IsActivePackVariant ()) {
				if (costumeItem.id == item){
					return costumeItem;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Keeps the highest price among unbought, active pack variants. The strict comparison means a
	/// tie keeps the earlier item.
	/// </summary>
	private CostumePackShopItem GetHighestCostumePackItem()
	{
		List<CostumePackShopItem> items = Main.Instance.ShopData.storeConfig.AllCostumePackItems;
		CostumePackShopItem tempItem = null;

		foreach (CostumePackShopItem item in items) {
			if (!item.IsBought()
			    && item.IsActivePackVariant()) {
				if (tempItem != null) {
					if (tempItem.price < item.price)
						tempItem = item;
				}
				else {
					tempItem = item;
				}
			}
		}
		return tempItem;
	}
	
	/// <summary>
	/// Returns the equipped Arnold-type costume if there is one, otherwise the first Arnold-type
	/// costume in the list, or null if there is none.
	/// </summary>
	private CostumeShopItem GetHighestCostumeItem()
	{
		List<CostumeShopItem> items = Main.Instance.ShopData.storeConfig.mAllCostumeItemsList;
		CostumeShopItem tempItem = null;

		foreach (CostumeShopItem item in items) {

			if (item.GetCostumeData().CostumeType == CostumeData.eCostumeType.Arnold) {

				if (tempItem == null)
					tempItem = item;
				else
					//if we found a costume that is the current arnold costume, take it
					if (item.IsEquipped())
						tempItem = item;
			}
		}

		return tempItem;
	}

	private void OnSwapCharacterButtonClicked()
	{
		// Finds the equipped id and takes the next one, wrapping at the end; for ids a, b, c with
		// c equipped, the next is a. The loop does not break, so if an id appears twice, the last
		// match decides.
		HdDebug.Assert (currCostumeIDsAvailable.Count > 1);

		int costumeIndex = -999;
		for(int i=0;i < currCostumeIDsAvailable.Count; ++i)
		{
			if(currCostumeIDsAvailable[i] == mCurrentCharacterTexture)
			{
				if(i == currCostumeIDsAvailable.Count - 1)
				{
					costumeIndex = 0;
				}
				else
				{
					costumeIndex = i + 1;
				}
			}
		}

		HdDebug.Assert(costumeIndex != -999);

		// A costume is equipped only if the player owns it. An unowned target asserts and leaves
		// the equipment unchanged.
		if(!Main.Instance.PlayerInfo.costumes.HasCostume(currCostumeIDsAvailable[costumeIndex]))
		{
			HdDebug.Assert(false , " Add costume before equiping " + currCostumeIDsAvailable[costumeIndex]);
			return;
		}

		Main.Instance.PlayerInfo.costumes.EquipCostume(currCostumeIDsAvailable[costumeIndex]);
	}

	#endregion
	
	#endregion
	
	
	//************************** Home Screen Robocop Application Code Ends Here ***************************

	#region Weapon swap
	private bool CheckWeaponAvailable(WeaponData.RangeType range)
	{
		// True only when the weapon chosen for this range and costume type has a shop item.
		CostumeData costumeData = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData();

		string weaponName = Main.Instance.PlayerInfo.weapons.GetWeaponNameAccordingToRange(range, costumeData.CostumeType);
		WeaponShopItem weapon = Main.Instance.ShopData.GetWeaponShopItemByWeapon(weaponName);

		if (weapon == null)
			return false;

		return true;
	}
	#endregion

	
	////////////////Third Currency Animation////////////////////
	
	private void Tween3CIcons()
	{
		// The tweens fly from the 3c icon toward the rp label icon, converted into the 3c root's
		// local space. z is lowered by 1000 per entry, cumulatively, so entry i ends 1000 × (i +
		// 1) lower.
		Vector3 RPIconIconPos = _homeOverlay.GetRPlabelIconPos();
		Vector3 localPos = m_3cRegenRoot.transform.InverseTransformPoint(RPIconIconPos);
		for(int i = 0, len = ThridCurrencyTweenArray.Length;i < len;++i)
		{
			ThridCurrencyTweenArray[i].gameObject.SetActive(true);
			TweenPosition tweenComponent = ThridCurrencyTweenArray[i].gameObject.GetComponent<TweenPosition>();
			tweenComponent.@from = m_3cIcon.transform.localPosition;
			localPos.z -=1000;
			tweenComponent.@to = localPos;
		}
		
	}
	
	/// <summary>
	/// Resets the tween and hides it so the next claim can reuse it.
	/// </summary>
	public void On3CIconDone(TweenPosition tweenComponent)
	{
		tweenComponent.Reset();
		tweenComponent.gameObject.SetActive(false);
	}


	#region Animations
	public UnityEngine.Vector4 GetWeaponPlateWindow()
	{
		// Returns a viewport rectangle as left, bottom, right, top, treating the back's position
		// as its top-left corner and its local scale as pixel size. For example, a height of 200
		// on a 1000-pixel screen gives a bottom 0.2 below the top. It returns all zeros when there
		// is no back.
		UnityEngine.Vector4 window = new UnityEngine.Vector4(0, 0, 0, 0);

		if (_weaponPlate.back != null)
		{
			UnityEngine.Vector3 position = Main.Instance.Nui.uiCamera.cachedCamera.WorldToViewportPoint(
				_weaponPlate.back.transform.position
				);

			window.x = position.x;
			window.y = position.y - _weaponPlate.back.transform.localScale.y / UIUtil.ScreenHeight();
			window.z = window.x + _weaponPlate.back.transform.localScale.x / UIUtil.ScreenWidth();
			window.w = position.y;
		}

		return window;
	}

	#endregion

	/// <summary>
	/// These properties expose the plate buttons and the tier spender and settings buttons to
	/// callers outside this screen.
	/// </summary>
	public UIMainButton suitUpgradeButton { get { return _suitPlate.button1; } }

	public UIMainButton weaponUpgradeButton { get { return _weaponPlate.button1; } }

	public UIMainButton weaponSwapButton { get { return _weaponPlate.button2; } }

	public UILandingGlowButton tierSpenderButton { get { return _tierSpenderButton; } }

	public UISimpleButton SettingsButton { get { return _settingsButton; } }
}
