/*
 * Holds the colours and textures for a ball's cover and insert, set in the editor under those two
 * groups; both colours default to white.
 */
using Godot;

namespace Bowling.Scripts.Props
{
    [GlobalClass]
    public partial class BallAppearance : Resource
    {
        [ExportGroup("Cover")]
        [Export] public Color CoverColor { get; set; } = Colors.White;
        [Export] public Texture2D CoverTexture { get; set; }

        [ExportGroup("Insert")]
        [Export] public Color InsertColor { get; set; } = Colors.White;
        [Export] public Texture2D InsertTexture { get; set; }
    }
}
