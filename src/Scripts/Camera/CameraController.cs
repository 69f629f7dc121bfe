/*
 * Moves this node to a Marker3D's global position and rotation, either animated by a tween or
 * instantly. TransitionToTarget emits TransitionStarted, tweens position and rotation in parallel,
 * then emits TransitionCompleted. SnapToTarget and CancelTransition kill any running tween.
 * IsTransitioning tells callers such as camera states whether a tween is still moving the node.
 */
using Bowling.Scripts.Util;
using Godot;

namespace Bowling.Scripts.Camera;

public partial class CameraController : Node3D
{
    /// <summary>
    /// Emitted the Frame a transition start being played.
    /// </summary>
    /// <param name="target">Target Marker.</param>
    [Signal]
    public delegate void TransitionStartedEventHandler(Marker3D target);

    /// <summary>
    /// Emitted the Frame a transition end has finished playing.
    /// </summary>
    /// <param name="target">Target Marker.</param>
    [Signal]
    public delegate void TransitionCompletedEventHandler(Marker3D target);

    [Export] public Godot.Camera3D Camera;
    [Export] public float TransitionDuration = 0.8f;
    [Export] public Tween.TransitionType TransitionType = Tween.TransitionType.Sine;
    [Export] public Tween.EaseType EaseType = Tween.EaseType.InOut;

    private Tween _activeTween;
    private Marker3D _currentTarget;

    /// <summary>
    /// False when no tween exists, including after CancelTransition clears it.
    /// </summary>
    public bool IsTransitioning => _activeTween?.IsRunning() ?? false;
    public Marker3D CurrentTarget => _currentTarget;

    public void TransitionToTarget(Marker3D target, float duration = -1f)
    {
        if (target == null)
            return;

        // Stops two tweens writing the same properties; the killed tween never reaches its
        // callback, so no TransitionCompleted fires for an interrupted target.
        _activeTween?.Kill();
        _currentTarget = target;

        // Zero or negative falls back to the exported default, so the default argument of -1 gives
        // 0.8 seconds.
        var transitionDuration = duration > 0 ? duration : TransitionDuration;
        
        EmitSignal(SignalName.TransitionStarted, target);
        _activeTween = CreateTween();
        // Parallel mode makes the position and rotation tweeners run at the same time.
        _activeTween.SetParallel(true);
        
        _activeTween
            .TweenProperty(this, "global_position", target.GlobalPosition, transitionDuration)
            .SetTrans(TransitionType)
            .SetEase(EaseType);
        
        // Euler angles are interpolated per component, so a turn across ±π goes the long way
        // round.
        _activeTween
            .TweenProperty(this, "global_rotation", target.GlobalRotation, transitionDuration)
            .SetTrans(TransitionType)
            .SetEase(EaseType);
        // Chain makes the callback wait until both parallel tweeners finish instead of starting
        // with them.
        _activeTween.Chain().TweenCallback(Callable.From(() =>
        {
            EmitSignal(SignalName.TransitionCompleted, target);
        }));
    }

    public void SnapToTarget(Marker3D target)
    {
        if (target == null)
            return;

        _activeTween?.Kill();
        _currentTarget = target;
        
        // Snapping emits neither signal.
        GlobalPosition = target.GlobalPosition;
        GlobalRotation = target.GlobalRotation;
    }

    public void CancelTransition()
    {
        _activeTween?.Kill();
        _activeTween = null;
    }
}
