/*
 * Represents one node of a weapon upgrade tree: it works out the node's state from saved upgrades
 * and tree data, draws it, shows a countdown while upgrading and handles purchases. Init stores
 * the node data and weapon entity, then UpdateState picks a State and hands it to SetVisual, which
 * chooses the breakthrough or common layout. Buy is the purchase entry point. It starts a timed or
 * instant upgrade when affordable, otherwise opens a tutorial or currency popup, and it completes
 * an Upgrading node with hard currency. Afterwards it saves, recomputes state and refreshes the
 * UpgradeScreen when no popup is open. Update polls the saved upgrade each frame for the timer
 * text.
 */
using System;
using System.Linq;


using UnityEngine;
using Zenmetor;

public class UpgradeTreeNode : MonoBehaviour 
{
    /// <summary>
    /// UpdateState sets Upgrading or Upgraded from the saved upgrade record. It sets Selected only
    /// for node "0" of a tree with nothing researched.
    /// </summary>
    public enum State {Locked, Available, Selected, Upgrading, Upgraded}
    public UISprite mTopGlow;
    public UISprite mBottomGlow;
    public UISprite mOutline;

    /// <summary>
    /// The common layout uses this as the starting face colour before the per-state overrides.
    /// </summary>
    [SerializeField]
    private Color mLocked;

    [SerializeField]
    private Color mAvailable;

    [SerializeField]
    private Color mSelected;

    /// <summary>
    /// Colour for the face, outline and icon of an upgraded common node.
    /// </summary>
    [SerializeField]
    private Color mPurchased;

    public UIImageButton mButton;

    /// <summary>
    /// Prefab cloned by PlayUnlockEffect under PurchaseFxRoot.
    /// </summary>
    [SerializeField]
    private GameObject PurchaseFx = null;

    [SerializeField]
    private GameObject PurchaseFxRoot = null;
    /// <summary>
    /// Holds the current clone, so a new unlock destroys the previous one first.
    /// </summary>
    private GameObject PurchaseFxObj = null;

    public GameObject mLeftAnchor;
    public GameObject mRightAnchor;
    /// <summary>
    /// Chooses both the visual layout and the availability rule used in UpdateState.
    /// </summary>
    public bool IsBreakthroughNode = false;

    private string mUpgradeNodeID;

    private UpgradeTreeData.NodeData mNodeData;

    private string mWeaponEntity;

    private UILabel mTimer;

    private UISprite mTimerBG;

    public State currentState;

    private void Awake()
    {
        // Both named children must exist, because the results of the lookup are used directly.
        mTimer = Util.FindChildInHierarchy(this, "Timer").GetComponent<UILabel>();
        mTimerBG = Util.FindChildInHierarchy(this, "TimerBG").GetComponent<UISprite>();
        mButton.AndroidFix(0.05f);//android fix
        mButton.AndroidTarget(gameObject);
    }

    public UIImageButton Button
    {
        get { return mButton; }
    }

    public string UpgradeNodeID
    {
        get { return mUpgradeNodeID; }
        set { mUpgradeNodeID = value; }
    }

    public UpgradeTreeData.NodeData NodeData
    {
        get { return mNodeData; }
        set { mNodeData = value; }
    }

    public string WeaponEntityId
    {
        get { return mWeaponEntity; }
        set { mWeaponEntity = value; }
    }

    /// <summary>
    /// Both fields are set before UpdateState because it reads them.
    /// </summary>
    public void Init(UpgradeTreeData.NodeData node, string entity)
    {
        mWeaponEntity = entity;
        mNodeData = node;
        UpdateState();
    }

    /// <summary>
    /// Returns 0 for a completed upgrade. Otherwise it converts the remaining seconds to hard
    /// currency through HdUtils, and if that conversion throws it asserts and returns int.MaxValue
    /// as the cost.
    /// </summary>
    public int GetInstantUpgradeHCCost()
    {
        var node = Main.Instance.PlayerInfo.upgrades.GetUpgrade(WeaponEntityId, NodeData);
        if (node.completed)
            return 0;

        double secondsLeft;
        var timeToComplete = node.GetUpgradeTimeLeft();
        secondsLeft = timeToComplete.TotalSeconds;
        try
        {
            return HdUtils.GetInstantHCforTime(secondsLeft);
        }
        catch (Exception ex)
        {
            HdDebug.Assert(false, "This is not right time !!! " + secondsLeft.ToString() + " \nException :\n" + ex.ToString());
            return int.MaxValue;
        }
    }

