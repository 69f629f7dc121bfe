using Godot;

namespace Bowling.Scripts.Alleys;

/// <summary>
/// Static 3D scenery: the ball return machine.
/// Four material slots; each one is applied as the first surface override of the
/// child MeshInstance3D found at the matching mesh path.
/// </summary>
[Tool]
public partial class BallReturn : StaticBody3D
{
    /// <summary>
    /// Each setter stores the value, then applies it at once, so editor changes show without
    /// reloading. A null material is stored but leaves the mesh unchanged.
    /// </summary>
    [ExportGroup("Materials")]
    [Export] public Material Material1
    {
        get => _material1;
        // Uses the current MeshPath1; changing the path later does not re-apply the material.
        set { _material1 = value; ApplyMaterial(MeshPath1, _material1); }
    }
    [Export] public Material Material2
    {
        get => _material2;
        set { _material2 = value; ApplyMaterial(MeshPath2, _material2); }
    }
    [Export] public Material Material3
    {
        get => _material3;
        set { _material3 = value; ApplyMaterial(MeshPath3, _material3); }
    }
    [Export] public Material Material4
    {
        get => _material4;
        set { _material4 = value; ApplyMaterial(MeshPath4, _material4); }
    }

    /// <summary>
    /// Backing fields exist because applying is a side effect of assignment; auto-properties would
    /// skip it.
    /// </summary>
    private Material _material1, _material2, _material3, _material4;

    [ExportGroup("Mesh Paths")]
    [Export] public string MeshPath1 { get; set; } = "BallReturn/Case";
    [Export] public string MeshPath2 { get; set; } = "BallReturn/Rails";
    [Export] public string MeshPath3 { get; set; } = "BallReturn/Stand";
    [Export] public string MeshPath4 { get; set; } = "BallReturn/Ring";

    /// <summary>
    /// Skips quietly on an empty path, a null material or a missing node, so setters can run before
    /// children exist.
    /// </summary>
    private void ApplyMaterial(string path, Material material)
    {
        if (string.IsNullOrEmpty(path) || material == null)
            return;
        var mesh = GetNodeOrNull<MeshInstance3D>(path);
        if (mesh != null)
            mesh.SetSurfaceOverrideMaterial(0, material);
    }
}
