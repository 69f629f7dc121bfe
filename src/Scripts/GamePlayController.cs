using System;
using System.Collections.Generic;
using Bowling.Scripts.Alleys;
using Bowling.Scripts.Camera;
using Bowling.Scripts.Core;
using Bowling.Scripts.Props;
using Bowling.Scripts.Util;
using Godot;

namespace Bowling.Scripts;

/// <summary>
/// Handles player input (tap) and spawns bowling balls toward the pins.
/// </summary>
public partial class GamePlayController : Node
{
	/// <summary>Scene path for the bowling ball.</summary>
	private const string BallScenePath = "res://scenes/props/BowlingBall.tscn";

	/// <summary>Directory that contains ball appearance resources.</summary>
	private const string BallAppearancesDir = "res://assets/balls/";

	/// <summary>Default launch speed in m/s.</summary>
	private const float LaunchSpeed = 14f;

	/// <summary>Launch speed in m/s (adjustable via export).</summary>
	[Export] public float BallLaunchSpeed { get; set; } = 14.0f;

	/// <summary>Angular spin (roll) so the ball rolls down the lane instead of sliding. 1.0 = full roll (ω = v/r).</summary>
	[Export] public float BallSpinScale { get; set; } = 0.30f;

	/// <summary>Only one launch every this many seconds (per tap).</summary>
	private const float LaunchCooldownSeconds = 5.0f;

	/// <summary>Sterling lanes instance (subscribed to PinSetter.RollCompleted for score recording).</summary>
	private SterlingLanes? _lanes;

	/// <summary>Time of last launch (ms).</summary>
	private ulong _lastLaunchTimeMsec;

	/// <summary>Cached references (set on ready).</summary>
	private Godot.Camera3D? _camera;
	private Marker3D? _ballSpawnPoint;
	private List<string>? _ballAppearancePaths;
	private PackedScene? _ballScene;

	/// <summary>Cached gameplay camera states and markers (set on ready).</summary>
	private StateMachine? _cameraStateMachine;
	private FixedCameraState? _approachCameraState;
	private BallActionCameraState? _followBallCameraState;
	private Marker3D? _approachCameraMarker;

	/// <summary>Radius of the bowling ball used to compute roll angular velocity.</summary>
	private const float BallRadius = 0.11f;

	/// <summary>The most recently launched ball.</summary>
	private BowlingBall? _activeBall;

	/// <summary>Most recently launched ball, or null before the first launch.</summary>
	public BowlingBall? ActiveBall => _activeBall;

	/// <summary>Emitted after a throw's result is computed: (pinsKnockedDown, frame 1..10, rollInFrame 1..3, shotCondition).</summary>
	public Action<int, int, int, ShotCondition>? ShotCompleted;

	public override void _Ready()
	{
		Node? parent = GetParent();
		_lanes = parent?.GetNodeOrNull<SterlingLanes>("SterlingLanes");
		_camera = parent?.GetNodeOrNull<Godot.Camera3D>("GameplayCameraRig/Camera3D");
		_ballSpawnPoint = parent?.GetNodeOrNull<Marker3D>("BallSpawnPoint");

		_approachCameraMarker = parent?.GetNodeOrNull<Marker3D>("ApproachCameraMarker");
		_cameraStateMachine = parent?.GetNodeOrNull<StateMachine>("GameplayCameraRig/StateMachine");
		_approachCameraState = _cameraStateMachine?.GetNodeOrNull<FixedCameraState>("StartState");
		_followBallCameraState = _cameraStateMachine?.GetNodeOrNull<BallActionCameraState>("FollowBallState");
		if (_approachCameraState != null && _approachCameraMarker != null)
		{
			_approachCameraState.TargetMarker = _approachCameraMarker;
		}
		Node3D? headpinMarker = parent?.GetNodeOrNull<Node3D>("HeadpinLookAtMarker");
		if (_followBallCameraState != null && headpinMarker != null)
		{
			_followBallCameraState.HeadpinLookAt = headpinMarker;
			// Depth of the pin area used by the follow camera.
			_followBallCameraState.PinAreaZ = -5.0f;
		}

		_ballAppearancePaths = GatherBallAppearancePaths();
		_ballScene = GD.Load<PackedScene>(BallScenePath);

		// The handler is only attached when a pinsetter exists at ready time. A pinsetter that
		// becomes active later is not connected.
		if (_lanes?.ActivePinSetter != null)
		{
			_lanes.ActivePinSetter.RollCompleted += OnRollCompleted;
		}

		// Apply the pending session and start the first roll.
		if (Globals.PendingSession is GameSessionConfig config)
		{
			// The game session is built only when a pending config exists. Without one, ActiveGame
			// stays unset and taps are ignored.
			Globals.ActiveGame = GameSession.FromConfig(config);
			Logger.Debug("GamePlayController: started game", $"mode={config.Mode}, players={Globals.ActiveGame.Players.Count}");
			StartFirstRoll();
		}
	}

