/*
 * Describes one wave of a stage as a spawn string and turns it into per-enemy-id counts. SpawnWhom
 * must run before TotalEnemy, which sums the dictionary SpawnWhom caches.
 */
using System;
using System.Linq;
using System.Collections.Generic;

public class WaveData1 : BaseData
{
    public int stage;
    public int wave;
    public string spawn;
    public string intensity;
    private Dictionary<string, int> mCachedSpawnDict;
    
    public override void Process()
    {
        spawn = spawn.Trim();
    }

    public override void Check()
    {
    }

    public static void CheckAll(IEnumerable<WaveData> data)
    {
    }

    public Dictionary<string, int> SpawnWhom()
    {
        // ToDictionary throws ArgumentException if two names map to the same id.
        mCachedSpawnDict = Util.HumanListToDict(spawn).ToDictionary(p => Hive.NameToId(p.Key), p => (int)p.Value);
        return mCachedSpawnDict;
    }

    public int TotalEnemy()
    {
        int ret = 0;

        // The cache is null until SpawnWhom has run, so this loop would throw
        // NullReferenceException.
        foreach (var pair in mCachedSpawnDict)
        {
            ret += pair.Value;
        }

        return ret;
    }
}
