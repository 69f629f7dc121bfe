// Stand-in for Godot's node tree and main loop: Node, SceneTree, Viewport and Window. The host
// (hosts/Alley3D) calls SceneTree.Step for each frame and Viewport.PushInput for each input event.
using System.Reflection;

namespace Godot
{
    public class Node : GodotObject
    {
        public enum ProcessModeEnum { Inherit, Pausable, WhenPaused, Always, Disabled }

        private static readonly Dictionary<(Type, string), bool> OverrideCache = new();
        private readonly List<Node> _children = new();
        private readonly HashSet<string> _groups = new();
        private Node _parent;
        private bool _readyDone;
        private int _blocked;
        private bool _processEnabled = true;

        public Node() => Name = GetType().Name;

        public StringName Name { get; set; }
        public ProcessModeEnum ProcessMode { get; set; }
        internal SceneTree Tree { get; private set; }
        internal bool QueuedForDeletion { get; private set; }

        public virtual void _EnterTree() { }
        public virtual void _Ready() { }
        public virtual void _Process(double delta) { }
        public virtual void _Input(InputEvent @event) { }

        public Node GetParent() => _parent;
        public Collections.Array<Node> GetChildren(bool includeInternal = false) => new(_children);
        public bool IsInsideTree() => Tree != null;
        public SceneTree GetTree() => Tree;

        public Viewport GetViewport()
        {
            for (Node n = this; n != null; n = n._parent)
                if (n is Viewport v) return v;
            return null;
        }

        public void AddChild(Node node, bool forceReadableName = false)
        {
            // A node that already has a parent makes this stub throw; Godot instead logs an error
            // and leaves the node where it is.
            if (node._parent != null) throw new InvalidOperationException($"{node.Name} already has a parent");
            // As in the engine, a node that is readying its children takes no new child.
            if (_blocked > 0)
            {
                GD.PushError($"{Name} is busy setting up its children: {node.Name} was not added");
                return;
            }
            // Siblings need distinct names; a clash gets an engine-made one.
            if (_children.Any(c => c.Name == node.Name))
                node.Name = $"@{node.Name}@{SceneTree.NextId++}";
            node._parent = this;
            _children.Add(node);
            if (Tree != null)
            {
                node.PropagateEnterTree(Tree);
                node.PropagateReady();
            }
        }

        /// <summary>
        /// Removing a node that is not a child returns silently here, where Godot logs an error; no
        /// _ExitTree callback exists or runs in this stub.
        /// </summary>
        public void RemoveChild(Node node)
        {
            if (node._parent != this) return;
            if (Tree != null) node.PropagateExitTree();
            _children.Remove(node);
            node._parent = null;
        }

        private void PropagateEnterTree(SceneTree tree)
        {
            Tree = tree;
            _EnterTree();
            foreach (var child in _children.ToArray())
                child.PropagateEnterTree(tree);
        }

        private void PropagateReady()
        {
            _blocked++;
            foreach (var child in _children.ToArray())
                child.PropagateReady();
            _blocked--;
            if (_readyDone || Tree == null) return;
            _readyDone = true;
            _Ready();
        }

        private void PropagateExitTree()
        {
            foreach (var child in _children.ToArray())
                child.PropagateExitTree();
            Tree = null;
        }

        internal void EnterAsRoot(SceneTree tree)
        {
            PropagateEnterTree(tree);
            PropagateReady();
        }

        public T GetNode<T>(NodePath path) where T : class =>
            GetNodeOrNull<T>(path) ?? throw new InvalidOperationException($"Node not found: \"{path}\" (relative to \"{Name}\")");

        public Node GetNode(NodePath path) => GetNode<Node>(path);

        public T GetNodeOrNull<T>(NodePath path) where T : class => GetNodeOrNull(path) as T;

