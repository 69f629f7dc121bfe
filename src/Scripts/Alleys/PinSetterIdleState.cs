/*
 * Entering idle does only what the base state entry does.
 */
using Godot;

namespace Bowling.Scripts.Alleys;


/// <summary>
/// State: IdleState.
/// </summary>
public partial class PinSetterIdleState : PinSetterState
{  
    public override void EnterState()
    {
        base.EnterState();
    }
}
