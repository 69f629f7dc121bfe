using Godot;
using System.Collections.Generic;
using Bowling.Scripts.Core;

namespace Bowling.Scripts.Core;

/// <summary>Active game session: mode, players and current frame/roll.</summary>
public class GameSession
{
    public GameMode Mode { get; set; }
    public List<PlayerGameState> Players { get; private set; } = new();
    public int CurrentPlayerIndex { get; set; }
    /// <summary>
    /// Frame and roll numbers start at 1; CurrentPlayerIndex starts at 0.
    /// </summary>
    public int CurrentFrame { get; set; } = 1;
    public int CurrentRollInFrame { get; set; } = 1;

    /// <summary>Standing pin count captured after roll 1 of the current frame.</summary>
    public int? StandingCountAfterRoll1 { get; set; }

    /// <summary>
    /// Returns null for an out-of-range index, including a negative index or an empty roster, so
    /// callers must check.
    /// </summary>
    public PlayerGameState CurrentPlayer =>
        CurrentPlayerIndex >= 0 && CurrentPlayerIndex < Players.Count
            ? Players[CurrentPlayerIndex]
            : null;

    /// <summary>Build a session from config (mode + player count).</summary>
    public static GameSession FromConfig(GameSessionConfig config)
    {
        // PlayerCount is used as is. A count of zero or less leaves Players empty and
        // CurrentPlayer null.
        var session = new GameSession { Mode = config.Mode };
        for (int i = 0; i < config.PlayerCount; i++)
        {
            // A lone player is named "Player"; otherwise names follow index + 1, e.g. "Player 1"
            // and "Player 2".
            session.Players.Add(new PlayerGameState
            {
                DisplayName = config.PlayerCount == 1 ? "Player" : $"Player {i + 1}",
                PlayerIndex = i,
                ScoreCard = new ScoreCard()
            });
        }
        session.CurrentPlayerIndex = 0;
        return session;
    }
}
