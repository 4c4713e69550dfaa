using System;

/// <summary>
/// The time that the game can trust: taken from a time server, not the device clock. Gives
/// DateTime.MinValue while disabled or while no server has answered.
/// </summary>
public class ServerTime
{
	private static bool sEnabled;
	private static ServerTimeDefaultSNTPClient sClient;

	/// <summary>
	/// Turns server time on or off, keeping the client already given.
	/// </summary>
	public static void Init(bool enabled)
	{
		sEnabled = enabled;
	}

	public static void Init(bool enabled, ServerTimeDefaultSNTPClient client)
	{
		sEnabled = enabled;
		if (sClient != null && sClient != client)
		{
			sClient.Stop();
		}
		sClient = client;
	}

	public static DateTime GetCurrentUTCTime()
	{
		if (!sEnabled || sClient == null)
		{
			return DateTime.MinValue;
		}
		return sClient.GetCurrentUTCTime();
	}

	public static DateTime GetCurrentLocalTime()
	{
		DateTime utcTime = GetCurrentUTCTime();
		if (utcTime == DateTime.MinValue)
		{
			return DateTime.MinValue;
		}
		return utcTime.ToLocalTime();
	}
}
