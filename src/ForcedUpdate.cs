/// <summary>
/// Compares this build with the game version that the settings require (required_game_version)
/// and gives the store page to update from (store_game_url).
/// </summary>
public static class ForcedUpdate
{
	/// <summary>
	/// True when this build is older than the required version: it may not be played.
	/// </summary>
	public static bool NeedToQuit()
	{
		HdSettingsString required = Main.Instance.Settings.GetString("required_game_version");
		if (required == null)
		{
			return false;
		}
		HdVersion requiredVersion = new HdVersion();
		HdVersion buildVersion = new HdVersion();
		if (!requiredVersion.setFromString(required.Value) || !buildVersion.setFromString(HdBuildInfo.kVersion))
		{
			return false;
		}
		if (buildVersion.major != requiredVersion.major)
		{
			return buildVersion.major < requiredVersion.major;
		}
		if (buildVersion.minor != requiredVersion.minor)
		{
			return buildVersion.minor < requiredVersion.minor;
		}
		return buildVersion.micro < requiredVersion.micro;
	}

	/// <summary>
	/// True when this build is older than the version the settings require.
	/// </summary>
	public static bool NeedToUpdate()
	{
		return !Main.Instance.IsVersionUptoDate;
	}

	public static string GetUpdateURL()
	{
		return Main.Instance.Settings.GetString("store_game_url").Value;
	}
}
