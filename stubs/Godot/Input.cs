// Stand-in for Godot's input events; the host builds them and pushes them into the viewport.
namespace Godot;

public enum MouseButton { Left = 1 }

public class InputEvent : Resource
{
    public virtual bool IsActionPressed(StringName action, bool allowEcho = false, bool exactMatch = false) => false;
}

/// <summary>An input action pressed or released, as the input map turns a bound key into.</summary>
public class InputEventAction : InputEvent
{
    public StringName Action { get; set; } = "";
    public bool Pressed { get; set; }

    public override bool IsActionPressed(StringName action, bool allowEcho = false, bool exactMatch = false) =>
        Pressed && Action == action;
}

public class InputEventMouseButton : InputEvent
{
    public MouseButton ButtonIndex { get; set; }
    public bool Pressed { get; set; }
    public Vector2 Position { get; set; }
}

public class InputEventScreenTouch : InputEvent
{
    public int Index { get; set; }
    public bool Pressed { get; set; }
    public Vector2 Position { get; set; }
}
