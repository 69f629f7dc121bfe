// Stand-in for Godot's 3D nodes with real transforms; no physics and no rendering (the host moves
// bodies and raises area signals itself).
namespace Godot;

public class Node3D : Node
{
    public Transform3D Transform { get; set; } = Transform3D.Identity;

    public Vector3 Position
    {
        get => Transform.Origin;
        set => Transform = new Transform3D(Transform.Basis, value);
    }

    private Transform3D ParentGlobal()
    {
        for (var n = GetParent(); n != null; n = n.GetParent())
            if (n is Node3D spatial) return spatial.GlobalTransform;
        return Transform3D.Identity;
    }

    public Transform3D GlobalTransform
    {
        get => ParentGlobal() * Transform;
        set => Transform = ParentGlobal().AffineInverse() * value;
    }

    public Vector3 GlobalPosition
    {
        get => GlobalTransform.Origin;
        set => GlobalTransform = new Transform3D(GlobalTransform.Basis, value);
    }

    public Vector3 GlobalRotation
    {
        get => GlobalTransform.Basis.GetEuler();
        set => GlobalTransform = new Transform3D(Basis.FromEuler(value), GlobalTransform.Origin);
    }

    public void LookAt(Vector3 target, Vector3? up = null, bool useModelFront = false)
    {
        // The new basis is pure rotation, so any scale the node had is dropped in this stub;
        // Godot's LookAt sets the node's scale back afterwards.
        var origin = GlobalPosition;
        GlobalTransform = new Transform3D(Basis.LookingAt(target - origin, up, useModelFront), origin);
    }
}

public class Marker3D : Node3D { }

public class Camera3D : Node3D
{
    /// <summary>Vertical field of view in degrees.</summary>
    public float Fov { get; set; } = 75f;
    /// <summary>
    /// A plain flag in this stub: setting it leaves Current on other cameras untouched, while Godot
    /// makes this camera the viewport's only current one.
    /// </summary>
    public bool Current { get; set; }

    public Vector3 ProjectRayOrigin(Vector2 screenPoint) => GlobalPosition;

    /// <summary>Direction through a viewport pixel for a perspective camera looking along its -Z.</summary>
    public Vector3 ProjectRayNormal(Vector2 screenPoint)
    {
        var size = GetViewport()?.GetVisibleRect().Size ?? new Vector2(1280, 720);
        float tanHalf = MathF.Tan(Mathf.DegToRad(Fov) * 0.5f);
        float x = (2f * screenPoint.X / size.X - 1f) * tanHalf * (size.X / size.Y);
        float y = (1f - 2f * screenPoint.Y / size.Y) * tanHalf;
        return (GlobalTransform.Basis * new Vector3(x, y, -1f)).Normalized();
    }
}

public class MeshInstance3D : Node3D
{
    private readonly Dictionary<int, Material> _overrides = new();

    /// <summary>
    /// Any surface index is accepted and stored here because no mesh bounds the count; Godot
    /// rejects indices beyond its mesh's surfaces.
    /// </summary>
    public void SetSurfaceOverrideMaterial(int surface, Material material) => _overrides[surface] = material;
    public Material GetSurfaceOverrideMaterial(int surface) => _overrides.GetValueOrDefault(surface);
}

public class Label3D : Node3D
{
    public string Text { get; set; } = "";
}

public class Area3D : Node3D
{
    public new class SignalName : GodotObject.SignalName
    {
        public static readonly StringName BodyEntered = "body_entered";
        public static readonly StringName BodyExited = "body_exited";
    }

    public delegate void BodyEnteredEventHandler(Node3D body);
    public delegate void BodyExitedEventHandler(Node3D body);

    public event BodyEnteredEventHandler BodyEntered
    {
        add => AddSignalHandler(SignalName.BodyEntered, value);
        remove => RemoveSignalHandler(SignalName.BodyEntered, value);
    }

    public event BodyExitedEventHandler BodyExited
    {
        add => AddSignalHandler(SignalName.BodyExited, value);
        remove => RemoveSignalHandler(SignalName.BodyExited, value);
    }
}

public class PhysicsBody3D : Node3D { }

public class StaticBody3D : PhysicsBody3D { }

public class RigidBody3D : PhysicsBody3D
{
    public float Mass { get; set; } = 1f;
    public float LinearDamp { get; set; }
    public float AngularDamp { get; set; }
    public Vector3 LinearVelocity { get; set; }
    public Vector3 AngularVelocity { get; set; }
    public bool Freeze { get; set; }
}

/// <summary>Holds no animations here, so HasAnimation is false and the scripts take their fallbacks.</summary>
public class AnimationPlayer : Node
{
    public bool HasAnimation(StringName name) => false;
    public bool IsPlaying() => false;

    public void Play(StringName name = null, double customBlend = -1, float customSpeed = 1f, bool fromEnd = false) { }
}

public class Timer : Node
{
    public new class SignalName : GodotObject.SignalName
    {
        public static readonly StringName Timeout = "timeout";
    }

    public event Action Timeout
    {
        add => AddSignalHandler(SignalName.Timeout, value);
        remove => RemoveSignalHandler(SignalName.Timeout, value);
    }

    public double WaitTime { get; set; } = 1.0;
    public bool OneShot { get; set; }
    public double TimeLeft { get; private set; }
    private bool _running;

    public void Start(double timeSec = -1)
    {
        if (timeSec > 0) WaitTime = timeSec;
        TimeLeft = WaitTime;
        _running = true;
    }

    public void Stop()
    {
        _running = false;
        TimeLeft = 0;
    }

    internal override void EngineProcess(double delta)
    {
        if (!_running) return;
        TimeLeft -= delta;
        if (TimeLeft > 0) return;
        if (OneShot) Stop();
        else TimeLeft += WaitTime;
        EmitSignal(SignalName.Timeout);
    }
}
