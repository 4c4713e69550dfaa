/*
 * Shows what a base upgrade node grants: an optional shop item and its global and then invasion
 * perks, laid into a fixed set of perk slots. Init must run after Open; it wires the continue
 * button to give the node's reward once, call the caller's callback and close. Awake fills the
 * three fixed titles.
 */
using UnityEngine;
using System;

/// <summary>
/// Script for Resistance Base Reward Popup.
/// </summary>
public class ResistanceBaseRewardPopup : NUIPopup {

    [SerializeField]
    private UILabel title;
    [SerializeField]
    private GameObject itemRewardRoot;
    [SerializeField]
    private GameObject perkRewardRoot;
    [SerializeField]
    private UILabel perkTitle;
    [SerializeField]
    private UILabel itemTitle;
    [SerializeField]
    private UILandingGlowButton buttonContinue;
    [SerializeField]
    private GameObject[] perkList;

    [SerializeField]
    private RewardBlock itemReward;

    private BaseDefenseUpgradeNode _upgradeNode;

    public static ResistanceBaseRewardPopup Open()
    {
        return NUIWindow.Open<ResistanceBaseRewardPopup>();
    }

    public UIBaseButton ButtonContinue
    {
        get { return buttonContinue; }
    }

    void Awake()
    {
        title.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_base_upgrade_reward_title");
        perkTitle.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_base_upgrade_perk_reward_title");
        itemTitle.text = Singleton<HdLocalizationManager>.Instance.Localize("loc_base_upgrade_item_reward_title");
    }

    private void ClearUI()
    {
        // Resets every slot, so a reused popup shows none of a previous node's item or perks.
        itemRewardRoot.SetActive(false);

        for (int count = 0; count < perkList.Length; ++count)
        {
            perkList[count].SetActive(false);
        }
    }

    public void Init(BaseDefenseUpgradeNode upgradeNode, Action onPurchaseSucessfull)
    {
        _upgradeNode = upgradeNode;

        buttonContinue.onClick = () =>
        {
            // Check whether the reward has already been given. Prevents multiple rewards if multiple purchases occure in a single upgrade node.
            if (_upgradeNode != null)
            {
                if (!_upgradeNode.IsRewardedAlready())
                {
                    _upgradeNode.Give();
                }
            }

            // The callback runs after Give whether or not a reward was given this time.
            if (onPurchaseSucessfull != null)
            {
                onPurchaseSucessfull.Invoke();
            }

            Close();
        };

        ClearUI();

        // The item block stays hidden unless the id is set and the store returns a CommonShopItem.
        if (!string.IsNullOrEmpty(upgradeNode.rewardItemId))
        {
            CommonShopItem item = Main.Instance.ShopData.GetStoreItem(upgradeNode.rewardItemId) as CommonShopItem;
            if(item != null)
            {
                // Wraps the shop item so the RewardBlock can display it.
                MissionReward reward = new MissionReward(0, "hard", item);
                itemRewardRoot.SetActive(true);
                itemReward.Init(reward);
            }
           
        }

        string[] perkDisplayed = upgradeNode.GlobalPerks;
        // perkCount carries over into the invasion loop, so invasion perks fill the slots after
        // the global ones, and perks beyond the slot count are skipped. Example: with 3 slots, 2
        // global and 2 invasion perks fill slots 0 and 1 with global perks and slot 2 with the
        // first invasion perk, and the last one is dropped.
        int perkCount = 0;
        if (Main.Instance.perkManager != null && perkDisplayed != null)
        {
            for (int count = 0; count < perkDisplayed.Length; ++count)
            {
                if (perkCount < perkList.Length)
                {
                    AddPerkInfo(perkList[perkCount], perkDisplayed[count]);
                }

                perkCount++;
            }
        }

        perkDisplayed = upgradeNode.InvasionPerks;
        if (Main.Instance.perkManager != null && perkDisplayed != null)
        {
            for (int count = 0; count < perkDisplayed.Length; ++count)
            {
                if (perkCount < perkList.Length)
                {
                    AddPerkInfo(perkList[perkCount], perkDisplayed[count]);
                }

                perkCount++;
            }
        }
    }

    private void AddPerkInfo(GameObject obj, string perkID)
    {
        if (obj != null)
        {
            // Each slot needs a descendant named Title that holds a UILabel.
            UILabel perkLabel = Util.FindChildInHierarchy(obj, "Title").GetComponent<UILabel>();

            PerkPropsTableData perk = Main.Instance.perkManager.GetPerkPropData(perkID);

            // Perk ids are expected to resolve; the label is filled from the perk's largeDesc
            // localization key.
            HdDebug.Assert(perk != null);

            perkLabel.text = Singleton<HdLocalizationManager>.Instance.Localize(perk.largeDesc);
            obj.SetActive(true);
        }
    }
}
