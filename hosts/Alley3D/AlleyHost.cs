// Plays the Godot engine's part for the 3D alley game: the autoloads of project.godot, the main
// loop at 60 frames a second, input, and what physics would do with the ball and the pins. Each
// command (see the README) returns the lines the host prints.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Bowling.Scripts;
using Bowling.Scripts.Alleys;
using Bowling.Scripts.Camera;
using Bowling.Scripts.Core;
using Bowling.Scripts.UI;
using Bowling.Scripts.Util;
using Godot;

namespace Alley3D;

public sealed class AlleyHost
{
    /// <summary>
    /// Seconds per simulated frame; `wait 0.5` becomes 30 of these steps.
    /// </summary>
    private const double Frame = 1.0 / 60.0;
    /// <summary>
    /// Pins already reported to the Recycler during a sweep; HashSet.Add returns false for a pin
    /// already in it, so each fallen pin enters the pit once, and the set is never cleared while
    /// the host lives.
    /// </summary>
    private readonly HashSet<Node> _swept = new();

    public SceneTree Tree { get; } 

    /// <summary>
    /// The settings come first because scene registration and loading read them; the autoloads are
    /// added under a root that is not yet in the tree, so Initialize enters and readies them
    /// together, and Flush then runs the deferred calls and awaits their _Ready methods queued.
    /// </summary>
    public AlleyHost(string projectDir, string userDir, string startupScene = Scenes.IntroPath)
    {
        ProjectSettings.ResourceDir = projectDir;
        ProjectSettings.UserDataDir = userDir;
        Scenes.RegisterAll(startupScene);
        Tree = new SceneTree();
        foreach (var (name, path) in Autoloads(Path.Combine(projectDir, "project.godot")))
        {
            // A `.cs` path is built by reflection from the first type in the game assembly whose
            // name is the file name without its extension, and First throws if none matches; any
            // other path is loaded as a packed scene.
            Node node = path.EndsWith(".cs")
                ? (Node)Activator.CreateInstance(typeof(SceneManager).Assembly.GetTypes().First(t => t.Name == Path.GetFileNameWithoutExtension(path)))!
                : ResourceLoader.Load<PackedScene>(path).Instantiate();
            // The key from project.godot becomes the node name, so `/root/<key>` finds the
            // autoload.
            node.Name = name;
            Tree.Root.AddChild(node);
        }
        Tree.Initialize();
        Tree.Flush();
    }

    /// <summary>src/Scripts, the Godot project, of the checkout that holds the given folder; null if none does.</summary>
    public static string ProjectDirAbove(string dir)
    {
        // Walks up one folder at a time; GetDirectoryName gives null above a drive root, which
        // ends the loop.
        while (dir != null && !File.Exists(Path.Combine(dir, "src", "Scripts", "project.godot")))
            dir = Path.GetDirectoryName(dir);
        return dir == null ? null : Path.Combine(dir, "src", "Scripts");
    }

    /// <summary>The [autoload] entries of project.godot, in order.</summary>
    private static IEnumerable<(string Name, string Path)> Autoloads(string projectFile)
    {
        bool inSection = false;
        foreach (var line in File.ReadLines(projectFile))
        {
            if (line.StartsWith('[')) inSection = line.Trim() == "[autoload]";
            else if (inSection && line.Contains('='))
                yield return (line[..line.IndexOf('=')], line[(line.IndexOf('=') + 1)..].Trim('"', '*'));
        }
    }

    public Node CurrentScene => SceneManager.Instance?.GetCurrentScene();

    public string Run(string line)
    {
        // Splits at the first space only, so `tap 10 20` gives the command "tap" and the argument
        // "10 20".
        var c = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (c.Length == 0) return "";
        string arg = c.Length > 1 ? c[1] : "";
        switch (c[0])
        {
            case "wait":
                // Seconds are rounded to whole frames: 1.5 gives 90, 0.01 gives 1; the loop stops
                // early once the game asks to quit.
                int frames = (int)Math.Round(double.Parse(arg, CultureInfo.InvariantCulture) * 60);
                for (int i = 0; i < frames && !Tree.QuitRequested; i++)
                {
                    Physics();
                    Tree.Step(Frame);
                }
                return Tree.QuitRequested ? "quit" : $"waited {frames} frames";
            case "press":
                // The first visible button with that name in depth-first order; hidden buttons are
                // skipped, so a name shared with a hidden one still works.
                var button = FindAll<Button>(CurrentScene).FirstOrDefault(b => b.Name == arg && b.IsVisibleInTree());
                if (button == null) return $"no visible button {arg}";
                // The signal is emitted directly, bypassing input handling, and Flush runs the
                // deferred work it queued so its effects show before the next command.
                button.EmitSignal(BaseButton.SignalName.Pressed);
                Tree.Flush();
                return Tree.QuitRequested ? "quit" : $"pressed {arg}";
            case "tap":
                // Expects two invariant-culture numbers separated by exactly one space; fewer than
                // two throws.
                var xy = arg.Split(' ').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                // Only a left-button press is pushed, never a release.
                Tree.Root.PushInput(new InputEventMouseButton { ButtonIndex = MouseButton.Left, Pressed = true, Position = new Vector2(xy[0], xy[1]) });
                Tree.Flush();
                return $"tap {xy[0]} {xy[1]}";
            case "key":
                // The argument is used as the action name of a pressed action event.
                Tree.Root.PushInput(new InputEventAction { Action = arg, Pressed = true });
                Tree.Flush();
                return $"key {arg}";
            case "roll":
                return Roll(arg);
            case "dump":
                return Dump();
            default:
                return $"unknown command {c[0]}";
        }
    }

