/*
 * Drives the full Godot alley through AlleyHost with text commands ("wait", "tap", "press",
 * "roll", "key", "dump") and checks the printed dump, nodes in the live scene tree, and files
 * under a temporary user directory. Run feeds commands one by one and keeps only the last output.
 * StartGame waits past the intro, presses a menu button and lets the alley settle. Ball then plays
 * one full delivery with a fixed timing that the tests depend on: 2 s to reach the pins, 2.1 s
 * until scoring, and 8 s for the pinsetter to return to idle.
 */
using System;
using System.IO;
using System.Linq;
using Alley3D;
using Bowling.Scripts;
using Bowling.Scripts.Alleys;
using Bowling.Scripts.Core;
using Bowling.Scripts.Props;
using Godot;
using Xunit;

namespace Bowling.Tests;

/// <summary>The 3D alley game as a user drives it through hosts/Alley3D.</summary>
public sealed class AlleyTests : IDisposable
{
    /// <summary>
    /// Each test gets its own user directory, so logs and saved state never carry over between
    /// tests.
    /// </summary>
    private readonly string _userDir = Directory.CreateTempSubdirectory("alley").FullName;
    private AlleyHost _host;

    /// <summary>
    /// Deletes the directory recursively. The test must have released any files it opened there.
    /// </summary>
    public void Dispose() => Directory.Delete(_userDir, true);

    private static string ProjectDir() => AlleyHost.ProjectDirAbove(AppContext.BaseDirectory);

    /// <summary>Runs the commands and returns what the last one printed.</summary>
    private string Run(params string[] commands) => commands.Select(c => _host.Run(c)).ToList()[^1];

    private void StartGame(string button = "SingleGameButton")
    {
        _host = new AlleyHost(ProjectDir(), _userDir);
        // The intro lasts past 2 s but is gone by 3.5 s, so 4 s reaches the main menu. The 8 s
        // after the press lets the alley load and the pinsetter reach IdleState with 10 standing.
        Run("wait 4", $"press {button}", "wait 8");
    }

    /// <summary>One ball: launched by a tap, the pins given topple; returns the dump once the roll is scored.</summary>
    private string Ball(string pins)
    {
        // The dump is taken after the roll is scored but while the pinsetter is still cycling.
        var dump = Run("tap 640 400", "wait 2", $"roll {pins}", "wait 2.1", "dump");
        // Leaves the pinsetter back in IdleState, so the next Ball call starts from a reset deck.
        Run("wait 8");
        return dump;
    }

    /// <summary>
    /// Returns the first line of the dump with that prefix. First throws if no line matches, which
    /// fails the test.
    /// </summary>
    private static string Line(string dump, string start) => dump.Split('\n').First(l => l.StartsWith(start));

    [Fact]
    public void StartLogsShowsTheVersionAndMovesOnToTheMainMenu()
    {
        _host = new AlleyHost(ProjectDir(), _userDir);
        var intro = Run("dump");
        Assert.StartsWith("scene MelrilixIntro", intro);
        Assert.Contains("label VersionLabel: v0.0.24", intro);
        // The startup message is written to logs/game.log under the user directory given to the
        // host.
        Assert.Contains("Bowling v0.0.24 starting", File.ReadAllText(Path.Combine(_userDir, "logs", "game.log")));
        Assert.StartsWith("scene MelrilixIntro", Run("wait 2", "dump"));
        // The intro is still showing at 2 s and has moved to the main menu by 3.5 s.
        Assert.StartsWith("scene MainMenu", Run("wait 1.5", "dump"));
    }

