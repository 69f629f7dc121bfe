/*
 * Keeps a pin mesh's surface overrides in step with two exported materials: the body on surface 0
 * and the stripe on surface 1. The materials are reapplied each time either property is set.
 */
using Godot;

namespace Bowling.Scripts.Props;

/// <summary>
/// Pin scene wrapper that applies the body and stripe materials to its mesh.
/// </summary>
[Tool]
public partial class BowlingPin : Node3D
{
    [ExportGroup("Configuration")]
    [Export] public NodePath MeshPath { get; set; } = "Mesh/Pin";

    [ExportGroup("Materials")]
    [Export] public Material BodyMaterial
    {
        get => _bodyMaterial;
        // Applying happens only inside the setters, so a value set while the mesh cannot be found
        // is stored but not applied.
        set { _bodyMaterial = value; ApplyMaterials(); }
    }

    [Export] public Material StripeMaterial
    {
        get => _stripeMaterial;
        set { _stripeMaterial = value; ApplyMaterials(); }
    }

    private Material _bodyMaterial;
    private Material _stripeMaterial;

    private void ApplyMaterials()
    {
        if (MeshPath == null)
        {
            return;
        }

        var mesh = GetNodeOrNull<MeshInstance3D>(MeshPath);
        if (mesh == null)
        {
            return;
        }

        // A null material leaves that surface's current override untouched rather than clearing
        // it.
        if (_bodyMaterial != null)
        {
            mesh.SetSurfaceOverrideMaterial(0, _bodyMaterial);
        }

        if (_stripeMaterial != null)
        {
            mesh.SetSurfaceOverrideMaterial(1, _stripeMaterial);
        }
    }
}
