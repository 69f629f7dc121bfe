/*
 * Base node for states that a StateMachine drives; EnterState and ExitState log each transition
 * with the owner's name, or "Unknown" when no owner is set.
 */
using Godot;
using Bowling.Scripts.Core;

namespace Bowling.Scripts.Util;

public abstract partial class State : Node
{
    [Export] public StateMachine StateMachine;
    [Export] public Node StateOwner;

    public virtual void EnterState()
    {
        Logger.Info($"{StateOwner?.Name ?? "Unknown"} entering {GetType().Name} state");
    }

    public virtual void ExitState()
    {
        Logger.Info($"{StateOwner?.Name ?? "Unknown"} exiting {GetType().Name} state");
    }
}
