using System;
using System.IO;

using UnityEngine;

public static class HdPlatformUtils
{
    public static bool IsIos()
    {
        return Application.platform == RuntimePlatform.IPhonePlayer;
    }
    
    public static bool IsEditor()
    {
        // Only the Windows and macOS editors count as editor.
        return Application.platform == RuntimePlatform.WindowsEditor ||
            Application.platform == RuntimePlatform.OSXEditor;
    }

    public static bool IsIpadFamily()
    {
        if (!IsIos())
        {
            return false;
        }
        string deviceModel = SystemInfo.deviceModel;
        // A device model shorter than four characters makes Substring throw
        // ArgumentOutOfRangeException.
        return deviceModel.Substring(0, 4) == "iPad";
    }

    public static string GetStreamingAssetsPath()
    {
        return Application.streamingAssetsPath;
    }
    
    /// <summary>
    /// Gets the persistent data folder of the application.
    /// </summary>
    /// <returns>
    /// The persistent data folder, the root.
    /// </returns>
    public static string GetPersistentDataPath()
    {
        return Application.persistentDataPath;
    }
    
    public static string GetApplicationRootPath()
    {
        // Splits on both separators and drops the last segment, e.g. "/a/b/Game_Data" becomes
        // "/a/b", rejoined with the platform separator.
        string[] appPathArray = Application.dataPath.Split(new char[] { Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar });
        Array.Resize<string>(ref appPathArray, appPathArray.Length - 1);
        return string.Join(Path.DirectorySeparatorChar.ToString(), appPathArray);
    }
    
    // Test if we're running on a high end ipad.
    public static bool IsHighGenerationIpad()
    {
        // Always false, so callers never take the high-end iPad path.
        return false;
	}
}
