// Stand-in for Godot's Tween: steps of tweeners run one after another, the tweeners of a step side
// by side; property steps, intervals and callbacks, eased with the engine's transition curves.
namespace Godot;

public abstract class Tweener : GodotObject
{
    internal double Duration;
    internal double Elapsed;
    internal bool Started;
    internal bool Done;

    internal virtual void Start() => Started = true;
    internal abstract void Apply(double elapsed);
}

public sealed class IntervalTweener : Tweener
{
    internal override void Apply(double elapsed) { }
}

public sealed class CallbackTweener : Tweener
{
    private readonly Callable _callback;

    internal CallbackTweener(Callable callback) => _callback = callback;

    internal override void Apply(double elapsed) => _callback.Call();
}

public sealed class PropertyTweener : Tweener
{
    private readonly GodotObject _target;
    private readonly NodePath _property;
    private readonly Variant _final;
    private Variant _initial;
    private Tween.TransitionType _trans = Tween.TransitionType.Linear;
    private Tween.EaseType _ease = Tween.EaseType.InOut;

    internal PropertyTweener(GodotObject target, NodePath property, Variant final, double duration)
    {
        _target = target;
        _property = property;
        _final = final;
        Duration = duration;
    }

    public PropertyTweener SetTrans(Tween.TransitionType trans) { _trans = trans; return this; }
    public PropertyTweener SetEase(Tween.EaseType ease) { _ease = ease; return this; }

    internal override void Start()
    {
        base.Start();
        _initial = _target.GetIndexed(_property);
    }

    internal override void Apply(double elapsed)
    {
        if (!IsInstanceValid(_target)) return;
        float t = Duration <= 0 ? 1f : (float)Math.Min(1.0, elapsed / Duration);
        float w = Tween.Ease(t, _trans, _ease);
        object a = _initial.Obj, b = _final.As(_initial.Obj?.GetType() ?? typeof(object));
        // Only float, double, Vector3 and Color are blended. Any other type, Vector2 and int
        // included, is set straight to the final value on the first frame, whereas Godot
        // interpolates those types too.
        object value = a switch
        {
            float f => f + ((float)b - f) * w,
            double d => d + ((double)b - d) * w,
            Vector3 v => v.Lerp((Vector3)b, w),
            Color c => new Color(c.R + (((Color)b).R - c.R) * w, c.G + (((Color)b).G - c.G) * w, c.B + (((Color)b).B - c.B) * w, c.A + (((Color)b).A - c.A) * w),
            _ => b,
        };
        _target.SetIndexed(_property, new Variant(value));
    }
}

public sealed class Tween : GodotObject
{
    public enum TransitionType { Linear, Sine, Quint, Quart, Quad, Expo, Cubic = 7, Circ, Back = 10 }
    public enum EaseType { In, Out, InOut, OutIn }

    public new class SignalName : GodotObject.SignalName
    {
        public static readonly StringName Finished = "finished";
    }

    private readonly Node _bound;
    private readonly List<List<Tweener>> _steps = new();
    private bool _parallel;
    private bool _chainNext;
    private int _current;
    private double _stepTime;
    private bool _killed;
    private bool _finished;

    internal Tween(Node bound) => _bound = bound;

    public Tween SetParallel(bool parallel = true) { _parallel = parallel; return this; }
    public Tween Chain() { _chainNext = true; return this; }

    public PropertyTweener TweenProperty(GodotObject @object, NodePath property, Variant finalVal, double duration) =>
        Append(new PropertyTweener(@object, property, finalVal, duration));

    public IntervalTweener TweenInterval(double time) => Append(new IntervalTweener { Duration = time });

    public CallbackTweener TweenCallback(Callable callback) => Append(new CallbackTweener(callback));

    private T Append<T>(T tweener) where T : Tweener
    {
        bool together = !_chainNext && _parallel && _steps.Count > 0;
        if (together) _steps[^1].Add(tweener);
        else _steps.Add(new List<Tweener> { tweener });
        _chainNext = false;
        return tweener;
    }

    public void Kill() => _killed = true;
    public bool IsValid() => !_killed && !_finished;
    public bool IsRunning() => IsValid();

    internal void Step(double delta)
    {
        if (!IsValid()) return;
        if (_bound != null && (!IsInstanceValid(_bound) || !_bound.IsInsideTree()))
        {
            _killed = true;
            return;
        }
        if (_bound != null && !_bound.CanProcess()) return;

        double left = delta;
        while (_current < _steps.Count && IsValid())
        {
            var step = _steps[_current];
            _stepTime += left;
            foreach (var t in step)
            {
                if (t.Done) continue;
                if (!t.Started) t.Start();
                t.Elapsed = Math.Min(_stepTime, t.Duration);
                t.Apply(t.Elapsed);
                t.Done = _stepTime >= t.Duration;
            }
            if (!step.All(t => t.Done)) return;
            // Time past the end of this step carries into the next one.
            left = _stepTime - step.Max(t => t.Duration);
            _stepTime = 0;
            _current++;
        }
        if (!IsValid()) return;
        _finished = true;
        EmitSignal(SignalName.Finished);
    }

    /// <summary>The engine's easing curves for a progress t in 0..1.</summary>
    internal static float Ease(float t, TransitionType trans, EaseType ease)
    {
        float In(float x) => trans switch
        {
            TransitionType.Sine => 1f - MathF.Cos(x * MathF.PI / 2f),
            TransitionType.Quad => x * x,
            TransitionType.Cubic => x * x * x,
            TransitionType.Quart => x * x * x * x,
            TransitionType.Quint => x * x * x * x * x,
            TransitionType.Expo => x == 0 ? 0 : MathF.Pow(2f, 10f * (x - 1f)),
            TransitionType.Circ => 1f - MathF.Sqrt(1f - x * x),
            TransitionType.Back => x * x * (2.70158f * x - 1.70158f),
            _ => x,
        };
        return ease switch
        {
            EaseType.In => In(t),
            EaseType.Out => 1f - In(1f - t),
            EaseType.InOut => t < 0.5f ? In(2f * t) / 2f : 1f - In(2f - 2f * t) / 2f,
            _ => t < 0.5f ? (1f - In(1f - 2f * t)) / 2f : 0.5f + In(2f * t - 1f) / 2f,
        };
    }
}
