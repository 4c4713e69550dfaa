// Stand-in for the game engine's Random (4.x scripting API): a seeded pseudo-random source. As the
// clock it runs on is the simulated one, it starts from one seed, again at each EngineHost.Reset, so
// a run plays the same each time.
namespace UnityEngine
{
	public sealed class Random
	{
		internal const int StartSeed = 0;

		private static int s_Seed = StartSeed;
		private static System.Random s_Random = new System.Random(s_Seed);

		public static int seed
		{
			get { return s_Seed; }
			set
			{
				s_Seed = value;
				s_Random = new System.Random(value);
			}
		}

		// In [0, 1], both ends included.
		public static float value { get { return (float)(s_Random.Next(0, 16777217) / 16777216.0); } }

		public static float Range(float min, float max) { return min + (max - min) * value; }

		// min included, max excluded.
		public static int Range(int min, int max)
		{
			if (max <= min) return min;
			return s_Random.Next(min, max);
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 v;
				do
				{
					v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
				}
				while (v.sqrMagnitude > 1f);
				return v;
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				Vector3 v;
				do
				{
					v = insideUnitSphere;
				}
				while (v.sqrMagnitude < 1E-06f);
				return v.normalized;
			}
		}
	}
}
