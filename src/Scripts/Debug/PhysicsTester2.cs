/*
 * Runs a repeating physics test that places one pin on each Marker3D child of PinSpawn and
 * launches a ball from BallSpawn toward BallTarget. After RecycleSeconds it frees them and spawns
 * again. A one-shot timer created in _Ready drives the loop, and the pin list and ball field hold
 * what each cycle must free.
 */
using Godot;
using Bowling.Scripts.Props;
using System.Collections.Generic;

namespace Bowling.Scripts.Debug;

/// <summary>
/// Physics test: spawns pins and launches a bowling ball at a target, then respawns everything after a delay.
/// </summary>
public partial class PhysicsTester2 : Node3D
{
    private const string PinScenePath = "res://scenes/props/RigidBodyBowlingPin.tscn";
    private const string BallScenePath = "res://scenes/props/BowlingBall.tscn";
    private const string DefaultBallAppearancePath = "res://assets/balls/DefaultBallAppearance.tres";

    [Export] public float BallSpeed { get; set; } = 22f;
    [Export(PropertyHint.Range, "6,16")] public int BallWeightPounds { get; set; } = 14;
    [Export] public float RecycleSeconds { get; set; } = 10f;

    private PackedScene _pinScene;
    private PackedScene _ballScene;
    private Node _spawnedBall;
    private readonly List<Node> _spawnedPins = new();
    /// <summary>
    /// The timer fires once per spawn and SpawnAll restarts it. It only starts after a successful
    /// spawn, so missing markers end the loop.
    /// </summary>
    private Timer _recycleTimer;

    public override void _Ready()
    {
        _pinScene = GD.Load<PackedScene>(PinScenePath);
        _ballScene = GD.Load<PackedScene>(BallScenePath);

        _recycleTimer = new Timer();
        _recycleTimer.OneShot = true;
        _recycleTimer.Timeout += OnRecycleTimeout;
        AddChild(_recycleTimer);

        SpawnAll();
    }

    private void SpawnAll()
    {
        var pinSpawn = GetNodeOrNull<Node3D>("PinSpawn");
        var ballSpawn = GetNodeOrNull<Marker3D>("BallSpawn");
        var ballTarget = GetNodeOrNull<Marker3D>("BallTarget");
        if (pinSpawn == null || ballSpawn == null || ballTarget == null)
        {
            GD.PushWarning("PhysicsTester2: missing PinSpawn, BallSpawn, or BallTarget.");
            return;
        }

        // Only Marker3D children get a pin; any other node under PinSpawn is skipped.
        foreach (var child in pinSpawn.GetChildren())
        {
            if (child is Marker3D pinMarker)
            {
                var pinInst = _pinScene.Instantiate();
                AddChild(pinInst);
                if (pinInst is Node3D pin3d)
                    pin3d.GlobalPosition = pinMarker.GlobalPosition;
                _spawnedPins.Add(pinInst);
            }
        }

        var ball = _ballScene.Instantiate<BowlingBall>();
        // The range hint only limits the editor value; clamping here also bounds values set from
        // code, so 20 becomes 16.
        ball.WeightPounds = Mathf.Clamp(BallWeightPounds, 6, 16);
        ball.AppearanceResource = GD.Load<Resource>(DefaultBallAppearancePath);
        AddChild(ball);
        ball.GlobalPosition = ballSpawn.GlobalPosition;
        var direction = (ballTarget.GlobalPosition - ballSpawn.GlobalPosition).Normalized();
        // If spawn and target coincide, the normalized difference has near-zero length, so the
        // ball is sent along -Forward, which is +Z in Godot.
        if (direction.LengthSquared() < 0.01f)
            direction = -Vector3.Forward;
        ball.LinearVelocity = direction * BallSpeed;
        _spawnedBall = ball;

        _recycleTimer.WaitTime = RecycleSeconds;
        _recycleTimer.Start();
    }

    private void OnRecycleTimeout()
    {
        foreach (var p in _spawnedPins)
        {
            // Pins already freed elsewhere are skipped, so QueueFree is never called on an invalid
            // instance.
            if (GodotObject.IsInstanceValid(p)) p.QueueFree();
        }
        _spawnedPins.Clear();
        if (GodotObject.IsInstanceValid(_spawnedBall))
            _spawnedBall.QueueFree();
        _spawnedBall = null;
        // SpawnAll is deferred so the respawn runs after this timeout callback returns, not inside
        // the timer signal.
        CallDeferred(MethodName.SpawnAll);
    }
}
