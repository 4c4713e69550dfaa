using UnityEngine;

//@note This is used for weapon trials, which has never been fully implemented, so could be replaced by another data structure or eventually removed.
/*      Here is example of ammo and weapon trials configured in missions data
<row id="TRIAL_01_REWARD_1" improtant_comment="REWORK" label="REWARD" rewardId="REWARD_TYPE_AMMO" rewardItemId="rocket" itemPartCount="4" rewardItemId2="" itemPartCount2="" weight="30" /> 
<row id="TRIAL_01_REWARD_2" improtant_comment="REWORK" label="REWARD" rewardId="REWARD_TYPE_AMMO" rewardItemId="rocket" itemPartCount="6" rewardItemId2="" itemPartCount2="" weight="30" />

<row id="TRIAL_01_REWARD_3" improtant_comment="REWORK" label="REWARD" rewardId="REWARD_TYPE_SHOP_ITEM" rewardItemId="ScarLGoldSet0" itemPartCount="0" rewardItemId2="" itemPartCount2="0" weight="30" purchasedBlockCount="1" />
<row id="TRIAL_01_REWARD_4" improtant_comment="REWORK" label="REWARD" rewardId="REWARD_TYPE_SHOP_ITEM" rewardItemId="ScarLGoldSet1" itemPartCount="0" rewardItemId2="" itemPartCount2="0" weight="30" purchasedBlockCount="1" />
<row id="TRIAL_01_REWARD_5" improtant_comment="REWORK" label="REWARD" rewardId="REWARD_TYPE_SHOP_ITEM" rewardItemId="ScarLGoldSet2" itemPartCount="0" rewardItemId2="" itemPartCount2="0" weight="30" purchasedBlockCount="1" />
<row id="TRIAL_01_REWARD_6" improtant_comment="REWORK" label="REWARD" rewardId="REWARD_TYPE_SHOP_ITEM" rewardItemId="ScarLGoldSet3" itemPartCount="0" rewardItemId2="" itemPartCount2="0" weight="30" purchasedBlockCount="1" />
<row id="TRIAL_01_REWARD_7" improtant_comment="REWORK" label="REWARD" rewardId="REWARD_TYPE_SHOP_ITEM" rewardItemId="ScarLGoldSet4" itemPartCount="0" rewardItemId2="" itemPartCount2="0" weight="30" purchasedBlockCount="1" />

<row id="TRIAL_01_REWARD_8" improtant_comment="REWORK" label="REWARD" rewardId="REWARD_TYPE_CASH"    rewardItemId="CURRENCY_ZERO_BUCKS" itemPartCount="0" rewardItemId2="" itemPartCount2="0" weight="30" />
<row id="TRIAL_01_REWARD_9" improtant_comment="REWORK" label="REWARD" rewardId="REWARD_TYPE_CASH"    rewardItemId="CURRENCY_ZERO_BUCKS" itemPartCount="0" rewardItemId2="" itemPartCount2="0" weight="30" />
<row id="TRIAL_01_REWARD_10" improtant_comment="REWORK" label="REWARD" rewardId="REWARD_TYPE_CASH"    rewardItemId="ScarLGoldSet4" itemPartCount="0" rewardItemId2="" itemPartCount2="0" weight="30" />
<row id="TRIAL_01_REWARD_11" improtant_comment="REWORK" label="REWARD" rewardId="REWARD_TYPE_CASH"    rewardItemId="ScarLGoldSet3" itemPartCount="0" rewardItemId2="" itemPartCount2="0" weight="30" />
<row id="TRIAL_01_REWARD_12" improtant_comment="REWORK" label="REWARD" rewardId="REWARD_TYPE_CASH"    rewardItemId="ScarLGoldSet2" itemPartCount="0" rewardItemId2="" itemPartCount2="0" weight="30" />

<row id="TRIAL_01_REWARD_13" improtant_comment="REWORK" label="REWARD" rewardId="REWARD_TYPE_JUNK" rewardItemId="" itemPartCount="0" rewardItemId2="" itemPartCount2="0" weight="100" />
<row id="TRIAL_01_REWARD_14" improtant_comment="REWORK" label="REWARD" rewardId="REWARD_TYPE_SHOP_ITEM" rewardItemId="Item_SpecOpsMaskEyepiece" itemPartCount="0" rewardItemId2="" itemPartCount2="0" weight="90" purchasedBlockCount="1" />
<row id="TRIAL_01_REWARD_15" improtant_comment="REWORK" label="REWARD" rewardId="REWARD_TYPE_SHOP_ITEM" rewardItemId="item_tcu_hand" itemPartCount="0" rewardItemId2="" itemPartCount2="0" weight="10000" purchasedBlockCount="1" />
<row id="TRIAL_01_REWARD_16" improtant_comment="REWORK" label="REWARD" rewardId="REWARD_TYPE_SHOP_ITEM" rewardItemId="ak47Gold" itemPartCount="0" rewardItemId2="" itemPartCount2="0" weight="10000" purchasedBlockCount="1" />
<row id="TRIAL_01_REWARD_17" improtant_comment="REWORK" label="REWARD" rewardId="REWARD_TYPE_SHOP_ITEM" rewardItemId="ak47Gold" itemPartCount="0" rewardItemId2="" itemPartCount2="0" weight="10000" purchasedBlockCount="1" />
<row id="TRIAL_01_REWARD_19" improtant_comment="REWORKN" label="REWARD" rewardId="REWARD_TYPE_SHOP_ITEM" rewardItemId="Player" itemPartCount="0" rewardItemId2="" itemPartCount2="0" weight="0" purchasedBlockCount="1" />
 
*/

public class MissionRewardData : BaseData
{
    /// <summary>
    /// One weighted entry of a reward table. weight is the relative chance among the rows of the
    /// same table, for example 30 against a total of 300 gives 10%.
    /// </summary>
    public string rewardId;
    public string rewardItemId;
    /// <summary>
    /// A part count of 0 appears on whole-item, cash and junk rows.
    /// </summary>
    public int itemPartCount;
    public string rewardItemId2;
    public int itemPartCount2;
    public int weight;
}
