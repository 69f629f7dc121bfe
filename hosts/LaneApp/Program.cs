// Plays the platform's part for the 2D lane app, which no MAUI platform runs here: it builds the app
// from MauiProgram, opens its window, supplies the dispatcher and the clock, delivers touches and
// clicks, paints the canvas into PNG files and dumps the current page, driven by the commands in
// the README, one per line on standard input. First argument: the folder for the PNG files.
using System.Globalization;
using Bowling;
using Microsoft.Maui.Dispatching;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;

var host = new LaneHost(args.Length > 0 ? args[0] : ".");
string? line;
while ((line = Console.ReadLine()) != null)
{
    var output = host.Run(line);
    if (output.Length > 0) Console.WriteLine(output);
}

public sealed class LaneHost
{
    private readonly HostDispatcher _dispatcher = new();
    private readonly string _outDir;
    private readonly CultureInfo _inv = CultureInfo.InvariantCulture;
    private int _width = 720, _height = 1280;

    public LaneHost(string outDir)
    {
        _outDir = outDir;
        Directory.CreateDirectory(outDir);
        DispatcherProvider.SetCurrent(new HostDispatcherProvider(_dispatcher));
        SynchronizationContext.SetSynchronizationContext(_dispatcher.Context);

        var mauiApp = MauiProgram.CreateMauiApp();
        var app = mauiApp.Services.GetRequiredService<IApplication>();
        var window = (Window)app.CreateWindow(null);
        window.Handler = new HostWindowHandler(new MauiContext(mauiApp.Services));
        ((IWindow)window).Created();
        ((IWindow)window).Activated();
        var shell = (Shell)window.Page!;
        // A platform's shell renderer creates the first page from its template when it shows it.
        ((IShellContentController)shell.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();
        _dispatcher.Pump();
    }

    public Page CurrentPage => Shell.Current.CurrentPage;

    /// <summary>Runs one command and returns what the host prints for it.</summary>
    public string Run(string line)
    {
        var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return "";
        try
        {
            return Execute(parts);
        }
        catch (Exception ex)
        {
            return $"error {parts[0]}: {ex.Message}";
        }
        finally
        {
            _dispatcher.Pump();
        }
    }

    private string Execute(string[] c)
    {
        var page = CurrentPage;
        switch (c[0])
        {
            case "size":
                _width = int.Parse(c[1], _inv);
                _height = int.Parse(c[2], _inv);
                return $"size {_width} {_height}";
            case "down":
            case "move":
            case "up":
                var action = c[0] == "down" ? SKTouchAction.Pressed : c[0] == "move" ? SKTouchAction.Moved : SKTouchAction.Released;
                var point = new SKPoint(float.Parse(c[1], _inv), float.Parse(c[2], _inv));
                // The screen shows the latest frame before the finger lands on it.
                Paint(page).Dispose();
                Canvas(page).OnTouch(new SKTouchEventArgs(action, point));
                return $"{c[0]} {point.X} {point.Y}";
            case "wait":
                int frames = (int)Math.Round(double.Parse(c[1], _inv) * 60);
                for (int i = 0; i < frames; i++)
                    _dispatcher.Advance(TimeSpan.FromSeconds(1.0 / 60));
                return $"waited {frames} frames";
            case "shot":
                var path = Path.Combine(_outDir, c[1] + ".png");
                using (var surface = Paint(page))
                {
                    using var image = surface.Snapshot();
                    using var data = image.Encode(SKEncodedImageFormat.Png, 100);
                    File.WriteAllBytes(path, data.ToArray());
                }
                return $"shot {path}";
            case "click":
                var text = string.Join(' ', c.Skip(1));
                var item = page.ToolbarItems.FirstOrDefault(t => t.Text == text);
                if (item != null)
                    ((IMenuItemController)item).Activate();
                else if (text == "Back" && !Find<Button>(page).Any(b => b.Text == text))
                    Shell.Current.GoToAsync(".."); // the navigation bar's back button
                else
                    Find<Button>(page).First(b => b.Text == text).SendClicked();
                return $"clicked {text}";
            case "set":
                var control = page.FindByName(c[1]);
                if (control is Stepper stepper) stepper.Value = double.Parse(c[2], _inv);
                else if (control is Switch toggle) toggle.IsToggled = c[2] == "on";
                else throw new InvalidOperationException($"no stepper or switch named {c[1]}");
                return $"set {c[1]} {c[2]}";
            case "entry":
                var entry = Find<Entry>(page).ElementAt(int.Parse(c[1], _inv) - 1);
                entry.Text = c.Length > 2 ? c[2] : "";
                return $"entry {c[1]} {entry.Text}";
            case "slider":
                var slider = Find<Slider>(page).ElementAt(int.Parse(c[1], _inv) - 1);
                slider.Value = double.Parse(c[2], _inv);
                return $"slider {c[1]} {slider.Value.ToString(_inv)}";
            case "dump":
                var lines = new List<string> { $"page {page.GetType().Name} \"{page.Title}\"" };
                foreach (var e in Find<Element>(page))
                {
                    string? d = e switch
                    {
                        Label l => $"label {l.Text}",
                        Entry en => $"entry {en.Text}",
                        Slider s => $"slider {s.Value.ToString(_inv)}",
                        Switch sw => $"switch {(sw.IsToggled ? "on" : "off")}",
                        Stepper st => $"stepper {st.Value.ToString(_inv)}",
                        _ => null,
                    };
                    if (d != null) lines.Add("  " + d);
                }
                return string.Join(Environment.NewLine, lines);
            default:
                return $"unknown command {c[0]}";
        }
    }

    private SKSurface Paint(Page page)
    {
        var info = new SKImageInfo(_width, _height);
        var surface = SKSurface.Create(info);
        Canvas(page).OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
        return surface;
    }

    private static ISKCanvasViewController Canvas(Page page) => Find<SKCanvasView>(page).First();

    private static IEnumerable<T> Find<T>(Element root) where T : Element
    {
        foreach (var child in ((IElementController)root).LogicalChildren)
        {
            if (child is T match) yield return match;
            foreach (var inner in Find<T>(child)) yield return inner;
        }
    }
}

/// <summary>The app's one UI thread: queued work runs when the host pumps it, timers on the host clock.</summary>
sealed class HostDispatcher : IDispatcher
{
    private readonly Queue<Action> _queue = new();
    private readonly List<HostTimer> _timers = new();

