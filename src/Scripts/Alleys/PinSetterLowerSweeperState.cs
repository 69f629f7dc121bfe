/*
 * Plays the sweeper-lowering animation on entry, then checks each frame whether it has ended and
 * moves the state machine to "SweepState". If there is no animation player or no clip with that
 * name, a one-second timer triggers the move instead.
 */
using Godot;
using Bowling.Scripts.Core;

namespace Bowling.Scripts.Alleys;

public partial class PinSetterLowerSweeperState : PinSetterState
{
    private const string AnimName = "sweeper_lower";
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
            Logger.Debug($"Playing animation {AnimName} for {_elapsed} seconds");
            animPlayer.Play(AnimName);
            _animationStarted = true;
        }
    }

    public override void _Process(double delta)
    {
        _elapsed += (float)delta;
        var animPlayer = GetAnimationPlayer();
        // A started clip that is no longer playing counts as finished.
        bool animFinished = _animationStarted && animPlayer != null && !animPlayer.IsPlaying();
        // This only applies when no clip started, so at 60 fps the move comes after about 60
        // frames.
        bool fallbackElapsed = !_animationStarted && _elapsed >= FallbackDuration;

        if (animFinished || fallbackElapsed)
        {
            LogTransition("SweepState");
            StateMachine?.ChangeState("SweepState");
        }
    }
}
