/*
 * Manages its State children. On ready it fills in each child's missing owner and machine
 * references, turns off their processing and enters the initial state. ChangeState exits the old
 * state and enters the new one. It then enables processing only on the current child, so only the
 * active state's _Process runs.
 */
using Godot;
using Bowling.Scripts.Core;

namespace Bowling.Scripts.Util;

public partial class StateMachine : Node
{
    [Export] public State CurrentState;
    [ExportCategory("State Machine Vars")]
    [Export] public Node StateOwner;
    [Export] public string InitialStateName = "IdleState";

    public override void _Ready()
    {
        // With no exported owner, the parent node becomes the owner.
        if (StateOwner == null)
            StateOwner = GetParent();

        foreach (var child in GetChildren())
        {
            if (child is State state)
            {
                if (state.StateOwner == null)
                    state.StateOwner = StateOwner;

                if (state.StateMachine == null)
                    state.StateMachine = this;

                // Every state starts with processing off, so none runs until one is entered.
                state.SetProcess(false);
            }
        }

        // An exported CurrentState takes priority; otherwise the name is resolved relative to this
        // node, so the default looks for a child called IdleState.
        var initialState = CurrentState ?? GetNodeOrNull<State>(InitialStateName);
        if (initialState != null)
        {
            // Cleared so ChangeState does not skip an initial state equal to CurrentState, and so
            // no ExitState runs before the first entry.
            CurrentState = null;
            ChangeState(initialState);
        }

        base._Ready();
    }

    public string GetCurrentStateName()
    {
        return CurrentState?.Name ?? "None";
    }

    public void ChangeState(State newState)
    {
        if (newState == null)
            return;

        if (CurrentState == newState)
            return;

        Logger.Debug($"StateMachine: {CurrentState?.Name ?? "null"} -> {newState.Name}");

        CurrentState?.ExitState();
        CurrentState = newState;
        CurrentState?.EnterState();

        // Only direct children are toggled, so a newState outside them becomes current without its
        // processing being enabled here.
        foreach (var child in GetChildren())
        {
            if (child is State state)
                state.SetProcess(child == CurrentState);
        }
    }

    public void ChangeState(string stateNodePath)
    {
        if (string.IsNullOrEmpty(stateNodePath))
            return;

        var newState = GetNodeOrNull<State>(stateNodePath);
        if (newState == null)
        {
            Logger.Warning("StateMachine: state not found: " + stateNodePath);
            return;
        }

        ChangeState(newState);
    }
}
