/*
 * Runs the resistance base home screen. It shows the level of each of the three defense modules
 * (barracks, fortification, vault), progress toward the next base tier, the invasion countdown and
 * the currency3 vault, and it handles the module, upgrade, deploy, info and claim buttons. Awake
 * wires the buttons and caches localized strings and the deploy button sprite. OnActivate calls
 * Refresh, which rebuilds labels, models, tier progress and invasion state from player data.
 * Update eases the vault slider, counts down the cached invasion time and plays the module
 * animations once popups close after an upgrade. OnEnable recomputes the vault limits from perks,
 * and OnDisable hides the fury bar and drops the reward block.
 */
using System;
using UnityEngine;
using System.Linq;
using Zenmetor.SoundManager;

public class ResistanceBaseScreen : BaseHomeScreen
{
	/// <summary>
	/// Filled in Awake and appended after the vault cap number in OnEnable.
	/// </summary>
	private string _localizedMax = string.Empty;
	
    /// <summary>
    /// Opens this screen through the generic NUIWindow helper and returns the instance.
    /// </summary>
    static public ResistanceBaseScreen Open()
    {
        return NUIWindow.Open<ResistanceBaseScreen>();
    }

    [SerializeField]
    private UILabel recommondedPower;

    [SerializeField]
    private UILabel timer;

    [SerializeField]
    private UILabel seconds;

    [SerializeField]
    private UILabel levelBaracks;

    [SerializeField]
    private UILabel levelFortifications;

    [SerializeField]
    private UILabel levelVault;

    [SerializeField]
    private StarRatingScript m_barracksStars;

    [SerializeField]
    private StarRatingScript m_fortificationStars;

    [SerializeField]
    private StarRatingScript m_vaultStars;

    /// <summary>
    /// The three max-level groups are shown by Refresh when a module's current upgrade level equals
    /// its node count for the current base tier.
    /// </summary>
    [SerializeField]
    private GameObject m_barracksMaxLevelReachedGrp;

    [SerializeField]
    private GameObject m_fortificationMaxLevelReachedGrp;

    [SerializeField]
    private GameObject m_vaultMaxLevelReachedGrp;

    /// <summary>
    /// Each module UI gets its instantiated model in Refresh and plays its animation from Update
    /// after a tier upgrade.
    /// </summary>
    [SerializeField]
    private BaseDefenseModuleUI baracksModuleUi;

    [SerializeField]
    private BaseDefenseModuleUI fortificationModuleUi;

    [SerializeField]
    private BaseDefenseModuleUI vaultModuleUi;

    [SerializeField]
    private UISimpleButton barracksButton;

    [SerializeField]
    private UISimpleButton fortificationsButton;

    [SerializeField]
    private UISimpleButton vaultButton;

    [SerializeField]
    private UISimpleButton m_3cClaimButton;

    [SerializeField]
    private UISimpleButton infoButton;

    [SerializeField]
    private UILandingGlowButton deployButton;

    /// <summary>
    /// Set to the Normal style by Refresh only when every node is upgraded and the base is below
    /// its max tier; otherwise it stays Disabled.
    /// </summary>
    [SerializeField]
    private UIMainButton upgradeButton;

    /// <summary>
    /// Shows the overall base tier as stars. The three module star widgets above show per-module
    /// levels.
    /// </summary>
    [SerializeField]
    private StarRatingScript starRatingScript;

    [SerializeField]
    private UILabel timerHeading;

    /// <summary>
    /// Snapped to currency3Ratio in OnEnable, then eased toward it every frame in Update.
    /// </summary>
    [SerializeField]
    private UISlider _3cProgressBar;

    /// <summary>
    /// Its local space is where Tween3CIcons converts the HUD icon position, so tween targets are
    /// in this group's coordinates.
    /// </summary>
    [SerializeField]
    private GameObject _resourcesGrp;

    [SerializeField]
    private GameObject _3cIcon;

    [SerializeField]
    private UILabel _3cPerHour;

    [SerializeField]
    private UILabel _3cMax;

    [SerializeField]
    private UILabel scrapCount;

    [SerializeField]
    private UILabel unitCount;

    [SerializeField]
    private UILabel furyRequirement;

    [SerializeField]
    private UILabel baseDefenseValue;

    [SerializeField]
    private UILabel baseDefenseRecommendedValue;

    /// <summary>
    /// Filled with the fraction of upgraded nodes over all nodes across the three modules.
    /// </summary>
    [SerializeField]
    private UISlider progressionBar;

    [SerializeField]
    private UILabel currentTierLabel;

    [SerializeField]
    private UILabel nextTierLabel; // label used for displaying the next tier text.

    [SerializeField]
    private UILabel progressionLbl;

    [SerializeField]
    private UILabel upgrade3CRequiredLbl;
    

    [SerializeField]
    private GameObject attackGlows;

    /// <summary>
    /// Shown while an invasion is active and hidden otherwise; invasionStateText is always toggled
    /// the opposite way.
    /// </summary>
    [SerializeField]
    private GameObject TimerRoot;

    [SerializeField]
    private UILabel invasionStateText;

    [SerializeField]
    private UILabel currentPromotionTxt;

    /// <summary>
    /// Each entry is activated on a claim and sent from the currency3 icon toward the HUD label;
    /// On3CIconDone resets and hides it again.
    /// </summary>
    public TweenPosition[] ThridCurrencyTweenArray;

