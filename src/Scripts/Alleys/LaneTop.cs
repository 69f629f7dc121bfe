using Godot;

namespace Bowling.Scripts.Alleys;

/// <summary>
/// Static 3D scenery: the lane-top piece. The surface material is applied to
/// its "MeshInstance3D" child.
/// </summary>
[Tool]
public partial class LaneTop : StaticBody3D
{
    private Material _surfaceMaterial;

    [Export] public Material SurfaceMaterial
    {
        get => _surfaceMaterial;
        // Applies on every assignment; a null value is stored but leaves the mesh unchanged.
        set { _surfaceMaterial = value; ApplyMaterial(); }
    }

    private void ApplyMaterial()
    {
        // Returns null when the child is absent, so nothing is applied and no error is raised.
        var mesh = GetNodeOrNull<MeshInstance3D>("MeshInstance3D");
        if (mesh != null && _surfaceMaterial != null)
            mesh.SetSurfaceOverrideMaterial(0, _surfaceMaterial);
    }
}
