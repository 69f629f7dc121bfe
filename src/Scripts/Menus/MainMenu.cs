/*
 * Wires the main menu's six buttons to handlers when the node becomes ready. The two play handlers
 * store a session config in Globals.PendingSession, then ask the scene manager to fade to that
 * config's alley scene. The config must be set first, because the scene path is read from it.
 * Leaderboards, Build-A-Ball and Settings only log, and Exit quits the tree.
 */
using Godot;
using System;
using Bowling.Scripts.Core;

namespace Bowling.Scripts.Menus;

public partial class MainMenu : Node
{
    /// <summary>
    /// Every button lookup in _Ready appends a node name to this path, so moving the VBoxContainer
    /// in the scene breaks all six lookups.
    /// </summary>
    private const string MenuRootPath =
        "MenuLayer/MenuRoot/CenterContainer/MenuPanel/MarginContainer/VBoxContainer";

    public override void _Ready()
    {
        GetNode<Button>(
            $"{MenuRootPath}/SingleGameButton"
        ).Pressed += OnSingleGamePressed;

        GetNode<Button>(
            $"{MenuRootPath}/TournamentButton"
        ).Pressed += OnTournamentPressed;

        GetNode<Button>(
            $"{MenuRootPath}/LeaderboardsButton"
        ).Pressed += OnLeaderboardsPressed;

        GetNode<Button>(
            $"{MenuRootPath}/BuildABallButton"
        ).Pressed += OnBuildABallPressed;

        GetNode<Button>(
            $"{MenuRootPath}/SettingsButton"
        ).Pressed += OnSettingsPressed;

        GetNode<Button>(
            $"{MenuRootPath}/ExitButton"
        ).Pressed += OnExitPressed;
    }

    private void OnSingleGamePressed()
    {
        Logger.Debug("MainMenu: Single Game selected");

        // The session goes into Globals, not onto this node, and its AlleyScenePath supplies the
        // destination of the change below.
        Globals.PendingSession =
            GameSessionConfig.SinglePlayer();

        // With no SceneManager instance, the ?. skips the change, leaving the session set while
        // the menu stays shown.
        SceneManager.Instance?.ChangeScene(
            Globals.PendingSession.AlleyScenePath,
            fadeOut: true
        );
    }

    private void OnTournamentPressed()
    {
        Logger.Debug("MainMenu: Tournament selected");

        // Tournament mode here is two players.
        Globals.PendingSession =
            GameSessionConfig.Tournament(
                singlePlayer: false
            );

        SceneManager.Instance?.ChangeScene(
            Globals.PendingSession.AlleyScenePath,
            fadeOut: true
        );
    }

    private void OnLeaderboardsPressed()
    {
        Logger.Debug("MainMenu: Leaderboards selected");
    }

    private void OnBuildABallPressed()
    {
        Logger.Debug("MainMenu: Build-A-Ball selected");
    }

    private void OnSettingsPressed()
    {
        Logger.Debug("MainMenu: Settings selected");
    }

    private void OnExitPressed()
    {
        Logger.Debug("MainMenu: Exit selected");
        // Ends the application through the scene tree.
        GetTree().Quit();
    }
}