    /// <summary>
    /// Only one animator is meant to be enabled at a time; OnFlickerAnimDone swaps which one.
    /// </summary>
    [SerializeField]
    Animator[] flickeringWindows;
    /// <summary>
    /// Null until OnActivate has run once, which is why OnEnable and OnDisable check it before use.
    /// </summary>
    HomeOverlay _homeoverlayCached;

	/// <summary>
	/// Child sprite "green" of the deploy button. It is tinted grey to mark deploy as unavailable
	/// and restored to startingColor otherwise.
	/// </summary>
	private UISprite _deployGreenSprite;
    private GameObject _pulsateObject;
    /// <summary>
    /// Authored color of the deploy sprite, captured in Awake before any grey tint is applied.
    /// </summary>
    private Color startingColor;
    /// <summary>
    /// Destroyed and cleared in OnDisable when set.
    /// </summary>
    private RewardBlock _rewardBlock;
    /// <summary>
    /// Scratch values reused by Refresh for each module in turn; they hold the vault's numbers once
    /// Refresh ends.
    /// </summary>
    private int _currentLevel;
    private int _maxLevel;
    private string _localizedLevel;
    private string _localizedOf;
    private string _localizedProgression;
    /// <summary>
    /// Local countdown: UpdateTimer subtracts real frame time from it and reloads it from
    /// InvasionManager when it reaches zero.
    /// </summary>
    private TimeSpan _invasionDuration;
    private bool _isInvasionActive;
    /// <summary>
    /// Child "BaseUnderAttack" under the deploy button; may be null when the hierarchy lacks it.
    /// </summary>
    private GameObject _baseUnderAttackStatus;
    private int lastWindowIndex;
    private float targetValue;
    /// <summary>
    /// Debounce in seconds. After an upgrade, module animations wait until no popup has been open
    /// for this long, and the wait restarts at 0.1 whenever a popup is open.
    /// </summary>
    private float waitForMorePopups = 0.1f;
    /// <summary>
    /// Set by DoUpgrade and cleared by Update when the module animations fire.
    /// </summary>
    private bool showUpgradeCompleteAnim;

    /// <summary>
    /// Setting this also restyles the deploy button, the heading text and the attack glows, so
    /// assigning it is how Refresh and UpdateTimer push invasion state to the UI.
    /// </summary>
    private bool IsInvasionActive
    {
        get
        {
            return _isInvasionActive;
        }

        set
        {
            _isInvasionActive = value;

            EnableButton(deployButton, _isInvasionActive);

            if (_isInvasionActive)
            {
                timerHeading.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_rb_invasionActive");

                // The glows and under-attack badge only appear once the resistance base tutorial
                // has reached its final state, even when an invasion is active.
                if (Main.Instance.PlayerInfo.stats.resistanceBaseTutorialState == Tutorial.FinalStateName)
                {
                    attackGlows.SetActive(true);
                    _baseUnderAttackStatus.SetActive(true);
                }

                _deployGreenSprite.color = startingColor;
            }
            else
            {
                // 70/255 (about 0.27) grey; the same tint is used by
                // EnableDisableButtonsForTutorial.
                _deployGreenSprite.color = new Color(70 / 255.0f, 70 / 255.0f, 70 / 255.0f, 1.0f);
                timerHeading.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_rb_invasionInactive");
                attackGlows.SetActive(false);
                _baseUnderAttackStatus.SetActive(false);
            }
        }
    }

    public UISimpleButton VaultButton
    {
        get { return vaultButton; }
    }

    /// <summary>
    /// Wires every button handler and caches localized text and child objects that later methods
    /// read, so it must run before OnActivate and Refresh.
    /// </summary>
    private void Awake()
    {
        // Each module button opens the upgrade screen with that module already selected.
        barracksButton.onClick = () => Main.Instance.Nui.OpenResistanceBaseUpgradeScreen()
                                                        .InitializeAndSelectModule(BaseDefenseModuleData
                                                                                       .eModuleType.BARRACKS);
        fortificationsButton.onClick = () => Main.Instance.Nui.OpenResistanceBaseUpgradeScreen()
                                                               .InitializeAndSelectModule(BaseDefenseModuleData
                                                                                              .eModuleType.FORTIFICATION);
        vaultButton.onClick = () => Main.Instance.Nui.OpenResistanceBaseUpgradeScreen().InitializeAndSelectModule(
            BaseDefenseModuleData.eModuleType.VAULT);
        deployButton.onClick = OnDeployClicked;
        upgradeButton.onClick = OnUpgradeButtonClicked;
        infoButton.onClick = ShowBaseInfoPopup2;
        m_3cClaimButton.onClick = OnClaim3CButtonPressed;
        
        
        
        _localizedLevel = Singleton<HdLocalizationManager>.Instance.Localize("loc_level_rbscreen_upgrade_base_track");
        _localizedOf = Singleton<HdLocalizationManager>.Instance.Localize("loc_rb_of");
		_localizedMax = Singleton<HdLocalizationManager>.Instance.Localize("loc_max");
        _localizedProgression = Singleton<HdLocalizationManager>.Instance.Localize("loc_progression");
        // The two format arguments are an orange NGUI color tag with the digit 1 and the closing
        // [-] tag, so the number is colored inside the localized sentence.
        furyRequirement.text = string.Format(Singleton<HdLocalizationManager>.Instance.Localize("loc_requires_fury"),
                                             "[ff6400]1", "[-]");

        Util.GetComponent(deployButton, ref _deployGreenSprite, "green");
		
		// Must follow the sprite lookup above; IsInvasionActive and
		// EnableDisableButtonsForTutorial restore this color when deploy becomes available.
		startingColor = _deployGreenSprite.color;
        // Stays hidden until Refresh or UpdateTimer finds an active invasion.
        TimerRoot.SetActive(false);

        _baseUnderAttackStatus = Util.FindChildInHierarchy(deployButton, "BaseUnderAttack");

        if (_baseUnderAttackStatus != null)
        {
            _baseUnderAttackStatus.SetActive(false);
            TimeSpan timeLeft;

            // Same rule as the end of Refresh: the badge shows only during an invasion and after
            // the tutorial's final state.
            if (Singleton<InvasionManager>.Instance.IsBeingInvaded(out timeLeft)
                && Main.Instance.PlayerInfo.stats.resistanceBaseTutorialState == Tutorial.FinalStateName)
            {
                _baseUnderAttackStatus.SetActive(true);
            }
        }

        
        // Child name is matched exactly as spelled in the hierarchy; Refresh shows it only when a
        // tier upgrade is available.
        _pulsateObject = Util.FindChildInHierarchy(upgradeButton, "Puslate");
    }

