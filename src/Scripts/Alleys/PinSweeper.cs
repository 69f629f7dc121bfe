/*
 * A [Tool] node that lets the editor assign a material. Each assignment overrides surface 0 of the
 * PinSweeper/Paddle mesh, if that child exists.
 */
using Godot;

namespace Bowling.Scripts.Alleys;

[Tool]
public partial class PinSweeper : Node3D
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
        var paddle = GetNodeOrNull<MeshInstance3D>("PinSweeper/Paddle");
        if (paddle != null && _surfaceMaterial != null)
            paddle.SetSurfaceOverrideMaterial(0, _surfaceMaterial);
    }
}
