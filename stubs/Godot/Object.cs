// Stand-in for GodotSharp's object model: GodotObject with signals, deferred calls and properties
// by name; StringName, NodePath, Variant, Callable, the signal awaiter and the attributes.
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Godot;

public enum Error { Ok = 0, FileNotFound = 7 }
public enum PropertyHint { None = 0, Range = 1 }

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public sealed class ExportAttribute : Attribute
{
    public ExportAttribute(PropertyHint hint = PropertyHint.None, string hintString = "") { }
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public sealed class ExportGroupAttribute : Attribute
{
    public ExportGroupAttribute(string name, string prefix = "") { }
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public sealed class ExportCategoryAttribute : Attribute
{
    public ExportCategoryAttribute(string name) { }
}

[AttributeUsage(AttributeTargets.Class)] public sealed class ToolAttribute : Attribute { }
[AttributeUsage(AttributeTargets.Class)] public sealed class GlobalClassAttribute : Attribute { }
[AttributeUsage(AttributeTargets.Delegate)] public sealed class SignalAttribute : Attribute { }

public sealed class StringName : IEquatable<StringName>
{
    private readonly string _name;

    public StringName(string name) => _name = name ?? "";

    public static implicit operator StringName(string from) => new(from);
    public static implicit operator string(StringName from) => from?._name;
    public bool Equals(StringName other) => other is not null && other._name == _name;
    public override bool Equals(object obj) => obj is StringName s && Equals(s);
    public override int GetHashCode() => _name.GetHashCode();
    public static bool operator ==(StringName a, StringName b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(StringName a, StringName b) => !(a == b);
    public override string ToString() => _name;
}

public sealed class NodePath
{
    private readonly string _path;

    public NodePath(string path) => _path = path ?? "";

    public bool IsEmpty => _path.Length == 0;
    public static implicit operator NodePath(string from) => new(from);
    public static implicit operator string(NodePath from) => from?._path;
    public override string ToString() => _path;
}

/// <summary>Any value the engine passes around.</summary>
public readonly struct Variant
{
    public Variant(object obj) => Obj = obj;

    public object Obj { get; }

    public static implicit operator Variant(int v) => new(v);
    public static implicit operator Variant(double v) => new(v);
    public static implicit operator Variant(Vector3 v) => new(v);
    public static implicit operator Variant(GodotObject v) => new(v);

    /// <summary>The value as the given type, numbers converted between their kinds.</summary>
    public object As(Type type)
    {
        if (Obj == null || type.IsInstanceOfType(Obj)) return Obj;
        return Convert.ChangeType(Obj, type);
    }
}

/// <summary>A method to call: a delegate, or a method of an object by name.</summary>
public readonly struct Callable
{
    private readonly Delegate _delegate;

    public Callable(GodotObject target, StringName method)
    {
        Target = target;
        Method = method;
        _delegate = null;
    }

    internal Callable(Delegate d)
    {
        _delegate = d;
        Target = d.Target as GodotObject;
        Method = d.Method.Name;
    }

    public GodotObject Target { get; }
    public StringName Method { get; }

    public static Callable From(Action action) => new(action);

    internal Delegate Delegate => _delegate;

    public Variant Call(params Variant[] args) =>
        _delegate != null ? new Variant(GodotObject.InvokeWith(_delegate.Method, _delegate.Target, args)) : Target.Call(Method, args);

    public void CallDeferred(params Variant[] args)
    {
        var callable = this;
        SceneTree.Deferred.Enqueue(() => callable.Call(args));
    }
}

public class GodotObject : IDisposable
{
    public class SignalName { }
    public class MethodName { }

    private readonly Dictionary<string, List<Callable>> _connections = new();
    private readonly Dictionary<string, List<SignalAwaiter>> _awaiters = new();

    internal bool IsFreed { get; private set; }

    public static bool IsInstanceValid(GodotObject instance) => instance != null && !instance.IsFreed;

    public virtual void Free() => IsFreed = true;

    public void Dispose() { }

    /// <summary>
    /// The flags argument is ignored and the same callable can be connected twice; Godot logs an
    /// error for a repeated connection and honours flags such as one-shot or deferred.
    /// </summary>
    public Error Connect(StringName signal, Callable callable, uint flags = 0)
    {
        if (!_connections.TryGetValue(signal, out var list))
            _connections[signal] = list = new List<Callable>();
        list.Add(callable);
        return Error.Ok;
    }

    public void Disconnect(StringName signal, Callable callable)
    {
        if (_connections.TryGetValue(signal, out var list))
            list.RemoveAll(c => c.Delegate != null ? c.Delegate.Equals(callable.Delegate) : c.Target == callable.Target && c.Method == callable.Method);
    }

    /// <summary>Adds a C# event handler to a signal (the generated event accessors call this).</summary>
    protected void AddSignalHandler(StringName signal, Delegate handler)
    {
        if (handler == null) return;
        foreach (var d in handler.GetInvocationList())
            Connect(signal, new Callable(d));
    }

    protected void RemoveSignalHandler(StringName signal, Delegate handler)
    {
        if (handler == null) return;
        foreach (var d in handler.GetInvocationList())
            Disconnect(signal, new Callable(d));
    }

    /// <summary>
    /// Connected callables run immediately, and Ok is returned even for a signal nothing declares
    /// or connects to, where Godot reports an error for an unknown signal.
    /// </summary>
    public Error EmitSignal(StringName signal, params Variant[] args)
    {
        if (_connections.TryGetValue(signal, out var list))
            foreach (var callable in list.ToArray())
                callable.Call(args);
        if (_awaiters.Remove(signal, out var waiting))
            foreach (var awaiter in waiting)
                awaiter.Complete(args);
        return Error.Ok;
    }

    public SignalAwaiter ToSignal(GodotObject source, StringName signal)
    {
        var awaiter = new SignalAwaiter();
        if (!source._awaiters.TryGetValue(signal, out var list))
            source._awaiters[signal] = list = new List<SignalAwaiter>();
        list.Add(awaiter);
        return awaiter;
    }

    /// <summary>
    /// Matches by name and argument count only and throws MissingMethodException when nothing fits,
    /// where Godot logs an error and returns null.
    /// </summary>
    public Variant Call(StringName method, params Variant[] args)
    {
        var info = GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .FirstOrDefault(m => m.Name == method && m.GetParameters().Length == args.Length)
            ?? throw new MissingMethodException(GetType().Name, method);
        return new Variant(InvokeWith(info, this, args));
    }

    public void CallDeferred(StringName method, params Variant[] args) =>
        SceneTree.Deferred.Enqueue(() => { if (IsInstanceValid(this)) Call(method, args); });

    /// <summary>Sets a property by its engine name, e.g. "global_position"; "color:a" sets one channel.</summary>
    public void SetIndexed(NodePath property, Variant value)
    {
        var (prop, sub) = FindProperty(property);
        if (sub == null)
        {
            prop.SetValue(this, value.As(prop.PropertyType));
            return;
        }
        object boxed = prop.GetValue(this);
        var field = boxed.GetType().GetField(sub.ToUpperInvariant())!;
        field.SetValue(boxed, value.As(field.FieldType));
        prop.SetValue(this, boxed);
    }

    public Variant GetIndexed(NodePath property)
    {
        var (prop, sub) = FindProperty(property);
        object value = prop.GetValue(this);
        return new Variant(sub == null ? value : value.GetType().GetField(sub.ToUpperInvariant())!.GetValue(value));
    }

    private (PropertyInfo, string) FindProperty(string path)
    {
        var parts = path.Split(':');
        string pascal = string.Concat(parts[0].Split('_').Select(w => w.Length == 0 ? w : char.ToUpperInvariant(w[0]) + w[1..]));
        var prop = GetType().GetProperty(pascal) ?? throw new MissingMemberException(GetType().Name, parts[0]);
        return (prop, parts.Length > 1 ? parts[1] : null);
    }

    internal static object InvokeWith(MethodInfo method, object target, Variant[] args)
    {
        var parameters = method.GetParameters();
        var values = new object[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
            values[i] = i < args.Length ? args[i].As(parameters[i].ParameterType) : parameters[i].DefaultValue;
        return method.Invoke(target, values);
    }
}

/// <summary>What `await ToSignal(...)` waits on; the continuation runs when the signal is emitted.</summary>
public sealed class SignalAwaiter : INotifyCompletion
{
    private Action _continuation;
    private Variant[] _result;

    public bool IsCompleted { get; private set; }
    public SignalAwaiter GetAwaiter() => this;
    public Variant[] GetResult() => _result;

    public void OnCompleted(Action continuation)
    {
        if (IsCompleted) continuation();
        else _continuation = continuation;
    }

    internal void Complete(Variant[] args)
    {
        _result = args;
        IsCompleted = true;
        var next = _continuation;
        _continuation = null;
        if (next != null) SceneTree.Context.Post(_ => next(), null);
    }
}
