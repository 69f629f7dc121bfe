/*
 * Holds match settings, stored as JSON in a per-user local folder. Clamp normalizes the player
 * count, the length of the player list, names and ball weights. It runs on load and before save,
 * so the engine gets consistent values either way.
 */
using System.Text.Json;

namespace Bowling.Game.Settings;

public sealed class GameSettings
{
    public const int MinPlayers = 1;
    public const int MaxPlayers = 12;
    public const string FileName = "bowling_settings.json";

    public int PlayerCount { get; set; } = 1;
    public List<PlayerProfile> Players { get; set; } = new();
    public bool SoundEnabled { get; set; } = true;
    public bool HapticsEnabled { get; set; } = true;

    public void Clamp()
    {
        PlayerCount = Math.Clamp(PlayerCount, MinPlayers, MaxPlayers);
        // Covers JSON that sets the list to null.
        Players ??= new List<PlayerProfile>();
        while (Players.Count < PlayerCount)
            Players.Add(new PlayerProfile { Name = $"Player {Players.Count + 1}" });
        if (Players.Count > PlayerCount)
            Players.RemoveRange(PlayerCount, Players.Count - PlayerCount);
        for (int i = 0; i < Players.Count; i++)
        {
            var p = Players[i];
            // A blank name becomes "Player N"; every name is trimmed and cut to 16 characters.
            if (string.IsNullOrWhiteSpace(p.Name)) p.Name = $"Player {i + 1}";
            p.Name = p.Name.Trim();
            if (p.Name.Length > 16) p.Name = p.Name[..16];
            // Ball weight is kept between 6 and 16 lb.
            p.BallWeightLbs = Math.Clamp(p.BallWeightLbs, 6, 16);
        }
    }

    /// <summary>
    /// Property names are matched case-insensitively when loading.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true, PropertyNameCaseInsensitive = true };

    /// <summary>
    /// A missing file, JSON that deserializes to null, or any exception while loading yields
    /// default settings.
    /// </summary>
    public static GameSettings Load(string directory)
    {
        try
        {
            string path = Path.Combine(directory, FileName);
            if (!File.Exists(path)) return new GameSettings();
            var json = File.ReadAllText(path);
            var s = JsonSerializer.Deserialize<GameSettings>(json, JsonOptions);
            if (s == null) return new GameSettings();
            s.Clamp();
            return s;
        }
        catch { return new GameSettings(); }
    }

    /// <summary>
    /// Clamps first and creates the folder if needed; write errors are not caught here.
    /// </summary>
    public void Save(string directory)
    {
        Clamp();
        Directory.CreateDirectory(directory);
        string path = Path.Combine(directory, FileName);
        File.WriteAllText(path, JsonSerializer.Serialize(this, JsonOptions));
    }

    public static string DefaultDirectory() =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Bowling");
}

public sealed class PlayerProfile
{
    public string Name { get; set; } = "Player 1";
    public int BallWeightLbs { get; set; } = 14;
}
