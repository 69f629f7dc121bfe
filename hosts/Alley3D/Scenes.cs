// The scenes and resources that the project's .tscn and .tres files would hold, built in code with
// the node names, types, groups and exports that the scripts look up, and registered by res:// path.
using System;
using System.Reflection;
using Bowling.Scripts;
using Bowling.Scripts.Alleys;
using Bowling.Scripts.Camera;
using Bowling.Scripts.Core;
using Bowling.Scripts.Debug;
using Bowling.Scripts.Menus;
using Bowling.Scripts.Props;
using Bowling.Scripts.UI;
using Bowling.Scripts.Util;
using Godot;

namespace Alley3D;

public static class Scenes
{
    /// <summary>
    /// Each path is a key registered in RegisterAll; IntroPath is also the default startup scene
    /// that Program passes in.
    /// </summary>
    public const string SceneManagerPath = "res://scenes/core/SceneManager.tscn";
    public const string IntroPath = "res://scenes/MelrilixIntro.tscn";
    public const string MainMenuPath = "res://scenes/menus/MainMenu.tscn";
    public const string LanesPath = "res://scenes/alleys/Sterling/SterlingLanes.tscn";
    public const string GameplayPath = "res://scenes/alleys/Sterling/SterlingGameplay.tscn";
    public const string BallPath = "res://scenes/props/BowlingBall.tscn";
    public const string PinPath = "res://scenes/props/RigidBodyBowlingPin.tscn";
    public const string PhysicsTesterPath = "res://scenes/debug/PhysicsTester2.tscn";

    /// <summary>Head pin spot relative to the pinsetter, then the rack by rows (12 in apart).</summary>
    private static readonly Vector3[] PinSpots =
    {
        new(0, 0, 0),
        new(-0.1524f, 0, -0.2638f), new(0.1524f, 0, -0.2638f),
        new(-0.3048f, 0, -0.5276f), new(0, 0, -0.5276f), new(0.3048f, 0, -0.5276f),
        new(-0.4572f, 0, -0.7914f), new(-0.1524f, 0, -0.7914f), new(0.1524f, 0, -0.7914f), new(0.4572f, 0, -0.7914f),
    };

    public static void RegisterAll(string startupScene)
    {
        // Creates a flat-colored material and registers it under the given path.
        Material Mat(string path, Color color)
        {
            var m = new StandardMaterial3D { AlbedoColor = color };
            ResourceLoader.Register(path, m);
            return m;
        }
        // Lit is warm yellow and unlit is dark gray; no builder below assigns either one, so they
        // are reached only through their paths.
        Mat("res://assets/materials/lights/RollLightLitMat.tres", new Color(1f, 0.85f, 0.3f));
        Mat("res://assets/materials/lights/RollLightUnlitMat.tres", new Color(0.2f, 0.2f, 0.2f));
        ResourceLoader.Register("res://assets/balls/DefaultBallAppearance.tres",
            new BallAppearance { CoverColor = new Color(0.1f, 0.2f, 0.8f), InsertColor = new Color(0.9f, 0.9f, 0.9f) });

        // Each builder is handed over as a delegate, so its Scene lookups run when the delegate is
        // called, not here; for example, Gameplay fetches LanesPath and PinSetterFor fetches
        // PinPath at that point.
        Register(BallPath, Ball);
        Register(PinPath, Pin);
        Register(LanesPath, Lanes);
        Register(GameplayPath, Gameplay);
        Register(MainMenuPath, MainMenu);
        Register(IntroPath, Intro);
        Register(PhysicsTesterPath, PhysicsTester);
        // The lambda captures startupScene, so the manager's startup scene is looked up from
        // whichever path was passed in, such as PhysicsTesterPath, when the manager is built.
        Register(SceneManagerPath, () => SceneManagerScene(startupScene));
    }

    /// <summary>
    /// Wraps a builder in a PackedScene, which takes the place of a .tscn file under that path.
    /// </summary>
    private static void Register(string path, Func<Node> build) => ResourceLoader.Register(path, new PackedScene(build));

    /// <summary>
    /// Fetches a registered scene by path, either for an export or to instance as a subscene.
    /// </summary>
    private static PackedScene Scene(string path) => ResourceLoader.Load<PackedScene>(path);