	/// <summary>
	/// Lists the ball appearance resources (.tres) found in the appearances directory.
	/// </summary>
	private static List<string> GatherBallAppearancePaths()
	{
		var paths = new List<string>();
		using DirAccess? dir = DirAccess.Open(BallAppearancesDir);
		// If the directory is missing, the list comes back empty and PickRandomBallAppearance uses
		// the default resource.
		if (dir == null)
		{
			return paths;
		}
		dir.ListDirBegin();
		string fileName = dir.GetNext();
		while (!string.IsNullOrEmpty(fileName))
		{
			if (!dir.CurrentIsDir() && fileName.EndsWith(".tres"))
			{
				paths.Add(BallAppearancesDir + fileName);
			}
			fileName = dir.GetNext();
		}
		dir.ListDirEnd();
		return paths;
	}

	/// <summary>
	/// Starts the first roll of the game (resets the pinsetter).
	/// </summary>
	private void StartFirstRoll()
	{
		NotifyNewFrame();
	}

	/// <summary>
	/// Handles input events for debug-only controls.
	/// </summary>
	/// <param name="evt">Viewport input event.</param>
	public override void _Input(InputEvent evt)
	{
		// Debug: full pin reset, as at the start of a frame.
		if (evt.IsActionPressed("debug_pin_reset"))
		{
			NotifyNewFrame();
			GetViewport().SetInputAsHandled();
			return;
		}
		// Debug: set the standing pins only, as for a second roll.
		if (evt.IsActionPressed("debug_pin_set_pins_only"))
		{
			NotifySecondRoll();
			GetViewport().SetInputAsHandled();
		}
	}

