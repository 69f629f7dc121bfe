/*
 * Tracks one frame's rolls and works out everything else from them on demand: whether the first
 * ball was a strike, whether the frame is a spare, open or complete, how many pins stand for the
 * next ball, whether that ball gets a fresh rack, and the mark each ball shows. Nothing is cached,
 * so every property reflects Rolls as it stands at that moment. Callers append to Rolls and then
 * read the results. The tenth frame takes separate branches because a strike or spare there earns
 * extra balls.
 */
using Bowling.Game.Physics;

namespace Bowling.Game.Rules;

/// <summary>
/// Per-frame state for one player: the rolls taken, completion, pins standing for
/// the next ball and the score-sheet mark of each ball.
/// </summary>
public sealed class FrameRecord
{
    public int Number { get; }
    public List<RollRecord> Rolls { get; } = new(capacity: 3);

    public FrameRecord(int number)
    {
        if (number is < 1 or > 10) throw new ArgumentOutOfRangeException(nameof(number));
        Number = number;
    }

    public bool IsTenth => Number == 10;

    /// <summary>
    /// A ball counts as a strike only when it was not a foul and cleared a full rack of ten.
    /// </summary>
    public bool FirstIsStrike => Rolls.Count >= 1 && !Rolls[0].Foul && Rolls[0].Pins == LaneSpec.TenPinCount && Rolls[0].StandingBefore == LaneSpec.TenPinCount;
    public bool IsSpare =>
        Rolls.Count >= 2 &&
        !FirstIsStrike &&
        Rolls[0].Pins + Rolls[1].Pins >= LaneSpec.TenPinCount;

    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, both halves mean complete with neither a strike
    /// nor a spare, so splitting on IsTenth does not change the result.
    /// </summary>
    public bool IsOpen =>
        IsComplete &&
        !FirstIsStrike &&
        !IsSpare &&
        !IsTenth ||
        (IsTenth && IsComplete && !FirstIsStrike && !IsSpare);

    public bool IsComplete
    {
        get
        {
            if (!IsTenth)
            {
                if (FirstIsStrike) return true;
                return Rolls.Count >= 2;
            }

            // In the tenth, a strike or spare on the first two balls earns a third, e.g. X then 7
            // is complete only after one more ball.
            if (Rolls.Count < 2) return false;

            if (FirstIsStrike || IsSpare) return Rolls.Count >= 3;

            return Rolls.Count >= 2;
        }
    }

    public int MaxRolls
    {
        get
        {
            if (!IsTenth) return FirstIsStrike ? 1 : 2;
            if (Rolls.Count == 0) return 2;
            if (FirstIsStrike || IsSpare) return 3;

            return 2;
        }
    }

    public int StandingForNextBall()
    {
        if (Rolls.Count == 0) return LaneSpec.TenPinCount;

        if (IsTenth)
        {
            if (FirstIsStrike)
            {
                if (Rolls.Count == 1) return LaneSpec.TenPinCount;

                var second = Rolls[1];
                if (!second.Foul && second.Pins == LaneSpec.TenPinCount && second.StandingBefore == LaneSpec.TenPinCount)
                    return LaneSpec.TenPinCount;

                // After a strike and a non-strike second ball, the third ball faces what the
                // second ball left, e.g. X then 7 leaves 3.
                if (Rolls.Count == 2) return System.Math.Max(0, LaneSpec.TenPinCount - second.Pins);

                return LaneSpec.TenPinCount;
            }

            if (IsSpare) return LaneSpec.TenPinCount;

            return System.Math.Max(0, LaneSpec.TenPinCount - Rolls[0].Pins);
        }

        if (FirstIsStrike) return LaneSpec.TenPinCount;

        return System.Math.Max(0, LaneSpec.TenPinCount - Rolls[0].Pins);
    }

    public bool NextBallResetsRack()
    {
        if (Rolls.Count == 0) return false;

        if (!IsTenth) return FirstIsStrike;

        if (FirstIsStrike && Rolls.Count == 1) return true;
        if (FirstIsStrike && Rolls.Count == 2)
        {
            var second = Rolls[1];
            return !second.Foul && second.Pins == LaneSpec.TenPinCount && second.StandingBefore == LaneSpec.TenPinCount;
        }

        // A tenth-frame spare is followed by a fresh rack for the bonus ball.
        if (IsSpare && Rolls.Count == 2) return true;

        return false;
    }

    public string BallMark(int ballIndex)
    {
        // An out-of-range index gives an empty mark, and a foul shows F ahead of every other rule.
        if (ballIndex < 0 || ballIndex >= Rolls.Count) return string.Empty;

        var r = Rolls[ballIndex];
        if (r.Foul) return "F";

        if (IsTenth) return TenthMark(ballIndex, r);

        if (ballIndex == 0)
        {
            if (FirstIsStrike) return "X";
            if (r.Gutter || r.Pins == 0) return "-";
            return r.Pins.ToString();
        }

        if (IsSpare) return "/";
        if (r.Gutter || r.Pins == 0) return "-";
        return r.Pins.ToString();
    }

    private string TenthMark(int ballIndex, RollRecord r)
    {
        if (ballIndex == 0)
        {
            if (FirstIsStrike) return "X";
            if (r.Gutter || r.Pins == 0) return "-";
            return r.Pins.ToString();
        }

        if (ballIndex == 1)
        {
            if (FirstIsStrike)
            {
                if (!r.Foul && r.Pins == LaneSpec.TenPinCount && r.StandingBefore == LaneSpec.TenPinCount) return "X";
                if (r.Gutter || r.Pins == 0) return "-";
                return r.Pins.ToString();
            }
            if (IsSpare) return "/";
            if (r.Gutter || r.Pins == 0) return "-";
            return r.Pins.ToString();
        }

        // Third ball.
        var second = Rolls[1];
        var strikeAgain = FirstIsStrike && !second.Foul && second.Pins == LaneSpec.TenPinCount && second.StandingBefore == LaneSpec.TenPinCount;

        if (strikeAgain || IsSpare)
        {
            if (!r.Foul && r.Pins == LaneSpec.TenPinCount && r.StandingBefore == LaneSpec.TenPinCount) return "X";
        }
        else if (FirstIsStrike && !strikeAgain)
        {
            // After a strike and an open second ball, the third ball shows / when it clears the
            // pins the second ball left, e.g. X, 7, 3 with 3 standing.
            if (second.Pins + r.Pins >= LaneSpec.TenPinCount && r.StandingBefore == LaneSpec.TenPinCount - second.Pins) return "/";
        }

        if (r.Gutter || r.Pins == 0) return "-";
        return r.Pins.ToString();
    }
}