    /// <summary>
    /// Yields the root first, then each child's subtree in order (depth-first preorder); a null
    /// root yields nothing.
    /// </summary>
    private static IEnumerable<T> FindAll<T>(Node root) where T : Node
    {
        if (root == null) yield break;
        if (root is T match) yield return match;
        foreach (var child in root.GetChildren())
            foreach (var n in FindAll<T>(child))
                yield return n;
    }

    /// <summary>
    /// The pin setter of the first SterlingLanes in the current scene, or null when the scene has
    /// none.
    /// </summary>
    private PinSetter ActivePinSetter => FindAll<SterlingLanes>(CurrentScene).FirstOrDefault()?.ActivePinSetter;

    /// <summary>
    /// Gives "none" when there is no pin setter or it has no StateMachine child.
    /// </summary>
    private string PinSetterState(PinSetter pinSetter) =>
        pinSetter?.GetNodeOrNull<StateMachine>("StateMachine")?.GetCurrentStateName() ?? "none";

    /// <summary>What the physics engine does between frames, reduced to what the game reads.</summary>
    private void Physics()
    {
        // A paused tree stops physics.
        if (Tree.Paused) return;
        // Looked up once per frame, so a ball is clamped only when a pin setter with a
        // BallDetector exists.
        var pinSetter = ActivePinSetter;
        var detector = pinSetter?.GetNodeOrNull<Area3D>("BallDetector");
        foreach (var ball in Tree.GetNodesInGroup("ball").OfType<RigidBody3D>())
        {
            // Frozen balls and balls out of the tree are left where they are.
            if (ball.Freeze || !ball.IsInsideTree()) continue;
            // Plain movement by velocity over one frame; a position at or past the detector's Z is
            // held at that Z, so the ball waits there until `roll`.
            var position = ball.GlobalPosition + ball.LinearVelocity * (float)Frame;
            // The ball rolls down the lane and reaches the pin deck, where `roll` says what it does.
            if (detector != null && position.Z <= detector.GlobalPosition.Z)
                position.Z = detector.GlobalPosition.Z;
            ball.GlobalPosition = position;
        }
        if (pinSetter == null) return;

        var pins = PinsOf(pinSetter);
        foreach (var pin in pins.Where(p => !p.Freeze))
        {
            // Released pins drop onto the deck.
            var at = pin.Position;
            // Any unfrozen pin above Y = 0 lands at once, in local coordinates.
            if (at.Y > 0) pin.Position = new Vector3(at.X, 0, at.Z);
        }
        // The sweep pushes the fallen pins off the deck into the pit.
        if (PinSetterState(pinSetter) == "SweepState")
            foreach (var pin in pins.Where(p => !pinSetter.IsPinStanding(p) && _swept.Add(p)))
                pinSetter.GetNode<Area3D>("Recycler").EmitSignal(Area3D.SignalName.BodyEntered, pin);
    }

    /// <summary>The launched ball reaches the pins: it enters the ball detector, the named pins topple, it drops into the pit.</summary>
    private string Roll(string which)
    {
        // Order matters: the ball enters the detector first, then pins are laid down, then it
        // enters the Recycler, and Flush runs whatever those signals deferred.
        var pinSetter = ActivePinSetter;
        var ball = FindAll<GamePlayController>(CurrentScene).FirstOrDefault()?.ActiveBall;
        if (pinSetter == null || ball == null || !GodotObject.IsInstanceValid(ball)) return "no ball on the lane";

        pinSetter.GetNode<Area3D>("BallDetector").EmitSignal(Area3D.SignalName.BodyEntered, ball);
        // "all" means spots 1 to 10, "none" means no spot, anything else is a comma list such as
        // "1,3,6", where a non-number throws.
        var numbers = which == "all" ? Enumerable.Range(1, 10) : which == "none" ? Enumerable.Empty<int>() : which.Split(',').Select(int.Parse);
        var toppled = new List<int>();
        foreach (int number in numbers)
        {
            var pin = PinAt(pinSetter, number);
            // Spots with no pin and pins already down are skipped, so `roll 1,2` with pin 2
            // already down reports [1].
            if (pin == null || !pinSetter.IsPinStanding(pin)) continue;
            // Lying on its side: the pin's up axis turns toward the pit.
            pin.GlobalRotation = new Vector3(-Mathf.Pi / 2, 0, 0);
            toppled.Add(number);
        }
        pinSetter.GetNode<Area3D>("Recycler").EmitSignal(Area3D.SignalName.BodyEntered, ball);
        Tree.Flush();
        return $"roll toppled [{string.Join(",", toppled)}]";
    }

