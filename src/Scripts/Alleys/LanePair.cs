using Godot;

namespace Bowling.Scripts.Alleys;

/// <summary>
/// Static 3D scenery: one set of two side-by-side lanes. Writes the two lane
/// numbers derived from the pair number onto the child PinSetterCover.
/// </summary>
[Tool]
public partial class LanePair : Node3D
{
    [Export(PropertyHint.Range, "1,20")]
    public int LanePairNumber
    {
        get => _lanePairNumber;
        set
        {
            // Values outside 1 to 20 are clamped rather than rejected, e.g. 0 becomes 1 and 25
            // becomes 20.
            _lanePairNumber = Mathf.Clamp(value, 1, 20);
            ApplyLaneNumbers();
        }
    }
    private int _lanePairNumber = 1;

    public override void _Ready()
    {
        // Re-applies once children exist, since the setter may run before PinSetterCover is added.
        ApplyLaneNumbers();
    }

    private void ApplyLaneNumbers()
    {
        var cover = GetNodeOrNull<PinSetterCover>("PinSetterCover");
        if (cover == null)
            return;
        // Pair n numbers lanes 2n-1 and 2n, e.g. pair 3 gives lanes 5 and 6.
        int left = 2 * _lanePairNumber - 1;
        int right = 2 * _lanePairNumber;
        cover.LeftLaneNumber = left.ToString();
        cover.RightLaneNumber = right.ToString();
    }
}
