/// <summary>
/// Tracks whether the shaders have been warmed up in this boot; Boot resets it on each start.
/// </summary>
public static class ShaderWarmUp
{
	private static bool sIsWarmedUp;

	public static void Reset()
	{
		sIsWarmedUp = false;
	}
}
