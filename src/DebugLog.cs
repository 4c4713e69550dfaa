using System;

using UnityEngine;

/// <summary>
/// Forwards messages to OnPrintEvent subscribers, and echoes Print calls to the Unity console.
/// </summary>
public class DebugLog : Singleton<DebugLog>
{
    public enum Type
    {
        Message = 0,
        Warning,
        Error,
        Action,
        Cache,
        Network,
        System,
        Screen,
        Server,
        Io,
        Inventory,
        Adventure,
        Localization,
        Memory,
        Analytics,
        Bundle,
        Event,
        Advertizing,
        Store,
       	Iap,
        /// <summary>
        /// Count is the number of real types and must stay last.
        /// </summary>
        Count,
    };

    private OutputFile logFile;
    private HdSettingsBool settingLogFile;
    private bool isLogCallbackActive = true;

    public delegate void PrintCallback(Type type, string message);
    public event PrintCallback OnPrintEvent;

    public static void Print(Type type, string message)
    {
        // Print echoes to Debug.Log. LogCallback passes false so Unity log entries are not sent
        // back to the console.
        Singleton<DebugLog>.Instance.InternalPrint(type, message, true);
    }

    public static void Print(string message)
    {
        Print(Type.Message, message);
    }

    /// <summary>
    /// The log file is closed only when the finalizer runs.
    /// </summary>
    ~DebugLog()
    {
        if (logFile != null) {
            logFile.close();
        }

    }


    public void Initialize()
    {
        Print(Type.Io, "Log Initialized");
    }

    private void InternalPrint(Type type, string message, bool echo)
    {
        if (OnPrintEvent != null)
        {
            OnPrintEvent(type, message);
        }
        if (echo)
        {
            Debug.Log(string.Format("{0}: {1}", type, message));
        }
    }
    
    /// <summary>
    /// Plain LogType.Log entries are dropped. Others get a type prefix and the stack trace, if
    /// present, before forwarding.
    /// </summary>
    private void LogCallback(string logString, string stackTrace, LogType type)
    {
        if (!isLogCallbackActive)
        {
    	    return;
        }

        // convert unity log type to local log type
        Type logDebugType;
        switch (type)
        {
            case LogType.Error:
            logDebugType = Type.Error;
            break;
            case LogType.Warning:
            logDebugType = Type.Warning;
            break;
            case LogType.Assert:
            logDebugType = Type.Error;
            break;
            case LogType.Exception:
            logDebugType = Type.Error;
            break;
            default:
            logDebugType = Type.Message;
            break;
        }

        // manipulate strings
        if (type != LogType.Log)
        {
            logString = string.Format("{0}: {1}", type.ToString(), logString);
            // only append stacktrace when needed
            if (!string.IsNullOrEmpty(stackTrace))
            {
                logString = string.Format("{0}\nStack Trace:-\n{1}", logString, stackTrace);
            }
        }

        if (type != LogType.Log)
        {
            InternalPrint(logDebugType, logString, false);
        }
        
        // Asserts and exceptions quit the application.
        if (type == LogType.Assert || type == LogType.Exception)
        {
            Application.Quit();
        }
    }
}