    public HostDispatcher() => Context = new HostSynchronizationContext(this);

    public SynchronizationContext Context { get; }
    public bool IsDispatchRequired => false;

    public bool Dispatch(Action action)
    {
        lock (_queue) _queue.Enqueue(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        var timer = new HostTimer { Interval = delay, IsRepeating = false };
        timer.Tick += (_, _) => action();
        _timers.Add(timer);
        timer.Start();
        return true;
    }

    public IDispatcherTimer CreateTimer()
    {
        var timer = new HostTimer();
        _timers.Add(timer);
        return timer;
    }

    /// <summary>Runs queued work until none is left, including work that it queues.</summary>
    public void Pump()
    {
        while (true)
        {
            Drain();
            // Work that went to the thread pool comes back through the queue.
            Thread.Sleep(1);
            lock (_queue)
                if (_queue.Count == 0) return;
        }
    }

    /// <summary>Runs what is queued now, and what that queues, without waiting for the thread pool.</summary>
    private void Drain()
    {
        while (true)
        {
            Action next;
            lock (_queue)
            {
                if (_queue.Count == 0) return;
                next = _queue.Dequeue();
            }
            next();
        }
    }

    /// <summary>One frame on the host clock; each command ends with a Pump, which also waits for the thread pool.</summary>
    public void Advance(TimeSpan step)
    {
        foreach (var timer in _timers.ToArray())
            timer.Advance(step);
        Drain();
    }
}

sealed class HostSynchronizationContext(HostDispatcher dispatcher) : SynchronizationContext
{
    public override void Post(SendOrPostCallback d, object? state) => dispatcher.Dispatch(() => d(state));
    public override void Send(SendOrPostCallback d, object? state) => d(state);
}

sealed class HostTimer : IDispatcherTimer
{
    private TimeSpan _elapsed;

    public TimeSpan Interval { get; set; }
    public bool IsRepeating { get; set; } = true;
    public bool IsRunning { get; private set; }
    public event EventHandler? Tick;

    public void Start()
    {
        IsRunning = true;
        _elapsed = TimeSpan.Zero;
    }

    public void Stop() => IsRunning = false;

    public void Advance(TimeSpan step)
    {
        if (!IsRunning) return;
        _elapsed += step;
        if (_elapsed < Interval - TimeSpan.FromTicks(1)) return;
        _elapsed = TimeSpan.Zero;
        if (!IsRepeating) IsRunning = false;
        Tick?.Invoke(this, EventArgs.Empty);
    }
}

sealed class HostDispatcherProvider(IDispatcher dispatcher) : IDispatcherProvider
{
    public IDispatcher? GetForCurrentThread() => dispatcher;
}

/// <summary>The window's platform side: it holds only the app's services, from which pages are made.</summary>
sealed class HostWindowHandler(IMauiContext context) : IElementHandler
{
    public IMauiContext? MauiContext => context;
    public object? PlatformView => null;
    public IElement? VirtualView { get; private set; }
    public void SetMauiContext(IMauiContext mauiContext) { }
    public void SetVirtualView(IElement view) => VirtualView = view;
    public void UpdateValue(string property) { }
    public void Invoke(string command, object? args = null) { }
    public void DisconnectHandler() => VirtualView = null;
}
