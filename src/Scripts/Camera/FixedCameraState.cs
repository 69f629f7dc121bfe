using Bowling.Scripts.Camera;
using Godot;

namespace Bowling.Scripts.Camera;

public partial class FixedCameraState : CameraState
{
}