    /// <summary>
    /// Cycles the window flicker. It disables the last animator and picks a random index
    /// (Random.Range on ints excludes the upper bound, so 0 to Length-1; the same window can be
    /// picked again). It then fires trigger "f1" or "f2" with "_on" or "_off". Range(0,10) &lt; 5
    /// holds for 0–4 out of 0–9, giving even odds. An empty array does nothing.
    /// </summary>
    public void OnFlickerAnimDone()
    {
        if (flickeringWindows.Length > 0)
        {
            flickeringWindows[lastWindowIndex].enabled = false;

            lastWindowIndex = UnityEngine.Random.Range(0, flickeringWindows.Length);
            flickeringWindows[lastWindowIndex].enabled = true;

            if (UnityEngine.Random.Range(0, 10) < 5)
            {
                flickeringWindows[lastWindowIndex].SetTrigger("f" + UnityEngine.Random.Range(1, 3) + "_on");
            }
            else
            {
                flickeringWindows[lastWindowIndex].SetTrigger("f" + UnityEngine.Random.Range(1, 3) + "_off");
            }
        }
    }

    /// <summary>
    /// Caches the overlay, shows the fury bar, then rebuilds the screen and starts the flicker
    /// cycle.
    /// </summary>
    protected override void OnActivate()
    {
        base.OnActivate();
        _homeoverlayCached = _homeOverlay;
        _homeoverlayCached.SetVisibilityOfFuryEnergyBar(true);
        Refresh();
        OnFlickerAnimDone();
        // Cost for upgrading from the current base tier, as returned by the A/B parameter table.
        upgrade3CRequiredLbl.text = GetTierUpgradeCost().ToString();
		
		// The screen's own box collider is switched off on every activation as well as in Start.
		if (GetComponent<BoxCollider>() != null)
		{
			GetComponent<BoxCollider>().enabled = false;
		}
    }

	protected void Start()
	{
		if (GetComponent<BoxCollider>() != null)
		{
			GetComponent<BoxCollider>().enabled = false;
		}
	}

    /// <summary>
    /// Looks up the "rp" price of the next tier from the A/B table, keyed by the player's current
    /// base level.
    /// </summary>
    private int GetTierUpgradeCost()
    {
        return ABTestingParameters.GetBDTierUpgradeCost(Main.Instance.PlayerInfo.baseDefenseUpgrades.GetCurrentBaseLevel());
    }

    /// <summary>
    /// Sums current upgrade level and node count over all three modules at the current base tier.
    /// For example, barracks 3/5, fortification 2/4 and vault 4/4 give 9 upgraded of 13 total. The
    /// ref outputs are written only at the end.
    /// </summary>
    private void GetTierProgress(ref int upgradedNodeCount, ref int totalNodeCount)
    {
        int currentBaseLevel = Main.Instance.PlayerInfo.baseDefenseUpgrades.GetCurrentBaseLevel();
        int upgradedNodesCount = 0;
        int totalNodesCount = 0;

        upgradedNodesCount += Main.Instance.Data.GetBaseDefenseModule(BaseDefenseModuleData.eModuleType.BARRACKS).GetCurrentUpgradeLevel(currentBaseLevel);
        totalNodesCount += Main.Instance.Data.GetBaseDefenseModule(BaseDefenseModuleData.eModuleType.BARRACKS).GetUpgradeNodes(currentBaseLevel).Count;

        upgradedNodesCount += Main.Instance.Data.GetBaseDefenseModule(BaseDefenseModuleData.eModuleType.FORTIFICATION).GetCurrentUpgradeLevel(currentBaseLevel);
        totalNodesCount += Main.Instance.Data.GetBaseDefenseModule(BaseDefenseModuleData.eModuleType.FORTIFICATION).GetUpgradeNodes(currentBaseLevel).Count;

        upgradedNodesCount += Main.Instance.Data.GetBaseDefenseModule(BaseDefenseModuleData.eModuleType.VAULT).GetCurrentUpgradeLevel(currentBaseLevel);
        totalNodesCount += Main.Instance.Data.GetBaseDefenseModule(BaseDefenseModuleData.eModuleType.VAULT).GetUpgradeNodes(currentBaseLevel).Count;

        upgradedNodeCount = upgradedNodesCount;
        totalNodeCount = totalNodesCount;
    }

