/*
 * Lowers the pin rack and then drops the racked pins into the lane. On entry it plays rack_lower
 * if the animation player has it. Each frame it checks whether that clip has stopped, or, with no
 * clip, whether one second has passed. It then moves every rigid body in the rack into the pins
 * container named by SetPinsState, unfreezes it, and changes to RaiseRackState.
 */
using Godot;

namespace Bowling.Scripts.Alleys;

public partial class PinSetterLowerRackAndReleaseState : PinSetterState
{
    private const string AnimName = "rack_lower";
    private const string RackNodeName = "PinSetterRack";
    private const float FallbackDuration = 1.0f; // safety if no animation

    private bool _animationStarted;
    private float _elapsed;

    public override void EnterState()
    {
        base.EnterState();

        // Reset on every entry, so a repeated lowering waits again from zero.
        _animationStarted = false;
        _elapsed = 0f;

        var player = GetAnimationPlayer();
        if (player != null && player.HasAnimation(AnimName))
        {
            player.Play(AnimName);
            _animationStarted = true;
        }
    }

    public override void _Process(double delta)
    {
        _elapsed += (float)delta;

        var player = GetAnimationPlayer();
        bool animationFinished = _animationStarted
            && player != null
            && !player.IsPlaying();
        // With no clip and frames of about 0.0167 s, this becomes true after roughly 60 frames.
        bool fallbackTimeout = !_animationStarted && _elapsed >= FallbackDuration;

        if (animationFinished || fallbackTimeout)
        {
            ReleasePinsFromRack();

            LogTransition("RaiseRackState");
            StateMachine?.ChangeState("RaiseRackState");
        }
    }

    /// <summary>
    /// Reparents the pins from the rack into the world pins container,
    /// makes them dynamic and lets them drop into the lane.
    /// </summary>
    private void ReleasePinsFromRack()
    {
        var rackNode = PinSetter?.GetNodeOrNull<Node>(RackNodeName);
        var setPins = StateMachine?.GetNodeOrNull<PinSetterSetPinsState>("SetPinsState");
        // If the rack or container is missing, no pins are released, but the state still moves on
        // to RaiseRackState.
        if (rackNode == null || setPins == null || setPins.PinsContainerPath == null || setPins.PinsContainerPath.IsEmpty)
        {
            return;
        }

        var pinsNode = PinSetter.GetNodeOrNull<Node>(setPins.PinsContainerPath);
        if (pinsNode == null) return;

        foreach (var child in rackNode.GetChildren())
        {
            if (child is not RigidBody3D pin) continue;

            // World transform is saved before reparenting and restored after, so the pin keeps its
            // place instead of taking the container's offset.
            var globalPos = pin.GlobalPosition;
            var globalRot = pin.GlobalRotation;
            rackNode.RemoveChild(pin);
            pinsNode.AddChild(pin);
            pin.GlobalPosition = globalPos;
            pin.GlobalRotation = globalRot;
            // Unfreezing hands the pin back to physics so it drops onto the lane.
            pin.Freeze = false;
        }
    }
}
