using Godot;

namespace Bowling.Scripts.Alleys;

[Tool]
public partial class Approach : StaticBody3D
{
	private Material _surfaceMaterial;

	/// <summary>
	/// Material for the approach floor. Applied to the first surface of the MeshInstance3D child.
	/// </summary>
	[Export]
	public Material SurfaceMaterial
	{
		get => _surfaceMaterial;
		// The setter runs in the editor because of [Tool], and also when the scene loads. The
		// child may not be found yet then.
		set
		{
			_surfaceMaterial = value;
			ApplyMaterial();
		}
	}

	private void ApplyMaterial()
	{
		var meshInstance = GetNodeOrNull<MeshInstance3D>("MeshInstance3D");
		// A null material leaves any earlier override in place.
		if (meshInstance != null && _surfaceMaterial != null)
		{
			meshInstance.SetSurfaceOverrideMaterial(0, _surfaceMaterial);
		}
	}
}
