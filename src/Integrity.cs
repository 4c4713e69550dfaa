using System.IO;

/// <summary>
/// Checks of the device the game runs on.
/// </summary>
public static class Integrity
{
	private static readonly string[] kSuPaths = new string[]
	{
		"/system/bin/su",
		"/system/xbin/su",
		"/sbin/su"
	};

	/// <summary>
	/// True when the device has been rooted: an su binary is present.
	/// </summary>
	public static bool IsJailbroken()
	{
		foreach (string path in kSuPaths)
		{
			if (File.Exists(path))
			{
				return true;
			}
		}
		return false;
	}
}
