/*
 * Represents one purchasable base defense upgrade, built from flat config fields that Init turns
 * into a requirement list and perk id arrays. Nodes can be chained through previous and next
 * links, each settable once. CanBeBought uses the previous link, so a node becomes buyable only
 * after its predecessor is owned. Give grants the node's item and perks, records its id in the
 * player's upgrade set and saves the player, after which IsOwned and IsRewardedAlready report the
 * node as owned.
 */
using System;
using System.Collections.Generic;

public class BaseDefenseUpgradeNode : BaseShopItem
{
    //node attributes
    public string moduleNoteId = string.Empty;
    public int baseLevel;
    public string moduleId = string.Empty;
    public string globalPerkIds = string.Empty;
    public string invasionPerkIds = string.Empty;
    public int rewardPartCount;
    public string rewardItemId = string.Empty;
    public string modelPath = string.Empty;
    public string collectableRequirementId1 = string.Empty;
    public int collectableRequirementValue1;
    public string collectableRequirementId2 = string.Empty;
    public int collectableRequirementValue2;
    public string collectableRequirementId3 = string.Empty;
    public int collectableRequirementValue3;
    public int thirdCurrency;
    public int hardCurrency;
    public int upgradeTimer = 0;
    /// <summary>
    /// Integer flag where only 1 marks a node as pre-unlocked; any other value is a normal node.
    /// </summary>
    public int isDefaultNode = 0;
    public string previousNodeID;

    public bool IsDefaultNode { get { return isDefaultNode == 1; } }

    private BaseDefenseUpgradeNode mPreviousUpgradeNode = null;
    private BaseDefenseUpgradeNode mNextUpgradeNode = null;

    public struct CollectableRequirement
    {
        public CollectableRequirement(string ID, int value)
        {
            collectableID = ID;
            collectableNeededValue = value;
        }
        public string collectableID;
        public int collectableNeededValue;
    }

    private List<CollectableRequirement> m_requirements = new List<CollectableRequirement>();
    public List<CollectableRequirement> Requirements { get { return m_requirements; } }

    private string[] m_globalPerks = new string[0];
    public string[] GlobalPerks { get { return m_globalPerks; } }

    private string[] m_invasionPerks = new string[0];
    public string[] InvasionPerks { get { return m_invasionPerks; } }

    public BaseDefenseUpgradeNode PreviousUpgradeNode { get { return mPreviousUpgradeNode; } }
    public BaseDefenseUpgradeNode NextUpgradeNode { get { return mNextUpgradeNode; } }

    public void SetPreviousNode(BaseDefenseUpgradeNode node)
    {
        // Asserts that the link is still empty, since each link is set once.
        HdDebug.Assert(mPreviousUpgradeNode == null);
        mPreviousUpgradeNode = node;
    }

    public void SetNextNode(BaseDefenseUpgradeNode node)
    {
        HdDebug.Assert(mNextUpgradeNode == null);
        mNextUpgradeNode = node;
    }

    public void Init()
    {
        // Give records moduleNoteId while the ownership checks look up id, so copying id here
        // keeps the two in step.
        moduleNoteId = id;
        // A requirement slot counts only when its id is non-empty and its value is positive; a
        // slot with an id but a value of 0 is skipped.
        if (!string.IsNullOrEmpty(collectableRequirementId1) && collectableRequirementValue1 > 0)
        {
            m_requirements.Add(new CollectableRequirement(collectableRequirementId1, collectableRequirementValue1));
        }
        if (!string.IsNullOrEmpty(collectableRequirementId2) && collectableRequirementValue2 > 0)
        {
            m_requirements.Add(new CollectableRequirement(collectableRequirementId2, collectableRequirementValue2));
        }
        if (!string.IsNullOrEmpty(collectableRequirementId3) && collectableRequirementValue3 > 0)
        {
            m_requirements.Add(new CollectableRequirement(collectableRequirementId3, collectableRequirementValue3));
        }
        if (!string.IsNullOrEmpty(globalPerkIds))
        {
            // Splits on commas without trimming, so "a,b" gives two ids and "a, b" gives "a" and "
            // b".
            m_globalPerks = globalPerkIds.Split(',');
        }
        else
        {
            m_globalPerks = new string[0];
        }

        if (!string.IsNullOrEmpty(invasionPerkIds))
        {
            m_invasionPerks = invasionPerkIds.Split(',');
        }
        else
        {
            m_invasionPerks = new string[0];
        }

    }

