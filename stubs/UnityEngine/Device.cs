// Stand-in for the game engine's device and settings classes (4.x scripting API): one fixed screen of
// 1280x720, an Android device, and the quality settings the game names. Plain holders of values.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get { return 1280; } }

		public static int height { get { return 720; } }

		public static float dpi { get { return 320f; } }

		public static int sleepTimeout { get; set; } = -2;
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return "Stand-in Android device"; } }

		public static string operatingSystem { get { return "Android OS 4.4.2"; } }

		public static string graphicsDeviceName { get { return "Stand-in GPU"; } }

		// Stable for this machine, as a device id is for a device.
		public static string deviceUniqueIdentifier
		{
			get
			{
				uint h = 2166136261u;
				foreach (char c in System.Environment.MachineName) h = (h ^ c) * 16777619u;
				return h.ToString("x8") + "0000000000000000000000000000000".Substring(0, 24);
			}
		}
	}

	public enum AnisotropicFiltering
	{
		Disable = 0,
		Enable = 1,
		ForceEnable = 2
	}

	public enum BlendWeights
	{
		OneBone = 1,
		TwoBones = 2,
		FourBones = 4
	}

	// The quality levels are the ones the game selects by name.
	public static class QualitySettings
	{
		private static int s_Level;

		public static string[] names { get { return new string[] { "AndroidHigh", "PC&Mac" }; } }

		public static int GetQualityLevel() { return s_Level; }

		public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }

		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { s_Level = Mathf.Clamp(index, 0, names.Length - 1); }

		public static int antiAliasing { get; set; }

		public static int masterTextureLimit { get; set; }

		public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;

		public static BlendWeights blendWeights { get; set; } = BlendWeights.TwoBones;

		public static int vSyncCount { get; set; }

		public static int particleRaycastBudget { get; set; } = 256;
	}

	public static class AudioSettings
	{
		public static int outputSampleRate { get; set; } = 44100;
	}
}