    [Fact]
    public void ATapLaunchesTheBallAndTheRollsAreScoredFrameByFrame()
    {
        StartGame();
        var ready = Run("dump");
        Assert.Contains("pinsetter IdleState, standing 10", ready);
        Assert.Contains("game SinglePlayer, 1 player(s), frame 1, roll 1", ready);

        Run("tap 640 400");
        var ball = _host.CurrentScene.GetNode<GamePlayController>("GamePlayController").ActiveBall;
        Assert.NotNull(ball);
        // Compared to two decimal places.
        Assert.Equal(6.35f, ball.Mass, 2);
        Run("wait 1", "tap 640 400");
        // A second tap while a ball is rolling does not launch a new one.
        Assert.Same(ball, _host.CurrentScene.GetNode<GamePlayController>("GamePlayController").ActiveBall);
        Run("wait 1", "roll 1,2,4");
        // Right after the pins topple, frame 1 is still blank; the score appears only once the 2.1
        // s settling wait has passed.
        Assert.Contains("frame  1: [ | | ] ", Run("dump"));

        var first = Run("wait 2.1", "dump");
        Assert.Contains("frame  1: [3| | ] ", first);
        Assert.Contains("pins popup 3", first);
        Assert.Contains("roll 2", Line(first, "game"));
        Assert.Contains("cover lanes 7 8, roll light 2", first);

        var second = Run("wait 8", "dump");
        // The rack has reset to the 10 − 3 = 7 pins still standing.
        Assert.Contains("pinsetter IdleState, standing 7", second);
        var spare = Ball("3,5,6,7,8,9,10");
        // The seven remaining pins make a spare in frame 1, and play moves on to frame 2 with a
        // full rack.
        Assert.Contains("frame  1: [3|/| ] ", spare);
        Assert.Contains("frame 2, roll 1", Line(spare, "game"));
        Assert.Contains("standing 10", Line(Run("dump"), "pinsetter"));
        var strike = Ball("all");
        // Frame 1 totals 10 + the strike's 10 = 20. The strike is drawn in the second box of frame
        // 2.
        Assert.Contains("frame  1: [3|/| ] 20", strike);
        Assert.Contains("frame  2: [ |X| ] ", strike);
        Assert.Contains("frame 3, roll 1", Line(strike, "game"));
    }

    [Fact]
    public void TenFramesEndWithTheRightTotalIncludingTheTenthFramesBonusBalls()
    {
        StartGame();
        // Nine strikes fill frames 1 to 9. The tenth strike, then 9, then the last pin give 289:
        // frames 1–8 score 30 each (240), frame 9 adds 10 + 10 + 9 (269), and frame 10 adds 10 + 9
        // + 1.
        for (int frame = 1; frame <= 9; frame++) Ball("all");
        Assert.Contains("reaction Tenth-frame strike!", Ball("all"));
        Assert.Contains("frame 10: [X|9| ]", Ball("1,2,3,4,5,6,7,8,9"));
        // After a strike and 9 pins in the tenth, only pin 10 is left for the bonus ball.
        Assert.Equal("pinsetter IdleState, standing 1", Line(Run("dump"), "pinsetter"));
        var last = Ball("10");
        Assert.Contains("frame  9: [ |X| ] 269", last);
        Assert.Contains("frame 10: [X|9|1] 289", last);
        Assert.Equal(289, Globals.ActiveGame.CurrentPlayer.ScoreCard.TotalScore);
    }

    [Fact]
    public void ShotConditionsReachTheOverlay()
    {
        StartGame();
        string Reaction(string pins) => Line(Ball(pins), "reaction");
        Assert.Equal("reaction STRIKE!", Reaction("all"));
        // The unchecked second strike makes the third call a turkey and the fourth a four-bagger.
        Ball("all");
        Assert.Equal("reaction TURKEY!", Reaction("all"));
        Assert.Equal("reaction FOUR-BAGGER!", Reaction("all"));
        // Frame 5 is 0 then 0; the second miss reports a double gutter.
        Assert.Equal("reaction Gutter ball", Reaction("none"));
        Assert.Equal("reaction Double gutter", Reaction("none"));
        Reaction("1,2,3");
        Assert.Equal("reaction SPARE!", Reaction("4,5,6,7,8,9,10"));
        // Six single-pin balls use up frames 7 to 9, two balls each, so the next two deliveries
        // are the tenth frame.
        for (int i = 0; i < 6; i++) Ball("1");
        Reaction("1,2,3,4,5,6,7");
        Assert.Equal("reaction Tenth-frame spare!", Reaction("8,9,10"));
        // A tenth-frame spare sets a full rack for the bonus ball.
        Assert.Contains("pinsetter IdleState, standing 10", Run("dump"));
    }

    [Fact]
    public void TheCamerasFollowTheBallWatchTheHeadpinAndComeBack()
    {
        StartGame();
        Assert.Contains("camera StartState at (0, 1.5, 4)", Run("dump"));
        Assert.Contains("camera FollowBallState (following the ball)", Run("tap 640 400", "wait 0.1", "dump"));
        Assert.Contains("camera FollowBallState (headpin view)", Run("wait 0.5", "dump"));
        // 1.5 s later the ball is at the pins; after the roll and 3 s more the camera is back at
        // its start position.
        Assert.Contains("camera StartState at (0, 1.5, 4)", Run("wait 1.5", "roll none", "wait 3", "dump"));
    }