    /// <summary>
    /// Destroys any earlier clone so that at most one effect from this node exists. The new clone
    /// is activated and then parented under PurchaseFxRoot.
    /// </summary>
    private void PlayUnlockEffect()
    {
        if (PurchaseFxObj != null)
        {
            Destroy(PurchaseFxObj);
        }

        PurchaseFxObj = Instantiate(PurchaseFx) as GameObject;
        PurchaseFxObj.SetActive(true);

        PurchaseFxObj.SetParentAndReset(PurchaseFxRoot);
    }

    /// <summary>
    /// Finds the children by name on every call. The local mTopGlow, mBottomGlow and mButton shadow
    /// the fields, so the found children are the ones changed. The check mark shows when this
    /// node's upgrade is completed for the weapon.
    /// </summary>
    private void SetCommonUpgradeNodeVisual(State state)
    {
        var nodeOutline = Util.FindChildInHierarchy(this, "Border").GetComponent<UISprite>();
        var Icon = Util.FindChildInHierarchy(this, "Icon").GetComponent<UISprite>();
        var nodeFace = Util.FindChildInHierarchy(this, "BG").GetComponent<UISprite>();
        var CheckMark = Util.FindChildInHierarchy(this, "CheckMark");
        var mTopGlow = Util.FindChildInHierarchy(this, "TopGlow").GetComponent<UISprite>();
        var mBottomGlow = Util.FindChildInHierarchy(this, "BottomGlow").GetComponent<UISprite>();
        var mButton = Util.FindChildInHierarchy(this, "Button").GetComponent<UIImageButton>();

        var treeData = mNodeData as UpgradeTreeData.WeaponNodeData;

        if (treeData.IsCompleted(WeaponEntityId))
        {
            CheckMark.SetActive(true);
        }
        else
        {
            CheckMark.SetActive(false);
        }
        if (treeData != null)
        {
            Icon.spriteName = treeData.image;

            Icon.MakePixelPerfect();

        }
        // For Locked and Upgrading, none of the chain below matches unless currentState is
        // Upgraded. Those cases keep the colours set here and in the Locked block, and the log
        // line runs.
        nodeFace.color = mLocked;
        if (state == State.Locked)
        {
            mTopGlow.SetActive(false);
            mBottomGlow.SetActive(false);

            // A locked node can't be pressed, and its glows are hidden.
            mButton.isEnabled = false;
            nodeOutline.color = new Color(68.0f / 255, 68.0f / 255, 68.0f / 255);
            Icon.color = new Color(68.0f / 255, 68.0f / 255, 68.0f / 255);
            nodeFace.color = new Color(10.0f / 255, 10.0f / 255, 10.0f / 255, 25.5f / 255);
        }
        else
        {
            mTopGlow.SetActive(true);
            mBottomGlow.SetActive(true);
            mButton.isEnabled = true;
        }
        if (state == State.Available)
        {
            nodeOutline.color = new Color(80.0f / 255, 141.0f / 255, 1);
            nodeFace.color = new Color(10.0f / 255, 10.0f / 255, 10.0f / 255, 100.0f / 255);
            mTopGlow.color = mBottomGlow.color = nodeOutline.color;
            // The glows take the outline's tint at half alpha.
            mTopGlow.alpha = mBottomGlow.alpha = 0.5f;
            Icon.color = Color.white;
        }
        else if (state == State.Selected)
        {
            nodeOutline.color = new Color(80.0f / 255, 253.0f / 255, 219.0f / 255);
            nodeFace.color = new Color(10.0f / 255, 10.0f / 255, 10.0f / 255, 40.0f / 255);
            mTopGlow.color = mBottomGlow.color = nodeOutline.color;
            mTopGlow.alpha = mBottomGlow.alpha = 0.5f;
        }
        else if (currentState == State.Upgraded)
        {
            mTopGlow.SetActive(false);
            mBottomGlow.SetActive(false);
            nodeFace.color = mPurchased;
            nodeOutline.color = mPurchased;
            // Alpha is set after the colour because assigning a Color also writes its alpha.
            nodeOutline.alpha = 180 / 255.0f;
            nodeFace.alpha = 40 / 255.0f;            
            Icon.color = mPurchased;
        }
        else
        {
                Debug.Log(" InValid State");
        }
    }

