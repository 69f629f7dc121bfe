/*
 * Shows a randomly chosen scene for a shot outcome as a child of this control, then clears it
 * after a set time. ShowReaction maps the condition to one of the exported scene arrays, removes
 * any reaction already on screen, instantiates a random entry and makes the control visible. The
 * optional "DisplayTimer" child is wired in _Ready so its timeout calls ClearCurrentReaction,
 * which frees the instance and hides the control. Only one reaction is tracked at a time.
 */
using Godot;
using Bowling.Scripts.Core;

namespace Bowling.Scripts.UI
{
    public partial class ShotReactionPlayer : Control
    {
        [Export] public PackedScene[] StrikeReactionScenes { get; set; }
        [Export] public PackedScene[] SpareReactionScenes { get; set; }
        [Export] public PackedScene[] GutterReactionScenes { get; set; }
        [Export] public PackedScene[] DoubleGutterReactionScenes { get; set; }
        [Export] public PackedScene[] TurkeyReactionScenes { get; set; }
        [Export] public PackedScene[] FourBaggerReactionScenes { get; set; }
        [Export] public PackedScene[] SevenTenSplitReactionScenes { get; set; }
        [Export] public PackedScene[] LastFrameStrikeReactionScenes { get; set; }
        [Export] public PackedScene[] LastFrameSpareReactionScenes { get; set; }
        [Export] public PackedScene[] OtherReactionScenes { get; set; }

        /// <summary>
        /// At zero or below the timer is not started, so a reaction stays until the next one
        /// replaces it.
        /// </summary>
        [Export] public float DisplayDurationSeconds { get; set; } = 3.0f;

        private Timer _displayTimer;
        private Node _currentReaction;

        public override void _Ready()
        {
            // Without this child, reactions are never cleared automatically.
            _displayTimer = GetNodeOrNull<Timer>("DisplayTimer");
            if (_displayTimer != null)
            {
                _displayTimer.Timeout += OnDisplayTimerTimeout;
            }

            // Ensure MouseFilter is correct so we can pass right through
            MouseFilter = MouseFilterEnum.Ignore;
            Visible = false;
        }

        public void ShowReaction(ShotCondition condition)
        {
            // None returns before anything is cleared, so a reaction already shown stays visible.
            if (condition == ShotCondition.None) return;

            var scenes = GetScenesForCondition(condition);
            // An empty or unset array also leaves the current reaction in place.
            if (scenes == null || scenes.Length == 0) return;

            ClearCurrentReaction();

            // Randi gives an unsigned value; the modulo keeps it within 0 to Length-1, e.g. 7 % 3
            // = 1.
            int index = (int)(GD.Randi() % scenes.Length);
            PackedScene chosen = scenes[index];
            // A null slot leaves the control hidden, since the previous reaction was already
            // cleared.
            if (chosen == null) return;

            var instance = chosen.Instantiate();
            AddChild(instance);
            _currentReaction = instance;

            Visible = true;

            if (_displayTimer != null && DisplayDurationSeconds > 0)
            {
                // Stopping first restarts the countdown, so each new reaction gets the full
                // duration.
                _displayTimer.Stop();
                _displayTimer.WaitTime = DisplayDurationSeconds;
                _displayTimer.Start();
            }
        }

        private PackedScene[] GetScenesForCondition(ShotCondition condition)
        {
            switch (condition)
            {
                case ShotCondition.Strike: return StrikeReactionScenes;
                case ShotCondition.Spare: return SpareReactionScenes;
                case ShotCondition.Gutter: return GutterReactionScenes;
                case ShotCondition.DoubleGutter: return DoubleGutterReactionScenes;
                case ShotCondition.Turkey: return TurkeyReactionScenes;
                case ShotCondition.FourBagger: return FourBaggerReactionScenes;
                case ShotCondition.SevenTenSplit: return SevenTenSplitReactionScenes;
                case ShotCondition.LastFrameStrike: return LastFrameStrikeReactionScenes;
                case ShotCondition.LastFrameSpare: return LastFrameSpareReactionScenes;
                default: return OtherReactionScenes;
            }
        }

        private void ClearCurrentReaction()
        {
            if (_currentReaction != null)
            {
                // RemoveChild detaches the node at once; QueueFree deletes it once the frame ends.
                RemoveChild(_currentReaction);
                _currentReaction.QueueFree();
                _currentReaction = null;
            }
            Visible = false;
            _displayTimer?.Stop();
        }

        private void OnDisplayTimerTimeout()
        {
            ClearCurrentReaction();
        }
    }
}
