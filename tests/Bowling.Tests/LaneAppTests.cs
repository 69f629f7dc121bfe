/*
 * Drives the lane app's MainPage through LaneHost text commands. It reads the private
 * BowlingEngine behind the page to check phase, hint, ball, pins and score. Touch turns lane
 * coordinates into screen points with a LaneCamera sized like a 720 × 1280 screen. Deliver
 * performs a full pick-up, aim and fling gesture, and WaitForNextBall polls until the engine is
 * ready for another ball. Settings go to a temporary directory through XDG_DATA_HOME.
 */
using System;
using System.IO;
using System.Reflection;
using Bowling;
using Bowling.Game;
using Bowling.Game.Physics;
using Bowling.Game.Rendering;
using Bowling.Game.Settings;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bowling.Tests;

/// <summary>The lane app as a user drives it through hosts/LaneApp.</summary>
public sealed class LaneAppTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("lane").FullName;
    private readonly LaneHost _host;
    private readonly BowlingEngine _engine;
    private readonly LaneCamera _camera = new();

    public LaneAppTests()
    {
        // Must be set before the host is created, because settings are read from and saved to
        // Bowling under this directory.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dir);
        _host = new LaneHost(Path.Combine(_dir, "shots"));
        // Taken once. The tests that start a new game still use this same engine object.
        _engine = EngineOf(_host.CurrentPage);
        _camera.Resize(720, 1280);
    }

    public void Dispose() => Directory.Delete(_dir, true);

    private static BowlingEngine EngineOf(object page) =>
        (BowlingEngine)typeof(MainPage).GetField("_engine", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(page)!;

    private string Touch(string kind, float worldX, float worldY)
    {
        // Uses the camera sized in the constructor; the host's page must use the same size for the
        // touch to land where intended.
        var p = _camera.WorldToScreen(worldX, worldY);
        return _host.Run($"{kind} {p.X} {p.Y}");
    }

    /// <summary>Ball out of the return onto the approach at laneX, then a fling of the given speed.</summary>
    private void Deliver(float laneX = 0f, float fling = 0.3f, float releaseY = -0.5f)
    {
        var ret = LaneSpec.BallReturnPos;
        Touch("down", ret.X, ret.Y);
        _host.Run("wait 0.1");
        // Moves onto the approach at y −1.6 before the fling.
        Touch("move", laneX, -1.6f);
        _host.Run("wait 0.1");
        // Four moves spaced one fling apart end at releaseY. With the defaults that is −1.4, −1.1,
        // −0.8, −0.5, each 0.034 s apart. The 0.001 margin keeps float drift from skipping the
        // last step.
        for (float y = releaseY - 3 * fling; y <= releaseY + 0.001f; y += fling)
        {
            Touch("move", laneX, y);
            _host.Run("wait 0.034");
        }
        Touch("up", laneX, releaseY);
    }

    private void WaitForNextBall()
    {
        // Polls for at most 40 × 0.5 s. It does not fail on timeout; the asserts after it do.
        for (int i = 0; i < 40 && _engine.Phase is not (MatchPhase.WaitingPickup or MatchPhase.GameOver); i++)
            _host.Run("wait 0.5");
    }

    [Fact]
    public void StartShowsTheLaneWithTheFirstFrameAndTheBallInTheReturn()
    {
        Assert.StartsWith("page MainPage", _host.Run("dump"));
        Assert.Equal(MatchPhase.WaitingPickup, _engine.Phase);
        Assert.Equal(BallLocation.Return, _engine.World.Ball.Location);
        Assert.Equal("Player 1  ·  Frame 1  ·  14 lb  ·  drag the ball", _engine.Hint);
    }

    [Fact]
    public void AFlungBallRollsKnocksPinsDownAndIsScored()
    {
        Deliver();
        Assert.Equal(MatchPhase.Rolling, _engine.Phase);
        WaitForNextBall();
        var roll = Assert.Single(_engine.CurrentPlayer.Frames[0].Rolls);
        Assert.Equal(7, roll.Pins);
        Assert.False(roll.Foul);
        // Every pin that was knocked down is counted as fallen, and each pin from index 1 on is
        // either standing or at or past PitY.
        Assert.Equal(10 - roll.Pins, _engine.World.StandingCount());
        Assert.All(_engine.World.Pins[1..], p => Assert.True(p.Standing || p.Pos.Y >= LaneSpec.PitY));
        Assert.Equal(roll.Pins.ToString(), _engine.CurrentPlayer.Frames[0].BallMark(0));
    }

    [Fact]
    public void ABallCaughtOnItsWayBackStillClearsTheDeckForTheNextBall()
    {
        Deliver();
        // Waits until the ball is on its way back, then grabs it wherever it is.
        for (int i = 0; i < 200 && _engine.Phase != MatchPhase.Returning; i++) _host.Run("wait 0.05");
        _host.Run("wait 1");
        Touch("down", _engine.World.Ball.Pos.X, _engine.World.Ball.Pos.Y);
        Assert.Equal(MatchPhase.Dragging, _engine.Phase);
        Assert.All(_engine.World.Pins[1..], p => Assert.True(p.Standing || p.Pos.Y >= LaneSpec.PitY));
    }

    [Fact]
    public void ReleasePastTheFoulLineScoresAFoul()
    {
        // Releasing at y 0.3 instead of −0.5 records a foul: mark "F" and zero pins.
        Deliver(releaseY: 0.3f);
        Assert.StartsWith("FOUL", _engine.Hint);
        WaitForNextBall();
        var frame = _engine.CurrentPlayer.Frames[0];
        Assert.Equal("F", frame.BallMark(0));
        Assert.Equal(0, frame.Rolls[0].Pins);
    }

    [Fact]
    public void ABallLetGoInTheAirGoesBackAndAWeakFlingIsCancelled()
    {
        var ret = LaneSpec.BallReturnPos;
        Touch("down", ret.X, ret.Y);
        // A move of 0.3 without a fling, then letting go, puts the ball back in the return.
        Touch("move", ret.X, ret.Y + 0.3f);
        Touch("up", ret.X, ret.Y + 0.3f);
        Assert.Equal(BallLocation.Return, _engine.World.Ball.Location);
        Assert.StartsWith("Lift the ball", _engine.Hint);

        // With a fling of 0.001 the moves run only from −1.6 to −1.597. That is too slow to count,
        // so no roll is recorded and the engine waits for a pick-up again.
        Deliver(fling: 0.001f, releaseY: -1.597f);
        Assert.Equal(MatchPhase.WaitingPickup, _engine.Phase);
        Assert.StartsWith("Not enough speed", _engine.Hint);
        Assert.Empty(_engine.CurrentPlayer.Frames[0].Rolls);
    }

    [Fact]
    public void StrikesInARowAreCelebratedByTheirStreakName()
    {
        string[] names = { "Strike", "Double", "Turkey" };
        foreach (var name in names)
        {
            Deliver(laneX: 0.1f);
            for (int i = 0; i < 150 && _engine.Phase != MatchPhase.Celebrating; i++) _host.Run("wait 0.1");
            Assert.Equal($"Player 1  ·  {name}", _engine.Hint);
            WaitForNextBall();
        }
        // After three strikes frame 1 totals 30. Frame 2 stays null until the fourth ball.
        Assert.Equal(new int?[] { 30, null }, _engine.CurrentPlayer.CumulativeScores[..2]);
    }

    [Fact]
    public void ATapOnTheHudOpensTheScoreboardAndATapClosesIt()
    {
        // A press near the top of the screen toggles the scoreboard. The phase stays
        // WaitingPickup, so the tap never picks up the ball.
        _host.Run("down 360 60");
        Assert.True(_engine.ScoreboardExpanded);
        _host.Run("down 360 600");
        Assert.False(_engine.ScoreboardExpanded);
        Assert.Equal(MatchPhase.WaitingPickup, _engine.Phase);
    }

    [Fact]
    public void TwoPlayersTakeTurnsByFrameUntilTheWinnerIsNamed()
    {
        _host.Run("click Settings");
        _host.Run("set PlayerStepper 2");
        _host.Run("click New Game");
        var turns = new System.Collections.Generic.List<(int Player, int Frame)>();
        for (int ball = 0; ball < 70 && !_engine.IsGameOver; ball++)
        {
            var player = _engine.CurrentPlayer;
            // Records a turn only at a frame's first ball, which gives one entry per player per
            // frame.
            if (player.CurrentFrame.Rolls.Count == 0) turns.Add((_engine.CurrentPlayerIndex, player.CurrentFrame.Number));
            // Aim cycles through −0.1, −0.05, 0, 0.05, 0.1. The 70-ball cap bounds the loop.
            Deliver(laneX: 0.05f * (ball % 5 - 2));
            WaitForNextBall();
        }
        Assert.True(_engine.IsGameOver);
        Assert.Equal(20, turns.Count);
        for (int i = 0; i < 20; i++)
            Assert.Equal((i % 2, i / 2 + 1), turns[i]);
        Assert.Equal("Player 2 — PERFECT 300!", _engine.Hint);
    }

    [Fact]
    public void SettingsAreSavedAtEachChangeAndNewGameUsesThem()
    {
        string file = Path.Combine(_dir, "Bowling", GameSettings.FileName);
        _host.Run("click Settings");
        _host.Run("set PlayerStepper 2");
        // The player count is on disk as soon as the stepper changes.
        Assert.Equal(2, GameSettings.Load(Path.GetDirectoryName(file)).PlayerCount);
        _host.Run("entry 2 Bob");
        _host.Run("slider 2 9");
        _host.Run("set SoundSwitch off");
        _host.Run("set HapticsSwitch off");
        var saved = GameSettings.Load(Path.GetDirectoryName(file));
        Assert.Equal(("Bob", 9, false, false), (saved.Players[1].Name, saved.Players[1].BallWeightLbs, saved.SoundEnabled, saved.HapticsEnabled));

        _host.Run("click How to Play");
        Assert.StartsWith("page UserGuidePage", _host.Run("dump"));
        _host.Run("click Back");
        _host.Run("click Back");
        Assert.StartsWith("page MainPage", _host.Run("dump"));
        // Leaving settings through Back keeps the current game's single player; only New Game
        // applies the saved settings.
        Assert.Single(_engine.Players);

        _host.Run("click Settings");
        _host.Run("click New Game");
        Assert.StartsWith("page MainPage", _host.Run("dump"));
        Assert.Equal(new[] { "Player 1", "Bob" }, _engine.Players.ConvertAll(p => p.Name));
        Assert.Equal(9, _engine.Players[1].BallWeightLbs);
        Assert.False(_engine.SoundEnabled);
    }
}
