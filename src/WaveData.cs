/*
 * Holds one wave's data row. Process trims spawn and reads the "time" and "boss" entries of
 * nextCond into nextDelay and bossHealth, using 0 when an entry is absent. SpawnWhom turns spawn
 * into counts keyed by Hive ids and caches the result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public class WaveData : BaseData
{
	public string mission;
	public int stage;
	public int wave;
	public string spawn;
	public int enemiesLeft;
	public string nextCond;
	public float timeLimit;
	public string intensity;
	public int informants;

	// Computed values
	public float nextDelay;
	public float bossHealth;

	private Dictionary<string, int> _cachedSpawnDict;

	public override void Process()
	{
		spawn = spawn.Trim();

		var dict = Util.HumanModsToDictionary(nextCond);
		// Only the first value of each key is read, and the invariant culture means "1.5" parses
		// the same in every locale.
		nextDelay = dict.ContainsKey("time") ? Single.Parse(dict["time"][0], CultureInfo.InvariantCulture) : 0.0f;
		bossHealth = dict.ContainsKey("boss") ? Single.Parse(dict["boss"][0], CultureInfo.InvariantCulture) : 0.0f;
	}

	public override void Check()
	{
	}

	static string WavesNames(IEnumerable<WaveData> waves)
	{
		return String.Join(", ", waves.Select(w => String.Format("[{0}]{1}:{2}-{3}", w.id, w.mission, w.stage, w.wave)).ToArray());
	}

	public static void CheckAll(IEnumerable<WaveData> data)
	{
	}

	public Dictionary<string, int> SpawnWhom()
	{
		// Built on the first call and reused afterwards, so later edits to spawn are not seen.
		return _cachedSpawnDict ?? (_cachedSpawnDict = Util.HumanListToDict(spawn).ToDictionary(p => Hive.NameToId(p.Key), p => (int) p.Value));
	}
}