        public Node GetNodeOrNull(NodePath path)
        {
            string p = path;
            if (string.IsNullOrEmpty(p)) return null;
            Node current = this;
            if (p.StartsWith('/'))
            {
                current = Tree?.Root;
                p = p.TrimStart('/');
                // "/root" names the root itself.
                if (p == "root" || p.StartsWith("root/")) p = p.Length > 4 ? p[5..] : "";
            }
            foreach (var part in p.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                if (current == null) return null;
                current = part switch
                {
                    "." => current,
                    ".." => current._parent,
                    _ => current._children.FirstOrDefault(c => c.Name == part),
                };
            }
            return current;
        }

        public void AddToGroup(StringName group, bool persistent = false) => _groups.Add(group);
        public bool IsInGroup(StringName group) => _groups.Contains(group);

        public void SetProcess(bool enable) => _processEnabled = enable;
        public bool IsProcessing() => _processEnabled && Overrides(nameof(_Process));

        public void QueueFree()
        {
            if (QueuedForDeletion || IsFreed) return;
            QueuedForDeletion = true;
            SceneTree.DeleteQueue.Add(this);
        }

        public override void Free()
        {
            _parent?.RemoveChild(this);
            FreeTree();
        }

        private void FreeTree()
        {
            foreach (var child in _children.ToArray())
                child.FreeTree();
            base.Free();
        }

        public Tween CreateTween()
        {
            var tween = new Tween(this);
            SceneTree.Tweens.Add(tween);
            return tween;
        }

        /// <summary>Work the engine does for some node types each frame (timers).</summary>
        internal virtual void EngineProcess(double delta) { }

        internal bool Overrides(string method)
        {
            var key = (GetType(), method);
            if (!OverrideCache.TryGetValue(key, out bool result))
            {
                var info = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public);
                OverrideCache[key] = result = info != null && info.DeclaringType != typeof(Node);
            }
            return result;
        }

        /// <summary>Whether the pause state lets this node process now.</summary>
        internal bool CanProcess()
        {
            var mode = ProcessModeEnum.Inherit;
            for (Node n = this; n != null && mode == ProcessModeEnum.Inherit; n = n._parent)
                mode = n.ProcessMode;
            bool paused = Tree?.Paused ?? false;
            return mode switch
            {
                ProcessModeEnum.Disabled => false,
                ProcessModeEnum.Always => true,
                ProcessModeEnum.WhenPaused => paused,
                _ => !paused,
            };
        }

