// Stand-in for Godot's 2D/GUI nodes: canvas layers, controls, labels, buttons; nothing is drawn.
namespace Godot;

public class CanvasLayer : Node
{
    public bool Visible { get; set; } = true;
}

public class CanvasItem : Node
{
    public bool Visible { get; set; } = true;

    /// <summary>Visible, and so is every canvas item and canvas layer above it.</summary>
    public bool IsVisibleInTree()
    {
        for (Node n = this; n != null; n = n.GetParent())
        {
            if (n is CanvasItem item && !item.Visible) return false;
            if (n is CanvasLayer layer && !layer.Visible) return false;
        }
        return IsInsideTree();
    }
}

public class Control : CanvasItem
{
    public enum MouseFilterEnum { Stop, Pass, Ignore }

    public new class SignalName : GodotObject.SignalName
    {
        public static readonly StringName GuiInput = "gui_input";
    }

    public delegate void GuiInputEventHandler(InputEvent @event);

    public event GuiInputEventHandler GuiInput
    {
        add => AddSignalHandler(SignalName.GuiInput, value);
        remove => RemoveSignalHandler(SignalName.GuiInput, value);
    }

    public MouseFilterEnum MouseFilter { get; set; } = MouseFilterEnum.Stop;
    /// <summary>
    /// Size holds only what is set on it: containers in this stub never place or resize their
    /// children, whereas Godot's containers lay them out.
    /// </summary>
    public Vector2 Size { get; set; }

    /// <summary>Every control here sits at the viewport's top left corner.</summary>
    public Rect2 GetGlobalRect() => new(Vector2.Zero, Size);
}

public class Label : Control
{
    public Label() => MouseFilter = MouseFilterEnum.Ignore;

    public string Text { get; set; } = "";
}

public class BaseButton : Control
{
    public new class SignalName : Control.SignalName
    {
        public static readonly StringName Pressed = "pressed";
    }

    public event Action Pressed
    {
        add => AddSignalHandler(SignalName.Pressed, value);
        remove => RemoveSignalHandler(SignalName.Pressed, value);
    }
}

public class Button : BaseButton
{
    public string Text { get; set; } = "";
}

public class ColorRect : Control
{
    public Color Color { get; set; } = Colors.White;
}

public class Container : Control
{
    public Container() => MouseFilter = MouseFilterEnum.Pass;
}

public class BoxContainer : Container { }
public class HBoxContainer : BoxContainer { }
public class VBoxContainer : BoxContainer { }
