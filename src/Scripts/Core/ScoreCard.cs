/*
 * Scores a ten-pin bowling game. Each FrameScore holds up to three nullable rolls, and ScoreCard
 * keeps ten of them. RecordRoll clamps pins into each frame. FrameTotal computes a frame's value,
 * with strike and spare bonuses read through RollPins from later frames. RunningTotalThroughFrame
 * sums those values and gives null as soon as any frame total is null.
 */
using System;

namespace Bowling.Scripts.Core;

public class FrameScore
{
    public int? Roll1 { get; set; }
    public int? Roll2 { get; set; }
    public int? Roll3 { get; set; }

    public bool IsStrike => Roll1 == 10;
    /// <summary>
    /// Missing rolls count as 0, so 4 then 6 is a spare, while 4 with no second roll is not.
    /// </summary>
    public bool IsSpare => !IsStrike && (Roll1.GetValueOrDefault() + Roll2.GetValueOrDefault()) == 10;
    /// <summary>
    /// Completeness rule for frames 1 to 9: a strike ends the frame, otherwise two rolls are
    /// needed.
    /// </summary>
    public bool IsComplete => Roll1 != null && (Roll1 == 10 || Roll2 != null);
    /// <summary>
    /// A tenth-frame strike or spare needs a third roll; an open tenth frame ends after two.
    /// </summary>
    public bool IsTenthFrameComplete =>
        Roll1 != null
        && (Roll1 == 10
            ? Roll2 != null && Roll3 != null
            : Roll2 != null
              && ((Roll1.GetValueOrDefault() + Roll2.GetValueOrDefault()) == 10 ? Roll3 != null : true));
}

public class ScoreCard
{
    /// <summary>
    /// Array index 0 to 9 holds frames 1 to 10.
    /// </summary>
    private readonly FrameScore[] _frames = new FrameScore[10];

    public ScoreCard()
    {
        for (int i = 0; i < 10; i++)
            _frames[i] = new FrameScore();
    }

    public FrameScore? Frame(int oneBasedIndex)
    {
        if (oneBasedIndex < 1 || oneBasedIndex > 10) return null;
        return _frames[oneBasedIndex - 1];
    }

    /// <summary>
    /// Returns 0 for an unrecorded roll, an out-of-range frame or a roll number other than 1 to 3,
    /// so bonuses read as 0 until those rolls are recorded.
    /// </summary>
    public int RollPins(int frameIndex1Based, int rollNumber)
    {
        var f = Frame(frameIndex1Based);
        if (f == null) return 0;

        return rollNumber switch
        {
            1 => f.Roll1 ?? 0,
            2 => f.Roll2 ?? 0,
            3 => f.Roll3 ?? 0,
            _ => 0
        };
    }

    /// <summary>
    /// Returns this frame's own value, not a cumulative one; null means the frame itself is not
    /// finished.
    /// </summary>
    public int? FrameTotal(int oneBasedIndex)
    {
        if (oneBasedIndex < 1 || oneBasedIndex > 10) return null;

        var f = _frames[oneBasedIndex - 1];
        int r1 = f.Roll1 ?? 0;
        int r2 = f.Roll2 ?? 0;
        int r3 = f.Roll3 ?? 0;

        if (oneBasedIndex <= 9)
        {
            if (!f.IsComplete) return null;

            if (f.IsStrike)
            {
                int next1 = RollPins(oneBasedIndex + 1, 1);
                // For a strike in frame 9 both bonus rolls come from frame 10, e.g. X then
                // 10th-frame 7 and 2 gives 19.
                int next2 = oneBasedIndex + 1 <= 9 ? RollPins(oneBasedIndex + 1, 2) : RollPins(10, 2);
                // Two strikes in a row take the second bonus from the frame after next, e.g. X, X,
                // 7 gives the first frame 27.
                if (f.IsStrike && oneBasedIndex + 1 <= 9 && Frame(oneBasedIndex + 1)!.IsStrike)
                    next2 = RollPins(oneBasedIndex + 2, 1);
                return 10 + next1 + next2;
            }

            if (f.IsSpare)
            {
                // e.g. 4 and 6, then 3 next frame, gives 13.
                return 10 + RollPins(oneBasedIndex + 1, 1);
            }

            return r1 + r2;
        }

        // 10th frame.
        if (f.Roll1 is null) return null;

        // A tenth-frame total is the plain sum of its rolls, e.g. X, X, X gives 30.
        if (f.Roll1.GetValueOrDefault() == 10)
        {
            if (f.Roll2 is null || f.Roll3 is null) return null;
            return r1 + r2 + r3;
        }

        if (f.Roll2 is null) return null;

        if ((r1 + r2) == 10)
        {
            if (f.Roll3 is null) return null;
            return r1 + r2 + r3;
        }

        return r1 + r2;
    }

    public int? RunningTotalThroughFrame(int oneBasedIndex)
    {
        // An index below 1 skips the loop and returns 0; an index above 10 reaches FrameTotal(11),
        // which returns null.
        int? sum = 0;
        for (int i = 1; i <= oneBasedIndex; i++)
        {
            var frame = FrameTotal(i);
            if (frame is null) return null;
            sum += frame.Value;
        }
        return sum;
    }

    public int? TotalScore => RunningTotalThroughFrame(10);

    /// <summary>
    /// An out-of-range frame or an unknown roll number is ignored; existing rolls are overwritten,
    /// not added to.
    /// </summary>
    public void RecordRoll(int frame1Based, int rollNumber, int pins)
    {
        if (frame1Based < 1 || frame1Based > 10) return;
        var f = _frames[frame1Based - 1];

        switch (rollNumber)
        {
            case 1:
                f.Roll1 = Math.Clamp(pins, 0, 10);
                break;
            case 2:
                // The second roll is capped at the pins left standing, e.g. 7 then 5 records 3;
                // after a tenth-frame strike the rack is full again.
                f.Roll2 = Math.Clamp(pins, 0, frame1Based == 10 && f.IsStrike ? 10 : 10 - (f.Roll1 ?? 0));
                break;
            case 3:
                // A third roll is stored only in the tenth frame.
                if (frame1Based == 10)
                    f.Roll3 = Math.Clamp(pins, 0, 10);
                break;
        }
    }
}

public static class Version
{
    public const string Number = "0.0.24";
    /// <summary>
    /// Prefixes Number with a lowercase v.
    /// </summary>
    public static string Full => $"v{Number}";
}
