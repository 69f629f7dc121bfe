/*
 * Rebuilds a rack of pins when the pin setter enters this state, then hands control to
 * LowerRackAndReleaseState after a delay. On entry it frees every child of the pins container. It
 * then creates a pin for each PinSpawn1 to PinSpawn10 marker that exists and parents it to the
 * rack. Physics pins are frozen so they ride the rack instead of falling. _Process counts time
 * from entry and requests the next state once ReleaseDuration has passed.
 */
using Godot;

namespace Bowling.Scripts.Alleys;

public partial class PinSetterSetPinsState : PinSetterState
{
    private const string RackNodeName = "PinSetterRack";

    [Export] public PackedScene PinScene;
    [Export] public NodePath PinsContainerPath;
    [Export] public float ReleaseDuration = 0.5f;
    [Export] public float RackHeightOffset = 0f;

    private float _elapsed;

    public override void EnterState()
    {
        base.EnterState();
        _elapsed = 0f;

        // With no pin scene or owner, nothing is cleared or spawned, but _Process still moves on
        // after the delay.
        if (PinScene == null || PinSetter == null)
        {
            return;
        }

        ClearPins();
        SpawnPinsAttachedToRack();
    }

    public override void _Process(double delta)
    {
        _elapsed += (float)delta;
        if (_elapsed >= ReleaseDuration)
        {
            LogTransition("LowerRackAndReleaseState");
            StateMachine?.ChangeState("LowerRackAndReleaseState");
        }
    }

    private Node GetPinsContainer()
    {
        if (PinsContainerPath == null || PinsContainerPath.IsEmpty)
            return null;
        return PinSetter?.GetNodeOrNull<Node>(PinsContainerPath);
    }

    private Node3D GetRack()
    {
        return PinSetter?.GetNodeOrNull<Node3D>(RackNodeName);
    }

    private void ClearPins()
    {
        Node container = GetPinsContainer();
        if (container == null)
            return;
        foreach (Node child in container.GetChildren())
            child.QueueFree();
    }

    private void SpawnPinsAttachedToRack()
    {
        Node3D rack = GetRack();
        if (rack == null)
            return;

        float rackY = rack.GlobalPosition.Y + RackHeightOffset;

        for (int i = 1; i <= 10; i++)
        {
            var spawn = PinSetter.GetNodeOrNull<Node3D>($"PinSpawn{i}");
            if (spawn == null)
                continue;

            var pin = PinScene.Instantiate<Node3D>();
            rack.AddChild(pin);

            var pos = spawn.GlobalPosition;
            // Pins keep each marker's X and Z but share one height, e.g. rack Y 2.0 with offset
            // -0.1 puts every pin at Y 1.9.
            pin.GlobalPosition = new Vector3(pos.X, rackY, pos.Z);
            if (pin is RigidBody3D body)
                body.Freeze = true;
        }
    }
}
