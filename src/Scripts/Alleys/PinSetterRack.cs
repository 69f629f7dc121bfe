/*
 * An editor-runnable rack node that applies its exported material to the first surface of the
 * "PinSetterRack/Rack" mesh each time the material is assigned.
 */
using Godot;
using Bowling.Scripts.Core;

namespace Bowling.Scripts.Alleys;

[Tool]
public partial class PinSetterRack : Node3D
{
    private Material _surfaceMaterial;

    [Export]
    public Material SurfaceMaterial
    {
        get => _surfaceMaterial;
        set
        {
            _surfaceMaterial = value;
            ApplyMaterial();
        }
    }

    private void ApplyMaterial()
    {
        var rack = GetNodeOrNull<MeshInstance3D>("PinSetterRack/Rack");
        // The override is skipped if the mesh or the material is missing.
        if (rack != null && _surfaceMaterial != null)
            rack.SetSurfaceOverrideMaterial(0, _surfaceMaterial);
    }
}
