/*
 * Holds one player's display name, seat index and own ScoreCard, filled by GameSession.FromConfig.
 */
using Godot;

namespace Bowling.Scripts.Core;

/// <summary>Per-player game state (score, etc.).</summary>
public class PlayerGameState
{
    public string DisplayName { get; set; }
    public int PlayerIndex { get; set; }
    public ScoreCard ScoreCard { get; set; } = new ScoreCard();
}
