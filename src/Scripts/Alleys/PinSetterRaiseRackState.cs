/*
 * Raises the rack by animation, then chooses the next pin-setter state from what the rack holds.
 * The choice is made once the clip ends or, if no clip could play, after one second. If rigid-body
 * pins sit under "PinSetterRack", a full reset lowers the rack and releases the pins, and
 * otherwise the sweeper is lowered. If there are no pins, the setter goes idle.
 */
using Godot;
using Bowling.Scripts.Core;

namespace Bowling.Scripts.Alleys;

public partial class PinSetterRaiseRackState : PinSetterState
{
    private const string AnimName = "rack_raise";
    private const float FallbackDuration = 1.0f;

    private bool _animationStarted;
    private float _elapsed;

    public override void EnterState()
    {
        base.EnterState();
        _animationStarted = false;
        _elapsed = 0f;

        var animPlayer = GetAnimationPlayer();
        if (animPlayer != null && animPlayer.HasAnimation(AnimName))
        {
            animPlayer.Play(AnimName);
            _animationStarted = true;
        }
    }

    public override void _Process(double delta)
    {
        _elapsed += (float)delta;
        var animPlayer = GetAnimationPlayer();
        bool animFinished = _animationStarted && animPlayer != null && !animPlayer.IsPlaying();
        bool fallbackElapsed = !_animationStarted && _elapsed >= FallbackDuration;

        if (animFinished || fallbackElapsed)
        {
            // The rack is looked up under the pin setter node. If the pin setter or the rack node
            // is missing, the rack counts as empty and the state machine goes to IdleState.
            var rack = PinSetter?.GetNodeOrNull<Node>("PinSetterRack");
            bool rackHasPins = rack != null && HasAnyPinChild(rack);

            if (rackHasPins)
            {
                if (PinSetter != null && PinSetter.IsFullReset)
                {
                    LogTransition("LowerRackAndReleaseState");
                    StateMachine?.ChangeState("LowerRackAndReleaseState");
                }
                else
                {
                    LogTransition("LowerSweeperState");
                    StateMachine?.ChangeState("LowerSweeperState");
                }
            }
            else
            {
                LogTransition("IdleState");
                StateMachine?.ChangeState("IdleState");
            }
        }
    }

    /// <summary>
    /// Only direct children are checked, and any RigidBody3D counts as a pin, so a body nested
    /// deeper is not found.
    /// </summary>
    private static bool HasAnyPinChild(Node node)
    {
        foreach (var child in node.GetChildren())
        {
            if (child is RigidBody3D)
                return true;
        }
        return false;
    }
}
