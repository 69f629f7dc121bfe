/*
 * Keeps one current scene node under a root node and swaps it, optionally fading a ColorRect's
 * alpha to opaque before the swap and back to transparent after. The path overload loads a
 * PackedScene and hands it to the PackedScene overload; the node overload takes an existing node
 * and moves it under the root instead of instantiating one. Both swapping overloads share the
 * static IsChanging flag, so a call made while a change is running waits frame by frame until the
 * earlier change's finally block clears it. _Ready publishes Instance and queues the startup
 * scene.
 */
using System;
using System.Threading.Tasks;
using Godot;

namespace Bowling.Scripts.Core;

public partial class SceneManager : Node
{
    /// <summary>
    /// Set to this node in _Ready, so it is null until a SceneManager has entered the tree.
    /// </summary>
    public static SceneManager? Instance { get; private set; }
    /// <summary>
    /// Static, so it is shared by every SceneManager; it is true from the moment a change stops
    /// waiting until its finally block runs, including when that change returns early.
    /// </summary>
    public static bool IsChanging { get; private set; }

    /// <summary>
    /// The node this manager last added under _sceneRoot; null before the first change.
    /// </summary>
    private Node? _current;
    /// <summary>
    /// Seconds for each tween, so a change with both fades takes about twice this value plus the
    /// swap itself.
    /// </summary>
    [Export] private float _fadeDuration = 0.6f;
    [Export] private bool _fadeEnabled = true;
    [Export] private ColorRect? _fadeRect;
    [Export] private Node? _sceneRoot;
    [Export] private PackedScene? _startupScene;

    public override void _Ready()
    {
        Instance = this;

        if (_sceneRoot == null)
        {
            _sceneRoot = GetTree().Root;
        }

        if (_fadeRect == null)
        {
            // The path is relative to this node, so the fade layer is expected to be a child of
            // the manager.
            _fadeRect = GetNodeOrNull<ColorRect>("FadeLayer/FadeRect");
        }

        Logger.Info($"SceneManager ready", $"root={_sceneRoot?.Name}, fadeRect={_fadeRect?.Name ?? "null"}");

        if (_startupScene != null && _current == null)
        {
            // Deferred, since the root is still setting up its children while _Ready runs and takes
            // no new child. There is no fade-out because nothing is on screen yet to fade from.
            Callable.From(() => { ChangeScene(_startupScene, fadeOut: false, fadeIn: _fadeEnabled); }).CallDeferred();
        }

        base._Ready();
    }

    /// <summary>
    /// Loads synchronously; if loading fails it logs and returns without waiting, so the current
    /// scene and IsChanging are left untouched.
    /// </summary>
    public async Task ChangeScene(string scenePath, bool fadeOut = true, bool fadeIn = true)
    {
        var packed = ResourceLoader.Load<PackedScene>(scenePath);
        if (packed == null)
        {
            Logger.Error($"SceneManager: failed to load scene at {scenePath}");
            return;
        }

        await ChangeScene(packed, fadeOut, fadeIn);
    }

    public async Task ChangeScene(PackedScene scene, bool fadeOut = true, bool fadeIn = true)
    {
        Logger.Debug($"SceneManager: changing scene", $"scene={scene?.ResourcePath}");

        // Polls once per process frame; the check and the assignment below run with no await
        // between them, so only one waiting call can claim the flag on a given resume.
        while (IsChanging)
        {
            await ToSignal(GetTree(), SceneTree.SignalName.ProcessFrame);
        }

        IsChanging = true;
        try
        {
            // Checked inside the try so the finally still clears IsChanging; a null scene
            // therefore still waits for any pending change before giving up.
            if (scene == null)
            {
                Logger.Warning("SceneManager: scene is null, aborting change");
                return;
            }

            if (_sceneRoot == null)
            {
                _sceneRoot = GetTree().Root;
            }

            if (_fadeEnabled && fadeOut)
            {
                await FadeOut();
            }

            if (_current != null)
            {
                // Detaching first takes the old scene out of the tree at once, since QueueFree
                // only frees it later in the frame.
                _current.GetParent()?.RemoveChild(_current);
                _current.QueueFree();
                _current = null;
            }

            // The new scene is added while the fade rect is opaque, before FadeIn reveals it.
            _current = scene.Instantiate<Node>();
            _sceneRoot.AddChild(_current);

            if (_fadeEnabled && fadeIn)
            {
                await FadeIn();
            }

            Logger.Debug($"SceneManager: scene changed", $"current={_current?.Name}");
        }
        finally
        {
            IsChanging = false;
        }
    }

    public async Task ChangeScene(Node preInstantiatedNode, bool fadeOut = true, bool fadeIn = true)
    {
        // A null node returns before the wait loop, so it never touches IsChanging.
        if (preInstantiatedNode == null)
        {
            Logger.Warning($"SceneManager: preInstantiatedNode is null");
            return;
        }

        Logger.Debug($"SceneManager: changing scene (pre-instantiated)", $"node={preInstantiatedNode.Name}");

        while (IsChanging)
        {
            await ToSignal(GetTree(), SceneTree.SignalName.ProcessFrame);
        }

        IsChanging = true;
        try
        {
            if (_sceneRoot == null)
            {
                _sceneRoot = GetTree().Root;
            }

            if (_fadeEnabled && fadeOut)
            {
                await FadeOut();
            }

            if (_current != null)
            {
                _current.GetParent()?.RemoveChild(_current);
                _current.QueueFree();
                _current = null;
            }

            _current = preInstantiatedNode;
            // AddChild needs a node without a parent, so the node is detached from wherever it
            // currently sits.
            _current.GetParent()?.RemoveChild(_current);
            _sceneRoot.AddChild(_current);

            if (_fadeEnabled && fadeIn)
            {
                await FadeIn();
            }

            Logger.Debug($"SceneManager: scene changed", $"current={_current?.Name}");
        }
        finally
        {
            IsChanging = false;
        }
    }

    public Node? GetCurrentScene() => _current;

    /// <summary>
    /// Returns null when there is no current scene or when it is not a T.
    /// </summary>
    public T? GetCurrentScene<T>() where T : Node => _current as T;

    private async Task FadeOut()
    {
        if (_fadeRect == null) return;

        // Make the rect opaque before changing scenes so the next scene is never visible underneath.
        // Then fade it back down to fully transparent once the new scene is in place.
        SetFadeAlpha(0f);

        var tween = CreateTween();
        // The color:a subpath tweens only the alpha channel of the rect's Color, from 0 up to 1.
        tween.TweenProperty(_fadeRect, "color:a", 1.0, _fadeDuration);
        await ToSignal(tween, Tween.SignalName.Finished);
    }

    private async Task FadeIn()
    {
        if (_fadeRect == null) return;

        SetFadeAlpha(1f);

        var tween = CreateTween();
        // Runs from fully opaque down to 0, leaving the rect transparent once the new scene is
        // shown.
        tween.TweenProperty(_fadeRect, "color:a", 0.0, _fadeDuration);
        await ToSignal(tween, Tween.SignalName.Finished);
    }

    private void SetFadeAlpha(float alpha)
    {
        // Color is a struct, so it is copied, changed and written back; callers return early when
        // _fadeRect is null.
        var c = _fadeRect!.Color;
        c.A = alpha;
        _fadeRect.Color = c;
    }
}
