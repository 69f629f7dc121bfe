/*
 * Shows an intro screen for DisplayDuration seconds and then switches to NextScene through
 * SceneManager. While it waits, it can start a threaded load of BackgroundPreloadPath that reuses
 * the resource cache, and polls that load each frame in _Process. Once the load ends, or at once
 * if no load was started, it builds NextScene in a deferred call. The switch can then hand over
 * that ready-built node instead of the packed scene. A non-empty _backgroundLoadPath marks a load
 * still being polled, and _preInstantiateRequested keeps the build from being queued twice.
 */
using Bowling.Scripts.Core;
using Godot;
using System;

namespace Bowling.Scripts;

public partial class MelrilixIntro : Control
{
    [Export] public string BackgroundPreloadPath = "res://scenes/alleys/Sterling/SterlingLanes.tscn";
    [Export] public float DisplayDuration = 2.0f;
    [Export] public bool PreloadNextScene = true;
    [Export] public PackedScene NextScene;
    [Export] public Label VersionLabel;

    private string _backgroundLoadPath;

    /// <summary>
    /// Node built from NextScene ahead of time; it stays null until PreInstantiateNextScene has
    /// run.
    /// </summary>
    private Node _preInstantiatedNext;
    private bool _preInstantiateRequested;

    public override void _Ready()
    {
        Logger.Debug("MelrilixIntro scene ready");

        if (VersionLabel != null)
            VersionLabel.Text = Core.Version.Full;

        // The background load is tried only when NextScene is set, so an intro with no next scene
        // starts no load.
        if (NextScene != null && !string.IsNullOrEmpty(BackgroundPreloadPath))
        {
            _backgroundLoadPath = BackgroundPreloadPath;
            var err = ResourceLoader.LoadThreadedRequest(_backgroundLoadPath, cacheMode: ResourceLoader.CacheMode.Reuse);
            if (err != Error.Ok)
                _backgroundLoadPath = null;
        }

        // With no background path, or a failed request, pre-instantiation is queued at once;
        // otherwise _Process queues it after the background load finishes.
        if (PreloadNextScene && NextScene != null && string.IsNullOrEmpty(_backgroundLoadPath))
        {
            CallDeferred(MethodName.PreInstantiateNextScene);
        }

        // The timer runs whatever the load state is; if it ends before the deferred build,
        // GoToNextScene falls back to the PackedScene.
        var tween = CreateTween();
        tween.TweenInterval(DisplayDuration);
        tween.TweenCallback(Callable.From(GoToNextScene));

        base._Ready();
    }

    public override void _Process(double delta)
    {
        // Stops polling when no load is pending or the build is already queued.
        if (string.IsNullOrEmpty(_backgroundLoadPath) || _preInstantiateRequested)
            return;

        var status = ResourceLoader.LoadThreadedGetStatus(_backgroundLoadPath);
        // A load that ends in failure stops the polling too, and the next scene is still pre-built.
        if (status != ResourceLoader.ThreadLoadStatus.InProgress)
        {
            // The resource is collected only after a successful load; the returned value is not
            // kept here.
            if (status == ResourceLoader.ThreadLoadStatus.Loaded)
                ResourceLoader.LoadThreadedGet(_backgroundLoadPath);
            // Clearing the path ends polling on later frames.
            _backgroundLoadPath = null;

            if (PreloadNextScene && NextScene != null)
            {
                _preInstantiateRequested = true;
                CallDeferred(MethodName.PreInstantiateNextScene);
            }
        }
    }

    private void PreInstantiateNextScene()
    {
        if (NextScene == null)
            return;

        Logger.Debug("MelrilixIntro: pre-instantiating next scene");
        _preInstantiatedNext = NextScene.Instantiate();
        Logger.Debug("MelrilixIntro: pre-instantiate done");
    }

    private void GoToNextScene()
    {
        if (NextScene == null)
        {
            Logger.Warning("MelrilixIntro: NextScene not set!");
            return;
        }

        // The ready-built node is handed over once and the field cleared, so a later call would
        // instantiate from NextScene again.
        if (_preInstantiatedNext != null)
        {
            SceneManager.Instance.ChangeScene(_preInstantiatedNext);
            _preInstantiatedNext = null;
            return;
        }

        SceneManager.Instance.ChangeScene(NextScene);
    }
}