    /// <summary>
    /// Takes a state but branches on currentState throughout. The brackets follow the outline
    /// colour in each matched state. When locked, the side glows and icon drop to half alpha, and
    /// any other state restores them to full.
    /// </summary>
    private void SetBreakthroghtNodeVisual(State state)
    {

        var nodeOutline = Util.FindChildInHierarchy(this, "Border").GetComponent<UISprite>();
        var Icon = Util.FindChildInHierarchy(this, "Icon").GetComponent<UISprite>();
        var CheckMark = Util.FindChildInHierarchy(this, "CheckMark");

        var nodeFace = Util.FindChildInHierarchy(this, "BG").GetComponent<UISprite>();

        var mTopGlow = Util.FindChildInHierarchy(this, "TopGlow").GetComponent<UISprite>();
        var mBottomGlow = Util.FindChildInHierarchy(this, "BottomGlow").GetComponent<UISprite>();
        var mLeftSideGlow = Util.FindChildInHierarchy(this, "LeftSideGlow").GetComponent<UISprite>();
        var mRightSideGlow = Util.FindChildInHierarchy(this, "RightSideGlow").GetComponent<UISprite>();

        var mLeftGlow = Util.FindChildInHierarchy(this, "LeftGlow").GetComponent<UISprite>();
        var mRightGlow = Util.FindChildInHierarchy(this, "RightGlow").GetComponent<UISprite>();

        var mTopBracket = Util.FindChildInHierarchy(this, "BracketTop").GetComponent<UISprite>();
        var mBottomBracket = Util.FindChildInHierarchy(this, "BracketDown").GetComponent<UISprite>();

        var upgradeNodeData = mNodeData as UpgradeTreeData.WeaponNodeData;

        if (upgradeNodeData != null)
        {
            Icon.spriteName = upgradeNodeData.image;
            Icon.MakePixelPerfect();
        }
        if (upgradeNodeData.IsCompleted(WeaponEntityId))
        {
            CheckMark.SetActive(true);
        }
        else
        {
            CheckMark.SetActive(false);
        }


        if (currentState == State.Locked)
        {
            mTopGlow.SetActive(false);
            mBottomGlow.SetActive(false);
            mLeftGlow.SetActive(false);
            mRightGlow.SetActive(false);
            Icon.alpha = 0.5f;
            mLeftSideGlow.alpha = 0.5f;
            mRightSideGlow.alpha = 0.5f;

            nodeOutline.color = new Color(68.0f / 255, 68.0f / 255, 68.0f / 255);
            Icon.color = new Color(68.0f / 255, 68.0f / 255, 68.0f / 255);

            mTopBracket.color = mBottomBracket.color = nodeOutline.color;
            nodeFace.color = new Color(10.0f / 255, 10.0f / 255, 10.0f / 255, 25.5f / 255);
        }
        else
        {
            Icon.alpha = 1;
            mLeftSideGlow.alpha = 1;
            mRightSideGlow.alpha = 1;
        }
        if (currentState == State.Available)
        {
            // Available hides all four glows. Selected leaves their active flags as earlier calls
            // set them.
            mTopGlow.SetActive(false);
            mBottomGlow.SetActive(false);
            mLeftGlow.SetActive(false);
            mRightGlow.SetActive(false);
            nodeOutline.color = new Color(80.0f / 255, 141.0f / 255, 1);
            Icon.color = Color.white;
            nodeFace.color = new Color(10.0f / 255, 10.0f / 255, 10.0f / 255, 25.5f / 255);
            mTopBracket.color = mBottomBracket.color = nodeOutline.color;
        }
        else if (currentState == State.Selected)
        {
            nodeOutline.color = new Color(80.0f / 255, 253.0f / 255, 219.0f / 255);
            nodeFace.color = new Color(10.0f / 255, 10.0f / 255, 10.0f / 255, 25.5f / 255);
            mTopBracket.color = mBottomBracket.color = nodeOutline.color;
        }
        else if (currentState == State.Upgraded)
        {
            // Upgraded hides only the top and bottom glows, and the left and right glows keep
            // their earlier flags.
            mTopGlow.SetActive(false);
            mBottomGlow.SetActive(false);
            nodeOutline.color = new Color(80.0f / 255, 253.0f / 255, 219.0f / 255);
            Icon.color = new Color(80.0f / 255, 253.0f / 255, 219.0f / 255);
            nodeFace.color = new Color(80.0f / 255, 253.0f / 255, 219.0f / 255, 40 / 255.0f);
            mTopBracket.color = mBottomBracket.color = nodeOutline.color;
        }
        else
        {
            Debug.Log(" InValid State");
        }
        Icon.MakePixelPerfect();
    }