    [Fact]
    public void ThePauseActionOpensAndClosesThePauseMenuAndExitGoesToTheMainMenu()
    {
        StartGame();
        Run("tap 640 400");
        var ball = _host.CurrentScene.GetNode<GamePlayController>("GamePlayController").ActiveBall;
        var paused = Run("key gameplay_pause", "dump");
        Assert.Contains("tree paused", paused);
        Assert.Contains("button ExitButton: Exit", paused);
        var at = ball.GlobalPosition;
        // While paused, neither the pinsetter line nor the ball's position changes over a second
        // of waiting.
        Assert.Equal(Line(Run("dump"), "pinsetter"), Line(Run("wait 1", "dump"), "pinsetter"));
        Assert.Equal(at, ball.GlobalPosition);
        var resumed = Run("key gameplay_pause", "dump");
        Assert.DoesNotContain("tree paused", resumed);
        Assert.DoesNotContain("button ExitButton", resumed);
        // Reopens the pause menu with its button so that Exit can be pressed.
        Run("press PauseButton", "press ExitButton");
        Assert.StartsWith("scene MainMenu", Run("wait 1.5", "dump"));
    }

    [Fact]
    public void TournamentOpensTheAlleyWithTwoPlayersAndExitQuits()
    {
        StartGame("TournamentButton");
        Assert.Contains("game Tournament, 2 player(s)", Run("dump"));
        Run("tap 640 400");
        // In tournament mode this tap leaves no active ball.
        Assert.Null(_host.CurrentScene.GetNode<GamePlayController>("GamePlayController").ActiveBall);

        // A fresh host on the same user directory starts again at the main menu. There, Exit
        // returns "quit" and asks the tree to quit.
        _host = new AlleyHost(ProjectDir(), _userDir);
        Assert.Equal("quit", Run("wait 4", "press ExitButton"));
        Assert.True(_host.Tree.QuitRequested);
    }

    [Fact]
    public void TheDebugActionsResetThePinsOrSetTheStandingPinsOnly()
    {
        StartGame();
        // A reset runs the sweeper cycle and ends at IdleState with 10 pins within 7 s.
        Assert.Contains("pinsetter LowerSweeperState", Run("key debug_pin_reset", "dump"));
        Assert.Contains("pinsetter IdleState, standing 10", Run("wait 7", "dump"));
        // Setting pins only goes straight to the rack and lights the second roll light.
        var setOnly = Run("key debug_pin_set_pins_only", "dump");
        Assert.Contains("pinsetter LowerRackState", setOnly);
        Assert.Contains("roll light 2", setOnly);
        Assert.Contains("pinsetter IdleState, standing 10", Run("wait 8", "dump"));

        // With no pins container path on the set-pins state, the rack still goes down and up.
        var pinSetter = _host.CurrentScene.GetNode<SterlingLanes>("SterlingLanes").ActivePinSetter;
        // Clears PinsContainerPath on the live set-pins state node before the next debug cycle.
        pinSetter.GetNode<PinSetterSetPinsState>("StateMachine/SetPinsState").PinsContainerPath = null;
        Assert.Contains("pinsetter IdleState", Run("key debug_pin_set_pins_only", "wait 8", "dump"));
        Assert.Contains("pinsetter RaiseRackState", Run("key debug_pin_reset", "wait 5.2", "dump"));
    }

    [Fact]
    public void TheDebugLabelsShowThePinsetterStateFpsTravelTimeAndBallSpeed()
    {
        StartGame();
        var rolling = Run("tap 640 400", "wait 0.5", "dump");
        Assert.Contains("label TravelTimeLabel: rolling…", rolling);
        Assert.Contains("label BallSpeedLabel: cur 14.0 m/s", rolling);
        // Travel time reads 2.00 s because the roll comes 2 s after the tap.
        var hit = Run("wait 1.5", "roll 1", "wait 0.1", "dump");
        Assert.Contains("label TravelTimeLabel: 2.00 s", hit);
        Assert.Contains("label BallRotationLabel: X", hit);
        Assert.Contains("label FpsLabel: 60 FPS", hit);
        Assert.Contains("label StateLabel: LowerRackState", Run("wait 2.1", "dump"));
    }

