// Starts the 3D alley game on the stand-in engine and reads the host's commands, one per line, from
// standard input. Optional: --scene res://... to run another scene first (as the engine's own
// command line allows), e.g. the physics tester.
using System;
using System.IO;
using Alley3D;

string startup = Scenes.IntroPath;
for (int i = 0; i < args.Length - 1; i++)
    if (args[i] == "--scene") startup = args[i + 1];

string projectDir = AlleyHost.ProjectDirAbove(AppContext.BaseDirectory);
if (projectDir == null)
{
    Console.Error.WriteLine("src/Scripts/project.godot not found above " + AppContext.BaseDirectory);
    return 1;
}
string dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME") is { Length: > 0 } xdg
    ? xdg
    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");

var host = new AlleyHost(projectDir, Path.Combine(dataHome, "godot", "app_userdata", "Bowling Alley"), startup);
string line;
while ((line = Console.ReadLine()) != null)
{
    string output = host.Run(line);
    if (output.Length > 0) Console.WriteLine(output);
    if (host.Tree.QuitRequested) break;
}
return host.Tree.ExitCode;
