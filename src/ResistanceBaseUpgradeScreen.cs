/*
 * Shows and sells the upgrade nodes of the base defense modules: barracks, fortification and
 * vault. A module button or an outside caller runs InitializeAndSelectModule, which picks a node
 * index. SetCurrentUpgradeNode then fills the shared module, node, index and count fields, and
 * RefreshUpgradeNodeDetails redraws the model, perk, collectable, stat and button areas from them.
 * Buying with RP checks collectables and balance, spends both, then starts the node's timer. While
 * the timer runs, Update redraws the countdown and the instant-finish hard currency price, and the
 * hard currency button completes the upgrade early. The completion event is subscribed in
 * OnActivate and removed in OnDeactivate, and it leads back into RefreshButtons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A home screen window; every per-frame and click handler here reads mCurrentModuleUpgradeNode, so
/// a module must be selected through InitializeAndSelectModule before the screen updates or is
/// clicked.
/// </summary>
public class ResistanceBaseUpgradeScreen : BaseHomeScreen
{
    [SerializeField] private UILabel upgradeTitle;
    [SerializeField] private UILabel levelLabel;
    [SerializeField] private UILabel collectableCount;
    [SerializeField] private UILabel PerkTitle;
    [SerializeField] private UILabel unlockPerkName;
    [SerializeField] private UILabel unlockPerkDetails;
    [SerializeField] private UILabel collectableDetails;
    [SerializeField] private UITexture collectableTexture;
    [SerializeField] private UILabel upgradeTimer;
    [SerializeField] private UIMainButton buttonUpgradeThirdCurrency;
    [SerializeField] private UIMainButton buttonUpgradeHardCurrency;

    [SerializeField] private UITexture upgradeTexture;

    [SerializeField] private UISimpleButton buttonNext;
    [SerializeField] private UISimpleButton buttonPrevious;
    [SerializeField] private UISimpleButton buttonPerkInfo;
    /// <summary>
    /// Not serialized: fetched from buttonNext the first time the screen activates and left null if
    /// that component is absent, so every use checks for null first.
    /// </summary>
    private UIAnimationScaleRelative buttonNextAnimation;

    [SerializeField] private ResistanceShopItemPlate buttonBarracks;
    [SerializeField] private ResistanceShopItemPlate buttonFortifications;
    [SerializeField] private ResistanceShopItemPlate buttonVault;
    [SerializeField] private StatsInfoElement stat1;
    [SerializeField] private StatsInfoElement stat2;

    [SerializeField] private GameObject requirementsNode;
    [SerializeField] private GameObject perksNode;
    [SerializeField] private GameObject plasmaNode;
    [SerializeField] private UILabel plasmaRequirement;
    [SerializeField] private UILabel unlockNextTierMessageTxt;
    [SerializeField]
    private StarRatingScript m_starRating;
    [SerializeField]
    private Transform		 baseModelParent;
    [SerializeField]
    private BaseDefenseModuleUI		baseModuleUi;

    [SerializeField] private GameObject m_AccomplishedGroup;
    [SerializeField] private GameObject m_LockedGroup;

    /// <summary>
    /// Set by InitializeAndSelectModule; next/previous navigation reuses it to stay on the same
    /// module, and RefreshStats uses it in its placeholder stat names.
    /// </summary>
    private BaseDefenseModuleData.eModuleType _moduleType;
    private BaseDefenseModuleData mCurrentModuleData;
    private List<BaseDefenseUpgradeNode> mCurrentModuleUpgradeNodes;
    private BaseDefenseUpgradeNode mCurrentModuleUpgradeNode;
    /// <summary>
    /// Filled by RefreshCollectableInfo when the node has a requirement and a matching shop item,
    /// and set to null when the node has no requirements; ShowRequirementsNotMetPopup reads it for
    /// its texts.
    /// </summary>
    private CollectableData mCurrentCollectableData;
    /// <summary>
    /// Zero-based position of the shown node inside mCurrentModuleUpgradeNodes.
    /// </summary>
    private int mcurrentUpgradeIndex;
    /// <summary>
    /// Holds the node count, not the last index: with 5 nodes it is 5 and valid indices run 0 to 4,
    /// which is why the navigation checks compare against _maxUpgradeIndex - 1.
    /// </summary>
    private int _maxUpgradeIndex;
    private string localizedLevel;
    private string localizedOf;
    /// <summary>
    /// Either the node's listed hard currency price or, while its timer runs, the instant-finish
    /// price; RefreshButtons sets it and Update overwrites it every frame during a timer, and the
    /// hard currency click charges whatever it holds at that moment.
    /// </summary>
    private int mCostOfUpgradeHC;
    /// <summary>
    /// Only assigned when the node is not running a timer, so during a timer it keeps the last
    /// value set.
    /// </summary>
    private int mCostOfUpgradeRp;
    [SerializeField] private ShopModelCamera _modelCamera;

    /// <summary>
    /// Copied from _homeOverlay on activation so OnEnable and OnDisable can toggle the fury energy
    /// bar; it stays null until the first activation, and both handlers skip it then.
    /// </summary>
    private HomeOverlay _homeoverlayCached;


    /// <summary>
    /// Returns the window instance; its node fields are empty until InitializeAndSelectModule is
    /// called on it.
    /// </summary>
    public static ResistanceBaseUpgradeScreen Open()
    {
        return NUIWindow.Open<ResistanceBaseUpgradeScreen>();
    }

    public UIMainButton ButtonUpgradeThirdCurrency
    {
        get { return buttonUpgradeThirdCurrency; }
    }

    /// <summary>
    /// Caches the two localized words used in the level label and wires every button. The "rp" and
    /// "hard" keys passed to OnUpgradeButtonClicked must match the strings that method compares
    /// against.
    /// </summary>
    private void Awake()
    {
        localizedLevel = HdLocalizationManager.Instance.Localize("loc_level");
        localizedOf = HdLocalizationManager.Instance.Localize("loc_rb_of");
        buttonUpgradeThirdCurrency.onClick = () => { OnUpgradeButtonClicked("rp"); };
        buttonUpgradeHardCurrency.onClick = () => { OnUpgradeButtonClicked("hard"); };
        buttonNext.onClick = GotoNextUpgrade;
        buttonPrevious.onClick = GotoPreviousUpgrade;
        buttonBarracks.onClick =
            () => { InitializeAndSelectModule(BaseDefenseModuleData.eModuleType.BARRACKS); };
        buttonFortifications.onClick =
            () => { InitializeAndSelectModule(BaseDefenseModuleData.eModuleType.FORTIFICATION); };
        buttonVault.onClick = () => { InitializeAndSelectModule(BaseDefenseModuleData.eModuleType.VAULT); };
        // The perk info button starts hidden; only EnableDisableButtonsForTutorial touches it
        // afterwards, and only its collider.
        buttonPerkInfo.gameObject.SetActive(false);
        GetComponent(ref _modelCamera, "ModelCamera");
    }

    private void OpenPerksInfoPopup()
    {
        // Opens the popup for whichever node is currently shown; the second argument is passed as
        // null.
        BaseDefenseNodeUpgradeInfoPopup popup = BaseDefenseNodeUpgradeInfoPopup.Open();
        popup.Init(mCurrentModuleUpgradeNode, null);
    }

    /// <summary>
    /// Clears all three module plates before selecting one, so exactly one is highlighted for the
    /// three known types and none for any other value.
    /// </summary>
    private void HighlightModuleButton(BaseDefenseModuleData.eModuleType type)
    {
        buttonVault.Selected = buttonFortifications.Selected = buttonBarracks.Selected = false;
        if (type == BaseDefenseModuleData.eModuleType.BARRACKS)
        {
            buttonBarracks.Selected = true;
        }
        else if (type == BaseDefenseModuleData.eModuleType.FORTIFICATION)
        {
            buttonFortifications.Selected = true;
        }
        else if (type == BaseDefenseModuleData.eModuleType.VAULT)
        {
            buttonVault.Selected = true;
        }
    }

    /// <summary>
    /// Runs every frame, but only does work while the shown node has a running timer.
    /// </summary>
    private void Update()
    {
        //Update the timer if this upgrade is in progress
        if (Main.Instance.PlayerInfo.baseDefenseUpgrades.IsUpdating(mCurrentModuleUpgradeNode.id))
        {
            // The remaining time feeds both the countdown text and the instant-finish price, so
            // both shrink together as the timer runs.
            TimeSpan interval =
                Main.Instance.PlayerInfo.baseDefenseUpgrades.GetUpgradeTimeSpanRemaining(mCurrentModuleUpgradeNode.id);

            // Each part is padded to two digits: 1 day, 2 hours, 3 minutes and 4 seconds show as
            // "01:02:03:04"; the "00" format only sets a minimum, so more than 99 days prints more
            // digits.
            upgradeTimer.text = String.Format("{0:00}:{1:00}:{2:00}:{3:00}", interval.Days, interval.Hours,
                interval.Minutes, interval.Seconds);

            //update the compensation HC
            int hcRequired = HdUtils.GetInstantHCforTime(interval.TotalSeconds);
            // Storing the price here keeps the hard currency click charging exactly the amount the
            // button label shows this frame.
            mCostOfUpgradeHC = hcRequired;
            buttonUpgradeHardCurrency.label1.text = UIUtil.FormatHcCurrencyString(mCostOfUpgradeHC, true);
        }
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        _homeoverlayCached = _homeOverlay;
        // The energy bar is shown on activation and later toggled again by OnEnable and OnDisable
        // through the cached overlay.
        _homeoverlayCached.SetVisibilityOfFuryEnergyBar(true);

        // Paired with the removal in OnDeactivate so the handler is attached once per activation
        // and detached when the screen goes away.
        Main.Instance.Events.onBaseDefenceUpgradeCompleted += OnUpgradeCompleted;
        if (buttonNext != null && buttonNextAnimation == null)
        {
            buttonNextAnimation = buttonNext.GetComponent<UIAnimationScaleRelative>();
        }

        // Switches off this object's BoxCollider if there is one; Start repeats the same step.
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

    protected override void OnDeactivate()
    {
        base.OnDeactivate();
        Main.Instance.Events.onBaseDefenceUpgradeCompleted -= OnUpgradeCompleted;
    }

    /// <summary>
    /// The currency string picks the path: "rp" buys the node outright, "hard" only finishes a
    /// running timer early. Any other string does nothing.
    /// </summary>
    private void OnUpgradeButtonClicked(string currency)
    {
        if (currency == "rp")
        {
            // Collectables are checked before money, so a player short on both sees the
            // requirements popup rather than a currency offer.
            if (DoesNodeMeetRequirements(mCurrentModuleUpgradeNode))
            {
                if (Main.Instance.PlayerInfo.stats.IsEnoughMoney("rp", mCostOfUpgradeRp))
                {
                    Main.Instance.PlayerInfo.stats.SpendMoney("rp", mCostOfUpgradeRp, mCurrentModuleUpgradeNode.name,
                        "Resistance");
                    // Currency first, then collectables, then the timer starts inside DoUpgrade.
                    DeductCollectables(mCurrentModuleUpgradeNode, mCurrentModuleUpgradeNode.name, "Resistance");
                    DoUpgrade();
                }
                else
                {
                    StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
                    // requiredDiff is the negated MoneyDelta for the price and is used as the RP
                    // shortfall; if MoneyDelta yields balance minus cost, 320 RP held against a
                    // price of 500 gives -180 and so a shortfall of 180, which is then priced in
                    // hard currency.
                    int requiredDiff = -stats.MoneyDelta("rp", mCostOfUpgradeRp);
                    int requiredHCToCompensate = stats.GetConvertCurrencyToHC("rp", requiredDiff, 1);
                    int maxRP = Main.Instance.perkManager.rpMax;
                    // When the perk manager's rpMax is below the price, the player is shown the
                    // vault upgrade message with both numbers instead of being offered a hard
                    // currency top-up.
                    if (maxRP < mCostOfUpgradeRp)
                    {
                        VaultUpgradeRequiredPopup popup= VaultUpgradeRequiredPopup.Open();
                        string message = HdLocalizationManager.Instance.LocalizeFormat(
                            @"loc_vault_upgrade_req_message", maxRP, mCostOfUpgradeRp);
                        popup.Init(message);
                        
                    }else
                    {
                        // The callback checks the hard currency balance again at confirm time
                        // because it may have changed since the offer was built.
                        Main.Instance.Nui.ShowNotEnoughCurrencyButHC("rp", requiredHCToCompensate, requiredDiff, delegate
                       {
                           if (stats.IsEnoughMoney("hard", requiredHCToCompensate))
                           {
                               stats.SpendMoney("hard", requiredHCToCompensate, mCurrentModuleUpgradeNode.name, "Resistance");
                               // Granting the shortfall before spending the full price lets the
                               // following SpendMoney see enough RP for the whole cost in one
                               // call.
                               stats.EarnMoney("rp", requiredDiff, mCurrentModuleUpgradeNode.name, "Resistance");
                               stats.SpendMoney("rp", mCostOfUpgradeRp, mCurrentModuleUpgradeNode.name, "Resistance");
                               DeductCollectables(mCurrentModuleUpgradeNode, mCurrentModuleUpgradeNode.name, "Resistance");
                               DoUpgrade();
                           }
                           else
                           {
                               Main.Instance.Nui.ShowNotEnoughMoney("hard", requiredHCToCompensate);
                           }
                       },
                       null);
                    }
                    
                }
            }
            else
            {
                ShowRequirementsNotMetPopup();
            }
        }
        else if (currency == "hard")
        {
            // An owned node needs no hard currency action, so the click is ignored.
            if (Main.Instance.PlayerInfo.baseDefenseUpgrades.HasUpgradeNodeID(mCurrentModuleUpgradeNode.id))
            {
                //no need to process this. 
            }
            else
            {
                // When not owned, the hard-currency button only speeds up a running timer.
                // mCostOfUpgradeHC follows the remaining time (RefreshButtons, then Update).
                if (Main.Instance.PlayerInfo.baseDefenseUpgrades.IsUpdating(mCurrentModuleUpgradeNode.id))
                {
                    //player wants to accelerate.
                    if (Main.Instance.PlayerInfo.stats.IsEnoughMoney("hard", mCostOfUpgradeHC))
                    {
                        Main.Instance.PlayerInfo.stats.SpendMoney("hard", mCostOfUpgradeHC,
                            mCurrentModuleUpgradeNode.name, "Resistance");
                        // The timer and hard button are hidden before completing; the completion
                        // event (if raised) then refreshes the buttons through OnPurchaseComplete.
                        upgradeTimer.gameObject.SetActive(false);
                        SetButtonState(buttonUpgradeHardCurrency, false, false);
                        Main.Instance.PlayerInfo.baseDefenseUpgrades.CompleteUpgrade(mCurrentModuleUpgradeNode.id);
                        Main.Instance.PlayerInfo.baseDefenseUpgrades.InformUserOfTheUpgradeCompletion();
                    }
                    else
                    {
                        Main.Instance.Nui.ShowNotEnoughMoney("hard", mCostOfUpgradeHC);
                    }
                }
                else
                {
                    // Reached only when the node is neither owned nor running a timer, because
                    // RefreshButtons shows the hard button solely for running timers.
                    HdDebug.Assert(false,
                        "we should not be here as hard currency button should be only used for compensation HC button only");
                }
            }
        }
    }

    /// <summary>
    /// Only the first requirement is reported. With 10 needed and 7 held, 3 is placed into the
    /// collectable's localized not-met text, followed by its localized details.
    /// </summary>
    private void ShowRequirementsNotMetPopup()
    {
        // Depends on RefreshCollectableInfo having stored the collectable data for this node.
        HdDebug.Assert(mCurrentCollectableData != null);
        int howManyMore = 0;
        BaseDefenseUpgradeNode.CollectableRequirement requirement =
            mCurrentModuleUpgradeNode.Requirements[0];
        howManyMore = requirement.collectableNeededValue -
                      Main.Instance.PlayerInfo.collectables.GetCollectableCount(
                          mCurrentModuleUpgradeNode.Requirements[0].collectableID);
        HdDebug.Assert(howManyMore > 0);
        string message = string.Format(HdLocalizationManager.Instance.Localize(mCurrentCollectableData.requementNotMetText), howManyMore);
        message += "\n\n" + HdLocalizationManager.Instance.Localize(mCurrentCollectableData.details);
        Main.Instance.Nui.ShowInfoPopup(HdLocalizationManager.Instance.Localize( "loc_from_sgt_mariam"), message, false);
     
    }

    /// <summary>
    /// Called only after the price and collectables have been taken, and asserts the node is not
    /// already owned.
    /// </summary>
    private void DoUpgrade(bool instantUpgrade = false)
    {
        HdDebug.Assert(mCurrentModuleUpgradeNode != null && !mCurrentModuleUpgradeNode.IsOwned(),
            "We have already owned this, we shouldnot be here");
        if (instantUpgrade)
        {
        }
        else
        {
            // A timer is always started first; a node with an upgradeTimer of 0 is then completed
            // in the same call, so zero-length upgrades finish at once.
            Main.Instance.PlayerInfo.baseDefenseUpgrades.StartUpgradeTimerOnItem(mCurrentModuleUpgradeNode.id);
            if (mCurrentModuleUpgradeNode.upgradeTimer == 0) {
                Main.Instance.PlayerInfo.baseDefenseUpgrades.CompleteUpgrade(mCurrentModuleUpgradeNode.id);
                Main.Instance.PlayerInfo.baseDefenseUpgrades.InformUserOfTheUpgradeCompletion();
            }

            // Redraws the buttons so a running node shows the hard currency finish button and a
            // completed one shows the accomplished state.
            RefreshButtons();
        }
    }

	/// <summary>
	/// Refreshes for every completed id, but plays the next-button animation only when the
	/// completed node is the one on screen.
	/// </summary>
	private void OnPurchaseComplete(String id) {
		HdDebug.Assert(mCurrentModuleUpgradeNode != null);
		RefreshButtons();
		if(mCurrentModuleUpgradeNode!= null && mCurrentModuleUpgradeNode.id == id && buttonNextAnimation!=null )
		{
			buttonNextAnimation.Play();
		}
	}
    
    /// <summary>
    /// Adapter from the completion event; the node argument is not used, only the id.
    /// </summary>
    private void OnUpgradeCompleted(string id, BaseDefenseUpgradeNode node)
    {
        OnPurchaseComplete(id);
    }
    private void GotoNextUpgrade()
    {
        // Stops at the last index: with 5 nodes, moving forward from index 4 is ignored.
        if (mcurrentUpgradeIndex < _maxUpgradeIndex - 1 )
        {
            InitializeAndSelectModule(_moduleType, mcurrentUpgradeIndex + 1);
        }
    }

    private void GotoPreviousUpgrade()
    {
        // Stops at index 0, so going back from the first node is ignored.
        if (mcurrentUpgradeIndex > 0 )
        {
            InitializeAndSelectModule(_moduleType, mcurrentUpgradeIndex - 1);
        }
    }

    private void UpdateScrollButtonVisibility()
    {
        // Uses the same bounds as the navigation methods, hiding Previous on the first node and
        // Next on the last.
        buttonPrevious.gameObject.SetActive(!(mcurrentUpgradeIndex == 0));
        buttonNext.gameObject.SetActive(!(mcurrentUpgradeIndex >= _maxUpgradeIndex - 1));
    }

    private void OnInfoButtonClicked()
    {
    }

    /// <summary>
    /// An index of -1 means pick a node automatically; any other value opens that exact node, which
    /// must exist in the node list for the current base level.
    /// </summary>
    public void InitializeAndSelectModule(BaseDefenseModuleData.eModuleType moduleType, int currentUpgradeIndex = -1)
    {
        _moduleType = moduleType;
        int nextUpgradeIndex = 0;
        if (currentUpgradeIndex == -1)
        {
            //just refresh
            nextUpgradeIndex = 0;
            BaseDefenseModuleData mModuleData = Main.Instance.Data.GetBaseDefenseModule(_moduleType);
            HdDebug.Assert(mModuleData != null, "base defense module not found for type:" + _moduleType.ToString());
            //get current upgradenodes
            List<BaseDefenseUpgradeNode> upgradeNodes =
                mModuleData.GetUpgradeNodes(Main.Instance.PlayerInfo.baseDefenseUpgrades.GetCurrentBaseLevel());
            //pick the first locked node, if all unlocked pick the last (because the level can change if i save when we are in the red, then the limit will be hit and [save will fail + crash])
            int pickedUpgradeNodeIndex = 0;

            // Stops at the first unowned node, otherwise ends on the last index: owned, owned,
            // unowned, unowned picks 2, and three owned nodes pick 2. An empty list leaves 0,
            // which SetCurrentUpgradeNode cannot index, so at least one node is required.
            for (int i = 0; i < upgradeNodes.Count; i++)
            {
                if (!upgradeNodes[i].IsOwned())
                {
                    pickedUpgradeNodeIndex = i;
                    break;
                }
                pickedUpgradeNodeIndex = i;
            }
            nextUpgradeIndex = pickedUpgradeNodeIndex;
        }
        else
        {
            //open from the index
            nextUpgradeIndex = currentUpgradeIndex;
        }

        // Must come first: the highlight, scroll buttons, model check and refreshes all read the
        // fields this call fills.
        SetCurrentUpgradeNode(moduleType, nextUpgradeIndex);

        HighlightModuleButton(moduleType);

        //update scroll buttons activation
        UpdateScrollButtonVisibility();

        // Hides the model camera object when the node has no model path set.
        if (string.IsNullOrEmpty(mCurrentModuleUpgradeNode.modelPath))
        {
            _modelCamera.gameObject.SetActive(false);
        }

        RefreshUpgradeNodeDetails();
    }

    /// <summary>
    /// Next is hidden or shown, while the other buttons stay visible and only have their colliders
    /// switched, so they remain on screen but ignore taps.
    /// </summary>
    public void EnableDisableButtonsForTutorial(bool enable)
    {
        buttonNext.gameObject.SetActive(enable);
        buttonPrevious.collider.enabled = enable;
        buttonPerkInfo.collider.enabled = enable;
        buttonBarracks.collider.enabled = enable;
        buttonFortifications.collider.enabled = enable;
        buttonVault.collider.enabled = enable;
    }

    /// <summary>
    /// RefreshButtons runs after RefreshCollectableInfo on purpose: for a running timer it hides
    /// the plasma and requirement areas that RefreshCollectableInfo has just turned on.
    /// </summary>
    private void RefreshUpgradeNodeDetails()
    {
        HdDebug.Assert(mCurrentModuleUpgradeNode != null, "dependencies should be set before we are here");
        RefreshIconTexture();
        RefreshPerksInfo();
        RefreshCollectableInfo();
        RefreshStats();

        RefreshButtons();
    }

    private void RefreshIconTexture()
    {
        if (mCurrentModuleUpgradeNode != null)
        {
            // Each refresh instantiates a fresh copy of the module's model object, the same one
            // for every node of the module, and hands it to baseModuleUi together with the current
            // base tier.
            var model = Instantiate(mCurrentModuleData.GetModelObject()) as GameObject;
            model.SetActive(true); 
            baseModuleUi.SetModel(model, baseModelParent.gameObject, null);
            baseModuleUi.SetBaseTier(Main.Instance.PlayerInfo.baseDefenseUpgrades.GetCurrentBaseLevel());
        }
    }

    private void RefreshPerksInfo()
    {
        // Only the first global perk of the node is shown; a node without global perks hides the
        // whole perk area.
        if (mCurrentModuleUpgradeNode != null && mCurrentModuleUpgradeNode.GlobalPerks.Count() > 0)
        {
            perksNode.SetActive(true);

            PerkPropsTableData perkData =
                Main.Instance.perkManager.GetPerkPropData(mCurrentModuleUpgradeNode.GlobalPerks[0]);


            if (perkData != null)
            {
                // The title text changes between owned and not-yet-owned wording, while the perk
                // name and description stay the same.
                if (mCurrentModuleUpgradeNode.IsOwned())
                {
                    PerkTitle.text = HdLocalizationManager.Instance.Localize( "loc_build_to_unlocked_perk");
                }
                else
                {
                    PerkTitle.text = HdLocalizationManager.Instance.Localize("loc_build_to_unlock");
                }

                unlockPerkName.text = HdLocalizationManager.Instance.Localize(perkData.title);
                // The perk's stat is cast to int before formatting, which truncates: 12.7 shows as
                // 12.
                unlockPerkDetails.text = string.Format(HdLocalizationManager.Instance.Localize(perkData.largeDesc),
                    (int) Main.Instance.perkManager.GetStatOfUpdate(perkData));
            }
            else
            {
                unlockPerkName.text = "Not set";
                unlockPerkDetails.text = "Not set";
            }
        }
        else
        {
            perksNode.SetActive(false);
        }
    }

    /// <summary>
    /// SetActive is called only when the active state actually changes; a button being hidden keeps
    /// its previous disabled flag and style untouched.
    /// </summary>
    private void SetButtonState(UIMainButton button, bool active, bool enable)
    {
        if (button.gameObject.activeSelf != active)
        {
            button.gameObject.SetActive(active);
        }
        if (active)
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
    }

    /// <summary>
    /// Sets the prices, then picks one of four layouts: buyable and idle shows the enabled RP
    /// button; buyable with a running timer shows the hard currency finish button, its price and
    /// the timer; not buyable and not owned shows a disabled RP button and the locked group; owned
    /// hides both buttons and shows the accomplished group.
    /// </summary>
    private void RefreshButtons()
    {
        bool isUpdatingNode =
            Main.Instance.PlayerInfo.baseDefenseUpgrades.IsUpdating(mCurrentModuleUpgradeNode.id);
        if (isUpdatingNode)
        {
            // Same price rule as Update, here from the remaining time in seconds, so the label is
            // right before the first frame runs.
            mCostOfUpgradeHC = HdUtils.GetInstantHCforTime(
                Main.Instance.PlayerInfo.baseDefenseUpgrades.GetUpgradeTimeRemaining(mCurrentModuleUpgradeNode.id));
        }
        else
        {

            //calculate the converted currency values
            mCostOfUpgradeHC = mCurrentModuleUpgradeNode.hardCurrency;
            mCostOfUpgradeRp = mCurrentModuleUpgradeNode.thirdCurrency;
        }

        // Every optional group is switched off before the branches, so only the group matching the
        // chosen layout is visible afterwards.
        m_AccomplishedGroup.SetActive(false);
        m_LockedGroup.SetActive(false);
        UIUtil.SetActive(unlockNextTierMessageTxt, false);
        if (buttonNextAnimation != null)
        {
            buttonNextAnimation.Stop();
        }

        if (mCurrentModuleUpgradeNode.CanBeBought())
        {

            // A node being offered for purchase is expected to carry a non-zero hard currency or
            // RP price.
            HdDebug.Assert(mCostOfUpgradeHC > 0 || mCostOfUpgradeRp > 0,
                "the HC and RP of the item are zero. upgradenodeID : " + mCurrentModuleUpgradeNode.id);
            if (!isUpdatingNode)
            {
                upgradeTimer.gameObject.SetActive(false);
                SetButtonState(buttonUpgradeHardCurrency, false, false);
                SetButtonState(buttonUpgradeThirdCurrency, true, true);
            }
            else
            {
                SetButtonState(buttonUpgradeHardCurrency, true, true);
                SetButtonState(buttonUpgradeThirdCurrency, false, false);
                buttonUpgradeHardCurrency.label1.text = UIUtil.FormatHcCurrencyString(mCostOfUpgradeHC, true);
                upgradeTimer.gameObject.SetActive(true);
                plasmaNode.SetActive(false);
                requirementsNode.SetActive(false);
            }
        }
        else
        {
            upgradeTimer.gameObject.SetActive(false);

            //if not owned
            if (!mCurrentModuleUpgradeNode.IsOwned())
            {
                SetButtonState(buttonUpgradeHardCurrency, false, false);
                SetButtonState(buttonUpgradeThirdCurrency, true, false);
                m_LockedGroup.SetActive(true);
            }
            else
            {
                SetButtonState(buttonUpgradeHardCurrency, false, false);
                SetButtonState(buttonUpgradeThirdCurrency, false, false);
                plasmaNode.SetActive(false);
                requirementsNode.SetActive(false);
                m_AccomplishedGroup.SetActive(true);

                // On the last node of a fully owned module, the next-tier message appears only
                // while the base is below its maximum level; at base level 2 of 3 it is formatted
                // with 3.
                if (mCurrentModuleUpgradeNode.NextUpgradeNode == null)
            {
                int currentBaseTier = Main.Instance.PlayerInfo.baseDefenseUpgrades.GetCurrentBaseLevel();
                if (currentBaseTier < Main.Instance.PlayerInfo.baseDefenseUpgrades.BaseDefenseMaxBaseLevel)
                {
                    UIUtil.SetActive(unlockNextTierMessageTxt, true);
                    unlockNextTierMessageTxt.text = string.Format(HdLocalizationManager.Instance.Localize("loc_unlock_next_tier")
                        , currentBaseTier+1);
                }
            }
            }
            
        }


        // The stars reflect the module's current upgrade level for the base level, not the node
        // being browsed.
        m_starRating.SetStarRating(true,
            mCurrentModuleData.GetCurrentUpgradeLevel(Main.Instance.PlayerInfo.baseDefenseUpgrades.GetCurrentBaseLevel()),
            true);
    }

    /// <summary>
    /// Both areas are hidden first and turned back on only for what the node actually has.
    /// </summary>
    private void RefreshCollectableInfo()
    {
        requirementsNode.SetActive(false);
        plasmaNode.SetActive(false);

        // An out-of-range index is only logged; the method still goes on using the stored node.
        if (mcurrentUpgradeIndex < 0 ||
            Main.Instance.Data.baseDefenseModuleUpgrades.Count <= mcurrentUpgradeIndex)
        {
            Debug.LogError(" invalid index (" + mcurrentUpgradeIndex + ")for referenceing the upgrades ");
        }

        BaseDefenseUpgradeNode upgradeNode = mCurrentModuleUpgradeNode;
        if (upgradeNode != null)
        {
            plasmaNode.SetActive(true);
            // The RP price is wrapped in the RP colour tag and closed with "[-]", which ends an
            // NGUI colour block.
            plasmaRequirement.text = string.Format("{0}{1}[-]", UIUtil.ToNGUIString(UIUtil.RpColor), upgradeNode.thirdCurrency);
            if (upgradeNode.Requirements.Count > 0)
            {
                requirementsNode.SetActive(true);
                BaseDefenseUpgradeNode.CollectableRequirement requirements = upgradeNode.Requirements[0];
                // Placeholder values that are replaced straight away from the first requirement.
                int requirednCollectable = 99999;
                int currentCount = 0;
                string requiredCollectableID = string.Empty;
                requiredCollectableID = requirements.collectableID;
                requirednCollectable = requirements.collectableNeededValue;
                HdDebug.Assert(!string.IsNullOrEmpty(requiredCollectableID), " Collectable not found for collectable ID:" + requiredCollectableID);
                //get collectable data currency
                currentCount = Main.Instance.PlayerInfo.collectables.GetCollectableCount(requiredCollectableID);
                if (upgradeNode.IsOwned())
                {
                    collectableCount.text = HdLocalizationManager.Instance.Localize("loc_upgradeDone") ;
                }
                else
                {
                    // Shows held and needed counts, for example 7 and 10 give "7[ffff00]/10", with
                    // the slash and the needed count drawn in yellow.
                    collectableCount.text = currentCount + "[ffff00]/" + requirednCollectable;
                }

                CollectableShopItem item =
                    Main.Instance.ShopData.GetCollectableShopItemByCollectable(requiredCollectableID);
                if (item != null)
                {
                    // If no shop item exists for the collectable, only an error is logged and the
                    // previous collectable data and texture stay in place.
                    mCurrentCollectableData = item.GetCollectableData();
                    ItemTextureDownload.SetTexture(item, collectableTexture, Util.GetParent(collectableTexture.gameObject), true);
                    collectableDetails.text =  HdLocalizationManager.Instance.Localize( mCurrentCollectableData.title);
                }
                else
                {
                    Debug.LogError("CollectableItem not defined for : " + requiredCollectableID);
                }
            }
            else
            {
                // Cleared so the requirements popup cannot show texts from another node.
                mCurrentCollectableData = null;
                requirementsNode.SetActive(false);
            }
        }
        else
        {
            Debug.LogError("upgradeNode is null at index : " + mcurrentUpgradeIndex);
        }
    }

    /// <summary>
    /// Assert-only check: every global perk of the node must be marked global in its data, and
    /// every invasion perk must not be.
    /// </summary>
    private void CheckNodePerksPersistance()
    {
        bool expectedStatsValueForPerks = true;
        string[] perkIDs = mCurrentModuleUpgradeNode.GlobalPerks;
        if (perkIDs != null && perkIDs.Length > 0)
        {
            for (int i = 0; i < perkIDs.Length; i++)
            {
                PerkPropsTableData perkData =
                    Main.Instance.perkManager.GetPerkPropData(perkIDs[i]);
                HdDebug.Assert(perkData != null && perkData.IsGlobalPerk == expectedStatsValueForPerks,
                    " Perk persistance check failed. Please check perk's global/Stats fields");
            }
        }

        perkIDs = mCurrentModuleUpgradeNode.InvasionPerks;
        if (perkIDs != null && perkIDs.Length > 0)
        {
            for (int i = 0; i < perkIDs.Length; i++)
            {
                PerkPropsTableData perkData =
                    Main.Instance.perkManager.GetPerkPropData(perkIDs[i]);
                HdDebug.Assert(perkData != null && perkData.IsGlobalPerk != expectedStatsValueForPerks,
                    " Perk persistance check failed. Please check perk's global/Stats fields");
            }
        }
    }

    /// <summary>
    /// Modules other than the three listed keep the placeholder names and the 0, 150 and 999
    /// values. Each bar shows the current value, the value after buying up to the shown node, and
    /// the configured maximum.
    /// </summary>
    private void RefreshStats()
    {
        string stat1Name = "stat1 for " + _moduleType;
        float currentValue = 0f;
        float upgradeValue = 150f;
        float maxValue = 999f;

        string stat2Name = "stat1 for " + _moduleType;
        float stat2CurrentValue = 0f;
        float stat2UpgradeValue = 150f;
        float stat2MaxValue = 999f;
        CheckNodePerksPersistance();
        // Vault shows supply limit and fill rate, barracks squad mate damage and health, and
        // fortification cover point and turret health.
        if (mCurrentModuleData.ModuleType == BaseDefenseModuleData.eModuleType.VAULT)
        {
            GetPerkStatValues(ref currentValue, ref upgradeValue, ref stat1Name,
                PerkPropsTableData.ePerkTypes.CURRENCY_3C_SUPPLY_LIMIT, mCurrentModuleUpgradeNode, mCurrentModuleData);
            maxValue = Main.Instance.Data.common.perk3CVaultMax;

            GetPerkStatValues(ref stat2CurrentValue, ref stat2UpgradeValue, ref stat2Name,
                PerkPropsTableData.ePerkTypes.CURRENCY_3C_SUPPLY_FILL_RATE, mCurrentModuleUpgradeNode, mCurrentModuleData);
            stat2MaxValue = Main.Instance.Data.common.perk3CVaultRefillMax;
        }
        else if (mCurrentModuleData.ModuleType == BaseDefenseModuleData.eModuleType.BARRACKS)
        {
            GetPerkStatValues(ref currentValue, ref upgradeValue, ref stat1Name, PerkPropsTableData.ePerkTypes.SQUAD_MATE_DAMAGE,
                mCurrentModuleUpgradeNode, mCurrentModuleData);
            maxValue = Main.Instance.Data.common.perkDamageMaxPercentage;

            GetPerkStatValues(ref stat2CurrentValue, ref stat2UpgradeValue, ref stat2Name,
                PerkPropsTableData.ePerkTypes.SQUAD_MATE_HEALTH, mCurrentModuleUpgradeNode, mCurrentModuleData);
            stat2MaxValue = Main.Instance.Data.common.perkSquadmateHealthMax;
        }
        else if (mCurrentModuleData.ModuleType == BaseDefenseModuleData.eModuleType.FORTIFICATION)
        {
            GetPerkStatValues(ref currentValue, ref upgradeValue, ref stat1Name, PerkPropsTableData.ePerkTypes.COVER_POINT_HP,
                mCurrentModuleUpgradeNode, mCurrentModuleData);
            maxValue = Main.Instance.Data.common.perkCoverPointHealthMax;

            GetPerkStatValues(ref stat2CurrentValue, ref stat2UpgradeValue, ref stat2Name,
                PerkPropsTableData.ePerkTypes.TURRET_HP, mCurrentModuleUpgradeNode, mCurrentModuleData);
            stat2MaxValue = Main.Instance.Data.common.perkTurretHealthMax;
        }

        // The previewed value after upgrade must not exceed the configured maximum for that stat.
        HdDebug.Assert(currentValue + upgradeValue <= maxValue,
            "The perk's max value is crossing the max value defined in common.xml. please check");
        HdDebug.Assert(stat2CurrentValue + stat2UpgradeValue <= stat2MaxValue,
            "The perk's max value is crossing the max value defined in common.xml. please check");
        stat1.SetInfo(stat1Name, currentValue, currentValue + upgradeValue, maxValue,
            StatsInfoElement.Mode.Override, false);
        stat2.SetInfo(stat2Name, stat2CurrentValue, stat2CurrentValue + stat2UpgradeValue,
            stat2MaxValue, StatsInfoElement.Mode.Override, false);
    }

    /// <summary>
    /// Writes three results through ref: the current stat, the total gain still to come and the
    /// perk's display title.
    /// </summary>
    private void GetPerkStatValues(ref float currentValue, ref float upgradeValue, ref string name,
        PerkPropsTableData.ePerkTypes perkType, BaseDefenseUpgradeNode node, BaseDefenseModuleData moduleData)
    {
        bool statsValueExpected = true;
        //get the curret stat value for the perk type.
        currentValue = Main.Instance.perkManager.GetStat(perkType);

        IPerk perk = Main.Instance.perkManager.GetPerk(perkType, false);
        HdDebug.Assert(perk != null, "Perk stats are not found for perk type: " + perkType.ToString());

        name = perk.GetTitleName();
        //if upgrade purchased /equipped by player, no change for him.
        if (node.IsOwned())
        {
            upgradeValue = 0f;
        }
        else
        {
            //Find out the aggregate of perk improvement of remaining nodes on the path.
            List<BaseDefenseUpgradeNode> allNodes =
                moduleData.GetUpgradeNodes(Main.Instance.PlayerInfo.baseDefenseUpgrades.GetCurrentBaseLevel());
            HdDebug.Assert(
                allNodes != null && allNodes.Contains(node) == statsValueExpected);
            float remainingUpgrade = 0.0f;
            // Adds the stat of each unowned node from the start of the list up to and including
            // the target, taken from their invasion perks. With node 0 owned, node 1 giving +10
            // and node 2 the target giving +15, the gain is 25, and a later node 3 is not counted.
            for (int i = 0; i < allNodes.Count; i++)
            {
                if (!allNodes[i].IsOwned())
                {
                    //Only unowned nodes matters. That means the current node and also the future ones
                    PerkPropsTableData perkData = GetPerkDataForPerkType(allNodes[i].InvasionPerks, perkType);
                    if (perkData != null)
                    {
                        remainingUpgrade += Main.Instance.perkManager.GetStatOfUpdate(perkData);
                    }
                }
                //break from search when reached the current upgrade node.
                if (node == allNodes[i])
                {
                    break;
                }
            }
            upgradeValue = remainingUpgrade;
        }
    }


    /// <summary>
    /// Returns the first perk in the list whose type matches, or null when none does.
    /// </summary>
    private PerkPropsTableData GetPerkDataForPerkType(string[] perkIDs, PerkPropsTableData.ePerkTypes type)
    {
        for (int i = 0; i < perkIDs.Length; i++)
        {
            PerkPropsTableData statData = Main.Instance.Data.perkPropsTableData[perkIDs[i]];
            if (statData.PerkType == type)
            {
                return statData;
            }
        }
        return null;
    }

    /// <summary>
    /// Indexes the node list directly, so the index must lie within the list for the current base
    /// level.
    /// </summary>
    private void SetCurrentUpgradeNode(BaseDefenseModuleData.eModuleType type, int upgradeNodeIndex)
    {
        BaseDefenseModuleData mModuleData = Main.Instance.Data.GetBaseDefenseModule(type);
        HdDebug.Assert(mModuleData != null, " Module type not found in base defense modules :" + type);
        mCurrentModuleData = mModuleData;
        mcurrentUpgradeIndex = upgradeNodeIndex;
        //get current upgrade node and check if needs upgrade
        mCurrentModuleUpgradeNodes =
            mCurrentModuleData.GetUpgradeNodes(Main.Instance.PlayerInfo.baseDefenseUpgrades.GetCurrentBaseLevel());
        // The node list depends on the current base level, so the same index can point at a
        // different node after the base level changes.
        mCurrentModuleUpgradeNode = mCurrentModuleUpgradeNodes[mcurrentUpgradeIndex];
        HdDebug.Assert(mCurrentModuleUpgradeNode != null,
            "Current upgrade node is unavailable for upgrade node index:" + upgradeNodeIndex);

        upgradeTitle.text = string.Format("{0} {1}", HdLocalizationManager.Instance.Localize(mCurrentModuleData.moduleName), HdLocalizationManager.Instance.Localize("loc_upgrade"));
        //even if its 1st upgrade, currentnode will say level-0. so we should not substract 1.        
        _maxUpgradeIndex = mCurrentModuleUpgradeNodes.Count;
        // The index is shown one-based: index 2 of 5 nodes reads as level 3 of 5, with the number
        // and the total in their own colours.
        levelLabel.text = string.Format("{0} [ffb900]{1}[-] [ffffff]{2} {3}[-]", localizedLevel, mcurrentUpgradeIndex + 1, localizedOf, _maxUpgradeIndex);
    }

    /// <summary>
    /// Every requirement must be met; a null node or a null requirement list counts as met.
    /// </summary>
    private bool DoesNodeMeetRequirements(BaseDefenseUpgradeNode node)
    {
        if (node != null)
        {
            List<BaseDefenseUpgradeNode.CollectableRequirement> requirements = node.Requirements;
            if (requirements != null)
            {
                for (int i = 0; i < requirements.Count; i++)
                {
                    if (Main.Instance.PlayerInfo.collectables.GetCollectableCount(requirements[i].collectableID) <
                        requirements[i].collectableNeededValue)
                    {
                        return false;
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Takes the full needed amount of every listed collectable; callers run
    /// DoesNodeMeetRequirements first, so the counts were checked before this runs.
    /// </summary>
    private void DeductCollectables(BaseDefenseUpgradeNode node, string strSourceType, string strSourceName)
    {
        if (node != null)
        {
            List<BaseDefenseUpgradeNode.CollectableRequirement> requirements = node.Requirements;
            if (requirements != null)
            {
                for (int i = 0; i < requirements.Count; i++)
                {
                    Main.Instance.PlayerInfo.collectables.DeductCollectable(
                        requirements[i].collectableID, strSourceType, strSourceName, requirements[i].collectableNeededValue);
                }
            }
        }
    }

    /// <summary>
    /// Shows the energy bar again whenever the object is re-enabled after a first activation.
    /// </summary>
    void OnEnable()
    {
        if (_homeoverlayCached != null)
        {
            _homeoverlayCached.SetVisibilityOfFuryEnergyBar(true);
        }
    }
    /// <summary>
    /// Hides the energy bar when the screen is disabled, mirroring OnEnable.
    /// </summary>
    private void OnDisable()
    {
        if (_homeoverlayCached != null)
        {
            _homeoverlayCached.SetVisibilityOfFuryEnergyBar(false);
        }
    }
    /// <summary>
    /// Loads the given shop item's texture into upgradeTexture through the same downloader used for
    /// the collectable icon.
    /// </summary>
    private void SetUpgradeTexture(BaseShopItem item)
    {
        ItemTextureDownload.SetTexture(item, upgradeTexture, Util.GetParent(upgradeTexture.gameObject), true);
    }


}
