using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The HD version of the Input File.
/// 
/// We need to overcome some issues with Android not allowing
/// reads from the StreamingAssets folder through the F.O API.
/// 
/// To work round this, the reads are instead achieved using some
/// heap memory and a char array.
/// </summary>
public class HdInputFile
{
    
    private string fullPath;
    private byte[] data; 

    /// <summary>
    /// A missing file or a failed open leaves data null. Length then returns 0 and GetAsText
    /// returns null.
    /// </summary>
    public HdInputFile(string filePath)
    {
        // Open the file
        //      Store the contents of the file as binary in a char
        //      buffer.
        data = null;
        fullPath = filePath;
        FileStream input = null;

        try
        {
            if (!File.Exists(fullPath))
            {
                return;
            }
            input = File.OpenRead(fullPath);
        }
        catch(Exception e)
        {
            DebugLog.Print(DebugLog.Type.Io,
                string.Format("Failed to load file {0}.\nCaught Exception: {1}.", filePath, e.ToString()));
            return;
        }
 
        // The whole file is read into memory; its length is cast to int.
        int inputLen = (int)input.Length;
        data = new byte[inputLen];

        if (data != null)
        {
            // A single Read call; its count is only compared by Assert.
            int actualLen = input.Read(data, 0, inputLen);
            HdDebug.Assert(actualLen == inputLen);
        }

        input.Close();
    }

    // Destructor 
    ~HdInputFile()
    {
        
    }
    
    /// <summary>
    /// Retrieve the data within this file as a char buffer
    /// NOTE: cannot be sure of the validity of the string. This is
    /// more just the data within the file.
    /// </summary>
    /// <returns>
    /// The data within this file as (potentially) a string.
    /// </returns>
    public string GetAsText()
    {
        if (data != null)
        {
            // Bytes are decoded as UTF-8 whether or not they form valid text.
            return System.Text.Encoding.UTF8.GetString(data);
        }
        return null;
    }

    /// <summary>
    /// Gets the length of the data within this file.
    /// </summary>
    public int Length
    {
        get { return (data != null) ? data.Length : 0; }
    }
    
    public byte[] Data
    {
        get { return data; }
    }
}
