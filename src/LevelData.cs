/// <summary>
/// Per-level row holding the XP needed for the next level and the soft, hard and rp rewards.
/// </summary>
public class LevelData : BaseData
{
    public int level;
    public int nextLevelXP;
    public int rewardSoft;
    public int rewardHard;
    public int rewardRp;

    public LevelData()
    {
    }
}
