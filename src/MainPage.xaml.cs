/*
 * Runs the lane game page: one engine holds the match state and one renderer draws it onto the
 * canvas. While the page is shown, a dispatcher timer steps the engine by a fixed 1/60 s per tick
 * and then requests a repaint. Touches are mapped to world points through the renderer's camera
 * and passed to the engine. The match starts from the saved settings when the page is built, and
 * starts again from them the next time the page appears after PendingNewGame is set.
 */
using Bowling.Game;
using Bowling.Game.Rendering;
using Bowling.Game.Settings;
using SkiaSharp.Views.Maui;

namespace Bowling;

public partial class MainPage : ContentPage
{
    private const float FrameSeconds = 1f / 60f;

    /// <summary>
    /// Set by New Game in Settings; the next time this page appears it starts a new match from the
    /// saved settings.
    /// </summary>
    public static bool PendingNewGame { get; set; }

    private readonly BowlingEngine _engine = new();
    private readonly LaneRenderer _renderer = new();
    private IDispatcherTimer? _frameTimer;

    public MainPage()
    {
        InitializeComponent();
        _engine.NewMatch(GameSettings.Load(GameSettings.DefaultDirectory()));
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        if (PendingNewGame)
        {
            PendingNewGame = false;
            _engine.NewMatch(GameSettings.Load(GameSettings.DefaultDirectory()));
        }

        // The timer is created once and kept, so later appearances only restart it and never add a
        // second Tick handler.
        if (_frameTimer == null)
        {
            _frameTimer = Dispatcher.CreateTimer();
            _frameTimer.Interval = TimeSpan.FromSeconds(FrameSeconds);
            _frameTimer.Tick += (_, _) =>
            {
                // Each tick advances the engine by the fixed step rather than by measured time.
                _engine.Update(FrameSeconds);
                Canvas.InvalidateSurface();
            };
        }
        _frameTimer.Start();
    }

    protected override void OnDisappearing()
    {
        _frameTimer?.Stop();
        base.OnDisappearing();
    }

    private void OnPaintSurface(object? sender, SKPaintSurfaceEventArgs e)
    {
        _renderer.Draw(e.Surface.Canvas, e.Info, _engine, _engine.Time);
    }

    private void OnTouch(object? sender, SKTouchEventArgs e)
    {
        var world = _renderer.Camera.ScreenToWorld(e.Location.X, e.Location.Y);
        switch (e.ActionType)
        {
            // A press either toggles the scoreboard or starts a pointer gesture, never both; a
            // press on the HUD band while the sheet is closed opens it.
            case SKTouchAction.Pressed:
                // A tap on the HUD band opens the scoreboard sheet; any tap while it is open closes it.
                if (_engine.ScoreboardExpanded || e.Location.Y < _renderer.Camera.HudTop)
                    _engine.ToggleScoreboard();
                else
                    _engine.PointerDown(world);
                break;
            case SKTouchAction.Moved:
                // Moves also pass the fixed frame step as elapsed time, whatever time actually
                // passed between touch events.
                _engine.PointerMove(world, FrameSeconds);
                break;
            case SKTouchAction.Released:
                _engine.PointerUp(world);
                break;
        }
        e.Handled = true;
        Canvas.InvalidateSurface();
    }

    private async void OnSettingsClicked(object? sender, EventArgs e)
    {
        await Shell.Current.GoToAsync(nameof(SettingsPage));
    }
}