    /// <summary>
    /// Redraws from the stored state without recomputing it.
    /// </summary>
    public void SetCurrentStateVisual()
    {
        SetVisual(currentState);
    }

    public void SetVisual(State state)
    {
        if (IsBreakthroughNode)
        {
            SetBreakthroghtNodeVisual(state);
        }
        else
        {
            SetCommonUpgradeNodeVisual(state);
        }
    }

    /// <summary>
    /// Returns true when the tree lookup yields null or when every node in the group is completed,
    /// including when the group is empty.
    /// </summary>
    private bool IsGroupCompleted(string treeId, int groupId)
    {
        var nodesInTree = Main.Instance.Data.nodesList[treeId];
        if (nodesInTree == null)
            return true;
        var groupInTree = nodesInTree.Where(m=>m.group == groupId).ToList();
        if (groupInTree == null) return true;

        for (int i = 0; i < groupInTree.Count; i++)
        {
            if (!groupInTree[i].IsCompleted(treeId))
            {
                return false;
            }
        }

        return true;
    }
    /// <summary>
    /// While Upgrading, shows the timer background and writes the time left each frame. For
    /// example, 1 h 5 min 9 s shows as "01:05:09". Once the record stops upgrading, the last text
    /// stays until UpdateState moves the node to another state. Every other state clears the text
    /// and hides the background.
    /// </summary>
    void Update()
    {
        if (currentState == State.Upgrading)
        {
            var upgrade = Main.Instance.PlayerInfo.upgrades.GetUpgrade(WeaponEntityId, NodeData);
            if (upgrade != null)
            {
                if (upgrade.IsUpgrading())
                {
                    if (!mTimerBG.gameObject.activeSelf)
                    {
                        mTimerBG.gameObject.SetActive(true);
                    }
                    var timeLeft = upgrade.GetUpgradeTimeLeft();
                    mTimer.text = string.Format("{0}:{1}:{2}", timeLeft.Hours.ToString("00"),
                        timeLeft.Minutes.ToString("00"), timeLeft.Seconds.ToString("00"));  
                }
            }
        }
        else
        {
            mTimer.text = string.Empty;
            if (mTimerBG.gameObject.activeSelf)
            {
                mTimerBG.gameObject.SetActive(false);
            }
        }

    }