    /// <summary>
    /// Toggles input on the barracks, fortification, info and deploy buttons. The vault, upgrade
    /// and claim buttons are not touched. It also greys or restores the deploy sprite.
    /// </summary>
    public void EnableDisableButtonsForTutorial(bool enable)
    {
        barracksButton.collider.enabled = enable;
        fortificationsButton.collider.enabled = enable;
        infoButton.collider.enabled = enable;
        deployButton.collider.enabled = enable;

        if (enable)
        {
            _deployGreenSprite.color = startingColor;
        }
        else
        {
            _deployGreenSprite.color = new Color(70 / 255.0f, 70 / 255.0f, 70 / 255.0f, 1.0f);
        }
    }

    /// <summary>
    /// Uses both the disabled flag and the visual style, so the button looks and reports its state
    /// together.
    /// </summary>
    private void EnableButton(UIMainButton button, bool enable)
    {
        if (enable)
        {
            button.isDisabled = false;
            button.SetStyle(UIMainButton.Style.Normal);
        }
        else
        {
            button.isDisabled = true;
            button.SetStyle(UIMainButton.Style.Disabled);
        }
    }

    /// <summary>
    /// Enabling restores the label to full alpha; disabling only sets the flag and leaves the
    /// label's alpha as it was.
    /// </summary>
    private void EnableButton(UILandingGlowButton button, bool enable)
    {
        if (enable)
        {
            button.isDisabled = false;

            if (button.textLabel != null)
            {
                button.textLabel.alpha = 1.0f;
            }
        }
        else
        {
            button.isDisabled = true;
        }
    }

    /// <summary>
    /// Chooses among three outcomes. When all nodes are upgraded and the tier is below max, it pays
    /// or offers to cover the cost. When all are upgraded at max tier, it shows the max-tier popup.
    /// Otherwise it shows the can't-construct popup. For example, 13/13 nodes at tier 2 of 5 takes
    /// the upgrade path, and 9/13 takes the last one.
    /// </summary>
    private void OnUpgradeButtonClicked()
    {
		int upgradedNodeCount = 0;
        int totalNodeCount = 0;
        bool canUpgradeToNextLevel = false;
        bool isMaxBaseLvlReached = false;

        GetTierProgress(ref upgradedNodeCount, ref totalNodeCount);

        if (upgradedNodeCount == totalNodeCount)
        {
            if (Main.Instance.PlayerInfo.baseDefenseUpgrades.GetCurrentBaseLevel() < Main.Instance.PlayerInfo.baseDefenseUpgrades.BaseDefenseMaxBaseLevel)
            {
                canUpgradeToNextLevel = true;
            }
            else
            {
                isMaxBaseLvlReached = true;
            }
        }

        if (canUpgradeToNextLevel)
        {
            int UpgradeCostIn3C = GetTierUpgradeCost();
            if (Main.Instance.PlayerInfo.stats.IsEnoughMoney("rp", UpgradeCostIn3C))
            {
                // Proceed to the Upgrade 
                DoUpgrade(true);
            }
            else
            {
                StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
                // The delta is negated so requiredDiff is passed on as the missing "rp" amount,
                // then converted to the hard-currency price of that amount.
                int requiredDiff = -stats.MoneyDelta( "rp", UpgradeCostIn3C);
                int requiredHCToCompensate = stats.GetConvertCurrencyToHC( "rp", requiredDiff, 1);

                // If the vault cap rpMax is below the cost, the player can never hold enough "rp".
                // For example, cap 500 against cost 800 shows the vault-upgrade popup with both
                // numbers instead of offering a purchase.
                int maxVaultRp = Main.Instance.perkManager.rpMax;
                if (maxVaultRp < UpgradeCostIn3C)
                {
                    VaultUpgradeRequiredPopup popup = VaultUpgradeRequiredPopup.Open();
                    string msg = Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_vault_upgrade_req_message", maxVaultRp, UpgradeCostIn3C);
                    popup.Init(msg);
                    return;
                }

                // The confirm callback checks hard currency again at confirm time. It then spends
                // it, credits exactly the shortfall in "rp" so the balance reaches the cost, and
                // DoUpgrade spends the full cost. For example, with a cost of 800 and 600 held,
                // 200 rp is bought.
                Main.Instance.Nui.ShowNotEnoughCurrencyButHC("rp", requiredHCToCompensate, requiredDiff,
                    () =>
                    {
                        if (stats.IsEnoughMoney("hard", requiredHCToCompensate))
                        {
							stats.SpendMoney("hard", requiredHCToCompensate, "Resistance", "Timer");
                            stats.EarnMoney("rp", requiredDiff, "Resistance", "Timer");
							DoUpgrade(true);
                        }
                        else
                        {
                            Main.Instance.Nui.ShowNotEnoughMoney("hard",requiredHCToCompensate);
                        }
                    }, null);
            }
        }
        else if (isMaxBaseLvlReached)
        {
            Main.Instance.Nui.ShowInfoPopup(Singleton<HdLocalizationManager>.Instance.Localize("loc_base_max_title"),
                                            Singleton<HdLocalizationManager>.Instance.Localize("loc_base_max_desc"),
                                            true);
        }
        else
        {
            Main.Instance.Nui.ShowInfoPopup(Singleton<HdLocalizationManager>.Instance.Localize("loc_cant_construct_title"),
                                            Singleton<HdLocalizationManager>.Instance.Localize("loc_cant_construct_desc"),
                                            false);
        }
    }