    /// <summary>Adds a child with the given name and returns it.</summary>
    private static T Add<T>(Node parent, string name, T child, Vector3? position = null) where T : Node
    {
        child.Name = name;
        // The position applies only to Node3D children; for any other node, or when no position is
        // given, it is ignored.
        if (position is { } p && child is Node3D spatial) spatial.Position = p;
        parent.AddChild(child);
        // Returning the child as its own type lets calls nest, as in Add(Add(rack, ...), ...), and
        // lets builders assign the result to typed fields.
        return child;
    }

    /// <summary>Sets an exported private field, as the scene file does.</summary>
    private static void SetExport(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(target, value);

    private static Node SceneManagerScene(string startupScene)
    {
        var manager = new SceneManager { Name = "SceneManager" };
        var layer = Add(manager, "FadeLayer", new CanvasLayer());
        // A fully transparent black rect that covers the 1280x720 view on its own canvas layer;
        // MouseFilter Ignore keeps it from taking mouse input while it covers the screen.
        Add(layer, "FadeRect", new ColorRect { Color = new Color(0, 0, 0, 0), Size = new Vector2(1280, 720), MouseFilter = Control.MouseFilterEnum.Ignore });
        // _startupScene is a non-public field, so it is set by reflection, from the path given to
        // RegisterAll.
        SetExport(manager, "_startupScene", Scene(startupScene));
        return manager;
    }

    private static Node Intro()
    {
        var intro = new MelrilixIntro { Name = "MelrilixIntro", Size = new Vector2(1280, 720) };
        intro.VersionLabel = Add(intro, "VersionLabel", new Label());
        // The intro hands over to the main menu through NextScene.
        intro.NextScene = Scene(MainMenuPath);
        return intro;
    }

    private static Node MainMenu()
    {
        var menu = new MainMenu { Name = "MainMenu" };
        var background = Add(menu, "MenuBackground", new Node3D());
        var path = Add(background, "MenuPathCamera", new MenuPathCamera());
        Add(path, "Camera3D", new Camera3D { Current = true });
        // The start and end markers sit 6 m apart along X, at the same height and depth (y 2, z
        // 4); the look-at marker is 18 m down -Z at floor level.
        path.StartMarker = Add(background, "StartMarker", new Marker3D(), new Vector3(-3, 2, 4));
        path.EndMarker = Add(background, "EndMarker", new Marker3D(), new Vector3(3, 2, 4));
        path.LookAtMarker = Add(background, "LookAtMarker", new Marker3D(), new Vector3(0, 0, -18));

        Node box = Add(menu, "MenuLayer", new CanvasLayer());
        // Each pass adds the next node under the previous one, so the five names form a single
        // chain: MenuRoot (Control), CenterContainer (Container), MenuPanel (Control),
        // MarginContainer (Container), VBoxContainer (VBoxContainer).
        foreach (var name in new[] { "MenuRoot", "CenterContainer", "MenuPanel", "MarginContainer", "VBoxContainer" })
            box = Add(box, name, name == "VBoxContainer" ? new VBoxContainer() : name.EndsWith("Container") ? new Container() : new Control());
        // All six buttons are siblings, in this order, under the innermost VBoxContainer.
        foreach (var (name, text) in new[] { ("SingleGameButton", "Single Game"), ("TournamentButton", "Tournament"),
                     ("LeaderboardsButton", "Leaderboards"), ("BuildABallButton", "Build-A-Ball"), ("SettingsButton", "Settings"), ("ExitButton", "Exit") })
            Add(box, name, new Button { Text = text });
        return menu;
    }

    /// <summary>Adds a body with its mesh at path under it, and gives it its surface material as the scene file does.</summary>
    private static void Mesh(Node parent, string path, Node body, Material material)
    {
        // The path becomes a chain under the body: each segment but the last is a Node3D and the
        // last is a MeshInstance3D, so "Gutter/Cube" gives body/Gutter/Cube and "MeshInstance3D"
        // gives a single mesh child.
        var parts = path.Split('/');
        Node at = body;
        foreach (var part in parts)
            at = Add(at, part, part == parts[^1] ? new MeshInstance3D() : new Node3D());
        // The body keeps the name it was created with and is attached only after its mesh chain is
        // complete.
        Add(parent, body.Name, body);
        // The material is set through the generic indexed setter under surface_material, so the
        // body's type must expose a property with that name.
        body.SetIndexed("surface_material", material);
    }

    private static Node Lanes()
    {
        // Wood and metal are each one material instance, shared by every lane part of that kind.
        var wood = new StandardMaterial3D { AlbedoColor = new Color(0.8f, 0.64f, 0.42f) };
        var metal = new StandardMaterial3D { AlbedoColor = new Color(0.3f, 0.3f, 0.33f) };
        var lanesRoot = new SterlingLanes { Name = "SterlingLanes" };
        var lanes = Add(lanesRoot, "Lanes", new Node3D());
        // Pairs sit at X = (pair - 4) * 4.2, so pair 1 is at -12.6, pair 3 at -4.2 and pair 4 at
        // 0.
        for (int pair = 1; pair <= 4; pair++)
        {
            var lanePair = Add(lanes, $"LanePair{pair}", new LanePair(), new Vector3((pair - 4) * 4.2f, 0, 0));
            for (int side = 1; side <= 2; side++)
            {
                // Within a pair, lane 1 sits 2.1 m left of lane 2, so lane 2 of pair 4 lands at
                // world X 0, the line used by the gameplay ball spawn and camera markers.
                var lane = Add(lanePair, $"BowlingLane{side}", new Node3D(), new Vector3(side == 1 ? -2.1f : 0, 0, 0));
                Mesh(lane, "MeshInstance3D", new LaneTop { Name = "LaneTop" }, wood);
                Mesh(lane, "MeshInstance3D", new Approach { Name = "Approach" }, wood);
                Mesh(lane, "MeshInstance3D", new PinDeckTop { Name = "PinDeckTop" }, wood);
                Mesh(lane, "Gutter/Cube", new Gutter { Name = "Gutter" }, metal);
                Mesh(lane, "GutterShort/Cube", new GutterShort { Name = "GutterShort" }, metal);
                Mesh(lane, "ThinLaneSeparator/Cube", new ThinLaneSeparator { Name = "ThinLaneSeparator" }, metal);
                // Only this lane at world X 0 gets a pin setter; the other seven lanes have none.
                if (pair == 4 && side == 2) PinSetterFor(lane);
            }
            // The wide separator and the ball return belong to the pair rather than to either
            // lane.
            Mesh(lanePair, "WideLaneSeparator/Cube", new WideLaneSeparator { Name = "WideLaneSeparator" }, metal);
            var ballReturn = Add(lanePair, "BallReturn", new BallReturn());
            var returnParts = Add(ballReturn, "BallReturn", new Node3D());
            foreach (var part in new[] { "Case", "Rails", "Stand", "Ring" })
                Add(returnParts, part, new MeshInstance3D());
            ballReturn.Material1 = ballReturn.Material2 = ballReturn.Material3 = ballReturn.Material4 = metal;

            // The cover sits at X -1.05, halfway between the pair's lanes at -2.1 and 0, near the
            // far end at Z -18.3.
            var cover = Add(lanePair, "PinSetterCover", new PinSetterCover(), new Vector3(-1.05f, 1.2f, -18.3f));
            Add(cover, "LeftLaneNumber", new Label3D());
            Add(cover, "RightLaneNumber", new Label3D());
            foreach (var light in new[] { "LeftLaneLight", "RightLaneLight" })
            {
                var indicator = Add(cover, light, new RollIndicatorLight());
                Add(indicator, "FirstRollLight", new MeshInstance3D());
                Add(indicator, "SecondRollLight", new MeshInstance3D());
            }
            // The pair number is assigned last, after all of the pair's children have been added.
            lanePair.LanePairNumber = pair;
        }
        return lanesRoot;
    }

    private static void PinSetterFor(Node3D lane)
    {
        // The pin setter sits at Z -18.29, the same Z as the gameplay head-pin marker and the
        // physics tester's pin spawn.
        var pinSetter = Add(lane, "PinSetter", new PinSetter(), new Vector3(0, 0, -18.29f));
        // Nine states are added, each under its own name; no InitialStateName is set here, so
        // StateMachine decides which one runs first.
        var machine = Add(pinSetter, "StateMachine", new StateMachine());
        Add(machine, "IdleState", new PinSetterIdleState());
        Add(machine, "LowerSweeperState", new PinSetterLowerSweeperState());
        Add(machine, "SweepState", new PinSetterSweepState());
        Add(machine, "RaiseSweeperState", new PinSetterRaiseSweeperState());
        Add(machine, "LowerRackState", new PinSetterLowerRackState());
        Add(machine, "GrabPinsState", new PinSetterGrabPinsState());
        Add(machine, "RaiseRackState", new PinSetterRaiseRackState());
        // Only the set-pins state gets exports: the pin scene to spawn and "Pins", a path to the
        // Pins node added below.
        Add(machine, "SetPinsState", new PinSetterSetPinsState { PinScene = Scene(PinPath), PinsContainerPath = "Pins" });
        Add(machine, "LowerRackAndReleaseState", new PinSetterLowerRackAndReleaseState());
        Add(pinSetter, "AnimationPlayer", new AnimationPlayer());
        // The ball detector sits 0.3 m toward the bowler from the head-pin spot; the recycler sits
        // 1.5 m beyond it and 0.5 m lower.
        Add(pinSetter, "BallDetector", new Area3D(), new Vector3(0, 0.1f, 0.3f));
        Add(pinSetter, "Recycler", new Area3D(), new Vector3(0, -0.5f, -1.5f));
        Add(pinSetter, "Pins", new Node3D());
        var rack = Add(pinSetter, "PinSetterRack", new PinSetterRack(), new Vector3(0, 0.6f, 0));
        // This nested add yields rack/PinSetterRack/Rack, with the mesh at the end.
        Add(Add(rack, "PinSetterRack", new Node3D()), "Rack", new MeshInstance3D());
        rack.SurfaceMaterial = new StandardMaterial3D();
        Mesh(pinSetter, "PinSweeper/Paddle", new PinSweeper { Name = "PinSweeper" }, new StandardMaterial3D());
        // PinSpawn1 through PinSpawn10 take PinSpots in order, so PinSpawn1 sits at the pin
        // setter's origin.
        for (int i = 1; i <= 10; i++)
            Add(pinSetter, $"PinSpawn{i}", new Marker3D(), PinSpots[i - 1]);
    }

    private static Node Ball()
    {
        var ball = new BowlingBall { Name = "BowlingBall", BaseMaterial = new StandardMaterial3D() };
        // The "ball" group lets code find the ball by group rather than by node path.
        ball.AddToGroup("ball");
        Add(ball, "Mesh", new MeshInstance3D());
        return ball;
    }

    private static Node Pin()
    {
        var pin = new DynamicBowlingPin { Name = "DynamicBowlingPin" };
        // The physics pin holds the visual BowlingPin, whose mesh is at BowlingPin/Mesh/Pin; the
        // body is white and the stripe red.
        var visual = Add(pin, "BowlingPin", new BowlingPin());
        Add(Add(visual, "Mesh", new Node3D()), "Pin", new MeshInstance3D());
        visual.BodyMaterial = new StandardMaterial3D { AlbedoColor = Colors.White };
        visual.StripeMaterial = new StandardMaterial3D { AlbedoColor = new Color(0.8f, 0.1f, 0.1f) };
        return pin;
    }

    private static Node Gameplay()
    {
        var root = new Node3D { Name = "SterlingGameplay" };
        // The lanes are instanced from the registered LanesPath scene rather than built by calling
        // Lanes directly, and the instance keeps the root name SterlingLanes.
        root.AddChild(Scene(LanesPath).Instantiate());
        Add(root, "GamePlayController", new GamePlayController());

        // The marker is turned toward Z -18 before the rig copies its transform, so the camera
        // starts 1.5 m up at Z 4 with that aim already applied.
        var approachMarker = Add(root, "ApproachCameraMarker", new Marker3D(), new Vector3(0, 1.5f, 4f));
        approachMarker.LookAt(new Vector3(0, 0, -18f));
        Add(root, "BallSpawnPoint", new Marker3D(), new Vector3(0, 0.11f, 1f));
        Add(root, "HeadpinLookAtMarker", new Marker3D(), new Vector3(0, 0.2f, -18.29f));

        var rig = Add(root, "GameplayCameraRig", new CameraController());
        rig.Transform = approachMarker.Transform;
        rig.Camera = Add(rig, "Camera3D", new Camera3D { Current = true });
        // The camera machine starts by name, so its StartState child must keep exactly that name.
        var cameraStates = Add(rig, "StateMachine", new StateMachine { InitialStateName = "StartState" });
        Add(cameraStates, "StartState", new FixedCameraState());
        Add(cameraStates, "FollowBallState", new BallActionCameraState());

        Add(root, "SinglePlayerGameplayOverlay", Overlay());
        Add(root, "PauseMenu", PauseMenu());
        return root;
    }

    private static Node Overlay()
    {
        var overlay = new SinglePlayerGameplayOverlay();
        var overlayRoot = Add(overlay, "OverlayRoot", new Control { Size = new Vector2(1280, 720) });
        // Debug readouts nest as DebugPinSetterState/Margin/VBox, holding five labels followed by
        // a pause button.
        Node vbox = Add(Add(Add(overlayRoot, "DebugPinSetterState", new Container()), "Margin", new Container()), "VBox", new VBoxContainer());
        foreach (var label in new[] { "StateLabel", "FpsLabel", "TravelTimeLabel", "BallSpeedLabel", "BallRotationLabel" })
            Add(vbox, label, new Label());
        Add(vbox, "PauseButton", new Button { Text = "Pause" });

        // Each of the ten frames gets a number label, three roll labels and a total label, under
        // Scoreboard/Frames/FrameN.
        var frames = Add(Add(overlayRoot, "Scoreboard", new Container()), "Frames", new ScoreboardControl());
        for (int i = 1; i <= 10; i++)
        {
            var frame = Add(frames, $"Frame{i}", new VBoxContainer());
            Add(frame, "FrameNumber", new Label());
            var rolls = Add(frame, "Rolls", new HBoxContainer());
            for (int r = 1; r <= 3; r++) Add(rolls, $"Roll{r}", new Label());
            Add(frame, "Total", new Label());
        }

        var popup = Add(overlayRoot, "PinsKnockedDownPopup", new PinsKnockedDownPopup());
        // The popup text sits at Panel/Margin/Label, and HideTimer is one-shot.
        Add(Add(Add(popup, "Panel", new Control()), "Margin", new Container()), "Label", new Label());
        Add(popup, "HideTimer", new Timer { OneShot = true });

        var reactions = Add(overlayRoot, "ShotReactionLayer", new ShotReactionPlayer());
        Add(reactions, "DisplayTimer", new Timer { OneShot = true });
        // Each reaction list holds a single scene that builds a Label with fixed text, so every
        // kind of reaction has exactly one option.
        PackedScene[] Reaction(string name, string text) => [new PackedScene(() => new Label { Name = name, Text = text })];
        reactions.StrikeReactionScenes = Reaction("StrikeReaction", "STRIKE!");
        reactions.SpareReactionScenes = Reaction("SpareReaction", "SPARE!");
        reactions.GutterReactionScenes = Reaction("GutterReaction", "Gutter ball");
        reactions.DoubleGutterReactionScenes = Reaction("DoubleGutterReaction", "Double gutter");
        reactions.TurkeyReactionScenes = Reaction("TurkeyReaction", "TURKEY!");
        reactions.FourBaggerReactionScenes = Reaction("FourBaggerReaction", "FOUR-BAGGER!");
        reactions.SevenTenSplitReactionScenes = Reaction("SevenTenSplitReaction", "7-10 split");
        reactions.LastFrameStrikeReactionScenes = Reaction("LastFrameStrikeReaction", "Tenth-frame strike!");
        reactions.LastFrameSpareReactionScenes = Reaction("LastFrameSpareReaction", "Tenth-frame spare!");
        reactions.OtherReactionScenes = Reaction("OtherReaction", "Nice shot");
        return overlay;
    }

    private static Node PauseMenu()
    {
        var menu = new PauseMenu();
        var box = Add(Add(menu, "Panel", new Control()), "VBoxContainer", new VBoxContainer());
        // Each button's Pressed signal is connected to the menu by method name, so PauseMenu needs
        // methods with exactly these names.
        foreach (var (name, text, method) in new[] { ("BackButton", "Back", "OnBackPressed"), ("SettingsButton", "Settings", "OnSettingsPressed"), ("ExitButton", "Exit", "OnExitPressed") })
            Add(box, name, new Button { Text = text }).Connect(BaseButton.SignalName.Pressed, new Callable(menu, method));
        return menu;
    }

    private static Node PhysicsTester()
    {
        var tester = new PhysicsTester2 { Name = "PhysicsTester2" };
        // The tester's pin spawn uses the same Z -18.29 and the same ten PinSpots as the pin
        // setter, with children named Pin1 to Pin10.
        var spawn = Add(tester, "PinSpawn", new Node3D(), new Vector3(0, 0, -18.29f));
        for (int i = 0; i < PinSpots.Length; i++)
            Add(spawn, $"Pin{i + 1}", new Marker3D(), PinSpots[i]);
        // The ball spawn matches the gameplay spawn at Z 1, and the target sits over the head-pin
        // spot; both are 0.11 m up.
        Add(tester, "BallSpawn", new Marker3D(), new Vector3(0, 0.11f, 1f));
        Add(tester, "BallTarget", new Marker3D(), new Vector3(0, 0.11f, -18.29f));
        return tester;
    }
}
