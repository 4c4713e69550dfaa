using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// Static helpers for config paths, files, strings and enums.
/// </summary>
public static class HdUtils
{
	private const string kConfigFolder = "BundleData/Config";

	/// <summary>
	/// Path of a config file: BundleData/Config/{folder}/{fileName}, where the folder is "Core"
	/// unless the A/B testing file list routes the file to a test group's folder.
	/// </summary>
	public static string GetConfigPath(string fileName)
	{
		string folder = "Core";
		if (Main.Instance != null && Main.Instance.ABTestingFilesData != null)
		{
			folder = Main.Instance.ABTestingFilesData.GetFolderName(Main.Instance.ABTestinGroup, fileName);
		}
		return string.Format("{0}/{1}/{2}", kConfigFolder, folder, fileName);
	}

	/// <summary>
	/// Mission XML paths are relative to BundleData/Config/Missions.
	/// </summary>
	public static string GetConfigMissionsPath(string missionPath)
	{
		return string.Format("{0}/Missions/{1}", kConfigFolder, missionPath);
	}

	public static string GetFilePathWithoutExtension(string path)
	{
		return Util.GetPathWithoutExtension(path);
	}

	public static string GetPathWithOutExtension(string path)
	{
		return Util.GetPathWithoutExtension(path);
	}

	/// <summary>
	/// Reads a JSON file into T; throws when the file is missing or does not hold a T.
	/// </summary>
	public static T DeserializeJsonFile<T>(string path)
	{
		return JsonSerializer.Deserialize<T>(File.ReadAllText(path));
	}

	public static bool Contains(string source, string value, StringComparison comparison)
	{
		return source.IndexOf(value, comparison) >= 0;
	}

	public static bool CompareSha1Hash(string hash1, string hash2)
	{
		return string.Equals(hash1, hash2, StringComparison.OrdinalIgnoreCase);
	}

	public static void DeleteFileIfExists(string path)
	{
		if (File.Exists(path))
		{
			File.Delete(path);
		}
	}

	public static void CopyFile(string srcPath, string dstPath)
	{
		File.Copy(srcPath, dstPath, true);
	}

	public static void CreateDirectoryIfNotExists(string path)
	{
		if (!Directory.Exists(path))
		{
			Directory.CreateDirectory(path);
		}
	}

	/// <summary>
	/// Folds the items from the left, e.g. Reduce(Path.Combine, "a", "b", "c") gives "a/b/c".
	/// </summary>
	public static T Reduce<T>(Func<T, T, T> func, params T[] items)
	{
		return items.Aggregate(func);
	}

	public static string[] SplitAndTrim(string text, string[] separators)
	{
		return text.Split(separators, StringSplitOptions.RemoveEmptyEntries)
			.Select(x => x.Trim())
			.Where(x => x.Length > 0)
			.ToArray();
	}

	public static bool stringToEnum<T>(string text, out T value)
	{
		return EnumUtils.stringToEnum(text, out value);
	}

	public static T stringToEnum<T>(string text)
	{
		T value;
		EnumUtils.stringToEnum(text, out value);
		return value;
	}

	/// <summary>
	/// The hard currency price of skipping the given time: the price of the first step of
	/// Common.xml's instantUpgradeTimers ("seconds:price" pairs) that covers the time, or of the
	/// last step for longer times. No time left costs nothing.
	/// </summary>
	public static int GetInstantHCforTime(double seconds)
	{
		if (seconds <= 0)
		{
			return 0;
		}
		int price = 0;
		foreach (KeyValuePair<long, int> step in Main.Instance.Data.common.instantUpgradeTimersValues.OrderBy(x => x.Key))
		{
			price = step.Value;
			if (seconds <= step.Key)
			{
				break;
			}
		}
		return price;
	}

	public static string GetStringForCostAmount(int amount)
	{
		return amount.ToString("N0");
	}

	public static void calcuateAndPrintOutMemory(string message)
	{
		DebugLog.Print(DebugLog.Type.Memory, string.Format("{0} Memory used: {1:0.0} MB", message, HdNativeUtils.CurrentUsedMemory() / (1024f * 1024f)));
	}
}
