/*
 * Holds ten frames for one player and sends each roll into the first incomplete frame. The score
 * properties call BowlingScorer each time they are read.
 */
using Bowling.Game.Physics;

namespace Bowling.Game.Rules;

/// <summary>
/// Scorecard for one human player; human players accumulate independent frames and score.
/// </summary>
public sealed class PlayerGame
{
    public string Name { get; set; }
    public int BallWeightLbs { get; set; }
    public int ColorIndex { get; }
    public FrameRecord[] Frames { get; }

    public PlayerGame(string name, int ballWeightLbs, int colorIndex)
    {
        Name = string.IsNullOrWhiteSpace(name) ? "Player" : name.Trim();
        // Out-of-range weights are pulled to the nearest LaneSpec limit rather than rejected.
        BallWeightLbs = System.Math.Clamp(ballWeightLbs, LaneSpec.MinBallLb, LaneSpec.MaxBallLb);
        ColorIndex = colorIndex;

        Frames = new FrameRecord[10];
        for (var i = 0; i < 10; i++) Frames[i] = new FrameRecord(i + 1);
    }

    public int CurrentFrameIndex
    {
        get
        {
            for (var i = 0; i < 10; i++)
                if (!Frames[i].IsComplete) return i;

            // Once every frame is complete the tenth stays current, so CurrentFrame never indexes
            // past the array.
            return 9;
        }
    }

    public FrameRecord CurrentFrame => Frames[CurrentFrameIndex];
    public bool IsComplete => Frames[9].IsComplete;
    public int? Score => BowlingScorer.Total(this);

    public int?[] CumulativeScores => BowlingScorer.Cumulative(this);

    public FrameRecord AddRoll(RollRecord roll)
    {
        if (IsComplete) throw new InvalidOperationException("Game is already complete.");
        var frame = CurrentFrame;
        frame.Rolls.Add(roll);
        return frame;
    }

    /// <summary>
    /// A finished game reports zero standing pins instead of asking the tenth frame.
    /// </summary>
    public int StandingPins() => IsComplete ? 0 : CurrentFrame.StandingForNextBall();

    public bool NextBallNeedsReset() => !IsComplete && CurrentFrame.NextBallResetsRack();
}
