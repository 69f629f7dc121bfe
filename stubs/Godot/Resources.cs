// Stand-in for Godot's resources and file access: resources come from what the host registers by
// res:// path; res:// and user:// map to folders on disk.
using System.Text.RegularExpressions;

namespace Godot;

public class Resource : GodotObject
{
    public string ResourcePath { get; set; } = "";

    public Resource Duplicate(bool subresources = false)
    {
        var copy = (Resource)MemberwiseClone();
        copy.ResourcePath = "";
        return copy;
    }
}

public class Texture2D : Resource { }
public class Material : Resource { }

public class StandardMaterial3D : Material
{
    public Color AlbedoColor { get; set; } = Colors.White;
    public Texture2D AlbedoTexture { get; set; }
}

/// <summary>A scene: here a function that builds the node tree the .tscn file would hold.</summary>
public class PackedScene : Resource
{
    private readonly Func<Node> _build;

    public PackedScene(Func<Node> build) => _build = build;

    public Node Instantiate() => _build();

    public T Instantiate<T>() where T : class => (T)(object)Instantiate();
}

public static class ResourceLoader
{
    public enum CacheMode { Reuse = 1 }
    public enum ThreadLoadStatus { InvalidResource = 0, InProgress = 1, Loaded = 3 }

    private static readonly Dictionary<string, Resource> Registered = new();
    private static readonly HashSet<string> Requested = new();

    /// <summary>Makes a resource loadable by path (what the project's files would hold).</summary>
    public static void Register(string path, Resource resource)
    {
        resource.ResourcePath = path;
        Registered[path] = resource;
    }

    public static T Load<T>(string path, string typeHint = null, CacheMode cacheMode = CacheMode.Reuse) where T : class
    {
        if (Registered.TryGetValue(path, out var resource)) return resource as T;
        GD.PushError($"Resource file not found: {path}");
        return null;
    }

    public static Error LoadThreadedRequest(string path, string typeHint = "", bool useSubThreads = false, CacheMode cacheMode = CacheMode.Reuse)
    {
        if (!Registered.ContainsKey(path)) return Error.FileNotFound;
        Requested.Add(path);
        return Error.Ok;
    }

    public static ThreadLoadStatus LoadThreadedGetStatus(string path) =>
        Requested.Contains(path) ? ThreadLoadStatus.Loaded : ThreadLoadStatus.InvalidResource;

    public static Resource LoadThreadedGet(string path)
    {
        Requested.Remove(path);
        return Registered.GetValueOrDefault(path);
    }
}

public static class ProjectSettings
{
    /// <summary>Folder that res:// names (the Godot project folder).</summary>
    public static string ResourceDir { get; set; } = ".";
    /// <summary>Folder that user:// names.</summary>
    public static string UserDataDir { get; set; } = ".";

    public static string GlobalizePath(string path)
    {
        if (path.StartsWith("res://")) return Path.Combine(ResourceDir, path[6..]);
        if (path.StartsWith("user://")) return Path.Combine(UserDataDir, path[7..]);
        return path;
    }
}

public sealed class DirAccess : GodotObject
{
    private readonly string[] _entries;
    private readonly string _path;
    private int _next = -1;
    private bool _currentIsDir;

    private DirAccess(string path)
    {
        _path = path;
        _entries = Directory.GetFileSystemEntries(path).Select(Path.GetFileName).Order().ToArray();
    }

    public static DirAccess Open(string path)
    {
        var global = ProjectSettings.GlobalizePath(path);
        return Directory.Exists(global) ? new DirAccess(global) : null;
    }

    public Error ListDirBegin()
    {
        _next = 0;
        return Error.Ok;
    }

    public string GetNext()
    {
        if (_next < 0 || _next >= _entries.Length) return "";
        var name = _entries[_next++];
        _currentIsDir = Directory.Exists(Path.Combine(_path, name));
        return name;
    }

    public bool CurrentIsDir() => _currentIsDir;
    public void ListDirEnd() => _next = -1;
}

public static partial class GD
{
    private static readonly Random Rng = new();

    public static T Load<T>(string path) where T : class => ResourceLoader.Load<T>(path);
    public static uint Randi() => (uint)Rng.NextInt64(0, uint.MaxValue + 1L);

    /// <summary>Prints with the BBCode tags taken out (a terminal shows no colors here).</summary>
    public static void PrintRich(params object[] what) =>
        Console.WriteLine(BbCode().Replace(string.Concat(what), ""));

    public static void PushWarning(params object[] what) => Console.Error.WriteLine("WARNING: " + string.Concat(what));
    public static void PushError(params object[] what) => Console.Error.WriteLine("ERROR: " + string.Concat(what));

    [GeneratedRegex(@"\[/?(color|b|i|u)(=[^\]]*)?\]")]
    private static partial Regex BbCode();
}

/// <summary>The engine clock: it runs with the frames the host steps, not with the wall clock.</summary>
public static class Time
{
    private static double _seconds;

    internal static void Reset() => _seconds = 0;
    internal static void Advance(double delta) => _seconds += delta;

    public static ulong GetTicksMsec() => (ulong)(_seconds * 1000);
    public static ulong GetTicksUsec() => (ulong)(_seconds * 1_000_000);
}

public static class Engine
{
    /// <summary>The host runs 60 frames a second.</summary>
    public static double GetFramesPerSecond() => 60;
}
