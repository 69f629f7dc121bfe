using Bowling.Scripts.Core;
using Godot;

namespace Bowling.Scripts.UI;

/// <summary>
/// Standard 10-frame scoreboard. Each frame has a FrameNumber label, a Rolls row holding
/// Roll1, Roll2 and Roll3 (Roll3 is only shown on the 10th frame), and a Total label.
/// Refresh fills everything from a ScoreCard; a null card wipes it back to blank.
/// </summary>
public partial class ScoreboardControl : HBoxContainer
{
    // Per-frame UI refs, indexed 0-9 for frames 1-10.
    private FrameUi[]? _frames;

    public override void _Ready()
    {
        _frames = new FrameUi[10];
        for (int i = 1; i <= 10; i++)
        {
            var frame = GetNodeOrNull<VBoxContainer>($"Frame{i}");
            // A missing frame node leaves a null slot, and a missing label stays null; Refresh
            // skips both.
            if (frame == null) continue;
            var number = frame.GetNodeOrNull<Label>("FrameNumber");
            var rolls = frame.GetNodeOrNull<HBoxContainer>("Rolls");
            var roll1 = rolls?.GetNodeOrNull<Label>("Roll1");
            var roll2 = rolls?.GetNodeOrNull<Label>("Roll2");
            var roll3 = rolls?.GetNodeOrNull<Label>("Roll3");
            var total = frame.GetNodeOrNull<Label>("Total");
            _frames[i - 1] = new FrameUi
            {
                FrameNumber = number,
                Roll1 = roll1,
                Roll2 = roll2,
                Roll3 = roll3,
                Total = total
            };
        }
    }

    /// Fills the scoreboard in from the ScoreCard: every cell gets its mark (X / / / number, or
    /// empty where nothing's been rolled) and running total. In frames 1-9 Roll1's cell holds the
    /// frame's first roll and Roll2's cell holds the second roll ("/" when it completes a spare,
    /// or "X" for a strike), and Roll3 stays hidden. Roll3's cell shows the 10th frame's third
    /// roll when there is one. A null card clears everything.
    public void Refresh(ScoreCard? card)
    {
        // _Ready has not run yet, so there are no cells to fill.
        if (_frames == null) return;
        if (card == null)
        {
            // Clear blanks text only, so Roll3 keeps whatever visibility the last refresh gave it.
            foreach (var ui in _frames) ui?.Clear();
            return;
        }
        for (int frameNumber = 1; frameNumber <= 10; frameNumber++)
        {
            var ui = _frames[frameNumber - 1];
            if (ui == null) continue;

            // A null frame score blanks the roll cells, but the frame number and total are still
            // set.
            var fs = card.Frame(frameNumber);
            if (ui.FrameNumber != null)
                ui.FrameNumber.Text = frameNumber.ToString();

            if (frameNumber <= 9)
            {
                // First roll + second roll cells (a strike shows its X in Roll2, away from the
                // first roll). Roll3 stays hidden and blank here.
                string first = "";
                string second = "";
                if (fs != null)
                {
                    if (fs.IsStrike)
                    {
                        first = "";
                        // In frames 1-9 a strike's X goes in Roll2 with Roll1 left blank, so a
                        // first-ball 10 shows "" and "X".
                        second = "X"; // move the X to Roll2
                    }
                    else
                    {
                        if (fs.Roll1.HasValue) first = fs.Roll1.Value.ToString();
                        // The spare check comes before the raw count, so 3 then 7 shows "/" and
                        // not "7".
                        if (fs.IsSpare) second = "/";
                        else if (fs.Roll2.HasValue) second = fs.Roll2.Value.ToString();
                    }
                }
                if (ui.Roll1 != null) ui.Roll1.Text = first;
                if (ui.Roll2 != null) ui.Roll2.Text = second;
                if (ui.Roll3 != null)
                {
                    // Roll3 is blanked as well as hidden, so no old text remains if it is shown
                    // again.
                    ui.Roll3.Visible = false;
                    ui.Roll3.Text = "";
                }
            }
            else
            {
                // 10th frame: a strike shows moving right across the cells — X in Roll1, second
                // roll (X or number) in Roll2, third roll (X or number) in Roll3. A spare shows
                // the first roll in Roll1, "/" in Roll2, third roll (X or number) in Roll3. An
                // open frame just shows its rolls left to right (Roll3 only if the frame has one).
                string first = "";
                string second = "";
                string third = "";
                if (fs != null)
                {
                    int? r1 = fs.Roll1, r2 = fs.Roll2, r3 = fs.Roll3;
                    if (r1.HasValue) first = r1.Value == 10 ? "X" : r1.Value.ToString();
                    if (r2.HasValue)
                    {
                        // After a first-ball strike the pins are reset, so the second ball gets
                        // its own X or count and no spare test; 10, 10, 4 shows "X", "X", "4". A
                        // missing first roll counts as 0 here.
                        if (r1.GetValueOrDefault() == 10)
                            second = r2.Value == 10 ? "X" : r2.Value.ToString();
                        else if (r1.GetValueOrDefault() + r2.GetValueOrDefault() == 10)
                            second = "/";
                        else
                            second = r2.Value.ToString();
                    }
                    if (r3.HasValue) third = r3.Value == 10 ? "X" : r3.Value.ToString();
                }
                if (ui.Roll1 != null) ui.Roll1.Text = first;
                if (ui.Roll2 != null) ui.Roll2.Text = second;
                if (ui.Roll3 != null)
                {
                    // Roll3 is shown on the 10th frame even while empty, so the third box is there
                    // before any third roll.
                    ui.Roll3.Visible = true;
                    ui.Roll3.Text = third;
                }
            }

            var total = card.RunningTotalThroughFrame(frameNumber);
            // A null running total leaves the cell blank rather than showing 0.
            if (ui.Total != null) ui.Total.Text = total.HasValue ? total.Value.ToString() : "";
        }
    }

    // Internal: per-frame UI refs in a small class so we don't need a dictionary lookup.
    private sealed class FrameUi
    {
        public Label? FrameNumber { get; set; }
        public Label? Roll1 { get; set; }
        public Label? Roll2 { get; set; }
        public Label? Roll3 { get; set; }
        public Label? Total { get; set; }

        /// Resets the frame to blank.
        public void Clear()
        {
            if (FrameNumber != null) FrameNumber.Text = "";
            if (Roll1 != null) Roll1.Text = "";
            if (Roll2 != null) Roll2.Text = "";
            if (Roll3 != null) Roll3.Text = "";
            if (Total != null) Total.Text = "";
        }
    }
}
