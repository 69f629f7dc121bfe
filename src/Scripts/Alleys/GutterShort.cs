using Godot;

namespace Bowling.Scripts.Alleys;

/// <summary>
/// Static 3D scenery: a short trench piece.
/// The surface material is applied to the "GutterShort/Cube" mesh, same as Gutter.cs.
/// </summary>
[Tool]
public partial class GutterShort : StaticBody3D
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
        var mesh = GetNodeOrNull<MeshInstance3D>("GutterShort/Cube");
        if (mesh != null && _surfaceMaterial != null)
            mesh.SetSurfaceOverrideMaterial(0, _surfaceMaterial);
    }
}
