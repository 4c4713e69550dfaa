/*
 * Counts player kills made while the active weapon is the one named by the second argument and has
 * completed the upgrade named by the third. A successful mission with at least the first
 * argument's number of such kills fulfills the goal.
 */
using UnityEngine;
using System.Collections.Generic;

public class MasteryConditionKillWithWeaponUpgrade : MasteryCondition
{
    public static string GetCondition()
    {
        return "kill_with_weapon_upgrade";
    }

    public static string GetDescription(MissionData missionData)
    {
        List<string> arguments = missionData.GetMasteryConditionArguments(GetCondition());

        // Missing names are only logged; execution goes on to the lookups below either way.
        if(!Main.Instance.Data.weapons.ContainsKey(arguments[1]))
        {
            Debug.LogError("Weapon not found: " + arguments[1] + " (mastery condition).");
        }

        WeaponData weaponData = Main.Instance.Data.weapons[arguments[1]];
        // The node is looked up in that weapon's own upgrade tree, so the third argument must
        // belong to it.
        UpgradeTreeData upgradeTreeData = Main.Instance.Data.upgradeTrees[weaponData.upgradeTreeId];

        if(!upgradeTreeData.HasNode(arguments[2]))
            Debug.LogError("Upgrade not found: \"" + arguments[2] + "\" (mastery condition).");

        UpgradeTreeData.NodeData upgradeNodeData = upgradeTreeData.GetNode(arguments[2]);

        return Singleton<HdLocalizationManager>.Instance.LocalizeFormat("Kill {0} enemies with {1} upgraded to \"{2}\".", arguments[0], weaponData.name, upgradeNodeData.name);
    }

    /// <summary>
    /// Checks the weapon that is active at the time of the player's kill. It is called again for
    /// every kill, so weapon switches are taken into account.
    /// </summary>
    void VerifyUpgrade(Player player)
    {
        Weapon activeWeapon = player.inventory.weapon;

        // The weapon's name must equal the same key GetDescription uses for the data lookup.
        if(activeWeapon.name == arguments[1])
        {
            if(activeWeapon.IsUpgradeComplete(arguments[2]))
            {
                _upgradeIsConfirment = true;
            }
        }
    }

    protected override void OnKill(Character damager, Character victim, DamageInfo damage)
    {
        base.OnKill(damager, victim, damage);

        if(damager is Player)
        {
            // Verification runs for every kill against the weapon active at that moment.
            _upgradeIsConfirment = false;
            // VerifyUpgrade only ever sets the flag to true, so the reset just above keeps an
            // earlier kill's confirmation from counting for this one.
            VerifyUpgrade(damager as Player);

            if(_upgradeIsConfirment)
                _numKills++;
        }
    }

    protected override void OnMissionFinished(Mission1.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
    {
        if(Mission.IsSuccess(reason))
        {
            if(!IsFulfilled())
            {
                if(_numKills >= Util.ConvertGeneric<int>(arguments[0]))
                {
                    Fulfill();
                }
            }
        }

        base.OnMissionFinished(reason, mission, difficulty);
    }

    private bool _upgradeIsConfirment = false;

    private int _numKills = 0;
}
