/*
 * Unity component that copies a named file between the app's persistent data folder and iCloud
 * through FileManager, with two test buttons. Awake decides support from the OS version and
 * availability from FileManager. Save loads the local file, then writes its bytes to the matching
 * cloud path. Load finds the file's cloud path, then loads it. Each step passes a FileData to the
 * next handler; the last handler reports to the caller's stored delegate and clears the
 * in-progress flag, so only one Load or Save runs at a time.
 */
using System;
using System.IO;
using UnityEngine;

public class TestICloudScript : MonoBehaviour
{
    public delegate void OnLoadCompleteDelegate(string filename, byte[] data);

    public delegate void OnRemoteFileFindCompleteDelegate(string filename, string remotePath, bool success);

    public delegate void OnSaveCompleteDelegate(string filename, bool success);

    private OnSaveCompleteDelegate _onSaveCompleteDelegate;
    private OnLoadCompleteDelegate _onLoadCompleteDelegate;
    private OnRemoteFileFindCompleteDelegate _onRemoveFileFindCompleteDelegate;

    private string _localFindFilename;
    private string _localSaveFilename;

    /// <summary>
    /// Set by Load and Save and cleared only in OnLoadComplete or OnSaveComplete; while it is true,
    /// further Load or Save calls fail at once.
    /// </summary>
    private bool _isSynchronizationInProgress = false;

    private bool IsNetworkAvailable
    {
        get { return (Application.internetReachability != NetworkReachability.NotReachable); }
    }

    public bool IsSupported { get; private set; }
    public bool IsAvailable { get; private set; }

    public TestICloudScript()
    {
        _localFindFilename = string.Empty;
        _localSaveFilename = string.Empty;
    }

    private void CheckICloudAvailableAndSupported()
    {
        // Takes the text after the last space and splits it on dots, e.g. "iPhone OS 6.1" gives
        // "6.1", then ["6", "1"].
        string[] params1 = SystemInfo.operatingSystem.Substring(SystemInfo.operatingSystem.LastIndexOf(' ') + 1).Split('.');
        int majorIOS = 4;
        // On a parse failure TryParse sets majorIOS to 0, so an unreadable version counts as
        // unsupported.
        int.TryParse(params1[0], out majorIOS);
        if (majorIOS < 5)
        {
            IsAvailable = false;
            IsSupported = false;
        }
        else
        {
            FileManager.CheckCloudStorageAvailability();

            IsAvailable = FileManager.CloudStorageAvailable;
            IsSupported = true;
        }

        Debug.Log("CheckICloud(): " + majorIOS + " CloudStorageAvailable: " + FileManager.CloudStorageAvailable);
    }

    private void Awake()
    {
        CheckICloudAvailableAndSupported();
    }

    private void OnLocalFileLoadComplete(FileData result)
    {
        // With no local bytes the cloud write is skipped, and the same empty result goes to
        // OnSaveComplete, which reports failure.
        bool fileExists = result.Data != null;

        Debug.Log("ICloud.OnLocalFileLoadComplete " + fileExists);

        if (fileExists)
        {
            FileManager.SaveFile(GetCloudPath(_localSaveFilename), result.Data, OnSaveComplete);
        }
        else
        {
            OnSaveComplete(result);
        }
    }

    private void OnSaveComplete(FileData result)
    {
        // Success only means the result carries data. Clearing the delegate and the flag lets the
        // next Load or Save start.
        bool success = result.Data != null;

        Debug.Log("ICloud.OnSaveComplete " + success);

        if (_onSaveCompleteDelegate != null)
        {
            _onSaveCompleteDelegate(_localSaveFilename, success);
        }
        _onSaveCompleteDelegate = null;
        _isSynchronizationInProgress = false;
    }

    private string GetAutoSavePath(string filename)
    {
        // For "save" this gives "save" inside Application.persistentDataPath. The same local path
        // is turned into the cloud path by GetCloudPath.
        var path = Path.Combine(Application.persistentDataPath, filename);
        return path;
    }

    private string GetCloudPath(string filename)
    {
        var saveFilePath = GetAutoSavePath(filename);

        var path = FileManager.ConvertLocalPathToCloudPath(saveFilePath);

        return path;
    }

