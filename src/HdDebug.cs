using System;
using UnityEngine;

/// <summary>
/// The Assert bodies are empty, so a false condition has no effect. Call-site arguments, such as
/// formatted messages, are still evaluated.
/// </summary>
public static class HdDebug
{
    /// <summary>
    /// Make sure the condition is true, otherwise
    /// log a failure message and break.
    /// </summary>
    /// <param name="condition">
    /// A <see cref="System.Boolean"/>
    /// </param>
    /// <param name="message">
    /// The message to be output on failure.
    /// </param>
    public static void Assert(bool condition, string message)
    {
    }

    /// <summary>
    /// Versions of Assert for checking conditions are the same.
    /// </summary>
    public static void Assert(bool condition)
    {
    }

    /// <summary>
    /// Log a message to the debug output.
    /// </summary>
    /// <param name="message">
    /// The message to be printed to the output.
    /// </param>

    public static void Log(string message)
    {
        DebugLog.Print(DebugLog.Type.Message, message);
    }

    /// <summary>
    /// Log a warning to the debug output.
    /// </summary>
    /// <param name="log">
    /// The log message.
    /// </param>
    public static void Warning(string message)
    {
        DebugLog.Print(DebugLog.Type.Warning, message);
    }
    /// <summary>
    /// The message goes through DebugLog, which echoes via Debug.Log, and again through
    /// Debug.LogError. It therefore shows twice in the console.
    /// </summary>
    public static void Error(string message)
    {
        DebugLog.Print(DebugLog.Type.Error, message);
        Debug.LogError(message);
    }
}
