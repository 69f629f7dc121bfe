using Godot;
using Bowling.Scripts.Core;

namespace Bowling.Scripts.Core;

/// <summary>
/// Autoload: sets up logging when the application starts.
/// </summary>
public partial class ApplicationManager : Node
{
    public override void _EnterTree()
    {
        // Enable file logging with timestamped logs
        Logger.EnableFileLogging("user://logs/game.log");
        // File logging is enabled first so the confirmation that SetMinimumLevel logs is also
        // written to the file.
        Logger.SetMinimumLevel(LogLevel.Debug); // Set to Debug for more verbose output during development
        Logger.Info($"Bowling {Version.Full} starting...");

        base._EnterTree();
    }
}
