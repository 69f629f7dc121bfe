/*
 * Keeps an exported material and, each time it is assigned, applies it as the surface 0 override
 * on the child node named MeshInstance3D; nothing is applied while either is null.
 */
using Godot;

namespace Bowling.Scripts.Alleys
{
    [Tool]
    public partial class PinDeckTop : StaticBody3D
    {
        private Material? _surfaceMaterial;
        [Export]
        public Material? SurfaceMaterial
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
            MeshInstance3D? meshInst = GetNodeOrNull<MeshInstance3D>("MeshInstance3D");
            if (meshInst != null && _surfaceMaterial != null)
            {
                meshInst.SetSurfaceOverrideMaterial(0, _surfaceMaterial);
            }
        }
    }
}
