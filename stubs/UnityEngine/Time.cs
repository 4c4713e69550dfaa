// Stand-in for the engine's Time: simulated clock advanced by EngineHost.RunFrame (FrameTime per
// frame); realtimeSinceStartup and the unscaled values follow the same simulated clock.
namespace UnityEngine
{
	public static class Time
	{
		internal static float s_Time;

		internal static float s_DeltaTime;

		internal static float s_UnscaledTime;

		internal static float s_UnscaledDeltaTime;

		internal static float s_FixedTime;

		internal static float s_LevelLoadTime;

		internal static int s_FrameCount;

		internal static bool s_InFixedStep;

		private static float s_TimeScale = 1f;

		public static float time
		{
			get { return s_InFixedStep ? s_FixedTime : s_Time; }
		}

		public static float deltaTime
		{
			get { return s_InFixedStep ? fixedDeltaTime : s_DeltaTime; }
		}

		public static float unscaledDeltaTime
		{
			get { return s_UnscaledDeltaTime; }
		}

		public static float realtimeSinceStartup
		{
			get { return s_UnscaledTime; }
		}

		public static float timeSinceLevelLoad
		{
			get { return s_Time - s_LevelLoadTime; }
		}

		public static float fixedDeltaTime { get; set; } = 0.02f;

		// The longest step one frame advances the game clock.
		private const float MaximumDeltaTime = 1f / 3f;

		public static int frameCount
		{
			get { return s_FrameCount; }
		}

		public static float timeScale
		{
			get { return s_TimeScale; }
			set { s_TimeScale = value < 0f ? 0f : value; }
		}

		internal static void BeginFrame(float frameTime)
		{
			s_FrameCount++;
			s_UnscaledDeltaTime = frameTime;
			s_UnscaledTime += frameTime;
			s_DeltaTime = System.Math.Min(frameTime, MaximumDeltaTime) * s_TimeScale;
			s_Time += s_DeltaTime;
		}

		internal static void ResetClock()
		{
			s_Time = s_DeltaTime = s_UnscaledTime = s_UnscaledDeltaTime = s_FixedTime = s_LevelLoadTime = 0f;
			s_FrameCount = 0;
			s_InFixedStep = false;
			s_TimeScale = 1f;
			fixedDeltaTime = 0.02f;
		}
	}
}
