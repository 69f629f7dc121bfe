using Godot;

namespace Bowling.Scripts.Camera;

/// <summary>
/// Approach camera state — adds an optional sideways head sway (roll around Z, in degrees)
/// while the camera is not transitioning.
/// </summary>
public partial class ApproachCameraState : CameraState
{
    [Export] public float HeadSwayAmount = 0.0f;
    [Export] public float HeadSwaySpeed = 1.0f;

    private float _swayTime = 0.0f;
    private Vector3 _baseRotation;

    public override void EnterState()
    {
        base.EnterState();
        _swayTime = 0.0f;

        if (TargetMarker != null)
        {
            // The sway is applied as an offset from this captured Z, so it never accumulates
            // drift.
            _baseRotation = TargetMarker.GlobalRotation;
        }
    }

    public override void _Process(double delta)
    {
        if (HeadSwayAmount > 0.0f && CameraController != null && !CameraController.IsTransitioning)
        {
            _swayTime += (float)delta * HeadSwaySpeed;
            // Sin stays within ±1, so the roll swings ±HeadSwayAmount degrees. HeadSwaySpeed
            // scales the phase in radians per second.
            float swayDeg = Mathf.Sin(_swayTime) * HeadSwayAmount;

            Vector3 rot = CameraController.GlobalRotation;
            rot.Z = _baseRotation.Z + Mathf.DegToRad(swayDeg);
            CameraController.GlobalRotation = rot;
        }
    }
}
