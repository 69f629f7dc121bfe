/*
 * Plays the sweeper_sweep animation on entry and moves to RaiseSweeperState when it finishes. If
 * the player or the animation is missing, it waits FallbackDuration seconds instead.
 */
using Godot;

namespace Bowling.Scripts.Alleys;

public partial class PinSetterSweepState : PinSetterState
{
    private const string AnimName = "sweeper_sweep";
    private const float FallbackDuration = 1.5f;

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
        // The flag stops an idle player that never started the animation from ending the state
        // early. For example, with no animation, the state ends only after 1.5 s.
        bool animDone = _animationStarted && animPlayer != null && !animPlayer.IsPlaying();
        bool fallbackDone = !_animationStarted && _elapsed >= FallbackDuration;

        if (animDone || fallbackDone)
        {
            LogTransition("RaiseSweeperState");
            StateMachine?.ChangeState("RaiseSweeperState");
        }
    }
}
