using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using UnityEngine;

/// <summary>
/// Device queries and file work that the platform layer answers; here they are answered from this
/// machine.
/// </summary>
public static class HdNativeUtils
{
	/// <summary>
	/// Two-letter code of the device's region, e.g. "US".
	/// </summary>
	public static string Country()
	{
		return RegionInfo.CurrentRegion.TwoLetterISORegionName;
	}

	/// <summary>
	/// The user's languages by priority, comma-separated, e.g. "en".
	/// </summary>
	public static string PreferredLanguages()
	{
		return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
	}

	/// <summary>
	/// Bytes of managed memory in use.
	/// </summary>
	public static int CurrentUsedMemory()
	{
		return (int)Math.Min(GC.GetTotalMemory(false), int.MaxValue);
	}

	public static void LaunchStoreForUpdate(string url)
	{
		Application.OpenURL(url);
	}

	/// <summary>
	/// Extracts the single file that a cache zip holds to dstPath, replacing any file there.
	/// Returns false when the archive cannot be read or holds no file.
	/// </summary>
	public static bool Unzip(string srcPath, string dstPath)
	{
		try
		{
			using (ZipArchive archive = ZipFile.OpenRead(srcPath))
			{
				foreach (ZipArchiveEntry entry in archive.Entries)
				{
					if (entry.FullName.EndsWith("/"))
					{
						continue;
					}
					string folder = Path.GetDirectoryName(dstPath);
					if (!string.IsNullOrEmpty(folder))
					{
						Directory.CreateDirectory(folder);
					}
					entry.ExtractToFile(dstPath, true);
					return true;
				}
			}
		}
		catch (Exception e)
		{
			DebugLog.Print(DebugLog.Type.Io, string.Format("Unzip of {0} failed: {1}", srcPath, e.Message));
		}
		return false;
	}
}
