/*
 * Runs the in-game HUD screen. Awake gathers buttons, labels and child HudComponents.
 * RegisterPlayer and UnregisterPlayer bind one Player, and button presses turn into Player calls
 * for cover moves, weapon switches, reloads and secondary fire mode. UpdateState is the shared
 * refresh that decides which cover, fire and sniper widgets show, and most handlers call it after
 * changing the player. HUD visibility is counted per initiator in _hideInitiators. When the
 * costume sets playerIsArnold, extra overheat and side-bar widgets are resolved and driven;
 * otherwise those fields stay null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenmetor.SoundManager;

public class HudScreen : NUIScreen
{
	public static HudScreen Open()
	{
        // Costumes whose type is not Player open the HudScreenArnold prefab; the Player costume
        // opens the default layout.
        if (Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData().CostumeType != CostumeData.eCostumeType.Player)
        {
            return NUIWindow.Open<HudScreen>("HudScreenArnold");
        }
        else
        {
            return NUIWindow.Open<HudScreen>();
        }
	}

	public override bool IsBlockingInput()
	{
		return false;
	}

    public HudCrossHair CrossHair
    {
        get
        {
            return mHudCrossHair;
        }
    }

    public HudAmmoClip WeaponHUD
    {
        get
        {
            // Requires a HudWeaponSwitch among the child components, because the field is read
            // without a null check.
            return mHUDWeaponSwitch.CurrentHudAmmoClip;
        }
    }

    public bool IsFirstPersonModeActive
    {
        get
        {
            return mIsFirstPersonModeActive;
        }
    }

    public HudWeaponSwitch WeaponSwitchHUD
    {
        get
        {
            return mHUDWeaponSwitch;
        }
    }

    public void PlayWeaponSwitchAnim(Weapon newWeapon)
    {
        // Forwards to the weapon-switch widget, which plays its change animation for the new
        // weapon.
        mHUDWeaponSwitch.WeaponChanged(newWeapon);
    }

    public override bool IsCached()
    {
        return false;
    }


	//buttons
	private UISimpleButton _pauseButton;

	private UIBaseButton _coverButton;
	private UIBaseButton _medKitButton;
	private UIBaseButton _fireButton;

	/// <summary>
	/// Held-fire flag read through IsFireButtonDown. OnFireButtonPress sets it, and registration,
	/// weapon changes and unregistration clear it, so a press never carries across those events.
	/// </summary>
	private bool mIsFireButtonDown = false;
    /// <summary>
    /// Set by a fire-button press while in secondary fire mode. IsSecondaryFire consumes it and
    /// clears it on the first read that returns true.
    /// </summary>
    private bool mIsSecondaryFirePressed = false;
    /// <summary>
    /// Changed only through SetToFirstPerson. While it is true, the switch, reload and cover-change
    /// buttons are hidden and sniper presses no longer set the fire flag.
    /// </summary>
    private bool mIsFirstPersonModeActive;

    private UIBaseButton _changeCoverLeftButton;
	private UIBaseButton _changeCoverRightButton;

	private HudTouch _hudTouch;
	private HudInfo _hudInfo;
	private HudDamageFeedback _hudDamageFeedback;
    private HudDynamics _hudDynamics;
    private HudScan _scan;
    private HudHealthBar _healthBar;

    //Sniper Scope
    private HudSniper mHudSniperScope;

    private UIBaseButton mWeaponSwitchNext;
    private UIBaseButton mReloadButton;
    
    private HudCrossHair mHudCrossHair;

    //Secondary Weapon
	private UIBaseButton mSecondaryFireButton;
    private UISprite mFireButtonHighlight;
    /// <summary>
    /// The highlight's resting scale, captured in Awake. The secondary-fire highlight tweens
    /// between 80% of this scale and the full scale.
    /// </summary>
    private Vector3 mFireButtonHighlightScale;
	private Transform mFireButtonAmmoGroup;
	private UISprite mFireButtonAmmo;
	private UISprite mFireButtonAmmoGlow;
	/// <summary>
	/// The Prev groups and sprites hold the outgoing ammo icon, so it can shrink and fade out while
	/// the new icon grows in.
	/// </summary>
	private Transform mFireButtonAmmoPrevGroup;
	private UISprite mFireButtonAmmoPrev;
    private Transform mSecondaryFireEnabled;
    private Transform mSecondaryFireEnabledCancel;

    private UILabel mSecondaryAmmoText;
    private Transform mSecondaryAmmoGroup;
	private UISprite mSecondaryAmmo;
	private Transform mSecondaryAmmoPrevGroup;
	private UISprite mSecondaryAmmoPrev;


    //HUD WeaponSwitch
    private HudWeaponSwitch mHUDWeaponSwitch;

    //Timer for Missions
    private UILabel mSessionTime = null;

    //Overlays
    private ControlStateController mOverlay = null;
    private UILabel mOverlayText = null;

    private UILabel mMissionObjectiveText;
    private UISprite mMissionObjectiveBG;

    //Defense missions
    private Transform mObjectiveInfo;
    private Transform mObjectiveTag;
    /// <summary>
    /// Seconds left before the objective info panel auto-dismisses. SetObjectiveInfo(true) sets it
    /// to 5, and UpdateSessionTimer counts it down.
    /// </summary>
    private float mObjectiveInfoTimer = 0f;
    private UISimpleButton mObjectiveButton;

    private UILabel mGenericFighterName;

    private UISlider mGenericFighterHealth;
    /// <summary>
    /// The root for the mission-critical NPC bar. Awake hides it, and UpdateMissionCriticalNPCInfo
    /// shows or hides it.
    /// </summary>
    private GameObject mGenricFighterHealthBarsRoot;

    //Arnold UI
    private UISlider mOverheatSlider = null;
    private Transform mHeatBarScale = null;
    private Transform mHeatBarIndicatorArrow = null;
    /// <summary>
    /// The arrow's resting y position. UpdateOverheat adds the slider foreground's y scale to it.
    /// </summary>
    private float mHeatBarIndicatorArrowBaseOffsetY;
    /// <summary>
    /// The smoothed heat shown on the slider. Each UpdateOverheat call eases it toward the clamped
    /// heat factor.
    /// </summary>
    private float mOverHeatValue = 0f;

    //Component
    protected List<HudComponent> _components;

	//Hud Vars
	private string objective = string.Empty;
	/// <summary>
	/// Every object that currently asks for the HUD to be hidden; the HUD stays hidden while the
	/// set is not empty. Because it is a set, an initiator that hides twice needs only one show.
	/// </summary>
	private HashSet<object> _hideInitiators = new HashSet<object>();

	//Anchor
	private UIAnchor mTopAnchor;
	private UIAnchor mCenterAnchor;
	private UIAnchor mRightAnchor;
	private UIAnchor mLeftAnchor;
	private UIAnchor mBottomAnchor;
	private UIAnchor mTopLeftAnchor;
	private UIAnchor mBottomLeftAnchor;
	private UIAnchor mBottomRightAnchor;
	private UIAnchor mTopRightAnchor;

	/// <summary>
	/// Set only in Awake from the equipped costume. It gates every lookup and use of the overheat
	/// and side-bar widgets, which stay null when it is false.
	/// </summary>
	private bool playerIsArnold = false;

    //Arnold
    private Transform mOverHeatingLabel;
    private Transform mOverHeatBar;
    private UILabel mInfoTotalAmmoLabel;
    private UILabel mInfoTotalAmmoCount;
    private Transform mMainSideBarLeft;
    private Transform mMainSideBarRight;
    private Transform mMainRandomTextBar;

    //top left
    private UIAnimation mAnimSideBarLeftArrow1;
    private UIAnimation mAnimSideBarLeftArrow2;
    private UIAnimation mAnimSideBarLeftArrow4;
    private UIProgressBarWithBack mMissionFeedbackBar;
    
    //end of arnold

    public UIAnimationShaderDistortionTexture onHitAnimation;

    /// <summary>
    /// Spawned in RegisterPlayer, played and stopped by Overheat, stopped on deactivation and
    /// disposed in OnDestroy.
    /// </summary>
    private ISoundEffectInstance _overheatAlertSound = null;

    /// <summary>
    /// The bound player. It is null before RegisterPlayer and after UnregisterPlayer.
    /// </summary>
    private Player _player;
 
	private void Awake()
	{
        // Read only here, so later costume changes do not alter which widgets this instance uses.
        playerIsArnold = Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData().IsArnold || Main.Instance.PlayerInfo.costumes.GetEquippedCostumeData().IsT800;
		
		// Button initialization
        GetComponent(out _pauseButton, "TopLeft/PauseButton");

        GetComponent(out _medKitButton, "TopLeft/Repair/Button");
		GetComponent(out _coverButton, "BottomLeft/CoverButton");
		GetComponent(out _fireButton, "BottomRight/FireButton");

        GetComponent(out _changeCoverLeftButton, "Left/ChangeCoverLeftButton");
		GetComponent(out _changeCoverRightButton, "Right/ChangeCoverRightButton");

        GetComponent(out mFireButtonHighlight, "BottomRight/FireButton/Back/Highlight");
        // The resting scale is captured before any tween has touched the highlight.
        mFireButtonHighlightScale = mFireButtonHighlight.transform.localScale;

        GetComponent(out mFireButtonAmmoGroup, "BottomRight/FireButton/Ammo");
        GetComponent(out mFireButtonAmmo, "BottomRight/FireButton/Ammo/AmmoNormal");
        GetComponent(out mFireButtonAmmoGlow, "BottomRight/FireButton/Ammo/AmmoGlow");
        GetComponent(out mFireButtonAmmoPrevGroup, "BottomRight/FireButton/AmmoPrev");
        GetComponent(out mFireButtonAmmoPrev, "BottomRight/FireButton/AmmoPrev/AmmoNormal");

        GetComponent(out mWeaponSwitchNext, "BottomRight/SwitchWeapon");
        GetComponent(out mReloadButton, "TopRight/AmmoClipRoot");

        GetComponent(out mSecondaryFireButton, "BottomRight/SecondaryFireButton");
        GetComponent(out mSecondaryFireEnabled, "BottomRight/SecondaryFireEnabled");
        GetComponent(out mSecondaryFireEnabledCancel, "BottomRight/SecondaryFireEnabled/Cancel");
        
        GetComponent(out mSecondaryAmmoText, "BottomRight/SecondaryFireButton/AmmoText");
        GetComponent(out mSecondaryAmmoGroup, "BottomRight/SecondaryFireButton/Ammo");
        GetComponent(out mSecondaryAmmo, "BottomRight/SecondaryFireButton/Ammo/Ammo");
        GetComponent(out mSecondaryAmmoPrevGroup, "BottomRight/SecondaryFireButton/AmmoPrev");
        GetComponent(out mSecondaryAmmoPrev, "BottomRight/SecondaryFireButton/AmmoPrev/Ammo");

        GetComponent(out mSessionTime, "Center/Time");

        GetComponent(out mOverlay, "Center/OverlayText");
        GetComponent(out mOverlayText, "Center/OverlayText/Text");

        GetComponent(out mObjectiveTag, "TopLeft/Objective");
        GetComponent(out mMissionObjectiveText, "TopLeft/Objective/ObjectiveInfo/Text");
        GetComponent(out mMissionObjectiveBG, "TopLeft/Objective/ObjectiveInfo/Background");
        GetComponent(out mObjectiveInfo, "TopLeft/Objective/ObjectiveInfo");
        GetComponent(out mObjectiveButton, "TopLeft/Objective/ObjectiveButton");

        GetComponent(out mGenericFighterHealth, "Left/NPCHealthBars/HealthBar/Progress Bar");
        GetComponent(out mGenericFighterName, "Left/NPCHealthBars/HealthBar/Name");

        // These widgets are looked up only when the flag is set. They start hidden until
        // ChangedWeapons or UpdateOverheat shows them for the minigun.
        if (playerIsArnold)
        {
            GetComponent(out mOverheatSlider, "Center/Info/OverheatBar");

            GetComponent(out mOverHeatingLabel, "Center/Info/OverHeating");
            GetComponent(out mOverHeatBar, "Center/Info/HeatBar");
            GetComponent(out mInfoTotalAmmoLabel, "Center/Info/AmmoName");
            GetComponent(out mInfoTotalAmmoCount, "Center/Info/TotalAmmoCount");

            GetComponent(out mHeatBarScale, "Center/Info/HeatBarScale");
            GetComponent(out mHeatBarIndicatorArrow, "Center/Info/HeatBarIndicatorArrow");
            // The base y is taken before any overheat update moves the arrow.
            mHeatBarIndicatorArrowBaseOffsetY = mHeatBarIndicatorArrow.localPosition.y;

            GetComponent(out mMainSideBarLeft, "Left/SideBarLeft");
            GetComponent(out mMainSideBarRight, "Right/SideBarRight");
            GetComponent(out mMainRandomTextBar, "Left/RandomTextBox");

            GetComponent(out mAnimSideBarLeftArrow1, "Left/SideBarLeft/SideBarLeftArrow1");
            GetComponent(out mAnimSideBarLeftArrow2, "Left/SideBarLeft/SideBarLeftArrow2");
            GetComponent(out mAnimSideBarLeftArrow4, "Left/SideBarLeft/SideBarLeftArrow4");

            if (mOverheatSlider != null)
            {
                mOverheatSlider.gameObject.SetActive(false);
            }
            if (mOverHeatBar != null)
            {
                mOverHeatBar.gameObject.SetActive(false);
            }
            if (mOverHeatingLabel != null)
            {
                mOverHeatingLabel.gameObject.SetActive(false);
            }
            if(mHeatBarScale != null)
            {
                mHeatBarScale.gameObject.SetActive(false);
            }
            if(mHeatBarIndicatorArrow != null)
            {
                mHeatBarIndicatorArrow.gameObject.SetActive(false);
            }
        }
        // The root object is kept so that the bar group can be shown and hidden as one unit.
        mGenricFighterHealthBarsRoot = Util.FindChildInHierarchy(gameObject, "Left/NPCHealthBars");

        GetComponent(out mTopAnchor, "Top");
        GetComponent(out mCenterAnchor, "Center");
        GetComponent(out mRightAnchor, "Right");
        GetComponent(out mLeftAnchor, "Left");
        GetComponent(out mTopLeftAnchor, "TopLeft");
        GetComponent(out mTopRightAnchor, "TopRight");
        GetComponent(out mBottomLeftAnchor, "BottomLeft");
        GetComponent(out mBottomRightAnchor, "BottomRight");
        GetComponent(out mBottomAnchor, "Bottom");

        // This slides the info panel in and starts its 5 s timer, but the whole objective tag
        // stays hidden until SetOBjectiveText receives text.
        SetObjectiveInfo(true);
        mObjectiveTag.gameObject.SetActive(false);

        mGenricFighterHealthBarsRoot.SetActive(false);

        if (mSessionTime != null)
        {
            // With empty text, UpdateSessionTimer treats the shown time as 0 instead of parsing
            // the label.
            mSessionTime.text = string.Empty;
            mSessionTime.gameObject.SetActive(false);
        }

		//NUI button callbacks
        _pauseButton.onClick += Main.Instance.Nui.ShowPausePopup;

		// The medkit button only updates a usage statistic here; its other effects are wired
		// elsewhere.
		_medKitButton.onClick += OnMedKitButton;
		_coverButton.onClick += OnCoverButton;

		_fireButton.onClick += OnFireButton;
		// onClick and onPress are both bound, and held-fire state comes from onPress.
		_fireButton.onPress += OnFireButtonPress;

        mSecondaryFireButton.onClick += OnSecodaryFireButton;
        // Each time the secondary button is enabled, its ammo icon is refreshed to match the
        // current weapon.
        mSecondaryFireButton.onEnable += OnSecondaryFireButtonEnable;
		_changeCoverLeftButton.onClick += OnChangeCoverLeftButton;
		_changeCoverRightButton.onClick += OnChangeCoverRightButton;

        mWeaponSwitchNext.onClick += OnWeaponSwitchNext;
        // A single click and a double click are handled separately; the double click only matters
        // during a switch already in progress.
        mWeaponSwitchNext.onDoubleClick += OnWeaponSwitchNextTwice;

        mReloadButton.onClick += OnReloadButton;

		//Asset initializations
		_components = new List<HudComponent>( transform.GetComponentsInChildren<HudComponent>(true) );

		//SetupScanIndicator
        _scan = Util.FirstOfType<HudScan, HudComponent>(_components);

        _healthBar = Util.FirstOfType<HudHealthBar, HudComponent>(_components);

        // HudTouch and HudInfo are added to this object at runtime. HudDamageFeedback and
        // HudDynamics must already be on it. All four are then appended to _components so they
        // share the broadcasts.
        _hudTouch = gameObject.AddComponent<HudTouch>();
        _hudInfo = gameObject.AddComponent<HudInfo>();
		_hudDamageFeedback = gameObject.GetComponent<HudDamageFeedback>();
        _hudDynamics = gameObject.GetComponent<HudDynamics>();

		_components.Add(_hudTouch);
		_components.Add(_hudInfo);
		_components.Add(_hudDamageFeedback);
        _components.Add(_hudDynamics);

		//Make components aware of each other
		_hudInfo.Init(null, _hudTouch);
		_hudDamageFeedback.Init(_hudInfo, null);

		// Sniper Scope
        mHudSniperScope = Util.FirstOfType<HudSniper, HudComponent>(_components);
		mHudCrossHair = Util.FirstOfType<HudCrossHair, HudComponent>(_components);

		mHUDWeaponSwitch = Util.FirstOfType<HudWeaponSwitch, HudComponent>(_components);

	}

    public void UpdateSessionTimer()
    {
        float missionTime = Singleton<MissionManager>.Instance.CurrentMission.SessionTime;

        if (mSessionTime != null && mSessionTime.gameObject.activeSelf)
        {
            // Reads the shown value back as seconds. The label only ever holds the whole-number
            // part written below, or is empty.
            float currentTime = (!string.IsNullOrEmpty(mSessionTime.text) ? float.Parse(mSessionTime.text) : 0f);

            // The label is rewritten only when the mission time has drifted more than a second
            // from it. For example, a shown 12 with a time of 13.4 becomes 13, while a time of
            // 12.9 leaves 12.
            if (Mathf.Abs(missionTime - currentTime) > 1f)
            {
                // Splitting at the dot truncates instead of rounding, so 13.9 is shown as 13.
                mSessionTime.text = missionTime.ToString().Split('.')[0];
            }
        }

        // Counts the objective panel's dismiss timer down by frame time. Reaching zero calls
        // OnObjectiveInfoButtonClicked once, and the timer stays at 0 until SetObjectiveInfo(true)
        // restarts it.
        if (mObjectiveInfoTimer > 0f)
        {
            mObjectiveInfoTimer -= Time.deltaTime;

            if (mObjectiveInfoTimer <= 0f)
            {
                mObjectiveInfoTimer = 0f;

                OnObjectiveInfoButtonClicked();
            }
        }
    }

    public void Init()
    {
        // The screen starts hidden; RegisterPlayer sets hidden back to false.
        hidden = true;
        
        if (playerIsArnold)
        {
            // The side-bar arrow animations start here only for the playerIsArnold layout.
            PlayArnoldSideBarAnimLeft();
        }
    }

    // ------------------------------------------------------------

    public void RegisterPlayer(Player player)
    {
        // Only the first player binds. Later calls are ignored until UnregisterPlayer clears
        // _player, so the subscriptions below are not doubled.
        if (_player != null)
        {
            return;
        }

        _player = player;
        hidden = false;
        mIsFireButtonDown = false;

        // Each child component registers before this screen subscribes to the player's events.
        _components.ForEach(c => c.RegisterPlayer(player));

        _player.onCoverStateChange += OnPlayerCoverStateChange;
        _player.onCoverStateLeave += OnPlayerCoverStateLeave;
        _player.onDamage += OnPlayerDamage;

        _player.onWeaponShot += OnPlayerWeaponShot;

        // The medkit button is hidden for this registration if a tutorial is running now; this
        // method never shows it again while a tutorial runs.
        Main.Instance.Nui.hud.MedkitButton.gameObject.SetActive(!Tutorial.IsRunning());

        if (_player.GetCurrentSecondaryWeapon() != null)
        {
            SetSecondaryWeaponAmmoText();
        }
        // Sets the fire-button ammo icon for the weapon held at registration.
        ChangeFireButtonSprite(_player.inventory.weapon.data.ammunition);
        
        if (mHUDWeaponSwitch != null)
        {
            mHUDWeaponSwitch.WeaponChanged(_player.inventory.weapon);
        }

        // UpdateState runs before the loading-screen check, so the widgets are already correct
        // when the HUD is later shown.
        UpdateState();

        if (Main.Instance.IsShowingLoadingScreen)
        {
            // hidden was cleared above; a visible loading screen sets it again.
            hidden = true;
        }
        
        // Only the spawned instance is kept, and it is stopped at once. The effect handle is
        // disposed when the using block ends.
        using (ISoundEffect overheatSound = SoundManager.Instance.GetEffect("Minigun_Overheat_Alert"))
        {
            if (overheatSound != null)
            {
                _overheatAlertSound = overheatSound.SpawnInstance();
                _overheatAlertSound.Stop();
            }
        }
    }
    
    private void SetSecondaryWeaponAmmoText()
    {
        // Until tutorial 1 is complete, the text is the localization for the loc_infinity key.
        // After that, the clip count is padded to two digits, so 5 shows as "05".
        string ammotext = Tutorial.IsTutorial1Completed() ? _player.GetCurrentSecondaryWeapon().GetAmmoInClip().ToString("00") : Singleton<HdLocalizationManager>.Instance.Localize("loc_infinity");
        mSecondaryAmmoText.text = ammotext;
    }

    private void OnPlayerWeaponShot(Character character)
    {
        // Any shot refreshes the secondary ammo text while a secondary weapon exists, including
        // shots from the primary weapon.
        Weapon mSecondaryWeapon = _player.GetCurrentSecondaryWeapon();
        if (mSecondaryWeapon != null)
        {
            SetSecondaryWeaponAmmoText();

            // The out-of-ammo voice line plays only for robot players already in secondary fire
            // mode with a clip at zero or below. Ammo types other than rocket, grenade and EMP
            // play nothing.
            if (_player.isRobot && _player.IsInSecondaryFireMode && mSecondaryWeapon.GetAmmoInClip() <= 0)
            {

                if (mSecondaryWeapon.ammunition == WeaponData.AmmoType.Rocket)
                {
                    App.Instance.PlayArnoldVoiceOver("OutOfRockets", _player.transform.position, App.VOPlayMethod.Normal);
                }
                else if (mSecondaryWeapon.ammunition == WeaponData.AmmoType.Grenade)
                {
                    App.Instance.PlayArnoldVoiceOver("OutOfGrenades", _player.transform.position, App.VOPlayMethod.Normal);
                }
                else if (mSecondaryWeapon.ammunition == WeaponData.AmmoType.EMP)
                {
                    App.Instance.PlayArnoldVoiceOver("OutOfEMP", _player.transform.position, App.VOPlayMethod.Normal);
                }
            }
        }
    }

    public void UpdateMissionCriticalNPCInfo()
    {
        // Follows the mission-critical NPC with the lowest health. The bar shows while one exists
        // and hides otherwise.
        GenericFighter n = Scene.inst.GetMissionCriticalNPCWithLowestHealth();
        if (n != null)
        {
            if (!mGenricFighterHealthBarsRoot.activeInHierarchy)
            {
                mGenricFighterHealthBarsRoot.SetActive(true);
            }

            // The slider takes health divided by healthTotal. Below 0.25 the foreground is set to
            // red.
            mGenericFighterHealth.sliderValue = n.health / n.healthTotal;
            if (mGenericFighterHealth.sliderValue < 0.25f)
            {
                mGenericFighterHealth.SetFGColor(Color.red);
            }

            string fighterName = Singleton<HdLocalizationManager>.Instance.Localize(n.data.name);
            // The name is localized on every call but written only when it differs from the
            // current label text.
            if (mGenericFighterName != null && mGenericFighterName.text != fighterName)
            {
                mGenericFighterName.text = fighterName;
            }
        }
        else
        {
            HideMissionCriticalNPCInfo();
        }
    }

    public void HideMissionCriticalNPCInfo()
    {
        if (mGenricFighterHealthBarsRoot.activeInHierarchy)
        {
            mGenricFighterHealthBarsRoot.SetActive(false);
        }
    }

    public void SetToFirstPerson(bool active)
    {
        // Returning early on no change avoids toggling the buttons and running UpdateState again.
        if(mIsFirstPersonModeActive == active)
        {
            return;
        }

        mIsFirstPersonModeActive = active;

        mWeaponSwitchNext.gameObject.SetActive(!mIsFirstPersonModeActive);
        mReloadButton.gameObject.SetActive(!mIsFirstPersonModeActive);
        _changeCoverLeftButton.gameObject.SetActive(!mIsFirstPersonModeActive);
        _changeCoverRightButton.gameObject.SetActive(!mIsFirstPersonModeActive);

        // UpdateState runs after the toggles because it decides the cover-change buttons again and
        // keeps them off in first person.
        UpdateState();
    }

    public void ChangedWeapons(Weapon weapon)
    {
        // Any held fire is dropped, so a press made with the old weapon is not read as held for
        // the new one.
        mIsFireButtonDown = false;

        if (mHudSniperScope != null && mHudSniperScope.AimingBehaviour != null)
        {
            mHudSniperScope.AimingBehaviour.ChangedWeapon(weapon);
        }

        // Weapons that are not secondary-range, sniper or launcher close the scope and restore the
        // normal HUD. Those three types keep the current scope state.
        if (weapon.data.GetRange() != WeaponData.RangeType.Secondary && weapon.data.type != WeaponData.Type.Sniper && weapon.data.type != WeaponData.Type.Launcher)
        {
            mHudSniperScope.SetScopeVisibility(false);
            ToggleHudForSniperMode(false);
        }

        if (mHudCrossHair != null)
        {
            // The crosshair updates its secondary aim and its aim size for the new weapon.
            mHudCrossHair.ToggleSecondaryAim();
            mHudCrossHair.ChangeAimSize();
        }

        // The secondary fire button is offered only when the weapon data names a secondary weapon
        // id.
        bool toggleSecondaryFireButton = !string.IsNullOrEmpty(weapon.data.secondaryWeaponId);
        ToggleSecondaryFireButton(toggleSecondaryFireButton, weapon.isSecondary);

        // This runs after ToggleSecondaryFireButton, so the active sprite ends switched off
        // whatever weapon.isSecondary was.
        ToggleSecondaryWeaponActiveSprite(false);
        if(_player != null)
        {
            ChangeFireButtonSprite(weapon.data.ammunition);
        }

        // The heat widgets show only for the minigun. The overheating label and the alert sound
        // are reset on every switch, so an earlier overheat does not carry over.
        if (playerIsArnold && _player != null)
        {
            mOverheatSlider.gameObject.SetActive(weapon.data.type == WeaponData.Type.Minigun);
            mOverHeatBar.gameObject.SetActive(weapon.data.type == WeaponData.Type.Minigun);
            mHeatBarScale.gameObject.SetActive(weapon.data.type == WeaponData.Type.Minigun);
            mHeatBarIndicatorArrow.gameObject.SetActive(weapon.data.type == WeaponData.Type.Minigun);
            mOverHeatingLabel.gameObject.SetActive(false);

            if(_overheatAlertSound != null)
            {
                _overheatAlertSound.Stop();
            }

        }
    }

    public void UpdateOverheat(float heatFactor)
    {
        if( mOverheatSlider != null)
        {
            if (playerIsArnold && _player != null)
            {
                // Only the minigun feeds the slider; heat factors reported for other weapons are
                // ignored.
                if (_player.inventory.weapon.data.type == WeaponData.Type.Minigun)
                {
                    // Eases toward the clamped heat at a rate of 10 per second. At 60 fps the
                    // first step from 0 toward 1 reaches about 0.167, and heat factors above 1
                    // clamp to 1.
                    mOverHeatValue = Mathf.Lerp(mOverHeatValue, Mathf.Clamp01(heatFactor), Time.deltaTime * 10);
                    if (mOverheatSlider.gameObject.activeInHierarchy)
                    {
                        mOverheatSlider.sliderValue = mOverHeatValue;

                        Vector3 indicatorTransformPos = mHeatBarIndicatorArrow.localPosition;
                        // The arrow follows the slider: its y is the base offset plus the
                        // foreground's current y scale.
                        indicatorTransformPos.y = mHeatBarIndicatorArrowBaseOffsetY + mOverheatSlider.foreground.localScale.y;
                        mHeatBarIndicatorArrow.localPosition = indicatorTransformPos;
                    }
                    else
                    {
                        // If the slider was hidden, this call only shows the heat widgets again;
                        // the slider and arrow are written from the next call.
                        mOverheatSlider.gameObject.SetActive(true);
                        mOverHeatBar.gameObject.SetActive(true);
                        if (mHeatBarScale != null)
                        {
                            mHeatBarScale.gameObject.SetActive(true);
                        }
                        if (mHeatBarIndicatorArrow != null)
                        {
                            mHeatBarIndicatorArrow.gameObject.SetActive(true);
                        }
                    }
                }
            }
        }
    }

    public void Overheat(bool overheated)
    {
        if (playerIsArnold && _player != null)
        {
            // The label follows the overheated state directly. The alert plays on true and stops
            // on false.
            mOverHeatingLabel.gameObject.SetActive(overheated);
            if (_overheatAlertSound != null)
            {
                if(overheated)
                {
                    _overheatAlertSound.Play();
                }
                else
                {
                    _overheatAlertSound.Stop();
                }
            }

        }
    }

    public void UnregisterPlayer()
    {
        if (_player == null)
        {
            return;
        }

        // Removes the same four handlers that RegisterPlayer added, so the player's events stop
        // reaching this screen.
        _player.onCoverStateChange -= OnPlayerCoverStateChange;
        _player.onCoverStateLeave -= OnPlayerCoverStateLeave;
        _player.onDamage -= OnPlayerDamage;
        _player.onWeaponShot -= OnPlayerWeaponShot;

        // Children unregister after the player's events are removed, then the held-fire flag and
        // _player are cleared.
        _components.ForEach(c => c.UnregisterPlayer());

        mIsFireButtonDown = false;
        _player = null;
    }

    public void ClearHideIndicators()
    {
        // Drops every hide request but leaves hidden as it is; the next Show call recomputes it.
        _hideInitiators.Clear();
    }

    public UIAnchor GetAnchor(UIAnchor.Side side)
    {
		UIAnchor result = null;

        // Any side without a case returns null.
        switch (side)
        {
            case UIAnchor.Side.Bottom:
                result = mBottomAnchor;
                break;
            case UIAnchor.Side.BottomLeft:
                result = mBottomLeftAnchor;
                break;
            case UIAnchor.Side.BottomRight:
                result = mBottomRightAnchor;
                break;
            case UIAnchor.Side.Center:
                result = mCenterAnchor;
                break;
            case UIAnchor.Side.Left:
                result = mLeftAnchor;
                break;
            case UIAnchor.Side.Right:
                result = mRightAnchor;
                break;
            case UIAnchor.Side.Top:
                result = mTopAnchor;
                break;
            case UIAnchor.Side.TopLeft:
                result = mTopLeftAnchor;
                break;
            case UIAnchor.Side.TopRight:
                result = mTopRightAnchor;
                break;
        }

        return result;
    }

    // ------------------------------------------------------------

    protected override void OnActivate()
    {
        // Each activation starts with no hide requests left over from an earlier one.
        _hideInitiators.Clear();

        ShowTaskMessage(string.Empty);
        UpdateSettings();

        // Subscribed here and removed in OnDeactivate, so settings changes refresh the HUD only
        // while it is active.
        Main.Instance.RobocopSettings.onSettingsChanged += UpdateSettings;

        base.OnActivate();
    }

    protected override void OnDeactivate()
    {
        // Main may not exist during teardown, so the unsubscribe is skipped in that case.
        if (Main.Exists)
        {
            Main.Instance.RobocopSettings.onSettingsChanged -= UpdateSettings;
        }

        if (Scene.Exists() && Scene.Player != null)
        {
            // Deactivating the HUD also turns off an active defense field on the scene's player.
            if (Scene.Player.IsDefenseFieldActive())
            {
                Scene.Player.DeactivateDefenseField();
            }
        }

        if (onHitAnimation != null)
        {
            // The hit distortion and the overheat alert are stopped, so neither continues after
            // the HUD goes away.
            onHitAnimation.Stop();
        }

        if (_overheatAlertSound != null)
        {
            _overheatAlertSound.Stop();
        }

        base.OnDeactivate();
    }

    private void OnDestroy()
    {
        // Unregisters first so the player's events stop, then stops and disposes the alert
        // instance.
        UnregisterPlayer();

        if (_overheatAlertSound != null)
        {
            _overheatAlertSound.Stop();
            _overheatAlertSound.Dispose();
        }
    }

    protected override void OnLayout()
    {
        _components.ForEach(c => c.OnLayout());
    }

    private void UpdateSettings()
    {
        // Runs on activation and on each settings change. HudTouch reads its setup again, then
        // UpdateState applies the auto-fire and auto cover-change settings to the buttons.
        _hudTouch.UpdateSetup();
        UpdateState();
    }

    // ------------------------------------------------------------
    // Public methods

    public void Show(bool show, object initiator)
    {
        // Each initiator adds or removes only itself. If a cutscene and a popup both hide the HUD
        // and the popup then shows it, the HUD stays hidden until the cutscene also shows it. A
        // show from an initiator that never hid changes nothing.
        if (show)
        {
            _hideInitiators.Remove(initiator);
        }
        else
        {
            _hideInitiators.Add(initiator);
        }

        hidden = _hideInitiators.Count > 0;
    }

    public void ActivateScan(float accuracyModifier, float speed, float damageModifier, float weakSpotDamageModifier, float scanDuration, float modifierDuration)
    {
        // While a scan runs, new activations are ignored and its parameters are not replaced.
        if (!_scan.isRunning)
        {
            _scan.Activate(accuracyModifier, speed, damageModifier, weakSpotDamageModifier, scanDuration, modifierDuration);
        }
    }

    public bool IsScanModeActive()
    {
        return _scan.isRunning;
    }

    public HudSniper SniperHUD
    {
        get
        {
            return mHudSniperScope;
        }
    }
    public bool IsFireButtonPressed()
    {
        return _fireButton.isPressed;
    }
    public bool IsSecondaryFire()
    {
        // Consume on read: the first call after a press returns true and clears the flag, so later
        // calls during the same press return false until OnFireButtonPress sets it again.
        if (mIsSecondaryFirePressed)
        {
            mIsSecondaryFirePressed = false;
            return true;
        }
        return mIsSecondaryFirePressed;
    }

    public bool IsFireButtonDown()
    {
        return mIsFireButtonDown;
    }

    public void ToggleSecondaryWeaponActiveSprite( bool on)
    {
        // The animations run only while the secondary button is shown. Otherwise the enabled
        // marker and highlight are switched off at once and the sniper lock is cleared.
        if (mSecondaryFireButton.gameObject.activeInHierarchy)
        {
            if (on)
            {
                // The activeInHierarchy guards stop a repeated on call from restarting the grow-in
                // tweens.
                if (!mSecondaryFireEnabled.gameObject.activeInHierarchy)
                {
                    mSecondaryFireEnabled.gameObject.SetActive(true);
                    // The marker starts at 85% and reaches full size in 0.025 s, while the cancel
                    // icon turns from -60 degrees to 0 over 0.2 s.
                    Util.SetScale(mSecondaryFireEnabled.gameObject.transform, 0.85f, 0.85f, 1.0f);
                    TweenScale enabledScale = TweenScale.Begin(mSecondaryFireEnabled.gameObject, 0.025f, Vector3.one );
                    enabledScale.method = UITweener.Method.EaseIn;

                    mSecondaryFireEnabledCancel.gameObject.transform.rotation = Quaternion.Euler(0, 0, -60);
                    TweenRotation enabledRotation = TweenRotation.Begin(mSecondaryFireEnabledCancel.gameObject, 0.2f, Quaternion.Euler(0, 0, 0));
                    enabledRotation.method = UITweener.Method.EaseIn;
                }
                if (!mFireButtonHighlight.gameObject.activeInHierarchy)
                {
                    mFireButtonHighlight.gameObject.SetActive(true);
                    // The highlight grows from 80% of its resting scale, turns in from -30 degrees
                    // and fades from alpha 0.15 to 0.45. The off branch reverses these steps.
                    Util.SetScale(mFireButtonHighlight.gameObject.transform, mFireButtonHighlightScale.x * 0.8f, mFireButtonHighlightScale.y * 0.8f, 1.0f);
                    TweenScale highlightScale = TweenScale.Begin(mFireButtonHighlight.gameObject, 0.2f, mFireButtonHighlightScale);
                    highlightScale.method = UITweener.Method.EaseIn;

                    mFireButtonHighlight.gameObject.transform.rotation = Quaternion.Euler(0, 0, -30);
                    TweenRotation highlightRotation = TweenRotation.Begin(mFireButtonHighlight.gameObject, 0.2f, Quaternion.Euler(0, 0, 0));
                    highlightRotation.method = UITweener.Method.EaseIn;

                    mFireButtonHighlight.color = new Color(1.0f, 1.0f, 1.0f, 0.15f);
                    TweenAlpha highlightAlpha = TweenAlpha.Begin(mFireButtonHighlight.gameObject, 0.1f, 0.45f);
                    highlightAlpha.method = UITweener.Method.EaseIn;
                }
            }
            else
            {
                // The off branch runs the opposite tweens and deactivates the objects only in
                // onFinished, so they stay visible until the shrink ends.
                TweenScale enabledScale = TweenScale.Begin(mSecondaryFireEnabled.gameObject, 0.025f, new Vector3(0.85f, 0.85f, 1.0f) );
                enabledScale.method = UITweener.Method.EaseIn;
                enabledScale.onFinished = (tween) =>
                {
                    tween.gameObject.SetActive(false);
                };

                TweenScale highlightScale = TweenScale.Begin(mFireButtonHighlight.gameObject, 0.2f, new Vector3(mFireButtonHighlightScale.x * 0.8f, mFireButtonHighlightScale.y * 0.8f, 1.0f));
                highlightScale.method = UITweener.Method.EaseIn;
                highlightScale.onFinished = (tween) =>
                {
                    tween.gameObject.SetActive(false);
                };
                TweenRotation highlightRotation = TweenRotation.Begin(mFireButtonHighlight.gameObject, 0.2f, Quaternion.Euler(0, 0, -30));
                highlightRotation.method = UITweener.Method.EaseIn;
                TweenAlpha highlightAlpha = TweenAlpha.Begin(mFireButtonHighlight.gameObject, 0.2f, 0.15f);
                highlightAlpha.method = UITweener.Method.EaseIn;

                // Leaving secondary mode also drops any sniper lock target.
                mHudSniperScope.SetSniperLock(null, 0f);
            }

            // The toggle button's glow follows the on flag; the hidden branch forces it off.
            mSecondaryFireButton.GetComponent<UIT5ToggleButton>().EnableGlow(on);
        }
        else
        {
            mSecondaryFireEnabled.gameObject.SetActive(false);
            mFireButtonHighlight.gameObject.SetActive(false);
            mHudSniperScope.SetSniperLock(null, 0f);

            mSecondaryFireButton.GetComponent<UIT5ToggleButton>().EnableGlow(false);
        }
    }
    // actions

    private void ChangeFireButtonSprite(WeaponData.AmmoType ammotype)
    {
        string spriteString = string.Empty;
        string overlayText = string.Empty;

        // Maps each primary ammo type to an atlas sprite name, and several types share a sprite.
        // Only Grenade and EMP also carry an overlay key. Types without a case, such as None,
        // leave the name empty and reach the error log.
        switch (ammotype)
        {
            case WeaponData.AmmoType.ArmorPiercing: { spriteString = "BulletPlasma"; } break;
            case WeaponData.AmmoType.Cannon: { spriteString = "BulletPlasma"; } break;
            case WeaponData.AmmoType.Cryo: { spriteString = "BulletPlasmaPlus"; } break;
            case WeaponData.AmmoType.Electric: { spriteString = "BulletElectric"; } break;
            case WeaponData.AmmoType.Explosive: { spriteString = "BulletExplosiveIncendiary"; } break;
            case WeaponData.AmmoType.Grenade: { spriteString = "SecondaryBulletGrenade"; overlayText = "loc_hud_overlay_text_grenade_armed"; } break;
            case WeaponData.AmmoType.Incendiary: { spriteString = "BulletPlasma"; } break;
            case WeaponData.AmmoType.Jacketed: { spriteString = "BulletPlasma"; } break;
            case WeaponData.AmmoType.Laser: { spriteString = "BulletHighVoltage"; } break;
            case WeaponData.AmmoType.Plasma: { spriteString = "BulletPlasma"; } break;
            case WeaponData.AmmoType.Railgun: { spriteString = "BulletPlasma"; } break;
            case WeaponData.AmmoType.Rocket: { spriteString = "PrimaryBulletRocket"; } break;
            case WeaponData.AmmoType.Tesla: { spriteString = "BulletPlasma"; } break;
            case WeaponData.AmmoType.EMP: { spriteString = "BulletElectric"; overlayText = "loc_hud_overlay_text_emp_armed"; } break;
            case WeaponData.AmmoType.DU: { spriteString = "BulletIncendiary"; } break;
            case WeaponData.AmmoType.HEI: { spriteString = "BulletExplosiveIncendiary"; } break;
            case WeaponData.AmmoType.ELE: { spriteString = "BulletElectric"; } break;
            case WeaponData.AmmoType.HV: { spriteString = "BulletHighVoltage"; } break;
            case WeaponData.AmmoType.PLM: { spriteString = "BulletPlasma"; } break;
            case WeaponData.AmmoType.PLP: { spriteString = "BulletPlasmaPlus"; } break;
        }

        if (!string.IsNullOrEmpty(spriteString))
        {
            // Only a real change animates. The old icon is copied into the Prev group, which
            // shrinks to zero and fades out in 0.1 s, while the new icon grows from zero over 0.1
            // s after a 0.05 s delay.
            if (!spriteString.Equals(mFireButtonAmmo.spriteName))
            {
                // With no previous sprite there is nothing to animate out, so the Prev group is
                // just hidden.
                if (!string.IsNullOrEmpty(mFireButtonAmmo.spriteName))
                {
                    mFireButtonAmmoPrev.spriteName = mFireButtonAmmo.spriteName;
                    mFireButtonAmmoPrev.MakePixelPerfect();
                    // The Prev group starts at the current group's scale, so the swap does not
                    // jump if a grow tween was still running.
                    mFireButtonAmmoPrevGroup.localScale = mFireButtonAmmoGroup.localScale;
                    mFireButtonAmmoPrevGroup.gameObject.SetActive(true);
                    TweenScale scale = TweenScale.Begin(mFireButtonAmmoPrevGroup.gameObject, 0.1f, Vector3.zero);
                    scale.method = UITweener.Method.EaseIn;
                    scale.onFinished = (tween) =>
                    {
                        tween.gameObject.SetActive(false);
                    };
                    mFireButtonAmmoPrev.color = mFireButtonAmmo.color;
                    TweenAlpha alpha = TweenAlpha.Begin(mFireButtonAmmoPrev.gameObject, 0.1f, 0f);
                    alpha.method = UITweener.Method.EaseIn;
                }
                else
                {
                    mFireButtonAmmoPrevGroup.gameObject.SetActive(false);
                }

                mFireButtonAmmo.spriteName = spriteString;
                mFireButtonAmmo.MakePixelPerfect();
                mFireButtonAmmoGlow.spriteName = spriteString;
                mFireButtonAmmoGlow.MakePixelPerfect();
                mFireButtonAmmoGroup.localScale = Vector3.zero;
                TweenScale scale2 = TweenScale.Begin(mFireButtonAmmoGroup.gameObject, 0.1f, Vector3.one);
                scale2.method = UITweener.Method.EaseIn;
                scale2.delay = 0.05f;
            }

            // The overlay text is offered on every call with a known type, even when the sprite
            // did not change; ShowOverlayText ignores empty keys.
            ShowOverlayText(overlayText);
        }
        else
        {
            Debug.LogError("Could not find fire button sprite for the ammo type : " + ammotype.ToString());
        }
    }

    public void ToggleSecondaryFireButton(bool on, bool isSecondary = false)
    {
		// A mission flag can block every secondary-button change; Reset clears it.
		if (Singleton<MissionManager>.Instance.CurrentMission.mHideSecondaryWeapon) {
			return;
		}

        // During a tutorial, a button that is already hidden stays hidden.
        if (Tutorial.IsRunning() && !SecondaryFireButton.gameObject.activeSelf)
            return;

		// Nothing changes while no player is bound or while the player is in secondary fire mode.
		if (_player != null && !_player.IsInSecondaryFireMode)
        {
            string fireName = _player.inventory.weapon.data.secondaryWeaponId;
            bool playerHas = Main.Instance.PlayerInfo.weapons.HasSecondaryWeaponsInInventory(fireName);

            // The button shows only when on is true and the player owns the secondary weapon named
            // by the current weapon's data.
            mSecondaryFireButton.gameObject.SetActive(on && playerHas);
            ToggleSecondaryWeaponActiveSprite( isSecondary);

            if (playerHas)
            {
                SetSecondaryWeaponAmmoText();

                WeaponData weaponData = null;
                // An id missing from the weapon data leaves weaponData null, which falls back to
                // None and clears the ammo sprite.
                Main.Instance.Data.weapons.TryGetValue(fireName, out weaponData);

                SetSecondaryFireAmmoType(weaponData == null ? WeaponData.AmmoType.None : weaponData.ammunition);
            }
            else
            {
                SetSecondaryFireAmmoType(WeaponData.AmmoType.None);
            }
        }
    }

    public void SetSecondaryFireAmmoType()
    {
        // Uses the same ownership check and lookup as ToggleSecondaryFireButton but leaves the
        // button's visibility alone.
        if(_player != null)
        {
            string fireName = _player.inventory.weapon.data.secondaryWeaponId;
            bool playerHas = Main.Instance.PlayerInfo.weapons.HasSecondaryWeaponsInInventory(fireName);
            if (playerHas)
            {
                WeaponData weaponData = null;
                Main.Instance.Data.weapons.TryGetValue(fireName, out weaponData);

                SetSecondaryFireAmmoType(weaponData == null ? WeaponData.AmmoType.None : weaponData.ammunition);
            }
            else
            {
                SetSecondaryFireAmmoType(WeaponData.AmmoType.None);
            }
        }
    }

    public void SetSecondaryFireAmmoType(WeaponData.AmmoType ammotype)
    {
        // None blanks the sprite without animation, so the next real type finds an empty name and
        // skips the outgoing-icon tween.
        if (ammotype == WeaponData.AmmoType.None)
        {
            mSecondaryAmmo.spriteName = string.Empty;
            return;
        }

        string spriteString = string.Empty;

        // Laser, Tesla, HeavyPlasma, Electric and EMP share one icon. Any type without a case
        // falls back to the grenade icon.
        switch (ammotype)
        {
            case WeaponData.AmmoType.Laser:
            case WeaponData.AmmoType.Tesla:
            case WeaponData.AmmoType.HeavyPlasma:
            case WeaponData.AmmoType.Electric:
            case WeaponData.AmmoType.EMP: { spriteString = "SecondaryBulletEMP"; } break;
            case WeaponData.AmmoType.Rocket: { spriteString = "SecondaryBulletRocket"; } break;
            case WeaponData.AmmoType.Grenade: { spriteString = "SecondaryBulletGrenade"; } break;
            default: { spriteString = "SecondaryBulletGrenade"; } break;
        }

        // Uses the same swap animation as the primary fire button, with 0.1 s tweens and a 0.05 s
        // delay on the grow-in.
        if (!spriteString.Equals(mSecondaryAmmo.spriteName))
        {
            if (!string.IsNullOrEmpty(mSecondaryAmmo.spriteName))
            {
                mSecondaryAmmoPrev.spriteName = mSecondaryAmmo.spriteName;
                mSecondaryAmmoPrev.MakePixelPerfect();
                mSecondaryAmmoPrevGroup.localScale = mSecondaryAmmoGroup.localScale;
                mSecondaryAmmoPrevGroup.gameObject.SetActive(true);
                TweenScale scale = TweenScale.Begin(mSecondaryAmmoPrevGroup.gameObject, 0.1f, Vector3.zero);
                scale.method = UITweener.Method.EaseIn;

                scale.onFinished = (tween) =>
                {
                    tween.gameObject.SetActive(false);
                };

                mSecondaryAmmoPrev.color = mSecondaryAmmo.color;
                TweenAlpha alpha = TweenAlpha.Begin(mSecondaryAmmoPrev.gameObject, 0.1f, 0f);
                alpha.method = UITweener.Method.EaseIn;
            }
            else
            {
                mSecondaryAmmoPrevGroup.gameObject.SetActive(false);
            }
            mSecondaryAmmo.spriteName = spriteString;
            mSecondaryAmmo.MakePixelPerfect();
            mSecondaryAmmoGroup.localScale = Vector3.zero;
            TweenScale scale2 = TweenScale.Begin(mSecondaryAmmoGroup.gameObject, 0.1f, Vector3.one);
            scale2.method = UITweener.Method.EaseIn;
            scale2.delay = 0.05f;

        }
    }

    public void SetSniperInSights(GameObject target)
    {
        mHudSniperScope.SetSniperInSights(target);
    }

    public void SetSniperLock(GameObject target, float height)
    {
        mHudSniperScope.SetSniperLock(target, height);
    }

    public bool IsPlayerAiming(bool secondary = false)
    {
        // Needs a bound player who is covered out. Secondary callers skip the touch-aim check, so
        // a covered-out player who is not touching counts as aiming only when secondary is true.
        return _player != null && _player.IsCoveredOut() && (secondary || _hudTouch.IsPlayerAiming());
    }

    public bool IsPlayerLookingAround()
    {
        return _hudTouch.IsPlayerLookingAround();
    }

    public Vector2 GetPlayerMovementInput()
    {
        return _hudTouch.GetPlayerMovementInput();
    }

    public bool IsHostileResponseEnabled()
    {
        return true;
    }

    public bool IsDefenseFieldEnabled()
    {
        return false;
    }

    public Vector2 GetCameraRotationDeltaAndReset()
    {
        return _hudTouch.GetCameraRotationDeltaAndReset();
    }

    public bool IsCameraBeingRotated()
    {
        // Holding either touch zone counts as rotating the camera.
        return _hudTouch.IsRightZonePressed() || _hudTouch.IsLeftZonePressed();
    }

    public bool IsSightShowing()
    {
        // Hide sight while Arnold is reloading
		if (_player != null && _player.IsReloading())
		{
			return false;
        }
		return true;
    }

	public bool IsSightCircle() {
		// The sight is a circle whenever the touch handler reports no aiming.
		return !_hudTouch.IsPlayerAiming();
	}

	public Vector2 GetSightViewportPosition() {
		return mHudCrossHair.GetSightViewportPosition();
	}

    public Vector2 GetCameraPressPos()
    {
        return _hudTouch.GetRightZonePressPos();
    }
	
    private void OnCoverButton()
    {
        if (_player == null)
        {
            return;
        }
        // sniper exit from scope into open cover
		if (_player.HasEquippedSniper() && mHudSniperScope.ScopeVisible)
		{
            // With the scope up, secondary mode is left first. OnSniperAim then lowers the scope,
            // and because the scope is no longer visible it asks a covered-out player to cover in.
            if (_player.IsInSecondaryFireMode)
            {
                SwitchToPrimaryWeapon();
            }

            OnSniperAim(); 
        }
        // the other weapons exit secondary fire mode and move to cover in
        if (_player.IsInSecondaryFireMode)
        {
            // Other weapons in secondary mode ask to cover in before switching back to the
            // primary.
            _player.TryCoverIn();
            SwitchToPrimaryWeapon();
        }
    }

    private void OnMedKitButton()
    {
        Main.Instance.Statistics.missionStatistics.medkitsUsed++;
    }

    private void OnFireButton()
    {
    }

    public void Cheat_PressSeconaryFireButton()
    {
        OnSecodaryFireButton();
    }

    private void OnSecodaryFireButton()
    {
        // Ignored when no player is bound, or while the player is moving, switching weapons or
        // covering in.
        if (_player != null && !_player.IsMoving() && !_player.IsSwitchingWeapons() && !_player.IsCoveringIn())
        {
            if (!_player.IsInSecondaryFireMode)
            {
                bool sniperCoveredOut = _player.HasEquippedSniper() && _player.IsCoveredOut();
                //secondary / grenade launcher button does two things: covers out and switches to secondary fire mode
                if (_player.IsCoveredIn() || _player.IsCoveredOut() || sniperCoveredOut || _player.IsInMelee)
                {
                    // The clip count decides. Above zero, the player enters secondary fire mode.
                    // At zero or below, the no-ammo sound plays and, for robot players, an
                    // out-of-ammo voice line plays for rocket, grenade or EMP ammo.
                    if (_player.GetCurrentSecondaryWeapon() != null && _player.GetCurrentSecondaryWeapon().GetAmmoInClip() > 0)
                    {
                        _player.ToggleSecondaryFireMode();
                    }
                    else if (_player.GetCurrentSecondaryWeapon() != null && _player.GetCurrentSecondaryWeapon().GetAmmoInClip() <= 0)
                    {
                        using (ISoundEffect sound = SoundManager.Instance.GetEffect("no_ammo_feedback"))
                        {
                            if (sound != null)
                            {
                                sound.Play();
                            }
                        }
                        Weapon mSecondaryWeapon = _player.GetCurrentSecondaryWeapon();

                        if (_player.isRobot && mSecondaryWeapon != null)
                        {
                            if (mSecondaryWeapon.ammunition == WeaponData.AmmoType.Rocket)
                            {
                                App.Instance.PlayArnoldVoiceOver("OutOfRockets", _player.transform.position, App.VOPlayMethod.Normal);
                            }
                            else if (mSecondaryWeapon.ammunition == WeaponData.AmmoType.Grenade)
                            {
                                App.Instance.PlayArnoldVoiceOver("OutOfGrenades", _player.transform.position, App.VOPlayMethod.Normal);
                            }
                            else if (mSecondaryWeapon.ammunition == WeaponData.AmmoType.EMP)
                            {
                                App.Instance.PlayArnoldVoiceOver("OutOfEMP", _player.transform.position, App.VOPlayMethod.Normal);
                            }
                        }
                    }

                    // The ammo text refreshes in both branches, but only for the cover and melee
                    // states checked above.
                    SetSecondaryWeaponAmmoText();
                }
            }
            else
            {
                // Already in secondary mode, the button toggles back out without any ammo or state
                // checks.
                _player.ToggleSecondaryFireMode();
            }
        }
    }
    private void OnSecondaryFireButtonEnable()
    {
        SetSecondaryFireAmmoType();
    }

    private void SwitchToPrimaryWeapon()
    {
        // Toggles only when in secondary mode, so repeated calls never switch back into it.
        if (_player != null && _player.IsInSecondaryFireMode)
        {
            _player.ToggleSecondaryFireMode();
        }
    }

    private void OnFireButtonPress(bool pressed)
    {
        if (_player != null)
        {
            // The press feeds one of two flags: the consume-on-read secondary flag in secondary
            // mode, otherwise the held-fire flag. With a sniper, the held flag follows the press
            // only while the scope is up outside first person, so an unscoped press leaves its
            // earlier value.
            if (_player.IsInSecondaryFireMode)
            {
                mIsSecondaryFirePressed = pressed;
            }
            else if (_player.HasEquippedSniper())
            {
                if (mHudSniperScope.ScopeVisible && !mIsFirstPersonModeActive)
                {
                    mIsFireButtonDown = pressed;
                }
            }
            else
            {
                mIsFireButtonDown = pressed;
            }

            // in cover and the scope is off, aim as its a single tap
            if (pressed && !mIsFirstPersonModeActive && _player.HasEquippedSniper() && _player.IsInCoverAny() && !mHudSniperScope.ScopeVisible)
            {
                // A press in cover with the scope down raises the scope, and the fire flag is
                // cleared so IsFireButtonDown reads false for that press.
                OnSniperAim();
                mIsFireButtonDown = false;
            }
        }
    }
    
    private void OnSniperAim()
    {
        if (mHudSniperScope != null && !_player.IsReloading() && !_player.IsSwitchingWeapons())
        {
            // Flips scope visibility and hides the rest of the HUD to match, then moves cover the
            // opposite way: raising the scope covers a covered-in player out, and lowering it
            // covers a covered-out player in.
            bool showSniperSight = !mHudSniperScope.ScopeVisible;
            mHudSniperScope.SetScopeVisibility(showSniperSight, this._player.inventory.weapon.data.ammunition);
            ToggleHudForSniperMode(showSniperSight);
            // UpdateState runs between the scope toggle and the cover request, so the cover button
            // reflects the new scope state.
            UpdateState();
            SwitchCoverState(!mHudSniperScope.ScopeVisible);
        }
    }

    private void SetHudWidgetColor(UIWidget widget, Color color)
    {
        // Assigning color also overwrites the widget's alpha, so the alpha is saved and restored;
        // only the RGB of the given colour takes effect.
        float savedAlpha = widget.alpha;
        widget.color = color;
        widget.alpha = savedAlpha;
    }

    public void ToggleHudForSniperMode(bool bHudSniperScopeVisible)
    {
        // Only the playerIsArnold layout changes here; for other costumes the method does nothing.
        if (playerIsArnold)
        {
            mInfoTotalAmmoLabel.gameObject.SetActive(!bHudSniperScopeVisible);
            mInfoTotalAmmoCount.gameObject.SetActive(!bHudSniperScopeVisible);

            mMainSideBarLeft.gameObject.SetActive(!bHudSniperScopeVisible);
            mMainSideBarRight.gameObject.SetActive(!bHudSniperScopeVisible);
            // While scoped, the random text box is the one element shown; the ammo info and both
            // side bars are hidden.
            mMainRandomTextBar.gameObject.SetActive(bHudSniperScopeVisible);

            Color hudColor;
            // White while IsTerminatorVisionEnabled is true, otherwise a dark red of 154, 0, 0 on
            // a 0 to 255 scale. The tint does not depend on the scope flag.
            if (Scene.PostEffects.IsTerminatorVisionEnabled())
            {
                hudColor = new Color(1f, 1f, 1f);
            }
            else
            {
                hudColor = new Color(154f / 255f, 0f / 255f, 0f / 255f);
            }

            // Each of these child paths must exist in the layout, because the result of every
            // lookup is used directly.
            SetHudWidgetColor((transform.FindChild("TopLeft/HealthBar/Bar/Bar")).gameObject.GetComponent<UISprite>(), hudColor);
            SetHudWidgetColor((transform.FindChild("TopLeft/HealthBar/Bar/Back")).gameObject.GetComponent<UISprite>(), hudColor);
            SetHudWidgetColor((transform.FindChild("TopLeft/PauseButton/Background")).gameObject.GetComponent<UISprite>(), hudColor);
            
            SetHudWidgetColor((transform.FindChild("TopLeft/Repair/Button/Health/Plus")).gameObject.GetComponent<UISprite>(), hudColor);
            SetHudWidgetColor((transform.FindChild("TopLeft/Repair/Button/BlackBg")).gameObject.GetComponent<UISprite>(), hudColor);
            SetHudWidgetColor((transform.FindChild("TopLeft/Repair/Button/Label")).gameObject.GetComponent<UILabel>(), hudColor);

            SetHudWidgetColor((transform.FindChild("Top/TimerBlock/TimerLabel")).gameObject.GetComponent<UILabel>(), hudColor);
            SetHudWidgetColor((transform.FindChild("Top/TimerBlock/FooterLabel")).gameObject.GetComponent<UILabel>(), hudColor);
           
            // The weapon-switch widget takes the same tint as the widgets above.
            mHUDWeaponSwitch.SetColor(hudColor);
        }
    }

    private void OnReloadButton()
    {
        // A reload is requested only when the clip is not full. For example, 28 of 30 requests
        // one, while 30 of 30 does nothing.
        if (_player != null && _player.inventory.weapon.GetAmmoInClip() < _player.inventory.weapon.GetAmmoClipSize())
        {
            _player.ReloadRequest = true;
            UpdateState();
        }
    }

    private void OnWeaponSwitchNext()
    {
        // Switches only when no switch is already running and the player is covered in or out. A
        // player in secondary mode first asks to cover in and leaves that mode.
        if (!_player.IsSwitchingWeapons())
        {
            if (_player.IsCoveredOut() || _player.IsCoveredIn())
            {
                if (_player.IsInSecondaryFireMode)
                {
                    _player.TryCoverIn();
                    SwitchToPrimaryWeapon();
                }
                _player.SwitchToNextWeaponInInventory(true);
                UpdateState();
            }
        }
        // The ammo text refreshes even when no switch happened.
        if (_player.GetCurrentSecondaryWeapon() != null)
        {
            SetSecondaryWeaponAmmoText();
        }
    }
    private void OnWeaponSwitchNextTwice()
    {
        // Unlike a single click, a double click acts only while a switch is already in progress
        // and the player is covered in or out.
        if (_player.IsSwitchingWeapons())
        {
            if (_player.IsCoveredOut() || _player.IsCoveredIn())
            {
                _player.SwitchWeaponTwice = true;
                UpdateState();
            }
        }
    }

    private void SwitchCoverState(bool cover)
    {
        if (_player != null)
        {
            //exit out of cover out
            if (!cover && (_player.IsCoveredIn() || _player.IsCoveringIn()))
            {
                _player.TryCoverOut(false);
            }
            //enter into cover out (aiming?)
            else if (cover && (_player.IsCoveredOut() || _player.IsCoveringOut()))
            {
                _player.TryCoverIn();
            }
        }
    }

    private void OnChangeCoverLeftButton()
    {
        // Refused in melee or when no cover lies to the left. Otherwise secondary mode is left
        // before the move, and the scene is told about the new cover.
        if (_player != null && !_player.IsInMelee && _player.CanCoverLeft())
        {
            if (_player.IsInSecondaryFireMode)
            {
                _player.ToggleSecondaryFireMode();
            }

            _player.CoverLeft();
            Scene.inst.OnPlayerCoverChanged();
        }

        // Runs even when the move was refused. At index 0 there is no cover further left, so the
        // button hides.
        if (Scene.Player != null && Scene.Player.CurrentCoverIndex <= 0)
        {
            _changeCoverLeftButton.gameObject.SetActive(false);
        }

		// A second call after the move; it does nothing if the player already left secondary mode.
		SwitchToPrimaryWeapon();
	}

    private void OnChangeCoverRightButton()
    {
        if (_player != null && !_player.IsInMelee && _player.CanCoverRight())
        {
            if (_player.IsInSecondaryFireMode)
            {
                _player.ToggleSecondaryFireMode();
            }

            _player.CoverRight();
            Scene.inst.OnPlayerCoverChanged();
        }

        // Index Covers.Count - 1 is the last cover, so with 3 covers, index 2 hides the right
        // button.
        if (Scene.Player != null && Scene.Player.CurrentCoverIndex >= Scene.Player.Covers.Count - 1)
        {
            _changeCoverRightButton.gameObject.SetActive(false);
        }

		SwitchToPrimaryWeapon();
	}

    private void OnPlayerCoverStateChange(Character c)
    {
        UpdateState();
    }

    private void OnPlayerCoverStateLeave(Character c)
    {
        // Leaving a cover state while covered out with a sniper drops the scope and restores the
        // HUD.
        if (_player.IsCoveredOut() && _player.HasEquippedSniper())
        {
            mHudSniperScope.SetScopeVisibility(false);
            ToggleHudForSniperMode(false);
            UpdateState();
        }
    }
    
    private void OnPlayerDamage(Character to, DamageInfo info)
    {
        float animSpeed = 0f;
        float animAmount = 0f;

        Character s = info.source;
        Bot b = s is Bot ? s as Bot : null;

		// Picks the hit strength from the damage source, checked in order. Explosions, sniper bots
		// and drones give amount and speed 1. Bots with a machinegun or shotgun, or heavy-robot
		// bots, give 0.5 and 0.6. Everything else gives 0.2 and 0.4.
		if (info is ExplosionInfo) {
			animAmount = 1f;
			animSpeed = 1f;
		} else if (b != null && b.IsSniper()) {
			animAmount = 1f;
			animSpeed = 1f;
		} else if (s is Drone) {
			animAmount = 1f;
			animSpeed = 1f;
		} else if (b != null && (b.inventory.weapon != null && (b.inventory.weapon.data.type == WeaponData.Type.Machinegun || b.inventory.weapon.data.type == WeaponData.Type.Shotgun || b.IsRobotHeavy()))) {
			animAmount = 0.5f;
			animSpeed = 0.6f;
		} else {
			animAmount = 0.2f;
			animSpeed = 0.4f;
		}

        if (onHitAnimation != null)
        {
            // The distortion borrows the sprite material of the pause button's background atlas.
            onHitAnimation.specifiedMaterial = _pauseButton.background.atlas.spriteMaterial;
            onHitAnimation.distortionFactor.x = -0.03f;
            // Duration scales with speed: 1.5 s for the strongest hits, 0.9 s for medium and 0.6 s
            // otherwise.
            onHitAnimation.duration = 1.5f * animSpeed;
            onHitAnimation.Play();
        }

        // The pulse intensity follows animAmount, so a machinegun bot's hit pulses at 0.5.
        _hudDynamics.PlayDamage(animAmount);
    }

    private void UpdateState()
    {
        // Does nothing while no player is bound, so calls before RegisterPlayer leave the buttons
        // as they are.
        if (_player != null)
        {
            // The cover-change buttons need cover points enabled, third person and automatic cover
            // changes off. When those hold, each button shows only if a move that way is possible.
            if(m_coverPointsEnabled && !mIsFirstPersonModeActive && !Main.Instance.RobocopSettings.AutoChangeCovers)
            {
                _changeCoverLeftButton.gameObject.SetActive(_player.CanCoverLeft());
                _changeCoverRightButton.gameObject.SetActive(_player.CanCoverRight());
            }
            else
            {
                _changeCoverLeftButton.gameObject.SetActive(false);
                _changeCoverRightButton.gameObject.SetActive(false);
            }

            // Any non-sniper weapon forces the scope closed and brings back the normal HUD.
            if (!_player.HasEquippedSniper())
            {
                mHudSniperScope.SetScopeVisibility(false);
                ToggleHudForSniperMode(false);
            }

            // The cover button appears only while covered out and either holding a sniper or in
            // secondary fire mode, the two states that OnCoverButton handles.
            _coverButton.gameObject.SetActive((_player.IsCoveredOut() && _player.HasEquippedSniper()) || (_player.IsCoveredOut() && _player.IsInSecondaryFireMode));

            // Auto-fire hides the fire button.
            _fireButton.gameObject.SetActive(!Main.Instance.RobocopSettings.AutoFire);
        }
    }

    public void PlayHudAppear()
    {
        _hudDynamics.PlayAppear();
    }

    public void PlayArnoldSideBarAnimLeft()
    {
        if (playerIsArnold)
        {
            // Each arrow restarts only if it is not already playing, so repeated calls do not
            // reset a running animation.
            if (!mAnimSideBarLeftArrow1.isPlaying)
            {
                mAnimSideBarLeftArrow1.Play();
            }

            if (!mAnimSideBarLeftArrow2.isPlaying)
            {
                mAnimSideBarLeftArrow2.Play();
            }

            if (!mAnimSideBarLeftArrow4.isPlaying)
            {
                mAnimSideBarLeftArrow4.Play();
            }
        }
    }

    public void ShowAlertMessage(string text) { this._hudInfo.ShowAlertMessage(text); }

    public void ShowTaskMessage(string text)
    {
        this._hudInfo.ShowTaskMessage(text);
    }

    public void ShowScore(string text)
    {
        this._hudInfo.ShowScore(text);
    }


    public void ShowLeftHandTip(bool show) { this._hudInfo.ShowLeftHandTip(show); }

    /// <summary>
    /// The single-text overload passes white for both colours.
    /// </summary>
    public void ShowCenterTip(string text) { this._hudInfo.ShowCenterTipLabel(text, Color.white, Color.white); }

    public void ShowCenterTip(string text, Color color1, Color color2) { this._hudInfo.ShowCenterTipLabel(text, color1, color2); }

    public void ShowMissionObjectiveTimer(float countDownTime)
    {
        this._hudInfo.ShowMissionObjectiveTimer(countDownTime);
    }

    public void ResetMissionObjectiveTimer()
    {
        this._hudInfo.ResetMissionObjectiveTimer();
    }

    public void ResetKillCounter()
    {
       this._hudInfo.ResetKillCounter();
    }

	public T AnimateCenterTip<T>() where T : UIAnimation
	{
		return _hudInfo.AnimateCenterTip<T>();
	}

    public void ShowKillCounter(int goalCount, string displayLabel)
    {
        // Needs objective text to be set first. A goalCount of 0 shows the plain objective;
        // otherwise goal 10 appends "  0/10".
        if (!string.IsNullOrEmpty(objective)) {
            mMissionObjectiveText.text = goalCount == 0 ? objective : (objective + string.Format("  0/{0}", goalCount));
            ResizeObjectiveBG();
        }
    }

    public void UpdateKillCounter(int newCount, int goalCount)
    {
        if (!string.IsNullOrEmpty(objective)) {
            // Rebuilds from the base objective, so 3 of 10 replaces any earlier suffix with "
            // 3/10".
            mMissionObjectiveText.text = objective + string.Format("  {0}/{1}", newCount, goalCount);
            ResizeObjectiveBG();
        }
    }

    public void UpdatePlayerAccuracy()
    {
        if (!string.IsNullOrEmpty(objective)) {
            // The P1 format renders the accuracy fraction as a percentage with one decimal, and
            // the literal % follows it.
            mMissionObjectiveText.text = objective + string.Format("  {0:P1}%", Main.Instance.Statistics.missionStatistics.accuracy);
            ResizeObjectiveBG();
        }
    }

    //Cover Points
    private bool m_coverPointsEnabled = true;
    
    public void SetCoverPoints(bool value)
    {
        // Disabling cover points hides both cover-change buttons through the UpdateState call that
        // follows immediately.
        m_coverPointsEnabled = value;
        UpdateState();
    }

	public void Reset() {
       // Restores per-mission defaults: cover points on, timer hidden, switch and secondary
       // buttons shown and the mission's hide flag cleared. UpdateState runs before the two
       // buttons are shown again.
       m_coverPointsEnabled = true;
	   _hudInfo.ResetMissionObjectiveTimer();
	   UpdateState();
       Main.Instance.Nui.hud.WeaponSwitchNextButton.gameObject.SetActive(true);
       Main.Instance.Nui.hud.SecondaryFireButton.gameObject.SetActive(true);
       Singleton<MissionManager>.Instance.CurrentMission.mHideSecondaryWeapon = false;
    }

    public void ShowOverlayText(string text)
    {
        if(!string.IsNullOrEmpty(text))
        {
            // Empty keys are ignored, and a key is taken only while the overlay is NotActive, so a
            // second text arriving during an active overlay is dropped.
            if (mOverlay.State == ControlStateController.ControlState.NotActive)
            {
                mOverlay.BringIn();
                mOverlayText.text = Singleton<HdLocalizationManager>.Instance.Localize(text);
            }
        }
    }

    public void SetOBjectiveText(string text)
    {
        // Empty text hides the tag and clears objective, which also stops the kill-counter and
        // accuracy updates from writing.
        if (string.IsNullOrEmpty(text))
        {
            mObjectiveTag.gameObject.SetActive(false);
            objective = string.Empty;
        }
        else
        {
            mObjectiveTag.gameObject.SetActive(true);
            objective = text;
            mMissionObjectiveText.text = objective;
            ResizeObjectiveBG();
        }
    }

    public void ResizeObjectiveBG()
    {
        float extraWidth = 70f;
        float extraHeight = 50f;

        // The background is the text size plus 70 by 50 of padding, so text of 300 by 40 gives a
        // background of 370 by 90.
        Vector2 newDimensions = UIUtil.GetTextSize(mMissionObjectiveText);

        //two lines?
        if (newDimensions.x > 500)
        {
            // Past 500 wide the line width is capped at 550, but the background uses the size
            // measured before this change.
            mMissionObjectiveText.lineWidth = 550;
        }

        UIUtil.SetWidth(this.mMissionObjectiveBG, newDimensions.x + extraWidth);
        UIUtil.SetHeight(this.mMissionObjectiveBG, newDimensions.y + extraHeight);
    }

    public void OnObjectiveInfoButtonClicked()
    {
    }

    public void SetObjectiveInfo(bool active)
    {
        float onDuration = 0.3f;
        float offDuration = 0.15f;

        // Showing activates the panel, starts the 5 s dismiss timer and slides it in over 0.3 s
        // from x -600 to x 120. Hiding slides it back to -600 over 0.15 s and deactivates it when
        // the slide finishes.
        if (active)
        {
            mObjectiveInfo.gameObject.SetActive(true);
            mObjectiveInfoTimer = 5f;

            TweenPosition moveObjectiveInfo = TweenPosition.Begin(mObjectiveInfo.gameObject,
                 onDuration, new Vector3(200, -90, 0));
            moveObjectiveInfo.style = UITweener.Style.Once;
            moveObjectiveInfo.method = UITweener.Method.EaseIn;
            // These from and to values replace the target given to Begin, so the slide ends at x
            // 120, not 200.
            moveObjectiveInfo.from = new Vector3(-600, -90, 0);
            moveObjectiveInfo.to = new Vector3(120, -90, 0);
            // With ignoreTimeScale false, the slide runs on scaled game time and stops while the
            // time scale is 0.
            moveObjectiveInfo.ignoreTimeScale = false;
            moveObjectiveInfo.duration = onDuration;
            moveObjectiveInfo.Play(true);
        }
        else
        {
            TweenPosition moveObjectiveInfo = TweenPosition.Begin(mObjectiveInfo.gameObject,
                 offDuration, new Vector3(-600, -90, 0));
            moveObjectiveInfo.style = UITweener.Style.Once;
            moveObjectiveInfo.method = UITweener.Method.EaseOut;
            moveObjectiveInfo.to = new Vector3(-600, -90, 0);
            moveObjectiveInfo.from = new Vector3(120, -90, 0);
            moveObjectiveInfo.ignoreTimeScale = false;
            moveObjectiveInfo.duration = offDuration;
            moveObjectiveInfo.onFinished = (tween) =>
            {
                mObjectiveInfo.gameObject.SetActive(false);
            };
            moveObjectiveInfo.Play(true);
        }
    }

	public void ShowInfo(string info) {
    }

    public void ShowCursorInfo(string info) {
    }

    public void ShowNotifier(string info) {
    }

    public void ShowNotifierLong(string info) {
    }

	public void ShowAlert(string text) {
    }

	public void CutSceneMessageOnly(bool isTrue) {
	}

	public void ShowBonus(string text, Texture2D icon) {
    }

	public void SetBossName(string value) {
    }

	public void FadeBossName(bool fadeOut, float time) {
    }

	public void ClearCursorInfo() {
    }

	public bool IsShowingCursorInfo() {
		return false;
    }

    /// <summary>
    /// Moves an object off-screen by a fixed offset instead of deactivating it. The origin is
    /// captured once, when the controller is built.
    /// </summary>
    class VisibilityController
    {
        private Transform _transform;

        private Vector3 _origin;
        private Vector3 _offset;

        /// <summary>
        /// Starts false even though the object still sits at its origin until the first assignment.
        /// </summary>
        private bool _visible;

        public VisibilityController(GameObject obj, Vector3 offset)
        {
            _transform = obj.transform;
            _origin = _transform.localPosition;
            _offset = offset;
        }

        public bool isVisible
        {
            get
            {
                return _visible;
            }

            set
            {
                _visible = value;
                // Visible puts the object back at its origin and hidden adds the offset. For
                // example, a pause button at (-500, 300) moves to (-2050, 300).
                _transform.localPosition = _origin + (value ? Vector3.zero : _offset);
            }
        }
    }

    /// <summary>
    /// Holds one controller per GameObject, created on first use, so each origin is recorded
    /// wherever the object sat at that moment.
    /// </summary>
    Dictionary<GameObject, VisibilityController> _visibilityControllers = new Dictionary<GameObject, VisibilityController>();

    private VisibilityController TryGetVisibilityController(Component component)
    {
        // HudDynamics.Init runs on every lookup; its own guard means only the first call does any
        // work.
        _hudDynamics.Init();

        VisibilityController vc = null;

        if (_visibilityControllers.TryGetValue(component.gameObject, out vc))
        {
            return vc;
        }

        // The offset depends on which button is asked for. Any other component gets zero and never
        // moves.
        vc = new VisibilityController(component.gameObject, TryGetHideOffset(component));
        _visibilityControllers.Add(component.gameObject, vc);

        return vc;
    }

    private Vector3 TryGetHideOffset(Component component)
    {
        if (component == _pauseButton)
        {
            return new Vector3(-1550, 0, 0);
        }
        if (component == _changeCoverLeftButton)
        {
            return new Vector3(-1800, 0, 0);
        }
        if (component == _changeCoverRightButton)
        {
            return new Vector3(1800, 0, 0);
        }

        return Vector3.zero;
    }

    public bool isPauseButtonVisible
    {
        get
        {
            // Reading the getter also creates the controller and records the button's origin if
            // none existed yet.
            return TryGetVisibilityController(_pauseButton).isVisible;
        }

        set
        {
            TryGetVisibilityController(_pauseButton).isVisible = value;
        }
    }

    public bool isChangeCoverLeftButtonVisible
    {
        get
        {
            return TryGetVisibilityController(_changeCoverLeftButton).isVisible;
        }

        set
        {
            TryGetVisibilityController(_changeCoverLeftButton).isVisible = value;
        }
    }

    public bool isChangeCoverRightButtonVisible
    {
        get
        {
            return TryGetVisibilityController(_changeCoverRightButton).isVisible;
        }

        set
        {
            TryGetVisibilityController(_changeCoverRightButton).isVisible = value;
        }
    }

    public UIBaseButton changeCoverLeftButton
    {
        get
        {
            return _changeCoverLeftButton;
        }
    }

    public UIBaseButton changeCoverRightButton
    {
        get
        {
            return _changeCoverRightButton;
        }
    }
    
    public UIBaseButton FireButton
    {
        get
        {
            return _fireButton;
        }
    }

    public UIBaseButton SecondaryFireButton
    {
        get
        {
            return mSecondaryFireButton;
        }
    }

    public UIBaseButton ReloadButton
    {
        get
        {
            return mReloadButton;
        }
    }

    public UIBaseButton WeaponSwitchNextButton
    {
        get
        {
            return mWeaponSwitchNext;
        }
    }

    public UIBaseButton CoverButton
    {
        get
        {
            return _coverButton;
        }
    }

    public UIBaseButton MedkitButton
    {
        get
        {
            return _medKitButton;
        }
    }

    public HudTouch hudTouch
    {
        get
        {
            return _hudTouch;
        }
    }
    
    public HudHealthBar healthBar
    {
        get
        {
            return _healthBar;
        }
    }
}
