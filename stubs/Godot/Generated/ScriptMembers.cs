// What Godot's C# source generator writes for the scripts that use it: SignalName and MethodName
// entries and the events of [Signal] delegates. Compiled together with src/Scripts against the
// stand-in engine (the real engine's build generates these itself).
using Godot;

namespace Bowling.Scripts.Alleys
{
    public partial class PinSetter
    {
        public new class SignalName : Node3D.SignalName
        {
            public static readonly StringName RollCompleted = "RollCompleted";
            public static readonly StringName BallDetected = "BallDetected";
        }

        public event RollCompletedEventHandler RollCompleted
        {
            add => AddSignalHandler(SignalName.RollCompleted, value);
            remove => RemoveSignalHandler(SignalName.RollCompleted, value);
        }

        public event BallDetectedEventHandler BallDetected
        {
            add => AddSignalHandler(SignalName.BallDetected, value);
            remove => RemoveSignalHandler(SignalName.BallDetected, value);
        }
    }
}

namespace Bowling.Scripts.Camera
{
    public partial class CameraController
    {
        public new class SignalName : Node3D.SignalName
        {
            public static readonly StringName TransitionStarted = "TransitionStarted";
            public static readonly StringName TransitionCompleted = "TransitionCompleted";
        }
    }
}

namespace Bowling.Scripts
{
    public partial class MelrilixIntro
    {
        public new class MethodName : Control.MethodName
        {
            public static readonly StringName PreInstantiateNextScene = "PreInstantiateNextScene";
        }
    }
}

namespace Bowling.Scripts.Debug
{
    public partial class PhysicsTester2
    {
        public new class MethodName : Node3D.MethodName
        {
            public static readonly StringName SpawnAll = "SpawnAll";
        }
    }
}
