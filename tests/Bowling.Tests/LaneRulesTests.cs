/*
 * Checks the lane app's rules outside the UI: PlayerGame scoring and marks, RollRecord capping,
 * SplitDetector, and GameSettings loading. Game builds a game ball by ball from short strings.
 * Each ball's RollRecord is made from the pins still standing at that moment, so the rules can cap
 * the count.
 */
using System;
using System.IO;
using System.Linq;
using Bowling.Game.Rules;
using Bowling.Game.Settings;
using Xunit;

namespace Bowling.Tests;

/// <summary>The rules the lane app rests on: scoring, marks, splits, fouls and gutters, settings.</summary>
public sealed class LaneRulesTests
{
    /// <summary>A game from its balls; "F" is a foul, "G" a gutter, otherwise pins knocked down.</summary>
    private static PlayerGame Game(params string[] balls)
    {
        var game = new PlayerGame("Ann", 14, 0);
        foreach (var ball in balls)
        {
            // Read before the roll is added, so From can cap the pins to what is standing.
            int standing = game.StandingPins();
            int pins = ball is "F" or "G" ? 0 : int.Parse(ball);
            game.AddRoll(RollRecord.From(pins, standing, ball == "F", ball == "G", false));
        }
        return game;
    }

    [Fact]
    public void StrikesAndSparesTakeTheirBonusBalls()
    {
        // 10 + 3 + 4 = 17; 3 + 4 brings it to 24; the spare 7 + 3 + 5 brings it to 39; 5 + 2
        // brings it to 46. Later frames stay null.
        var game = Game("10", "3", "4", "7", "3", "5", "2");
        Assert.Equal(new int?[] { 17, 24, 39, 46, null, null, null, null, null, null }, game.CumulativeScores);
        Assert.Equal(300, Game(Enumerable.Repeat("10", 12).ToArray()).Score);
        // Eleven strikes leave the tenth frame's last ball unthrown, so Score is null.
        Assert.Null(Game(Enumerable.Repeat("10", 11).ToArray()).Score);
    }

    [Fact]
    public void TheTenthFrameGivesABonusBallOnlyAfterAStrikeOrSpare()
    {
        var open = Game(Enumerable.Repeat("0", 18).Concat(new[] { "3", "4" }).ToArray());
        Assert.True(open.IsComplete);
        Assert.Equal(7, open.Score);

        var spare = Game(Enumerable.Repeat("0", 18).Concat(new[] { "7", "3" }).ToArray());
        Assert.False(spare.IsComplete);
        Assert.True(spare.NextBallNeedsReset());
        // After a tenth-frame spare the bonus ball faces a full rack: 10 + 10 = 20.
        spare.AddRoll(RollRecord.From(10, 10, false, false, false));
        Assert.Equal(20, spare.Score);
        Assert.Equal(new[] { "7", "/", "X" }, Enumerable.Range(0, 3).Select(spare.Frames[9].BallMark));

        var strike = Game(Enumerable.Repeat("0", 18).Concat(new[] { "10", "6" }).ToArray());
        // A strike and then 6 in the tenth leaves 4 standing. Knocking down those 4 marks a spare,
        // and a fourth ball throws.
        Assert.Equal(4, strike.StandingPins());
        strike.AddRoll(RollRecord.From(4, 4, false, false, false));
        Assert.Equal(new[] { "X", "6", "/" }, Enumerable.Range(0, 3).Select(strike.Frames[9].BallMark));
        Assert.Throws<InvalidOperationException>(() => strike.AddRoll(RollRecord.From(1, 10, false, false, false)));
    }

    [Fact]
    public void MarksShowStrikesSparesMissesAndFouls()
    {
        var game = Game("10", "6", "4", "G", "F", "F", "9");
        Assert.Equal("X", game.Frames[0].BallMark(0));
        Assert.Equal(("6", "/"), (game.Frames[1].BallMark(0), game.Frames[1].BallMark(1)));
        // "G" shows as "-" and a foul as "F".
        Assert.Equal(("-", "F"), (game.Frames[2].BallMark(0), game.Frames[2].BallMark(1)));
        Assert.Equal(("F", "9"), (game.Frames[3].BallMark(0), game.Frames[3].BallMark(1)));
        // Ten on the second ball after a foul first ball is a spare, not a strike.
        Assert.True(Game("F", "10").Frames[0].IsSpare);
    }

    [Fact]
    public void AFoulScoresZeroAndAGutterOnlyCountsWhenNoPinFalls()
    {
        var foul = RollRecord.From(7, 10, true, false, false);
        Assert.Equal((0, true), (foul.Pins, foul.Foul));
        Assert.False(RollRecord.From(2, 10, false, true, false).Gutter);
        Assert.True(RollRecord.From(0, 10, false, true, false).Gutter);
        // Twelve pins against four standing is stored as 4.
        Assert.Equal(4, RollRecord.From(12, 4, false, false, false).Pins);
    }

    private static bool Split(params int[] standing)
    {
        // Indexed by pin number 1 to 10; index 0 is never set.
        var mask = new bool[11];
        foreach (var pin in standing) mask[pin] = true;
        return SplitDetector.IsSplit(mask);
    }

    [Fact]
    public void SplitsNeedTheHeadPinDownAndAGapBetweenStandingPins()
    {
        // Pins 7–10 and 5–6 are splits. Nothing counts as a split while the head pin stands, as in
        // 1, 7, 10, nor when the standing pins are adjacent, as in 2, 4, 5, nor when a single pin
        // is left.
        Assert.True(Split(7, 10));
        Assert.True(Split(5, 6));
        Assert.False(Split(1, 7, 10));
        Assert.False(Split(2, 4, 5));
        Assert.False(Split(10));
    }

    [Fact]
    public void SettingsAreClampedAndALoadFallsBackToDefaults()
    {
        var dir = Directory.CreateTempSubdirectory("settings").FullName;
        try
        {
            // A missing file, bad JSON, and a literal null all load defaults.
            Assert.Equal(1, GameSettings.Load(dir).PlayerCount);
            File.WriteAllText(Path.Combine(dir, GameSettings.FileName), "{ not json");
            Assert.Equal(1, GameSettings.Load(dir).PlayerCount);
            File.WriteAllText(Path.Combine(dir, GameSettings.FileName), "null");
            Assert.True(GameSettings.Load(dir).SoundEnabled);

            File.WriteAllText(Path.Combine(dir, GameSettings.FileName),
                "{\"playerCount\": 20, \"players\": [{\"name\": \"  A very long player name \", \"ballWeightLbs\": 30}, {\"name\": \" \", \"ballWeightLbs\": 2}]}");
            var s = GameSettings.Load(dir);
            // 20 players is clamped to 12, and the list is filled out to 12. Names are trimmed and
            // cut to 16 characters. Weights of 30 and 2 become 16 and 6. A blank name becomes
            // "Player N" from its position.
            Assert.Equal(12, s.PlayerCount);
            Assert.Equal(12, s.Players.Count);
            Assert.Equal(("A very long play", 16), (s.Players[0].Name, s.Players[0].BallWeightLbs));
            Assert.Equal(("Player 2", 6), (s.Players[1].Name, s.Players[1].BallWeightLbs));
            Assert.Equal("Player 12", s.Players[11].Name);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
