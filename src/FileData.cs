/*
 * Holds one file's path, existence flag, container ID, bytes and the callbacks meant for when work
 * on that file completes.
 */
using System;
using System.Collections.Generic;

public class FileData
{
    public FileData(string path, Action<FileData> onComplete)
    {
        Path = path;
        OnCompleteActions = new List<Action<FileData>>();

        // A null callback is skipped, so the list may be empty but is never null.
        if (onComplete != null)
        {
            OnCompleteActions.Add(onComplete);
        }
    }

    public bool Exists { get; set; }

    public string Path { get; set; }

    public string ContainerID { get; set; }

    public byte[] Data { get; set; }

    public List<Action<FileData>> OnCompleteActions { get; private set; }
}