    public void UpdateState()
    {
        // Zero means nothing in this weapon's tree has been researched yet.
        var maxItemBeenResearched = Main.Instance.PlayerInfo.upgrades.GetMaxItemNumberOfUpgradeTree(mWeaponEntity);
        var nodesList = Main.Instance.Data.nodesList[mNodeData.treeId];
        if (nodesList == null)
        {
            // If the tree has no entry, the list is built from all nodes that share this tree id.
            nodesList = Main.Instance.Data.nodes.Values.Where(m => m.treeId == mNodeData.treeId).ToList();
        }

        if (maxItemBeenResearched == 0)
        {
            //node is based new tree
            if (mNodeData.nodeId == "0")
            {
                // The active screen is cast to UpgradeScreen without a check, so this path expects
                // that screen to be open.
                currentState = State.Selected;
                (Main.Instance.Nui.screen as UpgradeScreen).SelectNode(this);
            }
            else if (mNodeData.group == 0)
            {
                // On a tree with nothing researched, group 0 is open and every other node is
                // locked.
                currentState = State.Available;
            }
            else
            {
                currentState = State.Locked;
            }

            SetVisual(currentState);
            return;
        }

        UpgradeTreeData.NodeData cNode = null;

        //normal tree
        string curId = maxItemBeenResearched.ToString();
        foreach (var node in nodesList)
        {
            if (node.id == curId)
            {
                cNode = node;
            }
        }

        //break throught tree
        if (cNode == null)
        {
            int curNodeId = Main.Instance.PlayerInfo.upgrades.GetMaxItemNodeNumberOfUpgradeTree(mWeaponEntity);
            string curIdString = curNodeId.ToString();
            foreach (var node in nodesList)
            {
                if (node.nodeId == curIdString)
                {
                    cNode = node;
                }
            }
        }
        //get prev id node
        UpgradeTreeData.NodeData prevNode = null;
        // The first node whose id matches parentNode1 is used. With no parent, prevNode stays null
        // and the node counts as available.
        if (!string.IsNullOrEmpty(mNodeData.parentNode1))
        {
            for (int i = 0; i < nodesList.Count; i++)
            {
                if (nodesList[i].id == mNodeData.parentNode1)
                {
                    prevNode = nodesList[i];
                    break;
                }
            }
        }
        var upgradeNode = Main.Instance.PlayerInfo.upgrades.GetUpgrade(mWeaponEntity, mNodeData);

        // Any saved upgrade record decides the state, whatever the parents' progress.
        if (upgradeNode != null)
        {
            if (upgradeNode.IsUpgrading())
            {
                currentState = State.Upgrading;
            }
            else
            {
                currentState = State.Upgraded;
            }
        }
        else
        {
            if (!IsBreakthroughNode)
            {
                if (prevNode == null || prevNode.IsCompleted(mWeaponEntity))
                {
                    currentState = State.Available;
                }
                else
                {
                    currentState = State.Locked;
                }
            }
            else
            {   
                // Every nodeId in the tree must parse as an int, or int.Parse throws. Node "3"
                // needs nodes "0" to "2" completed, and with no lower ids the node is available.
                var nodeId = int.Parse(mNodeData.nodeId);
                var prevNodes = nodesList.Where(m => int.Parse(m.nodeId) < nodeId).ToList();
                var hasFinishedAllPrevs = true;
                for (int i = 0; i < prevNodes.Count; i ++)
                {
                    hasFinishedAllPrevs &= prevNodes[i].IsCompleted(mWeaponEntity);
                }
                if (hasFinishedAllPrevs)
                {
                    currentState = State.Available;
                }
                else
                {
                    currentState = State.Locked;
                }
            }
        }
        SetVisual(currentState);
    }

    
    /// <summary>
    /// Buy1, Buy3 and Buy2 map to "soft", "rp" and "hard" in that order.
    /// </summary>
    public void Buy1()
    {
        Buy("soft");
    }

    public void Buy3()
    {
        Buy("rp");
    }

    public void Buy2()
    {
        Buy("hard");
    }