    /// <summary>
    /// With instant set, spends the tier cost, raises the base level by one, saves and announces
    /// the new level. It then flags the module animations and rebuilds the screen.
    /// </summary>
    private void DoUpgrade(bool instant)
    {
        if (instant)
        {
            int UpgradeCostIn3C = GetTierUpgradeCost();
            Main.Instance.PlayerInfo.stats.SpendMoney("rp", UpgradeCostIn3C, "Resistance", "Timer");
            // Callers only get here after checking the level is below max, so this assert catches
            // a second upgrade at max tier.
            HdDebug.Assert(Main.Instance.PlayerInfo.baseDefenseUpgrades.GetCurrentBaseLevel() < Main.Instance.PlayerInfo.baseDefenseUpgrades.BaseDefenseMaxBaseLevel, "Already fully upgraded , we should not be here to upgrade again");
            Main.Instance.PlayerInfo.baseDefenseUpgrades.SetCurrentBaseLevel(Main.Instance.PlayerInfo.baseDefenseUpgrades.GetCurrentBaseLevel() + 1);
            // Saved before the popup and Refresh, so the spent currency and new level persist even
            // if the screen closes.
            Main.Instance.PlayerInfo.Save();

            Main.Instance.Nui.ShowInfoPopup(Singleton<HdLocalizationManager>.Instance.Localize("loc_from_sgt_mariam"),
                                            string.Format(Singleton<HdLocalizationManager>.Instance.Localize("loc_upgraded_base_tier"), Main.Instance.PlayerInfo.baseDefenseUpgrades.GetCurrentBaseLevel()), true);
            // Consumed by Update, which waits for the popup just shown to close before playing the
            // module animations.
            showUpgradeCompleteAnim = true;
            Refresh();
            return;
        }
    }

    /// <summary>
    /// Credits the currency3 supply as "rp", truncated to an int, so a supply of 37.8 credits 37
    /// and the fraction is not credited. It then calls ZeroCurrency3Value, saves and plays the
    /// reward sound. Icons fly only when at least one whole unit is claimed.
    /// </summary>
    private void OnClaim3CButtonPressed()
    {
        if ((int)Main.Instance.PlayerInfo.stats.currency3SupplyValue > 0)
        {
            Tween3CIcons();
        }
        Main.Instance.PlayerInfo.stats.EarnMoney("rp", (int)Main.Instance.PlayerInfo.stats.currency3SupplyValue, "3rd Currency supply", "Resistance");
        Main.Instance.PlayerInfo.stats.ZeroCurrency3Value();
        Main.Instance.PlayerInfo.Save();
        // The using block disposes the effect handle after starting playback.
        using (ISoundEffect se = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("mission_complete_reward_reveal"))
        {
            se.Play();
        }
    }


    /// <summary>
    /// Converts the HUD "rp" icon position into the resources group's local space so tweens can
    /// move from the currency3 icon to it.
    /// </summary>
    private void Tween3CIcons()
    {
        Vector3 RPlabelIconPos = _homeOverlay.GetRPlabelIconPos();
        Vector3 targetPos = _resourcesGrp.transform.InverseTransformPoint(RPlabelIconPos);
        int tweenArrayLen =  (ThridCurrencyTweenArray.Length);
        for (int i = 0; i < tweenArrayLen; ++i)
        {
            ThridCurrencyTweenArray[i].gameObject.SetActive(true);
            TweenPosition currTween = ThridCurrencyTweenArray[i].GetComponent<TweenPosition>();
            currTween.from = _3cIcon.transform.localPosition;
            // The decrement accumulates across iterations, so the first icon targets z minus 1000,
            // the second minus 2000, and so on.
            targetPos.z -= 1000f;
            currTween.to = targetPos;
        }
    }

