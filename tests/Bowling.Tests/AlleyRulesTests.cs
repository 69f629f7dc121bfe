/*
 * Checks the alley game's scoring and session set-up without a scene. The Card helper replays
 * (frame, roll, pins) triples into a ScoreCard in the order given. The tests then read back frame
 * totals, running totals and the stored rolls, or build a GameSession from the menu's config
 * presets.
 */
using Bowling.Scripts.Core;
using Xunit;

namespace Bowling.Tests;

/// <summary>The rules the alley game rests on: the score card and the session set-up.</summary>
public sealed class AlleyRulesTests
{
    private static ScoreCard Card(params (int Frame, int Roll, int Pins)[] rolls)
    {
        var card = new ScoreCard();
        foreach (var (frame, roll, pins) in rolls) card.RecordRoll(frame, roll, pins);
        return card;
    }

    [Fact]
    public void TotalsWaitForBonusRollsAndAddThem()
    {
        // Frame 1 is 10 + 10 + 7 = 27, frame 2 is 10 + 7 + 3 = 20, and the spare in frame 3 is 10
        // + 4 = 14. Frame 4 has one roll, so its total is null. The running total through frame 3
        // is 61, and TotalScore stays null while the game is unfinished.
        var card = Card((1, 1, 10), (2, 1, 10), (3, 1, 7), (3, 2, 3), (4, 1, 4));
        Assert.Equal(27, card.FrameTotal(1));
        Assert.Equal(20, card.FrameTotal(2));
        Assert.Equal(14, card.FrameTotal(3));
        Assert.Null(card.FrameTotal(4));
        Assert.Equal(61, card.RunningTotalThroughFrame(3));
        Assert.Null(card.TotalScore);
        // A strike in frame 9 takes both of the tenth frame's first two rolls.
        Assert.Equal(27, Card((9, 1, 10), (10, 1, 10), (10, 2, 7)).FrameTotal(9));
    }

    [Fact]
    public void RollsAreCappedAndTheTenthFrameCompletesByItsOwnRule()
    {
        // After 7 pins, a second roll of 5 is stored as the 3 pins left, and a third roll in frame
        // 1 is dropped. An open tenth frame of 4 + 3 is complete at 7.
        var card = Card((1, 1, 7), (1, 2, 5), (1, 3, 9), (10, 1, 4), (10, 2, 3));
        Assert.Equal((7, 3, (int?)null), (card.Frame(1)!.Roll1, card.Frame(1)!.Roll2, card.Frame(1)!.Roll3));
        Assert.True(card.Frame(10)!.IsTenthFrameComplete);
        Assert.Equal(7, card.FrameTotal(10));

        // A tenth-frame spare stays incomplete until its third roll, which makes 6 + 4 + 10 = 20.
        // After a tenth-frame strike the pins count from 10 again, so 9 is kept.
        var spare = Card((10, 1, 6), (10, 2, 4));
        Assert.False(spare.Frame(10)!.IsTenthFrameComplete);
        spare.RecordRoll(10, 3, 10);
        Assert.Equal(20, spare.FrameTotal(10));
        Assert.Equal(9, Card((10, 1, 10), (10, 2, 9)).Frame(10)!.Roll2);
    }

    [Fact]
    public void SessionsAreBuiltFromTheMenusConfig()
    {
        var solo = GameSession.FromConfig(GameSessionConfig.SinglePlayer());
        Assert.Equal(("Player", GameMode.SinglePlayer), (solo.CurrentPlayer.DisplayName, solo.Mode));
        var two = GameSession.FromConfig(GameSessionConfig.Tournament(singlePlayer: false));
        Assert.Equal(new[] { "Player 1", "Player 2" }, two.Players.ConvertAll(p => p.DisplayName));
        // With zero players the session exists but has no current player.
        Assert.Null(GameSession.FromConfig(new GameSessionConfig { PlayerCount = 0 }).CurrentPlayer);
    }
}