    public virtual void Buy(string currencyName)
    {
        // Only Available or Selected nodes can start a purchase. A tap on an Upgrading node buys
        // instant completion.
        if (currentState == State.Available || currentState == State.Selected)
        {
            if (CheckEnoughRunUpgradeMoney(currencyName))
            {
                TryRunUpgrade(currencyName);
            }
            else
            {
                // The first soft shortfall, before the tutorial flag is set, opens the grind
                // tutorial and returns without saving or refreshing.
                if (currencyName == "soft" && !Main.Instance.PlayerInfo.stats.noSCTutorialShown)
                {
                    ForceGrindTutorial();
                    return;
                }
                bool bShowInsufficientPopup = true;
                var shopItem = Main.Instance.ShopData.GetWeaponShopItemByWeapon(NodeData.treeId);
                // The conversion offer applies only to soft or rp with a shop item for the tree. A
                // hard shortfall, or a missing shop item, leads to the plain popup below.
                if (shopItem != null && currencyName != "hard")
                {
                    StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
                    int moneyRequire = (currencyName == "soft") ? NodeData.softCurrency : NodeData.thirdCurrency;
                    // MoneyDelta is negated, as in CanRun, to get the amount passed on as missing.
                    int requiredDiff = -stats.MoneyDelta(currencyName, moneyRequire);
                    int requiredHCToCompensate = stats.GetConvertCurrencyToHC(currencyName, requiredDiff, shopItem.tier);
                    int curMaxRP = Main.Instance.perkManager.rpMax;
                    bShowInsufficientPopup = false;
                    // An rp cost above the current rp maximum can't be met by converting currency,
                    // so the vault upgrade popup opens instead.
                    if (currencyName == "rp" && curMaxRP < moneyRequire)
                    {
                        VaultUpgradeRequiredPopup vaultUpgradeRequired = VaultUpgradeRequiredPopup.Open();
                        var requiredDescription = Singleton<HdLocalizationManager>.Instance.LocalizeFormat("loc_vault_upgrade_req_message", curMaxRP, moneyRequire);
                        vaultUpgradeRequired.Init(requiredDescription);
                    }
                    else
                    {
                        // On confirmation the callback spends the hard currency, earns the missing
                        // amount and calls Buy again, which now finds enough money and does its
                        // own save and refresh.
                        Main.Instance.Nui.ShowNotEnoughCurrencyButHC(currencyName, requiredHCToCompensate, requiredDiff,
                        () =>
                        {
                            if (stats.IsEnoughMoney("hard", requiredHCToCompensate))
                            {
                                stats.SpendMoney("hard", requiredHCToCompensate, "soft currency", "money");
                                stats.EarnMoney(currencyName, requiredDiff, "hard currency", "money");
                                Buy(currencyName);
                                (Main.Instance.Nui.screen as UpgradeScreen).SelectNode(this);
                            }
                            else
                            {
                                Main.Instance.Nui.ShowNotEnoughMoney("hard", requiredHCToCompensate);
                            }
                        },
                        null);
                    }
                }

                if (bShowInsufficientPopup == true)
                {
                    // The plain popup receives the node's full price for the currency, not the
                    // shortfall.
                    int missingMoney = (currencyName == "hard") ? NodeData.hardCurrency :
                        ((currencyName == "soft") ? NodeData.softCurrency : NodeData.thirdCurrency);

                    Main.Instance.Nui.ShowNotEnoughMoney(currencyName, missingMoney);
                }
            }
        }
        else if (currentState == State.Upgrading)
        {
            InstantUpgrade();
        }

        // Runs after every path except the tutorial. The screen redraw happens only with no popups
        // open, so a purchase made through a popup callback calls SelectNode itself.
        Main.Instance.PlayerInfo.SaveImmediate();
        UpdateState();
        if ((Main.Instance.Nui.screen is UpgradeScreen) && Main.Instance.Nui.GetActivePopupsCount() == 0)
        {
            (Main.Instance.Nui.screen as UpgradeScreen).SelectNode(this);
            (Main.Instance.Nui.screen as UpgradeScreen).RefreshNodeData();
            (Main.Instance.Nui.screen as UpgradeScreen).ClearConnectors();
            (Main.Instance.Nui.screen as UpgradeScreen).DrawConnectedLines(mNodeData.treeId);
        }
    }

    /// <summary>
    /// The no-soft-currency flag is set inside the callback passed to Init, so it is recorded only
    /// when that callback runs.
    /// </summary>
    private void ForceGrindTutorial()
    {
        TutorialInfoPopup popup = TutorialInfoPopup.Open();
        popup.Init(Singleton<HdLocalizationManager>.Instance.Localize("Tutorial_No_SC_Grind_Title"), Singleton<HdLocalizationManager>.Instance.Localize("Tutorial_No_SC_Grind_Text"),
            Singleton<HdLocalizationManager>.Instance.Localize("generic_ok"), Tutorial.Speakers.Kim, delegate
            {
                MissionsScreen.IgnoreArnoldTrial = true;
                Main.Instance.Nui.OpenMissionsScreenSelectGrind();
                Main.Instance.PlayerInfo.stats.noSCTutorialShown = true;
            });
    }

    /// <summary>
    /// The instant cost is worked out from the remaining time once for the check and again for the
    /// spend. The upgrade then completes with the unlock effect and success sound.
    /// </summary>
    private void InstantUpgrade()
    {
        if (CheckEnoughInstantUpgradeMoney())
        {
            Main.Instance.PlayerInfo.stats.SpendMoney("hard", GetInstantUpgradeHCCost(), mWeaponEntity + "_node" + mNodeData.nodeId, "InstantUpgrade");
            mNodeData.CompleteUpgrade(mWeaponEntity, true);
            PlayUnlockEffect();
            UpdateState();

            var sound = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("upgrade_break_success");
            if (sound != null)
            {
                sound.Play();
                sound.Dispose();
            }
        }
    }

