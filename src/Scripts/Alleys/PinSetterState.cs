/*
 * Base for pin-setter states: it finds the owning PinSetter and its AnimationPlayer child, and
 * writes debug logs on entry, exit and transitions.
 */
using Bowling.Scripts.Core;
using Godot;
using GState = Bowling.Scripts.Util.State;

namespace Bowling.Scripts.Alleys;

public abstract partial class PinSetterState : GState
{
    /// <summary>
    /// This is null when the owner is not a PinSetter, so callers use null-conditional access.
    /// </summary>
    protected PinSetter PinSetter => StateOwner as PinSetter;

    protected AnimationPlayer GetAnimationPlayer()
    {
        return PinSetter?.GetNodeOrNull<AnimationPlayer>("AnimationPlayer");
    }
    public override void EnterState()
    {
        base.EnterState();
        Logger.Debug($"PinSetter entering {Name}");
    }
    public override void ExitState()
    {
        Logger.Debug($"PinSetter exiting {Name}");
        base.ExitState();
    }

    protected void LogTransition(string targetState)
    {
        Logger.Debug($"PinSetter {Name} -> {targetState}");
    }
}