    private bool rewardsGiven = false;
    public void Give()
    {
        // This guard belongs to the instance, so repeated calls in one session grant the rewards
        // only once.
        if (rewardsGiven)
        {
            return;
        }
        rewardsGiven = true;
        HdDebug.Assert(!IsRewardedAlready());
        Main.Instance.PlayerInfo.baseDefenseUpgrades.AddUpgradeNode(moduleNoteId);

        // The reward item is granted only when the shop lookup yields a CommonShopItem; any other
        // result skips both the item and its analytics entry.
        if (!string.IsNullOrEmpty(rewardItemId))
        {
            CommonShopItem commonItem = Main.Instance.ShopData.GetStoreItem(rewardItemId) as CommonShopItem;
            if (commonItem != null)
            {
                if (commonItem is CollectableShopItem)
                {
                    CollectableShopItem collectibleItem = commonItem as CollectableShopItem;
                    collectibleItem.SetRewardSource("GlobalPerk", "Resistance");
                }
                // A part count of 0 grants the whole item; a positive count grants that many parts
                // instead.
                if (rewardPartCount == 0)
                {
                    commonItem.Give(true, 0);
                }
                else
                {
                    commonItem.GiveItemPart(rewardPartCount);   
                }
                GameAnalytics.LogRewardReceived("BU_" + commonItem.nameId, commonItem.GetCategory(), "GlobalPerk", "Resistance", rewardPartCount, 0);
            }
        }

        // Global and invasion perks both go into the same perk inventory and differ only in their
        // analytics label.
        String[] perks = GlobalPerks;
        if (Main.Instance.perkManager != null && perks != null)
        {
            for (int i = 0; i < perks.Length; ++i)
            {
                Main.Instance.perkManager.AddPerkToInventory(perks[i]);
                GameAnalytics.LogRewardReceived("BU_" + perks[i], "Perk", "GlobalPerk", "Resistance", 0, 0);
            }
        }

        perks = InvasionPerks;
        if (Main.Instance.perkManager != null && perks != null)
        {
            for (int i = 0; i < perks.Length; ++i)
            {
                Main.Instance.perkManager.AddPerkToInventory(perks[i]);
                GameAnalytics.LogRewardReceived("BU_" + perks[i], "Perk", "InvasionPerk", "Resistance", 0, 0);
            }
        }

        // Saves after all grants and the node record are applied.
        Main.Instance.PlayerInfo.Save();
    }

    public bool IsOwned()
    {
        // Default nodes count as owned without any record in player data.
        if (IsDefaultNode)
        {
            return true;
        }
        return IsRewardedAlready();
    }

    public bool IsRewardedAlready()
    {
        return Main.Instance.PlayerInfo.baseDefenseUpgrades.HasUpgradeNodeID(this.id);
    }

    /// <summary>
    /// Example: a non-default node whose previous node is owned and which is not itself owned falls
    /// through to the base shop check; a missing previous link counts as satisfied.
    /// </summary>
    public override bool CanBeBought()
    {
        bool isPrevedBought = true;
        if (mPreviousUpgradeNode != null)
        {
            isPrevedBought = isPrevedBought && mPreviousUpgradeNode.IsOwned();
        }
        if (IsDefaultNode)
        {
            return false;
        }
        if (isPrevedBought)
        {
            isPrevedBought = isPrevedBought && !IsOwned();
        }
        return isPrevedBought && base.CanBeBought();
    }
}
