/*
 * Scores ten-pin bowling from a player's recorded rolls. Frames 1 to 9 are read from a flat list
 * of pin counts, with strike and spare bonuses taken from the balls that follow. The tenth frame
 * is the sum of its own rolls once it is complete. Also derives strike streaks, one entry per
 * ball.
 */
namespace Bowling.Game.Rules;

public static class BowlingScorer
{
    public static int?[] Cumulative(PlayerGame game)
    {
        var pins = FlattenPins(game);
        var scores = new int?[10];
        int idx = 0;
        int running = 0;

        for (int f = 0; f < 9; f++)
        {
            // A frame whose bonus balls are not yet thrown stays null, and the break leaves every
            // later frame null too.
            if (idx >= pins.Count) break;
            if (pins[idx] == 10)
            {
                if (idx + 2 >= pins.Count) break;
                // For example, a strike followed by 7 and 2 adds 19, and the index moves on by one
                // ball.
                running += 10 + pins[idx + 1] + pins[idx + 2];
                scores[f] = running;
                idx += 1;
                continue;
            }
            if (idx + 1 >= pins.Count) break;
            int bonus = pins[idx] + pins[idx + 1];
            if (bonus >= 10)
            {
                if (idx + 2 >= pins.Count) break;
                // For example, 7 and 3 followed by 5 adds 15.
                running += 10 + pins[idx + 2];
                scores[f] = running;
                idx += 2;
                continue;
            }
            running += bonus;
            scores[f] = running;
            idx += 2;
        }

        // The tenth frame is added only when complete, as the plain sum of its rolls.
        var last = game.Frames[9];
        if (last.IsComplete)
        {
            foreach (var r in last.Rolls) running += r.Pins;
            scores[9] = running;
        }

        return scores;
    }

    public static int? Total(PlayerGame game)
    {
        var cum = Cumulative(game);
        return cum[9];
    }

    /// <summary>Strikes counted back from the ball just thrown (0 if none / foul strike).</summary>
    public static int ConsecutiveStrikesEndingNow(PlayerGame game)
    {
        var strikeEvents = StrikeEvents(game);
        int streak = 0;
        // Counts the unbroken run of trues at the end of the list.
        for (int i = strikeEvents.Count - 1; i >= 0; i--)
        {
            if (!strikeEvents[i]) break;
            streak++;
        }
        return streak;
    }

    public static List<bool> StrikeEvents(PlayerGame game)
    {
        var list = new List<bool>();
        foreach (var f in game.Frames)
        {
            for (int i = 0; i < f.Rolls.Count; i++)
            {
                var r = f.Rolls[i];
                // A foul never counts as a strike. In frames 1 to 9 only the first ball can be a
                // strike; in the tenth every ball can.
                bool s = !r.Foul && r.Pins == 10 && r.StandingBefore == 10;
                if (f.Number < 10)
                {
                    if (i == 0) list.Add(s);
                    else list.Add(false);
                }
                else
                    list.Add(s);
            }
        }
        return list;
    }

    /// <summary>
    /// Below 1 gives an empty name, and 12 or more gives "Perfect".
    /// </summary>
    public static string StreakName(int consecutiveStrikes) => consecutiveStrikes switch
    {
        < 1 => "",
        1 => "Strike",
        2 => "Double",
        3 => "Turkey",
        4 => "Hambone",
        5 => "Five-Bagger",
        6 => "Six Pack",
        7 => "Seven-Bagger",
        8 => "Eight-Bagger",
        9 => "Nine-Bagger",
        10 => "Ten-Bagger",
        11 => "Eleven-in-a-Row",
        _ => "Perfect"
    };

    private static List<int> FlattenPins(PlayerGame game)
    {
        var pins = new List<int>(21);
        foreach (var f in game.Frames)
            foreach (var r in f.Rolls)
                pins.Add(r.Pins);
        return pins;
    }
}
