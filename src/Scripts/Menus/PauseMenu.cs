/*
 * A pause overlay that pauses the scene tree when shown and unpauses it when hidden. It keeps a
 * static reference to the instance that was last ready. Its ProcessMode is Always, so its input
 * handler still runs while the tree is paused. Exit hides and unpauses before returning to the
 * main menu.
 */
using Godot;
using Bowling.Scripts.Core;

namespace Bowling.Scripts.Menus;

public partial class PauseMenu : CanvasLayer
{
    public static PauseMenu Instance { get; private set; }

    public override void _Ready()
    {
        Instance = this;
        // Without this the overlay would pause along with the tree and could never receive the
        // input that closes it.
        ProcessMode = ProcessModeEnum.Always;
        // Starting hidden also clears any pause left on the tree.
        HideMenu();
        AddToGroup("PauseMenu");
    }

    public override void _Input(InputEvent evt)
    {
        if (evt.IsActionPressed("gameplay_pause") ||
            evt.IsActionPressed("ui_cancel"))
        {
            // While hidden, the event is neither acted on nor marked handled here.
            if (Visible)
            {
                OnBackPressed();
                GetViewport().SetInputAsHandled();
            }
        }
    }

    public void ShowMenu()
    {
        Visible = true;
        GetTree().Paused = true;
    }

    public void HideMenu()
    {
        Visible = false;
        GetTree().Paused = false;
    }

    private void OnBackPressed()
    {
        Logger.Debug("PauseMenu: Back selected");
        HideMenu();
    }

    private void OnSettingsPressed()
    {
        Logger.Debug("PauseMenu: Settings selected");
    }

    private void OnExitPressed()
    {
        Logger.Debug("PauseMenu: Exit selected");

        // Unpausing first keeps the tree from staying paused into the main menu.
        HideMenu();

        SceneManager.Instance?.ChangeScene(
            "res://scenes/menus/MainMenu.tscn",
            fadeOut: true
        );
    }
}