    private static List<RigidBody3D> PinsOf(PinSetter pinSetter) =>
        pinSetter.GetNodeOrNull("Pins")?.GetChildren().OfType<RigidBody3D>().ToList() ?? new List<RigidBody3D>();

    /// <summary>The pin on the deck nearest to spot number n.</summary>
    private static RigidBody3D PinAt(PinSetter pinSetter, int number)
    {
        // GetNode throws for a spot with no PinSpawn node, such as 11.
        var spot = pinSetter.GetNode<Node3D>($"PinSpawn{number}").GlobalPosition;
        float Distance(Node3D pin) => new Vector2(pin.GlobalPosition.X - spot.X, pin.GlobalPosition.Z - spot.Z).Length();
        // Distance in the XZ plane only; a pin 0.05 from the spot matches, one 0.2 away does not,
        // and the nearest of several matches wins.
        return PinsOf(pinSetter).Where(p => Distance(p) < 0.1f).OrderBy(Distance).FirstOrDefault();
    }

    /// <summary>
    /// Builds the state report, one line per item in a fixed order; without a current scene only
    /// the scene line is given.
    /// </summary>
    private string Dump()
    {
        var scene = CurrentScene;
        var sb = new StringBuilder($"scene {scene?.Name ?? "none"}");
        if (scene == null) return sb.ToString();
        var pinSetter = ActivePinSetter;
        if (pinSetter != null)
            sb.Append($"\npinsetter {PinSetterState(pinSetter)}, standing {PinsOf(pinSetter).Count(pinSetter.IsPinStanding)}");
        var game = Globals.ActiveGame;
        // The game line is written only while a pin setter is active.
        if (game != null && pinSetter != null)
            sb.Append($"\ngame {game.Mode}, {game.Players.Count} player(s), frame {game.CurrentFrame}, roll {game.CurrentRollInFrame}");
        foreach (var board in FindAll<ScoreboardControl>(scene))
            foreach (var frame in board.GetChildren())
            {
                // A missing or hidden label reads as empty; the format pads the frame number to
                // two characters and each roll to one.
                string Text(string path) => frame.GetNodeOrNull<Label>(path) is { } l && l.IsVisibleInTree() ? l.Text : "";
                sb.Append($"\nframe {Text("FrameNumber"),2}: [{Text("Rolls/Roll1"),1}|{Text("Rolls/Roll2"),1}|{Text("Rolls/Roll3"),1}] {Text("Total")}");
            }
        foreach (var popup in FindAll<PinsKnockedDownPopup>(scene))
            sb.Append($"\npins popup {(popup.Visible ? popup.GetNode<Label>("Panel/Margin/Label").Text : "hidden")}");
        foreach (var reaction in FindAll<ShotReactionPlayer>(scene))
            sb.Append($"\nreaction {(reaction.Visible ? string.Join(",", reaction.GetChildren().OfType<Label>().Select(l => l.Text)) : "hidden")}");
        // The scoreboard, the popup and the reaction are listed above.
        static bool Listed(Node n) => n is ScoreboardControl or PinsKnockedDownPopup or ShotReactionPlayer;
        // True when any ancestor is one of the listed kinds, so their labels are not printed
        // twice.
        bool UnderListed(Node n)
        {
            for (var p = n.GetParent(); p != null; p = p.GetParent())
                if (Listed(p)) return true;
            return false;
        }
        foreach (var label in FindAll<Label>(scene).Where(l => l.IsVisibleInTree() && !UnderListed(l)))
            sb.Append($"\nlabel {label.Name}: {label.Text}");
        foreach (var button in FindAll<Button>(scene).Where(b => b.IsVisibleInTree()))
            sb.Append($"\nbutton {button.Name}: {button.Text}");
        // Only covers whose parent is the active pin setter's grandparent are reported.
        foreach (var cover in FindAll<PinSetterCover>(scene).Where(c => c.GetParent() == pinSetter?.GetParent()?.GetParent()))
            sb.Append($"\ncover lanes {cover.LeftLaneNumber} {cover.RightLaneNumber}, roll light {cover.CurrentRoll}");
        var rig = scene.GetNodeOrNull<CameraController>("GameplayCameraRig");
        if (rig != null)
        {
            var state = rig.GetNode<StateMachine>("StateMachine").CurrentState;
            // A ball-action state with no follow target, looking at the headpin, reads as the
            // headpin view; every other ball-action state reads as following the ball.
            string view = state is BallActionCameraState follow
                ? (follow.FollowTarget == null && follow.LookAtTarget == follow.HeadpinLookAt ? " (headpin view)" : " (following the ball)")
                : "";
            sb.Append($"\ncamera {state?.Name}{view} at {rig.GlobalPosition}");
        }
        if (Tree.Paused) sb.Append("\ntree paused");
        return sb.ToString();
    }
}
