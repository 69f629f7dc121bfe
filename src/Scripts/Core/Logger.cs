using System;
using System.Diagnostics;
using System.Linq;
using Godot;

namespace Bowling.Scripts.Core;

/// <summary>
/// Lightweight static logger that automatically includes class and function names.
/// Supports log levels, file logging, and colored console output (Godot 4.x).
/// Usage: Logger.Info("message") or Logger.Debug("Value:", 42);
/// </summary>
public static class Logger
{
    /// <summary>
    /// Debug messages are dropped until SetMinimumLevel lowers this level.
    /// </summary>
    private static LogLevel _minimumLevel = LogLevel.Info;
    private static string _logFilePath = "user://logs/game.log";
    private static bool _fileLoggingEnabled = false;
    private static readonly object _fileLock = new();

    /// <summary>Sets the minimum log level to display. Messages below this level are filtered out.</summary>
    public static void SetMinimumLevel(LogLevel level)
    {
        _minimumLevel = level;
        // This confirmation still goes through the filter, so it is not shown when the new level
        // is above Info.
        Info($"Minimum log level set to {level}");
    }

    /// <summary>Enable logging to a file. Logs are timestamped and written to user:// directory.</summary>
    /// <param name="path">File path in user:// directory (e.g., "user://game.log")</param>
    public static void EnableFileLogging(string path = "user://logs/game.log")
    {
        _logFilePath = path;
        // Nothing is opened here. The path and directory are only checked on the first write, and
        // a failure there turns file logging off again.
        _fileLoggingEnabled = true;
        // Note: File will be created/opened on first write
    }

    /// <summary>Disable file logging (console only).</summary>
    public static void DisableFileLogging()
    {
        _fileLoggingEnabled = false;
    }

    private static void Log(LogLevel level, params object[] message)
    {
        // Filter by log level
        if (level < _minimumLevel)
            return;

        // Add timestamp
        var timestamp = DateTime.Now;
        var timestampStr = $"[{timestamp:yyyy-MM-dd HH:mm:ss}]";

        // Get caller info (skip: Log -> Info/Warning/Error/Debug -> actual caller)
        var stackTrace = new StackTrace();
        // Frame 2 is the real caller only when Log is reached through one of the four public
        // wrappers. If the JIT inlines a wrapper, the reported caller can be one level higher.
        var callerFrame = stackTrace.GetFrame(2); // Skip 2 frames to get the actual caller
        var callerMethod = callerFrame?.GetMethod();
        var className = callerMethod?.DeclaringType?.Name ?? "UnknownType";
        var methodName = callerMethod?.Name ?? "UnknownMethod";

        var logMessagePrefix = $"{timestampStr} [{level}] [{className}] [{methodName}] ";
        var parts = message ?? Array.Empty<object>();

        // Determine color based on level
        var color = level switch
        {
            LogLevel.Debug => "WHITE",
            LogLevel.Info => "CYAN",
            LogLevel.Warning => "YELLOW",
            LogLevel.Error => "RED",
            _ => "CYAN"
        };

        // Prepend the colored timestamp/class/method header to the message
        var headerAndColor = $"[color={color}]{logMessagePrefix}[/color]";
        // GD.PrintRich joins its arguments with no separator, while the file joins them with
        // spaces. Debug("Value:", 42) shows "Value:42" in the console but "Value: 42" in the file.
        var completeMessage = new object[] { headerAndColor }.Concat(parts).ToArray();
        GD.PrintRich(completeMessage);

        // Write to file if enabled
        if (_fileLoggingEnabled)
        {
            // The file receives the prefix without color tags.
            WriteToFile(logMessagePrefix, parts);
        }
    }

    public static void Debug(params object[] message) => Log(LogLevel.Debug, message);
    public static void Info(params object[] message) => Log(LogLevel.Info, message);
    public static void Warning(params object[] message) => Log(LogLevel.Warning, message);
    public static void Error(params object[] message) => Log(LogLevel.Error, message);

    private static void WriteToFile(string logMessage, object[] messageParts)
    {
        try
        {
            var globalPath = ProjectSettings.GlobalizePath(_logFilePath);
            var directory = System.IO.Path.GetDirectoryName(globalPath);

            // Ensure directory exists
            if (!string.IsNullOrEmpty(directory) && !System.IO.Directory.Exists(directory))
            {
                System.IO.Directory.CreateDirectory(directory);
            }

            // Format message for file
            var plainMessage = string.Join(" ", messageParts.Select(p => p?.ToString() ?? "null"));
            var fullMessage = logMessage + plainMessage;

            // Thread-safe file writing
            lock (_fileLock)
            {
                // The lock only serializes appends made within this process.
                System.IO.File.AppendAllText(globalPath, fullMessage + System.Environment.NewLine);
            }
        }
        catch (Exception ex)
        {
            // If file logging fails, disable it to avoid spam
            GD.PushWarning($"Logger file write failed: {ex.Message}");
            // After one failure, file logging stays off until EnableFileLogging is called again;
            // console output continues.
            _fileLoggingEnabled = false;
        }
    }
}