    [Fact]
    public void ThePinsetterSetsOnlyTheStandingPinsAndFreesTheFallenOnes()
    {
        StartGame();
        var pinSetter = _host.CurrentScene.GetNode<SterlingLanes>("SterlingLanes").ActivePinSetter;
        var pins = pinSetter.GetNode("Pins");
        var before = pins.GetChildren().ToList();
        Run("tap 640 400", "wait 2", "roll 7,10", "wait 2.1");
        var states = new System.Collections.Generic.List<string>();
        // Samples the pinsetter state about once per 1/60 s for 9 s and records each state only
        // when it changes from the previous sample.
        for (int i = 0; i < 60 * 9; i++)
        {
            Run("wait 0.0167");
            // Keeps the text between "pinsetter " and the first comma, which is the state name.
            var state = Line(Run("dump"), "pinsetter").Split(',')[0]["pinsetter ".Length..];
            if (states.Count == 0 || states[^1] != state) states.Add(state);
        }
        Assert.Equal(new[] { "LowerRackState", "RaiseRackState", "LowerSweeperState", "SweepState", "RaiseSweeperState",
            "LowerRackAndReleaseState", "RaiseRackState", "IdleState" }, states);
        var after = pins.GetChildren().ToList();
        // Pins 7 and 10 fell. The eight pins left are the same node objects as before, and exactly
        // the two fallen ones have been freed.
        Assert.Equal(8, after.Count);
        Assert.All(after, p => Assert.Contains(p, before));
        Assert.Equal(2, before.Count(p => !GodotObject.IsInstanceValid(p)));
    }

    [Fact]
    public void TheScenerySetsLaneNumbersRollLightsAndBallAppearance()
    {
        StartGame();
        var lanes = _host.CurrentScene.GetNode<SterlingLanes>("SterlingLanes");
        var cover = lanes.GetNode<PinSetterCover>("Lanes/LanePair2/PinSetterCover");
        // The cover on LanePair2 shows lanes 3 and 4.
        Assert.Equal(("3", "4"), (cover.LeftLaneNumber, cover.RightLaneNumber));
        var light = lanes.ActivePinSetterCover.GetNode<RollIndicatorLight>("LeftLaneLight");
        var second = light.GetNode<MeshInstance3D>("SecondRollLight");
        Assert.Equal("res://assets/materials/lights/RollLightUnlitMat.tres", second.GetSurfaceOverrideMaterial(0).ResourcePath);
        Run("key debug_pin_set_pins_only");
        // Setting the pins swaps the second roll light's material from unlit to lit.
        Assert.Equal("res://assets/materials/lights/RollLightLitMat.tres", second.GetSurfaceOverrideMaterial(0).ResourcePath);

        // Waits for the pinsetter before tapping, so a ball is actually launched.
        Run("wait 8", "tap 640 400", "wait 0.1");
        var ball = _host.CurrentScene.GetNode<GamePlayController>("GamePlayController").ActiveBall;
        var cover0 = (StandardMaterial3D)ball.GetNode<MeshInstance3D>("Mesh").GetSurfaceOverrideMaterial(0);
        Assert.Equal(0.8f, cover0.AlbedoColor.B, 3);
    }

    [Fact]
    public void ThePhysicsTesterSpawnsPinsAndABallAndRespawnsThem()
    {
        // Loads the physics tester scene instead of the intro.
        _host = new AlleyHost(ProjectDir(), _userDir, Scenes.PhysicsTesterPath);
        Run("wait 0.1");
        var tester = _host.CurrentScene;
        Assert.Equal("PhysicsTester2", tester.Name.ToString());
        var first = tester.GetChildren().OfType<RigidBody3D>().ToList();
        // Ten bodies besides the single BowlingBall. The ball already has a velocity along −Z.
        Assert.Equal(11, first.Count);
        var ball = first.OfType<BowlingBall>().Single();
        Assert.True(ball.LinearVelocity.Z < -21.9f);
        Run("wait 10.1");
        var second = tester.GetChildren().OfType<RigidBody3D>().ToList();
        Assert.Equal(11, second.Count);
        // After 10.1 s there are eleven bodies again, and every one from the first set has been
        // freed.
        Assert.All(first, old => Assert.False(GodotObject.IsInstanceValid(old)));
    }
}
