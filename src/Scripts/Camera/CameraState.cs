/*
 * Base for camera states: on entry it moves the owning CameraController to TargetMarker, snapping
 * or animating according to SnapOnEnter.
 */
using Bowling.Scripts.Util;
using Godot;

namespace Bowling.Scripts.Camera;

public abstract partial class CameraState : State
{
    [Export] public Marker3D TargetMarker;
    [Export] public float TransitionDuration = 0.8f;
    [Export] public bool SnapOnEnter = false;

    /// <summary>
    /// Null when the owner is not a CameraController, so entry then skips the camera move.
    /// </summary>
    protected CameraController CameraController => StateOwner as CameraController;

    public override void EnterState()
    {
        base.EnterState();
        if (CameraController == null || TargetMarker == null)
            return;

        if (SnapOnEnter)
        {
            CameraController.SnapToTarget(TargetMarker);
        }
        else
        {
            // Passes this state's own duration; 0 or less makes the controller use its default.
            CameraController.TransitionToTarget(TargetMarker, TransitionDuration);
        }
    }
}
