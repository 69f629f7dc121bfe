/*
 * Handles main-menu button presses. Both game modes store a session config in
 * Globals.PendingSession, then ask the SceneManager to load that config's alley scene; Exit quits
 * the scene tree, and the other buttons only log.
 */
using Godot;
using Bowling.Scripts.Core;

namespace Bowling.Scripts.Menus.BallBuilder;

public partial class BallBuilder : Node
{
    private void OnSingleGamePressed()
    {
        Core.Logger.Debug("MainMenu: Single Game selected");

        // Build a single-player GameSessionConfig and stash it for the alley scene.
        Globals.PendingSession = Core.GameSessionConfig.SinglePlayer();

        // Go straight to the alley scene.
        Core.SceneManager.Instance?.ChangeScene(
            Globals.PendingSession.AlleyScenePath);
    }

    private void OnTournamentPressed()
    {
        Core.Logger.Debug("MainMenu: Tournament selected");

        var config = Core.GameSessionConfig.Tournament(singlePlayer: true);
        // The config must be stored before the scene change so the alley scene can read it once
        // loaded.
        Globals.PendingSession = config;

        // If no SceneManager instance exists, the scene does not change, but PendingSession stays
        // set.
        Core.SceneManager.Instance?.ChangeScene(
            Globals.PendingSession.AlleyScenePath);
    }

    private void OnLeaderboardsPressed()
    {
        Core.Logger.Debug("MainMenu: Leaderboards selected");
    }

    private void OnBuildABallPressed()
    {
        Core.Logger.Debug("MainMenu: Build-A-Ball selected");
    }

    private void OnSettingsPressed()
    {
        Core.Logger.Debug("MainMenu: Settings selected");
    }

    private void OnExitPressed()
    {
        Core.Logger.Debug("MainMenu: Exit selected");
        GetTree().Quit();
    }
}
