/*
 * Runs the single-player HUD over a lane. Each frame it redraws the scoreboard for the active
 * game's current player and updates the debug labels for pin-setter state, frame rate, travel
 * time, and ball speed and rotation. A left click or first-finger touch on the overlay root is
 * passed to the gameplay controller as a launch position. A successful launch starts a travel
 * timer, which the pin setter's ball-detected event stops while capturing the ball's speed and
 * rotation. Shot results from the controller show the pins popup and a reaction, and the pause
 * action or button opens a pause menu found in the scene tree.
 */
using Bowling.Scripts.Alleys;
using Bowling.Scripts.Core;
using Bowling.Scripts.UI;
using Bowling.Scripts.Util;
using Godot;

namespace Bowling.Scripts.Menus;

public partial class SinglePlayerGameplayOverlay : CanvasLayer
{
    private const string DebugStateLabelPath = "OverlayRoot/DebugPinSetterState/Margin/VBox/StateLabel";
    private const string DebugFpsLabelPath = "OverlayRoot/DebugPinSetterState/Margin/VBox/FpsLabel";
    private const string TravelTimeLabelPath = "OverlayRoot/DebugPinSetterState/Margin/VBox/TravelTimeLabel";
    private const string BallSpeedLabelPath = "OverlayRoot/DebugPinSetterState/Margin/VBox/BallSpeedLabel";
    private const string BallRotationLabelPath = "OverlayRoot/DebugPinSetterState/Margin/VBox/BallRotationLabel";
    private const string PauseButtonPath = "OverlayRoot/DebugPinSetterState/Margin/VBox/PauseButton";
    private const string ScoreboardPath = "OverlayRoot/Scoreboard/Frames";
    private const string PinsPopupPath = "OverlayRoot/PinsKnockedDownPopup";
    private const string ShotReactionPath = "OverlayRoot/ShotReactionLayer";

    private Label? _debugStateLabel;
    private Label? _debugFpsLabel;
    private Label? _travelTimeLabel;
    private Label? _ballSpeedLabel;
    private Label? _ballRotationLabel;
    private ScoreboardControl? _scoreboard;
    private PinsKnockedDownPopup? _pinsPopup;
    private ShotReactionPlayer? _shotReactionPlayer;
    private PinSetter? _pinSetter;
    private GamePlayController? _gamePlayController;

    /// <summary>
    /// Engine time in seconds when the current roll was launched. A value of -1 means no roll is
    /// being timed; both the detection handler and the travel-time label test for this.
    /// </summary>
    private double _travelTimeStart = -1d;
    private double? _lastTravelTimeSeconds;
    /// <summary>
    /// These hit values stay null until the first detection. They are cleared on each launch so the
    /// labels stop showing the previous roll, while the last travel time is kept until it is
    /// replaced.
    /// </summary>
    private float? _lastBallSpeed;
    private float? _lastBallRotationXDeg;
    private float? _lastBallRotationZDeg;