        /// <summary>This node and its descendants in tree order.</summary>
        internal IEnumerable<Node> Subtree()
        {
            yield return this;
            foreach (var child in _children.ToArray())
                foreach (var n in child.Subtree())
                    yield return n;
        }
    }

    public class Viewport : Node
    {
        private bool _inputHandled;
        private Vector2 _mousePosition;

        public void SetInputAsHandled() => _inputHandled = true;
        public Vector2 GetMousePosition() => _mousePosition;
        /// <summary>
        /// Always 1280 by 720 in this stub, whatever the window size; Godot reports the viewport's
        /// actual size.
        /// </summary>
        public Rect2 GetVisibleRect() => new(Vector2.Zero, new Vector2(1280, 720));

        /// <summary>Delivers an event: first _Input, last node first; then a pointer event to the GUI control under it.</summary>
        public void PushInput(InputEvent @event, bool inLocalCoords = false)
        {
            _inputHandled = false;
            Vector2? point = @event switch
            {
                InputEventMouseButton mb => mb.Position,
                InputEventScreenTouch st => st.Position,
                _ => null,
            };
            if (@event is InputEventMouseButton) _mousePosition = point!.Value;

            // Only _Input and GUI delivery are simulated; the engine's later unhandled-input
            // stages do not exist in this stub.
            var nodes = Subtree().ToList();
            nodes.Reverse();
            foreach (var node in nodes)
            {
                if (_inputHandled) return;
                if (node.IsInsideTree() && node.CanProcess() && node.Overrides(nameof(_Input)))
                    node._Input(@event);
            }
            if (_inputHandled || point == null) return;

            foreach (var node in nodes)
            {
                if (node is not Control control || !control.IsVisibleInTree() || !control.CanProcess()) continue;
                if (control.MouseFilter == Control.MouseFilterEnum.Ignore || !control.GetGlobalRect().HasPoint(point.Value)) continue;
                control.EmitSignal(Control.SignalName.GuiInput, @event);
                if (control.MouseFilter == Control.MouseFilterEnum.Stop || _inputHandled) return;
            }
        }
    }

    public class Window : Viewport
    {
    }

    /// <summary>The main loop: one Step per frame.</summary>
    public class SceneTree : GodotObject
    {
        public new class SignalName : GodotObject.SignalName
        {
            public static readonly StringName ProcessFrame = "process_frame";
        }

        internal static int NextId = 2;
        internal static readonly Queue<Action> Deferred = new();
        internal static readonly List<Node> DeleteQueue = new();
        internal static readonly List<Tween> Tweens = new();
        internal static readonly MainLoopContext Context = new();

        public SceneTree()
        {
            Deferred.Clear();
            DeleteQueue.Clear();
            Tweens.Clear();
            Time.Reset();
            SynchronizationContext.SetSynchronizationContext(Context);
            Root = new Window { Name = "root" };
        }

        /// <summary>Enters the root, with the autoloads added under it, into the tree, as the engine does once they are added.</summary>
        public void Initialize() => Root.EnterAsRoot(this);

        public Window Root { get; }
        public bool Paused { get; set; }
        public bool QuitRequested { get; private set; }
        public int ExitCode { get; private set; }

        public void Quit(int exitCode = -1)
        {
            QuitRequested = true;
            ExitCode = exitCode < 0 ? 0 : exitCode;
        }

        public Collections.Array<Node> GetNodesInGroup(StringName group) => new(Root.Subtree().Where(n => n.IsInGroup(group)));

        /// <summary>One frame: process, timers, tweens, deferred calls and continuations, then frees.</summary>
        public void Step(double delta)
        {
            Time.Advance(delta);
            EmitSignal(SignalName.ProcessFrame);
            // Each frame runs only engine work and _Process; there is no physics-process step as
            // in Godot's loop, so physics movement is left to the host.
            foreach (var node in Root.Subtree().ToList())
            {
                if (!node.IsInsideTree() || node.IsFreed || !node.CanProcess()) continue;
                node.EngineProcess(delta);
                if (node.IsProcessing()) node._Process(delta);
            }
            foreach (var tween in Tweens.ToArray())
                tween.Step(delta);
            Tweens.RemoveAll(t => !t.IsValid());
            Flush();
            foreach (var node in DeleteQueue.ToArray())
                if (!node.IsFreed) node.Free();
            DeleteQueue.Clear();
        }

        /// <summary>Runs deferred calls and awaited continuations until none are left.</summary>
        public void Flush()
        {
            for (int guard = 0; guard < 10000; guard++)
            {
                if (Deferred.Count > 0) Deferred.Dequeue()();
                else if (!Context.RunOne()) return;
            }
        }
    }

    /// <summary>Continuations of awaits run on the main loop, as in the engine.</summary>
    internal sealed class MainLoopContext : SynchronizationContext
    {
        private readonly Queue<(SendOrPostCallback, object)> _posted = new();

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (_posted) _posted.Enqueue((d, state));
        }

        public override void Send(SendOrPostCallback d, object state) => d(state);

        public bool RunOne()
        {
            (SendOrPostCallback d, object state) next;
            lock (_posted)
            {
                if (_posted.Count == 0) return false;
                next = _posted.Dequeue();
            }
            next.d(next.state);
            return true;
        }
    }
}

namespace Godot.Collections
{
    public sealed class Array<T> : List<T>
    {
        public Array(IEnumerable<T> items) : base(items) { }
    }
}
