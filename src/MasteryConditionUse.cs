/*
 * Counts the player's consumable uses, both in total and per consumable id. On a successful
 * mission, the goal is fulfilled when the target named by the first argument reaches the second
 * argument's count. The first argument is either the word "consumable", meaning any use, or a
 * specific consumable id.
 */
using UnityEngine;
using System.Collections.Generic;

public class MasteryConditionUse : MasteryCondition
{
    public static string GetCondition()
    {
        return "use";
    }

    public static string GetDescription(MissionData missionData)
    {
        List<string> arguments = missionData.GetMasteryConditionArguments(GetCondition());

        string consumableType       = Util.ConvertGeneric<string>(arguments[0]);
        int minNumUses              = Util.ConvertGeneric<int>(arguments[1]);
        // Without a matching shop item, the description falls back to the upper-cased id.
        string consumableName       = consumableType.ToUpper();

        var consumableShopItem = Main.Instance.ShopData.GetConsumableShopItemByConsumable(consumableType);
        if(consumableShopItem != null)
        {
            consumableName = consumableShopItem.name;
        }

        return Singleton<HdLocalizationManager>.Instance.LocalizeFormat("Use {0} {1} times.", consumableName, minNumUses);
    }

    protected override void OnConsumableUsed(Character source, Consumable consumable)
    {
        base.OnConsumableUsed(source, consumable);

        if(source is Player)
        {
            // Active abilities are left out of the total but still counted per id below.
            if(! (consumable is ActiveAbility))
            {
                _consumablesUsed++;
            }

            int currentValue = 0;
            // TryGetValue leaves 0 for an unseen id, so the first use stores 1.
            _consumablesUsedByType.TryGetValue(consumable.id, out currentValue);
            _consumablesUsedByType[consumable.id] = currentValue + 1;
        }
    }

    protected override void OnMissionFinished(Mission1.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
    {
        if(Mission.IsSuccess(reason))
        {
            if(! IsFulfilled())
            {
                if(arguments[0] == "consumable")
                {
                    if(_consumablesUsed >= Util.ConvertGeneric<int>(arguments[1]))
                    {
                        Fulfill();
                    }
                }
                else
                {
                    int currentValue = 0;

                    // Example: with arguments (an id, "2"), two uses of that id fulfill the goal.
                    // An id never used fails TryGetValue and does not fulfill, even for a count of
                    // "0".
                    if(_consumablesUsedByType.TryGetValue(arguments[0], out currentValue)  &&  currentValue >= Util.ConvertGeneric<int>(arguments[1]))
                    {
                        Fulfill();
                    }
                }
            }
        }

        base.OnMissionFinished(reason, mission, difficulty);
    }

    private int _consumablesUsed = 0;

    private Dictionary<string, int> _consumablesUsedByType = new Dictionary<string, int>();
}
