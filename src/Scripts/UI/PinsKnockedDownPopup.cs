/*
 * Shows a pin count in a popup that starts hidden and hides itself after AutoHideSeconds through a
 * child timer, or at once through HidePopup.
 */
using Godot;

namespace Bowling.Scripts.UI;

public partial class PinsKnockedDownPopup : Control
{
    [Export] public float AutoHideSeconds { get; set; } = 2f;

    private Label _label;
    private Timer _hideTimer;

    public override void _Ready()
    {
        // Missing child nodes leave their fields null, and the steps that use them are then
        // skipped.
        _label = GetNodeOrNull<Label>("Panel/Margin/Label");
        _hideTimer = GetNodeOrNull<Timer>("HideTimer");

        if (_hideTimer != null)
        {
            _hideTimer.Timeout += OnHideTimerTimeout;
        }

        Visible = false;
    }

    public void ShowPins(int pinsKnockedDown)
    {
        if (_label != null)
        {
            _label.Text = pinsKnockedDown == 0 ? "0" : $"{pinsKnockedDown}";
        }

        Visible = true;

        // With AutoHideSeconds at zero or below, the popup stays shown until HidePopup is called.
        if (_hideTimer != null && AutoHideSeconds > 0f)
        {
            // Stopping first restarts the countdown, so each repeated call gets the full delay.
            _hideTimer.Stop();
            _hideTimer.WaitTime = AutoHideSeconds;
            _hideTimer.Start();
        }
    }

    public void HidePopup()
    {
        Visible = false;
        _hideTimer?.Stop();
    }

    private void OnHideTimerTimeout()
    {
        Visible = false;
    }
}
