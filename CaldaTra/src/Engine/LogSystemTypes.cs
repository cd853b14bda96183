/*
 * Declares the logging contract: a log system that sends messages to writers, either globally or
 * per trace source, at six severity levels, together with the writer interface, the message record
 * and a pair of app pause and resume events. Each level has a plain overload, a formatted overload
 * with args, and source-tagged forms of both, while LogLine takes the level as either the enum or
 * an int.
 */
using System;
using System.Collections.Generic;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine;

/// <summary>
/// Pause and resume notifications for the app.
/// </summary>
public interface IAppLifecycleEvents
{
    event EventHandler OnAppPause;
    event EventHandler OnAppResume;
}

public interface ILogSystem : ISystem
{
    string GameName { get; set; }
    /// <summary>
    /// Writers keyed by source name, each key holding its own list of writers.
    /// </summary>
    Dictionary<string, List<ILogWriter>> MappedListenerWriters { get; }

    void AddLogWriter(ILogWriter writer);
    /// <summary>
    /// Registers the writer only for the given source, as opposed to the overload without a source.
    /// </summary>
    void AddLogWriter(ILogWriter writer, string source);
    
    void LogSuperVerbose(string message);
    void LogSuperVerbose(string message, params object[] args);
    void LogSuperVerboseSource(string message, string tracesource);
    void LogSuperVerboseSource(string message, string tracesource, params object[] args);

    void LogVerbose(string message);
    void LogVerbose(string message, params object[] args);
    void LogVerboseSource(string message, string tracesource);
    void LogVerboseSource(string message, string tracesource, params object[] args);

    void LogInfo(string message);
    void LogInfo(string message, params object[] args);
    void LogInfoSource(string message, string tracesource);
    void LogInfoSource(string message, string tracesource, params object[] args);

    void LogWarning(string message);
    void LogWarning(string message, params object[] args);
    void LogWarningSource(string message, string tracesource);
    void LogWarningSource(string message, string tracesource, params object[] args);

    void LogError(string message);
    void LogError(string message, params object[] args);
    void LogErrorSource(string message, string tracesource);
    void LogErrorSource(string message, string tracesource, params object[] args);

    void LogCritical(string message);
    void LogCritical(string message, params object[] args);
    void LogCriticalSource(string message, string tracesource);
    void LogCriticalSource(string message, string tracesource, params object[] args);

    void LogLine(string message, LogLevel level);
    /// <summary>
    /// Takes the level as a plain int, the same form that LogMessage.Level stores.
    /// </summary>
    void LogLine(string message, int level);
    void LogLine(string message, LogLevel level, params object[] args);
    void LogLine(string message, int level, params object[] args);
    void LogLineSource(string message, int level, string tracesource);
    void LogLineSource(string message, int level, string tracesource, params object[] args);

    string FormatMessage(LogMessage message);
}

/// <summary>
/// The numbering runs from 0 for Critical to 5 for SuperVerbose, so a smaller number means a more
/// severe message. For example, Warning (2) is more severe than Info (3).
/// </summary>
public enum LogLevel
{
    SuperVerbose = 5,
    Verbose = 4,
    Info = 3,
    Warning = 2,
    Error = 1,
    Critical = 0
}

public interface ILogWriter
{
    void Initialize(ILogSystem logSystem);

    void WriteMessage(LogMessage message);

    ILogWriter Clone();
}

public struct LogMessage
{
    public string Message;
    public string Source;
    /// <summary>
    /// Held as an int rather than a LogLevel, which matches the int overloads of LogLine.
    /// </summary>
    public int Level;
    public DateTime Time;
}
