/*
 * Each assignment of the exported material copies it onto surface 0 of the child Cube mesh, in the
 * editor as well as in game.
 */
using Godot;

namespace Bowling.Scripts.Alleys
{
    [Tool]
    public partial class ThinLaneSeparator : StaticBody3D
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
            var mesh = GetNodeOrNull<MeshInstance3D>("ThinLaneSeparator/Cube");
            // A missing mesh or a null value leaves any earlier override on the mesh unchanged.
            if (mesh != null && _surfaceMaterial != null)
                mesh.SetSurfaceOverrideMaterial(0, _surfaceMaterial);
        }
    }
}
