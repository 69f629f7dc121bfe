using System.Collections.Generic;
using Godot;

namespace Bowling.Scripts.Alleys;

/// <summary>
/// State: GrabPinsState.
///
/// Collects every pin that is still standing, moves it from the pins container
/// into the `PinSetterRack` node and freezes it. With no standing pins left the
/// pinsetter goes back to IdleState, otherwise it moves on to RaiseRackState.
/// </summary>
public partial class PinSetterGrabPinsState : PinSetterState
{
    private const string RackNodeName = "PinSetterRack";

    public override void EnterState()
    {
        base.EnterState();

        var setPins = StateMachine?.GetNodeOrNull<PinSetterSetPinsState>("SetPinsState");
        // Without a pins container path the grab is skipped and the rack still rises, so the cycle
        // keeps moving.
        if (setPins == null || setPins.PinsContainerPath == null || setPins.PinsContainerPath.IsEmpty)
        {
            StateMachine?.ChangeState("RaiseRackState");
            return;
        }

        var pinsNode = PinSetter?.GetNodeOrNull<Node>(setPins.PinsContainerPath);
        var rackNode = PinSetter?.GetNodeOrNull<Node>(RackNodeName);
        if (pinsNode == null || rackNode == null)
        {
            StateMachine?.ChangeState("RaiseRackState");
            return;
        }

        var standingPins = new List<RigidBody3D>();
        // Only RigidBody3D children that the pinsetter reports as standing are collected; fallen
        // pins stay behind.
        foreach (var child in pinsNode.GetChildren())
        {
            if (child is RigidBody3D pin && PinSetter != null && PinSetter.IsPinStanding(pin))
            {
                standingPins.Add(pin);
            }
        }

        // No standing pins means nothing to carry, so the cycle ends in idle instead of raising an
        // empty rack.
        if (standingPins.Count == 0)
        {
            LogTransition("IdleState");
            StateMachine?.ChangeState("IdleState");
            return;
        }

        // Pins are collected first and moved afterwards, so the container's children are not
        // changed while they are being scanned.
        foreach (var pin in standingPins)
        {
            var globalPos = pin.GlobalPosition;
            var globalRot = pin.GlobalRotation;
            // Reparenting would keep the local transform, so the global pose is saved and restored
            // to keep the pin where it stood.
            pinsNode.RemoveChild(pin);
            rackNode.AddChild(pin);
            pin.GlobalPosition = globalPos;
            pin.GlobalRotation = globalRot;
            // Frozen so physics does not pull the pin out of the rack while it moves.
            pin.Freeze = true;
        }

        LogTransition("RaiseRackState");
        StateMachine?.ChangeState("RaiseRackState");
    }
}
