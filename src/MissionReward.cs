/*
 * Works out what a finished mission pays out in XP, soft and hard currency, rp, vp and at most one
 * item, then credits it once to the player's stats. The mission constructor sets the currency
 * amounts from the mission's reward lists and exit reason, and picks the item through
 * SetRewardItemById or SetRewardItem, which use CheckRewardItem. GiveRewards later credits these
 * amounts through GiveActualRewards. If weapon parts were granted, ShowWeaponPartRewardPopup can
 * then show them using the remembered partItemReward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MissionReward
{
    public Mission1.ExitReason reason { get; protected set; }
    public MissionData mission { get; protected set; }
    public Mission.Difficulty difficulty { get; protected set; }

    public int xp { get; protected set; }    
    public int sc { get; protected set; }

    public int hc { get; protected set; }

    public int rp { get; protected set; }

    public double vp { get; protected set; }

    /// <summary>
    /// Parts or free spins granted with the item; it is set only when an item passes
    /// CheckRewardItem.
    /// </summary>
    public int itemPartCount;
    public CommonShopItem item { get; protected set; }

    List<MissionRewardData> mRewardItemsList = new List<MissionRewardData>();

    bool _rewardsGiven = false;
    /// <summary>
    /// Set only when weapon, costume or helmet parts were granted, and read by
    /// ShowWeaponPartRewardPopup.
    /// </summary>
    CommonShopItem partItemReward;

    /// <summary>
    /// Rolled once in the constructor, then rolled again whenever SetRewardItem runs, so the item's
    /// own drop roll is the one that counts.
    /// </summary>
    bool _itemCanBeRewarded;
    public bool ItemCanBeRewarded {get{ return _itemCanBeRewarded;}}

    public MissionReward(Mission1.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
    {
        // With a null mission every amount stays zero and GiveRewards does nothing.
        if (mission == null)
            return;
        this.reason = reason;
        this.mission = mission;
        this.difficulty = difficulty;

        _itemCanBeRewarded = Util.Chance(mission.dropChancePercentage);

        if (Mission.IsSuccess(reason))
        {
            // default
            xp = mission.rewardXp_[0];
            sc = mission.rewardSc_[0];
            hc = mission.rewardHc_[0];
            rp = mission.rewardRp_[0];

            if (mission.GetMissionClass() == MissionData.MissionClass.PVEEvent)
                vp = mission.rewardVp;

            if (mission.IsTraining())
            {          
                // Difficulty values only apply when a reward list has exactly three entries;
                // otherwise the first entry is used. With rewardXp_ = [100, 150, 200] and a
                // difficulty whose value is 2, xp is 200; with [100], xp is 100.
                int index = (int) difficulty;
                Func<List<int>, int> difficultyReward = (l => l.Count != 3 ? l[0] : l[index]);
                xp = difficultyReward(mission.rewardXp_);
                sc = difficultyReward(mission.rewardSc_);
                hc = difficultyReward(mission.rewardHc_);
                rp = difficultyReward(mission.rewardRp_);
            }
                
            // The daily boost added here is cleared again in GiveRewards once a daily mission
            // succeeds.
            if (mission.IsDaily())
                rp += Main.Instance.PlayerInfo.missions.boostedRp;

            // A reward table id takes precedence over a directly named item. The direct path uses
            // mission.weaponPart as the part count and 1 for the fallback item.
            if (!String.IsNullOrEmpty(mission.rewardId))
                SetRewardItemById(mission.rewardId, mission.dropChancePercentage);
            else if (!string.IsNullOrEmpty(mission.rewardItem))
                SetRewardItem(mission.rewardItem, mission.weaponPart, mission.rewardItem2, 1, mission.dropChancePercentage);
        }
        else if (Mission.IsFailure(reason))
        {
            var trainings = Main.Instance.Data.MissionsOfClassTier("training", mission.tier).ToList();
            xp = 0;
            // A failed mission pays a third of the lowest base soft-currency reward among training
            // missions of the same tier, rounded up. For example, a minimum of 100 gives 33.3,
            // which becomes 34. If there are no such trainings, it pays 0.
            sc = trainings.Any() ? Mathf.CeilToInt(trainings.Select(m => m.rewardSc_[0]).Min() * 1 / 3f) : 0;
            hc = 0;
            rp = 0;
        }
    }

    public MissionReward(BaseDefenseWaveInfo waveInfo, MissionData missionData, Mission1.ExitReason reason)
    {

    }

    /// <summary>
    /// The currency string picks which amount gets the money: "hard", "soft" or "rp". Any other
    /// string grants only the item.
    /// </summary>
    public MissionReward(int money, string currency, CommonShopItem item)
    {
        this.item = item;
        if (currency == "hard")
        {
            hc = money;
        }
        else if (currency == "soft")
        {
            sc = money;
        }
        else if (currency == "rp")
        {
            rp = money;
        }
        this.item = item;
    }

    void SetRewardItemById(string rewardID, float dropChancePercentage)
    {
        // Every reward table row with a matching id is a candidate.
        mRewardItemsList = Main.Instance.Data.missionRewardTableData.Values.Where(r => r.rewardId == rewardID).ToList();
        HdDebug.Assert(mRewardItemsList.Count > 0, " No rewards found for reward Id" + rewardID);

        // add all the weights
        int weight = 0;

        foreach (MissionRewardData reward in mRewardItemsList)
        {
            weight += reward.weight;
        }

        MissionRewardData rewardData = null;

        // When all weights are zero, each candidate is equally likely.
        if (weight == 0)
        {
            // no weight random pick
            int randomIndex = UnityEngine.Random.Range(0, mRewardItemsList.Count);
            rewardData = mRewardItemsList[randomIndex];

        }
        else
        {
            // Weighted pick: Random.Range with ints excludes the upper bound. For weights [2, 0,
            // 3] the total is 5. A roll of 0–1 picks the first row and a roll of 2–4 picks the
            // third, so a row with weight zero is never chosen.
            int randWeight = UnityEngine.Random.Range(0, weight);
            int currentWeight = 0;

            foreach (MissionRewardData reward in mRewardItemsList)
            {
                if (randWeight < currentWeight + reward.weight)
                {
                    rewardData = reward;
                    break;
                }
                else
                {
                    currentWeight += reward.weight;
                }
            }
           
        }

        HdDebug.Assert(rewardData != null, "No reward for rewardId  " + rewardID);
        SetRewardItem(rewardData.rewardItemId, rewardData.itemPartCount, rewardData.rewardItemId2, rewardData.itemPartCount2, dropChancePercentage);
    }

    void SetRewardItem(string rewardItem, int partCount, string rewardItem2, int partCount2, float dropChancePercentage)
    {
        _itemCanBeRewarded = Util.Chance(dropChancePercentage);

        // CheckRewardItem sets item as a side effect, so it is cleared first. This way a rejected
        // first choice cannot survive into the fallback.
        item = null;

        if (!String.IsNullOrEmpty(rewardItem))
        {
            
            if (CheckRewardItem(rewardItem))
            {
                itemPartCount = partCount;
            }
            else if(!String.IsNullOrEmpty(rewardItem2) && CheckRewardItem(rewardItem2)) 
            {
                itemPartCount = partCount2;
            }
            HdDebug.Assert(item != null , string.Format("No reward items with ids 1:{0}   2;{1}", rewardItem, rewardItem2));
        }
    }

    /// <summary>
    /// Looks up the store item into the item field. Weapons, costumes and helmets that are already
    /// bought or fully collected are rejected, and item is cleared for them. Every other item type
    /// is accepted.
    /// </summary>
    bool CheckRewardItem(string rewardItem)
    {
        item = Main.Instance.ShopData.GetStoreItem(rewardItem) as CommonShopItem;
        HdDebug.Assert(item != null, "Can not find the store item for reward : " + rewardItem);

        if(item is WeaponShopItem || item is CostumeShopItem || item is HelmetShopItem)
        {
            if (item.IsBought() || item.IsAllPartsCollected())
            {
                item = null;
                return false;
            }
        }

        return true;
    }

    #region Rewards
    public virtual void GiveRewards()
    {
        if (mission == null)
            return;

        // This guard makes repeat calls do nothing, so the rewards are credited only once.
        if (_rewardsGiven)
            return;
        else
            _rewardsGiven = true;

        if (mission.IsDaily() && Mission.IsSuccess(reason))
        {
            Main.Instance.PlayerInfo.missions.boostedPlace = 0;
            Main.Instance.PlayerInfo.missions.boostedRp = 0;
        }
    
        string rpSource;
		
        // The source label sent with each currency grant depends on whether the mission class
        // string names a PvE event.
        if (mission.missionClass == MissionData.MissionClass.PVEEvent.ToString())
        {
           rpSource = "PvE";
		}
        else
        {
           rpSource = "Mission";
		}
			
			
        GiveActualRewards(rpSource);
    }

  
    /// <summary>
    /// XP goes straight into the stats. Each currency goes through EarnMoney with the same source
    /// and mission id. The item is granted only if its drop roll passed. The player data is saved
    /// at the end whether or not an item was given.
    /// </summary>
    private void GiveActualRewards(string rpSource)
    {
        StatsSave.Controller stats = Main.Instance.PlayerInfo.stats;
        stats.xp += xp;
        stats.EarnMoney("rp", rp, rpSource, GameAnalytics.GetMID(mission));
        stats.EarnMoney("soft", sc, rpSource, GameAnalytics.GetMID(mission));
        stats.EarnMoney("hard", hc, rpSource, GameAnalytics.GetMID(mission));
       
        if (item != null && _itemCanBeRewarded)
        {
            if (item is CollectableShopItem)
            {
                CollectableShopItem collectabeItem = item as CollectableShopItem;
                collectabeItem.SetRewardSource(rpSource,GameAnalytics.GetMID(mission));
            }

            if (item is BoxShopItem)
            {
                // set mystery box free spin
                int spinCount = stats.GetMysteryBoxFreeSpinCount(item.id);
                stats.SetMysteryBoxFreeSpinCount(item.id, spinCount + itemPartCount);
            }
            else if (item is WeaponShopItem || item is CostumeShopItem || item is HelmetShopItem)
            {
                // A part count above zero grants parts and remembers the item for the popup. Zero
                // grants the whole item.
                if (itemPartCount > 0)
                {
                    item.GiveItemPart(itemPartCount);
                    partItemReward = item;
                }
                else
                {
                    item.Give(false);
                }
                    
            }
            else //for mystery box crate items
            {
                item.Give(false, itemPartCount);
            }
          
            // The analytics counts cover all of the player's weapon part entries with the same
            // range type as the rewarded weapon. weaponCount sums their parts, and starCount
            // counts the entries whose parts equal the weapon's required total. For example,
            // entries with 3 of 5 parts and 5 of 5 parts give weaponCount 8 and starCount 1.
            int weaponCount = 0;
            int starCount = 0;
            if (itemPartCount > 0 && item is WeaponShopItem)
            {
                WeaponShopItem weaponItem = item as WeaponShopItem;
                if (weaponItem != null)
                {
                    WeaponData.RangeType type = weaponItem.GetWeaponData().GetRange();
                    foreach (KeyValuePair<string, int> pair in Main.Instance.PlayerInfo.weapons.GetAllWeaponPartsInfo())
                    {
                        WeaponData data = Main.Instance.Data.weapons[pair.Key];
                        HdDebug.Assert (data != null , string.Format("Weapon {0} is missing in firearm.xml ", pair.Key));

						if (data.GetRange() == type)
                        {
                            weaponCount +=pair.Value;
                            if (data.weaponParts > 0 && data.weaponParts == pair.Value)
                                starCount++;

                        }
                    }
                }
                
            }
            // Collectables are not logged here because their reward source was already set on the
            // item above.
            if (!(item is CollectableShopItem))
            {
                GameAnalytics.LogRewardReceived(item.nameId, item.GetCategory(), "Mission", mission.id, weaponCount, starCount);
            }
        }

        Main.Instance.PlayerInfo.Save();
    
    }

    /// <summary>
    /// Does nothing unless parts were granted. The craft button opens the shop on the rewarded item
    /// with the missions screen as the return target, clears the remembered item and closes the
    /// popup.
    /// </summary>
    public void ShowWeaponPartRewardPopup()
    {
        if (partItemReward != null)
        {
            RewardPopup popup = RewardPopup.Open();
            popup.OnItemPartAquired(partItemReward,itemPartCount);
          
            popup.SetCraftButtonAction(
                    delegate ()
                    {
                        Main.Instance.Nui.OpenShopScreenAndSelectItem(partItemReward.GetShopGroup().GroupId, partItemReward.id, Main.Instance.Nui.OpenMissionsScreen);
                        partItemReward = null;
                        popup.Close();
                    }
                );
        }
    }
    #endregion

}
