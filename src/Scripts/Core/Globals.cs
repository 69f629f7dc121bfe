using Godot;
using Bowling.Scripts.Core;

namespace Bowling.Scripts.Core;

/// <summary>
/// Autoload: global state (e.g. pending session config for next scene).
/// Use Globals.PendingSession in main menu before changing scene to gameplay.
/// </summary>
public partial class Globals : Node
{
    /// <summary>Set by main menu; read by gameplay scene on load.</summary>
    public static GameSessionConfig PendingSession { get; set; }

    /// <summary>Currently active game session, if any.</summary>
    public static GameSession ActiveGame { get; set; }
}
