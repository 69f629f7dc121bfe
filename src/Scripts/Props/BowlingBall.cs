/*
 * Configures a rigid ball body. On ready, it sets mass from the clamped pound weight, copies the
 * damping overrides, finds the first mesh in its subtree and queues the appearance step. That step
 * uses the exported resource when it is a BallAppearance, otherwise loads a fallback appearance.
 * It then gives surface 0 (cover) and surface 1 (insert) their own material copies.
 */
using Godot;

namespace Bowling.Scripts.Props;

/// <summary>
/// Bowling ball body whose mass follows its weight in pounds and whose
/// cover and insert materials are built from a ball appearance.
/// </summary>
[Tool]
public partial class BowlingBall : RigidBody3D
{
    private const float PoundsToKg = 0.45359236f;
    private const string DefaultAppearancePath = "res://assets/balls/DefaultBallAppearance.tres";

    [Export(PropertyHint.Range, "6,16")] public int WeightPounds { get; set; } = 14;
    [Export] public Material BaseMaterial { get; set; }
    [Export] public Resource AppearanceResource { get; set; }

    [ExportGroup("Physics")]
    [Export] public float LinearDampOverride { get; set; } = 0.01f;
    [Export] public float AngularDampOverride { get; set; } = 0.08f;

    private MeshInstance3D _meshInstance;

    public override void _Ready()
    {
        // Weight is clamped before conversion, so 14 lb gives 14 × 0.45359236 ≈ 6.35 kg, and a
        // stored 20 is treated as 16 (≈ 7.26 kg).
        Mass = Mathf.Clamp(WeightPounds, 6, 16) * PoundsToKg;

        LinearDamp = LinearDampOverride;
        AngularDamp = AngularDampOverride;

        _meshInstance = FindMeshInstance(this);
        // The appearance is applied on a later idle call rather than inside _Ready itself.
        CallDeferred(nameof(ApplyAppearanceDeferred));
    }

    private void ApplyAppearanceDeferred()
    {
        var resolved = AppearanceResource as BallAppearance;
        if (resolved == null && !string.IsNullOrEmpty(DefaultAppearancePath))
        {
            // If loading fails or yields another type, resolved stays null and ApplyAppearance
            // falls back to plain copies of the base material.
            resolved = GD.Load<Resource>(DefaultAppearancePath) as BallAppearance;
        }

        ApplyAppearance(resolved);
    }

    public void ApplyAppearance(BallAppearance appearance)
    {
        if (_meshInstance == null)
        {
            _meshInstance = FindMeshInstance(this);
        }

        // Without a mesh or a base material, the surfaces keep whatever materials they already
        // have.
        if (_meshInstance == null || BaseMaterial == null)
        {
            return;
        }

        if (appearance == null)
        {
            // Each surface gets a separate shallow copy, so the two overrides are distinct objects
            // from each other and from BaseMaterial.
            var defaultCover = BaseMaterial.Duplicate(false) as Material;
            var defaultInsert = BaseMaterial.Duplicate(false) as Material;
            _meshInstance.SetSurfaceOverrideMaterial(0, defaultCover);
            _meshInstance.SetSurfaceOverrideMaterial(1, defaultInsert);
            return;
        }

        var coverMaterial = CreateMaterialWithOverrides(BaseMaterial, appearance.CoverColor, appearance.CoverTexture);
        var insertMaterial = CreateMaterialWithOverrides(BaseMaterial, appearance.InsertColor, appearance.InsertTexture);

        _meshInstance.SetSurfaceOverrideMaterial(0, coverMaterial);
        _meshInstance.SetSurfaceOverrideMaterial(1, insertMaterial);
    }

    private static Material CreateMaterialWithOverrides(Material baseMaterial, Color color, Texture2D texture)
    {
        // Materials other than StandardMaterial3D are copied unchanged, so color and texture are
        // ignored for them.
        if (baseMaterial is not StandardMaterial3D baseStandard)
        {
            return baseMaterial.Duplicate(false) as Material;
        }

        var material = baseStandard.Duplicate(false) as StandardMaterial3D;
        material.AlbedoColor = color;
        // A null texture keeps whatever albedo texture the base material already had.
        if (texture != null)
        {
            material.AlbedoTexture = texture;
        }

        return material;
    }

    /// <summary>
    /// Depth-first search in child order that returns the root itself if it is a mesh, otherwise
    /// the first match among its descendants, or null.
    /// </summary>
    private static MeshInstance3D FindMeshInstance(Node root)
    {
        if (root is MeshInstance3D mesh)
        {
            return mesh;
        }

        foreach (Node child in root.GetChildren())
        {
            MeshInstance3D result = FindMeshInstance(child);
            if (result != null)
            {
                return result;
            }
        }

        return null;
    }
}