    private void OnFindRemoteFileComplete(FileData result)
    {
        // Stays empty when the file is not found, so the callback never gets a stale path.
        string remotePath = string.Empty;

        if (result.Exists)
        {
            remotePath = result.Path;
        }

        if (_onRemoveFileFindCompleteDelegate != null)
        {
            _onRemoveFileFindCompleteDelegate(_localFindFilename, remotePath, result.Exists);
        }
    }

    private void OnLoadComplete(FileData result)
    {
        Debug.Log("ICloud.OnSaveFileFindComplete " + (result.Data != null));

        if (_onLoadCompleteDelegate != null)
        {
            // Receives null data when no cloud file was found or loading gave no bytes.
            _onLoadCompleteDelegate(_localSaveFilename, result.Data);
        }

        _isSynchronizationInProgress = false;
        _onLoadCompleteDelegate = null;
    }

    private void OnSaveFileFindComplete(FileData result)
    {
        Debug.Log("ICloud.OnSaveFileFindComplete " + result.Exists);

        if (result.Exists)
        {
            FileManager.LoadFile(result.Path, OnLoadComplete);
        }
        else
        {
            // When no cloud file exists, the find result goes straight on, and its Data is
            // reported as the loaded bytes.
            OnLoadComplete(result);
        }
    }

    public void Load(string filename, OnLoadCompleteDelegate callback)
    {
        // A failed precondition answers the caller at once with null data and leaves the flag and
        // stored fields untouched.
        if (!IsSupported ||
            !IsAvailable ||
            _isSynchronizationInProgress ||
            !IsNetworkAvailable)
        {
            if (callback != null)
            {
                callback(filename, null);
            }

            return;
        }

        Debug.Log("ICloud.Load ");

        _isSynchronizationInProgress = true;
        _onLoadCompleteDelegate = callback;

        // Shared with Save; the completion handlers report this name to the caller.
        _localSaveFilename = filename;

        FileManager.FindFilePathInCloud(_localSaveFilename, OnSaveFileFindComplete);
    }

    public void Save(string filename, OnSaveCompleteDelegate callback)
    {
        if (!IsSupported ||
            !IsAvailable ||
            _isSynchronizationInProgress ||
            !IsNetworkAvailable)
        {
            if (callback != null)
            {
                callback(filename, false);
            }

            return;
        }

        Debug.Log("ICloud.Save - start");

        _isSynchronizationInProgress = true;
        _onSaveCompleteDelegate = callback;
        _localSaveFilename = filename;

        var saveFilePath = GetAutoSavePath(_localSaveFilename);

        // Reads the local copy first; OnLocalFileLoadComplete then writes it to the cloud.
        FileManager.LoadFile(saveFilePath, OnLocalFileLoadComplete);
    }

    public void CheckForRemoteFileExists(string filename, OnRemoteFileFindCompleteDelegate callback)
    {
        // Does not check or set the in-progress flag, so it can run alongside Load or Save; its
        // file name and callback live in their own fields.
        if (!IsSupported ||
            !IsAvailable ||
            !IsNetworkAvailable)
        {
            if (callback != null)
            {
                callback(filename, null, false);
            }
            return;
        }

        FileManager.FindFilePathInCloud(filename, OnFindRemoteFileComplete);
        _localFindFilename = filename;
        _onRemoveFileFindCompleteDelegate = callback;
    }

    // Test
    public void OnSaveCompl(string filename, bool success)
    {
        Debug.Log("SaveComplete " + success);
    }

    public void OnLoadCompl(string filename, byte[] data)
    {
        Debug.Log("LoadComplete " + (data != null));
    }

    private void OnGUI()
    {
        // The buttons appear only when Awake found iCloud both supported and available; both
        // buttons use the file name "save".
        if (IsSupported &&
            IsAvailable)
        {
            if (GUILayout.Button("Load111", GUILayout.Height(256)))
            {
                Load("save", OnLoadCompl);
            }
            if (GUILayout.Button("Save111", GUILayout.Height(256)))
            {
                Save("save", OnSaveCompl);
            }
        }
    }
}
