/*
 * Bundles a game mode, a player count and an alley scene path, with one factory per mode that
 * fixes the count for that mode. GameSession.FromConfig reads Mode and PlayerCount to build one
 * PlayerGameState per player, and Globals.PendingSession can hold one instance while the scene
 * changes.
 */
using Godot;

namespace Bowling.Scripts.Core;

/// <summary>
/// Configuration for starting a game session (mode, player count, alley).
/// Written by the UI, read by gameplay scene.
/// </summary>
public class GameSessionConfig
{
    /// <summary>
    /// These defaults match SinglePlayer(), so a plain new instance already describes a one-player
    /// game on the default alley.
    /// </summary>
    public int PlayerCount { get; set; } = 1;
    public GameMode Mode { get; set; } = GameMode.SinglePlayer;
    /// <summary>Scene path for the alley to load (e.g. Sterling gameplay).</summary>
    public string AlleyScenePath { get; set; } = "res://scenes/alleys/Sterling/SterlingGameplay.tscn";

    /// <summary>
    /// A null path falls back to the same Sterling scene as the property default; every factory
    /// below does the same.
    /// </summary>
    public static GameSessionConfig SinglePlayer(string alleyScenePath = null)
    {
        return new GameSessionConfig
        {
            Mode = GameMode.SinglePlayer,
            PlayerCount = 1,
            AlleyScenePath = alleyScenePath ?? "res://scenes/alleys/Sterling/SterlingGameplay.tscn"
        };
    }

    /// <summary>
    /// The requested count is clamped into 2..6, so 8 becomes 6 and 1 becomes 2; this factory never
    /// yields a single-player count.
    /// </summary>
    public static GameSessionConfig Multiplayer(int playerCount, string alleyScenePath = null)
    {
        return new GameSessionConfig
        {
            Mode = GameMode.Multiplayer,
            PlayerCount = Mathf.Clamp(playerCount, 2, 6),
            AlleyScenePath = alleyScenePath ?? "res://scenes/alleys/Sterling/SterlingGameplay.tscn"
        };
    }

    /// <summary>
    /// A tournament is either one player or exactly two; no larger tournament count can be produced
    /// here.
    /// </summary>
    public static GameSessionConfig Tournament(bool singlePlayer, string alleyScenePath = null)
    {
        return new GameSessionConfig
        {
            Mode = GameMode.Tournament,
            PlayerCount = singlePlayer ? 1 : 2,
            AlleyScenePath = alleyScenePath ?? "res://scenes/alleys/Sterling/SterlingGameplay.tscn"
        };
    }

    public static GameSessionConfig TrickShot(string alleyScenePath = null)
    {
        return new GameSessionConfig
        {
            Mode = GameMode.TrickShot,
            PlayerCount = 1,
            AlleyScenePath = alleyScenePath ?? "res://scenes/alleys/Sterling/SterlingGameplay.tscn"
        };
    }

    public static GameSessionConfig BestOfFive(string alleyScenePath = null)
    {
        return new GameSessionConfig
        {
            Mode = GameMode.BestOfFive,
            PlayerCount = 1,
            AlleyScenePath = alleyScenePath ?? "res://scenes/alleys/Sterling/SterlingGameplay.tscn"
        };
    }
}
