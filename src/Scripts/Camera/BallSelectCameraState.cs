/*
 * Lets the camera look around a ball-selection view. On entry it records the target marker's
 * rotation. LookToward then turns the controller a fixed angle away from that rotation, and
 * ResetLook puts it back.
 */
using Bowling.Scripts.Camera;
using Bowling.Scripts.Util;
using Godot;

namespace Bowling.Scripts.Camera;

public partial class BallSelectCameraState : CameraState
{
    [Export] public float LookAroundLimit = 15f;
    [Export] public float LookAroundSpeed = 2f;

    /// <summary>
    /// Marker rotation captured on entry; every look offset is added to this, so offsets never
    /// accumulate.
    /// </summary>
    private Vector3 _baseRotation;
    private Vector2 _lookOffset = Vector2.Zero;

    public override void EnterState()
    {
        base.EnterState();
        _lookOffset = Vector2.Zero;
        if (TargetMarker != null)
            _baseRotation = TargetMarker.GlobalRotation;
    }

    public override void _Process(double delta)
    {
        if (CameraController == null || CameraController.IsTransitioning)
            return;
    }

    public void LookToward(Vector2 direction)
    {
        if (CameraController == null || CameraController.IsTransitioning)
            return;

        // Any nonzero direction gets the full limit: with a 15 degree limit, (1, 0) gives an
        // offset of about 0.26 radians on X.
        _lookOffset = direction.Normalized() * Mathf.DegToRad(LookAroundLimit);

        var newRotation = _baseRotation;
        // Vertical input pitches around X, horizontal input yaws around Y.
        newRotation.X += _lookOffset.Y;
        newRotation.Y += _lookOffset.X;
        CameraController.GlobalRotation = newRotation;
    }

    public void ResetLook()
    {
        _lookOffset = Vector2.Zero;
        if (CameraController != null)
            CameraController.GlobalRotation = _baseRotation;
    }
}