    public override void _Ready()
    {
        _debugStateLabel = GetNodeOrNull<Label>(DebugStateLabelPath);
        _debugFpsLabel = GetNodeOrNull<Label>(DebugFpsLabelPath);
        _travelTimeLabel = GetNodeOrNull<Label>(TravelTimeLabelPath);
        _ballSpeedLabel = GetNodeOrNull<Label>(BallSpeedLabelPath);
        _ballRotationLabel = GetNodeOrNull<Label>(BallRotationLabelPath);
        _scoreboard = GetNodeOrNull<ScoreboardControl>(ScoreboardPath);
        _pinsPopup = GetNodeOrNull<PinsKnockedDownPopup>(PinsPopupPath);
        _shotReactionPlayer = GetNodeOrNull<ShotReactionPlayer>(ShotReactionPath);
        var pauseButton = GetNodeOrNull<Button>(PauseButtonPath);
        if (pauseButton is not null)
        {
            pauseButton.Pressed += ShowPauseMenu;
        }
        var overlayRoot = GetNodeOrNull<Control>("OverlayRoot");
        if (overlayRoot is not null)
        {
            // Launch input comes from the overlay root's GUI input rather than _Input, so only
            // presses that reach that control can launch a ball.
            overlayRoot.GuiInput += OnOverlayGuiInput;
        }

        // The parent is treated as the lane, and its children are looked up by name.
        // ActivePinSetter is read only once here, so a later change of the active pin setter is
        // not followed.
        var lane = GetParent();
        var sterlingLanes = lane?.GetNodeOrNull<SterlingLanes>("SterlingLanes");
        _pinSetter = sterlingLanes?.ActivePinSetter;
        _gamePlayController = lane?.GetNodeOrNull<GamePlayController>("GamePlayController");
        if (_pinSetter is not null)
        {
            _pinSetter.BallDetected += OnPinSetterBallDetected;
        }

        if (_gamePlayController is not null)
        {
            // This is a plain assignment, so it replaces any callback already set on the
            // controller instead of adding to it.
            _gamePlayController.ShotCompleted = OnShotCompleted;
        }
    }
	
    private void OnShotCompleted(int pinsKnockedDown, int frame, int rollInFrame, ShotCondition condition)
    {
        _pinsPopup?.ShowPins(pinsKnockedDown);
        _shotReactionPlayer?.ShowReaction(condition);
    }

    public override void _Process(double delta)
    {
        RefreshScoreboard();
        RefreshDebugPinSetterState();
        RefreshDebugFps();
        RefreshTravelTime();
    }

    public override void _Input(InputEvent evt)
    {
        // The action is ignored while the tree is paused. Marking the input handled stops it from
        // reaching later input handlers.
        if (evt.IsActionPressed("gameplay_pause") && !GetTree().Paused)
        {
            ShowPauseMenu();
            GetViewport().SetInputAsHandled();
        }
    }

    private void OnOverlayGuiInput(InputEvent evt)
    {
        Vector2 screenPosition;
        if (evt is InputEventMouseButton mb
            && mb.ButtonIndex == MouseButton.Left
            && mb.Pressed)
        {
            // The mouse position is read from the viewport rather than taken from the event.
            screenPosition = GetViewport().GetMousePosition();
        }
        else if (
            evt is InputEventScreenTouch st
            && st.Pressed
            && st.Index == 0
        )
        {
            // Only the first touch point counts, so extra fingers never trigger a launch.
            screenPosition = st.Position;
        }
        else
        {
            return;
        }

        if (_gamePlayController is not null
            && _gamePlayController.TryLaunchBall(screenPosition))
        {
            // GetTicksUsec returns microseconds, so dividing by 1e6 gives seconds; for example,
            // 12,500,000 becomes 12.5.
            _travelTimeStart = Time.GetTicksUsec() / 1e6;
            _lastBallSpeed = null;
            _lastBallRotationXDeg = null;
            _lastBallRotationZDeg = null;
            GetViewport().SetInputAsHandled();
        }
    }

    private void OnPinSetterBallDetected(Node3D ballBody)
    {
        // A detection without a timed launch is ignored. Resetting the start to -1 below means
        // only the first detection after each launch is recorded.
        if (_travelTimeStart < 0)
        {
            return;
        }

        var now = Time.GetTicksUsec() / 1e6;
        _lastTravelTimeSeconds = now - _travelTimeStart;
        _travelTimeStart = -1d;

        // Speed and rotation are captured only for a RigidBody3D. For any other body they stay
        // null from the launch, and the labels show no hit values.
        if (ballBody is RigidBody3D ball)
        {
            _lastBallSpeed = ball.LinearVelocity.Length();
            var worldRotation = ball.GlobalRotation;
            // World-space Euler angles are converted from radians to degrees; the Y angle is not
            // shown.
            _lastBallRotationXDeg = Mathf.RadToDeg(worldRotation.X);
            _lastBallRotationZDeg = Mathf.RadToDeg(worldRotation.Z);
        }
    }

