/*
 * Rigid body that copies its exported damping values into Godot's LinearDamp and AngularDamp when
 * the node becomes ready.
 */
using Godot;

namespace Bowling.Scripts.Props;

[Tool]
public partial class DynamicBowlingPin : RigidBody3D
{
    [ExportGroup("Physics")]
    [Export] public float LinearDampOverride { get; set; } = 0.06f;
    [Export] public float AngularDampOverride { get; set; } = 0.3f;

    public override void _Ready()
    {
        // Changing the overrides later has no effect until _Ready runs again.
        LinearDamp = LinearDampOverride;
        AngularDamp = AngularDampOverride;
    }
}