    /// <summary>
    /// Builds a generic info popup whose description is formatted with a 0.6 grey, black and red;
    /// the info button in Awake opens BaseTutorialInfoPopup through ShowBaseInfoPopup2.
    /// </summary>
    private void ShowBaseInfoPopup()
    {
        InfoPopup infoPopup = InfoPopup.Open();
        Color normalTextClr = new Color(1f * 0.6f, 1f * 0.6f, 1f * 0.6f);
        Color BlackColor = new Color(0.0f, 0.0f, 0.0f);
        Color RedColor = new Color(1f, 0f, 0f);

        infoPopup.Init(Singleton<HdLocalizationManager>.Instance.Localize("loc_base_info_popup_title"),
                       Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_base_info_popup_desc", normalTextClr,BlackColor ,RedColor  ));
        infoPopup.AddButton(Singleton<HdLocalizationManager>.Instance.Localize("loc_ok"));
    }

    private void ShowBaseInfoPopup2()
    {
        BaseTutorialInfoPopup.Open();
    }

    /// <summary>
    /// Blocks deployment when fury energy is below the "fury_per_pve" setting. Otherwise it starts
    /// the invasion mission only when GetBasePowerCondition returns 0; any other value opens the
    /// base upgrade popup. OnEnable labels 0 as strong, 1 as vulnerable and anything else as weak.
    /// </summary>
    private void OnDeployClicked()
    {
		float furyRequiredForInvasionMission = Main.Instance.Settings.GetFloat("fury_per_pve").Value;
		if (Main.Instance.PlayerInfo.stats.furyEnergy < furyRequiredForInvasionMission)
		{
			NotEnoughFuryEnergyPopup.Open();
		}
		else
		{
			int isPlayerInPowerSameScale = Singleton<InvasionManager>.Instance.GetBasePowerCondition();

			if (isPlayerInPowerSameScale == 0)
			{
				Singleton<InvasionManager>.Instance.StartInvasionMission();
			}
			else
			{
				//if base is not at good power
				ResistanceBaseUpgradePopup.Open();
			}
		}
    }

    /// <summary>
    /// Runs each time the screen is enabled. It shows the fury bar and the robocop view, labels
    /// base strength from the power condition, and recomputes the currency3 vault cap and fill rate
    /// from perks.
    /// </summary>
    private void OnEnable()
    {
        if (_homeoverlayCached != null)
        {
            _homeoverlayCached.SetVisibilityOfFuryEnergyBar(true);
        }

        Home.instance.robocopView.gameObject.SetActive(true);
    


        int isPlayerInPowerSameScale = Singleton<InvasionManager>.Instance.GetBasePowerCondition();
        switch (isPlayerInPowerSameScale)
        {
            case 0:
                baseDefenseValue.text = string.Format("[ffffff]{0}[-]", Singleton<HdLocalizationManager>.Instance.Localize("loc_strong"));
                break;

            case 1:
                baseDefenseValue.text = string.Format("[ffff00]{0}[-]", Singleton<HdLocalizationManager>.Instance.Localize("loc_vulnerable"));
                break;

            case 2:
                baseDefenseValue.text = string.Format("[ff0000]{0}[-]", Singleton<HdLocalizationManager>.Instance.Localize("loc_weak"));
                break;
            default:
                baseDefenseValue.text = string.Format("[ff0000]{0}[-]", Singleton<HdLocalizationManager>.Instance.Localize("loc_weak"));
                break;
        }

        // Both values are reset to 0 first, so a missing or mismatched perk leaves that reset
        // value instead of a stale one.
        Main.Instance.PlayerInfo.stats.SetCurrency3CSupplyMaxLimit(0);
        Main.Instance.PlayerInfo.stats.SetCurrency3CRegenPerMin(0);
        IPerk perk = Main.Instance.perkManager.GetPerk(PerkPropsTableData.ePerkTypes.CURRENCY_3C_SUPPLY_LIMIT, false);

        if (perk != null &&  perk is Perk3CVaultSize)
        {
            // The perk value is truncated to an int before being stored as the cap.
            int increment = (int)((perk as Perk3CVaultSize).GetVaultIncrement());
            Main.Instance.PlayerInfo.stats.SetCurrency3CSupplyMaxLimit(increment);
        }

        perk = Main.Instance.perkManager.GetPerk(PerkPropsTableData.ePerkTypes.CURRENCY_3C_SUPPLY_FILL_RATE, false);
        if (perk != null &&  perk is Perk3CVaultRefillRate)
        {
            int increment = (int)((perk as Perk3CVaultRefillRate).GetVaultRefillIncrement());
            // The perk increment is treated as per hour and stored per minute. The label below
            // multiplies back by 60 and rounds up, so an increment of 90 stores 1.5 and shows 90.
            Main.Instance.PlayerInfo.stats.SetCurrency3CRegenPerMin(increment/60f);
        }

        _3cMax.text = string.Format("{0} {1}", (int)Main.Instance.PlayerInfo.stats.maxCurrency3SupplyLimit, _localizedMax);
        _3cPerHour.text = string.Format("{0}", (int)Mathf.Ceil(Main.Instance.PlayerInfo.stats.currency3RegenPerMin * 60));
        _3cProgressBar.sliderValue = Main.Instance.PlayerInfo.stats.currency3Ratio;
    }

    /// <summary>
    /// Hides the fury bar shown in OnActivate and OnEnable, and destroys any reward block object.
    /// </summary>
    private void OnDisable()
    {
        if (_homeoverlayCached != null)
        {
            _homeoverlayCached.SetVisibilityOfFuryEnergyBar(false);
        }

        if (_rewardBlock != null)
        {
            Destroy(_rewardBlock.gameObject);
            _rewardBlock = null;
        }
    }

    /// <summary>
    /// Eases the vault slider, advances the invasion countdown and fires the post-upgrade
    /// animations.
    /// </summary>
    private void Update()
    {
        targetValue = Main.Instance.PlayerInfo.stats.currency3Ratio;
        // Lerp with Time.deltaTime as the factor moves the slider a fraction of the remaining gap
        // each frame, about 1.7% at 60 fps, so it approaches the target gradually.
        _3cProgressBar.sliderValue = Mathf.Lerp(_3cProgressBar.sliderValue, targetValue, Time.deltaTime);

        UpdateTimer();

        if (showUpgradeCompleteAnim)
        {
            // The countdown only runs while no popups are open; any open popup resets it to 0.1
            // seconds.
            int activePopupsCount = Main.Instance.Nui.GetActivePopupsCount();
            if(activePopupsCount <= 0)
            {
                waitForMorePopups -= Time.deltaTime;
                if(waitForMorePopups <= 0)
                {
                    showUpgradeCompleteAnim = false;
                    baracksModuleUi.PlayAnimation();
                    fortificationModuleUi.PlayAnimation();
                    vaultModuleUi.PlayAnimation();
                }
            }
            else
            {
                waitForMorePopups = 0.1f;
            }
           
        }
    }

    /// <summary>
    /// Fills the tier progress bar and label and shows promotion titles. For example, 9 of 13 gives
    /// about 0.69 and "Progression 9/13". A total of 0 makes the float division yield NaN (or
    /// infinity when upgradedNodeCount is above zero), which the assert reports.
    /// </summary>
    private void UpdateBaseLevelProgressBar(int upgradedNodeCount, int totalNodeCount, int currentBaseLevel)
    {
        float likelyCompleteMissiondProgressValue = upgradedNodeCount / (float)totalNodeCount;
        HdDebug.Assert(likelyCompleteMissiondProgressValue >= 0.0f && likelyCompleteMissiondProgressValue <= 1.0f, " the progress of the base is going beyond 1. progress :" + likelyCompleteMissiondProgressValue);
        progressionBar.sliderValue = likelyCompleteMissiondProgressValue;
        progressionLbl.text = string.Format("{0} {1}/{2}", _localizedProgression, upgradedNodeCount, totalNodeCount);

        currentPromotionTxt.text = Singleton<HdLocalizationManager>.Instance.Localize(
            ABTestingParameters.GetBDPromotionTitle(currentBaseLevel));

        // At max tier the next-tier labels are cleared, since there is no further promotion title
        // to show.
        if (Main.Instance.PlayerInfo.baseDefenseUpgrades.GetCurrentBaseLevel() < Main.Instance.PlayerInfo.baseDefenseUpgrades.BaseDefenseMaxBaseLevel)
        {
            currentTierLabel.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_bd_promotion");
            nextTierLabel.text = Singleton<HdLocalizationManager>.Instance.Localize(
                ABTestingParameters.GetBDPromotionTitle(currentBaseLevel + 1));
        }
        else
        {
            currentTierLabel.text = string.Empty;
            nextTierLabel.text = string.Empty;
        }
    }

    /// <summary>
    /// Shows the player's counts of the two named collectables as plain numbers.
    /// </summary>
    private void UpdateRequirementValues()
    {
        int countOfScrap = Main.Instance.PlayerInfo.collectables.GetCollectableCount("scrap_metal_1");
        int countOfUnit = Main.Instance.PlayerInfo.collectables.GetCollectableCount("squad_mate_1");

        scrapCount.text = countOfScrap.ToString();
        unitCount.text = countOfUnit.ToString();
    }

    /// <summary>
    /// Shows or hides TimerRoot only on transitions (checked through activeSelf), draws the cached
    /// countdown and reloads it when it runs out. The digits are red when the cached
    /// IsInvasionActive flag is set.
    /// </summary>
    private void UpdateTimer()
    {
        if (Singleton<InvasionManager>.Instance.IsInvasionActive())
        {
            if (!TimerRoot.activeSelf)
            {
                TimerRoot.SetActive(true);
                UIUtil.SetActive(invasionStateText, false);
            }

            if (IsInvasionActive)
            {
                // Hours and minutes are zero-padded to two digits, so 1 h 5 min reads 01:05, with
                // seconds in their own label.
                timer.text = string.Format("[ff0000]{0:00}:{1:00}[-]", _invasionDuration.Hours,
                                           _invasionDuration.Minutes);
                seconds.text = string.Format("[ff0000]{0:00}[-]", _invasionDuration.Seconds);
            }
            else
            {
                timer.text = string.Format("{0:00}:{1:00}", _invasionDuration.Hours, _invasionDuration.Minutes);
                seconds.text = string.Format("{0:00}", _invasionDuration.Seconds);
            }
        }
        else
        {
            if (TimerRoot.activeSelf)
            {
                TimerRoot.SetActive(false);
                UIUtil.SetActive(invasionStateText, true);
            }
        }

        // Unscaled time, so the countdown ignores Time.timeScale. It is truncated to whole
        // milliseconds, so 16.7 ms subtracts 16.
        int deltaTime = (int) (Time.unscaledDeltaTime * 1000);
        _invasionDuration = _invasionDuration.Subtract(new TimeSpan(0, 0, 0, 0, deltaTime));

        if (_invasionDuration.TotalSeconds <= 0.0f)
        {
            // Reassigning through the property also restyles the deploy button and refills
            // _invasionDuration from the out parameter.
            IsInvasionActive = Singleton<InvasionManager>.Instance.IsBeingInvaded(out _invasionDuration);
        }
    }

    private void UpdateRewardBlock()
    {
    }

    /// <summary>
    /// Rebuilds the whole screen from player data. For each module it makes the 3D model once, sets
    /// tier and level labels, stars and max-level groups. It then updates invasion state, tier
    /// progress, the upgrade button and the attack badge.
    /// </summary>
    private void Refresh()
    {
         recommondedPower.text = Singleton<InvasionManager>.Instance.GetCurrentRecommendedPower().ToString();
		int currentBaseLevel = Main.Instance.PlayerInfo.baseDefenseUpgrades.GetCurrentBaseLevel();
        BaseDefenseModuleData baseCampData = null;

        //barracks
        baseCampData = Main.Instance.Data.GetBaseDefenseModule(BaseDefenseModuleData.eModuleType.BARRACKS);
        if (baracksModuleUi.Model == null)
        {
            // Instantiated only while the module UI has no model, so repeated refreshes reuse the
            // first instance.
            GameObject model = Instantiate(baseCampData.GetModelObject()) as GameObject;
            model.SetActive(true);
            ParticleSystem fx = null;
            // The model's optional "Fx" child supplies its particle system; a model without one
            // passes null.
            GameObject fxGameObject = Util.FindChild(model, "Fx");
            if(fxGameObject != null)
            {
                fx = fxGameObject.particleSystem;
            }
            baracksModuleUi.SetModel(model, barracksButton.gameObject, fx);
        }

        _currentLevel = baseCampData.GetCurrentUpgradeLevel(currentBaseLevel);
		_maxLevel = baseCampData.GetUpgradeNodes(currentBaseLevel).Count;
        baracksModuleUi.SetBaseTier(currentBaseLevel);
        // Renders as a grey level word followed by white "current of max", for example "Level 3 of
        // 5".
        levelBaracks.text = string.Format("[acacac]{0}[-] [ffffff]{1} {2} {3}[-]", _localizedLevel, _currentLevel, _localizedOf, _maxLevel);
        m_barracksStars.SetStarRating(true, _currentLevel, true);
		if(_currentLevel == _maxLevel)
		{
            m_barracksMaxLevelReachedGrp.SetActive(true);
		}
		else
		{
            m_barracksMaxLevelReachedGrp.SetActive(false);
		}

        baseCampData = Main.Instance.Data.GetBaseDefenseModule(BaseDefenseModuleData.eModuleType.FORTIFICATION);
        if (fortificationModuleUi.Model == null)
        {
            GameObject model = Instantiate(baseCampData.GetModelObject()) as GameObject;
            model.SetActive(true);
            ParticleSystem fx = null;
            GameObject fxGameObject = Util.FindChild(model, "Fx");
            if(fxGameObject != null)
            {
                fx = fxGameObject.particleSystem;
            }
            fortificationModuleUi.SetModel(model, fortificationsButton.gameObject, fx);
        }

        _currentLevel = baseCampData.GetCurrentUpgradeLevel(currentBaseLevel);
        _maxLevel = baseCampData.GetUpgradeNodes(currentBaseLevel).Count;
        fortificationModuleUi.SetBaseTier(currentBaseLevel);
        levelFortifications.text = string.Format("[acacac]{0}[-] [ffffff]{1} {2} {3}[-]", _localizedLevel, _currentLevel, _localizedOf, _maxLevel);
        m_fortificationStars.SetStarRating(true, _currentLevel, true);
        if (_currentLevel == _maxLevel)
        {
            m_fortificationMaxLevelReachedGrp.SetActive(true);
        }
        else
        {
            m_fortificationMaxLevelReachedGrp.SetActive(false);
        }

        baseCampData = Main.Instance.Data.GetBaseDefenseModule(BaseDefenseModuleData.eModuleType.VAULT);
        if (vaultModuleUi.Model == null)
        {
            GameObject model = Instantiate(baseCampData.GetModelObject()) as GameObject;
            model.SetActive(true);
            ParticleSystem fx = null;
            GameObject fxGameObject = Util.FindChild(model, "Fx");
            if (fxGameObject != null)
            {
                fx = fxGameObject.particleSystem;
            }
            vaultModuleUi.SetModel(model, vaultButton.gameObject, fx);
        }

        _currentLevel = baseCampData.GetCurrentUpgradeLevel(currentBaseLevel);
        _maxLevel = baseCampData.GetUpgradeNodes(currentBaseLevel).Count;
        vaultModuleUi.SetBaseTier(currentBaseLevel);
        levelVault.text = string.Format("[acacac]{0}[-] [ffffff]{1} {2} {3}[-]", _localizedLevel, _currentLevel, _localizedOf, _maxLevel);
        m_vaultStars.SetStarRating(true, _currentLevel, true);
        if (_currentLevel == _maxLevel)
        {
            m_vaultMaxLevelReachedGrp.SetActive(true);
        }
        else
        {
            m_vaultMaxLevelReachedGrp.SetActive(false);
        }

        starRatingScript.SetStarRating(true, Main.Instance.PlayerInfo.baseDefenseUpgrades.GetCurrentBaseLevel(), false);

        // Assigning the property updates the deploy button, heading and glows from
        // InvasionManager.
        IsInvasionActive = Singleton<InvasionManager>.Instance.IsBeingInvaded(out _invasionDuration);
        // The upgrade button starts disabled with no pulse; the check after the tier progress
        // turns both on only when an upgrade is possible.
        upgradeButton.SetStyle(UIMainButton.Style.Disabled);
		_pulsateObject.SetActive(false);
        if (Singleton<InvasionManager>.Instance.IsInvasionActive())
        {
            TimerRoot.SetActive(true);
            UIUtil.SetActive(invasionStateText, false);
        }
        else
        {
            // With no active invasion the deploy button is disabled again, even when the
            // assignment above enabled it.
            EnableButton(deployButton, false);
            TimerRoot.SetActive(false);
            UIUtil.SetActive(invasionStateText, true);
        }

        int upgradedNodeCount = 0;
        int totalNodeCount = 0;
        GetTierProgress(ref upgradedNodeCount, ref totalNodeCount);
        UpdateBaseLevelProgressBar(upgradedNodeCount, totalNodeCount, currentBaseLevel);

        // Same condition as the upgrade branch of OnUpgradeButtonClicked: every node upgraded and
        // the base below its max tier.
        if (upgradedNodeCount == totalNodeCount && Main.Instance.PlayerInfo.baseDefenseUpgrades.GetCurrentBaseLevel() < Main.Instance.PlayerInfo.baseDefenseUpgrades.BaseDefenseMaxBaseLevel )
        {
            _pulsateObject.SetActive(true);
            upgradeButton.SetStyle(UIMainButton.Style.Normal);
        }

        UpdateRequirementValues();
        UpdateRewardBlock();

        // Repeats the Awake rule so the badge matches the invasion and tutorial state after each
        // refresh.
        if (_baseUnderAttackStatus != null)
        {
            _baseUnderAttackStatus.SetActive(false);
            TimeSpan timeLeft;

            if (Singleton<InvasionManager>.Instance.IsBeingInvaded(out timeLeft)
                && Main.Instance.PlayerInfo.stats.resistanceBaseTutorialState == Tutorial.FinalStateName)
            {
                _baseUnderAttackStatus.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Resets a finished icon tween and hides its object so the next claim can reuse it.
    /// </summary>
    public void On3CIconDone(TweenPosition tweenComponent)
    {
        tweenComponent.Reset();
        tweenComponent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Public hook that runs the same full rebuild as activation.
    /// </summary>
    public void DebugRefresh()
    {
        Refresh();
    }
}
