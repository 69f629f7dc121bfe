using Godot;

namespace Bowling.Scripts.Alleys;

/// <summary>
/// State: LowerRackState.
/// Plays `rack_lower` if present, otherwise waits a short fallback duration.
/// </summary>
public partial class PinSetterLowerRackState : PinSetterState
{
    private const string AnimName = "rack_lower";
    private const float FallbackDuration = 1.0f; // safety if no animation

    private bool _animationStarted;
    private float _elapsed;

    public override void EnterState()
    {
        base.EnterState();

        _animationStarted = false;
        _elapsed = 0f;

        var player = GetAnimationPlayer();
        // With no `rack_lower` animation the fallback timer ends this state after one second.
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
        // Only true once a started animation has stopped playing.
        bool animationFinished = _animationStarted
            && player != null
            && !player.IsPlaying();
        bool fallbackTimeout = !_animationStarted && _elapsed >= FallbackDuration;

        if (animationFinished || fallbackTimeout)
        {
            // Move back to SetPins if full reset
            if (PinSetter != null && PinSetter.IsFullReset)
            {
                LogTransition("SetPinsState");
                StateMachine?.ChangeState("SetPinsState");
            }
            else
            // Otherwise grab the standing pins
            {
                LogTransition("GrabPinsState");
                StateMachine?.ChangeState("GrabPinsState");
            }
        }
    }
}
