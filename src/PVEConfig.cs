/*
 * Turns the saved PVE event tuning values and the player's stats into a difficulty ID, a
 * recommended attack value and base victory points. It also reads a weapon multiplier from the
 * currently active event. The three difficulty-based methods pick aFe, aFm or aFh for Easy, Normal
 * or Hard, and keep 1 for any other value. Only GetAttackRecommendation changes state: it
 * overwrites the value that attackRecommended_saved exposes, so that property reads 0 until it has
 * run.
 */
using UnityEngine;
/// <summary>
/// Handles the difficulty calculation(and balance factor calculations) for PVE.
/// </summary>
public class PVEConfig : Singleton<PVEConfig>
{
    //Get Attack Recommended for the player from the previous match that they did not win. Calcualted on player victory/loss to the team
    float _attackRecommended_saved = 0.0f;
    public float attackRecommended_saved
    {
        get { return _attackRecommended_saved; }
    }


    public int  CalculateDifficultyID(Mission.Difficulty difficulty)
    {
        GlobalAssaultEventData events = Singleton<MissionManager>.Instance.GetSavedPVEEventData();
        float difficultyFactor = 1f;
        float missionFactorDiff = 1f;
        float missionFactorDiffConstant = 1f;
        float attackPowerNormalizedPower = 1f;

        switch (difficulty)
        {
            case Mission.Difficulty.Easy:
                missionFactorDiff = events.aFe;
                missionFactorDiffConstant = events.easyDiffConstant;
                break;
            case Mission.Difficulty.Normal:
                missionFactorDiff = events.aFm;
                missionFactorDiffConstant = events.medDiffConstant;
                break;
            case Mission.Difficulty.Hard:
                missionFactorDiff = events.aFh;
                missionFactorDiffConstant = events.hardDiffConstant;
                break;
            default:
                break;
        }

        attackPowerNormalizedPower = 1f;
        float  attackPowerDefault = events.attackPower;
        int numberOfMatchesPlayerPlayed = Main.Instance.PlayerInfo.stats.numberOfPVEMissionsPlayed;
        float balanceVariable = events.balanceVar;
        float balanceConst = events.bAf;

        // Normalized power is A*f + (A*n/(A+b))^(f*c), where A is the event attack power, f the
        // difficulty factor, n the missions played, b balanceVar and c bAf. Example: A=100, b=100,
        // n=10, f=1, c=2 gives 100 + (1000/200)^2 = 125.
        attackPowerNormalizedPower = attackPowerDefault * missionFactorDiff + Mathf.Pow(attackPowerDefault * numberOfMatchesPlayerPlayed / (attackPowerDefault + balanceVariable), missionFactorDiff * balanceConst);

        difficultyFactor = attackPowerNormalizedPower * missionFactorDiffConstant;

        // The power is scaled by the difficulty constant, clamped to 1..maxDiffID, then floored.
        // For example, 125 with a constant of 0.5 gives 62.5, which floors to 62 when maxDiffID is
        // at least that.
        return Mathf.FloorToInt(Mathf.Clamp(difficultyFactor, 1, Main.Instance.Data.common.maxDiffID));
    }

    public int GetAttackRecommendation(Mission.Difficulty difficulty)
    {
        GlobalAssaultEventData events = Singleton<MissionManager>.Instance.GetSavedPVEEventData();
        float missionFactorDiff = 1f;

        switch (difficulty)
        {
            case Mission.Difficulty.Easy:
                missionFactorDiff = events.aFe;
                break;
            case Mission.Difficulty.Normal:
                missionFactorDiff = events.aFm;
                break;
            case Mission.Difficulty.Hard:
                missionFactorDiff = events.aFh;
                break;
            default:
                break;
        }

        // A win scales the previous recommendation by bAf, so 200 with bAf 1.5 becomes 300. A loss
        // scales it by (1 - lossPercent / 100) and then keeps it no lower than the event's base
        // attack power.
        if (Main.Instance.PlayerInfo.stats.pveLastMatchWon == true)
        {
            _attackRecommended_saved = Main.Instance.PlayerInfo.stats.attackRecommendedPrev * events.bAf;
        }
        else
        {
            _attackRecommended_saved = Main.Instance.PlayerInfo.stats.attackRecommendedPrev * (1 - events.lossPercent / 100);
            float attackPowerDefault = events.attackPower;
            _attackRecommended_saved = Mathf.Max(attackPowerDefault, _attackRecommended_saved);
        }

        // The saved value leaves out the difficulty factor, which is applied only to the returned
        // number and rounded up: a saved 300 with factor 2 returns 600.
        return Mathf.CeilToInt(_attackRecommended_saved * missionFactorDiff);
    }

    public int GetBaseVictoryPoints(Mission.Difficulty difficulty)
    {
        GlobalAssaultEventData events = Singleton<MissionManager>.Instance.GetSavedPVEEventData();
        float missionFactorDiff = 1f;

        switch (difficulty)
        {
            case Mission.Difficulty.Easy:
                missionFactorDiff = events.aFe;
                break;
            case Mission.Difficulty.Normal:
                missionFactorDiff = events.aFm;
                break;
            case Mission.Difficulty.Hard:
                missionFactorDiff = events.aFh;
                break;
            default:
                break;
        }

        float attackPowerNormalizedPower = 1f;
        float attackPowerDefault = events.attackPower;
        int numMatchesPlayed = Main.Instance.PlayerInfo.stats.numberOfPVEMissionsPlayed;
        float balanceVariable = events.balanceVar;
        float balanceConst = events.bAf;

        // Same normalized power as CalculateDifficultyID, but without the difficulty constant and
        // without any clamp.
        attackPowerNormalizedPower = attackPowerDefault * missionFactorDiff + Mathf.Pow(attackPowerDefault * numMatchesPlayed / (attackPowerDefault + balanceVariable), missionFactorDiff * balanceConst);

        // The power is raised to vpGrowthFactor and rounded up: 125 with a factor of 0.5 gives
        // 11.18, which becomes 12.
        float baseGrowthPoint = Mathf.Pow(attackPowerNormalizedPower, events.vpGrowthFactor);

        return Mathf.CeilToInt(baseGrowthPoint);
    }


    public int WeaponBonus()
    {
        // Reads the currently active event, not the saved PVE data, and that event may be null. A
        // valid upgrade takes precedence over the plain weapon modifier.
        GlobalAssaultEventData events = Singleton<MissionManager>.Instance.GetCurrentActiveGlobalAssaultEventData();
        if (events != null && events.PlayerHasValidWeapon())
        {
            if (events.IsValidUpgrade())
            {
                return events.ammoMod;
            }
            return events.weaponMod;
        }
        return 1; // no bonus
    }
}
