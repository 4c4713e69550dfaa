// Stand-in for the engine's UnityEngine.Assertions: a failed assertion is logged as the engine does.
namespace UnityEngine.Assertions
{
	public static class Assert
	{
		public static void IsTrue(bool condition)
		{
			IsTrue(condition, null);
		}

		public static void IsTrue(bool condition, string message)
		{
			if (!condition)
			{
				Debug.Write(LogType.Assert, "Assertion failed. " + message);
			}
		}
	}
}
