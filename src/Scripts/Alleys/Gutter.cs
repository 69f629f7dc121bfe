using Godot;

namespace Bowling.Scripts.Alleys;

/// <summary>
/// Static 3D scenery: the long trench along one side of a lane.
/// The surface material is applied to the "Gutter/Cube" mesh.
/// </summary>
[Tool]
public partial class Gutter : StaticBody3D
{
    private Material _surfaceMaterial;

    [Export] public Material SurfaceMaterial
    {
        get => _surfaceMaterial;
        // Applies on every assignment, including during scene load before children may be present.
        set { _surfaceMaterial = value; ApplyMaterial(); }
    }

    private void ApplyMaterial()
    {
        // Returns null when the child is absent, so nothing is applied and no error is raised.
        var mesh = GetNodeOrNull<MeshInstance3D>("Gutter/Cube");
        if (mesh != null && _surfaceMaterial != null)
            mesh.SetSurfaceOverrideMaterial(0, _surfaceMaterial);
    }
}