    /// <summary>
    /// Unlike CheckEnoughRunUpgradeMoney, this shows a shortfall popup on failure. Here any name
    /// other than "hard" or "soft" is priced with thirdCurrency.
    /// </summary>
    private bool CanRun(string currencyName)
    {
        bool result = CheckEnoughRunUpgradeMoney(currencyName);
        if (!result)
        {
            int currentCost =
                (currencyName == "hard")
                    ? NodeData.hardCurrency
                    : ((currencyName == "soft") ? NodeData.softCurrency : NodeData.thirdCurrency);

            Main.Instance.Nui.ShowNotEnoughMoney(currencyName, -Main.Instance.PlayerInfo.stats.MoneyDelta(currencyName, currentCost));
        }
        return result;
    }

    /// <summary>
    /// Spends rp and starts a timed upgrade. On a shortfall it shows the full rp price and plays
    /// the failure sound.
    /// </summary>
    private void TryRunUpgradeUsing3C()
    {
        StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
        String currencyName = "rp";
        int currentCost = this.mNodeData.thirdCurrency;
        bool hasEnoughMoney = stats.IsEnoughMoney(currencyName, currentCost);

        // Fail
        if (!hasEnoughMoney)
        {
            Main.Instance.Nui.ShowNotEnoughMoney(currencyName, currentCost);

            var effect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("upgrade_break_failure");
            if (effect != null)
            {
                effect.Play();
                effect.Dispose();
            }
        }
        else
        {
            stats.SpendMoney("rp", this.mNodeData.thirdCurrency, this.mWeaponEntity + "_node" + this.mNodeData.nodeId, "Upgrade");
            this.mNodeData.RunUpgrade(mWeaponEntity);
            UpdateState();
        }
    }

    /// <summary>
    /// Checks affordability again through CanRun and spends before RunUpgrade. If the check fails,
    /// only the failure sound plays here, since CanRun already showed its popup.
    /// </summary>
    private void TryRunUpgrade(string currencyName)
    {
        StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
        if (CanRun(currencyName))
        {
            int currentCost =
                (currencyName == "hard")
                    ? NodeData.hardCurrency
                    : ((currencyName == "soft") ? NodeData.softCurrency : NodeData.thirdCurrency);

            stats.SpendMoney(currencyName, currentCost, mWeaponEntity + "_node" + mNodeData.nodeId, "Upgrade");
            RunUpgrade(currencyName);
        }
        else
        {
            var failSoundEffect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("upgrade_break_failure");
            if (failSoundEffect != null)
            {
                failSoundEffect.Play();
                failSoundEffect.Dispose();
            }
        }
    }

    /// <summary>
    /// Marks the upgrade tutorial as finished. Hard currency completes the node at once with the
    /// unlock effect, while soft and rp start a timed upgrade.
    /// </summary>
    private void RunUpgrade(string currencyName)
    {
        Main.Instance.PlayerInfo.stats.upgradeTutorialState = Tutorial.FinalStateName;

        if (currencyName == "hard")
        {
            mNodeData.CompleteUpgrade(mWeaponEntity, true);
            PlayUnlockEffect();
        }
        else
        {
            mNodeData.RunUpgrade(mWeaponEntity);
        }
        UpdateState();
    } 

    private bool CheckEnoughRunUpgradeMoney(string currencyName)
    {
        StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
        // Pricing is "soft" to softCurrency, "rp" to thirdCurrency, and any other name to
        // hardCurrency.
        int currentCost = ((currencyName == "soft") ? NodeData.softCurrency : ((currencyName == "rp") ? NodeData.thirdCurrency : NodeData.hardCurrency));
        return stats.IsEnoughMoney(currencyName, currentCost);
    }

    /// <summary>
    /// On failure it shows the popup with the instant cost before returning false.
    /// </summary>
    private bool CheckEnoughInstantUpgradeMoney()
    {
        int instantHCUpgradeCost = GetInstantUpgradeHCCost();
        bool enoughMoney = Main.Instance.PlayerInfo.stats.IsEnoughMoney("hard", instantHCUpgradeCost);
        if (!enoughMoney)
        {
            Main.Instance.Nui.ShowNotEnoughMoney("hard", instantHCUpgradeCost);
        }
        return enoughMoney;
    }
}