	/// <summary>
	/// Extracts the screen position of a left mouse press or a first-finger touch.
	/// </summary>
	private static bool TryGetTapPosition(InputEvent evt, out Vector2 screenPos)
	{
		screenPos = Vector2.Zero;
		if (evt is InputEventMouseButton mouseButton && mouseButton.ButtonIndex == MouseButton.Left && mouseButton.Pressed)
		{
			screenPos = mouseButton.Position;
			return true;
		}
		if (evt is InputEventScreenTouch touch && touch.Pressed && touch.Index == 0)
		{
			screenPos = touch.Position;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Try to launch a ball from the given screen position toward the pins.
	/// </summary>
	/// <param name="screenPos">Screen position of the click or tap (viewport coordinates).</param>
	/// <returns>True if the ball was launched; false if ignored (cooldown or no active game).</returns>
	public bool TryLaunchBall(Vector2 screenPos)
	{
		Core.GameSession? game = Globals.ActiveGame;
		// Launching is only allowed in SinglePlayer mode. Any other mode or no active game
		// ignores taps.
		if (game == null || game.Mode != GameMode.SinglePlayer)
		{
			return false;
		}
		if (_camera == null || _ballSpawnPoint == null || _ballScene == null)
		{
			return false;
		}
		ulong now = Time.GetTicksMsec();
		// Ticks are unsigned milliseconds. With the initial 0, the first launch is blocked until
		// the engine has run for 5000 ms.
		if (now - _lastLaunchTimeMsec < (ulong)(LaunchCooldownSeconds * 1000))
		{
			return false;
		}
		Vector3 spawnPos = _ballSpawnPoint.GlobalPosition;
		float lanePlaneY = spawnPos.Y;
		Vector3 tapWorldPoint;
		bool hit = ProjectScreenToLanePlane(screenPos, lanePlaneY, out tapWorldPoint);
		if (!hit)
		{
			return false;
		}
		// The pin deck is toward -Z from the spawn. A tap behind the spawn is moved 2 m ahead of it so the ball still heads toward the pins.
		if (tapWorldPoint.Z > spawnPos.Z)
		{
			tapWorldPoint = new Vector3(tapWorldPoint.X, tapWorldPoint.Y, spawnPos.Z - 2.0f);
		}
		// Direction from spawn to tap (ball straight or goes toward X where you tapped)
		Vector3 flatDir = tapWorldPoint - spawnPos;
		Vector3 direction = flatDir.Normalized();
		// After normalizing, a zero-length offset stays near zero length. This falls back to
		// Forward (-Z) so the launch velocity is never zero.
		if (direction.LengthSquared() < 0.01f)
		{
			direction = Vector3.Forward;
		}
		// Instantiate ball and add to scene
		BowlingBall ball = _ballScene.Instantiate<BowlingBall>();
		ball.WeightPounds = 14;
		// Pick a random appearance for this shot before adding the ball to the scene.
		ball.AppearanceResource = PickRandomBallAppearance();
		// Add to the level (parent).
		GetParent().AddChild(ball);
		// The global position is set after AddChild because GlobalPosition needs the node inside
		// the tree.
		ball.GlobalPosition = spawnPos;
		ball.LinearVelocity = direction * BallLaunchSpeed;
		_activeBall = ball;
		// Angular velocity axis = up × direction, so ball rolls ahead (not backwards)
		Vector3 rollAxis = Vector3.Up.Cross(direction);
		Vector3 spinAxis = rollAxis.Normalized();
		if (spinAxis.LengthSquared() > 0.01f)
		{
			// Full roll is v/r. With the defaults, 14 / 0.11 ≈ 127.3 rad/s, and scaled by 0.30
			// that gives about 38.2 rad/s, so the ball partly slides and partly rolls.
			float angularSpeed = (BallLaunchSpeed / BallRadius) * BallSpinScale;
			ball.AngularVelocity = spinAxis * angularSpeed;
		}
		if (_followBallCameraState != null && _cameraStateMachine != null)
		{
			_followBallCameraState.SetFollowTarget(ball);
			_followBallCameraState.SetLookAtTarget(ball);
			_cameraStateMachine.ChangeState(_followBallCameraState);
		}
		_lastLaunchTimeMsec = now;
		return true;
	}

	/// <summary>
	/// Converts a tap/click screen position to a world point on the plane Y = planeY.
	/// </summary>
	private bool ProjectScreenToLanePlane(Vector2 screenPos, float planeY, out Vector3 worldPoint)
	{
		worldPoint = Vector3.Zero;
		Godot.Camera3D cam = _camera!;
		Vector3 rayOrigin = cam.ProjectRayOrigin(screenPos);
		Vector3 rayNormal = cam.ProjectRayNormal(screenPos);
		// A ray almost parallel to the lane plane never meets it, and the division below would
		// blow up.
		if (Mathf.Abs(rayNormal.Y) < 0.0001f)
		{
			return false;
		}
		float t = (planeY - rayOrigin.Y) / rayNormal.Y;
		// A negative t means the plane lies behind the camera, so the tap is rejected.
		if (t < 0f)
		{
			return false;
		}
		worldPoint = rayOrigin + rayNormal * t;
		return true;
	}

	/// <summary>
	/// Loads a random ball appearance resource from the prepared directory (falls back to the default resource when empty).
	/// </summary>
	private Resource PickRandomBallAppearance()
	{
		if (_ballAppearancePaths == null || _ballAppearancePaths.Count == 0)
		{
			return GD.Load<Resource>("res://assets/balls/DefaultBallAppearance.tres");
		}
		// Randi modulo the count gives an index from 0 to Count-1. The Count == 0 check above
		// avoids a modulo by zero.
		int idx = (int)(GD.Randi() % (uint)_ballAppearancePaths.Count);
		return GD.Load<Resource>(_ballAppearancePaths[idx]);
	}

	/// <summary>
	/// Starts a fresh frame (or game start): marks roll 1 and requests a full pinsetter reset.
	/// </summary>
	public void NotifyNewFrame()
	{
		SetCurrentRoll(1);
		_lanes?.ActivePinSetter?.RequestReset();
	}

	/// <summary>
	/// Starts the second roll of a frame: marks roll 2 and requests the pinsetter to set the standing pins only.
	/// </summary>
	public void NotifySecondRoll()
	{
		SetCurrentRoll(2);
		_lanes?.ActivePinSetter?.RequestSetPinsOnly();
	}

	/// <summary>
	/// Passes the current roll number to the pinsetter cover.
	/// </summary>
	private void SetCurrentRoll(int roll)
	{
		PinSetterCover? cover = _lanes?.ActivePinSetterCover;
		if (cover != null)
		{
			cover.CurrentRoll = roll;
		}
	}

	/// <summary>
	/// Called when the PinSetter reports that this roll is completed (settled or cap). Records downing + frame rules.
	/// </summary>
	private void OnRollCompleted(int standingCount)
	{
		// The ball reached the pinsetter: switch the gameplay camera back to the approach view.
		if (_approachCameraState != null && _cameraStateMachine != null)
		{
			_cameraStateMachine.ChangeState(_approachCameraState);
		}
		Core.GameSession? game = Globals.ActiveGame;
		if (game == null)
		{
			return;
		}
		PlayerGameState? player = game.CurrentPlayer;
		if (player?.ScoreCard == null)
		{
			return;
		}
		int frame = game.CurrentFrame;
		int rollInFrame = game.CurrentRollInFrame;
		int pinsKnockedDown;
		// Roll 1 starts from a full rack, so knocked down = 10 - standing; e.g. 3 standing gives
		// 7. The standing count is kept so roll 2 can subtract from it.
		if (rollInFrame == 1)
		{
			pinsKnockedDown = 10 - standingCount;
			game.StandingCountAfterRoll1 = standingCount;
			player.ScoreCard.RecordRoll(frame, 1, pinsKnockedDown);
			if (pinsKnockedDown == 10)
			{
				if (frame < 10)
				{
					game.CurrentFrame++;
					game.CurrentRollInFrame = 1;
					SetCurrentRoll(1);
					_lanes?.ActivePinSetter?.RequestReset();
				}
				else
				{
					// A tenth-frame strike earns roll 2 on a fresh rack of 10.
					game.StandingCountAfterRoll1 = 10;
					game.CurrentRollInFrame = 2;
					SetCurrentRoll(2);
					_lanes?.ActivePinSetter?.RequestReset();
				}
			}
			else
			{
				game.CurrentRollInFrame = 2;
				NotifySecondRoll();
			}
		}
		else
		{
			// Roll 2 or 3 counts only pins that fell this roll: with 3 standing after roll 1 and 1
			// standing now, this records 2. When no roll-1 count was stored, a full rack of 10 is
			// assumed.
			int r1 = game.StandingCountAfterRoll1 ?? 10;
			pinsKnockedDown = r1 - standingCount;
			game.StandingCountAfterRoll1 = null;
			player.ScoreCard.RecordRoll(frame, rollInFrame, pinsKnockedDown);
			if (frame < 10)
			{
				game.CurrentFrame++;
				game.CurrentRollInFrame = 1;
				NotifyNewFrame();
			}
			// Frame 10: roll 2 → if strike/spare → roll 3; else → next frame
			else if (rollInFrame == 2)
			{
				FrameScore? f10 = player.ScoreCard.Frame(10);
				if (f10?.IsStrike == true || f10?.IsSpare == true)
				{
					// Frame 10 after a strike or spare earns a third roll: on a fresh rack after a
					// spare or X X, else at the pins still standing. The cover is told roll 2 here
					// even though the game's roll counter is 3.
					game.CurrentRollInFrame = 3;
					if (standingCount > 0)
					{
						game.StandingCountAfterRoll1 = standingCount;
						NotifySecondRoll();
					}
					else
					{
						SetCurrentRoll(2);
						_lanes?.ActivePinSetter?.RequestReset();
					}
				}
				else
				{
					game.CurrentFrame++;
					game.CurrentRollInFrame = 1;
					NotifyNewFrame();
				}
			}
			else
			{
				// Roll 3 (after strike/spare)
				game.CurrentFrame++;
				game.CurrentRollInFrame = 1;
				NotifyNewFrame();
			}
		}

		// Derive the shot condition once and expose it to subscribers.
		ShotCondition condition = ComputeShotCondition(game, frame, rollInFrame, pinsKnockedDown);
		ShotCompleted?.Invoke(pinsKnockedDown, frame, rollInFrame, condition);
		Logger.Debug("GamePlayController: roll recorded", $"frame={frame}, roll={rollInFrame}, pins={pinsKnockedDown}, standing={standingCount}, condition={condition}");
	}

	/// <summary>
	/// Derives the shot classification (strike / spare / gutter etc.) from the just-recorded roll using the scorecard's aggregates and the current roll's pin count.
	/// </summary>
	private static ShotCondition ComputeShotCondition(GameSession? game, int frame, int roll, int pinsKnockedDown)
	{
		ScoreCard? card = game?.CurrentPlayer?.ScoreCard;
		if (card == null)
		{
			return ShotCondition.None;
		}
		// Only a 10 on roll 1 counts as a strike. In frame 10 a later 10 on a fresh rack does not
		// count as one here, and a strike bonus roll can be classified as a spare if the frame
		// reports one.
		bool isStrike = (pinsKnockedDown == 10 && roll == 1);
		bool isSpare = (! isStrike) && (card.Frame(frame)?.IsSpare == true);
		bool isGutter = pinsKnockedDown == 0;
		if (isStrike)
		{
			if (frame == 10)
			{
				return ShotCondition.LastFrameStrike;
			}
			// The streak includes the current frame, so the third strike in a row gives 3 (Turkey)
			// and the fourth or later gives FourBagger. Streak checks stop before frame 10, which
			// returns LastFrameStrike first.
			int streak = CountConsecutiveStrikes(card, frame);
			if (streak >= 4)
			{
				return ShotCondition.FourBagger;
			}
			if (streak >= 3)
			{
				return ShotCondition.Turkey;
			}
			return ShotCondition.Strike;
		}
		if (isSpare)
		{
			if (frame == 10)
			{
				return ShotCondition.LastFrameSpare;
			}
			return ShotCondition.Spare;
		}
		if (isGutter)
		{
			// Check if the previous roll in the game was also a gutter.
			bool wasPreviousGutter = WasPreviousRollGutter(card, frame, roll);
			return wasPreviousGutter ? ShotCondition.DoubleGutter : ShotCondition.Gutter;
		}
		return ShotCondition.None;
	}

	/// <summary>
	/// Counts the run of consecutive strikes ending at the current frame.
	/// </summary>
	private static int CountConsecutiveStrikes(ScoreCard card, int afterFrame1Based)
	{
		int streak = 0;
		for (int f = afterFrame1Based; f >= 1; f--)
		{
			if (card.Frame(f)?.IsStrike != true)
			{
				break;
			}
			streak++;
		}
		return streak;
	}

	/// <summary>
	/// Returns true if the previous roll was a zero-pin roll (an unrecorded roll counts as zero).
	/// </summary>
	private static bool WasPreviousRollGutter(ScoreCard card, int frame, int roll)
	{
		if (roll == 2 && frame >= 1)
		{
			FrameScore? f = card.Frame(frame);
			// An unrecorded roll reads as 0, so a missing entry also counts as a gutter.
			return (f?.Roll1 ?? 0) == 0;
		}
		if (roll == 3 && frame == 10)
		{
			FrameScore? f = card.Frame(10);
			return (f?.Roll2 ?? 0) == 0;
		}
		if (roll == 1 && frame > 1)
		{
			FrameScore? prev = card.Frame(frame - 1);
			if (prev != null)
			{
				// At the start of a frame, the previous roll is the last roll of the prior frame,
				// and both of its rolls must be 0. A missing roll 2 after a strike still reads as
				// 0, but that strike's roll 1 of 10 fails the check.
				return ((prev.Roll2 ?? 0) == 0) && ((prev.Roll1 ?? 0) == 0);
			}
			return false;
		}
		return false;
	}
}
