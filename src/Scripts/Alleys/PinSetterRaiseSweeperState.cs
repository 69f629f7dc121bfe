/*
 * Raises the sweeper by animation and, once the clip ends or after one second if no clip could
 * play, branches on the pin setter's full-reset flag.
 */
using Godot;
using Bowling.Scripts.Core;

namespace Bowling.Scripts.Alleys;

public partial class PinSetterRaiseSweeperState : PinSetterState
{
    private const string AnimName = "sweeper_raise";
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
            // When it is not a full reset, the rack is lowered to release pins. A full reset, or a
            // missing pin setter, goes to SetPinsState instead.
            if (PinSetter != null && !PinSetter.IsFullReset)
            {
                LogTransition("LowerRackAndReleaseState");
                StateMachine?.ChangeState("LowerRackAndReleaseState");
            }
            else
            {
                LogTransition("SetPinsState");
                StateMachine?.ChangeState("SetPinsState");
            }
        }
    }
}