    private void ShowPauseMenu()
    {
        if (GetTree().Paused)
        {
            return;
        }

        var root = GetTree().Root;
        // The fixed path under the root is tried first, then the first node in the "PauseMenu"
        // group. If neither is found, the press does nothing.
        var pauseMenu = root?.GetNodeOrNull<PauseMenu>("Control/PauseMenu");
        if (pauseMenu is null)
        {
            var groupNodes = GetTree().GetNodesInGroup("PauseMenu");
            if (groupNodes.Count > 0 && groupNodes[0] is PauseMenu foundMenu)
            {
                foundMenu.ShowMenu();
            }

            return;
        }

        pauseMenu.ShowMenu();
    }

    private void RefreshScoreboard()
    {
        var scoreCard = Globals.ActiveGame?.CurrentPlayer?.ScoreCard;
        _scoreboard?.Refresh(scoreCard);
    }

    private void RefreshDebugPinSetterState()
    {
        if (_debugStateLabel is null)
        {
            return;
        }

        var stateMachine = _pinSetter?.GetNodeOrNull<StateMachine>("StateMachine");
        // A dash is shown when the pin setter or its state machine cannot be found.
        _debugStateLabel.Text = stateMachine is null ? "—" : stateMachine.GetCurrentStateName();
    }

    private void RefreshDebugFps()
    {
        if (_debugFpsLabel is null)
        {
            return;
        }

        _debugFpsLabel.Text = $"{Godot.Engine.GetFramesPerSecond()} FPS";
    }

    private void RefreshTravelTime()
    {
        if (_travelTimeLabel is null)
        {
            return;
        }

        // For example, a finished roll of 3.456 seconds shows as "3.46 s".
        if (_travelTimeStart >= 0)
        {
            _travelTimeLabel.Text = "rolling…";
        }
        else if (_lastTravelTimeSeconds.HasValue)
        {
            _travelTimeLabel.Text = $"{_lastTravelTimeSeconds.Value:F2} s";
        }
        else
        {
            _travelTimeLabel.Text = "—";
        }

        float? currentVelocity = null;
        var ball = _gamePlayController?.ActiveBall;
        // IsInstanceValid keeps a freed ball that is still referenced from being read.
        if (ball is not null && GodotObject.IsInstanceValid(ball))
        {
            currentVelocity = ball.LinearVelocity.Length();
        }

        if (_ballSpeedLabel is not null)
        {
            // Live speed and hit speed are combined when both exist; for example, 2.0 and 7.3 give
            // "cur 2.0 m/s (hit 7.3 m/s)".
            if (currentVelocity.HasValue && _lastBallSpeed.HasValue)
            {
                _ballSpeedLabel.Text = $"cur {currentVelocity.Value:F1} m/s (hit {_lastBallSpeed.Value:F1} m/s)";
            }
            else if (currentVelocity.HasValue)
            {
                _ballSpeedLabel.Text = $"cur {currentVelocity.Value:F1} m/s";
            }
            else if (_lastBallSpeed.HasValue)
            {
                _ballSpeedLabel.Text = $"{_lastBallSpeed.Value:F1} m/s";
            }
            else
            {
                _ballSpeedLabel.Text = "—";
            }
        }

        if (_ballRotationLabel is not null)
        {
            // Both angles are set together at detection, so the pair is shown whole or not at all.
            if (_lastBallRotationXDeg.HasValue && _lastBallRotationZDeg.HasValue)
            {
                _ballRotationLabel.Text = $"X {_lastBallRotationXDeg.Value:F1}°  Z {_lastBallRotationZDeg.Value:F1}°";
            }
            else
            {
                _ballRotationLabel.Text = "—";
            }
        }
    }
}
