using Godot;

namespace Bowling.Scripts.Alleys;

/// <summary>
/// Cover above the mechanical pinsetter. Two Label3D text planes (one per lane
/// side) plus lights for the current roll (1 or 2).
///
/// This node is purely visual, it never modifies game state.
/// </summary>
[Tool]
public partial class PinSetterCover : Node3D
{
    [Export] public string LeftLaneNumber
    {
        get => _leftLaneNumber;
        set
        {
            // A null value is stored as an empty string, so the label text and getter never see
            // null.
            _leftLaneNumber = value ?? "";
            // The label is null until _Ready runs, since the setter can fire during scene load
            // before child nodes are fetched; _Ready then copies the stored value.
            if (_leftLaneNumberLabel != null) _leftLaneNumberLabel.Text = _leftLaneNumber;
        }
    }

    [Export] public string RightLaneNumber
    {
        get => _rightLaneNumber;
        set
        {
            _rightLaneNumber = value ?? "";
            if (_rightLaneNumberLabel != null) _rightLaneNumberLabel.Text = _rightLaneNumber;
        }
    }

    /// <summary>1 = first roll, 2 = second roll.</summary>
    [Export(PropertyHint.Range, "1,2")] public int CurrentRoll
    {
        get => _currentRoll;
        set
        {
            // Out-of-range values are clamped rather than rejected, e.g. 0 becomes 1 and 5 becomes
            // 2.
            _currentRoll = Mathf.Clamp(value, 1, 2);
            ApplyRollToLights();
        }
    }

    private int _currentRoll = 1;
    private string _leftLaneNumber = "1";
    private string _rightLaneNumber = "1";
    private Label3D _leftLaneNumberLabel;
    private Label3D _rightLaneNumberLabel;

    public override void _Ready()
    {
        _leftLaneNumberLabel = GetNode<Label3D>("LeftLaneNumber");
        _rightLaneNumberLabel = GetNode<Label3D>("RightLaneNumber");
        // Pushes values that were set before the labels existed.
        _leftLaneNumberLabel.Text = _leftLaneNumber;
        _rightLaneNumberLabel.Text = _rightLaneNumber;
        ApplyRollToLights();
    }

    private void ApplyRollToLights()
    {
        // Looked up on every call because this can run before _Ready; either light may be absent
        // and is then skipped.
        var left = GetNodeOrNull<RollIndicatorLight>("LeftLaneLight");
        var right = GetNodeOrNull<RollIndicatorLight>("RightLaneLight");
        if (left != null) left.CurrentRoll = _currentRoll;
        if (right != null) right.CurrentRoll = _currentRoll;
    }
}
